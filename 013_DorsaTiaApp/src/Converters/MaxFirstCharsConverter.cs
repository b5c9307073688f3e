/*
 * Returns a string cut to at most the number of characters given as the converter parameter, which
 * is read as an integer with invariant culture. For example, "Hallo" with parameter 3 gives "Hal".
 * Non-string values give null, and the reverse direction is not supported.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace DorsaTia.App.Converters;

public sealed class MaxFirstCharsConverter : IValueConverter
{
    public static readonly MaxFirstCharsConverter Instance = new();


    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
    {

        if (value is not String s)
            return null;

        if (s.Length == 0)
            return String.Empty;


        var maxChars = System.Convert.ToInt32(parameter, CultureInfo.InvariantCulture);

        return s.Length <= maxChars ? s : s[..maxChars];
    }


    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
    {
        // unidirectional utilization
        throw new NotSupportedException();
    }
}
