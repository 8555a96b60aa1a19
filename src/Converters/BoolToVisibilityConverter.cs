/*
 * Maps boolean-like values to Visible or Collapsed: bool as is, and int or long where only 1
 * counts as true. The single-value Convert shows or hides one value, optionally inverted. The
 * multi-value Convert combines several values under an all-true, all-false, any-true or any-false
 * rule. The two sets of parameter constants share numbers, so 0 means default or all-true and 1
 * means opposite or all-false, depending on which overload runs. Converting back throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WinDebloat.Converters
{
    public class BoolToVisibilityConverter : IValueConverter, IMultiValueConverter
    {
        public const int PARAMETER_DEFAULT = 0;
        public const int PARAMETER_OPPOSITE = 1;
        public const int PARAMETER_ALL_TRUE = 0;
        public const int PARAMETER_ALL_FALSE = 1;
        public const int PARAMETER_ANY_TRUE = 2;
        public const int PARAMETER_ANY_FALSE = 3;

        // Single
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Starts Visible, so a value of any other type, or a parameter other than 0 or 1,
            // leaves the element shown.
            Visibility vis = Visibility.Visible;
            int iParameter = 0;

            // A non-int parameter is ignored and the default mapping is used.
            if ((parameter != null) && (parameter is int))
            {
                iParameter = (int)parameter;
            }

            if (value is bool)
            {
                bool bValue = (bool)value;

                switch (iParameter)
                {
                    case PARAMETER_DEFAULT:
                        vis = bValue ? Visibility.Visible : Visibility.Collapsed;
                        break;
                    case PARAMETER_OPPOSITE:
                        vis = bValue ? Visibility.Collapsed : Visibility.Visible;
                        break;
                    default:
                        break;
                }
            }
            else if (value is int)
            {
                // Only exactly 1 is true; 2 or -1 count as false and hide the element under the
                // default mapping.
                bool bValue = (int)value == 1;

                switch (iParameter)
                {
                    case PARAMETER_DEFAULT:
                        vis = bValue ? Visibility.Visible : Visibility.Collapsed;
                        break;
                    case PARAMETER_OPPOSITE:
                        vis = bValue ? Visibility.Collapsed : Visibility.Visible;
                        break;
                    default:
                        break;
                }
            }
            else if (value is long)
            {
                bool bValue = (long)value == 1;

                switch (iParameter)
                {
                    case PARAMETER_DEFAULT:
                        vis = bValue ? Visibility.Visible : Visibility.Collapsed;
                        break;
                    case PARAMETER_OPPOSITE:
                        vis = bValue ? Visibility.Collapsed : Visibility.Visible;
                        break;
                    default:
                        break;
                }
            }

            return vis;
        }

        // Multiple
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // With a null values array this stays true, so the element is shown.
            bool bAllTrue = true;
            int iParameter = (parameter != null) && (parameter is int) ? (int)parameter : PARAMETER_DEFAULT;

            if (values != null)
            {
                // The ALL modes start true and stop at the first failing value; the ANY modes
                // start false and stop at the first matching one. An empty array therefore shows
                // the element in the ALL modes and hides it in the ANY modes. A parameter outside
                // 0 to 3 takes the any-true path, since it neither inverts nor matches the ALL
                // checks.
                if ((iParameter == PARAMETER_ALL_TRUE) || (iParameter == PARAMETER_ALL_FALSE))
                    bAllTrue = true;
                else
                    bAllTrue = false;

                foreach (object value in values)
                {
                    // Values of any other type, including null, count as false before the
                    // inversion below.
                    bool bValue = false;
                    if (value is System.Boolean)
                        bValue = (bool)value;
                    else if (value is System.Int64)
                        bValue = (System.Int64)value == 1;
                    else if (value is System.Int32)
                        bValue = (System.Int32)value == 1;

                    // Invert
                    if ((iParameter == PARAMETER_ALL_FALSE) || (iParameter == PARAMETER_ANY_FALSE))
                        bValue = !bValue;

                    // Example with values {true, 0}: ALL_TRUE stops at 0 and hides; ANY_TRUE stops
                    // at true and shows; ALL_FALSE inverts true to false, stops there and hides;
                    // ANY_FALSE inverts 0 to true and shows.
                    if ((iParameter == PARAMETER_ALL_TRUE) || (iParameter == PARAMETER_ALL_FALSE))
                    {
                        if (!bValue)
                        {
                            bAllTrue = false;
                            break;
                        }
                    }
                    else
                    {
                        if (bValue)
                        {
                            bAllTrue = true;
                            break;
                        }
                    }
                }
            }

            return bAllTrue ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
