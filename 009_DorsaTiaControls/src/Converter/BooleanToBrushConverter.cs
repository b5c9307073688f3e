/*
 * Turns a bool binding into a SolidColorBrush whose two candidate colours come from a converter
 * parameter of the form "first|second", with each half read by ColorHelper.FromHexString. A false
 * value gets the first colour and true gets the second. Any value that is not a bool gets black.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using DorsaTia.Controls.Helpers;

namespace DorsaTia.Controls.Converter
{
    public class BooleanToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool isActive)
            {
                // The parameter is split twice; both halves must exist, or indexing fails.
                Color selectedColor = ColorHelper.FromHexString(((string)parameter).Split('|')[0]);
                Color defaultColor = ColorHelper.FromHexString(((string)parameter).Split('|')[1]);

                if (!isActive)
                {
                    return new SolidColorBrush(selectedColor);
                }
                else
                {
                    return new SolidColorBrush(defaultColor);
                }
            }
            // Fallback for a null or non-bool value; the parameter is not read.
            return new SolidColorBrush(Color.FromRgb(0, 0, 0));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
