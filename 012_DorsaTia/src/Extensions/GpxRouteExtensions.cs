/*
 * Turns a route's stored start or end coordinates into a zero-size map rectangle centred on that
 * point, or returns null when either coordinate of that point is missing.
 */
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.DataModel;

namespace DorsaTia.Extensions;

public static class GpxRouteExtensions
{
    public static LocationRect GetStartLocationRect(this Route route)
    {
        return route.StartLatitude == null || route.StartLongitude == null
            ? null
            : new LocationRect(new Location
            {
                Latitude = route.StartLatitude.Value,
                Longitude = route.StartLongitude.Value
            }, 0, 0);
    }

    public static LocationRect GetEndLocationRect(this Route route)
    {
        return route.EndLatitude == null || route.EndLongitude == null
            ? null
            : new LocationRect(new Location
            {
                Latitude = route.EndLatitude.Value,
                Longitude = route.EndLongitude.Value
            }, 0, 0);
    }
}
