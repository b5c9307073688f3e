/*
 * Loads pass points once from a bundled GPX asset and draws them as a map layer that is rebuilt on
 * every render. Each render buckets the filtered passes in and around the viewport by a 60-pixel
 * screen grid, drawing a pin for a lone pass and a cluster marker for a shared cell. Show
 * subscribes to viewport changes, which restart a debounce timer whose tick re-renders, while Hide
 * unsubscribes and removes the layer. Each render also records what it drew, so HitTest can
 * resolve taps against the same items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Threading;
using Mapsui;
using Mapsui.Extensions;
using Mapsui.Layers;
using Mapsui.Nts;
using Mapsui.Projections;
using Mapsui.Styles;
using NetTopologySuite.Geometries;
using DorsaTia.App.Helpers;
using DorsaTia.Core.Passes;

namespace DorsaTia.App.Services;

/// <summary>
/// Manages pass markers on the map: a marker layer that aggregates
/// passes into clusters at low zoom and shows individual pins up close.
/// Visibility is controlled by the caller.
/// </summary>
public sealed class PassLayerManager
{
    /// <summary>
    /// RemoveLayer matches layers by this name, so any layer with this name is replaced on each
    /// render.
    /// </summary>
    public const string LayerName = "Passes";

    private readonly Map _map;
    /// <summary>
    /// Restarted on every viewport change, so a burst of pans or zooms causes one Render about 120
    /// ms after the last change.
    /// </summary>
    private readonly DispatcherTimer _debounce;

    private readonly PassDataService _data = new();
    private PassFilter _filter = new();

    /// <summary>What is currently rendered, for hit-testing map taps.</summary>
    private readonly List<DisplayedItem> _displayed = new();

    /// <summary>Grid cell size in screen pixels for clustering.</summary>
    private const double CellSizePixels = 60;

    public PassLayerManager(Map map)
    {
        _map = map;
        _debounce = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(120) };
        _debounce.Tick += (_, _) =>
        {
            // Stopping first makes the tick fire once per burst instead of repeating every 120 ms.
            _debounce.Stop();
            Render();
        };
    }

    public bool IsVisible { get; private set; }

    public bool IsLoaded => _data.IsLoaded;

    public IReadOnlyList<Pass> Passes => _data.Passes;

    public IReadOnlyDictionary<string, PassCountry> Countries => _data.Countries;

    /// <summary>
    /// Scans every pass on each read.
    /// </summary>
    public int VisibleCount => _data.Passes.Count(p => _filter.Matches(p));

    public int TotalCount => _data.Passes.Count;

    /// <summary>
    /// How many passes a filter would show, and how many there are, without applying the filter
    /// (the filter dialog shows the count while the user edits).
    /// </summary>
    public (int Visible, int Total) CountFiltered(PassFilter filter) =>
        (_data.Passes.Count(p => filter.Matches(p)), _data.Passes.Count);

    /// <summary>Loads the embedded GPX once.</summary>
    public void EnsureLoaded()
    {
        // An exception while opening or loading is traced and swallowed, so callers continue with
        // whatever the data service holds.
        if (_data.IsLoaded)
            return;
        try
        {
            using var stream = Avalonia.Platform.AssetLoader.Open(
                new Uri("avares://DorsaTia.App/Assets/Passes/passes.gpx"));
            _data.Load(stream);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"PassLayerManager.EnsureLoaded failed: {ex}", "Error");
        }
    }

    public PassFilter Filter => _filter;

    public void SetFilter(PassFilter filter)
    {
        // While hidden, the new filter only takes effect at the next Show.
        _filter = filter;
        if (IsVisible)
            Render();
    }

    public void Show()
    {
        EnsureLoaded();
        // EnsureLoaded runs on every Show, but the visibility guard keeps the handler from being
        // subscribed twice.
        if (IsVisible)
            return;
        IsVisible = true;
        _map.Navigator.ViewportChanged += OnViewportChanged;
        Render();
    }

    public void Hide()
    {
        if (!IsVisible)
            return;
        IsVisible = false;
        _map.Navigator.ViewportChanged -= OnViewportChanged;
        // Stopping the timer drops a render still pending; clearing the items makes HitTest return
        // null.
        _debounce.Stop();
        RemoveLayer();
        _displayed.Clear();
    }

    private void OnViewportChanged(object? sender, EventArgs e)
    {
        // If this call returns false, the timer is left untouched.
        if (!DorsaTia.App.Helpers.AufDemUiFaden.Sicher(() => OnViewportChanged(sender, e)))
            return;
        // Stop then Start restarts the full interval rather than keeping the earlier deadline.
        _debounce.Stop();
        _debounce.Start();
    }

    public void Render()
    {
        if (!IsVisible)
            return;
        try
        {
            var viewport = _map.Navigator.Viewport;
            // A zero-sized viewport leaves the previous layer as it is.
            if (viewport.Width <= 0 || viewport.Height <= 0)
                return;

            var extent = viewport.ToExtent();
            // A 15% margin per side keeps markers just off-screen, so they don't pop in at the
            // edges; an extent from 0 to 1000 gives a range from -150 to 1150.
            double padX = (extent.MaxX - extent.MinX) * 0.15;
            double padY = (extent.MaxY - extent.MinY) * 0.15;
            double minX = extent.MinX - padX;
            double maxX = extent.MaxX + padX;
            double minY = extent.MinY - padY;
            double maxY = extent.MaxY + padY;

            var buckets = new Dictionary<(int X, int Y), List<(double X, double Y, Pass Pass)>>();
            foreach (var pass in _data.Passes)
            {
                if (!_filter.Matches(pass))
                    continue;
                var (mx, my) = SphericalMercator.FromLonLat(pass.Longitude, pass.Latitude);
                if (mx < minX || mx > maxX || my < minY || my > maxY)
                    continue;
                var s = viewport.WorldToScreen(mx, my);
                // Floor puts the negative screen coordinates of the margin into their own cells; a
                // screen X of -10 gives cell -1, where a plain cast would give 0 and merge it with
                // the first visible column.
                int cx = (int)Math.Floor(s.X / CellSizePixels);
                int cy = (int)Math.Floor(s.Y / CellSizePixels);
                var cell = (cx, cy);
                if (!buckets.TryGetValue(cell, out var list))
                    buckets[cell] = list = [];
                list.Add((mx, my, pass));
            }

            // _displayed is rebuilt in step with the features so HitTest sees exactly what is
            // drawn.
            _displayed.Clear();
            var features = new List<IFeature>();
            foreach (var bucket in buckets.Values)
            {
                if (bucket.Count == 1)
                {
                    var (mx, my, pass) = bucket[0];
                    _displayed.Add(new DisplayedItem(mx, my, HitRadius: 16, Single: pass, Cluster: null));
                    var feature = new GeometryFeature(new Point(mx, my));
                    // The offset of 12 lifts the pin above its anchor and matches the 12-pixel
                    // shift in HitTest.
                    feature.Styles.Add(new ImageStyle
                    {
                        Image = PassMarkerRenderer.GetPin(pass.CountryColor),
                        SymbolScale = 1.0,
                        Offset = new Offset(0, 12)
                    });
                    features.Add(feature);
                }
                else
                {
                    // Cluster, centred on the mean position, coloured by its
                    // dominant country.
                    double sx = 0, sy = 0;
                    // This bounding box of the members goes into the ClusterHit returned to tap
                    // handlers.
                    double cMinX = double.MaxValue, cMaxX = double.MinValue, cMinY = double.MaxValue, cMaxY = double.MinValue;
                    var countryCounts = new Dictionary<string, int>();
                    var dominant = bucket[0].Pass.Country;
                    string fill = bucket[0].Pass.CountryColor;
                    int best = 0;
                    foreach (var (mx, my, pass) in bucket)
                    {
                        sx += mx;
                        sy += my;
                        if (mx < cMinX) cMinX = mx;
                        if (mx > cMaxX) cMaxX = mx;
                        if (my < cMinY) cMinY = my;
                        if (my > cMaxY) cMaxY = my;
                        countryCounts.TryGetValue(pass.Country, out int c);
                        countryCounts[pass.Country] = ++c;
                        // Because the comparison is strict, a tie goes to the country that reached
                        // the count first; the sequence A, B, B, A ends with B.
                        if (c > best)
                        {
                            best = c;
                            dominant = pass.Country;
                            fill = pass.CountryColor;
                        }
                    }
                    double cx = sx / bucket.Count, cy = sy / bucket.Count;
                    // The country table's colour wins, and the pass's own colour is the fallback
                    // for countries missing from it.
                    string domFill = _data.Countries.TryGetValue(dominant, out var dc) ? dc.Color : fill;
                    var hit = new ClusterHit(cMinX, cMinY, cMaxX, cMaxY, cx, cy);
                    // The marker size grows with the member count through ClusterScale; a scale of
                    // 1.5 gives 54 pixels.
                    double diameter = PassMarkerRenderer.ClusterScale(bucket.Count) * 32 + 6;
                    _displayed.Add(new DisplayedItem(cx, cy, HitRadius: diameter, Single: null, Cluster: hit));
                    var feature = new GeometryFeature(new Point(cx, cy));
                    feature.Styles.Add(new ImageStyle
                    {
                        Image = PassMarkerRenderer.GetCluster(domFill, bucket.Count),
                        SymbolScale = 1.0,
                        Offset = new Offset(0, 0)
                    });
                    features.Add(feature);
                }
            }

            // The old layer is removed before adding the new one, so only one pass layer exists.
            // Style is null so only the per-feature styles draw.
            RemoveLayer();
            _map.Layers.Add(new MemoryLayer
            {
                Name = LayerName,
                Features = features,
                Style = null,
            });
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"PassLayerManager.Render failed: {ex}", "Error");
        }
    }

    /// <summary>
    /// Hit-tests a tap (screen coords). Returns the topmost hit: a
    /// <see cref="PassHit"/> for a single pass, a <see cref="ClusterHit"/> for a
    /// cluster, or null.
    /// </summary>
    public object? HitTest(double screenX, double screenY)
    {
        // Before the first render, or after Hide, there is nothing to hit.
        if (!IsVisible || _displayed.Count == 0)
            return null;
        var viewport = _map.Navigator.Viewport;
        object? best = null;
        double bestDist = double.MaxValue;
        foreach (var item in _displayed)
        {
            // Positions are projected with the current viewport, so taps between a pan and the
            // debounced render still line up with the drawn markers.
            var s = viewport.WorldToScreen(item.WorldX, item.WorldY);
            // Pins are drawn above their anchor, so shift the hit
            // circle up when it is a pin.
            double cy = item.Single != null ? s.Y - 12 : s.Y;
            double dx = screenX - s.X;
            double dy = screenY - cy;
            double d = Math.Sqrt(dx * dx + dy * dy);
            // The nearest item inside its radius wins, and on equal distance the earlier item is
            // kept.
            if (d <= item.HitRadius && d < bestDist)
            {
                bestDist = d;
                best = item.Single != null ? new PassHit(item.Single) : item.Cluster;
            }
        }
        return best;
    }

    private void RemoveLayer()
    {
        // ToList takes a copy so removing layers does not change the collection being enumerated.
        foreach (var layer in _map.Layers.Where(l => l.Name == LayerName).ToList())
            _map.Layers.Remove(layer);
    }

    public sealed record PassHit(Pass Pass);

    public sealed record ClusterHit(
        double MinX, double MinY, double MaxX, double MaxY, double CenterX, double CenterY);

    /// <summary>
    /// Exactly one of Single and Cluster is set: Single for a pin, Cluster for a cluster marker.
    /// </summary>
    private sealed record DisplayedItem(
        double WorldX, double WorldY, double HitRadius, Pass? Single, ClusterHit? Cluster);
}
