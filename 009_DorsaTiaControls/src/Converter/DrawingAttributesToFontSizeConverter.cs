/*
 * Chooses a font size for a tool indicator from the ink's DrawingAttributes. It reads a parameter
 * of the form "Tool|normal|active" and picks between the two sizes by comparing Height with that
 * tool's saved size setting.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Ink;
using DorsaTia.Controls.Properties;

namespace DorsaTia.Controls.Converter
{
    public class DrawingAttributesToFontSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DrawingAttributes attribute)
            {
                // The parameter must have at least three parts. Part 1 is used whenever no tool
                // matches, and part 2 only on a match.
                var parameters = (parameter as string)?.Split('|');
                if (parameters[0] == "Pencil" && attribute.Height == Settings.Default.BrushSizePencil)
                {
                    // Example: with parameter "Pencil|20|28" and Height equal to BrushSizePencil,
                    // the result is 28. With any other Height, the result is 20.
                    return double.Parse(parameters[2]);
                }
                else if (parameters[0] == "Caligraphy" && attribute.Height == Settings.Default.BrushSizeCaligraphy)
                {
                    return double.Parse(parameters[2]);
                }
                else if (parameters[0] == "Marker" && attribute.Height == Settings.Default.BrushSizeMarker)
                {
                    return double.Parse(parameters[2]);
                }
                else if (parameters[0] == "Highlighter" && attribute.Height == Settings.Default.BrushSizeHighlighter)
                {
                    return double.Parse(parameters[2]);
                }
                return double.Parse(parameters[1]);
            }
            // When the value is not a DrawingAttributes, the size is fixed at 35, whatever the
            // parameter says.
            return 35d;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
