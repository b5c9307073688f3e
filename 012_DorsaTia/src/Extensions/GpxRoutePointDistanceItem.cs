/*
 * Copies a route point's position, elevation, distances and index, and adds its distance from a
 * second point.
 */
using System;
using DorsaTia.Core.Gpx;

namespace DorsaTia.Extensions;
public class GpxRoutePointDistanceItem : GpxRoutePoint
{
    public double DistanceFromOther { get; set; }
    public GpxRoutePointDistanceItem(GpxRoutePoint point, GpxRoutePoint other)
    {
        Latitude = point.Latitude;
        Longitude = point.Longitude;
        Elevation = point.Elevation;
        DistanceFromStart = point.DistanceFromStart;
        DistanceFromPrevious = point.DistanceFromPrevious;
        Index = point.Index;
        // Computed once here from the copied coordinates; changing Latitude or Longitude later
        // does not update it.
        DistanceFromOther = GetDistanceFrom(other);
    }

    public override string ToString()
    {
        return String.Format("Index: {0} - Lat: {1} - Lon: {2} - Start: {3} - Other: {4}", Index, Latitude, Longitude, DistanceFromStart, DistanceFromOther);
    }
}
