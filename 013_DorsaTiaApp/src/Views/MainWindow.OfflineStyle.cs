/*
 * Handles the map-related commands of the main window: toggling a 3D map window, opening the
 * offline style editor and rebuilding layers when the style changes, keeping toggle menu headers
 * in sync, and asking an AI service for track or route descriptions and travel tips. The 3D window
 * and the style editor both start from the current viewport, converted to latitude, longitude and
 * a zoom level by ZoomstufeAus. KartenstilAnmelden runs its subscriptions once and, through
 * DataContextChanged, leads to MenuetexteAnmelden, which watches the view model so
 * MenuetexteNachziehen can rewrite headers. BeschreibeMitKiAsync checks KannKiBeschreiben, asks
 * for confirmation, gathers points and hands them to ErzeugeBeschreibungAsync, which
 * reverse-geocodes places and builds the prompt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Mapsui;
using Mapsui.Projections;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Maps;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.Routing;

namespace DorsaTia.App.Views;

public partial class MainWindow
{
    /// <summary>
    /// Darf das 3D-Kartenfenster geöffnet werden? Nicht während Animation,
    /// Video-Rendering oder offenen Einstellungen.
    /// </summary>
    private bool KannKarte3DOeffnen()
    {
        // A missing view model also blocks opening, so callers need no separate null check.
        return _vm is not null &&
               !_vm.IsAnimationActive &&
               !_vm.IsRenderVideoActive &&
               !_vm.IsSettingsVisible;
    }

    /// <summary>
    /// Schaltet das 3D-Kartenfenster um (PRO): offen → schließen, sonst an
    /// der aktuellen Kartenposition öffnen und die aktive Strecke zeigen.
    /// </summary>
    private void OnShow3DMapClick(object? sender, RoutedEventArgs e)
    {
        // The menu entry acts as a toggle: an open window is closed, and its Closed handler below
        // clears the field and the open flag.
        if (_karte3D is not null)
        {
            _karte3D.Close();
            return;
        }
        // The blocking conditions only apply to opening; an open window can always be closed.
        if (!KannKarte3DOeffnen())
        {
            return;
        }
        if (!ProFeatures.IsProValid)
        {
            // The upsell dialog is started without awaiting it, so the click handler returns right
            // away.
            ShowGoProAsync("Premium_RoutingMessage", "Premium_Title");
            return;
        }
        try
        {
            _karte3D = new Map3DWindow { Einstellungen = Settings };
            // Clearing the field lets the next click open a fresh window, and resetting
            // IsMap3DWindowOpen triggers the menu header refresh wired in MenuetexteAnmelden.
            _karte3D.Closed += (_, _) =>
            {
                _karte3D = null;
                if (_vm is not null)
                {
                    _vm.IsMap3DWindowOpen = false;
                }
            };
            if (_vm is not null)
            {
                _vm.IsMap3DWindowOpen = true;
            }
            var viewport = MapControl?.Map?.Navigator?.Viewport;
            if (viewport is { } v)
            {
                // ToLonLat returns longitude first while SetzeStart takes latitude first, hence
                // the swapped order in the call.
                var (mlon, mlat) = SphericalMercator.ToLonLat(v.CenterX, v.CenterY);
                _karte3D.SetzeStart(mlat, mlon, ZoomstufeAus(v.Resolution));
            }
            // Passing this makes the main window the owner of the 3D window.
            _karte3D.Show(this);
            var item = _vm?.CurrentItem;
            if (item is not null)
            {
                var punkte = item.Points.Select(o => (o.Latitude, o.Longitude)).ToList();
                // A single point cannot form a line, so items with fewer than two points open the
                // window without a route; the route call is not awaited.
                if (punkte.Count >= 2)
                {
                    _karte3D.SetzeRouteAsync(punkte, item.ColorHex);
                }
            }
        }
        catch (Exception ex)
        {
            // On failure the field and flag are reset so the next click tries to open again
            // instead of trying to close.
            DebugLog.Write($"OnShow3DMapClick failed: {ex}");
            _karte3D = null;
            if (_vm is not null)
            {
                _vm.IsMap3DWindowOpen = false;
            }
        }
    }

    /// <summary>
    /// Zoomstufe aus der Auflösung (Meter pro Pixel, Web Mercator).
    /// </summary>
    private static double ZoomstufeAus(double aufloesung)
    {
        // A zero or negative resolution would give an infinite or undefined logarithm, so zoom 10
        // is used, the same default the style editor starts from.
        if (aufloesung <= 0)
        {
            return 10;
        }
        // 156543.03 m/px is the Web Mercator resolution at zoom 0 for 256-pixel tiles, and each
        // zoom step halves it; for example 152.87 m/px gives 156543.03 / 152.87 ≈ 1024, so log2
        // yields zoom 10, and in-between resolutions give fractional zooms.
        return Math.Log2(156543.033928041 / aufloesung);
    }

    /// <summary>
    /// Meldet die PRO-Modus- und Karten-Events einmalig an (die erzeugende
    /// View lebt genau einmal) und räumt mit dem Fenster auf.
    /// </summary>
    private void KartenstilAnmelden()
    {
        // The flag makes repeated calls harmless, so the handlers below are attached only once.
        if (_kartenstilAngemeldet)
        {
            return;
        }
        _kartenstilAngemeldet = true;
        // Both events are static and hold a reference to this window, so they are removed again
        // when it closes.
        OfflineMapStyleService.ActiveStyleChanged += OnOfflineMapStyleChanged;
        ProFeatures.ProStateChanged += OnProStateChangedKartenstil;
        Closed += (_, _) =>
        {
            OfflineMapStyleService.ActiveStyleChanged -= OnOfflineMapStyleChanged;
            ProFeatures.ProStateChanged -= OnProStateChangedKartenstil;
        };
        // Each new DataContext is handed to MenuetexteAnmelden; language changes are posted to the
        // UI thread so the header rewrite always runs there.
        DataContextChanged += (_, _) => MenuetexteAnmelden();
        Loc.Instance.PropertyChanged += (_, _) =>
            Dispatcher.UIThread.Post(MenuetexteNachziehen);
    }

    /// <summary>Hängt die Menütext-Nachzieher einmalig ans ViewModel.</summary>
    private void MenuetexteAnmelden()
    {
        // The reference check keeps handlers from being attached twice to the same view model;
        // handlers on an earlier view model read _menueTexteVm and so refresh from the current
        // one.
        if (DataContext is not MainWindowViewModel vm || ReferenceEquals(vm, _menueTexteVm))
        {
            return;
        }
        _menueTexteVm = vm;
        vm.PropertyChanged += (_, e) =>
        {
            // Only these properties, plus ShowCoverageFrames below, change any toggle header text.
            if (e.PropertyName is nameof(MainWindowViewModel.IsElevationVisible)
                or nameof(MainWindowViewModel.IsMap3DWindowOpen))
            {
                MenuetexteNachziehen();
            }
        };
        vm.Map.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(MapViewModel.ShowCoverageFrames))
            {
                MenuetexteNachziehen();
            }
        };
        // The first write makes the headers match the state before any property changes.
        MenuetexteNachziehen();
    }

    /// <summary>Schreibt die aktuellen Umschalt-Menütexte aus den Zuständen.</summary>
    private void MenuetexteNachziehen()
    {
        // Stays null until MenuetexteAnmelden has run, for example when the language changes
        // first.
        var vm = _menueTexteVm;
        if (vm is null)
        {
            return;
        }
        try
        {
            // Errors are only logged, so a failed header update never propagates into the event
            // that triggered it.
            CoverageMenuItem.Header = MenuToggleTexts.OfflineCoverage(vm.Map.ShowCoverageFrames);
            Map3DMenuItem.Header = MenuToggleTexts.Map3D(vm.IsMap3DWindowOpen);
            var inspector = MenuToggleTexts.Inspector(vm.IsElevationVisible);
            // Both inspector menu entries show the same text.
            InspectorMenuItem1.Header = inspector;
            InspectorMenuItem2.Header = inspector;
        }
        catch (Exception ex)
        {
            DebugLog.Write("MainWindow.MenuetexteNachziehen: " + ex.Message);
        }
    }

    /// <summary>
    /// Relays the global PRO state change to the offline style service.
    /// </summary>
    private static void OnProStateChangedKartenstil(object? sender, EventArgs e)
    {
        OfflineMapStyleService.NotifyProStateChanged();
    }

    /// <summary>Der Stil wurde im Editor umgestellt: Karte neu aufbauen.</summary>
    private void OnOfflineMapStyleChanged(object? sender, EventArgs e)
    {
        // Shared by both dispatch paths below, and keeps a rebuild error from escaping into the
        // event source.
        void Update()
        {
            try
            {
                // Nur im Offline-Modus wirkt der Stil auf die Karte.
                if (_vm?.Map.SelectedMode is { } mode && OfflineMapStyle.IsOffline(mode.Mode))
                {
                    // Layers are rebuilt only when an offline map mode is selected, since the
                    // style has no effect elsewhere.
                    RebuildMapLayers();
                }
            }
            catch (Exception ex)
            {
                DebugLog.Write($"MainWindow.OnOfflineMapStyleChanged failed: {ex}");
            }
        }

        // Runs at once on the UI thread and is queued otherwise, so map layers are only rebuilt on
        // the UI thread.
        if (Dispatcher.UIThread.CheckAccess())
        {
            Update();
        }
        else
        {
            Dispatcher.UIThread.Post(Update);
        }
    }

    /// <summary>
    /// Menü: Kartenstil-Editor öffnen.
    /// </summary>
    private void OnOpenOfflineStyleEditorClick(object? sender, RoutedEventArgs e)
    {
        // The task is discarded; OeffneKartenstilEditorAsync catches and logs its own errors.
        _ = OeffneKartenstilEditorAsync(this);
    }

    /// <summary>
    /// Öffnet den Kartenstil-Editor an der aktuellen Kartenposition und
    /// Zoomstufe; der Besitzer kann auch ein anderes Fenster sein.
    /// </summary>
    internal async Task OeffneKartenstilEditorAsync(Window owner)
    {
        try
        {
            // Fixed fallback centre used only without a view model; a viewport below overrides
            // either source.
            var lat = _vm?.Map.CenterLatitude ?? 48.14;
            var lon = _vm?.Map.CenterLongitude ?? 11.58;
            double zoom = 10;
            var viewport = MapControl?.Map?.Navigator?.Viewport;
            if (viewport is { } v)
            {
                // Kartenmittelpunkt in WGS84 und mittlere Zoomstufe.
                var (mlon, mlat) = SphericalMercator.ToLonLat(v.CenterX, v.CenterY);
                lat = mlat;
                lon = mlon;
                zoom = ZoomstufeAus(v.Resolution);
            }
            // The owner parameter lets another window host the editor instead of the main window.
            await Styling.OfflineStyleEditorWindow.ShowEditorAsync(owner, lat, lon, zoom);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"OnOpenOfflineStyleEditorClick failed: {ex}");
        }
    }
    /// <summary>
    /// false selects the track branch of BeschreibeMitKiAsync.
    /// </summary>
    private async void OnAiDescribeTrackClick(object? sender, RoutedEventArgs e)
    {
        await BeschreibeMitKiAsync(false);
    }
    /// <summary>
    /// true selects the route branch.
    /// </summary>
    private async void OnAiDescribeRouteClick(object? sender, RoutedEventArgs e)
    {
        await BeschreibeMitKiAsync(true);
    }

    /// <summary>
    /// Kann die KI die aktuelle Spur oder Route beschreiben? Nicht im
    /// Offline-Modus (kein Sprachmodell vor Ort), nicht während einer
    /// Animation oder eines Video-Renderings, und nur mit passendem Element.
    /// </summary>
    private bool KannKiBeschreiben(bool nurRoute)
    {
        // Also covers a null view model, so the _vm! below is non-null whenever item exists.
        var item = _vm?.CurrentItem;
        if (item is null)
        {
            return false;
        }
        // Offline mode is read from the static flag of the road-name resolver.
        if (DorsaTia.Core.Services.AzureMapsRoadNameResolver.IsOfflineModeActive)
        {
            return false;
        }
        if (_vm!.IsAnimationActive)
        {
            return false;
        }
        if (_vm.IsRenderVideoActive)
        {
            return false;
        }
        // A route description needs a source route, a track description a source track.
        return nurRoute ? item.SourceRoute is not null : item.SourceTrack is not null;
    }

    /// <summary>
    /// Lässt ein KI-Sprachmodell eine HTML-Beschreibung der aktuellen Spur
    /// oder Route erzeugen und setzt sie als deren Beschreibung ein. Start,
    /// Ziel und einige Orte entlang der Strecke kommen per Reverse-Geocoding.
    /// </summary>
    private async Task BeschreibeMitKiAsync(bool nurRoute)
    {
        // Checked again at click time, and the pattern binds the current item for the rest of the
        // method.
        if (!KannKiBeschreiben(nurRoute) || _vm?.CurrentItem is not { } item)
        {
            return;
        }
        // Declining the confirmation leaves status text and description untouched.
        if (!await MessageBox.ConfirmAsync(
                this,
                Loc.Instance["Ai_Question_CreateDescription"],
                Loc.Instance["Ai_Title_Description"],
                MessageBoxIcon.Warning))
        {
            return;
        }
        try
        {
            _vm.StatusText = Loc.Instance["Ai_Status_Working"];
            // Routes use their displayed points; tracks take their points from TrackPunkteVon.
            var punkte = nurRoute
                ? item.Points.Select(o => new GpxPoint { Latitude = o.Latitude, Longitude = o.Longitude })
                .ToList()
                : _vm.TrackPunkteVon(item).ToList();
            // Start and end are both needed, so fewer than two points count as failure.
            if (punkte.Count < 2)
            {
                _vm.StatusText = Loc.Instance["Ai_Status_Failed"];
                return;
            }
            var beschreibung = await ErzeugeBeschreibungAsync(punkte, item.Name);
            // A null or blank answer is a failure and the existing description is kept.
            if (string.IsNullOrWhiteSpace(beschreibung))
            {
                _vm.StatusText = Loc.Instance["Ai_Status_Failed"];
                return;
            }
            // HTML kommt direkt aus dem Sprachmodell.
            item.Description = beschreibung;
            _vm.StatusText = Loc.Instance["Ai_Status_Done"];
        }
        catch (Exception ex)
        {
            // Any exception only sets the failed status; the description is assigned last, so it
            // stays unchanged.
            DebugLog.Write($"BeschreibeMitKiAsync failed: {ex}");
            _vm.StatusText = Loc.Instance["Ai_Status_Failed"];
        }
    }

    /// <summary>
    /// Baut den Prompt aus Start, Ziel und Orten entlang der Strecke, ruft
    /// das Sprachmodell auf und gibt die HTML-Beschreibung zurück.
    /// </summary>
    private async Task<string?> ErzeugeBeschreibungAsync(
        IReadOnlyList<DorsaTia.Core.Gpx.GpxPoint> punkte, string? name)
    {
        // The geocoding service is optional; without it every address lookup returns null.
        var geo = App.Services?.GetService<DorsaTia.Core.Services.IGeocodingService>();
        // Without a registered AI service a new instance is built with a null argument.
        var ki = App.Services?.GetService<DorsaTia.App.Services.AiRoutingService>()
                 ?? new DorsaTia.App.Services.AiRoutingService(null);
        var start = punkte[0];
        var ziel = punkte[^1];
        // Without an address the start falls back to the item name, then to an empty string.
        var startAdresse = await AdresseAsync(geo, start) ?? name ?? "";
        // When start and end are under 1.0 apart by GetDistanceFrom, as on a round trip, the start
        // address is reused and one lookup is saved.
        var zielAdresse = start.GetDistanceFrom(ziel) < 1.0
            ? startAdresse
            : await AdresseAsync(geo, ziel) ?? "";
        var stopps = new List<string>();
        // Index selection is left to ErsatzStuetzpunkte with 8 as its second argument; places come
        // back one awaited lookup at a time and blank names are dropped, so the list can end up
        // empty.
        foreach (var i in DorsaTia.Core.Ki.KiBeschreibungPrompt.ErsatzStuetzpunkte(punkte.Count, 8))
        {
            var o = await OrtsnameAsync(geo, punkte[i]);
            if (!string.IsNullOrWhiteSpace(o))
            {
                stopps.Add(o!);
            }
        }
        // The prompt is written for the language of the current UI culture.
        var prompt = DorsaTia.Core.Ki.KiBeschreibungPrompt.Baue(
            startAdresse, zielAdresse, stopps,
            Loc.Instance["Ai_Perspective_Default"],
            Loc.Instance.Culture.NativeName,
            2000);
        var antwort = await ki.RequestRouteHtmlAsync(
            prompt,
            2048,
            null,
            LizenzSha1(),
            null,
            Loc.Instance.Culture.TwoLetterISOLanguageName);
        // Only spaces and line breaks are trimmed; a null answer stays null for the caller.
        return antwort?.Trim(' ', '\r', '\n');
    }

    /// <summary>Adresse für einen Punkt per Reverse-Geocoding, oder null.</summary>
    private static async Task<string?> AdresseAsync(
        DorsaTia.Core.Services.IGeocodingService? geo,
        DorsaTia.Core.Gpx.GpxPoint p)
    {
        // Null when there is no service or the lookup finds nothing.
        return geo is null ? null : (await geo.ReverseAsync(p.Latitude, p.Longitude))?.DisplayName;
    }

    /// <summary>Die lokale Lizenz-SHA1, oder <c>null</c>.</summary>
    private static string? LizenzSha1()
    {
        var license = LicenseGate.Current;
        // A hash is produced only when a license with a non-empty key exists.
        return license is not null && !string.IsNullOrEmpty(license.LicenseKey)
            ? DorsaTia.Core.Licensing.LicenseHelper.GetSha1(license.LicenseKey)
            : null;
    }
    private async void OnMapPopupAiTravelTipsClick(object? sender, RoutedEventArgs e)
    {
        // The location is read before the popup is hidden.
        var mapLocation = _lastRightClickLocation;
        HideMapClickPopup();
        if (mapLocation is null || _vm is null)
        {
            return;
        }
        // Ortsnamen holen und die KI dazu befragen.
        try
        {
            var geo = App.Services
                ?.GetService<DorsaTia.Core.Services.IGeocodingService>();
            var result = geo is null
                ? null
                : await geo.ReverseAsync(mapLocation.Latitude, mapLocation.Longitude);
            // Locality is preferred; otherwise the first comma-separated part of DisplayName is
            // used, so "A, B, C" gives "A".
            var ortsname = result?.Locality;
            if (string.IsNullOrWhiteSpace(ortsname) && !string.IsNullOrWhiteSpace(result?.DisplayName))
            {
                ortsname = result!.DisplayName!.Split(',')[0].Trim();
            }
            var land = result?.CountryName;
            // Both a place name and a country are required to fill the question.
            if (string.IsNullOrWhiteSpace(ortsname) || string.IsNullOrWhiteSpace(land))
            {
                _vm.StatusText = Loc.Instance["Mouse_NoPlaceFound"];
                return;
            }
            if (!await MessageBox.ConfirmAsync(
                this,
                Loc.Instance["Ai_Question_CreateDescription"],
                Loc.Instance["Poi_Ai_Title"],
                MessageBoxIcon.Warning))
            {
                return;
            }
            // Place name and country become the first and second format arguments of the localized
            // question.
            var frage = string.Format(Loc.Instance["Lk_Ai_LocationQuestion"], ortsname, land);
            DorsaTia.App.Views.Pois.PoiAiInfoWindow.FragenFreitext(this, frage);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"OnMapPopupAiTravelTipsClick failed: {ex}");
            // Unlike the other AI actions, errors here are also shown to the user.
            await MessageBox.ShowAsync(this, ex.Message, Loc.Instance["Poi_Ai_Title"],
                MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Die Elemente, die auf der Karte gerade sichtbar sind.
    /// </summary>
    private List<RouteItemViewModel> SichtbareKartenElemente()
    {
        // Without a view model the result is an empty list.
        var ziele = new List<RouteItemViewModel>();
        if (_vm is null)
        {
            return ziele;
        }
        // Priority order: all routes in show-all mode, then the selected route, then checked
        // tracks, then the selected track; only the first match is used.
        if (_vm.IsShowAllRoutesActive)
        {
            ziele.AddRange(_vm.RoutesList.Items);
            return ziele;
        }
        if (_vm.RoutesList.SelectedItem is not null)
        {
            ziele.Add(_vm.RoutesList.SelectedItem);
            return ziele;
        }
        // Checked tracks take precedence over the single selected track.
        var markierte = _vm.TrackList.Items.Where(t => t.IsSelected).ToList();
        if (markierte.Count > 0)
        {
            ziele.AddRange(markierte);
        }
        else if (_vm.TrackList.SelectedItem is not null)
        {
            ziele.Add(_vm.TrackList.SelectedItem);
        }
        return ziele;
    }
}
