/*
 * Turns a bool into a Thickness taken from a parameter holding two '|'-separated margins, each
 * written as four comma-separated integers. True picks the first margin and false the second.
 * Non-bool values, or a parameter without exactly two entries, give a zero margin.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DorsaTia.Converters
{
    public class BooleanToMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                string[] parameters = ((string)parameter).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                if (parameters != null && parameters.Length == 2)
                {
                    int index = (bool)value == true ? 0 : 1;
                    string[] values = parameters[index].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    // Example: "0,5,0,5|10,0,10,0" with false uses index 1 and yields left 10, top
                    // 0, right 10, bottom 0.
                    return new Thickness(int.Parse(values[0]), int.Parse(values[1]), int.Parse(values[2]), int.Parse(values[3]));
                }
            }
            return new Thickness(0, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
