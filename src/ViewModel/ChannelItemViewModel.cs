/*
 * Wraps one ChannelSetting for a channel list, exposing its name, number and visibility plus two
 * commands. Both commands run on a thread-pool task. Each one first tells the chart area a render
 * has started and pauses for the progress-dialog delay. It then posts its follow-up messages to
 * the WPF dispatcher, so listeners handle them on the UI thread. Deleting clears the channel's
 * Chosen and Visible flags before the list is told to remove it. A visibility change only triggers
 * grid-refresh and chart-redraw messages.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using MCD200Report.Common;
using MCD200Report.Model;
using MCD200Report.Resources;
using MCD200Report.ViewModel.Notification;

namespace MCD200Report.ViewModel
{
    public class ChannelItemViewModel : ViewModelBase
    {
        private ICommand _delChannelCommand;
        private ICommand _visibilityChangedCommand;
        /// <summary>
        /// Both arguments must be non-null, or ArgumentNullException names the missing one. The
        /// channel becomes the model that every property reads and writes.
        /// </summary>
        public ChannelItemViewModel(ChannelSetting channel, ChannelsAreaViewModel viewModelOwner)
        {
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }
            if (viewModelOwner == null)
            {
                throw new ArgumentNullException("viewModelOwner");
            }
            Channel = channel;
        }

        public string Name
        {
            get
            {
                return Channel.Name;
            }
        }

        public string Number
        {
            get
            {
                return Channel.Number;
            }
        }

        public string FullNumber
        {
            get
            {
                // Prefixes the localized channel word, so a Number of "3" yields that word, a
                // space and "3".
                return Resource.Channel + " " + Channel.Number;
            }
        }

        /// <summary>
        /// Reads and writes the model flag directly without raising PropertyChanged; chart redraw
        /// is driven by VisibilityChangedCommand.
        /// </summary>
        public bool Visible
        {
            get
            {
                return Channel.Visible;
            }
            set
            {
                Channel.Visible = value;
            }
        }

        public ChannelSetting Channel { get; set; }

        public ICommand DelChannelCommand
        {
            // Created on first access and reused afterwards, so the binding always sees the same
            // command instance.
            get { return _delChannelCommand = _delChannelCommand ?? new RelayCommand(DeleteChannel); }
        }

        private void DeleteChannel()
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.RenderStarted));
                Thread.Sleep(AppConstants.Common.PROGRESS_DIALOG_DELAY);
                // The flags are cleared on the worker thread before the Remove message is posted,
                // so Remove handlers see the channel already unchosen and hidden.
                Channel.Chosen = false;
                Channel.Visible = false;

                // BeginInvoke queues these sends on the UI thread without blocking this task.
                // Remove is sent before RenderCompleted, so the list changes before the render is
                // reported finished.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Messenger.Default.Send(new MessageVm(TypeSender.ChannelList, TypeAction.Remove));
                    Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.RenderCompleted));
                }));
            });
        }

        public ICommand VisibilityChangedCommand
        {
            get { return _visibilityChangedCommand = _visibilityChangedCommand ?? new RelayCommand(VisibilityChanged, () => true); }
        }

        private void VisibilityChanged()
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.RenderStarted));
                Thread.Sleep(AppConstants.Common.PROGRESS_DIALOG_DELAY);
               
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Messenger.Default.Send(new MessageVm(TypeSender.GridArea, TypeAction.Refresh));
                    Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.ChannelVisibilityChanged));
                    Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.RenderCompleted));
                }));
            });
        }
    }
}
