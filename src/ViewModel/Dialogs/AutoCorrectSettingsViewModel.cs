/*
 * Backs the auto-correction settings dialog by exposing two settings of a Project as bindable
 * properties, plus OK and Cancel commands that ask for the view to be closed. The AutoCorrect and
 * MaxNumbersError properties read and write straight through to the project, so edits apply at
 * once. Both commands only send a CloseViewMessage naming "AutoCorrectSettingsView" with true or
 * false, and this view model does not roll back edits on Cancel.
 */
using System;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using MCD200Report.Model;
using MCD200Report.Resources;
using MCD200Report.UIService;

namespace MCD200Report.ViewModel.Dialogs
{
    public class AutoCorrectSettingsViewModel : ViewModelBase
    {
        private readonly Project _project;
        private ICommand _cancelCommand;
        private ICommand _okCommand;
        private string _okContent = Resource.OkContent;
        private string _cankelContent = Resource.CancelContent;

        /// <summary>
        /// Rejects a null project up front, because every settings property dereferences it.
        /// </summary>
        public AutoCorrectSettingsViewModel(Project project)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }
            _project = project;
        }

        public string OkContent
        {
            get
            {
                return _okContent;
            }
            set
            {
                _okContent = value;
            }
        }

        public string CankelContent
        {
            get
            {
                return _cankelContent;
            }
            set
            {
                _cankelContent = value;
            }
        }

        //Расчет погрешности
        public bool AutoCorrect
        {
            get { return _project.AutoCorrect; }
            // Writes into the shared project without raising PropertyChanged, so other bindings to
            // this property are not refreshed by this setter.
            set { _project.AutoCorrect = value; }
        }

        //Максимальное отклонение от усредненного значения
        public int MaxNumbersError
        {
            get { return _project.MaxNumbersError; }
            set { _project.MaxNumbersError = value; }
        }
        
        public ICommand CancelCommand
        {
            get
            {
                // Built lazily once and cached, so each binding gets the same command instance;
                // false in the message marks a cancelled dialog.
                return _cancelCommand
                       ?? (_cancelCommand = new RelayCommand(() => MessengerInstance.Send(
                            new CloseViewMessage("AutoCorrectSettingsView", false))));
            }
        }

        public ICommand OkCommand
        {
            get
            {
                // Same pattern as CancelCommand, but true in the message marks the dialog as
                // confirmed.
                return _okCommand
                       ?? (_okCommand = new RelayCommand(() => MessengerInstance.Send(
                           new CloseViewMessage("AutoCorrectSettingsView", true))));
            }
        }
    }
}
