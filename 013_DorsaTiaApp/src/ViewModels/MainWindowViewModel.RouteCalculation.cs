/*
 * Calculates the route of the selected list item and handles the offline Valhalla cases around
 * that calculation. CalculateCurrentRoute checks selection, provider, Pro lock and waypoint limit
 * in turn. With the offline provider, EnsureOfflineRouteCoverageAsync then decides whether the
 * real waypoints lie in an installed region. It can activate that region, offer a download or show
 * a notice, and it returns false to stop the run. After the segments are recalculated with a
 * progress display, elevation and the map are always refreshed, and an offline error only leads to
 * a choice dialog once that cleanup is done. A download started from an offer stores the region id
 * and a retry callback in shared fields, and a StateChanged handler on the download service runs
 * the retry once the region is no longer queued and is fully installed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DorsaTia.App.Services;
using DorsaTia.App.Localization;
using DorsaTia.Core.Services;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;
using DorsaTia.Core.OfflineMaps;
using DorsaTia.Core.Routing;
using DorsaTia.Api.Valhalla;
using DorsaTia.Valhalla;
namespace DorsaTia.App.ViewModels
{
    public partial class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Maps an exception to the localized status text by its type: engine unavailable, no route
        /// for the region, and waypoint limit each get their own text. Any other exception falls
        /// back to the generic routing error, formatted with its message.
        /// </summary>
        private static string RoutingErrorStatus(Exception ex)
        {
            if (ex is ValhallaEngineUnavailableException)
            {
                return Loc.Instance["Routing_ValhallaEngineUnavailable"];
            }
            if (ex is ValhallaNoRouteException)
            {
                return Loc.Instance["Routing_ValhallaNoRouteForRegion"];
            }
            if (ex is ValhallaWaypointLimitException limit)
            {
                return WegpunktGrenzeText(limit);
            }
            return string.Format(Loc.Instance["Mvm_RoutingError"], ex.Message);
        }

        // Zeigt nach einem Offline-Routing-Fehler das Auswahlfenster.
        // Rueckgabe: 0 = Download, 1 = Routing-Einstellungen, sonst nichts tun.
        // location: Startpunkt der Route, um die Nation zu ermitteln.
        public async Task ShowOfflineRoutingNoticeAsync(Exception ex, GeoLocation location)
        {
            // Without a subscriber no dialog can be shown, so the notice is dropped and the
            // caller's status text stays as it is.
            if (ShowOfflineChoiceRequested is null)
            {
                return;
            }
            // Only the two offline-engine errors lead to the choice dialog; every other error
            // returns here without a dialog.
            if (!(ex is ValhallaEngineUnavailableException or ValhallaNoRouteException)) return;
            string status = RoutingErrorStatus(ex);
            string title = Loc.Instance["Common_Error"];
            // The dialog result is compared as an integer. Any value other than 0 or 1, for
            // example a closed dialog, leaves everything unchanged.
            int antwort = (int)await ShowOfflineChoiceRequested(status, title);
            switch (antwort)
            {
                case 0:                   // Download
                    await HandleOfflineDownloadAsync(location);
                    break;
                case 1:
                    OpenOfflineRoutingSettings();
                    break;
            }
        }

        // Ermittelt zunaechst die Nation zum Startpunkt:
        // - Region nicht installiert -> Einstellungsbereich oeffnen und Download starten;
        // - Region installiert, aber nicht aktiv -> direkt aktivieren;
        // - sonst (oder wenn die Nation nicht ermittelt werden konnte) -> Einstellungsbereich oeffnen.
        private async Task HandleOfflineDownloadAsync(GeoLocation location)
        {
            try
            {
                // A null location or a missing tile catalog skips the whole lookup and ends in the
                // plain settings call at the bottom of the method.
                if (location != null && App.Services?.GetService(typeof(ValhallaTileCatalog)) is ValhallaTileCatalog catalogKatalog)
                {
                    GeocodingResult gefunden = await _geocoding.ReverseAsync(location.Latitude, location.Longitude);
                    // The country code from reverse geocoding is mapped to a region id. An empty
                    // id means no region is known for that country, and the method falls back to
                    // the settings section.
                    string regionId = Helpers.OfflineRegionResolver.RegionIdForCountryCode(gefunden?.CountryCode);
                    if (!string.IsNullOrEmpty(regionId))
                    {
                        // The id must also exist in the routing catalog; otherwise the method
                        // falls through to the plain settings call.
                        ValhallaRegion region = catalogKatalog.Catalog.FirstOrDefault(r => r.Id == regionId);
                        if (region != null)
                        {
                            if (!catalogKatalog.IsInstalled(regionId))
                            {
                                // Passing the region id makes the settings section start the
                                // download at once.
                                OpenOfflineRoutingSettings(regionId);
                                return;
                            }
                            if (catalogKatalog.ActiveRegionId != regionId)
                            {
                                // Only the routing catalog's active region is switched here. The
                                // status text reports the activation, and the dialog is not
                                // reopened.
                                catalogKatalog.ActiveRegionId = regionId;
                                StatusText = string.Format(Loc.Instance["Routing_OfflineRegionActivated"], region.Name);
                                return;
                            }
                            OpenOfflineRoutingSettings();   // Routing ist für diese Region schon installiert: kein Download, der gar nichts täte.
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, for example in reverse geocoding, is only logged, and the user
                // still gets the settings section below.
                System.Diagnostics.Trace.WriteLine($"HandleOfflineDownloadAsync fell back: {ex.Message}");
            }
            OpenOfflineRoutingSettings();
        }

        /// <param name="autoDownloadRegionId">Region, die direkt geladen werden soll (null = kein Download).</param>
        public void OpenOfflineRoutingSettings(string autoDownloadRegionId = null)
        {
            // A new SettingsViewModel replaces the previous one on each call. It opens with the
            // offline section expanded and reflects whether the current map mode is offline.
            SettingsVm = new SettingsViewModel(_settings)
            {
                IsOfflineSectionExpanded = true,
                IsOfflineMapModeActive = CurrentModeIsOffline()
            };
            // The new view model is wired before it becomes visible, so its events reach this view
            // model.
            WireSettingsVm(SettingsVm);
            IsSettingsVisible = true;
            if (!string.IsNullOrEmpty(autoDownloadRegionId))
            {
                // If the settings view model has no OfflineMaps part, the auto download is skipped
                // silently.
                SettingsVm.OfflineMaps?.StartDownload(autoDownloadRegionId);
            }
        }
        /// <summary>
        /// Raised after a region has been activated in code, so that listeners can reload offline
        /// data for the new active region.
        /// </summary>
        public event Action OfflineRegionActivationChanged;

        // Offline-Deckungspruefung (OfflineRouteCoverage) ueber alle Wegpunkte der
        // Route: liegt sie komplett in einer installierten Region, die nicht aktiv ist,
        // wird diese aktiviert, und die Berechnung laeuft wie sonst.
        // Fehlt die Region, wird ein Download angeboten; sonst erscheint ein Hinweis.
        private async Task<bool> EnsureOfflineRouteCoverageAsync(
                IReadOnlyList<(double Lo, double La)> points, Func<Task> retry)
        {
            // Returns true when the calculation may go ahead, and false when it must stop because
            // a download was offered or started or a notice was shown.
            var routing = App.Services?.GetService(typeof(ValhallaTileCatalog)) as ValhallaTileCatalog;

            var display = App.Services?.GetService(typeof(DisplayMapCatalog)) as DisplayMapCatalog;
            var bounds = Maps.OfflineBoundsAsset.Load();
            // If a catalog service is missing, no bounds asset data exists or there are no points,
            // no check is possible, and the calculation simply proceeds.
            if (routing is null || display is null || bounds.Count == 0 || points.Count == 0)
            {
                return true;
            }

            // Abseits des UI-Threads pruefen (durchsucht die Tar-Archive).
            var result = await Task.Run(() =>
                Maps.OfflineRouteCoverage.Check(
                    bounds, points, routing.ActiveRegionId,
                    regionId => Maps.OfflineRouteCoverage.IsFullyInstalled(regionId, routing, display),
                    regionId => !routing.IsInstalled(regionId)
                                || Maps.ValhallaTileCoverage.CoversAll(routing.TarPath(regionId), points)));

            // Check received two callbacks. One says whether a region is fully installed in both
            // catalogs. The other accepts a region if it is not installed for routing or if its
            // routing tar archive covers all points.
            var strs = Loc.Instance;
            // The HERE fallback applies only to NotCoverable results (Check also reports an empty
            // corridor so), and only when the offline provider allows the fallback. In that case
            // the calculation goes ahead.
            if (result.Status is Maps.RouteCoverage.NotCoverable
                && HereFallbackMoeglich())
            {
                StatusText = strs["Routing_HereFallbackUsed"];
                return true;
            }

            // The fallback case above has already returned. Any status not listed here, including
            // NotCoverable without a fallback, ends in the default notice.
            switch (result.Status)
            {
                // The active region already covers the route, so nothing needs to change.
                case Maps.RouteCoverage.CoveredByActive:
                    return true;
                case Maps.RouteCoverage.CoveredByInstalled:
                    // An installed but inactive region that covers the route is activated in both
                    // catalogs. The status names it, the event tells listeners, and the
                    // calculation continues.
                    ActivateOfflineRegionBoth(result.RegionId);
                    StatusText = string.Format(strs["Routing_OfflineRegionAutoActivated"], ResolveOfflineRegionName(result.RegionId));
                    OfflineRegionActivationChanged?.Invoke();
                    return true;
                case Maps.RouteCoverage.DownloadRequired:
                {
                    // Begonnener, nicht fertiger Download vorhanden: das Angebot
                    // verweist auf "Fortsetzen" statt auf einen Neu-Download.
                    OfflineDownloadService downloads =
                        App.Services?.GetService(typeof(OfflineDownloadService)) as OfflineDownloadService;
                    // Looks for a region with partial download data. Its partial size is the sum
                    // of the routing and display parts, and a region counts as installed by its
                    // routing catalog.
                    var resumable = Maps.OfflineRouteCoverage.FindResumable(
                        bounds, points, regionId => routing.IsInstalled(regionId),
                        regionId => routing.PartialSizeBytes(regionId)
                                    + display.PartialSizeBytes(regionId));
                    if (resumable is not null)
                    {
                        // When the resumable region is already queued or downloading, no resume
                        // offer is made, and the code falls through to the general offer for
                        // result.RegionId.
                        if (downloads?.IsQueuedOrActive(resumable) != true)
                        {
                            // offen is the data already on disk: the partial routing and display
                            // bytes plus the installed display size. fertig is the catalog
                            // estimate for both parts, with an unknown entry counting as 0. For
                            // example, 120 MB + 30 MB + 0 gives 150 MB, while 400 MB + 200 MB
                            // gives 600 MB, so the formatted 600 MB is shown. When fertig is not
                            // larger than offen, "?" is shown instead.
                            long  offen = routing.PartialSizeBytes(resumable)
                                        + display.PartialSizeBytes(resumable) + display.InstalledSizeBytes(resumable);
                            long fertig = (routing.Catalog.FirstOrDefault(r => r.Id == resumable)?.ApproxSizeBytes ?? 0)
                                        + (display.Catalog.FirstOrDefault(r => r.Id == resumable)?.ApproxSizeBytes ?? 0);
                            bool bestaetigt = ShowOfflineDownloadOfferRequested != null
                                && await ShowOfflineDownloadOfferRequested(
                                    string.Format(strs["Routing_OfflineResumePartial"],
                                                  ResolveOfflineRegionName(resumable),
                                                  OfflineMapsViewModel.FormatSize(offen),
                                                  fertig > offen ? OfflineMapsViewModel.FormatSize(fertig) : "?"),
                                    strs["Msg_ConfirmTitle"]);
                            if (bestaetigt)
                            {
                                StartOfflineDownloadWithRecalc(resumable, retry);
                            }
                            // False is returned whether or not the offer was accepted. After a
                            // confirmed download, the stored retry runs the calculation again.
                            return false;   // Berechnung wird durch den Auto-Recalc erneut aufgerufen
                        }
                    }

                    // The general offer is for the region that Check named as missing.
                    string name = ResolveOfflineRegionName(result.RegionId);
                    bool confirmed = ShowOfflineDownloadOfferRequested != null
                                     && await ShowOfflineDownloadOfferRequested(
                                         string.Format(strs["Routing_OfflineMapNotDownloaded"], name),
                                         strs["Msg_ConfirmTitle"]);
                    if (confirmed)
                    {
                        StartOfflineDownloadWithRecalc(result.RegionId, retry);
                    }
                    // As with the resume offer, this call stops. A confirmed download triggers the
                    // recalculation later through the stored retry.
                    return false;
                }
                default:
                {
                    // The notice is built from the base text, with optional detail about which
                    // points lie outside the region.
                    string hinweis = strs["Routing_OfflineRouteNotCoverable"];
                    var gap = Maps.OfflineRouteCoverage.DescribeGap(bounds, points, routing.ActiveRegionId);
                    if (gap is not null && gap.OutsidePointNumbers.Count > 0)
                    {
                        // At most eight point numbers are listed. With 11 outside points, the
                        // first eight are joined and ", … (+3)" is appended.
                        string nummern = string.Join(", ", gap.OutsidePointNumbers.Take(8));
                        if (gap.OutsidePointNumbers.Count > 8)
                        {
                            nummern += $", … (+{gap.OutsidePointNumbers.Count - 8})";
                        }
                        hinweis += "\n\n" + string.Format(strs["Routing_OfflineRouteNotCoverableDetail"],
                                                         ResolveOfflineRegionName(gap.RegionId), nummern);
                    }
                    StatusText = hinweis;
                    // The text is always placed in StatusText; the dialog appears only when a
                    // handler is subscribed.
                    if (ShowOfflineInfoRequested != null)
                    {
                        await ShowOfflineInfoRequested(hinweis, strs["Common_Error"]);
                    }
                    return false;
                }
            }
        }

        // Kann der Offline-Provider bei fehlender Abdeckung auf HERE ausweichen?
        private bool HereFallbackMoeglich()
        {
            try
            {
                // Looks for the first offline Valhalla provider among all providers, not only the
                // selected one. Any exception in this lookup counts as no fallback.
                ValhallaOfflineRoutingProvider offline = Routing.Providers.OfType<ValhallaOfflineRoutingProvider>().FirstOrDefault();
                return offline?.HereFallbackMoeglich ?? false;
            }
            catch
            {
                return false;
            }
        }

        // Haengt den Status-Hinweis an, wenn bei der letzten Berechnung der
        // HERE-Fallback (statt Valhalla) einsprang. Sonst unveraendert.
        internal static string MitHereFallbackHinweis(IRoutingProvider provider, string status)
        {
            // The note is appended only for the offline Valhalla provider and only when its last
            // calculation used the fallback. Every other provider gets the status unchanged.
            if (provider is not ValhallaOfflineRoutingProvider offline || !offline.LastCalculationUsedFallback)
            {
                return status;
            }
            return status + " – " + Loc.Instance["Routing_HereFallbackUsed"];
        }

        /// <summary>
        /// Entry point for activating a region from outside. It switches both catalogs and notifies
        /// listeners, just as the automatic activation during routing does.
        /// </summary>
        internal void AktiviereOfflineRegionFuerKarte(string regionId)
        {
            ActivateOfflineRegionBoth(regionId);
            OfflineRegionActivationChanged?.Invoke();
        }
        // Aktiviert dieselbe Region in Routing- UND Kartenkatalog, soweit dort
        // installiert.
        private void ActivateOfflineRegionBoth(string regionId)
        {
            var routing = App.Services?.GetService(typeof(ValhallaTileCatalog)) as ValhallaTileCatalog;
            var display = App.Services?.GetService(typeof(DisplayMapCatalog)) as DisplayMapCatalog;
            // Each catalog is switched only where the region is installed there, so a region
            // present in just one catalog changes only that one. A missing service is skipped.
            if (routing?.IsInstalled(regionId) == true) routing.ActiveRegionId = regionId;
            if (display?.IsInstalled(regionId) == true) display.ActiveRegionId = regionId;
        }
        private string ResolveOfflineRegionName(string regionId)
        {
            var routing = App.Services?.GetService(typeof(ValhallaTileCatalog)) as ValhallaTileCatalog;
            var display = App.Services?.GetService(typeof(DisplayMapCatalog)) as DisplayMapCatalog;
            var routeInfo = routing?.Catalog.FirstOrDefault(r => r.Id == regionId);
            var displayInfo = display?.Catalog.FirstOrDefault(r => r.Id == regionId);
            // Localized names and the plain name are taken from the routing catalog first and from
            // the display catalog second. Without any plain name, the name is derived from the
            // region id itself.
            var names = routeInfo?.Names ?? displayInfo?.Names;
            var fallback = routeInfo?.Name ?? displayInfo?.Name;
            return string.IsNullOrEmpty(fallback)
                ? Helpers.OfflineRegionName.ForLocalId(regionId)
                : Helpers.OfflineRegionName.Resolve(names, fallback);
        }
        // Startet einen Offline-Download der Region und merkt sich die
        // Neuberechnung, die nach erfolgreichem Abschluss ausgeloest wird.
        private void StartOfflineDownloadWithRecalc(string regionId, Func<Task> retry)
        {
            // Without a download service, the settings section opens with an auto download
            // instead, and no recalculation is stored.
            var downloads = App.Services?.GetService(typeof(OfflineDownloadService)) as OfflineDownloadService;
            if (downloads is null)
            {
                OpenOfflineRoutingSettings(regionId);
                return;
            }
            // Only one pending recalculation exists. A new call overwrites the region and retry of
            // any earlier one.
            _pendingOfflineRecalcRegionId = regionId;
            _pendingOfflineRecalcAction = retry;
            // The flag ensures the handler is added only once. It stays subscribed afterwards and
            // does nothing while no region is pending.
            if (!_offlineRecalcSubscribed)
            {
                downloads.StateChanged += OnOfflineDownloadStateForRecalc;
                _offlineRecalcSubscribed = true;
            }
            // If the service refuses the job, the pending state is cleared so that no stale retry
            // runs, and the settings section opens for the region.
            if (!downloads.Enqueue(regionId, OfflineDownloadScope.MissingOnly))
            {
                _pendingOfflineRecalcRegionId = null;
                _pendingOfflineRecalcAction = null;
                OpenOfflineRoutingSettings(regionId);
                return;
            }
            StatusText = Loc.Instance["Routing_OfflineAutoRecalcPending"];
        }

        private void OnOfflineDownloadStateForRecalc()
        {
            // The handler runs on every state change of the download service. Without a pending
            // region it returns at once.
            string regionId = _pendingOfflineRecalcRegionId;
            if (regionId is null)
            {
                return;
            }
            if (App.Services?.GetService(typeof(OfflineDownloadService)) is not OfflineDownloadService downloads)
            {
                return;
            }
            // The handler waits while the service is busy at all or the region is still queued, so
            // the retry only runs after the queue has settled.
            if (downloads.IsBusy || downloads.IsQueuedOrActive(regionId))
            {
                return;   // Download noch im Gange (eigene Position in der Warteschlange).
            }
            // The pending fields are cleared before posting, so a later state change cannot start
            // the same retry a second time.
            _pendingOfflineRecalcRegionId = null;
            Func<Task> recalcAction = _pendingOfflineRecalcAction;
            _pendingOfflineRecalcAction = null;
            // The rest runs through the UI thread dispatcher, because it sets bound properties and
            // restarts the calculation.
            Dispatcher.UIThread.Post(async () =>
            {
                try
                {
                    var routing = App.Services?.GetService(typeof(ValhallaTileCatalog)) as ValhallaTileCatalog;
                    var display = App.Services?.GetService(typeof(DisplayMapCatalog)) as DisplayMapCatalog;
                    // A download that ended without a complete installation, for example after a
                    // failure or cancellation, only sets a cancel status, and the retry is
                    // dropped.
                    if (!Maps.OfflineRouteCoverage.IsFullyInstalled(regionId, routing, display))
                    {
                        StatusText = Loc.Instance["Routing_OfflineAutoRecalcCanceled"];
                        return;
                    }
                    ActivateOfflineRegionBoth(regionId);
                    OfflineRegionActivationChanged?.Invoke();
                    if (recalcAction != null)
                    {
                        // The retry from CalculateCurrentRoute reselects the route and runs all of
                        // its checks again.
                        await recalcAction();
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine($"Auto-Recalc nach Offline-Download fehlgeschlagen: {ex}");
                }
            });
        }

        /// <summary>
        /// The generated command runs the whole route calculation. Each early return below leaves a
        /// status text explaining why nothing was computed.
        /// </summary>
        [RelayCommand]
        private async Task CalculateCurrentRoute()
        {
            // The checks run in a fixed order: selected route, provider, Pro lock, at least two
            // real waypoints, waypoint limit, and then offline coverage.
            RouteItemViewModel item = RoutesList.SelectedItem;
            if (item?.SourceRoute is null)
            {
                StatusText = Loc.Instance["Mvm_NoRouteSelected"];
                return;
            }
            IRoutingProvider provider = Routing.SelectedProvider;
            if (provider is null)
            {
                StatusText = Loc.Instance["Mvm_NoProviderConfigured"];
                return;
            }
            // Pro-Sperre pruefen
            if (ProSperreGreift(provider)) return;
            // At least two real waypoints are needed to form one segment.
            if (item.RealWaypointFullIndices.Count < 2)
            {
                StatusText = Loc.Instance["Mvm_RouteTooFewPoints"];
                return;
            }
            // Wegpunkt-Grenze des Providers pruefen.
            if (WegpunktGrenzeGreift(provider, item.SourceRoute.RoutePoints,
                    item.RealWaypointFullIndices, k => OptionenFuerAbschnitt(k)))
            {
                return;
            }
            // Offline-Routing: liegt die gesamte Route in einer installierten Region?
            // Sonst Download anbieten oder einen Hinweis zeigen.
            if (provider is ValhallaOfflineRoutingProvider)
            {
                // Coverage is checked only at the real waypoints, turned into (longitude,
                // latitude) pairs.
                var coveragePoints = item.RealWaypointFullIndices
                    .Select(i => item.SourceRoute.RoutePoints[i])
                    .Select(p => (Lo: p.Longitude, La: p.Latitude))
                    .ToList();
                // The retry captures this item. If the item has left the list it does nothing;
                // otherwise it reselects the item and reruns this method.
                RouteItemViewModel pruefItem = item;
                if (!await EnsureOfflineRouteCoverageAsync(coveragePoints,
                        () =>
                        {
                            if (!RoutesList.Items.Contains(pruefItem))
                            {
                                return Task.CompletedTask;
                            }
                            RoutesList.SelectedItem = pruefItem;
                            return CalculateCurrentRoute();
                        }))
                {
                    return;
                }
            }
            // The count is read again after clearing the calculated points. Below two, the
            // warnings are cleared, the map is redrawn, and the method stops.
            ClearAllCalcPointsCore(item);

            // Anzahl echter Wegpunkte; unter 2 bleibt nichts zu berechnen.
            int realCount = item.RealWaypointFullIndices.Count;
            if (realCount < 2)
            {
                item.SourceRoute.Warnings.Clear();
                UpdateMapRoutesRequested?.Invoke();
                StatusText = Loc.Instance["Mvm_RouteTooFewPoints"];
                return;
            }

            // Fortschrittsanzeige
            ProgressInfoManager progress = ProgressInfoManager.Current;
            // The progress range counts segments, so 5 real waypoints give a range of 0 to 4.
            string progressToken = progress.Open(
                string.Format(Loc.Instance["Mvm_RecalcWholeRoute"], realCount - 1),
                0, realCount - 1, 0, $"{nameof(CalculateCurrentRoute)}");

            // The calculating flag is set here and reset in the finally block, whatever the
            // outcome.
            IsRouteCalculating = true;
            item.SourceRoute.Warnings.Clear();
            UpdateMapRoutesRequested?.Invoke();
            Exception offlineNotice = null;
            try
            {
                try
                {
                    // Each segment uses the options of its starting waypoint. Indices [0, 7, 15]
                    // give two option sets, one taken from point 0 and one from point 7.
                    List<int> abschnitteIdx = item.RealWaypointFullIndices.ToList();
                    List<RoutingOptions> optionen = abschnitteIdx
                        .Take(realCount - 1)
                        .Select(i => OptionenFuerAbschnitt(item.SourceRoute.RoutePoints[i]))
                        .ToList();
                    int index = await RecalcSegmentsAsync(
                        item.SourceRoute.RoutePoints, item, abschnitteIdx,
                        provider, optionen,
                        (fertig, alle) => progress.Report(string.Format(
                            Loc.Instance["Mvm_SegmentProgress"], fertig, alle, provider.DisplayName), fertig, alle, progressToken));
                    // The index returned by RecalcSegmentsAsync is clamped to at least zero and
                    // shown as defektAnzahl in the status.
                    int defektAnzahl = Math.Max(0, index);

                    StatusText = MitHereFallbackHinweis(provider, string.Format(Loc.Instance["Mvm_WholeRouteRecalculated"], provider.DisplayName, defektAnzahl));
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine($"CalculateCurrentRoute failed: {ex}");
                    // The status text is set right away. The exception is kept in offlineNotice so
                    // that a dialog can follow after the cleanup below.
                    StatusText = RoutingFehlerMelden(ex, true);
                    offlineNotice = ex;   // Hinweisfenster erst NACH der Aufraeumphase unten
                    // Der Fehler steht bereits im StatusText.
                }
            }
            finally
            {
                // Zuerst den Fortschritt schliessen, dann die Hoehenberechnung.
                await progress.CloseAsync(progressToken);
                // The elevation refresh and item rebuild run even after a failed calculation, so
                // the display matches whatever points were written.
                await RefreshRouteElevationAsync(item);
                IsRouteCalculating = false;
                UpdateMapRoutesRequested?.Invoke();
            }
            // Erst NACH der Aufraeumphase: HandleOfflineDownloadAsync oeffnet ggf.
            // den Einstellungsbereich.
            if (offlineNotice != null)
            {
                // The notice location is the first real waypoint. If none exists it stays null,
                // and HandleOfflineDownloadAsync then opens the plain settings section.
                GeoLocation noticeLocation = null;
                if (item.SourceRoute is { } routeObj && item.RealWaypointFullIndices.Count > 0)
                {
                    var firstPoint = routeObj.RoutePoints[item.RealWaypointFullIndices[0]];
                    noticeLocation = new GeoLocation(firstPoint.Latitude, firstPoint.Longitude);
                }
                await ShowOfflineRoutingNoticeAsync(offlineNotice, noticeLocation);
            }
        }

        /// <summary>Ergaenzt fehlende Höhenwerte und baut das Element neu auf.</summary>
        private async Task RefreshRouteElevationAsync(RouteItemViewModel item)
        {
            if (item.SourceRoute is not null)
            {
                // Elevation is filled only when there are points, some lack elevation, offline
                // mode is off, and the AutoCalculateElevation setting is true, which is the
                // default.
                List<GpxPoint> punkte = item.SourceRoute.RoutePoints.Cast<GpxPoint>().ToList();
                if (punkte.Count > 0 && NeedsElevation(punkte)
                    && !AzureMapsRoadNameResolver.IsOfflineModeActive
                    && _settings.Get<bool>("AutoCalculateElevation", true))
                {
                    try
                    {
                        // Any failure is swallowed, and the route keeps the elevation values it
                        // already had.
                        await Elevation.FillElevationAsync(punkte);
                    }
                    catch
                    {
                        // keine Höhenwerte – das Profil zeigt dann einfach flach
                    }
                }
            }
            // The item is rebuilt in every case. The profile is refreshed only when the item is
            // the one currently shown.
            item.RebuildFromSource();
            if (ReferenceEquals(CurrentItem, item))
            {
                ElevationProfile.SetData(item.Points);
                // The slider maximum is the last point index, or 0 for an empty route.
                MaxProfileIndex = Math.Max(0, item.Points.Count - 1);
                OnPropertyChanged(nameof(ProfilePositionText));
            }
            // The totals are recomputed after every refresh, including when the refreshed item is
            // not the one shown.
            RefreshTotalStats();
        }
        // fordert die Kartenansicht auf, die aktuellen Routen neu zu zeichnen.
        public event Action UpdateMapRoutesRequested;

        /// <summary>
        /// Recalculates only the one segment that starts at the given user waypoint, as a range of
        /// length 1.
        /// </summary>
        public async Task RecalculateSingleSegmentAsync(int userWaypointIndex) =>
            await RecalculateSegmentRangeAsync(userWaypointIndex, 1);

    }
}
