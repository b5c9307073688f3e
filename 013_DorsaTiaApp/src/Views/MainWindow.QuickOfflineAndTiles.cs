/*
 * Keeps the compact offline-map switch above the map in step with the visible map area, and builds
 * online tile layers and colour-coded track segments for Mapsui. Each viewport change restarts a
 * 300 ms timer. When the timer fires, the region list is rebuilt from bounds that are read once
 * from an asset, and each region must intersect the view and be fully installed. The profile map
 * fallback is then re-checked. While the list and selection are being rewritten,
 * _quickOfflineSyncing is set so the selection handler ignores those programmatic changes.
 * Clicking the toggle activates the selected region, or deactivates it if it is already active,
 * and then syncs again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform;
using Avalonia.Threading;
using Mapsui;
using Mapsui.Layers;
using Mapsui.Tiling.Layers;
using BruTile;
using BruTile.Predefined;
using BruTile.Cache;
using BruTile.Web;
using Mapsui.Nts;
using Mapsui.Projections;
using Mapsui.Styles;
using Mapsui.Widgets.ScaleBar;
using Microsoft.Extensions.DependencyInjection;
using NetTopologySuite.Geometries;
using System.Linq;
using System.Threading.Tasks;
using DorsaTia.App.Maps;
using DorsaTia.App.Localization;
using DorsaTia.App.Helpers;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Mapper;
using DorsaTia.Core.Maps;
using DorsaTia.Core.OfflineMaps;
using DorsaTia.Core.Services;
using DorsaTia.Valhalla;

namespace DorsaTia.App.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// Returns three states: null when the view model or map is missing or an exception occurs,
    /// false when no DisplayMapCatalog is registered, and otherwise the verdict of
    /// ProfilKartenErsatz.HatOfflineKarte. As a side effect, it may activate a fully installed
    /// region that overlaps the visible area.
    /// </summary>
    private bool? OfflineKarteDecktAusschnitt()
    {
        try
        {
            if (_vm == null || MapControl?.Map == null) return null;
            var display = App.Services?.GetService<DisplayMapCatalog>();
            var routing = App.Services?.GetService<ValhallaTileCatalog>();
            // A missing routing catalog is not an early exit; it is passed on to
            // IsRegionFullyInstalled as null.
            if (display == null) return false;

            // The first four values are the visible bounding box; lon/lat is the point used below
            // to find regions that contain it.
            var (minLon, minLat, maxLon, maxLat, lon, lat, _) = SichtbarerAusschnitt();
            var bounds = EnsureQuickToggleBounds();
            var inView = bounds
                .Where(kv => kv.Value.Intersects(minLon, minLat, maxLon, maxLat)
                    && IsRegionFullyInstalled(kv.Key, routing, display))
                .ToList();
            var regionIds = inView.Select(kv => kv.Key).ToList();
            // A subset of the in-view regions: those whose bounds contain the point as well as
            // intersect the view.
            var containingId = inView.Where(kv => kv.Value.Contains(lon, lat)).Select(kv => kv.Key).ToList();
            // A null pick means nothing is activated and only the coverage answer is returned.
            string? pick = ProfilKartenErsatz.RegionZumAktivieren(regionIds, containingId, display.ActiveRegionId);
            if (pick != null)
            {
                _vm.AktiviereOfflineRegionFuerKarte(pick);
            }

            // Only whether a world PMTiles path exists is passed on, not the path itself.
            return ProfilKartenErsatz.HatOfflineKarte(
                display.WorldPmtilesPath() != null, regionIds);
        }
        catch (Exception ex)
        {
            // Failures are logged and reported as null (undetermined) instead of false.
            System.Diagnostics.Trace.WriteLine("OfflineKarteDecktAusschnitt: " + ex.Message);
            return null;
        }
    }

    // Einheit gewechselt → Einträge der Reichweiten-Menüs beider Karten in der neuen
    // Einheit beschriften.
    private void WendeEinheitAnImUiThread()
    {
        // Queues the update on the UI thread, because it changes menu headers and the map; it may
        // be called from any thread.
        Dispatcher.UIThread.Post(WendeEinheitAn);
    }

    private void WendeEinheitAn()
    {
        var meilen = Einheiten.Meilen;
        var einheit = Loc.Instance[meilen ? "Rt_Text_Miles" : "Text_Kilometres"];
        // Both range menus are relabelled; a menu that is null contributes no items.
        foreach (var menu in new[] { RangeMarkerMenu, RangeMarkerMenuRouting })
        {
            foreach (var eintrag in menu?.Items.OfType<MenuItem>() ?? Enumerable.Empty<MenuItem>())
            {
                // Only items whose Tag parses as an integer kilometre value are relabelled. The
                // value is shown with no decimals, so a converted 31.07 appears as "31" followed
                // by the unit text.
                if (int.TryParse(eintrag.Tag?.ToString(), out var km))
                    eintrag.Header = $"{Einheiten.DistanzWert(km, meilen):0} {einheit}";
            }
        }
        // Maßstab in der neuen Einheit zeichnen und die Karte neu darstellen.
        if (_massstab != null)
        {
            // Reads Einheiten.Meilen again, not the local copy, to pick the scale bar converter.
            _massstab.UnitConverter = Einheiten.Meilen
                ? ImperialUnitConverter.Instance
                : MetricUnitConverter.Instance;
            MapControl?.Refresh(ChangeType.Continuous);
        }
        // After the map, the view model and every open view are notified so they can redraw in the
        // new unit.
        _vm?.MeldeEinheitGeaendert();
        OffeneAnsichtenAuffrischen.Alle();
    }

    // Kompakt-Overlay (Offline): Bounds je Region einmal aus den Assets laden.
    private IReadOnlyDictionary<string, OfflineCoverageBounds.RegionBounds> EnsureQuickToggleBounds()
    {
        // Cached after the first call. After a failed load the empty dictionary is cached, so the
        // asset is not retried and no region matches.
        if (_quickToggleBounds != null) return _quickToggleBounds;
        try
        {
            using var stream = AssetLoader.Open(new Uri("avares://DorsaTia.App/Assets/MapModeDefaults/OfflineMapBounds.json"));
            using var reader = new StreamReader(stream);
            _quickToggleBounds = OfflineCoverageBounds.Parse(reader.ReadToEnd());
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("QuickOfflineToggle: Bounds nicht ladbar: " + ex.Message);
            _quickToggleBounds = new Dictionary<string, OfflineCoverageBounds.RegionBounds>();
        }
        // Both branches above assign the field, hence the null-forgiving operator.
        return _quickToggleBounds!;
    }

    // Ausschnitt wechselt (Zoom/Pan) -> debounced die Kompakt-Auswahl aktualisieren.
    private void OnQuickOfflineViewportChanged(object? sender, ViewportChangedEventArgs e)
    {
        // Sicher receives a callback that re-invokes this handler with the same arguments; when it
        // returns false, this call stops here.
        if (!AufDemUiFaden.Sicher(() => OnQuickOfflineViewportChanged(sender, e)))
            return;
        // The timer is created once and reused for every viewport change.
        _quickOfflineDebounce ??= new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(300) };
        // Removing before adding keeps exactly one Tick handler, however often this runs; removing
        // a handler that isn't attached does nothing.
        _quickOfflineDebounce.Tick -= QuickOfflineDebounceTick;
        _quickOfflineDebounce.Tick += QuickOfflineDebounceTick;
        // Restarting the interval means the tick only fires after 300 ms with no further change.
        // For example, changes at 0, 100 and 250 ms give one tick at 550 ms.
        _quickOfflineDebounce.Stop();
        _quickOfflineDebounce.Start();
    }

    private void QuickOfflineDebounceTick(object? _sender, EventArgs _e)
    {
        // Stopped first so the tick acts once per burst of viewport changes.
        _quickOfflineDebounce?.Stop();
        UpdateQuickOfflineToggle();
        // The toggle is refreshed before the profile-map fallback is checked.
        _vm?.PruefeProfilKartenFallback();
    }

    // Kompaktschalter (über der Karte) synchron zur aktiven Karte / Kartenart halten.
    private void UpdateQuickOfflineToggle()
    {
        if (_vm == null) return;
        var map = _vm.Map;
        var mode = map.SelectedMode;
        // Offline only when a mode is selected and that mode is an offline one.
        bool offline = mode != null && OfflineMapStyle.IsOffline(mode.Mode);
        var display = App.Services?.GetService<DisplayMapCatalog>();
        var routing = App.Services?.GetService<ValhallaTileCatalog>();

        // Set before the list and selection are touched; the finally block clears it on every
        // exit, including the early return.
        _quickOfflineSyncing = true;
        try
        {
            // Not offline, or no catalog: the switch and combo are hidden and the list and
            // selection are emptied.
            if (!offline || display == null)
            {
                map.IsQuickOfflineToggleVisible = false;
                map.IsQuickOfflineComboVisible = false;
                map.SelectedQuickOfflineRegion = null;
                map.QuickOfflineRegions.Clear();
                return;
            }

            var (minLon, minLat, maxLon, maxLat, lon, lat, _) = SichtbarerAusschnitt();
            // Candidates must overlap the view and pass the full-install check supplied as the
            // predicate.
            var ueberlapptIds = OfflineQuickToggle.RegionsForView(
                EnsureQuickToggleBounds(), minLon, minLat, maxLon, maxLat, lon, lat,
                id => IsRegionFullyInstalled(id, routing, display));

            var active = display.ActiveRegionId;
            var selId = OfflineQuickToggle.ResolveSelection(ueberlapptIds, active, map.SelectedQuickOfflineRegion?.Id);
            var offlineMaps = OfflineMapsForCoverage();

            // The display name comes from the offline maps catalog if it knows the id, otherwise
            // from OfflineRegionName. Names are sorted case-insensitively in the current culture.
            var neueItems = ueberlapptIds
                .Select(id => new OfflineQuickRegion(id, offlineMaps?.FindById(id)?.Name ?? OfflineRegionName.ForLocalId(id)))
                .OrderBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
            // The bound collection is rebuilt only when the ordered id sequence differs (ordinal
            // comparison); a change of name alone does not trigger a rebuild.
            if (!neueItems.Select(x => x.Id).SequenceEqual(map.QuickOfflineRegions.Select(r => r.Id), StringComparer.Ordinal))
            {
                map.QuickOfflineRegions.Clear();
                foreach (var row in neueItems)
                    map.QuickOfflineRegions.Add(row);
            }
            // Selection is looked up by id; if selId is null or not in the list, the selection
            // becomes null.
            map.SelectedQuickOfflineRegion = map.QuickOfflineRegions.FirstOrDefault(r => r.Id == selId);

            // Nur die aktive Region als eingeschaltet anzeigen. Ist die Auswahl nicht aktiv,
            // bietet der Klick das Aktivieren an.
            var toggleOn = selId != null && string.Equals(active, selId, StringComparison.Ordinal);
            // The label and tooltip keys depend on whether the selected region is the active one.
            var loc = Loc.Instance;
            map.QuickOfflineToggleText = loc[OfflineQuickToggle.ToggleLabelKey(toggleOn)];
            map.QuickOfflineToggleTip = loc[OfflineQuickToggle.ToggleTipKey(toggleOn)];
            // One matching region shows the toggle without the combo; two or more show both; none
            // hides both.
            map.IsQuickOfflineComboVisible = ueberlapptIds.Count > 1;
            map.IsQuickOfflineToggleVisible = ueberlapptIds.Count > 0;
        }
        finally
        {
            _quickOfflineSyncing = false;
        }
    }

/// <summary>
/// Handles a selection made by the user: it only relabels the toggle and does not activate
/// anything. It does nothing while UpdateQuickOfflineToggle is rewriting the list.
/// </summary>
private void OnQuickOfflineSelectionChanged()
    {
        if (_quickOfflineSyncing || _vm == null) return;
        var display = App.Services?.GetService<DisplayMapCatalog>();
        var selected = _vm.Map.SelectedQuickOfflineRegion?.Id;
        // Without a catalog, the active id is null, so the toggle shows as off.
        var on = selected != null && string.Equals(display?.ActiveRegionId, selected, StringComparison.Ordinal);
        var loc = Loc.Instance;
        _vm.Map.QuickOfflineToggleText = loc[OfflineQuickToggle.ToggleLabelKey(on)];
        _vm.Map.QuickOfflineToggleTip = loc[OfflineQuickToggle.ToggleTipKey(on)];
    }

    // Toggle: Auswahl aktivieren (ohne Einstellungsfenster) oder — falls diese Region schon aktiv ist — ausschalten.
private void OnQuickOfflineToggleClick(object? sender, RoutedEventArgs e)
    {
        var selected = _vm?.Map.SelectedQuickOfflineRegion?.Id;
        // No selection means the click does nothing.
        if (string.IsNullOrEmpty(selected)) return;
        var display = App.Services?.GetService<DisplayMapCatalog>();
        var offline = OfflineMapsForCoverage();
        // Both the display catalog and the offline maps service are needed to switch.
        if (display == null || offline == null) return;

        // Uses the same ordinal comparison as UpdateQuickOfflineToggle, so the action matches the
        // label shown.
        if (string.Equals(display.ActiveRegionId, selected, StringComparison.Ordinal))
            offline.Deactivate();
        else
            offline.Activate(selected);

        // Re-syncs the label, list and visibility with the new active region.
        UpdateQuickOfflineToggle();
    }

    // Aufräumen veralteter Tile-Caches — nicht blockierend (Ordner ggf. viele Dateien).
    private static void CleanupObsoleteOfflineTileCaches(string tileCacheRoot)
    {
        // Runs in the background without being awaited; every exception is swallowed, so a failure
        // here never reaches the caller.
        _ = Task.Run(() =>
        {
            try
            {
                if (!Directory.Exists(tileCacheRoot)) return;
                foreach (var dir in Directory.GetDirectories(tileCacheRoot))
                {
                    // Only folders that OfflineMapStyle classifies as obsolete by name are
                    // deleted.
                    if (!OfflineMapStyle.IsObsoleteCacheFolder(Path.GetFileName(dir))) continue;
                    // A folder that can't be deleted is skipped and the loop goes on to the rest.
                    try { Directory.Delete(dir, recursive: true); } catch { /* in Benutzung */ }
                }
            }
            catch { }
        });
    }

    // OSM-Proxy-URLs übernimmt OsmProxyTileLayer, alle übrigen laufen über CreateTileLayer.
    private static TileLayer CreateOnlineTileLayer(string urlTemplate, string cacheFolder, string name,
        double opacity = 1, string? userAgent = null, bool plattencache = true)
    {
        // The proxy branch uses only name and opacity; cacheFolder, userAgent and plattencache
        // apply to the HTTP branch alone.
        return OsmProxyTileLayer.IsOsmProxyUrl(urlTemplate)
            ? OsmProxyTileLayer.Create(name, opacity)
            : CreateTileLayer(urlTemplate, cacheFolder, name, opacity, userAgent: userAgent, plattencache: plattencache);
    }

    // Hintergrund einer Kartenart für Mapsui — Offline-Karten grau, sonst die Farbe aus den
    // Einstellungen der Kartenart, Weiß wenn keine gültige Farbe vorliegt.
    internal static Color KartenHintergrund(MapModeDescriptor mode)
    {
        // A null mode also gets the grey "#FF808080" (opaque, 128 per channel); other modes use
        // their configured colour string.
        var hex = mode == null || OfflineMapStyle.IsOffline(mode.Mode) ? "#FF808080" : mode.Settings?.BackgroundColor;
        // A missing or unparseable colour falls back to white.
        if (string.IsNullOrWhiteSpace(hex) || !Avalonia.Media.Color.TryParse(hex, out var farbe))
            return Color.White;
        // Copies the Avalonia channels into a Mapsui Color, alpha included.
        return new Color(farbe.R, farbe.G, farbe.B, farbe.A);
    }

    // Web-Kacheln mit optionalem maxZoom, optionalem User-Agent und optionalem Plattencache.
    private static TileLayer CreateTileLayer(string urlTemplate, string cacheFolder, string name,
        double opacity, int? maxZoomLevel = null, string? userAgent = null, bool plattencache = true)
    {
        // The folder is at ApplicationData/DorsaTia-Mac/TileCache/<cacheFolder> and is created
        // even when the disk cache is off.
        var cacheDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "DorsaTia-Mac", "TileCache", cacheFolder);
        Directory.CreateDirectory(cacheDir);

        // With maxZoomLevel the schema has levels 0 to that value; otherwise the default
        // GlobalSphericalMercator levels apply.
        var schema = maxZoomLevel.HasValue
            ? new GlobalSphericalMercator(YAxis.OSM, 0, maxZoomLevel.Value, null)
            : new GlobalSphericalMercator();

        var agent = MapTileUserAgent.Effective(userAgent);
        // Tiles are stored as files with a png extension; with plattencache false, every tile is
        // fetched over HTTP.
        IPersistentCache<byte[]>? cache = plattencache ? new FileCache(cacheDir, "png") : null;
        // When no effective agent exists, requests are left unchanged; otherwise the header is
        // added without validation.
        Action<HttpRequestMessage>? konfiguriere = agent == null
            ? null
            : r => r.Headers.TryAddWithoutValidation("User-Agent", agent);

        // Templates that QuadKeyUrlBuilder recognises go through it; all others are used by
        // HttpTileSource directly.
        var tileSource = QuadKeyUrlBuilder.Uses(urlTemplate)
            ? new HttpTileSource(schema, new QuadKeyUrlBuilder(urlTemplate), name, cache, null, konfiguriere)
            : new HttpTileSource(schema, urlTemplate, null, null, name, cache, null, konfiguriere);

        // 200 and 300 are the minimum and maximum counts of tiles the layer keeps in its memory
        // cache.
        return new TileLayer(tileSource, 200, 300)
        {
            Name = name,
            Opacity = opacity
        };
    }

    /// <summary>
    /// Adds one MemoryLayer per visible segment, coloured by the class index from either speed or
    /// elevation mapping.
    /// </summary>
    private void ZeichneEingefaerbtenTrack(Map map, RouteItemViewModel item)
    {
        if (_vm == null || item.SourceTrack == null) return;

        var track = _vm.TrackPunkteVon(item);
        bool speedMapping = _vm.IsSpeedMappingActive;
        // Elevation mapping receives the absolute-mode flag and a list copy of the current
        // elevation deltas.
        var segmente = speedMapping
            ? SpeedMappingCalculator.Abschnitte(track)
            : ElevationMappingCalculator.Abschnitte(track, _vm.IsAbsoluteElevationMappingEnabled, _vm.ElevationDeltas.ToList());
        if (segmente.Count == 0) return;

        // Lines are drawn one unit thicker than the normal stroke; opacity is a percentage scaled
        // to 0–1, so 80 becomes 0.8.
        double lineThickness = _vm.StrokeThickness + 1.0;
        float opacity = (float)(_vm.StrokeOpacity / 100.0);

        for (int i = 0; i < segmente.Count; i++)
        {
            var abschnitt = segmente[i];
            // A segment with fewer than two points can't form a line, so it is skipped.
            if (abschnitt.Punkte.Count < 2) continue;

            var mappingFarbe = speedMapping
                ? SpeedToColorMapping.GetColorFromRangeIndex(abschnitt.KlassenIndex)
                : ElevationToColorMapping.GetColorFromRangeIndex(abschnitt.KlassenIndex);
            // Classes marked invisible are left out, which leaves gaps in the drawn track.
            if (!mappingFarbe.IstSichtbar) continue;

            // Longitude/latitude is projected to spherical Mercator to match the map's
            // coordinates.
            var feature = new GeometryFeature(new LineString(
                abschnitt.Punkte.Select(p => SphericalMercator.FromLonLat(p.Longitude, p.Latitude))
                               .Select(p => new Coordinate(p.x, p.y)).ToArray()));

            // The colour is always opaque; transparency comes only from the style's Opacity.
            feature.Styles.Add(new VectorStyle
            {
                Line = new Pen(new Color((int)mappingFarbe.R, (int)mappingFarbe.G, (int)mappingFarbe.B, 255), lineThickness),
                Opacity = opacity
            });

            // The layer name carries the segment index and class, e.g. segment 3 in class 2
            // becomes "Seg_Map_3_2"; the layer style is cleared so that only the feature's own
            // style is used.
            map.Layers.Add(new MemoryLayer
            {
                Name = $"Seg_Map_{i}_{abschnitt.KlassenIndex}",
                Features = new[] { feature },
                Style = null
            });
        }
    }
}
