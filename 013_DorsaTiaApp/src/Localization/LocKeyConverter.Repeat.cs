/*
 * Binding converter that reads the converter parameter as a localization key through Loc.T, and
 * hands the value back unchanged in ConvertBack.
 */
using Avalonia.Data.Converters;
using System.Globalization;

namespace DorsaTia.App.Localization;

public class LocKeyConverter : IValueConverter
{
    public static readonly LocKeyConverter Instance = new();

    public object? Convert(object? value, global::System.Type targetType, object? parameter, CultureInfo culture)
    {
        // A null, non-string or empty parameter skips the lookup, so the bound value is shown as
        // it is.
        if (parameter is string key && !string.IsNullOrEmpty(key))
            return Loc.T(key);
        return value;
    }

    public object? ConvertBack(object? value, global::System.Type targetType, object? parameter, CultureInfo culture)
    {
        return value;
    }
}
