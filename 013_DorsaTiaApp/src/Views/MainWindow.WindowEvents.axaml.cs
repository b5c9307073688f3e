/*
 * Handles window and map events for the main window. Changes to window state, size and decoration
 * margins recompute the title-bar margin, the off-screen margin and the root scaler size. A map
 * click is turned from spherical-mercator world coordinates into latitude/longitude and then
 * offered to a fixed order of handlers; the first one that claims it ends the chain: pending
 * waypoint move, measuring, traffic incident, pass or cluster, coverage frame, quick routing, POI,
 * and finally the general map click with its popup. Other handlers control the map popup timer,
 * the POI viewport debounce and refreshing the video command.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels.Pois;
using DorsaTia.Core.Maps;
using DorsaTia.Core.Models;
using DorsaTia.Core.Passes;
using Mapsui;
using Mapsui.Extensions;
using Mapsui.Manipulations;
using Mapsui.Projections;
using Mapsui.Styles;
using Mapsui.Tiling.Layers;

namespace DorsaTia.App.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// Fixed palette of seven route colours, given as red, green, blue and alpha, each fully opaque
    /// with alpha 0xFF.
    /// </summary>
    private static readonly Color[] RouteColors =
    [
        new Color(0xCF, 0x6A, 0x00, 0xFF), // orange
        new Color(0x21, 0x96, 0xF3, 0xFF), // blue
        new Color(0x4C, 0xAF, 0x50, 0xFF), // green
        new Color(0xE9, 0x1E, 0x63, 0xFF), // pink
        new Color(0x9C, 0x27, 0xB0, 0xFF), // purple
        new Color(0x00, 0xBC, 0xD4, 0xFF), // teal
        new Color(0xFF, 0x57, 0x22, 0xFF), // deep orange
    ];

    /// <summary>
    /// Pairs each POI import type with the file extensions it accepts, kept in the listed order;
    /// KML is the only entry with two extensions, .kml and .kmz.
    /// </summary>
    private static readonly (DorsaTia.App.ViewModels.Pois.PoiImportFileType Type, string[] Extensions)[] PoiImportReihenfolge =
    [
        (DorsaTia.App.ViewModels.Pois.PoiImportFileType.CSV,     [".csv"]),
        (DorsaTia.App.ViewModels.Pois.PoiImportFileType.GeoJSON, [".json"]),
        (DorsaTia.App.ViewModels.Pois.PoiImportFileType.KAK,     [".kak"]),
        (DorsaTia.App.ViewModels.Pois.PoiImportFileType.GPX,     [".gpx"]),
        (DorsaTia.App.ViewModels.Pois.PoiImportFileType.KML,     [".kml", ".kmz"]),
        (DorsaTia.App.ViewModels.Pois.PoiImportFileType.GPI,     [".gpi"]),
    ];

    /// <summary>
    /// Looks up a property named "MemoryCache" on TileLayer once, when the type is initialised,
    /// including non-public instance properties; the result is null if TileLayer has no such
    /// property.
    /// </summary>
    private static readonly System.Reflection.PropertyInfo? SpeicherEigenschaft =
        typeof(TileLayer).GetProperty("MemoryCache",
            System.Reflection.BindingFlags.Instance
            | System.Reflection.BindingFlags.Public
            | System.Reflection.BindingFlags.NonPublic);

    /// <summary>
    /// Static array of the two names "Passes" and "Pois", allocated once and shared by every window
    /// instance.
    /// </summary>
    private static readonly string[] VideoOhneEbenen = ["Passes", "Pois"];

    // ── Top title bar ─────────────────────────────────────────────────────────

    private void OnOpenOnlineHelp(string url)
        => OpenInternalBrowserWindow(url, "Dorsatia - Online Help", null);

    /// <summary>
    /// Moving the window only records the normal (non-maximised) bounds; margins and scaling are
    /// left alone.
    /// </summary>
    private void OnWindowPositionChanged(object? sender, PixelPointEventArgs e)
        => TrackNormalBounds();

    private void OnWindowPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        // Two separate checks on WindowState: the first refreshes the maximise glyph, the second
        // records the bounds, reapplies margin and scaler size, then returns, so the client-size
        // branch below is never reached for the same event.
        if (e.Property.Name == nameof(WindowState))
            AktualisiereMaximierenGlyph();
        if (e.Property.Name == nameof(WindowState))
        {
            TrackNormalBounds();
            ApplyOffScreenMargin();
            ApplyRootScalerSize();
            return;
        }

        // A change of the off-screen margin reapplies that margin before recomputing the scaler
        // size, then returns without reaching the client-size check.
        if (e.Property == OffScreenMarginProperty)
        {
            ApplyOffScreenMargin();
            ApplyRootScalerSize();
            return;
        }

        // Die Skalierung folgt IMMER der tatsächlichen Fenstergröße.
        if (e.Property == Avalonia.Controls.TopLevel.ClientSizeProperty)
            ApplyRootScalerSize();
    }

    /// <summary>
    /// Picks the title bar's right-hand margin in three cases: on macOS it is cleared and
    /// AmpelzoneFreihalten runs; with EigeneFensterknoepfe it is cleared; otherwise it reserves
    /// room for the system buttons.
    /// </summary>
    private void UpdateTitleBarRightMargin()
    {
        if (System.OperatingSystem.IsMacOS())
        {
            TitleBarRightGroup.Margin = default;
            AmpelzoneFreihalten();
            return;
        }

        if (EigeneFensterknoepfe)
        {
            TitleBarRightGroup.Margin = default;
            return;
        }

        // On Windows a right decoration margin of zero or less falls back to StandardKnopfbreite;
        // for example, Right = 138 and SystemknopfLuft = 8 give a right margin of 146.
        double rechts = WindowDecorationMargin.Right;
        if (rechts <= 0 && System.OperatingSystem.IsWindows())
            rechts = StandardKnopfbreite;
        TitleBarRightGroup.Margin = new Thickness(0, 0, rechts + SystemknopfLuft, 0);
    }

    private void OnWindowDecorationMarginChanged(Thickness margin)
        => UpdateTitleBarRightMargin();

    /// <summary>
    /// Shows LinuxCaptionButtons only when EigeneFensterknoepfe is set and the control exists, then
    /// applies the border for the current window state.
    /// </summary>
    private void RichteFensterknoepfeEin()
    {
        if (EigeneFensterknoepfe && LinuxCaptionButtons != null)
            LinuxCaptionButtons.IsVisible = true;

        RandNachFensterzustand();
        // Avalonia's GetObservable also delivers the current value when subscribing, so this
        // handler runs once at once and then on every later WindowState change; on macOS it also
        // reapplies AmpelzoneFreihalten.
        this.GetObservable(WindowStateProperty).Subscribe(new Beobachter<WindowState>(_ =>
        {
            RandNachFensterzustand();
            if (System.OperatingSystem.IsMacOS())
                AmpelzoneFreihalten();
        }));
    }

    // ── Map click ─────────────────────────────────────────────────────────────

    private void OnMapControlClicked(object? sender, MapInfoEventArgs args)
    {
        // Clicks without a world position are ignored completely: nothing is stored and no popup
        // is closed.
        if (args.WorldPosition == null)
            return;

        (double lon, double lat) = SphericalMercator.ToLonLat(
            args.WorldPosition.X,
            args.WorldPosition.Y);

        // SphericalMercator returns longitude first, while GeoLocation takes latitude first, so
        // the order is swapped here.
        var clickedLocation = new GeoLocation(lat, lon);
        // Every click with a world position is stored in _lastRightClickLocation, and the
        // street-view dock and traffic popup are updated, before any branch below can return.
        _lastRightClickLocation = clickedLocation;
        StreetViewDock?.KarteWurdeAngefasst();
        HideTrafficIncidentPopup();

        // Wegpunkt verschieben: das nächste Klicken setzt den Punkt
        if (_vm != null && _vm.PendingMoveRoutePointIndex != null)
        {
            // While a route point is waiting to be moved, the click only places that point and
            // nothing else reacts to it.
            _vm.CompletePendingMoveRoutePoint(lat, lon);
            return;
        }

        // Der Messabstand hat Vorrang vor allem anderen: Solange er läuft,
        // fügt jeder Klick auf die Karte einen Knickpunkt hinzu.
        if (_measureWindow is { IsVisible: true } && _measureVm != null)
        {
            // While the measuring window is visible, each click adds a vertex to the measurement
            // instead of reaching the layers below.
            _measureVm.AddPoint(clickedLocation);
            return;
        }

        // The screen position is computed once and shared by the traffic, pass and coverage
        // hit-tests below.
        ScreenPosition clickScreenPosition = MapControl.Map.Navigator.Viewport.WorldToScreen(args.WorldPosition.X, args.WorldPosition.Y);

        // Verkehrsmeldung getroffen -> deren Details statt allem anderen zeigen.
        var incident = _trafficIncidents?.HitTest(clickScreenPosition.X, clickScreenPosition.Y, 24);
        // A hit traffic incident opens its popup at the click position and stops further handling.
        if (incident != null)
        {
            ShowTrafficIncidentPopup(incident, clickScreenPosition.X, clickScreenPosition.Y);
            return;
        }

        // Passes are hit-tested only while their layer is visible; a single pass starts editing
        // without awaiting it, and a cluster zooms in.
        if (_passes != null && _passes.IsVisible)
        {
            object? hit = _passes.HitTest(clickScreenPosition.X, clickScreenPosition.Y);
            if (hit is PassLayerManager.PassHit pass)
            {
                _ = BeginEditPassAsync(pass.Pass);
                return;
            }
            if (hit is PassLayerManager.ClusterHit cluster)
            {
                ZoomToCluster(cluster);
                return;
            }
        }

        // Coverage hit-testing receives both screen pixels and lon/lat; a returned portion
        // reference consumes the click.
        if (_coverage?.IsActive == true)
        {
            string? portionRef = _coverage.HitTest(clickScreenPosition.X, clickScreenPosition.Y, lon, lat);
            if (portionRef != null)
            {
                HandleCoverageFrameClick(portionRef);
                return;
            }
        }

        // With quick routing active, the click only adds a routing point; POI handling and the
        // general map popup are skipped.
        if (_vm?.QuickRouting.IsActive == true)
        {
            _ = _vm.QuickRouting.AddPointAsync(clickedLocation);
        }
        else if (TryHandlePoiMapClick(clickScreenPosition.X, clickScreenPosition.Y))
        {
            return;
        }
        else
        {
            // General fallback: the view model and street view receive the location, then the
            // popup is finished asynchronously.
            _vm?.Map.OnMapClicked(clickedLocation);
            OnMapClickedUpdateStreetView(clickedLocation);

            if (_vm != null)
            {
                ScreenPosition screenPosition = MapControl.Map.Navigator.Viewport.WorldToScreen(args.WorldPosition.X, args.WorldPosition.Y);
                Point point = new(screenPosition.X, screenPosition.Y);
                // The two flags are read into locals before the async call, so it works with the
                // values from the moment of the click even if the fields change later.
                bool klickPopupBereitsGesetzt = _klickPopupBereitsGesetzt;
                bool letzterKartenKlickWarRechts = _letzterKartenKlickWarRechts;
                _ = SchliesseKartenKlickAbAsync(point, clickedLocation, klickPopupBereitsGesetzt, letzterKartenKlickWarRechts);
            }
        }
    }

    private void OnRouteViewportCaptured()
    {
        // The flag is set before the redraw so UpdateMapRoutes already sees it set.
        _suppressAutoZoom = true;
        UpdateMapRoutes();
    }

    // ── Routing hints and dialogs ─────────────────────────────────────────────

    private async void OnPremiumRoutingProfileRequested(RoutingProfile profile)
    {
        // All three premium handlers show the same routing hint; the profile argument is not
        // passed on.
        await PremiumHinweis.ZeigeRoutingAsync(this);
    }

    private async void OnPremiumRoutingRequested()
    {
        await PremiumHinweis.ZeigeRoutingAsync(this);
    }

    private async void OnPremiumQuickRoutingRequested()
    {
        await PremiumHinweis.ZeigeRoutingAsync(this);
    }

    private async Task<int> AskOfflineRoutingMissingAsync(string message, string title)
    {
        // The buttons are passed in the order download, open management, cancel, and the chosen
        // result is returned to the caller as an int.
        return (int)await MessageBox.ShowChoiceAsync(this, message, title,
            Loc.Instance["Routing_OfflineDownloadMissing"],
            Loc.Instance["Routing_OfflineOpenManagement"],
            Loc.Instance["Common_Cancel"],
            MessageBoxIcon.Warning);
    }

    private Task<bool> ConfirmWarningAsync(string message, string title)
        => MessageBox.ConfirmAsync(this, message, title, MessageBoxIcon.Warning);

    private void ZeigeHinweis(string titel, string meldung, string einzelheiten)
        => Hinweisfenster.Zeige(this, titel, meldung, einzelheiten);

    private Task ShowWarningAsync(string message, string title)
        => MessageBox.ShowAsync(this, message, title, MessageBoxIcon.Warning);

    /// <summary>
    /// Same as ConfirmWarningAsync, but with the fixed title "DorsaTia".
    /// </summary>
    private Task<bool> ConfirmWithAppTitleAsync(string message)
        => MessageBox.ConfirmAsync(this, message, "DorsaTia", MessageBoxIcon.Warning);

    // ── Map click popup ───────────────────────────────────────────────────────

    private void OnMapPopupCloseTimerTick(object? sender, EventArgs e)
        => HideMapClickPopup();

    /// <summary>
    /// Moving the pointer onto the popup stops the close timer so the popup stays open while
    /// hovered.
    /// </summary>
    private void OnMapClickPopupPointerEntered(object? sender, PointerEventArgs e)
        => _mapPopupCloseTimer.Stop();

    /// <summary>
    /// Leaving the popup hides it at once instead of restarting the timer.
    /// </summary>
    private void OnMapClickPopupPointerExited(object? sender, PointerEventArgs e)
        => HideMapClickPopup();

    private void RestoreMapClickPopupOpacity()
    {
        // Opacity is restored only on a visible popup; a hidden one stays as it is.
        if (MapClickPopup.IsVisible)
            MapClickPopup.Opacity = 1.0;
    }

    /// <summary>
    /// Returns (matching, total); for example, 3 of 10 passes matching the filter gives (3, 10).
    /// </summary>
    private (int, int) CountMatchingPasses(PassFilter filter)
        => (Passes.Passes.Count(filter.Matches), Passes.Passes.Count);

    private void OnAllanexStateChanged(object? sender, PropertyChangedEventArgs e)
        => UpdateAllanexMenuState();

    private void OnAllanexSpotsChanged(object? sender, NotifyCollectionChangedEventArgs e)
        => UpdateAllanexMenuState();

    private void OnMapModeChanged(MapModeDescriptor mode)
    {
        // Both mode handlers forward to TrySelectMode and assume _vm is already set.
        _vm!.Map.TrySelectMode(mode);
    }

    private void OnMapModeSelected(MapModeDescriptor mode)
    {
        _vm!.Map.TrySelectMode(mode);
    }

    private void OnClientHeightChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        // Only changes to Bounds trigger a new layout of the bars; other properties are ignored.
        if (e.Property == Visual.BoundsProperty)
            AktualisiereLeistenNachHoehe();
    }

    private void OnOverlayBoundsChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        // Overlays affect the bar layout through both their size and their visibility, so either
        // change triggers it.
        if (e.Property == Visual.BoundsProperty || e.Property == Visual.IsVisibleProperty)
            AktualisiereLeistenNachHoehe();
    }

    private void OnStreetViewVisibilityChanged(object? sender, AvaloniaPropertyChangedEventArgs args)
    {
        if (args.Property == Visual.IsVisibleProperty)
            UpdateStreetViewMenuState();
    }

    private void OpenStreetViewAt(GeoLocation ort)
    {
        // Anchors street view at the top-left corner of the visible POI popup, or else 40,40
        // pixels inside the map control, in both cases converted to screen coordinates.
        PixelPoint anker = _poiPopup != null && _poiPopup.IsVisible
            ? _poiPopup.PointToScreen(new Point(0, 0))
            : MapControl.PointToScreen(new Point(40, 40));
        OpenStreetViewPopup(ort, anker);
    }

    private void OnStreetViewRowHeightChanged(object? sender, AvaloniaPropertyChangedEventArgs args)
    {
        // Only height changes of the row definition matter, and while street view is inactive they
        // are not stored as its height.
        if (args.Property != RowDefinition.HeightProperty)
            return;
        if (!_streetViewActive)
            return;
        RememberStreetViewHeight();
    }

    // ── POI Info Popup ────────────────────────────────────────────────────────

    private void OnPoiNamesVisibilityChanged(bool sichtbar)
    {
        // Without a POI layer the setting is dropped; otherwise a render is requested so the names
        // appear or disappear.
        if (_poiLayer != null)
        {
            _poiLayer.ShowNames = sichtbar;
            _poiLayer.RequestRender();
        }
    }

    private void OnFindPoisInMapSectionRequested()
        => OnFindPoisInMapSectionClick(this, new RoutedEventArgs());

    private void OnPoiInfoRequested(PoiItemViewModel item)
    {
        // The popup is shown through a post to the UI thread, so it opens after the current event
        // has finished.
        Dispatcher.UIThread.Post(() => ShowPoiInfoPopupFor(item));
    }

    private void OnPoiViewportDebounceTick(object? sender, EventArgs e)
    {
        // Stopping the timer first makes each debounce run fire only once; the live POI list is
        // refreshed only while it is visible.
        _poiViewportDebounce.Stop();
        if (_vm.PoiLive?.IsVisible == true)
            _vm.PoiLive.OnMainMapViewChanged();
    }

    private void OnMapViewportChanged(object? sender, ViewportChangedEventArgs e)
    {
        // The POI popup follows every viewport change at once, while restarting the timer delays
        // the POI refresh until the viewport has stopped changing for one timer interval.
        RepositionPoiInfoPopup();
        _poiViewportDebounce.Stop();
        _poiViewportDebounce.Start();
    }

    private void OnWayPointsChanged(object? sender, EventArgs e)
        => CheckLoadedWayPoints();

    private void OnPoisOnMapChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Hides the POI popup when its item is no longer among the POIs on the map.
        if (_poiPopupItem != null && !_vm.PoisOnMap.Contains(_poiPopupItem))
            HidePoiInfoPopup();
    }

    // ── Video ─────────────────────────────────────────────────────────────────

    private void OnToggleVideoRequested()
    {
        ToggleVideoAsync();
    }

    private void OnViewModelPropertyChangedForVideo(object? sender, PropertyChangedEventArgs e)
    {
        // Only the listed view-model properties refresh the video command; all other property
        // names are ignored.
        switch (e.PropertyName)
        {
            case "CurrentItem":
            case "IsEditorOpen":
            case "IsSettingsVisible":
            case "IsAnimationActive":
            case "IsDatabaseViewActive":
            case "IsStreetViewActive":
            case "IsSharingActive":
                _vm.MeldeVideoKommando();
                break;
        }
    }

    private void OnSelectedItemChangedForVideo(object? sender, PropertyChangedEventArgs e)
    {
        // Same filter for the selection of the item list and, below, for the nested selection.
        if (e.PropertyName == "SelectedItem")
            _vm.MeldeVideoKommando();
    }

    private void OnNestedSelectedItemChangedForVideo(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "SelectedItem")
            _vm.MeldeVideoKommando();
    }

    private void OnWindowClosingAbortVideo(object? sender, WindowClosingEventArgs e)
        => BrichVideoAb();

    private void OnMapPointerReleasedDuringVideo(object? sender, PointerReleasedEventArgs e)
    {
        // Acts only on left-button releases while video rendering is active.
        if (_vm?.IsRenderVideoActive != true || e.InitialPressMouseButton != MouseButton.Left)
            return;

        Point p = e.GetPosition(MapControl);
        DebugLog.Write($"[Video] Kartenklick waehrend des Videos bei {p}");
        // The stop button is hit-tested by hand: its top-left corner is translated into map
        // coordinates and the release point is checked against its bounds; a hit closes the popup
        // and aborts the video.
        if (MapClickPopup.IsVisible && MapPopupStopVideoButton.IsVisible)
        {
            Point? knopfEcke = MapPopupStopVideoButton.TranslatePoint(new Point(0, 0), MapControl);
            if (knopfEcke is Point ecke
                && new Rect(ecke, MapPopupStopVideoButton.Bounds.Size).Contains(p))
            {
                HideMapClickPopup();
                BrichVideoAb();
                return;
            }
        }

        // Any other left click during video posts the stop popup at the release point.
        Dispatcher.UIThread.Post(() => ZeigeVideoStopPopup(p));
    }

    private void OnVideoWindowAvailable(object? sender, System.EventArgs e)
        => _vm?.MeldeVideoKommando();

    private void SetzeToolbarGruppeSichtbar(string name, bool sichtbar)
    {
        // The toolbar group is found by name; if no panel has that name, nothing changes.
        var gruppe = MapOverlayToolbarBar.FindControl<Panel>(name);
        if (gruppe != null)
            gruppe.IsVisible = sichtbar;
    }

    private readonly partial record struct MausAktionenLage(
        bool Offline,
        bool Experte,
        bool Fortgeschritten,
        bool OrtGueltig,
        bool RouteGueltig,
        bool TrackGueltig,
        bool EditorSichtbar,
        bool EtwasGewaehlt,
        int Punktzahl,
        int AusgewaehltePunkte,
        bool ManuellesShaping,
        bool Video = false);
}
