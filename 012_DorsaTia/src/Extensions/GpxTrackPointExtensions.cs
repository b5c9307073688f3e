/*
 * Extension methods that copy a GPX track point into a route point field by field, and that turn a
 * 0–360 compass bearing into a signed heading.
 */
using DorsaTia.Core.Gpx;

namespace DorsaTia.Extensions
{
    public static class GpxTrackPointExtensions
    {
        public static GpxRoutePoint ToGpxRoutePoint(this GpxTrackPoint gpxTrackPoint)
        {
            return new GpxRoutePoint()
            {
                Latitude = gpxTrackPoint.Latitude,
                Longitude = gpxTrackPoint.Longitude,
                Elevation = gpxTrackPoint.Elevation,
                Name = gpxTrackPoint.Name,
                Source = gpxTrackPoint.Source,
                Time = gpxTrackPoint.Time,
                Speed = gpxTrackPoint.Speed,
                Bearing = gpxTrackPoint.Bearing,
                PauseInMinutes = gpxTrackPoint.PauseInMinutes,
                Comment = gpxTrackPoint.Comment,
                DistanceFromPrevious = gpxTrackPoint.DistanceFromPrevious,
                DistanceFromStart = gpxTrackPoint.DistanceFromStart
            };
        }

        /// <summary>
        /// Bearings from 0 to 180 are kept, and bearings above 180 up to 360 map to negative
        /// headings. For example, 90 gives 90, 270 gives -90 and 360 gives 0. A null bearing, or
        /// one outside 0–360, gives null.
        /// </summary>
        public static int? GetHeading(this GpxTrackPoint point)
        {
            if (point.Bearing != null)
            {
                if (point.Bearing >= 0 && point.Bearing <= 180)
                {
                    // The cast drops the fraction, so 45.7 becomes 45.
                    return (int)point.Bearing.Value;
                }

                if (point.Bearing > 180 && point.Bearing <= 360)
                {
                    double? b = 360 - point.Bearing;
                    // The difference is truncated before it is negated, so a bearing of 190.5
                    // gives 169.5, then 169, then -169.
                    return (int?)b * -1;
                }
            }
            return null;
        }

    }
}
