/*
 * One out-of-limits run: row number, start and end x labels and indexes, and its above-or-below
 * type.
 */
using GalaSoft.MvvmLight;

namespace MCD200Report.ViewModel.Utils
{ 
    public class OutOfRange: ViewModelBase
    {
        public string Number { get; set; }
        public string XLabelAtStart { get; set; }
        public string XLabelAtEnd { get; set; }
        public int XIndexAtStart { get; set; }
        public int XIndexAtEnd { get; set; }

        public OutOfRangeType Type { get; set; }
    }
}
