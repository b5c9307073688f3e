using Avalonia.Data.Converters;
using Avalonia.Media;
using System;
using System.Globalization;

namespace DorsaTia.App.Helpers;

/// <summary>
/// Maps the filter-button "engaged" flag to the background:
/// <see cref="Active"/> (= #FFFFA500) engaged, <see cref="Inactive"/>
/// (= #FFF5F5F5) otherwise.
/// </summary>
public sealed class FilterActiveBrushConverter : IValueConverter
{
    /// <summary>
    /// The instance and both brushes are shared and stateless, so one converter serves every
    /// binding.
    /// </summary>
    public static readonly FilterActiveBrushConverter Instance = new();
    private static readonly IBrush Active = Brush.Parse("#FFFFA500");
    private static readonly IBrush Inactive = Brushes.WhiteSmoke;

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Null, any non-bool value and false all give the inactive brush.
        if (value is not bool engaged || !engaged)
            return Inactive;
        return Active;
    }

    /// <summary>
    /// The conversion is one-way only, so a TwoWay binding through it would throw.
    /// </summary>
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
