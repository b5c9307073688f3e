/*
 * Draws the offline regions as outlines with labels on the map and maps later clicks back to a
 * region id. Rebuild first removes the old layer and clears `_displayed` and `IsActive`. In
 * offline mode it then loads the region bounds once from an embedded asset, builds an outline
 * feature and a label feature for each region, and records a `DisplayedRegion` for each. It
 * inserts one `MemoryLayer` directly above the leading tile layers. HitTest reads only what the
 * last Rebuild recorded: label boxes are checked first, then outlines within a few pixels.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Avalonia.Platform;
using Mapsui;
using Mapsui.Extensions;
using Mapsui.Layers;
using Mapsui.Nts;
using Mapsui.Nts.Extensions;
using Mapsui.Styles;
using Mapsui.Tiling.Layers;
using NetTopologySuite.Geometries;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Maps;
using DorsaTia.Core.OfflineMaps;

namespace DorsaTia.App.Services;

/// <summary>
/// Zeigt im Offline-Kartenmodus die Gebiete der Offline-Regionen als Umrisse mit Beschriftung in der Hauptkarte.
/// Die Umrisse werden aus einer eingebetteten Ressource (<see cref="AssetLoader"/>) geladen.
/// </summary>
public sealed class OfflineCoverageLayerManager
{
    /// <summary>Layer-Name der Umrisse.</summary>
    public const string LayerName = "OfflineCoverage";

    /// <summary>
    /// Read only once, by EnsureBounds; the parsed result is cached in `_bounds` for the lifetime
    /// of this instance.
    /// </summary>
    private const string BoundsAssetUri = "avares://DorsaTia.App/Assets/MapModeDefaults/OfflineMapBounds.json";

    private readonly Map _map;
    /// <summary>
    /// Null until the first offline Rebuild. After a failed load it holds an empty dictionary, so
    /// the asset is not read again.
    /// </summary>
    private IReadOnlyDictionary<string, OfflineCoverageBounds.RegionBounds>? _bounds;
    /// <summary>
    /// One entry per drawn region, in the order the bounds are enumerated; HitTest tests label
    /// boxes in this order and returns the first match.
    /// </summary>
    private readonly List<DisplayedRegion> _displayed = new();

    /// <summary>True, wenn Offline-Karten-Modus aktiv und Umrisse eingebunden sind.</summary>
    public bool IsActive { get; private set; }

    public OfflineCoverageLayerManager(Map map)
    {
        _map = map;
    }

    /// <summary>
    /// Baut die Umrisslinien aus <see cref="DisplayMapCatalog.Catalog"/> neu auf. Vorhandene
    /// Umrisse entfallen; im Online-Karten-Modus bleibt der Layer entfernt.
    /// </summary>
    /// <remarks>Die Beschriftung verwendet den Regionsnamen in der Sprache <paramref name="lang"/>.</remarks>
    public void Rebuild(bool isOffline, bool isNight, DisplayMapCatalog display, string? lang = null, string? downloadingId = null,
        Func<string, bool>? isFullyInstalled = null)
    {
        // Clearing before the offline check means that switching to online mode removes the
        // outlines and makes HitTest return null.
        RemoveLayer();
        _displayed.Clear();
        IsActive = false;
        if (!isOffline)
            return;

        var bounds = EnsureBounds();
        if (bounds.Count == 0)
            return;

        // TryAdd keeps the first catalog entry when an id occurs twice.
        var byId = new Dictionary<string, DisplayMapRegion>(StringComparer.Ordinal);
        foreach (var region in display.Catalog)
            byId.TryAdd(region.Id, region);
        var activeId = display.ActiveRegionId;

        // Farben fuer Tag- und Nachtmodus.
        var halo = isNight ? new Color(24, 24, 26, 220) : new Color(255, 255, 255, 224);
        var labelColor = isNight ? new Color(235, 235, 235) : new Color(30, 30, 30);
        var activeLabel = new Color(232, 130, 10);
        var features = new List<IFeature>(bounds.Count * 2);

        foreach (var (id, b) in bounds)
        {
            // Installationsstatus: bevorzugt ueber den Rueckruf, sonst aus dem Katalog.
            var fully = isFullyInstalled is not null ? isFullyInstalled(id) : display.IsInstalled(id);
            // A region counts as active only when it is fully installed and matches the active id,
            // so a partly installed active region is not marked active.
            var active = fully && string.Equals(activeId, id, StringComparison.Ordinal);
            var downloading = downloadingId is not null && string.Equals(downloadingId, id, StringComparison.Ordinal);
            var status = OfflineCoverageStatus.Resolve(fully, active, downloading);
            var installedFrame = OfflineCoverageStatus.IsInstalledFrame(status);
            // A downloading region is highlighted and drawn with a solid frame even if its status
            // is not actionable.
            var highlight = OfflineCoverageStatus.IsActionable(status) || downloading;
            var solidFrame = installedFrame || downloading;
            // ParseHex reads the first six hex digits after any leading '#'.
            var frame = ParseHex(OfflineCoverageStatus.FrameColorHex(status));
            var label = OfflineCoverageStatus.BuildLabel(
                byId.TryGetValue(id, out var region) ? OfflineRegionName.Resolve(region.Names, region.Name, lang) : OfflineRegionName.ForLocalId(id),
                status,
                key => Loc.Instance[key]);

            // Umrisslinien (EPSG:3857).
            var corners = b.CornersLonLat()
                .Select(c => Mapsui.Projections.SphericalMercator.FromLonLat(c.Lon, c.Lat))
                .Select(p => new Coordinate(p.x, p.y))
                .ToArray();
            var outline = new GeometryFeature(new LineString(corners));
            // Both the outline and the label carry the region id under the same key.
            outline["regionId"] = id;
            outline.Styles.Add(new VectorStyle
            {
                Line = new Pen(frame, solidFrame ? 2.5 : 2) { PenStyle = solidFrame ? PenStyle.Solid : PenStyle.Dash },
                Fill = null,
                Outline = null
            });
            features.Add(outline);

            // Beschriftung an der Nordwestecke (oben links).
            var (nwLon, nwLat) = b.NwLonLat();
            var (nwX, nwY) = Mapsui.Projections.SphericalMercator.FromLonLat(nwLon, nwLat);
            var text = new GeometryFeature(new Point(nwX, nwY));
            text["regionId"] = id;
            text.Styles.Add(new LabelStyle
            {
                Text = label,
                Font = new Font { Size = 11, Bold = highlight },
                ForeColor = highlight ? activeLabel : labelColor,
                BackColor = new Brush(halo),
                BorderColor = frame,
                BorderThickness = 1,
                CornerRounding = 3,
                HorizontalAlignment = LabelStyle.HorizontalAlignmentEnum.Left,
                VerticalAlignment = LabelStyle.VerticalAlignmentEnum.Top,
                Offset = new Offset(8, 8),
                CollisionDetection = false
            });
            features.Add(text);

            // The label anchor is kept in world coordinates so HitTest can project it into
            // whatever viewport is current at click time.
            _displayed.Add(new DisplayedRegion(id, nwX, nwY, label, b));
        }

        // The layer-level style is cleared so the features render only with their own styles.
        var layer = new MemoryLayer { Name = LayerName, Features = features, Style = null };
        InsertOverlayLayer(layer);
        IsActive = true;
    }

    /// <summary>
    /// Liefert die unter dem Bildschirmpunkt liegende Region (für Hit-Test / Doppelklick-Navigation)
    /// oder <c>null</c>.
    /// </summary>
    public string? HitTest(double screenX, double screenY, double lon, double lat)
    {
        // Before any offline Rebuild, or when no bounds could be loaded, no region can be hit.
        if (!IsActive || _displayed.Count == 0)
            return null;

        var viewport = _map.Navigator.Viewport;

        // 1) Treffer auf dem Beschriftungskasten an der Nordwestecke (oben links).
        foreach (var d in _displayed)
        {
            // The anchor is projected anew on each call, so the check follows pan and zoom.
            var nw = viewport.WorldToScreen(d.NwWorldX, d.NwWorldY);
            var boxLeft = nw.X + 4;
            var boxTop = nw.Y + 4;
            // The label box is approximated at 6.6 px per character plus 10 px of margin and is 20
            // px high. For a 10-character label the box spans nw.X+4 to nw.X+80 and nw.Y+4 to
            // nw.Y+24.
            var boxRight = boxLeft + 10 + d.LabelText.Length * 6.6; // ungefaehre Textbreite + Rand
            var boxBottom = boxTop + 20;
            if (screenX >= boxLeft && screenX <= boxRight && screenY >= boxTop && screenY <= boxBottom)
                return d.Id;
        }

        // 2) Umrisslinien in Pixelnaehe; bei mehreren Treffern entscheidet die Lage des Klickpunkts,
        //    sonst die naechste Linie.
        var candidates = new List<(string Id, double Distance, OfflineCoverageBounds.RegionBounds Bounds)>();
        foreach (var d in _displayed)
        {
            var distance = MinEdgeDistancePixels(viewport, d.Bounds, screenX, screenY);
            // An outline counts as clicked when the pointer is within 7 px of any of its drawn
            // segments.
            if (distance <= 7)
                candidates.Add((d.Id, distance, d.Bounds));
        }

        if (candidates.Count == 0)
            return null;
        if (candidates.Count == 1)
            return candidates[0].Id;

        // With several outlines nearby, the click's lon/lat decides among those candidates only.
        // If none of them contains the point, the nearest line wins.
        var hit = OfflineCoverageBounds.RegionAt(
            candidates.Select(c => new KeyValuePair<string, OfflineCoverageBounds.RegionBounds>(c.Id, c.Bounds)),
            lon,
            lat);
        return hit ?? candidates.OrderBy(c => c.Distance).First().Id;
    }

    /// <summary>
    /// Corners are projected to screen pixels and only consecutive corner pairs are measured. With
    /// fewer than two corners the loop does not run and double.MaxValue is returned, so such a
    /// region is never a candidate.
    /// </summary>
    private static double MinEdgeDistancePixels(Mapsui.Viewport viewport, OfflineCoverageBounds.RegionBounds b, double px, double py)
    {
        var corners = b.CornersLonLat()
            .Select(c => Mapsui.Projections.SphericalMercator.FromLonLat(c.Lon, c.Lat))
            .Select(w => viewport.WorldToScreen(w.x, w.y))
            .ToArray();

        var min = double.MaxValue;
        for (var i = 0; i < corners.Length - 1; i++)
        {
            var d = DistancePointToSegment(px, py, corners[i].X, corners[i].Y, corners[i + 1].X, corners[i + 1].Y);
            if (d < min)
                min = d;
        }
        return min;
    }

    /// <summary>
    /// Projects the point onto the segment and clamps the parameter to the segment's ends. A
    /// zero-length segment uses t = 0, which gives the distance to its single point. Example: point
    /// (5,5) and segment (0,0)-(10,0) give t = 0.5, closest point (5,0) and distance 5.
    /// </summary>
    private static double DistancePointToSegment(double px, double py, double ax, double ay, double bx, double by)
    {
        var vx = bx - ax;
        var vy = by - ay;
        var lenSq = vx * vx + vy * vy;
        var t = lenSq > 0 ? ((px - ax) * vx + (py - ay) * vy) / lenSq : 0;
        t = Math.Clamp(t, 0, 1);
        var cx = ax + t * vx;
        var cy = ay + t * vy;
        var dx = px - cx;
        var dy = py - cy;
        return Math.Sqrt(dx * dx + dy * dy);
    }

    /// <summary>
    /// Lazy loader. The first call reads and parses the asset, and every later call returns the
    /// cached dictionary.
    /// </summary>
    private IReadOnlyDictionary<string, OfflineCoverageBounds.RegionBounds> EnsureBounds()
    {
        if (_bounds is not null)
            return _bounds;
        try
        {
            using var stream = AssetLoader.Open(new Uri(BoundsAssetUri));
            using var reader = new StreamReader(stream);
            _bounds = OfflineCoverageBounds.Parse(reader.ReadToEnd());
        }
        catch (Exception ex)
        {
            // The error is only logged. The empty dictionary cached below makes Rebuild return
            // early with IsActive false.
            System.Diagnostics.Trace.WriteLine($"OfflineCoverageLayerManager: Bounds nicht ladbar: {ex.Message}", "Error");
            _bounds = new Dictionary<string, OfflineCoverageBounds.RegionBounds>();
        }
        return _bounds;
    }

    private void InsertOverlayLayer(ILayer layer)
    {
        // Direkt ueber den Kachel-Basislayern einfuegen, unter allen weiteren Layern.
        var insertIndex = 0;
        // Counts the tile layers at the start of the list and stops at the first layer of another
        // type. For layers [Tile, Tile, Memory] the index is 2.
        foreach (var existing in _map.Layers)
        {
            if (existing is not TileLayer)
                break;
            insertIndex++;
        }
        insertIndex = Math.Min(insertIndex, _map.Layers.Count);
        _map.Layers.Insert(insertIndex, layer);
    }

    private void RemoveLayer()
    {
        // The matches are copied with ToList before removal so the layer collection is not changed
        // while it is being enumerated. Every layer with this name is removed, not only the first.
        foreach (var existing in _map.Layers.Where(l => l.Name == LayerName).ToList())
            _map.Layers.Remove(existing);
    }

    private static Color ParseHex(string hex)
    {
        hex = hex.TrimStart('#');
        // Each pair of hex digits becomes one channel; "#1E1E1E" gives (30, 30, 30). Digits after
        // the sixth are ignored, so no alpha is read.
        var r = int.Parse(hex.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        var g = int.Parse(hex.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        var b = int.Parse(hex.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        return new Color(r, g, b);
    }

    /// <summary>Eine dargestellte Region mit ihren Weltkoordinaten (für Hit-Test).</summary>
    private sealed record DisplayedRegion(string Id, double NwWorldX, double NwWorldY, string LabelText, OfflineCoverageBounds.RegionBounds Bounds);
}
