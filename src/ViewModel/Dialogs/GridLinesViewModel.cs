/*
 * Backs the grid-lines dialog. Its tick flags and counts read and write straight through to the
 * given Project, so edits reach the project as soon as they happen, before OK or Cancel is chosen.
 * The two commands only send a close message for "GridLinesView" through the MVVM Light messenger,
 * with true for OK and false for Cancel. Whatever receives that message decides what follows.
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
    public class GridLinesViewModel : ViewModelBase
    {
        private readonly Project _project;

        private ICommand _cancelCommand;
        private ICommand _okCommand;

        public GridLinesViewModel(Project project)
        {
            // Every property dereferences the project, so a null project is rejected here instead
            // of failing later on the first binding.
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }

            _project = project;
        }

        public string OkContent
        {
            get { return Resource.OkContent; }
        }

        public string CankelContent
        {
            get { return Resource.CancelContent; }
        }

        public bool UseUserNumberTicksAxeX
        {
            get { return _project.UseUserNumberTicksAxeX; }
            set { _project.UseUserNumberTicksAxeX = value; }
        }

        public bool UseUserNumberTicksAxeY
        {
            get { return _project.UseUserNumberTicksAxeY; }
            set { _project.UseUserNumberTicksAxeY = value; }
        }

        public int NumberTicksAxeX
        {
            get { return _project.NumberTicksAxeX; }
            set { _project.NumberTicksAxeX = value; }
        }

        public int NumberTicksAxeY
        {
            get { return _project.NumberTicksAxeY; }
            set { _project.NumberTicksAxeY = value; }
        }

        public ICommand CancelCommand
        {
            get
            {
                // The command is created on first access and cached, so every later read returns
                // the same instance.
                return _cancelCommand ??
                    (_cancelCommand = new RelayCommand(() => MessengerInstance.Send(new CloseViewMessage("GridLinesView", false))));
            }
        }

        public ICommand OkCommand
        {
            get
            {
                // OK sends the same message as Cancel except for the true flag; neither command
                // touches the project values.
                return _okCommand ??
                    (_okCommand = new RelayCommand(() => MessengerInstance.Send(new CloseViewMessage("GridLinesView", true))));
            }
        }
    }
}
