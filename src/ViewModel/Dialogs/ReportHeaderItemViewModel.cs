/*
 * Editable row of the report header list. Each of its four text fields is forwarded to a shared
 * ReportHeaderItem. Every write then calls the owner's OnSettingsChanged, so the owner learns of
 * each edit. Deleting asks the owner to remove the wrapped item from its list.
 */
using System;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using MCD200Report.Model;

namespace MCD200Report.ViewModel.Dialogs
{
    public class ReportHeaderItemViewModel
    {
        private ReportHeaderItem _headerItem;
        private readonly ReportSettingsAreaViewModel _vmOwner;
        private ICommand _delHeaderCommand;
        /// <summary>
        /// The owner is required because every setter and the delete command call it. headerItem is
        /// not checked, so a null item fails on the first property access.
        /// </summary>
        public ReportHeaderItemViewModel(ReportHeaderItem headerItem, ReportSettingsAreaViewModel viewModelOwner)
        {
            if (viewModelOwner == null)
            {
                throw new ArgumentNullException("viewModelOwner");
            }
            _headerItem = headerItem;
            _vmOwner = viewModelOwner;
        }

        public string Name
        {
            get { return _headerItem.Name; }
            set
            {
                // The model is updated before the owner is notified, so the owner already sees the
                // new value.
                _headerItem.Name = value;
                _vmOwner.OnSettingsChanged();
            }
        }

        public string Value
        {
            get { return _headerItem.Value; }
            set
            {
                _headerItem.Value = value;
                _vmOwner.OnSettingsChanged();
            }
        }

        public string GeneratedFieldName
        {
            get { return _headerItem.GeneratedFieldName; }
            set
            {
                _headerItem.GeneratedFieldName = value;
                _vmOwner.OnSettingsChanged();
            }
        }

        public string GeneratedValueName
        {
            get { return _headerItem.GeneratedValueName; }
            set
            {
                _headerItem.GeneratedValueName = value;
                _vmOwner.OnSettingsChanged();
            }
        }

        public ICommand DelHeaderCommand
        {
            // Created on first access and cached afterwards.
            get { return _delHeaderCommand = _delHeaderCommand ?? new RelayCommand(DeleteHeader); }
        }

        private void DeleteHeader()
        {
            _vmOwner.RemoveFromHeaderList(_headerItem);
        }
    }
}
