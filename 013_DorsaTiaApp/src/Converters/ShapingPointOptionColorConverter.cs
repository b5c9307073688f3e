/*
 * Maps a ShapingPointOptionEnum value to a fill brush for the view: red for Disabled, green for
 * Auto and orange for Manual. Any other value, including null or a non-enum object, falls back to
 * gray. Conversion works in one direction only.
 */
using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;
using DorsaTia.Core.Models;

namespace DorsaTia.App.Converters;

/// <summary> Convertier ShapingPunktOptionen zu Farbe. </summary>
public class ShapingPointOptionColorConverter : IValueConverter
{
    /// <summary> Convertier ShapingPunktOptionen zu Farbe. </summary>
    public static readonly ShapingPointOptionColorConverter Instance = new();

    /// <summary>
    /// The brushes are created once and the same instances are returned on every call, so every
    /// bound element shares them.
    /// </summary>
    private static readonly IBrush DisabledBrush = new SolidColorBrush(Color.Parse("#FF0000"), 1.0);
    private static readonly IBrush AutoBrush = new SolidColorBrush(Color.Parse("#00BB00"), 1.0);
    private static readonly IBrush ManualBrush = new SolidColorBrush(Color.Parse("#FFA500"), 1.0);

    public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
    {
        return value switch
        {
            ShapingPointOptionEnum.Disabled => DisabledBrush,
            ShapingPointOptionEnum.Auto=> AutoBrush,
            ShapingPointOptionEnum.Manual=> ManualBrush,
            _ => Brushes.Gray
        };
    }

    public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
    {
        // funktioniert nur in eien Richtung
        throw new NotSupportedException();
    }
}
