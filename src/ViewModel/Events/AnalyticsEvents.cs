/*
 * Event argument classes that carry a selected analytics tab index, an expanded state, left and
 * right bounds, or lower and upper range boundaries. Each class only stores its constructor
 * arguments.
 */
using System;

namespace MCD200Report.ViewModel.Events
{
    public class AnalyticsTabChangedArgs : EventArgs
    {
        public int SelectedTabIndex { get; set; }

        public AnalyticsTabChangedArgs(int index)
        {
            SelectedTabIndex = index;
        }
    }

    public class AnalyticsViewStateArgs : EventArgs
    {
        public bool IsExpanded { get; set; }

        public AnalyticsViewStateArgs(bool isExpanded)
        {
            IsExpanded = isExpanded;
        }
    }

    public class AnalyticsRefreshArgs : EventArgs
    {
        /// <summary>
        /// These bounds are doubles, while GridRefreshArgs carries the same pair as ints.
        /// </summary>
        public double Left { get; set; }
        public double Right { get; set; }

        public AnalyticsRefreshArgs(double left, double right)
        {
            Left = left;
            Right = right;
        }
    }

    public class GridRefreshArgs : EventArgs
    {
        public int Left { get; set; }
        public int Right { get; set; }

        public GridRefreshArgs(int left, int right)
        {
            Left = left;
            Right = right;
        }
    }

    public class RangeRefreshArgs : EventArgs
    {
        public double LowerBoundary { get; set; }

        public double UpperBoundary { get; set; }

        /// <summary>
        /// The constructor does not check that the lower boundary is at most the upper one, so
        /// callers must pass them in order.
        /// </summary>
        public RangeRefreshArgs(double lowerBoundary, double upperBoundary)
        {
            LowerBoundary = lowerBoundary;
            UpperBoundary = upperBoundary;
        }
    }
}
