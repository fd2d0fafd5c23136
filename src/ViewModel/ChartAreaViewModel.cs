/*
 * Drives a C1Chart line chart and its preview strip from a project's archives. Each sub-channel's
 * values are joined across archives in date order, with blank filler entries inserted where
 * archives are more than a day apart; the values are optionally autocorrected and turned into
 * series indexed by position. Channels that still hold errors or gaps are drawn through sub-series
 * limited to the visible window, while their main series stays hidden. The visible window is kept
 * both in XMin/XMax and in the range-slider values; keyboard, mouse, wheel and slider handlers
 * change it, and the new bounds go out through the MVVM Light Messenger so the grid and analytics
 * areas refresh to match. Refresh runs dirty-flagged stages in a fixed order, and the chart,
 * preview, legend and slider controls sit in static members that view event handlers set, while
 * two periodic tasks redraw gap overlays and snapshot the preview as the slider background.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using C1.WPF.C1Chart;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using MCD200Report.Common;
using MCD200Report.Model;
using MCD200Report.Resources;
using MCD200Report.Service;
using MCD200Report.View;
using MCD200Report.ViewModel.Base;
using MCD200Report.ViewModel.Converters;
using MCD200Report.ViewModel.Events;
using MCD200Report.ViewModel.Notification;
using MCD200Report.ViewModel.Utils;
using Ninject.Infrastructure.Language;
using Application = System.Windows.Application;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using TextBlock = System.Windows.Controls.TextBlock;
using Stream = System.IO.Stream;
using MemoryStream = System.IO.MemoryStream;
using FileStream = System.IO.FileStream;
using FileMode = System.IO.FileMode;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using PixelFormats = System.Windows.Media.PixelFormats;
using RenderTargetBitmap = System.Windows.Media.Imaging.RenderTargetBitmap;
using PngBitmapEncoder = System.Windows.Media.Imaging.PngBitmapEncoder;
using PngInterlaceOption = System.Windows.Media.Imaging.PngInterlaceOption;
using BitmapImage = System.Windows.Media.Imaging.BitmapImage;
using BitmapFrame = System.Windows.Media.Imaging.BitmapFrame;
using BitmapCacheOption = System.Windows.Media.Imaging.BitmapCacheOption;
using BitmapEncoder = System.Windows.Media.Imaging.BitmapEncoder;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using C1.WPF;
using Line = System.Windows.Shapes.Line;
using Rectangle = System.Windows.Shapes.Rectangle;
using Ellipse = System.Windows.Shapes.Ellipse;

namespace MCD200Report.ViewModel
{
    /// <summary>
    /// Main series live in DataSeriesInternal, one per flattened sub-channel. DataSeries is the
    /// subset handed to the chart: chosen and visible channels plus their sub-series.
    /// DataSeriesPreview holds fully corrected copies for the slider strip. X values are positions
    /// in the joined value list, not times; AnnoLabelConverter holds the timestamp list indexed by
    /// the same positions.
    /// </summary>
    public class ChartAreaViewModel : BaseFrameViewModel
    {
        public const string TimeMaskWithDate = "HH:mm:ss dd.MM.yy";

        /// <summary>
        /// Up to three decimals with trailing zeros dropped: 2.5 gives "2.5" and 1.23456 gives
        /// "1.235". It is used whenever CanBeSafeCastToInt rejects a value.
        /// </summary>
        private const string FloatMask = "0.###";

        /// <summary>
        /// Fixed-point with no decimals, chosen only for values that CanBeSafeCastToInt accepts;
        /// for example, 12.0 prints as "12".
        /// </summary>
        private const string IntMask = "F0";

        private const ChartType DefaultChartType = ChartType.Line;

        /// <summary>
        /// Scales the drag threshold in the chart MouseUp handler. For data spanning 0..200, the
        /// span divided by 100 is 2, and times 0.1 gives 0.2, so a vertical drag of 0.2 units or
        /// less leaves the Y range as it is.
        /// </summary>
        private const double YMinScaleFactor = 0.1;

        /// <summary>
        /// Seeded from the current millisecond; OnPlotElementLoaded takes random stroke colours
        /// from it.
        /// </summary>
        private readonly Random rand = new Random(DateTime.Now.Millisecond);

        /// <summary>
        /// Gates RecalculateYVisibleRange. UseYUserRange is only ever assigned true, so the Y range
        /// is refitted to the data only while this flag is set. A completed fit clears it, and both
        /// Clear and a Refresh with no archives set it again.
        /// </summary>
        private bool _recalculateYAfterOpenProject = true;

        private int _analyticsSelectedTabIndex;

        private bool _analyticsViewVisibility;

        /// <summary>
        /// Widest visible window, in data positions. FillSeries and Initialize open with at most
        /// this many points, and LowerKeyPressed and UpperKeyPressed pull the opposite bound in to
        /// respect it. ApplyScale caps a zoom at it, and OnMouseWheel narrows only while twice the
        /// step fits in it.
        /// </summary>
        private const int RangeWindow = 2500;

        /// <summary>
        /// Holds the lower bound as position text; the setter turns any other text into a position.
        /// </summary>
        private string _dateFrom;

        private string _dateTimeFormat;

        private string _dateTo;

        /// <summary>
        ///     Данные первой точки в режиме сложного выделения.
        /// </summary>
        private Point _dataFrom;

        /// <summary>
        /// Horizontal shift applied to the hover-marker label; OnDataPointChanged moves it 60
        /// pixels left near the right edge.
        /// </summary>
        private TranslateTransform _dataPointTransformation;

        private ObservableCollectionEx<SeriesData> _dataSeries;
        /// <summary>
        /// Static like Chart and Preview, so the slider loaded by one view is shared by every
        /// instance; UpdateSliderUi does nothing until it is set.
        /// </summary>
        private static C1.WPF.C1RangeSlider _slider;
        private ObservableCollectionEx<SeriesData> _dataSeriesPreview;

        /// <summary>
        ///     Данные второй точки в режиме сложного выделения.
        /// </summary>
        private Point _dataTo;

        private readonly List<Point> errors = new List<Point>();

        /// <summary>
        /// Gap markers (start position and filler count) that GetChannelValues records for the
        /// joined value list; the same list is drawn on both the main chart and the preview.
        /// </summary>
        private readonly List<Gap> gaps = new List<Gap>();

        /// <summary>
        /// True only until the first GetChannelValues call after FillSeries. That method runs once
        /// per channel and again for every preview rebuild, and all channels share the same
        /// archives, so later calls skip recording to avoid duplicate gaps.
        /// </summary>
        private bool needUpdateGapsModel = true;

        /// <summary>
        /// Set after value lists are rebuilt and after visible-range changes. The periodic task
        /// from UpdateGapOnMainGraph redraws the main-chart gaps when it sees this flag, then
        /// clears it.
        /// </summary>
        private bool needUpdateGapsUI;

        /// <summary>
        /// Raised by any ScaleX assignment and consumed by ApplyScale on the next chart mouse-up,
        /// which clears it whether or not a zoom took place.
        /// </summary>
        private bool _needApplyScale;

        private ObservableCollectionEx<LegendItem> _legendItems;

        private ICommand _lowerKeyPressedCommand;

        private ICommand _lowerTabPressedCommand;

        /// <summary>
        /// StackPanel behind the range slider; UpdateSliderUi paints the preview snapshot into its
        /// background.
        /// </summary>
        private StackPanel _panel;

        private Color previewBackground = Colors.LightGray;

        /// <summary>
        /// Factor from the last ScaleX assignment; ApplyScale multiplies the current window width
        /// by it.
        /// </summary>
        private double _scale;

        /// <summary>
        /// Set by the chart MouseUp handler after a large enough vertical drag. The next Refresh
        /// replaces YMin and YMax with the dragged span and clears the flag.
        /// </summary>
        private bool updateY;

        private DateTime? _minDt;

        private DateTime? _maxDt;

        /// <summary>
        /// FillSeries clears this while it resets the slider, X and date bounds, and sets it again
        /// once they hold their new values.
        /// </summary>
        private bool _validationEnabled = false;

        private int _sliderLowerValue;

        private int _sliderMax;

        private int _sliderMin;

        private int _sliderStepValue = 1;

        private int _sliderUpperValue;

        private TextBox _textBoxValueFrom;

        private TextBox _textBoxValueTo;

        private TextBox _textBoxYFrom;

        private TextBox _textBoxYTo;

        private ICommand _upperKeyPressedCommand;

        /// <summary>
        /// Starts true and is only ever assigned true, so whether RecalculateYVisibleRange runs
        /// depends on _recalculateYAfterOpenProject.
        /// </summary>
        private bool _useYUserRange = true;

        /// <summary>
        /// Data position where a drag-zoom starts. OnDataPointChanged updates it from the hover
        /// point only while no button is down, and ApplyScale uses it as the new left bound.
        /// </summary>
        private int _x;

        private int _xMax;

        private int _xMin;

        private ICommand _yLowerKeyPressedCommand;

        private ICommand _yLowerTabPressedCommand;

        private double _yMax;
        private double _yMaxPreview;

        private double _yMin;
        private double _yMinPreview;

        private ICommand _yUpperKeyPressedCommand;

        private string _yFrom;
        /// <summary>
        /// Last Y-from text that YLowerKeyPressed accepted; it is put back when the box holds
        /// unparsable text or a value above YMax. It starts null and YFrom ignores null, so before
        /// the first accepted entry a rejected entry leaves YFrom unchanged.
        /// </summary>
        private string _yFromTemp;

        private string _yTo;
        /// <summary>
        /// Last accepted Y-to text, restored by YUpperKeyPressed on a rejected entry under the same
        /// rules.
        /// </summary>
        private string _yToTemp;

        /// <summary>
        /// The four collections are created in an action queued on the dispatcher, so they exist
        /// only after the UI thread runs it, while the two periodic tasks start at once. Setting
        /// DataSeries there triggers RecalculateYVisibleRange, which returns early because the new
        /// collection is empty.
        /// </summary>
        public ChartAreaViewModel(Project project, IProjectService service)
            : base(project, service)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => 
            {
            DataSeriesInternal = new ObservableCollectionEx<SeriesData>();
            DataSeries = new ObservableCollectionEx<SeriesData>();
            DataSeriesPreview = new ObservableCollectionEx<SeriesData>();
            LegendItems = new ObservableCollectionEx<LegendItem>();
            }));
            // The slider task waits for Preview and the slider, and the gap task waits for Chart,
            // so both idle until the view has loaded those controls.
            UpdateSliderUi();
            UpdateGapOnMainGraph();
        }

        /// <summary>
        /// Per-legend-position state for the hover marker, sized to MaxVisibleChannelsCount.
        /// OnDataPointChanged fills entry i for legend item i and chart data child i.
        /// </summary>
        private Point[] _selectedDataPoint = new Point[AppConstants.GraphEditor.MaxVisibleChannelsCount];

        private string[] _markerText = new string[AppConstants.GraphEditor.MaxVisibleChannelsCount];

        private bool[] _markerVisibility = new bool[AppConstants.GraphEditor.MaxVisibleChannelsCount];

        /// <summary>
        ///     Начальная дата графика.
        /// </summary>
        public string DateFrom
        {
            get { return _dateFrom; }
            // Integer text is stored as a position without moving the slider. Any other text is
            // treated as a formatted time label: FindNearest maps it to a position, which is
            // stored as text and pushed to SliderLowerValue, whose own guard may reject it. Null
            // is ignored without notification. Once set, the stored text always parses as an int,
            // which LowerKeyPressed, UpperKeyPressed and UpdateAxeXLabels rely on.
            set
            {
                if (value == null) return;

                int val;
                if (int.TryParse(value, out val))
                {
                    _dateFrom = value;
                }
                else
                {
                    int pos = AnnoLabelConverter.FindNearest(value);
                    _dateFrom = pos.ToString();
                    SliderLowerValue = pos;
                }
                RaisePropertyChanged(() => DateFrom);
            }
        }

        /// <summary>
        ///     Конечная дата графика.
        /// </summary>
        public string DateTo
        {
            get { return _dateTo; }
            // Mirror of DateFrom for the upper bound; a time label moves SliderUpperValue.
            set
            {
                if (value == null) return;

                int val;
                if (int.TryParse(value, out val))
                {
                    _dateTo = value;
                }
                else
                {
                    int pos = AnnoLabelConverter.FindNearest(value);
                    _dateTo = pos.ToString();
                    SliderUpperValue = pos;
                }
                RaisePropertyChanged(() => DateTo);
            }
        }

        public string YFrom
        {
            get { return _yFrom; }
            // Keeps the previous text when the new text does not parse as an invariant-culture
            // float, so "1,5" is rejected while "1.5" and "1e3" are stored. No change notification
            // is raised here, so callers that need the box refreshed raise YFrom themselves.
            set
            {
                if (value == null) return;

                float val;
                if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                    _yFrom = value;
            }
        }

        public string YTo
        {
            get { return _yTo; }
            // Same parsing rule as YFrom, for the upper Y text.
            set
            {
                if (value == null) return;

                float val;
                if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out val))
                    _yTo = value;
            }
        }

        private bool _visible;

        /// <summary>
        /// One main series per flattened sub-channel in project order, inserted by FillSeries at
        /// the channel's position; ProcessChannelWithErrors attaches sub-series to these objects.
        /// </summary>
        public ObservableCollectionEx<SeriesData> DataSeriesInternal { get; set; }

        public ObservableCollectionEx<SeriesData> DataSeries
        {
            get { return _dataSeries; }
            // Replacing the collection refits the Y range before bindings are notified, so the
            // chart gets bounds that match the new series, subject to the gate in
            // RecalculateYVisibleRange.
            set
            {
                _dataSeries = value;
                RecalculateYVisibleRange();
                RaisePropertyChanged(nameof(DataSeries));
            }
        }

        public ObservableCollectionEx<SeriesData> DataSeriesPreview
        {
            get { return _dataSeriesPreview; }
            set
            {
                _dataSeriesPreview = value;
                RaisePropertyChanged(nameof(DataSeriesPreview));
            }
        }

        /// <summary>
        /// Set by Initialize once the first window and date labels are in place for a project;
        /// Clear resets it so Initialize runs again.
        /// </summary>
        public bool IsInitialized { get; set; }

        /// <summary>
        /// This flag and the four below are the dirty markers that Refresh checks in a fixed order;
        /// each stage clears its own flag.
        /// </summary>
        public bool ProjectArchiveChanged { get; set; }

        public bool ChannelVisibilityChanged { get; set; }

        public bool ChannelStyleChanged { get; set; }

        public bool ChannelAnalyticsChanged { get; set; }

        public bool VisibleRangeChanged { get; set; }


        public bool Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                RaisePropertyChanged("Visible");
            }
        }

        /// <summary>
        /// Each command is created on first access and can always execute; the Tab variants also
        /// move keyboard focus after committing.
        /// </summary>
        public ICommand LowerKeyPressedCommand {
            get { return _lowerKeyPressedCommand ?? (_lowerKeyPressedCommand = new RelayCommand(LowerKeyPressed, () => true)); }
        }

        public ICommand LowerTabPressedCommand {
            get { return _lowerTabPressedCommand ?? (_lowerTabPressedCommand = new RelayCommand(LowerTabPressed, () => true)); }
        }

        public ICommand YLowerKeyPressedCommand {
            get { return _yLowerKeyPressedCommand ?? (_yLowerKeyPressedCommand = new RelayCommand(YLowerKeyPressed, () => true)); }
        }

        public ICommand YLowerTabPressedCommand {
            get { return _yLowerTabPressedCommand ?? (_yLowerTabPressedCommand = new RelayCommand(YLowerTabPressed, () => true)); }
        }

        private bool UseYUserRange {
            get { return _useYUserRange; }
            set { _useYUserRange = value; }
        }

        public ICommand UpperKeyPressedCommand {
            get { return _upperKeyPressedCommand ?? (_upperKeyPressedCommand = new RelayCommand(UpperKeyPressed, () => true)); }
        }

        public ICommand YUpperKeyPressedCommand {
            get { return _yUpperKeyPressedCommand ?? (_yUpperKeyPressedCommand = new RelayCommand(YUpperKeyPressed, () => true)); }
        }

        public ChartPanelObject ChartPanelObject { get; set; }

        public Point[] SelectedDataPoint
        {
            get { return _selectedDataPoint; }
            set { _selectedDataPoint = value; }
        }

        public string[] MarkerText
        {
            get { return _markerText; }
            set { _markerText = value; }
        }

        public bool[] MarkerVisibility
        {
            get { return _markerVisibility; }
            set { _markerVisibility = value; }
        }

        /// <summary>
        ///     Начальная точка графика по оси X.
        /// </summary>
        public int XMin
        {
            get { return _xMin; }
            // Every change refits the Y range, when the gate allows, before notifying. Callers
            // often assign through a chained assignment such as XMin = SliderLowerValue = v, which
            // gives XMin the value v even when the slider guard rejects it.
            set
            {
                _xMin = value;
                RecalculateYVisibleRange();
                RaisePropertyChanged("XMin");
            }
        }

        /// <summary>
        ///     Конечная точка графика по оси X.
        /// </summary>
        public int XMax
        {
            get { return _xMax; }
            // Same refit-then-notify order as XMin.
            set
            {
                _xMax = value;
                RecalculateYVisibleRange();
                RaisePropertyChanged("XMax");
            }
        }

        /// <summary>
        ///     Начальная точка графика по оси Y.
        /// </summary>
        public double YMin
        {
            get { return _yMin; }
            // Keeps the YFrom text in step with the number: integers show no decimals, others up
            // to three invariant-culture decimals, so 2.5 shows "2.5". It also rebuilds the axis
            // ticks, because user tick spacing depends on YMin and YMax.
            set
            {
                _yMin = value;
                _yFrom = CanBeSafeCastToInt(value) ? value.ToString(IntMask) : value.ToString(FloatMask, CultureInfo.InvariantCulture);
                RaisePropertyChanged(nameof(YMin));
                RaisePropertyChanged(nameof(YFrom));
                ApplyGridSettings();
            }
        }

        /// <summary>
        ///     Конечная точка графика по оси Y.
        /// </summary>
        public double YMax
        {
            get { return _yMax; }
            // Same as YMin, for the upper bound and the YTo text.
            set
            {
                _yMax = value;
                _yTo = CanBeSafeCastToInt(value) ? value.ToString(IntMask) : value.ToString(FloatMask, CultureInfo.InvariantCulture);
                RaisePropertyChanged(nameof(YMax));
                RaisePropertyChanged(nameof(YTo));
                ApplyGridSettings();
            }
        }

        /// <summary>
        ///     Начальная точка графика предпросмотра по оси Y.
        /// </summary>
        public double YMinPreview
        {
            get { return _yMinPreview; }
            set
            {
                _yMinPreview = value;
                RaisePropertyChanged(nameof(YMinPreview));
            }
        }

        /// <summary>
        ///     Конечная точка графика предпросмотра по оси Y.
        /// </summary>
        public double YMaxPreview
        {
            get { return _yMaxPreview; }
            set
            {
                _yMaxPreview = value;
                RaisePropertyChanged(nameof(YMaxPreview));
            }
        }

        public int SliderMin
        {
            get { return _sliderMin; }
            set 
            { 
                _sliderMin = value;
                RaisePropertyChanged(() => SliderMin);
            }
        }

        public int SliderMax
        {
            get { return _sliderMax; }
            set
            {
                _sliderMax = value;
                RaisePropertyChanged(() => SliderMax);
            }
        }

        public int SliderStepValue
        {
            get { return _sliderStepValue; }
            set
            {
                _sliderStepValue = value;
                RaisePropertyChanged(() => SliderStepValue);
            }
        }

        public int SliderLowerValue
        {
            get { return _sliderLowerValue; }
            // Keeps the lower and upper values at least two positions apart. With upper at 100, 98
            // is accepted, while 99 or more is silently ignored with no notification. Order
            // matters when a window moves, because each bound is checked against the other's
            // current value.
            set
            {
                if (value >= _sliderUpperValue - 1)
                    return;

                _sliderLowerValue = value;
                RaisePropertyChanged(() => SliderLowerValue);
            }
        }

        public int SliderUpperValue
        {
            get { return _sliderUpperValue; }
            // Mirror guard: with lower at 10, 12 is accepted and 11 or less is ignored. On a fresh
            // project both values start at 0, so FillSeries sets lower first (0 is rejected
            // against upper 0 and stays 0) and then sets upper.
            set
            {
                if (value <= _sliderLowerValue + 1)
                    return;

                _sliderUpperValue = value;
                RaisePropertyChanged(() => SliderUpperValue);
            }
        }

        public double ScaleX
        {
            // The getter always reports 1; a set only records the requested factor and flags
            // ApplyScale to use it on the next chart mouse-up.
            get { return 1; }
            set
            {
                _needApplyScale = true;
                _scale = value;
            }
        }

        public double ScaleY
        {
            // Reports 1 and discards any assignment.
            get { return 1; }
            set { }
        }

        /// <summary>
        ///     Формат даты, отображающейся на графике.
        /// </summary>
        public string DateTimeFormat
        {
            get { return _dateTimeFormat; }
            set
            {
                _dateTimeFormat = value;
                RaisePropertyChanged("DateTimeFormat");
            }
        }

        /// <summary>
        ///     Коллекция легенды.
        /// </summary>
        public ObservableCollectionEx<LegendItem> LegendItems
        {
            // Created on first read if no collection has been set; RebuildLegendItems clears and
            // refills it in place.
            get { return _legendItems ?? (_legendItems = new ObservableCollectionEx<LegendItem>()); }
            set { _legendItems = value; }
        }

        /// <summary>
        ///     Коллекция легенды в 1 строчку.
        /// </summary>
        public ObservableCollectionEx<LegendItem> LegendItemsRow1
        {
            // Returns a new collection of the first three legend items on every read, so bindings
            // see changes only when RebuildLegendItems raises this property.
            get { return new ObservableCollectionEx<LegendItem>(LegendItems.Where((x, i) => i < 3)); }
        }

        /// <summary>
        ///     Коллекция легенды в 2 строчку.
        /// </summary>
        public ObservableCollectionEx<LegendItem> LegendItemsRow2
        {
            // Every legend item from the fourth on; with five channels, Row1 holds items 0-2 and
            // this holds items 3-4.
            get { return new ObservableCollectionEx<LegendItem>(LegendItems.Where((x, i) => i > 2)); }
        }

        /// <summary>
        ///     Номер выбранной закладки.
        /// </summary>
        public int AnalyticsSelectedTabIndex
        {
            get { return _analyticsSelectedTabIndex; }
            set
            {
                _analyticsSelectedTabIndex = value;
                RaisePropertyChanged("AnalyticsSelectedTabIndex");
            }
        }

        public bool AnalyticsViewVisibility
        {
            get { return _analyticsViewVisibility; }
            set
            {
                _analyticsViewVisibility = value;
                RaisePropertyChanged("AnalyticsViewVisibility");
            }
        }

        public bool IsMouseDown { get; set; }

        public bool SliderValueChanged { get; set; }

        /// <summary>
        /// Static and set by OnInitialized; every instance and the static screenshot helpers share
        /// it.
        /// </summary>
        public static C1Chart Chart { get; set; }

        /// <summary>
        /// Static and set by OnPreviewLoaded; gap overlays are drawn on it and it is snapshotted
        /// for the slider background.
        /// </summary>
        public static C1Chart Preview { get; set; }

        /// <summary>
        ///     Объект грида с легендой.
        /// </summary>
        public static Grid Legend { get; set; }

        /// <summary>
        ///     Объект грида с x и y шкалами.
        /// </summary>
        public static Grid Range { get; set; }

        /// <summary>
        ///     Объект закладки "Экстремумы".
        /// </summary>
        public static ExtremumAreaView ExtremumAreaView { get; set; }

        /// <summary>
        ///     Объект закладки "Выходы за границу".
        /// </summary>
        public static OutOfRangeAreaView OutOfRangeAreaView { get; set; }

        /// <summary>
        ///     Объект закладки "Аналитика".
        /// </summary>
        public static AnalyticsAreaView AnalyticsAreaView { get; set; }

        /// <summary>
        /// FillSeries sets this and MaxDt from the two ends of the shared timestamp list.
        /// </summary>
        public DateTime? MinDt
        {
            get { return _minDt; }
            set
            {
                _minDt = value;
                RaisePropertyChanged(() => MinDt);
            }
        }

        public bool ValidationEnabled {
            get { return _validationEnabled; }
            set
            {
                _validationEnabled = value;
                RaisePropertyChanged(() => ValidationEnabled);
            }
        }

        public DateTime? MaxDt
        {
            get { return _maxDt; }
            set
            {
                _maxDt = value;
                RaisePropertyChanged(() => MaxDt);
            }
        }

        /// <summary>
        /// Метод обновления легенды.
        /// </summary>
        private void RebuildLegendItems()
        {

            // Runs asynchronously on the dispatcher, so the legend changes after the current call
            // returns. It builds one item per chosen and visible sub-channel, in project order,
            // labelled "name (channel number)" with the lowercase resource word, and draws it with
            // the series dash pattern, width and colour.
            Application.Current.Dispatcher.BeginInvoke(new Action(
                () =>
                {
                    LegendItems.Clear();

                    foreach (var item in _project.Channels.SelectMany(ch => ch.SubChannels).Where(ch => ch.Chosen && ch.Visible))
                    {
                        var marker = string.Format("{0} ({1} {2})", item.Name, Resources.Resource.Channel.ToLower(), item.Number);
                        var lm = new LegendItem(marker, item, BuildLine())
                        {
                            Line =
                            {
                                StrokeDashArray = item.Series.LineStyle.StrokeDashArray,
                                StrokeThickness = item.Series.LineWidth,
                                Stroke = new SolidColorBrush(item.Series.Color)
                            }
                        };
                        LegendItems.Add(lm);
                    }

                    // The two row collections are rebuilt on read, so they must be raised together
                    // with LegendItems.
                    RaisePropertyChanged(() => LegendItems);
                    RaisePropertyChanged(() => LegendItemsRow1);
                    RaisePropertyChanged(() => LegendItemsRow2);
                }
                )
                );
        }

        private bool CanBeSafeCastToInt(double d)
        {
            // float.Epsilon is the smallest positive float (about 1.4e-45), so only values equal
            // to their rounded integer pass: 3.0 gives true and 3.0000001 gives false. Callers use
            // the result to pick IntMask over FloatMask.
            return Math.Abs(Math.Round(d) - d) < float.Epsilon;
        }

        private Line BuildLine()
        {
            // A flat-capped 200-unit horizontal stroke set to fill its container, so the legend
            // sample stretches across its cell; RebuildLegendItems then applies each channel's
            // dash, width and colour.
            var line = new Line
            {
                StrokeDashCap = PenLineCap.Flat,
                StrokeEndLineCap = PenLineCap.Flat,
                StrokeLineJoin = PenLineJoin.Miter,
                StrokeStartLineCap = PenLineCap.Flat,
                X1 = 2,
                X2 = 202,
                Y1 = 0,
                Y2 = 0,
                Stretch = Stretch.Fill,
                FlowDirection = FlowDirection.LeftToRight,
                Visibility = Visibility.Visible
            };
            return line;
        }

        /// <summary>
        /// Метод, заполняющих данными серии.
        /// </summary>
        private void FillSeries()
        {
            // Internal and preview series are rebuilt from scratch; DataSeries itself is replaced
            // later by Refresh through BuildSeriesData.
            DataSeriesInternal.Clear();
            DataSeriesPreview.Clear();
            int number = 0;
            // Autocorrection needs both the project switch and a positive MaxNumbersError, which
            // is the longest error run that will be repaired.
            var doAutoCorrection = _project.AutoCorrect &&  _project.MaxNumbersError > 0;
            int numberSeqErrors = _project.MaxNumbersError;
            var dataSeriesPreview = new List<SeriesData>();

            // Re-arm gap recording and drop old gaps, so the first GetChannelValues call below
            // records them once for the new set of archives.
            needUpdateGapsModel = true;
            gaps.Clear();
            errors.Clear();

            // Sub-channels are flattened in project order; number is a position in this flat list
            // and becomes the insert index in DataSeriesInternal.
            var channels = _project.Channels.SelectMany(ch => ch.SubChannels).ToList();


            foreach (var channel in channels)
            {
                var channelValues = GetChannelValues(channel);

                if (doAutoCorrection)
                {
                    channelValues = ApplyAutocorrection(channelValues, numberSeqErrors);
                }

                // Only IsError entries count here, not gap fillers. A channel that still has
                // errors after correction gets a hidden main series with those errors blanked; its
                // visible line comes from sub-series that UpdateChannelWithErrors builds later.
                var hasErrors = channelValues.Count(x => x.IsError) > 0;

                if (hasErrors)
                {
                    AddInvisibleChannelWithoutErrors(channelValues, channel, number);
                }
                else
                {
                    ProcessChannel(channel, channelValues, number);
                }

                // With more than one archive, the time labels include the date.
                DateTimeFormat = _project.Archives.Count > 1 ? AnnoLabelConverter.TimeMaskWithDate : AnnoLabelConverter.TimeMask;
                number++;
                if (channel.Chosen && channel.Visible)
                {
                    // The preview uses an unlimited run length, so every error run is repaired
                    // except an inner run whose following entry has no value, such as a gap
                    // filler.
                    dataSeriesPreview.Add(ProcessChannelPreview(channel, ApplyAutocorrection(channelValues, int.MaxValue)));
                }
            }
            DataSeriesPreview = new ObservableCollectionEx<SeriesData>(dataSeriesPreview);

            // The chart opens on the first RangeWindow positions. With 4000 points, XMax and
            // SliderUpperValue become 2499 and SliderMax becomes 3999; with 100 points, the whole
            // range 0..99 is shown.
            if (DataSeriesInternal.Count > 0)
            {
                int maxXIndex = DataSeriesInternal.First().XValues.Count;
                int upper = Math.Min(maxXIndex, RangeWindow) - 1;
                ValidationEnabled = false;
                XMin = 0;
                SliderMin = 0;
                SliderLowerValue = 0;
                XMax = upper;
                SliderMax = maxXIndex - 1;
                SliderUpperValue = upper;
                // Bounds for the date pickers, taken from the two ends of the shared timestamp
                // list.
                MinDt = AnnoLabelConverter.XValues.First();
                MaxDt = AnnoLabelConverter.XValues.Last();
                ValidationEnabled = true;
            }

            RaisePropertyChanged("ChannelList");
        }

        /// <summary>
        /// Repairs runs of IsError entries in a new list and leaves runs longer than
        /// numberSeqErrors untouched. A run at the very start takes the first valid value, an inner
        /// run is interpolated between its neighbours, and a run that reaches the end takes the
        /// value before it. Edits go to the Clone() results, so the caller's list keeps its own
        /// entries.
        /// </summary>
        private static List<ChannelValue> ApplyAutocorrection(List<ChannelValue> values, int numberSeqErrors)
        {
            var newValues = values.Select(v => (ChannelValue) v.Clone()).ToList();

            bool hasErrorSequence = false;
            var errorSequenceStart = 0;
            var errorSequenceStartValue = float.NaN;
            for (var i = 0; i < newValues.Count; i++)
            {
                // A run that starts at index 0 has no value before it, so errorSequenceStart stays
                // 0 and the start value stays NaN.
                if (i == 0 && newValues[i].IsError)
                {
                    hasErrorSequence = true;
                    continue;
                }

                if (!hasErrorSequence && newValues[i].IsError)
                {
                    hasErrorSequence = true;
                    errorSequenceStart = i;
                    // Remember where the run begins and the last good value before it; a missing
                    // previous value becomes NaN.
                    errorSequenceStartValue = newValues[i - 1].Value ?? float.NaN;
                }

                if (hasErrorSequence && !newValues[i].IsError)
                {
                    // Leading run, whose length is i. With numberSeqErrors 3, [E, E, 5] becomes
                    // [5, 5, 5], while a run of four leading errors is left as it is.
                    if (errorSequenceStart == 0 && i <= numberSeqErrors)
                    {
                        for (var j = errorSequenceStart; j < i; j++)
                        {
                            newValues[j].Value = newValues[i].Value;
                            newValues[j].IsError = false;
                        }
                    }
                    else
                    {
                        // distance is the number of error entries in the run. A run whose next
                        // reading has no value (a gap filler) is left as it is.
                        var distance = i - errorSequenceStart;
                        if (distance <= numberSeqErrors && newValues[i].Value.HasValue)
                        {
                            var nanInSequenceError = float.IsNaN(errorSequenceStartValue);
                            // Linear interpolation over distance + 1 intervals. A previous value
                            // of 10, three errors and a next value of 18 give a step of 2 and fill
                            // 12, 14, 16. With no previous value the step is 0, and every entry
                            // takes the next value.
                            var step = nanInSequenceError ? 0 : ((float)newValues[i].Value - errorSequenceStartValue) / (distance + 1);
                            for (var j = 0; j < i - errorSequenceStart; j++)
                            {
                                newValues[errorSequenceStart + j].Value = nanInSequenceError ? values[i].Value : errorSequenceStartValue + step * (j + 1);
                                newValues[errorSequenceStart + j].IsError = false;
                            }
                        }
                    }

                    // The run ends here whether or not it was repaired, so the next error starts a
                    // new one.
                    hasErrorSequence = false;
                }

                //Если в конце идет последовательность ошибок то их надо тоже обработать.
                if (hasErrorSequence && i == newValues.Count - 1 && newValues.Count - errorSequenceStart <= numberSeqErrors)
                {
                    // Trailing run. With numberSeqErrors 2 and [4, 7, E, E], the run length is 4 -
                    // 2 = 2, so both entries become 7; a leading run that reaches the end takes
                    // NaN.
                    for(var j = errorSequenceStart; j < newValues.Count; j++)
                    {
                        newValues[j].Value = errorSequenceStartValue;
                        newValues[j].IsError = false;
                    }
                    hasErrorSequence = false;
                }
            }
            return newValues;

        }

        /// <summary>
        /// Метод обработки каналов.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="values"></param>
        /// <param name="number"></param>
        private void ProcessChannel(ChannelSetting channel, List<ChannelValue> values, int number)
        {
            // X is the position 0..N-1 in the joined list and Y is the raw value, null for gap
            // fillers. Only the first series built after AnnoLabelConverter.IsInitialized was
            // cleared appends its timestamps, so the shared label list has one entry per position
            // rather than one per channel.
            var series = new SeriesData{Channel = channel, ChartType = ChartType.Line };
            int index = 0;
            foreach (var value in values)
            {
                series.XValues.Add(index++);
                series.YValues.Add(value.Value);
                if (!AnnoLabelConverter.IsInitialized) AnnoLabelConverter.XValues.Add(value.TimeStamp);
            }
            // Insert at the flat channel position so DataSeriesInternal keeps project order.
            DataSeriesInternal.Insert(number, series);
            AnnoLabelConverter.IsInitialized = true;
        }

        private SeriesData ProcessChannelPreview(ChannelSetting channel, List<ChannelValue> values)
        {
            // Same layout as ProcessChannel, but the series is returned instead of stored, and
            // IsInitialized is left as it is.
            var series = new SeriesData { Channel = channel, ChartType = ChartType.Line};
            int index = 0;
            foreach (var value in values)
            {
                series.XValues.Add(index++);
                series.YValues.Add(value.Value);
                if (!AnnoLabelConverter.IsInitialized) AnnoLabelConverter.XValues.Add(value.TimeStamp);
            }
            return series;
        }

        private void AddInvisibleChannelWithoutErrors(List<ChannelValue> values, ChannelSetting channel, int number)
        {
            // The main series of a channel with errors is hidden and has its error entries set to
            // null. It stays in DataSeriesInternal so that ProcessChannelWithErrors can find it by
            // Guid and attach the visible sub-series to it.
            var series = new SeriesData { Channel = channel, ChartType = ChartType.Line, IsVisible = false};
            int index = 0;
            foreach (var value in values)
            {
                series.XValues.Add(index++);
                series.YValues.Add(value.IsError ? (float?) null : value.Value);
                if (!AnnoLabelConverter.IsInitialized) AnnoLabelConverter.XValues.Add(value.TimeStamp);
            }
            DataSeriesInternal.Insert(number, series);
            AnnoLabelConverter.IsInitialized = true;
        }

        /// <summary>
        /// Метод обработки каналов с ошибками.
        /// </summary>
        /// <param name="values"></param>
        /// <param name="channel"></param>
        /// <param name="left"></param>
        /// <param name="right"></param>
        private void ProcessChannelWithErrors(List<ChannelValue> values, ChannelSetting channel, int left, int right)
        {
            // Start positions of every unbroken run of valid entries, sorted ascending. At least
            // one run is needed, because First() and Last() throw on an empty list.
            var segments = FindAllSolidSeries(values);
            segments.Sort();

            // leftBoundary becomes the last run start at or before left, or the first start when
            // all lie after it. With starts [0, 50, 120, 300] and left 60 it is 50, so the run
            // already under way at the window's left edge is included.
            var leftBoundary = segments.First();
            for (var i = 0; i < segments.Count; i++)
            {
                if (segments[i] > left) break;
                leftBoundary = segments[i];
            }

            // rightBoundary is the earliest start, at index 1 or later, that is not below right.
            // With the same starts and right 200 it is 300, so the runs at 50, 120 and 300 are
            // walked below.
            var rightBoundary = segments.Last();
            for (var i = segments.Count - 1; i > 0; i--)
            {
                if (segments[i] < right) break;
                rightBoundary = segments[i];
            }

            // Sub-series are rebuilt every time the window moves; the owning main series is found
            // by channel Guid.
            var series = DataSeriesInternal.First(x => x.Channel.Guid == channel.Guid);
            series.SubSeries.Clear();

            foreach (var d in segments.Where(i => i >= leftBoundary && i <= rightBoundary))
            {
                var ser = new SeriesData { Channel = channel, ChartType = ChartType.Line, IsAdditional = true };

                // Walk from the run start up to the next error or gap, keeping only positions
                // inside [left, right]; a run that starts after right still adds an empty
                // sub-series.
                for (var index = d; index < values.Count; index++)
                {
                    if (values[index].IsError || values[index].IsGap) break;
                    if (index < left || index > right) continue;

                    ser.XValues.Add(index);
                    ser.YValues.Add(values[index].Value);
                }
                series.SubSeries.Add(ser);
            }
        }

        private List<ChannelValue> GetChannelValues(ChannelSetting channel)
        {
            // Archives are joined in date order. gapWidths holds the whole days between each
            // archive and the one before it, with the first set to 1. An archive more than one day
            // after its predecessor is preceded by days × GapWidth filler entries that have no
            // value or timestamp; a three-day step, for example, inserts 3 × 36 = 108 fillers.
            List<Archive> archives = _project
                .Archives
                .OrderBy(x => x.Date).ToList();

            var gapWidths = new List<int> { 1 };

            for (var i = 1; i < archives.Count; i++)
            {
                // .Days truncates, so archives less than two whole days apart are joined without
                // fillers.
                var timeOffset = (archives[i].Date - archives[i - 1].Date).Days;
                gapWidths.Add(timeOffset);
            }

            var channelValues = new List<ChannelValue>();
            for (var i = 0; i < archives.Count; i++)
            {
                if (gapWidths[i] > 1)
                {
                    var gapWidth = gapWidths[i]*GapWidth;
                    if (needUpdateGapsModel)
                    {
                        // The gap starts at the current list length, which is where the fillers
                        // are about to go, and spans the filler count.
                        gaps.Add(new Gap { X = channelValues.Count, Width = gapWidth });
                    }
                    
                    for (var j = 0; j < gapWidth; j++)
                    {
                        channelValues.Add(new ChannelValue
                        {
                            IsError = false,
                            IsGap = true,
                            Value = null,
                            TimeStamp = null
                        });
                    }
                }
                // Every archive must contain this channel's Guid, because First() throws
                // otherwise.
                channelValues.AddRange(archives[i].Channels.First(x => x.Guid == channel.Guid).Values);
            }
            // Later calls skip gap recording, and the main chart is flagged to redraw its gaps.
            needUpdateGapsModel = false;
            needUpdateGapsUI = true;

            return channelValues;
        }

        /// <summary>
        /// Records the index where each run of entries that are neither errors nor gaps begins;
        /// [valid, valid, error, valid, gap, gap, valid] gives [0, 3, 6].
        /// </summary>
        private static List<int> FindAllSolidSeries(List<ChannelValue> values)
        {
            var resultIndexes = new List<int>();
            var solidSeries = false;
            for (var i = 0; i < values.Count; i++)
            {
                if (solidSeries && (values[i].IsError || values[i].IsGap))
                {
                    // Завершаем серию "валидных" данных
                    solidSeries = false;
                    continue;
                }

                if (!solidSeries && !values[i].IsError && !values[i].IsGap)
                {
                    // Если текущий элемент - начало серии "валидных" данных,
                    // то сохраняем его индекс.
                    // Данные считаются "невалидными", если измерение отсутствует
                    // (пропуск) или имеет ошибку.
                    if (i == 0 || values[i-1].IsError || values[i-1].IsGap)

                    {
                        solidSeries = true;
                        resultIndexes.Add(i);
                    }
                }
            }

            var isPreviousSeriesPlotGap = false;
            for (var index = 0; index < values.Count; index++)
            {
                if (isPreviousSeriesPlotGap && !values[index].IsGap)
                {
                    isPreviousSeriesPlotGap = false;
                    continue;
                }
                if (!isPreviousSeriesPlotGap && values[index].IsGap)
                {
                    isPreviousSeriesPlotGap = true;
                    if (resultIndexes.Contains(index))
                        resultIndexes.Remove(index);
                }
            }

            return resultIndexes;

        }

        /// <summary>
        /// Runs on the UI thread and waits for it to finish. Removing a layer shifts the rest down,
        /// so after each removal the scan restarts from index 0 (i = -1 before the increment). Only
        /// ChartPanel layers named with the AdditionalLayer prefix are removed, which covers those
        /// from AddLine, AddTitle and non-error AddMark calls.
        /// </summary>
        private void ClearAdditionalLayers()
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(
            () =>
            {
                for (var i = 0; i < Chart.View.Layers.Count; i++)
                {
                    var layer = Chart.View.Layers[i];
                    var panel = layer as ChartPanel;
                    if (panel == null || !panel.Name.StartsWith("AdditionalLayer")) continue;
                    Chart.View.Layers.Remove(layer);
                    i = -1;
                }
            })).Wait();
        }

        /// <summary>
        /// Same restart-scan removal, for layers with the ErrorLayer prefix that AddMark gives to
        /// error marks.
        /// </summary>
        private void ClearErrors()
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(
            () =>
            {
            for (var i = 0; i < Chart.View.Layers.Count; i++)
            {
                var layer = Chart.View.Layers[i];
                var panel = layer as ChartPanel;
                if (panel == null || !panel.Name.StartsWith("ErrorLayer")) continue;
                Chart.View.Layers.Remove(layer);
                i = -1;
            }
            })).Wait();
        }

        /// <summary>
        /// Очистка болванок пропусков на графике.
        /// </summary>
        private void ClearGaps(ChartArea area)
        {
            // Removes the gap rectangles of one chart only, using that area's name prefix, so main
            // and preview gaps are cleared independently.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(
            () =>
            {
                string gapPrefix = GetGap(area);
                var chart = GetChart(area);

                for (var i = 0; i < chart.View.Layers.Count; i++)
                {
                    var layer = chart.View.Layers[i];
                    var panel = layer as ChartPanel;
                    if (panel == null || !panel.Name.StartsWith(gapPrefix)) continue;
                    chart.View.Layers.Remove(layer);
                    i = -1;
                }
            })).Wait();
        }

        /// <summary>
        /// Redraws every recorded gap on one chart, replacing the earlier ones, but only once the
        /// chart exists and has data children. alpha serves only to tell DrawGap which chart it is
        /// drawing on: the preview value 255 makes it scale gap widths.
        /// </summary>
        private void Gaps(ChartArea area)
        {
            var chart = GetChart(area);
            var gapPrefix = GetGap(area);
            var alpha = area == ChartArea.Main ? 100: 255;

            if (chart != null && chart.Data.Children.Count > 0)
            {
                ClearGaps(area);

                foreach (var gap in gaps)
                {
                    DrawGap(gap, chart, gapPrefix, alpha);
                }
                InvalidateGaps(area);
            }
        }

        /// <summary>
        /// Forces a redraw of the chart and its bound series so the new overlay layers appear.
        /// </summary>
        private void InvalidateGaps(ChartArea area)
        {
            if (area == ChartArea.Main)
            {
                Chart.InvalidateVisual();
                DataSeries.Invalidate();
                return;
            }
            Preview.InvalidateVisual();
            DataSeriesPreview.Invalidate();

        }

        private static C1Chart GetChart(ChartArea area)
        {
            return area == ChartArea.Main ? Chart : Preview;
        }

        enum ChartArea
        {
            Main,
            Preview
        }

        /// <summary>
        /// Filler entries added per day of separation between archives; see GetChannelValues.
        /// </summary>
        private static readonly int GapWidth = 36;

        /// <summary>
        /// X is the first filler position in the joined list, and Width is the number of fillers.
        /// </summary>
        private struct Gap
        {
            public int X;
            public int Width;
        };

        /// <summary>
        /// Name prefixes keep main and preview gap layers apart for ClearGaps.
        /// </summary>
        private static string GetGap(ChartArea area)
        {
            return area == ChartArea.Main ? "GapMain": "GapPreview";
        }

        /// <summary>
        /// Pulls a label left when it would run past the visible right edge: if the point is less
        /// than dx pixels left of SliderUpperValue, the label shifts by -dx. dx is 100 for label
        /// masks longer than 10 characters and 60 otherwise, so with "HH:mm:ss" (8 characters) a
        /// point 40 pixels from the edge shifts 60 pixels left.
        /// </summary>
        private Transform GetTranform(int index)
        {
            var extr = Chart.View.PointFromData(new Point(index, 0));
            var maxPoint = Chart.View.PointFromData(new Point(SliderUpperValue, 0));
            int dx = AnnoLabelConverter.Mask.Length > 10 ? 100 : 60;
            return new TranslateTransform(maxPoint.X - extr.X < dx ? -dx : 0, 0);
        }

        /// <summary>
        /// Marks the channel's maximum and minimum with a 10-unit circle in the series colour and a
        /// grey-bordered label showing the value and its X label; each label is shifted by
        /// GetTranform near the right edge.
        /// </summary>
        private void DrawExtremum(C1Chart chart, Extremum extremum, Color color)
        {
            AddMark(chart,
                extremum.XIndexAtMaxValue,
                extremum.MaxValue,
                10,
                color,
                Colors.Crimson, false);
            AddTitle(chart,
                extremum.XIndexAtMaxValue,
                extremum.MaxValue,
                "MAX\n" + extremum.MaxValue.ToString(FloatMask) + "\n" + extremum.XLabelAtMaxValue,
                Colors.Gray,
                GetTranform(extremum.XIndexAtMaxValue));

            AddMark(chart,
                extremum.XIndexAtMinValue,
                extremum.MinValue,
                10,
                color,
                Colors.Crimson, false);
            AddTitle(chart,
                extremum.XIndexAtMinValue,
                extremum.MinValue,
                "MIN\n" + extremum.MinValue.ToString(FloatMask) + "\n" + extremum.XLabelAtMinValue,
                Colors.Gray,
                GetTranform(extremum.XIndexAtMinValue));
        }

        private void DrawRanges(C1Chart chart, ChannelSetting channel, OutOfRangeChannelSetting ranges)
        {
            // Nothing is drawn until the out-of-range analysis has been calculated.
            if (!ranges.Calculated) return;

            // Limits are invariant-culture text, as the analytics input takes them; an empty or
            // unparsable limit draws no line.
            var min = double.TryParse(ranges.Min, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsedMin) ? parsedMin : double.NaN;
            var max = double.TryParse(ranges.Max, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsedMax) ? parsedMax : double.NaN;

            if (!double.IsNaN(min))
            {
                AddLine(chart, min);
                AddTitle(chart, XMax, min, "Нижняя граница", Colors.Transparent, HorizontalAlignment.Right, VerticalAlignment.Bottom);
            }

            if (!double.IsNaN(max))
            {
                AddLine(chart, max);
                AddTitle(chart, XMax, max, "Верхняя граница", Colors.Transparent, HorizontalAlignment.Right, VerticalAlignment.Bottom);
            }

            // The first entry is the list's caption row, not a period.
            foreach (var outOfRange in ranges.Ranges.Skip(1))
            {
                // Each period becomes a closed box one thirtieth of the visible Y span tall,
                // placed just past the breached limit: above the upper limit for Above, below the
                // lower limit otherwise. With YMin 0, YMax 300 and an upper limit of 250, dy is 10
                // and the box spans 252 to 262.
                var dy = (outOfRange.Type == OutOfRangeType.Above ? 1 : -1) * (YMax - YMin) / 30;
                var yb = (outOfRange.Type == OutOfRangeType.Above ? max : min) + dy / 5;

                // A base above YMax is reset to YMin - 2·dy, and one below YMin to YMax - 2·dy.
                // For example, Above with YMin 0, YMax 300 and a limit of 310 gives yb 312, which
                // exceeds 300, so yb becomes -20.
                if (YMax < yb)
                {
                    yb = YMin - 2 * dy;
                }
                else if (YMin > yb)
                {
                    yb = YMax - 2 * dy;
                }

                // A one-position period is widened by one position on each side so the box has
                // width; the five points trace the outline and return to the start to close it.
                var extra = (outOfRange.XIndexAtStart == outOfRange.XIndexAtEnd) ? 1 : 0;
                // An XYPlot series, so DisplayAnalytics can remove these boxes by chart type.
                var box = new SeriesData { Channel = channel, IsVisible = true, ChartType = ChartType.XYPlot};
                box.XValues.Add(outOfRange.XIndexAtStart - extra);
                box.YValues.Add(yb + dy);
                box.XValues.Add(outOfRange.XIndexAtStart - extra);
                box.YValues.Add(yb);
                box.XValues.Add(outOfRange.XIndexAtEnd + extra);
                box.YValues.Add(yb);
                box.XValues.Add(outOfRange.XIndexAtEnd + extra);
                box.YValues.Add(yb + dy);
                box.XValues.Add(outOfRange.XIndexAtStart - extra);
                box.YValues.Add(yb + dy);
                DataSeries.Add(box);
            }
        }

        /// <summary>
        /// A dashed horizontal marker at data height y; DataPoint X is NaN and the object stretches
        /// horizontally. The layer name is the AdditionalLayer prefix plus eight hex digits of a
        /// new Guid, so ClearAdditionalLayers removes it, and it is inserted at index 0, ahead of
        /// existing layers.
        /// </summary>
        private void AddLine(C1Chart chart, double y)
        {
            var panel = new ChartPanel
            {
                Name = string.Format("AdditionalLayer{0}", Guid.NewGuid().ToString().Replace("-", "").Substring(0, 8))
            };
            var obj = new ChartPanelObject
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Top,
                DataPoint = new Point(Double.NaN, y)
            };
            var rect = new Rectangle
            {
                Stroke = new SolidColorBrush(Colors.Black),
                StrokeThickness = 1,
                StrokeDashArray = new DoubleCollection { 4, 8 },
                Fill = new SolidColorBrush(Colors.Transparent)
            };
            obj.Content = rect;
            panel.Children.Add(obj);
            chart.View.Layers.Insert(0, panel);
        }

        /// <summary>
        /// White bordered label anchored at a data point by the given alignments; a Transparent
        /// border colour, as DrawRanges passes, hides the frame.
        /// </summary>
        private void AddTitle(C1Chart chart, double x, double y, string text, Color border, HorizontalAlignment hAlignment = HorizontalAlignment.Left, VerticalAlignment vAlignment = VerticalAlignment.Top)
        {
            var panel = new ChartPanel
            {
                Name = string.Format("AdditionalLayer{0}", Guid.NewGuid().ToString().Replace("-", "").Substring(0, 8))
            };
            var obj = new ChartPanelObject
            {
                HorizontalAlignment = hAlignment,
                VerticalAlignment = vAlignment,
            };
            var child = new TextBlock { Text = text };
            var decorator = new Border
            {
                Child = child,
                Padding = new Thickness(2, 2, 0, 0),
                Margin = new Thickness(4, 3, 0, 0),
                Background = new SolidColorBrush(Colors.White) { Opacity = 1},
                BorderBrush = new SolidColorBrush(border),
                BorderThickness = new Thickness(2, 2, 1, 1),
                CornerRadius = new CornerRadius(0, 5, 5, 5)
            };
            obj.Content = decorator;

            obj.DataPoint = new Point(x, y);
            panel.Children.Add(obj);
            chart.View.Layers.Insert(0, panel);
        }

        /// <summary>
        /// Same label with a render transform on the whole layer; DrawExtremum passes GetTranform
        /// to shift labels near the right edge to the left.
        /// </summary>
        private void AddTitle(C1Chart chart, double x, double y, string text, Color border, Transform transf, HorizontalAlignment hAlignment = HorizontalAlignment.Left, VerticalAlignment vAlignment = VerticalAlignment.Top)
        {
            var panel = new ChartPanel
            {
                Name = string.Format("AdditionalLayer{0}", Guid.NewGuid().ToString().Replace("-", "").Substring(0, 8))
            };
            var obj = new ChartPanelObject
            {
                HorizontalAlignment = hAlignment,
                VerticalAlignment = vAlignment,
            };
            var child = new TextBlock { Text = text };
            var decorator = new Border
            {
                Child = child,
                Padding = new Thickness(2, 2, 0, 0),
                Margin = new Thickness(4, 3, 0, 0),
                Background = new SolidColorBrush(Colors.White) { Opacity = 1 },
                BorderBrush = new SolidColorBrush(border),
                BorderThickness = new Thickness(2, 2, 1, 1),
                CornerRadius = new CornerRadius(0, 5, 5, 5)
            };
            obj.Content = decorator;

            obj.DataPoint = new Point(x, y);
            panel.Children.Add(obj);
            panel.RenderTransform = transf;
            chart.View.Layers.Insert(0, panel);
        }

        /// <summary>
        /// Circle of diameter r centred on a data point; isError picks the ErrorLayer prefix, so
        /// ClearErrors rather than ClearAdditionalLayers removes it.
        /// </summary>
        private void AddMark(C1Chart chart, double x, double y, double r, Color stroke, Color fill, bool isError)
        {
            var prefix = isError ? "ErrorLayer" : "AdditionalLayer";

            var panel = new ChartPanel
            {
                Name = string.Format("{0}{1}", prefix, Guid.NewGuid().ToString().Replace("-", "").Substring(0, 8))
            };
            var obj = new ChartPanelObject
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
            var decorator = new Ellipse
            {
                Width = r,
                Height = r,
                StrokeThickness = 2,
                Stroke = new SolidColorBrush(stroke),
                Fill = new SolidColorBrush(fill)
            };
            obj.Content = decorator;
            obj.DataPoint = new Point(x, y);
            panel.Children.Add(obj);
            chart.View.Layers.Insert(0, panel);
        }

        /// <summary>
        /// Подтверждение левой границы выбранного диапазона с переходом к правой.
        /// </summary>
        public void LowerTabPressed()
        {
            // Commits the lower bound first and then moves focus to the upper text box, which must
            // already have been loaded.
            LowerKeyPressed();
            _textBoxValueTo.Focus();
        }

        /// <summary>
        /// Вычисляет видимый диапазон по оси Y.
        /// </summary>
        private void RecalculateYVisibleRange()
        {
            // With the user range on, the fit runs only while the gate re-armed by Clear is still
            // set; after that, later changes keep the current YMin and YMax.
            if (UseYUserRange && !_recalculateYAfterOpenProject) return;
#pragma warning disable 252,253

            //если видимые значения не заданы, то пересчитывать нечего.
            if (DataSeries.Count == 0 || DataSeries.First().YValues.All(v => v == null))
                return;

            // Seeds that any real value replaces. The filter below drops sub-series and analytics
            // boxes, so only main line series decide the range.
            var min = double.MaxValue;
            var max = double.MinValue;
            // A series with no value in the window, such as one inside an error run, adds nothing.
            foreach (var series in DataSeries.Where(s => s.ChartType == ChartType.Line && !s.IsAdditional && s.YValues.Any(v => v != null)))
            {
                min = Math.Min(min, 
                    series.YValues.Where(v => v != null)
                    .Select(v => (float)v)
                    .Min());
                max = Math.Max(max, 
                    series.YValues.Where(v => v != null)
                    .Select(v => (float)v)
                    .Max());
            }

            // Limits of top-level channels shown on the graph widen the range so both limit lines
            // stay visible; data spanning 3..17 with an upper limit of 20 gives YMin 3 and YMax
            // 20. Unparsable limits are skipped.
            foreach (var ch in _project.Channels.Where(x => x.Chosen && x.Visible && x.OutOfRange.ShowOnGraph))
            {
                double temp;
                if (Double.TryParse(ch.OutOfRange.Min, NumberStyles.Float, CultureInfo.InvariantCulture, out temp))
                {
                    min = Math.Min(min, temp);
                }
                if (Double.TryParse(ch.OutOfRange.Max, NumberStyles.Float, CultureInfo.InvariantCulture, out temp))
                {
                    max = Math.Max(max, temp);
                }
            }
            
            // gap is 0, so no padding is added around the fitted range.
            double gap = 0;

            YMin = min - gap / 50;
            YMax = max + gap / 50;
#pragma warning restore 252,253
            // Clearing the gate makes this the one automatic fit until the next Clear or
            // empty-project Refresh.
            _recalculateYAfterOpenProject = false;
        }

        /// <summary>
        /// Вывод аналитики на графике.
        /// </summary>
        private void DisplayAnalytics()
        {
            // Needs the main chart. Overlay layers are removed first, then every non-line series
            // (the out-of-range boxes) is taken out of DataSeries, with the scan restarting after
            // each removal, and then the selected tab's overlays are drawn again.
            if (Chart == null) return;

            ClearAdditionalLayers();

            for (var i = 0; i < DataSeries.Count; i++)
            {
                var series = DataSeries[i];
                if (series.ChartType != ChartType.Line)
                {
                    DataSeries.Remove(series);
                    i = -1;
                }
            }

            if (AnalyticsViewVisibility)
            {
                foreach (var channel in _project.Channels.SelectMany(ch => ch.SubChannels).Where(ch => ch.Chosen && ch.Visible))
                {
                    if (AnalyticsSelectedTabIndex == 0 && channel.Extremum.ShowOnGraph)   // Работаем с экстремумами.
                    {
                        DrawExtremum(Chart, channel.Extremum, channel.Series.Color);
                    }

                    if (AnalyticsSelectedTabIndex == 1 && channel.OutOfRange.ShowOnGraph) // Работаем с выходами за пределы.
                    {
                        DrawRanges(Chart, channel, channel.OutOfRange);
                    }
                }
            }
        }

        /// <summary>
        /// Hides the hover marker for each legend position and commits the slider window as XMin
        /// and XMax, sending the same messages as a mouse-up.
        /// </summary>
        public void ResetDataPoints()
        {
            for (var i = 0; i < _legendItems.Count; i++)
            {
                MarkerText[i] = "0";
                MarkerVisibility[i] = false;
            }

            RaisePropertyChanged("MarkerText");
            RaisePropertyChanged("MarkerVisibility");

            // Both getters return 1, so the restore assigns 1 to ScaleX. Afterwards _scale is 1
            // and _needApplyScale is set, so the next mouse-up keeps the window width, capped at
            // RangeWindow, while moving its start to _x.
            double backupScaleX = ScaleX;
            double backupScaleY = ScaleY;
            ScaleX = 0;
            ScaleY = 0;
            XMin = SliderLowerValue;
            XMax = SliderUpperValue;
            IsMouseDown = false;
            SliderValueChanged = false;
            Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.VisibleRangeChanged));
            Messenger.Default.Send(new MessageVm(TypeSender.GridArea, TypeAction.Refresh, new GridRefreshArgs(XMin, XMax)));
            Messenger.Default.Send(new MessageVm(TypeSender.AnalyticsArea, TypeAction.Refresh, new AnalyticsRefreshArgs(XMin, XMax)));
            ScaleX = backupScaleX;
            ScaleY = backupScaleY;
        }

        public TranslateTransform DataPointTransformation
        {
            // Created on first read so that OnDataPointChanged can set X on it directly.
            get
            {
                if (_dataPointTransformation == null)
                {
                    _dataPointTransformation = new TranslateTransform(0, 0);
                }
                return _dataPointTransformation;
            }
            set
            {
                _dataPointTransformation = value;
                RaisePropertyChanged("DataPointTransformation");
            }
        }

        /// <summary>
        /// Runs when the hover marker moves. Its label shifts 60 pixels left when the marker is
        /// within 60 pixels of the visible right edge. For each legend position i, it finds the
        /// nearest data index by X in chart series i and shows that value, formatted like YMin, on
        /// the marker and the legend item; positions with no nearby point hide their marker.
        /// </summary>
        public void OnDataPointChanged(object sender, EventArgs e)
        {
            var dp = (ChartPanelObject) sender;
            if (Chart != null && dp != null)
            {
                var point = Chart.View.PointFromData(dp.DataPoint);

                var chartDataPointUpperValue = Chart.View.PointFromData(new Point(SliderUpperValue, 0));
                if (chartDataPointUpperValue.X - point.X < 60)
                {
                    DataPointTransformation.X = -60;
                }else
                {
                    DataPointTransformation.X = 0;
                }

                for (int i = 0; i < _legendItems.Count; i++)
                {
                    double dist;
                    var index = Chart.View.DataIndexFromPoint(point, i, MeasureOption.X, out dist);
                    if (index != -1)
                    {
                        var value = (double) Chart.Data.Children[i].GetDataValue("Values", index);
                        // _x follows the hover point only while no button is held, so a drag keeps
                        // its starting position for ApplyScale.
                        if (!IsMouseDown)
                            _x = (int) dp.DataPoint.X;
                        var s = (CanBeSafeCastToInt(value) ? value.ToString(IntMask) : value.ToString(FloatMask));
                        SelectedDataPoint[i] = new Point(dp.DataPoint.X, value);
                        MarkerText[i] = s;
                        _legendItems[i].Value = s;
                        _legendItems[i].Visible = true;
                        MarkerVisibility[i] = true;
                    }
                    else
                    {
                        MarkerVisibility[i] = false;
                    }
                }
            }
            // The arrays are changed in place, so bindings are told that each whole array changed.
            RaisePropertyChanged("SelectedDataPoint");
            RaisePropertyChanged("MarkerText");
            RaisePropertyChanged("MarkerVisibility");
        }

        /// <summary>
        /// Slider movement writes integer text, which DateFrom stores without moving the slider
        /// back; the mouse-up that commits the window clears SliderValueChanged.
        /// </summary>
        public void OnLowerValueChanged(object sender, EventArgs e)
        {
            var val = (int)((C1RangeSlider)sender).LowerValue;
            DateFrom = val.ToString();
            SliderValueChanged = true;
        }

        /// <summary>
        /// Upper-thumb counterpart of OnLowerValueChanged.
        /// </summary>
        public void OnUpperValueChanged(object sender, EventArgs e)
        {
            var val = (int)((C1RangeSlider)sender).UpperValue;
            DateTo = val.ToString();
            SliderValueChanged = true;
        }

        public void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            IsMouseDown = true;
        }

        public void OnMouseMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Applies any pending zoom first, so the window committed below reflects it, then sends
        /// the new bounds to the chart, grid and analytics areas.
        /// </summary>
        public void OnMouseUp(object sender, MouseButtonEventArgs e)
        {

            ApplyScale(e);

            XMin = SliderLowerValue;
            XMax = SliderUpperValue;
            IsMouseDown = false;
            SliderValueChanged = false;
            Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.VisibleRangeChanged));
            Messenger.Default.Send(new MessageVm(TypeSender.GridArea, TypeAction.Refresh, new GridRefreshArgs(XMin,XMax)));
            Messenger.Default.Send(new MessageVm(TypeSender.AnalyticsArea, TypeAction.Refresh, new AnalyticsRefreshArgs(XMin,XMax)));
        }

        /// <summary>
        /// Acts only when ScaleX was assigned since the last mouse-up. The new window starts at the
        /// smaller of the last hover position and the release position (not below 0), and its width
        /// is the current width times the scale, capped at RangeWindow and pushed back to fit the
        /// data. With XMin 0, XMax 1000, scale 0.5, start 3800 and 4000 raw points, the width is
        /// 500 and the start moves to 3500, giving a window of 3500..4000.
        /// </summary>
        private void ApplyScale(MouseButtonEventArgs e)
        {
            //если зум
            if (_needApplyScale && Chart != null)
            {
                var point = e.GetPosition(Chart);
                var real = Chart.View.PointToData(point);
                _x = (int)Math.Min(_x, real.X);
                _x = _x < 0 ? 0 : _x;
                var range = (int) ((XMax - XMin) * (_scale));
                if (range > RangeWindow) range = RangeWindow;
                var rawLength = DataSeries.First().XValuesRaw.Count;
                if (range + _x > rawLength)
                {
                    _x = rawLength - range;
                    range = rawLength - _x;
                }

                XMin = _x;
                SliderLowerValue = _x;
                XMax = _x + range;
                SliderUpperValue = _x + range;
                Messenger.Default.Send(new MessageVm(TypeSender.AnalyticsArea, TypeAction.Refresh, new AnalyticsRefreshArgs(XMin, XMax)));
                Messenger.Default.Send(new MessageVm(TypeSender.GridArea, TypeAction.Refresh, new GridRefreshArgs(XMin, XMax)));
            }
            _needApplyScale = false;
        }

        /// <summary>
        /// Ctrl+wheel zooms around the window centre. step is Delta/10, so one 120-unit notch gives
        /// 12: scrolling up moves each X bound 12 positions inward and scrolling down moves them
        /// outward, clamped to the slider limits. The guard blocks only a narrowing step that would
        /// cross the bounds.
        /// </summary>
        public void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                var step = e.Delta / 10;
                var length = SliderUpperValue - SliderLowerValue;
                if (length >= 2 * step && RangeWindow >= 2 * step)
                {
                    if (XMin + step < SliderMin)
                    {
                        XMin = SliderLowerValue = SliderMin;
                    }
                    else
                    {
                        // Chained assignment: XMin gets the computed value even if the
                        // SliderLowerValue guard rejects it.
                        XMin = SliderLowerValue += step;                        
                    }

                    if (XMax - step > SliderMax)
                    {
                        XMax = SliderUpperValue = SliderMax;
                    }
                    else
                    {
                        XMax = SliderUpperValue -= step;
                    }
                }

                double minSeries = double.MaxValue;
                double maxSeries = double.MinValue;
                foreach (var series in DataSeries.Where(s => s.ChartType == ChartType.Line && !s.IsAdditional && s.YValues.Any(v => v != null)))
                {
                    minSeries = Math.Min(minSeries,
                        series.YValues.Where(v => v != null)
                        .Select(v => (float)v)
                        .Min());
                    maxSeries = Math.Max(maxSeries,
                        series.YValues.Where(v => v != null)
                        .Select(v => (float)v)
                        .Max());
                }
                // Y zooms by step hundredths of the data span on each side: data spanning 0..200
                // gives dx 2, so one notch raises YMin and lowers YMax by 24 while the range
                // allows it.
                double dx = (maxSeries - minSeries)/100; //примерная погрешность
                double rangeY = YMax - YMin;
                if (rangeY >= 2 * step * dx)
                {
                    YMin += step * dx;
                    YMax -= step * dx;
                }

                // Refresh rebuilds the series and sub-series for the new window; its gated Y fit
                // leaves the wheel-adjusted Y range in place once the project's first fit is done.
                VisibleRangeChanged = true;
                Refresh();

                Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.VisibleRangeChanged));
                Messenger.Default.Send(new MessageVm(TypeSender.GridArea, TypeAction.Refresh, new GridRefreshArgs(XMin, XMax)));
                Messenger.Default.Send(new MessageVm(TypeSender.AnalyticsArea, TypeAction.Refresh, new AnalyticsRefreshArgs(XMin, XMax)));
            }
        }

        public void OnLegendInitialized(object sender, EventArgs e)
        {
            Legend = (Grid)sender;
        }

        public void OnRangeInitialized(object sender, EventArgs e)
        {
            Range = (Grid)sender;
        }

        /// <summary>
        /// Stores the chart in the static Chart and attaches the drag handlers; every call adds
        /// another pair of handlers.
        /// </summary>
        public void OnInitialized(object sender, EventArgs e)
        {
            Chart = (C1.WPF.C1Chart.C1Chart) sender;
            AddMouseHandlers();
        }

        public void OnPreviewLoaded(object sender, RoutedEventArgs e)
        {
            Preview = (C1.WPF.C1Chart.C1Chart)sender;
        }

        /// <summary>
        /// Метод скриншота.
        /// </summary>
        /// <param name="frameworkElement"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        private BitmapImage Screenshot(FrameworkElement frameworkElement, Size size)
        {
            // Renders the element at the given size into a 96 DPI PNG held in memory and returns
            // it as a frozen BitmapImage; a zero width or height returns null. The layout
            // transform and the left and top margins are removed for the render and restored
            // before encoding.
            Stream stream = new MemoryStream();

            if (Math.Abs(size.Height) < float.Epsilon || Math.Abs(size.Width) < float.Epsilon)
            {
                return null;
            }

            var savedTransform = frameworkElement.LayoutTransform;
            frameworkElement.LayoutTransform = null;

            var savedMargin = frameworkElement.Margin;
            frameworkElement.Margin = new Thickness(0, 0, (savedMargin.Right - savedMargin.Left), (savedMargin.Bottom - savedMargin.Top));

            frameworkElement.Measure(size);
            var width = Convert.ToInt32(size.Width);
            var height = Convert.ToInt32(size.Height);

            var render = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            render.Render(frameworkElement);

            var encoder = new PngBitmapEncoder { Interlace = PngInterlaceOption.On }; 
            frameworkElement.LayoutTransform = savedTransform;
            frameworkElement.Margin = savedMargin;

            encoder.Frames.Add(BitmapFrame.Create(render));
            encoder.Save(stream);
            stream.Position = 0;

            var res = new BitmapImage();
            res.BeginInit();
            res.StreamSource = stream;
            // OnLoad reads the whole stream during EndInit, and Freeze makes the image usable from
            // other threads.
            res.CacheOption = BitmapCacheOption.OnLoad;
            res.EndInit();
            res.Freeze();
            return res;
        }

        public void OnSliderLoaded(Object sender, RoutedEventArgs e)
        {
            _slider = (C1.WPF.C1RangeSlider)sender;
        }

        public void OnSliderBackgroundLoaded(object sender, RoutedEventArgs e)
        {
            _panel = (StackPanel)sender;
        }

        /// <summary>
        /// Периодически обновляет фон ползунка снимком графика предпросмотра.
        /// </summary>
        public void UpdateSliderUi()
        {
            // On each tick of the period given to PeriodicTaskFactory (3000), once Preview and the
            // slider exist, the UI thread redraws the preview gaps and briefly shows the hidden
            // preview chart. It then snapshots the chart at its current size, paints the image
            // behind the slider and hides the chart again. The periodic callback waits for this UI
            // work to finish.
            PeriodicTaskFactory.Start(() =>
            {
                if (Preview != null && _slider != null)
                {

                    Application.Current.Dispatcher.BeginInvoke(new Action(
                        () =>
                        {

                            Gaps(ChartArea.Preview);

                            Preview.Visibility = Visibility.Visible;

                            double width = Preview.ActualWidth;
                            double height = Preview.ActualHeight;

                            var img = Screenshot(Preview, new Size(width, height));
                            _panel.Background = new ImageBrush(img);
                            Preview.Visibility = Visibility.Hidden;
                        }
                        )).Wait();
                }
            },
            3000
            );
        }

        /// <summary>
        /// Периодически перерисовывает пропуски на основном графике, если они изменились.
        /// </summary>
        public void UpdateGapOnMainGraph()
        {
            // Redraws main-chart gaps only when needUpdateGapsUI is set, clearing the flag on the
            // UI thread afterwards.
            PeriodicTaskFactory.Start(() =>
            {
                if (Chart != null && needUpdateGapsUI)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(
                        () =>
                        {
                            Gaps(ChartArea.Main);
                            needUpdateGapsUI = false;
                        }
                        )).Wait();
                }
            }, 
                3000
                );
        }

        /// <summary>
        /// A gap is a slate-grey rectangle anchored at position X that stretches vertically. Its
        /// pixel width is the distance between data index 0 and data index Width in the chart's
        /// first series. For the preview (alpha above 100), Width is first divided by the first
        /// preview series' N. Any exception is logged, and that gap is skipped.
        /// </summary>
        private void DrawGap(Gap gap, C1Chart chart, string name, int alpha)
        {
            try
            {
                var scale = alpha > 100 ? 1.0f / DataSeriesPreview.First().N : 1f;

                var panel = new ChartPanel
                {
                    Name = string.Format("{0}{1}", name, Guid.NewGuid().ToString().Replace("-", "").Substring(0, 8))
                };
                var obj = new ChartPanelObject
                {
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Stretch
                };
                var background = Colors.LightSlateGray;
                var brush = new SolidColorBrush(background);

                var index0 = chart.View.DataIndexToPoint(0, 0);
                var index1 = chart.View.DataIndexToPoint(0, (int)(gap.Width*scale));
                
                var width = index1.X - index0.X;
                var child = new Rectangle()
                {
                    Width = width,
                    Height = double.NaN,
                    StrokeThickness = 2,
                    Stroke = brush,
                    Fill = brush
                };
                obj.Content = child;
                obj.DataPoint = new Point(gap.X, double.NaN);
                panel.Children.Add(obj);
                chart.View.Layers.Insert(0, panel);
            }
            catch (Exception ex)
            {
                if (BaseViewModel.Logger != null)
                    BaseViewModel.Logger.Error(Resources.Resource.MessageErrorConfigureAutoCorrection, ex);
            }
        }

        public void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Re-encodes the image as PNG into a memory stream and returns a copy of the GDI+ bitmap,
        /// because a System.Drawing.Bitmap built on a stream needs that stream for its lifetime,
        /// and this stream is disposed on return.
        /// </summary>
        public static System.Drawing.Bitmap BitmapImageToBitmap(BitmapImage bitmapImage)
        {
            using (var stream = new MemoryStream())
            {
                BitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmapImage));
                encoder.Save(stream);
                using (var bitmap = new System.Drawing.Bitmap(stream))
                {
                    return new System.Drawing.Bitmap(bitmap);
                }
            }
        }

        /// <summary>
        /// Собирает изображение графика и легенды в одну картинку.
        /// </summary>
        public System.Drawing.Bitmap ChartImage(string chartPath, string legendPath)
        {
            // Chart and legend are saved to PNG files and read back. Each starts as a 96×96
            // placeholder and is drawn only when the captured image is wider than 96 pixels. The
            // result is as wide as the chart and as tall as the chart plus the framed legend: an
            // 800×400 chart and a 60-pixel-high legend give a framed legend of 800×115 and a
            // result of 800×515.
            int width = 96;
            int height = 96;
            var chartImage = new System.Drawing.Bitmap(width, height);
            var legendImage = new System.Drawing.Bitmap(width, height);

            if (Chart != null)
            {
                // SaveToPng appends ".png", so the extension is stripped first; "chart.png" is
                // written back to "chart.png" and then reloaded.
                SaveToPng(Chart, new Size(Chart.ActualWidth + 5, Chart.ActualHeight + 5), chartPath.Replace(".png", ""));
                chartImage = LoadImageCopy(chartPath);
                width = chartImage.Width;
                height = chartImage.Height;
            }

            if (Legend != null)
            {
                SaveToPng(Legend, new Size(Legend.ActualWidth + 5, Legend.ActualHeight + 5), legendPath.Replace(".png", ""));
                legendImage = LoadImageCopy(legendPath);
                // The legend is redrawn into a frame as wide as the chart, with 50 blank rows on
                // top and a double violet outline one pixel apart.
                using (var framed = new System.Drawing.Bitmap(width, legendImage.Height + 55))
                using (var graphics = System.Drawing.Graphics.FromImage(framed))
                {
                    graphics.DrawRectangle(System.Drawing.Pens.Violet, new System.Drawing.Rectangle(0, 50, width - 2, legendImage.Height - 1));
                    graphics.DrawRectangle(System.Drawing.Pens.Violet, new System.Drawing.Rectangle(1, 51, width - 2, legendImage.Height - 1));
                    graphics.DrawImageUnscaled(legendImage, new System.Drawing.Point(0, 50));
                    graphics.Save();
                    // Copy the frame before the using block disposes it.
                    legendImage = new System.Drawing.Bitmap(framed, width, legendImage.Height + 55);
                }
                // The framed legend already holds the 55-pixel band.
                height = height + legendImage.Height;
            }

            var result = new System.Drawing.Bitmap(width, height);
            using (var canvas = System.Drawing.Graphics.FromImage(result))
            {
                if (chartImage.Width > 96)
                {
                    canvas.DrawImageUnscaled(chartImage, new System.Drawing.Point(0, 0));
                }
                if (legendImage.Width > 96)
                {
                    canvas.DrawImageUnscaled(legendImage, new System.Drawing.Point(0, chartImage.Height));
                }
                canvas.Save();
            }
            return result;
        }

        /// <summary>
        /// Reads an image file into a copy and releases the file, so the next save can rewrite it.
        /// </summary>
        public static System.Drawing.Bitmap LoadImageCopy(string fileName)
        {
            using (var file = new System.Drawing.Bitmap(fileName))
            {
                return new System.Drawing.Bitmap(file);
            }
        }

        /// <summary>
        /// Сохраняет снимок элемента в файл PNG.
        /// </summary>
        public static void SaveToPng(FrameworkElement frameworkElement, Size size, string fileName)
        {
            // A failure is logged and rethrown to the caller, which would otherwise read a missing
            // or stale file.
            Application.Current.Dispatcher.Invoke(new Action(
                () =>
                {
                    try
                    {
                        // FileMode.Create overwrites an existing file of the same name.
                        using (var stream = new FileStream(string.Format("{0}.png", fileName), FileMode.Create))
                        {
                            Screenshot(frameworkElement, size, stream);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (BaseViewModel.Logger != null)
                            BaseViewModel.Logger.Error(Resources.Resource.MessageErrorConfigureAutoCorrection, ex);
                        throw;
                    }
                }));
        }

        private static DrawingVisual ModifyToDrawingVisual(Visual v, int width, int height)
        {
            var drawingVisual = new DrawingVisual();
            var context = drawingVisual.RenderOpen();
            var brush = new VisualBrush(v);
            context.DrawRectangle(brush, null, new Rect(new Point(), new Point(width, height)));
            context.Close();
            return drawingVisual;
        }

        /// <summary>
        /// Measures and arranges the element at its actual size plus margins, offset by the left
        /// and top margins, so the render starts at the element's own top-left corner.
        /// </summary>
        private static void ModifyPosition(FrameworkElement fe)
        {
            var size = new Size(fe.ActualWidth + fe.Margin.Left + fe.Margin.Right, fe.ActualHeight + fe.Margin.Top + fe.Margin.Bottom);
            fe.Measure(size);
            fe.Arrange(new Rect(-fe.Margin.Left, -fe.Margin.Top, size.Width, size.Height));
        }

        private static void ModifyPositionBack(FrameworkElement fe)
        {
            fe.Measure(new Size());
        }

        /// <summary>
        /// Записывает снимок элемента в поток в формате PNG.
        /// </summary>
        public static void Screenshot(FrameworkElement frameworkElement, Size size, Stream stream)
        {
            // Writes nothing for a zero size. Unlike the private overload, it arranges the element
            // at its margin-adjusted position for the render and writes the PNG straight to the
            // caller's stream, which the caller owns and disposes.
            if (Math.Abs(size.Height) < float.Epsilon || Math.Abs(size.Width) < float.Epsilon)
            {
                return;
            }

            var savedTransform = frameworkElement.LayoutTransform;
            frameworkElement.LayoutTransform = null;

            var savedMargin = frameworkElement.Margin;
            frameworkElement.Margin = new Thickness(0, 0, (savedMargin.Right - savedMargin.Left), (savedMargin.Bottom - savedMargin.Top));

            frameworkElement.Measure(size);
            var width = Convert.ToInt32(size.Width);
            var height = Convert.ToInt32(size.Height);

            var render = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            ModifyPosition(frameworkElement);
            render.Render(frameworkElement);
            ModifyPositionBack(frameworkElement);

            frameworkElement.LayoutTransform = savedTransform;
            frameworkElement.Margin = savedMargin;

            var encoder = new PngBitmapEncoder { Interlace = PngInterlaceOption.On };
            encoder.Frames.Add(BitmapFrame.Create(render));
            encoder.Save(stream);
        }


        /// <summary>
        /// Commits the typed window from the lower box. DateFrom and DateTo must already hold
        /// position text, since int.Parse throws on null. If the window is wider than RangeWindow
        /// the upper end is pulled in: 100 to 3000 gives dx 400 and an upper end of 2600.
        /// </summary>
        public void LowerKeyPressed()
        {
            int valFrom = int.Parse(DateFrom);
            int valTo = int.Parse(DateTo);

            int dx = valTo - valFrom - RangeWindow;
            if (dx > 0)
            {
                valTo -= dx;
                // Assigning a formatted label routes it through the DateTo setter, which maps it
                // back to a position and moves the slider.
                DateTo = AnnoLabelConverter.XValuesFormated[valTo];
            }
            DateFrom = AnnoLabelConverter.XValuesFormated[valFrom];
            XMin = SliderLowerValue = valFrom;
            XMax = SliderUpperValue = valTo;

            // As in the mouse handlers, the chart, grid and analytics areas are each told the new
            // bounds.
            Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.VisibleRangeChanged));
            Messenger.Default.Send(new MessageVm(TypeSender.GridArea, TypeAction.Refresh, new GridRefreshArgs(XMin, XMax)));
            Messenger.Default.Send(new MessageVm(TypeSender.AnalyticsArea, TypeAction.Refresh, new AnalyticsRefreshArgs(XMin, XMax)));
        }

        public void OnValueFromLostFocus(object sender, RoutedEventArgs e)
        {
            LowerKeyPressed();
        }

        public void OnValueToLostFocus(object sender, RoutedEventArgs e)
        {
            UpperKeyPressed();
        }

        public void OnValueFromLoaded(object sender, RoutedEventArgs e)
        {
            _textBoxValueFrom = (TextBox)sender;
        }

        public void OnValueToLoaded(object sender, RoutedEventArgs e)
        {
            _textBoxValueTo = (TextBox)sender;
        }

        public void OnYFromLoaded(object sender, RoutedEventArgs e)
        {
            _textBoxYFrom = (TextBox)sender;
        }

        public void OnYFromLostFocus(object sender, RoutedEventArgs e)
        {
            YLowerKeyPressed();
        }

        public void YLowerTabPressed()
        {
            YLowerKeyPressed();
            _textBoxYTo.Focus();
        }

        /// <summary>
        /// Reads the lower Y box directly. Text that does not parse as an invariant float, or a
        /// value above YMax, restores the last accepted text; with YMax 50, entering 60 puts the
        /// previous value back. A value equal to YMax is accepted.
        /// </summary>
        public void YLowerKeyPressed()
        {
            float temp;
            bool hasParsed = float.TryParse(_textBoxYFrom.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out temp);
            if (!hasParsed || temp > YMax)
            {
                YFrom = _yFromTemp;
                RaisePropertyChanged("YFrom");
                return;
            }

            if (!UseYUserRange && Math.Abs(YMin - temp) > float.Epsilon)
                UseYUserRange = true;

            // The YMin setter has already written YFrom with IntMask or FloatMask; this overwrites
            // it with the float's invariant text and records that text as the one to restore next
            // time.
            YMin = temp;
            _yFrom = temp.ToString(CultureInfo.InvariantCulture);
            _yFromTemp = _yFrom;
        }

        public void OnYToLoaded(object sender, RoutedEventArgs e)
        {
            _textBoxYTo = (TextBox)sender;
        }

        public void OnYToLostFocus(object sender, RoutedEventArgs e)
        {
            YUpperKeyPressed();
        }

        /// <summary>
        /// Upper-box counterpart of LowerKeyPressed: an over-wide window pulls the lower end up, so
        /// 100 to 3000 gives a lower end of 500. DateFrom and SliderLowerValue are raised again at
        /// the end so the lower box and thumb show any moved value.
        /// </summary>
        public void UpperKeyPressed()
        {
            int valFrom = int.Parse(DateFrom);
            int valTo = int.Parse(DateTo);

            int dx = valTo - valFrom - RangeWindow;
            if (dx > 0)
            {
                valFrom += dx;
                DateFrom = AnnoLabelConverter.XValuesFormated[valFrom];
            }
            DateTo = AnnoLabelConverter.XValuesFormated[valTo];
            XMin = SliderLowerValue = valFrom;
            XMax = SliderUpperValue = valTo;
            Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.VisibleRangeChanged));
            Messenger.Default.Send(new MessageVm(TypeSender.GridArea, TypeAction.Refresh, new GridRefreshArgs(XMin, XMax)));
            Messenger.Default.Send(new MessageVm(TypeSender.AnalyticsArea, TypeAction.Refresh, new AnalyticsRefreshArgs(XMin, XMax)));
            RaisePropertyChanged("DateFrom");
            RaisePropertyChanged("SliderLowerValue");
        }

        /// <summary>
        /// Mirror of YLowerKeyPressed: values below YMin are rejected and the last accepted upper
        /// text is restored.
        /// </summary>
        public void YUpperKeyPressed()
        {
            float temp;
            bool hasParsed = float.TryParse(_textBoxYTo.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out temp);
            if (!hasParsed || temp < YMin)
            {
                YTo = _yToTemp;
                RaisePropertyChanged("YTo");
                return;
            }

            if (!UseYUserRange && Math.Abs(YMax - temp) > float.Epsilon)
                UseYUserRange = true;

            YMax = temp;
            _yTo = temp.ToString(CultureInfo.InvariantCulture);
            _yToTemp = _yTo;
        }

        /// <summary>
        /// Gives every Lines element a random opaque colour each time it loads; other plot elements
        /// keep their stroke.
        /// </summary>
        public void OnPlotElementLoaded(object sender, EventArgs e)
        {
            var element = (PlotElement)sender;
            
            if (element is Lines)
            {
                var randomColor = Color.FromRgb((byte)rand.Next(0xFF), (byte)rand.Next(0xFF), (byte)rand.Next(0xFF));
                // Раскрасим графики в разные цвета.
                element.Stroke = new SolidColorBrush(randomColor);
            }
        }

        /// <summary>
        /// A press and a release on the chart record two data points. If their vertical distance
        /// exceeds 0.1% of the line series' data span, updateY is set and the range messages are
        /// sent, and the next Refresh sets the Y range to the dragged span. Smaller drags leave Y
        /// unchanged.
        /// </summary>
        private void AddMouseHandlers()
        {
            Chart.MouseDown += (sender, args) =>
                                {
                                    var cursor = args.GetPosition(Chart);
                                    _dataFrom = Chart.View.PointToData(cursor);

                                    Console.WriteLine("DOWN: <{0}>", _dataFrom.Y);
                                };

            Chart.MouseUp += (sender, args) =>
                             {
                                 var cursor = args.GetPosition(Chart);
                                 _dataTo = Chart.View.PointToData(cursor);
                                 double minSeries = double.MaxValue;
                                 double maxSeries = double.MinValue;
                                 foreach (var series in DataSeries.Where(s => s.ChartType == ChartType.Line && !s.IsAdditional))
                                 {
                                     minSeries = Math.Min(minSeries,
                                         series.YValues.Where(v => v != null)
                                         .Select(v => (float)v)
                                         .Min());
                                     maxSeries = Math.Max(maxSeries,
                                         series.YValues.Where(v => v != null)
                                         .Select(v => (float)v)
                                         .Max());
                                 }
                                 // Line data spanning 0..500, for example, gives a threshold of
                                 // 0.5 data units.
                                 double dy = (maxSeries - minSeries) / 100 * YMinScaleFactor;
                                 Console.WriteLine("DIFF: " + Math.Abs(_dataFrom.Y - _dataTo.Y));
                                 Console.WriteLine("MIN Y AREA: " + dy);
                                 if (Math.Abs(_dataFrom.Y - _dataTo.Y) > dy)
                                 {
                                     Console.WriteLine("UP: <{0}>", _dataTo.Y);
                                     updateY = true;

                                     Messenger.Default.Send(new MessageVm(TypeSender.ChartArea,
                                         TypeAction.VisibleRangeChanged));
                                     Messenger.Default.Send(new MessageVm(TypeSender.GridArea, TypeAction.Refresh,
                                         new GridRefreshArgs(XMin, XMax)));
                                     Messenger.Default.Send(new MessageVm(TypeSender.AnalyticsArea, TypeAction.Refresh,
                                         new AnalyticsRefreshArgs(XMin, XMax)));
                                 }

                             };
        }

        /// <summary>
        /// User tick counts replace the automatic axis labels; without them, the axis ItemsSource
        /// is cleared. The YMin and YMax setters call this after every change.
        /// </summary>
        private void ApplyGridSettings()
        {
            if (_project.UseUserNumberTicksAxeY) UpdateAxeYLabels(_project.NumberTicksAxeY);
            else ResetAxeYLabels();

            if (_project.UseUserNumberTicksAxeX) UpdateAxeXLabels(_project.NumberTicksAxeX);
            else ResetAxeXLabels();
        }

        /// <summary>
        /// Builds n evenly spaced ticks from YMin to YMax inclusive: YMin 0, YMax 100 and n 5 give
        /// a step of 25 and ticks 0, 25, 50, 75, 100. n 1 gives a single tick at YMin, and n 0
        /// gives a negative step and no ticks.
        /// </summary>
        private void UpdateAxeYLabels(int n)
        {
            if (Chart == null) return;

            var ticks = new List<KeyValuePair<object, double>>();
            if (n == 1)
            {
                ticks.Add(new KeyValuePair<object, double>(CanBeSafeCastToInt(YMin) ? YMin.ToString(IntMask) : YMin.ToString(FloatMask, CultureInfo.InvariantCulture), YMin));
                Chart.View.AxisY.ItemsSource = ticks;

                return;
            }
            var step = (YMax - YMin) / (n - 1);
            for (var i = 0; i < n; i++)
            {
                var tic = YMin + step * i;
                ticks.Add(new KeyValuePair<object, double>(CanBeSafeCastToInt(tic) ? tic.ToString(IntMask) : tic.ToString(FloatMask, CultureInfo.InvariantCulture), tic));
            }

            Chart.View.AxisY.ItemsSource = ticks;
        }

        private void ResetAxeYLabels()
        {
            Chart.View.AxisY.ItemsSource = null;
        }

        /// <summary>
        /// Ticks are data positions from DateFrom to DateTo, labelled with the position number and
        /// rounded to whole positions: 0 to 1000 with n 5 gives 0, 250, 500, 750, 1000. A negative
        /// step, as with n 0 over a forward window, labels every position in the window instead.
        /// </summary>
        private void UpdateAxeXLabels(int n)
        {
            if (Chart == null) return;

            var ticks = new List<KeyValuePair<object, double>>();
            int xIndexFrom = int.Parse(DateFrom);
            int xIndexTo = int.Parse(DateTo);
            int columnsCount = xIndexTo - xIndexFrom;

            if (n == 1)
            {
                ticks.Add(new KeyValuePair<object, double>(xIndexFrom.ToString(), xIndexFrom));
                Chart.View.AxisX.ItemsSource = ticks;

                return;
            }
            double step = ((double)columnsCount) / (double) (n - 1);

            if (step < 0)
            {
                for (int xIndex = xIndexFrom; xIndex <= xIndexTo; xIndex++)
                {
                    ticks.Add(new KeyValuePair<object, double>(xIndex.ToString(), xIndex));
                }
            }
            else
            {
                for (var i = 0; i < n; i++)
                {
                    int xIndex = (int) Math.Round(xIndexFrom + step*i);
                    ticks.Add(new KeyValuePair<object, double>(xIndex.ToString(), xIndex));
                }
            }
            Chart.View.AxisX.ItemsSource = ticks;
        }

        private void ResetAxeXLabels()
        {
            Chart.View.AxisX.ItemsSource = null;
        }
        /// <summary>
        /// Runs once per project on the UI thread and waits for it, doing nothing until
        /// DataSeriesInternal has a series. It sets the same opening window as FillSeries and fills
        /// the date boxes with formatted labels, which the DateFrom and DateTo setters map back to
        /// positions and push to the slider.
        /// </summary>
        private void Initialize()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(
                    () =>
                    {
                if (DataSeriesInternal.Count > 0 && !IsInitialized)
                {
                    int maxXIndex = DataSeriesInternal.First().XValues.Count;
                    int upper = Math.Min(maxXIndex, RangeWindow) - 1;
                    XMin = 0;
                    SliderMin = 0;
                    SliderLowerValue = 0;
                    DateFrom = AnnoLabelConverter.XValuesFormated[0];
                    XMax = upper;
                    SliderMax = maxXIndex - 1;
                    SliderUpperValue = upper;
                    DateTo = AnnoLabelConverter.XValuesFormated[upper];
                    IsInitialized = true;
                }
                    })).Wait();
        }

        /// <summary>
        /// Prepares for a new project. The shared timestamp list is replaced and marked unfilled so
        /// the next FillSeries refills it, analytics are hidden, the Y-fit gate is re-armed and
        /// every Refresh stage is marked dirty.
        /// </summary>
        public void Clear()
        {
            _recalculateYAfterOpenProject = true;
            IsInitialized = false;
            AnnoLabelConverter.XValues = new List<DateTime?>();
            AnalyticsSelectedTabIndex = 0;
            AnalyticsViewVisibility = false;
            AnnoLabelConverter.IsInitialized = false;
            VisibleRangeChanged = true;
            ProjectArchiveChanged = true;
            ChannelVisibilityChanged = true;
            ChannelStyleChanged = true;
            ChannelAnalyticsChanged = true;
        }

        /// <summary>
        /// Stages run in this order because later ones read what earlier ones built. Archive
        /// changes rebuild DataSeriesInternal and its sub-series, the visibility and range stages
        /// rebuild DataSeries from them, and analytics draw on the final DataSeries and window.
        /// </summary>
        public override void Refresh()
        {
            if (ProjectArchiveChanged)
            {
                FillSeries();
                Initialize();
                //recalculate Yvisible rage if no archives in program
                if (_project.Archives.Count == 0)
                {
                    _recalculateYAfterOpenProject = true;
                }
                // Sub-series for the current window are attached to the main series now, so the
                // visibility and range stages pick them up through BuildSeriesData.
                UpdateChannelWithErrors(XMin, XMax);
                ProjectArchiveChanged = false;
                Messenger.Default.Send(new MessageVm(TypeSender.GridArea, TypeAction.Refresh, new GridRefreshArgs(XMin, XMax)));
            }

            if (updateY)
            {
                updateY = false;
                // A vertical drag sets Y in either direction: dragging from 40 to 10 gives YMin 10
                // and YMax 40.
                YMin = Math.Min(_dataFrom.Y, _dataTo.Y);
                YMax = Math.Max(_dataFrom.Y, _dataTo.Y);
            }

            if (ChannelVisibilityChanged)
            {
                DataSeries = new ObservableCollectionEx<SeriesData>(BuildSeriesData());
                UpdatePreview();

                Visible = DataSeries.Count > 0; //for "Enable Chart Area" Icon
                RebuildLegendItems();
                ChannelVisibilityChanged = false;
                Messenger.Default.Send(new MessageVm(TypeSender.AnalyticsArea, TypeAction.Refresh, new AnalyticsRefreshArgs(XMin, XMax)));
            }

            if (VisibleRangeChanged)
            {
                // The window comes from the slider, so the slider guards decide the final bounds.
                // RightBoundary is one past XMax, so XMin 100 and XMax 599 give boundaries of 100
                // and 600.
                XMin = SliderLowerValue;
                XMax = SliderUpperValue;
                UpdateChannelWithErrors(XMin, XMax);
                DataSeries = new ObservableCollectionEx<SeriesData>(BuildSeriesData());
                DataSeries.Where(x => !x.IsAdditional).Map(x => { x.LeftBoundary = XMin; x.RightBoundary = XMax + 1; });
                RecalculateYVisibleRange();
                ApplyGridSettings();
                DataSeries.Invalidate();
                VisibleRangeChanged = false;
                // The periodic task redraws main-chart gaps once the layout has changed.
                needUpdateGapsUI = true;
            }

            if (ChannelStyleChanged)
            {
                DataSeries = new ObservableCollectionEx<SeriesData>(BuildSeriesData());
                DataSeries.Where(x => !x.IsAdditional).Map(x => { x.LeftBoundary = XMin; x.RightBoundary = XMax + 1; });
                DataSeries.Invalidate();

                var dataSeriesPreview = new List<SeriesData>();
                foreach (var channel in _project.Channels.SelectMany(ch => ch.SubChannels).Where(ch => ch.Chosen && ch.Visible))
                {
                    var values = GetChannelValues(channel);
                    dataSeriesPreview.Add(ProcessChannelPreview(channel, ApplyAutocorrection(values, int.MaxValue)));
                }
                DataSeriesPreview = new ObservableCollectionEx<SeriesData>(dataSeriesPreview);
                if (DataSeriesPreview.Count > 0)
                {
                    // LINQ's float Min returns NaN if any element is NaN, while Max skips NaN
                    // unless every element is NaN, so only the minimum needs the NaN filter.
                    // Corrected trailing runs with no prior value carry NaN.
                    YMinPreview = DataSeriesPreview.SelectMany(series => series.YValuesRaw)
                        .Where(v => v != null)
                        .Select(v => (float)v)
                        .Where(v => !float.IsNaN(v))
                        .Min();
                    YMaxPreview = DataSeriesPreview.SelectMany(series => series.YValuesRaw)
                        .Where(v => v != null)
                        .Select(v => (float)v)
                        .Max();
                }
                RebuildLegendItems();
                ChannelStyleChanged = false;
            }

            if (ChannelAnalyticsChanged)
            {
                DisplayAnalytics();
                DataSeries.Invalidate();
                // DisplayAnalytics changes DataSeries in place, removing and adding boxes, and the
                // setter's refit does not see those changes, so the Y range is refitted here.
                RecalculateYVisibleRange();
                ChannelAnalyticsChanged = false;
            }
        }

        private void UpdatePreview()
        {
            var dataSeriesPreview = new List<SeriesData>();
            foreach (var channel in _project.Channels.SelectMany(ch => ch.SubChannels).Where(ch => ch.Chosen && ch.Visible))
            {
                // GetChannelValues runs again here with gap recording already off, so no gap is
                // added twice.
                var values = GetChannelValues(channel);
                dataSeriesPreview.Add(ProcessChannelPreview(channel, ApplyAutocorrection(values, int.MaxValue)));
            }
            DataSeriesPreview = new ObservableCollectionEx<SeriesData>(dataSeriesPreview);
            if (DataSeriesPreview.Count > 0)
            {
                YMinPreview = DataSeriesPreview.SelectMany(series => series.YValuesRaw)
                    .Where(v => v != null)
                    .Select(v => (float) v)
                    .Where(v => !float.IsNaN(v))
                    .Min();
                YMaxPreview = DataSeriesPreview.SelectMany(series => series.YValuesRaw)
                    .Where(v => v != null)
                    .Select(v => (float) v)
                    .Max();
            }
        }

        private List<SeriesData> BuildSeriesData()
        {
            var result = new List<SeriesData>();
            // Main series of chosen and visible channels come first, in project order, including
            // the hidden main series of error channels; all of their sub-series follow.
            result.AddRange(DataSeriesInternal.Where(s => s.Channel.Chosen && s.Channel.Visible));
            result.AddRange(DataSeriesInternal
                .Where(s => s.Channel.Chosen && s.Channel.Visible)
                .SelectMany(s => s.SubSeries));
            return result;
        }

        /// <summary>
        /// Строит подсерии для каналов с ошибками и пропусками в заданном диапазоне.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        private void UpdateChannelWithErrors(int left, int right)
        {
            // Checks every chosen channel, visible or not, after the same autocorrection as
            // FillSeries. Unlike FillSeries, gap fillers count here, so a channel with no errors
            // but with archive gaps also gets sub-series, which split its line at the gaps.
            foreach (var ch in _project.Channels.SelectMany(ch => ch.SubChannels).Where(c => c.Chosen))
            {
                var values = GetChannelValues(ch);
                var doAutoCorrection = _project.AutoCorrect && _project.MaxNumbersError > 0;
                var numberSeqErrors  = _project.MaxNumbersError;
                if (doAutoCorrection)
                {
                    values = ApplyAutocorrection(values, numberSeqErrors);
                }

                var hasErrors = values.Any(x => x.IsError || x.IsGap);

                if (hasErrors)
                {
                    ProcessChannelWithErrors(values, ch, left, right);
                }
            }
        }
    }
}
