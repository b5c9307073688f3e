/*
 * Subtracts the offset given in the parameter string from a bound width, for use in sizing.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace DorsaTia.App.Converters;

/// <summary>  Breite abzueglich eines Offsets (Parameter)  </summary>
public sealed class WidthWithMarginConverter : IValueConverter
{
    public static readonly WidthWithMarginConverter Instance = new();


    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
    {
        if (value is Double d && !Double.IsNaN(d) && !Double.IsInfinity(d) && d > 0.0)
        {
            // Example: width 300 with parameter "24" gives 276, and width 10 gives 0 because of
            // the clamp. A null parameter means no offset.
            var offset = Double.Parse(parameter as String ?? "0", CultureInfo.InvariantCulture);
            return Math.Max(0.0, d - offset);
        }

        // A NaN, infinite or non-positive Double is returned unchanged. A non-Double value gives
        // 0.0.
        return value is Double v ? v : 0.0;
    }


    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
