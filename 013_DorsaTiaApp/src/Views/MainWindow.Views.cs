/*
 * Handles the main window's frame, its startup wiring and its shutdown. While the window is in
 * Normal state it records position and size, divides the root border's margin and size by the view
 * model's UI scale, and pushes the map control's bounds to the Mapsui navigator when they change.
 * On load it reads the view model from DataContext and subscribes map, list, editor and archive
 * events to redraw or window methods, then starts asynchronous initialization. On closing it saves
 * the recorded geometry and settings and cancels running downloads. The later methods offer
 * offline map setup, check for a relief pack, and route a map click to Street View coverage before
 * line or point handling.
 */
using Avalonia;
using Avalonia.Controls;
using DorsaTia.App.Services;
using Avalonia.Threading;
using System;
using System.Net.NetworkInformation;
using Avalonia.Interactivity;
using Avalonia.Input;
using DorsaTia.App.Localization;
using Avalonia.Platform.Storage;
using System.Linq;
using Mapsui.Projections;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.ViewModels.RouteEditor;
using DorsaTia.Core.Models;
using Avalonia.Controls.Shapes;
using Avalonia.Media;

namespace DorsaTia.App.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// Chrome-off-Fenster: Bounds-Event feuern nicht beim Moven — Position regelmäßig auffrischen.
    /// </summary>
    private void TrackNormalBounds()
    {
        // This runs on every call, before the state check, so it happens in maximized and
        // fullscreen states too.
        SpiegleVollbildInsAnsichtsmodell();

        // Only Normal state records geometry, so maximized or fullscreen sizes never overwrite the
        // values that OnClosing saves for restoring.
        if (WindowState != WindowState.Normal)
        {
            return;
        }
        // These three fields are what OnClosing passes to SaveWindowState, so a window closed
        // while maximized still saves its last normal geometry.
        _lastNormalPosition = Position;
        _lastNormalWidth = Width;
        _lastNormalHeight = Height;
    }

    /// <summary>
    /// Setzt OffScreenMargin als Rand des RootBorder. Bei UI-Skalierung wird der Rand durch den
    /// Faktor geteilt, damit er optisch gleich bleibt (siehe <c>MainWindowViewModel.UiScale</c>).
    /// </summary>
    private void ApplyOffScreenMargin()
    {
        // Does nothing until the RootBorder exists.
        if (RootBorder is null)
        {
            return;
        }
        Thickness margin = OffScreenMargin;
        // With no view model the factor is 1 and the margin is used unchanged.
        double faktor = _vm?.UiScale ?? 1.0;
        // Divides only for a positive factor that differs from 1; zero or negative leaves the
        // margin unscaled, which avoids dividing by zero. Example: margin 8 on every side with
        // UiScale 2 gives a border margin of 4.
        if (faktor > 0 && Math.Abs(faktor - 1.0) > 0.0001)
        {
            margin = new Thickness(margin.Left / faktor, margin.Top / faktor,
                                   margin.Right / faktor, margin.Bottom / faktor);
        }
        RootBorder.Margin = margin;
    }

    /// <summary>
    /// Setzt die Größe des RootBorder nach dem Layout-Pass auf die Client-Fläche abzüglich
    /// OffScreenMargin, geteilt durch den UI-Faktor.
    /// </summary>
    private void ApplyRootScalerSize()
    {
        if (RootBorder is null)
        {
            return;
        }
        // Posted at Loaded priority so that ClientSize reflects the finished layout pass.
        // RootBorder is checked again inside because the callback runs later.
        Dispatcher.UIThread.Post(() =>
        {
            if (RootBorder is null)
            {
                return;
            }
            Size client = ClientSize;
            double faktor = _vm?.UiScale ?? 1.0;
            // A non-positive factor falls back to 1 here. ApplyOffScreenMargin skips scaling in
            // that case, so both give unscaled values.
            if (faktor <= 0)
            {
                faktor = 1.0;
            }
            Thickness margin = OffScreenMargin;
            // Example: a 1200×800 client, an 8-unit margin on each side and factor 1.25 give
            // (1200−16)/1.25 = 947.2 wide and (800−16)/1.25 = 627.2 high.
            double verfuegbar_breit = (client.Width - margin.Left - margin.Right) / faktor;
            double verfuegbar_hoch = (client.Height - margin.Top - margin.Bottom) / faktor;
            // When the client area is no larger than its margins, the border keeps its previous
            // size.
            if (verfuegbar_breit <= 0 || verfuegbar_hoch <= 0)
            {
                return;
            }
            RootBorder.Width = verfuegbar_breit;
            RootBorder.Height = verfuegbar_hoch;
        }, Avalonia.Threading.DispatcherPriority.Loaded);
    }

    /// <summary>
    /// Hält die Mapsui-Viewport-Größe passend zur tatsächlich verfügbaren
    /// Map-Fläche (MapControl.Bounds). Mapsui's MapControl-LayoutUpdated
    /// triggert nicht immer SetSize, wenn Geschwister-Layout (Tooltip,
    /// Top-Bar) sich ändert — die Map-Position aber schon. Diese Safety-Net
    /// fragt einmal pro Layout-Pass aktiv ab.
    /// </summary>
    private void SubscribeMapViewportSync()
    {
        // Each call adds another anonymous handler that cannot be removed later. The caller shown
        // here is OnLoaded.
        MapControl.LayoutUpdated += (_, _) =>
        {
            var bounds = MapControl.Bounds;
            // Zero-sized bounds occur before the control has been laid out and are skipped.
            if (bounds.Width <= 0 || bounds.Height <= 0)
            {
                return;
            }
            var size = new Avalonia.Size(bounds.Width, bounds.Height);
            // Compares with the last size pushed, so SetSize and both refreshes run only when the
            // size really changes, not on every layout pass.
            if (size == _lastMapViewportSize)
            {
                return;
            }
            // The size is stored before the try, so a size whose SetSize call throws is not
            // retried until the bounds change again.
            _lastMapViewportSize = size;
            try
            {
                MapControl.Map.Navigator.SetSize(bounds.Width, bounds.Height);
                // Render erzwingen, sonst zeigt Mapsui erst beim nächsten
                // zufälligen Refresh die richtige Tile-Abdeckung.
                MapControl.RefreshData();
                MapControl.RefreshGraphics();
            }
            catch
            {
                // Safety-Net — niemals werfen.
            }
        };
    }

    // ── Event Handlers ────────────────────────────────────────────────────────

    private void OnClosing(object? sender, WindowClosingEventArgs e)
    {
        // Unsubscribes first so that no network callback reaches a window that is closing.
        System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;

        // Fensterzustand und Einstellungen beim Beenden sichern.

        var windowState = WindowState switch
        {
            WindowState.Maximized  => 2,
            WindowState.FullScreen => 3,
            _                      => 0  // Normal
        };
        // Saved state codes are 2 for Maximized, 3 for FullScreen and 0 otherwise, so Minimized is
        // saved as 0. The geometry is the last Normal-state values from TrackNormalBounds.
        _vm?.SaveWindowState(_lastNormalPosition.X, _lastNormalPosition.Y, _lastNormalWidth, _lastNormalHeight, windowState);
        // Both saves run before the download cancellation below, so a missing service provider
        // cannot skip them.
        _vm?.TrySaveLastSettings();

        // Laufende Kartendownloads abbrechen — registrierten Dienst holen
        // statt einen neuen zu bauen.
        try
        {
            // With no service provider, only the cancellation is skipped.
            var sp = App.Services;
            if (sp is null)
            {
                return;
            }
            // GetService returns null for an unregistered service, so each cancel call is skipped
            // in that case. The empty catch keeps a failing cancel from interrupting the close.
            sp.GetService<OfflineDownloadService>()?.RequestCancelAll();
            sp.GetService<DorsaTia.Valhalla.ValhallaTileCatalog>()?.CancelInFlightDownloads();
            sp.GetService<DorsaTia.Core.OfflineMaps.DisplayMapCatalog>()?.CancelInFlightDownloads();
        }
        catch
        {
        }
    }
    /// <summary>
    /// On Linux this removes the system decorations and shows the LinuxCaptionButtons panel, whose
    /// click handlers follow. If the panel is not found, only the decorations are removed.
    /// </summary>
    private void SetUpLinuxChrome()
    {
        // Unter Linux eigene Titelleiste statt der Systemdekoration.
        if (!OperatingSystem.IsLinux())
        {
            return;
        }
        SystemDecorations = SystemDecorations.None;
        if (this.FindControl<StackPanel>("LinuxCaptionButtons") is StackPanel caption)
        {
            caption.IsVisible = true;
        }
    }

    private void OnCaptionMinimizeClick(object? sender, RoutedEventArgs e)
        => WindowState = WindowState.Minimized;

    /// <summary>
    /// Toggles between Maximized and Normal; from any state other than Maximized it goes to
    /// Maximized. The glyph is then redrawn to match.
    /// </summary>
    private void OnCaptionMaximizeClick(object? sender, RoutedEventArgs e)
    {
        WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        AktualisiereMaximierenGlyph();
    }

    private void OnCaptionCloseClick(object? sender, RoutedEventArgs e)
        => Close();

    private void AktualisiereMaximierenGlyph()
    {
        // Maximiert: zwei überlappende Rahmen — sonst: ein Rahmen
        if (this.FindControl<Avalonia.Controls.Shapes.Path>("CaptionMaximizeGlyph") is not { } glyph)
        {
            return;
        }
        // In Maximized state the glyph is two offset frames inside a 10×10 area; otherwise it is a
        // single 10×10 frame.
        glyph.Data = Geometry.Parse(WindowState == WindowState.Maximized
            ? "M 0,3 H 7 V 10 H 0 Z M 3,3 V 0 H 10 V 7 H 7"
            : "M 0,0 H 10 V 10 H 0 Z");
    }

    /// <summary>
    /// Only the left button counts; other buttons leave the event unhandled.
    /// </summary>
    private void OnTitleBarPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // Ziehen verschiebt das Fenster, Doppelklick wechselt Normal↔Maximiert — ohne System-Titelzeile
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            return;
        }
        // A double click toggles Maximized and Normal and is marked handled, so no drag begins.
        if (e.ClickCount >= 2)
        {
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
            e.Handled = true;
            return;
        }
        // Hands the drag to the platform, which moves the window in place of the missing system
        // title bar.
        BeginMoveDrag(e);
    }

    /// <summary>
    /// Stellt den gespeicherten Fensterzustand wieder her.
    /// </summary>
    public void ApplyRestoredWindowState()
    {
        // Reads _vm from DataContext here so that restoring does not depend on OnLoaded having
        // run.
        _vm = DataContext as ViewModels.MainWindowViewModel;
        RestoreWindowState();
    }

    private void OnLoaded(object? sender, RoutedEventArgs e)
    {
        _vm = DataContext as ViewModels.MainWindowViewModel;
        // The setup calls run in this fixed sequence each time Loaded fires. The view-model
        // subscriptions below happen only when DataContext is a MainWindowViewModel.
        WireTdMacFamilies();
        SetupMapLayer();
        SetupMapInteraction();
        AddScaleBar();
        ApplyOffScreenMargin();
        ApplyRootScalerSize();
        SubscribeMapViewportSync();
        InitializePoiMapIntegration();
        WireShellHooks();
        WireZwischenablageHooks();
        WireTrackRouteHooks();
        WireConnectedRoutesHooks();
        WireAnimationHooks();
        WireVideoRenderHooks();
        WireExportAlleRoutenHooks();
        WireUntergrundHooks();

        // Without a view model, none of the event wiring, map probes or InitializeAsync run.
        if (_vm is not null)
        {
            _vm.Search.OpenResultWindowRequested += ShowSearchResultWindow;
            _vm.Search.OpenInternalBrowserRequested += OpenInternalBrowserWindow;
            // Any change to the track or route collections, or to their SelectedItem, redraws the
            // map routes through UpdateMapRoutes.
            _vm.TrackList.Items.CollectionChanged += (_, _) => UpdateMapRoutes();
            _vm.RoutesList.Items.CollectionChanged += (_, _) => UpdateMapRoutes();
            _vm.TrackList.PropertyChanged += (_, args) =>
            {
                if (args.PropertyName == "SelectedItem")
                {
                    UpdateMapRoutes();
                }
            };
            _vm.RoutesList.PropertyChanged += (_, args) =>
            {
                if (args.PropertyName == "SelectedItem")
                {
                    UpdateMapRoutes();
                }
            };
            _vm.Map.LayerChanged += OnMapModeChanged;
            _vm.Map.TerrainReliefToggled += OnTerrainReliefToggled;
            _vm.Map.CurvyOverlayToggled += RebuildMapLayersPreservingViewport;
            _vm.Map.CurvyOverlayTeardownRequested += TeardownCurvyOverlayLayer;
            // Vor dem Ersetzen der installierten CURVY-Datei den Overlay-Layer abbauen — sonst bleibt
            // die Datei durch die offene Verbindung gesperrt und kann nicht ersetzt werden.
            DorsaTia.Core.OfflineMaps.DisplayMapCatalog.BeforeReplaceInstalledFile = regionId =>
            {
                // A static hook on DisplayMapCatalog that acts only for the "curvy" region.
                if (regionId != "curvy")
                {
                    return;
                }
                // Invoke at Send priority makes the calling thread wait, for up to 5 seconds,
                // while the overlay is torn down on the UI thread. This lets the connection
                // release the file before it is replaced.
                Dispatcher.UIThread.Invoke(TeardownCurvyOverlayLayer, DispatcherPriority.Send, System.Threading.CancellationToken.None, TimeSpan.FromSeconds(5));
            };
            // The map view model gets these checks as delegates, so it can ask the view about
            // installed CURVY data when needed.
            _vm.Map.CurvyDataInstalledProbe = IsCurvyDataInstalled;
            _vm.Map.CurvyScenicLayerProbe = HasCurvyScenicLayer;
            _vm.Map.ScenicPackageRequired += OnScenicPackageRequired;
            _vm.Map.CurvyPackageRequired += OnCurvyPackageRequired;
            _vm.Map.ScenicLayerMissing += OnScenicLayerMissing;
            _vm.Map.SyncCurvyTiersFromSettings();
            _vm.Map.StreetViewCoverageToggled += OnStreetViewCoverageToggled;
            _vm.Map.CoverageFramesToggled += RebuildCoverageOverlay;
            MapControl.Map.Navigator.ViewportChanged += OnQuickOfflineViewportChanged;
            // Renderer einmalig für die Offline-Beschriftungen registrieren.
            DorsaTia.App.Maps.OfflineLabelOverlay.RegisterRenderer(MapControl.Renderer);
            _vm.OfflineKarteDecktAusschnittAb = OfflineKarteDecktAusschnitt;
            // Einheitenwechsel im UI-Thread anwenden — vorher abmelden, damit der Handler nur einmal hängt
            DorsaTia.Core.Helpers.Einheiten.Geaendert -= WendeEinheitAnImUiThread;
            // Removing the handler first keeps it attached exactly once even when Loaded fires
            // again. WendeEinheitAn then applies the current unit immediately.
            DorsaTia.Core.Helpers.Einheiten.Geaendert += WendeEinheitAnImUiThread;
            WendeEinheitAn();
            _vm.Map.QuickOfflineSelectionChanged += OnQuickOfflineSelectionChanged;

            _vm.PropertyChanged += (_, args) =>
            {
                if (args.PropertyName == "IsDarkTheme")
                {
                    // Each property change is matched by name; other properties are ignored.
                    ApplyTheme();
                }
                else if (args.PropertyName == "UiScale")
                {
                    ApplyOffScreenMargin();
                    ApplyRootScalerSize();
                }
                else if (args.PropertyName == "IsElevationVisible")
                {
                    // Changing IsElevationVisible opens or closes the inspector window to match.
                    if (_vm.IsElevationVisible)
                    {
                        OpenInspectorWindow();
                    }
                    else
                    {
                        CloseInspectorWindow();
                    }
                    // Höhenmarker nur bei sichtbarem Profil auf den aktuellen Profilpunkt setzen
                    var plan = _vm.CurrentItem?.Points;
                    // The marker gets a point only while the profile is visible and ProfileIndex
                    // is in 0..Count−1; otherwise it gets null. Example: with 120 points, index
                    // 120 gives null.
                    UpdateElevationMarker(_vm.IsElevationVisible && plan != null && _vm.ProfileIndex >= 0 && _vm.ProfileIndex < plan.Count
                        ? plan[_vm.ProfileIndex]
                        : (GeoLocation?)null);
                }
                else if (args.PropertyName == "IsInspectorViewActive")
                {
                    // Höhenmarker auf den aktuellen Profilpunkt setzen
                    var plan = _vm.CurrentItem?.Points;
                    // Unlike the elevation case, this does not check IsElevationVisible.
                    UpdateElevationMarker(plan != null && _vm.ProfileIndex >= 0 && _vm.ProfileIndex < plan.Count
                        ? plan[_vm.ProfileIndex]
                        : (GeoLocation?)null);
                }
            };

            _vm.ElevationPositionChanged += loc => UpdateElevationMarker(loc);
            _vm.QuickRouting.PropertyChanged += (_, args) =>
            {
                if (args.PropertyName == "IsActive")
                {
                    UpdateQuickRoutingWindowState(_vm.QuickRouting.IsActive);
                }
            };
            // PropertyChanged reports only changes, so an elevation view that is already visible
            // at load is opened here, after layout at Loaded priority.
            if (_vm.IsElevationVisible)
            {
                Dispatcher.UIThread.Post(OpenInspectorWindow, Avalonia.Threading.DispatcherPriority.Loaded);
            }

            _vm.Map.RoutePoints.CollectionChanged += (_, _) =>
            {
                // Route point changes are redrawn only in route edit mode.
                if (_vm.Map.IsRouteEditMode)
                {
                    UpdateEditRoute();
                }
            };

            _vm.QuickRouting.Changed += UpdateQuickRouteLayers;
            _vm.ShapingPointSizeChanged += UpdateMapRoutes;
            _vm.ShowAllRoutesChanged += UpdateMapRoutes;
            _vm.OpenLicenseUtilityRequested += () => OnLicenseUtilityClick(this, new RoutedEventArgs());
            _vm.TrackEditor.PinsChanged += UpdateTrackEditPins;
            _vm.TrackEditor.AutoZoomToPointRequested += (lat, lon) =>
            {
                // FromLonLat takes longitude first, so the handler's (lat, lon) arguments are
                // passed in swapped order.
                var (gmx, gmy) = SphericalMercator.FromLonLat(lon, lat);
                MapControl.Map.Navigator.CenterOn(new Mapsui.MPoint(gmx, gmy));
            };

            _vm.FitToViewRequested += () =>
            {
                // Fitting needs at least two points; a single point or other target types do
                // nothing.
                if (_vm.FitToViewTarget is ViewModels.RouteItemViewModel r && r.Points.Count >= 2)
                {
                    // lat/lon → Mapsui-Koordinaten
                    var coords = r.Points.Select(p => SphericalMercator.FromLonLat(p.Longitude, p.Latitude)).ToList();
                    FitMapToPoints(coords, 0);
                }
            };

            _vm.CenterAndZoomRequested += (loc, zoomLevel) =>
            {
                // The view model's center is updated as well as the navigator, so both hold the
                // new location.
                _vm.Map.CenterLatitude = loc.Latitude;
                _vm.Map.CenterLongitude = loc.Longitude;

                var (gmx, gmy) = SphericalMercator.FromLonLat(loc.Longitude, loc.Latitude);
                var map = MapControl.Map;
                var resolutions = map.Navigator.Resolutions;
                // zoomLevel indexes the navigator's resolution table. If the table has too few
                // entries, the current resolution is kept and the map only recenters. Example:
                // zoomLevel 12 with 20 resolutions uses resolutions[12].
                var targetResolution = resolutions is not null && resolutions.Count > zoomLevel
                    ? resolutions[zoomLevel]
                    : map.Navigator.Viewport.Resolution;
                map.Navigator.CenterOnAndZoomTo(new Mapsui.MPoint(gmx, gmy), targetResolution);

                // Bei gepinntem Suchfenster das Hauptfenster in den Vordergrund holen, damit der Klick auf der Karte sichtbar bleibt.
                if (_searchResultWindow?.IsVisible == true)
                {
                    // The main window is brought forward only when the search result window is
                    // visible and pinned.
                    if (_vm?.Search.Result.IsPinned == true)
                    {
                        this.Activate();
                    }
                }
            };

            // Existing items get the selection handler here, and items added later get it through
            // the CollectionChanged handler below.
            foreach (var item in _vm.TrackList.Items)
            {
                item.PropertyChanged += OnTrackItemIsSelectedChanged;
            }

            _vm.TrackList.Items.CollectionChanged += (_, args) =>
            {
                if (args.NewItems is not null)
                {
                    foreach (var item in args.NewItems.OfType<ViewModels.RouteItemViewModel>())
                    {
                        item.PropertyChanged += OnTrackItemIsSelectedChanged;
                    }
                }
            };

            _vm.RouteEditor.CurrentRoutePointChanged += (point) =>
            {
                // Auto-zoom is suppressed only while UpdateMapRoutes runs; the finally resets the
                // flag even if the redraw throws.
                _suppressAutoZoom = true;
                try
                {
                    UpdateMapRoutes();
                }
                finally
                {
                    _suppressAutoZoom = false;
                }

                // Auto-Zoom zum ausgewählten Routenpunkt (Zoomstufe 15)
                if (point is not null && _vm.RouteEditor.IsAutoZoomEnabled)
                {
                    var (gmx, gmy) = SphericalMercator.FromLonLat(point.Longitude, point.Latitude);
                    var map = MapControl.Map;
                    var resolutions = map.Navigator.Resolutions;
                    // Uses a fixed zoom step of 15 when the resolution table has more than 15
                    // entries; otherwise the current resolution is kept.
                    var targetResolution = resolutions is not null && resolutions.Count > 15
                        ? resolutions[15]
                        : map.Navigator.Viewport.Resolution;
                    map.Navigator.CenterOnAndZoomTo(new Mapsui.MPoint(gmx, gmy), targetResolution);
                }
            };

            _vm.RouteEditor.LocationSearchRequested += OnRouteEditorLocationSearch;
            _vm.RouteEditor.EditCommentRequested += OnRouteEditorEditComment;
            _vm.Archive.BrowseRootRequested += OnArchiveBrowseRootRequested;
            _vm.Archive.OpenInExplorerRequested += OnArchiveOpenInExplorerRequested;
            _vm.Archive.CreateFolderRequested += OnArchiveCreateFolderRequested;
            _vm.Archive.RenameFolderRequested += OnArchiveRenameFolderRequested;
            _vm.Archive.ImportRequested += OnArchiveImportRequested;
            _vm.Archive.DeleteSelectedRequested += OnArchiveDeleteSelectedRequested;

            _vm.Archive.PropertyChanged += (_, args) =>
            {
                if (args.PropertyName != "SelectedItem")
                {
                    return;
                }
                // Times SetPreview and writes the duration to the debug log.
                var sw = System.Diagnostics.Stopwatch.StartNew();
                _vm.SetPreview(_vm.Archive.SelectedItem);
                sw.Stop();
                DebugLog.Write($"[Perf] SetPreview: {sw.ElapsedMilliseconds} ms");
            };

            // A second PropertyChanged subscription; both handlers receive every change, and each
            // filters by property name.
            _vm.PropertyChanged += (_, args) =>
            {
                if (args.PropertyName != "PreviewItem")
                {
                    return;
                }
                var sw = System.Diagnostics.Stopwatch.StartNew();
                UpdatePreviewOverlay();
                sw.Stop();
                var pointCount = _vm.PreviewItem?.Points.Count ?? 0;
                var perfMessage = $"Preview ({pointCount} Pkt): {sw.ElapsedMilliseconds} ms";
                DebugLog.Write("[Perf] " + perfMessage);
                // Statusleiste nur bei nicht-leerer Vorschau — beim Leeren behält der Status
                // den vorherigen Stand.
                if (_vm.PreviewItem is not null)
                {
                    _vm.StatusText = perfMessage;
                }
            };

            // Started without awaiting, so exceptions from InitializeAsync are not observed here.
            _ = InitializeAsync();
        }
    }

    private async System.Threading.Tasks.Task InitializeAsync()
    {
        if (_vm is null)
        {
            return;
        }

        // The archive is initialized before the last settings are restored, and the initial
        // selection comes after that. The welcome page or offline offer comes last.
        await _vm.Archive.InitializeAsync();
        await _vm.TryRestoreLastSettingsAsync();
        await ApplyInitialSelectionOrFocusAsync();

        ShowWelcomePageIfUnlicensed();
    }

    private void ShowWelcomePageIfUnlicensed()
    {
        // When the welcome page is not needed, offline setup is offered automatically with
        // vomMenue false, so it stays silent when nothing can be done.
        if (!Helpers.WelcomePage.ShouldShowAtStartup())
        {
            _ = OfferOfflineSetupAsync(false);
            return;
        }
        ShowWelcomePage();
        // The subscription is made only when ShowWelcomePage left a browser window open.
        var browser = _internalBrowserWindow;
        if (browser is not null)
        {
            browser.PropertyChanged += OnWelcomeBrowserPropertyChanged;
        }
    }

    /// <summary>
    /// The Street View coverage test runs first, and a hit ends click handling. A failure in either
    /// step is traced rather than thrown, and a failed coverage test falls through to line and
    /// point handling.
    /// </summary>
    private async System.Threading.Tasks.Task SchliesseKartenKlickAbAsync(global::Avalonia.Point bildschirmPunkt, DorsaTia.Core.Models.GeoLocation ort, bool popupBereitsGesetzt, bool warRechtsklick)
    {
        try
        {
            if (await TrafStreetViewAbdeckungAsync(bildschirmPunkt, ort, warRechtsklick))
            {
                return;
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("Street-View-Abdeckung: Treffertest fehlgeschlagen: " + ex.Message, "Warning");
        }
        try
        {
            VerarbeiteKartenKlickAufLinieOderPunkt(bildschirmPunkt, ort, popupBereitsGesetzt, warRechtsklick);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("VerarbeiteKartenKlickAufLinieOderPunkt fehlgeschlagen: " + ex, "Error");
        }
    }

    private void OnStreetViewCoverageToggled()
    {
        if (_vm?.Map.IsStreetViewCoverageOn != true)
        {
            // Turning coverage off empties the hit tester's store before the layers are rebuilt.
            _streetViewCoverageHitTest?.VorratLeeren();
        }
        RebuildMapLayersPreservingViewport();
    }

    private async System.Threading.Tasks.Task<bool> TrafStreetViewAbdeckungAsync(Avalonia.Point bildschirmPunkt, DorsaTia.Core.Models.GeoLocation ort, bool warRechtsklick)
    {
        if (_vm?.Map.IsStreetViewCoverageOn != true)
        {
            return false;
        }
        // Right clicks and route point hits within 35.0 are left to the other click handling.
        if (warRechtsklick)
        {
            return false; // Rechtsklick = Radius-Punkt, Popup hat Vorrang
        }
        if (TrefferAufRoutenPunkt(bildschirmPunkt, 35.0) is not null)
        {
            return false; // Routenpunkt hat Vorrang
        }
        // Created on first use and reused afterwards; its store is emptied when coverage is
        // switched off.
        _streetViewCoverageHitTest ??= new StreetViewCoverageHitTest();
        var zoom = ZoomLevelFromResolution(MapControl.Map.Navigator.Viewport.Resolution);
        // The zoom level comes from the current resolution, so the same click can hit or miss
        // depending on zoom.
        bool getroffen = await _streetViewCoverageHitTest.HitTestAsync(ort.Latitude, ort.Longitude, zoom);
        if (!getroffen)
        {
            return false;
        }
        OpenStreetViewDock(ort, 0);
        return true;
    }

    private async void OnTerrainReliefToggled()
    {
        try
        {
            // When online relief is switched on, no offline hillshade is installed and no pack
            // could be obtained, relief is hidden again and the layers are not rebuilt.
            if (_vm?.Map.IsOnlineTerrainReliefOn == true
                && Maps.OfflineHillshadeTileSource.InstalledPath(App.Services.GetRequiredService<DorsaTia.Core.OfflineMaps.DisplayMapCatalog>()) is null
                && !await EnsureReliefPackAsync())
            {
                _vm.Map.HideTerrainReliefCommand.Execute(null);
                return;
            }
        }
        catch (Exception ex)
        {
            // An exception is only traced; the layers are still rebuilt below.
            System.Diagnostics.Trace.WriteLine("OnTerrainReliefToggled fehlgeschlagen: " + ex.Message);
        }
        RebuildMapLayers();
    }

    private async System.Threading.Tasks.Task<bool> EnsureReliefPackAsync()
    {
        var setup = App.Services.GetRequiredService<Services.OfflineSetupService>();
        var catalog = App.Services.GetRequiredService<DorsaTia.Core.OfflineMaps.DisplayMapCatalog>();
        // Without internet, an information box is shown and false is returned without opening the
        // setup window.
        if (!await setup.IsInternetAvailableAsync())
        {
            await Helpers.MessageBox.ShowAsync(this, Loc.Instance["Setup_ReliefNeedsInternet"], Loc.Instance["Setup_Title"], Helpers.MessageBoxIcon.Information);
            return false;
        }
        var item = new OfflineSetupItem(OfflineSetupItemKind.HillshadeData, null, Loc.Instance["Setup_HillshadeData"], 374341632);
        // Opens a modal setup window for a single hillshade item and waits for it to close.
        var window = new OfflineSetupWindow(new ViewModels.OfflineSetupViewModel(setup, new[] { item })) { OpenManager = ZeigeKartenverwaltung };
        await window.ShowDialog(this);
        // The result is read from disk after the dialog closes, so a cancelled or failed download
        // returns false.
        return Maps.OfflineHillshadeTileSource.InstalledPath(catalog) is not null;
    }

    private async void OnOfflineSetupMenuClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        await OfferOfflineSetupAsync(true);
    }

    /// <summary>
    /// vomMenue true comes from the menu and shows messages for no internet or nothing missing. The
    /// automatic run stays silent and also stops when NeverAskAgain is set or offline mode is
    /// active.
    /// </summary>
    private async System.Threading.Tasks.Task OfferOfflineSetupAsync(bool vomMenue = false)
    {
        try
        {
            // Nach übernommenen geteilten Offline-Daten die Abdeckung und die Kartenlayer neu aufbauen.
            if (!vomMenue && await Services.SharedOfflineData.OfferAsync(this))
            {
                OfflineMapsForCoverage()?.BuildFromDefaultCatalog();
                RebuildMapLayers();
            }
            var setup = App.Services.GetRequiredService<OfflineSetupService>();
            if (!vomMenue)
            {
                if (setup.NeverAskAgain)
                {
                    return;
                }
                // Im Offline-Modus nicht nachfragen
                if (DorsaTia.Core.Services.AzureMapsRoadNameResolver.IsOfflineModeActive)
                {
                    return;
                }
            }
            if (!await setup.IsInternetAvailableAsync())
            {
                if (vomMenue)
                {
                    await Helpers.MessageBox.ShowAsync(this, Loc.Instance["R3K_Setup_NoInternet"], Loc.Instance["Setup_Title"], Helpers.MessageBoxIcon.Information);
                }
                return;
            }

            // With a view model the plan is built for the current map center; otherwise the
            // overload without a position is used.
            var plan = _vm is not null
                ? await setup.BuildPlanAsync(_vm.Map.CenterLongitude, _vm.Map.CenterLatitude)
                : await setup.BuildPlanAsync();
            if (plan.Count == 0)
            {
                if (vomMenue)
                {
                    await Helpers.MessageBox.ShowAsync(this, Loc.Instance["R3K_Setup_NothingMissing"], Loc.Instance["Setup_Title"], Helpers.MessageBoxIcon.Information);
                }
                return;
            }
            // An already open setup window is activated instead of opening a second one.
            if (OfflineSetupWindow.ActivateExisting())
            {
                return;
            }
            // Kurz abwarten, falls gerade ein anderer Vorgang noch einen Balken führt
            var deadline = DateTime.UtcNow + TimeSpan.FromSeconds(30);
            // Polls every 250 ms for at most 30 seconds (up to 120 checks) while another progress
            // bar is open, then opens the dialog either way.
            while (ProgressInfoManager.Current.IsOpen && DateTime.UtcNow < deadline)
            {
                await System.Threading.Tasks.Task.Delay(250);
            }
            var dialog = new OfflineSetupWindow(new ViewModels.OfflineSetupViewModel(setup, plan))
            {
                OpenManager = ZeigeKartenverwaltung,
            };
            // Abdeckung und Kartenlayer nach dem Schließen neu aufbauen
            dialog.Closed += (_, _) =>
            {
                OfflineMapsForCoverage()?.BuildFromDefaultCatalog();
                RebuildMapLayers();
            };
            // Shown without waiting, so this method returns while the dialog is still open.
            dialog.Show(this);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("OfferOfflineSetupAsync fehlgeschlagen: " + ex.Message);
        }
    }

    private void ShowWelcomePage()
    {
        var pfad = Helpers.WelcomePage.GetFileUri(null);
        // An empty path means the page could not be provided; the status text reports it and no
        // browser window opens.
        if (string.IsNullOrEmpty(pfad))
        {
            DorsaTia.App.Services.DebugLog.Write("[Editionen] Seite konnte nicht bereitgestellt werden (eingebettete Ressource fehlt?).");
            if (_vm is not null)
            {
                _vm.StatusText = Loc.Instance["Setup_PageUnavailable"];
            }
            return;
        }
        OpenInternalBrowserWindow(pfad, Loc.Instance["Menu_EditionsAndCosts"], null);
    }

    private void OnEditionsAndCostsClick(object? sender, RoutedEventArgs e)
    {
        ShowWelcomePage();
    }
}
