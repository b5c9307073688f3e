/*
 * Shows traffic incidents for the visible map area as orange triangles in their own layer while
 * open, and finds the incident nearest a screen position. Open subscribes to viewport changes and
 * starts a load, and each later view change starts another. A load clears the layer, stops below
 * zoom 9 or without an API key, and otherwise queries the Azure Maps traffic API for the view's
 * lon/lat bounds. A generation counter shared by the loads and Close lets only the newest load
 * place results, and none after Close. That check runs after the request and again on the UI
 * thread. The incident list backs the hit test and is rebuilt together with the layer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Threading;
using DorsaTia.Api.AzureMaps;
using DorsaTia.Core.Services;
using Mapsui;
using Mapsui.Extensions;
using Mapsui.Layers;
using Mapsui.Projections;
using Mapsui.Styles;

namespace DorsaTia.App.Services;

/// <summary>
/// Shows the traffic incidents of the visible map section (Azure Maps traffic API) as points on
/// the map while open, reloading them on every view change.
/// </summary>
public sealed class TrafficIncidentManager
{
    /// <summary>Name of the traffic incident layer.</summary>
    public const string LayerName = "TrafficIncidents";

    /// <summary>Below this zoom level no incidents are shown (too much detail).</summary>
    private const int MinZoomLevel = 9;

    private readonly Map _map;
    /// <summary>
    /// Each incident with its position in spherical Mercator world coordinates. Show fills it and
    /// Cleanup clears it, and the hit test projects these positions to the screen.
    /// </summary>
    private readonly List<(Poi Poi, MPoint World)> _incidents = new();
    /// <summary>
    /// Raised by every load start and by Close. A load keeps its own copy and drops its result once
    /// the two differ.
    /// </summary>
    private int _generation;

    public bool IsOpen { get; private set; }

    public TrafficIncidentManager(Map map)
    {
        _map = map;
    }

    /// <summary>Opens the manager; a second call while open does nothing.</summary>
    public void Open()
    {
        if (IsOpen) return;
        _map.Navigator.ViewportChanged += OnViewportChanged;
        IsOpen = true;
        // The load runs without being awaited, and its errors are caught and traced inside
        // LoadAsync.
        _ = LoadAsync();
    }

    /// <summary>Closes the manager and removes the incidents from the map.</summary>
    public void Close()
    {
        if (!IsOpen) return;
        _map.Navigator.ViewportChanged -= OnViewportChanged;
        IsOpen = false;
        // Makes any load still waiting for the API drop its result, so it cannot add the layer
        // back after closing.
        _generation++;
        Cleanup();
    }

    /// <summary>The incident nearest to the screen position within <paramref name="tolerancePixels"/>, else null.</summary>
    public Poi? HitTest(double screenX, double screenY, double tolerancePixels)
    {
        if (!IsOpen || _incidents.Count == 0) return null;
        var viewport = _map.Navigator.Viewport;
        Poi? best = null;
        // Starting at the tolerance means only incidents within that pixel radius count. Because
        // the test is "<=", an equal distance lets the later incident win.
        double bestDistance = tolerancePixels;
        foreach (var (poi, world) in _incidents)
        {
            var screen = viewport.WorldToScreen(world);
            double distance = Math.Sqrt(Math.Pow(screen.X - screenX, 2) + Math.Pow(screen.Y - screenY, 2));
            if (distance <= bestDistance)
            {
                bestDistance = distance;
                best = poi;
            }
        }
        return best;
    }

    private void OnViewportChanged(object? sender, EventArgs e) => _ = LoadAsync();

    private async Task LoadAsync()
    {
        int generation = ++_generation;
        try
        {
            // Old incidents are cleared before the zoom check, so zooming out leaves the map empty of incidents.
            Cleanup();
            var viewport = _map.Navigator.Viewport;
            if (viewport.Resolution <= 0) return;
            // 156543.03392804097 is the Web Mercator resolution in metres per pixel at zoom 0 for
            // 256-pixel tiles, so log2 of the ratio gives the zoom, truncated by the cast.
            // Example: 300 m per pixel gives a ratio of about 521.8 and zoom 9, while 320 m gives
            // about 489 and zoom 8, so nothing is loaded.
            int zoom = (int)Math.Log2(156543.03392804097 / viewport.Resolution);
            if (zoom < MinZoomLevel) return;

            var key = (App.Services?.GetService(typeof(ISettingsService)) as ISettingsService)?.Get<string>("AzureMapsApiKey", null);
            if (string.IsNullOrWhiteSpace(key)) return;

            var extent = viewport.ToExtent();
            var southwest = SphericalMercator.ToLonLat(extent.Left, extent.Bottom);
            var northeast = SphericalMercator.ToLonLat(extent.Right, extent.Top);
            var response = await TrafficApi.GetTrafficIncidentsAsync(
                new Position { X = southwest.lon, Y = southwest.lat },
                new Position { X = northeast.lon, Y = northeast.lat },
                zoom, CultureInfo.CurrentUICulture.TwoLetterISOLanguageName, key);
            // A newer load or Close may have happened during the request, and its result would
            // then be out of date.
            if (generation != _generation || !IsOpen) return;

            var pois = response?.Model?.Poi?.Where(p => p.Location != null && p.Description != null).ToList();
            if (pois == null || pois.Count == 0) return;
            // The layer is changed on the UI thread. The generation is checked again there because
            // another load or Close can come in before the posted action runs.
            Dispatcher.UIThread.Post(() =>
            {
                if (generation != _generation || !IsOpen) return;
                Show(pois);
            });
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"TrafficIncidentManager.LoadAsync failed: {ex}", "Error");
        }
    }

    private void Show(List<Poi> pois)
    {
        Cleanup();
        var features = new List<IFeature>();
        foreach (var poi in pois)
        {
            // Location is non-null here because the query above kept only incidents that have both
            // a location and a description.
            var (x, y) = SphericalMercator.FromLonLat(poi.Location!.X, poi.Location.Y);
            var world = new MPoint(x, y);
            _incidents.Add((poi, world));
            var feature = new PointFeature(world);
            feature["incident"] = poi.Id;
            feature.Styles.Add(new SymbolStyle
            {
                SymbolType = SymbolType.Triangle,
                SymbolScale = 0.6,
                Fill = new Brush(Color.Orange),
                Outline = new Pen(Color.Black, 1)
            });
            features.Add(feature);
        }
        // The layer style is null, so only the triangle style attached to each feature is drawn.
        _map.Layers.Add(new MemoryLayer { Name = LayerName, Features = features, Style = null });
        _map.RefreshGraphics();
    }

    private void Cleanup()
    {
        _incidents.Clear();
        // The matching layers are copied to a list first because the layer collection changes
        // while they are removed. Every layer with this name is removed, not just one.
        foreach (var layer in _map.Layers.Where(l => l.Name == LayerName).ToList())
            _map.Layers.Remove(layer);
    }
}
