/*
 * Turns a GPX route into track geometry. Convert copies the first point and every non-"calc" point
 * as they stand, and fills the stretch between two such points by inserting great-circle midpoints
 * into the calc points until no neighbour gap exceeds TrackPointMinimumDistance. Refinement works
 * on clones, so the caller's route points keep their distances. ConvertMinDistanceSplit keeps only
 * the calc points and cuts them into numbered tracks at non-calc points once enough distance has
 * built up since the last cut. RefineRoutePointsCore reads DistanceFromPrevious, so
 * RefineRoutePoints must run CalculateDistanceFromPreviousPoint before it.
 */
using CalleLin.Core.Gpx;
using System.Collections.Generic;
using System.Linq;

namespace CalleLin.Core.Export;

public static class RouteTrackConverter
{
    /// <summary>
    /// Refinement keeps splitting gaps until no neighbour distance exceeds this value. It is
    /// compared with GetDistanceFrom results, which ConvertMinDistanceSplit treats as kilometres.
    /// </summary>
    public const double TrackPointMinimumDistance = 0.25;

    public static GpxTrack Convert(GpxRoute route)
    {
        // A null route, a null point list or an empty list yields null rather than an empty track.
        if (route?.RoutePoints == null || route.RoutePoints.Count == 0)
        {
            return null;
        }

        GpxTrack gpxTrack = new GpxTrack();
        GpxTrackSegment gpxTrackSegment = new GpxTrackSegment();
        gpxTrack.Segments.Add(gpxTrackSegment);
        GpxPointCollection<GpxRoutePoint> routePoints = route.RoutePoints;
        int k2;
        // i jumps to k2, the index of the next non-"calc" point, so each pass handles one original
        // point and the calc points that follow it.
        for (int i = 0; i < routePoints.Count; i = k2)
        {
            GpxRoutePoint current = routePoints[i];
            // Wichtige Punkte (calc=Straße, snap=nicht routbar) 1:1 übernehmen
            k2 = i + 1;
            while (k2 < routePoints.Count && routePoints[k2].Source == "calc")
            {
                k2++;
            }

            // Original-Routenpunkt 1:1
            gpxTrackSegment.TrackPoints.Add(ToGpxTrackPoint(current));
            // When k2 has reached the end there is no closing point to refine towards, so only the
            // current point is added.
            if (k2 < routePoints.Count)
            {
                // Gap verfeinern und nur die neuen Zwischenpunkte exportieren
                var gap = new List<GpxRoutePoint>(k2 - i + 1);
                // Clones i through k2 inclusive, so refinement can overwrite DistanceFromPrevious
                // without touching the source route; for example, i=3 and k2=6 give four points.
                for (int m = i; m <= k2; m++)
                {
                    gap.Add(CloneForRefine(routePoints[m]));
                }
                // The gap holds both original points, so it always has two points to refine.
                if (gap.Count >= 2)
                {
                    // Every entry between the two ends is a cloned calc point or a new midpoint,
                    // in route order.
                    var refined = RefineRoutePoints(gap);
                    // The first and last refined points are the original points, which are added on
                    // their own, so they are skipped.
                    for (int m = 0; m < refined.Count; m++)
                        if (m != 0 && m != refined.Count - 1)
                            gpxTrackSegment.TrackPoints.Add(ToGpxTrackPoint(refined[m]));
                }
            }
        }
        gpxTrack.Name = route.Name;
        gpxTrack.HashTags = route.HashTags;
        return gpxTrack;
    }

    /// <summary>
    /// Only latitude and longitude of calc points reach the output tracks.
    /// </summary>
    public static List<GpxTrack> ConvertMinDistanceSplit(GpxRoute route, double minDistanceKm)
    {
        List<GpxTrack> tracks = new List<GpxTrack>();
        // Returns an empty list, not null, when there are no points or the minimum is not
        // positive.
        if (route?.RoutePoints == null || minDistanceKm <= 0.0)
        {
            return tracks;
        }

        List<GpxRoutePoint> calcPoints = new List<GpxRoutePoint>();
        List<int> breakIndices = new List<int>();
        foreach (GpxRoutePoint routePoint in route.RoutePoints)
        {
            if (routePoint.Source == "calc")
            {
                calcPoints.Add(routePoint);
            }
            else
            {
                // Records the index the next calc point will get. A non-calc point at the start
                // gives 0, and one after the last calc point gives calcPoints.Count.
                breakIndices.Add(calcPoints.Count);
            }
        }

        // Without at least two calc points and two breaks there is nothing to cut, so no tracks
        // are returned.
        if (calcPoints.Count < 2 || breakIndices.Count < 2)
        {
            return tracks;
        }

        // cumulativeDistances[i] is the distance along the calc points from calcPoints[0] to
        // calcPoints[i]; entry 0 stays 0.
        double[] cumulativeDistances = new double[calcPoints.Count];
        for (int i = 1; i < calcPoints.Count; i++)
        {
            cumulativeDistances[i] = cumulativeDistances[i - 1] + calcPoints[i].GetDistanceFrom(calcPoints[i - 1]);
        }

        List<int> splitIndices = new List<int> { 0 };
        double lastSplitDistance = 0.0;
        // The last break is never a cut candidate. A cut is made once the distance since the
        // previous cut reaches minDistanceKm: with 10 and break distances 0, 6 and 12, the cut
        // lands at 12, and the next cut then needs 22.
        for (int j = 0; j < breakIndices.Count - 1; j++)
        {
            // Clamps a break that lies after the last calc point to the last valid index.
            int index = System.Math.Min(breakIndices[j], calcPoints.Count - 1);
            double distance = cumulativeDistances[index];
            if (!(distance < minDistanceKm + lastSplitDistance))
            {
                splitIndices.Add(index);
                lastSplitDistance = distance;
            }
        }

        // This closing bound makes the last range run through the final calc point.
        splitIndices.Add(calcPoints.Count);
        int trackNumber = 1;
        // Ranges are half-open, so a cut point opens the next track and is not repeated at the end
        // of the previous one.
        for (int k = 0; k < splitIndices.Count - 1; k++)
        {
            int start = splitIndices[k];
            int end = splitIndices[k + 1];
            if (end <= start)
            {
                continue;
            }

            GpxTrackSegment gpxSeg = new GpxTrackSegment();
            for (int l = start; l < end; l++)
            {
                gpxSeg.TrackPoints.Add(new GpxTrackPoint
                {
                    Latitude = calcPoints[l].Latitude,
                    Longitude = calcPoints[l].Longitude
                });
            }

            // Tracks are numbered from 1 in output order, as "name #1", "name #2".
            var newSegment = new GpxTrack
            {
                Name = $"{route.Name} #{trackNumber++}"
            };
            newSegment.Segments.Add(gpxSeg);
            tracks.Add(newSegment);
        }

        return tracks;
    }

    /// <summary>
    /// Returns the list unchanged when no gap exceeds the threshold; otherwise it repeats core
    /// passes until none does. Each pass halves every long gap, so a 1.0 gap becomes two 0.5 gaps,
    /// then four of about 0.25.
    /// </summary>
    private static List<GpxRoutePoint> RefineRoutePoints(List<GpxRoutePoint> points)
    {
        CalculateDistanceFromPreviousPoint(points);
        if (!points.Any((GpxRoutePoint p) => p.DistanceFromPrevious > TrackPointMinimumDistance))
        {
            return points;
        }

        List<GpxRoutePoint> refined;
        do
        {
            refined = RefineRoutePointsCore(points);
            points = refined;
        }
        while (refined.Any((GpxRoutePoint p) => p.DistanceFromPrevious > TrackPointMinimumDistance));
        return points;
    }

    /// <summary>
    /// Iterates the pass input but inserts into a copy, looking up each item's current position
    /// there so earlier insertions don't misplace later midpoints. A gap qualifies at 0.25 or more.
    /// </summary>
    private static List<GpxRoutePoint> RefineRoutePointsCore(List<GpxRoutePoint> points)
    {
        List<GpxRoutePoint> result = new List<GpxRoutePoint>(points);
        foreach (GpxRoutePoint item in points)
        {
            if (!(item.DistanceFromPrevious < TrackPointMinimumDistance))
            {
                // The first point carries DistanceFromPrevious 0 and is never chosen, so
                // IndexOf(item) - 1 stays at 0 or above.
                GpxRoutePoint previous = points[points.IndexOf(item) - 1];
                var (latitude, longitude) = GetMidPoint(previous.Latitude, previous.Longitude, item.Latitude, item.Longitude);
                GpxRoutePoint midPoint = new GpxRoutePoint
                {
                    Latitude = latitude,
                    Longitude = longitude
                };
                midPoint.DistanceFromPrevious = midPoint.GetDistanceFrom(previous);
                if (item.Time.HasValue && previous.Time.HasValue)
                {
                    // Time becomes the halfway instant, e.g. 10:00 and 10:10 give 10:05; elevation
                    // and speed are averaged only when both ends have them.
                    midPoint.Time = previous.Time.Value.AddMilliseconds((item.Time.Value - previous.Time.Value).TotalMilliseconds / 2.0);
                }
                if (item.Elevation.HasValue && previous.Elevation.HasValue)
                {
                    midPoint.Elevation = (previous.Elevation + item.Elevation) / 2.0;
                }
                if (item.Speed.HasValue && previous.Speed.HasValue)
                {
                    midPoint.Speed = (previous.Speed + item.Speed) / 2.0;
                }
                midPoint.DistanceFromStart = (previous.DistanceFromStart + item.DistanceFromStart) / 2.0;
                // Shortening the item's distance to the span from the midpoint lets the next pass
                // see the halved gap.
                item.DistanceFromPrevious = item.GetDistanceFrom(midPoint);
                int index = result.IndexOf(item);
                result.Insert(index, midPoint);
            }
        }

        return result;
    }

    /// <summary>
    /// The first point gets 0 and each later point the distance to its predecessor in list order;
    /// null or empty lists are left alone.
    /// </summary>
    private static void CalculateDistanceFromPreviousPoint(List<GpxRoutePoint> points)
    {
        if (points == null || points.Count == 0)
        {
            return;
        }

        GpxRoutePoint previous = points[0];
        previous.DistanceFromPrevious = 0.0;
        foreach (GpxRoutePoint item in points.Skip(1))
        {
            item.DistanceFromPrevious = item.GetDistanceFrom(previous);
            previous = item;
        }
    }

    /// <summary>
    /// Great-circle midpoint on a sphere. For (0, 0) and (0, 90): bx=0, by=1, midLat=atan2(0, √2)=0
    /// and midLon=0+atan2(1, 1)=45°.
    /// </summary>
    private static (double Latitude, double Longitude) GetMidPoint(double lat1, double lon1, double lat2, double lon2)
    {
        double deltaLon = ToRadians(lon2 - lon1);
        lat1 = ToRadians(lat1);
        lat2 = ToRadians(lat2);
        lon1 = ToRadians(lon1);
        double bx = System.Math.Cos(lat2) * System.Math.Cos(deltaLon);
        double by = System.Math.Cos(lat2) * System.Math.Sin(deltaLon);
        double midLat = System.Math.Atan2(System.Math.Sin(lat1) + System.Math.Sin(lat2), System.Math.Sqrt((System.Math.Cos(lat1) + bx) * (System.Math.Cos(lat1) + bx) + by * by));
        double midLon = lon1 + System.Math.Atan2(by, System.Math.Cos(lat1) + bx);
        return (Latitude: ToDegrees(midLat), Longitude: ToDegrees(midLon));
    }

    private static double ToRadians(double angle)
    {
        return System.Math.PI / 180.0 * angle;
    }

    private static double ToDegrees(double radians)
    {
        return 180.0 / System.Math.PI * radians;
    }

    /// <summary>
    /// Copies the route point into a new track point; DistanceFromStart is not carried over.
    /// </summary>
    private static GpxTrackPoint ToGpxTrackPoint(GpxRoutePoint p)
    {
        return new GpxTrackPoint
        {
            Latitude              = p.Latitude,
            Longitude             = p.Longitude,
            Elevation             = p.Elevation,
            Source                = p.Source,
            Time                  = p.Time,
            Speed                 = p.Speed,
            PauseInMinutes        = p.PauseInMinutes,
            Bearing               = p.Bearing,
            DistanceFromPrevious  = p.DistanceFromPrevious,
            IsAllanexRoutePoint  = p.IsAllanexRoutePoint,
            PoiGuid               = p.PoiGuid,
            IsViaPoint            = p.IsViaPoint,
            IsShapingPoint        = p.IsShapingPoint,
        };
    }

    /// <summary>
    /// Copies only the fields that refinement reads or interpolates, so inner exported points have
    /// no pause, bearing, POI or via/shaping data.
    /// </summary>
    private static GpxRoutePoint CloneForRefine(GpxRoutePoint p)
    {
        return new GpxRoutePoint
        {
            Latitude             = p.Latitude,
            Longitude            = p.Longitude,
            Elevation            = p.Elevation,
            Time                 = p.Time,
            Speed                = p.Speed,
            Source               = p.Source,
            DistanceFromPrevious = p.DistanceFromPrevious,
            DistanceFromStart    = p.DistanceFromStart,
        };
    }
}
