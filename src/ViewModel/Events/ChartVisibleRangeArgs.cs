/*
 * Carries a chart's visible range as a left and right boundary, both settable after construction.
 */
namespace MCD200Report.ViewModel.Events
{
    internal class ChartVisibleRangeArgs
    {
        public ChartVisibleRangeArgs(double left, double right)
        {
            LeftBoundary = left;
            RightBoundary = right;
        }

        public double LeftBoundary { get; set; }
        public double RightBoundary { get; set; }
    }
}
