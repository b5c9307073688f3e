using System.Globalization;
using Avalonia.Data.Converters;
using DorsaTia.Core.Export;

namespace DorsaTia.App.Helpers
{
    /// <summary>
    /// Wandelt einen <see cref="ExportRouteTarget"/> in dessen lokalisierten Anzeigenamen (für das
    /// ComboBox-Dropdown im Routen-Export-Fenster).
    /// </summary>
    public sealed class ExportTargetNameConverter : IValueConverter
    {
        public static readonly ExportTargetNameConverter Instance = new();
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is ExportRouteTarget t ? ExportLabels.GetTargetName(t) : value?.ToString() ?? "";
        /// <summary>
        /// Display only; the ComboBox binds the enum item itself, so no conversion back is needed.
        /// </summary>
        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    /// <summary>
    /// Wandelt einen <see cref="ExportRouteFormat"/> in dessen lokalisierten Anzeigenamen (für das
    /// ComboBox-Dropdown im Routen-Export-Fenster, z.B. "Route folgen" / "TTRoute" / "GPX-Anzeige").
    /// </summary>
    public sealed class ExportFormatNameConverter : IValueConverter
    {
        public static readonly ExportFormatNameConverter Instance = new();
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is ExportRouteFormat f ? ExportLabels.GetFormatName(f) : value?.ToString() ?? "";
        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
