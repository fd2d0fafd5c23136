/*
 * Groups the extremum and out-of-range analytics panels under one view model. The constructor
 * creates both child panels. Channel lists and Refresh calls are passed on to each child, and tab
 * selection changes are sent to the chart area through the default messenger.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using MCD200Report.Model;
using MCD200Report.Service;
using MCD200Report.ViewModel.Base;
using MCD200Report.ViewModel.Events;
using MCD200Report.ViewModel.Notification;
using MCD200Report.ViewModel.Utils;

namespace MCD200Report.ViewModel
{
	public class AnalyticsAreaViewModel : BaseFrameViewModel
	{
		#region Fields

		private bool _visible = true;
		
		private List<ChannelSetting> _channels;
		/// <summary>
		/// These fields are static, so every instance reads the pair of child view models created
		/// by the most recently constructed instance.
		/// </summary>
		public static ExtremumAreaViewModel _extremumArea;
		public static OutOfRangeAreaViewModel _outOfRangeArea;

		private Int32 _selectedIndex;
		private bool _isExpanded;

		#endregion

		#region Ctor

		public AnalyticsAreaViewModel( Project project, IProjectService service )
			: base( project, service )
		{
			ExtremumArea = new ExtremumAreaViewModel( project, service );
			OutOfRangeArea = new OutOfRangeAreaViewModel( project, service );
		}

		#endregion

		#region Properties

		public bool Visible
		{
			get { return _visible; }
			set { _visible = value; RaisePropertyChanged( "Visible" ); }
		}

		public ExtremumAreaViewModel ExtremumArea
		{
			get { return _extremumArea; }
			private set { _extremumArea = value; RaisePropertyChanged( "ExtremumArea" ); }
		}

		public OutOfRangeAreaViewModel OutOfRangeArea
		{
			get { return _outOfRangeArea; }
			private set { _outOfRangeArea = value; RaisePropertyChanged( "OutOfRangeArea" ); }
		}

		/// <summary>
		/// The same list instance goes to both children. They exist from the constructor on, so
		/// this setter works right after construction. No change notification is raised here.
		/// </summary>
		public List<ChannelSetting> Channels
		{
			get { return _channels; }
			set
			{
				_channels = value;
				ExtremumArea.Channels = value;
				OutOfRangeArea.Channels = value;
			}
		}

		public bool IsExpanded
		{
			get { return _isExpanded; }
			set { _isExpanded = value; RaisePropertyChanged( "IsExpanded" ); }
		}

		public Int32 SelectedIndex
		{
			get { return _selectedIndex; }
			set
			{
				_selectedIndex = value;
				RaisePropertyChanged( "SelectedIndex" );
				// The chart area gets the new tab index in AnalyticsTabChangedArgs, sent after the
				// property change notification.
				Messenger.Default.Send( new MessageVm( TypeSender.ChartArea, TypeAction.AnalyticsSelectedTabChanged ,  new AnalyticsTabChangedArgs(SelectedIndex) ) );
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// The extremum panel refreshes first, and in doing so sends its own range message to the
		/// out-of-range area before that panel's Refresh runs.
		/// </summary>
		public override void Refresh()
		{
		    ExtremumArea.Refresh();
		    OutOfRangeArea.Refresh();
		}

		#endregion

		#region Event Handlers

		public void OnInitialized( Object sender, EventArgs e )
		{
		}

		#endregion
	}
}
