/*
 * Decides whether a bound value counts as blank and maps it to Visible or Collapsed for WPF
 * bindings. A single binding passes its value straight to ValueToVisibility. A multi-binding runs
 * each value through it and shows the element as soon as one result is Visible. ValueToVisibility
 * compares the parameter by equality, so it selects at most one option: 0x01 hides zero numbers,
 * 0x02 inverts the result, and 0x03 matches neither. Converting back throws.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace WinDebloat.Converters
{
    public class BlankToVisibilityConverter : IValueConverter, IMultiValueConverter
    {
        public const int PARAMETER_NONE = 0x00;
        public const int PARAMETER_NUMBER_0_AS_BLANK = 0x01;
        public const int PARAMETER_OPPOSITE = 0x02;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must be null or a boxed int; a string parameter written directly in
            // XAML makes this cast throw.
            int iParameter = (parameter == null) ? PARAMETER_NONE : (int)parameter;
            return ValueToVisibility(value, iParameter);
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility vis = Visibility.Visible;
            int iParameter = (parameter == null) ? PARAMETER_NONE : (int)parameter;

            // A null array hides the element, and so does an empty one, because the loop below
            // then never returns.
            if (values == null)
                return Visibility.Collapsed;

            foreach (object value in values)
            {
                // Inversion is applied to each value separately, so with PARAMETER_OPPOSITE the
                // element shows when any one value is blank.
                vis = ValueToVisibility(value, iParameter);

                if (vis == Visibility.Visible)
                    return vis;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private Visibility ValueToVisibility(object value, int iParameter)
        {
            Visibility vis = Visibility.Collapsed;

            if (value == null)
            {
                vis = Visibility.Collapsed;
            }
            else if (value is string)
            {
                // Whitespace-only text is blank, and the exact strings ";" and ";;" are treated as
                // blank too.
                vis = !string.IsNullOrWhiteSpace((string)value) ? Visibility.Visible : Visibility.Collapsed;
                if (((string)value).Equals(";") || ((string)value).Equals(";;"))
                {
                    vis = Visibility.Collapsed;
                }
            }
            else if (value is BitmapImage)
            {
                vis = (((BitmapImage)value).UriSource.ToString().Length > 0) ? Visibility.Visible : Visibility.Collapsed;
            }
            else if (value is System.Uri)
            {
                vis = (((System.Uri)value).ToString().Length > 0) ? Visibility.Visible : Visibility.Collapsed;
            }
            else if (value is long)
            {
                // Zero hides only when the parameter is exactly PARAMETER_NUMBER_0_AS_BLANK;
                // otherwise every long, including 0, is visible. Other numeric types such as
                // double skip these branches and count as non-blank in the final branch.
                if ((PARAMETER_NUMBER_0_AS_BLANK == iParameter) && (0 == (long)value))
                {
                    vis = Visibility.Collapsed;
                }
                else
                {
                    vis = Visibility.Visible;
                }
            }
            else if (value is Int32)
            {
                if ((PARAMETER_NUMBER_0_AS_BLANK == iParameter) && (0 == (int)value))
                {
                    vis = Visibility.Collapsed;
                }
                else
                {
                    vis = Visibility.Visible;
                }
            }
            else if (value is System.DBNull)
            {
                vis = Visibility.Collapsed;
            }
            else if (value is System.Collections.IList)
            {
                // Any IList, arrays included, counts as blank when it has no elements.
                IList il = value as System.Collections.IList;

                if (il != null)
                {
                    vis = (il.Count > 0) ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            else if (value is bool)
            {
                vis = (bool)value ? Visibility.Visible : Visibility.Collapsed;
            }
            else if (value != null)
            {
                vis = Visibility.Visible;
            }

            // Inversion runs after classification, so a whitespace string with parameter 0x02
            // first becomes Collapsed and then Visible. Every earlier branch yields Visible or
            // Collapsed, so this step always flips the result.
            if (PARAMETER_OPPOSITE == iParameter)
            {
                if (vis == Visibility.Visible)
                {
                    vis = Visibility.Collapsed;
                }
                else if (vis == Visibility.Collapsed)
                {
                    vis = Visibility.Visible;
                }
            }

            return vis;
        }
    }
}
