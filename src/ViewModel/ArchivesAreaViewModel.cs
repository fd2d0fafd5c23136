/*
 * Lets the user add archive files to a shared project and remove them, keeping the archive list,
 * bit sub-channels and the static time-label settings of AnnoLabelConverter consistent. Adding
 * opens a file dialog, then on a background task validates and loads the files, fills bit
 * sub-channels from their parent channel's values, and queues the UI updates and messages to the
 * dispatcher. Removing runs on the calling thread, checks whether each remaining channel now fits
 * a 16-bit mask, and creates sub-channel data when such a mask newly appears. Both paths reset the
 * label mask before notifying other views through the MVVM Light messenger, and those views read
 * it in that order.
 */
#region using

using System;

using System.Collections.Generic;

using System.Linq;

using System.Threading.Tasks;

using System.Windows;

using System.Windows.Input;

using System.Windows.Media;

using GalaSoft.MvvmLight;

using GalaSoft.MvvmLight.CommandWpf;

using GalaSoft.MvvmLight.Messaging;

using MCD200Report.Common;

using MCD200Report.Model;

using MCD200Report.ViewModel.Base;

using MCD200Report.ViewModel.Converters;

using MCD200Report.ViewModel.Notification;

using MCD200Report.Service;

using Microsoft.Win32;

#endregion

namespace MCD200Report.ViewModel
{
    /// <summary>
    ///     ViewModel для списка архивов.
    /// </summary>
    public class ArchivesAreaViewModel : BaseFrameViewModel
    {
        #region Public Methods and Operators

        /// <summary>
        ///     Добавление архивов в проект.
        /// </summary>
        public void AddArchivesToProject()
        {
            FileDialog dialog = _service.GetOpenArchiveFileDialog(string.Empty);
            // A cancelled dialog leaves the project untouched and starts no background work.
            if (!dialog.ShowDialog(Application.Current.MainWindow).Value)
            {
                return;
            }
            
            // The loading runs off the UI thread, and it reads the dialog's FileNames there after
            // the dialog has closed.
            Task.Factory.StartNew(
                () =>
                    {
                        // This message is sent from the worker thread, before validation.
                        Messenger.Default.Send(
                            new MessageVm(TypeSender.ChartArea, TypeAction.RenderStarted));

                        // When validation rejects the selection, nothing is added and no UI update
                        // is queued.
                        if (!_service.ValidateArchives(_project, dialog.FileNames))
                        {
                            return;
                        }

                        // Each selected file is added on its own, in the order the dialog returns
                        // them.
                        Array.ForEach(dialog.FileNames, file => _service.AddArchives(_project, file, true));

                        // Обработка прочитанных данных
                        foreach (var setting in _project.Channels.SelectMany(c => c.SubChannels))
                        {
                            // This runs only after all files are loaded, so bit sub-channels also
                            // read the parent values of the archives just added.
                            PrepareBinaryChannels(setting, _project);
                        }
                        
                        // The property change and the messages are queued to the UI thread. The
                        // shared time-label state is reset there too, before them, so the UI never
                        // reads it half changed.
                        Application.Current.Dispatcher.BeginInvoke(new Action(
                            () =>
                            {
                                AnnoLabelConverter.IsInitialized = false;
                                // Two or more archives select the date-bearing mask, and one or
                                // none selects the plain time mask.
                                AnnoLabelConverter.Mask = _project.Archives.Count > 1
                                    ? AnnoLabelConverter.TimeMaskWithDate
                                    : AnnoLabelConverter.TimeMask;
                                // Raising ArchiveList makes bindings call the getter again, which
                                // builds a new sorted list.
                                RaisePropertyChanged(() => ArchiveList);

                                Messenger.Default.Send(
                                    new MessageVm(TypeSender.ChannelList, TypeAction.Add));
                                Messenger.Default.Send(
                                    new MessageVm(TypeSender.ChartArea, TypeAction.RenderCompleted));
                                Messenger.Default.Send(
                                    new MessageVm(TypeSender.ArchiveList, TypeAction.Add));
                                Messenger.Default.Send(
                                    new MessageVm(TypeSender.GridArea, TypeAction.Refresh));
                            }));

                        // This setter runs on the worker thread, so it may run before the queued
                        // dispatcher action.
                        ArchiveHintVisibility = _project.Archives.Count > 0
                            ? Visibility.Hidden
                            : Visibility.Visible;
                    });
        }

        /// <summary>
        /// Only settings whose Number contains a dot are touched, and the text before the first dot
        /// names the parent channel. A chosen setting gets, in every archive, values derived from
        /// the parent's bits. An unchosen one gets an empty list.
        /// </summary>
        private static void PrepareBinaryChannels(ChannelSetting setting, Project project)
        {
            if (setting.Chosen && setting.Number.Contains("."))
            {
                // Если canNumber.битNumber и была выбрана битовая фильтрация, то разбиваем
                // значения отдельного канала, записывая 0 и 1
                var dotIndex = setting.Number.IndexOf(".", StringComparison.Ordinal);
                var number = setting.Number.Substring(0, dotIndex);
                // int.Parse throws FormatException when the text after the first dot is not an
                // integer.
                var order = int.Parse(setting.Number.Substring(dotIndex + 1));

                foreach (Archive archive in project.Archives)
                {
                    // First throws InvalidOperationException if an archive has no channel with
                    // this Guid or no channel with the parent number.
                    ChannelData channel = archive.Channels.First(c => c.Guid == setting.Guid);
                    ChannelData original = archive.Channels.First(c => c.Number == number);
                    channel.Values = original.Values.Select(
                        v =>
                            {
                                // Error and null values are copied as they are, and every other
                                // value becomes 1 or 0. For "3.2", a value of 6 (binary 110) and a
                                // mask of 65535 give 6 & (65535 & 4) = 4, which is above zero, so
                                // the result is 1. The parent's MaskValue must have a value here.
                                return new ChannelValue
                                {
                                    ValueType = v.ValueType,
                                    Value = v.IsError || !v.Value.HasValue ? v.Value : ((int)v.Value.Value & (original.MaskValue.Value & (1 << order))) > 0 ? 1 : 0,
                                    TimeStamp = v.TimeStamp,
                                    IsError = v.IsError,
                                    ErrorCode = v.ErrorCode
                                };
                            }).ToList();
                }
            }
            else if (setting.Number.Contains("."))
            {
                // Unchosen bit sub-channels are given empty data in each archive.
                foreach (Archive archive in project.Archives)
                {
                    ChannelData channel = archive.Channels.First(c => c.Guid == setting.Guid);
                    channel.Values = new List<ChannelValue>();
                }
            }
        }

        /// <summary>
        /// Nothing is cached, and each read wraps every archive in a new item sorted by name.
        /// </summary>
        public List<ArchiveItemViewModel> ArchiveList
        {
            get
            {
                return
                    _project.Archives.Select(arc => new ArchiveItemViewModel(arc, this)).
                        OrderBy(a => a.Name).ToList();
            }
        }

        public ICommand AddCommand
        {
            // The command is created on the first read and then reused.
            get { return _addCommand ?? (_addCommand = new RelayCommand(AddArchivesToProject)); }
        }

        public Visibility ArchiveHintVisibility
        {
            get { return _archiveHintVisibility; }
            set
            {
                _archiveHintVisibility = value;
                RaisePropertyChanged(() => ArchiveHintVisibility);
            }
        }

        public void RemoveArchive(Archive archive)
        {
            // Removing the last archive also clears every channel setting, so the loop below then
            // has nothing to check.
            Project.Archives.Remove(archive);

            if (!Project.Archives.Any())
            {
                Project.Channels.Clear();
            }

            // Анализируем наличие канала
            foreach (ChannelSetting channel in Project.Channels)
            {
                IEnumerable<Type> types = Project.Archives
                    .SelectMany(a => a.Channels).Where(ch => ch.Name == channel.Name)
                        .Select(ch => ch.Type);

                // Min and Max on a float sequence throw InvalidOperationException when no
                // remaining archive has a channel of this name.
                float minValue = Project.Archives
                    .SelectMany(a => a.Channels).Where(ch => ch.Name == channel.Name)
                        .Select(ch => ch.MinValue).Min();

                float maxValue = Project.Archives
                    .SelectMany(a => a.Channels).Where(ch => ch.Name == channel.Name)
                        .Select(ch => ch.MaxValue).Max();

                // A mask of 65535 is offered only when no matching channel is float-typed and all
                // limits lie within 0..65535. For example, min 0 and max 1000 give 65535, while
                // max 70000 or min -1 give null.
                int? mask = types.Contains(typeof (float)) || !(minValue >= 0) || !(maxValue <= UInt16.MaxValue) ? (int?) null : UInt16.MaxValue;
                // Only a channel that had no mask and now qualifies is changed, and masks that
                // already exist stay as they are.
                if (!channel.MaskValue.HasValue && mask.HasValue)
                {
                    channel.MaskValue = UInt16.MaxValue;
                    UpdateSubchannels(channel);
                }
            }

            // The label mask is recomputed before the messages below, just as the add path does.
            AnnoLabelConverter.IsInitialized = false;
            AnnoLabelConverter.Mask = Project.Archives.Count > 1
                ? AnnoLabelConverter.TimeMaskWithDate
                : AnnoLabelConverter.TimeMask;
            RaisePropertyChanged(() => ArchiveList);

            // The chart rebuilds the time labels first, so the analytics that ArchiveList refreshes
            // read the new ones.
            Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.ProjectArchiveChanged));
            Messenger.Default.Send(new MessageVm(TypeSender.ArchiveList, TypeAction.Remove));
            Messenger.Default.Send(new MessageVm(TypeSender.GridArea, TypeAction.Refresh));
            // With no archive left the labels are cleared.
            AnnoLabelConverter.IsInitialized = Project.Archives.Count > 0;
            ArchiveHintVisibility = Project.Archives.Count > 0
                               ? Visibility.Hidden
                               : Visibility.Visible;
        }
        
        /// <summary>
        /// Adds an empty data entry for each sub-channel other than the channel itself to every
        /// archive and gives each sub-channel a line style.
        /// </summary>
        private void UpdateSubchannels(ChannelSetting channel)
        {
            // Style numbering starts after the existing channels, so three channels and two new
            // sub-channels use default styles 3 and 4 while these stay below
            // MaxVisibleChannelsCount.
            int count = _project.Channels.Count;
            // The seed is the current millisecond, so random colours differ between runs.
            var random = new Random(DateTime.Now.Millisecond);
            
            foreach (ChannelSetting subchannel in channel.SubChannels)
            {
                foreach (Archive archive in _project.Archives)
                {
                    // The first sub-channel is the channel itself, whose data the archive holds already.
                    if (subchannel.Guid == channel.Guid) continue;
                    // Each new entry starts with no values, and PrepareBinaryChannels fills it on
                    // a later add.
                    archive.Channels.Add(new ChannelData
                                             {
                                                 Name = subchannel.Name,
                                                 Number = subchannel.Number,
                                                 Guid = subchannel.Guid,
                                                 Values = new List<ChannelValue>(), 
                                             });
                }

                if (count < AppConstants.GraphEditor.MaxVisibleChannelsCount)
                {
                    subchannel.Series = AppConstants.GraphEditor.ChannelDefaultSeriesStyle[count];
                }
                else
                {
                    // Past the limit a sub-channel gets a random colour with components from 0 to
                    // 254 and a line width of 1.
                    subchannel.Series = new ChannelSeries
                                            {
                                                Color = Color.FromRgb((byte) random.Next(255), (byte) random.Next(255), (byte) random.Next(255)),
                                                LineWidth = 1
                                            };
                }

                // The counter also advances for the sub-channel that shares the channel's Guid.
                count++;
            }
        }

        /// <summary>
        ///     Обновление состояния формы.
        /// </summary>
        public override void Refresh()
        {
            // It rebuilds the archive list and sets the hint visibility without sending any
            // messages.
            RaisePropertyChanged(() => ArchiveList);
            ArchiveHintVisibility = _project.Archives.Count > 0 ? Visibility.Hidden : Visibility.Visible;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The project and service go to the base class, and the members here reach them through
        /// it.
        /// </summary>
        public ArchivesAreaViewModel(Project project, IProjectService service)
            : base(project, service)
        {
        }

        #endregion

        #region Fields

        /// <summary>
        /// The field is empty until AddCommand is first read.
        /// </summary>
        private ICommand _addCommand;

        /// <summary>
        /// The default value is Visible until a refresh or an add or remove sets it.
        /// </summary>
        private Visibility _archiveHintVisibility;

        #endregion
    }
}
