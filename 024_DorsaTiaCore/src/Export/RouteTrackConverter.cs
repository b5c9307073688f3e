/*
 * Turns a route's points into GPX tracks. Convert walks from one non-calc point to the next and
 * clones each stretch. It then repeatedly halves any gap above TrackPointMinimumDistance by
 * inserting great-circle midpoints, so its single segment holds densified geometry.
 * ConvertMinDistanceSplit keeps only the calc points and cuts them into several tracks at
 * via-point positions spaced at least a given distance apart. Refinement works on clones because
 * it overwrites DistanceFromPrevious.
 */
using System.Linq;
using DorsaTia.Core.Gpx;

namespace DorsaTia.Core.Export;

public static class RouteTrackConverter
{
    /// <summary>
    /// Largest gap, in the units GetDistanceFrom returns, that refinement leaves between
    /// neighbours; a gap exactly equal to it is split only by a pass that some larger gap
    /// triggered.
    /// </summary>
    public const double TrackPointMinimumDistance = 0.25;

    public static GpxTrack Convert(GpxRoute route)
    {
        if (route?.RoutePoints == null || route.RoutePoints.Count == 0)
            return null;
        var track = new GpxTrack();
        var segment = new GpxTrackSegment();
        track.Segments.Add(segment);
        var points = route.RoutePoints;
        int next;
        // next is set in the body, so i jumps past each run of calc points to the next point that
        // is not calc, and the point at i is written once as a bounding point.
        for (int i = 0; i < points.Count; i = next)
        {
            var p = points[i];
            // Find the run of calculated points up to the next via-point.
            next = i + 1;
            while (next < points.Count && points[next].Source == "calc")
                next++;
            segment.TrackPoints.Add(ToGpxTrackPoint(p));
            // Only runs closed by a later non-calc point are densified and emitted here; the
            // bounding point at next is written on the following iteration.
            if (next < points.Count)
            {
                var segPoints = new List<GpxRoutePoint>(next - i + 1);
                // The inclusive bounds put both bounding points in the slice so the first and last
                // gaps can be interpolated; cloning keeps the route's own points from having
                // DistanceFromPrevious overwritten.
                for (int j = i; j <= next; j++)
                    segPoints.Add(CloneForRefine(points[j]));
                // Refinement needs two points to interpolate; the first and last refined points
                // are skipped, as they are the bounding points, which are added on their own.
                if (segPoints.Count >= 2)
                {
                    var refined = RefineRoutePoints(segPoints);
                    for (int k = 0; k < refined.Count; k++)
                        if (k != 0 && k != refined.Count - 1)
                            segment.TrackPoints.Add(ToGpxTrackPoint(refined[k]));
                }
            }
        }
        track.Name = route.Name;
        track.HashTags = route.HashTags;
        return track;
    }

    /// <summary>
    /// Split the calculated points of <paramref name="route"/> into several tracks. A split is made
    /// at a via-point once the cumulative distance since the previous split reaches
    /// <paramref name="minDistanceKm"/>.
    /// </summary>
    public static List<GpxTrack> ConvertMinDistanceSplit(GpxRoute route, double minDistanceKm)
    {
        var tracks = new List<GpxTrack>();
        // Returns an empty list, not null, for a null route or a non-positive minimum.
        if (route?.RoutePoints == null || minDistanceKm <= 0) return tracks;
        // only look at real track points (source==calc); via-points only mark
        // the positions where a split may happen.
        var cand = new List<GpxRoutePoint>();
        var viaIdx = new List<int>();
        foreach (var p in route.RoutePoints)
        {
            // viaIdx stores how many calc points precede each via-point, i.e. the cand index where
            // it sits.
            if (p.Source == "calc") cand.Add(p);
            else viaIdx.Add(cand.Count);
        }
        if (cand.Count < 2 || viaIdx.Count < 2) return tracks;
        var cum = new double[cand.Count];
        // cum[0] stays 0 from array initialisation.
        for (int i = 1; i < cand.Count; i++) cum[i] = cum[i - 1] + cand[i].GetDistanceFrom(cand[i - 1]);
        // collect split indices at via-point positions.
        var crossings = new List<int> { 0 };
        double accum = 0;
        // The last via-point is never a split candidate; the final range always runs to the end of
        // cand.
        for (int k = 0; k < viaIdx.Count - 1; k++)
        {
            // Clamps a via-point that follows every calc point.
            int idx = Math.Min(viaIdx[k], cand.Count - 1);
            var dist = cum[idx];
            // Example: with minDistanceKm 10 and via-points at cumulative 6, 12 and 20, 6 is
            // skipped, 12 splits and sets accum to 12, and 20 falls short of 22, so it does not
            // split.
            if (dist >= minDistanceKm + accum)
            {
                crossings.Add(idx);
                accum = dist;
            }
        }
        crossings.Add(cand.Count);
        // Numbers only the tracks actually produced, starting at 1.
        int startIdx = 1;
        for (int i = 0; i < crossings.Count - 1; i++)
        {
            var from = crossings[i];
            var to = crossings[i + 1];
            if (to > from)
            {
                var seg = new GpxTrackSegment();
                // Half-open range: the point at a split index starts the next track, so
                // neighbouring tracks share no point.
                for (var j = from; j < to; j++)
                    seg.TrackPoints.Add(new GpxTrackPoint { Latitude = cand[j].Latitude, Longitude = cand[j].Longitude });
                var track = new GpxTrack { Name = $"{route.Name} #{startIdx++}" };
                track.Segments.Add(seg);
                tracks.Add(track);
            }
        }
        return tracks;
    }

    private static List<GpxRoutePoint> RefineRoutePoints(List<GpxRoutePoint> points)
    {
        CalculateDistanceFromPreviousPoint(points);
        // Example: a gap of 1.0 becomes two of 0.5 after one pass and four of 0.25 after the
        // second; 0.25 is not above the threshold, so the loop stops.
        if (points.Any(p => p.DistanceFromPrevious > TrackPointMinimumDistance))
        {
            List<GpxRoutePoint> refined;
            do
            {
                refined = RefineRoutePointsCore(points);
                points = refined;
            } while (refined.Any(p => p.DistanceFromPrevious > TrackPointMinimumDistance));
        }
        return points;
    }

    private static List<GpxRoutePoint> RefineRoutePointsCore(List<GpxRoutePoint> points)
    {
        // Inserts go into a copy so the foreach over points is undisturbed; IndexOf on result
        // finds p's current slot after earlier inserts.
        var result = new List<GpxRoutePoint>(points);

        foreach (var p in points)
        {
            if (p.DistanceFromPrevious < TrackPointMinimumDistance)
                continue;

            // The first point's DistanceFromPrevious is 0, so this line is only reached for an
            // index of at least 1.
            var previousItem = points[points.IndexOf(p) - 1];
            var midpoint = GetMidPoint(previousItem.Latitude, previousItem.Longitude, p.Latitude, p.Longitude);
            var newItem = new GpxRoutePoint
            {
                Latitude = midpoint.latitude,
                Longitude = midpoint.longitude,
            };
            newItem.DistanceFromPrevious = newItem.GetDistanceFrom(previousItem);
            // Time, elevation and speed are halfway values, set only when both ends have them.
            if (p.Time != null && previousItem.Time != null)
                newItem.Time = previousItem.Time?.AddMilliseconds((p.Time.Value - previousItem.Time.Value).TotalMilliseconds / 2);
            if (p.Elevation != null && previousItem.Elevation != null)
                newItem.Elevation = (previousItem.Elevation.Value + p.Elevation.Value) / 2;
            if (p.Speed != null && previousItem.Speed != null)
                newItem.Speed = (previousItem.Speed.Value + p.Speed.Value) / 2;
            newItem.DistanceFromStart = (previousItem.DistanceFromStart + p.DistanceFromStart) / 2;
            // p's gap is shortened in place so the next pass of RefineRoutePoints sees the halved
            // gaps.
            p.DistanceFromPrevious = p.GetDistanceFrom(newItem);

            int index = result.IndexOf(p);
            result.Insert(index, newItem);
        }

        return result;
    }

    private static void CalculateDistanceFromPreviousPoint(List<GpxRoutePoint> points)
    {
        if (points == null || points.Count == 0)
            return;

        var previousItem = points[0];
        previousItem.DistanceFromPrevious = 0;
        foreach (var p in points.Skip(1))
        {
            p.DistanceFromPrevious = p.GetDistanceFrom(previousItem);
            previousItem = p;
        }
    }

    /// <summary>
    /// Great-circle midpoint on a sphere: Bx and By place the second point relative to the first's
    /// meridian, and atan2 yields the midpoint latitude and its longitude offset from lon1.
    /// </summary>
    static (double latitude, double longitude) GetMidPoint(double lat1, double lon1, double lat2, double lon2)
    {
        var dLon = ToRadians(lon2 - lon1);

        lat1 = ToRadians(lat1);
        lat2 = ToRadians(lat2);
        lon1 = ToRadians(lon1);

        var Bx = Math.Cos(lat2) * Math.Cos(dLon);
        var By = Math.Cos(lat2) * Math.Sin(dLon);

        var lat3 = Math.Atan2(Math.Sin(lat1) + Math.Sin(lat2), Math.Sqrt((Math.Cos(lat1) + Bx) * (Math.Cos(lat1) + Bx) + By * By));
        var lon3 = lon1 + Math.Atan2(By, Math.Cos(lat1) + Bx);

        return (ToDegrees(lat3), ToDegrees(lon3));
    }

    static double ToRadians(double angle)
    {
        return (Math.PI / 180) * angle;
    }

    static double ToDegrees(double radians)
    {
        return (180 / Math.PI) * radians;
    }

    static GpxTrackPoint ToGpxTrackPoint(GpxRoutePoint p)
    {
        return new GpxTrackPoint
        {
            Latitude = p.Latitude,
            Longitude = p.Longitude,
            Elevation = p.Elevation,
            Source = p.Source,
            Time = p.Time,
            Speed = p.Speed,
            PauseInMinutes = p.PauseInMinutes,
            Bearing = p.Bearing,
            DistanceFromPrevious = p.DistanceFromPrevious,
            IsAllanexRoutePoint = p.IsAllanexRoutePoint,
            PoiGuid = p.PoiGuid,
            IsViaPoint = p.IsViaPoint,
            IsShapingPoint = p.IsShapingPoint
        };
    }

    /// <summary>
    /// Copies only position, time, elevation, speed, source and distances, so calc points
    /// re-emitted by Convert carry no PoiGuid or via-point flag.
    /// </summary>
    private static GpxRoutePoint CloneForRefine(GpxRoutePoint p)
    {
        return new GpxRoutePoint
        {
            Latitude = p.Latitude,
            Longitude = p.Longitude,
            Elevation = p.Elevation,
            Time = p.Time,
            Speed = p.Speed,
            Source = p.Source,
            DistanceFromPrevious = p.DistanceFromPrevious,
            DistanceFromStart = p.DistanceFromStart
        };
    }
}
