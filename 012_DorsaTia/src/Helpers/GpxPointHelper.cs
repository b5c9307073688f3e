/*
 * Geometry helpers for GPX track and route points shown on the WPF map control: they measure gaps
 * between consecutive points, find stored points near a clicked map Location, sum path lengths,
 * rebase timestamps and build LocationRect bounds. Every distance comes from GetDistanceFrom on
 * the point types, so thresholds such as the 0.5 default and the 0.01 match limit are in whatever
 * unit that method returns. Map Location inputs are first copied into a bare GpxPoint holding only
 * latitude and longitude before any measuring. All methods are static and the class has no fields;
 * only the UpdateTimeStamps overloads write values back, Time on track points or Start and End on
 * view models.
 */
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DorsaTia.Extensions;
using DorsaTia.ViewModels;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Has no fields, so nothing is shared or cached between calls; each result depends only on the
    /// arguments passed.
    /// </summary>
    public class GpxPointHelper
    {
        /// <summary>
        /// Returns the largest gap between each point and the point GetPrevious yields for it. When
        /// the loop gathers no distances the result is null rather than zero, so callers must
        /// handle that case.
        /// </summary>
        public static double? GetMaxDistance(List<GpxPoint> points)
        {
            List<double> distances = [];

            foreach (GpxPoint current in points.SkipFirst())
            {
                GpxPoint? previous = points.GetPrevious(current);
                distances.Add(current.GetDistanceFrom(previous));
            }

            if (!distances.Any())
            {
                return null;
            }

            return distances.Max();
        }

        /// <summary>
        /// Builds one GpxRoutePointTriplet per consecutive pair: for points A, B, C it yields (A,
        /// B) and (B, C). Take stops one short so the last point is never a first element; an empty
        /// list gives Take(-1), which yields nothing, so the result is empty rather than an error.
        /// </summary>
        public static List<GpxRoutePointTriplet> GetTriplets(List<GpxRoutePoint> points)
        {
            List<GpxRoutePointTriplet> triplets = [];
            foreach (GpxRoutePoint first in points.Take(points.Count - 1))
            {
                // The pair depends on how GetNext locates first in the list.
                GpxRoutePoint? second = points.GetNext(first);
                triplets.Add(new GpxRoutePointTriplet(first, second));
            }

            return triplets;
        }

        /// <summary>
        /// Exact match: coordinates must be equal as doubles with no tolerance, and the timestamps
        /// must agree as well.
        /// </summary>
        public static bool ContainsTrackPoint(GpxTrackPoint? trackPoint, List<GpxTrackPoint>? trackPoints)
        {
            if (trackPoint is null || trackPoints == null || !trackPoints.Any())
            {
                return false;
            }

            return trackPoints.Any(p =>
            {
                if (p.Longitude == trackPoint.Longitude && p.Latitude == trackPoint.Latitude)
                {
                    DateTime? lhs = p.Time;
                    DateTime? rhs = trackPoint.Time;
                    // A point with a time never matches one without; two points that both lack a
                    // time match on coordinates alone.
                    if (lhs.HasValue != rhs.HasValue)
                    {
                        return false;
                    }

                    if (!lhs.HasValue)
                    {
                        return true;
                    }

                    return lhs.GetValueOrDefault() == rhs.GetValueOrDefault();
                }

                return false;
            });
        }

        /// <summary>
        /// True when any track point lies strictly closer than maxDistance to the map location; a
        /// point exactly at maxDistance does not count. Null or empty inputs give false.
        /// </summary>
        public static bool MatchesLocation(Location? location, List<GpxTrackPoint>? trackPoints, double maxDistance)
        {
            if (location is null || trackPoints is null || !trackPoints.Any())
            {
                return false;
            }

            // Only latitude and longitude are copied, so the probe carries nothing but coordinates
            // into GetDistanceFrom.
            GpxPoint point = new()
            {
                Latitude = location.Latitude,
                Longitude = location.Longitude
            };

            return trackPoints.Any(p => p.GetDistanceFrom(point) < maxDistance);
        }

        /// <summary>
        /// Same strict-radius test as the track-point overload, applied to plain route points.
        /// </summary>
        public static bool MatchesLocation(Location? location, List<GpxRoutePoint>? routePoints, double maxDistance)
        {
            if (location is null || routePoints is null || !routePoints.Any())
            {
                return false;
            }

            GpxPoint point = new()
            {
                Latitude = location.Latitude,
                Longitude = location.Longitude
            };

            return routePoints.Any(p => p.GetDistanceFrom(point) < maxDistance);
        }

        /// <summary>
        /// Same test again for editable route-point view models, measured with the same
        /// GetDistanceFrom call.
        /// </summary>
        public static bool MatchesLocation(Location? location, List<EditGpxRoutePointViewModel>? routePoints, double maxDistance)
        {
            if (location is null || routePoints is null || !routePoints.Any())
            {
                return false;
            }

            GpxPoint point = new()
            {
                Latitude = location.Latitude,
                Longitude = location.Longitude
            };

            return routePoints.Any(p => p.GetDistanceFrom(point) < maxDistance);
        }

        /// <summary>
        /// Returns the nearest track point lying strictly inside maxDistance of point, or null when
        /// none does. Filtering before taking the minimum means a far point is never returned, even
        /// when it is the only candidate.
        /// </summary>
        public static GpxTrackPoint? TryGetFirstMatchingTrackPoint(GpxTrackPoint point, List<GpxTrackPoint>? trackPoints, double maxDistance = 0.5)
        {
            if (point is null || trackPoints is null || !trackPoints.Any())
            {
                return null;
            }

            var matchingTrackPoints = trackPoints.Where(p => p.GetDistanceFrom(point) < maxDistance).ToList();
            if (matchingTrackPoints is not null && matchingTrackPoints.Any())
            {
                // The minimum is found first and then matched exactly, so among ties the earliest
                // point in list order wins: two points both at 0.2 return the one with the lower
                // index.
                double min = matchingTrackPoints.Select(p => p.GetDistanceFrom(point)).Min();
                return matchingTrackPoints.First(p => p.GetDistanceFrom(point) == min);
            }
            return null;
        }

        /// <summary>
        /// Same filter-then-minimum search as the GpxTrackPoint overload, starting from a map
        /// Location copied into a bare GpxPoint.
        /// </summary>
        public static GpxTrackPoint? TryGetFirstMatchingTrackPoint(Location? location, List<GpxTrackPoint>? trackPoints, double maxDistance = 0.5)
        {
            if (location is null || trackPoints is null || !trackPoints.Any())
            {
                return null;
            }

            GpxPoint point = new()
            {
                Latitude = location.Latitude,
                Longitude = location.Longitude
            };

            var matchingTrackPoints = trackPoints.Where(p => p.GetDistanceFrom(point) < maxDistance).ToList();
            if (matchingTrackPoints is not null && matchingTrackPoints.Any())
            {
                double min = matchingTrackPoints.Select(p => p.GetDistanceFrom(point)).Min();
                return matchingTrackPoints.First(p => p.GetDistanceFrom(point) == min);
            }
            return null;
        }

        /// <summary>
        /// Picks the closest editable route point to a clicked location within maxDistance, or
        /// null, using the same filter-then-minimum steps as the track-point search.
        /// </summary>
        public static EditGpxRoutePointViewModel? TryGetFirstMatchingRoutePoint(Location? location, List<EditGpxRoutePointViewModel>? routePoints, double maxDistance = 0.5)
        {
            if (location is null || routePoints is null || !routePoints.Any())
            {
                return null;
            }

            GpxPoint point = new()
            {
                Latitude = location.Latitude,
                Longitude = location.Longitude
            };

            var matchingRoutePoints = routePoints.Where(p => p.GetDistanceFrom(point) < maxDistance).ToList();
            if (matchingRoutePoints is not null && matchingRoutePoints.Any())
            {
                double min = matchingRoutePoints.Select(p => p.GetDistanceFrom(point)).Min();
                return matchingRoutePoints.First(p => p.GetDistanceFrom(point) == min);
            }
            return null;
        }

        /// <summary>
        /// Same nearest-within-radius search over plain GpxRoutePoint objects.
        /// </summary>
        public static GpxRoutePoint? TryGetFirstMatchingRoutePoint(Location? location, List<GpxRoutePoint>? routePoints, double maxDistance = 0.5)
        {
            if (location is null || routePoints is null || !routePoints.Any())
            {
                return null;
            }

            GpxPoint point = new()
            {
                Latitude = location.Latitude,
                Longitude = location.Longitude
            };

            var matchingRoutePoints = routePoints.Where(p => p.GetDistanceFrom(point) < maxDistance).ToList();
            if (matchingRoutePoints is not null && matchingRoutePoints.Any())
            {
                double min = matchingRoutePoints.Select(p => p.GetDistanceFrom(point)).Min();
                return matchingRoutePoints.First(p => p.GetDistanceFrom(point) == min);
            }
            return null;
        }

        /// <summary>
        /// Returns the nearest point whose distance is at least the given distance: points are
        /// sorted by ascending distance and the first one meeting the threshold is taken. Example:
        /// distances 0.1, 0.4 and 0.9 with distance 0.3 return the 0.4 point; null when every point
        /// is closer than the threshold.
        /// </summary>
        public static GpxRoutePoint? TryGetRoutePointInMaxDistance(GpxRoutePoint point, List<GpxRoutePoint?>? points, double distance)
        {
            if (point is null || points is null || points.Count() == 0)
            {
                return null;
            }

            GpxRoutePoint? matchingPoint = points.OrderBy(p => p.GetDistanceFrom(point)).ToList().FirstOrDefault(p => p.GetDistanceFrom(point) >= distance);
            if (matchingPoint is not null)
            {
                return matchingPoint;
            }

            return null;
        }


        /// <summary>
        /// Closest point with no distance limit. Ties go to the first in list order, because
        /// FirstOrDefault rescans for the exact minimum value.
        /// </summary>
        public static GpxRoutePoint? TryGetNearestRoutePoint(GpxRoutePoint point, List<GpxRoutePoint?>? points)
        {
            if (point is null || points is null || points.Count() == 0)
            {
                return null;
            }

            double min = points.Min(p => p.GetDistanceFrom(point));
            return points.FirstOrDefault(p => p.GetDistanceFrom(point) == min);
        }


        /// <summary>
        /// Nearest track point with no radius, returned typed as GpxPoint; same two-pass
        /// minimum-then-first scan.
        /// </summary>
        public static GpxPoint? TryGetNearestTrackPoint(GpxPoint point, List<GpxTrackPoint?>? points)
        {
            if (point is null || points is null || points.Count() == 0)
            {
                return null;
            }

            double min = points.Min(p => p.GetDistanceFrom(point));
            return points.FirstOrDefault(p => p.GetDistanceFrom(point) == min);
        }

        /// <summary>
        /// Same unbounded nearest search over plain GpxPoint lists.
        /// </summary>
        public static GpxPoint? TryGetNearestRoutePoint(GpxPoint point, List<GpxPoint?>? points)
        {
            if (point is null || points is null || points.Count() == 0)
            {
                return null;
            }

            double min = points.Min(p => p.GetDistanceFrom(point));
            return points.FirstOrDefault(p => p.GetDistanceFrom(point) == min);
        }

        /// <summary>
        /// Nearest editable track point to a clicked location within maxDistance, or null, using
        /// the same filter-then-minimum steps as the other TryGetFirstMatching overloads.
        /// </summary>
        public static EditGpxTrackPointViewModel? TryGetFirstMatchingTrackPoint(Location? location, List<EditGpxTrackPointViewModel>? trackPoints, double maxDistance = 0.5)
        {
            if (location is null || trackPoints is null || !trackPoints.Any())
            {
                return null;
            }

            GpxPoint point = new()
            {
                Latitude = location.Latitude,
                Longitude = location.Longitude
            };

            var matchingTrackPoints = trackPoints.Where(p => p.GetDistanceFrom(point) < maxDistance).ToList();
            if (matchingTrackPoints is not null && matchingTrackPoints.Any())
            {
                double min = matchingTrackPoints.Select(p => p.GetDistanceFrom(point)).Min();
                return matchingTrackPoints.First(p => p.GetDistanceFrom(point) == min);
            }
            return null;
        }


        /// <summary>
        /// Copies the collection to a list and delegates, so both track-point forms sum the same
        /// way; fewer than two points form no segment and give 0.
        /// </summary>
        public static double GetTotalDistance(GpxPointCollection<GpxTrackPoint>? trackPoints)
        {
            if (trackPoints is null || trackPoints.Count < 2)
            {
                return 0;
            }

            return GetTotalDistance(trackPoints.ToList());
        }

        /// <summary>
        /// Sums each consecutive segment in the order given, without sorting. Example: A to B is
        /// 1.0 and B to C is 2.5, so the total is 3.5.
        /// </summary>
        public static double GetTotalDistance(List<GpxTrackPoint>? trackPoints)
        {
            if (trackPoints is null || trackPoints.Count < 2)
            {
                return 0;
            }

            double total = 0;
            GpxTrackPoint previous = trackPoints.First();
            foreach (var current in trackPoints.Skip(1))
            {
                total += current.GetDistanceFrom(previous);
                // previous must advance after each addition, or every segment would be measured
                // from the first point.
                previous = current;
            }

            return total;
        }

        /// <summary>
        /// Same consecutive-segment sum for route points.
        /// </summary>
        public static double GetTotalDistance(List<GpxRoutePoint>? routePoints)
        {
            if (routePoints is null || routePoints.Count < 2)
            {
                return 0;
            }

            double total = 0;
            GpxRoutePoint previous = routePoints.First();
            foreach (var current in routePoints.Skip(1))
            {
                total += current.GetDistanceFrom(previous);
                previous = current;
            }

            return total;
        }

        /// <summary>
        /// Uses the stored DistanceFromStart values of the first and last route points instead of
        /// measuring the path; 0 for null input or fewer than two points.
        /// </summary>
        public static double GetDistanceFromStartDelta(List<GpxRoutePoint>? routePoints)
        {
            if (routePoints is null || routePoints.Count < 2)
            {
                return 0;
            }

            return GetDistanceFromStartDelta(routePoints.First(), routePoints.Last());
        }

        /// <summary>
        /// Absolute difference, so argument order does not matter: values 12.0 and 4.5 give 7.5
        /// either way. A null point or a missing DistanceFromStart gives 0, which a caller cannot
        /// tell apart from two points at the same position.
        /// </summary>
        public static double GetDistanceFromStartDelta(GpxRoutePoint? pointA, GpxRoutePoint? pointB)
        {
            if (pointA is null || pointB is null || (!pointA.DistanceFromStart.HasValue || !pointB.DistanceFromStart.HasValue))
            {
                return 0;
            }

            return Math.Abs(pointB.DistanceFromStart.Value - pointA.DistanceFromStart.Value);
        }

        /// <summary>
        /// Path length from the first point up to and including the segment that ends at
        /// currentPoint. Example: A, B, C with segments 1.0 and 2.5 and currentPoint B returns 1.0.
        /// </summary>
        public static double GetTotalDistance(GpxPointCollection<GpxRoutePoint>? routePoints, GpxRoutePoint currentPoint)
        {
            if (routePoints is null || routePoints.Count < 2)
            {
                return 0;
            }

            double total = 0;
            GpxRoutePoint previous = routePoints.First();
            foreach (var current in routePoints.Skip(1))
            {
                total += current.GetDistanceFrom(previous);
                previous = current;
                // Matching is by reference, so an equal-valued copy does not stop the sum. If
                // currentPoint is the first point (skipped by Skip(1)), null, or absent, the loop
                // runs to the end and the full length is returned.
                if (ReferenceEquals(current, currentPoint))
                {
                    return total;
                }
            }

            return total;
        }

        /// <summary>
        /// Same partial length as the route-collection overload, over a list of track points.
        /// </summary>
        public static double GetTotalDistance(List<GpxTrackPoint>? trackPoints, GpxTrackPoint? currentPoint)
        {
            if (trackPoints is null || trackPoints.Count < 2)
            {
                return 0;
            }

            double total = 0;
            GpxTrackPoint previous = trackPoints.First();
            foreach (var current in trackPoints.Skip(1))
            {
                total += current.GetDistanceFrom(previous);
                previous = current;
                if (ReferenceEquals(current, currentPoint))
                {
                    return total;
                }
            }

            return total;
        }

        /// <summary>
        /// Same partial length over a list of route points.
        /// </summary>
        public static double GetTotalDistance(List<GpxRoutePoint>? routePoints, GpxRoutePoint? currentPoint)
        {
            if (routePoints is null || routePoints.Count < 2)
            {
                return 0;
            }

            double total = 0;
            GpxRoutePoint previous = routePoints.First();
            foreach (var current in routePoints.Skip(1))
            {
                total += current.GetDistanceFrom(previous);
                previous = current;
                if (ReferenceEquals(current, currentPoint))
                {
                    return total;
                }
            }

            return total;
        }

        /// <summary>
        /// Compares coordinates after rounding both to precision decimal places. Example: precision
        /// 3 turns 47.12345 and 47.1234 into 47.123, so they match. Math.Round rounds halves to
        /// even by default and throws ArgumentOutOfRangeException for precision outside 0 to 15.
        /// </summary>
        public static bool DoTrackPointLocationsMatch(GpxTrackPoint a, GpxTrackPoint b, int precision)
        {
            var aLocation = a.GetLocation();
            var bLocation = b.GetLocation();
            bool latitudeMatches = Math.Round(aLocation.Latitude, precision) == Math.Round(bLocation.Latitude, precision);
            bool longitudeMatches = Math.Round(aLocation.Longitude, precision) == Math.Round(bLocation.Longitude, precision);

            if (!latitudeMatches)
            {
                return false;
            }

            return longitudeMatches;
        }

        /// <summary>
        /// Shifts the track so its first timed point starts at startTime while keeping each gap
        /// between consecutive timed points. Points without a time are left untouched and skipped
        /// when measuring gaps. Any exception is written to Trace and swallowed, so a failure part
        /// way can leave some points already rewritten.
        /// </summary>
        public static void UpdateTimeStamps(GpxTrack track, DateTime? startTime)
        {
            try
            {
                if (track is null || startTime is null || !startTime.HasValue)
                {
                    return;
                }

                var currentTime = startTime.Value;
                // Segments are flattened into one sequence, so the gap between the last point of
                // one segment and the first of the next is kept too.
                var points = track.Segments.SelectMany(s => s.TrackPoints).ToList();
                var timeBoundPoints = points.Where(p => p.Time.HasValue && p.Time.HasValue).ToList();
                var trackPointsLength = timeBoundPoints.Count;
                for (var i = 0; i < trackPointsLength - 1; i++)
                {
                    var current = timeBoundPoints[i];
                    var next = timeBoundPoints[i + 1];
                    if (next is not null)
                    {
                        // The gap is read before current.Time is overwritten, and the next point
                        // has not been rewritten yet, so each delta compares two original times.
                        // Example: 10:00, 10:05, 10:07 with startTime 12:00 become 12:00, 12:05,
                        // 12:07.
                        var delta = current.Time.Value - next.Time.Value;
                        // Abs makes each gap non-negative, so the rewritten times never decrease
                        // even where the original times ran backwards.
                        var duration = Math.Abs(delta.TotalMilliseconds);
                        current.Time = currentTime;
                        currentTime = currentTime.AddMilliseconds(duration);
                    }
                }

                // The loop stops one short, so the last point receives the running time here; a
                // track with a single timed point is not changed.
                if (trackPointsLength > 1)
                {
                    timeBoundPoints[trackPointsLength - 1].Time = currentTime;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GpxPointHelper.UpdateTimeStamps failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Gathers the points of every calculated route into one list for
        /// TimeCalculationsHelper.ReverseTimeStamps, then copies the first and last route point
        /// times into Start and End. Nothing happens when routePoints or startTime is null.
        /// </summary>
        public static void UpdateTimeStamps(List<EditGpxRoutePointViewModel> routePoints, DateTime? startTime)
        {
            if (routePoints is null || startTime is not { } time)
            {
                return;
            }

            // Points from all routes go into one list in view-model order, so the helper sees them
            // as a single sequence.
            TimeCalculationsHelper.ReverseTimeStamps(
                routePoints.Where(p => p.HasCalculatedRoute).SelectMany(p => p.CurrentCalculatedRoute!.RoutePoints).ToList().Cast<GpxPoint>().ToList()
                );

            // First and Last throw InvalidOperationException if a calculated route has no points.
            foreach (EditGpxRoutePointViewModel p in routePoints.Where(p => p.CurrentCalculatedRoute != null))
            {
                p.Start = p.CurrentCalculatedRoute!.RoutePoints.First().Time;
                p.End = p.CurrentCalculatedRoute!.RoutePoints.Last().Time;
            }
        }

        /// <summary>
        /// Only latitude and longitude are set on the returned point; time and other properties of
        /// left and right are not carried over.
        /// </summary>
        public static GpxPoint GetMidPoint(GpxPoint left, GpxPoint right)
        {
            var location = LocationHelper.GetMidPoint(left.GetLocation(), right.GetLocation());
            return new()
            {
                Latitude = location.Latitude,
                Longitude = location.Longitude,
            };
        }
        /// <summary>
        /// Two nulls match and a single null never does; otherwise points match when
        /// GetDistanceFrom gives 0.01 or less, the bound being inclusive.
        /// </summary>
        public static bool IsMatch(GpxPoint? a, GpxPoint? b)
        {
            if (a is null && b is null)
            {
                return true;
            }

            if (a is not null && b is null)
            {
                return false;
            }

            if (a is null && b is not null)
            {
                return false;
            }

            // Copying into fresh GpxPoint objects means the distance is taken between bare
            // coordinates, whatever subtype a and b are.
            GpxPoint pa = new()
            {
                Latitude = a.Latitude,
                Longitude = a.Longitude,
            };

            GpxPoint pb = new()
            {
                Latitude = b.Latitude,
                Longitude = b.Longitude,
            };

            return 0.01 >= pa.GetDistanceFrom(pb);
        }

        /// <summary>
        /// Smallest positive gap between each point and the one GetPrevious yields; zero gaps from
        /// repeated positions are ignored. Returns double.MaxValue, not null, when no positive gap
        /// is found.
        /// </summary>
        public static double GetMinimumDistance(List<GpxPoint> points)
        {
            double result = double.MaxValue;
            foreach (var current in points.SkipFirst())
            {
                var previous = points.GetPrevious(current);
                double distance = current.GetDistanceFrom(previous);
                if (distance > 0 && result > distance)
                {
                    result = distance;
                }
            }

            return result;
        }

        /// <summary>
        /// Orders points by distance from the first element, which itself lands first at distance
        /// 0. Points are keyed by that distance, so a later point at exactly the same distance as
        /// an earlier one is dropped and the result can be shorter than the input. An empty
        /// sequence throws from First.
        /// </summary>
        public static List<GpxRoutePoint> SortByDistance(IEnumerable<GpxRoutePoint> points)
        {
            Dictionary<double, GpxRoutePoint> distances = new();
            var first = points.First();
            foreach (GpxRoutePoint point in points)
            {
                var distance = point.GetDistanceFrom(first);
                // Checking first avoids the ArgumentException that Dictionary.Add throws on a
                // duplicate key.
                if (!distances.ContainsKey(distance))
                {
                    distances.Add(point.GetDistanceFrom(first), point);
                }
            }

            return distances.OrderBy(i => i.Key).Select(i => i.Value).ToList();
        }

        /// <summary>
        /// Same distance-keyed ordering for track points, with the same dropping of equal
        /// distances.
        /// </summary>
        public static List<GpxTrackPoint> SortByDistance(IEnumerable<GpxTrackPoint> points)
        {
            Dictionary<double, GpxTrackPoint> distances = new();
            GpxTrackPoint first = points.First();
            foreach (GpxTrackPoint point in points)
            {
                var distance = point.GetDistanceFrom(first);
                if (!distances.ContainsKey(distance))
                {
                    distances.Add(point.GetDistanceFrom(first), point);
                }
            }

            return distances.OrderBy(i => i.Key).Select(i => i.Value).ToList();
        }

        /// <summary>
        /// Tuple order is minLat, minLon, maxLat, maxLon, i.e. south-west corner then north-east
        /// corner; an empty list throws from Min.
        /// </summary>
        public static (double minLat, double minLon, double maxLat, double maxLon) GetBoundingBox(List<GpxPoint> points)
        {
            double minLatitude = points.Min(p => p.Latitude);
            double maxLatitude = points.Max(p => p.Latitude);
            double minLongitude = points.Min(p => p.Longitude);
            double maxLongitude = points.Max(p => p.Longitude);

            return (minLatitude, minLongitude, maxLatitude, maxLongitude);
        }

        /// <summary>
        /// Bounds of all points; LocationRect takes north, west, south, east, so maxLat goes first.
        /// An empty list throws from Min.
        /// </summary>
        public static LocationRect GetLocationRect(List<GpxPoint> points)
        {
            double minLat = points.Min(p => p.Latitude);
            double maxLat = points.Max(p => p.Latitude);
            double minLon = points.Min(p => p.Longitude);
            double maxLon = points.Max(p => p.Longitude);

            return new LocationRect(maxLat, minLon, minLat, maxLon);
        }

        /// <summary>
        /// minLat holds the larger latitude and maxLat the smaller, so the constructor receives
        /// north, west, south, east in the same order as the list overload.
        /// </summary>
        public static LocationRect GetLocationRect(GpxPoint a, GpxPoint b)
        {
            double minLat = Math.Max(a.Latitude, b.Latitude);
            double maxLat = Math.Min(a.Latitude, b.Latitude);

            double minLon = Math.Min(a.Longitude, b.Longitude);
            double maxLon = Math.Max(a.Longitude, b.Longitude);

            return new LocationRect(minLat, minLon, maxLat, maxLon);
        }

        /// <summary>
        /// Box around two points grown by marginMeters on each side, converting metres to degrees
        /// at about 111320 metres per degree of latitude. Example: 1113.2 m gives 0.01 degrees of
        /// latitude and, at an average latitude of 60 degrees where the cosine is 0.5, 0.02 degrees
        /// of longitude.
        /// </summary>
        public static LocationRect GetExpandedLocationRect(GpxPoint a, GpxPoint b, double marginMeters)
        {
            double minLat = Math.Min(a.Latitude, b.Latitude);
            double maxLat = Math.Max(a.Latitude, b.Latitude);

            double minLon = Math.Min(a.Longitude, b.Longitude);
            double maxLon = Math.Max(a.Longitude, b.Longitude);

            double latDegreeMargin = marginMeters / 111320.0;

            // Longitude margin varies with latitude
            double avgLat = (minLat + maxLat) / 2.0;
            // Near the poles the cosine approaches zero, so the longitude margin grows very large.
            double lonDegreeMargin = marginMeters / (111320.0 * Math.Cos(avgLat * Math.PI / 180.0));

            // Expand the Location Rect by the margin
            double expandedMinLat = minLat - latDegreeMargin;
            double expandedMaxLat = maxLat + latDegreeMargin;
            double expandedMinLon = minLon - lonDegreeMargin;
            double expandedMaxLon = maxLon + lonDegreeMargin;

            // Arguments follow LocationRect's north, west, south, east order.
            return new LocationRect(expandedMaxLat, expandedMinLon, expandedMinLat, expandedMaxLon);
        }

        /// <summary>
        /// Box of marginMeters around a single centre, using the centre's own latitude for the
        /// longitude scale; same metre-to-degree conversion as the two-point overload.
        /// </summary>
        public static LocationRect GetExpandedLocationRect(GpxPoint center, double marginMeters)
        {
            double latDegreeMargin = marginMeters / 111320.0;

            // Longitude margin varies with latitude
            double lonDegreeMargin = marginMeters / (111320.0 * Math.Cos(center.Latitude * Math.PI / 180.0));

            var minLat = center.Latitude - latDegreeMargin;
            var maxLat = center.Latitude + latDegreeMargin;
            var minLon = center.Longitude - lonDegreeMargin;
            var maxLon = center.Longitude + lonDegreeMargin;

            return new LocationRect(maxLat, minLon, minLat, maxLon);
        }
    }
}
