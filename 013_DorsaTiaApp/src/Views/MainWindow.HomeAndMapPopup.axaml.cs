/*
 * Handles the home location on the map and the popup that opens on a map click. The home point is
 * read from the settings keys HomeLatitude and HomeLongitude, where a NaN default means it is
 * unset. GoToHomeLocation, SetHomeLocationVisual and RestoreHomePinFromSettings each draw it
 * through UpdateHomePin, which keeps one layer named "HomePin". The popup has two modes:
 * ShowMapClickPopup shows the general map actions and ShowRoutePointPopup shows actions for one
 * route point. Both set button visibility from a MausAktionenLage snapshot and place the popup
 * through OpenMapPopupAt. The fields _lastRightClickLocation, _klickPopupIstLinksModus and
 * _selectedRoutePointOnMap are shared by these paths and decide which mode is active and whether
 * an elevation that arrives late is still shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.App.ViewModels.RouteEditor;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.Maps;
using DorsaTia.Core.Models;
using DorsaTia.Core.Resources;
using DorsaTia.Core.Services;
using DorsaTia.Data;
using DorsaTia.Elevation;

namespace DorsaTia.App.Views;

public partial class MainWindow : Window
{
    // Startpunkt: nur die benutzerdefinierten Ausgangskoordinaten. Nicht vorhanden oder ungültig -> null.
    private GeoLocation? Ausgangspunkt()
    {
        // Any exception from the service lookup or the reads returns null, so an error is treated
        // the same as an unset home location.
        try
        {
            var settings = App.Services.GetRequiredService<ISettingsService>();
            // NaN is the default for a missing key, so a home location counts only when both keys
            // hold a number.
            var lat = settings.Get<double>("HomeLatitude", double.NaN);
            var lon = settings.Get<double>("HomeLongitude", double.NaN);
            if (double.IsNaN(lat) || double.IsNaN(lon))
                return null;

            return new GeoLocation(lat, lon);
        }
        catch
        {
            return null;
        }
    }

    // kein Start-Ort gesetzt -> Hinweisdialog
    private async Task MeldeFehlendenAusgangspunktAsync()
        => await Helpers.MessageBox.ShowAsync(this, L("Mc_Hint_NoHomeLocation"), "DorsaTia", MessageBoxIcon.Information);

    /// <summary>
    /// Centers the map through the view model's command and then redraws the pin. Without a home
    /// location it only shows the hint dialog.
    /// </summary>
    private void GoToHomeLocation()
    {
        if (_vm == null) return;
        try
        {
            var start = Ausgangspunkt();
            if (start == null)
            {
                // The dialog task is discarded, so this synchronous method returns at once instead
                // of waiting for the dialog to close.
                _ = MeldeFehlendenAusgangspunktAsync();
                return;
            }
            var lat = start.Latitude;
            var lon = start.Longitude;
            _vm.Map.CenterOnLocationCommand.Execute(new GeoLocation(lat, lon));
            UpdateHomePin(lat, lon);
        }
        catch { }
    }

    /// <summary>
    /// Any existing "HomePin" layers are removed first, so repeated calls leave exactly one pin
    /// layer. ToList copies the matches before removal, so Layers is not changed while it is being
    /// enumerated.
    /// </summary>
    private void UpdateHomePin(double lat, double lon)
    {
        var map = MapControl.Map;
        foreach (var layer in map.Layers.Where(l => l.Name == "HomePin").ToList())
            map.Layers.Remove(layer);

        // Mapsui draws in spherical Mercator coordinates, so the position is converted here.
        // FromLonLat takes longitude first, which is the reverse of this method's parameter order.
        var (cx, cy) = Mapsui.Projections.SphericalMercator.FromLonLat(lon, lat);
        var feature = new Mapsui.Nts.GeometryFeature(new NetTopologySuite.Geometries.Point(cx, cy));
        // The pushpin image is scaled down to 0.08 of its size and has no offset from the
        // projected point.
        feature.Styles.Add(new Mapsui.Styles.ImageStyle
        {
            Image = PushpinRenderer.GetHomePushpin(),
            SymbolScale = 0.08,
            Offset = new Mapsui.Styles.Offset(0, 0)
        });

        // Style is null on the layer, so the layer adds no style of its own and only the feature's
        // ImageStyle is drawn.
        map.Layers.Add(new Mapsui.Layers.MemoryLayer
        {
            Name = "HomePin",
            Features = new[] { feature },
            Style = null
        });

        // Repaints right away so the pin appears without waiting for the next map navigation.
        MapControl.RefreshGraphics();
    }

    /// <summary>
    /// Uses the same name-based removal as UpdateHomePin but adds no new layer, so calling it with
    /// no pin present only repaints.
    /// </summary>
    public void RemoveHomePin()
    {
        var map = MapControl.Map;
        foreach (var layer in map.Layers.Where(l => l.Name == "HomePin").ToList())
            map.Layers.Remove(layer);
        MapControl.RefreshGraphics();
    }

    /// <summary>
    /// Unlike GoToHomeLocation, this centers and zooms in one step and does not read settings, so
    /// the caller supplies the coordinates.
    /// </summary>
    public void SetHomeLocationVisual(double lat, double lon)
    {
        var map = MapControl.Map;
        var (cx, cy) = Mapsui.Projections.SphericalMercator.FromLonLat(lon, lat);
        var resolutions = map.Navigator.Resolutions;
        // Zooms to the sixteenth resolution level when one exists. With 20 levels, resolutions[15]
        // is used. With 10 levels or no list, the current resolution is kept, so the map is only
        // centered.
        double zoomRes = resolutions != null && resolutions.Count > 15 ? resolutions[15] : map.Navigator.Viewport.Resolution;
        map.Navigator.CenterOnAndZoomTo(new Mapsui.MPoint(cx, cy), zoomRes, -1, null);
        UpdateHomePin(lat, lon);
    }

    // beim Start die gespeicherte Pinnadel wiederherstellen
    private void RestoreHomePinFromSettings()
    {
        // Only draws the pin and does not move the map. Errors are swallowed so a settings problem
        // at startup does not stop the window from opening.
        try
        {
            var settings = App.Services.GetRequiredService<ISettingsService>();
            var lat = settings.Get<double>("HomeLatitude", double.NaN);
            var lon = settings.Get<double>("HomeLongitude", double.NaN);
            if (!double.IsNaN(lat) && !double.IsNaN(lon))
                UpdateHomePin(lat, lon);
        }
        catch { }
    }

    /// <summary>
    /// Does nothing until a click location has been recorded. Without a clipboard nothing is copied
    /// and the status text stays unchanged.
    /// </summary>
    private async void OnCopyCoordinatesClick(object? sender, RoutedEventArgs e)
    {
        if (_lastRightClickLocation == null)
            return;
        // Höhe unter dem Klick, sofern bereits nachgeladen (_klickHoeheInMetern)
        var zeile = KlickKoordinatenFuerAblage(_lastRightClickLocation, _klickHoeheInMetern);
        // The status message is set only after the clipboard write has completed.
        if (Clipboard != null)
        {
            await Clipboard.SetTextAsync(zeile);
            if (_vm != null)
                _vm.StatusText = string.Format(Loc.Instance["Mw_Copied"], zeile);
        }
    }

    // Kopierzeile „Breite, Länge" im Ablage-Format, optional mit gerundeter Höhe in Metern
    private static string KlickKoordinatenFuerAblage(GeoLocation ort, double? hoeheInMetern = null)
    {
        // Invariant culture keeps the decimal point a '.' in every UI language, so the ", "
        // separators stay unambiguous. Example: 48.13723456, 11.57543219 with 519.46 m gives
        // "48.137235, 11.575432, 519.5m". The height is always in metres here, whatever display
        // unit is chosen.
        var inv = System.Globalization.CultureInfo.InvariantCulture;
        var zeile = Math.Round(ort.Latitude, 6).ToString(inv) + ", " + Math.Round(ort.Longitude, 6).ToString(inv);
        if (hoeheInMetern.HasValue)
            zeile += ", " + Math.Round(hoeheInMetern.Value, 1).ToString(inv) + "m";
        return zeile;
    }

    // Zuletzt nachgeladene Höhe unter dem Klickpunkt
    private double? _klickHoeheInMetern;

    /// <summary>
    /// Shows the formatted coordinates at once and appends the height later if elevation data is
    /// available.
    /// </summary>
    private void AktualisiereKlickKoordinaten()
    {
        var ort = _lastRightClickLocation;
        // Cleared before any early return, so the height from a previous click is never copied
        // with new coordinates.
        _klickHoeheInMetern = null;
        if (ort == null || _vm == null)
        {
            MapPopupCoordText.Text = string.Empty;
            return;
        }
        MapPopupCoordText.Text = CoordinateFormatter.Format(ort.Latitude, ort.Longitude, _vm.Map.CoordinateFormat);

        // Without valid elevation data the popup shows coordinates only, and the copied line has
        // no height.
        if (!ElevationDataConfiguration.IsElevationDataValid)
            return;

        // Höhe asynchron nachladen
        var gesuchterOrt = ort;
        Dispatcher.UIThread.InvokeAsync(async () =>
        {
            try
            {
                // ConfigureAwait(true) resumes on the UI thread, so the text block and the field
                // can be written after the await.
                var hoehe = await new ElevationService().GetElevationAsync(gesuchterOrt).ConfigureAwait(true);
                // Drops the result if there is no height, if the popup has switched to route-point
                // mode, or if another click has replaced _lastRightClickLocation in the meantime.
                // This is a reference comparison, so a new location object with equal coordinates
                // also counts as a new click.
                if (hoehe == null || !_klickPopupIstLinksModus || !ReferenceEquals(_lastRightClickLocation, gesuchterOrt))
                    return;
                _klickHoeheInMetern = hoehe;
                // The displayed height is converted to the user's unit by Einheiten, while
                // _klickHoeheInMetern keeps metres for the clipboard line.
                MapPopupCoordText.Text += ", " + Math.Round(Einheiten.HoeheWert(hoehe.Value), 1).ToString(System.Globalization.CultureInfo.InvariantCulture) + Einheiten.HoehenEinheit;
            }
            catch (Exception ex)
            {
                // A failed lookup is only logged, and the popup keeps showing the coordinates.
                DebugLog.Write("AktualisiereKlickKoordinaten: Höhe nicht lesbar: " + ex.Message);
            }
        });
    }


    /// <summary>
    /// The timer and the pointer handlers are created inside the null check, so they are subscribed
    /// once no matter how often the popup opens. Entering the popup stops the countdown, and
    /// leaving it hides the popup immediately.
    /// </summary>
    private void StartMapPopupCloseTimer()
    {
        if (_mapPopupCloseTimer == null)
        {
            _mapPopupCloseTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
            _mapPopupCloseTimer.Tick += (_, __) => HideMapClickPopup();
            MapClickPopup.PointerEntered += (_, __) => _mapPopupCloseTimer.Stop();
            MapClickPopup.PointerExited += (_, __) => HideMapClickPopup();
        }
        // Stop followed by Start restarts the full five-second countdown on every opening.
        _mapPopupCloseTimer.Stop();
        _mapPopupCloseTimer.Start();
    }

    /// <summary>
    /// Returns an index into RealWaypointFullIndices, not into the full RoutePoints list, or null
    /// if no point of the selected route is chosen.
    /// </summary>
    private int? ValidSelectedRoutePointIndex()
    {
        if (_vm == null) return null;
        var item = _vm.RoutesList.SelectedItem;
        if (item?.SourceRoute == null) return null;

        // bevorzugt der per Rechtsklick auf Kartenpunkt gemerkte Knoten
        if (_selectedRoutePointOnMap?.Item1 == item && _selectedRoutePointOnMap.Value.Item2 >= 0
            && _selectedRoutePointOnMap.Value.Item2 < item.RealWaypointFullIndices.Count)
            return _selectedRoutePointOnMap.Value.Item2;

        // sonst der im Editor ausgewählte Knoten
        var edRoute = _vm.RouteEditor.Route;
        if (edRoute != null && ReferenceEquals(edRoute.SourceRoute, item.SourceRoute))
        {
            var sel = edRoute.SelectedRoutePoint;
            if (sel != null)
            {
                // The editor's list position is taken as the waypoint index and is accepted only
                // below the waypoint count. With 5 waypoints, a selection at position 7 gives
                // null.
                int allowed = edRoute.RoutePoints.IndexOf(sel);
                if (allowed >= 0 && allowed < item.RealWaypointFullIndices.Count)
                    return allowed;
            }
        }
        return null;
    }

    /// <summary>
    /// Collects every condition the visibility rules need once per popup build. With no view model,
    /// the flags are false and the counts are 0. A location is valid only if neither coordinate is
    /// NaN. A track counts only if some segment has points.
    /// </summary>
    private MausAktionenLage ErhebeMausAktionenLage()
    {
        var item = _vm?.RoutesList.SelectedItem;
        var route = item?.SourceRoute;
        var track = _vm?.CurrentItem?.SourceTrack;
        var ort = _lastRightClickLocation;
        return new MausAktionenLage(
            Offline: _vm?.Map.IsOfflineModeActive ?? false,
            Experte: UserProfileService.Instance.IsEnabled(UserProfileMode.Expert),
            Fortgeschritten: UserProfileService.Instance.IsEnabled(UserProfileMode.Advanced),
            OrtGueltig: ort != null && !double.IsNaN(ort.Latitude) && !double.IsNaN(ort.Longitude),
            RouteGueltig: route != null && route.RoutePoints.Count > 0,
            TrackGueltig: track != null && track.Segments.Any(s => s.TrackPoints.Count > 0),
            EditorSichtbar: _vm?.IsRouteEditorVisible ?? false,
            EtwasGewaehlt: _vm?.RoutesList.SelectedItem != null || _vm?.TrackList.SelectedItem != null,
            Punktzahl: item?.RealWaypointFullIndices.Count ?? 0,
            AusgewaehltePunkte: ValidSelectedRoutePointIndex() != null ? 1 : 0,
            ManuellesShaping: _vm?.IsManualShapingEnabled ?? false,
            Video: _vm?.IsRenderVideoActive ?? false);
    }

    private void ShowMapClickPopup(double screenX, double screenY)
    {
        if (_vm == null) return;
        // Set before the elevation load starts, because the async callback discards its result
        // unless this flag is still true.
        _klickPopupIstLinksModus = true;
        var lage = ErhebeMausAktionenLage();

        MapPopupStreetViewButton.IsVisible = MausAktionenSichtbarkeit.StreetView(true, lage.Offline, lage.Video, lage.Experte);
        MapPopupAddPoiButton.IsVisible = MausAktionenSichtbarkeit.PoiHier(true, lage.Offline, lage.Video, lage.Fortgeschritten);
        MapPopupPoiSearchButton.IsVisible = MausAktionenSichtbarkeit.PoiSuche(true, lage.Offline, lage.Video, lage.Fortgeschritten);
        MapPopupCreateRouteButton.IsVisible = MausAktionenSichtbarkeit.RouteErzeugen(true, lage.Offline, lage.Video, lage.RouteGueltig, lage.TrackGueltig, lage.EditorSichtbar);
        // The edit action also requires the view model to allow opening the editor.
        MapPopupEditButton.IsVisible = MausAktionenSichtbarkeit.Bearbeiten(true, lage.Video, lage.RouteGueltig, lage.TrackGueltig, lage.EditorSichtbar)
                                       && (_vm?.IsEditorOpeningAllowed ?? true);
        MapPopupAppendButton.IsVisible = MausAktionenSichtbarkeit.Anfuegen(true, lage.Video, lage.EditorSichtbar, lage.RouteGueltig, lage.TrackGueltig);
        MapPopupViaButton.IsVisible = MausAktionenSichtbarkeit.ViaPunktHier(true, lage.Video, lage.RouteGueltig, lage.Punktzahl, lage.TrackGueltig);
        MapPopupMoveButton.IsVisible = MausAktionenSichtbarkeit.Verschieben(true, lage.Video, lage.RouteGueltig, lage.AusgewaehltePunkte, lage.TrackGueltig);
        MapPopupInsertButton.IsVisible = MausAktionenSichtbarkeit.Einfuegen(true, lage.Video, lage.RouteGueltig, lage.Punktzahl, lage.AusgewaehltePunkte, lage.TrackGueltig);
        MapPopupVerifyAddressButton.IsVisible = MausAktionenSichtbarkeit.AdressePruefen(true, lage.Offline, lage.Video, lage.RouteGueltig, lage.AusgewaehltePunkte, lage.TrackGueltig, lage.Fortgeschritten);
        MapPopupUnselectButton.IsVisible = MausAktionenSichtbarkeit.Abwaehlen(true, lage.Video, lage.EtwasGewaehlt);
        MapPopupWikipediaButton.IsVisible = MausAktionenSichtbarkeit.Wikipedia(true, lage.Offline, lage.Video, lage.OrtGueltig, lage.Experte);
        MapPopupTripAdvisorButton.IsVisible = MausAktionenSichtbarkeit.TripAdvisor(true, lage.Offline, lage.Video, lage.OrtGueltig, lage.Experte);
        MapPopupAiTravelTipsButton.IsVisible = MausAktionenSichtbarkeit.KiReisetipps(true, lage.Offline, lage.Video, lage.OrtGueltig, !ProFeatures.IsAiAllowed);
        MapPopupInsertPictureButton.IsVisible = MausAktionenSichtbarkeit.BildEinfuegen(true, lage.Offline, lage.Video, lage.EtwasGewaehlt);

        // „Videoaufnahme stoppen" nur während einer laufenden Aufnahme
        MapPopupStopVideoButton.IsVisible = lage.Video;

        // Routenpunkt-Aktionen nur im Rechtsklick-Modus
        SetMapPopupRightClickButtonsVisible(false);
        // The coordinate row is shown and the point info is hidden, which is the reverse of the
        // route-point popup.
        MapPopupCoordRow.IsVisible = true;
        MapPopupPointInfo.IsVisible = false;
        MapPopupCopyButton.IsVisible = MausAktionenSichtbarkeit.Koordinaten(lage.Video, lage.OrtGueltig);
        MapPopupCoordText.IsVisible = MapPopupCopyButton.IsVisible;
        // Runs before OpenMapPopupAt, so the popup is measured with the new coordinate text
        // already in place.
        AktualisiereKlickKoordinaten();
        OpenMapPopupAt(screenX, screenY);
    }

    /// <summary>
    /// Remembers the clicked point so ValidSelectedRoutePointIndex prefers it. Clearing the left
    /// mode makes any pending elevation result be dropped.
    /// </summary>
    private void ShowRoutePointPopup(int realIdx, Point screenPos)
    {
        var item = _vm?.RoutesList.SelectedItem;
        if (item == null || item.SourceRoute == null) return;

        // angeklickten Routenpunkt merken und im Editor auswählen
        _selectedRoutePointOnMap = (item, realIdx);
        _klickPopupIstLinksModus = false;

        _vm.RouteEditor.StelleRouteSicher(item.SourceRoute);
        var edRoute = _vm.RouteEditor.Route;
        // realIdx is used directly as the editor's list position. If it is out of range, the
        // editor selection stays unchanged.
        if (edRoute != null && realIdx < edRoute.RoutePoints.Count)
            edRoute.SelectedRoutePoint = edRoute.RoutePoints[realIdx];

        // allgemeine Karten-Aktionen im Routenpunkt-Popup ausblenden
        MapPopupStreetViewButton.IsVisible = false;
        MapPopupAddPoiButton.IsVisible = false;
        MapPopupPoiSearchButton.IsVisible = false;
        MapPopupCreateRouteButton.IsVisible = false;
        MapPopupEditButton.IsVisible = false;
        MapPopupAppendButton.IsVisible = false;
        MapPopupViaButton.IsVisible = false;
        MapPopupMoveButton.IsVisible = false;
        MapPopupInsertButton.IsVisible = false;
        MapPopupVerifyAddressButton.IsVisible = false;
        MapPopupUnselectButton.IsVisible = false;
        MapPopupWikipediaButton.IsVisible = false;
        MapPopupTripAdvisorButton.IsVisible = false;
        MapPopupAiTravelTipsButton.IsVisible = false;
        MapPopupInsertPictureButton.IsVisible = MausAktionenSichtbarkeit.BildEinfuegen(false, _vm.Map.IsOfflineModeActive, _vm.IsRenderVideoActive, true);
        MapPopupStopVideoButton.IsVisible = _vm.IsRenderVideoActive;
        MapPopupCoordRow.IsVisible = false;
        MapPopupPointInfo.IsVisible = true;

        // May hide the popup again if the point index turns out to be invalid.
        RefreshRoutePointPopupState();
        OpenMapPopupAt(screenPos.X, screenPos.Y);
    }

    /// <summary>
    /// Called again after actions such as the pause click, so the buttons and info text follow the
    /// changed point. isEnd marks the first and last waypoint: with 4 waypoints, idx 0 and 3 are
    /// ends.
    /// </summary>
    private void RefreshRoutePointPopupState()
    {
        if (_vm == null || ValidSelectedRoutePointIndex() is not int idx) { HideMapClickPopup(); return; }
        var item = _vm.RoutesList.SelectedItem!;
        // The waypoint index is mapped through RealWaypointFullIndices to reach the actual
        // RoutePoint.
        var routePoint = item.SourceRoute!.RoutePoints[item.RealWaypointFullIndices[idx]];
        bool isEnd = idx == 0 || idx == item.RealWaypointFullIndices.Count - 1;
        var lage = ErhebeMausAktionenLage();

        MapPopupPoiFromPointButton.IsVisible = MausAktionenSichtbarkeit.PoiAusRoutenpunkt(true, lage.Offline, lage.Video,
            lage.OrtGueltig, lage.Punktzahl > 0);
        MapPopupPauseButton.IsVisible = MausAktionenSichtbarkeit.Pause(true, lage.Video, lage.TrackGueltig,
            lage.RouteGueltig, lage.AusgewaehltePunkte, isEnd);
        MapPopupPauseButton.Foreground = new SolidColorBrush(PauseViewModel.GetPauseGlyphColor(routePoint.PauseInMinutes));
        MapPopupResetPauseButton.IsVisible = MausAktionenSichtbarkeit.PauseZuruecksetzen(true, lage.Video, lage.TrackGueltig,
            lage.RouteGueltig, lage.AusgewaehltePunkte, isEnd, PauseViewModel.HatPause(routePoint.PauseInMinutes));

        MapPopupRoutePointColorButton.IsVisible = MausAktionenSichtbarkeit.RoutenpunktFarbe(
            EigeneRoutenpunktFarbenAktiv(), true, lage.Video, lage.TrackGueltig, lage.RouteGueltig, true);

        MapPopupSetShapingButton.IsVisible = MausAktionenSichtbarkeit.AlsShapingPunkt(true, lage.Video,
            lage.ManuellesShaping, lage.RouteGueltig, lage.AusgewaehltePunkte, isEnd,
            routePoint.IsShapingPoint ?? false, lage.TrackGueltig);
        MapPopupSetViaButton.IsVisible = MausAktionenSichtbarkeit.AlsViaPunkt(true, lage.Video,
            lage.ManuellesShaping, lage.RouteGueltig, lage.AusgewaehltePunkte, isEnd,
            routePoint.IsViaPoint ?? false, lage.TrackGueltig);
        // Delete also needs RoutePointRules to allow removal for the current number of waypoints.
        MapPopupDeleteButton.IsVisible = MausAktionenSichtbarkeit.Loeschen(true, lage.OrtGueltig, lage.Video,
            lage.RouteGueltig, lage.AusgewaehltePunkte, lage.TrackGueltig)
            && RoutePointRules.CanDeleteRoutePoint(item.RealWaypointFullIndices.Count);

        MapPopupPointInfo.Text = BuildRoutePointInfo(item, idx);
    }

    /// <summary>
    /// Affects only the seven route-point buttons. ShowMapClickPopup passes false to hide them in
    /// general mode.
    /// </summary>
    private void SetMapPopupRightClickButtonsVisible(bool visible)
    {
        MapPopupPoiFromPointButton.IsVisible = visible;
        MapPopupPauseButton.IsVisible = visible;
        MapPopupResetPauseButton.IsVisible = visible;
        MapPopupRoutePointColorButton.IsVisible = visible;
        MapPopupSetShapingButton.IsVisible = visible;
        MapPopupSetViaButton.IsVisible = visible;
        MapPopupDeleteButton.IsVisible = visible;
    }

    private string BuildRoutePointInfo(RouteItemViewModel item, int realIdx)
    {
        int fullIdx = item.RealWaypointFullIndices[realIdx];
        var pts = item.SourceRoute!.RoutePoints;
        var pt = pts[fullIdx];

        var loc = Loc.Instance;
        // A pause appears in the text only when it is longer than zero minutes.
        string? pauseStr = pt.PauseInMinutes > 0 ? $"{pt.PauseInMinutes} {loc["Traffic_Minutes"]}" : null;

        // Distanz bevorzugt aus RoutePoint.DistanceFromStart;
        // Rückfall nur bei fehlendem/nicht positivem Wert
        double distMeters = pt.DistanceFromStart ?? 0d;
        // If no positive stored distance exists, distances between consecutive points up to
        // fullIdx are summed. For the first point the loop does not run, so the distance stays 0.
        if (distMeters <= 0d)
        {
            for (int k = 1; k <= fullIdx; k++)
                distMeters += new GeoLocation(pts[k - 1].Latitude, pts[k - 1].Longitude).DistanceTo(new GeoLocation(pts[k].Latitude, pts[k].Longitude));
        }
        // Both the stored distance and the summed GeoLocation.DistanceTo values are in metres, so
        // dividing by 1000 gives the kilometres Einheiten.Distanz expects; distStr stays null when
        // no distance could be found, so the info text then leaves it out.
        double distKm = distMeters / 1000.0;
        var distStr = distMeters > 0 ? Einheiten.Distanz(distKm, _vm.DistanceUnit == "mi", 0) : null;

        // The point-type option defaults to "AUTO" when the setting is missing.
        var currentPointType = Microsoft.Extensions.DependencyInjection.ServiceProviderServiceExtensions.GetRequiredService<DorsaTia.Core.Services.ISettingsService>(App.Services).Get<string>("ShapingPointOptionKey", "AUTO");
        var pointTypeStr = RoutenPunktInfoText.PunktTyp(currentPointType, pt.PauseInMinutes > 0, pt.IsShapingPoint, pt.IsViaPoint,
            loc["Ma_ShapingPoint"], loc["Ma_ViaPoint"]);

        // Start and end are decided by waypoint index. With 3 waypoints, index 0 is the start, 2
        // is the end, and 1 is neither.
        return RoutenPunktInfoText.Zusammensetzen(realIdx == 0, realIdx == item.RealWaypointFullIndices.Count - 1,
            pointTypeStr, pauseStr, distStr, loc["Ma_StartOfRoute"], loc["Ma_EndOfRoute"]);
    }

    private void OpenMapPopupAt(double screenX, double screenY)
    {
        // The popup becomes visible but transparent, so it can be measured and placed before the
        // user sees it.
        MapClickPopup.Opacity = 0;
        MapClickPopup.IsVisible = true;
        StartMapPopupCloseTimer();

        // Measuring with infinite space gives the popup's natural size for the clamping below.
        MapClickPopup.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        double popupW = MapClickPopup.DesiredSize.Width;
        double popupH = MapClickPopup.DesiredSize.Height;
        double maxX = Math.Max(0, MapControl.Bounds.Width - popupW);
        double maxY = Math.Max(0, MapControl.Bounds.Height - popupH);
        // The popup is offset 5 px from the click and clamped inside the map. With a map width of
        // 800 and a popup width of 200, a click at x 700 gives 705, which is clamped to 600. A
        // popup wider than the map sticks to the left edge.
        double popupX = Math.Clamp(screenX + 5, 0, maxX);
        double popupY = Math.Clamp(screenY + 5, 0, maxY);
        Canvas.SetLeft(MapClickPopup, popupX);
        Canvas.SetTop(MapClickPopup, popupY);

        // Fades in at render priority, only if the popup was not hidden in between, so a quick
        // hide is not undone.
        Dispatcher.UIThread.Post(() => {
            if (MapClickPopup.IsVisible)
            {
                MapClickPopup.Opacity = 1;
            }
        }, DispatcherPriority.Render);
    }

    private void HideMapClickPopup()
    {
        // While _mapPopupRemainOpen is set, timer ticks and pointer exit leave the popup open. The
        // timer is not stopped then either, so it fires again after another five seconds.
        if (_mapPopupRemainOpen) return;
        MapClickPopup.IsVisible = false;
        MapClickPopup.Opacity = 0;
        _mapPopupCloseTimer?.Stop();
    }

    private void OnMapPopupPauseClick(object? sender, RoutedEventArgs e)
    {
        // Cycles the pause of the selected waypoint and refreshes the popup, so the glyph color
        // and the reset button match the new pause. The popup stays open.
        if (_vm == null || ValidSelectedRoutePointIndex() is not int idx) { HideMapClickPopup(); return; }
        _vm.CycleRoutePointPause(idx);
        RefreshRoutePointPopupState();
    }
}
