/*
 * Builds a separate export copy of a refined route and then writes it as GPX. Each input point is
 * copied into a new route point, so the bearing and via/shaping flags set here go on the copies
 * and not on the caller's points. Output goes through GpxWriter in the order metadata, embedded
 * waypoints, route, optional track, which is the element order the GPX 1.1 schema expects.
 */
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;

namespace DorsaTia.Core.Export;

/// <summary>Options for the auto-refined GPX variant.</summary>
public readonly record struct AutoRefineExportOptions(
   bool ExportShapingPoints = false,
   bool EmbedTrack = false,
   bool BaseCampHeader = true);

/// <summary>Exports a refined route as GPX: metadata, optional embedded waypoints,
/// the route itself and optionally a track derived from the route.</summary>
public static class AutoRefineGpxExporter
{
    public static void Export(Stream stream, GpxRoute refinedRoute, AutoRefineExportOptions options,
        GpxRoute? trackSource = null, IReadOnlyList<GpxWayPoint>? embeddedPois = null)
    {
        // Materialised once so the loop can index the next point and compare against Count.
        var refinedPoints = refinedRoute.RoutePoints.ToList();
        var exportRoute = new GpxRoute { Name = refinedRoute.Name };

        // With BaseCampHeader at its default of true, only the name is carried over; description,
        // colour, vehicle, routing profile and hashtags are copied only when it is false.
        if (!options.BaseCampHeader)
        {
            exportRoute.Description = refinedRoute.Description;
            exportRoute.DisplayColorHex = refinedRoute.DisplayColorHex;
            exportRoute.VehicleId = refinedRoute.VehicleId;
            exportRoute.RoutingProfileId = refinedRoute.RoutingProfileId;
            exportRoute.HashTags = refinedRoute.HashTags;
        }

        for (var i = 0; i < refinedPoints.Count; i++)
        {
            var point = refinedPoints[i];
            var exportPoint = new GpxRoutePoint
            {
               Latitude = point.Latitude,
               Longitude = point.Longitude,
               Elevation = point.Elevation,
               Time = point.Time,
               Name = point.Name,
               Comment = point.Comment,
               Type = point.Type,
               Speed = point.Speed,
               IsSnappedToRoad = point.IsSnappedToRoad,
               Address = point.Address,
               IsRefinedRoutePoint = point.IsRefinedRoutePoint
            };

            // The last point has no successor and so gets no bearing; each other bearing points
            // toward the next point and is rounded to two decimals.
            if (i < refinedPoints.Count - 1)
                exportPoint.Bearing = Math.Round(BearingHelper.DegreeBearing(point.Latitude, point.Longitude, refinedPoints[i + 1].Latitude, refinedPoints[i + 1].Longitude), 2);

            if (options.ExportShapingPoints)
            {
                // The first point, the last point and any point with a positive pause count as via
                // points. With five points where index 2 pauses 10 minutes, indices 0, 2 and 4 are
                // via points and 1 and 3 are shaping points. The flag that does not apply is left
                // null rather than false.
                var isViaPoint = i == 0 || i == refinedPoints.Count - 1 || (point.PauseInMinutes.HasValue && point.PauseInMinutes.Value > 0);
                exportPoint.IsViaPoint = isViaPoint ? true : null;
                exportPoint.IsShapingPoint = !isViaPoint ? true : null;
                exportPoint.Symbol = isViaPoint ? "Flag, Blue" : "City (Small)";
            }

            exportRoute.RoutePoints.Add(exportPoint);
        }

        using var writer = new GpxWriter(stream);
        writer.WriteMetadata(ExportFormatRegistry.BuildExportMetadata(refinedRoute.Name));

        // Waypoints are written before the route because GPX requires wpt elements to come before
        // rte.
        if (embeddedPois is not null)
            foreach (var poi in embeddedPois)
                writer.WriteWayPoint(poi);

        writer.WriteRoute(exportRoute);

        if (options.EmbedTrack)
        {
            // The track is built from trackSource when one is given, otherwise from the refined
            // route itself; a null conversion result means no track is written.
            var track = RouteTrackConverter.Convert(trackSource ?? refinedRoute);
            if (track is not null)
                writer.WriteTrack(track);
        }
    }
}
