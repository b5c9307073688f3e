/*
 * Ties the main window to the Street View dock, the surface tile overlay, the bottom panel row,
 * the route and track version windows, the rename, merge and viewer dialogs, and the garage
 * window. Street View has two directions. Map-side requests move the pegman and compass at once
 * but load the view only through a 200 ms debounce timer. Live fixes from the view move the map
 * without reloading the view. The shared flag _streetViewCoupling blocks feedback between these
 * two paths while either is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Gpx;

namespace DorsaTia.App.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// Trackpunkte des aktuellen Tracks als flache Liste.
    /// </summary>
    private IList<GpxTrackPoint> TrackPunkteFuerStreetView()
    {
        // Flattens all segments in order into one list; returns null when no track is current.
        var aktuellerTrack = AktuellerTrack();
        return aktuellerTrack?.Segments.SelectMany(s => s.TrackPoints).ToList();
    }

    /// <summary>
    /// Routenpunkte der gerade geoeffneten Route.
    /// <para>
    /// Gibt es keine Route oder keine Routenpunkte ausser den selbst gesetzten Wegpunkten,
    /// ist das Ergebnis <c>null</c>.
    /// </para>
    /// </summary>
    private IList<GpxRoutePoint> RoutenPunkteFuerStreetView()
    {
        RouteItemViewModel route = _vm?.RoutesList.SelectedItem;
        GpxRoute model = route?.SourceRoute;
        if (model == null)
            return null;

        // A route whose points are all the user's own waypoints has no computed course to follow.
        // For example, 5 route points with 5 real waypoint indices give null, while 12 points with
        // 3 waypoints return all 12.
        if (route.RealWaypointFullIndices.Count >= model.RoutePoints.Count)
            return null;

        return model.RoutePoints;
    }

    /// <summary>
    /// Bringt die Sicht (und damit Maennchen und Randkompass) an eine Stelle.
    /// <para>
    /// Maennchen und Randkompass folgen sofort. Das Laden der Sicht wird gesammelt:
    /// nur der <b>letzte</b> Auftrag geht hin, wenn innerhalb kurzer Zeit nichts Neues kommt.
    /// </para>
    /// </summary>
    private void NavigateStreetViewTo(DorsaTia.Core.Models.GeoLocation loc, double heading = 0)
    {
        // Without a dock there is nothing to drive, so not even the pegman or compass is updated.
        if (StreetViewDock == null) return;

        // Stored first so that a later bearing change on the ring, or a live fix compared against
        // it, uses this position even before the view has loaded.
        _streetViewCurrentLocation = loc;
        UpdateStreetViewPegman(loc);
        // Kompass jetzt: er steht fest, auch wenn die Aufnahme noch auf sich warten laesst.
        if (loc == null) _streetViewOrientationVm.Clear();
        else _streetViewOrientationVm.ApplyBearing(heading);
        RefreshStreetViewActionStates();

        // Only the latest target is kept. Stopping and restarting the timer restarts the 200 ms
        // wait, so three calls 80 ms apart load once, 200 ms after the third, at the third target.
        _streetViewNaechstesZiel = (loc, heading);
        (_streetViewSammelTakt ??= ErzeugeStreetViewSammelTakt()).Stop();
        _streetViewSammelTakt.Start();
    }

    /// <summary>
    /// Sammeltakt: 200 ms nach dem letzten Auftrag wird die Sicht geladen.
    /// </summary>
    private Avalonia.Threading.DispatcherTimer ErzeugeStreetViewSammelTakt()
    {
        // The timer is created once and reused by every later NavigateStreetViewTo call through
        // the ??= above.
        Avalonia.Threading.DispatcherTimer takt = new Avalonia.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
        takt.Tick += (_, _) =>
        {
            // The timer stops itself, so each burst of requests causes exactly one load.
            takt.Stop();
            (DorsaTia.Core.Models.GeoLocation Loc, double Heading)? auftrag = _streetViewNaechstesZiel;
            // The target is cleared before loading, so a tick with nothing pending does nothing.
            _streetViewNaechstesZiel = null;
            if (auftrag == null || StreetViewDock == null) return;

            // While the flag is set, OnStreetViewLiveFixChanged ignores reports, so a position
            // reported during this load is not fed back to the map.
            _streetViewCoupling = true;
            try
            {
                StreetViewDock.Vm.NavigateTo(auftrag.Value.Loc, auftrag.Value.Heading);
            }
            catch (Exception ex)
            {
                DebugLog.Write("[StreetView] Laden fehlgeschlagen: " + ex.Message);
            }
            finally
            {
                _streetViewCoupling = false;
            }
        };
        return takt;
    }

    /// <summary>
    /// Die <b>Karte folgt der Sicht</b>: meldet die Sicht eine neue Position, werden Karte,
    /// Maennchen und Kompass nachgezogen, ohne die Sicht neu zu laden.
    /// </summary>
    private void OnStreetViewLiveFixChanged(DorsaTia.App.ViewModels.StreetViewFix fix, bool browserHatFokus)
    {
        // When AufDemUiFaden.Sicher returns false, processing stops here; it is handed the same
        // call with the same arguments.
        if (!AufDemUiFaden.Sicher(() => OnStreetViewLiveFixChanged(fix, browserHatFokus))) return;
        // Reports are dropped while Street View is off or while either coupling path is already
        // running.
        if (!_streetViewActive || _streetViewCoupling) return;
        // Nur Meldungen, waehrend der Browser den Fokus hat.
        if (!browserHatFokus) return;
        try
        {
            var loc = new DorsaTia.Core.Models.GeoLocation(fix.Latitude, fix.Longitude);
            if (!DorsaTia.App.ViewModels.StreetViewUrlBuilder.IsValid(loc)) return;

            // Positions closer than 0.00001 degrees count as unchanged. Turning in place then only
            // moves the compass and does not recenter the map.
            if (IsSameStreetViewLocation(_streetViewCurrentLocation, loc))
            {
                _streetViewOrientationVm.ApplyBearing(fix.Bearing);
                return;
            }

            // Setting the flag prevents the updates below from starting another round of feedback.
            _streetViewCoupling = true;
            try
            {
                // View moves pegman. Never navigate here.
                _streetViewCurrentLocation = loc;
                if (StreetViewDock != null)
                {
                    // Location and Heading are assigned directly rather than through NavigateTo,
                    // so the view is not reloaded at the position it has just reported.
                    StreetViewDock.Vm.Location = loc;
                    StreetViewDock.Vm.Heading = DorsaTia.App.ViewModels.StreetViewUrlBuilder.NormalizeHeading(fix.Bearing);
                }

                CenterMapOnStreetViewLocation(loc);
                UpdateStreetViewPegman(loc);
                _streetViewOrientationVm.ApplyBearing(fix.Bearing);
                RefreshStreetViewActionStates();
            }
            finally
            {
                _streetViewCoupling = false;
            }
        }
        catch (Exception ex)
        {
            DebugLog.Write("[StreetView] Rueckkopplung aus der Sicht fehlgeschlagen: " + ex.Message);
        }
    }

    /// <summary>
    /// Blickrichtung am Ring gesetzt: die Sicht an derselben Stelle mit der neuen Richtung laden.
    /// </summary>
    private void OnStreetViewBearingCommitted(double bearing)
    {
        if (!_streetViewActive) return;

        // Falls back to the view model's location when no position has been stored yet. With
        // neither available, the bearing is dropped.
        DorsaTia.Core.Models.GeoLocation loc = _streetViewCurrentLocation ?? StreetViewDock?.Vm.Location;
        if (loc == null) return;

        try
        {
            // Goes through the debounce, so quick drags on the ring load only the final direction.
            NavigateStreetViewTo(loc, bearing);
        }
        catch (Exception ex)
        {
            DebugLog.Write("[StreetView] Blickrichtung setzen fehlgeschlagen: " + ex.Message);
        }
    }

    private static bool IsSameStreetViewLocation(DorsaTia.Core.Models.GeoLocation a, DorsaTia.Core.Models.GeoLocation b)
    {
        // Null never matches, so the first fix after a reset always counts as a move.
        if (a == null || b == null) return false;
        // The tolerance is 0.00001 degrees per axis, which is about 1.1 m in latitude.
        return Math.Abs(a.Latitude - b.Latitude) < 0.00001
            && Math.Abs(a.Longitude - b.Longitude) < 0.00001;
    }

    private void UpdateStreetViewPegman(DorsaTia.Core.Models.GeoLocation loc)
    {
        try
        {
            // The pegman is removed whenever Street View is off or the location is missing or
            // invalid, so it never remains at a stale spot.
            if (!_streetViewActive || loc == null || !DorsaTia.App.ViewModels.StreetViewUrlBuilder.IsValid(loc))
            {
                Pegman.Remove();
                return;
            }

            Pegman.Show(loc.Latitude, loc.Longitude);
            MapControl.RefreshGraphics();
        }
        catch (Exception ex)
        {
            DebugLog.Write("[StreetView] Maennchen zeichnen fehlgeschlagen: " + ex.Message);
        }
    }

    private void RefreshStreetViewActionStates()
    {
        StreetViewDockView dock = StreetViewDock;
        if (dock == null) return;
        // Posted to the UI thread so that the dock's view model is written there regardless of
        // which thread calls this.
        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            // A missing list, selection, route or point list counts as 0 points. With 0 points,
            // both route flags are false. With 1 point, a route is open but no via point can be
            // inserted. With 2 or more, both flags are true.
            int routenpunkte = _vm?.RoutesList?.SelectedItem?.SourceRoute?.RoutePoints?.Count ?? 0;
            dock.Vm.HasOpenRoute = routenpunkte >= 1;
            dock.Vm.CanInsertViaPoint = routenpunkte >= 2;
            dock.Vm.IsDatabaseAvailable = _vm?.IsDatabaseAvailable ?? false;
        });
    }

    private void CenterMapOnStreetViewLocation(DorsaTia.Core.Models.GeoLocation loc)
    {
        try
        {
            // The map works in spherical Mercator, so degrees are projected first. FromLonLat
            // takes longitude before latitude.
            var (mercX, mercY) = Mapsui.Projections.SphericalMercator.FromLonLat(loc.Longitude, loc.Latitude);
            MapControl.Map.Navigator.CenterOn(new Mapsui.MPoint(mercX, mercY));
        }
        catch (Exception ex)
        {
            DebugLog.Write("[StreetView] Karte zentrieren fehlgeschlagen: " + ex.Message);
        }
    }

    /// <summary>Anzeige der Oberflaechenkacheln, einmal angelegt und dann wiederverwendet.</summary>
    private DorsaTia.Core.Maps.SurfaceTileAnzeige Oberflaechenkacheln()
    {
        // Built once. Later calls, including the show, hide and abort buttons, share the same
        // instance and therefore its running state.
        if (_oberflaechenKacheln != null) return _oberflaechenKacheln;

        System.IServiceProvider dienste = App.Services;
        DorsaTia.Core.Services.IPlatformService plattform = dienste?.GetService<DorsaTia.Core.Services.IPlatformService>();
        // If no service provider or no platform service is available, the desktop service supplies
        // the app data folder.
        string ordner = plattform?.GetAppDataFolder()
            ?? new DorsaTia.App.Platform.DesktopPlatformService().GetAppDataFolder();
        string daten = DorsaTia.App.Platform.DesktopPlatformService.SurfaceDataFolderOf(ordner, true);
        var anzeige = new DorsaTia.Core.Maps.SurfaceTileAnzeige(
            new DorsaTia.App.Services.SurfaceTileLayerManager(MapControl.Map),
            new DorsaTia.Core.Maps.SurfaceTileOrdner(daten));
        // The display's events are marshalled to the UI thread before the button states are
        // updated or a notice is shown.
        anzeige.ZustandGeaendert += () => Avalonia.Threading.Dispatcher.UIThread.Post(() => ZieheOberflaechenSchalterNach(anzeige));
        anzeige.KeineDatenVorhanden += () => Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            Hinweisfenster.Zeige(this, Loc.Instance["Text_SurfaceData"],
                                     Loc.Instance["Text_NoData"],
                                     Loc.Instance["Text_NoSurfaceDataFound"]));
        _oberflaechenKacheln = anzeige;
        return anzeige;
    }

    private void ZieheOberflaechenSchalterNach(DorsaTia.Core.Maps.SurfaceTileAnzeige anzeige)
    {
        if (_vm == null) return;
        // Three exclusive states. Hidden and idle enables only Show. Shown and idle enables only
        // Hide. Any running load enables only Abort.
        _vm.CanShowSurfaceTiles  = !anzeige.IsShown && !anzeige.IsRunning;
        _vm.CanHideSurfaceTiles  =  anzeige.IsShown && !anzeige.IsRunning;
        _vm.CanAbortSurfaceTiles =  anzeige.IsRunning;
    }

    private void OnShowSurfaceTilesClick(object sender, RoutedEventArgs e)
    {
        // The returned task is not awaited; progress and completion reach the buttons through
        // ZustandGeaendert.
        Oberflaechenkacheln().ShowTilesAsync();
    }

    private void OnHideSurfaceTilesClick(object sender, RoutedEventArgs e)
    {
        var anzeige = Oberflaechenkacheln();
        // Cancels first, so a load still in progress cannot add tiles after they have been
        // cleared.
        anzeige.Cancel();
        anzeige.ClearAsync();
    }

    private void OnAbortSurfaceTilesClick(object sender, RoutedEventArgs e)
    {
        Oberflaechenkacheln().Cancel();
    }

    /// <summary>
    /// Laedt die Oberflaechenkacheln fuer die aktuelle Ansicht neu, sofern sie gezeigt werden.
    /// </summary>
    private void FrischeOberflaechenkachelnAuf()
    {
        DorsaTia.Core.Maps.SurfaceTileAnzeige anzeige = _oberflaechenKacheln;
        // Reloads only while the tiles are shown, so a map move never brings back tiles the user
        // has hidden.
        if (anzeige != null && anzeige.IsShown) anzeige.ShowTilesAsync();
    }

    private void WireTdMacFamilies()
    {
        if (_vm == null) return;
        // Each hook group has its own try, so one failure is logged and the remaining groups are
        // still wired.
        try { WireHashTagHooks(); } catch (Exception ex) { DebugLog.Write("WireHashTagHooks failed: " + ex); }
        try { WireDatabasePanelHooks(); } catch (Exception ex) { DebugLog.Write("WireDatabasePanelHooks failed: " + ex); }
        try { WirePoiHooks(); } catch (Exception ex) { DebugLog.Write("WirePoiHooks failed: " + ex); }
        try { WireMapControlHooks(); } catch (Exception ex) { DebugLog.Write("WireMapControlHooks failed: " + ex); }
        try { WireVehicleHooks(); } catch (Exception ex) { DebugLog.Write("WireVehicleHooks failed: " + ex); }
        try { WireArchiveHooks(); } catch (Exception ex) { DebugLog.Write("WireArchiveHooks failed: " + ex); }
        try { WireEditorUndockHooks(); } catch (Exception ex) { DebugLog.Write("WireEditorUndockHooks failed: " + ex); }
        try { WireRoutingResultsHooks(); } catch (Exception ex) { DebugLog.Write("WireRoutingResultsHooks failed: " + ex); }

        // The overlay handler is assigned before WireMapOverlayHooks runs.
        _vm.RoutingOverlayAusEintragHandler = ErstelleOverlayAsync;

        try { WireMapOverlayHooks(); } catch (Exception ex) { DebugLog.Write("WireMapOverlayHooks failed: " + ex); }

        _vm.PropertyChanged += OnTdMacViewModelPropertyChanged;
        // Finishes by wiring the user profile and sizing the bottom row once from the current view
        // model state.
        _vm.WireUserProfile();
        ApplyBottomPanelRow();
    }

    private void OnSwitchUserProfileClick(object sender, RoutedEventArgs e)
    {
        UserProfileService.Instance.SwitchToNext();
    }

    private void OnTdMacViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "IsBottomPanelVisible")
            ApplyBottomPanelRow();
    }

    private void ApplyBottomPanelRow()
    {
        // The bottom panel is row index 2, so at least three rows are required; otherwise nothing
        // changes.
        if (_vm is null || MapAreaGrid?.RowDefinitions is not { Count: > 2 } rows) return;
        var bottomRow = rows[2];
        if (_vm.IsBottomPanelVisible)
        {
            bool inspector = _vm.IsInspectorViewActive;
            double target;
            // The inspector is taking the row now. A user height of at least 120 is remembered
            // before the row grows to 640. For example, a 300 px row is stored as 300 and returns
            // to 300 when the inspector leaves.
            if (inspector && !_inspektorHaeltDieZeile)
            {
                // Der Inspektor bekommt den ihm gebuehrenden Platz,
                // die gemerkte Hoehe bleibt erhalten.
                if (bottomRow.Height.IsAbsolute && bottomRow.Height.Value >= 120)
                    _bottomPanelHeight = bottomRow.Height.Value;
                target = 640;
            }
            else if (inspector)
            {
                // Die Zeile gehoert ihm bereits: ein erneutes Anwenden
                // darf deren Hoehe nicht zuruecksetzen.
                target = bottomRow.Height.IsAbsolute && bottomRow.Height.Value >= 120
                    ? bottomRow.Height.Value
                    : 640;
            }
            else
            {
                // With no remembered height, 340 is used.
                target = _bottomPanelHeight > 0 ? _bottomPanelHeight : 340;
            }
            // Records whether the inspector holds the row, so the next call can tell a fresh
            // takeover from a repeat.
            _inspektorHaeltDieZeile = inspector;
            // Lifting the MaxHeight of 0 set when hiding is what lets the row grow again.
            bottomRow.MaxHeight = double.PositiveInfinity;
            bottomRow.MinHeight = 120;
            bottomRow.Height = new GridLength(target, GridUnitType.Pixel);
        }
        else
        {
            // Merken, bevor die Zeile auf 0 geht – nicht, solange der Inspektor die Zeile haelt.
            if (!_inspektorHaeltDieZeile && bottomRow.Height.IsAbsolute && bottomRow.Height.Value >= 120)
                _bottomPanelHeight = bottomRow.Height.Value;
            _inspektorHaeltDieZeile = false;
            bottomRow.MinHeight = 0;
            bottomRow.Height = new GridLength(0, GridUnitType.Pixel);
            // Both MaxHeight and Height are 0, which keeps the row collapsed even while a splitter
            // is still bound to it.
            bottomRow.MaxHeight = 0;
        }
        // Bereits gebundene Zeile zuverlaessig neu verteilen.
        MapAreaGrid.InvalidateMeasure();
        MapAreaGrid.InvalidateArrange();
    }

    private void WireTrackRouteHooks()
    {
        if (_vm == null) return;
        // Versioning is wired before the toggle handler subscribes.
        _vm.WireTrackRouteVersioning();
        _vm.VersionsWindowToggleRequested += kind =>
        {
            // Each kind toggles its own window field, so the route and track windows open and
            // close independently.
            if (kind == VersionKind.Route)
                ToggleVersionsWindow(VersionKind.Route, ref _routeVersionsWindow);
            else
                ToggleVersionsWindow(VersionKind.Track, ref _trackVersionsWindow);
        };
    }

    private void OnRouteVersionsClick(object sender, RoutedEventArgs e)
    {
        // Goes through the view model command; the command's result arrives through
        // VersionsWindowToggleRequested.
        if (_vm?.OpenRouteVersionsCommand?.CanExecute(null) == true)
            _vm.OpenRouteVersionsCommand.Execute(null);
    }

    private void OnTrackVersionsClick(object sender, RoutedEventArgs e)
    {
        if (_vm?.OpenTrackVersionsCommand?.CanExecute(null) == true)
            _vm.OpenTrackVersionsCommand.Execute(null);
    }

    private void ToggleVersionsWindow(VersionKind kind, ref VersionsWindow window)
    {
        // A second request for an already open window closes it instead of opening a duplicate.
        if (window != null)
        {
            window.Close();
            window = null;
            return;
        }

        var vm = new VersionsViewModel(kind)
        {
            PreviewRequested = version => PreviewVersionOnMap(version),
            RestoreRequested = version => _vm?.RestoreVersionFromWindow(version) == true,
        };
        var created = new VersionsWindow(vm);
        // Closing the window by any means clears the field and the visibility flag, so the next
        // toggle opens a fresh window.
        if (kind == VersionKind.Route)
            created.Closed += (_, _) => { _routeVersionsWindow = null; if (_vm != null) _vm.IsRouteVersionsViewVisible = false; };
        else
            created.Closed += (_, _) => { _trackVersionsWindow = null; if (_vm != null) _vm.IsTrackVersionsViewVisible = false; };
        window = created;
        created.Show(this);
        if (_vm != null)
        {
            // Set after Show, so the flag is true only once the window is actually open.
            if (kind == VersionKind.Route) _vm.IsRouteVersionsViewVisible = true;
            else _vm.IsTrackVersionsViewVisible = true;
        }
    }

    private void PreviewVersionOnMap(VersionItemViewModel version)
    {
        try
        {
            // Nur auf die Mitte der Version zentrieren; gespeichert wird dabei nichts.
            var points = version.PreviewPoints.ToList();
            if (points.Count == 0 || _vm == null) return;
            // Centers on the middle of the bounding box, not on the average of the points. For
            // example, latitudes 48.0, 48.1 and 48.4 give 48.2.
            double centerLat = (points.Min(p => p.Item1) + points.Max(p => p.Item1)) / 2.0;
            double centerLon = (points.Min(p => p.Item2) + points.Max(p => p.Item2)) / 2.0;
            _vm.CenterMapAt(centerLat, centerLon);
            _vm.StatusText = version.Name + " · " + version.SummaryText;
        }
        catch (Exception ex)
        {
            DebugLog.Write($"MainWindow.PreviewVersionOnMap failed: {ex}");
        }
    }

    private async void OnRenameRouteDialogClick(object sender, RoutedEventArgs e)
    {
        await RenameWithTd8Dialog(_vm?.RoutesList.SelectedItem, false);
    }

    private async void OnRenameTrackDialogClick(object sender, RoutedEventArgs e)
    {
        await RenameWithTd8Dialog(_vm?.TrackList.SelectedItem, true);
    }

    private async Task RenameWithTd8Dialog(RouteItemViewModel item, bool isTrack)
    {
        if (item == null) return;
        var dialog = new RenameTrackOrRouteDialog(item.Name, isTrack);
        await dialog.ShowDialog(this);
        // An empty, blank or unchanged name ends the rename without recording anything.
        if (string.IsNullOrWhiteSpace(dialog.NewName) || dialog.NewName == item.Name) return;
        // For routes a version is recorded before and after the rename; for tracks, only after.
        if (!isTrack) _vm?.RecordVersion(item, "Rename");
        item.Name = dialog.NewName;
        _vm?.RecordVersion(item, "Rename");
        // Redraws the map routes so that the new name appears there.
        UpdateMapRoutes();
    }

    private async void OnMergeRouteClick(object sender, RoutedEventArgs e)
    {
        if (_vm == null) return;
        var current = _vm.RoutesList.SelectedItem;
        var others = _vm.RoutesList.Items.Where(r => r != current).ToList();
        // Merging needs a selected route and at least one other route to choose from.
        if (current == null || others.Count == 0)
        {
            await MessageBox.ShowAsync(this, Loc.Instance["Tr_Message_SelectTwoRoutes"], Loc.Instance["Tr_Title_MergeRoutes"], MessageBoxIcon.Information);
            return;
        }
        var dialog = new SelectRouteView(others);
        await dialog.ShowDialog(this);
        // A dialog closed without a choice changes nothing.
        if (dialog.ChosenRoute == null) return;
        // InsertBefore from the dialog decides on which side of the current route the chosen route
        // is placed.
        _vm.MergeWithRoute(dialog.ChosenRoute, dialog.InsertBefore);
        UpdateMapRoutes();
    }

    private async void OnGpxPreviewClick(object sender, RoutedEventArgs e)
    {
        string gpx = _vm?.GpxTextForCurrent();
        // No preview is shown when there is no GPX text for the current item.
        if (string.IsNullOrEmpty(gpx)) return;
        var dialog = new GpxPreviewDialog(gpx);
        await dialog.ShowDialog(this);
    }

    private void OnOpenInGoogleMapsClick(object sender, RoutedEventArgs e)
    {
        // The URL is built lazily inside OpenViewer, so errors while building it are caught and
        // logged there as well.
        OpenViewer(() => _vm?.BuildGoogleMapsUrlForCurrent(), Loc.Instance["Tr_OpenInGoogleMaps"]);
    }

    private void OnOpenInKurvigerClick(object sender, RoutedEventArgs e)
    {
        OpenViewer(() => _vm?.BuildKurvigerUrlForCurrent(), Loc.Instance["Tr_OpenInKurviger"]);
    }

    private void OnOpenInMapChannelsClick(object sender, RoutedEventArgs e)
    {
        OpenViewer(() => _vm?.BuildMapChannelsUrlForCurrent(), Loc.Instance["Tr_OpenInMapChannels"]);
    }

    private void OnOpenInTomTomClick(object sender, RoutedEventArgs e)
    {
        OpenViewer(() => _vm?.BuildTomTomUrlForCurrent(), Loc.Instance["Tr_OpenInTomTom"]);
    }

    private void OpenViewer(Func<string> urlBuilder, string title)
    {
        try
        {
            var url = urlBuilder();
            // A null or empty URL means there is nothing to show, and nothing opens.
            if (string.IsNullOrEmpty(url))
                return;

            OpenInternalBrowserWindow(url, title);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"MainWindow.OpenViewer('{title}') failed: {ex}");
            // The user sees only a generic error in the status bar; the details go to the debug
            // log.
            if (_vm != null) _vm.StatusText = Loc.Instance["Tr_Error"];
        }
    }

    #region Untergrund: Bodenart & Oberflaeche

    /// <summary>
    /// Verdrahtet die Untergrund-Aktion; schlaegt die Aufloesung fehl, erscheint ein Hinweis.
    /// </summary>
    private void WireUntergrundHooks()
    {
        if (_vm == null) return;
        _vm.UntergrundVerdrahten();
        // The failure event is posted to the UI thread, and the same surface data notice is shown
        // as for the tile display.
        _vm.SurfaceResolveFailed += () => Avalonia.Threading.Dispatcher.UIThread.Post(() =>
            Hinweisfenster.Zeige(this, Loc.Instance["Text_SurfaceData"],
                                       Loc.Instance["Text_NoData"],
                                       Loc.Instance["Text_NoSurfaceDataFound"]));
    }

    #endregion Untergrund: Bodenart & Oberflaeche

    #region Fahrzeuge

    /// <summary>
    /// Verdrahtet das Fahrzeug-Modul: die Arbeit bleibt in der VM,
    /// die Meldung geht in die vorhandene Box, das Garage-Fenster ist ein eigener
    /// Bearbeitungsdialog.
    /// </summary>
    public void WireVehicleHooks()
    {
        // The guard allows wiring only once, so repeated calls do not add a second
        // OpenGarageRequested subscription.
        if (_vehicleHooksWired || _vm is null) return;
        // The flag is set before the try, so a failure partway through is not retried by later
        // calls.
        _vehicleHooksWired = true;
        try
        {
            // Vehicle messages are shown in the shared message box with the garage title.
            _vm.ShowVehicleMessageAsync = message => MessageBox.ShowAsync(
                this, message, Loc.Instance["Veh_GarageTitle"], MessageBoxIcon.Information);
            _vm.OpenGarageRequested += OpenGarageWindow;
            _vm.WireVehicleViewModel();
        }
        catch (Exception ex)
        {
            DebugLog.Write("WireVehicleHooks failed: " + ex);
        }
    }

    /// <summary>Nur ein Garage-Fenster zur Zeit, ein zweiter Aufruf holt das vorhandene nach vorn.</summary>
    private void OpenGarageWindow()
    {
        // Without a garage in the view model, no window opens.
        if (_vm?.Garage == null) return;
        // A visible window is brought to the front instead of opening a second one.
        if (_garageWindow is { IsVisible: true })
        {
            _garageWindow.Activate();
            return;
        }
        _garageWindow = new DorsaTia.App.Views.Garage.GarageEditDialogWindow();
        _garageWindow.Closed += (_, _) =>
        {
            // Clearing the field lets the next request create a new window.
            _garageWindow = null;
            // Anzeige auffrischen, falls ein Fahrzeug umbenannt oder das
            // Standardfahrzeug gewechselt worden ist.
            _vm?.RefreshVehicleDisplay();
        };
        _garageWindow.Show(this);
    }

    private void OnOpenGarageClick(object sender, RoutedEventArgs e)
    {
        OpenGarageWindow();
    }

    #endregion Fahrzeuge
}
