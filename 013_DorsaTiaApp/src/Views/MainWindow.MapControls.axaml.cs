/*
 * Handles the main window's map toolbar and related menu commands. The zoom slider, rotation wheel
 * and north alignment act directly on the Mapsui navigator of MapControl. OnMapControlAction sends
 * each toolbar action either to helpers here or to handlers and view-model members elsewhere in
 * the window. Most handlers return early when the view model _vm is null, and they log failures to
 * DebugLog instead of letting them escape. The zoom lock stores a center and resolution in
 * _mapZoomLock, which RestoreViewportIfZoomLocked later reapplies. The map-management window gets
 * a fresh SettingsViewModel whose relief event is unsubscribed and which is disposed when the
 * window closes or fails to open.
 */
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.Localization;
using DorsaTia.App.Maps;
using DorsaTia.App.ViewModels;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// Setzt die Karte auf die Web-Mercator-Auflösung der am Schieber gewählten Zoomstufe.
    /// </summary>
    private void OnMapControlZoomSlider(object? sender, double level)
    {
        // Any exception from the navigator or the resolution lookup is logged and swallowed, so
        // dragging the slider cannot take down the window.
        try
        {
            // Map is asserted non-null with !. If it is null, the resulting exception ends up in
            // the catch below.
            var navigator = MapControl.Map!.Navigator;
            // The slider value is rounded to the nearest whole zoom level because the lookup takes
            // an int. For example, 12.6 becomes 13 and 12.4 becomes 12.
            double resolution = Maps.OfflineMapStyle.WebMercatorResolution(
                (int)Math.Round(level));
            // Ist die Auflösung bereits erreicht, bleibt die Karte unberührt.
            if (Math.Abs(navigator.Viewport.Resolution - resolution) < 0.000001)
                return;
            // Re-centering on the current viewport center keeps the same point in the middle of
            // the map and changes only the resolution.
            navigator.CenterOnAndZoomTo(
                new Mapsui.MPoint(navigator.Viewport.CenterX, navigator.Viewport.CenterY),
                resolution);
            // Data is refreshed before graphics, so the redraw happens after the layers have been
            // asked for data at the new resolution.
            MapControl.RefreshData();
            MapControl.RefreshGraphics();
        }
        catch (Exception ex) { Services.DebugLog.Write($"Zoom-Schieber fehlgeschlagen: {ex}"); }
    }

    /// <summary>
    /// Richtet die Karte nach Norden aus. Eine gesetzte Drehsperre wird dafür kurz aufgehoben
    /// und danach wiederhergestellt.
    /// </summary>
    private void NachNordenAusrichten()
    {
        // There is no try here, so an exception propagates to the caller. When the call comes from
        // OnMapControlAction, that caller's catch logs it.
        var navigator = MapControl.Map!.Navigator;
        // The lock state is saved before it is lifted. The finally block puts it back even if
        // RotateTo throws, so the lock never stays cleared by accident.
        bool warGesperrt = navigator.RotationLock;
        navigator.RotationLock = false;
        try
        {
            navigator.RotateTo(0.0);
        }
        finally
        {
            navigator.RotationLock = warGesperrt;
        }
        // The redraw happens only after the previous lock state has been restored.
        MapControl.RefreshGraphics();
    }

    /// <summary>
    /// Dreht die Karte um das Raddelta, sofern die Ausrichtung nicht gesperrt ist.
    /// </summary>
    private void OnMapControlHeadingWheel(object? sender, double deltaDegrees)
    {
        // This checks the view-model flag, not navigator.RotationLock. A null _vm counts as
        // unlocked.
        if (_vm?.IsHeadingLocked == true)
            return;
        try
        {
            var navigator = MapControl.Map!.Navigator;
            // The C# remainder keeps the sign of the left operand. A sum of -30 therefore stays
            // -30 and is shifted to 330 on the next line, while 370 becomes 10.
            double heading = (navigator.Viewport.Rotation + deltaDegrees) % 360.0;
            if (heading < 0) heading += 360.0;
            navigator.RotateTo(heading);
            MapControl.RefreshGraphics();
        }
        catch (Exception ex) { Services.DebugLog.Write($"Karte drehen fehlgeschlagen: {ex}"); }
    }

    /// <summary>
    /// Executes one toolbar action. Values not listed in the switch do nothing. An exception from
    /// any branch is logged together with the action name and swallowed.
    /// </summary>
    private void OnMapControlAction(object? sender, MapControlAction action)
    {
        // Every branch is skipped without a view model, including those that only touch the map.
        if (_vm == null) return;
        try
        {
            switch (action)
            {
                case MapControlAction.CenterTrackOrRoute:
                    CenterCurrentTrackOrRoute();           // zentriert die aktuelle Strecke
                    break;
                case MapControlAction.MapModes:
                    OnChangeMapClick(this, new RoutedEventArgs()); // nächster Kartenmodus
                    break;
                case MapControlAction.HomeLocation:
                    GoToHomeLocation();
                    break;
                case MapControlAction.HeadingNorth:
                {
                    NachNordenAusrichten();
                    break;
                }
                case MapControlAction.ToggleHeadingLock:
                    // The view-model flag is flipped first and then copied to the navigator, so
                    // both stay equal. The heading wheel reads the view-model flag, while
                    // NachNordenAusrichten works with the navigator flag.
                    _vm.IsHeadingLocked = !_vm.IsHeadingLocked;
                    MapControl.Map!.Navigator.RotationLock = _vm.IsHeadingLocked;
                    break;
                case MapControlAction.ZoomIn:
                    // ZoomIn and ZoomOut change the viewport directly and do not consult
                    // _mapZoomLock.
                    MapControl.Map!.Navigator.ZoomIn();
                    break;
                case MapControlAction.ZoomOut:
                    MapControl.Map!.Navigator.ZoomOut();
                    break;
                case MapControlAction.ToggleZoomLock:
                    ToggleMapZoomLock();
                    break;
                case MapControlAction.ToggleRubberBand:
                    _vm.IsRubberbandModeEnabled = !_vm.IsRubberbandModeEnabled;
                    break;
                case MapControlAction.ToggleFullScreen:
                    // Switching full screen changes the window state, so the toolbar state is
                    // reapplied right after it.
                    ToggleWindowFullScreen();
                    ApplyMapControlsState();
                    break;
                case MapControlAction.ToggleRoutingOverlays:
                    SchalteRoutingOverlaysUm();
                    break;
                case MapControlAction.ManageRoutingOverlays:
                    OnManageRoutingOverlaysClick(this, new RoutedEventArgs());
                    break;
                case MapControlAction.CreateRoutingOverlay:
                    OnCreateRoutingOverlayClick(this, new RoutedEventArgs());
                    break;
                case MapControlAction.TogglePoiLiveView:
                    OnTogglePoiLiveViewClick(this, new RoutedEventArgs());
                    // Bedienleiste nachziehen, sobald der Live-Modus umgeschaltet ist.
                    Avalonia.Threading.Dispatcher.UIThread.Post(
                        ApplyMapControlsState);
                    break;
                case MapControlAction.ShowRouteWarnings:
                    // The same action opens the routing results panel or closes it, depending on
                    // whether it is currently open.
                    if (IstRoutingResultsOffen)
                        SchliesseRoutingResults();
                    else
                        ZeigeRoutingResults();
                    break;
                case MapControlAction.ExportRoute:
                    OnExportRouteDialogClick(this, new RoutedEventArgs());
                    break;
                case MapControlAction.ToggleTrackOrRouteInfo:
                    _vm.ToggleTrackOrRouteInfoCommand.Execute(null);
                    break;
                case MapControlAction.ToggleConnectedRoutes:
                    _vm.SchalteVerbundeneRoutenUm();
                    break;
                case MapControlAction.StreetView:
                    // Street View opens at the current map center, converted to WGS84 by
                    // CurrentMapCenter.
                    ToggleStreetViewDock(CurrentMapCenter());
                    break;
                case MapControlAction.SmartFolders:
                    _vm.ToggleSmartFoldersView();
                    break;
                case MapControlAction.DatabaseView:
                    _vm.ToggleDatabaseView();
                    break;
                case MapControlAction.RoutingProfiles:
                    OnOpenRoutingProfilesClick(this, new RoutedEventArgs());
                    break;
                case MapControlAction.ToggleAutomaticRouting:
                    // This is the same toggle as OnToggleAutomaticRoutingClick, reached from the
                    // toolbar instead of the menu.
                    _vm.QuickRouting.IsAutomaticRoutingEnabled = !_vm.QuickRouting.IsAutomaticRoutingEnabled;
                    break;
                case MapControlAction.OpenGarage:
                    OnOpenVehicleSelectorClick(this, new RoutedEventArgs());
                    break;
            }
        }
        catch (Exception ex) { Services.DebugLog.Write($"Kartenbedienleiste ({action}) fehlgeschlagen: {ex}"); }
    }

    /// <summary>
    /// Kartenmitte als WGS84 (Mapsui rechnet intern im Web-Mercator-Meterrahmen).
    /// </summary>
    private DorsaTia.Core.Models.GeoLocation CurrentMapCenter()
    {
        // The viewport center is held in spherical Mercator meters, not in degrees.
        var viewport = MapControl.Map!.Navigator.Viewport;
        // ToLonLat returns longitude first, but GeoLocation takes latitude first, which is why the
        // order is swapped on the next line.
        var (lon, lat) = Mapsui.Projections.SphericalMercator.ToLonLat(viewport.CenterX, viewport.CenterY);
        return new DorsaTia.Core.Models.GeoLocation(lat, lon);
    }

    /// <summary>
    /// Schaltet die Ausschnittssperre um und merkt sich beim Einschalten den aktuellen Ausschnitt.
    /// </summary>
    private void ToggleMapZoomLock()
    {
        if (_vm == null) return;
        // Unlocking clears the lock and the view-model flag. Locking stores the center and
        // resolution of the current viewport and sets the flag.
        if (_mapZoomLock.IsLocked)
        {
            _mapZoomLock.Unlock();
            _vm.IsZoomLocked = false;
        }
        else
        {
            var viewport = MapControl.Map!.Navigator.Viewport;
            _mapZoomLock.Lock(viewport.CenterX, viewport.CenterY, viewport.Resolution);
            _vm.IsZoomLocked = true;
        }
        // The toolbar state is refreshed in both branches, so the lock button always reflects the
        // new flag.
        ApplyMapControlsState();
    }

    /// <summary>
    /// Stellt bei gesperrtem Ausschnitt den Ausschnitt her, der beim Einschalten galt.
    /// </summary>
    private void RestoreViewportIfZoomLocked()
    {
        // When ShouldRestore reports false, the map is left alone. Otherwise it hands back the
        // center and resolution stored by ToggleMapZoomLock.
        if (!_mapZoomLock.ShouldRestore(out var snapshot))
            return;
        try
        {
            // Only graphics are refreshed here, whereas the zoom slider also refreshes data.
            MapControl.Map!.Navigator.CenterOnAndZoomTo(
                new Mapsui.MPoint(snapshot.CenterX, snapshot.CenterY), snapshot.Resolution);
            MapControl.RefreshGraphics();
        }
        catch (Exception ex) { Services.DebugLog.Write($"Ausschnittssperre konnte den Ausschnitt nicht wiederherstellen: {ex}"); }
    }

    /// <summary>Blendet die Kartenbedienleiste ein oder aus.</summary>
    private void OnToggleMapControlsClick(object? sender, RoutedEventArgs e) =>
        _vm?.ToggleMapControlsCommand.Execute(null);

    private void OnActivateOfflineModeClick(object? sender, RoutedEventArgs e) =>
        _vm?.Map.OfflineModusEinschalten();

    /// <summary>
    /// This is an async void event handler. Errors from the connectivity check or the dialog are
    /// swallowed by the empty catch.
    /// </summary>
    private async void OnDeactivateOfflineModeClick(object? sender, RoutedEventArgs e)
    {
        if (_vm == null) return;
        try
        {
            // Ohne Internet vor dem Verlassen des Offline-Modus nachfragen.
            var helfer = App.Services.GetRequiredService<Services.OfflineSetupService>();
            // The user is asked only when the check reports no internet. With a connection,
            // offline mode is left without a prompt.
            if (!await helfer.IsInternetAvailableAsync())
            {
                var code = Localization.Loc.Instance;
                // Declining the dialog returns before offline mode is switched off.
                if (!await Helpers.MessageBox.ConfirmAsync(
                        this, code["Txt_NoInternetLeaveOfflineMode"], code["Txt_LeaveOfflineMode"], Helpers.MessageBoxIcon.Warning))
                    return;
            }
        }
        // Schlägt die Prüfung fehl, wird der Offline-Modus trotzdem verlassen.
        catch { }
        // This line is reached after a successful check, after a confirmed dialog, or after any
        // exception in the try block.
        _vm.Map.OfflineModusAusschalten();
    }

    /// <summary>
    /// Holt jedes sichtbare Fenster der Anwendung auf einen Monitor zurück; minimierte Fenster
    /// werden wiederhergestellt und aktiviert.
    /// </summary>
    private void OnCollectAllWindowsClick(object? sender, RoutedEventArgs e)
    {
        try
        {
            // Works only in a classic desktop lifetime, because that lifetime provides the list of
            // open windows.
            if (Avalonia.Application.Current?.ApplicationLifetime
                    is not IClassicDesktopStyleApplicationLifetime desktop)
                return;
            // The working area of each screen is converted to an integer rectangle. If Screens is
            // null, the list is empty and the method returns.
            var monitore = Screens?.All
                .Select(s => new Services.PixelRectInt(
                    s.WorkingArea.X, s.WorkingArea.Y, s.WorkingArea.Width, s.WorkingArea.Height))
                .ToList()
                ?? new List<Services.PixelRectInt>();
            if (monitore.Count == 0)
                return;
            // ToList builds a separate list, so the loop does not enumerate the live window
            // collection while it changes state and position.
            foreach (var window in desktop.Windows.ToList())
            {
                // Hidden windows are skipped and keep their position.
                if (!window.IsVisible) continue;
                // Minimized windows are restored first, so their new position applies to a normal
                // window.
                if (window.WindowState == WindowState.Minimized)
                    window.WindowState = WindowState.Normal;
                // Width is NaN when the window sizes to its content, so the rendered Bounds width
                // is used instead. At least 1 is passed on, so NaN with a Bounds width of 0 gives
                // 1.
                int breite = (int)Math.Max(1, double.IsNaN(window.Width) ? window.Bounds.Width : window.Width);
                int hoehe = (int)Math.Max(1, double.IsNaN(window.Height) ? window.Bounds.Height : window.Height);
                // ClampOrCenter receives the current position, the size and all monitor
                // rectangles, and its result becomes the window's new position.
                window.Position = Services.WindowPositionManager.ClampOrCenter(
                    window.Position, breite, hoehe, monitore);
                // Each moved window is activated in turn, so the last visible window in the list
                // ends up in front.
                window.Activate();
            }
        }
        catch (Exception ex)
        {
            Services.DebugLog.Write($"Alle Fenster einsammeln fehlgeschlagen: {ex}");
        }
    }

    /// <summary>
    /// Setzt alle gespeicherten Fensterpositionen zurück.
    /// </summary>
    private void OnResetWindowPositionsClick(object? sender, RoutedEventArgs e)
    {
        try
        {
            // Failures are logged only; the menu click has no other visible result.
            Services.WindowPositionManager.Current.ResetAll();
        }
        catch (Exception ex)
        {
            Services.DebugLog.Write($"Fensterpositionen zuruecksetzen fehlgeschlagen: {ex}");
        }
    }

    private void OnQuickRoutingMenuClick(object? sender, RoutedEventArgs e) =>
        OnQuickRoutingClick(this, new RoutedEventArgs());

    private void OnShareSelectedClick(object? sender, RoutedEventArgs e) => ShellShareToCloud();

    private void OnEditTrackOrRouteClick(object? sender, RoutedEventArgs e) => ShellEditCurrent();

    /// <summary>
    /// This follows the same steps as ZeigeKartenverwaltung(this, false), except for the log text.
    /// </summary>
    private void OnManageOfflineMapsClick(object? sender, RoutedEventArgs e)
    {
        if (_vm == null) return;

        // Already open → focus that window instead of opening a second one
        if (OfflineMapsWindow.ActivateExisting())
            return;

        // Without a settings service, no window opens and nothing is reported.
        var settingsService = App.Services?.GetService<Core.Services.ISettingsService>();
        if (settingsService == null)
            return;

        var mapSettings = _vm.Map;
        // Toggle: ON when the selected map mode is offline.
        var vm = new SettingsViewModel(settingsService)
        {
            IsOfflineMapModeActive = mapSettings.SelectedMode is { } selectedDesc
                                     && OfflineMapStyle.IsOffline(selectedDesc.Mode),
        };
        // The handler is subscribed before the window exists. Every exit path below therefore has
        // to unsubscribe it: the Closed handler on success and the catch block on failure.
        vm.OnlineTerrainReliefToggled += mapSettings.RaiseTerrainReliefToggled;
        try
        {
            var win = new OfflineMapsWindow(vm);
            // Kartenauswahl mit der Karte verbinden.
            win.MitKarteVerbinden(vm, mapSettings);
            win.Closed += (_, _) =>
            {
                vm.OnlineTerrainReliefToggled -= mapSettings.RaiseTerrainReliefToggled;
                // The view model exists only for this window and is disposed when the window
                // closes.
                vm.Dispose();
            };
            win.Show(this);
        }
        catch (Exception ex)
        {
            Services.DebugLog.Write($"OnManageOfflineMapsClick failed: {ex}");
            // If construction or Show throws, cleanup happens here, because Closed would never
            // fire.
            vm.OnlineTerrainReliefToggled -= mapSettings.RaiseTerrainReliefToggled;
            vm.Dispose();
        }
    }

    /// <summary>
    /// Öffnet das Fenster zur Kartenverwaltung, einmalig und vom Besitzer getragen.
    /// Ist das Fenster bereits geöffnet, wird es in den Vordergrund geholt, statt ein
    /// zweites zu bauen.
    /// </summary>
    /// <param name="besitzer">Das rufende Fenster, als dessen Eigentum die Verwaltung erscheint.</param>
    internal void ZeigeKartenverwaltung(Window besitzer) => ZeigeKartenverwaltung(besitzer, false);

    /// <summary>
    /// Öffnet das Fenster zur Kartenverwaltung, auf Wunsch mit aufgeklappten Zusatzpaketen.
    /// </summary>
    private void ZeigeKartenverwaltung(Window besitzer, bool zusatzpakete)
    {
        if (_vm == null) return;

        // The add-on flag is passed on, so an already open window also receives the request to
        // expand the add-on packages.
        if (OfflineMapsWindow.ActivateExisting(zusatzpakete))
            return;

        var settingsService = App.Services?.GetService<Core.Services.ISettingsService>();
        if (settingsService == null) return;

        var mapSettings = _vm.Map;
        // Toggle: ON when the selected map mode is offline.
        var vm = new SettingsViewModel(settingsService)
        {
            IsOfflineMapModeActive = mapSettings.SelectedMode is { } selectedDesc
                                     && OfflineMapStyle.IsOffline(selectedDesc.Mode),
        };
        // Geländeschattierung der Karte folgt dem Schalter der Verwaltung.
        vm.OnlineTerrainReliefToggled += mapSettings.RaiseTerrainReliefToggled;
        try
        {
            var win = new OfflineMapsWindow(vm);
            // Kartenauswahl mit der Karte verbinden.
            win.MitKarteVerbinden(vm, mapSettings);
            // The add-on packages are expanded before Show, so the window appears already
            // expanded.
            if (zusatzpakete)
                win.ZusatzpaketeAufklappen();
            win.Closed += (_, _) =>
            {
                vm.OnlineTerrainReliefToggled -= mapSettings.RaiseTerrainReliefToggled;
                vm.Dispose();
            };
            // The caller-supplied window becomes the owner, not necessarily this main window.
            win.Show(besitzer);
        }
        catch (Exception ex)
        {
            Services.DebugLog.Write($"ZeigeKartenverwaltung failed: {ex}");
            vm.OnlineTerrainReliefToggled -= mapSettings.RaiseTerrainReliefToggled;
            vm.Dispose();
        }
    }

    private void OnOpenStreetViewClick(object? sender, RoutedEventArgs e)
    {
        ShellStreetView();
        // Menüeinträge an den Zustand anpassen.
        UpdateStreetViewMenuState();
    }

    private void OnCloseStreetViewClick(object? sender, RoutedEventArgs e)
    {
        CloseStreetViewDock();
        // Hide keeps the separate Street View window object. It is not closed.
        _streetViewWindow?.Hide();
        // Menüeinträge an den Zustand anpassen.
        UpdateStreetViewMenuState();
    }

    /// <summary>
    /// Öffnet das Fenster der Wetterkarte.
    /// </summary>
    private void OnOpenWeatherMapClick(object? sender, RoutedEventArgs e) => OpenWeatherWindow();

    private void UpdateStreetViewMenuState()
    {
        // Street View counts as visible if either the docked view is open or the separate window
        // is visible.
        bool visible = IsStreetViewDockOpen
            || (_streetViewWindow?.IsVisible == true);

        AktualisiereStreetViewZustand();

        // Each menu item is null-checked. The open and hide entries are shown alternately, never
        // both.
        if (MenuOpenStreetView != null) MenuOpenStreetView.IsVisible = !visible;
        if (MenuHideStreetView != null) MenuHideStreetView.IsVisible = visible;
        if (CtxOpenStreetView != null) CtxOpenStreetView.IsVisible = !visible;
        if (CtxHideStreetView != null) CtxHideStreetView.IsVisible = visible;

        // Im Offline-Modus lässt sich Street View nicht öffnen.
        bool streetViewAllowed = _vm?.Map.IsOfflineModeActive != true;
        // Only the open entries are disabled while offline. The hide entries stay enabled.
        if (MenuOpenStreetView != null) MenuOpenStreetView.IsEnabled = streetViewAllowed;
        if (CtxOpenStreetView != null) CtxOpenStreetView.IsEnabled = streetViewAllowed;

        // The visibility hook is attached once, and only after _streetViewWindow exists. From then
        // on, every visibility change of that window re-runs this method.
        if (_streetViewMenuHooked || _streetViewWindow == null) return;
        _streetViewMenuHooked = true;
        _streetViewWindow.PropertyChanged += (_, args) =>
        {
            if (args.Property == Avalonia.Visual.IsVisibleProperty)
                UpdateStreetViewMenuState();
        };
    }

    /// <summary>
    /// Wählt vor dem Kontextmenü die angeklickte Zeile in der Routen- oder Trackliste aus.
    /// </summary>
    private void OnListItemContextRequested(object? sender, RoutedEventArgs e)
    {
        // The sender must be a control whose DataContext is a RouteItemViewModel; anything else is
        // ignored.
        if (_vm == null || sender is not Control c) return;
        if (c.DataContext is not RouteItemViewModel item) return;
        // The item is selected in whichever list contains it, with routes checked first. If
        // neither list contains it, the selection does not change.
        if (_vm.RoutesList.Items.Contains(item))
            _vm.RoutesList.SelectedItem = item;
        else if (_vm.TrackList.Items.Contains(item))
            _vm.TrackList.SelectedItem = item;
    }

    /// <summary>Öffnet das Exportfenster für die gewählte Route mit dem übergebenen Profil.</summary>
    private async void OnExportRouteWithProfile(object? sender, string profileGuid)
    {
        if (_vm == null) return;
        var item = _vm.RoutesList.SelectedItem;
        // Without a selected route, the status text says so and no window opens.
        if (item == null) { _vm.StatusText = Localization.Loc.Instance["Mw_NoRouteSelectedDe"]; return; }
        var profileStore = App.Services?.GetService<Core.Export.ExportProfileStore>();
        var detection = App.Services?.GetService<Core.Services.IDeviceDetectionService>();
        var transfer = App.Services?.GetService<Core.Services.IDeviceFileTransfer>();
        var settings = App.Services?.GetService<Core.Services.ISettingsService>();
        // All four services are required. If any one is missing, the method returns silently.
        if (profileStore == null || detection == null || transfer == null || settings == null)
            return;
        var vm = new ExportRouteOptionsViewModel(profileStore.Profiles, null);
        // If no profile has the given GUID, the view model's own default selection is kept.
        vm.SelectedProfile = vm.Profiles.FirstOrDefault(p => p.GUID == profileGuid)
                             ?? vm.SelectedProfile;
        var window = new ExportRouteWindow(vm, item, settings, detection, transfer);
        // The dialog is awaited modally with this window as owner.
        await window.ShowDialog(this);
    }

    private void OnInfoPagesClick(object? sender, RoutedEventArgs e) => ShellInfoSites();
    private void OnInstantSharingImportClick(object? sender, RoutedEventArgs e) => ShellInstantSharingImport();
    internal void ShellSharingCleanup(string? itemType)
    {
        // A null item type does nothing.
        if (itemType == null) return;
        // Der Bereinigungsweg liegt hinter OnSharingCleanupClick; der Shellbefehl übergibt den Datensatzschlüssel über Tag.
        var border = new Avalonia.Controls.Border { Tag = itemType };
        // The Border is created only to act as sender and carries the key in its Tag.
        CleanupCloudSharingClick(border, new RoutedEventArgs());
    }
    private void OnInstantSharingExportClick(object? sender, RoutedEventArgs e) => ShellInstantSharingExport();
    private void OnToggleSettingsClick(object? sender, RoutedEventArgs e)
    {
        if (_vm == null) return;
        // The same handler closes settings if they are visible and opens them otherwise.
        if (_vm.IsSettingsVisible) _vm.CloseSettingsCommand.Execute(null);
        else OnSettingsClick(sender, e);
    }

    private void OnChangeMapClick(object? sender, RoutedEventArgs e)
    {
        if (_vm == null) return;
        try
        {
            var map = _vm.Map;
            // Only modes that MapViewModel.CanUse accepts and that are visible take part in the
            // cycle.
            var modes = map.AvailableModes.Where(MapViewModel.CanUse).Where(m => m.IsVisible).ToList();
            // cur is -1 when no mode is selected or when the selected mode is filtered out, so the
            // cycle starts again at the first entry.
            int cur = map.SelectedMode == null ? -1 : modes.IndexOf(map.SelectedMode);
            // The next mode is taken only when a following entry exists in the filtered list. For
            // example, with 3 usable modes and cur = 2, the choice wraps to the first element of
            // the filtered list. TrySelectMode then decides whether the
            // switch happens.
            var next = cur >= 0 && cur < modes.Count - 1 ? modes[cur + 1] : modes.FirstOrDefault();
            // An empty filtered list gives null, and the mode stays unchanged.
            if (next != null) map.TrySelectMode(next);
        }
        catch (Exception ex) { Services.DebugLog.Write($"OnChangeMapClick failed: {ex}"); }
    }

    /// <summary>
    /// Blendet die Abdeckungsrahmen der Offline-Karten ein oder aus.
    /// </summary>
    private void OnToggleOfflineCoverageClick(object? sender, RoutedEventArgs e)
    {
        if (_vm == null) return;
        // This flips the flag on the map view model; drawing the coverage frames happens wherever
        // that flag is observed.
        _vm.Map.ShowCoverageFrames = !_vm.Map.ShowCoverageFrames;
    }

    private void OnToggleAutomaticRoutingClick(object? sender, RoutedEventArgs e)
    {
        if (_vm == null) return;
        // This is the same toggle as the ToggleAutomaticRouting toolbar action.
        _vm.QuickRouting.IsAutomaticRoutingEnabled = !_vm.QuickRouting.IsAutomaticRoutingEnabled;
    }

    /// <summary>
    /// Shorthand for looking up a localized string by its key.
    /// </summary>
    private static string L(string key) => Localization.Loc.Instance[key];

    /// <summary>
    /// Verdrahtet einmalig die POI-Befehle des Hauptfensters mit dem ViewModel: Import, Export
    /// und das Anlegen eines POI aus einem Suchergebnis.
    /// </summary>
    public void WirePoiHooks()
    {
        // The flag turns repeated calls into no-ops. A null _vm returns without setting the flag,
        // so a later call can still do the wiring.
        if (_poiHooksWired || _vm == null) return;
        _poiHooksWired = true;
        // A null or empty file list takes the parameterless import path. Otherwise the given files
        // are imported directly.
        _vm.ImportPoisHandler = files => files == null || files.Count == 0 ? PoisImportierenAsync() : ImportierePoisAusDateienAsync(files);
        _vm.ExportPoisHandler = pois => OpenPoiExportAsync(pois);
        // Search results use this delegate to request a POI at a location.
        _vm.Search.Result.CreatePoiRequested = CreatePoiFromSearchResultAsync;
    }

    private async Task CreatePoiFromSearchResultAsync(DorsaTia.Core.Models.GeoLocation loc)
    {
        // Returns early when the database cannot be ensured or the view model has no database.
        if (!await EnsureDatabaseAsync() || _vm?.Database == null) return;
        // Created like a POI placed on the map: the POI editor opens after creation.
        await CreatePoiAtAsync(loc, null, null, null, null, null);
    }
}
