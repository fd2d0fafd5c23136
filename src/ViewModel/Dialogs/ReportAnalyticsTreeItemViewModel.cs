/*
 * Node in the report's analytics tree that toggles either extremum or limit analytics. A node
 * without a channel is a group node bound to the owner's global flags. A node with a channel is
 * bound to that channel's own report flags. Only channel nodes broadcast an AnalyticsReport
 * Changed message when toggled. Refresh re-raises Chosen and Enabled, so bindings re-read values
 * that were changed elsewhere.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using MCD200Report.Model;
using MCD200Report.ViewModel.Base;
using MCD200Report.ViewModel.Notification;

namespace MCD200Report.ViewModel.Dialogs
{
    public class ReportAnalyticsTreeItemViewModel : ViewModelBase, IRefreshView
    {
        private readonly string _name;
        private readonly TypeAnalytics _type;
        private readonly ChannelSetting _channel;
        private readonly ReportSettingsAreaViewModel _vmOwner;

        /// <summary>
        /// Only vmOwner is checked. A null channel makes this a group node, and name is then its
        /// displayed label.
        /// </summary>
        public ReportAnalyticsTreeItemViewModel(ChannelSetting channel,
            ReportSettingsAreaViewModel vmOwner,
            IEnumerable<ReportAnalyticsTreeItemViewModel> vmChild,
            TypeAnalytics type,
            string name)
        {
            if (vmOwner == null)
            {
                throw new ArgumentNullException("vmOwner");
            }
            _channel = channel;
            _vmOwner = vmOwner;
            _type = type;
            _name = name;
            Child = vmChild;
        }

        public IEnumerable<ReportAnalyticsTreeItemViewModel> Child { get; private set; }

        public string Name
        {
            get { return _channel != null ? _channel.Name : _name; }
        }

        public bool Chosen
        {
            get
            {
                if (_channel == null)
                {
                    // Group node: Extremum reads the owner's extremum flag, and any other type
                    // maps to the limit flag.
                    return _type == TypeAnalytics.Extremum
                        ? _vmOwner.AnalyticsExtremumEnabled
                        : _vmOwner.AnalyticsLimitEnabled;
                }
                return _type == TypeAnalytics.Extremum
                    ? _channel.Analytics.EnabledReportExtremum
                    : _channel.Analytics.EnabledReportLimit;
            }
            set
            {
                if (_channel == null)
                {
                    if (_type == TypeAnalytics.Extremum)
                    {
                        _vmOwner.AnalyticsExtremumEnabled = value;
                    }
                    else
                    {
                        _vmOwner.AnalyticsLimitEnabled = value;
                    }
                }
                else
                {
                    if (_type == TypeAnalytics.Extremum)
                    {
                        _channel.Analytics.EnabledReportExtremum = value;
                    }
                    else
                    {
                        _channel.Analytics.EnabledReportLimit = value;
                    }
                    // Only a per-channel change is broadcast; a group toggle just raises Chosen
                    // below.
                    OnAnalyticsChecked();
                }
                RaisePropertyChanged("Chosen");
            }
        }

        /// <summary>
        /// A group node follows the owner's overall analytics flag. A channel node is enabled only
        /// while the owner's flag for the same type is on. For example, an Extremum channel item
        /// greys out when AnalyticsExtremumEnabled is false.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return (_channel == null)
                    ? _vmOwner.AnalyticsEnabled
                    : (_type == TypeAnalytics.Extremum
                        ? _vmOwner.AnalyticsExtremumEnabled
                        : _vmOwner.AnalyticsLimitEnabled);
            }
        }

        protected virtual void OnAnalyticsChecked()
        {
            Messenger.Default.Send(new MessageVm(TypeSender.AnalyticsReport, TypeAction.Changed));
        }

        #region Implementation of IRefreshView

        public void Refresh()
        {
            RaisePropertyChanged("Chosen");
            RaisePropertyChanged("Enabled");
        }

        #endregion
    }
}
