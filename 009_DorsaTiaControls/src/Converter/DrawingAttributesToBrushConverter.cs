/*
 * Colours a tool indicator from the ink's DrawingAttributes. The string parameter names one tool:
 * Pencil, Caligraphy, Marker or Highlighter. It yields the stroke colour only when the attribute
 * Height exactly equals the saved size setting for that tool. In every other case it yields black.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Media;
using DorsaTia.Controls.Properties;

namespace DorsaTia.Controls.Converter
{
    public class DrawingAttributesToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DrawingAttributes attribute) { 
                // The tool is matched by its Height, not by any tool flag. For example, with
                // parameter "Marker" and Height equal to Settings.Default.BrushSizeMarker, the
                // result is a brush of attribute.Color. If another tool's saved size is the same
                // value, both indicators light up.
                if (parameter as string == "Pencil" && attribute.Height == Settings.Default.BrushSizePencil)
                {
                    return new SolidColorBrush(attribute.Color);
                }
                else if (parameter as string == "Caligraphy" && attribute.Height == Settings.Default.BrushSizeCaligraphy)
                {
                    return new SolidColorBrush(attribute.Color);
                }
                else if (parameter as string == "Marker" && attribute.Height == Settings.Default.BrushSizeMarker)
                {
                    return new SolidColorBrush(attribute.Color);
                }
                else if (parameter as string == "Highlighter" && attribute.Height == Settings.Default.BrushSizeHighlighter)
                {
                    return new SolidColorBrush(attribute.Color);
                }
            }
            // Reached for a non-DrawingAttributes value, an unknown parameter, or a Height that
            // differs from the named tool's setting.
            return new SolidColorBrush(Color.FromRgb(0, 0, 0));
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
