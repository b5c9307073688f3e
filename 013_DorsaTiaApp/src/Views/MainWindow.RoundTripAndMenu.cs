/*
 * Handles the main window's round-trip generation and many menu commands: route line width and
 * opacity, traffic incidents, the mountain-pass overlay and its filter dialog, the curvy-roads
 * data dialog and its hints, cluster zooming, help, portal, licence and track or route actions. A
 * round trip runs a parameter dialog and then computes its points online through a GraphHopper
 * provider or through the offline provider taken from the routing view model. An online result can
 * then be rerouted in a second pass that removes dead ends, and the points go to the view model
 * for import. Many handlers return at once when the view model _vm is null. The pass overlay
 * manager, the traffic incident manager and the warning filter store are created on first use and
 * kept in fields, and the open pass dialog is held in a field until it closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Microsoft.Extensions.DependencyInjection;
using Mapsui;
using Mapsui.UI.Avalonia;
using Mapsui.Layers;
using Mapsui.Nts;
using Mapsui.Projections;
using Mapsui.Rendering.Skia;
using Mapsui.Styles;
using NetTopologySuite.Geometries;
using NTS = NetTopologySuite.Geometries;
using DorsaTia.App.ViewModels;
using DorsaTia.App.Services;
using DorsaTia.App.Maps;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Views;
using DorsaTia.Api.GraphHopper;
using DorsaTia.Core.Services;
using DorsaTia.Core.Routing;
using DorsaTia.Core.Models;
using DorsaTia.Core.Licensing;

namespace DorsaTia.App.Views;

/// <summary>
/// Hauptfenster im Avalonia-Layout.
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// Portal address that OnOpenTdPortalClick opens in the internal browser.
    /// </summary>
    private const string PortalUrl = "https://portal.vendor.example";
    /// <summary>
    /// Feedback page that OnFeedbackClick opens in the system browser.
    /// </summary>
    private const string FeedbackUrl = "https://www.vendor.example/feedback";

    /// <summary>
    /// Rundtour ab <paramref name="startPunkt"/> erzeugen: Parameter-Dialog, Berechnung online (GraphHopper)
    /// oder offline, optional ein zweiter Durchgang gegen Sackgassen; das Ergebnis wird importiert.
    /// </summary>
    private async Task RundtourErzeugenAsync(GeoLocation startPunkt)
    {
        // A round trip is imported into the view model, so without one the command does nothing.
        if (_vm is null) return;
        try
        {
            var geocoding = App.Services.GetRequiredService<IGeocodingService>();
            var settings = App.Services.GetRequiredService<ISettingsService>();
            // Online routing needs both the licence permission and offline mode switched off, so
            // an active offline mode blocks it even for licensed users.
            bool darfGraphHopper = ProFeatures.IsRoutingTypeAllowed(RoutingTypeEnum.GraphHopper) && !_vm.Map.IsOfflineModeActive;
            var offline = OfflineRoutenrechner();
            // With no online routing and no offline provider nothing can be computed, so only the
            // premium hint is shown.
            if (!darfGraphHopper && offline is null)
            {
                await PremiumHinweis.ZeigeRundtourAsync(this);
                return;
            }

            // The dialog gets the offline state and whether an offline provider exists, so it can
            // offer the offline algorithm.
            var dialogVm = new RoundTripParametersViewModel(geocoding, settings, startPunkt, _vm.Map.IsOfflineModeActive, offline is not null);
            var dialog = new RoundTripParametersWindow(dialogVm);
            // A cancelled dialog, or one left without a start location, ends the command with
            // nothing changed.
            if (!await dialog.ShowDialog<bool>(this) || dialogVm.StartLocation is null)
                return;

            // The licence is checked again after the modal dialog, so a permission lost while it
            // was open falls back to offline or to the hint. The offline-mode flag read before the
            // dialog is kept.
            darfGraphHopper = darfGraphHopper && ProFeatures.IsRoutingTypeAllowed(RoutingTypeEnum.GraphHopper);
            if (!darfGraphHopper && offline is null)
            {
                await PremiumHinweis.ZeigeRundtourAsync(this);
                return;
            }

            var fortschritt = ProgressInfoManager.Current;
            // The progress has five steps. The returned mark identifies this entry in the later
            // Report and Close calls.
            string marke = fortschritt.Open(Loc.Instance["Mw_CalculatingRoundTrip"], 0, 5, 1, nameof(RundtourErzeugenAsync));
            try
            {
                GraphHopperRoutingProvider? provider = null;
                IReadOnlyList<GeoLocation> punkte;
                // Online is chosen when it is allowed and the user did not pick the offline
                // algorithm, or when no offline provider exists. Example: allowed, offline
                // algorithm chosen and provider present gives the offline branch.
                if (darfGraphHopper && (!dialogVm.UseOfflineAlgorithm || offline is null))
                {
                    // The provider is kept in a variable because the dead-end pass below reuses
                    // it.
                    string apiKey = Core.Maps.MapApiKeys.Fuer(Core.Maps.MapApiKeys.Dienst.GraphHopper);
                    provider = new GraphHopperRoutingProvider(apiKey, null);
                    punkte = (await provider.CalculateRoundTripAsync(
                        dialogVm.StartLocation, dialogVm.Heading.Angle, dialogVm.AverageDistance.Km,
                        dialogVm.TransportationMode.Key, CancellationToken.None)).Points;
                }
                else
                {
                    // offline is non-null here. This branch runs either when online routing is not
                    // allowed, where the check above already required a provider, or when the
                    // offline algorithm was chosen with a provider present.
                    punkte = (await RundtourOffline.BaueAsync(
                        offline!, dialogVm.StartLocation, dialogVm.Heading.Angle, dialogVm.AverageDistance.Km,
                        _vm.Routing.BuildRoutingOptions(), 5, 3, CancellationToken.None)).Points;
                }

                fortschritt.Report(Loc.Instance["Mw_CalculatingRoundTrip"], 3, 5, marke);
                if (dialogVm.RemoveDeadEnds)
                {
                    // Counts the points that RoundTripGeometry judges to be dead ends.
                    // Rundtour.BrauchtZweitenDurchgang decides from this count whether rerouting
                    // is needed.
                    int sackgassen = RoundTripGeometry.SackgassenPunkte(punkte).Count;
                    // The second pass needs the online provider, so results from the offline
                    // algorithm keep their dead ends.
                    if (provider is not null && Rundtour.BrauchtZweitenDurchgang(true, sackgassen))
                    {
                        fortschritt.Report(Loc.Instance["Progress_DetectingDeadEnds"], 4, 5, marke);
                        punkte = await ZweiterRundtourDurchgangAsync(provider, punkte, dialogVm.TransportationMode.Key);
                    }
                }

                // Reuses the point list when it already is a List, otherwise copies it into one.
                _vm.ImportRoundTrip(punkte as List<GeoLocation> ?? punkte.ToList(), dialogVm.StartLocationName);
            }
            finally
            {
                // Closing in finally removes the progress even when the computation throws, before
                // the catch blocks below show the error.
                fortschritt.Close(marke);
            }
        }
        catch (RoutingErrorException ex)
        {
            // A route-too-long cause gets its own text. Other routing errors insert their message
            // into the general round-trip error text.
            string text = ex.Ursache == RoutingFehler.RouteZuLang
                ? Loc.Instance["Error_RouteTooLong"]
                : string.Format(Loc.Instance["Mw_RoundTripError"], ex.Message);
            await DorsaTia.App.Helpers.MessageBox.ShowAsync(
                this, text, Loc.Instance["Mw_ErrorTitle"], DorsaTia.App.Helpers.MessageBoxIcon.Error);
        }
        catch (Exception ex)
        {
            // Any other failure is shown with the same general round-trip error text.
            await DorsaTia.App.Helpers.MessageBox.ShowAsync(
                this, string.Format(Loc.Instance["Mw_RoundTripError"], ex.Message), Loc.Instance["Mw_ErrorTitle"],
                DorsaTia.App.Helpers.MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Der Offline-Routenrechner (Valhalla auf den installierten Regionen), wenn er verfügbar ist; sonst null.
    /// </summary>
    private IRoutingProvider? OfflineRoutenrechner() =>
        _vm?.Routing.Providers.FirstOrDefault(p => p.Name == "ValhallaOffline" && p.IsAvailable);

    /// <summary>
    /// Zweiter Durchgang: ausgewählte Punkte der Rundtour als Wegpunkte neu routen, um Sackgassen zu entfernen.
    /// Bei Fehlern oder zu wenigen Punkten bleibt die ursprüngliche Punktliste erhalten.
    /// </summary>
    private static async Task<IReadOnlyList<GeoLocation>> ZweiterRundtourDurchgangAsync(
        GraphHopperRoutingProvider provider, IReadOnlyList<GeoLocation> points, string profil)
    {
        // Every early exit and the catch return the input points, so the caller always gets a
        // usable list.
        try
        {
            // The licence is checked again here; without permission the first result is kept.
            if (!ProFeatures.IsRoutingTypeAllowed(RoutingTypeEnum.GraphHopper))
                return points;

            // Picks indices into the point list, using the count and the value 29. Fewer than two
            // indices cannot form a route.
            var stellen = Rundtour.WegpunktStellen(points.Count, 29);
            if (stellen.Count < 2)
                return points;

            var wegpunkte = stellen.Select(i => points[i]).ToList();
            // Avoid flags and travel mode come from the same profile key as the first pass, so the
            // reroute uses comparable roads.
            var (avoidHighways, avoidFerries, avoidTolls) = Rundtour.AvoidsFuerProfil(profil);
            var options = new RoutingOptions
            {
                TravelMode = RoutingViewModel.MapTravelMode(Rundtour.FortbewegungFuerProfil(profil)),
                AvoidHighways = avoidHighways,
                AvoidFerries = avoidFerries,
                AvoidTolls = avoidTolls,
            };
            var result = await provider.CalculateRouteAsync(wegpunkte, options, CancellationToken.None);
            // A result with fewer than two points is discarded in favour of the original list.
            return result.Points.Count >= 2 ? result.Points : points;
        }
        catch (Exception ex)
        {
            // Failures are only traced; the user keeps the first-pass route.
            Trace.WriteLine($"ZweiterRundtourDurchgang fehlgeschlagen: {ex}", "Error");
            return points;
        }
    }

    private async void OnManageMapsClick(object? sender, RoutedEventArgs e)
    {
        if (_vm is null) return;
        // Opens the same map selection dialog as OnSelectMapClick.
        var dialog = new MapSelectionWindow(_vm.Map);
        await dialog.ShowDialog(this);
    }

    /// <summary>Linienstärke der Routen durchschalten (2 → 4 → 8 → 2).</summary>
    private void OnStrokeThicknessClick(object? sender, RoutedEventArgs e)
    {
        if (_vm is null) return;
        // Any value other than 2 or 4 goes back to 2. Example: 8 becomes 2, and a stored 5 also
        // becomes 2.
        _vm.StrokeThickness = _vm.StrokeThickness switch
        {
            2 => 4,
            4 => 8,
            _ => 2,
        };
        // Saved before the redraw, so the new width survives a restart.
        _vm.SaveSettings();
        _vm.StatusText = string.Format(Loc.Instance["Mw_StrokeThicknessChanged"], _vm.StrokeThickness);
        // Redraws the routes so the new width shows at once.
        UpdateMapRoutes();
    }

    /// <summary>Deckkraft der Routen durchschalten (100 → 66 → 33 → 100).</summary>
    private void OnStrokeOpacityClick(object? sender, RoutedEventArgs e)
    {
        if (_vm is null) return;
        // Any value other than 100 or 66 goes back to 100. Example: 33 becomes 100, and a stored
        // 50 also becomes 100.
        _vm.StrokeOpacity = _vm.StrokeOpacity switch
        {
            100 => 66,
            66 => 33,
            _ => 100,
        };
        _vm.SaveSettings();
        _vm.StatusText = string.Format(Loc.Instance["Mw_StrokeOpacityChanged"], _vm.StrokeOpacity);
        UpdateMapRoutes();
    }

    private void OnShowTrafficIncidentsClick(object? sender, RoutedEventArgs e)
    {
        if (_vm is null) return;
        // The free edition only gets the go-pro message and the layer stays hidden.
        if (LicenseGate.IsFreeEdition)
        {
            ShowGoProAsync("Traffic_GoProMessage", "Traffic_GoProTitle");
            return;
        }
        _vm.IsTrafficIncidentsVisible = true;
        // The manager is created on the first show and reused; each later show only calls Open on
        // it.
        _trafficIncidents ??= new Services.TrafficIncidentManager(MapControl.Map);
        _trafficIncidents.Open();
    }

    private void OnHideTrafficIncidentsClick(object? sender, RoutedEventArgs e)
    {
        if (_vm is null) return;
        _vm.IsTrafficIncidentsVisible = false;
        // Close runs only if the manager was ever created. The incident popup is hidden as well.
        _trafficIncidents?.Close();
        HideTrafficIncidentPopup();
    }

    /// <summary>Pässe-Overlay auf der Karte (lazy erzeugt).</summary>
    private Services.PassLayerManager Passes => _passes ??= new Services.PassLayerManager(MapControl.Map);

    /// <summary>DI-Pässe-Filter-Store (letzter Filter wird gemerkt).</summary>
    private Core.Services.ISettingsService PassesSettings => App.Services.GetRequiredService<Core.Services.ISettingsService>();

    /// <summary>
    /// Filter-Einstellungen aus den Settings laden und die Pässe-Anzeige wiederherstellen.
    /// </summary>
    private void RestorePassesFromSettings()
    {
        try
        {
            var s = PassesSettings;
            // The filter is applied before the layer is shown, so the restored overlay already
            // uses the saved filter.
            Passes.SetFilter(Services.PassFilterSettings.Load(s));

            // The overlay is shown only when visibility was saved as on; otherwise it stays
            // hidden.
            if (Services.PassFilterSettings.LoadVisible(s))
            {
                Passes.Show();
                if (_vm is { } vm) vm.IsPassesVisible = true;
            }
        }
        catch (Exception ex) { Trace.WriteLine($"RestorePassesFromSettings failed: {ex}", "Error"); }
    }

    /// <summary>
    /// „Pässe“-Button: Anzeige ein-/ausschalten.
    /// </summary>
    private void OnTogglePassesClick(object? sender, RoutedEventArgs e)
    {
        if (_vm is not { } vm) return;
        // The toggle follows the manager's own visibility, and the view model flag is set to match
        // it.
        if (Passes.IsVisible)
        {
            Passes.Hide();
            vm.IsPassesVisible = false;
        }
        else
        {
            Passes.Show();
            vm.IsPassesVisible = true;
        }
        // Merken, damit die Anzeige beim Neustart wiederhergestellt wird.
        Services.PassFilterSettings.SaveVisible(PassesSettings, Passes.IsVisible);
        // The map is refreshed and the graphics redrawn, so the overlay change appears without
        // waiting for other map events.
        MapControl.Map.Refresh(Mapsui.ChangeType.Continuous);
        MapControl.RefreshGraphics();
    }

    /// <summary>
    /// „Pässe verwalten…"-Command: öffnet den Länder-/Filter-Dialog (nicht modal, beim ersten Klick erzeugt).
    /// </summary>
    private void OnManagePassesClick(object? sender, RoutedEventArgs e)
    {
        if (_vm is not { } vm) return;
        // The pass data is loaded before Countries and Filter are read for the dialog.
        Passes.EnsureLoaded();
        // Only one filter window exists at a time; a later click just brings the open one to the
        // front.
        if (_passesWindow is null)
        {
            // Länder-Tabelle + Filter: FilterChanged speichert und zeichnet neu.
            var manageVm = new PassesManageViewModel(Passes.Countries, Passes.Filter, PassesSettings)
            {
                CountProvider = f => Passes.CountFiltered(f),
                FilterChanged = f => { Passes.SetFilter(f);
                                       // Each filter change is stored right away, so
                                       // RestorePassesFromSettings can apply it on the next start.
                                       Services.PassFilterSettings.Save(PassesSettings, f);
                                       MapControl.Map.Refresh(Mapsui.ChangeType.Continuous);
                                       MapControl.RefreshGraphics(); },
            };
            _passesWindow = new PassesManageWindow(manageVm);
            // Clearing the field on close lets the next click build a new window.
            _passesWindow.Closed += (_, _) => _passesWindow = null;
            // Shown non-modal and owned by the main window, so the map stays usable while
            // filtering.
            _passesWindow.Show(this);
        }
        else
        {
            _passesWindow.Activate();
        }
    }

    /// <summary>„Kurvendaten verwalten…"-Command: öffnet den Kurvendaten-Dialog (siehe <see cref="CurvyRoadsManageWindow"/>)
    /// zum Installieren, Aktualisieren und Löschen des Datensatzes.</summary>
    private async void OnManageCurvyRoadsClick(object? sender, RoutedEventArgs e)
    {
        if (_vm is not { } vm) return;

        // GetService returns null for a service that is not registered. A missing catalog stops
        // the command, while missing settings are tolerated.
        var catalog = App.Services?.GetService<DorsaTia.Core.OfflineMaps.DisplayMapCatalog>();
        var settings = App.Services?.GetService<Core.Services.ISettingsService>();
        if (catalog is null) return;

        // The path override is passed as a function, so the dialog always reads the current value.
        var manageVm = new CurvyRoadsManageViewModel(catalog, () => vm.Map.CurvyDataPathOverride, settings);
        var win = new CurvyRoadsManageWindow(manageVm);
        // Confirmations are owned by the dialog window, so they appear above it.
        manageVm.ConfirmDeleteAsync = msg => DorsaTia.App.Helpers.MessageBox.ConfirmAsync(
            win, msg, null, DorsaTia.App.Helpers.MessageBoxIcon.Warning);
        manageVm.ConfirmUpdateAsync = frage => DorsaTia.App.Helpers.MessageBox.ConfirmAsync(
            win, frage, DorsaTia.App.Localization.Loc.Instance["CurvyManage_Update"],
            DorsaTia.App.Helpers.MessageBoxIcon.Question);
        manageVm.OverlayTeardownRequested = TeardownCurvyOverlayLayer;
        manageVm.OverlayRefreshRequested = () => vm.Map.RaiseCurvyOverlayToggled();
        // When the settings editor view model exists, the path goes through it; otherwise it is
        // written straight to the settings service under "CurvyDataPath".
        manageVm.CurvyDataPathSetter = path =>
        {
            var sv = vm.SettingsVm;
            if (sv is not null) sv.CurvyDataPath = path;
            else settings?.Set("CurvyDataPath", path);      // Editor nicht initialisiert: persistieren
        };

        // Hinweise im Dialog aktualisieren, wenn das Overlay umgeschaltet wird.
        void HinweiseAktualisieren() => manageVm.RefreshHiddenHints();
        // Subscribed only while the dialog is open. The finally removes the handler even when the
        // dialog throws.
        vm.Map.CurvyOverlayToggled += HinweiseAktualisieren;
        try { await win.ShowDialog(this); }
        finally { vm.Map.CurvyOverlayToggled -= HinweiseAktualisieren; }
    }

    /// <summary>True, wenn ein nutzbarer Kurvendaten-Satz vorhanden ist (effektiver Pfad: Überschreibung
    /// aus den Einstellungen oder der Standardpfad aus dem Katalog).</summary>
    private bool IsCurvyDataInstalled() => EffectiveCurvyPath() is not null;

    /// <summary>True, wenn im effektiven Datensatz ein <c>scenic</c>-Layer enthalten ist.</summary>
    private bool HasCurvyScenicLayer() =>
        DorsaTia.App.Maps.CurvyScenicLayer.IsPresent(EffectiveCurvyPath());

    /// <summary>Bevorzugt die Pfad-Überschreibung, sonst den aus dem Katalog abgeleiteten Standardpfad.</summary>
    private string? EffectiveCurvyPath()
    {
        // CurvyDataLocator resolves the override first and falls back to the catalog path. Either
        // may be null, and a null result means no data.
        var catalog = App.Services?.GetService<DorsaTia.Core.OfflineMaps.DisplayMapCatalog>();
        return DorsaTia.App.Maps.CurvyDataLocator.ResolveEffectivePath(
            _vm?.Map.CurvyDataPathOverride, catalog?.CurvyPmtilesPath());
    }

    /// <summary>Overlay-Start mit vorhandenen Kurvendaten, aber ohne scenic-Layer: Hinweis und anschließend die Kartenverwaltung.</summary>
    private async void OnScenicLayerMissing()
    {
        // KurvendatenWegZeigenAsync catches its own exceptions, so this async void handler does
        // not throw.
        await KurvendatenWegZeigenAsync("Scenic_LayerMissing");
    }

    /// <summary>Overlay-Start ohne Kurvendaten: Hinweis und anschließend die Kartenverwaltung.</summary>
    private async void OnScenicPackageRequired()
    {
        await KurvendatenWegZeigenAsync("Scenic_PackageMissing");
    }

    /// <summary>Kurvendaten-Overlay-Start ohne Kurvendaten: Hinweis und anschließend die Kartenverwaltung.</summary>
    private async void OnCurvyPackageRequired()
    {
        await KurvendatenWegZeigenAsync("Curvy_PackageMissing");
    }

    /// <summary>Gemeinsamer Rumpf der Kurvendaten-Hinweise: Hinweisfenster, danach die Kartenverwaltung.</summary>
    private async Task KurvendatenWegZeigenAsync(string textKey)
    {
        try
        {
            var loc = DorsaTia.App.Localization.Loc.Instance;
            await DorsaTia.App.Helpers.MessageBox.ShowAsync(
                this, loc[textKey], loc["Text_Information"],
                DorsaTia.App.Helpers.MessageBoxIcon.Information);
            // Map management opens only after the message is dismissed.
            ZeigeKartenverwaltung(this, true);
        }
        catch (Exception ex) { Trace.WriteLine("Hinweis " + textKey + " fehlgeschlagen: " + ex.Message); }
    }

    /// <summary>Entfernt alle Kachel-Layer mit <see cref="DorsaTia.App.Maps.CurvyOverlayTileSource"/>
    /// von der Karte und gibt deren Kachelquellen frei.</summary>
    private void TeardownCurvyOverlayLayer()
    {
        var map = MapControl.Map;
        // The matches are copied to a list first, so removing layers does not change the
        // collection being enumerated.
        foreach (var layer in map.Layers.OfType<Mapsui.Tiling.Layers.TileLayer>()
                     .Where(tl => tl.TileSource is DorsaTia.App.Maps.CurvyOverlayTileSource).ToList())
        {
            var old = layer.TileSource as DorsaTia.App.Maps.CurvyOverlayTileSource;
            // The layer is removed before its source is disposed, so the map no longer draws from
            // a disposed source.
            map.Layers.Remove(layer);
            old?.Dispose();
        }
        MapControl.RefreshGraphics();
    }

    /// <summary>Zentriert die Karte auf einen Cluster. Liegen alle Pässe praktisch am selben Ort:
    /// Zentrieren mit vierfach feinerer Auflösung (≈ Zoom +2, 300 ms Animation).
    /// Sonst ZoomToBox mit 30 % Padding plus 200 m festem Puffer.</summary>
    private void ZoomToCluster(Services.PassLayerManager.ClusterHit ch)
    {
        var map = MapControl.Map;

        // A cluster spread under one map unit on both axes cannot be fitted as a box, so the map
        // zooms in around its centre instead.
        if (ch.MaxX - ch.MinX < 1d && ch.MaxY - ch.MinY < 1d)
        {
            // Quartering the resolution equals two zoom steps, since each step halves it.
            double zielResolution = map.Navigator.Viewport.Resolution / 4d;
            map.Navigator.CenterOnAndZoomTo(new Mapsui.MPoint(ch.CenterX, ch.CenterY), zielResolution, 300);
            return;
        }

        const double padFactor = 0.30;
        const double pad = 200.0;
        // Example: a 1000-unit-wide cluster gets 300 + 200 = 500 units on each side, giving a
        // 2000-unit-wide box.
        double w = (ch.MaxX - ch.MinX) * padFactor + pad;
        double h = (ch.MaxY - ch.MinY) * padFactor + pad;
        map.Navigator.ZoomToBox(
            new Mapsui.MRect(ch.MinX - w, ch.MinY - h, ch.MaxX + w, ch.MaxY + h),
            Mapsui.MBoxFit.Fit,
            duration: 300);
    }

    /// <summary>Startet die Suche nach Points of Interest.</summary>
    private void OnPoiSearchClick(object? sender, RoutedEventArgs e)
    {
        // Starts the search with a null argument.
        _vm?.Search.RunGoogleSearch(null);
    }

    /// <summary>
    /// The store is resolved on first access and then cached in _warningFilter.
    /// </summary>
    private Core.Services.WarningFilterStore WarningFilter =>
        _warningFilter ??= App.Services.GetRequiredService<Core.Services.WarningFilterStore>();

    private void OnShowWarningsClick(object? sender, RoutedEventArgs e)
    {
        ZeigeRoutingResults();
    }

    private void OnHideWarningsClick(object? sender, RoutedEventArgs e)
    {
        SchliesseRoutingResults();
    }

    private void OnOpenStartPageClick(object? sender, RoutedEventArgs e)
    {
        // The start page is shown without awaiting it, passing false as the last argument.
        StartPageWindow.ShowAsync(this, App.Services.GetRequiredService<Core.Services.ISettingsService>(), _vm, false);
    }

    private async void OnJumpstartVideosClick(object? sender, RoutedEventArgs e)
    {
        await JumpStartWindow.ShowAsync(this);
    }

    private async void OnCheckVersionClick(object? sender, RoutedEventArgs e)
    {
        await VersionPruefenDialog.AusfuehrenAsync(this);
    }

    private async void OnSupportRequestClick(object? sender, RoutedEventArgs e)
    {
        try
        {
            await SupportRequestWindow.ShowAsync(this, _vm);
        }
        catch (Exception ex)
        {
            // Failures of the support dialog are only written to the debug log.
            DebugLog.Write("OnSupportRequestClick: " + ex);
        }
    }

    private void OnOnlineHelpClick(object? sender, RoutedEventArgs e)
    {
        Hilfe.Startseite();
    }

    /// <summary>Öffnet das Web-Portal im internen Browser; mit gültiger Lizenz und verfügbarem
    /// App-Login wird automatisch angemeldet.</summary>
    private async void OnOpenTdPortalClick(object? sender, RoutedEventArgs e)
    {
        string title = Loc.Instance["Title_TdPortal"];
        var license = LicenseGate.Current;
        // A key is used only when the current licence reports itself valid; otherwise the portal
        // opens without automatic login.
        string? key = license?.HasValidLicense == true ? license.LicenseKey : null;
        string? script = null;
        bool autoLogin = !string.IsNullOrEmpty(key);
        // The app-login availability is asked only when a key exists.
        if (autoLogin)
            autoLogin = await TdPortalService.IsAppLoginAvailableAsync(CancellationToken.None);
        if (autoLogin)
            script = TdPortalService.BuildAutoLoginScript(key!, "/Planner/Index");
        OpenInternalBrowserWindow(PortalUrl, title, script);
    }

    private void OnFeedbackClick(object? sender, RoutedEventArgs e)
    {
        OpenUrl(FeedbackUrl);
    }

    /// <summary>Öffnet eine URL im Standardbrowser des Systems.</summary>
    private static void OpenUrl(string url)
    {
        try
        {
            // Linux uses xdg-open and macOS uses open. Other systems hand the address to the
            // shell.
            if (OperatingSystem.IsLinux())
                Process.Start(new ProcessStartInfo("xdg-open", url) { UseShellExecute = false });
            else if (OperatingSystem.IsMacOS())
                Process.Start(new ProcessStartInfo("open", url) { UseShellExecute = false });
            else
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            // A failure is written to both the debug log and the trace; the user gets no message.
            DebugLog.Write("[OpenUrl] '" + url + "' konnte nicht geöffnet werden: " + ex.Message);
            Trace.WriteLine("OpenUrl failed: " + ex.Message, "Warning");
        }
    }

    private async void OnLicenseUtilityClick(object? sender, RoutedEventArgs e)
    {
        var dialog = new LicenseUtilityWindow();
        await dialog.ShowDialog(this);
        // After the licence dialog closes, elevation data is downloaded when the current data is
        // not valid.
        if (!DorsaTia.Elevation.ElevationDataConfiguration.IsElevationDataValid)
            await DownloadElevationDataAsync();
    }

    private async void OnSelectMapClick(object? sender, RoutedEventArgs e)
    {
        if (_vm is null) return;
        var dialog = new MapSelectionWindow(_vm.Map);
        await dialog.ShowDialog(this);
    }

    private void OnEditTrackClick(object? sender, RoutedEventArgs e)
    {
        // The editor opens only when a track is selected; the route handler below calls the same
        // OpenEditor.
        if (_vm?.TrackList.SelectedItem is null) return;
        _vm.OpenEditor();
    }

    private void OnEditRouteClick(object? sender, RoutedEventArgs e)
    {
        if (_vm?.RoutesList.SelectedItem is null) return;
        _vm.OpenEditor();
    }

    private async void OnRenameTrackClick(object? sender, RoutedEventArgs e)
    {
        // Passes the selected track, possibly null, with true as the second argument.
        await RenameWithTd8Dialog(_vm?.TrackList.SelectedItem, true);
    }

    private async void OnExportTrackClick(object? sender, RoutedEventArgs e)
    {
        // Passes the selection as is, which is null when nothing is selected or _vm is null.
        await ExportItemAsGpx(_vm?.TrackList.SelectedItem);
    }

    private async void OnSendTrackToDeviceClick(object? sender, RoutedEventArgs e)
    {
        // Sends the selected track, possibly null, to the device helper.
        await SendItemToDeviceAsync(_vm?.TrackList.SelectedItem);
    }

    private async void OnSendRouteToDeviceClick(object? sender, RoutedEventArgs e)
    {
        // Same helper as for tracks, with the selected route instead.
        await SendItemToDeviceAsync(_vm?.RoutesList.SelectedItem);
    }
}
