/*
 * Forwards each event wired in the XAML to a method of the same or similar name on whatever object
 * is the current DataContext, so the chart, range slider, legend and range text-box logic lives in
 * that object and not here. Each handler uses dynamic dispatch, so the target method is resolved
 * at run time by name and argument types, and the view needs no compile-time reference to the
 * DataContext type. A handler does nothing when DataContext is null, so an event raised before the
 * context is set is dropped, not queued. If the context has no matching method, the runtime binder
 * throws when the event fires.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace MCD200Report.View
{
    /// <summary>
    /// Interaction logic for ChartAreaView.xaml
    /// </summary>
    public partial class ChartAreaView
    {
        public ChartAreaView()
        {
            // Builds the elements declared in the XAML and attaches the handlers below;
            // Initialized events from child elements can fire during this call.
            InitializeComponent();
        }

        private void Vline_OnDataPointChanged(object sender, EventArgs e)
        {
            // The dynamic call is bound against the runtime type of DataContext and of the
            // arguments, so the target needs an OnDataPointChanged overload accepting this sender
            // and EventArgs.
            if (DataContext != null) { ((dynamic)DataContext).OnDataPointChanged(sender, e); };
        }

        private void C1Chart1_OnInitialized(object sender, EventArgs e)
        {
            if (DataContext != null) { ((dynamic)DataContext).OnInitialized(sender, e); };
        }

        private void C1Chart1_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The chart's Loaded event goes to the same OnInitialized method as its Initialized
            // event, so that method receives both EventArgs and RoutedEventArgs and may run twice
            // for one chart.
            if (DataContext != null) { ((dynamic)DataContext).OnInitialized(sender, e); };
        }

        private void C1Chart1_OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (DataContext != null) { ((dynamic)DataContext).OnMouseWheel(sender, e); };
        }

        private void RngSldr_OnLowerValueChanged(object sender, EventArgs e)
        {
            if (DataContext != null) { ((dynamic)DataContext).OnLowerValueChanged(sender, e); };
        }

        private void RngSldr_OnUpperValueChanged(object sender, EventArgs e)
        {
            if (DataContext != null) { ((dynamic)DataContext).OnUpperValueChanged(sender, e); };
        }

        private void C1Chart1_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (DataContext != null) { ((dynamic)DataContext).OnMouseDown(sender, e); };
        }

        private void C1Chart1_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (DataContext != null) { ((dynamic)DataContext).OnMouseMove(sender, e); };
        }

        private void C1Chart1_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The chart and the range slider (below) both forward to OnMouseUp, so the target must
            // use the sender to tell which control raised it.
            if (DataContext != null) { ((dynamic)DataContext).OnMouseUp(sender, e); };
        }

        private void DataSeries_OnPlotElementLoaded(object sender, EventArgs e)
        {
            if (DataContext != null) { ((dynamic)DataContext).OnPlotElementLoaded(sender, e); };
        }

        private void RngSldr_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (DataContext != null) { ((dynamic)DataContext).OnMouseUp(sender, e); }
        }

        private void C1Chart2_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The second chart reports its load to a separate OnPreviewLoaded method, keeping it
            // apart from the first chart's OnInitialized.
            if (DataContext != null) { ((dynamic)DataContext).OnPreviewLoaded(sender, e); };
        }

        private void RngSldr_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext != null) { ((dynamic)DataContext).OnSliderLoaded(sender, e); };
        }

        private void FrameworkElement_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The method name here does not match the target, which treats the sender as the
            // slider's background element.
            if (DataContext != null) { ((dynamic)DataContext).OnSliderBackgroundLoaded(sender, e); };
        }

        private void RngSldr_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Forwarded from the preview (tunnelling) event, so the target runs before the
            // slider's own mouse-down handling and can mark the event handled.
            if (DataContext != null) { ((dynamic)DataContext).OnPreviewMouseDown(sender, e); };
        }

        private void OnRangeInitialized(object sender, EventArgs e)
        {
            if (DataContext != null) { ((dynamic)DataContext).OnRangeInitialized(sender, e); };
        }

        private void OnLegendInitialized(object sender, EventArgs e)
        {
            if (DataContext != null) { ((dynamic)DataContext).OnLegendInitialized(sender, e); };
        }

        private void OnYFromLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext != null) { ((dynamic)DataContext).OnYFromLoaded(sender, e); };
        }

        private void OnYToLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext != null) { ((dynamic)DataContext).OnYToLoaded(sender, e); };
        }

        /// <summary>
        /// Lost-focus handlers for the range boxes let the target read the entered text after
        /// editing ends, not on each keystroke.
        /// </summary>
        private void OnYToLostFocus(object sender, RoutedEventArgs e)
        {
            if (DataContext != null) { ((dynamic)DataContext).OnYToLostFocus(sender, e); };
        }

        private void OnYFromLostFocus(object sender, RoutedEventArgs e)
        {
            if (DataContext != null) { ((dynamic)DataContext).OnYFromLostFocus(sender, e); };
        }

        private void OnValueFromLostFocus(object sender, RoutedEventArgs e)
        {
            if (DataContext != null) { ((dynamic)DataContext).OnValueFromLostFocus(sender, e); };
        }

        private void OnValueToLostFocus(object sender, RoutedEventArgs e)
        {
            if (DataContext != null) { ((dynamic)DataContext).OnValueToLostFocus(sender, e); };
        }

        private void OnValueFromLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded handlers hand each text box to the target, which may keep the sender to
            // update it later.
            if (DataContext != null) { ((dynamic)DataContext).OnValueFromLoaded(sender, e); };
        }

        private void OnValueToLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext != null) { ((dynamic)DataContext).OnValueToLoaded(sender, e); };
        }
    }
}
