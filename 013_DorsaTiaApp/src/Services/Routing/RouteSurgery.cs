using System;
using System.Collections.Generic;
using System.Linq;

using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;

namespace DorsaTia.App.Services.Routing;

/// <summary>
/// Pure helpers for editing GPX routes (split, waypoint conversion, distances).
/// No UI and no file IO here — directly unit-testable.
/// </summary>
public static class RouteSurgery
{
    /// <summary>Source value of a calculated route point (compared case-insensitively).</summary>
    public const string CalcSource = "calc";

    /// <summary>A route point is calculated when its Source equals "calc" (ordinal, case-insensitive);
    /// all other points count as real waypoints.</summary>
    public static bool IsCalculated(GpxRoutePoint p)
        => !string.IsNullOrEmpty(p.Source) && p.Source.Equals(CalcSource, StringComparison.OrdinalIgnoreCase);

    /// <summary>Copy of a point.</summary>
    public static GpxRoutePoint CopyPoint(GpxRoutePoint src)
        => src.Clone();

    /// <summary>Cumulative distances (metres), same length as <paramref name="points"/>.</summary>
    public static double[] CumulativeMeters(IReadOnlyList<GpxRoutePoint> points)
    {
        // Index 0 stays 0, so the last entry is the total length; an empty list gives an empty
        // array, which callers must not index with [^1].
        var result = new double[points.Count];
        double sum = 0;
        for (int i = 1; i < points.Count; i++)
        {
            sum += new GeoLocation(points[i - 1].Latitude, points[i - 1].Longitude)
                       .DistanceTo(new GeoLocation(points[i].Latitude, points[i].Longitude));
            result[i] = sum;
        }
        return result;
    }

    /// <summary>Total route length in kilometres.</summary>
    public static double TotalKilometres(GpxRoute route)
    {
        var points = route.RoutePoints.ToList();
        // Fewer than two points has no segment; this also avoids reading the last entry of an
        // empty array.
        if (points.Count < 2)
            return 0;
        var acc = CumulativeMeters(points);
        return acc[^1] / 1000.0;
    }

    /// <summary>
    /// Indices of the real waypoints (instead of calculated points) of <paramref name="route"/>.
    /// </summary>
    public static List<int> RealWaypointIndices(GpxRoute route)
    {
        var indices = new List<int>();
        var points = route.RoutePoints;
        for (int i = 0; i < points.Count; i++)
        {
            if (!IsCalculated(points[i]))
                indices.Add(i);
        }
        return indices;
    }

    /// <summary>
    /// Index in <paramref name="route"/> of the inner point closest to
    /// <paramref name="location"/>, or null if the route has no inner points.
    /// </summary>
    public static int? FindSplitIndex(GpxRoute route, GeoLocation location)
    {
        var points = route.RoutePoints.ToList();
        // Start and destination are never candidates, so at least one inner point is required.
        if (points.Count < 3)
            return null;
        var best = -1;
        var bestDist = double.MaxValue;
        for (int i = 1; i < points.Count - 1; i++)
        {
            double d = location.DistanceTo(new GeoLocation(points[i].Latitude, points[i].Longitude));
            // Strict less-than keeps the first of equally close points.
            if (d < bestDist)
            {
                bestDist = d;
                best = i;
            }
        }
        return best >= 0 ? best : (int?)null;
    }

    /// <summary>
    /// Splits <paramref name="route"/> at <paramref name="index"/>: the point at that index ends the first
    /// half (":A") and starts the second half (":B").
    /// Returns null if the index is not an inner point.
    /// </summary>
    public static (GpxRoute, GpxRoute)? SplitAt(GpxRoute route, int index)
    {
        var points = route.RoutePoints.ToList();
        // Splitting at the start or destination would leave a half with a single point.
        if (index <= 0 || index >= points.Count - 1)
            return null;

        var first = new GpxRoute { Name = route.Name + ":A", Description = route.Description };
        var second = new GpxRoute { Name = route.Name + ":B", Description = route.Description };
        for (int i = 0; i <= index; i++)
            first.RoutePoints.Add(CopyPoint(points[i]));
        // The split point is copied into both halves, so the point counts add up to one more than
        // the original.
        for (int i = index; i < points.Count; i++)
            second.RoutePoints.Add(CopyPoint(points[i]));

        // start and destination of both halves become waypoints
        MakeWaypoint(first.RoutePoints[^1], true);
        MakeWaypoint(second.RoutePoints[0], true);
        // The halves' outer ends are forced to via points too, even if they were calculated in the
        // input.
        MakeWaypoint(first.RoutePoints[0], true);
        MakeWaypoint(second.RoutePoints[^1], true);

        return (first, second);
    }

    /// <summary>
    /// Makes a point a waypoint: clears <see cref="GpxRoutePoint.Source"/> and sets the waypoint flags.
    /// </summary>
    /// <param name="p">Route point.</param>
    /// <param name="asVia">True = via, false = shaping point.</param>
    public static void MakeWaypoint(GpxRoutePoint p, bool asVia = true)
    {
        ((GpxPoint)p).Source = null;
        ((GpxPoint)p).IsViaPoint = asVia;
        ((GpxPoint)p).IsShapingPoint = !asVia;
    }
}
