/*
 * Sets an eraser button's font size from the InkCanvas editing mode. It uses a
 * "Mode|normal|active" parameter, taking the active size only when the current mode equals the
 * named one.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace DorsaTia.Controls.Converter
{
    public class EditingModeToFontSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is InkCanvasEditingMode editingMode)
            {
                var parameters = (parameter as string)?.Split('|');
                // Example: with "EraseByPoint|20|28", EraseByPoint mode gives 28 and Ink mode
                // gives 20.
                if (parameters[0] == "EraseByPoint" && editingMode == InkCanvasEditingMode.EraseByPoint)
                {
                    return double.Parse(parameters[2]);
                }
                else if (parameters[0] == "EraseByStroke" && editingMode == InkCanvasEditingMode.EraseByStroke)
                {
                    return double.Parse(parameters[2]);
                }
                return double.Parse(parameters[1]);
            }
            // Values that are not an editing mode get 35 without parsing the parameter.
            return 35d;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
