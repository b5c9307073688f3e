/*
 * Builds a route that detours through selected curvy stretches while keeping double driving of the
 * same road in check. The base route comes first and is returned whenever curvy data is missing,
 * planning yields nothing, or the new route drives more doubled road than the base. Planning tries
 * the lotto planner first and falls back to corridor planning along the base route. Each planned
 * segment adds an entry and an exit point between the user's waypoints. The merged request is
 * routed and scanned for doubled stretches and U-turns, and each detected event drops a segment or
 * adds a helper point behind a waypoint before the route is computed again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DorsaTia.Offline;
using DorsaTia.Offline.Allanex;
using DorsaTia.Valhalla;

namespace DorsaTia.Routing
{
    /// <summary>
    /// Allanex-Routenbau: erzeugt aus der bereits berechneten Basisroute eine kurvigere
    /// Route, die durch gewaehlte lokale Kurven-Abschnitte fuehrt, und prueft sie mit dem
    /// Doppelbefahrungs-Waechter (<see cref="AllanexDoubleDrivingDetector"/>).
    /// Fehlen Kurvendaten oder scheitert die Planung, bleibt es bei der Basisroute.
    ///
    /// Auswahl der Abschnitte: zuerst der Kurven-Lotto
    /// (DorsaTia.Offline.Allanex.AllanexLottoPlanner), ohne Ergebnis die
    /// Korridor-Planung DorsaTia.Core.Routing.Allanex.AllanexWaypointPlanner.Plan.
    /// </summary>
    internal static class AllanexRouteBuilder
    {
        /// <summary>Waechter → Umbau-Hook, Stufe 1 (Segment raus, Neuberechnung).</summary>
        public const int MaxUturnRepairRounds = 2;

        /// <summary>Waechter → Umbau-Hook, Stufe 2 (vermeidbares Zwischenziel - Helferpunkt-Hook).</summary>
        public const int MaxViaRepairRounds = 2;

        /// <summary>Zielobergrenze des Providers fuer Wegpunkte UND Via-Fragmente zusammen.</summary>
        public const int MaxTotalRequestLocations = 14;

        /// <summary>Signatur-Zuordnung: ein Waechter-Ereignis zaehlt zum Segment, wenn sein Mittelpunkt hoechstens so weit von Ein- oder Ausstiegspunkt entfernt liegt.</summary>
        public const double ThroughAssignMeters = 1500.0;

        /// <summary>Signatur-Zuordnung: Ereignisse am Nutzer-Zwischenziel.</summary>
        public const double ViaAssignMeters = 2000.0;

        /// <summary>Basis trug das Ereignis: Offset einer Basis-Uturn-Manoevermarke bzw. Doppelbefahrungs-Mittelpunkt innerhalb dieses Abstands.</summary>
        public const double BaseRouteMatchMeters = 300.0;

        /// <summary>Ereignisse innerhalb dieses Abstands zu einem bereits als unvermeidbar angenommenen Ort gelten ebenfalls als unvermeidbar.</summary>
        public const double UnavoidableMatchMeters = 500.0;

        /// <summary>Schleifenreparatur gilt nur, wenn die Ueberlappung der Alternative mit der Hinfahrt unter diesem Anteil der Original-Ueberlappung liegt.</summary>
        public const double ViaOverlapImprovementFactor = 0.3;

        /// <summary>Weniger als 200 m Versatz gelten als derselbe Manoevermarker.</summary>
        private const double ManeuverDedupeMeters = 200.0;

        /// <summary>Quelle fuer den Startwert des Kurven-Lottos.</summary>
        private static readonly System.Random seedSource = new System.Random();
        /// <summary>
        /// System.Random is not meant for concurrent calls, and several planning runs can draw
        /// seeds at once, so every draw from the shared seedSource goes through this lock.
        /// </summary>
        private static readonly object seedGate = new object();

        /// <summary>
        /// Carries the base geometry and the chosen segments out of the background planning task; a
        /// null context tells the caller to keep the base route.
        /// </summary>
        private sealed class PlanContext
        {
            public PlanContext(List<GeoLocation> basePoints, IReadOnlyList<AllanexPlannedSegment> segments)
            {
                BasePoints = basePoints;
                Segments = segments;
            }

            public List<GeoLocation> BasePoints { get; }
            public IReadOnlyList<AllanexPlannedSegment> Segments { get; }
        }

        /// <summary>
        /// Result of the one-time scan of the base route: its doubled-driving events, its U-turn
        /// maneuver locations and the summed doubled length used as the final yardstick.
        /// </summary>
        private sealed class BaseScan
        {
            public BaseScan(IReadOnlyList<AllanexDoubleDrivingEvent> events, List<GeoLocation> uturns, double meters)
            {
                Events = events;
                Uturns = uturns;
                Meters = meters;
            }

            public IReadOnlyList<AllanexDoubleDrivingEvent> Events { get; }
            public List<GeoLocation> Uturns { get; }
            public double Meters { get; }
        }

        /// <summary>
        /// Geometry and events of one computed candidate route, returned together from the
        /// background scan so the guard loop can classify them.
        /// </summary>
        private sealed class FinalScan
        {
            public FinalScan(List<GeoLocation> points, List<AllanexDoubleDrivingEvent> events)
            {
                Points = points;
                Events = events;
            }

            public List<GeoLocation> Points { get; }
            public List<AllanexDoubleDrivingEvent> Events { get; }
        }

        /// <summary>
        /// The alternative with the least overlap with the inbound leg, kept with its measured
        /// overlap and its converted shape so the midpoint helper can be taken from it.
        /// </summary>
        private sealed class BestAlternative
        {
            public BestAlternative(ValhallaRouteResult route, double overlapMeters, List<GeoLocation> shape)
            {
                Route = route;
                OverlapMeters = overlapMeters;
                Shape = shape;
            }

            public ValhallaRouteResult Route { get; }
            public double OverlapMeters { get; }
            public List<GeoLocation> Shape { get; }
        }

        /// <summary>
        /// Budget fuer die einzufuegenden Durchfahrtspunkte: die Providerobergrenze minus die
        /// Nutzerpositionen, auf eine gerade Zahl abgerundet (je Abschnitt Ein- und Ausstieg),
        /// hoechstens der konfigurierte Planer-Zielwert.
        /// </summary>
        public static int InjectionPointBudget(int waypointCount, int maxThroughPoints)
        {
            // Clearing bit 0 rounds down to an even count so every segment keeps both its entry
            // and its exit; for example 5 waypoints give (14 - 5) & ~1 = 8, and 13 waypoints give
            // 1 & ~1 = 0, which the caller rejects. With more than 14 waypoints the result goes
            // negative.
            return Math.Min(maxThroughPoints, (MaxTotalRequestLocations - waypointCount) & ~1);
        }

        /// <exception cref="ArgumentNullException">
        /// <paramref name="waypoints"/> oder <paramref name="computeRoute"/> ist <see langword="null"/>.
        /// </exception>
        /// <exception cref="OperationCanceledException">
        /// Abbruch waehrend eines Netzaufrufs.
        /// </exception>
        public static async Task<ValhallaRouteResult> CalculateAsync(IReadOnlyList<ValhallaGeoPoint> waypoints, Func<IReadOnlyList<ValhallaGeoPoint>, CancellationToken, Task<ValhallaRouteResult>> computeRoute, Func<ValhallaGeoPoint, ValhallaGeoPoint, CancellationToken, Task<IReadOnlyList<ValhallaRouteResult>>> computeAlternatives, string curvyDataPath, CurvyTierSelection tiers, Action<string> log, CancellationToken cancellationToken = default)
        {
            if (waypoints == null) throw new ArgumentNullException("waypoints");
            if (computeRoute == null) throw new ArgumentNullException("computeRoute");
            // A missing logger becomes a no-op delegate, so the calls below never have to test for
            // null.
            Action<string> trace = log ?? delegate(string _) { };

            // The base route is computed before any curvy data is touched, because it is the
            // fallback for every failure below and its geometry and length drive the planning.
            ValhallaRouteResult baseResult = await computeRoute(waypoints, cancellationToken).ConfigureAwait(false);
            // With no base route there is nothing to fall back to, so null passes straight through
            // to the caller.
            if (baseResult == null) return null;

            try
            {
                // Without a readable data file nothing can be planned, so the base route is
                // returned unchanged.
                if (string.IsNullOrEmpty(curvyDataPath) || !File.Exists(curvyDataPath))
                {
                    trace("ALLANEX: keine Kurvendaten installiert - es bleibt bei der superkurvigen Basisroute");
                    return baseResult;
                }

                // Leere Kategorienmenge: nichts laden, nichts einplanen - das Ergebnis ist die
                // unveraenderte superkurvige Basisroute, keine leere Einfuegung.
                if (tiers.IsNone)
                {
                    trace("ALLANEX: alle Kurven-Kategorien abgeschaltet - es bleibt bei der superkurvigen Basisroute");
                    return baseResult;
                }

                // The user waypoints are converted once here and reused both in planning and in
                // the guard, which later matches events against them.
                List<GeoLocation> userPoints = waypoints
                    .Select(p => new GeoLocation(p.Lat, p.Lon)).ToList();

                // Kachel-Zugriff und Planung laufen im Hintergrund.
                PlanContext ctx = await Task.Run(delegate
                {
                    // The base geometry converted here is stored in the PlanContext and reused for
                    // merge ordering and the base scan, so it is not rebuilt later.
                    List<GeoLocation> basePoints = baseResult.Points
                        .Select(p => new GeoLocation(p.Lat, p.Lon)).ToList();
                    AllanexPlannerOptions options = new AllanexPlannerOptions();
                    // The budget is derived from the total request limit, so more user waypoints
                    // leave fewer through points for curvy segments.
                    int planBudget = InjectionPointBudget(waypoints.Count, options.MaxThroughPoints);
                    // Below 2 points not even one entry/exit pair fits; returning null makes the
                    // outer code keep the base route.
                    if (planBudget < 2)
                    {
                        trace("ALLANEX: " + waypoints.Count + " Wegpunkte lassen keinen Platz fuer Kurven-Abschnitte "
                            + "(Obergrenze " + MaxTotalRequestLocations + ") - Basisroute");
                        return null;
                    }
                    int plannerSeed;
                    // A fresh seed is drawn on every call, so two runs with the same waypoints can
                    // pick different segments; the seed is logged so a plan can be reproduced.
                    lock (seedGate) { plannerSeed = seedSource.Next(); }
                    // The archive is disposed when this block ends, and both loader delegates read
                    // tiles from it, so all planning that calls them has to finish inside the
                    // block.
                    using (PmTilesArchive archive = new PmTilesArchive(curvyDataPath))
                    {
                        // Zoom 10 is requested but pulled into the archive's own zoom range; an
                        // archive holding only zooms 12 to 14 is read at 12.
                        int zoom = MathClamp(10, archive.MinZoom, archive.MaxZoom);
                        // The lotto planner loads candidates per bounding box of a leg, while the
                        // corridor planner further down loads them by a corridor width in
                        // kilometres around the whole base geometry.
                        Func<AllanexBounds, IReadOnlyList<CurvySegment>> loadLegCandidates = bounds =>
                            AllanexCurvySegmentLoader.LoadSegmentsInBounds(archive.GetTile, zoom, bounds, trace, cancellationToken);
                        Func<double, IReadOnlyList<DorsaTia.Core.Routing.Allanex.CurvySegment>> loadCorridorCandidates = corridorKm =>
                            DorsaTia.Core.Routing.Allanex.AllanexCurvySegmentLoader.LoadSegments(archive.GetTile, zoom, basePoints, corridorKm, trace, cancellationToken);
                        // Lotto first, corridor second; both loaders are passed in so tiles are
                        // read only for the planner that actually runs.
                        IReadOnlyList<AllanexPlannedSegment> segments = PlanSegmentsWithFallback(
                            userPoints, basePoints, baseResult.DistanceMeters, planBudget,
                            plannerSeed, loadLegCandidates, loadCorridorCandidates, trace, tiers);
                        // An empty plan maps to null, just like a lack of budget, so the caller
                        // needs only one check.
                        return segments.Count == 0 ? null : new PlanContext(basePoints, segments);
                    }
                }, cancellationToken).ConfigureAwait(false);
                // No plan means the base route is the answer; no further routing calls are made.
                if (ctx == null) return baseResult;

                // The guard owns the rest: it routes the merged waypoints and may remove segments
                // or add helper points over several rounds.
                return await ComputeFinalWithDoubleDrivingGuardAsync(
                    baseResult, userPoints, ctx.BasePoints, ctx.Segments, computeRoute, computeAlternatives,
                    trace, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown before the general handler below, so a cancelled
                // request is not turned into a silent base-route result.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure in tile reading, planning or routing degrades to the base
                // route, with the exception type and message in the log.
                trace("ALLANEX: Planung fehlgeschlagen (" + ex.GetType().Name + ": " + ex.Message + ") - Basisroute");
                return baseResult;
            }
        }

        /// <summary>
        /// Plant die Kurven-Abschnitte mit dem Kurven-Lotto; liefert dieser keine Abschnitte,
        /// faellt die Planung auf <c>AllanexWaypointPlanner.Plan</c> im Korridor der
        /// Basisroute zurueck.
        /// </summary>
        public static IReadOnlyList<AllanexPlannedSegment> PlanSegmentsWithFallback(
            IReadOnlyList<GeoLocation> waypoints, IReadOnlyList<GeoLocation> basePoints,
            double baseDistanceMeters, int pointBudget, int seed,
            Func<AllanexBounds, IReadOnlyList<CurvySegment>> loadLegCandidates,
            Func<double, IReadOnlyList<DorsaTia.Core.Routing.Allanex.CurvySegment>> loadCorridorCandidates,
            Action<string> log, CurvyTierSelection tiers)
        {
            // A null logger becomes a no-op so the method can be called directly without one.
            if (log == null) log = delegate(string _) { };

            // Leere Kategorienmenge: kein Kandidat waere waehlbar - die Basisroute bleibt stehen.
            if (tiers.IsNone)
            {
                log("ALLANEX: alle Kurven-Kategorien abgeschaltet - keine Einfuegung, Basisroute");
                return new AllanexPlannedSegment[0];
            }

            // Only the tier selection is set on the lotto options; every other lotto setting keeps
            // its default.
            AllanexLottoOptions lottoOptions = new AllanexLottoOptions { EnabledTiers = tiers };
            // The budget is computed here only for the log; the lotto planner gets the base
            // distance and its options and applies the detour fraction itself. With a fraction of
            // 0.2 and a 50 km base the log shows 60.0 km.
            double budgetMeters = (1.0 + lottoOptions.LottoDetourBudgetFraction) * baseDistanceMeters;
            log("ALLANEX: Kurven-Lotto Startwert " + seed
                + ", Budget " + (budgetMeters / 1000.0).ToString("F1") + " km "
                + "(Basis " + (baseDistanceMeters / 1000.0).ToString("F1") + " km), Kategorien " + tiers.CacheKey);
            // Seeding a new Random from the given seed makes the lotto choice repeatable for
            // identical inputs and candidates.
            AllanexLottoPlan lottoPlan = AllanexLottoPlanner.Plan(
                waypoints, basePoints, baseDistanceMeters, pointBudget,
                loadLegCandidates, new Random(seed), lottoOptions);
            // A non-empty lotto plan wins outright; the corridor planner is not consulted.
            if (lottoPlan.Segments.Count > 0)
            {
                log("ALLANEX: Kurven-Lotto: " + lottoPlan.Segments.Count + " Abschnitt(e) / "
                    + (lottoPlan.Segments.Count * 2) + " Durchfahrtspunkte, "
                    + "je Teilstrecke [" + string.Join("/", lottoPlan.SegmentsPerLeg.Select(v => v.ToString()).ToArray()) + "], "
                    + "Ketten-Schaetzung " + (lottoPlan.EstimatedChainMeters / 1000.0).ToString("F1")
                    + " km bei Budget " + (budgetMeters / 1000.0).ToString("F1") + " km");
                return lottoPlan.Segments;
            }

            log("ALLANEX: Kurven-Lotto ohne waehlbare Abschnitte (" + lottoPlan.CandidatesSeen + " Kandidaten) - "
                + "Rueckfall auf die Korridor-Planung");
            // The corridor planner uses its own options and tier types, so the point budget and
            // the three tier flags are copied across.
            DorsaTia.Core.Routing.Allanex.AllanexPlannerOptions options = new DorsaTia.Core.Routing.Allanex.AllanexPlannerOptions
            {
                MaxThroughPoints = pointBudget,
                EnabledTiers = new DorsaTia.Core.Maps.CurvyTierSelection(tiers.Tier1, tiers.Tier2, tiers.Tier3)
            };
            // The corridor width comes from the corridor planner's options, so candidates are
            // loaded only after those options exist.
            IReadOnlyList<DorsaTia.Core.Routing.Allanex.CurvySegment> corridorCandidates = loadCorridorCandidates(options.CorridorKm);
            // The corridor plan is built on the base geometry alone; unlike the lotto planner it
            // does not receive the user waypoints.
            DorsaTia.Core.Routing.Allanex.AllanexPlan plan = AllanexWaypointPlanner.Plan(basePoints, baseDistanceMeters, corridorCandidates, options);
            if (plan.Segments.Count == 0)
            {
                log("ALLANEX: keine einfuegbaren Kurven-Abschnitte (" + corridorCandidates.Count
                    + " Kandidaten, " + plan.CandidatesInCorridor + " im Korridor) - Basisroute");
                return new AllanexPlannedSegment[0];
            }

            log("ALLANEX: " + plan.Segments.Count + " Kurven-Abschnitte / " + plan.ThroughPoints.Count + " Durchfahrtspunkte "
                + "aus der Korridor-Planung eingefuegt (Umweg-Schaetzung " + (plan.DetourSpentMeters / 1000.0).ToString("F1") + " km)");
            // Corridor segments are mapped to the planned-segment type the guard works with,
            // keeping entry, exit and both positions along the base route.
            return plan.Segments.Select(s => new AllanexPlannedSegment(s.Entry, s.Exit, s.EntryAlongMeters, s.ExitAlongMeters)).ToList();
        }

        /// <summary>
        /// Rechnet die Route mit den eingefuegten Abschnitten und prueft sie mit dem
        /// Doppelbefahrungs-Waechter (<see cref="AllanexDoubleDrivingDetector"/>).
        /// Ereignisse an Abschnitten entfernen diese, Ereignisse an Nutzer-Zwischenzielen
        /// werden ueber einen Helferpunkt einer Alternativstrecke repariert; Ereignisse, die
        /// schon die Basisroute hatte, gelten als unvermeidbar. Nach jedem Umbau wird neu
        /// gerechnet. Liegt die Doppelbefahrung am Ende ueber der der Basisroute oder sind
        /// die Runden erschoepft, wird <paramref name="baseResult"/> geliefert.
        /// </summary>
        public static async Task<ValhallaRouteResult> ComputeFinalWithDoubleDrivingGuardAsync(ValhallaRouteResult baseResult, IReadOnlyList<GeoLocation> originalWaypoints, IReadOnlyList<GeoLocation> basePoints, IReadOnlyList<AllanexPlannedSegment> plannedSegments, Func<IReadOnlyList<ValhallaGeoPoint>, CancellationToken, Task<ValhallaRouteResult>> computeRoute, Func<ValhallaGeoPoint, ValhallaGeoPoint, CancellationToken, Task<IReadOnlyList<ValhallaRouteResult>>> computeAlternatives, Action<string> log, CancellationToken cancellationToken)
        {
            // Same no-op logger fallback as in the other entry points, because this method is
            // public as well.
            if (log == null) log = delegate(string _) { };

            // A copy is edited so that removing segments never changes the caller's list.
            List<AllanexPlannedSegment> segments = plannedSegments.ToList();
            // Pairs of user waypoint and helper point; BuildMergedWaypoints puts each helper
            // directly after its waypoint on every later round.
            List<KeyValuePair<GeoLocation, GeoLocation>> helpers = new List<KeyValuePair<GeoLocation, GeoLocation>>();
            // Locations accepted as unavoidable; any later event within UnavoidableMatchMeters of
            // one of them is counted and not repaired again.
            List<GeoLocation> unavoidable = new List<GeoLocation>();
            // Indices of user waypoints that already had a repair attempt, so a second event at
            // the same waypoint is accepted and not retried.
            HashSet<int> processedVias = new HashSet<int>();
            // This counter is shared by the segment-removal branch and the unknown-event branch,
            // so together they remove segments in at most MaxUturnRepairRounds rounds.
            int segmentRounds = 0;
            int viaRounds = 0;

            // Doppelbefahrungen und U-Turns der Basisroute einmal im Hintergrund erfassen.
            BaseScan baseScan = await Task.Run(delegate
            {
                // The base route is scanned once because it never changes; its events and U-turns
                // mark which doubled driving comes from the base route.
                IReadOnlyList<AllanexDoubleDrivingEvent> events = AllanexDoubleDrivingDetector.Detect(basePoints);
                // Doubled lengths of all base events are summed; a candidate that ends up with
                // more doubled metres than this is thrown away at the end.
                return new BaseScan(events, UturnManeuverLocations(baseResult), events.Sum(e => e.DoubledLengthMeters));
            }, cancellationToken).ConfigureAwait(false);

            // Jeder Durchlauf rechnet die Route einmal; nur ein Umbau fuehrt in den naechsten Durchlauf.
            for (int iteration = 0; iteration <= MaxUturnRepairRounds + MaxViaRepairRounds; iteration++)
            {
                // The request is rebuilt from scratch on every round, so removed segments and new
                // helpers both take effect without patching the previous list.
                List<GeoLocation> merged = BuildMergedWaypoints(originalWaypoints, basePoints, segments, helpers);
                List<ValhallaGeoPoint> request = merged.Select(w => new ValhallaGeoPoint(w.Latitude, w.Longitude)).ToList();

                // One routing call per round; a failed call ends the whole attempt with the base
                // route and does not retry.
                ValhallaRouteResult finalResult = await computeRoute(request, cancellationToken).ConfigureAwait(false);
                if (finalResult == null)
                {
                    log("ALLANEX: Route mit eingefuegten Punkten scheiterte - Basisroute");
                    return baseResult;
                }

                // Detection runs on the thread pool because it scans the full route geometry.
                FinalScan scan = await Task.Run(delegate
                {
                    List<GeoLocation> points = finalResult.Points.Select(p => new GeoLocation(p.Lat, p.Lon)).ToList();
                    List<AllanexDoubleDrivingEvent> evs = AllanexDoubleDrivingDetector.Detect(points).ToList();
                    // The engine's own U-turn maneuvers are added as zero-length events, so they
                    // take part in classification but add nothing to the doubled-metre sum.
                    AddEngineUturnPseudoEvents(finalResult, points, evs);
                    return new FinalScan(points, evs);
                }, cancellationToken).ConfigureAwait(false);
                List<GeoLocation> finalPoints = scan.Points;
                List<AllanexDoubleDrivingEvent> events = scan.Events;
                // The sum also holds events that end up unavoidable, so the comparison with the
                // base sum uses the full doubled length of the route.
                double finalMeters = events.Sum(e => e.DoubledLengthMeters);

                // The inner loop classifies again without a new route when a repair branch ends
                // without a change, for example when no via got a helper; until then events were
                // moved into the unavoidable list.
                bool recompute = false;
                while (!recompute)
                {
                    // Targets are rebuilt on each pass, because the unavoidable list and the
                    // processed vias can grow between passes.
                    int unavoidableCount = 0;
                    SortedSet<int> throughTargets = new SortedSet<int>();
                    Dictionary<int, AllanexDoubleDrivingEvent> viaTargets = new Dictionary<int, AllanexDoubleDrivingEvent>();
                    List<AllanexDoubleDrivingEvent> unknownEvents = new List<AllanexDoubleDrivingEvent>();

                    // Jedes Ereignis zuordnen: bereits unvermeidbar, Abschnitt, Nutzer-Zwischenziel,
                    // aus der Basisroute oder nicht zuordenbar.
                    foreach (AllanexDoubleDrivingEvent ev in events)
                    {
                        // A known unavoidable location is checked first, so it is neither assigned
                        // to a segment nor repaired again.
                        if (unavoidable.Any(c => c.DistanceTo(ev.MidPoint) <= UnavoidableMatchMeters)) { unavoidableCount++; continue; }
                        // An event is treated as coming from the base route if it lies within 300
                        // m of a base event midpoint or of a base U-turn location.
                        bool inBase = baseScan.Events.Any(b => b.MidPoint.DistanceTo(ev.MidPoint) <= BaseRouteMatchMeters) || baseScan.Uturns.Any(b => b.DistanceTo(ev.MidPoint) <= BaseRouteMatchMeters);
                        if (!inBase)
                        {
                            // Only events not already seen in the base route are blamed on a curvy
                            // segment, and only if an entry or exit lies within 1500 m.
                            int through = NearestSegmentIndex(segments, ev.MidPoint, ThroughAssignMeters);
                            if (through >= 0) { throughTargets.Add(through); continue; }
                        }
                        // Events near a user via are matched even if the base route had them; the
                        // via check runs before the base-route acceptance below, so such events
                        // still get a repair attempt.
                        int via = NearestUserViaIndex(originalWaypoints, ev.MidPoint, ViaAssignMeters);
                        if (via >= 0)
                        {
                            // A via that already had one repair attempt is not retried; its event
                            // is recorded so nearby events become unavoidable too.
                            if (processedVias.Contains(via))
                            {
                                // Reparaturversuch am selben Via ist gescheitert: akzeptieren,
                                // nicht erneut reparieren.
                                unavoidable.Add(ev.MidPoint);
                                unavoidableCount++;
                                log("ALLANEX: Zwischenziel " + via + ": Doppelbefahrung (" + ev.DoubledLengthMeters.ToString("F0")
                                    + " m) trotz Reparaturversuch - als unvermeidbar angenommen");
                            }
                            else
                            {
                                // Only one event per via is kept: a later event near the same via
                                // replaces the earlier one.
                                viaTargets[via] = ev;
                            }
                            continue;
                        }
                        // An event from the base route with neither a nearby segment nor a via is
                        // accepted, since the base route drove it as well.
                        if (inBase)
                        {
                            unavoidable.Add(ev.MidPoint);
                            unavoidableCount++;
                            log("ALLANEX: Doppelbefahrung (" + ev.DoubledLengthMeters.ToString("F0")
                                + " m) stammt aus der Basisroute - angenommen");
                            continue;
                        }
                        // What remains is near neither a segment, a via nor a base event; it is
                        // handled by precautionary segment removal below.
                        unknownEvents.Add(ev);
                    }

                    // Nothing left to repair means the current route is accepted, even if it holds
                    // unavoidable events.
                    if (throughTargets.Count == 0 && viaTargets.Count == 0 && unknownEvents.Count == 0)
                    {
                        log("ALLANEX: Doppelbefahrung endgueltig " + finalMeters.ToString("F0") + " m (Basis " + baseScan.Meters.ToString("F0") + " m), "
                            + events.Count + " Ereignis(se), davon " + unavoidableCount + " unvermeidbar");
                        return finalResult;
                    }

                    // Segment removal takes priority over via repair; it runs while segment rounds
                    // remain.
                    if (throughTargets.Count > 0 && segmentRounds < MaxUturnRepairRounds)
                    {
                        segmentRounds++;
                        // Indices are removed from highest to lowest so earlier indices stay
                        // valid; removing {1, 3} from five segments first drops index 3, then
                        // index 1.
                        foreach (int i in throughTargets.Reverse()) segments.RemoveAt(i);
                        // With no segments and no helpers left the request would be the plain user
                        // waypoints again, so the base route is returned directly.
                        if (segments.Count == 0 && helpers.Count == 0)
                        {
                            log("ALLANEX: Waechter hat alle Kurven-Abschnitte verworfen - Basisroute");
                            return baseResult;
                        }
                        log("ALLANEX: Waechter: Abschnitt(e) " + string.Join(", ", throughTargets.Select(v => v.ToString()).ToArray())
                            + " paarweise entfernt - Neuberechnung Runde " + segmentRounds);
                        recompute = true;
                    }
                    else if (viaTargets.Count > 0 && viaRounds < MaxViaRepairRounds)
                    {
                        // One via round covers every via target found in this pass.
                        viaRounds++;
                        // Cut indices split the route geometry at each merged waypoint and are
                        // computed once for all vias in this round.
                        int[] cutIdx = await Task.Run(() => SliceCutIndices(finalPoints, merged), cancellationToken).ConfigureAwait(false);
                        bool helperAdded = false;
                        // This count grows with every accepted helper, so later vias in the same
                        // round see the request grow toward the location limit.
                        int plannedLocations = merged.Count;
                        foreach (KeyValuePair<int, AllanexDoubleDrivingEvent> kv in viaTargets)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            // The via is marked before the attempt, so it counts as tried even if
                            // the attempt fails or throws.
                            processedVias.Add(kv.Key);
                            GeoLocation via = originalWaypoints[kv.Key];
                            // IndexOf finds the via in the merged list; a result of -1 or an end
                            // position skips the repair, since the via needs both a waypoint
                            // before and after it.
                            int mergedViaPos = merged.IndexOf(via);
                            GeoLocation helper = null;
                            // Only positions with a waypoint on both sides are tried, because the
                            // repair reads the inbound leg and the following leg around the via.
                            if (mergedViaPos > 0 && mergedViaPos < merged.Count - 1)
                                helper = await TryRepairViaLoopAsync(baseResult, finalResult, finalPoints, merged,
                                    cutIdx, mergedViaPos, kv.Key, plannedLocations, computeAlternatives,
                                    log, cancellationToken).ConfigureAwait(false);
                            // At most one helper is kept per via, matched by object identity with
                            // the waypoint instance.
                            if (helper != null && !helpers.Any(h => ReferenceEquals(h.Key, via)))
                            {
                                helpers.Add(new KeyValuePair<GeoLocation, GeoLocation>(via, helper));
                                plannedLocations++;
                                helperAdded = true;
                            }
                            else
                            {
                                // A failed attempt makes the event's location unavoidable, so the
                                // next classification pass will not target it again.
                                unavoidable.Add(kv.Value.MidPoint);
                            }
                        }
                        // Without any new helper the inner loop classifies once more with the
                        // grown unavoidable list instead of recomputing the same request.
                        if (helperAdded) recompute = true;
                    }
                    else if (unknownEvents.Count > 0 && segments.Count > 0 && segmentRounds < MaxUturnRepairRounds)
                    {
                        // This branch uses the same round counter as segment removal, so it stops
                        // once MaxUturnRepairRounds removals have happened in total.
                        segmentRounds++;
                        // With an unlimited distance this picks the segment nearest to the first
                        // unknown event, whatever the distance.
                        int removal = NearestSegmentIndex(segments, unknownEvents[0].MidPoint, double.MaxValue);
                        // The index 0 fallback covers the case where no distance qualified, so one
                        // segment is still removed.
                        if (removal < 0) removal = 0;
                        segments.RemoveAt(removal);
                        log("ALLANEX: Waechter: Ereignis (" + unknownEvents[0].DoubledLengthMeters.ToString("F0")
                            + " m) ohne zuordenbaren Abschnitt - Abschnitt " + removal
                            + " vorsorglich entfernt, Neuberechnung Runde " + segmentRounds);
                        recompute = true;
                    }
                    else
                    {
                        // With all repair branches used up, the doubled metres decide: more than
                        // the base route means the base route is returned.
                        if (finalMeters > baseScan.Meters)
                        {
                            log("ALLANEX: Doppelbefahrung " + finalMeters.ToString("F0") + " m ueber Basis " + baseScan.Meters.ToString("F0")
                                + " m nach allen Reparaturrunden - Basisroute");
                            return baseResult;
                        }
                        log("ALLANEX: Doppelbefahrung " + finalMeters.ToString("F0") + " m unter oder gleich Basis " + baseScan.Meters.ToString("F0")
                            + " m - reparierte Route trotz " + events.Count + " Ereignis(sen) geliefert");
                        return finalResult;
                    }
                }
            }
            // Reached only after MaxUturnRepairRounds + MaxViaRepairRounds + 1 route computations
            // each ended in a change.
            log("ALLANEX: Waechter: Rundenzahl erschoepft - Basisroute");
            return baseResult;
        }

        /// <summary>Orte der U-Turn-Manoever einer Route.</summary>
        private static List<GeoLocation> UturnManeuverLocations(ValhallaRouteResult result)
        {
            // A route without a maneuver list simply yields no U-turn locations.
            IReadOnlyList<ValhallaManeuver> maneuvers = result.Maneuvers;
            // An empty list lets the base-route match run without a null check.
            if (maneuvers == null) return new List<GeoLocation>();
            return maneuvers
                .Where(m => m.IsUturn)
                .Select(m => new GeoLocation(m.Location.Lat, m.Location.Lon))
                .ToList();
        }

        /// <summary>
        /// Fuegt Ein- und Ausstiegspunkte der Abschnitte nach ihrer Lage entlang der
        /// Basisroute in die Nutzerpunkte ein und setzt jeden Helferpunkt direkt hinter
        /// sein Zwischenziel.
        /// </summary>
        private static List<GeoLocation> BuildMergedWaypoints(IReadOnlyList<GeoLocation> originalWaypoints, IReadOnlyList<GeoLocation> basePoints, List<AllanexPlannedSegment> segments, List<KeyValuePair<GeoLocation, GeoLocation>> helpers)
        {
            // Entry and exit points are flattened and sorted by distance along the base route, so
            // a segment whose exit lies before another segment's entry is still ordered by
            // position.
            List<KeyValuePair<GeoLocation, double>> through = segments
                .SelectMany(s => new[]
                {
                    new KeyValuePair<GeoLocation, double>(s.Entry, s.EntryAlongMeters),
                    new KeyValuePair<GeoLocation, double>(s.Exit, s.ExitAlongMeters)
                })
                .OrderBy(p => p.Value)
                .ToList();
            // Placing the sorted through points between the user waypoints is left to
            // MergeIntoWaypoints, which also receives the base geometry.
            List<GeoLocation> points = AllanexWaypointPlanner.MergeIntoWaypoints(originalWaypoints, basePoints, through.Select(p => (p.Key, p.Value)).ToList()).ToList();
            // Helpers are placed after all through points are merged, so each one sits directly
            // behind its via and before any through point that follows it.
            foreach (KeyValuePair<GeoLocation, GeoLocation> helper in helpers)
            {
                // The via is looked up again in each new merged list, since earlier insertions
                // shift positions.
                int idx = points.IndexOf(helper.Key);
                // idx > 0 keeps helpers off the start point and skips vias that are not found.
                if (idx > 0 && idx < points.Count) points.Insert(idx + 1, helper.Value);
            }
            return points;
        }

        /// <summary>
        /// Ergaenzt die U-Turn-Manoever der Route als Ereignisse ohne Laenge, sofern sie nicht
        /// schon in einem erkannten Ereignis oder in dessen Naehe liegen.
        /// </summary>
        private static void AddEngineUturnPseudoEvents(ValhallaRouteResult finalResult, List<GeoLocation> finalPoints, List<AllanexDoubleDrivingEvent> events)
        {
            // Without maneuvers or geometry there is nothing to add.
            IReadOnlyList<ValhallaManeuver> maneuvers = finalResult.Maneuvers;
            // An empty point list would leave no index for the offset clamp below, so it returns
            // early.
            if (maneuvers == null || maneuvers.Count == 0 || finalPoints.Count == 0) return;
            // acc[i] is the arc length from the route start to point i; with steps of 100 m and 50
            // m it holds [0, 100, 150].
            double[] acc = new double[finalPoints.Count];
            for (int i = 1; i < finalPoints.Count; i++)
            {
                acc[i] = acc[i - 1] + AllanexGeoExtensions.DistanceTo(finalPoints[i - 1], finalPoints[i]);
            }
            foreach (ValhallaManeuver maneuver in maneuvers)
            {
                if (!maneuver.IsUturn) continue;
                GeoLocation loc = new GeoLocation(maneuver.Location.Lat, maneuver.Location.Lon);
                // The maneuver offset is read as an index into the route geometry and clamped to
                // its range before the arc length is looked up.
                double arc = acc[MathClamp(maneuver.Offset, 0, finalPoints.Count - 1)];
                // A U-turn is a duplicate if its arc lies within 200 m of either pass of a
                // detected event or its location lies within 200 m of the event midpoint; for
                // example arc 1150 m is covered by a first pass spanning 1300 to 2000 m.
                bool duplicate = events.Any(e => (arc >= e.FirstPassStartArcMeters - ManeuverDedupeMeters && arc <= e.FirstPassEndArcMeters + ManeuverDedupeMeters) || (arc >= e.SecondPassStartArcMeters - ManeuverDedupeMeters && arc <= e.SecondPassEndArcMeters + ManeuverDedupeMeters) || e.MidPoint.DistanceTo(loc) <= ManeuverDedupeMeters);
                if (!duplicate)
                {
                    // Length 0.0 and a single arc position for all four pass bounds: the pseudo
                    // event is a point on the route, not a stretch.
                    events.Add(new AllanexDoubleDrivingEvent(loc, 0.0, arc, arc, arc, arc, true));
                }
            }
        }

        /// <summary>Signatur: der dem Mittelpunkt naechststehende Abschnitt; hoechstens <paramref name="maxMeters"/> entfernt, sonst <c>-1</c>.</summary>
        private static int NearestSegmentIndex(List<AllanexPlannedSegment> segments, GeoLocation p, double maxMeters)
        {
            // -1 signals that no segment lies within maxMeters.
            int best = -1;
            // Starting from maxMeters means only segments at or below that distance can win.
            double bestDistance = maxMeters;
            for (int i = 0; i < segments.Count; i++)
            {
                double d = Math.Min(segments[i].Entry.DistanceTo(p), segments[i].Exit.DistanceTo(p));
                // With <=, a later segment at the same distance replaces an earlier one.
                if (d <= bestDistance) { bestDistance = d; best = i; }
            }
            return best;
        }

        /// <summary>Signatur: das dem Mittelpunkt naechststehende Nutzer-Zwischenziel (nie der Start); hoechstens <paramref name="maxMeters"/> entfernt, sonst <c>-1</c>.</summary>
        private static int NearestUserViaIndex(IReadOnlyList<GeoLocation> originalWaypoints, GeoLocation p, double maxMeters)
        {
            // -1 signals that no via lies within maxMeters.
            int best = -1;
            double bestDistance = maxMeters;
            // The loop skips the first and last waypoint, so start and destination are never
            // counted as vias.
            for (int i = 1; i < originalWaypoints.Count - 1; i++)
            {
                double d = originalWaypoints[i].DistanceTo(p);
                if (d <= bestDistance) { bestDistance = d; best = i; }
            }
            return best;
        }

        /// <summary>
        /// Schleifenreparatur an einem Zwischenziel: sucht unter den Alternativstrecken vom
        /// Zwischenziel zum naechsten Punkt die mit der geringsten Ueberlappung mit der
        /// Hinfahrt und liefert den Punkt auf halber Laenge dieser Alternative als
        /// Helferpunkt, oder <see langword="null"/> mit dem Grund im Log.
        /// </summary>
        private static async Task<GeoLocation> TryRepairViaLoopAsync(
            ValhallaRouteResult baseResult, ValhallaRouteResult finalResult,
            List<GeoLocation> finalPoints, List<GeoLocation> merged, int[] cutIdx,
            int mergedViaPos, int viaNumber, int plannedLocationCount,
            Func<ValhallaGeoPoint, ValhallaGeoPoint, CancellationToken,
                Task<IReadOnlyList<ValhallaRouteResult>>> computeAlternatives,
            Action<string> log, CancellationToken cancellationToken)
        {
            // Without an alternatives provider no repair is possible, and the caller then marks
            // the event unavoidable.
            if (computeAlternatives == null) return null;

            // Providerobergrenze: der Helferpunkt braucht einen weiteren Platz.
            if (plannedLocationCount + 1 > MaxTotalRequestLocations)
            {
                log("ALLANEX: Zwischenziel " + viaNumber + ": Punkte-Obergrenze " + MaxTotalRequestLocations
                    + " erreicht - keine Schleifenreparatur moeglich");
                return null;
            }

            // via and next are taken from the merged list, so next can be a through point or
            // helper and not only the next user waypoint.
            GeoLocation via = merged[mergedViaPos];
            GeoLocation next = merged[mergedViaPos + 1];
            // The inbound leg runs from the previous merged waypoint's cut to the via's cut; both
            // slices include their end points, so the via point is shared.
            List<GeoLocation> hinLeg = Slice(finalPoints, cutIdx[mergedViaPos - 1], cutIdx[mergedViaPos]);
            // The outbound leg is the part the alternative would replace, from the via to the next
            // merged waypoint.
            List<GeoLocation> origLeg = Slice(finalPoints, cutIdx[mergedViaPos], cutIdx[mergedViaPos + 1]);
            // A slice with fewer than two points has no length to measure, so no repair is tried.
            if (hinLeg.Count < 2 || origLeg.Count < 2) return null;

            // The overlap measure is run on the thread pool; it gives the yardstick an alternative
            // has to beat.
            double origOverlap = await Task.Run(delegate
            {
                return AllanexDoubleDrivingDetector.MeasureOverlapMeters(origLeg, hinLeg);
            }, cancellationToken).ConfigureAwait(false);
            // If the outbound leg does not overlap the inbound leg, an alternative cannot improve
            // anything.
            if (origOverlap <= 0.0)
            {
                log("ALLANEX: Zwischenziel " + viaNumber + ": keine messbare Ueberlappung von Hin- und Rueckfahrt - keine Reparatur");
                return null;
            }

            // Alternativen fuer die Strecke vom Zwischenziel zum naechsten Punkt.
            IReadOnlyList<ValhallaRouteResult> alternatives = await computeAlternatives(
                new ValhallaGeoPoint(via.Latitude, via.Longitude),
                new ValhallaGeoPoint(next.Latitude, next.Longitude), cancellationToken).ConfigureAwait(false);
            // No alternatives means the out-and-back driving has to stay.
            if (alternatives == null || alternatives.Count == 0)
            {
                log("ALLANEX: Zwischenziel " + viaNumber + ": keine Alternativstrecke - Hin und Zurueck unvermeidbar");
                return null;
            }

            // Alternative mit der geringsten Ueberlappung mit der Hinfahrt.
            BestAlternative best = await Task.Run(delegate
            {
                // double.MaxValue as the start means any alternative with at least two points is
                // taken; strict < keeps the first of equal overlaps.
                ValhallaRouteResult bestRoute = null;
                double bestOverlap = double.MaxValue;
                List<GeoLocation> bestShape = null;
                foreach (ValhallaRouteResult alt in alternatives)
                {
                    if (alt == null || alt.Points == null || alt.Points.Count < 2) continue;
                    List<GeoLocation> altPoints = alt.Points
                        .Select(p => new GeoLocation(p.Lat, p.Lon)).ToList();
                    double overlap = AllanexDoubleDrivingDetector.MeasureOverlapMeters(altPoints, hinLeg);
                    // Alternatives without geometry were skipped above, so bestShape is never left
                    // holding a route without points.
                    if (overlap < bestOverlap)
                    {
                        bestOverlap = overlap;
                        bestRoute = alt;
                        bestShape = altPoints;
                    }
                }
                return new BestAlternative(bestRoute, bestOverlap, bestShape);
            }, cancellationToken).ConfigureAwait(false);
            // The best alternative must overlap the inbound leg by less than 0.3 of the original;
            // with 1000 m original overlap, 299 m passes and 300 m fails.
            if (best.Route == null || best.Shape == null || best.OverlapMeters >= ViaOverlapImprovementFactor * origOverlap)
            {
                log("ALLANEX: Zwischenziel " + viaNumber + ": keine ueberlappungsarme Alternative "
                    + "(beste " + (best.Route != null ? best.OverlapMeters.ToString("F0") + " m" : "-")
                    + " gegen Original " + origOverlap.ToString("F0") + " m) - Hin und Zurueck unvermeidbar");
                return null;
            }

            // Umweg-Budget gegen die Basisroute: die Alternative ersetzt das Teilstueck ab dem Zwischenziel.
            double origLegLen = AllanexGeoExtensions.PolylineMeters(origLeg);
            // The tail is the final distance without the outbound leg's geometry length, so the
            // estimate mixes the reported route distance with a polyline length.
            double tailMeters = finalResult.DistanceMeters - origLegLen;
            // The estimated total swaps the outbound leg for the alternative: a 120 km route with
            // a 10 km leg and a 14 km alternative gives 124 km.
            double alternativeRouteMeters = tailMeters + best.Route.DistanceMeters;
            // The limit is 1.35 times the base route distance, so a 100 km base allows at most 135
            // km and the 124 km example passes.
            double budgetMaxViolation = 1.35 * baseResult.DistanceMeters;
            if (alternativeRouteMeters > budgetMaxViolation)
            {
                log("ALLANEX: Zwischenziel " + viaNumber + ": Alternative sprengt das Umweg-Budget "
                    + "(" + (alternativeRouteMeters / 1000.0).ToString("F1") + " km ueber "
                    + (budgetMaxViolation / 1000.0).ToString("F1") + " km) - Hin und Zurueck unvermeidbar");
                return null;
            }

            // The helper sits at half the arc length of the alternative, so routing through it
            // should follow that alternative rather than the overlapping leg.
            GeoLocation helper = PointAtHalfArc(best.Shape);
            log("ALLANEX: Zwischenziel " + viaNumber + ": Schleifenreparatur - Alternative mit Ueberlappung "
                + best.OverlapMeters.ToString("F0") + " m statt " + origOverlap.ToString("F0") + " m, Helferpunkt eingefuegt");
            return helper;
        }

        /// <summary>
        /// Schnittindizes der Routengeometrie je Wegpunkt: der naechstliegende Routenpunkt,
        /// vorwaerts ab dem vorigen Schnitt gesucht; Start und Ende liegen an den Routenenden.
        /// </summary>
        private static int[] SliceCutIndices(IReadOnlyList<GeoLocation> route, IReadOnlyList<GeoLocation> waypoints)
        {
            // One cut per merged waypoint, indexing into the route geometry.
            int[] idx = new int[waypoints.Count];
            idx[0] = 0;
            int search = 0;
            // The first and last cut are set to the route ends, so only inner waypoints are
            // searched.
            for (int i = 1; i < waypoints.Count - 1; i++)
            {
                int best = search;
                double bestDistance = double.MaxValue;
                // The search starts at the previous cut and runs to the route end, so cuts never
                // go backward even if the route passes a waypoint twice.
                for (int k = search; k < route.Count; k++)
                {
                    double d = AllanexGeoExtensions.DistanceTo(route[k], waypoints[i]);
                    // Strict < keeps the first of equally near points, the earliest along the
                    // route.
                    if (d < bestDistance) { bestDistance = d; best = k; }
                }
                idx[i] = best;
                // The next waypoint is searched from here on, so consecutive cuts may be equal,
                // which Slice turns into an empty leg.
                search = best;
            }
            // The destination always cuts at the last route point, even if an inner cut landed
            // later.
            idx[idx.Length - 1] = route.Count - 1;
            return idx;
        }

        private static List<GeoLocation> Slice(List<GeoLocation> pts, int fromIdx, int toIdx)
        {
            // Equal or reversed cuts give an empty slice, which the repair treats as too short.
            if (toIdx <= fromIdx) return new List<GeoLocation>();
            // Both ends are included, so cuts 4 and 7 return the four points 4, 5, 6 and 7.
            return pts.GetRange(fromIdx, toIdx - fromIdx + 1);
        }

        /// <summary>Der Punkt auf halber Laenge der Linie.</summary>
        private static GeoLocation PointAtHalfArc(List<GeoLocation> shape)
        {
            // The target is half the total polyline length along the shape.
            double half = AllanexGeoExtensions.PolylineMeters(shape) / 2.0;
            double acc = 0.0;
            for (int i = 1; i < shape.Count; i++)
            {
                double step = AllanexGeoExtensions.DistanceTo(shape[i - 1], shape[i]);
                // Zero-length steps are skipped, which also avoids dividing by zero below.
                if (acc + step >= half && step > 0.0)
                {
                    // f is the fraction of this step needed to reach the half mark: steps of 100 m
                    // and 300 m give half 200 m, reached at f = (200 - 100) / 300 = 1/3 into the
                    // second step.
                    double f = (half - acc) / step;
                    return new GeoLocation(
                        shape[i - 1].Latitude + f * (shape[i].Latitude - shape[i - 1].Latitude),
                        shape[i - 1].Longitude + f * (shape[i].Longitude - shape[i - 1].Longitude));
                }
                acc += step;
            }
            // If no step reaches the half mark, for instance when all steps have zero length, the
            // last point is returned.
            return shape[shape.Count - 1];
        }

        /// <summary>
        /// Returns min when value is below min, max when it is above max, and value otherwise.
        /// </summary>
        private static int MathClamp(int value, int min, int max)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }
    }
}
