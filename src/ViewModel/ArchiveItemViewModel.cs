/*
 * Wraps one archive for display in the archive list. It exposes the archive's name and a delete
 * command that asks the user to confirm, then hands removal to the owning archives view model.
 */
using System;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using MCD200Report.Model;
using MCD200Report.Resources;
using MCD200Report.UIService;

namespace MCD200Report.ViewModel
{
	public class ArchiveItemViewModel
	{
		#region Fields

		private readonly Archive _archive;
		private readonly ArchivesAreaViewModel _vmOwner;

		private ICommand _delArchiveCommand;

		#endregion

		#region Ctor

		public ArchiveItemViewModel( Archive archive, ArchivesAreaViewModel viewModelOwner )
		{
			if ( archive == null ) 
				throw new ArgumentNullException( "archive" );
			if ( viewModelOwner == null )
				throw new ArgumentNullException( "viewModelOwner" );

			_archive = archive;
			_vmOwner = viewModelOwner;
		}

		#endregion

		#region Properties

		public String Name
		{
			get { return _archive.Name; }
		}

		public ICommand DelArchiveCommand
		{
			// The command is created on first access and reused afterwards.
			get { return _delArchiveCommand ?? (_delArchiveCommand = new RelayCommand( DeleteArchive ) ); }
		}

		#endregion

		#region Private

		private void DeleteArchive()
		{
			var message = String.Format( Resource.MessageYouWantDeleteArchive, _archive.Name );
			// Only an explicit No cancels; any other dialog result goes on to remove the archive
			// through the owner.
			if (HelperDialogsView.CallQuestionYesNo(message, "График Норвел МСД200") == MessageBoxResult.No)
				return; 
			_vmOwner.RemoveArchive( _archive );
		}

		#endregion
	}
}
