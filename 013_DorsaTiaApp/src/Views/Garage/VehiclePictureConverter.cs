using System;
using System.Globalization;

using Avalonia.Data.Converters;

using DorsaTia.App.Services.Garage;
using DorsaTia.App.Views.Pois;

namespace DorsaTia.App.Views.Garage;

/// <summary>
/// Resolves a stored garage-picture filename via <see cref="GarageService.ResolvePicturePath"/> into an
/// image. Delegates the actual image loading to <see cref="PoiBitmapConverter"/> and only differs by the
/// Klein flag, which selects the thumbnail variant.
/// </summary>
public sealed class VehiclePictureConverter : IValueConverter
{
    /// <summary>Shared full-size instance.</summary>
    public static readonly VehiclePictureConverter Instance = new();

    /// <summary>Thumbnail variant used by the Garage Edit form.</summary>
    public static readonly VehiclePictureConverter Thumbnail = new() { Klein = true };

    /// <summary>
    /// False resolves to the full-size image, true to the thumbnail variant.
    /// </summary>
    public bool Klein { get; init; }

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Null, non-string, empty or whitespace values yield no image instead of resolving a bogus
        // path.
        if (value is not string stored || string.IsNullOrWhiteSpace(stored))
            return null;

        string path = GarageService.ResolvePicturePath(stored);

        // The resolved path, not the stored name, is handed on, so the chosen PoiBitmapConverter
        // does the loading.
        return (Klein ? PoiBitmapConverter.Thumbnail : PoiBitmapConverter.Instance).Convert(path, targetType, parameter, culture);
    }

    /// <summary>
    /// One-way only; binding this converter two-way throws.
    /// </summary>
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
