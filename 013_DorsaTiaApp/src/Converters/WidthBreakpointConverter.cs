/*
 * Turns a width into a Boolean by testing it against the breakpoint in the parameter string.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace DorsaTia.App.Converters;

/// <summary> Vergleicht die Breite mit einem Breakpoint. "&lt;900" ist kleiner als 900, sonst größer oder gleich 900. </summary>
public class WidthBreakpointConverter : IValueConverter
{
    public static readonly WidthBreakpointConverter Instance = new();


    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
    {
        // A missing, NaN, infinite or non-positive width counts as Double.MaxValue. As a result,
        // "<" tests give false and all other tests give true.
        var width = value is Double d && !Double.IsNaN(d) && !Double.IsInfinity(d) && d > 0.0 ? d :
                        Double.MaxValue;

        var param    = parameter as String ?? "0";
        // Only a leading "<" selects the less-than test. A prefix of "≥", ">" or "=" is stripped
        // and means greater-or-equal, so ">900" also includes 900. A null parameter becomes "0",
        // which is true for any width.
        var lessThan = param.StartsWith("<", StringComparison.Ordinal);
        var breakpoint       = Double.Parse(param.TrimStart('<', '≥', '>', '='), CultureInfo.InvariantCulture);

        return lessThan ? width < breakpoint : width >= breakpoint;
    }

    

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
