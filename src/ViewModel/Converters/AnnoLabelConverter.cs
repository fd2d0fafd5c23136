/*
 * Turns x-axis indices into time labels, and label text back into indices. It uses a cache of x
 * times and their formatted strings that is static and so shared by every converter instance.
 * Changing Mask, or setting IsInitialized to false, empties both lists, so callers must fill
 * XValues again afterwards. The formatted list is rebuilt lazily from XValues the next time it is
 * read while empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace MCD200Report.ViewModel.Converters
{
    public class AnnoLabelConverter : IValueConverter
    {
        public static string TimeMask = "HH:mm:ss";
        public static string TimeMaskWithDate = "HH:mm:ss dd.MM.yy";

        private static List<DateTime?> _xValues = new List<DateTime?>();
        private static List<string> _xValuesFormated = new List<string>();

        /// <summary>
        /// Replacing this list leaves any already formatted labels in place until that cache is
        /// emptied.
        /// </summary>
        public static List<DateTime?> XValues
        {
            get { return _xValues; }
            set { _xValues = value; }
        }

        private static string _mask;

        public static string Mask
        {
            get { return _mask; }
            set
            {
                // Assigning the current mask again keeps both cached lists.
                if (_mask != value)
                {
                    _mask = value;
                    _xValues.Clear();
                    _xValuesFormated.Clear();
                    _isInitialized = false;
                }
            }
        }

        private static bool _isInitialized;

        public static bool IsInitialized
        {
            get { return _isInitialized; }
            set
            {
                _isInitialized = value;
                // Resetting also returns the mask to the time-only format.
                if (!value)
                {
                    _xValues.Clear();
                    _xValuesFormated.Clear();
                    _mask = TimeMask;
                }
            }
        }

        public static List<string> XValuesFormated
        {
            get
            {
                // Null times format as empty strings. When XValues is empty the result stays
                // empty, and the rebuild is tried again on each read.
                if (_xValuesFormated.Count == 0)
                    _xValuesFormated = XValues.Select(d => d == null ?  "" : (d.Value.ToString(Mask))).ToList();
                return _xValuesFormated;
            }
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int i;
            // The value is read through its text, so an int or a numeric string both work;
            // anything outside 0..Count-1 shows "*".
            if (value != null && Int32.TryParse(value.ToString(), out i) && i >= 0 && XValuesFormated != null && i < XValuesFormated.Count)
                return XValuesFormated[i];
            return "*";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or empty text maps to null. Other text goes to FindNearest, where
            // DateTime.ParseExact throws FormatException for text that does not match "HH:mm:ss
            // dd.MM.yy".
            return value == null || String.Empty.Equals(value) ? null : FindNearest(value.ToString());
        }

        #endregion

        /// <summary>
        /// Returns the index of the stored time closest to the text, or -1 if no time is stored.
        /// With no stored time at all, time-only text makes First() throw.
        /// </summary>
        public static int FindNearest(string date)
        {
            var nearest = double.MaxValue;
            var result = -1;
            // Text with time only takes its date from the first x value that holds a time, so
            // "12:00:00" becomes "12:00:00 dd.MM.yy" for that day.
            if (!date.Contains("."))
            {
                var time = _xValues.First(x => x.HasValue);
                date = string.Format("{0} {1}.{2}.{3}", date, time.Value.Day.ToString("00"), time.Value.Month.ToString("00"),
                                     time.Value.Year.ToString().Substring(2, 2));
            }
            var value = DateTime.ParseExact(date, TimeMaskWithDate, CultureInfo.InvariantCulture).Ticks;
            for (var i = 0; i < _xValues.Count; i++)
            {
                var xValue = _xValues[i];
                // Null entries get the largest distance and are never chosen, and the strict
                // comparison keeps the earlier index on ties. Example: times 12:00:00 and 12:00:10
                // with text 12:00:04 give distances of 4 and 6 seconds, so index 0.
                double distance = xValue.HasValue ? Math.Abs(xValue.Value.Ticks - value) : double.MaxValue;
                if (distance < nearest)
                {
                    nearest = distance;
                    result = i;
                }
            }
            return result;
        }
    }
}
