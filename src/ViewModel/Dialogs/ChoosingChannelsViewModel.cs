/*
 * Builds the channel tree for the channel-picking dialog and limits how many channels can be
 * ticked. Each setting gets an item, subchannels are attached under the item sharing their name,
 * and only top-level items stay in Channels. Every item's ChannelChecked event recounts the
 * selection and turns unticked items on or off. OK and Cancel send the same close message and
 * differ only in its boolean.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using MCD200Report.Common;
using MCD200Report.Model;
using MCD200Report.UIService;

namespace MCD200Report.ViewModel.Dialogs
{
	public class ChoosingChannelsViewModel : ViewModelBase
	{
		#region Fields

		private readonly List<ChannelTreeItemViewModel> _channelsVm;

		#endregion

		#region .ctor

		public ChoosingChannelsViewModel(IEnumerable<ChannelSetting> settings, IEnumerable<ChannelSetting> added)
		{
			if (settings == null)
				throw new System.ArgumentNullException("settings");
			// Materialises settings once so the sequence is not enumerated more than once.
			var enumerable = settings as List<ChannelSetting> ?? settings.ToList();
			_added = added;
			// Settings are matched to added ones by a "Name Number" key, and false is passed for
			// any match.
			_channelsVm = enumerable
				.Select(ch => new ChannelTreeItemViewModel(ch, this,
					!_added.Select(channel => string.Format("{0} {1}", channel.Name, channel.Number)).
						Contains(string.Format("{0} {1}", ch.Name, ch.Number)))).ToList();

			// Subscription happens before the filter below, so subchannels also raise
			// ChannelChecked.
			foreach (ChannelTreeItemViewModel vm in _channelsVm)
				vm.ChannelChecked += ChVmChannelChecked;

			foreach (ChannelTreeItemViewModel vmch in _channelsVm.Where(ch => ch.Settings.HasSubchannels))
			{
				// Copies the loop variable so the lambda does not capture the shared foreach
				// variable.
				var item = vmch;
				vmch.Channels = _channelsVm.Where(ch => ch.Settings.Name.Equals(item.Settings.Name)
				                                        && ch.Settings.Number != item.Settings.Number).ToList();
			}
			// Items whose Number holds a dot are now reachable only through a parent's Channels.
			_channelsVm = _channelsVm.Where(ch => !ch.Number.Contains(".")).ToList();
		}

		#endregion

		#region Methods

		public void ChVmChannelChecked(object sender, System.EventArgs e)
		{
			// Counts ticked items at both levels that are not already added, then adds the added
			// count. For example, 2 added plus 3 newly ticked gives 5.
			int count = _channelsVm.Count(x => x.IsChosen && !_added.Select(a => a.Guid).Contains(x.Settings.Guid));
			count += _channelsVm.SelectMany(ch => ch.Channels).Count(x => x.IsChosen && !_added.Select(a => a.Guid).Contains(x.Settings.Guid));
			count += _added.Count();
			// Below both the visible-channel limit and the item count, disabled unticked items are
			// re-enabled; otherwise they are disabled, and ticked items stay enabled so they can
			// be unticked.
			if (count < AppConstants.GraphEditor.MaxVisibleChannelsCount && count < _channelsVm.SelectMany(ch => ch.Channels).Count() + _channelsVm.Count)
			{
				foreach (ChannelTreeItemViewModel chvm in _channelsVm.Where(x => !x.IsChosen && !x.Enabled))
				{
					chvm.Enabled = true;
				}
				foreach (ChannelTreeItemViewModel chvm in _channelsVm.SelectMany(ch => ch.Channels).Where(x => !x.IsChosen && !x.Enabled))
				{
					chvm.Enabled = true;
				}
			}
			else
			{
				foreach (ChannelTreeItemViewModel chvm in _channelsVm.Where(x => !x.IsChosen && x.Enabled))
				{
					chvm.Enabled = false;
				}
				foreach (ChannelTreeItemViewModel chvm in _channelsVm.SelectMany(ch => ch.Channels).Where(x => !x.IsChosen && x.Enabled))
				{
					chvm.Enabled = false;
				}
			}
		}

		#endregion

		#region Properties

		public List<ChannelTreeItemViewModel> Channels
		{
			get
			{
				return _channelsVm;
			}
		}

		#endregion

		#region Команды

		private ICommand _cancelCommand;

		public ICommand CancelCommand
		{
			get
			{
				return _cancelCommand ??
					   (_cancelCommand = new RelayCommand(
						   () => MessengerInstance.Send(new CloseViewMessage("ChoosingChannelsView", false))));
			}
		}

		private ICommand _okCommand;

		/// <summary>
		/// Channels already present, counted toward the limit and excluded by Guid from the new
		/// count.
		/// </summary>
		private IEnumerable<ChannelSetting> _added;

		public ICommand OkCommand
		{
			get { return _okCommand ?? (_okCommand = new RelayCommand(ChoosingChannel)); }
		}

		private void ChoosingChannel()
		{
			MessengerInstance.Send(new CloseViewMessage("ChoosingChannelsView", true));
		}
		#endregion
	}
}
