using System;
using System.Collections.Generic;
using System.Linq;

using DorsaTia.Core.Gpx;

namespace DorsaTia.App.Services.Routing;

/// <summary>
/// Pure algorithm for the opt-in refinement of the edited route: promotes calculated points,
/// equidistant along the route geometry, to waypoints. No UI, no file IO.
/// </summary>
public static class RouteRefiner
{
    /// <summary>One entry of the refinement dropdown; <see cref="TextKey"/> is the key of its label.</summary>
    public sealed record RefineOption(int Key, string TextKey);

    /// <summary>
    /// Builds the dropdown list: fixed entries (individual, 2, 10, 16, 25, 29, 49, 100) plus,
    /// only when shaping is enabled, the entry 102, plus always the entry 256.
    /// </summary>
    public static List<RefineOption> BuildOptions(bool shapingEnabled)
    {
        var options = new List<RefineOption>
        {
            new(0, "Rt_Points_Individual"),
            new(2, "Rt_Points_2"),
            new(10, "Rt_Points_10"),
            new(16, "Rt_Points_16"),
            new(25, "Rt_Points_25"),
            new(29, "Rt_Points_29"),
            new(49, "Rt_Points_49"),
            new(100, "Rt_Points_100")
        };

        if (shapingEnabled)
        {
            options.Add(new RefineOption(102, "Rt_Points_102"));
        }

        options.Add(new RefineOption(256, "Rt_Points_256"));

        return options;
    }

    /// <summary>
    /// Promotes calculated points, equidistant along the route, to waypoints (shaping points when
    /// shaping is enabled) until the requested total is reached. Existing real waypoints are kept;
    /// a request of 2 resets the route to start and destination (<see cref="ResetToStartEnd"/>).
    /// </summary>
    public static GpxRoute Refine(GpxRoute route, int numberOfRoutePoints, bool shapingEnabled)
    {
        var points = route.RoutePoints.ToList();
        if (points.Count < 2)
            return Clone(route);

        // 2: reset down to start/end
        if (numberOfRoutePoints == 2)
            return ResetToStartEnd(route);

        // existing real waypoints (every point not marked as calculated)
        var realIndices = RouteSurgery.RealWaypointIndices(route);
        var realCount = realIndices.Count;

        // 102 = 100 calculated points in addition to the existing real waypoints
        if (numberOfRoutePoints == 102)
        {
            // 102 asks for 100 calculated points on top of the real ones, so with 4 real waypoints
            // the target becomes 104 before the cap.
            numberOfRoutePoints = 100 + realCount;
        }

        // cap: at most a third of the total number of points
        var total = points.Count;
        // With fewer than 6 points maxMain is below 2 and no cap applies; e.g. 30 points cap any
        // request at 10.
        var maxMain = total / 3;
        if (maxMain >= 2 && numberOfRoutePoints > maxMain)
            numberOfRoutePoints = maxMain;

        // as many calculated points as needed on top of the existing real ones
        var calcCount = numberOfRoutePoints - realCount;
        // Zero or fewer means the real waypoints already reach the target, so the route is
        // returned unchanged as a copy.
        if (calcCount <= 0)
            return Clone(route);

        // --- Step 1: parameterize the route along the distance -------------
        var cumulative = RouteSurgery.CumulativeMeters(points);
        var totalM = cumulative[^1];
        // A zero length (all points at one spot) would give zero spacing and map every step to the
        // first inner point.
        if (totalM <= 0)
            return Clone(route);

        // Dividing by calcCount + 1 leaves a gap before the first and after the last new point;
        // e.g. 1200 m with 3 points gives 300, 600 and 900 m.
        double spacing = totalM / (calcCount + 1.0);

        var keep = new HashSet<int>();
        var realSet = new HashSet<int>(realIndices);

        // --- Step 2: equidistant mapping ------------------------------------------------
        // For each distance step*spacing the first inner point at or beyond it is taken,
        // unless it already is a real waypoint.
        for (int step = 1; step <= calcCount; step++)
        {
            double zielDist = spacing * step;
            int best = -1;

            // Start and destination are excluded, so only inner points can be picked; if no inner
            // point reaches the distance, best stays -1 and the step adds nothing.
            for (int idx = 1; idx < total - 1; idx++)
            {
                if (cumulative[idx] >= zielDist)
                {
                    best = idx;
                    break;
                }
            }

            // Several steps may land on the same index on sparse routes; the set drops duplicates,
            // so fewer points than requested can result.
            if (best > 0 && !realSet.Contains(best))
            {
                keep.Add(best);
            }
        }

        // --- Step 3: set the flags (shaping points instead of via points when shaping is on) ---
        var route2 = Clone(route);
        var ziel2 = route2.RoutePoints;

        foreach (var idx in keep)
        {
            // With shaping on, new points become shaping points (asVia false); otherwise via
            // points.
            RouteSurgery.MakeWaypoint(ziel2[idx], !shapingEnabled);
            ((GpxPoint)ziel2[idx]).IsRefinedRoutePoint = true;
        }

        // start and destination are always waypoints
        RouteSurgery.MakeWaypoint(ziel2[0], true);
        RouteSurgery.MakeWaypoint(ziel2[ziel2.Count - 1], true);

        return route2;
    }

    /// <summary>
    /// Turns all inner points back into calculated points (no waypoint flags, no refinement
    /// flag) and makes only the start and destination points waypoints.
    /// </summary>
    public static GpxRoute ResetToStartEnd(GpxRoute route)
    {
        var route2 = Clone(route);

        var ziel2 = route2.RoutePoints;
        // Only inner points are reset; the first and last keep their data and are then made via
        // points.
        for (int i = 1; i < ziel2.Count - 1; i++)
        {
            var pkt = ziel2[i];
            ((GpxPoint)pkt).Source = RouteSurgery.CalcSource;
            ((GpxPoint)pkt).IsViaPoint = null;
            ((GpxPoint)pkt).IsShapingPoint = null;
            ((GpxPoint)pkt).IsRefinedRoutePoint = null;
        }

        // With fewer than two points there is no distinct start and destination to mark.
        if (ziel2.Count >= 2)
        {
            RouteSurgery.MakeWaypoint(ziel2[0], true);
            RouteSurgery.MakeWaypoint(ziel2[ziel2.Count - 1], true);
        }

        return route2;
    }

    /// <summary>
    /// Wipes only the result of the refinement: points flagged with
    /// <see cref="GpxPoint.IsRefinedRoutePoint"/> become calculated points again (Source "calc",
    /// symmetrical to <see cref="ResetToStartEnd"/>); all other points stay untouched, and start and
    /// destination are made waypoints.
    /// </summary>
    public static GpxRoute ResetRefined(GpxRoute route)
    {
        var route2 = Clone(route);

        foreach (var p in route2.RoutePoints)
        {
            // A null flag counts as not refined, so only points set by Refine are reverted.
            if (p.IsRefinedRoutePoint ?? false)
            {
                ((GpxPoint)p).Source = RouteSurgery.CalcSource;
                ((GpxPoint)p).IsViaPoint = null;
                ((GpxPoint)p).IsShapingPoint = null;
                ((GpxPoint)p).IsRefinedRoutePoint = null;
            }
        }

        var ziel2 = route2.RoutePoints;
        if (ziel2.Count >= 2)
        {
            RouteSurgery.MakeWaypoint(ziel2[0], true);
            RouteSurgery.MakeWaypoint(ziel2[ziel2.Count - 1], true);
        }

        return route2;
    }

    /// <summary>
    /// True if at least one point of the route is flagged as the result of a refinement.
    /// </summary>
    public static bool HasRefinedPoints(GpxRoute route)
        => route.RoutePoints.Any(p => p.IsRefinedRoutePoint ?? false);

    /// <summary>
    /// Works on a copy so that callers keep the input route unchanged; every point is copied
    /// through CopyPoint.
    /// </summary>
    private static GpxRoute Clone(GpxRoute route)
    {
        var copy = new GpxRoute
        {
            Name                = route.Name,
            Description         = route.Description,
            Comment             = route.Comment,
            HashTags            = route.HashTags,
            VehicleId           = route.VehicleId,
            RoutingProfileId    = route.RoutingProfileId,
        };

        foreach (var p in route.RoutePoints)
            copy.RoutePoints.Add(RouteSurgery.CopyPoint(p));

        return copy;
    }
}
