/*
 * Highlights an eraser button by comparing the InkCanvas editing mode with the mode named in a
 * "Mode|hex" parameter. Only EraseByPoint and EraseByStroke are recognised.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using DorsaTia.Controls.Helpers;

namespace DorsaTia.Controls.Converter
{
    public class EditingModeToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is InkCanvasEditingMode editingMode)
            {
                var parameters = (parameter as string)?.Split('|');
                // On a match, the colour comes from part 1 of the parameter. For example,
                // "EraseByStroke|hex" in EraseByStroke mode returns that colour.
                if (parameters[0] == "EraseByPoint" && editingMode == InkCanvasEditingMode.EraseByPoint)
                {
                    return new SolidColorBrush(ColorHelper.FromHexString(parameters[1]));
                }
                else if (parameters[0] == "EraseByStroke" && editingMode == InkCanvasEditingMode.EraseByStroke)
                {
                    return new SolidColorBrush(ColorHelper.FromHexString(parameters[1]));
                }
            }
            // Black covers non-matching modes, other parameter names and non-mode values.
            return new SolidColorBrush(Color.FromRgb(0, 0,0));
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
