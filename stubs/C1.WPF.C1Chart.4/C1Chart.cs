// Stand-in for ComponentOne's chart (C1.WPF.C1Chart.4, not served). It is no renderer: it keeps the
// series, axes and layers set or bound on it, maps data to pixels over its own size and answers
// from the bound series; nothing is drawn beyond the base WPF classes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace C1.WPF.C1Chart
{
    public enum ChartType { Line, Bubble, XYPlot }

    public enum MeasureOption { X }

    public enum ChartPanelAction { None, MouseMove }

    public class PlotElement : FrameworkElement
    {
        public Brush Stroke { get; set; }
    }

    public class Lines : PlotElement
    {
    }

    /// <summary>The chart: its View holds axes and layers, its Data the series.</summary>
    public class C1Chart : Decorator
    {
        private ChartData _data;

        public C1Chart()
        {
            View = new ChartView();
            Data = new ChartData();
        }

        public ChartView View
        {
            get { return (ChartView)Child; }
            set
            {
                value.Chart = this;
                Child = value;
            }
        }

        public ChartData Data
        {
            get { return _data; }
            set
            {
                RemoveLogicalChild(_data);
                _data = value;
                AddLogicalChild(value);
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            // A transparent face, so that the mouse reaches the chart.
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var point = View.PointToData(e.GetPosition(View));
            foreach (var obj in View.Layers.OfType<ChartPanel>().SelectMany(p => p.Children.OfType<ChartPanelObject>()))
            {
                if (obj.Action == ChartPanelAction.MouseMove) obj.DataPoint = point;
            }
        }
    }

    /// <summary>Makes one series from SeriesItemTemplate for each item of SeriesItemsSource.</summary>
    public class ChartData : FrameworkElement
    {
        public static readonly DependencyProperty SeriesItemsSourceProperty = DependencyProperty.Register(
            "SeriesItemsSource", typeof(IEnumerable), typeof(ChartData), new PropertyMetadata(OnSeriesItemsSourceChanged));

        public ChartData()
        {
            Children = new List<DataSeries>();
        }

        public IEnumerable SeriesItemsSource { get { return (IEnumerable)GetValue(SeriesItemsSourceProperty); } set { SetValue(SeriesItemsSourceProperty, value); } }
        public DataTemplate SeriesItemTemplate { get; set; }
        public List<DataSeries> Children { get; private set; }

        private static void OnSeriesItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var data = (ChartData)d;
            var oldItems = e.OldValue as INotifyCollectionChanged;
            var newItems = e.NewValue as INotifyCollectionChanged;
            if (oldItems != null) oldItems.CollectionChanged -= data.OnItemsChanged;
            if (newItems != null) newItems.CollectionChanged += data.OnItemsChanged;
            data.OnItemsChanged(null, null);
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Children.Clear();
            if (SeriesItemsSource == null || SeriesItemTemplate == null) return;
            foreach (var item in SeriesItemsSource)
            {
                var series = (DataSeries)SeriesItemTemplate.LoadContent();
                series.DataContext = item;
                Children.Add(series);
            }
        }
    }

    /// <summary>One series: its Y values, its X values (the index where none are bound) and its style.</summary>
    public class DataSeries : FrameworkElement
    {
        public static readonly DependencyProperty ValuesSourceProperty = DependencyProperty.Register("ValuesSource", typeof(IEnumerable), typeof(DataSeries));
        public static readonly DependencyProperty XValuesSourceProperty = DependencyProperty.Register("XValuesSource", typeof(IEnumerable), typeof(DataSeries));
        public static readonly DependencyProperty ConnectionStrokeProperty = DependencyProperty.Register("ConnectionStroke", typeof(Brush), typeof(DataSeries));
        public static readonly DependencyProperty ConnectionFillProperty = DependencyProperty.Register("ConnectionFill", typeof(Brush), typeof(DataSeries));
        public static readonly DependencyProperty ConnectionStrokeThicknessProperty = DependencyProperty.Register("ConnectionStrokeThickness", typeof(double), typeof(DataSeries));
        public static readonly DependencyProperty ConnectionStrokeDashesProperty = DependencyProperty.Register("ConnectionStrokeDashes", typeof(DoubleCollection), typeof(DataSeries));

        public IEnumerable ValuesSource { get { return (IEnumerable)GetValue(ValuesSourceProperty); } set { SetValue(ValuesSourceProperty, value); } }
        public IEnumerable XValuesSource { get { return (IEnumerable)GetValue(XValuesSourceProperty); } set { SetValue(XValuesSourceProperty, value); } }
        public Brush ConnectionStroke { get { return (Brush)GetValue(ConnectionStrokeProperty); } set { SetValue(ConnectionStrokeProperty, value); } }
        public Brush ConnectionFill { get { return (Brush)GetValue(ConnectionFillProperty); } set { SetValue(ConnectionFillProperty, value); } }
        public double ConnectionStrokeThickness { get { return (double)GetValue(ConnectionStrokeThicknessProperty); } set { SetValue(ConnectionStrokeThicknessProperty, value); } }
        public DoubleCollection ConnectionStrokeDashes { get { return (DoubleCollection)GetValue(ConnectionStrokeDashesProperty); } set { SetValue(ConnectionStrokeDashesProperty, value); } }

        /// <summary>The value named "Values" or "XValues" at the index, as a double (NaN for none).</summary>
        public object GetDataValue(string name, int index)
        {
            return (name == "XValues" ? XValues() : Values())[index];
        }

        internal List<double> Values()
        {
            return ToDoubles(ValuesSource);
        }

        internal List<double> XValues()
        {
            return XValuesSource == null ? Enumerable.Range(0, Values().Count).Select(i => (double)i).ToList() : ToDoubles(XValuesSource);
        }

        private static List<double> ToDoubles(IEnumerable source)
        {
            return source == null ? new List<double>()
                : source.Cast<object>().Select(v => v == null ? double.NaN : Convert.ToDouble(v)).ToList();
        }
    }

    /// <summary>An axis: its range (NaN: from the data), its labels and their converter.</summary>
    public class Axis : FrameworkElement
    {
        public static readonly DependencyProperty MinProperty = DependencyProperty.Register("Min", typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MaxProperty = DependencyProperty.Register("Max", typeof(double), typeof(Axis), new PropertyMetadata(double.NaN));

        public double Min { get { return (double)GetValue(MinProperty); } set { SetValue(MinProperty, value); } }
        public double Max { get { return (double)GetValue(MaxProperty); } set { SetValue(MaxProperty, value); } }
        public IEnumerable ItemsSource { get; set; }
        public IValueConverter AnnoConverter { get; set; }
    }

    /// <summary>The plot area: axes, layers, and the mapping between data and pixels.</summary>
    public class ChartView : Panel
    {
        private Axis _axisX;
        private Axis _axisY;

        public ChartView()
        {
            AxisX = new Axis();
            AxisY = new Axis();
        }

        internal C1Chart Chart { get; set; }

        public UIElementCollection Layers
        {
            get { return Children; }
        }

        public Axis AxisX
        {
            get { return _axisX; }
            set { RemoveLogicalChild(_axisX); _axisX = value; AddLogicalChild(value); }
        }

        public Axis AxisY
        {
            get { return _axisY; }
            set { RemoveLogicalChild(_axisY); _axisY = value; AddLogicalChild(value); }
        }

        public Point PointFromData(Point data)
        {
            return PointFromData(data, DataRange());
        }

        private Point PointFromData(Point data, Rect r)
        {
            return new Point((data.X - r.X) / r.Width * ActualWidth, (1 - (data.Y - r.Y) / r.Height) * ActualHeight);
        }

        public Point PointToData(Point point)
        {
            var r = DataRange();
            return new Point(r.X + point.X / ActualWidth * r.Width, r.Y + (1 - point.Y / ActualHeight) * r.Height);
        }

        /// <summary>The index of the series' point nearest in X to the pixel point, -1 where there is none.</summary>
        public int DataIndexFromPoint(Point point, int seriesIndex, MeasureOption option, out double distance)
        {
            distance = double.MaxValue;
            var series = Series();
            if (seriesIndex < 0 || seriesIndex >= series.Count) return -1;
            var index = -1;
            var range = DataRange();
            var xs = series[seriesIndex].XValues();
            for (var i = 0; i < xs.Count; i++)
            {
                var d = Math.Abs(PointFromData(new Point(xs[i], 0), range).X - point.X);
                if (d < distance)
                {
                    distance = d;
                    index = i;
                }
            }
            return index;
        }

        public Point DataIndexToPoint(int seriesIndex, int index)
        {
            var series = Series()[seriesIndex];
            return PointFromData(new Point(series.XValues()[index], series.Values()[index]));
        }

        private List<DataSeries> Series()
        {
            return Chart == null ? new List<DataSeries>() : Chart.Data.Children;
        }

        private Rect DataRange()
        {
            var series = Series();
            var xs = series.SelectMany(s => s.XValues()).Where(v => !double.IsNaN(v)).DefaultIfEmpty(0).ToList();
            var ys = series.SelectMany(s => s.Values()).Where(v => !double.IsNaN(v)).DefaultIfEmpty(0).ToList();
            var x0 = double.IsNaN(AxisX.Min) ? xs.Min() : AxisX.Min;
            var x1 = double.IsNaN(AxisX.Max) ? xs.Max() : AxisX.Max;
            var y0 = double.IsNaN(AxisY.Min) ? ys.Min() : AxisY.Min;
            var y1 = double.IsNaN(AxisY.Max) ? ys.Max() : AxisY.Max;
            return new Rect(x0, y0, Math.Max(x1 - x0, 1e-9), Math.Max(y1 - y0, 1e-9));
        }
    }

    public class ChartPanel : Panel
    {
    }

    /// <summary>An element placed at a data point; with Action MouseMove it follows the mouse.</summary>
    public class ChartPanelObject : ContentControl
    {
        public static readonly DependencyProperty DataPointProperty = DependencyProperty.Register(
            "DataPoint", typeof(Point), typeof(ChartPanelObject),
            new PropertyMetadata((d, e) => ((ChartPanelObject)d).DataPointChanged?.Invoke(d, EventArgs.Empty)));

        public static readonly DependencyProperty ActionProperty =
            DependencyProperty.Register("Action", typeof(ChartPanelAction), typeof(ChartPanelObject));

        public event EventHandler DataPointChanged;

        public Point DataPoint { get { return (Point)GetValue(DataPointProperty); } set { SetValue(DataPointProperty, value); } }
        public ChartPanelAction Action { get { return (ChartPanelAction)GetValue(ActionProperty); } set { SetValue(ActionProperty, value); } }
    }
}
