using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Sichtbar (true), solange die gebundene Breite mindestens den Schwellwert aus dem
/// ConverterParameter erreicht; so verschwinden Elemente in schmalen Fenstern.
/// </summary>
public class WidthToVisibilityConverter : IValueConverter
{
    public static readonly WidthToVisibilityConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => IstBreitGenug(value, parameter);

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();

    /// <summary>Ohne gültige Breite (vor dem ersten Layout) gilt das Fenster als breit.</summary>
    internal static bool IstBreitGenug(object? value, object? parameter)
    {
        var breite = value is double d && !double.IsNaN(d) && d > 0 ? d : double.MaxValue;
        var schwelle = double.TryParse(parameter?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var s) ? s : 0;
        return breite >= schwelle;
    }
}

/// <summary>Umkehrung von <see cref="WidthToVisibilityConverter"/>: sichtbar nur unterhalb des Schwellwerts.</summary>
public class InvertedWidthToVisibilityConverter : IValueConverter
{
    public static readonly InvertedWidthToVisibilityConverter Instance = new();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => !WidthToVisibilityConverter.IstBreitGenug(value, parameter);

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
