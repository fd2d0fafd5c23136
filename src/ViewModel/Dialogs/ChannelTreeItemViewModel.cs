/*
 * Tree node for a channel in the channel-choosing dialog, wrapping a ChannelSetting and an enabled
 * flag, with child nodes held in Channels. Checking a node writes Chosen straight to the setting
 * and raises ChannelChecked, so a subscriber can react. The setting object is shared, so the new
 * Chosen value is visible to anything else holding it.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using MCD200Report.Model;

namespace MCD200Report.ViewModel.Dialogs
{
    public class ChannelTreeItemViewModel : ViewModelBase
    {
        private readonly ChannelSetting _settings;
        private List<ChannelTreeItemViewModel> _channels = new List<ChannelTreeItemViewModel>();
        private bool _enabled;
        public ChannelTreeItemViewModel(ChannelSetting settings, ChoosingChannelsViewModel viewModelOwner, bool enabled)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            _settings = settings;
            _enabled = enabled;
        }
        
        public string MaskValue
        {
            get { return _settings.MaskValue == null ? "" : _settings.MaskValue.ToString(); }
            // int.Parse throws FormatException on empty or non-numeric text, so clearing the text
            // does not set MaskValue back to null.
            set { _settings.MaskValue = int.Parse(value); }
        }
        public ChannelSetting Settings
        {
            get { return _settings; }
        }

        public string Name
        {
            // A number containing a dot, such as "2.1", shows only the channel word and number; a
            // number such as "2" also appends " - " and the channel name.
            get { return _settings.Number.Contains(".") ? " " + Resources.Resource.Channel + " " + _settings.Number : " " + Resources.Resource.Channel + " " + _settings.Number + " - " + _settings.Name; }
        }

        public string Number
        {
            get { return _settings.Number; }
        }

        public bool IsChosen
        {
            get { return _settings.Chosen; }
            set
            {
                _settings.Chosen = value;
                OnChannelChecked();
            }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                RaisePropertyChanged("Enabled");
            }
        }

        public List<ChannelTreeItemViewModel> Channels
        {
            get { return _channels; }
            set { _channels = value; }
        }

        /// <summary>
        /// Starts with an empty handler, so raising it needs no null check even when nothing has
        /// subscribed.
        /// </summary>
        public event EventHandler<EventArgs> ChannelChecked = (sender, e) => { };

        protected virtual void OnChannelChecked()
        {
            ChannelChecked(this, EventArgs.Empty);
        }
    }
}
