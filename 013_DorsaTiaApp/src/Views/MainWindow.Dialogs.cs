/*
 * Turns a newly copied coordinate on the clipboard into a POI, and connects the map overlay
 * toolbar to the window's handlers. Clipboard text is first compared with the last text seen, then
 * parsed as a decimal coordinate or resolved by the geocoder, compared with the last place used,
 * and passed to CreatePoiAtAsync; the status text and map centre change only when a POI comes
 * back. The overlay hooks are subscribed by WireMapOverlayHooks, which OnMapOverlayAttached
 * retries at background priority when the DataContext is not bound yet. Every toolbar and chip
 * click is routed into the single OnMapOverlayAction switch. Toolbar button visibility is
 * recomputed from settings, the free-edition flag and offline mode whenever those values change.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Maps;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Views;

public partial class MainWindow : Window
{
    // Prueft die Zwischenablage auf eine neu kopierte Koordinate, legt dort
    // einen POI an und zentriert die Karte darauf.
    private async Task PruefeZwischenablageAsync()
    {
        // Guards against re-entry: while one check is still waiting on the clipboard or the
        // geocoder, later calls return at once. The finally block clears the flag, so an exception
        // cannot leave it set.
        if (_zwischenablageWirdGeprueft || _vm is null || Clipboard is null) return;
        _zwischenablageWirdGeprueft = true;
        try
        {
            string text;
            try
            {
                // A failed read is logged and ends only this check. The outer finally still resets
                // the guard flag.
                text = await Clipboard.GetTextAsync();
            }
            catch (Exception ex)
            {
                DebugLog.Write($"[Zwischenablage] Lesen fehlgeschlagen: {ex.Message}");
                return;
            }

            // The last seen text is stored on both branches. The next call therefore compares
            // against what the clipboard holds now, whether or not it was a coordinate.
            if (!ZwischenablageErkennung.IstNeueKoordinate(_zwischenablageZuletztGesehen, text))
            {
                _zwischenablageZuletztGesehen = text;
                return;
            }
            _zwischenablageZuletztGesehen = text;
            // A null result means the text did not parse as a decimal coordinate. Only then is the
            // degree/minute form tried.
            GeoLocation? ort = ZwischenablageErkennung.DezimalKoordinate(text);

            // Grad/Minuten-Koordinaten erledigt der Geocoder selbst.
            if (ort is null && ZwischenablageErkennung.IstGradMinutenKoordinate(text))
            {
                var geocoder = App.Services?.GetService<IGeocodingService>();
                if (geocoder is not null)
                {
                    // Only the first hit is used. If no geocoding service is registered or the
                    // search returns nothing, ort stays null and the method returns on the next
                    // check.
                    var treffer = await geocoder.SearchAsync(text);
                    if (treffer.Count > 0) ort = treffer[0].Location;
                }
            }
            if (ort is null) return;

            // This is a second check at the level of the place. Different text that resolves to
            // the same spot creates no duplicate POI. The place is stored before the POI is
            // created, so a failed creation is not retried for the same spot.
            if (ZwischenablageErkennung.IstGleicheStelle(_zwischenablageZuletzterOrt, ort)) return;
            _zwischenablageZuletzterOrt = ort;

            // The localized clipboard POI type is passed. The status message and the map centring
            // happen only when a POI object is returned.
            var poi = await CreatePoiAtAsync(
                ort, null, Loc.Instance["Lk_Clipboard_PoiType"],
                null, null, null, false, false);
            if (poi is not null)
            {
                _vm.StatusText = string.Format(
                    Loc.Instance["Lk_Clipboard_PoiCreated"], poi.Name);
                _vm.CenterMapAt(ort.Latitude, ort.Longitude);
            }
        }
        catch (Exception ex)
        {
            // Catches failures from the geocoder and from POI creation, logging the full exception
            // rather than only the message.
            DebugLog.Write($"[Zwischenablage] Pruefung fehlgeschlagen: {ex}");
        }
        finally
        {
            _zwischenablageWirdGeprueft = false;
        }
    }

    #region MapOverlay (Kartenüberlagerung)

    /// <summary>
    /// _mapOverlayWired is set only once _vm and the toolbar exist, so an early call that returns
    /// here can be repeated later. It is set before the subscriptions, so a retry after a failure
    /// inside the try cannot attach the handlers a second time.
    /// </summary>
    public void WireMapOverlayHooks()
    {
        // Idempotent
        if (_mapOverlayWired) return;

        // When _vm has not been assigned yet, it is taken from the DataContext if that is already
        // a MainWindowViewModel.
        if (_vm is null)
            _vm = DataContext as MainWindowViewModel;
        if (_vm is null || MapOverlayToolbarBar is null) return;

        _mapOverlayWired = true;

        try
        {
            // The toolbar and the optional routing info bar both forward to the same handler, so
            // each action needs only one case.
            MapOverlayToolbarBar.ActionRequested += OnMapOverlayAction;
            if (MapOverlayRoutingInfoBar is not null)
                MapOverlayRoutingInfoBar.ActionRequested += OnMapOverlayAction;

            // Modus-/Passes-Chips: Klick auf den Namen = Auswahl, Klick auf den Stift = Bearbeiten.
            // Ereignis-Signatur: EventHandler, daher verworfene Parameter.
            var modeChip = MapOverlayToolbarBar.MapModeChipView;
            if (modeChip is not null)
            {
                // The chip clicks are translated into actions, so they take the same path through
                // the switch and its logging as the toolbar buttons.
                modeChip.TitleClicked += (_, _) => OnMapOverlayAction(this, MapOverlayAction.SelectMapMode);
                modeChip.EditClicked += (_, _) => OnMapOverlayAction(this, MapOverlayAction.EditMapMode);
            }
            var passesChip = MapOverlayToolbarBar.PassesChipView;
            if (passesChip is not null)
            {
                passesChip.TitleClicked += (_, _) => OnMapOverlayAction(this, MapOverlayAction.TogglePasses);
                passesChip.EditClicked += (_, _) => OnMapOverlayAction(this, MapOverlayAction.ManagePasses);
            }

            // The view model's own overlay wiring runs only after the window's handlers are
            // attached.
            _vm.WireMapOverlay();

            // Bei Profilwechsel die Overlay-Texte aktualisieren.
            UserProfileService.Instance.ModeChanged += _ => _vm?.RefreshMapOverlay();

            WireInfoseitenKnoepfeHooks();

            WireRegionaleAngeboteHooks();

            // Werkzeugreihen-Knoepfe ausblenden wenn zugehoerige Funktion in Einstellungen deaktiviert
            WerkzeugreiheNachEinstellungen();
            // Visibility is recomputed when the settings panel is shown or hidden and when the
            // free-edition flag changes.
            _vm.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(MainWindowViewModel.IsSettingsVisible)
                 || e.PropertyName == nameof(MainWindowViewModel.IsFreeEditionProperty))
                    WerkzeugreiheNachEinstellungen();
            };
            // IsOfflineModeActive ist auf der Kartenansicht, nicht am VM
            _vm.Map.PropertyChanged += (_, e) =>
            {
                // The property name is compared as a string because the property lives on the map
                // view model.
                if (e.PropertyName == "IsOfflineModeActive")
                    WerkzeugreiheNachEinstellungen();
            };
        }
        catch (Exception ex)
        {
            DebugLog.Write("WireMapOverlayHooks failed: " + ex);
        }
    }

    /// <summary>
    /// Werkzeugreihen-Knoepfe ausblenden wenn ihre Funktion in den Einstellungen deaktiviert ist.
    /// Im Offline-Betrieb werden alle ausgeblendet, da jede dort erreichbare Funktion das Netz braucht.
    /// </summary>
    private void WerkzeugreiheNachEinstellungen()
    {
        // Without a view model, a toolbar or a settings service, nothing is changed and the
        // buttons keep their current visibility.
        if (_vm is null || MapOverlayToolbarBar is null) return;

        try
        {
            var settings = App.Services.GetService(typeof(ISettingsService)) as ISettingsService;
            if (settings is null) return;

            // Offline mode overrides every setting and hides all six wrappers. Each setting
            // defaults to true when it is absent. Example: online, IsAidenEnabled true and a free
            // edition gives false for HuelleAiden.
            var onlineAn      = !_vm.Map.IsOfflineModeActive;
            SetzeWerkzeugHuelle("HuelleTdDienste", onlineAn
                && settings.Get("IsOnlineManagementEnabled", true));
            SetzeWerkzeugHuelle("HuelleAiden", onlineAn
                && settings.Get("IsAidenEnabled", true) && !_vm.IsFreeEditionProperty);
            SetzeWerkzeugHuelle("HuelleVerkehr", onlineAn
                && settings.Get("IsTrafficMapEnabled", true));
            // One setting controls two wrappers, so fuel stations and charging stations are always
            // shown or hidden together.
            var tanken = onlineAn && settings.Get("IsGasStationFinderEnabled", true);
            SetzeWerkzeugHuelle("HuelleTankstellen", tanken);
            SetzeWerkzeugHuelle("HuelleLadesaeulen", tanken);
            SetzeWerkzeugHuelle("HuelleSupersuche", onlineAn
                && settings.Get("IsPOIPowerSearchEnabled", true));
        }
        catch (Exception ex)
        {
            DebugLog.Write("WerkzeugreiheNachEinstellungen: " + ex.Message);
        }
    }

    private void OnMapOverlayAttached(object? sender, VisualTreeAttachmentEventArgs e)
    {
        // If the first attempt could not wire the hooks, one further attempt is queued at
        // Background priority. If the DataContext is still missing then, that call simply returns.
        WireMapOverlayHooks();
        // Falls DataContext noch nicht gebunden: im Hintergrund-Schritt erneut versuchen
        if (!_mapOverlayWired)
            Dispatcher.UIThread.Post(() => WireMapOverlayHooks(), DispatcherPriority.Background);
    }

    private void OnMapOverlayAction(object? sender, MapOverlayAction action)
    {
        if (_vm is null) return;

        // One args instance is shared by the click handlers that expect RoutedEventArgs. The two
        // AI description cases create their own instances.
        Avalonia.Interactivity.RoutedEventArgs dummyArgs = new();
        try
        {
            switch (action)
            {
                // ---------------- Reise ----------------
                case MapOverlayAction.RegionalOffer:     OpenRegionalOffer(); break;
                // These async methods are started without being awaited. The catch below therefore
                // sees only exceptions thrown before their first await.
                case MapOverlayAction.RefreshRegionalOffers: RefreshRegionalOffersAsync(); break;
                case MapOverlayAction.ManageRegionalOffers:  ManageRegionalOffersAsync(); break;
                case MapOverlayAction.SwitchUserProfile: OnSwitchUserProfileClick(this, dummyArgs); break;
                case MapOverlayAction.QuickRouting:      OnQuickRoutingClick(this, dummyArgs); break;

                // ---------------- Online ----------------
                case MapOverlayAction.TdServices:        OnTdCloudClick(this, dummyArgs); break;
                case MapOverlayAction.AiDescribeTrack:   OnAiDescribeTrackClick(this, new RoutedEventArgs()); break;
                case MapOverlayAction.AiDescribeRoute:   OnAiDescribeRouteClick(this, new RoutedEventArgs()); break;
                case MapOverlayAction.Aiden:             OnCreateAiRouteClick(this, dummyArgs); break;
                case MapOverlayAction.Traffic:           WechsleAufVerkehrskarte(); break;
                case MapOverlayAction.Weather:           OpenWeatherAlongRouteAsync(); break;
                case MapOverlayAction.WeatherMap:        OpenWeatherWindow(); break;
                // The route search commands run with a null parameter and do not check CanExecute
                // first.
                case MapOverlayAction.FindGasStations:   _vm.FindGasStationsAlongRouteCommand.Execute(null); break;
                case MapOverlayAction.FindEvStations:    _vm.FindChargingStationsAlongRouteCommand.Execute(null); break;
                case MapOverlayAction.FindSpeedCameras:  _vm.FindSpeedCamerasAlongRouteCommand.Execute(null); break;
                case MapOverlayAction.PowerSearch:             OnPoiPowerSearchClick(this, dummyArgs); break;
                case MapOverlayAction.RunSearch:               OnRunSearchClick(this, dummyArgs); break;

                // ---------------- Touren ----------------
                case MapOverlayAction.ToggleQuickOffline: OnQuickOfflineToggleClick(this, dummyArgs); break;
                case MapOverlayAction.CampSite:           OnCampSiteClick(this, dummyArgs); break;
                case MapOverlayAction.RvParking:          OnRvParkingClick(this, dummyArgs); break;
                case MapOverlayAction.Terrain3D:          OnTerrain3DClick(this, dummyArgs); break;
                case MapOverlayAction.GoogleEarth:        OnGoogleEarthClick(this, dummyArgs); break;
                case MapOverlayAction.GoogleMaps3D:       OnGoogleMapsClick(this, dummyArgs); break;
                case MapOverlayAction.GeoCaching:         OnGeoCachingClick(this, dummyArgs); break;
                case MapOverlayAction.PartnerShop:        OnPartnerShopClick(this, dummyArgs); break;

                // ---------------- Offline ----------------
                case MapOverlayAction.QuickOfflineUpdate: OnQuickOfflineUpdateClick(this, dummyArgs); break;
                case MapOverlayAction.ResetAllWindowPositions: OnResetWindowPositionsClick(this, dummyArgs); break;

                // ---------------- Logo-Chips ----------------
                case MapOverlayAction.SelectMapMode:  OnSelectMapClick(this, dummyArgs); break;
                case MapOverlayAction.EditMapMode:    OnManageMapsClick(this, dummyArgs); break;
                case MapOverlayAction.TogglePasses:   OnTogglePassesClick(this, dummyArgs); break;
                case MapOverlayAction.ManagePasses:   OnManagePassesClick(this, dummyArgs); break;

                // ---------------- Fahrzeug & Routenprofile ----------------
                case MapOverlayAction.OpenGarage:        OnOpenVehicleSelectorClick(this, dummyArgs); break;
                case MapOverlayAction.EditVehicle:       OnEditCurrentVehicleClick(this, dummyArgs); break;
                case MapOverlayAction.OpenRoutingProfiles: OnOpenRoutingProfilesClick(this, dummyArgs); break;
                case MapOverlayAction.EditRoutingProfile: OnEditRoutingProfileClick(this, dummyArgs); break;
            }
        }
        catch (Exception ex)
        {
            // The action name is included in the log. An action value that matches no case does
            // nothing.
            DebugLog.Write($"Kartenueberlagerung ({action}) fehlgeschlagen: " + ex);
        }
    }

    // Wechselt auf die Verkehrskarte, falls nicht schon gewählt.
    private void WechsleAufVerkehrskarte()
    {
        if (_vm is null) return;
        // Returns silently when the traffic mode is not among the available modes or is already
        // selected.
        var trafficVm = _vm.Map.AvailableModes.FirstOrDefault(m => m.Mode == MapModeEnum.HereTraffic);
        if (trafficVm is null) return;
        if (_vm.Map.SelectedMode?.Mode == MapModeEnum.HereTraffic) return;
        // When TrySelectMode refuses the mode, ShowGoProAsync shows a dialog with the given text
        // keys. That call is not awaited.
        if (!_vm.Map.TrySelectMode(trafficVm))
            _ = ShowGoProAsync("Traffic_GoProMessage", "Traffic_GoProTitle");
    }

    #endregion
}
