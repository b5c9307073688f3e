using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Microsoft.Extensions.DependencyInjection;
using Mapsui;
using Mapsui.Projections;
using Mapsui.Widgets;
using Mapsui.Widgets.InfoWidgets;
using Mapsui.Widgets.ScaleBar;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Maps;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Garmin;
using DorsaTia.Core.Services;
using DorsaTia.Elevation;

namespace DorsaTia.App.Views;

/// <summary>
/// Map setup, scale bar, startup interaction and offline region selection.
/// </summary>
public partial class MainWindow
{
    private async Task ApplyInitialSelectionOrFocusAsync()
    {
        if (_vm is null) return;
        // What the query decided wins.
        if (_vm.TrackList.SelectedItem is not null ||
            _vm.RoutesList.SelectedItem is not null) return;

        // Routes take precedence over tracks, and only the first item is selected.
        if (_vm.RoutesList.Items.Count > 0) { _vm.RoutesList.SelectedItem = _vm.RoutesList.Items[0]; return; }
        if (_vm.TrackList.Items.Count > 0) { _vm.TrackList.SelectedItem = _vm.TrackList.Items[0]; return; }

        // Entirely fresh: no track. Focus on your position.
        var pos = await IpGeolocator.TryGetCurrentLocationAsync();
        if (pos is null) return;   // no position: map stays as the start default

        // The view model's centre is updated as well as the navigator, so the stored position
        // matches what is shown.
        _vm.Map.CenterLatitude = pos.Value.lat;
        _vm.Map.CenterLongitude = pos.Value.lon;
        var map = MapControl.Map;
        var (x, y) = SphericalMercator.FromLonLat(pos.Value.lon, pos.Value.lat);
        var resolutions = map.Navigator.Resolutions;
        // A resolution index of 11 is used when the navigator offers that many levels. Otherwise
        // the current resolution is kept, so the map only recentres.
        var targetResolution = resolutions is { Count: > 11 } ? resolutions[11]
                             : map.Navigator.Viewport.Resolution;
        map.Navigator.CenterOnAndZoomTo(new MPoint(x, y), targetResolution);
        _vm.StatusText = string.Format(Loc.Instance["Mw_PositionFromIp"],
            pos.Value.lat, pos.Value.lon);
    }
    // The attribution bubble (for example "OpenStreetMap" at the bottom right) is mostly the icon on a white background — dim it.
    private static void AttributionDaempfen(Mapsui.Map map)
    {
        // Alpha is capped at 128, and lower values are left as they are: a colour with alpha 200
        // becomes 128, one with 60 stays at 60. A missing colour stays null.
        static Mapsui.Styles.Color? Halbiert(Mapsui.Styles.Color? farbe) => farbe is { } f
            ? new Mapsui.Styles.Color(f.R, f.G, f.B, System.Math.Min(f.A, (byte)128))
            : null;

        foreach (var layer in map.Layers)
        {
            if (layer.Attribution is not { } attribution) continue;
            // Text colour is only replaced when one is set. Background colour is always
            // reassigned, which keeps a null background as null.
            if (Halbiert(attribution.TextColor) is { } text) attribution.TextColor = text;
            attribution.BackColor = Halbiert(attribution.BackColor);
        }
    }

    /// <summary>
    /// Adds a scale bar widget to the map (once only).
    /// </summary>
    private void AddScaleBar()
    {
        Mapsui.Map map = MapControl.Map;

        // Backend logging (tile errors like 503):
        Mapsui.Widgets.InfoWidgets.LoggingWidget.ShowLoggingInMap = Mapsui.Widgets.ActiveMode.OnlyInDebugMode;

        // Guards against a second scale bar when the map is set up again.
        if (map.Widgets.Any(w => w is Mapsui.Widgets.ScaleBar.ScaleBarWidget))
            return;

        // Bold dark text with white halo: legible anywhere.
        _massstab = new Mapsui.Widgets.ScaleBar.ScaleBarWidget(map)
        {
            TextAlignment = Mapsui.Widgets.Alignment.Center,
            HorizontalAlignment = Mapsui.Widgets.HorizontalAlignment.Right,
            VerticalAlignment = Mapsui.Widgets.VerticalAlignment.Bottom,
            UnitConverter = DorsaTia.Core.Helpers.Einheiten.Meilen
                ? Mapsui.Widgets.ScaleBar.ImperialUnitConverter.Instance
                : MetricUnitConverter.Instance,
            Margin = new Mapsui.MRect(2, 6 + 20, 2, 6 + 20),
            TextColor = new Mapsui.Styles.Color(40, 40, 40),
            Halo = new Mapsui.Styles.Color(255, 255, 255, StreetViewSammelMs),
            Font = new Mapsui.Styles.Font { Size = LinienSchwelle, Bold = true },
        };

        map.Widgets.Enqueue(_massstab);
    }

    /// <summary>
    /// Wires up map input, view model requests and startup tasks.
    /// </summary>
    private void SetupMapInteraction()
    {
        // Map clicks arrive through the Info event (MapInfo), which provides clicked widgets and features.
        MapControl.Map.Info += OnMapControlClicked;

        // Context menu opens with right click (desktop) or long press (mobile) on the map.
        MapControl.AddHandler(Control.ContextRequestedEvent, OnMapContextRequested, RoutingStrategies.Tunnel, handledEventsToo: false);

        MapControl.AddHandler(Avalonia.Input.InputElement.PointerPressedEvent, OnMapPointerPressed, RoutingStrategies.Tunnel);
        MapControl.AddHandler(Avalonia.Input.InputElement.PointerMovedEvent, OnMapPointerMoved, RoutingStrategies.Tunnel);
        MapControl.AddHandler(Avalonia.Input.InputElement.PointerReleasedEvent, OnMapPointerReleased, RoutingStrategies.Tunnel);
        MapControl.AddHandler(Avalonia.Input.InputElement.PointerCaptureLostEvent, OnMapPointerCaptureLost, RoutingStrategies.Direct | RoutingStrategies.Bubble);

        // View model asks for a route rebuild:
        if (_vm != null)
        {
            // Show the new track without zooming to the whole map:
            _vm.UpdateMapRoutesRequested += () =>
            {
                // The flag has to be set before UpdateMapRoutes runs, because that call is what
                // reads it.
                _suppressAutoZoom = true;
                UpdateMapRoutes();
            };
        }

        if (_vm?.Routing is { } rechner)
            rechner.PremiumProfilAbgelehnt += async _ =>
                await DorsaTia.App.Helpers.PremiumHinweis.ZeigeRoutingAsync(this);

        // Locked pro routing features show the premium notice.
        if (_vm is not null)
        {
            // Both the view model and the router can raise the lock event, so both lead to the
            // same premium notice.
            _vm.ProRoutingGesperrt += async () =>
                await PremiumHinweis.ZeigeRoutingAsync(this);
            _vm.Routing.ProRechnenGesperrt += async () =>
                await PremiumHinweis.ZeigeRoutingAsync(this);
        }

        // Routing without a map region offers downloading one or opening the offline management.
        if (_vm is not null)
        {
            _vm.ShowOfflineChoiceRequested = async (message, title) =>
                await MessageBox.ShowChoiceAsync(
                    this, message, title,
                    Loc.Instance["Routing_OfflineDownloadMissing"],
                    Loc.Instance["Routing_OfflineOpenManagement"],
                    Loc.Instance["Common_Cancel"],
                    MessageBoxIcon.Warning);
        }

        if (_vm is not null)
        {
            _vm.ShowOfflineDownloadOfferRequested = (message, title) =>
                MessageBox.ConfirmAsync(this, message, title, MessageBoxIcon.Warning);

            _vm.HinweisAnzeigen = (titel, meldung, einzelheiten) =>
                Hinweisfenster.Zeige(this, titel, meldung, einzelheiten);

            // Garmin device detection at app startup.
            GarminDeviceWatcher.StartOnce(this);
            // Detection starts once per window, and the watcher is stopped when this window
            // closes.
            Closed += (_, _) => GarminDeviceWatcher.StopRunning();
        }

        // Offline notices open a modal info dialog.
        if (_vm is not null)
        {
            _vm.ShowOfflineInfoRequested = (message, title) =>
                MessageBox.ShowAsync(this, message, title, MessageBoxIcon.Warning);
        }

        // Offline regions switched on or off: rebuild the map layers.
        if (_vm is not null)
        {
            _vm.OfflineRegionActivationChanged += RebuildMapLayersPreservingViewport;
        }

        UpdateRecentFilesMenu();

        // Command-line files (double click in Explorer): loaded and added to the recent files.
        foreach (var file in Program.StartupFiles)
        {
            _vm?.LoadGpxFromFile(file);
            _vm?.AddRecentFile(file);
        }
        // The menu is refreshed a second time only when startup files added recent entries.
        if (Program.StartupFiles.Length > 0)
            UpdateRecentFilesMenu();
        // OnLoaded wires the list handlers that redraw the map only after this method, so the
        // files loaded here are drawn here.
        if (Program.StartupFiles.Length > 0)
            UpdateMapRoutes();

        // Restore sidebar and home settings.
        ApplySidebarState();
        RestoreHomePinFromSettings();
        RestorePassesFromSettings();

        // This runs last so that loading files and restoring state come before any elevation
        // prompt.
        TriggerElevationDownloadCheck();
    }

    /// <summary>
    /// async void is used so the startup wiring does not wait for this check. Every exception is
    /// caught here because one escaping an async void method would not be observed by any caller.
    /// </summary>
    private async void TriggerElevationDownloadCheck()
    {
        try
        {
            var settings = App.Services.GetRequiredService<ISettingsService>();
            // On the very first start the flag is cleared and saved, and no elevation offer is
            // shown; the check only runs from the second start on.
            if (settings.Get<bool>("IsInitialApplicationStartup", true))
            {
#pragma warning disable MA0134
                settings.Set("IsInitialApplicationStartup", false);
#pragma warning restore MA0134
                settings.Save();
                return;
            }
            // Offline mode means no download, so the offer is skipped entirely.
            if (AzureMapsRoadNameResolver.IsOfflineModeActive)
                return;
            if (ElevationDataConfiguration.IsElevationDataValid)
                return;
            await DownloadElevationDataAsync();
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("Downloading the elevation data failed: " + ex.Message, "Error");
        }
    }

    public async Task DownloadElevationDataAsync()
    {
        try
        {
            // Checked again because this method is public and can be called directly, not just
            // from the startup check.
            if (ElevationDataConfiguration.IsElevationDataValid)
                return;
            // If a progress dialog is open, the download offer waits (up to 30 seconds)
            // instead of burying the dialog behind the main window.
            if (ProgressInfoManager.Current.IsOpen)
            {
                // This is a fixed UTC deadline. After it passes, the offer appears even if the
                // progress dialog is still open, polling every 250 ms until then.
                var abbruch = DateTime.UtcNow + TimeSpan.FromSeconds(30);
                while (ProgressInfoManager.Current.IsOpen && DateTime.UtcNow < abbruch)
                    await Task.Delay(250);
            }
            if (!await MessageBox.ConfirmAsync(this,
                    Loc.Instance["Text_DownloadTheElevationDataFileNow"],
                    Loc.Instance["Text_DownloadMissingData"],
                    MessageBoxIcon.Information))
                { return; }
            await AzureStorageHelper.DownloadElevationDataFromAzureStorageAsync(ElevationDataConfiguration.DownloadURL);
        }
        catch (Exception ex)
        {
            // Download failures are shown to the user, while failures of the startup check itself
            // only go to the trace log.
            await MessageBox.ShowAsync(this, Loc.Instance["Error_FailedToDownloadElevationData"] + ": " + ex.Message,
                Loc.Instance["Common_Error"], MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Called when map mode changes via picker. Rebuilds layers.
    /// </summary>
    private void OnMapModeChanged()
    {
        // The region is picked before the rebuild so that the new layers already use the region
        // that fits the view.
        AutoSelectOfflineRegionForView();
        RebuildMapLayersPreservingViewport();
        FrischeOberflaechenkachelnAuf();
    }

    /// <summary>
    /// In offline mode, activates an installed region that fits the visible section
    /// when the active one does not, and keeps the routing region in sync.
    /// </summary>
    private void AutoSelectOfflineRegionForView()
    {
        try
        {
            var modus = _vm?.Map.SelectedMode;
            if (modus is null || !OfflineMapStyle.IsOffline(modus.Mode)) return;
            DorsaTia.Core.OfflineMaps.DisplayMapCatalog? display = App.Services?.GetService<DorsaTia.Core.OfflineMaps.DisplayMapCatalog>();
            if (display is null) return;
            var routing = App.Services?.GetService<DorsaTia.Valhalla.ValhallaTileCatalog>();
            var (vonWinkel, bisWinkel, vonBreite, bisBreite, mitteLon, mitteLat, spanne)
                = SichtbarerAusschnitt();
            // An unmeasured or fully zoomed-out viewport spans the whole world or more, so no
            // region can fit it and any choice would be arbitrary.
            if (spanne >= 360) return; // not yet computable - rebuild runs again.

            // Only fully installed real regions count, and the active one is passed in so that it
            // can be kept when it still fits the section; null means nothing needs to change.
            var gewaehlt = DorsaTia.App.Maps.OfflineRegionAuswahl.PassendeRegion(
                EnsureQuickToggleBounds(),
                vonWinkel, vonBreite, bisWinkel, bisBreite, mitteLon, mitteLat,
                display.ActiveRegionId,
                id => !DorsaTia.Core.OfflineMaps.DisplayMapCatalog.IsPseudoRegion(id)
                    && IsRegionFullyInstalled(id, routing, display));
            if (gewaehlt is null) return;

            System.Diagnostics.Trace.WriteLine($"AutoSelectOfflineRegionForView: Ausschnitt passt nicht zu \"{display.ActiveRegionId ?? "(keine)"}\" - " +
                $"aktiviere \"{gewaehlt}\".", "Information");
            display.ActiveRegionId = gewaehlt;
            // Route to the same region so both stay in sync.
            if (routing is not null && routing.Catalog.Any(r => r.Id == gewaehlt))
                routing.ActiveRegionId = gewaehlt;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"AutoSelectOfflineRegionForView failed: {ex}", "Error");
        }
    }

    /// <summary>
    /// Visible section of map in degrees: left and right end, southern and northern limit and center.
    /// <c>spanne</c> is the unclamped window width in degrees; 360 or more means not usable yet.
    /// </summary>
    private (double VonWinkel, double BisWinkel, double VonBreite, double BisBreite,
        double MitteLon, double MitteLat, double Spanne) SichtbarerAusschnitt()
    {
        var viewport = MapControl.Map.Navigator.Viewport;
        var (mitteLon, mitteLat) = SphericalMercator.ToLonLat(viewport.CenterX, viewport.CenterY);
        var halbBreite = viewport.Width * viewport.Resolution / 2;
        var halbHoehe = viewport.Height * viewport.Resolution / 2;
        var (vonWinkel, vonBreite) = SphericalMercator.ToLonLat(
            viewport.CenterX - halbBreite, viewport.CenterY - halbHoehe);
        var (bisWinkel, bisBreite) = SphericalMercator.ToLonLat(
            viewport.CenterX + halbBreite, viewport.CenterY + halbHoehe);
        // Measured before clamping so that a view wider than the world still shows up: for example
        // a span from -270 to 270 gives 540, which the caller rejects, while the clamped ends
        // would wrongly read as exactly -180 to 180.
        var spanne = bisWinkel - vonWinkel;
        vonWinkel = Math.Clamp(vonWinkel, -180, 180);
        bisWinkel = Math.Clamp(bisWinkel, -180, 180);
        // The latitude clamp keeps the limits within the range that Web Mercator maps cover.
        vonBreite = Math.Clamp(vonBreite, -85, 85);
        bisBreite = Math.Clamp(bisBreite, -85, 85);
        return (vonWinkel, bisWinkel, vonBreite, bisBreite, mitteLon, mitteLat, spanne);
    }

    /// <summary>
    /// Adds the configured layers for the current map mode and centers the map on the stored position.
    /// </summary>
    private void SetupMapLayer()
    {
        RebuildMapLayers();

        // Without a view model the map falls back to fixed default coordinates.
        var centerLat = _vm?.Map.CenterLatitude ?? 48.14;
        var (cx, cy) = SphericalMercator.FromLonLat(
            _vm?.Map.CenterLongitude ?? 11.58, centerLat);
        const double zoomLevel = 6.0;

        var navigator = MapControl.Map.Navigator;
        // Resolution index 6 is the start zoom. Resolutions must hold at least 7 entries here,
        // unlike the guarded lookup used when focusing on the user's position.
        navigator.CenterOnAndZoomTo(new Mapsui.MPoint(cx, cy), navigator.Resolutions[(int)zoomLevel]);
    }
}
