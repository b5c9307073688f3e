/*
 * Shows or hides an element depending on whether a text, measured in Segoe UI, fits a given width.
 * The parameter holds three '|'-separated parts: the font size to measure with, the available
 * width, and a flag. When the flag is true the element is hidden for text that is too wide; when
 * it is false the element is hidden for text that fits.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace DorsaTia.Converters
{
    public class TextSizeToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility visibility = Visibility.Collapsed;
            // Empty entries are kept, so the three positions stay fixed. The numbers parse with
            // the current culture.
            string[] parameters = ((string)parameter).Split(new char[] { '|' });
            double treasholdWidth = double.Parse(parameters[0]);
            double elementWidth = double.Parse(parameters[1]);
            bool hideWhenLarger = bool.Parse(parameters[2]);

            // The first part, though named as a width, is passed to MeasureString as the font
            // size.
            var size = this.MeasureString((string)value, treasholdWidth);
            if (size.Width > elementWidth)
            {
                // Example: with "14|120|true", text measuring 150 wide collapses the element,
                // while text measuring 100 wide leaves it visible.
                visibility = hideWhenLarger ? Visibility.Collapsed : Visibility.Visible;
            }
            else if (size.Width <= elementWidth)
            {
                visibility = hideWhenLarger ? Visibility.Visible : Visibility.Collapsed;
            }
            return visibility;
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private Size MeasureString(string candidate, double fontSize)
        {
            if (string.IsNullOrEmpty(candidate))
            {
                // Null or empty text measures as zero, so it counts as fitting any non-negative
                // width.
                return new Size(0, 0);
            }

            // A pixelsPerDip of 1 measures in device-independent units without DPI scaling. Only
            // the resulting Width is used by Convert.
            var formattedText = new FormattedText(
                candidate,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface("Segoe UI"),
                fontSize,
                Brushes.Black,
                new NumberSubstitution(),
                1);

            return new Size(formattedText.Width, formattedText.Height);
        }
    }
}
