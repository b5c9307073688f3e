/*
 * Connects the main window's map to point-of-interest display. It builds a layer that draws and
 * hit-tests POIs, a detail popup that can be shown small or large, timers that debounce viewport
 * changes and poll for newly loaded GPX waypoints, and the handlers for POI import and export.
 * InitializePoiMapIntegration must run first, because it creates the layer, both popup views and
 * the timers that the other methods check for null before acting. _poiPopupItem holds the POI
 * currently shown in the popup; it decides which popup view is visible and where the small popup
 * is placed. Waypoints from loaded files are handled according to a stored import option, which
 * can ask the user through a dialog first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Pois;
using DorsaTia.App.ViewModels.Pois;
using DorsaTia.App.Views.Pois;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;
using DorsaTia.Data;
using DorsaTia.Data.Entities;
using DorsaTia.Data.Repositories;
using Mapsui.Extensions;

namespace DorsaTia.App.Views;

/// <summary>
/// POI-Anzeige, INFO-Popup, Datenbank-Import/-Export (Datenbankfenster = Hauptfenster).
/// </summary>
public partial class MainWindow
{
    private void InitializePoiMapIntegration()
    {
        // Returning while _vm is still null leaves the done flag unset, so a later call can still
        // complete the wiring.
        if (_poiMapIntegrationDone || _vm == null)
            return;

        // The flag is set before the try, so if any step below throws, the method is not run again
        // and the exception is only logged.
        _poiMapIntegrationDone = true;

        try
        {
            WirePoiHooks();

            _poiLayer = new PoiLayerManager(MapControl.Map, _vm);
            _vm.CenterMapRequested += OnPoiCenterMapRequested;
            // The view model asks for the visible area through this delegate; it gets null while
            // the map has no size or the conversion fails.
            _vm.MapBoundsProvider = GetCurrentMapBounds;
            // The popup view model gets confirmations through a modal warning box owned by this
            // window, so it needs no reference to the view.
            _poiPopupVm = new PoiInfoPopupViewModel(_vm)
            {
                ConfirmAsync = message => MessageBox.ConfirmAsync(this, message, "DorsaTia", MessageBoxIcon.Warning)
            };
            _poiPopupVm.CloseRequested += HidePoiInfoPopup;
            _poiPopupVm.StreetViewRequested += OpenStreetViewWindow;
            _poiPopupVm.PickImageFileAsync = PickPoiImageFileAsync;
            _poiPopupVm.AiInfosRequested += FrageDieKiZumPoi;
            _poiPopupVm.SnapshotRequested += OeffneStreetViewFuerSchnappschuss;
            // The browser opens at the small popup's top-left corner when that popup is visible;
            // otherwise it opens 40 px inside the map's top-left corner.
            _poiPopupVm.LocationBrowserRequested += (ort) =>
            {
                // Standort-Browser an der Position des Detail-Fensters oeffnen,
                // sonst nahe der linken oberen Kartenecke.
                var screenPt = _poiPopup != null && _poiPopup.IsVisible
                    ? _poiPopup.PointToScreen(new Point(0, 0))
                    : MapControl.PointToScreen(new Point(40, 40));
                OpenStreetViewPopup(ort, screenPt);
            };
            _poiPopupVm.SizeChanged += ApplyPoiDetailSize;
            // The small and large views share one popup view model, and both start hidden;
            // ApplyPoiDetailSize chooses which one to show.
            _poiPopup = new PoiInfoPopupView { DataContext = _poiPopupVm, IsVisible = false };
            PoiInfoPopupLayer.Children.Add(_poiPopup);
            _poiPopupLarge = new PoiDetailLargeView { DataContext = _poiPopupVm, IsVisible = false };
            PoiInfoPopupLayer.Children.Add(_poiPopupLarge);

            if (_vm.PoiLive != null)
            {
                // The initial ShowNames value is copied first; the handler below then keeps the
                // layer in step and requests a redraw on each change.
                _poiLayer.ShowNames = _vm.PoiLive.ShowNames;
                _vm.PoiLive.ShowNamesChanged += v =>
                {
                    if (_poiLayer != null)
                    {
                        _poiLayer.ShowNames = v;
                        _poiLayer.RequestRender();
                    }
                };
                _vm.PoiLive.FindPoisInMapSectionRequested += () => OnFindPoisInMapSectionClick(this, new RoutedEventArgs());
                _vm.PoiLive.ShowPopupRequested += item =>
                {
                    // Aus POI LiveView: INFO-Popup oeffnen. Verzoegert, damit
                    // MapControl/Bounds vorher aktualisiert sind.
                    Dispatcher.UIThread.Post(() => ShowPoiInfoPopupFor(item));
                };
            }

            // Each viewport change restarts this one-shot timer, so OnMainMapViewChanged runs
            // once, 200 ms after the last change. For example, ten changes within 150 ms lead to a
            // single call about 350 ms after the first change.
            _poiViewportDebounce = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(200)
            };
            _poiViewportDebounce.Tick += (_, _) =>
            {
                // Stopping inside Tick makes the timer fire once per restart instead of every 200
                // ms.
                _poiViewportDebounce.Stop();
                if (_vm.PoiLive?.IsVisible == true)
                    _vm.PoiLive.OnMainMapViewChanged();
            };

            MapControl.Map.Navigator.ViewportChanged += (_, _) =>
            {
                // Popup bei jeder Viewport-Aenderung nachfuehren.
                RepositionPoiInfoPopup();

                // Debounce: PoiLiveViewModel (BBox-Query, Spalten-/Zeilenzahl)
                // ist nicht pro Frame gedacht — beim Hinein-/Herauszoomen feuert
                // ViewportChanged sonst mehrfach hintereinander.
                _poiViewportDebounce.Stop();
                _poiViewportDebounce.Start();
            };

            // This timer polls every 600 ms for waypoints queued by the view model and hands them
            // to CheckLoadedWayPoints.
            _loadedPoisWatcher = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(600)
            };
            _loadedPoisWatcher.Tick += (_, _) => CheckLoadedWayPoints();
            _loadedPoisWatcher.Start();

            // Popup schließen, wenn der angezeigte POI nicht mehr auf der Karte ist.
            _vm.PoisOnMap.CollectionChanged += (_, _) =>
            {
                // Contains checks the exact view-model item, so the popup closes as soon as that
                // POI is removed from the map collection.
                if (_poiPopupItem != null && !_vm.PoisOnMap.Contains(_poiPopupItem))
                    HidePoiInfoPopup();
            };
        }
        catch (Exception ex)
        {
            DebugLog.Write($"InitializePoiMapIntegration failed: {ex}");
        }
    }

    /// <summary>
    /// Zentriert die Karte auf die angegebene Position; mit Zoomstufe wird die
    /// passende Aufloesung der Karte gewaehlt.
    /// </summary>
    private void OnPoiCenterMapRequested(double lat, double lon, int? zoomLevel)
    {
        try
        {
            // FromLonLat takes longitude first and returns spherical-mercator coordinates, which
            // the navigator works in.
            var (mx, my) = Mapsui.Projections.SphericalMercator.FromLonLat(lon, lat);
            var navigator = MapControl.Map.Navigator;
            if (zoomLevel.HasValue)
            {
                var resolutions = navigator.Resolutions;
                // The zoom level is used as an index into the navigator's resolution list. If the
                // list is missing or too short (for example, level 25 with 20 entries), the
                // current resolution is kept and only the center moves.
                var resolution = resolutions != null && resolutions.Count > zoomLevel.Value
                    ? resolutions[zoomLevel.Value]
                    : navigator.Viewport.Resolution;
                navigator.CenterOnAndZoomTo(new Mapsui.MPoint(mx, my), resolution);
            }
            else
            {
                navigator.CenterOn(new Mapsui.MPoint(mx, my));
            }

            if (_vm != null)
            {
                // The view model's center is updated as well, so its stored map state matches what
                // the control now shows.
                _vm.Map.CenterLatitude = lat;
                _vm.Map.CenterLongitude = lon;
            }

            MapControl.RefreshGraphics();
        }
        catch (Exception ex)
        {
            DebugLog.Write("OnPoiCenterMapRequested failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Aktueller Kartenausschnitt in WGS84 (Anzeige-POIs, PoiLiveView „In diesem Kartenausschnitt“).
    /// </summary>
    private GeoBounds? GetCurrentMapBounds()
    {
        try
        {
            var vp = MapControl.Map.Navigator.Viewport;
            // Before layout the viewport has no size, so null is returned instead of a zero-area
            // box.
            if (vp.Width <= 0 || vp.Height <= 0)
                return null;

            var ext = vp.ToExtent();

            // Each corner of the mercator extent is converted separately; Min and Max then produce
            // a south-west/north-east box whatever the corner order.
            var (minLon, minLat) = Mapsui.Projections.SphericalMercator.ToLonLat(ext.MinX, ext.MinY);
            var (maxLon, maxLat) = Mapsui.Projections.SphericalMercator.ToLonLat(ext.MaxX, ext.MaxY);
            return new GeoBounds(
                Math.Min(minLat, maxLat),
                Math.Min(minLon, maxLon),
                Math.Max(minLat, maxLat),
                Math.Max(minLon, maxLon));
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Returns true when a POI was hit, so the caller treats the click as consumed. A miss closes
    /// the popup and returns false so the caller can handle the click further.
    /// </summary>
    private bool TryHandlePoiMapClick(double screenX, double screenY)
    {
        if (_poiLayer == null || _vm == null)
            return false;

        var poi = _poiLayer.HitTest(screenX, screenY);
        if (poi == null)
        {
            HidePoiInfoPopup();
            return false;
        }

        ShowPoiInfoPopupFor(poi);
        return true;
    }

    private void ShowPoiInfoPopupFor(PoiItemViewModel item)
    {
        if (_poiPopupVm == null || _poiPopup == null)
            return;

        // Klick-Popup der Karte ausblenden, dann das POI-Detail fuer diesen POI oeffnen.
        HideMapClickPopup();
        // The item is stored before Show, because ApplyPoiDetailSize and the reposition pass both
        // read _poiPopupItem.
        _poiPopupItem = item;
        _poiPopupVm.Show(item);
        ApplyPoiDetailSize();
    }

    /// <summary>
    /// Zeigt das POI-Detail je nach IsLarge-Toggle als kleines Kartenpopup oder
    /// als zentriertes grosses Fenster im Kartenbereich.
    /// </summary>
    private void ApplyPoiDetailSize()
    {
        if (_poiPopupVm == null || _poiPopup == null || _poiPopupLarge == null)
            return;

        // The large view is used only when the toggle is on and a POI is selected; with no
        // selected POI, both views end up hidden.
        var large = _poiPopupVm.IsLarge && _poiPopupItem != null;
        _poiPopup.IsVisible = _poiPopupItem != null && !large;
        _poiPopupLarge.IsVisible = large;
        if (large)
            LayoutPoiDetailLargeView();
        else
            RepositionPoiInfoPopup();
    }

    /// <summary>
    /// Bemaßt und zentriert das große POI-Detail-Fenster im Kartenbereich.
    /// </summary>
    private void LayoutPoiDetailLargeView()
    {
        if (_poiPopupLarge == null || !_poiPopupLarge.IsVisible)
            return;

        try
        {
            var mapW = MapControl.Bounds.Width;
            var mapH = MapControl.Bounds.Height;
            // Width is 90 % of the map but at least 320 px, and height is 90 % clamped to 240–920
            // px. For a 1000×1200 map this gives 900×920 placed at (50, 140); for a map 300 px
            // wide the width stays 320 and the left edge is clamped to 0.
            var w = Math.Max(320, mapW * 0.9);
            var h = Math.Min(920, Math.Max(240, mapH * 0.9));
            _poiPopupLarge.Width = w;
            _poiPopupLarge.Height = h;
            Canvas.SetLeft(_poiPopupLarge, Math.Max(0, (mapW - w) / 2));
            Canvas.SetTop(_poiPopupLarge, Math.Max(0, (mapH - h) / 2));
        }
        catch (Exception ex)
        {
            DebugLog.Write("LayoutPoiDetailLargeView failed: " + ex.Message);
        }
    }

    /// <summary>
    /// Dateidialog fuer ein POI-Bild; liefert den lokalen Pfad der gewaehlten
    /// Datei oder null.
    /// </summary>
    private async Task<string?> PickPoiImageFileAsync()
    {
        var provider = StorageProvider;
        var sourceFile = (await provider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = L("Poi_Tooltip_AddPictureFromLocalComputer"),
            AllowMultiple = false,
            FileTypeFilter = new[]
            {
                new FilePickerFileType("Images")
                {
                    // Each configured image extension is prefixed with "*" to form the picker's
                    // filter pattern.
                    Patterns = DatabaseFileHelper.PoiImageExtensions.Select(e => "*" + e).ToArray()
                }
            }
        })).FirstOrDefault();

        // A cancelled dialog gives no file, and a file without a local path gives null; either way
        // the caller receives null.
        return sourceFile?.TryGetLocalPath();
    }

    private void RepositionPoiInfoPopup()
    {
        if (!AufDemUiFaden.Sicher(RepositionPoiInfoPopup))
            return;

        // Großes Fenster (Button Maximieren) ist zentriert und unabhängig vom POI.
        if (_poiPopupVm?.IsLarge == true)
        {
            // The large view is centered independently of the POI, so moving the map only needs
            // its size and centering refreshed.
            LayoutPoiDetailLargeView();
            return;
        }

        if (_poiPopup == null || !_poiPopup.IsVisible || _poiPopupItem == null)
            return;

        var item = _poiPopupItem;
        // Placement is posted at Render priority so the popup's Bounds reflect its current layout.
        // The item is captured so that a later change to _poiPopupItem does not affect this pass.
        Dispatcher.UIThread.Post(() =>
        {
            try
            {
                var (mx, my) = Mapsui.Projections.SphericalMercator.FromLonLat(item.Longitude, item.Latitude);
                var screen = MapControl.Map.Navigator.Viewport.WorldToScreen(mx, my);

                var popupW = _poiPopup!.Bounds.Width;
                var popupH = _poiPopup.Bounds.Height;
                var canvasW = MapControl.Bounds.Width;
                var canvasH = MapControl.Bounds.Height;
                var maxLeft = Math.Max(0, canvasW - popupW);
                var maxTop = Math.Max(0, canvasH - popupH);

                // Popup mittig ueber dem POI, in den Kartenbereich geklemmt.
                var preferredX = screen.X - popupW / 2;
                // The popup sits centered over the POI, with its bottom 22 px above the POI's
                // point. For a POI at (500, 300), a 200×100 popup and an 800×600 map, this gives
                // (400, 178); a POI at y = 50 gives top -72, which is clamped to 0.
                var preferredY = screen.Y - popupH - 22.0;
                var left = Math.Clamp(preferredX, 0, maxLeft);
                var top = Math.Clamp(preferredY, 0, maxTop);

                Canvas.SetLeft(_poiPopup!, left);
                Canvas.SetTop(_poiPopup!, top);
            }
            catch (Exception ex)
            {
                DebugLog.Write("RepositionPoiInfoPopup failed: " + ex.Message);
            }
        }, DispatcherPriority.Render);
    }

    private void HidePoiInfoPopup()
    {
        if (_poiPopup == null)
            return;

        // IsLarge is reset so that the next POI opens in the small popup.
        _poiPopupItem = null;
        if (_poiPopupVm != null)
            _poiPopupVm.IsLarge = false;
        _poiPopup.IsVisible = false;
        if (_poiPopupLarge != null)
            _poiPopupLarge.IsVisible = false;
    }

    private void CheckLoadedWayPoints()
    {
        // While the waypoint dialog is open, no new waypoints are taken, so a second dialog cannot
        // open on top of it.
        if (_vm == null || _wayPointDialogOpen)
            return;

        var waypoints = _vm.TakeNewLoadedWayPoints();
        if (waypoints.Count == 0)
            return;

        // The task is not awaited; HandleLoadedWayPointsAsync catches and logs its own exceptions.
        _ = HandleLoadedWayPointsAsync(waypoints);
    }

    private async Task HandleLoadedWayPointsAsync(List<GpxWayPoint> wps)
    {
        if (_vm == null)
            return;

        try
        {
            // When no value is stored, the fallback value 4 is cast to the enum.
            var option = (WayPointImportOption)_vm.PoiSettings.Get("WayPointImportOption", 4);
            if (option == WayPointImportOption.None)
                return;

            var db = _vm.Database;
            var pois = new List<POI>();
            foreach (var wp in wps)
            {
                POI? candidate = null;
                if (db != null && !string.IsNullOrEmpty(wp.PoiGuid))
                {
                    // A waypoint that carries a GUID of a stored POI reuses that entity; otherwise
                    // the mapper builds a new POI from the waypoint.
                    candidate = db.Pois.GetByGuid(wp.PoiGuid!);
                }

                candidate ??= GpxPoiMapper.ToPoi(wp, db!);

                // Only POIs with a location are collected. If none remain, nothing is shown and no
                // option is applied.
                if (candidate.HasLocation)
                    pois.Add(candidate);
            }

            if (pois.Count == 0)
                return;

            // The POIs are shown on the map before any database decision, so they appear even when
            // the dialog is cancelled or no database is open.
            _vm.ArePoisVisibleOnMap = true;
            _vm.AddPoisToMap(pois);

            if (db == null)
                return;

            switch (option)
            {
                case WayPointImportOption.AskUser:
                    // When every POI already has a positive Id, they all came from the database
                    // and the dialog is skipped, leaving them only displayed.
                    if (pois.All(p => p.Id > 0))
                        return;

                    _wayPointDialogOpen = true;
                    try
                    {
                        var dialog = new WayPointHandlingDialog(_vm.PoiSettings);
                        if (!await dialog.ShowDialog<bool>(this))
                            return;
                        // The user's choice replaces the stored option for this batch; the second
                        // switch then acts on it.
                        option = dialog.WayPointImportOption;
                    }
                    finally
                    {
                        _wayPointDialogOpen = false;
                    }

                    break;
            }

            switch (option)
            {
                case WayPointImportOption.TreatAsPOIs:
                    {
                        var importOptions = new PoiImportOptions
                        {
                            SkipDuplicates = _vm.PoiSettings.Get("IsSkipDuplicatePOIsEnabled", true)
                        };
                        var imported = new List<POI>();
                        foreach (var wp in wps)
                        {
                            // Import works from the raw waypoints, not from the candidates built
                            // above, so waypoints without a location are also passed to the import
                            // service.
                            var item = GpxPoiParser.FromWayPoint(wp);
                            if (item == null)
                                continue;
                            var result = PoiImportService.Import(db, item, importOptions);
                            if (result != null)
                                imported.Add(result.Poi);
                        }
                        foreach (var poi in imported)
                        {
                            // A POI already on the map is refreshed in place, so an imported POI
                            // is not shown twice.
                            var existing = _vm.FindPoiOnMap(poi);
                            if (existing != null)
                                existing.RefreshFromEntity(poi);
                            else
                                _vm.AddPoisToMap(new[] { poi });
                        }

                        // The second number counts every waypoint that produced no import result.
                        // For example, 5 waypoints with 3 imported show 3 and 2.
                        _vm.StatusText = string.Format(
                            L("Poi_ImportResult"),
                            imported.Count,
                            wps.Count - imported.Count);
                        break;
                    }
                case WayPointImportOption.TreatAsTracks:
                    _vm.AddWayPointsAsTrack(wps);
                    break;
                case WayPointImportOption.TreatAsRoutes:
                    _vm.AddWayPointsAsRoute(wps);
                    break;
            }
        }
        catch (Exception ex)
        {
            DebugLog.Write($"HandleLoadedWayPoints failed: {ex}");
        }
    }

    /// <summary>
    /// POI LiveView umschalten: als eigenes Fenster oeffnen bzw. schliessen.
    /// </summary>
    private async void OnTogglePoiLiveViewClick(object? sender, RoutedEventArgs e)
    {
        if (!await EnsureDatabaseAsync() || _vm?.PoiLive == null)
            return;

        // A second click closes the open window; its Closed handler clears the field, so the next
        // click opens a new one.
        if (_poiLiveViewWindow != null)
        {
            _poiLiveViewWindow.Close();
            return;
        }

        try
        {
            var window = new PoiLiveViewWindow(_vm.PoiLive, this);
            window.Closed += (_, _) => _poiLiveViewWindow = null;
            _poiLiveViewWindow = window;
            window.Show(this);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"OnTogglePoiLiveViewClick failed: {ex}");
            await MessageBox.ShowAsync(this, ex.Message, "DorsaTia", MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// POIs importieren: nach der Auswahl der Datei(en) öffnet sich der Vorschau-Dialog (POI Import).
    /// </summary>
    private async void OnImportPoisClick(object? sender, RoutedEventArgs e)
    {
        if (!await EnsureDatabaseAsync())
            return;

        await PoisImportierenAsync();
    }

    /// <summary>
    /// POIs importieren: Dateidialog, dann Import-Assistent.
    /// </summary>
    private async Task PoisImportierenAsync()
    {
        var provider = StorageProvider;

        var files = await provider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = Localization.Loc.Instance["Poi_Title_SelectPOIsToImport"],
            AllowMultiple = true,
            FileTypeFilter = PoiImportDateiarten()
        });

        // Picked files that have no local path are dropped; if none are left, the import is
        // skipped.
        var paths = files.Select(f => f.TryGetLocalPath()).Where(x => !string.IsNullOrEmpty(x)).Select(x => x!).ToList();
        if (paths.Count == 0)
            return;

        await ImportierePoisAusDateienAsync(paths);
    }

    private static IReadOnlyList<FilePickerFileType> PoiImportDateiarten() => new[]
    {
        new FilePickerFileType(Localization.Loc.Instance["Poi_Filter_All"])
        {
            // With the "*.*" filter any file can be picked, but files with extensions not listed
            // in the import order are ignored later.
            Patterns = new[] { "*.*" }
        },
        new FilePickerFileType(Localization.Loc.Instance["Poi_Filter_Gpx"])
        {
            Patterns = new[] { "*.gpx" }
        },
        new FilePickerFileType(Localization.Loc.Instance["Poi_Filter_Csv"])
        {
            Patterns = new[] { "*.csv" }
        },
        new FilePickerFileType(Localization.Loc.Instance["Poi_Filter_Json"])
        {
            Patterns = new[] { "*.json" }
        },
        new FilePickerFileType(Localization.Loc.Instance["Poi_Filter_Kak"])
        {
            Patterns = new[] { "*.kak" }
        },
        new FilePickerFileType(Localization.Loc.Instance["Poi_Filter_Gpi"])
        {
            Patterns = new[] { "*.gpi" }
        }
    };

    /// <summary>
    /// Teilt die ausgewählten Dateien nach Dateityp auf und öffnet je Typ den POI-Import-Assistenten
    /// (GPX, CSV, JSON, KAK, GPI).
    /// </summary>
    internal async Task ImportierePoisAusDateienAsync(IReadOnlyList<string> pfade)
    {
        // Reihenfolge Gpx, Csv, Json, Kak, Gpi: je verfuegbarem Typ ein Assistent.
        foreach (var (typ, endungen) in PoiImportReihenfolge)
        {
            // Extensions are compared case-insensitively, and files that no longer exist are
            // dropped. Each assistant is awaited, so the assistants for different file types open
            // one after another.
            var bytyp = pfade.Where(f =>
                endungen.Contains(Path.GetExtension(f), StringComparer.OrdinalIgnoreCase)
                && File.Exists(f)).ToList();
            if (bytyp.Count > 0)
                await OpenPoiImportAsync(bytyp, typ);
        }
    }

    private async Task OpenPoiImportAsync(IReadOnlyList<string> files, PoiImportFileType? fileType = null)
    {
        if (_vm?.Database == null)
            return;

        try
        {
            var win = new PoiImportWindow(new PoiImportViewModel(_vm, files, fileType));
            // The import window is modal. Preview POIs it placed on the map are removed once it
            // closes, however it was closed.
            await win.ShowDialog(this);
            _vm.RemovePreviewPoisFromMap();
        }
        catch (Exception ex)
        {
            DebugLog.Write($"OpenPoiImport failed: {ex}");
            await MessageBox.ShowAsync(this, ex.Message, "DorsaTia", MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// POIs exportieren: alle sichtbaren POIs der Karte.
    /// </summary>
    private async void OnExportVisiblePoisClick(object? sender, RoutedEventArgs e)
    {
        if (!await EnsureDatabaseAsync() || _vm == null)
            return;

        // Only map POIs flagged IsVisible are passed on, as their underlying entities.
        await OpenPoiExportAsync(_vm.PoisOnMap.Where(p => p.IsVisible).Select(p => p.Poi).ToList());
    }

    private Task OpenPoiExportAsync(IReadOnlyList<POI> pois)
    {
        if (_vm?.Database == null)
            return Task.CompletedTask;

        // Only one export window is allowed at a time. An open one is brought to the front, and
        // the newly requested POI list is not used.
        if (_poiExportWindow != null)
        {
            _poiExportWindow.Activate();
            return Task.CompletedTask;
        }

        try
        {
            var win = new PoiExportWindow(new PoiExportViewModel(_vm, pois));
            win.Closed += (_, _) => _poiExportWindow = null;
            _poiExportWindow = win;
            win.Show(this);
        }
        catch (Exception ex)
        {
            // The field is cleared so that a failed construction or Show does not block later
            // export requests.
            _poiExportWindow = null;
            DebugLog.Write($"OpenPoiExport failed: {ex}");
            return MessageBox.ShowAsync(this, ex.Message, "DorsaTia", MessageBoxIcon.Error);
        }
        return Task.CompletedTask;
    }
}
