/*
 * Picks the fill for one star in a rating row. The bound value is the current rating and the
 * parameter string is this star's position. A star is filled yellow when its position is at most
 * the rating, otherwise semi-transparent gray.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace DorsaTia.App.Converters;

/// <summary>  Stern-Fuellung: bis zur Stufe gelb, darueber halbtransparent grau  </summary>
public class StarBrushConverter : IValueConverter
{
    public static readonly StarBrushConverter Instance = new();

    private static readonly IBrush FilledBrush = new SolidColorBrush(Color.Parse("#FFE0D000"), 1.0);
    private static readonly IBrush EmptyBrush = new SolidColorBrush(Color.Parse("#66808080"), 1.0);


    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
    {
        // A value that is not an Int32 counts as rating 0.
        var currentStar = value is Int32 s ? s : 0;
        var thisStar = parameter is String p && Int32.TryParse(p, out var n) ? n : 0;

        // Example: rating 3, parameter "4" gives 4 <= 3, which is false, so the star is empty. A
        // missing or unparsable parameter becomes 0 and is filled whenever the rating is 0 or
        // more.
        return thisStar <= currentStar ? FilledBrush : EmptyBrush;
    }

    

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
