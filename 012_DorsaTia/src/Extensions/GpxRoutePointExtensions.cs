/*
 * Helpers for GpxRoutePoint: conversion to a GpxTrackPoint, reading and writing its coordinates as
 * a map Location, a bearing to another route point, and a static parser that splits a hex string
 * into three numbers.
 */
using System;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Helpers;

namespace DorsaTia.Extensions;

public static class GpxRoutePointExtensions
{
    /// <summary>
    /// IsViaPoint is copied here, but DistanceFromStart and IsRefinedRoutePoint are not, unlike
    /// GpxPointExtensions.ToGpxTrackPoint.
    /// </summary>
    public static GpxTrackPoint ToGpxTrackPoint(this GpxRoutePoint gpxRoutePoint)
    {
        return new GpxTrackPoint
        {
            Latitude = gpxRoutePoint.Latitude,
            Longitude = gpxRoutePoint.Longitude,
            Elevation = gpxRoutePoint.Elevation,
            Source = gpxRoutePoint.Source,
            Time = gpxRoutePoint.Time,
            Speed = gpxRoutePoint.Speed,
            PauseInMinutes = gpxRoutePoint.PauseInMinutes,
            Bearing = gpxRoutePoint.Bearing,
            DistanceFromPrevious = gpxRoutePoint.DistanceFromPrevious,
            IsAllanexRoutePoint = gpxRoutePoint.IsAllanexRoutePoint,
            PoiGuid = gpxRoutePoint.PoiGuid,
            IsViaPoint = gpxRoutePoint.IsViaPoint,
            IsShapingPoint = gpxRoutePoint.IsShapingPoint
        };
    }

    public static Location GetLocation(this GpxRoutePoint gpxRoutePoint)
    {
        return new Location
        {
            Latitude = gpxRoutePoint.Latitude,
            Longitude = gpxRoutePoint.Longitude
        };
    }

    public static void SetLocation(this GpxRoutePoint gpxRoutePoint, Location location)
    {
        gpxRoutePoint.Latitude = location.Latitude;
        gpxRoutePoint.Longitude = location.Longitude;
    }

    /// <summary>
    /// Returns a Location built from latitude and longitude, the same as GetLocation.
    /// </summary>
    public static Location ToHexString(this GpxRoutePoint gpxRoutePoint)
    {
        return new Location
        {
            Latitude = gpxRoutePoint.Latitude,
            Longitude = gpxRoutePoint.Longitude
        };
    }

    public static (int, int, decimal) Parse4ByteHexGeoTag(string hex)
    {
        // The first two characters, and everything from index 3 on, are read as base 16; the
        // character at index 2 is skipped. For "1A-0096": 0x1A = 26; 0x0096 = 150, and 150 / 60 =
        // 2.5 splits into 2 and 0.5 * 60 = 30, giving (26, 2, 30.0). Strings shorter than three
        // characters make Substring throw.
        var latDeg = Convert.ToInt32(hex.Substring(0, 2), 16);
        var longDeg = (decimal)Convert.ToInt64(hex.Substring(3), 16) / 60;
        var longMins = (int)longDeg;
        var longSecs = (longDeg - longMins) * 60;
        return (latDeg, longMins, longSecs);
    }

    public static double GetBearing(this GpxRoutePoint A, GpxRoutePoint B)
    {
        var latA = A.Latitude;
        var lonA = A.Longitude;

        var latB = B.Latitude;
        var lonB = B.Longitude;


        // Unlike the GpxPoint overload, the bearing is returned without rounding.
        var bearing = BearingHelper.DegreeBearing(latA, lonA, latB, lonB);

        return bearing;
    }
}
