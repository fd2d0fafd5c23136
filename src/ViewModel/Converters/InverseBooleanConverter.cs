/*
 * A WPF value converter that negates a boolean in both directions, so a binding can display and
 * write back the opposite of a bool property.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace MCD200Report.ViewModel.Converters
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class InverseBooleanConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws if the value is null or not a bool.
            return !((bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !((bool)value);
        }

        #endregion
    }
}
