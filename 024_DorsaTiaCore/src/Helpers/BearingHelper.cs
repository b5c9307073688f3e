using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorsaTia.Core.Helpers
{
    /// <summary>
    /// Bearing math in degrees, measured clockwise from north in the range 0 to 360.
    /// </summary>
    public static class BearingHelper
    {
        /// <summary>
        /// Calculates the bearing between two defined points.
        /// </summary>
        /// <param name="a">The first bearing point.</param>
        /// <param name="b">The second bearing point.</param>
        /// <returns>The bearing between the given points.</returns>
        public static double DegreeBearing(GeoLocation a, GeoLocation b)
        {
            return DegreeBearing(a.Latitude, a.Longitude, b.Latitude, b.Longitude);
        }

        /// <summary>
        /// Calculates the bearing between two defined points
        /// </summary>
        /// <param name="lat1">The first point latitude.</param>
        /// <param name="lon1">The first point longitude.</param>
        /// <param name="lat2">The second point latitude.</param>
        /// <param name="lon2">The second point longitude.</param>
        /// <returns>The bearing between the given points.</returns>
        public static double DegreeBearing(double lat1, double lon1, double lat2, double lon2)
        {
            // dPhi is the difference in Mercator-projected latitude, so the result is a rhumb-line
            // (constant heading) bearing rather than a great-circle one.
            var dLon = ToRad(lon2 - lon1);
            var dPhi = Math.Log(Math.Tan((ToRad(lat2) / 2.0) + (Math.PI / 4.0)) / Math.Tan((ToRad(lat1) / 2.0) + (Math.PI / 4.0)));
            // Takes the shorter way across the antimeridian: a longitude step of 350 degrees
            // becomes -10 degrees.
            if (Math.Abs(dLon) > Math.PI)
            {
                dLon = dLon > 0 ? -(2.0 * Math.PI - dLon) : (2.0 * Math.PI + dLon);
            }
            // Rounded to two decimals, e.g. 45.678 becomes 45.68.
            return Math.Round(ToBearing(Math.Atan2(dLon, dPhi)), 2);
        }

        public static double ToRad(double degrees)
        {
            return degrees * (Math.PI / 180);
        }
        public static double ToDegrees(double radians)
        {
            return radians * 180 / Math.PI;
        }
        public static double ToBearing(double radians)
        {
            // convert radians to degrees (as bearing: 0...360)
            return (ToDegrees(radians) + 360) % 360;
        }

        private static double CircularMean(IEnumerable<double> bearings)
        {
            double sinSum = 0, cosSum = 0;
            foreach (var b in bearings)
            {
                sinSum += Math.Sin(ToRad(b));
                cosSum += Math.Cos(ToRad(b));
            }
            return ToBearing(Math.Atan2(sinSum, cosSum));
        }

        /// <summary>
        /// Smallest angle between two bearings, 0 to 180: bearings 350 and 10 give 20.
        /// </summary>
        public static double GetBearingDiff(double beraingA, double bearingB)
        {
            return 180.0 - Math.Abs(180.0 - Math.Abs(beraingA - bearingB) % 360.0);
        }

        /// <summary>
        /// Averages a window of bearings starting at the point; near the end the last window is
        /// used instead. This is a circular mean, so bearings around north (350 and 10) average
        /// to 0.
        /// </summary>
        public static double GetAverageBearing(GpxTrackPoint trackPoint, List<GpxTrackPoint> gpxTrackPoints, int numberOfAverageElements = 10)
        {
            double averageBearing = 0;
            if (trackPoint == null ||
                !trackPoint.Bearing.HasValue ||
                gpxTrackPoints == null ||
                !gpxTrackPoints.Any())
            {
                return averageBearing;
            }

            var pointsWithBearings = gpxTrackPoints.Where(p => p.Bearing.HasValue).ToList();

            int totalCount = pointsWithBearings.Count;
            // Fewer bearing-carrying points than the window size: the point's own bearing is
            // returned unaveraged.
            if (totalCount < numberOfAverageElements)
            {
                return trackPoint.Bearing.Value;
            }

            // If the point is not in the list, IndexOf gives -1, which still passes the test below
            // and Skip(-1) starts at the first element.
            int indexOfPoint = pointsWithBearings.IndexOf(trackPoint);
            if (indexOfPoint < (totalCount - numberOfAverageElements))
            {
                averageBearing = CircularMean(pointsWithBearings.Skip(indexOfPoint).Take(numberOfAverageElements).Select(p => (double)p.Bearing.Value));
            }
            else
            {
                averageBearing = CircularMean(pointsWithBearings.TakeLast(numberOfAverageElements).Select(p => (double)p.Bearing.Value));
            }

            return averageBearing;
        }

        /// <summary>
        /// Same windowed averaging as the track-point overload, applied to route points.
        /// </summary>
        public static double GetAverageBearing(GpxRoutePoint routePoint, List<GpxRoutePoint> gpxRoutePoints, int numberOfAverageElements = 10)
        {
            double averageBearing = 0;
            if (routePoint == null ||
                !routePoint.Bearing.HasValue ||
                gpxRoutePoints == null ||
                !gpxRoutePoints.Any())
            {
                return averageBearing;
            }

            var pointsWithBearings = gpxRoutePoints.Where(p => p.Bearing.HasValue).ToList();

            int totalCount = pointsWithBearings.Count;
            if (totalCount < numberOfAverageElements)
            {
                return routePoint.Bearing.Value;
            }

            int indexOfPoint = pointsWithBearings.IndexOf(routePoint);
            if (indexOfPoint < (totalCount - numberOfAverageElements))
            {
                averageBearing = CircularMean(pointsWithBearings.Skip(indexOfPoint).Take(numberOfAverageElements).Select(p => (double)p.Bearing.Value));
            }
            else
            {
                averageBearing = CircularMean(pointsWithBearings.TakeLast(numberOfAverageElements).Select(p => (double)p.Bearing.Value));
            }

            return averageBearing;
        }
    }

}
