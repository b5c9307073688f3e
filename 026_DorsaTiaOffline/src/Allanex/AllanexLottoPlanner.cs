/*
 * Plans randomised detours onto curvy road segments between consecutive user waypoints, keeping
 * the waypoints themselves unchanged. Plan splits a pair budget across legs in proportion to their
 * straight-line length. It then loads and filters candidates for each leg through the supplied
 * delegate. It walks each leg from its start, drawing a weighted-random pick among the top-scored
 * candidates inside a cone aimed at the leg end, until the leg's quota, the arrival distance or
 * the detour budget stops it. A key set and a midpoint list are shared by all legs, so no segment
 * is reused and no two picks sit closer than MinSpacingKm. Finally each leg's picks are spread
 * evenly between its waypoints' projections on the base route.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorsaTia.Offline.Allanex;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing.Allanex;

namespace DorsaTia.Offline.Allanex
{
    /// <summary>
    /// Лото-отклонения. Для каждой пары пользовательских точек вдоль участка тянется заданное число
    /// curvy-сегментов, но выбираются они не по лучшему счёту, а случайно из нескольких лучших кандидатов.
    /// Пользовательские точки остаются в том же порядке и числе.
    ///
    /// Кандидат рассматривается, если его ближний конец лежит в конусе вокруг направления
    /// текущая точка→конец участка; дистанция и полуугол конуса настраиваются.
    /// Расход ограничен (1+LottoDetourBudgetFraction)×длина базового маршрута.
    /// </summary>
    public static class AllanexLottoPlanner
    {
        /// <summary>Насколько самый центральный кандидат конуса (угол 0 до оси) предпочтительнее самого бокового; 25% — «как правило лучше боковых» без жёсткого запрета.</summary>
        private const double CenterBiasFraction = 0.25;

        /// <summary>Коэффициент М3 относительно М1/М2: кандидаты М3 весят вдвое, остальные равны.</summary>
        private const double Tier3WeightFactor = 2.0;

        /// <summary>
        /// Converts the bounds expansion from metres to degrees of latitude; LegBounds divides by
        /// the cosine of latitude as well to get degrees of longitude.
        /// </summary>
        private const double MetersPerLatDegree = 111320.0;

        /// <summary>Минимальный шаг вперёд по базовому маршруту между проекциями соседних пользовательских точек.</summary>
        private const double MinWaypointAlongStepMeters = 1.0;

        /// <summary>
        /// Returns Empty when there are fewer than two waypoints or route points, a non-positive
        /// base distance, a null delegate or rng, or no enabled tiers. Each segment costs two
        /// points (entry and exit), so pointBudget is halved into pairs.
        /// </summary>
        public static AllanexLottoPlan Plan(
            IReadOnlyList<GeoLocation> userWaypoints,
            IReadOnlyList<GeoLocation> baseRoute,
            double baseDistanceMeters,
            int pointBudget,
            Func<AllanexBounds, IReadOnlyList<CurvySegment>> loadCandidates,
            Random rng,
            AllanexLottoOptions options = null)
        {
            options = options ?? new AllanexLottoOptions();
            if (userWaypoints == null || userWaypoints.Count < 2
                || baseRoute == null || baseRoute.Count < 2
                || baseDistanceMeters <= 0.0
                || loadCandidates == null || rng == null)
            {
                return AllanexLottoPlan.Empty;
            }

            if (options.EnabledTiers.IsNone)
            {
                return AllanexLottoPlan.Empty;
            }

            // Integer division: a pointBudget of 7 gives 3 pairs, while 1 gives 0 and an empty
            // plan.
            int totalPairs = pointBudget / 2;
            if (totalPairs < 1)
            {
                return AllanexLottoPlan.Empty;
            }

            int legCount = userWaypoints.Count - 1;
            var legLengths = new double[legCount];
            for (int i = 0; i < legCount; i++)
            {
                legLengths[i] = AllanexGeoExtensions.DistanceTo(userWaypoints[i], userWaypoints[i + 1]);
            }
            int[] counts = DistributePairBudget(legLengths, totalPairs);

            // With a fraction of 0.35 and a 100 km base route, the chain may grow to 135 km in
            // total.
            double budgetMeters = (1.0 + options.LottoDetourBudgetFraction) * baseDistanceMeters;
            // The running chain estimate starts as the straight-line waypoint distance times
            // RoadFactor and grows with each accepted detour. It is shared by all legs, so early
            // legs can use up budget that later legs would need.
            double chainMeters = legLengths.Sum() * options.RoadFactor;
            // These two collections live across legs, so DrawFromCone excludes segments already
            // picked on any earlier leg.
            var chosenKeys = new HashSet<SegmentKey>();
            var chosenMids = new List<GeoLocation>();
            var perLeg = new List<List<AllanexPlannedSegment>>(legCount);
            int candidatesSeen = 0;

            for (int leg = 0; leg < legCount; leg++)
            {
                var legSegments = new List<AllanexPlannedSegment>();
                perLeg.Add(legSegments);
                if (counts[leg] == 0)
                {
                    continue;
                }
                GeoLocation legStart = userWaypoints[leg];
                GeoLocation legEnd = userWaypoints[leg + 1];
                // A leg already within the arrival distance gets no segments, even when it was
                // given a quota.
                if (legStart.DistanceTo(legEnd) <= options.ArrivalKm * 1000.0)
                {
                    continue;
                }

                List<LottoCandidate> candidates = LoadLegCandidates(loadCandidates, legStart, legEnd, options);
                candidatesSeen += candidates.Count;
                if (candidates.Count == 0)
                {
                    continue;
                }

                // current moves to the exit of each chosen segment, so the next cone is aimed from
                // there toward the same leg end.
                GeoLocation current = legStart;
                while (legSegments.Count < counts[leg]
                    && current.DistanceTo(legEnd) > options.ArrivalKm * 1000.0)
                {
                    LottoCandidate pick = DrawFromCone(
                        candidates, current, legEnd,
                        chosenKeys, chosenMids, rng, options);
                    // With nothing in the cone, the search point steps StepKm straight toward the
                    // leg end. Advance returns legEnd once it is closer than one step, and the
                    // arrival check then ends the loop.
                    if (pick == null)
                    {
                        current = Advance(current, legEnd, options.StepKm * 1000.0);
                        continue;
                    }

                    (GeoLocation sa, GeoLocation sb) = AllanexWaypointPlanner.InsetEndpoints(
                        pick.Segment.Points, pick.LengthMeters);
                    IReadOnlyList<GeoLocation> pts = pick.Segment.Points;
                    // The segment is oriented so that its end nearer current becomes the entry.
                    // This is the same nearer-end rule DrawFromCone uses for its cone test.
                    bool firstNearer = current.DistanceTo(pts[0]) <= current.DistanceTo(pts[pts.Count - 1]);
                    GeoLocation segEntry = firstNearer ? sa : sb;
                    GeoLocation segExit = firstNearer ? sb : sa;
                    // Extra cost is the straight-line detour, scaled by RoadFactor, plus the
                    // segment's own polyline length. For example, current→end 10 km, current→entry
                    // 3 km, exit→end 8 km, RoadFactor 1.2 and a 5 km segment give (3+8−10)×1.2+5 =
                    // 6.2 km.
                    double addedMeters =
                        (current.DistanceTo(segEntry) + segExit.DistanceTo(legEnd) - current.DistanceTo(legEnd))
                            * options.RoadFactor
                        + pick.LengthMeters;
                    // Only this leg stops here; later legs still try their own draws against the
                    // remaining budget.
                    if (chainMeters + addedMeters > budgetMeters)
                    {
                        break;
                    }

                    chainMeters += addedMeters;
                    // Along-route positions are left at zero here and are filled in after all legs
                    // are planned.
                    legSegments.Add(new AllanexPlannedSegment(segEntry, segExit, 0.0, 0.0));
                    chosenKeys.Add(pick.Key);
                    chosenMids.Add(pick.Mid);
                    current = segExit;
                }
            }

            int placed = perLeg.Sum(list => list.Count);
            // With nothing placed, the plan still reports the budget, the chain estimate and the
            // candidate count, with zero segments per leg.
            if (placed == 0)
            {
                return new AllanexLottoPlan
                {
                    SegmentsPerLeg = new int[legCount],
                    EstimatedChainMeters = chainMeters,
                    BudgetMeters = budgetMeters,
                    CandidatesSeen = candidatesSeen,
                };
            }

            // Strictly increasing positions of the user waypoints along the base route; each leg's
            // slots are laid out between two neighbours.
            double[] baseAlong = WaypointAlongs(baseRoute, userWaypoints);
            var segments = new List<AllanexPlannedSegment>(placed);
            var perLegReport = new int[legCount];
            for (int leg = 0; leg < legCount; leg++)
            {
                List<AllanexPlannedSegment> legSegments = perLeg[leg];
                perLegReport[leg] = legSegments.Count;
                if (legSegments.Count == 0)
                {
                    continue;
                }
                // сегменты пары равномерно раскладываются по промежутку между её точками на базовом маршруте
                double step = Math.Max(baseAlong[leg + 1] - baseAlong[leg], 0.0) / (legSegments.Count + 1);
                // The value is a quarter of step, so each window is half a step wide and
                // neighbouring windows in a leg never overlap.
                double halfStep = step / 4.0;
                for (int i = 0; i < legSegments.Count; i++)
                {
                    double base_ = baseAlong[leg] + ((i + 1) * step);
                    segments.Add(new AllanexPlannedSegment(
                        legSegments[i].Entry,
                        legSegments[i].Exit,
                        base_ - halfStep,
                        base_ + halfStep));
                }
            }

            return new AllanexLottoPlan
            {
                Segments = segments,
                SegmentsPerLeg = perLegReport,
                EstimatedChainMeters = chainMeters,
                BudgetMeters = budgetMeters,
                CandidatesSeen = candidatesSeen,
            };
        }

        /// <summary>Прямоугольник пары: бокс пары, расширенный с каждой стороны на f×длина, но не меньше min.</summary>
        public static AllanexBounds LegBounds(GeoLocation a, GeoLocation b, AllanexLottoOptions options = null)
        {
            options = options ?? new AllanexLottoOptions();
            // Example: a 40 km pair with a fraction of 0.25 expands by 10 km, unless
            // BoundsExpansionMinKm asks for more.
            double expansion = Math.Max(
                a.DistanceTo(b) * options.BoundsExpansionFraction,
                options.BoundsExpansionMinKm * 1000.0);
            double minLat = Math.Min(a.Latitude, b.Latitude);
            double maxLat = Math.Max(a.Latitude, b.Latitude);
            double minLon = Math.Min(a.Longitude, b.Longitude);
            double maxLon = Math.Max(a.Longitude, b.Longitude);
            double midLat = (minLat + maxLat) / 2.0;
            double dLat = expansion / MetersPerLatDegree;
            // The cosine is floored at 0.2, so near the poles the longitude margin grows to at
            // most five times the latitude margin. At 60° latitude, 10 km is about 0.09° of
            // latitude and 0.18° of longitude.
            double dLon = expansion / (MetersPerLatDegree * Math.Max(0.2, Math.Cos(midLat * Math.PI / 180.0)));
            return new AllanexBounds(
                new GeoLocation(minLat - dLat, minLon - dLon),
                new GeoLocation(maxLat + dLat, maxLon + dLon));
        }

        /// <summary>
        /// Метод наибольших остатков: квота_i = total×L_i/ΣL, floor, остаток по убыванию
        /// дробной части, затем минимум одна пара для длиннейшего участка — только если у него 0 и у кого-то есть запас.
        /// </summary>
        public static int[] DistributePairBudget(IReadOnlyList<double> legAirlineMeters, int totalPairs)
        {
            // A null list gives an empty array, and so does a non-positive total.
            int n = legAirlineMeters?.Count ?? 0;
            var counts = new int[n];
            if (n == 0 || legAirlineMeters == null || totalPairs <= 0)
            {
                return counts;
            }

            double sum = legAirlineMeters.Sum();
            // When every leg has zero length, the whole budget goes to the first leg.
            if (sum <= 0.0)
            {
                counts[0] = totalPairs;
                return counts;
            }

            var fractional = new List<KeyValuePair<int, double>>(n);
            int assigned = 0;
            for (int i = 0; i < n; i++)
            {
                // Example: legs of 10, 20 and 30 km with 5 pairs give shares 0.83, 1.67 and 2.5.
                // The floors are 0, 1 and 2, and the largest remainders then make the result 1, 2,
                // 2.
                double share = totalPairs * legAirlineMeters[i] / sum;
                counts[i] = (int)Math.Floor(share);
                assigned += counts[i];
                fractional.Add(new KeyValuePair<int, double>(i, share - counts[i]));
            }

            // Ties in remainder go to the longer leg, then to the lower index, so the result is
            // deterministic.
            foreach (KeyValuePair<int, double> entry in fractional
                .OrderByDescending(f => f.Value)
                .ThenByDescending(f => legAirlineMeters[f.Key])
                .ThenBy(f => f.Key))
            {
                if (assigned >= totalPairs)
                {
                    break;
                }
                counts[entry.Key]++;
                assigned++;
            }

            // пол: длиннейший участок получает пару, если её есть у кого забрать
            int longest = 0;
            for (int i = 1; i < n; i++)
            {
                if (legAirlineMeters[i] > legAirlineMeters[longest])
                {
                    longest = i;
                }
            }
            // When the longest leg ended with nothing, one pair moves to it from the leg holding
            // the most pairs, with the lowest index winning ties.
            if (counts[longest] == 0)
            {
                int donor = -1;
                for (int i = 0; i < n; i++)
                {
                    if (counts[i] > 0 && (donor < 0 || counts[i] > counts[donor]))
                    {
                        donor = i;
                    }
                }
                if (donor >= 0)
                {
                    counts[donor]--;
                    counts[longest]++;
                }
            }

            return counts;
        }

        /// <summary>Попадание точки в конус вокруг текущая→цель с заданной дистанцией и полууглом.</summary>
        public static bool IsInSearchCone(
            GeoLocation current, GeoLocation goal, GeoLocation point, AllanexLottoOptions options = null)
        {
            // Public form of the cone test; a null options value uses defaults.
            options = options ?? new AllanexLottoOptions();
            return TryConeMetrics(current, goal, point, options, out _, out _);
        }

        private static List<LottoCandidate> LoadLegCandidates(
            Func<AllanexBounds, IReadOnlyList<CurvySegment>> loadCandidates,
            GeoLocation a,
            GeoLocation b,
            AllanexLottoOptions options)
        {
            // A null result from the delegate counts as no candidates.
            IReadOnlyList<CurvySegment> raw = loadCandidates(LegBounds(a, b, options))
                                              ?? new CurvySegment[0];
            double minLengthMeters = options.MinSegmentLengthKm * 1000.0;
            var list = new List<LottoCandidate>(raw.Count);
            foreach (CurvySegment seg in raw)
            {
                // Candidates are dropped if they have fewer than two points, belong to a disabled
                // tier or are shorter than MinSegmentLengthKm.
                if (seg == null || seg.Points == null || seg.Points.Count < 2)
                {
                    continue;
                }
                int tierRank = CurvyTierSelection.ParseRank(seg.Tier);
                if (!options.EnabledTiers.Includes(tierRank))
                {
                    continue;
                }
                double lengthMeters = seg.Points.PolylineMeters();
                if (lengthMeters < minLengthMeters)
                {
                    continue;
                }
                // The midpoint at half the arc length is what the MinSpacingKm check in
                // DrawFromCone measures against.
                GeoLocation mid = AllanexWaypointPlanner.PointAtArcLength(seg.Points, lengthMeters / 2.0);
                list.Add(new LottoCandidate(seg, lengthMeters, mid, KeyOf(seg), tierRank));
            }
            return list;
        }

        private static LottoCandidate DrawFromCone(
            List<LottoCandidate> candidates,
            GeoLocation current,
            GeoLocation goal,
            HashSet<SegmentKey> chosenKeys,
            List<GeoLocation> chosenMids,
            Random rng,
            AllanexLottoOptions options)
        {
            double spacingMeters = options.MinSpacingKm * 1000.0;
            var scored = new List<KeyValuePair<LottoCandidate, double>>();
            foreach (LottoCandidate candidate in candidates)
            {
                // A candidate is skipped if it was already chosen or if its midpoint lies within
                // MinSpacingKm of any chosen midpoint, on any leg.
                if (chosenKeys.Contains(candidate.Key)
                    || chosenMids.Any(m => m.DistanceTo(candidate.Mid) < spacingMeters))
                {
                    continue;
                }

                IReadOnlyList<GeoLocation> pts = candidate.Segment.Points;
                GeoLocation closerEndpoint = current.DistanceTo(pts[0]) <= current.DistanceTo(pts[pts.Count - 1])
                    ? pts[0]
                    : pts[pts.Count - 1];
                // Only the nearer endpoint has to fall inside the cone; the far end may lie
                // outside it.
                if (!TryConeMetrics(current, goal, closerEndpoint, options, out _, out double angleOffDeg))
                {
                    continue;
                }

                double score = Score(candidate.TierRank, candidate.Segment.Curvature, angleOffDeg, options.ConeHalfAngleDeg);
                scored.Add(new KeyValuePair<LottoCandidate, double>(candidate, score));
            }

            if (scored.Count == 0)
            {
                return null;
            }

            // Randomness applies only among the TopK best scores, with at least one. With TopK 1
            // the draw is always the best-scored candidate.
            List<KeyValuePair<LottoCandidate, double>> finalists = scored
                .OrderByDescending(s => s.Value)
                .Take(Math.Max(1, options.TopK))
                .ToList();
            double totalWeight = finalists.Sum(s => s.Value);
            // Roulette draw in proportion to score. With weights 3, 2, 1 and drawn = 4.2,
            // subtracting 3 leaves 1.2 and subtracting 2 leaves −0.8, so the second entry wins.
            // Every score is positive, so the total is too.
            double drawn = rng.NextDouble() * totalWeight;
            foreach (KeyValuePair<LottoCandidate, double> entry in finalists)
            {
                drawn -= entry.Value;
                if (drawn <= 0.0)
                {
                    return entry.Key;
                }
            }
            // Reached only if rounding leaves drawn just above zero after the last subtraction.
            return finalists[finalists.Count - 1].Key;
        }

        /// <summary>
        /// Вес кандидата: множитель тира (М3) × кривизна (не меньше 1) × близость к оси конуса (центр предпочтительнее боковых).
        /// </summary>
        private static double Score(int tierRank, double curvature, double angleOffDeg, double halfAngleDeg)
        {
            // Example: a tier-3 segment with curvature 4 at 15° off a 30° half angle scores
            // 2×4×(1−0.25×0.5) = 7. A tier-1 segment with the same curvature on the axis scores 4.
            // Curvature below 1 counts as 1, and the centre factor stays between 0.75 and 1.
            double tierFactor = tierRank >= 3 ? Tier3WeightFactor : 1.0;
            double centerFactor = 1.0 - (CenterBiasFraction * MathCompat.Clamp(angleOffDeg / Math.Max(halfAngleDeg, 1e-9), 0.0, 1.0));
            return tierFactor * Math.Max(curvature, 1.0) * centerFactor;
        }

        private static bool TryConeMetrics(
            GeoLocation current,
            GeoLocation goal,
            GeoLocation point,
            AllanexLottoOptions options,
            out double distanceMeters,
            out double angleOffDeg)
        {
            distanceMeters = current.DistanceTo(point);
            // The angle is set to 180° before any early return, so callers always receive a value.
            angleOffDeg = 180.0;
            // The point must lie between ConeMinKm and ConeMaxKm from current; this is checked
            // before any angle is computed.
            if (distanceMeters < options.ConeMinKm * 1000.0 || distanceMeters > options.ConeMaxKm * 1000.0)
            {
                return false;
            }

            // Angles are measured on a flat local projection, with longitude differences scaled by
            // the cosine of current's latitude.
            double lonScale = Math.Cos(current.Latitude * Math.PI / 180.0);
            double gx = (goal.Longitude - current.Longitude) * lonScale;
            double gy = goal.Latitude - current.Latitude;
            double px = (point.Longitude - current.Longitude) * lonScale;
            double py = point.Latitude - current.Latitude;
            double lenAxis = Math.Sqrt((gx * gx) + (gy * gy));
            double lenPoint = Math.Sqrt((px * px) + (py * py));
            // The test fails when current coincides with the goal or with the point, because no
            // direction can be formed.
            if (lenAxis <= 0.0 || lenPoint <= 0.0)
            {
                return false;
            }

            // The clamp keeps rounding error from pushing the cosine outside acos's domain.
            double cosAngle = MathCompat.Clamp(((gx * px) + (gy * py)) / (lenAxis * lenPoint), -1.0, 1.0);
            angleOffDeg = Math.Acos(cosAngle) * 180.0 / Math.PI;
            return angleOffDeg <= options.ConeHalfAngleDeg;
        }

        private static GeoLocation Advance(GeoLocation from, GeoLocation to, double meters)
        {
            // Returns the target when it is within one step or coincident, which also avoids
            // dividing by zero.
            double total = from.DistanceTo(to);
            if (total <= meters || total <= 0.0)
            {
                return to;
            }
            // The step is a straight interpolation in latitude and longitude: 2 km out of 10 km
            // moves 20% of each coordinate difference.
            double f = meters / total;
            return new GeoLocation(
                from.Latitude + (f * (to.Latitude - from.Latitude)),
                from.Longitude + (f * (to.Longitude - from.Longitude)));
        }

        /// <summary>
        /// Позиции пользовательских точек вдоль базового маршрута: каждая точка проецируется на маршрут,
        /// и позиции строго возрастают (не меньше предыдущей плюс минимальный шаг).
        /// </summary>
        private static double[] WaypointAlongs(IReadOnlyList<GeoLocation> baseRoute, IReadOnlyList<GeoLocation> waypoints)
        {
            // The route is thinned with Decimate, and cumulative distances along the result are
            // the scale that all positions use.
            IReadOnlyList<GeoLocation> dense = AllanexWaypointPlanner.Decimate(baseRoute, 600);
            double[] baseCumulative = AllanexWaypointPlanner.CumulativeDistances(dense);
            var alongs = new double[waypoints.Count];
            double floor = double.NegativeInfinity;
            for (int index = 0; index < waypoints.Count; index++)
            {
                (_, double along) = AllanexWaypointPlanner.ProjectOntoRoute(dense, baseCumulative, waypoints[index]);
                // Positions are forced to increase: a projection at 4800 m after a previous 5000 m
                // becomes 5001 m. Back-tracking waypoints therefore still give each leg a positive
                // span.
                if (index > 0 && along < (floor + MinWaypointAlongStepMeters))
                {
                    along = floor + MinWaypointAlongStepMeters;
                }
                alongs[index] = along;
                floor = along;
            }
            return alongs;
        }

        /// <summary>
        /// Identity of a segment: both end coordinates rounded to micro-degrees, plus the point
        /// count. The same segment loaded for two legs gets equal keys, but a reversed copy gets a
        /// different key.
        /// </summary>
        private static SegmentKey KeyOf(CurvySegment seg)
        {
            GeoLocation first = seg.Points[0];
            GeoLocation last = seg.Points[seg.Points.Count - 1];
            return new SegmentKey(
                (long)Math.Round(first.Latitude * 1000000.0),
                (long)Math.Round(first.Longitude * 1000000.0),
                (long)Math.Round(last.Latitude * 1000000.0),
                (long)Math.Round(last.Longitude * 1000000.0),
                seg.Points.Count);
        }

        /// <summary>
        /// Value key used in the chosen-set HashSet; equality and hashing both cover all five
        /// fields.
        /// </summary>
        private readonly struct SegmentKey : IEquatable<SegmentKey>
        {
            private readonly long lat0;
            private readonly long lon0;
            private readonly long lat1;
            private readonly long lon1;
            private readonly int count;

            public SegmentKey(long lat0, long lon0, long lat1, long lon1, int count)
            {
                this.lat0 = lat0;
                this.lon0 = lon0;
                this.lat1 = lat1;
                this.lon1 = lon1;
                this.count = count;
            }

            public bool Equals(SegmentKey other)
                => lat0 == other.lat0 && lon0 == other.lon0
                   && lat1 == other.lat1 && lon1 == other.lon1
                   && count == other.count;

            public override bool Equals(object obj) => obj is SegmentKey && Equals((SegmentKey)obj);

            /// <summary>
            /// Standard 17/31 combine. unchecked lets the arithmetic wrap on overflow instead of
            /// throwing.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    int hash = 17;
                    hash = (hash * 31) + lat0.GetHashCode();
                    hash = (hash * 31) + lon0.GetHashCode();
                    hash = (hash * 31) + lat1.GetHashCode();
                    hash = (hash * 31) + lon1.GetHashCode();
                    return (hash * 31) + count;
                }
            }
        }

        /// <summary>
        /// Per-segment values are computed once per leg load, so repeated draws in DrawFromCone do
        /// not recompute length, midpoint, key or tier.
        /// </summary>
        private sealed class LottoCandidate
        {
            public LottoCandidate(CurvySegment segment, double lengthMeters, GeoLocation mid, SegmentKey key, int tierRank)
            {
                Segment = segment;
                LengthMeters = lengthMeters;
                Mid = mid;
                Key = key;
                TierRank = tierRank;
            }

            public CurvySegment Segment { get; }

            public double LengthMeters { get; }

            public GeoLocation Mid { get; }

            public SegmentKey Key { get; }

            public int TierRank { get; }
        }
    }
}
