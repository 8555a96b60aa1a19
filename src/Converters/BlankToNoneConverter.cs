/*
 * Shows null and empty-string bound values as App.GetString("None") and passes every other value
 * through unchanged. It converts one way only.
 */
using System;
using System.Windows.Data;

namespace WinDebloat.Converters
{
    public class BlankToNoneConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A whitespace-only string is not treated as blank here, so "  " passes through as is.
            if (value == null || (value is string && ((string)value).Length == 0))
            {
                return App.GetString("None");
            }
            else
            {
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
