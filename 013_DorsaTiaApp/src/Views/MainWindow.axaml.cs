/*
 * Rebuilds the main window's map layer stack whenever the map mode, the offline data or the
 * download state changes. RebuildMapLayers first strips the previous base tile layers and disposes
 * their sources. It then inserts either an offline vector layer with optional relief, an OSM proxy
 * layer or online tile layers at the front, and adds the curvy overlay, Street View coverage,
 * offline labels and coverage frames above them. Download events and the offline maps view model
 * call back into either a full rebuild that keeps the viewport or a rebuild of the frames alone.
 * The fields _coverage, _offlineDownloads and _coverageOfflineMaps are created on first use and
 * then reused.
 */
using System;
using System.IO;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Threading;
using Mapsui;
using Mapsui.Tiling.Layers;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Maps;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Maps;
using DorsaTia.Core.OfflineMaps;
using DorsaTia.Valhalla;

namespace DorsaTia.App.Views;

public partial class MainWindow : Window
{
    private void RebuildMapLayers()
    {
        var map = MapControl.Map;
        // The label overlay is taken off at the start and is added back near the end only when an
        // offline vector source was created in this pass.
        OfflineLabelOverlay.RemoveFrom(map);

        // Keeps the new vector source so that the label overlay created later can read its label
        // style.
        PmTilesVectorTileSource? pmtilesSource = null;
        // Bisherige Basis-Tile-Layer entfernen und ihre Quellen freigeben.
        foreach (var layer in map.Layers.Where(l => l is TileLayer { Name: "OpenStreetMap" } or TileLayer { TileSource: OsmProxyTileSource } or TileLayer { TileSource: OfflineVectorTileSource } or TileLayer { TileSource: PmTilesVectorTileSource } or TileLayer { TileSource: CurvyOverlayTileSource } or TileLayer { TileSource: OfflineHillshadeTileSource }).ToList())
        {
            // ToList copies the matches first, so removing from map.Layers does not change the
            // collection being enumerated. Only the PMTiles, curvy and hillshade sources are
            // disposed; the other matched layers are just removed.
            if (layer is TileLayer { TileSource: PmTilesVectorTileSource old1 })
                old1.Dispose();
            if (layer is TileLayer { TileSource: CurvyOverlayTileSource old2 })
                old2.Dispose();
            if (layer is TileLayer { TileSource: OfflineHillshadeTileSource oldHs })
                oldHs.Dispose();
            map.Layers.Remove(layer);
        }

        // Layer count after the old base layers are gone. Subtracting it from a later count gives
        // the number of base layers inserted in this pass: for example, 5 layers here and 7 after
        // inserting the vector and relief layers gives 2.
        var layerCountWithoutBase = map.Layers.Count;
        var mode = _vm?.Map.SelectedMode;
        bool offline = false;
        bool hillshadeInstalled = false;
        // An offline mode needs an active display region or a world PMTiles file; otherwise it
        // falls back to the OSM proxy and shows a status message.
        if (mode != null && OfflineMapStyle.IsOffline(mode.Mode))
        {
            var catalog = App.Services.GetRequiredService<DisplayMapCatalog>();
            // Offline-Ansicht nur mit aktiver Display-Map-Region oder installierter Weltkarte; sonst OSM-Fallback.
            if (catalog.HasActiveRegion || catalog.WorldPmtilesPath() != null)
            {
                var styleAsset = OfflineMapStyle.StyleAsset(mode.Mode);
                var cacheRoot = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "DorsaTia-Mac",
                    "TileCache");
                // The style id returned here feeds the cache folder name, together with the mode's
                // folder and the night flag.
                var styleJson = OfflineMapStyleService.GetActiveStyleJson(
                    OfflineMapStyle.IsNight(mode.Mode), out var styleId);
                var cacheDir = Path.Combine(
                    cacheRoot,
                    OfflineMapStyleService.CacheFolderName(
                        OfflineMapStyle.CacheFolder(mode.Mode), styleId, OfflineMapStyle.IsNight(mode.Mode)));
                // CreateDirectory does nothing if the folder already exists, so it is safe to call
                // on every rebuild.
                Directory.CreateDirectory(cacheDir);
                // Veraltete Offline-Kachel-Caches aufräumen.
                CleanupObsoleteOfflineTileCaches(cacheRoot);

                var vectorSource = new PmTilesVectorTileSource(
                    catalog, cacheDir, styleAsset, styleJson, invertLabels: false);

                // Höhen-Relief nur, wenn Reliefdateien installiert sind und das Relief eingeschaltet ist.
                var hillshadePaths = OfflineHillshadeTileSource.InstalledPaths(catalog);
                // Relief needs both installed relief files and the relief setting. The comparison
                // with true treats a missing view model as off.
                hillshadeInstalled = hillshadePaths.Count > 0
                    && _vm?.Map.OnlineTerrainReliefEnabled == true;
                // Index 0 puts the vector map at the very bottom, and the relief goes at index 1
                // directly above it.
                map.Layers.Insert(0, new TileLayer(vectorSource, 200, 300) { Name = "OfflineVector", Opacity = 1.0 });

                pmtilesSource = vectorSource;

                if (hillshadeInstalled)
                {
                    // Höhen-Relief direkt über der Offline-Straßenkarte.
                    map.Layers.Insert(1, new TileLayer(
                        new OfflineHillshadeTileSource(hillshadePaths),
                        200,
                        300)
                    {
                        Name = "HillshadeBase",
                        Opacity = 0.45
                    });
                }

                // The offline flag later controls the attribution flags and whether the label
                // overlay is added.
                offline = true;
            }
            else
            {
                map.Layers.Insert(0, OsmProxyTileLayer.Create());
                if (_vm != null)
                    _vm.StatusText = Loc.Instance["Offline_NoDisplayMapActive"];
            }
        }
        else if (mode == null || string.IsNullOrEmpty(mode.TileUrl)
                 || (mode.Mode == MapModeEnum.OfflineMap
                     && OsmProxyTileLayer.IsOsmProxyUrl(mode.TileUrl)))
        {
            // Ohne Kachel-URL oder mit OfflineVector auf der Proxy-URL läuft die Karte über den OSM-Proxy.
            map.Layers.Insert(0, OsmProxyTileLayer.Create());
        }
        else
        {
            // layerIndex moves past an optional base layer. With base, main and labels, they land
            // at 0, 1 and 2; without a base layer, the main layer is at 0 and the labels are at 1.
            var layerIndex = 0;
            if (!string.IsNullOrEmpty(mode.BaseTileUrl))
                map.Layers.Insert(layerIndex++, CreateOnlineTileLayer(
                    mode.BaseTileUrl, $"{mode.CacheFolderName}_base", $"{mode.Mode}_base"));
            // plattencache is false only when the mode has settings, its caching mode is NoCaching
            // and it is available in the free edition; any other combination enables it.
            map.Layers.Insert(layerIndex, CreateOnlineTileLayer(
                mode.TileUrl, mode.CacheFolderName, mode.Mode.ToString(),
                mode.Opacity, mode.UserAgent,
                plattencache: mode.Settings is null || mode.CachingMode != (int)DorsaTia.Core.Models.MapCachingModeEnum.NoCaching
                                    || !mode.IsAvailableInFreeEdition));
            if (!string.IsNullOrEmpty(mode.LabelsTileUrl))
                map.Layers.Insert(layerIndex + 1, CreateOnlineTileLayer(
                    mode.LabelsTileUrl, "BingLabels", $"{mode.Mode}_labels"));
        }

        map.BackColor = KartenHintergrund(mode);

        // Curvy-Stufen aus den Einstellungen übernehmen.
        _vm?.Map.SyncCurvyTiersFromSettings();

        var displayCatalog = App.Services?.GetService<DisplayMapCatalog>();
        var urlCurvyPath = _vm?.Map.CurvyDataPathOverride;
        string? displayCurvyPath = displayCatalog?.CurvyPmtilesPath();
        // Combines the curvy path override from the view model with the path from the display
        // catalog. A null result means no curvy data, which is passed to ShouldShowOverlay as
        // false.
        var effectiveCurvyPath = CurvyDataLocator.ResolveEffectivePath(urlCurvyPath, displayCurvyPath);
        // Without a view model, curvy roads default to wanted and scenic roads to not wanted. The
        // scenic pack is looked up only when scenic roads are wanted.
        bool curvyRoadsWanted = _vm?.Map.CurvyRoadsOverlayEnabled ?? true;
        bool scenicRoadsWanted = _vm?.Map.ScenicRoadsEnabled == true;
        bool scenicPackPresent = scenicRoadsWanted && CurvyScenicLayer.IsPresent(effectiveCurvyPath);
        var curvyTiers = CurvyOverlayPolicy.EffectiveSelection(
            curvyRoadsWanted, scenicPackPresent, _vm?.Map.CurvyTiers ?? CurvyTierSelection.All);
        if (CurvyOverlayPolicy.ShouldShowOverlay(effectiveCurvyPath != null, curvyTiers))
        {
            var curvyCacheDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "DorsaTia-Mac", "TileCache", "curvyoverlay");
            Directory.CreateDirectory(curvyCacheDir);
            var curvySource = new CurvyOverlayTileSource(effectiveCurvyPath!, curvyCacheDir, curvyTiers);
            // The overlay goes in at the index equal to the number of base layers inserted at the
            // front in this rebuild plus the custom overlay layers already present. It therefore
            // lands above the base tiles and directly below or among those layers.
            var customLayerCount = map.Layers.Count(l => l is TileLayer { Name: "Coverage" or "OfflineRoutes" or "SegmentOverlay" or "CurvyOverlay" });
            // Example: with 2 base layers inserted in this pass and one Coverage layer present,
            // the overlay goes in at index 3.
            var baseLayerCount = map.Layers.Count - layerCountWithoutBase;
            map.Layers.Insert(baseLayerCount + customLayerCount, new TileLayer(curvySource, 200, 300)
            {
                Name = "CurvyOverlay",
                Opacity = OfflineMapStyle.CurvyLayerOpacity(
                    curvyTiers.IsAnyEnabled, curvyTiers.ScenicTop || curvyTiers.ScenicGood),
            });
        }
        // Street-View-Abdeckung direkt über den Basiskarten.
        if (_vm?.Map.IsStreetViewCoverageOn == true)
        {
            // The index is the count of layers with base names. With OfflineVector and
            // HillshadeBase at the front, the coverage layer lands at index 2, just above them.
            var streetViewInsertIndex = map.Layers.Count(l => l.Name is "OfflineVector" or "OsmProxy" or "OpenStreetMap" or "HillshadeBase" or "HillshadeOverlay");
            map.Layers.Insert(streetViewInsertIndex,
                StreetViewCoverageLayer.Create("de"));
        }

        if (offline && pmtilesSource != null)
        {
            // Beschriftung der Offlinekarte als eigene Ebene über den Tile-Layern.
            var labelCatalog = App.Services.GetRequiredService<DisplayMapCatalog>();
            // The overlay uses the label style of the vector source created in this pass, so
            // labels match the drawn style.
            OfflineLabelOverlay.InsertAboveTileLayers(map, new OfflineLabelOverlay(map, labelCatalog, pmtilesSource.LabelStyleJson));
        }

        AttributionDaempfen(map);

        if (_vm != null)
        {
            // Both attribution flags are reset on every rebuild, so switching back online hides
            // them again.
            _vm.IsOfflineAttributionVisible = offline;
            _vm.IsHillshadeAttributionVisible = hillshadeInstalled;
        }

        // Rahmen der Offline-Regionen in einem eigenen Layer.
        _coverage ??= new OfflineCoverageLayerManager(map);
        // Unlike offline above, this is true for any offline mode, even when the OSM fallback was
        // used. The frames, catalog refresh and zoom limit therefore follow the selected mode.
        var isOffline = mode is not null && OfflineMapStyle.IsOffline(mode.Mode);
        var isNight = mode is not null && OfflineMapStyle.IsNight(mode.Mode);
        var showCoverageFrames = _vm?.Map.ShowCoverageFrames ?? true;
        var displayForFrames = App.Services?.GetService<DisplayMapCatalog>();
        var routingForFrames = App.Services?.GetService<ValhallaTileCatalog>();
        // Subscribing before reading CurrentRegionId lets the frame of the region currently
        // downloading be marked.
        EnsureOfflineDownloadsSubscribed();
        if (displayForFrames is not null)
            _coverage.Rebuild(
                CoverageFrameOverlayPolicy.ShouldShowFrames(isOffline, showCoverageFrames),
                isNight, displayForFrames, lang: null, _offlineDownloads?.CurrentRegionId,
                isFullyInstalled: id => IsRegionFullyInstalled(id, routingForFrames, displayForFrames));

        // Runs only once per window; see the flag in EnsureCoverageCatalogRefreshed.
        if (isOffline)
            EnsureCoverageCatalogRefreshed();

        ApplyOfflineZoomLimit(isOffline);
        MapControl.RefreshData(ChangeType.Continuous); // nach Layer-Austausch: sichtbare Kacheln erneut anfordern
        MapControl.RefreshGraphics();
        UpdateQuickOfflineToggle();
    }

    /// <summary>
    /// Begrenzt in der Offline-Ansicht das Hineinzoomen auf die höchste Zoomstufe der Offlinekarte;
    /// in der Online-Ansicht wird die Begrenzung wieder aufgehoben.
    /// </summary>
    private void ApplyOfflineZoomLimit(bool offlineMode)
    {
        // A smaller resolution means further zoomed in. min is the zoom 16 resolution, and max is
        // the existing upper zoom bound if it is positive, otherwise the zoom 0 resolution.
        var nav = MapControl.Map.Navigator;
        if (offlineMode)
        {
            var min = OfflineMapStyle.WebMercatorResolution(16);
            double max;
            var bounds = nav.ZoomBounds;
            max = bounds != null && bounds.Max > 0 ? bounds.Max : OfflineMapStyle.WebMercatorResolution(0);
            // Keeps the range valid if the existing upper bound is finer than zoom 16.
            if (max < min) max = min;
            nav.OverrideZoomBounds = new MMinMax(min, max);
            // A viewport zoomed in beyond zoom 16 is pulled back to it right away.
            if (nav.Viewport.Resolution < min)
                nav.ZoomTo(min);
        }
        else
        {
            // Clearing the override restores the navigator's normal zoom bounds.
            nav.OverrideZoomBounds = null;
        }
    }

    /// <summary>
    /// Baut nur die Rahmen der Offline-Regionen neu auf, ohne die übrigen Kartenlayer anzufassen.
    /// </summary>
    private void RebuildCoverageOverlay()
    {
        // Does nothing until RebuildMapLayers has created the coverage manager.
        if (_coverage is null)
            return;
        var mode = _vm?.Map.SelectedMode;
        var isOffline = mode is not null && OfflineMapStyle.IsOffline(mode.Mode);
        var isNight = mode is not null && OfflineMapStyle.IsNight(mode.Mode);
        var wanted = _vm?.Map.ShowCoverageFrames ?? true;
        var display = App.Services?.GetService<DisplayMapCatalog>();
        var routingForFrames = App.Services?.GetService<ValhallaTileCatalog>();
        EnsureOfflineDownloadsSubscribed();
        if (display is not null)
            _coverage.Rebuild(
                CoverageFrameOverlayPolicy.ShouldShowFrames(isOffline, wanted),
                isNight, display, lang: null,
                downloadingId: _offlineDownloads?.CurrentRegionId,
                isFullyInstalled: id => IsRegionFullyInstalled(id, routingForFrames, display));
        // Tile layers are untouched here, so only a graphics refresh is needed and no new tile
        // data.
        MapControl.RefreshGraphics();
    }

    /// <summary>
    /// Baut die Kartenlayer neu auf und stellt danach Kartenmitte und Zoomstufe wieder her.
    /// </summary>
    private void RebuildMapLayersPreservingViewport()
    {
        // Center and resolution are captured first because the rebuild can move the viewport, for
        // example when the offline zoom limit zooms out.
        var nav = MapControl.Map.Navigator;
        var center = nav.Viewport.CenterX;
        var centerY = nav.Viewport.CenterY;
        var resolution = nav.Viewport.Resolution;
        RebuildMapLayers();
        var viewport = nav.Viewport;
        // The view is restored only if something changed, which avoids a needless navigation.
        if (viewport.CenterX != center || viewport.CenterY != centerY || viewport.Resolution != resolution)
            nav.CenterOnAndZoomTo(new MPoint(center, centerY), resolution);
    }

    private OfflineMapsViewModel? OfflineMapsForCoverage()
    {
        // Built once and cached. If either catalog is missing, null is returned and nothing is
        // cached, so the next call tries again.
        if (_coverageOfflineMaps != null)
            return _coverageOfflineMaps;
        var routing = App.Services?.GetService<ValhallaTileCatalog>();
        var display = App.Services?.GetService<DisplayMapCatalog>();
        if (routing == null || display == null)
            return null;
        EnsureOfflineDownloadsSubscribed();
        _coverageOfflineMaps = new OfflineMapsViewModel(routing, display, _offlineDownloads);
        // Bei geänderten Offlinekarten die Kartenlayer neu aufbauen.
        _coverageOfflineMaps.MapsChanged += RebuildMapLayersPreservingViewport;
        return _coverageOfflineMaps;
    }

    private void EnsureOfflineDownloadsSubscribed()
    {
        // Subscribes at most once; if the service is not available yet, later calls try again.
        if (_offlineDownloads != null)
            return;
        _offlineDownloads = App.Services?.GetService<OfflineDownloadService>();
        if (_offlineDownloads != null)
            _offlineDownloads.StateChanged += OnOfflineDownloadStateChanged;
    }

    /// <summary>
    /// The work is posted to the UI thread, where the map layers and view model are touched.
    /// </summary>
    private void OnOfflineDownloadStateChanged() =>
        Dispatcher.UIThread.Post(() =>
        {
            // Fortschritt der Offlinekarten-Liste aktualisieren; nach Abschluss eines Downloads die Karte neu aufbauen.
            _coverageOfflineMaps?.NotifyChanged();
            var busy = _offlineDownloads?.IsBusy == true;
            // finished detects a change from busy to idle. For events busy, busy, idle, the first
            // two rebuild only the frames and the third does a full rebuild.
            var finished = _lastOfflineDownloadBusy && !busy;
            _lastOfflineDownloadBusy = busy;
            if (finished)
                RebuildMapLayersPreservingViewport();
            else
                RebuildCoverageOverlay();
        });

    /// <summary>
    /// Lädt den Katalog der Offline-Regionen einmalig und zeichnet danach die Rahmen neu.
    /// </summary>
    private async void EnsureCoverageCatalogRefreshed()
    {
        // The flag is set before the lookup and the await, so a second call during the refresh
        // returns at once. After a null view model or a failure, the refresh is not attempted
        // again.
        if (_coverageCatalogRefreshRequested)
            return;
        _coverageCatalogRefreshRequested = true;
        try
        {
            var maps = OfflineMapsForCoverage();
            if (maps == null)
                return;
            await maps.RefreshCatalogAsync();
            RebuildCoverageOverlay();
        }
        catch (Exception ex)
        {
            // The method is async void, so exceptions are caught and traced here instead of
            // escaping to the caller.
            System.Diagnostics.Trace.WriteLine($"Coverage-Katalog konnte nicht geladen werden: {ex.Message}");
        }
    }

    private static bool IsRegionFullyInstalled(string regionId, ValhallaTileCatalog? routing, DisplayMapCatalog display) =>
        OfflineRouteCoverage.IsFullyInstalled(regionId, routing, display);

    /// <summary>
    /// A click on a region frame downloads the missing parts of a region that is not fully
    /// installed, or activates an installed region that is inactive. For Downloading and Active the
    /// click has no effect.
    /// </summary>
    private void HandleCoverageFrameClick(string regionId)
    {
        var display = App.Services?.GetService<DisplayMapCatalog>();
        if (display == null)
            return;
        var routing = App.Services?.GetService<ValhallaTileCatalog>();
        var installed = IsRegionFullyInstalled(regionId, routing, display);
        // A region counts as active only if it is fully installed and is the display catalog's
        // active region.
        var isActive = installed && display.ActiveRegionId == regionId;
        switch (OfflineCoverageStatus.Resolve(installed, isActive))
        {
            case CoverageStatus.NotInstalled:
                EnsureOfflineDownloadsSubscribed();
                // MissingOnly is passed as the scope, so the download covers only the missing
                // parts.
                _offlineDownloads?.Enqueue(regionId, OfflineDownloadScope.MissingOnly);
                break;
            case CoverageStatus.InstalledInactive:
                var maps = OfflineMapsForCoverage();
                maps?.Activate(regionId);
                break;
            case CoverageStatus.Downloading:
            case CoverageStatus.Active:
                break;
        }
    }
}
