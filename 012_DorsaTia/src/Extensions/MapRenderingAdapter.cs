/*
 * Converts between Bing Maps WPF locations and rectangles and the GeoPoint and GeoBounds types of
 * the map rendering layer. Points convert both ways, singly or as whole sequences, while
 * rectangles convert only to GeoBounds.
 */
using System.Collections.Generic;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.MapRendering;

namespace DorsaTia.Extensions;

public static class MapRenderingAdapter
{
    public static GeoPoint ToGeoPoint(this Location location)
    {
        // A null location gives the default GeoPoint rather than throwing.
        if (location == null)
            return default;

        return new GeoPoint(location.Latitude, location.Longitude);
    }

    public static Location ToLocation(this GeoPoint point)
    {
        return new Location(point.Latitude, point.Longitude);
    }

    public static GeoBounds ToGeoBounds(this LocationRect rect)
    {
        if (rect == null)
            return default;

        // The GeoBounds constructor receives south, west, north and east, in that order.
        return new GeoBounds(rect.South, rect.West, rect.North, rect.East);
    }

    public static List<GeoPoint> ToGeoPoints(this IEnumerable<Location> locations)
    {
        var points = new List<GeoPoint>();
        // A null sequence gives an empty list, and null entries are skipped, so the result can be
        // shorter than the input.
        if (locations == null)
            return points;

        foreach (var location in locations)
        {
            if (location == null)
                continue;

            points.Add(location.ToGeoPoint());
        }

        return points;
    }

    public static LocationCollection ToLocationCollection(this IEnumerable<GeoPoint> points)
    {
        var locations = new LocationCollection();
        if (points == null)
            return locations;

        foreach (var point in points)
            locations.Add(point.ToLocation());

        return locations;
    }
}
