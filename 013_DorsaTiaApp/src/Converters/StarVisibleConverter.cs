/*
 * Tells whether one star of a rating row is shown. The parameter string gives the star's position
 * and the bound Int32 gives the rating.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace DorsaTia.App.Converters;

/// <summary>  Stern ist sichtbar, wenn: 1 <= Parameter <= Wert  </summary>
public class StarVisibleConverter : IValueConverter
{
    public static readonly StarVisibleConverter Instance = new();


    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
    {
        var star = value is Int32 s ? s : 0;
        var thisStar = parameter is String p && Int32.TryParse(p, out var n) ? n : 0;

        // Example: rating 3 with parameter "2" is true. Parameter "0" or an unparsable one is
        // always false, because position 0 fails the lower bound.
        return thisStar >= 1 && thisStar <= star;
    }

    

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
