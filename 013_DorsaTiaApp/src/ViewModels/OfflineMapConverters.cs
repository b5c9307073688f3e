/*
 * Defines two bool-to-brush converters for XAML bindings; both return brushes from three static
 * fields created once, so conversions allocate no new brushes.
 */
using Avalonia.Data.Converters;
using Avalonia.Media;
#pragma warning disable CA1861 // Avoid constant arrays as arguments

namespace DorsaTia.App.ViewModels;

public static class OfflineMapConverters
{
    /// <summary>
    /// Both converters return this brush for true, so active and installed states share one colour;
    /// changing it changes both.
    /// </summary>
    private static readonly IBrush ActiveBrush   = new SolidColorBrush(Color.Parse("#FFE8820A"));
    private static readonly IBrush NormalBrush   = new SolidColorBrush(Color.Parse("#FFEDEDED"));
    private static readonly IBrush WhiteSmokeBrush = new SolidColorBrush(Colors.WhiteSmoke);

    /// <summary>bool → IBrush: orange when active, light grey otherwise.</summary>
    public static readonly IValueConverter ActiveColor =
        new FuncValueConverter<bool, IBrush>(active => active ? ActiveBrush : NormalBrush);

    /// <summary>bool (installed) → IBrush: orange when installed, WhiteSmoke otherwise.</summary>
    public static readonly IValueConverter InstalledColor =
        new FuncValueConverter<bool, IBrush>(installed => installed ? ActiveBrush : WhiteSmokeBrush);
}
