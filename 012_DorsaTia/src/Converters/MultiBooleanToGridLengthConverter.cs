/*
 * Reduces several bound values to one flag, which is true when any of them is a true bool. That
 * flag picks the first or second '|'-separated entry of the parameter as a pixel or star
 * GridLength. A single-entry parameter is a fixed pixel size regardless of the values.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using DorsaTia.Extensions;

namespace DorsaTia.Converters
{
    public class MultiBooleanToGridLengthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // When this check succeeds, the result is zero pixels and the parameter is never read.
            if (values.IsNullOrEmpty())
            {
                return new GridLength(0, GridUnitType.Pixel);
            }

            var parameters = ((string)parameter).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            if (parameters == null || parameters.Length == 1)
            {
                // The whole parameter string is parsed here, not the split entry.
                return new GridLength(double.Parse((string)parameter), GridUnitType.Pixel);
            }

            // OfType skips non-bool entries such as UnsetValue, so they count as false. Example:
            // {false, UnsetValue, true} gives true and picks parameters[0].
            bool booleanValue = values.OfType<bool>().Any(v => v == true);
            if (parameters != null && parameters.Length == 2)
            {
                if (booleanValue)
                {

                    var param = parameters[0];
                    if (param.EndsWith("*"))
                    {
                        // Example: "1*|0" yields a one-star size when any value is true, and zero
                        // pixels otherwise.
                        return new GridLength(double.Parse(param.Replace("*", "")), GridUnitType.Star);
                    }
                    else
                    {
                        return new GridLength(double.Parse(parameters[0]), GridUnitType.Pixel);
                    }
                }
                else
                {
                    var param = parameters[1];
                    if (param.EndsWith("*"))
                    {
                        return new GridLength(double.Parse(param.Replace("*", "")), GridUnitType.Star);
                    }
                    else
                    {
                        return new GridLength(double.Parse(parameters[1]), GridUnitType.Pixel);
                    }
                }
            }
            // Reached when the parameter splits into zero entries, or into three or more.
            return new GridLength(0, GridUnitType.Pixel);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
