/*
 * Keeps the X and Y points of one chart series for a channel and serves three views of them: the
 * raw lists, a window between the LeftBoundary and RightBoundary indexes, and a thinned
 * approximation for long series. Both derived views are lazy: setters only raise dirty flags, and
 * the next read of either list in a pair rebuilds both of its lists together, so X and Y stay in
 * step. Stroke and dash properties come from the channel's series style, and the stroke is hidden
 * when the series is invisible or drawn as bubbles.
 */
namespace MCD200Report.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Media;

    using C1.WPF.C1Chart;

    using MathNet.Numerics.Interpolation;

    using Point = System.Windows.Point;

    public class SeriesData
    {
        private int _leftBoundary = -1;
        private int _rightBoundary = -1;
        /// <summary>
        /// Point count above which RecalculateApprox thins the data.
        /// </summary>
        private int _range = 2500;
        private List<Int32> _xValues;
        private List<Object> _yValues;
        private bool _visibleRangeChanged;
        private Barycentric _interpolator;
        /// <summary>
        /// Step between kept points; it stays 50 until a long series is approximated for the first
        /// time.
        /// </summary>
        private int _n = 50;
        private List<Double> _xValuesApprox;
        private List<Double> _yValuesApprox;
        private Boolean _needApprox;
        private List<SeriesData> _subSeries;


        /// <summary>
        /// The lists are assigned through the setters, which marks the approximation as stale from
        /// the start.
        /// </summary>
        public SeriesData()
        {
            this.XValues = new List<int>();
            this.YValues = new List<object>();
            this.SubSeries = new List<SeriesData>();
        }

        public SeriesData(ChannelSetting channel) : this()
        {
            this.Channel = channel;
        }

        public List<SeriesData> SubSeries 
        {
            get
            {
                return _subSeries;
            }
            set
            {
                _subSeries = value;
            }
        }

        /// <summary>
        /// Inclusive index of the first visible point, -1 until set; changing either boundary only
        /// flags the window, which is rebuilt on the next read.
        /// </summary>
        public int LeftBoundary
        {
            get
            {
                return _leftBoundary;
            }
            set
            {
                if (_leftBoundary != value)
                {
                    _leftBoundary = value;
                    _visibleRangeChanged = true;
                }
            }
        }

        public int RightBoundary
        {
            get
            {
                return _rightBoundary;
            }
            set
            {
                if (_rightBoundary != value)
                {
                    _rightBoundary = value;
                    _visibleRangeChanged = true;
                }
            }
        }

        /// <summary>
        /// Joins the channel's name and number with a space; it needs Channel to be set, and the
        /// parameterless constructor leaves it null.
        /// </summary>
        public String ChannelName
        {
            get
            {
                return string.Format("{0} {1}", this.Channel.Name, this.Channel.Number);
            }
        }

        public ChannelSetting Channel { get; set; }

        /// <summary>
        /// Определяет, является ли данный график дополнительным.
        /// Применется для отображения легенды в окне графика.
        /// </summary>
        public bool IsAdditional { get; set; }

        /// <summary>
        /// Указывает, отображается ли график в данный момент
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                _isVisible = value;
            }
        }

        private bool _isVisible = true;

        /// <summary>
        /// Тип графика для данного характеристики
        /// </summary>
        public ChartType ChartType { get; set; }

        private List<int> XValuesShadow { get; set; }

        /// <summary>
        /// Returns the stored list itself, so changes made through it bypass the dirty flags.
        /// </summary>
        public List<int> XValuesRaw
        {
            get
            {
                return _xValues;
            }
        }

        public List<int> XValues
        {
            get
            {
                // The window stays null until a boundary changes, so before that the raw list is
                // returned.
                if (_visibleRangeChanged)
                {
                    RecalculateVisibleValues();
                    _visibleRangeChanged = false;
                }
                return XValuesShadow ?? _xValues;
            }
            set
            {
                _xValues = value;
                _needApprox = true;
                // New data after the window was built once rebuilds the window on the next read.
                if (XValuesShadow != null) _visibleRangeChanged = true;
            }
        }

        private void RecalculateVisibleValues()
        {
            // Keeps the points whose indexes lie in [LeftBoundary, RightBoundary]: 2 and 4 give
            // indexes 2, 3 and 4. Boundaries past the end are clipped, and a left of 10 with the
            // right still at -1 gives an empty window.
            XValuesShadow = new List<int>(_xValues.Where((x, i) => i >= LeftBoundary && i <= RightBoundary));
            YValuesShadow = new List<object>(_yValues.Where((x, i) => i >= LeftBoundary && i <= RightBoundary));
        }

        private List<object> YValuesShadow { get; set; }

        public List<object> YValuesRaw
        {
            get
            {
                return _yValues;
            }
        }

        private Barycentric Interpolate()
        {
            double[] x = _xValues.Select(v => (double)v).ToArray();
            // Each Y must be a boxed float or null, because the unboxing cast fails for any other
            // type; nulls become 0.
            double[] y = _yValues.Select(v => v == null ? 0.0 : (float)v).ToArray();

            // Math.NET's sorted variant expects the X values in ascending order.
            return Barycentric.InterpolateRationalFloaterHormannSorted(x, y);
        }

        /// <summary>
        /// Значения по Y для точек графика, отображаемых в данный момент
        /// </summary>
        public List<object> YValues
        {
            get
            {
                if (_visibleRangeChanged)
                {
                    RecalculateVisibleValues();
                    _visibleRangeChanged = false;
                }
                return YValuesShadow ?? _yValues;
            }
            set
            {
                _yValues = value;
                _needApprox = true;
                if (YValuesShadow != null) _visibleRangeChanged = true;
            }
        }

        public List<double> XValuesApprox
        {
            get
            {
                if (_needApprox)
                {
                    RecalculateApprox();
                    _needApprox = false;
                }
                return _xValuesApprox ?? new List<double>();
            }
        }

        public List<double> YValuesApprox
        {
            get
            {
                if (_needApprox)
                {
                    RecalculateApprox();
                    _needApprox = false;
                }
                return _yValuesApprox ?? new List<double>();
            }
        }

        public int N
        {
            get
            {
                return _n;
            }
        }


        private void RecalculateApprox()
        {
            if (_xValues.Count > _range || _yValues.Count > _range)
            {
                // Integer division: 6000 points give a step of 2 and keep about 3000, while 2501
                // points give 1, so every point is kept but its Y comes from the interpolator.
                _n = Math.Max(_xValues.Count, _yValues.Count) / _range;
                if (_n < 1)
                {
                    _n = 1;
                }
                _interpolator = Interpolate();
                _xValuesApprox = _xValues.Where((v, i) => i % _n == 0).Select(v => (double)v).ToList();
                // Y is found by evaluating the interpolant at each kept X rather than being taken
                // from the raw Y list.
                _yValuesApprox = _xValues.Where((v, i) => i % _n == 0).Select(v => _interpolator.Interpolate(v)).ToList();
            }
            else
            {
                _xValuesApprox = _xValues.Select(v => (double)v).ToList();
                // Short series are copied as they are, with null Y values turned into 0.
                _yValuesApprox = _yValues.Select(v => (double)((float?)v ?? 0.0F)).ToList();
            }
        }

        public DoubleCollection DashPattern
        {
            get
            {
                return this.Channel.Series.LineStyle.StrokeDashArray;
            }
        }

        public int StrokeThickness
        {
            get
            {
                // A width of zero hides the line when the series is invisible or drawn as a bubble
                // chart.
                return IsVisible && this.ChartType != ChartType.Bubble ? this.Channel.Series.LineWidth : 0;
            }
        }

        public Brush StrokeFill
        {
            get
            {
                return new SolidColorBrush(!IsVisible || this.ChartType == ChartType.Bubble ? Colors.Transparent : this.Channel.Series.Color);
            }
        }

        public Brush Fill
        {
            get
            {
                var fill = this.Channel.Series.Color;

                // Color is a struct, so setting alpha to 96 of 255 changes only this copy and
                // leaves the channel's color unchanged; unlike the stroke, the fill ignores
                // IsVisible.
                fill.A = 96;
                return new SolidColorBrush(fill);
            }
        }

        /// <summary>
        /// Сбрасывает накопленные саб-графики для повторного расчета
        /// </summary>
        public void ResetSubseries()
        {
            SubSeries.Clear();
        }
    }
}
