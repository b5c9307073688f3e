/*
 * Converts a Bing Maps REST snapped point to a WPF map Location. It returns null for a missing
 * point or coordinate, or for a NaN or infinite latitude or longitude.
 */
using BingMapsRESTToolkit;
using Microsoft.Maps.MapControl.WPF;
using Location = Microsoft.Maps.MapControl.WPF.Location;

namespace DorsaTia.Extensions;

public static class SnappedPointExtensions
{
    public static Location GetLocation(this SnappedPoint point)
    {
        return point == null || point.Coordinate == null || !point.Coordinate.Latitude.IsValid() || !point.Coordinate.Longitude.IsValid() ? null : new Location(point.Coordinate.Latitude, point.Coordinate.Longitude);
    }
}
