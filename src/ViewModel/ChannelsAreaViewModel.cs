/*
 * A WPF view model for the chart's channel area that lists the chosen sub-channels and edits the
 * selected channel's series colour, line width and dash style. Selecting a channel only loads its
 * current colour, width and style into the pickers and the two preview lines. Assigning Color,
 * Width or Style from the view starts a background task that sends RenderStarted, waits, then on
 * the dispatcher sends RenderCompleted and calls the matching Set method with needUpdate true,
 * which writes the series and sends ChannelStyleChanged. ChoiceCommand opens a modal dialog for
 * choosing sub-channels, copies the chosen flags back to the project and fills or clears
 * bit-derived sub-channel values in every archive.
 */
using System;
using System.Collections.Generic;
using System.Windows.Shapes;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Xceed.Wpf.Toolkit;
using FlowDirection = System.Windows.FlowDirection;
using KnownColor = System.Drawing.KnownColor;
using Line = System.Windows.Shapes.Line;
using MCD200Report.Common;
using MCD200Report.Model;
using MCD200Report.Resources;
using MCD200Report.Service;
using MCD200Report.UIService;
using MCD200Report.View.Dialogs;
using MCD200Report.ViewModel.Base;
using MCD200Report.ViewModel.Dialogs;
using MCD200Report.ViewModel.Notification;

namespace MCD200Report.ViewModel
{
    public class ChannelsAreaViewModel : BaseFrameViewModel
    {
        /// <summary>
        /// The eight colours offered by StandardColors, in this order.
        /// </summary>
        public Color[] _colors = new Color[] {
                                                    Colors.Gray,
                                                    Colors.Black, 
                                                    Colors.Red,
                                                    Colors.Green,
                                                    Colors.Blue,
                                                    Colors.Yellow,
                                                    Colors.Orange,
                                                    Colors.Purple
                                                };

        /// <summary>
        /// Backing value for Color; it only changes inside SetColor, so a Color assignment shows up
        /// in the getter once the dispatcher callback has run.
        /// </summary>
        public Color _color = Colors.Transparent;


        public ChannelsAreaViewModel(Project project, IProjectService service)
            : base(project, service)
        {
            
            // Each preview is its own Line, because a WPF element can have only one visual parent
            // and both previews are shown at once.
            _lineWidthContent = BuildLine();
            _lineStyleContent = BuildLine();
        }
        public bool VisibleArea
        {
            // The area is shown only while the project has at least one channel.
            get { return _project.Channels.Any(); }
        }

        private ChannelItemViewModel _selectedChannel;
        private ObservableCollection<ColorItem> _standardColors;
      
        private ICommand _choiceCommand;
        private ICommand _setColorCommand;
        private ICommand _setWidthCommand;
        private ICommand _setStyleCommand;
        
        private Visibility _channelHintVisibility;

        public Visibility ChannelHintVisibility
        {
            get { return _channelHintVisibility; }
            set
            {
                _channelHintVisibility = value;
                RaisePropertyChanged("ChannelHintVisibility");
            }
        }

        /// <summary>
        /// Re-reads everything derived from the project after the channel set changes elsewhere.
        /// </summary>
        public override void Refresh()
        {
            RaisePropertyChanged("VisibleArea");
            RaisePropertyChanged("ChannelList");
            // The hint is hidden as soon as any top-level channel or any of its sub-channels is
            // chosen, and shown only when nothing is chosen.
            ChannelHintVisibility = _project.Channels.Any(e => e.Chosen || e.SubChannels.Any(ch=>ch.Chosen))
                                        ? Visibility.Hidden
                                        : Visibility.Visible;
            // Makes CommandManager query CanExecute again, so ChoiceCommand picks up the new
            // chosen count at once.
            CommandManager.InvalidateRequerySuggested();
        }
        public List<ChannelItemViewModel> ChannelList
        {
            // Flattens all channels to their sub-channels, keeps only the chosen ones and wraps
            // each in a new view model ordered by Name; every read builds new wrappers, so
            // references from an earlier read are not reused.
            get { return _project.Channels.SelectMany(ch=>ch.SubChannels).Where(c=>c.Chosen).Select(ch => new ChannelItemViewModel(ch, this)).OrderBy(a => a.Name).ToList(); }
        }

        private ObservableCollection<ColorItem> _availableColors;
        private WidthItemViewModel _width;
        private StyleItemViewModel _style;
        private List<WidthItemViewModel> _widthList;
        private List<StyleItemViewModel> _styleList;
        private Line _lineWidthContent;
        private Line _lineStyleContent;
        private bool _lineStylePopupOpen;
        private bool _lineWidthPopupOpen;
        private bool _isChannelSelected;
      
        public Line LineWidthContent
        {
            get { return _lineWidthContent; }
            set
            {
                _lineWidthContent = value;
                RaisePropertyChanged("LineWidthContent");
            }
        }
      
        public Line LineStyleContent
        {
            get { return _lineStyleContent; }
            set
            {
                _lineStyleContent = value;
                RaisePropertyChanged("LineStyleContent");
            }
        }

        /// <summary>
        /// True only while SelectedChannel is not null; the setter of SelectedChannel keeps it in
        /// step.
        /// </summary>
        public bool IsChannelSelected
        {
            get { return _isChannelSelected; }
            set
            {
                _isChannelSelected = value;
                RaisePropertyChanged("IsChannelSelected");
            }
        }
      
        public List<WidthItemViewModel> WidthList
        {
            get
            {
                // Created on first read, so SelectedChannel can index it by LineWidth - 1 even
                // before the view binds to it.
                if (_widthList == null)
                {
                    _widthList = new List<WidthItemViewModel>() {
                                                                    new WidthItemViewModel(1), 
                                                                    new WidthItemViewModel(2), 
                                                                    new WidthItemViewModel(3), 
                                                                    new WidthItemViewModel(4),
                                                                    new WidthItemViewModel(5)
                                                                };
                }
                return _widthList;
            }
            set { _widthList = value; }
        }

        public List<StyleItemViewModel> StyleList
        {
            get
            {
                // Each pattern is a WPF dash array of alternating dash and gap lengths in units of
                // stroke thickness; {5, 0} has no gap, so it draws a solid line.
                if (_styleList == null)
                {
                    _styleList = new List<StyleItemViewModel>() {
                                                                    new StyleItemViewModel(new DoubleCollection
                                                                                               {5, 0},//Сплошная линия 
                                                                                               TypeDashStyle.Solid), 
                                                                    new StyleItemViewModel(
                                                                        new DoubleCollection {4, 4},//Штриховая  
                                                                        TypeDashStyle.Dash),
                                                                    new StyleItemViewModel(
                                                                     new DoubleCollection {4, 4, 2, 4},//Штрих-пунктирная    
                                                                    TypeDashStyle.DashDot),
                                                                    new StyleItemViewModel(
                                                                        new DoubleCollection{4,4,2,4,2,4}, //Штрих-пунктирная с двумя точками
                                                                        TypeDashStyle.DashDotDot),
                                                                    new StyleItemViewModel(
                                                                        new DoubleCollection {2, 4},//Пунктирная  
                                                                        TypeDashStyle.Dot)
                                                                };
                }
                return _styleList;
            }
            set { _styleList = value; }
        }
       
        public ChannelItemViewModel SelectedChannel
        {
            get { return _selectedChannel; }
            set
            {
               // The pickers are reloaded only when the selection really changes, so setting the
               // same channel again leaves them untouched.
               if(_selectedChannel != value)
               {
                    _selectedChannel = value;
                    if (value != null)
                    {
                        // These calls use needUpdate false, so loading the pickers never writes
                        // back to the series or sends ChannelStyleChanged.
                        SetColor(value.Channel.Series.Color);
                        // LineWidth is used as a 1-based index, for example LineWidth 3 gives
                        // WidthList[2], the item for width 3; a width outside 1 to 5 throws
                        // ArgumentOutOfRangeException.
                        SetWidth(WidthList[value.Channel.Series.LineWidth - 1]);
                        // Matches on StrokeDashStyle only; if no StyleList item has the series'
                        // dash style, First throws InvalidOperationException.
                        SetStyle(StyleList.First(st => (st.LineStyle.StrokeDashStyle == value.Channel.Series.LineStyle.StrokeDashStyle)));
                    }
                    else
                    {
                        // With no selection the pickers show a transparent colour, width 1 and a
                        // default style.
                        SetColor(Colors.Transparent);
                        SetWidth(new WidthItemViewModel(1));
                        SetStyle(new StyleItemViewModel());
                    }

                    IsChannelSelected = value != null;
               }
                // Raised even when the value did not change.
                RaisePropertyChanged("SelectedChannel");
            }            
        }

        public ObservableCollection<ColorItem> StandardColors
        {
            // Builds a new collection from _colors on every read, so the view gets fresh ColorItem
            // objects each time; the setter's value is not returned by the getter.
            get
            {
                _standardColors = new ObservableCollection<ColorItem>();
                foreach(var col in _colors)
                    _standardColors.Add(new ColorItem(col,col.ToString()));
                return _standardColors;
            }

            set
            {
                _standardColors = value;
            }
        }

        public Color Color
        {
            get { return _color; }
            set 
            { 
                // The new value is captured by the lambda and applied only after the delay, on the
                // UI thread; RenderStarted and RenderCompleted bracket the wait so a progress
                // display can show for at least PROGRESS_DIALOG_DELAY.
                Task.Factory.StartNew(
                    () =>
                    {
                        Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.RenderStarted));
                        Thread.Sleep(AppConstants.Common.PROGRESS_DIALOG_DELAY);
                        Application.Current.Dispatcher.BeginInvoke(
                       new Action(
                           () =>
                           {
                               Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.RenderCompleted));
                               SetColor(value, true);
                           }));
                    });
            }
        }

        /// <summary>
        /// Updates the picker value and, when needUpdate is true and a channel is selected, also
        /// the series and the chart; without a selection only the picker changes.
        /// </summary>
        private void SetColor(Color color, bool needUpdate = false)
        {
            _color = color;
            RaisePropertyChanged("Color");
            if (needUpdate && SelectedChannel != null)
            {
                SelectedChannel.Channel.Series.Color = color;
                Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.ChannelStyleChanged));
            }
        }

        /// <summary>
        /// Besides the picker value it sets the preview line's thickness, makes its stroke black so
        /// it is visible, and closes the width popup.
        /// </summary>
        private void SetWidth(WidthItemViewModel width, bool needUpdate = false)
        {
            _width = width;
            RaisePropertyChanged("Width");
            LineWidthContent.StrokeThickness = width.Width;
            LineWidthContent.Stroke=new SolidColorBrush(Colors.Black);
            LineWidthPopupOpen = false;
            RaisePropertyChanged("LineWidthContent");
            if (needUpdate && SelectedChannel != null)
            {
                // The series receives the item's own Width, so with the list above it is a value
                // from 1 to 5.
                SelectedChannel.Channel.Series.LineWidth = width.Width;
                Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.ChannelStyleChanged));
            }
        }
        /// <summary>
        /// Copies the chosen dash array to the style preview, makes it black and closes the style
        /// popup before optionally updating the series.
        /// </summary>
        private void SetStyle(StyleItemViewModel style, bool needUpdate = false)
        {
            _style = style;
            RaisePropertyChanged("Style");
            LineStyleContent.StrokeDashArray = style.LineStyle.StrokeDashArray;
            LineStyleContent.Stroke = new SolidColorBrush(Colors.Black);
            LineStylePopupOpen = false;
            RaisePropertyChanged("LineStyleContent");
            if (needUpdate && SelectedChannel != null)
            {
                // The series gets the item's LineStyle object itself, not a copy made here.
                SelectedChannel.Channel.Series.LineStyle = style.LineStyle;
                Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.ChannelStyleChanged));
            }
        }
        public WidthItemViewModel Width
        {
            get { return _width; }
            set 
            { 
                // Same delayed pattern as Color: RenderStarted now, RenderCompleted and
                // SetWidth(value, true) on the dispatcher after PROGRESS_DIALOG_DELAY.
                Task.Factory.StartNew(
                    () =>
                    {
                        Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.RenderStarted));
                        Thread.Sleep(AppConstants.Common.PROGRESS_DIALOG_DELAY);
                        Application.Current.Dispatcher.BeginInvoke(
                            new Action(
                                () =>
                                {
                                    Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.RenderCompleted));
                                    SetWidth(value, true);
                                }));
                    });
            }
        }

        public StyleItemViewModel Style
        {
            get { return _style; }
            set
            {
                // Same delayed pattern as Color, ending in SetStyle(value, true) on the UI thread.
                Task.Factory.StartNew(
                    () =>
                    {
                        Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.RenderStarted));
                        Thread.Sleep(AppConstants.Common.PROGRESS_DIALOG_DELAY);
                        Application.Current.Dispatcher.BeginInvoke(
                            new Action(
                                () =>
                                {
                                    Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.RenderCompleted));
                                    SetStyle(value, true);
                                }));
                    });
            }
        }

        public string Palette
        {
            get { return Resource.Palette; }
        }
        public string StandardButton
        {
            get { return Resource.StandardButton; }
        }
        public string AdvancedButton
        {
            get { return Resource.Advanceds; }
        }
        public ObservableCollection<ColorItem> AvailableColors
        {
            get
            {
                // Filled once, on first read, and kept for later reads.
                if (_availableColors == null)
                {
                    _availableColors = new ObservableCollection<ColorItem>();
                    // System.Drawing known colours are converted channel by channel into WPF
                    // colours, keeping alpha.
                    var enumVals = (KnownColor[])Enum.GetValues(typeof(KnownColor));
                    foreach (var item in enumVals)
                    {
                        System.Drawing.Color aColor = System.Drawing.Color.FromKnownColor(item);
                        System.Windows.Media.Color wmColor = new System.Windows.Media.Color()
                                                                 {
                                                                     R = aColor.R,
                                                                     G = aColor.G,
                                                                     B = aColor.B,
                                                                     A = aColor.A
                                                                 };
                        _availableColors.Add(new ColorItem(wmColor, item.ToString()));
                        // The check comes after Add, so the loop stops once the 17th colour has
                        // been added and the list holds at most 17 entries.
                        if (_availableColors.Count > 16) break;
                        

                    }
                }
                return _availableColors;
            }
            set { _availableColors = value; }
        }

        public bool LineStylePopupOpen
        {
            get { return _lineStylePopupOpen; }
            set
            {
                _lineStylePopupOpen = value;
                RaisePropertyChanged("LineStylePopupOpen");
            }
        }
        public bool LineWidthPopupOpen
        {
            get { return _lineWidthPopupOpen; }
            set
            {
                _lineWidthPopupOpen = value;
                RaisePropertyChanged("LineWidthPopupOpen");
            }
        }
        /// <summary>
        /// Builds a flat horizontal preview line from x 2 to 202 at y 0, stretched to fill its
        /// host; its stroke starts transparent, so nothing is drawn until SetWidth or SetStyle sets
        /// a black stroke.
        /// </summary>
        private Line BuildLine()
        {
            var line = new Line
                           {
                               StrokeThickness = 1,
                               Stroke = new SolidColorBrush(Colors.Transparent),
                               StrokeDashCap = PenLineCap.Flat,
                               StrokeEndLineCap = PenLineCap.Flat,
                               StrokeLineJoin = PenLineJoin.Miter,
                               StrokeStartLineCap = PenLineCap.Flat,
                               X1 = 2,
                               X2 = 202,
                               Y1 = 0,
                               Y2 = 0,
                               Fill = new SolidColorBrush(Colors.Transparent),
                               Stretch = Stretch.Fill,
                               FlowDirection = FlowDirection.LeftToRight,
                               Visibility = Visibility.Visible
                           };
            return line;
        }
      
        public ICommand ChoiceCommand
        {
            // Created once on first read; CanAddChannel decides whether the dialog can be opened.
            get { return _choiceCommand ?? (_choiceCommand = new RelayCommand(ChoiceChannel, CanAddChannel)); }
        }

        private bool CanAddChannel()
        {
            
            // For example, with 3 of 10 sub-channels chosen and a limit above 3 the command is
            // enabled; with all 10 chosen, or with the chosen count at the limit, it is disabled.
            int countChosen = _project.Channels.SelectMany(ch => ch.SubChannels).Count(e => e.Chosen);
            if(countChosen < AppConstants.GraphEditor.MaxVisibleChannelsCount)
                return countChosen != _project.Channels.SelectMany(ch => ch.SubChannels).Count();
            else
                return false;
        }

        private void ChoiceChannel()
        {
            // Keeps only channels that are not chosen or that still have at least one sub-channel
            // not chosen.
            var projectChannels = _project.Channels.Where(e => !e.Chosen || e.SubChannels.Select(ch=>ch.Chosen).Contains(false)).ToList();

            // The dialog works on clones, so nothing in the project changes unless the user
            // confirms.
            var channelsAll = projectChannels.SelectMany(ch => ch.SubChannels).Select(e => e.Clone() as ChannelSetting).ToList(); 
            // Each parent's MaskValue is copied to the clone with the same Guid, so every such
            // parent has to appear among its own sub-channels; otherwise Find returns null and the
            // assignment throws.
            foreach (var channel in projectChannels)
                channelsAll.Find(ch => ch.Guid == channel.Guid).MaskValue = channel.MaskValue;

            var channelChosen = _project.Channels.SelectMany(ch => ch.SubChannels).Where(e => e.Chosen).
                                            Select(e => e.Clone() as ChannelSetting).ToList();
            var model = new ChoosingChannelsViewModel(channelsAll, channelChosen);

            var view = new ChoosingChannelsView {DataContext = model};
            var windowService = new WindowService();
            // The dialog is modal, so everything below runs only after it closes; result is true
            // only when the user confirmed.
            var result = windowService.ShowDialogNoResize(Resource.MessageAddChannel, view, WindowStyle.SingleBorderWindow);

            // The work runs off the UI thread so the progress display started by RenderStarted can
            // appear while the settings are applied.
            Task.Factory.StartNew(
                () =>
                {
                    Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.RenderStarted));
                    try
                    {                        
                        
                        if (result == true)
                        {
                            Thread.Sleep(AppConstants.Common.PROGRESS_DIALOG_DELAY);
                            foreach (ChannelSetting ch in channelsAll)
                            {
                                 // Invoke blocks this background task until the dispatcher has
                                 // applied each setting, so the settings are applied one at a time
                                 // and all of them are done before the ChannelList refresh below
                                 // is queued. A setting that fails rethrows here, into the catch.
                                 Application.Current.Dispatcher.Invoke(
                                     new Action(() =>
                                         {

                                             // Clones are matched back to project sub-channels by
                                             // Guid; First throws if none matches, and that ends
                                             // the loop early through the catch.
                                             ChannelSetting setting = _project.Channels.SelectMany(c=>c.SubChannels).First(channel => channel.Guid == ch.Guid);
                                             // A sub-channel that becomes chosen is made visible;
                                             // one that was already chosen keeps its current
                                             // Visible value.
                                             if (!setting.Chosen && ch.Chosen)
                                             {
                                                 setting.Visible = true;
                                             }
                                             setting.Chosen = ch.Chosen;
                                             PrepareBinaryChannels(setting); 
                                         }));
                            }

                            // Queued after all the Invoke calls above, so the list refresh and the
                            // Add message see every applied setting.
                            Application.Current.Dispatcher.BeginInvoke(
                                new Action(
                                    () =>
                                        {
                                            RaisePropertyChanged("ChannelList");
                                            Messenger.Default.Send(new MessageVm(TypeSender.ChannelList,
                                                                                 TypeAction.Add));
                                        }));
                        }

                    }
                    catch (Exception e)
                    {
                        // On failure completion is sent at once and the error is shown and logged;
                        // the finally block still queues its own RenderCompleted.
                        Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.RenderCompleted));
                        HelperDialogsView.CallError(Resource.MessageErrorAddingChannel, e, false);
                        if (Logger != null)
                        {
                            Logger.Error(Resource.MessageErrorAddingChannel, e);
                        }
                    }
                    finally
                    {
                        // Runs after success, after failure and also when the dialog was
                        // cancelled, so the progress display started above is always closed.
                        Application.Current.Dispatcher.BeginInvoke(
                            new Action(
                                () =>
                                
                                    {
                                        Messenger.Default.Send(new MessageVm(TypeSender.ChartArea,
                                                                             TypeAction.RenderCompleted));
                                    }));
                        
                        // Applies the same hint rule as Refresh once the choice has been applied.
                        ChannelHintVisibility = _project.Channels.Any(e => e.Chosen || e.SubChannels.Any(ch => ch.Chosen))
                                        ? Visibility.Hidden
                                        : Visibility.Visible;

                    }
                });
        }

        /// <summary>
        /// A Number with a dot names one bit of another channel: the part before the dot is the
        /// source channel's Number and the part after it is the bit index.
        /// </summary>
        private static void PrepareBinaryChannels(ChannelSetting setting)
        {
            if (setting.Chosen && setting.Number.Contains("."))
            {
                int dotIndex = setting.Number.IndexOf(".", StringComparison.Ordinal);
                var number = setting.Number.Substring(0, dotIndex);
                // For example, Number "5.2" gives source "5" and bit 2; int.Parse throws
                // FormatException if the part after the first dot is not an integer.
                var order = int.Parse(setting.Number.Substring(dotIndex + 1));

                // Both lookups use First, so every archive must contain this sub-channel by Guid
                // and a source channel with that Number.
                foreach (var arch in _project.Archives)
                {
                    var channeldata = arch.Channels.First(c => c.Guid == setting.Guid);
                    var original = arch.Channels.First(c => c.Number == number);
                    // Source values are truncated to int and masked with original.MaskValue & (1
                    // << order); for example value 13 (binary 1101) with mask bit 2 set gives 13 &
                    // 4 = 4, so the bit value is 1, otherwise 0. Values that are errors or null
                    // are copied unchanged, as are the other fields. original.MaskValue must have
                    // a value.
                    channeldata.Values =
                        original.Values.Select(
                            v => new ChannelValue
                                     {
                                         ValueType = v.ValueType,
                                         Value =
                                             (!v.IsError && v.Value.HasValue)
                                                 ? ((int) v.Value.Value &
                                                    (original.MaskValue.Value & (1 << order))) > 0 ? 1f : 0f
                                                 : v.Value,
                                         TimeStamp = v.TimeStamp,
                                         IsError = v.IsError,
                                         ErrorCode = v.ErrorCode
                                     }).ToList();
                }

            }
            else if (setting.Number.Contains("."))
            {
                // A sub-channel that is not chosen is given an empty value list in every archive
                // rather than its computed bits.
                foreach (var arch in _project.Archives)
                {
                    var channeldata = arch.Channels.First(c => c.Guid == setting.Guid);
                    channeldata.Values = new List<ChannelValue>();
                }


            }
        }

        public ICommand SetColorCommand
        {
            // Enabled only while a channel is selected; executing it runs the parameterless
            // SetColor overload below, not the Color setter.
            get { return _setColorCommand ?? (_setColorCommand = new RelayCommand(SetColor, ()=> SelectedChannel != null)); }
        }

        /// <summary>
        /// Parameterless target of SetColorCommand; its body is empty.
        /// </summary>
        private void SetColor()
        {
        }

        public ICommand SetWidthCommand
        {
            // Enabled only while a channel is selected; it runs the parameterless SetWidth
            // overload.
            get { return _setWidthCommand ?? (_setWidthCommand = new RelayCommand(SetWidth, () => SelectedChannel != null)); }
        }

        private void SetWidth()
        {
        }
        public ICommand SetStyleCommand
        {
            // Enabled only while a channel is selected; it runs the parameterless SetStyle
            // overload, whose body is empty.
            get { return _setStyleCommand ?? (_setStyleCommand = new RelayCommand(SetStyle, ()=> SelectedChannel != null)); }
        }

        private void SetStyle()
        {
        }



    }
}
