/*
 * Turns a bound string into a Uri and passes Uri values through. Null or whitespace input yields
 * null, and so does any other type, since uri is never set for it.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace WinDebloat.Converters
{
    public class UriConverter : IValueConverter
    {
        private const string TAG = "UriConverter";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            if ((value is String) && String.IsNullOrWhiteSpace(value as String))
            {
                return null;
            }

            Uri uri = null;
            try
            {
                if (value is String)
                {
                    // The Uri(string) constructor throws on relative or malformed text, in which
                    // case the original string is returned unconverted.
                    uri = new Uri(value as String);
                }
                else if (value is Uri)
                {
                    uri = value as Uri;
                }
            }
            catch (Exception)
            {
                return value;
            }

            return uri;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
