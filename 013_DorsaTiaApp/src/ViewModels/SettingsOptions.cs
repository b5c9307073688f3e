using System.Globalization;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// One entry of a settings choice list: the stored key and the localized label shown for it.
/// </summary>
/// <param name="Key">The value written to the settings store</param>
/// <param name="Label">The display text shown to the user</param>
/// <param name="Icon">An optional picture shown beside the label (e.g. a language's flag)</param>
public sealed record SettingsOption(string Key, string Label, Bitmap? Icon = null)
{
    /// <summary>
    /// Combo boxes without a template show this label for each option.
    /// </summary>
    public override string ToString() => Label;
}

/// <summary>
/// A fixed track colour from the route colour palette, with the label shown for it.
/// </summary>
public sealed record TrackColorItem(Color Color, string Label)
{
    /// <summary>The colour as a brush for swatches.</summary>
    public IBrush Brush { get; } = new SolidColorBrush(Color);

    public override string ToString() => Label;
}

/// <summary>
/// A way point count offered for a track → route conversion.
/// </summary>
public sealed record TrackConversionPreset(int Number, string Label)
{
    public override string ToString() => Label;
}

/// <summary>
/// A route conversion mode: 0 = none, 1 = as block, 2 = waypoints to route points.
/// </summary>
public sealed record RouteConversionOption(int Value, string Label)
{
    public override string ToString() => Label;
}

/// <summary>
/// A "Routing Point Minimum Distance" choice in kilometres.
/// </summary>
public sealed record RoutingDistancePreset(double Distance)
{
    /// <summary>The distance with its unit, e.g. "5 km".</summary>
    public string Label => Distance.ToString(CultureInfo.CurrentCulture) + " km";

    public override string ToString() => Label;
}

/// <summary>
/// Where a round trip starts and ends, by key, with its display text.
/// </summary>
public sealed record RoundTripTarget(string? Key, string Label)
{
    public override string ToString() => Label;
}

/// <summary>
/// A symbol offered as the moving marker during route/track animations, named by its file name.
/// </summary>
public sealed record AnimationSymbolOption(string Name)
{
    /// <summary>The file name without its extension, e.g. "BikeBlue".</summary>
    public string DisplayName => System.IO.Path.GetFileNameWithoutExtension(Name);

    public override string ToString() => DisplayName;
}

/// <summary>
/// A shaping-points choice (Routing, "Shaping Points"), by key, with its display text.
/// </summary>
public sealed record ShapingPointOption(string? Key, string Label)
{
    public override string ToString() => Label;
}
