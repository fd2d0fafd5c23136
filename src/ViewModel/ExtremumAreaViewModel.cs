/*
 * Computes the minimum and maximum of each chosen sub-channel over an index window of the
 * project's archive values, and publishes them as per-tab strings. Refresh rebuilds the channel
 * list and scans the values between LeftBoundary and RightBoundary. It writes each result into the
 * channel's Extremum with a label from AnnoLabelConverter, then UpdateChannel formats all four
 * string arrays. Channels, ChannelIndex and Channel keep the selected channel and its position in
 * step, and each change reformats the arrays. The selected channel's range then goes to the
 * out-of-range area, and the chart area is told when extremums are shown on the graph.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using MCD200Report.Common;
using MCD200Report.Model;
using MCD200Report.Service;
using MCD200Report.ViewModel.Base;
using MCD200Report.ViewModel.Converters;
using MCD200Report.ViewModel.Events;
using MCD200Report.ViewModel.Notification;

namespace MCD200Report.ViewModel
{
	public class ExtremumAreaViewModel : BaseFrameViewModel
	{
		#region Fields

		private string[] _tabItemKanal;
		private bool _visible = true;
		private bool _visibleTabs;

		private List<ChannelSetting> _channels;
		private ChannelSetting _channel;

		private string[] _timeMin, _timeMax, _min, _max;
		/// <summary>
		/// Every per-tab array has MaxVisibleChannelsCount slots, indexed by position in Channels,
		/// so a longer channel list makes the array writes throw.
		/// </summary>
		private bool[] _visibleTab = new bool[AppConstants.GraphEditor.MaxVisibleChannelsCount];
		private int _channelIndex;
        private const string TimeMask = "HH:mm:ss";
        private const string FloatMask = "0.###";
        private const string IntMask = "F0";

		#endregion

		#region Ctor

		public ExtremumAreaViewModel(Project project, IProjectService service)
			: base(project, service)
		{
		}

		#endregion

		#region Properties

		public bool Visible
		{
			get { return _visible; }
			set { _visible = value; RaisePropertyChanged( "Visible" ); }
		}

		public string[] TabItemKanal
		{
			get { return _tabItemKanal; }
			set { _tabItemKanal = value; RaisePropertyChanged( "TabItemKanal" ); }
		}

		public bool[] VisibleTab
		{
			get { return _visibleTab; }
			set { _visibleTab = value; RaisePropertyChanged( "VisibleTab" ); }
		}

		public bool VisibleTabs
		{
			get { return _visibleTabs; }
			set { _visibleTabs = value; RaisePropertyChanged( "VisibleTabs" ); }
		}


		public List<ChannelSetting> Channels
		{
			get { return _channels; }
			set
			{
				_channels = value; RaisePropertyChanged("Channels");
		        // The previous selection survives when it is still in the new list, and setting
		        // ChannelIndex re-reads it by position and reformats the arrays. Otherwise the
		        // first channel is selected, or null for an empty list. The list itself must not
		        // be null.
		        if (Channel == null || !Channels.Contains(Channel))
		        {
		            Channel = value.Count > 0 ? value.First() : null;
		        }
		        else ChannelIndex = Channels.IndexOf(Channel);
				RaisePropertyChanged("ShowOnGraph");
			}
		}

		public int ChannelIndex
		{
			get { return _channelIndex; }
			// The index must lie within Channels; the Channel setter then recomputes _channelIndex
			// from the same entry.
			set { _channelIndex = value; Channel = Channels[value]; RaisePropertyChanged("ChannelIndex"); }
		}

		public ChannelSetting Channel
		{
			get { return _channel; }
			set
			{
				_channel = value; RaisePropertyChanged("Channel");
				// This reformats the strings of every channel, not only the selected one.
				UpdateChannel();
				RaisePropertyChanged("ShowOnGraph");
				// With no selection the stored index keeps its old value.
				if (Channel != null)
				{
					_channelIndex = Channels.IndexOf(Channel); RaisePropertyChanged("ChannelIndex");
				}
			}
		}

		public bool ShowOnGraph
		{
			get { return Channel != null && Channel.Extremum.ShowOnGraph; }
			set
			{
				// Without a selected channel the assignment is ignored and no message goes out.
				if (Channel != null)
				{
					Channel.Extremum.ShowOnGraph = value;
					RaisePropertyChanged("ShowOnGraph");
					Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.ChannelAnalyticsChanges));
				}
			}
		}

		private void UpdateChannel()
		{
			var idx = 0;
			var timeMax = new string[AppConstants.GraphEditor.MaxVisibleChannelsCount];
			var timeMin = new string[AppConstants.GraphEditor.MaxVisibleChannelsCount];
			var min = new string[AppConstants.GraphEditor.MaxVisibleChannelsCount];
			var max = new string[AppConstants.GraphEditor.MaxVisibleChannelsCount];
			foreach (var ch in Channels)
			{
			    string format;
				if (ch != null)
				{
				    // Float channels show up to three decimals and other channels are rounded to
				    // whole numbers: 3.14159 becomes "3.142" or "3".
				    format = ch.TypeValue == TypeChannelValue.Float ? FloatMask : IntMask; 
					timeMin[idx] = ch.Extremum.XLabelAtMinValue;
					timeMax[idx] = ch.Extremum.XLabelAtMaxValue;
				    // A NaN extremum shows as empty text.
				    min[idx] = (Double.IsNaN(ch.Extremum.MinValue) ? String.Empty : ch.Extremum.MinValue.ToString(format));
					max[idx] = (Double.IsNaN(ch.Extremum.MaxValue) ? String.Empty : ch.Extremum.MaxValue.ToString(format));
				}
				else
				{
					// Null entries still take a slot, so positions match the tab arrays.
					timeMin[idx] = String.Empty;
					timeMax[idx] = String.Empty;
					min[idx] = String.Empty;
					max[idx] = String.Empty;
				}
				idx++;
			}
			TimeMax = timeMax;
			TimeMin = timeMin;
			Min = min;
			Max = max;
		}

		public string[] TimeMin { get { return _timeMin; } set { _timeMin = value; RaisePropertyChanged( "TimeMin" ); } }
		public string[] TimeMax { get { return _timeMax; } set { _timeMax = value; RaisePropertyChanged( "TimeMax" ); } }
		public string[] Min { get { return _min; } set { _min = value; RaisePropertyChanged( "Min" ); } }
		public string[] Max { get { return _max; } set { _max = value; RaisePropertyChanged( "Max" ); } }

		#endregion

		#region Public
		public override void Refresh()
		{
            // The list is reassigned before the boundary check, so the selection and strings
            // update even when the scan is skipped.
            Channels = _project.Channels.SelectMany(ch => ch.SubChannels).Where(ch => ch.Chosen).ToList();
            // Equal boundaries give an empty window and leave every Extremum as it was.
            if (Math.Abs(LeftBoundary - RightBoundary) < Double.Epsilon || Channels == null)
                return;
			var idx = 0;
			// The first joined index that the filter below keeps: a fractional bound rounds up,
			// a negative one starts at 0.
			var first = Math.Max(0, (int)Math.Ceiling(LeftBoundary));
			var tabItemKanal = new string[AppConstants.GraphEditor.MaxVisibleChannelsCount];
			var visibleTab = new bool[AppConstants.GraphEditor.MaxVisibleChannelsCount];
			foreach (var channel in Channels)
			{
			    // Values from every archive channel with the same Guid are joined in archive order
			    // and kept by position i, with both boundaries inclusive. Left 10 and Right 12
			    // keep positions 10, 11 and 12.
			    var res = _project.Archives.SelectMany( a => a.Channels ).Where( ch => ch.Guid == channel.Guid ).SelectMany( ch => ch.Values ).Where( ( v, i ) => i >= LeftBoundary && i <= RightBoundary ).ToList();
			    var minNum = -1;
			    var maxNum = -1;
                var min = Single.MaxValue;
                var max = Single.MinValue;
                for (int i = 0; i < res.Count; i++)
                {
                    var val = res[i];
                    // Error and null samples are skipped. The strict comparisons below keep the
                    // first position of a repeated minimum or maximum.
                    if (val.IsError) continue;
                    if (val.Value == null) continue;
                    if (val.Value < min)
                    {
                        min = val.Value ?? 0;
                        minNum = i;
                    }
                    if (max < val.Value)
                    {
                        max = val.Value ?? 0;
                        maxNum = i;
                    }
                }
                // The label lookup adds the first kept index back, so the x-value list must cover
                // the whole joined sequence. With Left=100 and minNum=5 the label comes from index
                // 105.
                if (AnnoLabelConverter.XValues.Count > 0)
			    {
			        // When no usable sample was found, the positions stay -1 and the channel keeps
			        // its previous extremums.
			        if (minNum != -1 && maxNum != -1)
			        {
                        channel.Extremum.MinValue = min;
                        channel.Extremum.XLabelAtMinValue =
                            AnnoLabelConverter.XValuesFormated[minNum + first];
                        channel.Extremum.XIndexAtMinValue = minNum + first;

                        channel.Extremum.MaxValue = max;
                        channel.Extremum.XLabelAtMaxValue =
                            AnnoLabelConverter.XValuesFormated[maxNum + first];
                        channel.Extremum.XIndexAtMaxValue = maxNum + first;
			        }
			    }
			    // Each chosen channel gets a visible tab named after it, in list order.
			    visibleTab[idx] = true;
				tabItemKanal[idx] = channel.FullName;
				idx++;
			}

			VisibleTab = visibleTab;
			TabItemKanal = tabItemKanal;
			VisibleTabs = true;

			// Strings are formatted after the Extremum writes above, so the tabs show the new
			// values.
			UpdateChannel();
			// The out-of-range area receives the selected channel's current minimum and maximum in
			// a refresh message.
			if (Channel != null)
				Messenger.Default.Send(new MessageVm(TypeSender.OutOfRangeArea, TypeAction.Refresh,
				                                     new RangeRefreshArgs(Channel.Extremum.MinValue,
				                                                          Channel.Extremum.MaxValue)));
			if (ShowOnGraph)
			    Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.ChannelAnalyticsChanges));
		}

        /// <summary>
        /// These are positions in the joined value sequence, set by the caller before Refresh;
        /// fractional values are allowed.
        /// </summary>
        public double LeftBoundary { get; set; }
        public double RightBoundary { get; set; }

	    #endregion

		#region Event Handlers

		public void OnInitialized(Object sender, EventArgs e)
		{
		}

		#endregion
	}
}
