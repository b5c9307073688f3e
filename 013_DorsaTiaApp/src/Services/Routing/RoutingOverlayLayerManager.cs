using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;

using Mapsui;
using Mapsui.Layers;
using Mapsui.Nts;
using Mapsui.Projections;
using Mapsui.Styles;
using NetTopologySuite.Geometries;

namespace DorsaTia.App.Services.Routing;

/// <summary>
/// Renders the shown calculated routes ("routing overlays"):
/// a <see cref="MemoryLayer"/> named <see cref="LayerName"/> in the given <see cref="Map"/> for the
/// visible <see cref="RoutingOverlay"/> routes, wiped and rebuilt on every change.
/// </summary>
public sealed class RoutingOverlayLayerManager
{
    /// <summary>Name of the routing overlay layer.</summary>
    public const string LayerName = "RoutingOverlays";

    /// <summary>Default line colour of calculated routes (deep pink).</summary>
    public const string DefaultColorHex = "#FFFF1493";

    /// <summary>Default line width.</summary>
    public const double DefaultThickness = 5;

    /// <summary>Default opacity: slightly translucent, so the route shines through underlying tracks.</summary>
    public const double DefaultOpacity = 0.4;

    /// <summary>Default opacity in percent for the options page slider (same as <see cref="DefaultOpacity"/>).</summary>
    public const int DefaultOpacityPercent = 40;

    /// <summary>Settings key of the toggle that shows the routing overlays on the map.</summary>
    public const string AktivSchluessel = "IsRoutingOverlayActive";

    private readonly Map _map;

    /// <summary>
    /// Query of the toggle; defaults to reading the settings service, tests may replace it.
    /// </summary>
    public static Func<bool> AktivAbfrage { get; set; } = LiesAktivAusEinstellungen;

    /// <summary>
    /// Default read of the toggle from the app's settings service; false when unavailable.
    /// </summary>
    private static bool LiesAktivAusEinstellungen()
    {
        try
        {
            // A missing service container or settings service reads as off.
            return (App.Services?.GetService(typeof(ISettingsService)) as ISettingsService)
                ?.Get(AktivSchluessel, false) ?? false;
        }
        catch
        {
            // Any failure while reading the setting also hides the overlays.
            return false;
        }
    }

    /// <summary>Fresh live query of the toggle — never a cached value.</summary>
    public static bool IstAktiv => AktivAbfrage();

    /// <summary>True while the overlay layer is shown on the map.</summary>
    public bool IsVisible { get; private set; }

    /// <summary>Creates a render manager acting exclusively on the given map instance.</summary>
    public RoutingOverlayLayerManager(Map map)
    {
        _map = map;
    }

    /// <summary>
    /// Reads the first route of a gpx file; returns null when the file is missing, unreadable or holds no route.
    /// </summary>
    public static GpxRoute ReadRoute(string path)
    {
        try
        {
            if (!File.Exists(path))
                return null;
            using var stream = File.OpenRead(path);
            using var reader = new GpxReader(stream);
            // Reads object by object until the reader reports None; only the first route found is
            // returned, and later tracks or routes are ignored.
            while (true)
            {
                reader.Read();
                if (reader.ObjectType == GpxObjectType.None)
                    break;
                if (reader.ObjectType == GpxObjectType.Route && reader.Route != null)
                    return reader.Route;
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"RoutingOverlayLayerManager.ReadRoute failed: {ex}", "Error");
        }
        return null;
    }

    /// <summary>
    /// Wipes the render layer and rebuilds it from the visible overlays with the given colour and opacity.
    /// Uses the colour per overlay from <see cref="RoutingOverlay.ColorHex"/>, otherwise <paramref name="colorHex"/>.
    /// Nothing is drawn when <paramref name="active"/> or the toggle is off.
    /// </summary>
    /// <param name="overlays">The currently shown routes.</param>
    /// <param name="active">Whether the overlays are to be shown.</param>
    /// <param name="colorHex">
    /// Default colour as an #AARRGGBB hex code.
    /// </param>
    /// <param name="thickness">Line width in pixels.</param>
    /// <param name="opacity">Opacity 0..1, multiplied into the alpha channel.</param>
    public void Rebuild(
        IEnumerable<RoutingOverlay> overlays, bool active,
        string colorHex = DefaultColorHex,
        double thickness = DefaultThickness,
        double opacity = DefaultOpacity)
    {
        // The old layer is always removed first, so turning off or drawing nothing leaves no stale
        // layer.
        Remove();
        IsVisible = false;
        // Both the passed flag and the global toggle must be on.
        if (!active || !IstAktiv)
        {
            return;
        }

        var features = new List<IFeature>();
        var defaultColor = ParseHex(colorHex, opacity);
            foreach (var overlay in overlays.Where(o => o.IsVisible))
            {
            // The same opacity is applied to an overlay's own colour, so its alpha is scaled as
            // well.
            var overlayColor = overlay.ColorHex != null
                ? ParseHex(overlay.ColorHex, opacity)
                : defaultColor;
            foreach (var segment in overlay.Segments)
            {
                // A single point cannot form a line string.
                if (segment.Count < 2) continue;
                var feature = new GeometryFeature(new LineString(
                    segment.Select(p => SphericalMercator.FromLonLat(p.Longitude, p.Latitude))
                           .Select(p => new Coordinate(p.Item1, p.Item2)).ToArray()));
                feature["overlay"] = overlay.Name;
                feature.Styles.Add(new VectorStyle
                {
                    Line = new Pen(overlayColor, thickness),
                    Fill = null,
                    Outline = null
                });
                features.Add(feature);
            }
        }

        // No layer is added when nothing is drawable, and IsVisible stays false.
        if (features.Count == 0) return;
        _map.Layers.Add(
            new MemoryLayer { Name = LayerName, Features = features, Style = null });
        IsVisible = true;
    }

    /// <summary>Removes the routing overlay layer from the map.</summary>
    public void Hide()
    {
        Remove();
        IsVisible = false;
    }

    private void Remove()
    {
        // The list is materialised with ToList before removing, so the layer collection is not
        // changed while being enumerated.
        foreach (var layer in _map.Layers.Where(l => l.Name == LayerName).ToList())
            _map.Layers.Remove(layer);
    }

    /// <summary>Parses an #AARRGGBB / #RRGGBB hex code with opacity multiplied into the alpha channel (orange on errors).</summary>
    public static Color ParseHex(string hex, double opacity)
    {
        try
        {
            var h = hex.TrimStart('#');
            byte a = 255;
            byte r, g, b;
            // Eight digits carry alpha; any other length is read as RRGGBB, and too short a string
            // throws and falls back.
            if (h.Length == 8)
            {
                a = Convert.ToByte(h.Substring(0, 2), 16);
                r = Convert.ToByte(h.Substring(2, 2), 16);
                g = Convert.ToByte(h.Substring(4, 2), 16);
                b = Convert.ToByte(h.Substring(6, 2), 16);
            }
            else
            {
                r = Convert.ToByte(h.Substring(0, 2), 16);
                g = Convert.ToByte(h.Substring(2, 2), 16);
                b = Convert.ToByte(h.Substring(4, 2), 16);
            }
            // Alpha is scaled by opacity, e.g. alpha 255 at 0.4 gives 102; the clamp keeps
            // opacities outside 0..1 in byte range.
            return new Color(r, g, b, (int)Math.Clamp((double)a * opacity, 0, 255));
        }
        catch
        {
            // An unparsable code, including a null hex, gives orange at the requested opacity
            // instead of an exception.
            return new Color(255, 165, 0, (int)Math.Clamp(255 * opacity, 0, 255));
        }
    }
}
