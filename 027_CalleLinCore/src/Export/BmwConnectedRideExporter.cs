/*
 * Splits a computed route into user waypoints and the computed points that follow each one, then
 * writes a GPX file with wpt entries, a nested route and an optional track. A point whose Source
 * is not "calc" starts a new segment, and each calc point after it is appended to that segment, so
 * segments[i] pairs with waypoints[i]. The same start, shaping and destination roles are applied
 * to both the wpt entries and the route points. One writer writes metadata, waypoints, route and
 * tracks in that order.
 */
using CalleLin.Core.Gpx;

namespace CalleLin.Core.Export;

public static class BmwConnectedRideExporter
{
    public static void Export(Stream stream, GpxRoute sourceRoute, bool embedTrack = true,
        double autoSplitMinDistanceKm = 0.0)
    {
        // A null route, a null point list, or fewer than two points is rejected before anything is
        // written.
        if (sourceRoute?.RoutePoints == null || sourceRoute.RoutePoints.Count < 2)
            throw new ArgumentException("Route enthält zu wenige Punkte.", nameof(sourceRoute));

        var waypoints = new List<GpxRoutePoint>();
        var segments = new List<List<GpxPoint>>();
        List<GpxPoint>? currentSegment = null;

        foreach (var rp in sourceRoute.RoutePoints)
        {
            if (rp.Source != "calc")
            {
                waypoints.Add(rp);
                currentSegment = [];
                segments.Add(currentSegment);
            }
            else
            {
                // Calc points that come before the first non-calc point have no segment yet, so
                // they are skipped.
                currentSegment?.Add((GpxPoint)rp);
            }
        }

        using var writer = new GpxWriter(stream);
        writer.WriteMetadata(ExportFormatRegistry.BuildExportMetadata(sourceRoute.Name));

        for (var i = 0; i < waypoints.Count; i++)
        {
            var p = waypoints[i];
            var wpt = new GpxWayPoint
            {
                Name = p.Name,
                Time = p.Time,
                Latitude = p.Latitude,
                Longitude = p.Longitude
            };
            ApplyRole(i, waypoints.Count, wpt);
            writer.WriteWayPoint(wpt);
        }

        var route = new GpxRoute
        {
            Name = sourceRoute.Name,
            Description = sourceRoute.Description
        };

        for (var i = 0; i < waypoints.Count; i++)
        {
            var wpData = waypoints[i];
            var rp = new GpxRoutePoint
            {
                Name = wpData.Name,
                Latitude = wpData.Latitude,
                Longitude = wpData.Longitude
            };
            ApplyRole(i, waypoints.Count, rp);
            // The calc points after each waypoint are nested as child route points that carry only
            // coordinates.
            foreach (var pt in segments[i])
                rp.RoutePoints.Add(new GpxRoutePoint { Latitude = pt.Latitude, Longitude = pt.Longitude });
            route.RoutePoints.Add(rp);
        }

        writer.WriteRoute(route);

        if (!embedTrack)
            return;

        // A positive distance splits the output into several tracks. Zero or a negative value
        // writes at most one track.
        if (autoSplitMinDistanceKm > 0.0)
        {
            foreach (var track in RouteTrackConverter.ConvertMinDistanceSplit(sourceRoute, autoSplitMinDistanceKm))
                writer.WriteTrack(track);
            return;
        }

        var gpxTrack = RouteTrackConverter.Convert(sourceRoute);
        if (gpxTrack != null)
            writer.WriteTrack(gpxTrack);
    }

    /// <summary>
    /// Assigns BMW Connected Ride waypoint semantics to a point: kind of role
    /// (start/shaping/destination) plus matching icon and description.
    /// </summary>
    private static void ApplyRole(int index, int count, GpxPoint point)
    {
        // Start is checked first, so a lone waypoint is labelled start rather than destination.
        // Middle labels are 1-based: index 2 gives "Waypoint 3".
        if (index == 0)
        {
            point.Symbol = "Flag, Green";
            point.Type = "start";
            point.Description = "Start of route";
        }
        else if (index == count - 1)
        {
            point.Symbol = "Flag, Red";
            point.Type = "destination";
            point.Description = "Arrive at destination";
        }
        else
        {
            point.Symbol = "Waypoint";
            point.Type = "shaping";
            point.Description = $"Waypoint {index + 1}";
        }
    }
}
