using System.Globalization;
using System.Runtime.CompilerServices;
using CalleLin.Core.Maps;
using CalleLin.Core.Models;
using CalleLin.Core.OfflineMaps;
using CalleLin.Core.Routing;
using CalleLin.Core.Routing.Allanex;
using DorsaTia.Valhalla;

namespace CalleLin.Api.Valhalla;

/// <summary>
/// CalleLin routing provider backed by the native libvalhalla engine loaded over
/// FFI via <see cref="ValhallaRoutingService"/> + <see cref="ValhallaTileService"/>.
/// The tile service provides valhalla.json + admins.sqlite for the active region,
/// the native service computes the route.
///
/// Resolves locale-aware maneuvers via the UI culture and applies the CalleLin
/// RoutingOptions → ValhallaRouteOptions mapping.
/// </summary>
public class ValhallaOfflineRoutingProvider : IRoutingProvider
{
    private readonly ValhallaRoutingService _service;
    private readonly ValhallaTileService _tiles;
    private readonly Func<string>? _activeRegionProvider;
    private readonly Func<string?>? _curvyDataPathProvider;
    private readonly Func<CurvyTierSelection>? _curvyTierProvider;
    private readonly string _displayName;

    public string Name => "ValhallaOffline";
    public string DisplayName => _displayName;

    /// <summary>
    /// Keeps the tile service pointed at the user-selected active region before
    /// the native engine reads valhalla.json / admins.sqlite.
    /// </summary>
    private void SyncActiveRegion()
    {
        if (_tiles is null || _activeRegionProvider is null) return;
        _tiles.ActiveRegionId = _activeRegionProvider();
    }

    public bool IsAvailable
    {
        get
        {
            // The getter has the side effect of resyncing the region, so reading availability
            // always checks against the current selection.
            SyncActiveRegion();
            return _service.IsAvailable;
        }
    }

    /// <summary>
    /// Wires the provider for native libvalhalla route computation.
    ///
    /// <paramref name="tilesPath"/> is the directory of valhalla.json + admins.sqlite +
    /// graph tiles + elevation tiles; <paramref name="displayName"/> labels the descriptor
    /// in the UI (falls back to "Valhalla").
    /// </summary>
    public ValhallaOfflineRoutingProvider(
        string tilesPath,
        string displayName = "Valhalla",
        Func<string>? activeRegionProvider = null,
        Func<string?>? curvyDataPathProvider = null,
        Func<CurvyTierSelection>? curvyTierProvider = null)
    {
        _displayName = displayName;
        _activeRegionProvider = activeRegionProvider;
        _curvyDataPathProvider = curvyDataPathProvider;
        _curvyTierProvider = curvyTierProvider;
        var engine = new NativeValhallaEngine();
        _tiles = new ValhallaTileService(tilesPath);
        _service = new ValhallaRoutingService(engine, _tiles);
    }

    public async Task<RouteResult> CalculateRouteAsync(
        IReadOnlyList<GeoLocation> waypoints,
        RoutingOptions options,
        CancellationToken cancellationToken = default)
    {
        // At least a start and a destination are required.
        if (waypoints.Count < 2)
            throw new ArgumentException("Need at least 2 waypoints");
        // The region is synced before the availability check, so the engine reads the
        // configuration of the currently selected region.
        SyncActiveRegion();
        if (!IsAvailable)
            throw new ValhallaEngineUnavailableException();

        var points = waypoints.Select(w => new ValhallaGeoPoint(w.Latitude, w.Longitude)).ToList();
        var neutralOptions = MapOptions(options);
        // The UI culture name selects the language of the maneuver instructions.
        var language = CultureInfo.CurrentUICulture.Name;
        var result = options.Allanex
            ? await CalculateAllanexAsync(waypoints, points, neutralOptions, language, cancellationToken)
            : await _service.GetRouteAsync(points, neutralOptions, language, cancellationToken);
        // Null means the engine found no route, and this includes a failure of the phase-1 base
        // route.
        if (result is null)
            throw new ValhallaNoRouteException();
        return MapResult(result);
    }

    /// <summary>
    /// Superkurvig (Allanex) two-phase route:
    /// <list type="number">
    /// <item><description>Phase 1: a base route through the original waypoints —
    /// the fallback for every failure mode below.</description></item>
    /// <item><description>Between the phases, the installed curvy PMTiles data is read
    /// and curvy segments are planned as <c>through</c> entry/exit point pairs along the
    /// legs (see <see cref="PlanSegmentsWithFallback"/>).</description></item>
    /// <item><description>Phase 2: the route is recomputed with the injected points under
    /// the double-driving guard (see <see cref="ComputeFinalWithDoubleDrivingGuardAsync"/>).
    /// If no curvy data is installed, nothing is injectable or planning fails, the
    /// phase-1 base route is returned.</description></item>
    /// </list>
    /// </summary>
    private async Task<ValhallaRouteResult?> CalculateAllanexAsync(
        IReadOnlyList<GeoLocation> waypoints,
        List<ValhallaGeoPoint> neutralPoints,
        ValhallaRouteOptions neutralOptions,
        string language,
        CancellationToken cancellationToken)
    {
        // --- Phase 1: base route (the fallback) ---
        var baseResult = await _service.GetRouteAsync(neutralPoints, neutralOptions, language, cancellationToken);
        if (baseResult is null)
        {
            return null;
        }

        try
        {
            var curvyPath = _curvyDataPathProvider?.Invoke();
            if (string.IsNullOrEmpty(curvyPath) || !File.Exists(curvyPath))
            {
                // No curvy data at all — nothing to inject.
                ValhallaDiag.Log("ALLANEX: keine Kurven-Daten (curvy.pmtiles) installiert → Fallback Superkurvig-Basisroute");
                return baseResult;
            }

            var tiers = _curvyTierProvider?.Invoke() ?? CurvyTierSelection.All;
            if (!tiers.IsAnyEnabled)
            {
                // Alle drei Kategorien abgeschaltet: nichts injizierbar — keine
                // Leg-Aufteilung, keine Zufallszahl, Basisroute unverändert.
                ValhallaDiag.Log("ALLANEX: alle Kurven-Kategorien (Kurvig/Sehr kurvig/Extrem kurvig) abgeschaltet → Fallback Superkurvig-Basisroute");
                return baseResult;
            }

            // --- Kurven-Korpus-Vorladen + leg-lokale Planung ---
            var plan = await Task.Run(() =>
            {
                var basePoints = baseResult.Points.Select(p => new GeoLocation(p.Lat, p.Lon)).ToList();

                // Through-Punkt-Budget: injizierte Punkte + ursprüngliche Wegpunkte müssen
                // das Locations-Limit der Anfrage einhalten, paarweise (Eintritt/Austritt).
                var allanexOptionsDefaults = new AllanexPlannerOptions();
                var pointBudget = ValhallaOfflineRoutingProvider.InjectionPointBudget(
                    waypoints.Count,
                    allanexOptionsDefaults.MaxThroughPoints);
                // Fewer than 2 points means not even one segment fits, so the lambda returns null
                // and the base route stays.
                if (pointBudget < 2)
                {
                    // Not even one entry/exit pair fits — no injection possible.
                    ValhallaDiag.Log($"ALLANEX: {waypoints.Count} Wegpunkte lassen kein Injektions-Budget " +
                        $"(Locations-Limit {ValhallaOfflineRoutingProvider.MaxTotalRequestLocations}) → Basisroute");
                    return null;
                }

                // Fresh seed per request; it is logged by the planner.
                var seed = Random.Shared.Next();
                using var archive = new PmTilesArchive(curvyPath);

                // Analysis zoom: level 10, clamped to the archive's own zoom range.
                var zoom = Math.Clamp(10, archive.MinZoom, archive.MaxZoom);

                var injected = ValhallaOfflineRoutingProvider.PlanSegmentsWithFallback(
                    waypoints: waypoints,
                    basePoints: basePoints,
                    baseDistanceMeters: baseResult.DistanceMeters,
                    pointBudget: pointBudget,
                    seed: seed,
                    loadLegCandidates: bounds => AllanexCurvySegmentLoader.LoadSegmentsInBounds(
                        archive.GetTile, zoom, bounds, ValhallaDiag.Log, cancellationToken),
                    loadCorridorCandidates: corridorKm => AllanexCurvySegmentLoader.LoadSegments(
                        archive.GetTile, zoom, basePoints, corridorKm, ValhallaDiag.Log, cancellationToken),
                    log: ValhallaDiag.Log,
                    tiers: tiers);
                return injected.Count == 0
                    ? null // No injectable segments — Phase 1 stands.
                    : new AllanexPlanContext(basePoints, injected);
            }, cancellationToken)
            .ConfigureAwait(false);

            if (plan is null)
            {
                return baseResult;
            }

            // --- Double-driving guard: detector + bounded repair ---
            return await ComputeFinalWithDoubleDrivingGuardAsync(
                baseResult,
                waypoints,
                plan.BasePoints,
                plan.Segments,
                (pts, t) => _service.GetRouteAsync(pts, neutralOptions, language, t),
                (from, to, t) => _service.GetRouteAlternativesAsync(
                    new[] { from, to }, neutralOptions, language, t),
                ValhallaDiag.Log,
                cancellationToken)
                .ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Defensive: any planning failure leaves the base route untouched.
            ValhallaDiag.Log($"ALLANEX: Planung fehlgeschlagen ({ex.GetType().Name}: {ex.Message}) → Basisroute");
            return baseResult;
        }
    }

    private sealed record AllanexPlanContext(
        List<GeoLocation> BasePoints,
        IReadOnlyList<AllanexPlannedSegment> Segments);

    /// <summary>
    /// Plans through-points for one Allanex request: leg-local lotto planning against
    /// candidates preloaded per leg bounding box; when that selects nothing, the corridor
    /// greedy planner along the base route is the fallback. An empty result means nothing
    /// is injectable and the base route stays.
    /// </summary>
    /// <param name="loadLegCandidates">Loads curvy candidates for a leg's bounding box.</param>
    /// <param name="loadCorridorCandidates">Loads curvy candidates along the base-route corridor — fallback only.</param>
    /// <param name="log">Diagnostics sink (one ALLANEX: line per outcome).</param>
    public static IReadOnlyList<AllanexPlannedSegment> PlanSegmentsWithFallback(
        IReadOnlyList<GeoLocation> waypoints,
        IReadOnlyList<GeoLocation> basePoints,
        double baseDistanceMeters,
        int pointBudget,
        int seed,
        Func<BoundingBox, IReadOnlyList<CurvySegment>> loadLegCandidates,
        Func<double, IReadOnlyList<CurvySegment>> loadCorridorCandidates,
        Action<string> log,
        CurvyTierSelection? tiers = null)
    {
        // A null tier selection means that every tier is enabled.
        var enabledTiers = tiers ?? CurvyTierSelection.All;

        // Alle drei Kategorien abgeschaltet: keine Leg-Aufteilung und keine
        // Zufallszahl — keine Injektion, Basisroute unverändert.
        if (!enabledTiers.IsAnyEnabled)
        {
            log("ALLANEX: alle Kurven-Kategorien abgeschaltet → keine Injektion, Basisroute");
            return Array.Empty<AllanexPlannedSegment>();
        }

        // Primary planner: leg-local Lotto-Greedy against the per-leg tile bbox.
        var lottoOptions = new AllanexLottoOptions { EnabledTiers = enabledTiers };
        // The budget is the base distance plus the allowed fraction. For example, a fraction of
        // 0.5 on 80 km gives 120 km.
        var detourBudgetMeters = (1.0 + lottoOptions.LottoDetourBudgetFraction) * baseDistanceMeters;
        log($"ALLANEX: Kurven-Lotto Seed {seed}, Budget {detourBudgetMeters / 1000:F1} km " +
            $"(Basis {baseDistanceMeters / 1000:F1} km, +{lottoOptions.LottoDetourBudgetFraction:P0}), " +
            $"Kategorien {enabledTiers.Key}");

        var lotto = AllanexLottoPlanner.Plan(
            waypoints: waypoints,
            basePoints: basePoints,
            baseDistanceMeters: baseDistanceMeters,
            pointBudget: pointBudget,
            loadLegCandidates: loadLegCandidates,
            rng: new Random(seed),
            options: lottoOptions);

        if (lotto.Segments.Count > 0)
        {
            log($"ALLANEX: Kurven-Lotto: {lotto.Segments.Count} Segment(e) / {lotto.Segments.Count * 2} through-Punkte, " +
                $"je Leg [{string.Join("/", lotto.SegmentsPerLeg)}], " +
                $"Ketten-Schätzung {lotto.EstimatedChainMeters / 1000:F1} km ≤ Budget {detourBudgetMeters / 1000:F1} km");
            return lotto.Segments;
        }

        // Fallback: corridor greedy along the base route (loadCorridorCandidates).
        log($"ALLANEX: Kurven-Lotto ohne wählbare Segmente ({lotto.CandidatesSeen} Kandidaten in den Leg-Rechtecken) " +
            "→ Fallback Korridor-Greedy");
        var greedyOptions = new AllanexPlannerOptions
        {
            MaxThroughPoints = pointBudget,
            EnabledTiers = enabledTiers,
        };
        var corridorCandidates = loadCorridorCandidates(greedyOptions.CorridorKm);
        // The corridor planner is capped at the same pairwise point budget through
        // MaxThroughPoints.
        var plan = AllanexWaypointPlanner.Plan(basePoints, baseDistanceMeters, corridorCandidates, greedyOptions);
        if (plan.Segments.Count == 0)
        {
            log($"ALLANEX: keine injizierbaren Kurven-Segmente ({corridorCandidates.Count} Kandidaten, " +
                $"{plan.CandidatesInCorridor} im Korridor) → Basisroute");
            return Array.Empty<AllanexPlannedSegment>();
        }

        log($"ALLANEX: {plan.Segments.Count} Kurven-Segmente / {plan.ThroughPoints.Count} through-Punkte (Korridor-Greedy) injiziert " +
            $"(Umweg-Schätzung {plan.DetourSpentMeters / 1000:F1} km, Budget {greedyOptions.DetourBudgetFraction:P0} von {baseDistanceMeters / 1000:F1} km)");
        return plan.Segments;
    }

    /// <summary>
    /// Through-point budget for Allanex injection: the locations left under
    /// <see cref="MaxTotalRequestLocations"/> after the original waypoints, rounded down
    /// to whole entry/exit pairs, capped by <paramref name="maxThroughPoints"/>.
    /// </summary>
    public static int InjectionPointBudget(int waypointCount, int maxThroughPoints)
    {
        var points = Math.Min(
            maxThroughPoints,
            (ValhallaOfflineRoutingProvider.MaxTotalRequestLocations - waypointCount) & ~1); // whole segments only (2 points each)
        return points;
    }

    /// <summary>Double-driving guard constants.</summary>
    public const int MaxUturnRepairRounds = 2;
    public const int MaxViaRepairRounds = 2;
    public const int MaxTotalRequestLocations = 14;
    public const double ThroughAssignMeters = 1500.0;
    public const double ViaAssignMeters = 2000.0;
    public const double BaseRouteMatchMeters = 300.0;
    public const double UnavoidableMatchMeters = 500.0;
    public const double ViaOverlapImprovementFactor = 0.3;
    private const double ManeuverDedupeMeters = 200.0;

    /// <summary>All U-turn maneuver locations of a route.</summary>
    private static List<GeoLocation> UturnManeuverLocations(ValhallaRouteResult result)
    {
        return (result.Maneuvers ?? Array.Empty<ValhallaManeuver>())
            .Where(m => m.IsUturn)
            .Select(m => new GeoLocation(m.Location.Lat, m.Location.Lon))
            .ToList();
    }

    /// <summary>
    /// Double-driving guard: detects doubled stretches and engine U-turns in the
    /// recomputed route, then repairs in bounded rounds — removing injected segments
    /// within ThroughAssignMeters (at most MaxUturnRepairRounds rounds) or inserting a
    /// helper point after a user via within ViaAssignMeters (at most MaxViaRepairRounds
    /// rounds, one attempt per via). Events matching the base route or a failed repair
    /// are accepted as unavoidable. If the remaining doubled length exceeds the base
    /// route's, the base route is returned.
    /// </summary>
    /// <param name="computeRoute">Recomputes a route from via points (injectable for tests).</param>
    /// <param name="computeAlternatives">Requests alternatives for a single leg (injectable for tests).</param>
    /// <param name="log">Diagnostics sink (production routes to ValhallaDiag.Log).</param>
    public static async Task<ValhallaRouteResult?> ComputeFinalWithDoubleDrivingGuardAsync(
        ValhallaRouteResult baseResult,
        IReadOnlyList<GeoLocation> originalWaypoints,
        IReadOnlyList<GeoLocation> basePoints,
        IReadOnlyList<AllanexPlannedSegment> plannedSegments,
        Func<IReadOnlyList<ValhallaGeoPoint>, CancellationToken, Task<ValhallaRouteResult?>> computeRoute,
        Func<ValhallaGeoPoint, ValhallaGeoPoint, CancellationToken, Task<IReadOnlyList<ValhallaRouteResult>>> computeAlternatives,
        Action<string> log,
        CancellationToken cancellationToken)
    {
        var segments = plannedSegments.ToList();
        var helpers = new List<(GeoLocation Anchor, GeoLocation Helper)>();
        var unavoidable = new List<GeoLocation>();
        var processedVias = new HashSet<int>();
        var segmentRounds = 0;
        var viaRounds = 0;

        // Base-route events and U-turns are computed once, as the reference for matching and for
        // the final length comparison.
        var (baseEvents, baseUturns, baseMeters) = await Task.Run(() =>
        {
            var events = AllanexDoubleDrivingDetector.Detect(basePoints);
            return (events, UturnManeuverLocations(baseResult), events.Sum(e => e.DoubledLengthMeters));
        }, cancellationToken).ConfigureAwait(false);

        // Each pass of the loop recomputes the route once, so the cap allows one pass per segment
        // round and per via round plus the first computation. A round that adds no helper does not
        // recompute, so this bound is never smaller than the number of repairs that can actually
        // happen.
        const int MaxIterations = MaxUturnRepairRounds + MaxViaRepairRounds + 1;
        for (var iteration = 0; iteration < MaxIterations; iteration++)
        {
            // Recompute the route with the current via points.
            var merged = BuildMergedWaypoints(originalWaypoints, basePoints, segments, helpers);
            var points = merged.Select(w => new ValhallaGeoPoint(w.Latitude, w.Longitude)).ToList();
            var finalResult = await computeRoute(points, cancellationToken).ConfigureAwait(false);
            if (finalResult is null)
            {
                log("ALLANEX: finale Route mit injizierten Punkten scheiterte → Basisroute");
                return baseResult;
            }

            // Detect doubled stretches and engine U-turns in the recomputed route.
            var (finalPoints, events) = await Task.Run(() =>
            {
                var pts = finalResult.Points.Select(p => new GeoLocation(p.Lat, p.Lon)).ToList();
                var ev = AllanexDoubleDrivingDetector.Detect(pts).ToList();
                // Engine U-turns are added as pseudo-events with zero length, so they can trigger
                // repairs but do not raise finalMeters.
                AddEngineUturnPseudoEvents(finalResult, pts, ev);
                return (pts, ev);
            }, cancellationToken).ConfigureAwait(false);

            var finalMeters = events.Sum(e => e.DoubledLengthMeters);
            var recompute = false;

            // Classify the events until a repair calls for a recompute.
            while (!recompute)
            {
                var removals = 0;
                var doomed = new SortedSet<int>();
                var viaTargets = new Dictionary<int, AllanexDoubleDrivingEvent>();
                var unassigned = new List<AllanexDoubleDrivingEvent>();

                foreach (var ev in events)
                {
                    // An event within UnavoidableMatchMeters of a point already accepted is
                    // counted and skipped, which keeps the classification converging across
                    // recomputes.
                    if (unavoidable.Any(c => c.DistanceTo(ev.MidPoint) <= ValhallaOfflineRoutingProvider.UnavoidableMatchMeters))
                    {
                        removals++;
                        continue;
                    }

                    // Pre-existing double-driving inside the base route: accept without
                    // repair when there is no via within ViaAssignMeters.
                    var inBase = baseEvents.Any(b => b.MidPoint.DistanceTo(ev.MidPoint) <= ValhallaOfflineRoutingProvider.BaseRouteMatchMeters)
                        || baseUturns.Any(b => b.DistanceTo(ev.MidPoint) <= ValhallaOfflineRoutingProvider.BaseRouteMatchMeters);
                    if (!inBase)
                    {
                        var seg = NearestSegmentIndex(segments, ev.MidPoint, ValhallaOfflineRoutingProvider.ThroughAssignMeters);
                        if (seg >= 0)
                        {
                            doomed.Add(seg);
                            continue;
                        }
                    }

                    var via = NearestUserViaIndex(originalWaypoints, ev.MidPoint, ValhallaOfflineRoutingProvider.ViaAssignMeters);
                    if (via >= 0)
                    {
                        if (processedVias.Contains(via))
                        {
                            unavoidable.Add(ev.MidPoint);
                            removals++;
                            log($"ALLANEX: Via {via}: Doppelbefahrung ({ev.DoubledLengthMeters:F0} m) trotz Reparaturversuch → als unvermeidbar akzeptiert");
                            continue;
                        }

                        viaTargets[via] = ev;
                        continue;
                    }

                    if (inBase)
                    {
                        unavoidable.Add(ev.MidPoint);
                        removals++;
                        log($"ALLANEX: Doppelbefahrung ({ev.DoubledLengthMeters:F0} m) stammt aus der Basisroute " +
                            $"(kein Via in {ValhallaOfflineRoutingProvider.ViaAssignMeters / 1000:F0} km) → akzeptiert");
                        continue;
                    }

                    unassigned.Add(ev);
                }

                if (doomed.Count == 0 && viaTargets.Count == 0 && unassigned.Count == 0)
                {
                    log($"ALLANEX: Doppelbefahrung final {finalMeters:F0} m (Basis {baseMeters:F0} m), {events.Count} Ereignis(se) ({removals} unvermeidbar)");
                    return finalResult;
                }

                // Segment removal takes priority over via repair, because removing an injected
                // segment often makes a via event disappear as well.
                if (doomed.Count > 0 && segmentRounds < ValhallaOfflineRoutingProvider.MaxUturnRepairRounds)
                {
                    segmentRounds++;
                    // Indices are removed from highest to lowest so that every earlier index in
                    // the sorted set still points at the same segment after each RemoveAt.
                    foreach (var index in doomed.Reverse())
                    {
                        segments.RemoveAt(index);
                    }

                    // With no segments and no helpers left, the merged waypoints would reproduce
                    // the base request, so the base result is returned without another engine
                    // call.
                    if (segments.Count == 0 && helpers.Count == 0)
                    {
                        log("ALLANEX: Doppelbefahrungs-Wächter: alle Kurven-Segmente entfernt → Basisroute");
                        return baseResult;
                    }

                    log($"ALLANEX: Doppelbefahrungs-Wächter: Segment(e) {string.Join(", ", doomed)} paarweise entfernt → Neuberechnung Runde {segmentRounds}");
                    recompute = true;
                    // After a removal, the outer loop rebuilds the merged waypoints and detects
                    // again; the events gathered here describe a route that no longer exists.
                    continue;
                }

                // When no helper could be added, recompute stays false and the inner while loop
                // classifies the same events again. Every via handled in this round is now in
                // processedVias or has its midpoint recorded as unavoidable, so on the next pass
                // those events count as unavoidable and the loop moves on.
                if (viaTargets.Count > 0 && viaRounds < ValhallaOfflineRoutingProvider.MaxViaRepairRounds)
                {
                    viaRounds++;
                    var cutIdx = await Task.Run(() => SliceCutIndices(finalPoints, merged), cancellationToken).ConfigureAwait(false);
                    var helperAdded = false;
                    var plannedLocations = merged.Count;

                    foreach (var (via, ev) in viaTargets)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        // The via is marked before the repair attempt, so a failed attempt also
                        // counts. Any later event near this via is then accepted as unavoidable
                        // instead of being retried.
                        processedVias.Add(via); // per via at most one repair round
                        var viaPoint = originalWaypoints[via];
                        // IndexOf depends on GeoLocation equality with the original waypoint
                        // instance's value. The bounds check rejects the start and end positions,
                        // because the repair needs a leg arriving at the via and a leg leaving it.
                        var mergedViaPos = merged.IndexOf(viaPoint);
                        GeoLocation? helper =
                            mergedViaPos > 0 && mergedViaPos < merged.Count - 1
                                ? await TryRepairViaLoopAsync(
                                    baseResult, finalResult, finalPoints, merged, cutIdx,
                                    mergedViaPos, via, plannedLocations,
                                    computeAlternatives, log, cancellationToken).ConfigureAwait(false)
                                : null;

                        // Only one helper is kept per anchor. If a second helper arrives for the
                        // same via, its event is recorded as unavoidable instead.
                        if (helper is not null && !helpers.Any(h => h.Anchor.Equals(viaPoint)))
                        {
                            helpers.Add((viaPoint, helper));
                            plannedLocations++;
                            helperAdded = true;
                        }
                        else
                        {
                            unavoidable.Add(ev.MidPoint);
                        }
                    }

                    if (helperAdded)
                    {
                        recompute = true;
                    }
                    continue;
                }

                // Residual events without an assignable segment or via: while segment
                // rounds remain, remove the nearest segment as a precaution; otherwise
                // return the base route if the doubled length exceeds the base route's.
                if (unassigned.Count > 0 && segments.Count > 0
                    && segmentRounds < ValhallaOfflineRoutingProvider.MaxUturnRepairRounds)
                {
                    segmentRounds++;
                    var index = ValhallaOfflineRoutingProvider.NearestSegmentIndex(
                        segments, unassigned[0].MidPoint, double.MaxValue);
                    if (index < 0)
                    {
                        index = 0;
                    }

                    segments.RemoveAt(index);
                    log($"ALLANEX: Doppelbefahrungs-Wächter: Ereignis ({unassigned[0].DoubledLengthMeters:F0} m) ohne zuordenbares Segment/Via " +
                        $"— Segment {index} vorsorglich entfernt → Neuberechnung Runde {segmentRounds}");
                    recompute = true;
                    continue;
                }

                // Once the rounds are used up, the repaired route is kept only if it doubles no
                // more road than the base route already did.
                if (finalMeters > baseMeters)
                {
                    log($"ALLANEX: Doppelbefahrung final {finalMeters:F0} m > Basis {baseMeters:F0} m nach allen Reparatur-Runden → Basisroute");
                    return baseResult;
                }

                log($"ALLANEX: Doppelbefahrung final {finalMeters:F0} m ≤ Basis {baseMeters:F0} m — reparierte Route trotz {events.Count} Ereignis(sen) geliefert");
                return finalResult;
            }
        }

        // This is reached only when every iteration ended with a recompute, so the last computed
        // route was never classified.
        log("ALLANEX: Doppelbefahrungs-Wächter: Runden-Limit erreicht → Basisroute");
        return baseResult;
    }

    private static List<GeoLocation> BuildMergedWaypoints(
        IReadOnlyList<GeoLocation> originalWaypoints,
        IReadOnlyList<GeoLocation> basePoints,
        List<AllanexPlannedSegment> segments,
        List<(GeoLocation Anchor, GeoLocation Helper)> helpers)
    {
        // Entry and exit points are ordered by their distance along the base route, so the merge
        // sees them in driving order. An entry and its exit stay next to each other as long as the
        // segments do not overlap along the route.
        var through = segments
            .SelectMany(s => new[] { (s.Entry, s.EntryAlongMeters), (s.Exit, s.ExitAlongMeters) })
            .OrderBy(p => p.Item2)
            .ToList();
        var merged = AllanexWaypointPlanner.MergeIntoWaypoints(originalWaypoints, basePoints, through).ToList();

        // Insert each repair helper point directly after its anchor waypoint.
        foreach (var (anchor, helper) in helpers)
        {
            // A helper is inserted only when its anchor is found at a position after the start. It
            // goes directly after the via, which places it on the leg leaving the via.
            var idx = merged.IndexOf(anchor);
            if (idx > 0 && idx < merged.Count)
            {
                merged.Insert(idx + 1, helper);
            }
        }

        return merged;
    }

    /// <summary>
    /// Adds a zero-length pseudo-event for every engine U-turn maneuver that no detector
    /// event covers within <see cref="ManeuverDedupeMeters"/> (by either pass or by its
    /// midpoint), so U-turns the detector missed are still handled.
    /// </summary>
    private static void AddEngineUturnPseudoEvents(
        ValhallaRouteResult finalResult,
        List<GeoLocation> finalPoints,
        List<AllanexDoubleDrivingEvent> events)
    {
        var maneuvers = finalResult.Maneuvers;
        if (maneuvers is null || maneuvers.Count == 0 || finalPoints.Count == 0)
        {
            return;
        }

        // arcAt[i] holds the cumulative distance along the shape up to point i, and arcAt[0] is 0.
        // For example, points spaced 100 m and 250 m apart give arcAt = [0, 100, 350].
        var arcAt = new double[finalPoints.Count];
        for (var i = 1; i < finalPoints.Count; i++)
        {
            arcAt[i] = arcAt[i - 1] + finalPoints[i - 1].DistanceTo(finalPoints[i]);
        }

        // 200 m covers engine location-vs-shape offsets relative to the detector.
        const double DedupeMeters = ManeuverDedupeMeters;
        foreach (var maneuver in maneuvers)
        {
            if (!maneuver.IsUturn)
            {
                continue;
            }

            var loc = new GeoLocation(maneuver.Location.Lat, maneuver.Location.Lon);
            // The maneuver offset is clamped into the shape range, so an out-of-range index cannot
            // throw.
            var arc = arcAt[Math.Clamp(maneuver.Offset, 0, finalPoints.Count - 1)];
            var covered = events.Any(e =>
                (arc >= e.FirstPassStartArcMeters - DedupeMeters && arc <= e.FirstPassEndArcMeters + DedupeMeters)
                || (arc >= e.SecondPassStartArcMeters - DedupeMeters && arc <= e.SecondPassEndArcMeters + DedupeMeters)
                || e.MidPoint.DistanceTo(loc) <= DedupeMeters);
            if (!covered)
            {
                // All four arc bounds are set to the U-turn's own arc position, so later U-turns
                // within 200 m count as covered by this one.
                events.Add(new AllanexDoubleDrivingEvent(loc, 0.0, arc, arc, arc, arc, IsUturn: true));
            }
        }
    }

    private static int NearestSegmentIndex(List<AllanexPlannedSegment> segments, GeoLocation p, double maxMeters)
    {
        var best = -1;
        var bestDistance = maxMeters;
        for (var i = 0; i < segments.Count; i++)
        {
            var distance = Math.Min(segments[i].Entry.DistanceTo(p), segments[i].Exit.DistanceTo(p));
            // Using <= means that on equal distances the later index wins. A segment counts as
            // near when either its entry or its exit is within range.
            if (distance <= bestDistance)
            {
                bestDistance = distance;
                best = i;
            }
        }
        return best;
    }

    private static int NearestUserViaIndex(IReadOnlyList<GeoLocation> originalWaypoints, GeoLocation p, double maxMeters)
    {
        var best = -1;
        var bestDistance = maxMeters;
        // The loop runs from 1 to Count - 2, so the start and destination are never chosen as
        // vias.
        for (var i = 1; i < originalWaypoints.Count - 1; i++)
        {
            var distance = originalWaypoints[i].DistanceTo(p);
            if (distance <= bestDistance)
            {
                bestDistance = distance;
                best = i;
            }
        }
        return best;
    }

    /// <summary>
    /// Local via-loop repair: when the leg leaving a via comes back over the leg arriving
    /// at it, request alternatives via→next and take the one overlapping the arriving leg
    /// least. It must cut the overlap below <see cref="ViaOverlapImprovementFactor"/> of
    /// the original and keep the projected route within 1.35 × the base distance; its
    /// half-arc point becomes the helper. Otherwise null (the base route stays).
    /// </summary>
    private static async Task<GeoLocation?> TryRepairViaLoopAsync(
        ValhallaRouteResult baseResult,
        ValhallaRouteResult finalResult,
        List<GeoLocation> finalPoints,
        List<GeoLocation> merged,
        int[] cutIdx,
        int mergedViaPos,
        int viaNumber,
        int plannedLocationCount,
        Func<ValhallaGeoPoint, ValhallaGeoPoint, CancellationToken, Task<IReadOnlyList<ValhallaRouteResult>>> computeAlternatives,
        Action<string> log,
        CancellationToken cancellationToken)
    {
        // The helper adds one location to the request, so the repaired request must still fit
        // under MaxTotalRequestLocations.
        if (plannedLocationCount + 1 > MaxTotalRequestLocations)
        {
            log($"ALLANEX: Via {viaNumber}: Locations-Limit {MaxTotalRequestLocations} erreicht — keine Schleifen-Reparatur möglich");
            return null;
        }

        var via = merged[mergedViaPos];
        var next = merged[mergedViaPos + 1];
        // Leg k runs from cutIdx[k] to cutIdx[k+1]. hinLeg is the leg arriving at the via and
        // origLeg is the leg leaving it. Both share the via's cut point.
        var hinLeg = Slice(finalPoints, cutIdx[mergedViaPos - 1], cutIdx[mergedViaPos]);
        var origLeg = Slice(finalPoints, cutIdx[mergedViaPos], cutIdx[mergedViaPos + 1]);
        // A leg with fewer than 2 points happens when neighbouring cut indices coincide, and such
        // a leg has no length to measure overlap on.
        if (hinLeg.Count < 2 || origLeg.Count < 2)
        {
            return null;
        }

        var origOverlap = await Task.Run(() => AllanexDoubleDrivingDetector.MeasureOverlapMeters(origLeg, hinLeg), cancellationToken).ConfigureAwait(false);
        if (origOverlap <= 0.0)
        {
            log($"ALLANEX: Via {viaNumber}: keine messbare Überlappung Rückfahrt/Hinfahrt — keine Reparatur");
            return null;
        }

        var alternatives = await computeAlternatives(
            new ValhallaGeoPoint(via.Latitude, via.Longitude),
            new ValhallaGeoPoint(next.Latitude, next.Longitude),
            cancellationToken).ConfigureAwait(false);
        if (alternatives is null || alternatives.Count == 0)
        {
            log($"ALLANEX: Via {viaNumber}: keine überlappungsarme Alternative — hin-und-zurück unvermeidbar");
            return null;
        }

        var (best, bestOverlap, bestShape) = await Task.Run(() =>
        {
            ValhallaRouteResult? bestAlt = null;
            var bestOv = double.MaxValue;
            List<GeoLocation>? bestPts = null;
            foreach (var alt in alternatives)
            {
                if (alt?.Points is null || alt.Points.Count < 2)
                {
                    continue;
                }

                var altPts = alt.Points.Select(p => new GeoLocation(p.Lat, p.Lon)).ToList();
                var ov = AllanexDoubleDrivingDetector.MeasureOverlapMeters(altPts, hinLeg);
                if (ov < bestOv)
                {
                    bestOv = ov;
                    bestAlt = alt;
                    bestPts = altPts;
                }
            }

            return (bestAlt, bestOv, bestPts);
        }, cancellationToken).ConfigureAwait(false);

        // The alternative must cut the overlap to below 30 %. For example, with 1,000 m of
        // original overlap the best alternative needs less than 300 m.
        if (best is null || bestShape is null || bestOverlap >= ViaOverlapImprovementFactor * origOverlap)
        {
            log($"ALLANEX: Via {viaNumber}: keine überlappungsarme Alternative " +
                $"(beste {(best is null ? "-" : $"{bestOverlap:F0} m")} vs Original {origOverlap:F0} m) — hin-und-zurück unvermeidbar");
            return null;
        }

        // distance sanity on the assumed repaired route (original return leg replaced by the alternative).
        var origLegMeters = PolylineMeters(origLeg);
        // The projection swaps the measured length of the leaving leg for the alternative's engine
        // distance. For example, 120 km - 15 km + 18 km = 123 km, compared against the cap of 1.35
        // × 100 km = 135 km.
        var projected = finalResult.DistanceMeters - origLegMeters + best.DistanceMeters;
        var lengthCap = 1.35 * baseResult.DistanceMeters;
        if (projected > lengthCap)
        {
            log($"ALLANEX: Via {viaNumber}: Alternative sprengt das Umweg-Budget " +
                $"({projected / 1000:F1} km > {lengthCap / 1000:F1} km) — hin-und-zurück unvermeidbar");
            return null;
        }

        // The midpoint by arc length pulls the recomputed leg onto the alternative while staying
        // away from both ends, where the legs share road.
        var helper = PointAtHalfArc(bestShape);
        log($"ALLANEX: Via {viaNumber}: Schleifen-Reparatur — Alternative mit Überlappung {bestOverlap:F0} m statt " +
            $"{origOverlap:F0} m, Helfer-Punkt eingefügt → Neuberechnung");
        return helper;
    }

    /// <summary>
    /// Maps finalPoints index ranges to waypoint order: cutIdx[k] is the index of the
    /// final-route shape point nearest to merged waypoint k, searched forward so the
    /// indices are monotone. Only used for the via-repair path.
    /// </summary>
    private static int[] SliceCutIndices(IReadOnlyList<GeoLocation> route, IReadOnlyList<GeoLocation> waypoints)
    {
        var cutIdx = new int[waypoints.Count];
        cutIdx[0] = 0;
        var from = 0;
        // Each search starts at the previous best index, so the cuts never run backwards. Two
        // waypoints close together can therefore end up with the same index.
        for (var k = 1; k < waypoints.Count - 1; k++)
        {
            var bestIdx = from;
            var bestDist = double.MaxValue;
            for (var i = from; i < route.Count; i++)
            {
                var dist = route[i].DistanceTo(waypoints[k]);
                if (dist < bestDist)
                {
                    bestDist = dist;
                    bestIdx = i;
                }
            }

            cutIdx[k] = bestIdx;
            from = bestIdx;
        }
        // The last cut is pinned to the end of the shape, and the first to its start. With only
        // two waypoints, the loop does not run at all.
        cutIdx[^1] = route.Count - 1;
        return cutIdx;
    }

    private static List<GeoLocation> Slice(List<GeoLocation> pts, int fromIdx, int toIdx)
    {
        if (toIdx <= fromIdx)
        {
            return new List<GeoLocation>();
        }

        // Both ends are included, so neighbouring slices share their cut point.
        return pts.GetRange(fromIdx, toIdx - fromIdx + 1);
    }

    private static double PolylineMeters(IReadOnlyList<GeoLocation> pts)
    {
        var total = 0.0;
        for (var i = 1; i < pts.Count; i++)
        {
            total += pts[i - 1].DistanceTo(pts[i]);
        }

        return total;
    }

    private static GeoLocation PointAtHalfArc(List<GeoLocation> shape)
    {
        var half = PolylineMeters(shape) / 2.0;
        var acc = 0.0;
        for (var i = 1; i < shape.Count; i++)
        {
            var d = shape[i - 1].DistanceTo(shape[i]);
            // The d > 0 check skips duplicate shape points to avoid dividing by zero. Between two
            // points the position is interpolated linearly in latitude and longitude. If no point
            // is reached, for example with zero total length, the last point is returned.
            if (acc + d >= half && d > 0.0)
            {
                var r = (half - acc) / d;
                return new GeoLocation(
                    shape[i - 1].Latitude + r * (shape[i].Latitude - shape[i - 1].Latitude),
                    shape[i - 1].Longitude + r * (shape[i].Longitude - shape[i - 1].Longitude));
            }

            acc += d;
        }

        return shape[^1];
    }

    // ------------------------------------------------------------------ mappers

    public static ValhallaTravelMode MapTravelMode(TravelMode mode) => mode switch
    {
        TravelMode.Bicycle => ValhallaTravelMode.Bicycle,
        TravelMode.Motorcycle => ValhallaTravelMode.Motorcycle,
        TravelMode.Transit => ValhallaTravelMode.Transit,
        TravelMode.Pedestrian => ValhallaTravelMode.Pedestrian,
        _ => ValhallaTravelMode.Auto,
    };

    public static ValhallaRouteOptions MapOptions(RoutingOptions options) => new()
    {
        TravelMode = MapTravelMode(options.TravelMode),
        AvoidHighways = options.AvoidHighways,
        AvoidTolls = options.AvoidTolls,
        AvoidFerries = options.AvoidFerries,
        Optimization = options.Optimization == RouteOptimization.Shortest
            ? ValhallaOptimization.Shortest
            : ValhallaOptimization.Fastest,
        // Allanex: strong native windingness for both phases; the curvy
        // through-points are injected between the phases.
        Windingness = options.Allanex
            ? ValhallaWindingness.Strong
            : options.Windingness switch
            {
                RouteWindingness.Relaxed or RouteWindingness.Wild => ValhallaWindingness.Relaxed,
                RouteWindingness.Winding => ValhallaWindingness.Strong,
                _ => ValhallaWindingness.None,
            },
        BicycleType = options.BicycleType switch
        {
            RouteBicycleType.Gravel => ValhallaBicycleType.Gravel,
            RouteBicycleType.MountainDown => ValhallaBicycleType.MountainDown,
            _ => ValhallaBicycleType.MountainUp,
        },
        AvoidUnpaved = options.AvoidUnpaved,
        HikingDifficulty = options.HikingDifficulty,
    };

    /// <summary>
    /// Maps a native Valhalla route to the provider-agnostic RouteResult, carrying the
    /// maneuver list through.
    /// </summary>
    public static RouteResult MapResult(ValhallaRouteResult result) => new()
    {
        Points = result.Points.Select(p => new GeoLocation(p.Lat, p.Lon)).ToList(),
        DistanceMeters = result.DistanceMeters,
        Duration = result.Duration,
        Maneuvers = (result.Maneuvers ?? Array.Empty<ValhallaManeuver>())
            .Select(m => new RouteManeuver
            {
                Location = new GeoLocation(m.Location.Lat, m.Location.Lon),
                Instruction = m.Instruction,
                DistanceMeters = m.DistanceMeters,
                Duration = m.Duration,
            })
            .ToList(),
    };
}
