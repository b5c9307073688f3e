/*
 * Picks a solid brush colour from hex strings in a '|'-separated parameter, based on several bound
 * bools. With "OR" as the first entry the layout is "OR|ifAnyTrue|ifNoneTrue". Otherwise it is
 * "ifAllTrue|otherwise". Null or empty values, any unset value, or a missing parameter keep
 * "000000". ColorHelper.FromHexString then turns the chosen string into the brush colour.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

using DorsaTia.Helpers;

namespace DorsaTia.Converters
{
    class MultiBooleanToColorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string colorAsString = "000000";
            if (values != null && values.Length > 0)
            {
                // An UnsetValue, such as one seen while bindings are still resolving, keeps the
                // default colour. Otherwise every value must be a bool, because Cast<bool> below
                // throws on any other type.
                if (!values.Any(x => x == DependencyProperty.UnsetValue) && !string.IsNullOrEmpty((string)parameter))
                {
                    string[] parameters = ((string)parameter).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parameters[0] == "OR")
                    {
                        if (values.Cast<bool>().Any(v => v))
                        {
                            colorAsString = parameters[1];
                        }
                        else
                        {
                            colorAsString = parameters[2];
                        }
                    }
                    else
                    {
                        // Example: "00FF00|FF0000" with {true, false} contains a false value, so
                        // the second entry "FF0000" is used.
                        if (!values.Cast<bool>().Any(v => !v))
                        {
                            colorAsString = parameters[0];
                        }
                        else
                        {
                            colorAsString = parameters[1];
                        }
                    }
                }
            }

            return new SolidColorBrush(ColorHelper.FromHexString(colorAsString));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
