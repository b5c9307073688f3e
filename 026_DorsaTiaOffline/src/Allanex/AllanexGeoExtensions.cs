/*
 * Computes great-circle distances between coordinates with the haversine formula on a sphere of
 * fixed radius, and sums those distances along a polyline; it also declares a plain pair of corner
 * points for bounds.
 */
using System;
using System.Collections.Generic;
using DorsaTia.Core.Models;

namespace DorsaTia.Offline.Allanex;

/// <summary>Minimal bounds - south-west and north-east corners, lat/lng.</summary>
public sealed class AllanexBounds
{
    public AllanexBounds(GeoLocation southWest, GeoLocation northEast)
    {
        SouthWest = southWest;
        NorthEast = northEast;
    }

    public GeoLocation SouthWest { get; }
    public GeoLocation NorthEast { get; }
}

/// <summary>
/// Distance helpers on <see cref="GeoLocation"/>.
/// </summary>
public static class AllanexGeoExtensions
{
    public const double EarthRadiusMeters = 6_371_000.0;

    /// <summary>Great-circle distance in meters.</summary>
    public static double DistanceTo(this GeoLocation from, GeoLocation to)
    {
        double lat1 = from.Latitude * Math.PI / 180.0;
        double lat2 = to.Latitude * Math.PI / 180.0;
        double dLat = (to.Latitude - from.Latitude) * Math.PI / 180.0;
        double dLon = (to.Longitude - from.Longitude) * Math.PI / 180.0;

        // a is the haversine of the central angle: the latitude difference plus the longitude
        // difference weighted by the cosines of both latitudes.
        double a = Math.Sin(dLat / 2.0) * Math.Sin(dLat / 2.0)
                 + Math.Cos(lat1) * Math.Cos(lat2)
                 * Math.Sin(dLon / 2.0) * Math.Sin(dLon / 2.0);
        // Taking atan2 of the roots of a and 1 − a gives half the central angle. For example, one
        // degree along a meridian gives a = sin²(0.5°), an angle of π/180 and about 111,195 m.
        return 2.0 * EarthRadiusMeters * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1.0 - a));
    }

    /// <summary>Arc-length of a polyline in meters.</summary>
    public static double PolylineMeters(this IReadOnlyList<GeoLocation> points)
    {
        // Null, empty or single-point input has no segment to measure, so it yields zero instead
        // of throwing.
        if (points == null || points.Count < 2)
        {
            return 0.0;
        }

        double total = 0.0;
        for (int i = 1; i < points.Count; i++)
        {
            total += points[i - 1].DistanceTo(points[i]);
        }

        return total;
    }

}
