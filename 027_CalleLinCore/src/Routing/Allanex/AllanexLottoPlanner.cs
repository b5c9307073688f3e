/*
 * Chooses curvy road segments to insert along a route through the user's waypoints, within a
 * detour budget. Plan splits half the point budget into segment pairs across legs in proportion to
 * each leg's straight-line length. For each leg it loads candidates through the caller's loader,
 * using an expanded box around the leg. It then moves a forward search cone from the leg start
 * toward the leg end, making weighted random draws until the leg's quota is met, the leg end is
 * reached, or the shared budget is spent. The chosen keys and midpoints are shared by all legs, so
 * no segment is picked twice and picks stay spaced apart. Each pick then gets a window around
 * evenly spaced progress points along the base route.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalleLin.Core.Maps;
using CalleLin.Core.Models;

namespace CalleLin.Core.Routing.Allanex;

public static class AllanexLottoPlanner
{
    /// <summary>
    /// A candidate on the cone axis keeps its full score, and one at the cone edge loses a quarter
    /// of it.
    /// </summary>
    const double CenterBiasFraction = 0.25;
    /// <summary>
    /// Candidates of tier rank 3 or higher get double weight in the draw.
    /// </summary>
    const double Tier3WeightFactor = 2;

    /// <summary>
    /// Returns AllanexLottoPlan.Empty on unusable input or when no tier is enabled. Once planning
    /// starts, the result carries the chain estimate, budget and candidate count even if no segment
    /// was chosen.
    /// </summary>
    public static AllanexLottoPlan Plan(
        IReadOnlyList<GeoLocation> userWaypoints,
        IReadOnlyList<GeoLocation> baseRoute,
        double baseDistanceMeters,
        int pointBudget,
        Func<BoundingBox, IReadOnlyList<CurvySegment>> loadCandidates,
        Random rng,
        AllanexLottoOptions? options = null)
    {
        options ??= new AllanexLottoOptions();
        if (userWaypoints == null || userWaypoints.Count < 2 || baseRoute == null || baseRoute.Count < 2
            || baseDistanceMeters <= 0 || loadCandidates == null || rng == null)
            return AllanexLottoPlan.Empty;
        if (!options.EnabledTiers.IsAnyEnabled)
            return AllanexLottoPlan.Empty;

        // Each segment uses two points, entry and exit, so a budget of 7 gives 3 pairs. A budget
        // below 2 cannot plan anything.
        int P = pointBudget / 2;
        if (P < 1) return AllanexLottoPlan.Empty;

        int legs = userWaypoints.Count - 1;
        var chordMeters = new double[legs];
        for (int l = 0; l < legs; l++)
            chordMeters[l] = userWaypoints[l].DistanceTo(userWaypoints[l + 1]);
        var pairsPerLeg = DistributePairBudget(chordMeters, P);

        // With a detour fraction of 0.3 and a 100 km base route, the cap on the estimated chain is
        // 130 km.
        double budget = (1.0 + options.LottoDetourBudgetFraction) * baseDistanceMeters;
        // The estimate starts as the road-factor-scaled sum of leg chords, and each accepted pick
        // adds its detour cost. The budget is therefore shared across all legs.
        double chainMeters = chordMeters.Sum() * options.RoadFactor;
        // Picks are tracked across legs, so a segment loaded for two neighbouring legs can only be
        // chosen once.
        var chosenKeys = new HashSet<(long, long, long, long, int)>();
        var chosenMids = new List<GeoLocation>();
        var perLegSegments = new List<List<(GeoLocation Wp1, GeoLocation Wp2)>>(legs);
        int candidatesSeen = 0;

        for (int l = 0; l < legs; l++)
        {
            var legSegs = new List<(GeoLocation, GeoLocation)>();
            perLegSegments.Add(legSegs);
            int quota = pairsPerLeg[l];
            if (quota <= 0) continue;

            var legFrom = userWaypoints[l];
            var legTo = userWaypoints[l + 1];
            // A leg already inside the arrival radius is skipped before the loader is called.
            if (legFrom.DistanceTo(legTo) <= options.ArrivalKm * 1000.0) continue;

            var candidates = LoadLegCandidates(loadCandidates, legFrom, legTo, options);
            candidatesSeen += candidates.Count;
            if (candidates.Count == 0) continue;

            var current = legFrom;
            // Walk the cones from leg start to leg end; stop when the quota is met, the road is
            // exhausted, or the detour budget can't afford the next stop.
            while (legSegs.Count < quota && current.DistanceTo(legTo) > options.ArrivalKm * 1000.0)
            {
                // When the cone holds nothing, the cone center moves StepKm straight toward the
                // leg end. Advance returns the leg end once it is within a step, which ends the
                // loop.
                var pick = DrawFromCone(candidates, current, legTo, chosenKeys, chosenMids, rng, options);
                if (pick == null)
                {
                    current = Advance(current, legTo, options.StepKm * 1000.0);
                    continue;
                }

                var (entry, exit) = AllanexWaypointPlanner.InsetEndpoints(pick.Segment.Points, pick.LengthMeters);
                // The segment is driven from whichever end is nearer the cone center, so entry and
                // exit swap when the far end comes first.
                bool forward = current.DistanceTo(pick.Segment.Points[0]) <= current.DistanceTo(pick.Segment.Points[^1]);
                var start = forward ? entry : exit;
                var end = forward ? exit : entry;

                // The cost is the extra road distance of going current→start and end→goal instead
                // of current→goal directly, plus the segment itself. Example: direct 10 km,
                // current→start 3 km, end→goal 8 km, road factor 1.2, length 5 km gives
                // (3+8−10)·1.2+5 = 6.2 km.
                double cost = (current.DistanceTo(start) + end.DistanceTo(legTo) - current.DistanceTo(legTo)) * options.RoadFactor
                              + pick.LengthMeters;
                // Stops only this leg. Later legs still draw, and a cheaper pick there may still
                // fit the remaining budget.
                if (chainMeters + cost > budget) break;

                chainMeters += cost;
                legSegs.Add((start, end));
                chosenKeys.Add(pick.Key);
                chosenMids.Add(pick.Mid);
                // The next cone starts from this segment's exit, so picks on a leg follow one
                // another toward the goal.
                current = end;
            }
        }

        int totalSegments = perLegSegments.Sum(c => c.Count);
        // With no picks, Segments is left at its default and only the diagnostics are filled.
        if (totalSegments == 0)
            return new AllanexLottoPlan { SegmentsPerLeg = new int[legs], EstimatedChainMeters = chainMeters,
                                           BudgetMeters = budget, CandidatesSeen = candidatesSeen };

        // Windows are placed by progress along the base route, not by the picks' own positions.
        var objLons = WaypointAlongs(baseRoute, userWaypoints);
        var planned = new List<AllanexPlannedSegment>(totalSegments);
        var perLeg = new int[legs];
        for (int l = 0; l < legs; l++)
        {
            var legSegs = perLegSegments[l];
            perLeg[l] = legSegs.Count;
            if (legSegs.Count == 0) continue;

            double legSpanMeters = Math.Max(objLons[l + 1] - objLons[l], 0);
            // Picks are evenly spaced inside the leg's span, each with a half-width of a quarter
            // spacing, so windows on one leg never overlap. Example: a 30 km span with 2 picks
            // gives centers at +10 and +20 km, each ±2.5 km.
            double centerSpacingMeters = legSpanMeters / (legSegs.Count + 1);
            double windowMeters = centerSpacingMeters / 4.0;
            for (int i = 0; i < legSegs.Count; i++)
            {
                double centerM = objLons[l] + (i + 1) * centerSpacingMeters;
                planned.Add(new AllanexPlannedSegment(legSegs[i].Wp1, legSegs[i].Wp2,
                    centerM - windowMeters, centerM + windowMeters));
            }
        }

        return new AllanexLottoPlan
        {
            Segments = planned,
            SegmentsPerLeg = perLeg,
            EstimatedChainMeters = chainMeters,
            BudgetMeters = budget,
            CandidatesSeen = candidatesSeen
        };
    }

    /// <summary>Rectangular pull-box around a leg used when server-querying for candidates.</summary>
    public static BoundingBox LegBounds(GeoLocation a, GeoLocation b, AllanexLottoOptions? options = null)
    {
        options ??= new AllanexLottoOptions();
        // The padding is the larger of a fraction of the leg length and a fixed minimum, so short
        // legs still get a usable search area.
        double expand = Math.Max(a.DistanceTo(b) * options.BoundsExpansionFraction, options.BoundsExpansionMinKm * 1000.0);
        double minLat = Math.Min(a.Latitude, b.Latitude), maxLat = Math.Max(a.Latitude, b.Latitude);
        double minLon = Math.Min(a.Longitude, b.Longitude), maxLon = Math.Max(a.Longitude, b.Longitude);
        double meanLat = (minLat + maxLat) / 2.0;
        const double metersPerLatDegree = 111_320.0;
        double dLat = expand / metersPerLatDegree;
        // A degree of longitude shrinks with the cosine of latitude. The 0.2 floor limits the
        // longitude padding to five times the latitude padding near the poles.
        double dLon = expand / (metersPerLatDegree * Math.Max(0.2, Math.Cos(meanLat * Math.PI / 180.0)));
        return new BoundingBox(
            new GeoLocation(minLat - dLat, minLon - dLon),
            new GeoLocation(maxLat + dLat, maxLon + dLon));
    }

    /// <summary>
    /// Largest-remainder split of <paramref name="totalPairs"/> across legs in proportion to chord
    /// distance; assigns at least 1 pair to the longest leg when the total is at least 1.
    /// </summary>
    public static int[] DistributePairBudget(IReadOnlyList<double> legAirlineMeters, int totalPairs)
    {
        int legs = legAirlineMeters?.Count ?? 0;
        var quota = new int[legs];
        if (legs == 0 || totalPairs <= 0) return quota;

        double sum = legAirlineMeters!.Sum();
        // When every leg length is zero, the whole budget goes to the first leg.
        if (sum <= 0)
        {
            quota[0] = totalPairs;
            return quota;
        }

        var remainders = new (int Idx, double Rem)[legs];
        int assigned = 0;
        for (int i = 0; i < legs; i++)
        {
            double exact = totalPairs * legAirlineMeters[i] / sum;
            quota[i] = (int)Math.Floor(exact);
            assigned += quota[i];
            remainders[i] = (i, exact - quota[i]);
        }
        // Ties in remainder go to the longer leg, then to the lower index, so the split is
        // deterministic.
        foreach (var t in remainders.OrderByDescending(r => r.Rem)
                                    .ThenByDescending(r => legAirlineMeters[r.Idx])
                                    .ThenBy(r => r.Idx))
        {
            if (assigned >= totalPairs) break;
            quota[t.Idx]++;
            assigned++;
        }

        int longest = 0;
        for (int i = 1; i < legs; i++)
            if (legAirlineMeters[i] > legAirlineMeters[longest]) longest = i;
        // If the longest leg got nothing, one pair moves to it from the leg holding the most pairs
        // (the first such leg on ties).
        if (quota[longest] == 0)
        {
            int richest = -1;
            for (int i = 0; i < legs; i++)
                if (quota[i] > 0 && (richest < 0 || quota[i] > quota[richest])) richest = i;
            if (richest >= 0)
            {
                quota[richest]--;
                quota[longest]++;
            }
        }
        return quota;
    }

    /// <summary>
    /// True when <paramref name="point"/> is ahead of <paramref name="current"/> toward
    /// <paramref name="goal"/>: inside the forward cone, in the [min, max] distance band, and not
    /// further off-direction than the cone half-angle.
    /// </summary>
    public static bool IsInSearchCone(GeoLocation current, GeoLocation goal, GeoLocation point, AllanexLottoOptions? options = null)
    {
        options ??= new AllanexLottoOptions();
        // Checks only the distance band and the angle. The same test is used when drawing
        // candidates.
        return TryConeMetrics(current, goal, point, options, out _, out _);
    }

    static List<LottoCandidate> LoadLegCandidates(Func<BoundingBox, IReadOnlyList<CurvySegment>> loadCandidates,
                                                  GeoLocation a, GeoLocation b, AllanexLottoOptions options)
    {
        // A null result from the loader is treated as no candidates.
        var raws = loadCandidates(LegBounds(a, b, options)) ?? Array.Empty<CurvySegment>();
        double minLengthMeters = options.MinSegmentLengthKm * 1000.0;
        var result = new List<LottoCandidate>(raws.Count);
        foreach (var seg in raws)
        {
            // Null segments and segments with fewer than two points are dropped before any length
            // or key is computed.
            if (seg?.Points == null || seg.Points.Count < 2) continue;
            int rank = TierRank(seg.Tier);
            if (!options.EnabledTiers.Includes(rank)) continue;
            double length = PolylineMeters(seg.Points);
            if (length < minLengthMeters) continue;
            // The midpoint at half the arc length is what the spacing rule measures between picks.
            var mid = AllanexWaypointPlanner.PointAtArcLength(seg.Points, length / 2.0);
            result.Add(new LottoCandidate(seg, length, mid, KeyOf(seg), rank));
        }
        return result;
    }

    static LottoCandidate? DrawFromCone(List<LottoCandidate> candidates, GeoLocation current, GeoLocation goal,
                                        HashSet<(long, long, long, long, int)> chosenKeys,
                                        List<GeoLocation> chosenMids, Random rng, AllanexLottoOptions options)
    {
        double spacingMeters = options.MinSpacingKm * 1000.0;
        var scored = new List<(LottoCandidate Cand, double Score)>();
        foreach (var c in candidates)
        {
            if (chosenKeys.Contains(c.Key)) continue;
            // Spacing is checked against picks from every leg, not just this one.
            if (chosenMids.Any(m => m.DistanceTo(c.Mid) < spacingMeters)) continue;

            // Approach end = the endpoint nearer the current cone center.
            var approach = current.DistanceTo(c.Segment.Points[0]) <= current.DistanceTo(c.Segment.Points[^1])
                ? c.Segment.Points[0]
                : c.Segment.Points[^1];

            // The cone test uses the approach end, not the midpoint, so a segment whose far end
            // lies outside the cone can still qualify.
            if (!TryConeMetrics(current, goal, approach, options, out _, out double angleOffDeg)) continue;
            scored.Add((c, Score(c.TierRank, c.Segment.Curvature, angleOffDeg, options.ConeHalfAngleDeg)));
        }

        if (scored.Count == 0) return null;

        // Roulette draw among the top K by score. With scores 4, 2 and 2 and r = 5, subtracting 4
        // leaves 1 and the next 2 drives r negative, so the second candidate wins.
        var top = scored.OrderByDescending(s => s.Score).Take(Math.Max(1, options.TopK)).ToList();
        double totalWeight = top.Sum(s => s.Score);
        double r = rng.NextDouble() * totalWeight;
        foreach (var s in top)
        {
            r -= s.Score;
            if (r <= 0) return s.Cand;
        }
        // Reached only if floating-point rounding leaves r slightly positive after the last
        // subtraction.
        return top[^1].Cand;
    }

    static double Score(int tierRank, double curvature, double angleOffDeg, double halfAngleDeg)
    {
        double tier = tierRank >= 3 ? Tier3WeightFactor : 1.0;
        // The bias is never below 0.75 and curvature is floored at 1, so every weight is positive.
        // Example: tier 3, curvature 3, angle 15° of a 30° half-angle gives 2·3·(1−0.25·0.5) =
        // 5.25.
        double bias = 1.0 - CenterBiasFraction * Math.Clamp(angleOffDeg / Math.Max(halfAngleDeg, 1e-9), 0, 1);
        return tier * Math.Max(curvature, 1.0) * bias;
    }

    static bool TryConeMetrics(GeoLocation current, GeoLocation goal, GeoLocation point, AllanexLottoOptions options,
                               out double distanceMeters, out double angleOffDeg)
    {
        distanceMeters = current.DistanceTo(point);
        // A rejected point reports the largest possible angle.
        angleOffDeg = 180.0;
        if (distanceMeters < options.ConeMinKm * 1000.0 || distanceMeters > options.ConeMaxKm * 1000.0) return false;

        // Uses a local flat approximation with longitude scaled by the cosine of the current
        // latitude; only the direction matters here, not the length.
        double cosLat = Math.Cos(current.Latitude * Math.PI / 180.0);
        double gx = (goal.Longitude - current.Longitude) * cosLat, gy = goal.Latitude - current.Latitude;
        double px = (point.Longitude - current.Longitude) * cosLat, py = point.Latitude - current.Latitude;
        double gLen = Math.Sqrt(gx * gx + gy * gy), pLen = Math.Sqrt(px * px + py * py);
        // A goal or point that coincides with the current position has no direction and is
        // rejected.
        if (gLen <= 0 || pLen <= 0) return false;

        double cos = Math.Clamp((gx * px + gy * py) / (gLen * pLen), -1, 1);
        angleOffDeg = Math.Acos(cos) * 180.0 / Math.PI;
        return angleOffDeg <= options.ConeHalfAngleDeg;
    }

    /// <summary>Next cone center: step toward the goal without overshooting it.</summary>
    static GeoLocation Advance(GeoLocation from, GeoLocation to, double meters)
    {
        double total = from.DistanceTo(to);
        // Moves along straight-line latitude and longitude; returns the target itself when it is
        // within one step.
        if (total <= meters || total <= 0) return to;
        double frac = meters / total;
        return new GeoLocation(
            from.Latitude + frac * (to.Latitude - from.Latitude),
            from.Longitude + frac * (to.Longitude - from.Longitude));
    }

    /// <summary>
    /// Arc-length progress (meters) of each user waypoint along <paramref name="baseRoute"/>,
    /// via the same decimate-and-project step the waypoint planner uses, kept strictly increasing.
    /// </summary>
    static double[] WaypointAlongs(IReadOnlyList<GeoLocation> baseRoute, IReadOnlyList<GeoLocation> waypoints)
    {
        // Waypoints are projected onto a decimated copy of the route, with cumulative distances
        // giving progress in meters.
        var route = AllanexWaypointPlanner.Decimate(baseRoute, 600);
        var cumulative = AllanexWaypointPlanner.CumulativeDistances(route);
        var progress = new double[waypoints.Count];
        double prev = double.NegativeInfinity;
        for (int w = 0; w < waypoints.Count; w++)
        {
            double p = AllanexWaypointPlanner.ProjectOntoRoute(route, cumulative, waypoints[w]).Progress;
            // Each waypoint is forced at least 1 m past the previous one, so every leg span is
            // positive even when projections coincide or run backward.
            if (w > 0 && p < prev + MinWaypointAlongStepMeters) p = prev + MinWaypointAlongStepMeters;
            progress[w] = p;
            prev = p;
        }
        return progress;
    }

    const double MinWaypointAlongStepMeters = 1.0;

    static double PolylineMeters(IReadOnlyList<GeoLocation> pts)
    {
        double sum = 0;
        for (int i = 1; i < pts.Count; i++) sum += pts[i - 1].DistanceTo(pts[i]);
        return sum;
    }

    static (long, long, long, long, int) KeyOf(CurvySegment seg)
    {
        const double Scale = 1_000_000.0;
        var start = seg.Points[0];
        var end = seg.Points[^1];
        return ((long)Math.Round(start.Latitude * Scale), (long)Math.Round(start.Longitude * Scale),
                (long)Math.Round(end.Latitude * Scale), (long)Math.Round(end.Longitude * Scale),
                seg.Points.Count);
    }

    static int TierRank(string? tier) => CurvyTierSelection.ParseRank(tier);

    /// <summary>
    /// Holds each candidate's length, midpoint, key and rank, computed once when loaded, so
    /// repeated draws do not recompute them.
    /// </summary>
    sealed record LottoCandidate(CurvySegment Segment, double LengthMeters, GeoLocation Mid,
                                 (long, long, long, long, int) Key, int TierRank);
}

/// <summary>A raw derived-curvy segment the planner samples waypoints from.</summary>
public sealed record CurvySegment(IReadOnlyList<GeoLocation> Points, string? Tier, double Curvature);
