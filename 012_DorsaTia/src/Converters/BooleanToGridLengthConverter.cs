/*
 * Maps a bool to a grid row or column size chosen from a '|'-separated converter parameter. The
 * first entry is used for true and the second for false, each read as pixels or, with a trailing
 * '*', as a star share. A parameter with one entry is a fixed pixel size whatever the value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DorsaTia.Converters
{
    public class BooleanToGridLengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                // Empty entries are dropped before counting. Example: with "2*|40", true gives a
                // two-star size and false gives 40 pixels.
                var parameters = ((string)parameter).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                if (parameters == null || parameters.Length == 1)
                {
                    // The whole parameter string is parsed here, not the split entry.
                    return new GridLength(double.Parse((string)parameter), GridUnitType.Pixel);
                }

                if (parameters != null && parameters.Length == 2)
                {
                    if ((bool)value)
                    {

                        var param = parameters[0];
                        if (param.EndsWith("*"))
                        {
                            // The asterisk is stripped before parsing, so "2*" becomes a star
                            // value of 2. The number parses with the current culture.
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
            }
            // Reached for non-bool input, or when the parameter splits into zero or three or more
            // entries.
            return new GridLength(0, GridUnitType.Pixel);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
