/*
 * Finds the route or track point nearest a given point, and returns null when that point lies
 * beyond a distance limit. The iterative search first narrows the points to a box that grows in
 * 50-metre steps.
 */
using System.Linq;
using DorsaTia.Core.Gpx;
using DorsaTia.Helpers;

namespace DorsaTia.Extensions;

public static class GpxPointCollectionExtension
{
    public static GpxTrackPoint GetClosestTrackPoint(this GpxPointCollection<GpxTrackPoint> collection, GpxTrackPoint other, double maxDistance)
    {
        // maxDistance is compared with GetDistanceFrom without scaling, so it must be in whatever
        // unit that method returns.
        var closest = collection.OrderBy(x => x.GetDistanceFrom(other)).FirstOrDefault();
        return closest != null && closest.GetDistanceFrom(other) <= maxDistance ? closest : null;
    }

    public static GpxRoutePoint GetClosestPoint(this GpxPointCollection<GpxRoutePoint> collection, GpxRoutePoint other, double maxDistanceMeters)
    {
        if (collection == null || other == null)
            return null;

        var closest = collection.OrderBy(x => x.GetDistanceFrom(other)).FirstOrDefault();

        // The distance is multiplied by 1000 before the comparison, so GetDistanceFrom is taken as
        // kilometres, against a limit given in metres.
        return closest != null && closest.GetDistanceFrom(other) * 1000d <= maxDistanceMeters ? closest : null;
    }

    public static GpxRoutePoint GetClosestPointIterativeSearch(this System.Collections.Generic.IEnumerable<GpxRoutePoint> collection, GpxRoutePoint point, double maxDistanceMeters)
    {
        double increment = 50;

        // Radii grow 50, 100, 150 and so on while they stay within maxDistanceMeters. A limit
        // below 50 runs no pass at all and returns null.
        for (double radiusMeters = increment; radiusMeters <= maxDistanceMeters; radiusMeters += increment)
        {
            var searchRect = GpxPointHelper.GetExpandedLocationRect(point, radiusMeters);

            var candidates = collection.Where(p =>
                p.Latitude <= searchRect.North && p.Latitude >= searchRect.South &&
                p.Longitude >= searchRect.West && p.Longitude <= searchRect.East);

            // candidates is a deferred query, so it is enumerated once for this check and again
            // for the sort.
            if (!candidates.IsNullOrEmpty())
            {
                var closest = candidates
                    .OrderBy(p => p.GetDistanceFrom(point))
                    .FirstOrDefault();

                if (closest != null && closest.GetDistanceFrom(point) * 1000d <= maxDistanceMeters)
                    return closest;
            }
        }

        return null;
    }
}
