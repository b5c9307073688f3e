/*
 * Rebuilds a refined GPX route point by point and writes it, with an optional track, through one
 * GpxWriter. Each copied point gets a bearing toward the next point. When shaping-point export is
 * on, each point is also marked as either a via point or a shaping point. Route-level fields
 * beyond the name are copied only when the BaseCamp header option is off. The writer receives
 * metadata first, then the route, then the optional track.
 */
using System;
using System.IO;
using System.Linq;
using CalleLin.Core.Gpx;
using CalleLin.Core.Helpers;

namespace CalleLin.Core.Export;

public readonly record struct AutoRefineExportOptions(
    bool ExportShapingPoints = false,
    bool EmbedTrack = false,
    bool BaseCampHeader = true);

public static class AutoRefineGpxExporter
{
    public static void Export(Stream stream, GpxRoute refinedRoute, AutoRefineExportOptions options, GpxRoute? trackSource = null)
    {
        // The points are copied to a list so they can be read by index for the next-point lookup.
        var points = refinedRoute.RoutePoints.ToList();
        var route = new GpxRoute { Name = refinedRoute.Name };
        if (!options.BaseCampHeader)
        {
            route.Description = refinedRoute.Description;
            route.DisplayColorHex = refinedRoute.DisplayColorHex;
            route.VehicleId = refinedRoute.VehicleId;
            route.RoutingProfileId = refinedRoute.RoutingProfileId;
            route.HashTags = refinedRoute.HashTags;
        }

        for (int i = 0; i < points.Count; i++)
        {
            var src = points[i];
            var rp = new GpxRoutePoint
            {
                Latitude = src.Latitude,
                Longitude = src.Longitude,
                Elevation = src.Elevation,
                Time = src.Time,
                Name = src.Name,
                Type = src.Type,
                Speed = src.Speed,
                IsSnappedToRoad = src.IsSnappedToRoad,
                Address = src.Address,
                IsRefinedRoutePoint = src.IsRefinedRoutePoint
            };

            // The last point has no successor, so its bearing stays unset.
            if (i < points.Count - 1)
            {
                var nextPoint = points[i + 1];
                rp.Bearing = Math.Round(BearingHelper.DegreeBearing(src.Latitude, src.Longitude, nextPoint.Latitude, nextPoint.Longitude), 2);
            }

            if (options.ExportShapingPoints)
            {
                // The start, the end and any point with a positive pause count as major. For
                // example, with 4 points and no pauses, indices 0 and 3 become blue-flag via
                // points and indices 1 and 2 become shaping points.
                bool isMajor = i == 0 || i == points.Count - 1 ||
                               (src.PauseInMinutes.HasValue && src.PauseInMinutes.Value > 0);

                rp.IsViaPoint = isMajor ? (bool?)true : null;
                rp.IsShapingPoint = isMajor ? null : (bool?)true;
                rp.Symbol = isMajor ? "Flag, Blue" : "City (Small)";
            }

            route.RoutePoints.Add(rp);
        }

        using var writer = new GpxWriter(stream);
        writer.WriteMetadata(ExportFormatRegistry.BuildExportMetadata(refinedRoute.Name));
        writer.WriteRoute(route);

        if (options.EmbedTrack)
        {
            // The track comes from trackSource when one is given, otherwise from the refined route
            // itself. A null result means no track is written.
            var track = RouteTrackConverter.Convert(trackSource ?? refinedRoute);
            if (track != null)
                writer.WriteTrack(track);
        }
    }
}
