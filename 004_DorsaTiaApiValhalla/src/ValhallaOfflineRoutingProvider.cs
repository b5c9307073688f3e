/*
 * Calculates routes on a local Valhalla engine, or hands the request to a registered fallback
 * provider when licence, availability and tile coverage call for it. CalculateRouteAsync first
 * syncs the active region and decides the path with EntscheideRechenweg. It then calls the engine
 * directly, or for Allanex requests runs CalculateAllanexAsync: a neutral base route, curvy
 * segments planned from a local tile archive and injected as through points, and
 * ComputeFinalWithDoubleDrivingGuardAsync, which recomputes until no avoidable double driving
 * remains. MapOptions and MapResult translate between the core models and the engine models at
 * either end.
 */
using System.Diagnostics;
using System.Globalization;
using DorsaTia.Core.Maps;
using DorsaTia.Core.Models;
using DorsaTia.Core.OfflineMaps;
using DorsaTia.Core.Routing;
using DorsaTia.Core.Routing.Allanex;
using DorsaTia.Valhalla;

namespace DorsaTia.Api.Valhalla;

/// <summary>
/// Calculates routes offline via a locally-running Valhalla instance with downloaded tile pack.
/// </summary>
public class ValhallaOfflineRoutingProvider : IRoutingProvider
{
    /// <summary>
    /// Routing service that wraps the native engine and the tile service. Every route, base route
    /// and alternative request goes through it.
    /// </summary>
    private readonly ValhallaRoutingService _service;
    /// <summary>
    /// Assigned in the constructor. It is still checked for null in SyncActiveRegion before the
    /// active region is written to it.
    /// </summary>
    private readonly ValhallaTileService? _tiles;
    /// <summary>
    /// Called again on every availability check, so a region change in the caller takes effect on
    /// the next request without rebuilding the provider.
    /// </summary>
    private readonly Func<string?>? _activeRegionProvider;
    /// <summary>
    /// Path to the curvy tile archive, read per Allanex calculation. A null or empty value, or a
    /// path with no file behind it, makes Allanex return the plain base route.
    /// </summary>
    private readonly Func<string?>? _curvyDataPathProvider;
    /// <summary>
    /// Curvy tier selection, read per Allanex calculation. When the delegate is absent,
    /// CurvyTierSelection.All is used.
    /// </summary>
    private readonly Func<CurvyTierSelection>? _curvyTierProvider;
    /// <summary>
    /// Licence delegate. When it is absent, HatProLizenz is false, which blocks the fallback
    /// hand-over and enforces the waypoint limit above 50.
    /// </summary>
    private readonly Func<bool>? _proLicenseProvider;
    /// <summary>
    /// Pass points for the curve lotto, read through LoadPassPoints so that a throwing delegate
    /// only drops the passes.
    /// </summary>
    private readonly Func<IReadOnlyList<GeoLocation>?>? _passPointsProvider;
    private readonly string _displayName;

    /// <summary>
    /// Upper bound on segment-removal rounds in the double-driving guard. Both the blamed-segment
    /// rule and the unassignable-event rule count against it.
    /// </summary>
    public const int MaxUturnRepairRounds = 2;
    /// <summary>
    /// Upper bound on via loop-repair rounds in the double-driving guard.
    /// </summary>
    public const int MaxViaRepairRounds = 2;
    /// <summary>Total number of locations (waypoints plus injected points) allowed per route request.</summary>
    public const int MaxTotalRequestLocations = 14;
    /// <summary>Event within this distance of an injected segment's entry/exit is attributed to that segment.</summary>
    public const double ThroughAssignMeters = 1500;
    /// <summary>Event within this distance of a user via is attributed to that via (loop repair).</summary>
    public const double ViaAssignMeters = 2000;
    /// <summary>Match tolerance: event near a base-route event or u-turn counts as inherited from the base route.</summary>
    public const double BaseRouteMatchMeters = 300;
    /// <summary>Own accepted double drivings are not reported again.</summary>
    public const double UnavoidableMatchMeters = 500;
    /// <summary>Via loop repair: an alternative is acceptable only if its overlap is below 30% of the original overlap.</summary>
    public const double ViaOverlapImprovementFactor = 0.3;
    /// <summary>Tolerance for matching engine u-turn maneuvers against already detected events.</summary>
    private const double ManeuverDedupeMeters = 200;

    /// <summary>
    /// Fixed identifier of this provider, separate from the configurable DisplayName.
    /// </summary>
    public string Name => "ValhallaOffline";
    public string DisplayName => _displayName;

    /// <summary>
    /// Reads the engine availability only after pushing the current active region to the tile
    /// service, so the answer reflects the region selected right now.
    /// </summary>
    public virtual bool IsAvailable
    {
        get
        {
            SyncActiveRegion();
            return _service.IsAvailable;
        }
    }

    /// <summary>
    /// Only the display name and tile path are required. Each optional delegate is kept and invoked
    /// lazily per call, so its value can change between requests; the native engine, tile service
    /// and routing service are created once here.
    /// </summary>
    public ValhallaOfflineRoutingProvider(
        string tilesPath,
        string displayName = "Valhalla",
        Func<string?>? activeRegionProvider = null,
        Func<string?>? curvyDataPathProvider = null,
        Func<CurvyTierSelection>? curvyTierProvider = null,
        Func<bool>? proLicenseProvider = null,
        Func<IReadOnlyList<GeoLocation>?>? passPointsProvider = null)
    {
        _displayName = displayName;
        _activeRegionProvider = activeRegionProvider;
        _curvyDataPathProvider = curvyDataPathProvider;
        _curvyTierProvider = curvyTierProvider;
        _proLicenseProvider = proLicenseProvider;
        _passPointsProvider = passPointsProvider;
        var engine = new NativeValhallaEngine();
        _tiles = new ValhallaTileService(tilesPath);
        _service = new ValhallaRoutingService(engine, _tiles);
    }

    /// <summary>Passes the currently active region to the tile service.</summary>
    private void SyncActiveRegion()
    {
        // With no tile service or no region delegate, the tile service keeps whatever region it
        // already has.
        if (_tiles == null || _activeRegionProvider == null) return;
        _tiles.ActiveRegionId = _activeRegionProvider();
    }

    public async Task<RouteResult> CalculateRouteAsync(
        IReadOnlyList<GeoLocation> waypoints,
        RoutingOptions options,
        CancellationToken cancellationToken = default)
    {
        // One waypoint gives no leg to route, so the request is rejected before any engine or
        // fallback work.
        if (waypoints.Count < 2)
            throw new ArgumentException("Need at least 2 waypoints");

        // Sets the region before EntscheideRechenweg asks for availability and coverage, so both
        // use the same region.
        SyncActiveRegion();
        // Reset per call so a previous fallback does not leak into this result. TryFallbackAsync
        // sets it to true only after a successful hand-over.
        LastCalculationUsedFallback = false;

        // Decide up front whether the offline engine or the fallback provider calculates the route.
        var (verfuegbar, erstEntscheidung) = EntscheideRechenweg(waypoints);

        // When the decision already favours the fallback, it is tried first. A null result,
        // meaning no provider, no licence or a failure, falls through to the offline engine
        // instead of failing the call.
        if (erstEntscheidung == IntegratedRoutingFallback.Entscheidung.Here)
        {
            var fallbackRoute = await TryFallbackAsync(waypoints, options, cancellationToken);
            if (fallbackRoute != null) return fallbackRoute;
        }

        // Reached only when the fallback was not chosen or returned nothing, so an unavailable
        // engine here means no route source is left.
        if (!verfuegbar) throw new ValhallaEngineUnavailableException();

        // Limit check after the fallback attempt, so a licensed fallback can still serve long
        // lists. The limit exception is thrown only when the decision was Integriert; any other
        // decision results in ValhallaNoRouteException.
        if (UeberschreitetWegpunktGrenze(waypoints.Count))
        {
            if (erstEntscheidung != IntegratedRoutingFallback.Entscheidung.Integriert)
                throw new ValhallaNoRouteException();
            // The limit passed to the exception is the same 50 used in
            // UeberschreitetWegpunktGrenze; both places must change together.
            throw new ValhallaWaypointLimitException(waypoints.Count, 50);
        }

        var points = waypoints.Select(w => new ValhallaGeoPoint(w.Latitude, w.Longitude)).ToList();
        // MapOptions builds a fresh options object, so Normalize and the Allanex context change
        // only this request's engine options, not the caller's RoutingOptions.
        var neutralOptions = MapOptions(options);
        ValhallaPreferenceRules.Normalize(neutralOptions);
        // Instruction language follows the current UI culture name, for example "de-DE", passed
        // unchanged to the engine.
        var language = CultureInfo.CurrentUICulture.Name;

        ValhallaRouteResult? result;
        // The Allanex path can still return the plain base route when planning is impossible. It
        // returns null only if the base route itself fails.
        if (options.Allanex)
        {
            result = await CalculateAllanexAsync(
                waypoints, points, neutralOptions, language, options.PreferScenic, cancellationToken);
        }
        else
        {
            result = await _service.GetRouteAsync(points, neutralOptions, language, cancellationToken);
        }

        // A null here is only the offline engine failing. Exceptions from the engine are not
        // caught and reach the caller directly.
        if (result == null)
        {
            // No offline route: hand over to the fallback provider once, if that is allowed.
            if (erstEntscheidung != IntegratedRoutingFallback.Entscheidung.Here)
            {
                // NachFehlschlag re-decides from whether a fallback provider is registered and
                // from the licence alone, ignoring availability and coverage, since the offline
                // attempt has already failed.
                var nachDownload = IntegratedRoutingFallback.NachFehlschlag(FallbackProvider?.Invoke() != null, HatProLizenz);
                if (nachDownload == IntegratedRoutingFallback.Entscheidung.Here)
                {
                    var nachLieferung = await TryFallbackAsync(waypoints, options, cancellationToken);
                    if (nachLieferung != null) return nachLieferung;
                }
            }

            throw new ValhallaNoRouteException();
        }

        // Only engine results are mapped here. A fallback result is returned as the fallback
        // provider produced it.
        return MapResult(result);
    }

    /// <summary>Pro gate for crossing the free-tier waypoint boundary (50 waypoints).</summary>
    public bool UeberschreitetWegpunktGrenze(int waypointCount)
        => waypointCount > 50 && !HatProLizenz;

    /// <summary>
    /// A missing licence delegate counts as no licence.
    /// </summary>
    private bool HatProLizenz => _proLicenseProvider?.Invoke() ?? false;

    /// <summary>
    /// True when the waypoint limit is exceeded and the route would be attempted offline, i.e. actually rejected.
    /// </summary>
    public bool WirdAnWegpunktGrenzeAbgewiesen(IReadOnlyList<GeoLocation> waypoints)
    {
        // Cheap check first. The region sync and the decision, which can run the coverage
        // delegate, happen only when the count is over the limit.
        if (!UeberschreitetWegpunktGrenze(waypoints.Count)) return false;
        SyncActiveRegion();
        // Matches the branch in CalculateRouteAsync that throws ValhallaWaypointLimitException,
        // which is raised only when the decision is Integriert.
        return EntscheideRechenweg(waypoints).entscheidung == IntegratedRoutingFallback.Entscheidung.Integriert;
    }

    // ---- Fallback hand-over ------------------------------------------------

    /// <summary>Hand-over possible: Pro licence present and a fallback provider is registered.</summary>
    public bool HereFallbackMoeglich => HatProLizenz && FallbackProvider?.Invoke() != null;

    /// <summary>
    /// Decides between offline calculation and fallback from engine availability, tile coverage,
    /// fallback provider and licence.
    /// </summary>
    private (bool verfuegbar, IntegratedRoutingFallback.Entscheidung entscheidung) EntscheideRechenweg(IReadOnlyList<GeoLocation> waypoints)
    {
        // Goes through IsAvailable, which syncs the region again before asking the service.
        var verfuegbar = IsAvailable;
        // Null passes coverage as unknown to Entscheide. This happens when no check is set, when
        // the engine is unavailable, or when the check throws.
        bool? coverage = null;
        if (verfuegbar && CoverageCheck != null)
        {
            // An exception from the coverage delegate is swallowed and treated as unknown, so a
            // faulty check cannot abort route calculation.
            try { coverage = CoverageCheck(waypoints); } catch { coverage = null; }
        }

        var entscheidung = IntegratedRoutingFallback.Entscheide(verfuegbar, coverage,
            FallbackProvider?.Invoke() != null, HatProLizenz);
        return (verfuegbar, entscheidung);
    }

    /// <summary>
    /// Optional check whether the offline tiles cover the waypoints; a failing check counts as unknown.
    /// </summary>
    public Func<IReadOnlyList<GeoLocation>, bool>? CoverageCheck { get; set; }

    /// <summary>
    /// Provider used for the fallback hand-over. Default null.
    /// </summary>
    public Func<IRoutingProvider?>? FallbackProvider { get; set; }

    /// <summary>Raised when the fallback provider supplied the route.</summary>
    public event Action? FallbackUsed;

    /// <summary>Last call was calculated by the reference provider instead of the integrated engine.</summary>
    public bool LastCalculationUsedFallback { get; private set; }

    /// <summary>
    /// Calculates the route with the fallback provider; null when not possible or failed.
    /// </summary>
    private async Task<RouteResult?> TryFallbackAsync(
        IReadOnlyList<GeoLocation> waypoints, RoutingOptions options, CancellationToken ct)
    {
        // Cleared here too, so a null return from any path below leaves the flag false.
        LastCalculationUsedFallback = false;
        var provider = (HereFallbackMoeglich ? FallbackProvider?.Invoke() : null);
        // Refuses a provider that is this same instance, because its CalculateRouteAsync would
        // come back here and recurse.
        if (provider == null || provider == (IRoutingProvider)this) return null;
        try
        {
            // The record `with` copy leaves the caller's options untouched. Allanex is switched
            // off, and an Allanex RawOptimization becomes None, so the fallback gets only plain
            // options.
            var fbOptions = options with
            {
                Allanex = false,
                RawOptimization = options.RawOptimization == RoutingOptimizationEnum.Allanex
                    ? RoutingOptimizationEnum.None : options.RawOptimization
            };
            var result = await provider.CalculateRouteAsync(waypoints, fbOptions, ct);
            // Set only after the fallback returned without throwing, so the flag means a route was
            // actually delivered by the fallback.
            LastCalculationUsedFallback = true;
            Trace.WriteLine($"ValhallaOffline: keine Offline-Daten – HERE-Fallback ({provider.Name}) verwendet.");
            // Exceptions from FallbackUsed subscribers are swallowed, so a faulty handler cannot
            // turn a successful fallback route into a failure.
            try { FallbackUsed?.Invoke(); } catch { }
            return result;
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested) { throw; }
        catch (Exception ex)
        {
            // Any other failure is logged and turned into null. The caller then continues with the
            // offline engine or throws ValhallaNoRouteException.
            Trace.WriteLine($"ValhallaOffline: HERE-Fallback fehlgeschlagen: {ex.Message}");
            return null;
        }
    }

    // ---- Allanex offline: curvy segment injection -----------------

    /// <summary>
    /// Computes the neutral base route, plans curvy segments from the local curvy tiles, injects them as
    /// through points and runs the double-driving guard. Falls back to the base route when nothing can be
    /// injected; returns null only when the base route itself fails.
    /// </summary>
    private async Task<ValhallaRouteResult?> CalculateAllanexAsync(
        IReadOnlyList<GeoLocation> waypoints,
        List<ValhallaGeoPoint> neutralPoints,
        ValhallaRouteOptions neutralOptions,
        string language,
        bool preferScenic,
        CancellationToken cancellationToken)
    {
        // Mutates neutralOptions in place. The same object is reused later for the final route and
        // the alternatives, so all engine calls in this Allanex run share one costing.
        ValhallaPreferenceRules.ApplyContext(neutralOptions, ValhallaPreferenceContext.Allanex);
        var baseResult = await _service.GetRouteAsync(neutralPoints, neutralOptions, language, cancellationToken);
        // Only a failed base route gives null. Every later problem degrades to this base route
        // instead.
        if (baseResult == null) return null;

        try
        {
            var curvyPath = _curvyDataPathProvider?.Invoke();
            // Both a missing path and a missing file give the base route without opening any
            // archive.
            if (string.IsNullOrEmpty(curvyPath) || !File.Exists(curvyPath))
            {
                ValhallaDiag.Log("ALLANEX: keine Kurven-Daten (curvy.pmtiles) installiert → Fallback Superkurvig-Basisroute");
                return baseResult;
            }

            var tiers = _curvyTierProvider?.Invoke() ?? CurvyTierSelection.All;
            // Scenic preference alone is enough to keep planning even when every tier is off.
            // PlanSegmentsWithFallback applies the same test again for direct callers.
            if (!tiers.IsAnyEnabled && !preferScenic)
            {
                ValhallaDiag.Log("ALLANEX: alle Kurven-Kategorien (Kurvig/Sehr kurvig/Extrem kurvig) abgeschaltet → Fallback Superkurvig-Basisroute");
                return baseResult;
            }

            // Planning runs on the thread pool, so tile decoding and segment search do not block
            // the caller's context. Returning null from the lambda means "use the base route".
            var plan = await Task.Run(() =>
                {
                    var basePoints = baseResult.Points.Select(p => new GeoLocation(p.Lat, p.Lon)).ToList();
                    var plannerOptions = new AllanexPlannerOptions();
                    // Example: 10 waypoints give 14−10=4 free locations, so the budget is 4
                    // through points, or 2 segments, if the planner allows that many. 13 waypoints
                    // give 0, below 2, so the base route is used.
                    var pointBudget = InjectionPointBudget(waypoints.Count, plannerOptions.MaxThroughPoints);
                    if (pointBudget < 2)
                    {
                        ValhallaDiag.Log(
                            $"ALLANEX: {waypoints.Count} Wegpunkte lassen kein Injektions-Budget " +
                            $"(Locations-Limit {MaxTotalRequestLocations}) → Basisroute");
                        return null;
                    }
                    // A fresh random seed per request gives different curve plans for the same
                    // input. The seed is logged, and since PlanSegmentsWithFallback uses new
                    // Random(seed), a logged seed reproduces the plan.
                    var seed = Random.Shared.Next();
                    // The archive is disposed at the end of this lambda. This works because both
                    // loader delegates are only invoked synchronously inside
                    // PlanSegmentsWithFallback below, never after the lambda returns.
                    using var archive = new PmTilesArchive(curvyPath);
                    // Zoom 10 is used when the archive offers it. Otherwise it is pulled to the
                    // nearest available zoom, for example 8 for an archive spanning zooms 4 to 8.
                    var zoom = Math.Clamp(10, archive.MinZoom, archive.MaxZoom);
                    var segments = PlanSegmentsWithFallback(waypoints, basePoints,
                        baseResult.DistanceMeters, pointBudget, seed,
                        bounds => AllanexCurvySegmentLoader.LoadSegmentsInBounds(
                            archive.GetTile, zoom, bounds, ValhallaDiag.Log, cancellationToken,
                            preferScenic),
                        corridorKm => AllanexCurvySegmentLoader.LoadSegments(
                            archive.GetTile, zoom, basePoints, corridorKm, ValhallaDiag.Log,
                            cancellationToken, preferScenic),
                        ValhallaDiag.Log,
                        tiers,
                        preferScenic,
                        LoadPassPoints(_passPointsProvider, ValhallaDiag.Log));
                    // An empty plan is turned into null so that the caller returns the base route
                    // without running the guard.
                    return segments.Count == 0 ? null : new AllanexPlanContext(basePoints, segments);
                },
                cancellationToken).ConfigureAwait(false);
            // No plan means no injection was possible, so the guard is skipped and the base route
            // is returned.
            if (plan == null) return baseResult;
            // The guard gets closures over the same service, options and language, so its
            // recomputations match the base route request except for the injected points.
            return await ComputeFinalWithDoubleDrivingGuardAsync(
                baseResult, waypoints, plan.BasePoints, plan.Segments,
                (pts, ct) => _service.GetRouteAsync(pts, neutralOptions, language, ct),
                (from, to, ct) => _service.GetRouteAlternativesAsync(
                    new[] { from, to }, neutralOptions, language, ct),
                ValhallaDiag.Log,
                cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex)
        {
            // Any planning or guard failure other than cancellation is logged and answered with
            // the base route, so Allanex never fails harder than a plain route.
            ValhallaDiag.Log($"ALLANEX: Planung fehlgeschlagen ({ex.GetType().Name}: {ex.Message}) → Basisroute");
            return baseResult;
        }
    }

    /// <summary>
    /// Reads the pass points from the provider; a faulting provider degrades to "no passes" (log + null).
    /// </summary>
    public static IReadOnlyList<GeoLocation>? LoadPassPoints(
        Func<IReadOnlyList<GeoLocation>?>? provider, Action<string> log)
    {
        // A null provider gives null, meaning no passes. Only an exception from the provider is
        // logged.
        try { return provider?.Invoke(); }
        catch (Exception ex)
        {
            log($"ALLANEX: Pässe nicht ladbar ({ex.GetType().Name}: {ex.Message}) → Lotto ohne Pässe");
            return null;
        }
    }

    /// <summary>
    /// Plans the curvy segments: curve lotto first, corridor-greedy planner as fallback.
    /// Empty when all categories are off (and no scenic preference) or nothing fits.
    /// </summary>
    public static IReadOnlyList<AllanexPlannedSegment> PlanSegmentsWithFallback(
        IReadOnlyList<GeoLocation> waypoints, IReadOnlyList<GeoLocation> basePoints, double baseDistanceMeters,
        int pointBudget, int seed,
        Func<BoundingBox, IReadOnlyList<CurvySegment>> loadLegCandidates,
        Func<double, IReadOnlyList<CurvySegment>> loadCorridorCandidates,
        Action<string> log,
        CurvyTierSelection? tiers = null,
        bool preferScenic = false,
        IReadOnlyList<GeoLocation>? passPoints = null)
    {
        // A null tier selection means all tiers, matching the default used in
        // CalculateAllanexAsync.
        var enabledTiers = tiers ?? CurvyTierSelection.All;
        if (!enabledTiers.IsAnyEnabled && !preferScenic)
        {
            log("ALLANEX: alle Kurven-Kategorien abgeschaltet → keine Injektion, Basisroute");
            // An empty result tells CalculateAllanexAsync to skip the guard and return the base
            // route.
            return Array.Empty<AllanexPlannedSegment>();
        }

        var options = new AllanexLottoOptions
            { EnabledTiers = enabledTiers, PreferScenic = preferScenic, PassPoints = passPoints };
        // Total length the lotto may reach, not the extra length. Example: with a fraction of 0.25
        // and a 80 km base route, the budget is 1.25 × 80 = 100 km.
        var detourBudgetMeters =
            (1 + options.LottoDetourBudgetFraction) * baseDistanceMeters;
        log(
            $"ALLANEX: Kurven-Lotto Seed {seed}, Budget {detourBudgetMeters / 1000.0:F1} km " +
            $"(Basis {baseDistanceMeters / 1000.0:F1} km, +{options.LottoDetourBudgetFraction:P0}), " +
            $"Kategorien {enabledTiers.Key}" +
            (preferScenic ? ", Scenic" : string.Empty));
        // The curve lotto is tried first, picking candidates per leg from loadLegCandidates. The
        // seeded Random makes its choice deterministic for a given seed and input.
        var lottoPlan = AllanexLottoPlanner.Plan(
            waypoints, basePoints, baseDistanceMeters, pointBudget, loadLegCandidates,
            new Random(seed), options);
        if (lottoPlan.Segments.Count > 0)
        {
            log(
                $"ALLANEX: Kurven-Lotto: {lottoPlan.Segments.Count} Segment(e), davon " +
                $"{lottoPlan.SegmentsWithPass} mit Pass / {lottoPlan.Segments.Count * 2} through-Punkte, " +
                $"je Leg [{string.Join("/", lottoPlan.SegmentsPerLeg)}], " +
                $"Ketten-Schätzung {lottoPlan.EstimatedChainMeters / 1000.0:F1} km ≤ Budget {detourBudgetMeters / 1000.0:F1} km");
            // Each lotto segment adds two through points, its entry and exit, which is why the log
            // reports Segments.Count × 2.
            return lottoPlan.Segments;
        }

        log(
            $"ALLANEX: Kurven-Lotto ohne wählbare Segmente ({lottoPlan.CandidatesSeen} Kandidaten in den Leg-Rechtecken) " +
            $"→ Fallback Korridor-Greedy");
        // The corridor fallback gets the same point budget and tier settings as the lotto, so it
        // cannot exceed the request location limit either.
        var fallbackOptions = new AllanexPlannerOptions
            { MaxThroughPoints = pointBudget, EnabledTiers = enabledTiers, PreferScenic = preferScenic };
        // Corridor candidates are loaded only when the lotto found nothing, so the corridor tile
        // scan is skipped in the common case.
        var fallbackCandidates = loadCorridorCandidates(fallbackOptions.CorridorKm);
        var plan = AllanexWaypointPlanner.Plan(basePoints, baseDistanceMeters, fallbackCandidates, fallbackOptions);
        if (plan.Segments.Count == 0)
        {
            log(
                $"ALLANEX: keine injizierbaren Kurven-Segmente ({fallbackCandidates.Count} Kandidaten, " +
                $"{plan.CandidatesInCorridor} im Korridor) → Basisroute");
            // Empty when both planners fail, and the caller then keeps the base route.
            return Array.Empty<AllanexPlannedSegment>();
        }
        log(
            $"ALLANEX: {plan.Segments.Count} Kurven-Segmente / {plan.ThroughPoints.Count} through-Punkte (Korridor-Greedy) injiziert " +
            $"(Umweg-Schätzung {plan.DetourSpentMeters / 1000.0:F1} km, Budget {fallbackOptions.DetourBudgetFraction:P0} von {baseDistanceMeters / 1000.0:F1} km)");
        return plan.Segments;
    }

    // ---- Double-driving guard ---------------------------------------

    /// <summary>
    /// Even number of through points that still fit into the location budget next to the waypoints,
    /// capped at maxThroughPoints.
    /// </summary>
    public static int InjectionPointBudget(int waypointCount, int maxThroughPoints)
        => Math.Min(maxThroughPoints, (MaxTotalRequestLocations - waypointCount) & ~1);

    /// <summary>Engine u-turn maneuvers of a route, as locations.</summary>
    private static List<GeoLocation> UturnManeuverLocations(ValhallaRouteResult result)
        => (result.Maneuvers ?? Array.Empty<ValhallaManeuver>())
            .Where(m => m.IsUturn)
            .Select(m => new GeoLocation(m.Location.Lat, m.Location.Lon))
            .ToList();

    /// <summary>
    /// Returns the final injected route unless it contains an avoidable double driving.
    /// Per detected event: already accepted as unavoidable → ignore; assigned to an injected segment
    /// (not inherited from the base route) → remove the segment and recompute; assigned to a user via →
    /// try a loop repair with a helper point; inherited from the base route → accept; otherwise remove the
    /// nearest segment. At most 2 segment rounds and 2 via rounds; when repairs are exhausted the injected
    /// route is kept only if its doubled length does not exceed the base route's, else the base route is returned.
    /// </summary>
    public static async Task<ValhallaRouteResult> ComputeFinalWithDoubleDrivingGuardAsync(
        ValhallaRouteResult baseResult,
        IReadOnlyList<GeoLocation> originalWaypoints,
        IReadOnlyList<GeoLocation> basePoints,
        IReadOnlyList<AllanexPlannedSegment> plannedSegments,
        Func<IReadOnlyList<ValhallaGeoPoint>, CancellationToken, Task<ValhallaRouteResult?>> computeRoute,
        Func<ValhallaGeoPoint, ValhallaGeoPoint, CancellationToken, Task<IReadOnlyList<ValhallaRouteResult>>> computeAlternatives,
        Action<string> log,
        CancellationToken cancellationToken)
    {
        // Working copies. Removals and added helpers change only this call's lists, never the
        // planned input.
        var segments = plannedSegments.ToList();
        var helpers = new List<(GeoLocation Before, GeoLocation Helper)>();
        // Midpoints of events already accepted. Any later event within UnavoidableMatchMeters of
        // one of them is skipped in every following round.
        var unavoidable = new List<GeoLocation>();
        // Vias that already had a repair attempt. A second event at the same via is accepted as
        // unavoidable instead of being repaired again.
        var processedVias = new HashSet<int>();
        var segmentRounds = 0;
        var viaRounds = 0;

        (IReadOnlyList<AllanexDoubleDrivingEvent> events, List<GeoLocation> uturns, double meters) baseline =
            await Task.Run(() =>
            {
                // The base route's own double drivings and u-turns are measured once. Events near
                // them count as inherited and are not blamed on injected segments.
                var e = AllanexDoubleDrivingDetector.Detect(basePoints);
                return (e, UturnManeuverLocations(baseResult), e.Sum(ev => ev.DoubledLengthMeters));
            }, cancellationToken).ConfigureAwait(false);
        var (baseEvents, baseUturns, baseMeters) = baseline;

        var iteration = 0;
        // The loop runs for iteration 0 to 4, so at most five final routes are computed before
        // giving up with the base route.
        while (iteration <= 4)
        {
            // Rebuilt every round from the current segments and helpers, so removals and new
            // helper points take effect in the next engine call.
            var merged = BuildMergedWaypoints(originalWaypoints, basePoints, segments, helpers);
            var pts = merged.Select(w => new ValhallaGeoPoint(w.Latitude, w.Longitude)).ToList();
            var finalResult = await computeRoute(pts, cancellationToken).ConfigureAwait(false);
            // A failed engine call with injected points is not retried with fewer points. The base
            // route is returned straight away.
            if (finalResult == null)
            {
                log("ALLANEX: finale Route mit injizierten Punkten scheiterte → Basisroute");
                return baseResult;
            }

            var analysis = await Task.Run(() =>
            {
                var finalPoints = finalResult.Points.Select(
                    p => new GeoLocation(p.Lat, p.Lon)).ToList();
                var evs = AllanexDoubleDrivingDetector.Detect(finalPoints).ToList();
                // Adds engine u-turns that the geometric detector missed, so they too can be
                // blamed on a segment or via.
                AddEngineUturnPseudoEvents(finalResult, finalPoints, evs);
                return (finalPoints, evs);
            }, cancellationToken).ConfigureAwait(false);
            var finalPoints = analysis.finalPoints;
            var events = analysis.evs;

            // Pseudo-events carry zero doubled length, so only detected events count toward
            // finalMeters.
            var finalMeters = events.Sum(e => e.DoubledLengthMeters);
            var recompute = false;
            // Reclassifies the same events until a repair needs a new route. A via round that adds
            // no helper loops here again, and its events are then found in unavoidable or
            // processedVias.
            while (!recompute)
            {
                var unavoidableCount = 0;
                // Sorted, so the reverse removal below always deletes higher indices first.
                var blamedSegments = new SortedSet<int>();
                var viaTargets = new Dictionary<int, AllanexDoubleDrivingEvent>();
                var net = new List<AllanexDoubleDrivingEvent>();
                foreach (var ev in events)
                {
                    // Events already accepted are counted but not acted on again.
                    if (unavoidable.Any(c => c.DistanceTo(ev.MidPoint) <= UnavoidableMatchMeters))
                    {
                        unavoidableCount++;
                        continue;
                    }
                    var inBase = baseEvents.Any(b => b.MidPoint.DistanceTo(ev.MidPoint) <= BaseRouteMatchMeters)
                        || baseUturns.Any(b => b.DistanceTo(ev.MidPoint) <= BaseRouteMatchMeters);
                    // Only events not inherited from the base route are blamed on an injected
                    // segment. An inherited event near a segment falls through to the via and base
                    // rules.
                    if (!inBase)
                    {
                        var segIdx = NearestSegmentIndex(segments, ev.MidPoint, ThroughAssignMeters);
                        if (segIdx >= 0) { blamedSegments.Add(segIdx); continue; }
                    }
                    // A via is checked before the inherited rule, so an inherited event near a
                    // user via still gets a loop repair attempt.
                    var viaIdx = NearestUserViaIndex(originalWaypoints, ev.MidPoint, ViaAssignMeters);
                    if (viaIdx >= 0)
                    {
                        if (processedVias.Contains(viaIdx))
                        {
                            unavoidable.Add(ev.MidPoint);
                            unavoidableCount++;
                            log(
                                $"ALLANEX: Via {viaIdx}: Doppelbefahrung ({ev.DoubledLengthMeters:F0} m) " +
                                $"trotz Reparaturversuch → als unvermeidbar akzeptiert");
                        }
                        else
                        {
                            // One event per via is kept. A later event at the same via overwrites
                            // the earlier one.
                            viaTargets[viaIdx] = ev;
                        }
                        continue;
                    }
                    // Inherited from the base route and not near a user via, so it is accepted and
                    // remembered for the following rounds.
                    if (inBase)
                    {
                        unavoidable.Add(ev.MidPoint);
                        unavoidableCount++;
                        log(
                            $"ALLANEX: Doppelbefahrung ({ev.DoubledLengthMeters:F0} m) stammt aus der " +
                            $"Basisroute (kein Via in {ViaAssignMeters / 1000.0:F0} km) → akzeptiert");
                        continue;
                    }
                    // Neither inherited nor near a segment or via. It is handled by the
                    // precautionary removal rule below.
                    net.Add(ev);
                }

                // Every event was accepted or skipped, so the injected route is delivered as is.
                if (blamedSegments.Count == 0 && viaTargets.Count == 0 && net.Count == 0)
                {
                    log(
                        $"ALLANEX: Doppelbefahrung final {finalMeters:F0} m (Basis {baseMeters:F0} m), " +
                        $"{events.Count} Ereignis(se) ({unavoidableCount} unvermeidbar)");
                    return finalResult;
                }

                // Segment blame takes priority over via repair and precautionary removal while
                // segment rounds remain.
                if (blamedSegments.Count > 0 && segmentRounds < MaxUturnRepairRounds)
                {
                    segmentRounds++;
                    // Removing from the highest index down keeps the lower indices valid. Example:
                    // blamed {1, 3} of four segments removes 3, then 1, leaving the original
                    // segments 0 and 2.
                    foreach (var si in blamedSegments.Reverse()) segments.RemoveAt(si);
                    // With no segments and no helpers left, recomputing would only repeat the base
                    // route, so it is returned directly.
                    if (segments.Count == 0 && helpers.Count == 0)
                    {
                        log("ALLANEX: Doppelbefahrungs-Wächter: alle Kurven-Segmente entfernt → Basisroute");
                        return baseResult;
                    }
                    log(
                        $"ALLANEX: Doppelbefahrungs-Wächter: Segment(e) {string.Join(", ", blamedSegments)} " +
                        $"paarweise entfernt → Neuberechnung Runde {segmentRounds}");
                    recompute = true;
                    continue;
                }

                if (viaTargets.Count > 0 && viaRounds < MaxViaRepairRounds)
                {
                    viaRounds++;
                    // Cut indices map each merged location to a point on the final shape.
                    // TryRepairViaLoopAsync uses them to slice the legs before and after the via.
                    var cutIdx = await Task.Run(() => SliceCutIndices(finalPoints, merged), cancellationToken).ConfigureAwait(false);
                    var helperAdded = false;
                    // Counts locations including helpers added in this round, so each further
                    // helper is checked against the 14-location limit.
                    var plannedLocations = merged.Count;
                    foreach (var (viaIdx, ev) in viaTargets)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        // Marked before the attempt, so a failed repair is not retried for this
                        // via in later rounds.
                        processedVias.Add(viaIdx);
                        var via = originalWaypoints[viaIdx];
                        // Uses GeoLocation equality to find the user via among the merged
                        // locations. The repair needs a location both before and after it, so a
                        // via at either end gets no helper.
                        var mergedViaPos = merged.IndexOf(via);
                        var helper = mergedViaPos > 0 && mergedViaPos < merged.Count - 1
                            ? await TryRepairViaLoopAsync(baseResult, finalResult, finalPoints, merged, cutIdx,
                                mergedViaPos, viaIdx, plannedLocations, computeAlternatives, log, cancellationToken)
                                .ConfigureAwait(false)
                            : null;
                        // One helper per via. When the repair yields nothing, or a helper already
                        // exists for this via, the event is accepted as unavoidable.
                        if (helper != null && !helpers.Any(h => h.Before.Equals(via)))
                        {
                            helpers.Add((via, helper));
                            plannedLocations++;
                            helperAdded = true;
                        }
                        else
                        {
                            unavoidable.Add(ev.MidPoint);
                        }
                    }
                    // Without a new helper there is nothing to recompute, so classification runs
                    // again with the updated unavoidable list.
                    if (helperAdded) recompute = true;
                    continue;
                }

                if (net.Count > 0 && segments.Count > 0 && segmentRounds < MaxUturnRepairRounds)
                {
                    segmentRounds++;
                    // With an unlimited distance, any segment matches, so -1 is possible only when
                    // no segments remain. That case is ruled out by the condition above.
                    var segIdx = NearestSegmentIndex(segments, net[0].MidPoint, double.MaxValue);
                    if (segIdx < 0) segIdx = 0;
                    segments.RemoveAt(segIdx);
                    log(
                        $"ALLANEX: Doppelbefahrungs-Wächter: Ereignis ({net[0].DoubledLengthMeters:F0} m) ohne " +
                        $"zuordenbares Segment/Via — Segment {segIdx} vorsorglich entfernt → Neuberechnung " +
                        $"Runde {segmentRounds}");
                    recompute = true;
                    continue;
                }

                // Repairs are exhausted. The injected route is kept only if its doubled length is
                // not worse than the base route's, for example 400 m against a base of 600 m.
                if (finalMeters > baseMeters)
                {
                    log(
                        $"ALLANEX: Doppelbefahrung final {finalMeters:F0} m > Basis {baseMeters:F0} m nach allen " +
                        $"Reparatur-Runden → Basisroute");
                    return baseResult;
                }
                log(
                    $"ALLANEX: Doppelbefahrung final {finalMeters:F0} m ≤ Basis {baseMeters:F0} m — reparierte " +
                    $"Route trotz {events.Count} Ereignis(sen) geliefert");
                return finalResult;
            }
            iteration++;
        }

        // Reached after five recomputations without a final decision.
        log("ALLANEX: Doppelbefahrungs-Wächter: Runden-Limit erreicht → Basisroute");
        return baseResult;
    }

    /// <summary>Merged waypoints incl. bound helper points (inserted right after their Before reference).</summary>
    private static List<GeoLocation> BuildMergedWaypoints(
        IReadOnlyList<GeoLocation> originalWaypoints,
        IReadOnlyList<GeoLocation> basePoints,
        List<AllanexPlannedSegment> segments,
        List<(GeoLocation Before, GeoLocation Helper)> helpers)
    {
        // Flattens each segment into its entry and exit and orders them by distance along the base
        // route, so through points follow the driving direction.
        var throughs = segments
            .SelectMany(s => new[] { (s.Entry, s.EntryAlongMeters), (s.Exit, s.ExitAlongMeters) })
            .OrderBy(p => p.Item2)
            .ToList();
        // MergeIntoWaypoints places the through points among the original waypoints using the base
        // route shape.
        var waypoints = AllanexWaypointPlanner.MergeIntoWaypoints(originalWaypoints, basePoints, throughs)
            .ToList();
        // Helpers are inserted after the planner merge, immediately after their via. The engine
        // then routes via → helper → next location along the chosen alternative.
        foreach (var (before, helper) in helpers)
        {
            var pos = waypoints.IndexOf(before);
            // Position 0 is never used as an anchor, and a via that is not found yields -1 and is
            // skipped, so a helper is dropped when its via is missing.
            if (pos > 0 && pos < waypoints.Count) waypoints.Insert(pos + 1, helper);
        }

        return waypoints;
    }

    /// <summary>
    /// Adds pseudo-events for engine u-turn maneuvers that are not already covered by a detected event.
    /// </summary>
    private static void AddEngineUturnPseudoEvents(
        ValhallaRouteResult finalResult,
        List<GeoLocation> finalPoints,
        List<AllanexDoubleDrivingEvent> events)
    {
        var maneuvers = finalResult.Maneuvers;
        // Without maneuvers or shape points there is nothing to map to arc positions.
        if (maneuvers == null || maneuvers.Count == 0 || finalPoints.Count == 0) return;
        // Cumulative distance along the shape per point index. Example: three points 100 m and 250
        // m apart give [0, 100, 350].
        var arcMeters = new double[finalPoints.Count];
        for (var i = 1; i < finalPoints.Count; i++)
            arcMeters[i] = arcMeters[i - 1] + finalPoints[i - 1].DistanceTo(finalPoints[i]);
        foreach (var m in maneuvers)
        {
            if (!m.IsUturn) continue;
            var loc = new GeoLocation(m.Location.Lat, m.Location.Lon);
            // The maneuver offset is treated as a shape index and clamped into range, so an
            // out-of-range offset maps to the first or last point.
            var arc = arcMeters[Math.Clamp(m.Offset, 0, finalPoints.Count - 1)];
            // A u-turn is covered when its arc position lies within 200 m of either pass of an
            // existing event, or its location is within 200 m of that event's midpoint.
            if (events.Any(e =>
                (arc >= e.FirstPassStartArcMeters - ManeuverDedupeMeters && arc <= e.FirstPassEndArcMeters + ManeuverDedupeMeters)
                || (arc >= e.SecondPassStartArcMeters - ManeuverDedupeMeters && arc <= e.SecondPassEndArcMeters + ManeuverDedupeMeters)
                || e.MidPoint.DistanceTo(loc) <= ManeuverDedupeMeters)) continue;
            // Pseudo-event at the u-turn with zero doubled length and collapsed arc bounds. It can
            // be assigned to a segment or via but adds nothing to the doubled meters.
            events.Add(new AllanexDoubleDrivingEvent(loc, 0, arc, arc, arc, arc, true));
        }
    }

    /// <summary>Index of the planned segment whose entry or exit lies within maxMeters of p; -1 if none.</summary>
    private static int NearestSegmentIndex(List<AllanexPlannedSegment> segments, GeoLocation p, double maxMeters)
    {
        var best = -1;
        // Starting from maxMeters means only segments within the limit can win. A segment with
        // entry or exit exactly at the limit still counts.
        var bestDist = maxMeters;
        for (var i = 0; i < segments.Count; i++)
        {
            var d = Math.Min(segments[i].Entry.DistanceTo(p), segments[i].Exit.DistanceTo(p));
            // The comparison uses <=, so on equal distances the later segment wins.
            if (d <= bestDist) { bestDist = d; best = i; }
        }
        return best;
    }

    /// <summary>Index of a user via (original 1..n-1) near p; -1 if none.</summary>
    private static int NearestUserViaIndex(IReadOnlyList<GeoLocation> originalWaypoints, GeoLocation p, double maxMeters)
    {
        var best = -1;
        var bestDist = maxMeters;
        // Skips the start and the destination, so only intermediate user waypoints can be vias.
        // With two waypoints the result is always -1.
        for (var i = 1; i < originalWaypoints.Count - 1; i++)
        {
            var d = originalWaypoints[i].DistanceTo(p);
            if (d <= bestDist) { bestDist = d; best = i; }
        }
        return best;
    }

    /// <summary>
    /// Loop repair at a user via: picks the route alternative from the via to the next waypoint with the least
    /// overlap with the outbound leg. Accepted when that overlap is below 30% of the original one and the new total
    /// stays within 1.35× the base distance; returns a helper point at half the alternative's length, else null.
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
        // The helper adds one location. Example: 14 planned locations already would become 15, so
        // no repair is tried.
        if (plannedLocationCount + 1 > MaxTotalRequestLocations)
        {
            log(
                $"ALLANEX: Via {viaNumber}: Locations-Limit {MaxTotalRequestLocations} erreicht — " +
                $"keine Schleifen-Reparatur möglich");
            return null;
        }
        var via = merged[mergedViaPos];
        var next = merged[mergedViaPos + 1];
        // hinLeg is the route into the via, from the previous merged location. origLeg is the
        // route out to the next location. Both are sliced from the final shape by cut index.
        var hinLeg = Slice(finalPoints, cutIdx[mergedViaPos - 1], cutIdx[mergedViaPos]);
        var origLeg = Slice(finalPoints, cutIdx[mergedViaPos], cutIdx[mergedViaPos + 1]);
        // Legs with fewer than two points, which includes empty slices from non-increasing cuts,
        // cannot be measured, so no repair is tried.
        if (hinLeg.Count < 2 || origLeg.Count < 2) return null;
        var origOverlap = await Task.Run(
            () => AllanexDoubleDrivingDetector.MeasureOverlapMeters(origLeg, hinLeg), cancellationToken)
            .ConfigureAwait(false);
        // Without measurable overlap between the legs there is nothing to improve, so the repair
        // is skipped.
        if (origOverlap <= 0)
        {
            log($"ALLANEX: Via {viaNumber}: keine messbare Überlappung Rückfahrt/Hinfahrt — keine Reparatur");
            return null;
        }

        var alternatives = await computeAlternatives(
            new ValhallaGeoPoint(via.Latitude, via.Longitude),
            new ValhallaGeoPoint(next.Latitude, next.Longitude), cancellationToken).ConfigureAwait(false);
        if (alternatives == null || alternatives.Count == 0)
        {
            log($"ALLANEX: Via {viaNumber}: keine überlappungsarme Alternative — hin-und-zurück unvermeidbar");
            return null;
        }
        // Scans all alternatives off the calling thread and keeps the one whose shape overlaps the
        // inbound leg least. Alternatives with fewer than two points are skipped.
        var (bestAlt, bestOverlap, bestShape) = await Task.Run(() =>
        {
            ValhallaRouteResult? bestAlt = null;
            var bestOverlap = double.MaxValue;
            List<GeoLocation>? bestShape = null;
            foreach (var alt in alternatives)
            {
                if (alt?.Points == null || alt.Points.Count < 2) continue;
                var altShape = alt.Points.Select(p => new GeoLocation(p.Lat, p.Lon)).ToList();
                var altOverlap = AllanexDoubleDrivingDetector.MeasureOverlapMeters(altShape, hinLeg);
                if (altOverlap < bestOverlap)
                {
                    bestOverlap = altOverlap;
                    bestAlt = alt;
                    bestShape = altShape;
                }
            }
            return (bestAlt, bestOverlap, bestShape);
        }, cancellationToken).ConfigureAwait(false);
        // The rule is strict. Example: original overlap 1000 m accepts an alternative with 250 m
        // but rejects one with exactly 300 m.
        if (bestAlt == null || bestShape == null || bestOverlap >= ViaOverlapImprovementFactor * origOverlap)
        {
            log(
                $"ALLANEX: Via {viaNumber}: keine überlappungsarme Alternative (beste " +
                $"{(bestAlt == null ? "-" : $"{bestOverlap:F0} m")} vs Original {origOverlap:F0} m) " +
                $"— hin-und-zurück unvermeidbar");
            return null;
        }

        var origMeters = PolylineMeters(origLeg);
        // Swaps the outgoing leg's shape length for the alternative's engine distance. Example:
        // final 120 km, leg 10 km, alternative 14 km give 124 km, which is within a 135 km budget
        // for a 100 km base route.
        var newTotal = finalResult.DistanceMeters - origMeters + bestAlt.DistanceMeters;
        var budget = 1.35 * baseResult.DistanceMeters;
        if (newTotal > budget)
        {
            log(
                $"ALLANEX: Via {viaNumber}: Alternative sprengt das Umweg-Budget " +
                $"({newTotal / 1000.0:F1} km > {budget / 1000.0:F1} km) — hin-und-zurück unvermeidbar");
            return null;
        }

        // A point halfway along the alternative pulls the recomputed route onto that alternative
        // instead of the original return path.
        var helper = PointAtHalfArc(bestShape);
        log(
            $"ALLANEX: Via {viaNumber}: Schleifen-Reparatur — Alternative mit Überlappung {bestOverlap:F0} m statt " +
            $"{origOverlap:F0} m, Helfer-Punkt eingefügt → Neuberechnung");
        return helper;
    }

    /// <summary>
    /// Route point index nearest to each waypoint, searched forward in order; the first and last
    /// waypoints are fixed to the route's ends.
    /// </summary>
    private static int[] SliceCutIndices(
        IReadOnlyList<GeoLocation> route, IReadOnlyList<GeoLocation> waypoints)
    {
        var cuts = new int[waypoints.Count];
        // The first waypoint is pinned to the route start, and the last is set after the loop.
        cuts[0] = 0;
        var searchFrom = 0;
        // Each interior waypoint searches from the previous cut onward, so cuts never decrease.
        // Two vias may share the same index.
        for (var i = 1; i < waypoints.Count - 1; i++)
        {
            var bestIdx = searchFrom;
            var bestDist = double.MaxValue;
            // Searches all remaining points for the nearest one, not just the first close match.
            for (var j = searchFrom; j < route.Count; j++)
            {
                var d = route[j].DistanceTo(waypoints[i]);
                if (d < bestDist)
                {
                    bestDist = d;
                    bestIdx = j;
                }
            }
            cuts[i] = bestIdx;
            searchFrom = bestIdx;
        }
        // Pins the destination to the last route point regardless of distance.
        cuts[cuts.Length - 1] = route.Count - 1;
        return cuts;
    }

    private static List<GeoLocation> Slice(List<GeoLocation> pts, int fromIdx, int toIdx)
    {
        // Non-increasing cuts give an empty slice, which TryRepairViaLoopAsync rejects.
        if (toIdx <= fromIdx) return new List<GeoLocation>();
        // Both ends are inclusive. Example: from 3 to 7 returns the five points 3 to 7.
        return pts.GetRange(fromIdx, toIdx - fromIdx + 1);
    }

    private static double PolylineMeters(IReadOnlyList<GeoLocation> pts)
    {
        // Sum of point-to-point distances. Fewer than two points give 0.
        var m = 0.0;
        for (var i = 1; i < pts.Count; i++) m += pts[i - 1].DistanceTo(pts[i]);
        return m;
    }

    /// <summary>Base route points and planned segments handed from planning to the double-driving guard.</summary>
    private sealed record AllanexPlanContext(
        List<GeoLocation> BasePoints,
        IReadOnlyList<AllanexPlannedSegment> Segments);

    /// <summary>Point at half the arc length of the polyline.</summary>
    private static GeoLocation PointAtHalfArc(List<GeoLocation> shape)
    {
        // Walks the segments until the half length is reached, then interpolates linearly in
        // latitude and longitude within that segment.
        var total = PolylineMeters(shape);
        var half = total / 2;
        var walked = 0.0;
        for (var i = 1; i < shape.Count; i++)
        {
            var segLen = shape[i - 1].DistanceTo(shape[i]);
            // Zero-length segments are skipped, so the division below never divides by zero.
            // Example: segments of 100 m and 300 m, half 200 m, give f = (200−100)/300 = 1/3 on
            // the second segment.
            if (walked + segLen >= half && segLen > 0)
            {
                var f = (half - walked) / segLen;
                return new GeoLocation(
                    shape[i - 1].Latitude + f * (shape[i].Latitude - shape[i - 1].Latitude),
                    shape[i - 1].Longitude + f * (shape[i].Longitude - shape[i - 1].Longitude));
            }
            walked += segLen;
        }
        // Reached only when no positive-length segment reaches half, for example when all points
        // coincide. The last point is then returned.
        return shape[^1];
    }

    /// <summary>Maps core travel mode to Valhalla costing.</summary>
    public static ValhallaTravelMode MapTravelMode(TravelMode mode) => mode switch
    {
        TravelMode.Motorcycle => ValhallaTravelMode.Motorcycle,
        TravelMode.Bicycle => ValhallaTravelMode.Bicycle,
        TravelMode.Pedestrian => ValhallaTravelMode.Pedestrian,
        TravelMode.Hiking => ValhallaTravelMode.Hiking,
        _ => ValhallaTravelMode.Car
    };

    /// <summary>Translates core routing options to Valhalla costing options.</summary>
    public static ValhallaRouteOptions MapOptions(RoutingOptions options) => new()
    {
        TravelMode = MapTravelMode(options.TravelMode),
        AvoidHighways = options.AvoidHighways,
        AvoidTolls = options.AvoidTolls,
        AvoidFerries = options.AvoidFerries,
        Optimization = options.Optimization == RouteOptimization.Shortest
            ? ValhallaOptimization.Shortest
            : ValhallaOptimization.Fastest,
        Windingness = options.Allanex
            ? ValhallaWindingness.MoreCurvy
            : options.Windingness switch
              {
                  RouteWindingness.Curvy or RouteWindingness.Low => ValhallaWindingness.Curvy,
                  RouteWindingness.VeryCurvy => ValhallaWindingness.MoreCurvy,
                  _ => ValhallaWindingness.Normal
              },
        BicycleType = options.BicycleType switch
        {
            RouteBicycleType.Cross => ValhallaBicycleType.Cross,
            RouteBicycleType.Mountain => ValhallaBicycleType.Mountain,
            _ => ValhallaBicycleType.Road
        },
        AvoidUnpaved = options.AvoidUnpaved,
        PreferUnpaved = options.PreferUnpaved && !options.Allanex,
        PreferMinorRoads = options.PreferMinorRoads,
        HikingDifficulty = options.HikingDifficulty,
        UseHighways = options.UseHighways,
        UseTrails = options.UseTrails,
        UseHills = options.UseHills,
        WalkingSpeedKmh = options.WalkingSpeedKmh,
        VehicleHeight = options.VehicleHeightMeters,
        VehicleWidth = options.VehicleWidthMeters,
        VehicleLength = options.VehicleLengthMeters,
        VehicleWeight = options.VehicleWeightTonnes
    };

    /// <summary>Translates Valhalla route result to core route result.</summary>
    public static RouteResult MapResult(ValhallaRouteResult result)
    {
        // Engine points become core locations one-to-one, keeping their order.
        var points = result.Points
            .Select(p => new GeoLocation(p.Lat, p.Lon))
            .ToList();

        // Null maneuvers become an empty list, so the result always carries a maneuver list. The
        // u-turn flag and shape offset are not carried over.
        var maneuvers = (result.Maneuvers ?? Array.Empty<ValhallaManeuver>())
            .Select(m => new RouteManeuver
            {
                Location = new GeoLocation(m.Location.Lat, m.Location.Lon),
                Instruction = m.Instruction,
                DistanceMeters = m.DistanceMeters,
                Duration = m.Duration
            })
            .ToList();

        // Distance and duration come straight from the engine result, not from the mapped points.
        return new RouteResult
        {
            Points = points,
            DistanceMeters = result.DistanceMeters,
            Duration = result.Duration,
            Maneuvers = maneuvers
        };
    }
}
