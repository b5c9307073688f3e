using System;
using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Maps the <see cref="bool"/> <c>IsChecked</c> state of a device checkbox card to the
/// border brush used by the card: <see cref="Checked"/> when ticked, <see cref="Unchecked"/>
/// otherwise.
/// </summary>
public sealed class DeviceCheckedBrushConverter : IValueConverter
{
    /// <summary>
    /// One shared instance serves all bindings, since the converter holds no per-use state.
    /// </summary>
    public static readonly DeviceCheckedBrushConverter Instance = new();

    private static readonly IBrush Checked   = Brush.Parse("#FFFFA500");
    private static readonly IBrush Unchecked = Brush.Parse("#FF606060");

    /// <summary>
    /// Only a boxed true counts as checked; null or any non-bool value gets the unchecked brush.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        => value is true ? Checked : Unchecked;

    /// <summary>
    /// The brush is display-only, so binding back is not supported.
    /// </summary>
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
