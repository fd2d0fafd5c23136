using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using System.Collections.Generic;
using MCD200Report.Model;
using MCD200Report.ViewModel.Base;
using System;
using NLog;
using System.Linq;
using System.Windows.Controls;
using System.Globalization;
using System.Text.RegularExpressions;
using MCD200Report.ViewModel.Events;
using GalaSoft.MvvmLight.Messaging;
using MCD200Report.ViewModel.Notification;
using MCD200Report.Resources;
using MCD200Report.ViewModel.Utils;
using MCD200Report.ViewModel.Converters;

namespace MCD200Report.ViewModel
{
    /// <summary>
    /// Класс для управления областью изменения допустимых значений каналов.
    /// </summary>
    public class OutOfRangeAreaViewModel : BaseFrameViewModel
    {
        private const string TimeMask = "HH:mm:ss";

        private const string FloatMask = "0.###";
        private const string IntMask = "F0";
        private bool _visible;
        private bool _validationEnabled = true;
        private List<ChannelSetting> _channels;
        private ChannelSetting _channel;
        private double _leftBoundary;
        private double _rightBoundary;
        private ICommand _keyPressedCommand;
        private double _lowerBoundary;
        private double _upperBoundary;
        private bool _rangeNotFoundMesssageVisible;
        private int _channelIndex;
        private StyleItemViewModel _lineAreaViewModel = new StyleItemViewModel();

        /// <summary>
        /// Конструктор класса.
        /// </summary>
        /// <param name="project">Выбранный проект.</param>
        /// /// <param name="service">Сервис выбранного проекта.</param>
        public OutOfRangeAreaViewModel(Model.Project project, Service.IProjectService service):base(project, service)
        { }

        /// <summary>
        /// Признак наличия выноски.
        /// </summary>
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
        /// Сообщение об отстутствии диапазонов.
        /// </summary>
        public bool RangeNotFoundMesssageVisible
        {
            get
            {
                // Row 0 of a computed list is the caption row, so more than one row means at least
                // one real range.
                return Channel != null && Channel.OutOfRange.Calculated && !(Channel.OutOfRange.Ranges.Count > 1);
            }
        }

        /// <summary>
        /// Управляющие каналы.
        /// </summary>
        public List<ChannelSetting> Channels
        {
            get { return _channels; }
            set
            {
                _channels = value;
                RaisePropertyChanged("Channels");
                if (Channel == null)
                {
                    // A channel already selected is kept even if the new list lacks it. Only an
                    // empty selection takes the first item, and an empty list leaves it null.
                    Channel = value.Count > 0 ? value.First() : null;
                }

                // More than one row means real ranges beyond the caption row.
                Visible = Channel != null && Channel.OutOfRange.Ranges != null && Channel.OutOfRange.Ranges.Count > 1;
                RaisePropertyChanged("Min");
                RaisePropertyChanged("Max");
                RaisePropertyChanged("ShowOnGraph");
                RaisePropertyChanged("Ranges");
            }
        }

        public StyleItemViewModel LineAreaViewModel { get { return _lineAreaViewModel; } }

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

        /// <summary>
        /// Доступность проверки корректности введенных пользователем значения.
        /// </summary>
        public bool ValidationEnabled
        {
            get { return _validationEnabled; }
            set
            {
                _validationEnabled = value;
                RaisePropertyChanged("ValidationEnabled");
            }
        }

        /// <summary>
        /// Управляющий канал.
        /// </summary>
        public ChannelSetting Channel
        {
            get { return _channel; }
            set
            {
                // Kept off while the new channel's values are pushed out and turned back on only
                // after all notifications, so bound validation sees it off during the swap.
                ValidationEnabled = false;
                _channel = value;
                RaisePropertyChanged("Channel");
                Visible = Channel != null && Channel.OutOfRange.Ranges != null && Channel.OutOfRange.Ranges.Count > 1;
                RaisePropertyChanged("Min");
                RaisePropertyChanged("Max");

                if (Channel != null)
                {
                    LowerBoundary = Channel.Extremum.MinValue;
                    UpperBoundary = Channel.Extremum.MaxValue;
                }

                RaisePropertyChanged("ShowOnGraph");
                RaisePropertyChanged("Ranges");
                RaisePropertyChanged("RangeNotFoundMesssageVisible");
                RaisePropertyChanged("ValidationChannelType");
                ValidationEnabled = true;
            }
        }

        /// <summary>
        /// Тип управляющего канала.
        /// </summary>
        public string ValidationChannelType
        {
            get
            {
                if (Channel == null)
                    return "";
                // Looks the type up in the first archive only. First throws if there is no archive
                // or the channel is missing from it.
                var boundaryChannel = _project.Archives.First().Channels.
                   First(ch => ch.Guid == Channel.Guid);

                // Only text equal to typeof(int) or typeof(float) as a string, e.g.
                // "System.Int32", gets the extra checks in OnPreviewTextInput.
                return boundaryChannel.Type.ToString();
            }
            set
            {
            }
        }

        /// <summary>
        /// Нижняя граница диапазона.
        /// </summary>
        public string Min
        {
            get
            {
                if (Channel !=null)
                    return Channel.OutOfRange.Min;
                return "";
            }
            set
            {
                if (Channel != null) Channel.OutOfRange.Min = value;
                RaisePropertyChanged("Min");
            }
        }

        /// <summary>
        /// Верхняя граница диапазона.
        /// </summary>
        public string Max
        {
            get
            {
                if (Channel != null)
                    return Channel.OutOfRange.Max;
                return "";
            }
            set
            {
                if (Channel != null) Channel.OutOfRange.Max = value;
                RaisePropertyChanged("Max");
            }
        }

        /// <summary>
        /// Левая граница отрезка просмотра.
        /// </summary>
        public double LowerBoundary
        {
            get { return _lowerBoundary; }
            set
            {
                _lowerBoundary = value;
                RaisePropertyChanged("LowerBoundary");
            }
        }

        /// <summary>
        /// Правая граница отрезка просмотра.
        /// </summary>
        public double UpperBoundary
        {
            get { return _upperBoundary; }
            set
            {
                _upperBoundary = value;
                RaisePropertyChanged("UpperBoundary");
            } 
        }

        /// <summary>
        ///  Наличие сигнализации на графике.
        /// </summary>
        public bool ShowOnGraph
        {
            get
            {
                return Channel != null && Channel.OutOfRange.ShowOnGraph;
            }
            set
            {
                if (Channel != null)
                {
                    RaisePropertyChanged("Minimum");
                    RaisePropertyChanged("Maximum");
                    Channel.OutOfRange.ShowOnGraph = value;
                    RaisePropertyChanged("ShowOnGraph");

                    // Sent after the flag is stored, so the chart reads the new value.
                    Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.ChannelAnalyticsChanges));
                }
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

        /// <summary>
        /// Левая граница заданного интервала.
        /// </summary>
        public double LeftBoundary
        {
            // Neither bound raises change notification; a new window takes effect only at the next
            // Refresh.
            get { return _leftBoundary; }
            set { _leftBoundary = value; }
        }

        /// <summary>
        /// Правая граница заданного интервала.
        /// </summary>
        public double RightBoundary
        {
            get { return _rightBoundary; }
            set { _rightBoundary = value; }
        }

        /// <summary>
        /// Был ли выбран сигнал для проверки.
        /// </summary> 
        public bool IsChannelSelected
        {
            get { return Channel != null; }
        }

        /// <summary>
        /// Диапазоны графика у выбранного канала.
        /// </summary>
        public List<OutOfRange> Ranges
        {
            get
            {
                if (Channel != null)
                {
                    return Channel.OutOfRange.Ranges;
                }

                // A fresh list each time, so edits to it while no channel is selected are not
                // kept.
                return new List<OutOfRange>();
            }
        }

        /// <summary>
        /// Команда, выполняемая при нажатии клавиши на текстовом поле границ выхода за допустимые значения.
        /// </summary>
        public ICommand KeyPressedCommand
        {
            get
            {
                // Created once on first access and always executable.
                return _keyPressedCommand ?? (_keyPressedCommand = new RelayCommand(KeyPressed, () => true));
            }
        }

        /// <summary>
        /// Действия, выполняемые при нажатии клавиши на текстовом поле границ выхода за допустимые значения.
        /// </summary>
        public void KeyPressed()
        {
            Refresh();
        }

        /// <summary>
        /// Обновляет данные модели
        /// </summary>
        public override void Refresh()
        {
            // Rebuilt from the chosen sub-channels on every refresh; the Channels setter keeps the
            // current Channel.
            Channels = _project.Channels.
                    SelectMany(ch => ch.SubChannels).
                    Where(ch => ch.Chosen).ToList();
            if (Channel != null)
            {
                LowerBoundary = Channel.Extremum.MinValue;
                UpperBoundary = Channel.Extremum.MaxValue;
            }

            // Ranges are recomputed only when at least one limit is set and the window is not
            // empty; otherwise the list is just cleared.
            if (Channel != null && (!String.IsNullOrEmpty(Min) || !String.IsNullOrEmpty(Max)) && Math.Abs(LeftBoundary - RightBoundary) > Double.Epsilon)
            {
                // Получим управляющие значения
                // Limits are invariant-culture text, as the input checks take them. An empty or
                // unparsable limit becomes NaN, which inRange treats as no limit on that side.
                var boundaryMin = Double.TryParse(Min, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsedMin) ? parsedMin : Double.NaN;
                var boundaryMax = Double.TryParse(Max, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsedMax) ? parsedMax : Double.NaN;
                // The first joined index that the filter below keeps: a fractional bound rounds up,
                // a negative one starts at 0.
                var first = Math.Max(0, (int)Math.Ceiling(LeftBoundary));
                
                // Очистим ранее подсчитанные диапазоны
                Channel.OutOfRange.Ranges = new List<OutOfRange>();

                // Проверяем, попадают ли значения канала во входной интервал. Если да, записываем их в список значений
                foreach (var channel in Channels.Where(ch => ch.Guid == Channel.Guid))
                {
                    // Samples from every archive with this Guid are joined, and the index counts
                    // through the joined sequence. So values[k] is chart index k + first.
                    // One sample past RightBoundary is kept. Example: LeftBoundary 10,
                    // RightBoundary 20 keeps joined samples 10 to 21.
                    var allXValues = _project.Archives.SelectMany(a => a.Channels).Where(ch => ch.Guid == Channel.Guid).
                        SelectMany(ch => ch.Values).Where((v, i) => i >= LeftBoundary && i <= (RightBoundary + 1));
                    var values = allXValues.ToList();

                    // The caption row comes first; real ranges are numbered from 1 after it.
                    var ranges = new List<OutOfRange>
                    {
                        new OutOfRange
                        {
                            Number = Resource.MessageRowsNumber,
                            XLabelAtStart = Resource.MessageTimeBegginingRangeOut,
                            XLabelAtEnd = Resource.MessageTimeEndingRangeOut
                        }
                    };
                    // With no samples, the list cleared above stays empty and the caption row is
                    // not stored.
                    if (values.Count > 0)
                    {                        
                        // Нахождение интервалов
                        bool prevValueInRange = false;
                        int startOfRange = 0;
                        double prevValue = 0;
                        bool isFirstUsable = true;

                        int numberRange = 1;

                        for (var i = 0; i < values.Count; i++)
                        {
                            ChannelValue v = values[i];
                            // Error and null samples are skipped entirely: they neither open nor
                            // close a range and leave prevValue untouched.
                            if (v.IsError || v.Value == null)
                            {
                                continue;
                            }

                            var value = (double) v.Value;
                            bool valueInRange = inRange(value, boundaryMin, boundaryMax);
                            // The first usable sample seeds the previous state so it is not taken
                            // as a transition; a run that is out of limits from the start opens there.
                            if (isFirstUsable)
                            {
                                isFirstUsable = false;
                                startOfRange = i;
                                prevValueInRange = valueInRange;
                                prevValue = value;
                            }

                            if (!prevValueInRange)
                            {
                                // A run ends when the value comes back within limits, at the last
                                // sample, or on a direct jump from at-or-below the lower limit to
                                // at-or-above the upper one (or back). The jump rule gives a low
                                // run and a high run separate numbers.
                                if (valueInRange 
                                    || (i == values.Count - 1) 
                                    || ((prevValue <= boundaryMin && value >= boundaryMax) 
                                        || (value <= boundaryMin && prevValue >= boundaryMax)))
                                {
                                    // The end is the sample before the current one. Example:
                                    // LeftBoundary 100, a run opened at values[5] and back within
                                    // limits at values[9] gives indexes 105 to 108.
                                    var xIndexAtStart = startOfRange + first;
                                    var xIndexAtEnd = i - 1 + first;
                                    // Drops a run whose end would precede its start, e.g. a window
                                    // whose single sample is out of limits (start 0, end -1).
                                    if (xIndexAtStart <= xIndexAtEnd)
                                    {
                                        var xLabelAtStart = AnnoLabelConverter.XValuesFormated[xIndexAtStart];
                                        var xLabelAtEnd = AnnoLabelConverter.XValuesFormated[xIndexAtEnd];
                                        // Type follows the last out-of-limits value: below the
                                        // lower limit is Below, anything else Above. Every run is
                                        // Above when the lower limit is empty, because NaN compares
                                        // false.
                                        ranges.Add(new OutOfRange
                                       {
                                           Number = numberRange.ToString(),
                                           XLabelAtStart = xLabelAtStart,
                                           XLabelAtEnd = xLabelAtEnd,
                                           XIndexAtStart = xIndexAtStart,
                                           XIndexAtEnd = xIndexAtEnd,
                                           Type = prevValue < boundaryMin ? OutOfRangeType.Below : OutOfRangeType.Above
                                       });
                                        numberRange++;
                                    }                                    
                                }
                            }

                            // Must follow the close check above, so a direct jump closes one run
                            // at i - 1 and opens the next at i. A run also opens when the value
                            // leaves the limits after being within them.
                            if ((prevValueInRange && !valueInRange) ||
                                ((prevValue <= boundaryMin && value >= boundaryMax) 
                                || (value <= boundaryMin && prevValue >= boundaryMax)))
                            {
                                startOfRange = i;
                            }

                            prevValueInRange = valueInRange;
                            prevValue = value;
                        }
                        // Replaces the list object rather than refilling the one cleared earlier.
                        channel.OutOfRange.Ranges = ranges;
                    }
                }
            }
            else
            {
                if (Channel != null) Channel.OutOfRange.Ranges = new List<OutOfRange>();
            }

            Visible = Channel != null && Channel.OutOfRange.Ranges != null && Channel.OutOfRange.Ranges.Count > 1;
            RaisePropertyChanged("Ranges");
            // The chart is told to redraw only while its marks are shown.
            if (ShowOnGraph)
            {
                Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.ChannelAnalyticsChanges));
            }
            RaisePropertyChanged("Minimum");
            RaisePropertyChanged("Maximum");
            RaisePropertyChanged("DoubleRangeChecker");
            RaisePropertyChanged("RangeNotFoundMesssageVisible");
        }

        public void UpdateMinmax()
        {
        }

        /// <summary>
        /// Событие, возникающее при запуске формы.
        /// </summary>
        public void OnInitialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Проверяет, входит ли заданное значение в диапазон.
        /// </summary>
        /// <param name="value">Проверяемое значение.</param>
        /// <param name="min">Низняя граница интервала.</param>
        /// <param name="max">Верхняя граница интервала.</param>
        /// <returns> true, если значение входит в диапазон, иначе - false</returns>
        private bool inRange(double value, double min, double max)
        {
            // An empty or unparsable side (NaN) is unchecked, so with neither side usable every
            // value is within. Example: min NaN, max 5 puts 4 within and 6 out.
            if (double.IsNaN(min))
            {
                return double.IsNaN(max) || value <= max;
            }
            if (double.IsNaN(max))
            {
                return value >= min;
            }
            return value >= min && value <= max;
        }

        /// <summary>
        /// Событие, возникающее при нажатии обработчиком клавиши Enter, для верхней границы.
        /// </summary>
        public void OnUpperBoundaryEnterKey(object sender, EventArgs e)
        {
            // Upper limit field. Parsing uses the invariant culture, so only '.' counts as the
            // decimal separator.
            TextBox tb = (TextBox)sender;
            string value = tb.Text;
            double valueParsed;
            bool flagValue = Double.TryParse(value, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out valueParsed);
            double minValueParsed;
            bool flagMin = Double.TryParse(this.Min, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out minValueParsed);

            // An empty field, or a number above the lower limit (or with no parsable lower limit),
            // is accepted and recomputed. Otherwise the text is still stored as Max but the ranges
            // are cleared, not recomputed. Example: lower 5, entering 3 empties the list.
            if (String.IsNullOrEmpty(value) || (flagValue && (!flagMin|| valueParsed > minValueParsed)))
            {
                Refresh();
                return;
            }

            if (Channel != null)
            {
                Channel.OutOfRange.Max = value;
                Channel.OutOfRange.Ranges = new List<OutOfRange>();

                Visible = Channel != null && Channel.OutOfRange.Ranges != null && Channel.OutOfRange.Ranges.Count > 1;
                RaisePropertyChanged("Ranges");

                if (ShowOnGraph)
                {
                    Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.ChannelAnalyticsChanges));
                }

                RaisePropertyChanged("Minimum");
                RaisePropertyChanged("Maximum");
                RaisePropertyChanged("DoubleRangeChecker");
            }
        }

        /// <summary>
        /// Событие, возникающее при нажатии обработчиком клавиши Enter, для нижней границы.
        /// </summary>
        public void OnLowerBoundaryEnterKey(object sender, EventArgs e)
        {
            TextBox tb = (TextBox)sender;
            string value = tb.Text;
            double valueParsed;
            bool flagValue = Double.TryParse(value, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out valueParsed);
            double maxValueParsed;
            bool flagMax = Double.TryParse(this.Max, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out maxValueParsed);

            // Mirror of OnUpperBoundaryEnterKey for the lower limit: accepted when empty or below a parsable
            // upper limit, otherwise stored with the ranges cleared.
            if (String.IsNullOrEmpty(value) || (flagValue && (!flagMax || valueParsed < maxValueParsed)))
            {
                Refresh();
                return;
            }

            if (Channel != null)
            {
                Channel.OutOfRange.Min = value;
                Channel.OutOfRange.Ranges = new List<OutOfRange>();
                Visible = Channel != null && Channel.OutOfRange.Ranges != null && Channel.OutOfRange.Ranges.Count > 1;
                RaisePropertyChanged("Ranges");
                if (ShowOnGraph)
                {
                    Messenger.Default.Send(new MessageVm(TypeSender.ChartArea, TypeAction.ChannelAnalyticsChanges));
                }
                RaisePropertyChanged("Minimum");
                RaisePropertyChanged("Maximum");
                RaisePropertyChanged("DoubleRangeChecker");
            }
        }

        /// <summary>
        /// Событие, возникающее при вводе символа в текстовое поле границ выхода за допустимые значения.
        /// </summary>
        public void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            double futureValue;
            TextBox source = (TextBox)sender;
            // The candidate is the current text with the new input appended at the end. It must
            // parse as an invariant-culture number or the keystroke is rejected.
            string value = String.Format("{0}{1}", source.Text, e.Text);
            bool flagValue = Double.TryParse(value, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out futureValue);
            if (!flagValue)
            {
                e.Handled = true;
                return;
            }

            if (ValidationChannelType == typeof(int).ToString())
            {
                // Int channels refuse more characters than "2147483647" (10) or a value above
                // int.MaxValue; "2147483648" parses but is refused.
                if (value.Length > int.MaxValue.ToString().Length || futureValue > int.MaxValue)
                {
                    e.Handled = true;
                    return;
                }
            }
            else if (ValidationChannelType == typeof(float).ToString())
            {
                // Float channels allow at most 39 characters.
                if (value.Length > 39 || futureValue > double.MaxValue)
                {
                    e.Handled = true;
                    return;
                }
            }

            // The whole text may hold only digits, '.' and '-', so exponents such as "1e5" that
            // TryParse accepts are still refused.
            e.Handled = !IsTextAllowed(value);
        }

        /// <summary>
        /// Уточняет, можно ли разрешить ввод введенного значения в текстовое поле.
        /// </summary>
        /// <param name="text">Введенное значение.</param>
        /// <returns>Разрешен ли ввод введенного значения.</returns>
        private static bool IsTextAllowed(string text)
        {
            // The match must cover the whole text; "12" found inside "12a" fails the comparison.
            Regex rgx = new Regex("[0-9.-]+");
            Match match = rgx.Match(text);
            return match.Success && match.Value == text;
        }
    }
}
