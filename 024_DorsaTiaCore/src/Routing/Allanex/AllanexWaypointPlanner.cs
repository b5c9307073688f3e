using DorsaTia.Core.Maps;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Routing.Allanex;

/// <summary>
/// Pass-a-curvy-section technique: for each chosen section we add an entry node near the start of the section
/// and an exit node near its end, so the router can only "pass" the section as the route between the two nodes.
///
/// Selection rules: candidates are scored highest tier first, then by curvature vs detour; a maximum number of
/// through points is kept so directions stay viable; the cumulative detour the sections add is capped by a
/// detour budget (a fraction of the base distance). We additionally cap how far from the current route
/// a section may sit and space chosen sections out along the route.
/// </summary>
public static class AllanexWaypointPlanner
{
    /// <summary>
    /// The corridor distance-to-route and along-route position are computed against a decimated copy of the
    /// route, since projecting many candidates onto a full route would otherwise be expensive.
    /// </summary>
    internal const int MaxProjectionVertices = 600;

    /// <summary>
    /// Whether a candidate is eligible under the supplied tier + scenic preferences. A candidate the matcher
    /// tagged as scenic is eligible exactly when <paramref name="preferScenic"/> is set, regardless of which
    /// tiers are enabled; any other candidate is eligible when its tier is enabled.
    /// </summary>
    internal static bool IsSelectable(CurvySegment segment, int tierRank, CurvyTierSelection enabledTiers, bool preferScenic)
    {
        // A scenic tag overrides the tier toggles both ways: scenic candidates are dropped when
        // PreferScenic is off even if their tier is enabled.
        if (segment.ScenicRank > 0)
        {
            return preferScenic;
        }

        return enabledTiers.Includes(tierRank);
    }

    /// <summary>
    /// Chooses which candidates become pass-through sections and returns the through points (two per chosen
    /// section: an entry and an exit node inset from its ends), ordered along the route.
    /// </summary>
    public static AllanexPlan Plan(
        IReadOnlyList<GeoLocation> baseRoute,
        double baseDistanceMeters,
        IReadOnlyList<CurvySegment> candidates,
        AllanexPlannerOptions? options = null)
    {
        options ??= new AllanexPlannerOptions();
        if (baseRoute == null || baseRoute.Count < 2 || baseDistanceMeters <= 0 || candidates == null || candidates.Count == 0)
        {
            return AllanexPlan.Empty;
        }

        bool tierPreferenceEnabled = options.EnabledTiers.IsAnyEnabled;
        if (!tierPreferenceEnabled && !options.PreferScenic)
        {
            // Nothing to plan with everything toggled off.
            return AllanexPlan.Empty;
        }

        // Every later projection must use this same decimated route and its cumulative distances,
        // or along-route positions from different calls stop being comparable.
        IReadOnlyList<GeoLocation> route0 = Decimate(baseRoute, MaxProjectionVertices);
        double[] cum0 = CumulativeDistances(route0);
        double corridorMeters = options.CorridorKm * 1000.0;
        double minAlreadyOnRouteMeters = options.AlreadyOnRouteKm * 1000.0;
        // The budget scales with the base route, so a fraction of 0.2 on a 100 km route allows 20
        // km of estimated detour.
        double detourBudget = options.DetourBudgetFraction * baseDistanceMeters;
        double minSpacingMeters = options.MinSpacingKm * 1000.0;
        double minSegmentLengthMeters = options.MinSegmentLengthKm * 1000.0;

        List<Candidate> inCorridor = new List<Candidate>();
        foreach (CurvySegment candidate in candidates)
        {
            if (candidate?.Points == null || candidate.Points.Count < 2)
            {
                continue;
            }

            int tierRank = TierRank(candidate.Tier);
            if (!IsSelectable(candidate, tierRank, options.EnabledTiers, options.PreferScenic))
            {
                // Not eligible under the tier and scenic preferences: out of the pick set, no pass-through node.
                continue;
            }

            GeoLocation representative = MidPointByArcLength(candidate.Points, out double lengthMeters);
            if (lengthMeters < minSegmentLengthMeters)
            {
                continue; // too short to be worth routing through
            }

            (double distanceToRoute, double along) = ProjectOntoRoute(route0, cum0, representative);
            if (distanceToRoute > corridorMeters)
            {
                continue;
            }

            // Candidates closer than this already lie on or beside the route and would only add
            // through points without changing the path.
            if (distanceToRoute < minAlreadyOnRouteMeters)
            {
                continue; // already on the route - no detour to create
            }

            // With PreferScenic set the sort key comes from the segment's scenic preference rank
            // rather than its plain tier rank, so scenic candidates can outrank higher tiers.
            int rankForOrder = options.PreferScenic
                ? candidate.ScenicPreferenceRank(tierRank)
                : tierRank;
            inCorridor.Add(new Candidate(candidate, representative, lengthMeters, distanceToRoute, along, rankForOrder));
        }

        if (inCorridor.Count == 0)
        {
            // Reports zero candidates in the corridor while leaving every other field at its
            // default.
            return new AllanexPlan { CandidatesInCorridor = 0 };
        }

        // Greedy: best tier first, then best return on detour, then longest.
        List<Candidate> ordered = inCorridor
            .OrderByDescending(c => c.TierRank)
            .ThenByDescending(c => c.Segment.Curvature / Math.Max(c.DetourMeters, 1.0))
            .ThenByDescending(c => c.Segment.Curvature)
            .ToList();

        List<AllanexPlannedSegment> chosen = new List<AllanexPlannedSegment>();
        List<double> chosenAlong = new List<double>();
        double detourSpent = 0.0;

        foreach (Candidate candidate in ordered)
        {
            // Each chosen section costs two through points, so with MaxThroughPoints = 5 at most
            // two sections fit; the loop stops here because later candidates cost just as many
            // points.
            if (((chosen.Count + 1) * 2) > options.MaxThroughPoints)
            {
                break;
            }

            if (detourSpent + candidate.DetourMeters > detourBudget)
            {
                // This one overshoots the budget; a smaller surviving candidate may still fit, so keep going.
                continue;
            }

            // Spacing is measured between section midpoints along the route, so two sections 1 km
            // apart along the route are rejected when MinSpacingKm is 2, however far apart their
            // geometry is.
            if (chosenAlong.Any(a => Math.Abs(a - candidate.AlongMeters) < minSpacingMeters))
            {
                continue;
            }

            chosen.Add(BuildPassThroughPair(candidate, route0, cum0));
            chosenAlong.Add(candidate.AlongMeters);
            detourSpent += candidate.DetourMeters;
        }

        // Entries and exits are sorted together, so the through points follow route order
        // regardless of the order in which sections were chosen.
        List<GeoLocation> ordered_through = chosen
            .SelectMany(s => new[] { (Point: s.Entry, Along: s.EntryAlongMeters), (Point: s.Exit, Along: s.ExitAlongMeters) })
            .OrderBy(p => p.Along)
            .Select(p => p.Point)
            .ToList();

        return new AllanexPlan
        {
            ThroughPoints = ordered_through,
            Segments = chosen,
            SegmentsChosen = chosen.Count,
            CandidatesInCorridor = inCorridor.Count,
            DetourSpentMeters = detourSpent
        };
    }

    /// <summary>
    /// Merges through-points into the original user waypoints, keeping the user's stops in the same driving
    /// order and sending the route through the curvy sections between each pair.
    /// </summary>
    public static IReadOnlyList<GeoLocation> MergeIntoWaypoints(
        IReadOnlyList<GeoLocation> originalWaypoints,
        IReadOnlyList<GeoLocation> baseRoute,
        IReadOnlyList<GeoLocation> throughPoints)
    {
        if (throughPoints == null || throughPoints.Count == 0)
        {
            return originalWaypoints ?? Array.Empty<GeoLocation>();
        }

        if (baseRoute == null || baseRoute.Count < 2)
        {
            return originalWaypoints ?? Array.Empty<GeoLocation>();
        }

        IReadOnlyList<GeoLocation> route0 = Decimate(baseRoute, MaxProjectionVertices);
        double[] cum0 = CumulativeDistances(route0);
        // Through points are positioned against the same decimated route the stops are projected
        // onto, so the two sets of positions are comparable.
        List<(GeoLocation Point, double Along)> positioned = throughPoints
            .Select(p => (Point: p, Along: ProjectOntoRoute(route0, cum0, p).alongMeters))
            .ToList();

        return MergeIntoWaypoints(originalWaypoints, baseRoute, positioned);
    }

    /// <summary>
    /// Translates back into an ordered waypoint list, keeping original waypoints first so pass-throughs are only
    /// inserted after the matching origin/stop has been routed.
    /// </summary>
    public static IReadOnlyList<GeoLocation> MergeIntoWaypoints(
        IReadOnlyList<GeoLocation> originalWaypoints,
        IReadOnlyList<GeoLocation> baseRoute,
        IReadOnlyList<(GeoLocation Point, double Along)> throughPoints)
    {
        // With fewer than two stops there is no leg to insert through points into, so they are
        // dropped.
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

        IReadOnlyList<GeoLocation> route0 = Decimate(baseRoute, MaxProjectionVertices);
        double[] cum0 = CumulativeDistances(route0);
        List<(GeoLocation Point, double Along)> projected = new(originalWaypoints.Count);
        double runningAlong = 0.0;
        foreach (GeoLocation p in originalWaypoints)
        {
            double along = ProjectOntoRoute(route0, cum0, p).alongMeters;
            // Clamping keeps stop positions non-decreasing, so a stop that projects behind an
            // earlier one (a loop or backtrack) cannot pull through points ahead of that earlier
            // stop.
            if (along < runningAlong)
            {
                along = runningAlong;
            }

            projected.Add((p, along));
            runningAlong = along;
        }

        List<(GeoLocation Point, double Along)> ordered = throughPoints
            .Select(p => (p.Point, p.Along))
            .OrderBy(p => p.Along)
            .ToList();

        // The first stop always stays first; through points are only inserted before later stops.
        List<GeoLocation> result = new(originalWaypoints.Count + ordered.Count) { projected[0].Point };
        int idx = 0;
        for (int i = 1; i < projected.Count; i++)
        {
            // The last stop takes every remaining through point, even ones projecting past it, so
            // none is dropped; earlier stops take points projecting at or before them.
            double nextAlong = i == projected.Count - 1 ? double.MaxValue : projected[i].Along;
            while (idx < ordered.Count && ordered[idx].Along <= nextAlong)
            {
                result.Add(ordered[idx++].Point);
            }

            result.Add(projected[i].Point);
        }

        return result;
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
        /// The detour is estimated as out and back from the route to the section's midpoint, so a
        /// midpoint 3 km off the route costs 6 km of budget.
        /// </summary>
        public double DetourMeters => 2.0 * DistanceToRouteMeters;
    }

    private static int TierRank(string tier) => CurvyTierSelection.ParseRank(tier);

    /// <summary>
    /// Builds the pass-a-section pair for a chosen candidate: the entry/exit nodes are inset from the segment's
    /// ends and swapped when the segment runs against the route's direction, so they follow route order.
    /// </summary>
    private static AllanexPlannedSegment BuildPassThroughPair(Candidate candidate, IReadOnlyList<GeoLocation> route, double[] cum)
    {
        IReadOnlyList<GeoLocation> points = candidate.Segment.Points;
        double length = candidate.LengthMeters;
        (GeoLocation pinEntry, GeoLocation pinExit) = InsetEndpoints(points, length);

        // Direction is judged from the raw segment ends, not the inset nodes, so the comparison
        // uses the widest spread along the route.
        double pinEntryAlong = ProjectOntoRoute(route, cum, points[0]).alongMeters;
        double pinExitAlong = ProjectOntoRoute(route, cum, points[^1]).alongMeters;
        GeoLocation entry, exit;
        if (pinEntryAlong > pinExitAlong)
        {
            // The segment runs against the route's direction; send the route through it in route order.
            entry = pinExit;
            exit = pinEntry;
        }
        else
        {
            entry = pinEntry;
            exit = pinExit;
        }

        double lo = ProjectOntoRoute(route, cum, entry).alongMeters;
        // Clamping keeps the stored exit position at or after the entry, so the pair still sorts
        // entry-before-exit when the inset nodes project out of order.
        double hi = Math.Max(ProjectOntoRoute(route, cum, exit).alongMeters, lo);
        return new AllanexPlannedSegment(entry, exit, lo, hi);
    }

    /// <summary>
    /// Picks the entry and exit nodes, symmetric about the segment: a margin on the arc from each end of 10% of
    /// the length, clamped to 150-500 m and never more than 45% of the length, so the two nodes stay apart
    /// however short the segment is.
    /// </summary>
    internal static (GeoLocation Entry, GeoLocation Exit) InsetEndpoints(IReadOnlyList<GeoLocation> points, double lengthMeters)
    {
        // For example, a 3 km segment gets a 300 m margin, a 1 km segment the 150 m floor, and a
        // 10 km segment the 500 m ceiling.
        double margin = Math.Clamp(lengthMeters * 0.1, 150, 500);
        // The 45% cap keeps the entry before the exit on short segments: a 200 m segment gets a 90
        // m margin, not the 150 m floor, leaving its nodes 20 m apart.
        margin = Math.Min(margin, lengthMeters * 0.45);
        return (
            PointAtArcLength(points, margin),
            PointAtArcLength(points, lengthMeters - margin));
    }

    /// <summary>
    /// Midpoint by arc length along the polyline; also returns the polyline's total length.
    /// </summary>
    private static GeoLocation MidPointByArcLength(IReadOnlyList<GeoLocation> points, out double lengthMeters)
    {
        lengthMeters = 0.0;
        for (int i = 1; i < points.Count; i++)
        {
            lengthMeters += points[i - 1].DistanceTo(points[i]);
        }

        return PointAtArcLength(points, lengthMeters / 2.0);
    }

    internal static GeoLocation PointAtArcLength(IReadOnlyList<GeoLocation> points, double targetMeters)
    {
        if (targetMeters <= 0)
        {
            return points[0];
        }

        double travelled = 0.0;
        for (int i = 1; i < points.Count; i++)
        {
            double step = points[i - 1].DistanceTo(points[i]);
            // Zero-length steps are skipped so the division below never divides by zero;
            // interpolation is linear in degrees, which is close enough over one polyline step.
            if (travelled + step >= targetMeters && step > 0)
            {
                double t = (targetMeters - travelled) / step;
                return new GeoLocation(
                    points[i - 1].Latitude + (t * (points[i].Latitude - points[i - 1].Latitude)),
                    points[i - 1].Longitude + (t * (points[i].Longitude - points[i - 1].Longitude)));
            }

            travelled += step;
        }

        // Targets at or past the total length, and polylines whose steps are all zero, resolve to
        // the last point.
        return points[^1];
    }

    /// <summary>Keeps the shape while bounding the corridor geometry cost.</summary>
    internal static IReadOnlyList<GeoLocation> Decimate(IReadOnlyList<GeoLocation> route, int maxVertices)
    {
        if (route.Count <= maxVertices)
        {
            return route;
        }

        List<GeoLocation> result = new(maxVertices + 1);
        // The step spreads the kept samples over the whole route, so the first sample is always
        // the original start, and the last vertex is appended separately so the end is kept
        // exactly.
        double step = (double)(route.Count - 1) / (maxVertices - 1);
        for (int i = 0; i < maxVertices - 1; i++)
        {
            result.Add(route[(int)Math.Round(i * step)]);
        }

        result.Add(route[^1]);
        return result;
    }

    internal static double[] CumulativeDistances(IReadOnlyList<GeoLocation> route)
    {
        double[] cum = new double[route.Count];
        for (int i = 1; i < route.Count; i++)
        {
            cum[i] = cum[i - 1] + route[i - 1].DistanceTo(route[i]);
        }

        return cum;
    }

    /// <summary>
    /// Returns the distance from <paramref name="p"/> to the nearest point on the route and the along-route
    /// distance at that point. Longitudes are pre-scaled by cos(latitude) so the per-segment projection is a
    /// local planar projection.
    /// </summary>
    internal static (double distanceToRouteMeters, double alongMeters) ProjectOntoRoute(IReadOnlyList<GeoLocation> route, double[] cum, GeoLocation p)
    {
        // Scaling by the cosine of the query point's latitude makes a degree of longitude
        // comparable to a degree of latitude near that point; the error grows for route vertices
        // far from it in latitude.
        double kx = Math.Cos(p.Latitude * Math.PI / 180.0);
        double px = p.Longitude * kx;
        double py = p.Latitude;
        double bestMeters = double.MaxValue;
        double bestAlong = 0.0;
        const double metersPerRadian = 6_371_000.0;
        const double degRad = Math.PI / 180.0;

        for (int i = 1; i < route.Count; i++)
        {
            GeoLocation a = route[i - 1];
            GeoLocation b = route[i];
            double ax = a.Longitude * kx, ay = a.Latitude;
            double bx = b.Longitude * kx, by = b.Latitude;
            double vx = bx - ax, vy = by - ay;
            double denom = (vx * vx) + (vy * vy);
            // A degenerate segment (repeated vertex) projects to its start point instead of
            // dividing by zero.
            double t = denom <= 0 ? 0.0 : Math.Clamp((((px - ax) * vx) + ((py - ay) * vy)) / denom, 0.0, 1.0);
            double qx = ax + (t * vx), qy = ay + (t * vy);
            double dx = px - qx, dy = py - qy;
            double deg = Math.Sqrt((dx * dx) + (dy * dy));
            // Converts the planar degree distance to metres on a sphere of radius 6,371 km, so
            // 0.01 degrees is about 1,112 m.
            double meters = deg * degRad * metersPerRadian;
            if (meters < bestMeters)
            {
                bestMeters = meters;
                // The along-route position is interpolated linearly between the cumulative
                // distances of the nearest segment's ends.
                bestAlong = cum[i - 1] + (t * (cum[i] - cum[i - 1]));
            }
        }

        return (bestMeters, bestAlong);
    }
}
