/*
 * Conversion and geometry helpers for single GPX points: the bearing between two points, mapping
 * to and from the map control's Location type, and field-by-field copies into a new GpxTrackPoint
 * or GpxRoutePoint. The copies carry over coordinates, timing, distances, the POI link and the
 * route flags into a new object of the target type. Clone gives a fuller copy of a GpxRoutePoint.
 */
using System;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Helpers;

namespace DorsaTia.Extensions
{
    public static class GpxPointExtensions
    {
        public static double GetBearing(this GpxPoint A, GpxPoint B)
        {
            var bearing = BearingHelper.DegreeBearing(A.Latitude, A.Longitude, B.Latitude, B.Longitude);
            // Rounded to two decimals, e.g. 87.456 becomes 87.46;
            // GpxRoutePointExtensions.GetBearing returns its value unrounded.
            return Math.Round(bearing, 2);
        }

        /// <summary>
        /// Builds the same Location as the GpxPoint overload, from latitude and longitude only;
        /// elevation is not carried.
        /// </summary>
        public static Location GetLocation(this GpxTrackPoint gpxTrackPoint)
        {
            return new Location
            {
                Latitude = gpxTrackPoint.Latitude,
                Longitude = gpxTrackPoint.Longitude
            };
        }

        public static Location GetLocation(this GpxPoint gpxPoint)
        {
            return new Location
            {
                Latitude = gpxPoint.Latitude,
                Longitude = gpxPoint.Longitude
            };
        }

        /// <summary>
        /// A coordinate of exactly 0 on either axis counts as no location, so points on the equator
        /// or the prime meridian report false.
        /// </summary>
        public static bool HasLocation(this GpxPoint gpxPoint)
        {
            return gpxPoint.Latitude != 0 && gpxPoint.Longitude != 0;
        }

        /// <summary>
        /// Writes into the existing point in place and dereferences other, so other must not be
        /// null; only latitude and longitude change.
        /// </summary>
        public static void SetLocation(this GpxPoint gpxPoint, Location other)
        {
            gpxPoint.Latitude = other.Latitude;
            gpxPoint.Longitude = other.Longitude;
        }

        /// <summary>
        /// Copies coordinates, timing, distances, PoiGuid and the three route flags; any other
        /// member of the new point keeps the value its constructor gives.
        /// </summary>
        public static GpxTrackPoint ToGpxTrackPoint(this GpxPoint gpxPoint)
        {
            return new GpxTrackPoint
            {
                Latitude = gpxPoint.Latitude,
                Longitude = gpxPoint.Longitude,
                Elevation = gpxPoint.Elevation,
                Source = gpxPoint.Source,
                Time = gpxPoint.Time,
                Speed = gpxPoint.Speed,
                PauseInMinutes = gpxPoint.PauseInMinutes,
                Bearing = gpxPoint.Bearing,
                DistanceFromPrevious = gpxPoint.DistanceFromPrevious,
                DistanceFromStart = gpxPoint.DistanceFromStart,
                PoiGuid = gpxPoint.PoiGuid,
                IsAllanexRoutePoint = gpxPoint.IsAllanexRoutePoint,
                IsShapingPoint = gpxPoint.IsShapingPoint,
                IsRefinedRoutePoint = gpxPoint.IsRefinedRoutePoint
            };
        }

        /// <summary>
        /// Uses the same field set as ToGpxTrackPoint, into a new GpxRoutePoint; IsViaPoint and
        /// ItineraryItems are not set, so they keep the new object's values.
        /// </summary>
        public static GpxRoutePoint ToGpxRoutePoint(this GpxPoint gpxPoint)
        {
            return new GpxRoutePoint
            {
                Latitude = gpxPoint.Latitude,
                Longitude = gpxPoint.Longitude,
                Elevation = gpxPoint.Elevation,
                Source = gpxPoint.Source,
                Time = gpxPoint.Time,
                Speed = gpxPoint.Speed,
                PauseInMinutes = gpxPoint.PauseInMinutes,
                Bearing = gpxPoint.Bearing,
                DistanceFromPrevious = gpxPoint.DistanceFromPrevious,
                DistanceFromStart = gpxPoint.DistanceFromStart,
                PoiGuid = gpxPoint.PoiGuid,
                IsAllanexRoutePoint = gpxPoint.IsAllanexRoutePoint,
                IsShapingPoint = gpxPoint.IsShapingPoint,
                IsRefinedRoutePoint = gpxPoint.IsRefinedRoutePoint
            };
        }

        /// <summary>
        /// Copies more than ToGpxRoutePoint does, including Name, Description, Comment, Type,
        /// IsViaPoint and ItineraryItems. ItineraryItems is assigned as is, so clone and source
        /// refer to the same object when it is a reference type.
        /// </summary>
        public static GpxRoutePoint Clone(this GpxRoutePoint routePoint)
        {
            var p = new GpxRoutePoint
            {
                Latitude = routePoint.Latitude,
                Longitude = routePoint.Longitude,
                Elevation = routePoint.Elevation,
                Name = routePoint.Name,
                Description = routePoint.Description,
                Comment = routePoint.Comment,
                Type = routePoint.Type,
                Source = routePoint.Source,
                Time = routePoint.Time,
                Speed = routePoint.Speed,
                Bearing = routePoint.Bearing,
                DistanceFromPrevious = routePoint.DistanceFromPrevious,
                DistanceFromStart = routePoint.DistanceFromStart,
                PoiGuid = routePoint.PoiGuid,
                IsAllanexRoutePoint = routePoint.IsAllanexRoutePoint,
                PauseInMinutes = routePoint.PauseInMinutes,
                IsViaPoint = routePoint.IsViaPoint,
                IsShapingPoint = routePoint.IsShapingPoint,
                IsRefinedRoutePoint = routePoint.IsRefinedRoutePoint,
                ItineraryItems = routePoint.ItineraryItems
            };

            return p;
        }
    }
}
