using CalleLin.Core.Models;
using CalleLin.Core.Routing;

namespace CalleLin.Core.Routing.Allanex;

/// <summary>
/// Server-side, on-route waypoint planner tuned for motorcycles.
///
/// <para>Candidate curvy segments are measured against the base route. Those inside the
/// corridor and not already on the route are ranked by tier, then by curvature per meter of
/// detour, then by raw curvature. They are chosen greedily within a total detour budget, a
/// minimum along-route spacing and a cap on through-points. Each chosen segment yields an
/// entry/exit pass-through pair, and all pairs are ordered along the route.</para>
///
/// <para>Pure function of its inputs (no I/O, no randomness).</para>
/// </summary>
public static class AllanexWaypointPlanner
{
    // Cap route vertices before projecting: bounds worst-case CPU (O(candidates × vertices))
    // when the base route carries a dense shape.
    internal const int MaxProjectionVertices = 600;

    public static AllanexPlan Plan(
        IReadOnlyList<GeoLocation> baseRoute,
        double baseDistanceMeters,
        IReadOnlyList<CurvySegment> candidates,
        AllanexPlannerOptions? options = null)
    {
        options ??= new AllanexPlannerOptions();
        if (baseRoute == null || baseRoute.Count < 2 || baseDistanceMeters <= 0
            || candidates == null || candidates.Count == 0)
        {
            return AllanexPlan.Empty;
        }

        if (!options.EnabledTiers.IsAnyEnabled)
        {
            return AllanexPlan.Empty;
        }

        // Along values from Plan are measured on this decimated route. The merge decimates the
        // same way, so the two sets of values are comparable.
        var route0 = Decimate(baseRoute, MaxProjectionVertices);
        var cum0 = CumulativeDistances(route0);

        var corridorM = options.CorridorKm * 1000.0;
        var alreadyOnRouteM = options.AlreadyOnRouteKm * 1000.0;
        // Example: a fraction of 0.2 on a 100 km route allows 20 km of total detour.
        var detourBudgetM = options.DetourBudgetFraction * baseDistanceMeters;
        var minSpacingM = options.MinSpacingKm * 1000.0;
        var minSegmentM = options.MinSegmentLengthKm * 1000.0;

        var corridorPool = new List<Candidate>();
        foreach (var segment in candidates)
        {
            if (segment?.Points == null || segment.Points.Count < 2)
            {
                continue;
            }

            if (!options.EnabledTiers.Includes(segment.Tier))
            {
                continue;
            }

            // Only the midpoint is tested for corridor, on-route and spacing, so parts of a kept
            // segment may lie outside the corridor.
            var representative = MidPointByArcLength(segment.Points, out var lengthMeters);
            // Segments shorter than the minimum length are skipped.
            if (lengthMeters < minSegmentM)
            {
                continue;
            }

            var (d2r, along) = ProjectOntoRoute(route0, cum0, representative);
            if (d2r > corridorM)
            {
                continue;
            }

            // A segment lying along the route already is skipped; it would add nothing.
            if (d2r < alreadyOnRouteM)
            {
                continue;
            }

            corridorPool.Add(new Candidate(segment, representative, lengthMeters, d2r, along, TierRank(segment.Tier)));
        }

        if (corridorPool.Count == 0)
        {
            return new AllanexPlan { CandidatesInCorridor = 0 };
        }

        // Rank by tier, then by curvature per meter of detour, then by raw curvature.
        var ordered = corridorPool
            .OrderByDescending(c => c.TierRank)
            .ThenByDescending(c => c.Segment.Curvature / Math.Max(c.DetourMeters, 1.0))
            .ThenByDescending(c => c.Segment.Curvature)
            .ToList();

        var chosen = new List<AllanexPlannedSegment>();
        var chosenAlongs = new List<double>();
        double detourSpent = 0;

        foreach (var c in ordered)
        {
            // Each segment adds two through-points. This stops once the next pair would exceed the
            // cap, so MaxThroughPoints of 5 allows 2 segments. Every later candidate costs the
            // same two points, hence break.
            if ((chosen.Count + 1) * 2 > options.MaxThroughPoints)
            {
                break;
            }

            // Uses continue rather than break, because a lower-ranked candidate with a smaller
            // detour may still fit the remaining budget.
            if (detourSpent + c.DetourMeters > detourBudgetM)
            {
                continue;
            }

            // Skip candidates too close along the route to one already chosen.
            if (chosenAlongs.Any(a => Math.Abs(a - c.AlongMeters) < minSpacingM))
            {
                continue;
            }

            chosen.Add(BuildPassThroughPair(c, route0, cum0));
            chosenAlongs.Add(c.AlongMeters);
            detourSpent += c.DetourMeters;
        }

        var throughPoints = chosen
            .SelectMany(s => new[] { (point: s.Entry, along: s.EntryAlongMeters), (point: s.Exit, along: s.ExitAlongMeters) })
            .OrderBy(p => p.along)
            .Select(p => p.point)
            .ToList();

        return new AllanexPlan
        {
            ThroughPoints = throughPoints,
            Segments = chosen,
            SegmentsChosen = chosen.Count,
            CandidatesInCorridor = corridorPool.Count,
            DetourSpentMeters = detourSpent,
        };
    }

    /// <summary>
    /// Merge <paramref name="throughPoints"/> into <paramref name="originalWaypoints"/> by their
    /// position along <paramref name="baseRoute"/>. Empty/missing <paramref name="throughPoints"/>
    /// returns the original waypoints unchanged.
    /// </summary>
    public static IReadOnlyList<GeoLocation> MergeIntoWaypoints(
        IReadOnlyList<GeoLocation>? originalWaypoints,
        IReadOnlyList<GeoLocation> baseRoute,
        IReadOnlyList<GeoLocation>? throughPoints)
    {
        if (throughPoints == null || throughPoints.Count == 0)
        {
            return originalWaypoints ?? Array.Empty<GeoLocation>();
        }

        if (baseRoute == null || baseRoute.Count < 2)
        {
            return originalWaypoints ?? Array.Empty<GeoLocation>();
        }

        var route0 = Decimate(baseRoute, MaxProjectionVertices);
        var cum0 = CumulativeDistances(route0);

        // Re-projecting the plan's points drops the exit-not-before-entry clamp. The overload
        // taking stored along values keeps it.
        var throughEntries = throughPoints
            .Select(p => (p, ProjectOntoRoute(route0, cum0, p).AlongMeters))
            .ToList();

        return MergeIntoWaypoints(originalWaypoints, baseRoute, throughEntries);
    }

    /// <summary>
    /// <see cref="MergeIntoWaypoints(IReadOnlyList{GeoLocation}, IReadOnlyList{GeoLocation}, IReadOnlyList{GeoLocation})"/>
    /// variant where each through-point already carries its along-route position in meters.
    /// The last original waypoint is treated as the route end: every through-point is placed
    /// before it.
    /// </summary>
    public static IReadOnlyList<GeoLocation> MergeIntoWaypoints(
        IReadOnlyList<GeoLocation>? originalWaypoints,
        IReadOnlyList<GeoLocation> baseRoute,
        IReadOnlyList<(GeoLocation Point, double AlongMeters)>? throughPoints)
    {
        // With fewer than two waypoints there is no start/end pair to insert between.
        if (originalWaypoints == null || originalWaypoints.Count < 2)
        {
            return originalWaypoints ?? Array.Empty<GeoLocation>();
        }

        if (throughPoints == null || throughPoints.Count == 0)
        {
            return originalWaypoints;
        }

        if (baseRoute == null || baseRoute.Count < 2)
        {
            return originalWaypoints;
        }

        var route0 = Decimate(baseRoute, MaxProjectionVertices);
        var cum0 = CumulativeDistances(route0);

        // Project the original waypoints onto the route, keeping their order monotonic.
        var entries = new List<(GeoLocation point, double along)>(originalWaypoints.Count);
        double lastAlong = 0;
        foreach (var p in originalWaypoints)
        {
            var (_, along) = ProjectOntoRoute(route0, cum0, p);
            // Clamped so the along values never decrease. Through-points are placed between
            // consecutive waypoints, and a waypoint projecting earlier than its predecessor would
            // otherwise make an inverted interval that accepts nothing.
            if (along < lastAlong)
            {
                along = lastAlong;
            }

            entries.Add((p, along));
            lastAlong = along;
        }

        var throughEntries = throughPoints
            .Select(p => (p.Point, p.AlongMeters))
            .OrderBy(p => p.AlongMeters)
            .ToList();

        // The first waypoint always stays first. Through-points projecting before it are placed
        // after it.
        var merged = new List<GeoLocation>(originalWaypoints.Count + throughEntries.Count) { entries[0].point };
        int k = 0;
        for (int i = 1; i < entries.Count; i++)
        {
            // The last original waypoint is the destination. Its bound is double.MaxValue, so
            // every remaining through-point lands before it, even ones that project past it.
            double upper = i == entries.Count - 1 ? double.MaxValue : entries[i].along;
            // Using <= puts a through-point with the same along value as a waypoint before that
            // waypoint.
            while (k < throughEntries.Count && throughEntries[k].AlongMeters <= upper)
            {
                merged.Add(throughEntries[k].Point);
                k++;
            }

            merged.Add(entries[i].point);
        }

        return merged;
    }

    private static int TierRank(string? tier)
    {
        return CalleLin.Core.Maps.CurvyTierSelection.ParseRank(tier);
    }

    /// <summary>
    /// Entry/exit pair for a chosen segment, oriented in the route's direction of travel:
    /// when the segment's last point projects earlier along the route than its first, the
    /// pair is flipped.
    /// </summary>
    private static AllanexPlannedSegment BuildPassThroughPair(Candidate c, IReadOnlyList<GeoLocation> route, double[] cum)
    {
        var points = c.Segment.Points;
        var (insetStart, insetEnd) = InsetEndpoints(points, c.LengthMeters);
        // Orientation uses the raw endpoints, not the inset points.
        var startAlong = ProjectOntoRoute(route, cum, points[0]).AlongMeters;
        var endAlong = ProjectOntoRoute(route, cum, points[points.Count - 1]).AlongMeters;

        var (entry, exit) = startAlong <= endAlong ? (insetStart, insetEnd) : (insetEnd, insetStart);

        var entryAlong = ProjectOntoRoute(route, cum, entry).AlongMeters;
        // Exit is never placed before entry. OrderBy is stable, so at equal along the entry,
        // listed first, stays ahead of its exit.
        var exitAlong = Math.Max(ProjectOntoRoute(route, cum, exit).AlongMeters, entryAlong);
        return new AllanexPlannedSegment(entry, exit, entryAlong, exitAlong);
    }

    /// <summary>
    /// Two points inset from the segment's ends: 10% of its length clamped to [150, 500] m,
    /// and never more than 45% of the length.
    /// </summary>
    internal static (GeoLocation Entry, GeoLocation Exit) InsetEndpoints(IReadOnlyList<GeoLocation> points, double lengthMeters)
    {
        // 10% of a 1 km segment is 100 m, raised to 150 m. For a 200 m segment, 45% caps the inset
        // at 90 m, giving points at 90 and 110 m, so entry stays before exit on the shape.
        var insetMeters = Math.Clamp(lengthMeters * 0.1, 150.0, 500.0);
        insetMeters = Math.Min(insetMeters, lengthMeters * 0.45);
        return (
            PointAtArcLength(points, insetMeters),
            PointAtArcLength(points, lengthMeters - insetMeters));
    }

    /// <summary>
    /// Midpoint-by-arc-length of a candidate shape; also returns the shape's total length.
    /// </summary>
    private static GeoLocation MidPointByArcLength(IReadOnlyList<GeoLocation> points, out double lengthMeters)
    {
        lengthMeters = 0;
        for (int i = 1; i < points.Count; i++)
        {
            lengthMeters += points[i - 1].DistanceTo(points[i]);
        }

        return PointAtArcLength(points, lengthMeters / 2.0);
    }

    /// <summary>Point on the polyline at <paramref name="targetMeters"/> along arc length.</summary>
    internal static GeoLocation PointAtArcLength(IReadOnlyList<GeoLocation> points, double targetMeters)
    {
        if (targetMeters <= 0)
        {
            return points[0];
        }

        double acc = 0;
        for (int i = 1; i < points.Count; i++)
        {
            var a = points[i - 1];
            var b = points[i];
            var leg = a.DistanceTo(b);
            // Zero-length legs are skipped, so f never divides by zero. Interpolation is linear in
            // latitude and longitude.
            if (acc + leg >= targetMeters && leg > 0)
            {
                var f = (targetMeters - acc) / leg;
                return new GeoLocation(
                    a.Latitude + f * (b.Latitude - a.Latitude),
                    a.Longitude + f * (b.Longitude - a.Longitude));
            }

            acc += leg;
        }

        // Reached when the target exceeds the total length, or when every leg has zero length.
        return points[points.Count - 1];
    }

    /// <summary>
    /// Evenly-strided decimation, always keeping the first and last vertex. Returns the input
    /// unchanged when it's already within the cap.
    /// </summary>
    internal static IReadOnlyList<GeoLocation> Decimate(IReadOnlyList<GeoLocation> route, int maxVertices)
    {
        if (route.Count <= maxVertices)
        {
            return route;
        }

        var sampled = new List<GeoLocation>(maxVertices + 1);
        // Example: 1201 vertices capped at 600 gives a step of 1200/599 ≈ 2.003. Indices 0..1198
        // are sampled, then the last vertex is appended, for exactly 600 points.
        var step = (double)(route.Count - 1) / (maxVertices - 1);
        for (int i = 0; i < maxVertices - 1; i++)
        {
            sampled.Add(route[(int)Math.Round(i * step)]);
        }

        sampled.Add(route[route.Count - 1]);
        return sampled;
    }

    /// <summary>Cumulative along-route distance, meters, per vertex.</summary>
    internal static double[] CumulativeDistances(IReadOnlyList<GeoLocation> route)
    {
        var cum = new double[route.Count];
        for (int i = 1; i < route.Count; i++)
        {
            cum[i] = cum[i - 1] + route[i - 1].DistanceTo(route[i]);
        }

        return cum;
    }

    /// <summary>
    /// Distance (meters, equirectangular — ample accuracy at regional scale) from <paramref name="p"/>
    /// to its nearest point on a route polyline, plus the along-route distance (meters from the
    /// route start) at that nearest point.
    /// </summary>
    internal static (double DistanceMeters, double AlongMeters) ProjectOntoRoute(
        IReadOnlyList<GeoLocation> route, double[] cum, GeoLocation p)
    {
        // Longitude is scaled by cos(latitude) at p, so one degree in either axis is roughly equal
        // in length. Converting degrees to meters uses a 6371 km radius, about 111.2 km per
        // degree.
        var kx = Math.Cos(p.Latitude * Math.PI / 180.0);
        var px = p.Longitude * kx;
        var py = p.Latitude;

        var best = double.MaxValue;
        double bestAlong = 0;

        for (int i = 1; i < route.Count; i++)
        {
            var a = route[i - 1];
            var b = route[i];

            var ax = a.Longitude * kx;
            var ay = a.Latitude;
            var bx = b.Longitude * kx;
            var by = b.Latitude;

            var dx = bx - ax;
            var dy = by - ay;
            var len2 = dx * dx + dy * dy;

            // A zero-length segment from a repeated vertex projects to its start.
            double t = len2 <= 0
                ? 0
                : Math.Clamp(((px - ax) * dx + (py - ay) * dy) / len2, 0.0, 1.0);

            var sx = ax + t * dx;
            var sy = ay + t * dy;

            var ndx = px - sx;
            var ndy = py - sy;
            var distMeters = Math.Sqrt(ndx * ndx + ndy * ndy) * Math.PI / 180.0 * 6371000.0;

            // Strict < keeps the earliest segment on ties, so a point equally near two parts of a
            // looping route gets the smaller along value.
            if (distMeters < best)
            {
                best = distMeters;
                bestAlong = cum[i - 1] + t * (cum[i] - cum[i - 1]);
            }
        }

        return (best, bestAlong);
    }

    private sealed record Candidate(
        CurvySegment Segment,
        GeoLocation Representative,
        double LengthMeters,
        double DistanceToRouteMeters,
        double AlongMeters,
        int TierRank)
    {
        /// <summary>
        /// The detour is counted as out-and-back to the midpoint, so a segment 3 km off the route
        /// costs 6 km of budget. The ranking divides by Math.Max(detour, 1), so a zero detour
        /// cannot divide by zero.
        /// </summary>
        public double DetourMeters => 2.0 * DistanceToRouteMeters;
    }
}
