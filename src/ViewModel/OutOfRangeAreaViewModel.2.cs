using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using MCD200Report.Archives;
using MCD200Report.Model;
using MCD200Report.Service;
using MCD200Report.Utility;
using MCD200Report.ViewModel.Base;
using MCD200Report.ViewModel.Converters;
using MCD200Report.ViewModel.Utils;
using Xceed.Wpf.Toolkit;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using MCD200Report.ViewModel.Notification;
using MCD200Report.ViewModel.Events;

namespace MCD200Report.ViewModel
{
	/// <summary>
	/// Edits the allowed value ranges of the selected channel and gives axis limits for the range
	/// chart.
	/// </summary>
	public class OutOfRangeAreaViewModel : BaseFrameViewModel
	{
        #region Constants
        private const string TimeMask = "HH:mm:ss";
        private const string FloatMask = "0.###";
        private const string IntMask = "F0";
		#endregion

		#region Fields

		private int _channelIndex;
		private List<ChannelSetting> _channels;
		private ChannelSetting _channel;
		private OutOfRangeChannelSetting _channelSetting;
		private ObservableCollection<OutOfRange> _ranges;

		private ICommand _updateDataGridCommand;
		private ICommand _addOutOfRangeCommand;
		private ICommand _removeItemCommand;
		private ICommand _clearAllCommand;

		private StyleItemViewModel _lineAreaViewModel;

		private bool _visible = true;

		#endregion

		#region Ctor

		public OutOfRangeAreaViewModel(Project project, IProjectService service) : base(project, service)
		{
			_lineAreaViewModel = new StyleItemViewModel();
		}

		#endregion

		#region Properties

		public bool Visible
		{
			get { return _visible; }
			set { _visible = value; RaisePropertyChanged( "Visible" ); }
		}

		public StyleItemViewModel LineAreaViewModel { get { return _lineAreaViewModel; } }

		public List<ChannelSetting> Channels
		{
			get { return _channels; }
			set
			{
				_channels = value;
				RaisePropertyChanged( "Channels" );
				// Same selection rule as the extremum panel: keep the current channel if it is
				// still listed, otherwise take the first one or null.
				if (Channel == null || !_channels.Contains(Channel))
				{
					Channel = value.Count > 0 ? value.First() : null;
				}
				else
				{
					ChannelIndex = _channels.IndexOf(Channel);
				}
			}
		}

		public int ChannelIndex
		{
			get { return _channelIndex; }
			set
			{
				_channelIndex = value;
				Channel = Channels[value];
				RaisePropertyChanged("ChannelIndex");
			}
		}

		public ChannelSetting Channel
		{
			get { return _channel; }
			set
			{
				_channel = value; 
				// Setting ChannelSetting also rebuilds Ranges from the channel's list.
				ChannelSetting = _channel != null ? _channel.OutOfRange : null; 
				RaisePropertyChanged( "Channel" );
				if (_channel != null) { 
					_channelIndex = Channels.IndexOf(_channel);
					RaisePropertyChanged("ChannelIndex");
				}
				// UpdateMinmax runs only when the channel has no ranges yet.
				if (_channel == null || _channel.OutOfRange.Ranges.Count != 0) return;
				UpdateMinmax();
			}
		} 

        /// <summary>
        /// Two pairs: the data's min and max over the selected range, then the raw boundaries
        /// themselves. With no channel the first pair is 0 and 0. If no value is present it holds
        /// Single.MaxValue and Single.MinValue.
        /// </summary>
        public List<yValue> yValuesSource { get {
            var yMaxValue = 0f;
            var yMinValue = 0f;
            var tempMin = Single.MaxValue;
            var tempMax = Single.MinValue;

            var model = Channel;
            if (model != null)
            {
                var archives = _project.Archives.SelectMany(a => a.Channels).ToList();
                
                var tempValues = archives.Where(ch => model != null && ch.Guid == model.Guid).SelectMany(ch => ch.Values).ToList();

                // When the boundaries are equal, all values are used.
                if (Math.Abs(LeftBoundary - RightBoundary) > Double.Epsilon)
                {
                    tempValues =
                        tempValues.Where((v, i) => i >= LeftBoundary && i <= RightBoundary).OrderBy(i => i.Value).ToList();
                }
            
                foreach (var value in tempValues)
                {
                    if (value.Value == null) continue;
                    if (value.Value < tempMin) tempMin = value.Value ?? 0;
                    if (tempMax < value.Value) tempMax = value.Value ?? 0;
                }
                yMaxValue = tempMax;
                yMinValue = tempMin;
            }
            
		        return new List<yValue>
		                   {
                               new yValue{ yMinValue = yMinValue, yMaxValue = yMaxValue },
                               new yValue{ yMinValue = LeftBoundary, yMaxValue = RightBoundary }
		                   }; } }

        public OutOfRangeChannelSetting ChannelSetting
		{
			get { return _channelSetting; }
			set
			{
				_channelSetting = value;
				RaisePropertyChanged( "ChannelSetting" );
				// The collection is a copy, and its change handler copies edits back into the
				// setting.
				Ranges = _channelSetting == null ? null : new ObservableCollection<OutOfRange>( _channelSetting.Ranges );
			}
		}

		public ObservableCollection<OutOfRange> Ranges
		{
			get { return _ranges; }
			set
			{
				_ranges = value;
				// Each new collection gets its own handler. After any add, remove or clear,
				// ChannelSetting.Ranges is replaced with a new list.
				if ( _ranges != null ) _ranges.CollectionChanged +=
					( sender, e ) =>
					{
						if ( ChannelSetting != null ) ChannelSetting.Ranges = Ranges.ToList();
					};
				RaisePropertyChanged( "Ranges" );
			}
		}

        public double LeftBoundary { get; set; }
        public double RightBoundary { get; set; }

		#endregion

		#region Commands

		public ICommand UpdateDataGridCommand
		{
			get { return _updateDataGridCommand ?? (_updateDataGridCommand = new RelayCommand(UpdateDataGrid)); }
		}

		public ICommand AddOutOfRangeCommand
		{
			get { return _addOutOfRangeCommand ?? (_addOutOfRangeCommand = new RelayCommand(AddOutOfRange)); }
		}

		public ICommand RemoveItemCommand
		{
			// Expects the event source to be a ListViewItem whose DataContext is an OutOfRange;
			// any other source fails the cast.
			get { return _removeItemCommand ?? (_removeItemCommand = new RelayCommand<System.Windows.RoutedEventArgs>((e) => RemoveItem(((System.Windows.Controls.ListViewItem)e.OriginalSource).DataContext as OutOfRange))); }
		}

		public ICommand ClearAllCommand
		{
			get { return _clearAllCommand ?? (_clearAllCommand = new RelayCommand(ClearAll)); }
		}

		#endregion

		#region Private

		/// <summary>
		/// Rebuilds the ranges from Min and Max, then stores them as a text of the form
		/// "min;max;min;max".
		/// </summary>
		private void UpdateChannel()
		{
			if (Channel == null)
				return;
			Channel.OutOfRange.Ranges = Converters.GeneralConverters.GetRanges(Channel.TypeValue, Channel.OutOfRange.Min,
											Channel.OutOfRange.Max);

	        Channel.OutOfRange.Range = (from range in Channel.OutOfRange.Ranges
	                                    let min = Converters.GeneralConverters.GetStringValue(range.MinValue)
	                                    let max = Converters.GeneralConverters.GetStringValue(range.MaxValue)
	                                    select min + ";" + max).Aggregate((oldValue, newValue) => String.Format("{0};{1}", oldValue, newValue));
			Ranges = new ObservableCollection<OutOfRange>(Channel.OutOfRange.Ranges);

	        // Min and Max here compare strings, not numbers, so "10" sorts before "9".
	        Channel.OutOfRange.Min = (from range in Channel.OutOfRange.Ranges
                                     let value = Converters.GeneralConverters.GetStringValue(range.MinValue)
                                      select value).Min();

            Channel.OutOfRange.Max = (from range in Channel.OutOfRange.Ranges
                                      let value = Converters.GeneralConverters.GetStringValue(range.MaxValue)
                                      select value).Max();

			var typeChannel = Channel.TypeValue;

			// Int and UInt are treated as float, so the one-decimal step below runs only for other
			// types.
			if (Channel.TypeValue == TypeChannelValue.VInt || Channel.TypeValue == TypeChannelValue.VUInt) { typeChannel = TypeChannelValue.VFloat; }

			if (Channel.OutOfRange.Ranges != null && Channel.OutOfRange.Range.Length != 0)
			{
				foreach (var item in Channel.OutOfRange.Ranges)
				{
					string tempItemMax, tempItemMin;

					if (typeChannel != TypeChannelValue.VFloat)
					{
						// A "." separator makes parsing independent of the current culture. Values
						// are then shown with one decimal, so 3 becomes "3.0".
						NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();
						nfi.NumberDecimalSeparator = ".";
						Single tempMax = Convert.ToSingle(item.MaxValue, nfi);
						Single tempMin = Convert.ToSingle(item.MinValue, nfi);

						tempItemMax = string.Format("{0:F1}", tempMax);
						tempItemMin = string.Format("{0:F1}", tempMin);

					}
					else
					{
						tempItemMin = item.MinValue;
						tempItemMax = item.MaxValue;
					}
					item.MaxValue = tempItemMax;
					item.MinValue = tempItemMin;
				}
			}
		}

		private void UpdateDataGrid(  )
		{
			UpdateChannel(  );
		}

		private void AddOutOfRange()
		{
			if (ChannelSetting == null) return;
			// Adds to the setting's list first, then rebuilds the bound copy so the view shows the
			// new row.
			ChannelSetting.Ranges.Add( new OutOfRange { MinValue = 0.ToString(), MaxValue = 0.ToString() } );
			Ranges = new ObservableCollection<OutOfRange>( ChannelSetting.Ranges );
		}

		private void RemoveItem( OutOfRange channelSetting )
		{
			if (ChannelSetting == null || channelSetting == null) return;
			ChannelSetting.Ranges.Remove( channelSetting );
			Ranges = new ObservableCollection<OutOfRange>( ChannelSetting.Ranges );
		}

		private void ClearAll()
		{
			if ( ChannelSetting == null || Ranges == null ) return;
			// Clearing the bound copy triggers the handler, which empties ChannelSetting.Ranges
			// too.
			Ranges.Clear();
		}

		#endregion

		#region Public
		public override void Refresh()
		{
			
			if ( Ranges == null )
				Ranges = new ObservableCollection<OutOfRange>();
			// The next line reads Channel without a null check, so Refresh expects a channel to be
			// selected.
			if (Channel != null) Channel.OutOfRange.Calculate(Channel.TypeValue);
			Ranges = new ObservableCollection<OutOfRange>(Channel.OutOfRange.Ranges); 
			UpdateChannel();

            if (ChannelSetting != null && ChannelSetting.ShowOnGraph) 
                Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.AxleGridRangeChanged));
		}



		public void UpdateMinmax()
		{
		}

		#endregion
	}
}
