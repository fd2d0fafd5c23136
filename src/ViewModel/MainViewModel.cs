/*
 * Main window view model: it owns the current project, the five area view models built around it,
 * and the commands for the menus and toolbar. Project lifecycle commands (new, open, save, save
 * as, close) go through ProcessingClosingCfg, which offers to save unsaved changes and can stop
 * the action. Areas talk to each other only through MessageVm messages sent on the default
 * Messenger; the handler registered in the constructor sets dirty flags on the areas and refreshes
 * them. RenderStarted and RenderCompleted messages drive a busy counter that shows the busy
 * indicator. The left and bottom panels keep their expanded size in the project's LeftTab and
 * BottomTab while they are collapsed to a 23-pixel strip.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using MCD200Report.Common;
using MCD200Report.Model;
using MCD200Report.Resources;
using MCD200Report.Service;
using MCD200Report.UIService;
using MCD200Report.View;
using MCD200Report.View.Dialogs;
using MCD200Report.ViewModel.Base;
using MCD200Report.ViewModel.Converters;
using MCD200Report.ViewModel.Dialogs;
using MCD200Report.ViewModel.Events;
using MCD200Report.ViewModel.Notification;
using NLog;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Threading;
using Xceed.Wpf.Toolkit;
using Infralution.Localization.Wpf;
using System.ComponentModel;
using System.Threading.Tasks;

namespace MCD200Report.ViewModel
{
    public class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// Both services are checked for null in the constructor, so the code below uses them
        /// without checks.
        /// </summary>
        private readonly IProjectService _prjService;
        private readonly IDataService _dataService;

        /// <summary>
        /// Language handed to dialog windows opened later. It starts as Russian, matching
        /// _isRussianLocal, and the two locale commands replace it.
        /// </summary>
        private XmlLanguage _language = XmlLanguage.GetLanguage("ru-RU");

        #region Commands

        #region WindowClosingCommand

        private ICommand _windowClosingCommand;

        public ICommand WindowClosingCommand
        {
            get
            {
                return _windowClosingCommand ?? 
                    (_windowClosingCommand = new RelayCommand<CancelEventArgs>(WindowClosing));
            }
        }

        /// <summary>
        /// A false result from ProcessingClosingCfg means the user chose Cancel or the save did not
        /// finish, so the window stays open.
        /// </summary>
        private void WindowClosing(CancelEventArgs arg)
        {
            if (!ProcessingClosingCfg())
            {
                arg.Cancel = true;
            }
        }

        #endregion //WindowClosingCommand

        #region ExitCommand

        private ICommand _exitCommand;

        public ICommand ExitCommand
        {
            get
            {
                return _exitCommand ?? (_exitCommand = new RelayCommand(ExitApplication));
            }
        }

        /// <summary>
        /// Closes the main window instead of shutting the application down directly, so the
        /// window's closing handling, including the unsaved-changes prompt, still runs and can
        /// cancel.
        /// </summary>
        private void ExitApplication()
        {
            Application.Current.MainWindow.Close();
        }

        #endregion //ExitCommand

        #region HelpCommand

        private ICommand _helpCommand;

        public ICommand HelpCommand
        {
            get
            {
                return _helpCommand ?? (_helpCommand = new RelayCommand(AppHelp));
            }
        }

        private void AppHelp()
        {
            // The help file is expected in a Help folder next to the application, under the name
            // from AppConstants.
            string path = Path.Combine(AppEnviroment.ApplicationFolder, "Help", AppConstants.HelpFileName);
            // A null parent is passed, so the help viewer opens without an owner window.
            System.Windows.Forms.Help.ShowHelp(null, path);
        }

        #endregion //HelpCommand

        #region AboutCommand

        private ICommand _aboutCommand;

        public ICommand AboutCommand
        {
            get
            {
                return _aboutCommand ?? (_aboutCommand = new RelayCommand(AppAbout));
            }
        }

        private void AppAbout()
        {
            // The About dialog gets a new view model each time and opens as a fixed-size modal
            // window.
            var aboutView = new AboutView();
            var aboutVm = new AboutViewModel();
            aboutView.DataContext = aboutVm;
            new WindowService().ShowDialogNoResize("График FENMEREX МСД200", aboutView, WindowStyle.SingleBorderWindow);
        }

        #endregion //AboutCommand

        #region NewCommand

        private ICommand _newCommand;

        public ICommand NewCommand
        {
            get
            {
                return _newCommand ?? (_newCommand = new RelayCommand(CreateProject));
            }
        }

        /// <summary>
        /// Also runs from the constructor. At that point PrjHasChanged is still false, so the save
        /// prompt is skipped and a blank project is always created.
        /// </summary>
        private void CreateProject()
        {
            try
            {
                if (!ProcessingClosingCfg())
                {
                    return;
                }
                // The setter rebuilds the area view models on the UI thread before returning, so
                // the Refresh calls below act on the new areas.
                CurrentProject = new Project();
                PrjHasChanged = false;

                // The backing fields are written directly because the PanelWidth and
                // AnalyticsHeight setters ignore values while their panel is collapsed and also
                // rewrite the project's tab settings.
                _panelWidth = new GridLength(AppConstants.MainView.DEFAULT_LEFT_PANEL_WIDTH);
                _isExpandedPanel = true;

                _width = new GridLength(AppConstants.MainView.DEFAULT_LEFT_PANEL_WIDTH);
                CurrentProject.LeftTab = new ExpanderSettings(IsExpandedPanel, _width);
                RaisePropertyChanged(() => IsExpandedPanel);
                RaisePropertyChanged(() => PanelWidth);

                // A new project starts with the analytics panel collapsed to its 23-pixel strip.
                // _height keeps the default height that expanding the panel will restore.
                _analyticsHeight = new GridLength(23);
                _isExpandedAnalytics = false;
                _height = new GridLength(AppConstants.MainView.DEFAULT_ANALYTICS_PANEL_HEIGHT);
                CurrentProject.BottomTab = new ExpanderSettings(IsExpandedAnalytics, _height);
                RaisePropertyChanged(() => IsExpandedAnalytics);
                RaisePropertyChanged(() => AnalyticsHeight);

                ArchivesArea.Refresh();
                ChannelsArea.Refresh();
                ChartArea.Refresh();
                GridArea.Refresh();
                AnalyticsArea.Refresh();
            }
            catch (Exception ex)
            {
                HelperDialogsView.CallError(Resource.MessageErrorCreationProject, ex);
                if (Logger != null)
                {
                    Logger.Error(Resource.MessageErrorCreationProject, ex);
                }
            }
        }

        #endregion //NewCommand

        #region OpenCommand

        private ICommand _openCommand;

        public ICommand OpenCommand
        {
            get
            {
                return _openCommand ?? (_openCommand = new RelayCommand(OpenProject));
            }
        }

        /// <summary>
        /// The file dialog runs on the UI thread. Loading and the panel restore run on a worker
        /// task, so the busy indicator can show while a large project is read.
        /// </summary>
        private void OpenProject()
        {
            if (!ProcessingClosingCfg())
            {
                return;
            }
            var fd = _prjService.GetOpenPrjFileDialog(string.Empty);
            var dialogResult = fd.ShowDialog(Application.Current.MainWindow);
            // A cancelled dialog returns false, and the current project stays open untouched.
            if (!dialogResult.Value)
                return;

            Task.Factory.StartNew(() =>
            {
                // This start is matched by a RenderCompleted either at the end of the UI work
                // below or in the fault continuation, so the busy count returns to its earlier
                // value.
                Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.RenderStarted));
                var newProject = _prjService.LoadProject(fd.FileName);
                // A null result leaves the previous project in place, and the rest of the method
                // restores that project's panels instead.
                if (newProject != null)
                {
                    CurrentProject = newProject;
                }

                // Error auto-correction is a per-project setting, so it is applied again to the
                // data just loaded.
                if (CurrentProject.AutoCorrect)
                {
                    _dataService.SetAutoCorrectError(CurrentProject);
                }
                _isExpandedPanel = CurrentProject.LeftTab.IsExpanded;

                _width = CurrentProject.LeftTab.Width;
                // The flag lets PanelWidth accept the value even when the restored panel is
                // collapsed. In that case the strip is 23 pixels, and the setter writes _width
                // back into LeftTab, so the expanded width survives.
                _updateFromIsExpandedProperty = true;
                PanelWidth = IsExpandedPanel ? _width : new GridLength(23);
                _updateFromIsExpandedProperty = false;
                RaisePropertyChanged(() => IsExpandedPanel);

                // The bottom panel follows the same steps. BottomTab stores the panel's height in
                // its Width member.
                _isExpandedAnalytics = CurrentProject.BottomTab.IsExpanded;
                _height = CurrentProject.BottomTab.Width;
                _updateFromIsExpandedProperty = true;
                AnalyticsHeight = IsExpandedAnalytics ? _height : new GridLength(23);
                _updateFromIsExpandedProperty = false;
                RaisePropertyChanged(() => IsExpandedAnalytics);

                // Replacing the project and restoring panels change LeftTab and BottomTab, so the
                // loaded project is marked unchanged afterwards.
                PrjHasChanged = false;

                // Converter state and area refreshes touch UI-bound objects, so they are queued to
                // the dispatcher. The worker does not wait for them.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    AnnoLabelConverter.IsInitialized = false;
                    // Labels include the date only when the project has more than one archive.
                    // With one archive TimeMask is used; with two or more, TimeMaskWithDate.
                    AnnoLabelConverter.Mask = CurrentProject.Archives.Count > 1 ? AnnoLabelConverter.TimeMaskWithDate : AnnoLabelConverter.TimeMask;
                    ArchivesArea.Refresh();
                    ChannelsArea.Refresh();
                    ChartArea.Refresh();

                    GridArea.Refresh();
                    AnalyticsArea.Refresh();

                    Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.Refresh));
                    Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.RenderCompleted));
                    // Tells the chart the analytics panel's restored state, which the handler
                    // stores in ChartArea.AnalyticsViewVisibility before the chart redraws.
                    Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.AnalyticsViewStateChanged,
                        new AnalyticsViewStateArgs(CurrentProject.BottomTab.IsExpanded)));
                }));
            }).ContinueWith(task =>
            {
                // A project that fails to load ends the busy state and shows why.
                Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.RenderCompleted));
                // The task's exception is an AggregateException, and the loader's own exception is
                // its inner exception.
                HelperDialogsView.CallError(Resource.MessageErrorLoadingProject, task.Exception.InnerException);
                if (Logger != null)
                {
                    Logger.Error(Resource.MessageErrorLoadingProject, task.Exception.InnerException);
                }
            }, TaskContinuationOptions.OnlyOnFaulted);

        }

        #endregion //OpenCommand

        #region SaveCommand

        private ICommand _saveCommand;

        public ICommand SaveCommand
        {
            get
            {
                // The command is enabled only while the project has unsaved changes.
                return _saveCommand ?? (_saveCommand = new RelayCommand(SaveProject, () => PrjHasChanged));
            }
        }

        private void SaveProject()
        {
            try
            {
                // A project that has never been saved has no path, so saving turns into Save As,
                // which asks for a file name.
                if (string.IsNullOrEmpty(CurrentProject.FileNamePath))
                {
                    SaveAsProject();
                }
                else
                {
                    _prjService.SaveProject(CurrentProject);
                    // Save As clears the flag itself, only when a file was written.
                    PrjHasChanged = false;
                }
            }
            catch (Exception ex)
            {
                HelperDialogsView.CallError(Resource.MessageErrorSavingProject, ex);
                if (Logger != null)
                {
                    Logger.Error(Resource.MessageErrorSavingProject, ex);
                }
            }
        }

        #endregion //SaveCommand

        #region SaveAsCommand

        private ICommand _saveAsCommand;

        public ICommand SaveAsCommand
        {
            get
            {
                return _saveAsCommand ?? (_saveAsCommand = new RelayCommand(SaveAsProject, () => (null != CurrentProject)));
            }
        }

        /// <summary>
        /// When the dialog is cancelled or writing throws, PrjHasChanged stays set.
        /// ProcessingClosingCfg relies on this to keep the user in the project.
        /// </summary>
        private void SaveAsProject()
        {
            try
            {
                // The dialog opens on the current path, which is empty for a project never saved.
                var fd = _prjService.GetSavePrjFileDialog(CurrentProject.FileNamePath);
                var opRes = fd.ShowDialog(Application.Current.MainWindow);
                if (!opRes.Value)
                    return;

                // This overload writes to the chosen file. The path and name the project holds
                // afterwards come from the service.
                _prjService.SaveProject(CurrentProject, fd.FileName);
                PrjHasChanged = false;
                // The title is built from CurrentProject.Name, so it is raised again after the
                // save.
                RaisePropertyChanged(() => MainWindowsTitle);
            }
            catch (Exception ex)
            {
                HelperDialogsView.CallError(Resource.MessageErrorSavingProject, ex);
                if (Logger != null)
                {
                    Logger.Error(Resource.MessageErrorSavingProject, ex);
                }
            }
        }

        #endregion //SaveAsCommand

        #region PrintCommand

        private ICommand _printCommand;

        public ICommand PrintCommand
        {
            get
            {
                // Print, report, export and the two settings dialogs are enabled only while the
                // project holds at least one archive.
                return _printCommand ?? (_printCommand = new RelayCommand(PrintProject, () => ArchiveExist));
            }
        }

        private void PrintProject()
        {
        }

        #endregion //PrintCommand

        #region ReportCommand

        private ICommand _reportCommand;

        public ICommand ReportCommand
        {
            get
            {
                return _reportCommand ?? (_reportCommand = new RelayCommand(CreateReport, () => ArchiveExist));
            }
        }

        /// <summary>
        /// The wizard dialog is modal. The busy count is raised before it opens and lowered in
        /// finally, so an error in the wizard still clears the indicator.
        /// </summary>
        private void CreateReport()
        {
            Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.RenderStarted));
            try
            {
                var vmReport = new ReportWizardViewModel(CurrentProject, _dataService);
                var wReport = new ReportWizardView();
                // The wizard starts on the chart's visible X range, not on the full data range.
                vmReport.XMin = ChartArea.XMin;
                vmReport.XMax = ChartArea.XMax;
                wReport.DataContext = vmReport;

                new WindowService().ShowDialogMaximized(Resource.MessageReportMaster, wReport, WindowStyle.SingleBorderWindow);
            }
            catch (Exception ex)
            {
                HelperDialogsView.CallError(Resource.MessageErrorInReportWizard, ex);
                if (Logger != null)
                {
                    Logger.Error(Resource.MessageErrorInReportWizard, ex);
                }
            }
            finally
            {
                Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.RenderCompleted));
            }
        }

        #endregion //ReportCommand

        #region ExportToImageCommand

        private ICommand _exportToImageCommand;
        public static Bitmap ExportImage = new Bitmap(45, 45);

        public ICommand ExportToImageCommand
        {
            get
            {
                return _exportToImageCommand ?? (_exportToImageCommand = new RelayCommand(ExportToImage, () => ArchiveExist));
            }
        }
        private static Logger logger = LogManager.GetCurrentClassLogger();



        private Bitmap RenderLegend()
        {
            // The image path is the project's relative reporting path under the user's
            // application-data folder.
            var filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), CurrentProject.Reporting.LegendImagePath);
            // SaveToPng appends ".png" itself, so the extension is stripped first. For example,
            // "Reports\legend.png" becomes "Reports\legend", and the file written is
            // "Reports\legend.png" again. The bitmap is then taken from that file through
            // LoadImageCopy.
            ChartAreaViewModel.SaveToPng(ChartAreaViewModel.Legend, new System.Windows.Size(ChartAreaViewModel.Legend.ActualWidth, ChartAreaViewModel.Legend.ActualHeight), filePath.Replace(".png", ""));
            return ChartAreaViewModel.LoadImageCopy(filePath);
        }

        private Bitmap RenderRange()
        {
            // Same steps as RenderLegend, for the range strip, using RangeImagePath.
            var filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), CurrentProject.Reporting.RangeImagePath);
           ChartAreaViewModel.SaveToPng(ChartAreaViewModel.Range, new System.Windows.Size(ChartAreaViewModel.Range.ActualWidth, ChartAreaViewModel.Range.ActualHeight), filePath.Replace(".png", ""));
            return ChartAreaViewModel.LoadImageCopy(filePath);
        }

        private Bitmap RenderChart()
        {
            // Same steps as RenderLegend, for the chart itself, using ChartImagePath.
            var filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), CurrentProject.Reporting.ChartImagePath);
            ChartAreaViewModel.SaveToPng(ChartAreaViewModel.Chart, new System.Windows.Size(ChartAreaViewModel.Chart.ActualWidth, ChartAreaViewModel.Chart.ActualHeight), filePath.Replace(".png", ""));
            return ChartAreaViewModel.LoadImageCopy(filePath);
        }

        /// <summary>
        /// Stacks the chart, legend and range images vertically into one bitmap sized to the
        /// chart's width. For example, a chart of 875×400 with a 30-pixel legend and a 20-pixel
        /// range gives 875×450. If any step fails, the export gets the error, so no blank image is
        /// saved in place of the chart.
        /// </summary>
        private Bitmap ChartImageSave
        {
            get {
                // The three source bitmaps are disposed once they are composed. The composite is
                // returned undisposed, and the caller owns it.
                using (var chart = RenderChart())
                using (var legend = RenderLegend())
                using (var range = RenderRange())
                {
                    // The sum of the three heights gives the stack. Width is the chart's width
                    // only, so a wider legend or range is cut off on the right.
                    var height = chart.Height + legend.Height + range.Height;
                    var width = chart.Width;
                    var img = new Bitmap(width, height);
                    using (var g = Graphics.FromImage(img))
                    using (System.Drawing.Pen borderColor = new System.Drawing.Pen(System.Drawing.Color.White, 2))
                    {
                        // The white 2-pixel frame is drawn first, so the three images paint over
                        // it wherever they overlap.
                        g.DrawRectangle(borderColor, 0, 0, width, height);
                        g.DrawImageUnscaled(chart, new System.Drawing.Point(0, 0));
                        g.DrawImageUnscaled(legend, new System.Drawing.Point(0, chart.Height));
                        g.DrawImageUnscaled(range, new System.Drawing.Point(0, chart.Height + legend.Height));
                    }

                    return img;
                }
            }
        
           
        }
        
        /// <summary>
        /// Renders a WPF element into a PNG stream at the requested size. The element's layout
        /// transform and margin are changed only for the render and put back afterwards.
        /// </summary>
        public static void Screenshot(FrameworkElement frameworkElement, System.Windows.Size size, Stream stream)
        {
           
            // A zero width or height would give an empty bitmap, so nothing is written and the
            // stream stays empty.
            if (Math.Abs(size.Height) < float.Epsilon || Math.Abs(size.Width) < float.Epsilon)
                return;

            Transform layoutTransform = frameworkElement.LayoutTransform;
         
            // The layout transform is removed so the render uses the element's untransformed size.
            frameworkElement.LayoutTransform = null;

            Thickness margin = frameworkElement.Margin;
            // The left and top margins are moved into the right and bottom ones, so the content
            // starts at the bitmap's origin. For example, margin (10, 5, 20, 15) becomes (0, 0,
            // 10, 10).
            frameworkElement.Margin = new Thickness(0, 0,
             margin.Right - margin.Left, margin.Bottom - margin.Top);
            frameworkElement.Measure(size);
          
            // Convert.ToInt32 rounds halves to even, so a width of 100.5 becomes 100 and 101.5
            // becomes 102.
            var width = Convert.ToInt32(size.Width);
            var height = Convert.ToInt32(size.Height);
            // 96 DPI matches WPF device-independent units, so one unit of the size is one pixel.
            RenderTargetBitmap bmp = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);          
            bmp.Render(frameworkElement);
           
            // Restored before encoding, so the element's on-screen layout is changed only for the
            // moment of the render.
            frameworkElement.LayoutTransform = layoutTransform;
            frameworkElement.Margin = margin;

            PngBitmapEncoder encoder = new PngBitmapEncoder { Interlace = PngInterlaceOption.On };          
            encoder.Frames.Add(BitmapFrame.Create(bmp));
            encoder.Save(stream);
        }

        /// <summary>
        /// The screenshot runs on the UI thread, and the caller waits until the file is written and
        /// closed. Errors are logged only, so the caller does not learn of them.
        /// </summary>
        public void SaveToPng(FrameworkElement frameworkElement, System.Windows.Size size, string fileName)
        {            
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                   
                    // FileMode.Create overwrites any file from an earlier export.
                    using (var stream = new FileStream(String.Format("{0}.png", fileName), FileMode.Create))
                    {                       
                        Screenshot(frameworkElement, size, stream);
                    }
                }
                catch (Exception ex)
                {
                    if (Logger != null)
                    {
                        Logger.Error(Resource.MessageErrorConfigureAutoCorrection, ex);
                    }
                }
            })).Wait();
        }

        private void ExportToImage()
        {
            try
            {
                // Chart data points are reset before the chart is captured.
                ChartArea.ResetDataPoints();
                var save = new System.Windows.Forms.SaveFileDialog();
                save.FileName = CurrentProject.Name;
                save.Filter = "PNG|*.png|BMP|*.bmp|JPEG|*.jpg";
                if (save.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // FilterIndex is 1-based and follows the filter string: 2 is BMP, 3 is JPEG,
                    // and anything else, including 1, saves PNG.
                    var format = save.FilterIndex == 2 ? ImageFormat.Bmp : save.FilterIndex == 3 ? ImageFormat.Jpeg : ImageFormat.Png;
                    // The composite bitmap is built only after the user has chosen a file, and
                    // disposed once it is written.
                    using (var image = ChartImageSave)
                    {
                        image.Save(save.FileName, format);
                    }
                }
            }
            catch (System.Exception ex)
            {
                HelperDialogsView.CallError(Resource.MessageErrorInExport, ex);
                if (Logger != null)
                {
                    Logger.Error(Resource.MessageErrorInExport, ex);
                }
            }
        }

        #endregion //ExportToImageCommand

        #region ErrorsAutoReplaceCommand

        private ICommand _errorsAutoReplaceCommand;

        public ICommand ErrorsAutoReplaceCommand
        {
            get
            {
                return _errorsAutoReplaceCommand ?? (_errorsAutoReplaceCommand = new RelayCommand(ErrorsAutoReplaceSettings, () => ArchiveExist));
            }
        }

        private void ErrorsAutoReplaceSettings()
        {
            try
            {
                var autoCorrectVm = new AutoCorrectSettingsViewModel(CurrentProject);
                AutoCorrectSettingsView autoCorrect = new AutoCorrectSettingsView() { DataContext = autoCorrectVm };
                var windowsService = new WindowService() { Language = this._language };
                bool? dialogResult = windowsService.ShowDialogNoResize(Resource.MessageConfigureAutoCorrection, autoCorrect, WindowStyle.ToolWindow);
                // Only an explicit OK applies the correction. Cancel or closing the dialog, which
                // gives false or null, resets the corrected values.
                if (dialogResult.HasValue && dialogResult.Value)
                {
                    _dataService.SetAutoCorrectError(CurrentProject);
                }
                else
                {
                    _dataService.ResetAutoCorrectError(CurrentProject);
                }
                // Sent in both branches. The chart rebuilds all its layers and the project is
                // marked changed, even after a cancel.
                Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.ProjectArchiveChanged));
            }
            catch (Exception ex)
            {
                HelperDialogsView.CallError(Resource.MessageErrorConfigureAutoCorrection, ex);
                if (Logger != null)
                {
                    Logger.Error(Resource.MessageErrorConfigureAutoCorrection, ex);
                }
            }
        }

        #endregion //ErrorsAutoReplaceCommand

        #region ChartGridCommand

        private ICommand _gridCommand;

        public ICommand ChartGridCommand
        {
            get
            {
                return _gridCommand ?? (_gridCommand = new RelayCommand(GridConfigure, () => ArchiveExist));
            }
        }

        private void GridConfigure()
        {
            try
            {
                var gridVm = new GridLinesViewModel(CurrentProject);
                GridLinesView grid = new GridLinesView() { DataContext = gridVm };
                // The dialog gets the language of the currently chosen locale.
                var windowsService = new WindowService() { Language = this._language };
                windowsService.ShowDialogNoResize("Настройка количества линий сетки графика", grid, WindowStyle.ToolWindow);
                // Sent whatever the dialog returns, so the chart redraws with the grid settings
                // now in the project.
                Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.VisibleRangeChanged));
            }
            catch (Exception ex)
            {
                HelperDialogsView.CallError(Resource.MessageGridLinesConfigure, ex);
                if (Logger != null)
                {
                    Logger.Error(Resource.MessageGridLinesConfigure, ex);
                }
            }
        }

        #endregion //ChartGridCommand

        #region SetRuLocalCommand

        private ICommand _setRuLocalCommand;

        public ICommand SetRuLocalCommand
        {
            get
            {
                return _setRuLocalCommand ?? (_setRuLocalCommand = new RelayCommand(SetRuLocal));
            }
        }

        private void SetRuLocal()
        {
            // The flag only feeds IsRussiaLocalisation, which is raised below.
            _isRussianLocal = true;
            // CultureManager switches the UI resources. _language is passed to the dialogs that
            // are opened later.
            CultureManager.UICulture = new CultureInfo("ru-RU");
            _language = XmlLanguage.GetLanguage("ru-RU");
            RaisePropertyChanged(() => IsRussiaLocalisation);
        }

        #endregion //SetRuLocalCommand

        #region SetEnLocalCommand

        private ICommand _setEnLocalCommand;

        public ICommand SetEnLocalCommand
        {
            get
            {
                return _setEnLocalCommand ?? (_setEnLocalCommand = new RelayCommand(SetEnLocal));
            }
        }

        private void SetEnLocal()
        {
            _isRussianLocal = false;
            // The UI culture is neutral "en", while the dialogs get the specific "en-US" language.
            CultureManager.UICulture = new CultureInfo("en");
            _language = XmlLanguage.GetLanguage("en-US");
            RaisePropertyChanged(() => IsRussiaLocalisation);
        }

        #endregion //SetEnLocalCommand

        #endregion //Commands

        #region Fields

        private bool _prjHasChanged;
        private Project _curProject;

        /// <summary>
        /// The area view models are built in SetViewModels. ChartArea is kept across projects,
        /// while the others are recreated for each project.
        /// </summary>
        private ArchivesAreaViewModel _archivesArea;
        private ChannelsAreaViewModel _channelsArea;
        /// <summary>
        /// Static, so the chart view model is shared by every MainViewModel instance and outlives
        /// the project it was built for.
        /// </summary>
        public static ChartAreaViewModel _chartArea;
        private AnalyticsAreaViewModel _analyticsArea;
        private GridAreaViewModel _gridArea;

        /// <summary>
        /// Number of RenderStarted messages still waiting for their RenderCompleted. The indicator
        /// is busy while it is above zero.
        /// </summary>
        private int _busyCount;
        /// <summary>
        /// Set by OnInitialized from the BusyIndicator control. It must be set before the first
        /// busy count change, since BusyCount uses it without a check.
        /// </summary>
        private static BusyIndicator _busyIndicator;
        /// <summary>
        /// Set only around internal PanelWidth and AnalyticsHeight writes, so those setters accept
        /// a value while their panel is collapsed.
        /// </summary>
        private bool _updateFromIsExpandedProperty;
        private bool _isRussianLocal = true;
        /// <summary>
        /// _width and _height hold the expanded left-panel width and analytics height, kept while
        /// the panel is collapsed and restored when it expands.
        /// </summary>
        private GridLength _width;
        private GridLength _height;

        #endregion //Fields

        #region Construct

        public MainViewModel(IProjectService prjService, IDataService dataService)
        {
            if (prjService == null) throw new ArgumentNullException("prjService");
            if (dataService == null) throw new ArgumentNullException("dataService");

            _prjService = prjService;
            _dataService = dataService;

            // All cross-area traffic arrives here. The Sender selects the area, and the Action
            // selects what changed. Each area is checked for null because the handler can run
            // while SetViewModels is replacing them.
            Messenger.Default.Register<MessageVm>(this,
                (message) =>
                {
                    switch (message.Sender)
                    {
                        case TypeSender.ArchiveList:
                            switch (message.Action)
                            {
                                case TypeAction.Add:
                                case TypeAction.Remove:
                                    // Adding or removing an archive changes the data, so
                                    // auto-correction is applied again before the channel list
                                    // refreshes.
                                    if (CurrentProject != null && CurrentProject.AutoCorrect)
                                    {
                                        _dataService.SetAutoCorrectError(CurrentProject);
                                    }
                                    if (ChannelsArea != null)
                                    {
                                        ChannelsArea.Refresh();
                                    }
                                    PrjHasChanged = true;
                                    break;
                            }
                            // The grid and analytics updates run for every ArchiveList message,
                            // not only Add and Remove. A message with no arguments refreshes the
                            // grid on its current range.
                            if (GridArea != null)
                            {
                                // A null Args is cast to null and skipped, but Args of another
                                // type throws here.
                                var args = (GridRefreshArgs)message.Args;
                                if (args != null)
                                {
                                    GridArea.LeftRange = args.Left;
                                    GridArea.RightRange = args.Right;
                                }
                                GridArea.Refresh();
                            }
                            if (AnalyticsArea != null)
                            {
                                AnalyticsArea.Refresh();
                                // Analytics follows the chosen sub-channels of all channels,
                                // flattened into one list. For example, two channels with 3 and 2
                                // sub-channels, of which 1 and 2 are chosen, give a list of 3.
                                AnalyticsArea.Channels = _curProject.Channels.SelectMany(ch => ch.SubChannels).Where(ch => ch.Chosen).ToList();
                            }
                            break;
                        case TypeSender.ChannelList:
                            switch (message.Action)
                            {
                                case TypeAction.Add:
                                case TypeAction.Remove:
                                    if (ChannelsArea != null)
                                    {
                                        ChannelsArea.Refresh();
                                    }
                                    if (GridArea != null)
                                    {
                                        GridArea.Refresh();
                                    }
                                    if (ChartArea != null)
                                    {
                                        // A new channel may bring data the chart has not loaded,
                                        // so Add also sets the archive flag, while Remove only
                                        // changes visibility.
                                        if (message.Action == TypeAction.Add)
                                        {
                                            ChartArea.ProjectArchiveChanged = true;
                                        }
                                        ChartArea.ChannelVisibilityChanged = true;
                                        ChartArea.Refresh();
                                    }
                                    if (AnalyticsArea != null)
                                    {
                                        AnalyticsArea.Refresh();
                                        AnalyticsArea.Channels = _curProject.Channels.SelectMany(ch => ch.SubChannels).Where(ch => ch.Chosen).ToList();
                                    }
                                    PrjHasChanged = true;
                                    break;
                            }
                            break;
                        case TypeSender.GridArea:
                            if (message.Action == TypeAction.Refresh)
                            {
                                if (GridArea != null)
                                {
                                    var args = (GridRefreshArgs)message.Args;
                                    if (args != null)
                                    {
                                        GridArea.LeftRange = args.Left;
                                        GridArea.RightRange = args.Right;
                                    }
                                    GridArea.Refresh();
                                }
                            }
                            break;
                        case TypeSender.ChartArea:
                            // The first three actions form an else-if chain. The later ifs are
                            // tested on their own, so one message can match only one of them,
                            // since Action has a single value.
                            if (message.Action == TypeAction.Refresh)
                            {
                                if (ChartArea != null)
                                {
                                    ChartArea.Refresh();
                                }
                            }
                            else if (message.Action == TypeAction.AnalyticsSelectedTabChanged)
                            {
                                // The tab-change message must carry AnalyticsTabChangedArgs. It is
                                // read without a null check.
                                var args = (AnalyticsTabChangedArgs)message.Args;
                                if (ChartArea != null)
                                {
                                    ChartArea.ChannelAnalyticsChanged = true;
                                    ChartArea.AnalyticsSelectedTabIndex = args.SelectedTabIndex;
                                    ChartArea.Refresh();
                                }
                            }
                            else if (message.Action == TypeAction.AnalyticsViewStateChanged)
                            {
                                var args = (AnalyticsViewStateArgs)message.Args;
                                if (ChartArea != null)
                                {
                                    ChartArea.ChannelAnalyticsChanged = true;
                                    ChartArea.AnalyticsViewVisibility = args.IsExpanded;
                                    ChartArea.Refresh();
                                }
                            }
                            // An archive change invalidates every chart layer, so all four flags
                            // are set, the chart is made visible, and the project becomes dirty.
                            if (message.Action == TypeAction.ProjectArchiveChanged)
                            {
                                if (ChartArea != null)
                                {
                                    ChartArea.ProjectArchiveChanged = true;
                                    ChartArea.ChannelVisibilityChanged = true;
                                    ChartArea.ChannelStyleChanged = true;
                                    ChartArea.ChannelAnalyticsChanged = true;

                                    ChartArea.Visible = true;
                                    ChartArea.Refresh();
                                }
                                PrjHasChanged = true;
                            }
                            // Visibility and style changes are saved with the project, so they
                            // mark it dirty. Analytics and range changes below redraw only.
                            if (message.Action == TypeAction.ChannelVisibilityChanged)
                            {
                                if (ChartArea != null)
                                {
                                    ChartArea.ChannelVisibilityChanged = true;
                                    ChartArea.Refresh();
                                }
                                PrjHasChanged = true;
                            }
                            if (message.Action == TypeAction.ChannelStyleChanged)
                            {
                                // A style change also redraws the analytics overlay, which uses
                                // the channel styles.
                                if (ChartArea != null)
                                {
                                    ChartArea.ChannelStyleChanged = true;
                                    ChartArea.ChannelAnalyticsChanged = true;
                                    ChartArea.Refresh();
                                }
                                PrjHasChanged = true;
                            }
                            if (message.Action == TypeAction.ChannelAnalyticsChanges)
                            {
                                if (ChartArea != null)
                                {
                                    ChartArea.ChannelAnalyticsChanged = true;
                                    ChartArea.Refresh();
                                }
                            }
                            if (message.Action == TypeAction.VisibleRangeChanged)
                            {
                                if (ChartArea != null)
                                {
                                    ChartArea.VisibleRangeChanged = true;
                                    ChartArea.Refresh();
                                }
                            }
                            // The count is read and written on the UI thread, so messages from a
                            // worker and from the UI thread never lose a count.
                            if (message.Action == TypeAction.RenderStarted)
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() => BusyCount++));
                            }
                            if (message.Action == TypeAction.RenderCompleted)
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    // Completions are ignored once the count is zero, so an extra
                                    // RenderCompleted cannot push it negative.
                                    if (BusyCount > 0)
                                    {
                                        BusyCount--;
                                    }
                                }));
                            }
                            break;
                        case TypeSender.AnalyticsArea:
                            if (message.Action == TypeAction.Refresh)
                            {
                                if (AnalyticsArea != null)
                                {
                                    // The same boundaries go to both the extremum and out-of-range
                                    // views, so both analyze the same X range.
                                    var args = (AnalyticsRefreshArgs)message.Args;
                                    if (args != null)
                                    {
                                        AnalyticsArea.ExtremumArea.LeftBoundary = args.Left;
                                        AnalyticsArea.ExtremumArea.RightBoundary = args.Right;
                                        AnalyticsArea.OutOfRangeArea.LeftBoundary = args.Left;
                                        AnalyticsArea.OutOfRangeArea.RightBoundary = args.Right;
                                    }
                                    AnalyticsArea.Refresh();
                                }
                            }
                            break;
                        case TypeSender.OutOfRangeArea:
                            if (message.Action == TypeAction.Refresh)
                            {
                                // OutOfRangeArea is read through AnalyticsArea, which holds the
                                // out-of-range view model.
                                if (OutOfRangeArea != null)
                                {
                                    var args = (RangeRefreshArgs)message.Args;
                                    if (args != null)
                                    {
                                        OutOfRangeArea.LowerBoundary = args.LowerBoundary;
                                        OutOfRangeArea.UpperBoundary = args.UpperBoundary;
                                    }
                                    OutOfRangeArea.Refresh();
                                }
                            }
                            break;
                        // No action is taken for the report sender.
                        case TypeSender.AnalyticsReport:
                            break;
                    }
                });

            // Builds the starting blank project and its area view models. It needs
            // Application.Current, because the CurrentProject setter uses its dispatcher.
            NewCommand.Execute(null);
        }

        #endregion //Construct

        #region ProcessingClosingCfg

        /// <summary>
        /// Работает при создании нового проекта, открытии нового проекта и закрытии приложения
        /// </summary>
        /// <returns>Продолжит ли работу или нет</returns>
        private bool ProcessingClosingCfg(bool starting = false)
        {
            // Without unsaved changes the action goes ahead with no prompt.
            if (PrjHasChanged)
            {
                string msg = string.Format(Resource.MessageYouWantSaveProject, CurrentProject.Name);
                // Yes/No/Cancel: Yes saves first, No drops the changes, Cancel stops the action.
                var resultDialog = HelperDialogsView.CallQuestionYesNoCancel(msg, "График FENMEREX МСД200");

                switch (resultDialog)
                {
                    case MessageBoxResult.OK:
                    case MessageBoxResult.Yes:
                        // A save that was cancelled or failed leaves PrjHasChanged set: the user stays.
                        SaveProject();
                        if (PrjHasChanged)
                        {
                            return false;
                        }
                        break;

                    case MessageBoxResult.No:
                        break;

                    case MessageBoxResult.Cancel:
                        return false;
                }
            }
            // Any dialog result not handled above, such as None, also lets the action go ahead.
            return true;
        }

        #endregion //ProcessingClosingCfg

        #region Properties

        /// <summary>
        /// Starts at the default width, and CreateProject sets it again for each new project.
        /// </summary>
        private GridLength _panelWidth = new GridLength(AppConstants.MainView.DEFAULT_LEFT_PANEL_WIDTH);

        public GridLength PanelWidth
        {
            get
            {
                return _panelWidth;
            }
            set
            {
                // While the panel is collapsed, writes from the splitter or binding are dropped,
                // so the 23-pixel strip can only be left by expanding the panel.
                if (!IsExpandedPanel && !_updateFromIsExpandedProperty)
                    return;

                // Widths below 23 pixels are raised to 23, the collapsed strip size. For example,
                // 10 becomes 23, and 250 is kept.
                if (value.Value < 23)
                {
                    _panelWidth = new GridLength(23);
                }
                else
                {
                    _panelWidth = value;
                }
                RaisePropertyChanged(() => PanelWidth);

                if (CurrentProject != null)
                {
                    // While collapsed, the project keeps the expanded width held in _width.
                    CurrentProject.LeftTab = new ExpanderSettings(IsExpandedPanel, IsExpandedPanel ? _panelWidth : _width);
                }
                Console.WriteLine(string.Format("{0} {1}", PanelWidth.Value, PanelWidth.GridUnitType));
            }
        }

        /// <summary>
        /// Признак того, что текущий проект был изменён/сохранён
        /// </summary>
        public bool PrjHasChanged
        {
            get { return _prjHasChanged; }
            set
            {
                // Raised on every write, including a write of the same value, so bindings and
                // SaveCommand's enabled state follow it.
                _prjHasChanged = value;
                RaisePropertyChanged(() => PrjHasChanged);
            }
        }

        /// <summary>
        /// Текущий проект
        /// </summary>
        public Project CurrentProject
        {
            get { return _curProject; }
            set
            {
                // Set before SetViewModels runs, so the areas are built from the new project.
                _curProject = value;
                // The area view models are UI-bound, so they are rebuilt on the UI thread. The
                // setter waits for that, so a worker such as the open-project task sees the new
                // areas when the setter returns.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    SetViewModels();
                })).Wait();
            }
        }

        public string MainWindowsTitle
        {
            get
            {
                const string strTitle = "График FENMEREX МСД200";
                // A named project gives "Name - title". For example, "Test" gives "Test - "
                // followed by the fixed title. An unnamed project or no project shows only the
                // title.
                if (CurrentProject != null && !string.IsNullOrEmpty(CurrentProject.Name))
                {
                    return string.Format("{0} - {1}", CurrentProject.Name, strTitle);
                }
                return strTitle;
            }
        }

        private int BusyCount
        {
            get
            {
                return _busyCount;
            }
            set
            {
                // The value is written on the UI thread and the call waits for it, because the
                // busy indicator is a UI element and the message handlers may run on a worker
                // thread, as the open-project task does. No lock is held while waiting, so a
                // render message handled on the UI thread meanwhile cannot deadlock with it.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    _busyCount = value;
                    // Overlapping renders keep it busy. Two RenderStarted messages give 2, and the
                    // indicator clears only after both have completed.
                    _busyIndicator.IsBusy = _busyCount > 0;
                    _busyIndicator.InvalidateVisual();
                }));
            }
        }

        /// <summary>
        /// Архивы
        /// </summary>
        public ArchivesAreaViewModel ArchivesArea
        {
            get { return _archivesArea; }
            private set
            {
                _archivesArea = value;
                RaisePropertyChanged(() => ArchivesArea);
                // The title depends on the project, and ArchivesArea is replaced once per project,
                // so the title is raised here too.
                RaisePropertyChanged(() => MainWindowsTitle);
            }
        }

        /// <summary>
        /// Каналы
        /// </summary>
        public ChannelsAreaViewModel ChannelsArea
        {
            get { return _channelsArea; }
            private set
            {
                _channelsArea = value;
                RaisePropertyChanged(() => ChannelsArea);
            }
        }

        /// <summary>
        /// График
        /// </summary>
        public ChartAreaViewModel ChartArea
        {
            // Reads the shared static field, so every instance sees the same chart view model.
            get { return _chartArea; }
            private set
            {
                _chartArea = value;
                RaisePropertyChanged(() => ChartArea);
            }
        }

        public AnalyticsAreaViewModel AnalyticsArea
        {
            get { return _analyticsArea; }
            private set
            {
                _analyticsArea = value;
                RaisePropertyChanged(() => AnalyticsArea);
            }
        }

        public ExtremumAreaViewModel ExtremumArea
        {
            // Passes through to the analytics view model, which holds the extremum view model.
            get { return AnalyticsArea.ExtremumArea; }
        }

        public OutOfRangeAreaViewModel OutOfRangeArea
        {
            // Passes through to the analytics view model, which holds the out-of-range view model,
            // as the message handler uses it.
            get { return AnalyticsArea.OutOfRangeArea; }
        }

        /// <summary>
        /// Таблица
        /// </summary>
        public GridAreaViewModel GridArea
        {
            get { return _gridArea; }
            private set
            {
                _gridArea = value;
                RaisePropertyChanged(() => GridArea);
            }
        }

        #endregion //Properties

        #region PrivateMethods

        /// <summary>
        /// True after the Russian locale command and at startup, false after the English one.
        /// </summary>
        public bool IsRussiaLocalisation
        {
            get
            {
                return _isRussianLocal;
            }
        }
        /// <summary>
        /// Enabling condition for the commands that need data: a project exists and it holds at
        /// least one archive.
        /// </summary>
        private bool ArchiveExist
        {
            get
            {
                return CurrentProject != null &&
                       CurrentProject.Archives.Any();
            }
        }

        /// <summary>
        /// Called only from the CurrentProject setter, on the UI thread. With a project it rebinds
        /// the chart and recreates the other four areas. With null it clears all five.
        /// </summary>
        private void SetViewModels()
        {
            if (CurrentProject != null)
            {
                // The chart view model is created once and later cleared and pointed at the new
                // project, so the same instance stays bound across projects.
                if (ChartArea == null)
                    ChartArea = new ChartAreaViewModel(CurrentProject, _prjService);
                else
                {
                    ChartArea.Clear();
                    ChartArea.Project = CurrentProject;
                }
                    

                ArchivesArea = new ArchivesAreaViewModel(CurrentProject, _prjService);
                ChannelsArea = new ChannelsAreaViewModel(CurrentProject, _prjService);
                GridArea = new GridAreaViewModel(CurrentProject, _prjService, _dataService);
                AnalyticsArea = new AnalyticsAreaViewModel(CurrentProject, _prjService);

            }
            else
            {
                ArchivesArea = null;
                ChannelsArea = null;
                ChartArea = null;
                GridArea = null;
                AnalyticsArea = null;
            }
        }

        /// <summary>
        /// Handler for the BusyIndicator's Initialized event. It stores the control for BusyCount
        /// to drive.
        /// </summary>
        public void OnInitialized(object sender, EventArgs e)
        {
            _busyIndicator = (BusyIndicator)sender;
        }

        #endregion //PrivateMethods

        #region Canvas

        /// <summary>
        /// Backing field for the left panel's state. CreateProject and OpenProject write it
        /// directly to avoid the setter's resize steps.
        /// </summary>
        private bool _isExpandedPanel = false;

        public bool IsExpandedPanel
        {
            get
            {
                return _isExpandedPanel;
            }
            set
            {
                // Written before resizing, because the PanelWidth setter reads IsExpandedPanel to
                // decide whether to accept the new width.
                _isExpandedPanel = value;

                if (!_isExpandedPanel)
                {
                    // When collapsing, the current width is remembered, then the strip is set to
                    // 23 pixels. For example, collapsing at 250 keeps 250 in _width, and expanding
                    // restores 250.
                    _width = new GridLength(PanelWidth.Value);
                    _updateFromIsExpandedProperty = true;
                    PanelWidth = new GridLength(23);
                    _updateFromIsExpandedProperty = false;
                }
                else
                {
                    // The panel is already marked expanded here, so the setter accepts the width
                    // without the flag.
                    PanelWidth = _width;
                }

                if (CurrentProject != null)
                {
                    // Saves the state with the remembered expanded width, so the project reopens
                    // at the right size even when it was saved collapsed.
                    CurrentProject.LeftTab = new ExpanderSettings(IsExpandedPanel, _width);
                }

                RaisePropertyChanged(() => IsExpandedPanel);
            }
        }

        /// <summary>
        /// Признак аналитики
        /// </summary>
        private bool _isExpandedAnalytics = false;

        public bool IsExpandedAnalytics
        {
            get
            {
                return _isExpandedAnalytics;
            }
            set
            {
                // Same steps as IsExpandedPanel, for the bottom analytics panel, with _height
                // holding the expanded height.
                _isExpandedAnalytics = value;

                // Sent before the resize, so the chart learns whether the analytics view is shown
                // and redraws its analytics layer.
                Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.AnalyticsViewStateChanged,
                        new AnalyticsViewStateArgs(_isExpandedAnalytics)));

                if (!_isExpandedAnalytics)
                {
                    _height = new GridLength(AnalyticsHeight.Value);
                    _updateFromIsExpandedProperty = true;
                    AnalyticsHeight = new GridLength(23);
                    _updateFromIsExpandedProperty = false;
                }
                else
                {
                    AnalyticsHeight = _height;
                }

                if (CurrentProject != null)
                {
                    CurrentProject.BottomTab = new ExpanderSettings(IsExpandedAnalytics, _height);
                }

                RaisePropertyChanged(() => IsExpandedAnalytics);
            }
        }

        public void OnHeaderSiteClick(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Set to the 23-pixel strip by CreateProject and restored by OpenProject. The setter keeps
        /// it at 23 or more.
        /// </summary>
        private GridLength _analyticsHeight;

        public GridLength AnalyticsHeight
        {
            get
            {
                return _analyticsHeight;
            }
            set
            {
                // Like PanelWidth, the value is ignored while the panel is collapsed, unless the
                // flag is set.
                if (!IsExpandedAnalytics && !_updateFromIsExpandedProperty)
                    return;

                // Heights below 23 pixels are raised to 23. For example, 5 becomes 23, and 180 is
                // kept.
                if (value.Value < 23)
                {
                    _analyticsHeight = new GridLength(23);
                }
                else
                {
                    _analyticsHeight = value;
                }

                RaisePropertyChanged(() => AnalyticsHeight);

                if (CurrentProject != null)
                {
                    // While collapsed, the project keeps the remembered expanded height, not the
                    // 23-pixel strip.
                    CurrentProject.BottomTab = new ExpanderSettings(IsExpandedAnalytics, IsExpandedAnalytics ? _analyticsHeight : _height);
                }

                Console.WriteLine(string.Format("{0} {1}", AnalyticsHeight.Value, AnalyticsHeight.GridUnitType));
            }
        }
        #endregion
    }
}
