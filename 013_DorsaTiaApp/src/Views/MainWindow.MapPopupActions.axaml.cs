/*
 * Carries out the actions of the map click popup and related map menus. Most actions either work
 * on the selected route point or on the last right-clicked map location (_lastRightClickLocation),
 * and pass the work to the main view model. Route point handlers share one guard: if there is no
 * view model or ValidSelectedRoutePointIndex yields no index, they only hide the popup. Each
 * handler then either refreshes the popup or closes it. The floating street view window writes its
 * own location into _lastRightClickLocation before it calls the same click handlers. The file also
 * positions the traffic incident popup, keeps single inspector and street view windows, redraws
 * the elevation marker layer, runs the location search and comment dialogs, and rebuilds the
 * recent files menu.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Mapsui.Styles;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.ViewModels;
using DorsaTia.App.ViewModels.RouteEditor;
using DorsaTia.App.Services;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// Resets the pause of the selected route point, then refreshes the popup instead of closing
    /// it, so the popup shows the new value.
    /// </summary>
    private void OnMapPopupResetPauseClick(object? sender, RoutedEventArgs e)
    {
        if (_vm is not { } vm || ValidSelectedRoutePointIndex() is not { } pointIndex)
        {
            HideMapClickPopup();
            return;
        }

        _vm.ResetRoutePointPause(pointIndex);
        RefreshRoutePointPopupState();
    }

    /// <summary>
    /// Reads the custom route point colour switch from the settings service. Any exception from
    /// resolving the service or reading the value gives false, so the feature counts as off.
    /// </summary>
    private static bool EigeneRoutenpunktFarbenAktiv()
    {
        try
        {
            return App.Services.GetRequiredService<ISettingsService>()
                .Get("IsCustomRoutePointColorsEnabled", false);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Maps a real waypoint index to the full route point list through RealWaypointFullIndices and
    /// returns that point's custom colour hex. It returns null if there is no source route or if
    /// either index is out of range. Example: realIdx 2 with RealWaypointFullIndices [0, 4, 9]
    /// reads RoutePoints[9].
    /// </summary>
    private static string? EigeneFarbeDesPunktes(RouteItemViewModel item, int realIdx)
    {
        if (item.SourceRoute is not { } r || realIdx < 0 || realIdx >= item.RealWaypointFullIndices.Count)
            return null;
        int full = item.RealWaypointFullIndices[realIdx];
        if (full < 0 || full >= r.RoutePoints.Count)
            return null;
        return r.RoutePoints[full].CustomColorHex;
    }

    // Farbpalette geöffnet — Auto-Dismiss-Timer stoppen, Dismissal übernimmt DropDownClosed.
    private void OnMapPopupRoutePointColorPaletteOpened(object? sender, System.EventArgs e)
    {
        // Marks the popup as held open and stops its close timer, so the popup is not closed while
        // the palette dropdown is open.
        _mapPopupRemainOpen = true;
        _mapPopupCloseTimer?.Stop();
    }

    // Farbpalette geschlossen (auch nach Farbeingabe) — Popup ebenfalls schließen.
    private void OnMapPopupRoutePointColorPaletteClosed(object? sender, System.EventArgs e)
    {
        // Clears the held-open flag before the popup is hidden, so the popup closes together with
        // the palette.
        _mapPopupRemainOpen = false;
        HideMapClickPopup();
    }

    private void OnMapPopupRoutePointColorPick(object? sender, RoutedEventArgs e)
    {
        if (_vm is not { } vm || ValidSelectedRoutePointIndex() is not { } pointIndex)
        {
            HideMapClickPopup();
            return;
        }

        // The chosen menu item carries the colour in its Tag. A missing or empty tag is passed as
        // null, not as an empty string.
        string? tag = (sender as MenuItem)?.Tag as string;
        _vm.SetRoutePointCustomColor(pointIndex, string.IsNullOrEmpty(tag) ? null : tag);
    }

    /// <summary>
    /// Runs ToggleViaShapingPointCommand with the selected index, the same call as the via handler
    /// below. The popup is refreshed, not closed, so the point's changed state is visible.
    /// </summary>
    private void OnMapPopupSetShapingClick(object? sender, RoutedEventArgs e)
    {
        if (_vm is not { } vm || ValidSelectedRoutePointIndex() is not { } pointIndex)
        {
            HideMapClickPopup();
            return;
        }

        _vm.ToggleViaShapingPointCommand.Execute(pointIndex);
        RefreshRoutePointPopupState();
    }

    /// <summary>
    /// Same command and index as the shaping handler above. Both popup entries take this one path.
    /// </summary>
    private void OnMapPopupSetViaClick(object? sender, RoutedEventArgs e)
    {
        if (_vm is not { } vm || ValidSelectedRoutePointIndex() is not { } pointIndex)
        {
            HideMapClickPopup();
            return;
        }

        _vm.ToggleViaShapingPointCommand.Execute(pointIndex);
        RefreshRoutePointPopupState();
    }

    private void OnMapPopupDeleteClick(object? sender, RoutedEventArgs e)
    {
        if (_vm is not { } vm || ValidSelectedRoutePointIndex() is not { } pointIndex)
        {
            HideMapClickPopup();
            return;
        }

        // Clears the map selection before the point is deleted, so no selection is left pointing
        // at the removed index.
        _selectedRoutePointOnMap = null;
        _vm.DeleteRoutePointCommand.Execute(pointIndex);
        HideMapClickPopup();
    }

    private void OnMapPopupMoveClick(object? sender, RoutedEventArgs e)
    {
        // Moving also needs the right-click location as its target, on top of a valid selected
        // point.
        if (_vm is not { } vm || _lastRightClickLocation is null
            || ValidSelectedRoutePointIndex() is not { } pointIndex)
        {
            HideMapClickPopup();
            return;
        }

        // Moves the point to the location where the popup was opened, then closes the popup.
        _vm.MoveRoutePointTo(pointIndex, _lastRightClickLocation);
        HideMapClickPopup();
    }

    /// <summary>
    /// Has no popup guard and does not hide the popup. It returns silently if the view model or the
    /// right-click location is missing. Because this is async void, an exception from the awaited
    /// move goes to the dispatcher.
    /// </summary>
    private async void OnMoveWaypointToHereClick(object? sender, RoutedEventArgs e)
    {
        if (_vm is null || _lastRightClickLocation is null) return;
        await _vm.WegpunktHierhinVerschiebenAsync(_lastRightClickLocation);
    }

    private async void OnMapPopupInsertClick(object? sender, RoutedEventArgs e)
    {
        if (_vm is not { } vm || _lastRightClickLocation is null
            || ValidSelectedRoutePointIndex() is not { } pointIndex)
        {
            HideMapClickPopup();
            return;
        }

        // The popup is hidden before the await, so it does not stay open while the insertion runs.
        HideMapClickPopup();
        await _vm.InsertPointAfterAsync(pointIndex, _lastRightClickLocation);
    }
    /// <summary>
    /// Hides the map click popup, loads the incident into the popup view model and shows the popup.
    /// Positioning is posted for later because the popup's size is only known after layout.
    /// </summary>
    private void ShowTrafficIncidentPopup(DorsaTia.Api.AzureMaps.Poi incident, double screenX, double screenY)
    {
        // Andere Popups schließen.
        HideMapClickPopup();

        _trafficPopupVm.SetIncident(incident);
        TrafficIncidentPopup.IsVisible = true;

        // Popup-Position mit Edge-Clamping setzen.
        Dispatcher.UIThread.Post(() =>
        {
            var popW = TrafficIncidentPopup.Bounds.Width;
            var popH = TrafficIncidentPopup.Bounds.Height;
            var mapW = MapControl.Bounds.Width;
            var mapH = MapControl.Bounds.Height;
            var maxX = Math.Max(0, mapW - popW);
            var maxY = Math.Max(0, mapH - popH);
            Canvas.SetLeft(TrafficIncidentPopup, Math.Clamp(screenX + 8, 0, maxX));
            Canvas.SetTop(TrafficIncidentPopup, Math.Clamp(screenY + 8, 0, maxY));
        }, DispatcherPriority.Render);
    }

    private void HideTrafficIncidentPopup()
    {
        TrafficIncidentPopup.IsVisible = false;
    }

    private void OnTrafficPopupCloseClick(object? sender, RoutedEventArgs e)
    {
        HideTrafficIncidentPopup();
    }

    private void OnTrafficPopupLocationPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        // Opens street view only if the incident has a location. The popup is closed either way.
        if (_trafficPopupVm.Location != null)
            OpenStreetViewWindow(_trafficPopupVm.Location);
        HideTrafficIncidentPopup();
    }
    private void OnMapPopupStreetViewClick(object? sender, RoutedEventArgs e)
    {
        // Street view opens at the right-clicked location if one exists. The popup is closed
        // either way.
        if (_lastRightClickLocation != null)
            OpenStreetViewWindow(_lastRightClickLocation);
        HideMapClickPopup();
    }

    /// <summary>
    /// Creates the street view window only once and reuses it afterwards. Every later call only
    /// switches the mode, navigates and shows or activates the window.
    /// </summary>
    internal void OpenStreetViewFloatingWindow(GeoLocation loc)
    {
        if (_streetViewWindow is null)
        {
            _streetViewWindow = new StreetViewWindow();
            _streetViewWindow.Closing += (_, e) =>
            {
                // Closing is cancelled and the window is hidden instead, so the same instance and
                // its event handlers survive for the next call.
                e.Cancel = true;
                _streetViewWindow.Hide();
            };
            _streetViewWindow.StartRouteHereRequested += () =>
            {
                // Each request copies the street view location into _lastRightClickLocation and
                // then calls the context menu handler with a null sender, so that handler works on
                // the street view position.
                _lastRightClickLocation = _streetViewWindow.Location;
                OnStartRouteHereClick(null, new RoutedEventArgs());
            };
            _streetViewWindow.ViaPointRequested += () =>
            {
                _lastRightClickLocation = _streetViewWindow.Location;
                OnAddWaypointClick(null, new RoutedEventArgs());
            };
            _streetViewWindow.CreatePoiRequested += () =>
            {
                var loc = _streetViewWindow.Location;
                // Starts POI creation without awaiting it, and only if the street view has a
                // location.
                if (loc is not null)
                    _ = CreatePoiAtAsync(loc);
            };
            _streetViewWindow.RouteToHereRequested += () =>
            {
                _lastRightClickLocation = _streetViewWindow.Location;
                OnCreateRouteToHereClick(null, new RoutedEventArgs());
            };
            _streetViewWindow.SchnappschussRequested += OnStreetViewSchnappschuss;
        }
        // Every open resets the window to navigation mode before navigating. It is shown
        // non-modally if hidden, otherwise brought to the front.
        _streetViewWindow.SchnappschussModus(false);  // Navigationsmodus beim Öffnen
        _streetViewWindow.Navigate(loc);
        if (!_streetViewWindow.IsVisible)
            _streetViewWindow.Show(this);   // nicht-modal: Hauptkarte bleibt bedienbar
        else
            _streetViewWindow.Activate();
        // Updates the street view menu state after the window's visibility may have changed.
        UpdateStreetViewMenuState();
    }
    private void OnMapPopupEditClick(object? sender, RoutedEventArgs e)
    {
        // Opens the editor only if an item is current. The popup closes in either case.
        if (_vm?.CurrentItem != null)
            _vm.OpenEditor();
        HideMapClickPopup();
    }

    private void OnMapPopupStartRouteClick(object? sender, RoutedEventArgs e)
    {
        OnStartRouteHereClick(sender, e);
        HideMapClickPopup();
    }

    private void OnMapPopupViaPointClick(object? sender, RoutedEventArgs e)
    {
        // Inserts a via point at the nearest segment without awaiting it. The last argument is the
        // negation of IsManualShapingEnabled.
        if (_lastRightClickLocation != null && _vm != null)
            _ = _vm.InsertViaPointAtNearestSegmentAsync(_lastRightClickLocation, null, null, !_vm.IsManualShapingEnabled);
        HideMapClickPopup();
    }

    private void OnMapPopupRouteToHereClick(object? sender, RoutedEventArgs e)
    {
        OnCreateRouteToHereClick(sender, e);
        HideMapClickPopup();
    }

    private void OnMapPopupUnselectClick(object? sender, RoutedEventArgs e)
    {
        // Clears the map point selection and the selections in both the track and route lists.
        _selectedRoutePointOnMap = null;
        _vm?.TrackList.UnselectAllCommand.Execute(null);
        _vm?.RoutesList.UnselectAllCommand.Execute(null);
        HideMapClickPopup();
    }

    private void OnMapPopupCopyClick(object? sender, RoutedEventArgs e)
    {
        OnCopyCoordinatesClick(sender, e);
        HideMapClickPopup();
    }

    private void OnMapPopupVerifyAddressClick(object? sender, RoutedEventArgs e)
    {
        if (_vm is not { } vm || ValidSelectedRoutePointIndex() is not { } pointIndex)
        {
            HideMapClickPopup();
            return;
        }

        var route = _vm.RouteEditor.Route;
        // The selected index is checked again against the route editor's own point list before it
        // is used there.
        if (route is null || pointIndex >= route.RoutePoints.Count)
        {
            HideMapClickPopup();
            return;
        }

        HideMapClickPopup();
        // Opens the location search for that point with no preset search text. The popup is
        // already closed.
        OnRouteEditorLocationSearch(route.RoutePoints[pointIndex], null);
    }

    private void OnMapPopupWikipediaClick(object? sender, RoutedEventArgs e) => OeffneReiseInfo(wikipedia: true);
    private void OnMapPopupTripAdvisorClick(object? sender, RoutedEventArgs e) => OeffneReiseInfo(wikipedia: false);

    // Ermittelt die Ortszuordnung des gemerkten Rechtsklick-Ortes (Reverse-Geocoding) und öffnet eine
    // Suchergebnis-Seite im internen Browserfenster.
    private async void OeffneReiseInfo(bool wikipedia)
    {
        // The location is copied to a local before the popup is hidden and before the await, so
        // the rest of the method uses this click's location.
        var loc = _lastRightClickLocation;
        HideMapClickPopup();
        if (loc is null || _vm is null) return;
        try
        {
            // Geocoding-Service über den globalen Service-Provider beziehen.
            var service = App.Services?.GetService<IGeocodingService>();
            // If no geocoding service is registered, the result is null, which leads to the "no
            // place found" status.
            var local = await (service?.ReverseAsync(loc.Latitude, loc.Longitude) ?? Task.FromResult<GeocodingResult?>(null));
            // Prefers the locality. Otherwise it takes the first comma-separated part of the
            // display name, e.g. "Town, County, Country" gives "Town".
            string? suchbegriff = local?.Locality;
            if (string.IsNullOrWhiteSpace(suchbegriff))
                if (!string.IsNullOrWhiteSpace(local?.DisplayName))
                    suchbegriff = local.DisplayName.Split(',')[0].Trim();
            if (string.IsNullOrWhiteSpace(suchbegriff))
            {
                _vm.StatusText = Loc.Instance["Mouse_NoPlaceFound"];
                return;
            }
            if (wikipedia)
            {
                var lang = Loc.Instance.Culture.TwoLetterISOLanguageName;  // Wikipedia in der Oberflächensprache
                OpenInternalBrowserWindow(ReiseInfoLinks.Wikipedia(suchbegriff, lang), "Wikipedia");
            }
            else
                OpenInternalBrowserWindow(ReiseInfoLinks.TripAdvisor(suchbegriff, local?.CountryName), "Trip Advisor");
        }
        catch (Exception ex) { DebugLog.Write($"OeffneReiseInfo failed: {ex}"); }
    }

    // Routing-Profile bearbeiten
    private async void OnOpenRoutingProfilesClick(object? sender, RoutedEventArgs e)
    {
        // Opens the profiles window as a modal dialog over the main window.
        if (_vm == null) return;
        var win = new RoutingProfilesWindow(_vm.Routing);
        await win.ShowDialog(this);
    }

    private async void OnEditRoutingProfileClick(object? sender, RoutedEventArgs e)
    {
        var profile = _vm?.Routing.SelectedRoutingProfile;
        if (profile is null || _vm is null) return;

        var store = App.Services.GetRequiredService<RoutingProfileStore>();
        var editVm = new RoutingProfileEditViewModel(profile, store.Profiles);
        // Shows the premium hint when the edit view model reports a rejected premium provider.
        editVm.PremiumAnbieterAbgelehnt += async () => await PremiumHinweis.ZeigeRoutingAsync(this);
        var win = new RoutingProfileEditWindow { DataContext = editVm };

        var accepted = await win.ShowDialog<bool>(this);
        // Changes reach the profiles only through ApplyToAll after the dialog is accepted.
        // Cancelling leaves the store untouched.
        if (!accepted) return;

        editVm.ApplyToAll();
        store.Save();

        // Refresh ViewModel profiles
        var settings = App.Services.GetRequiredService<ISettingsService>();
        // Reloads the profiles into the view model and selects the edited one again by GUID. If no
        // match is found, the previous selection is kept.
        _vm.Routing.LoadProfiles(store.Profiles, settings);
        _vm.Routing.SelectedRoutingProfile = _vm.Routing.Profiles.FirstOrDefault(p => p.GUID == editVm.Profile.GUID)
                                              ?? _vm.Routing.SelectedRoutingProfile;
        _vm.StatusText = string.Format(Loc.Instance["Rp_Saved"], editVm.Profile.DisplayName);
    }

    private async void OnCalculateElevationClick(object? sender, RoutedEventArgs e)
    {
        if (_vm?.CurrentItem is null) return;
        int added = await _vm.CalculateElevationForCurrentAsync();
        // A result of 0 added elevation values shows a warning instead of a silent no-op.
        if (added == 0)
            await MessageBox.ShowAsync(this, Loc.Instance["Elev_NoData"], Loc.Instance["MapCtx_CalculateElevation"], MessageBoxIcon.Warning);
    }

    private void OnRemoveElevationClick(object? sender, RoutedEventArgs e)
    {
        _vm?.RemoveElevationForCurrent();
    }

    private void OpenInspectorWindow()
    {
        if (_vm is null) return;
        // Only one inspector window exists; a second request brings the existing one to the front.
        if (_inspectorWindow is not null) { _inspectorWindow.Activate(); return; }
        _inspectorWindow = new InspectorWindow { DataContext = _vm };
        // On close the field is cleared so a new window can be created, and the elevation view is
        // switched off.
        _inspectorWindow.Closed += (_, _) =>
        {
            _inspectorWindow = null;
            if (_vm.IsElevationVisible)
                _vm.IsElevationVisible = false;
        };
        _inspectorWindow.Show(this);
    }

    private void CloseInspectorWindow() => _inspectorWindow?.Close();

    private void UpdateElevationMarker(GeoLocation? loc)
    {
        var map = MapControl.Map;
        // Removes every layer named ElevationMarker. ToList copies the matches first, so the layer
        // collection is not changed while being enumerated.
        foreach (var l in map.Layers.Where(l => l.Name == "ElevationMarker").ToList())
            map.Layers.Remove(l);

        // A marker is drawn only if a location is given and the elevation view or the inspector
        // view is active.
        if (loc != null && _vm is not null && (_vm.IsElevationVisible || _vm.IsInspectorViewActive))
        {
            // Converts longitude and latitude to spherical Mercator coordinates to match the map.
            var (gmX, gmY) = Mapsui.Projections.SphericalMercator.FromLonLat(loc.Longitude, loc.Latitude);
            var mPoint = new NetTopologySuite.Geometries.Point(gmX, gmY);
            var feature = new Mapsui.Nts.GeometryFeature(mPoint);
            feature.Styles.Add(new SymbolStyle
            {
                SymbolType = Mapsui.Styles.SymbolType.Ellipse,
                Fill = new Brush(new Color(255, 165, 0, 255)), // Orange
                Outline = new Pen(Color.White, 2),
                SymbolScale = 0.7
            });

            map.Layers.Add(new Mapsui.Layers.MemoryLayer
            {
                Name = "ElevationMarker",
                Features = new[] { feature },
                Style = null
            });
        }

        // The graphics are always refreshed, so a removed marker disappears even when no new
        // marker is added.
        MapControl.RefreshGraphics();
    }

    /// <summary>
    /// Öffnet den Location-Search-Dialog für einen Wegpunkt.
    /// Aufgerufen vom MapPopup "Adresse verifizieren"-Button.
    /// </summary>
    private async void OnRouteEditorLocationSearch(
        EditGpxRoutePointViewModel point, string? suchtext)
    {
        if (_vm == null) return;

        try
        {
            var geocoding = App.Services.GetRequiredService<IGeocodingService>();
            var settings = App.Services.GetRequiredService<ISettingsService>();

            // These home coordinates, with their default values, are passed to the search window.
            var homeLat = settings.Get("HomeLatitude", 48.14);
            var homeLng = settings.Get("HomeLongitude", 11.58);

            var lvm = new LocationSearchViewModel(
                geocoding, point.Latitude, point.Longitude, settings)
            {
                WaypointLabel = $"{Loc.Instance["LocSearch_Waypoint"]}: {point.Number}"
            };

            // Aktuelle Liste der Wegpunkte für Routing-Tab AttachRoute
            var allPoints = _vm.RouteEditor.Route?.RoutePoints;
            // If the route has points, AttachRoute gets a copy of the point list with this point
            // and the search text. Otherwise only the search text is set, if there is one.
            if (allPoints is { Count: > 0 } && lvm is not null)
            {
                lvm.AttachRoute(allPoints.ToList(), point, suchtext);
            }
            else if (!string.IsNullOrWhiteSpace(suchtext))
            {
                lvm.SearchParameters = suchtext;
            }

            var win = new LocationSearchWindow(lvm, point.Latitude, point.Longitude, homeLat, homeLng);
            var accepted = await win.ShowDialog<bool>(this);

            // If the dialog is cancelled or returns no location, the route is not changed.
            if (!accepted || lvm.ResultLocation is null) return;

            // Punkt(e) mit neuen Koordinaten ersetzen.
            // ModifiedRoutePoints ist nur befüllt, wenn AttachRoute aktiv war.
            var modifiedPoints = lvm.ModifiedRoutePoints.Count > 0
                ? lvm.ModifiedRoutePoints
                : new List<EditGpxRoutePointViewModel>();

            // Fallback: kein AttachRoute → Einzel-Punkt per ResultLocation ersetzen
            if (modifiedPoints.Count == 0)
            {
                // Without AttachRoute only this point is updated, both on the view model and on
                // its RoutePoint. The name is only replaced if the result name is not blank.
                var loc = lvm.ResultLocation;
                point.Latitude  = loc.Latitude;
                point.Longitude = loc.Longitude;
                point.RoutePoint.Latitude  = loc.Latitude;
                point.RoutePoint.Longitude = loc.Longitude;
                if (!string.IsNullOrWhiteSpace(lvm.ResultName))
                {
                    point.Name = lvm.ResultName;
                    point.RoutePoint.Name = lvm.ResultName;
                }
                modifiedPoints.Add(point);
            }

            // Nur betroffene Segmente neu berechnen.
            // Bei AttachRoute nur die geänderten Punkte, bei Einzel-Punkt den geänderten Punkt selbst.
            // Quellroute vorher merken, danach neu laden.
            var savedRoute = _vm.RouteEditor.Route?.SourceRoute;

            foreach (var modifiedPoint in modifiedPoints)
            {
                // Each changed point is found by reference in the current editor route. Points no
                // longer found are skipped, and the segments are recalculated one at a time.
                var idx = _vm.RouteEditor.Route?.RoutePoints.IndexOf(modifiedPoint) ?? -1;
                if (idx >= 0)
                    await _vm.RecalculateAffectedSegmentsAsync(idx);
            }

            // Ggf. nochmal synchronisieren
            if (savedRoute != null)
                _vm.RouteEditor.LoadRoute(savedRoute);

            // Redraws the map routes after the editor has been reloaded.
            UpdateMapRoutes();
        }
        catch (Exception ex)
        {
            // Any failure, including one from the recalculation, is shown in the status text using
            // the routing error format.
            _vm.StatusText = string.Format(Loc.Instance["Mvm_RoutingError"], ex.Message);
        }
    }

    private async void OnRouteEditorEditComment(EditGpxRoutePointViewModel point)
    {
        if (_vm == null) return;
        try
        {
            // The dialog belongs to the undocked editor window if there is one, otherwise to the
            // main window.
            var owner = _vm.IsEditorUndocked && _editorWindow is not null ? (Window)_editorWindow : this;
            var settings = App.Services.GetRequiredService<ISettingsService>();
            // Shows the point's name as the watermark, or NameWatermark if the name is blank.
            var watermark = string.IsNullOrWhiteSpace(point.Name) ? point.NameWatermark : point.Name;
            var result = await RoutePointCommentDialog.ShowAsync(owner, watermark, point.Comment, settings);
            if (!result.Accepted)
                return;
            // The comment changes only if the dialog was accepted.
            point.Comment = result.Comment;
        }
        catch (Exception ex) { DebugLog.Write($"OnRouteEditorEditComment failed: {ex}"); }
    }

    private void UpdateRecentFilesMenu()
    {
        if (_vm == null) return;

        var menu = this.FindControl<MenuItem>("RecentFilesMenu");
        if (menu == null) return;

        // The menu is cleared and rebuilt from RecentFiles on every call. An empty list gives one
        // disabled placeholder entry.
        menu.Items.Clear();
        var files = _vm.RecentFiles;

        if (files.Count == 0)
        {
            menu.Items.Add(new MenuItem
            {
                Header = Loc.Instance["Mw_RecentNone"],
                IsEnabled = false
            });
            return;
        }

        foreach (var filePath in files)
        {
            // Each entry shows only the file name and keeps the full path in Tag.
            var item = new MenuItem
            {
                Header = System.IO.Path.GetFileName(filePath),
                Tag = filePath
            };
            item.Click += async (s, args) =>
            {
                // The path is read back from the clicked item's Tag before the file is loaded.
                if (s is MenuItem mi && mi.Tag is string path)
                    _vm.LoadGpxFromFile(path);
            };
            menu.Items.Add(item);
        }
    }
}
