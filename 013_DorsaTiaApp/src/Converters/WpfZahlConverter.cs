/*
 * Formats a bound number as text with the en-US culture, whatever culture the binding passes in.
 * The parameter gives the .NET format string and defaults to "G". For example, 1234.5 with "N1"
 * gives "1,234.5". Other IFormattable values use the same format and culture, and all remaining
 * values fall back to ToString().
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace DorsaTia.App.Converters;

public sealed class WpfZahlConverter : IValueConverter
{
    public static readonly WpfZahlConverter Instance = new();

    private static readonly CultureInfo WpfVorgabe = CultureInfo.GetCultureInfo("en-US");

    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
    {
        if (value is null)
            return null;

        var fmt = parameter as String;
        if (String.IsNullOrEmpty(fmt))
            fmt = "G";

        return value switch
        {
            Double d  => d.ToString(fmt, WpfVorgabe),
            Single s  => s.ToString(fmt, WpfVorgabe),
            Decimal m => m.ToString(fmt, WpfVorgabe),
            Int32 i   => i.ToString(fmt, WpfVorgabe),
            Int64 l   => l.ToString(fmt, WpfVorgabe),
            IFormattable f => f.ToString(fmt, WpfVorgabe),
            _         => value.ToString()
        };
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
