namespace DorsaTia.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using DorsaTia.Managers;
    using DorsaTia.Offline;
    using DorsaTia.Routing;
    using DorsaTia.ViewModels;
    using DorsaTia.Valhalla;
    using Resources = Properties.Resources;

    /// <summary>
    /// Snaps GPX route points onto the road network of an offline Valhalla tile package,
    /// in-process through the shared native engine.
    ///
    /// A point the engine does not assign to a road is left where it was. Points outside the
    /// package's measured coverage are skipped and keep <c>IsSnappedToRoad == null</c>.
    ///
    /// A self-test runs before the first real point, once per session when it succeeds. After
    /// two failed self-tests the helper disables itself for the rest of the session.
    /// </summary>
    public static class SnapToRoadHelperValhalla
    {
        /// <summary>
        /// Failed self-tests that disable the helper for the session.
        /// </summary>
        private const int SelfTestFailuresBeforeDisable = 2;

        /// <summary>
        /// Guards selfTestDone, offlineSnapDisabled and selfTestFailures. It is never held across
        /// an await; the self-test reads and writes these only in short locked blocks.
        /// </summary>
        private static readonly object selfTestGate = new object();
        private static bool selfTestDone;
        private static bool offlineSnapDisabled;
        private static int selfTestFailures;

        /// <summary>
        /// Gets a value indicating whether offline route-point snapping can run: the engine
        /// supports tracing and a tile package is installed.
        /// </summary>
        public static bool IsAvailable
        {
            get
            {
                try
                {
                    // Any exception from the engine or the package lookup counts as unavailable
                    // instead of reaching the caller.
                    return RoutingProviderValhalla.SharedEngine.IsTraceSupported
                        && !string.IsNullOrEmpty(RoutingProviderValhalla.FindTilePackage());
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"SnapToRoadHelperValhalla.IsAvailable failed: {ex}", "Warning");
                    return false;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this session's helper disabled itself after its
        /// self-test failed repeatedly.
        /// </summary>
        public static bool IsDisabledForSession
        {
            get
            {
                lock (selfTestGate)
                {
                    return offlineSnapDisabled;
                }
            }
        }

        /// <summary>
        /// Snaps all route points of the given list against the offline road network
        /// (in-process through the native engine registered by RoutingProviderValhalla).
        /// </summary>
        /// <param name="routePoints">List of route point view models.</param>
        /// <param name="routingProfile">The currently selected routing profile (used for travel mode).</param>
        public static async System.Threading.Tasks.Task SnapPointsToRoadsValhalla(
            List<EditGpxRoutePointViewModel> routePoints,
            RoutingProfileViewModel routingProfile)
        {
            if (routePoints == null || routePoints.Count == 0) return;

            try
            {
                // Checked before any engine or package work, so a disabled session costs nothing
                // beyond the warning on the first point.
                if (IsDisabledForSession)
                {
                    Trace.WriteLine(
                        "SnapToRoadHelperValhalla: fuer diese Sitzung stillgelegt (Selbsttest) - Wegpunkte bleiben unveraendert.",
                        "Info");
                    AddDisabledWarning(routePoints);
                    return;
                }

                NativeValhallaEngine engine = RoutingProviderValhalla.SharedEngine;
                if (!engine.IsTraceSupported)
                {
                    Trace.WriteLine(
                        "SnapToRoadHelperValhalla: Die eingebundene Bibliothek kann keinen " +
                        "Kartenabgleich (vt_trace_attributes fehlt) - Wegpunkte bleiben unveraendert.",
                        "Info");
                    return;
                }

                // ChoosePackage receives exactly this filtered list, so the indices in
                // UncoveredWayPoints refer to positions in pairs, not in routePoints. The loops
                // below must index pairs for that reason.
                var pairs = routePoints.Where(p => p != null && p.RoutePoint != null).ToList();
                RoutingProviderValhalla.OfflinePackageChoice choice = RoutingProviderValhalla.ChoosePackage(
                    pairs.Select(p => p.RoutePoint).ToList());
                string tilePackage = choice?.TilePackagePath;
                if (string.IsNullOrEmpty(tilePackage))
                {
                    Trace.WriteLine(
                        "SnapToRoadHelperValhalla: kein Kachelpaket installiert - Wegpunkte bleiben unveraendert.",
                        "Info");
                    return;
                }
                // Without a measured coverage the uncovered indices cannot be trusted, so no point
                // is sent at all.
                if (!choice.CoverageIsMeasured)
                {
                    Trace.WriteLine(
                        "SnapToRoadHelperValhalla: Kachelbestand von '"
                        + OfflineRoutingCoverage.RegionIdFromTilePackage(tilePackage)
                        + "' nicht lesbar - Wegpunkte bleiben unveraendert.",
                        "Warning");
                    return;
                }
                // A null list means every point is covered. For example, 5 pairs with uncovered
                // {1, 3} give inCoverage = 2.
                var uncovered = new HashSet<int>(choice.UncoveredWayPoints ?? new List<int>());
                int inCoverage = 0;
                for (int i = 0; i < pairs.Count; i++)
                {
                    if (!uncovered.Contains(i)) inCoverage++;
                }
                if (inCoverage == 0)
                {
                    // No point lies inside the package's measured coverage: nothing to snap.
                    Trace.WriteLine(
                        "SnapToRoadHelperValhalla: kein einziger Wegpunkt liegt im Bestand von '"
                        + OfflineRoutingCoverage.RegionIdFromTilePackage(tilePackage)
                        + "' - Wegpunkte bleiben unveraendert (IsSnappedToRoad bleibt null).",
                        "Info");
                    return;
                }

                string configJson = ValhallaTileService.BuildConfigJson(tilePackage);
                ValhallaTravelMode travelMode =
                    RoutingProviderValhalla.BuildOptions(routingProfile).TravelMode;

                // The self-test runs only after the cheap checks have passed, so a run with
                // nothing to snap never counts a failure. It uses the same configJson and
                // travelMode as the real points.
                if (!await RunSelfTestIfNeededAsync(engine, configJson, tilePackage, travelMode)
                        .ConfigureAwait(true))
                {
                    // A single failure only skips this run. The warning is added only once the
                    // failure count has reached the limit and the session is disabled.
                    if (IsDisabledForSession)
                    {
                        AddDisabledWarning(routePoints);
                    }
                    return;
                }

                int moved = 0;
                int noRoad = 0;
                int skipped = 0;
                int undetermined = 0;
                for (int i = 0; i < pairs.Count; i++)
                {
                    EditGpxRoutePointViewModel routePoint = pairs[i];
                    // On cancellation the loop returns without the summary trace. Points already
                    // moved keep their new positions.
                    if (ProgressInfoManager.Current.IsCancellationRequested) return;
                    if (uncovered.Contains(i))
                    {
                        // Outside the package's measured coverage: not sent to the engine,
                        // the point keeps null.
                        skipped++;
                        continue;
                    }

                    string request =
                        ValhallaSnap.BuildSnapRequestJson(
                            routePoint.Latitude, routePoint.Longitude, travelMode);
                    ValhallaTraceOutcome outcome =
                        await engine.TraceAttributesWithResetAsync(configJson, request)
                            .ConfigureAwait(true);
                    // An engine failure ends the loop, not just this point, because later calls
                    // would hit the same library. Remaining points keep IsSnappedToRoad == null.
                    if (outcome.Status == ValhallaTraceStatus.EngineFailure)
                    {
                        // The library itself cannot answer - stop for this run.
                        Trace.WriteLine(
                            "SnapToRoadHelperValhalla: Bibliothek waehrend des Abgleichs nicht benutzbar ("
                            + outcome.Detail + ") - Abbruch, restliche Wegpunkte bleiben unveraendert.",
                            "Warning");
                        break;
                    }
                    // Any other non-answered status affects only this point, which stays null and
                    // is counted as undetermined.
                    if (outcome.Status != ValhallaTraceStatus.Answered)
                    {
                        undetermined++;
                        continue;
                    }

                    ValhallaSnapResult parsed = ValhallaSnap.ParseSnapResponse(outcome.Json);
                    // False means the engine decided there is no road. Null means no decision was
                    // reached; the two must stay distinct.
                    if (parsed.Verdict == ValhallaSnapVerdict.NotSnappedToRoad)
                    {
                        // Not on the network: the point stays exactly where drawn.
                        routePoint.IsSnappedToRoad = false;
                        noRoad++;
                        continue;
                    }
                    if (parsed.Verdict != ValhallaSnapVerdict.Snapped)
                    {
                        undetermined++;
                        continue;
                    }

                    // Coordinates change only on a Snapped verdict. AlignPushpin follows so the
                    // map pin matches the new Latitude and Longitude.
                    routePoint.IsSnappedToRoad = true;
                    routePoint.Latitude = parsed.Lat;
                    routePoint.Longitude = parsed.Lon;
                    routePoint.AlignPushpin();
                    moved++;
                }

                Trace.WriteLine(
                    $"SnapToRoadHelperValhalla: {moved} abgeglichen, {noRoad} ohne Strasse, " +
                    $"{skipped} ausserhalb des Bestands uebersprungen, {undetermined} unbeurteilbar " +
                    $"(Paket '{OfflineRoutingCoverage.RegionIdFromTilePackage(tilePackage)}'). " +
                    "Uebersprungene und unbeurteilbare Wegpunkte behalten IsSnappedToRoad = null.",
                    "Info");
            }
            catch (Exception ex)
            {
                // Every failure ends here, so callers never see an exception. Points changed
                // before the failure keep their changes.
                Trace.WriteLine($"SnapToRoadHelperValhalla.SnapPointsToRoadsValhalla failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Tests, until it has once succeeded, that the engine can answer: one probe point from
        /// the tile index is sent through the library with the same package, profile and call
        /// shape as every real point.
        /// Only an exception or an engine failure counts as a failed test. A test that could not
        /// run (no index, no probe point) counts as passed and is retried with the next run.
        /// </summary>
        /// <returns>True when this run may proceed.</returns>
        private static async System.Threading.Tasks.Task<bool> RunSelfTestIfNeededAsync(
            IValhallaEngine engine,
            string configJson,
            string tilePackage,
            ValhallaTravelMode travelMode)
        {
            lock (selfTestGate)
            {
                // Once the test has passed or the session is disabled, the result is reused
                // without touching the engine.
                if (selfTestDone)
                {
                    return !offlineSnapDisabled;
                }
            }

            ValhallaTileIndex index = ValhallaTileIndex.Get(tilePackage);
            // Returning true without setting selfTestDone lets this run proceed and retries the
            // test next run; it does not count as a failure.
            if (index == null || !index.TryGetProbePoint(out double lat, out double lon))
            {
                // No usable probe point for this run: inconclusive, retried with the next run.
                Trace.WriteLine(
                    "SnapToRoadHelperValhalla: kein Pruefpunkt im Kachelbestand - Selbsttest verschoben.",
                    "Warning");
                return true;
            }

            Stopwatch stopWatch = Stopwatch.StartNew();
            ValhallaTraceOutcome outcome;
            try
            {
                string request = ValhallaSnap.BuildSnapRequestJson(lat, lon, travelMode);
                outcome = await engine.TraceAttributesWithResetAsync(
                        configJson,
                        request)
                    .ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                // An exception during the probe counts toward the disable limit just like an
                // engine failure.
                return RegisterSelfTestFailure(ex.GetType().Name + ": " + ex.Message);
            }

            stopWatch.Stop();
            // Only EngineFailure fails the test. Any other status, including no road at the probe
            // point, proves the library answered.
            if (outcome.Status == ValhallaTraceStatus.EngineFailure)
            {
                return RegisterSelfTestFailure(outcome.Detail);
            }

            lock (selfTestGate)
            {
                selfTestDone = true;
                // A pass resets the counter, so only failures before the first success count
                // toward the limit.
                selfTestFailures = 0;
            }

            Trace.WriteLine(
                $"SnapToRoadHelperValhalla: Selbsttest bestanden ({outcome.Status}, " +
                $"{stopWatch.ElapsedMilliseconds} ms, Pruefpunkt {lat:0.00000}/{lon:0.00000} " +
                $"aus '{OfflineRoutingCoverage.RegionIdFromTilePackage(tilePackage)}').",
                "Info");
            return true;
        }

        private static bool RegisterSelfTestFailure(string detail)
        {
            int failures;
            bool disable;
            lock (selfTestGate)
            {
                // Counter, check and flags change under one lock so the count and the disabled
                // state always agree. With a limit of 2, the second failure sets both flags.
                failures = ++selfTestFailures;
                disable = failures >= SelfTestFailuresBeforeDisable;
                if (disable)
                {
                    // Setting selfTestDone together with disabled makes later runs return false
                    // from the cached check without probing again.
                    selfTestDone = true;
                    offlineSnapDisabled = true;
                }
            }

            if (disable)
            {
                Trace.WriteLine(
                    $"SnapToRoadHelperValhalla: SELBSTTEST ZUM {failures}. MAL GESCHEITERT ({detail}) - " +
                    "der Offline-Kartenabgleich bleibt fuer diese Sitzung aus.",
                    "Error");
            }
            else
            {
                Trace.WriteLine(
                    $"SnapToRoadHelperValhalla: Selbsttest gescheitert ({detail}) - dieser Lauf faellt aus, " +
                    "die Sitzung wird NICHT stillgelegt. Typischer Grund: eine tiles.tar, die gerade " +
                    "heruntergeladen wird. Beim naechsten Lauf wird erneut geprueft.",
                    "Warning");
            }

            return false;
        }

        private static void AddDisabledWarning(List<EditGpxRoutePointViewModel> routePoints)
        {
            try
            {
                // The warning goes on the first non-null point only, so a disabled run adds one
                // warning and not one per point.
                EditGpxRoutePointViewModel viewModel = routePoints?.FirstOrDefault(p => p != null);
                viewModel?.AddWarning(Resources.Routing_OfflineSnapDisabled, Resources.Routing_OfflineSnapDisabledHint);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"SnapToRoadHelperValhalla.AddDisabledWarning failed: {ex}", "Warning");
            }
        }
    }
}
