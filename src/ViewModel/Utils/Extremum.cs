/*
 * Holds a channel's minimum and maximum with their x labels and indexes, a show-on-graph flag and
 * a list of out-of-range runs.
 */
using System.Collections.Generic;

namespace MCD200Report.ViewModel.Utils
{
    public class Extremum
    {
        /// <summary>
        /// NaN until set, so a fresh instance has no known extremum; NaN compares false with every
        /// number.
        /// </summary>
        private double _minValue = double.NaN;
        private double _maxValue = double.NaN;

        public double MinValue
        {
            get { return _minValue; }
            set { _minValue = value; }
        }

        public double MaxValue
        {
            get { return _maxValue; }
            set { _maxValue = value; }
        }

        public string XLabelAtMinValue { get; set; }
        public string XLabelAtMaxValue { get; set; }
        public int XIndexAtMinValue { get; set; }
        public int XIndexAtMaxValue { get; set; }
        public bool ShowOnGraph { get; set; }

        private List<OutOfRange> _ranges = new List<OutOfRange>();

        public List<OutOfRange> Ranges
        {
            get { return _ranges; }
            set { _ranges = value; }
        }
    }
}
