/*
 * Backs the About dialog with a fixed caption, the application version and build date taken from
 * Common.AppEnviroment, and an OK command that asks for the view to be closed.
 */
using System;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using MCD200Report.UIService;

namespace MCD200Report.ViewModel.Dialogs
{
	internal class AboutViewModel : ViewModelBase
	{
		#region Команды

		private ICommand _okCommand;

		public ICommand OkCommand
		{
			get { return _okCommand ?? (_okCommand = new RelayCommand(Applay)); }
		}

		private void Applay()
		{
			// The messenger delivers this CloseViewMessage, tagged "AboutView", to whichever
			// recipients registered for that message type.
			MessengerInstance.Send(new CloseViewMessage("AboutView", true));
		}
		#endregion

		public string Caption
		{
			get
			{
				return "График FENMEREX МСД200";
			}
		}

		public string Version
		{
			get
			{
				return Common.AppEnviroment.ApplicationVersion;
			}
		}

		public string BuildTime
		{
			get
			{
				return string.Format(Common.AppEnviroment.ApplicationBuildDate);
			}
		}
	}
}
