/*
 * Writes a route to a GPX stream as via and shaping points, shaped by a set of flags. Export drops
 * the calculated points (Source "calc"). It copies the remaining points into a new route and marks
 * the first, the last and any point with a pause as via points. It then writes metadata, optional
 * waypoints, the route and, if asked, a track computed from the full source route.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DorsaTia.Core.Gpx;

namespace DorsaTia.Core.Export {

    /// <summary>
    /// Export applies each flag separately, except DepartureTime, which has an effect only together
    /// with TripExtensions.
    /// </summary>
    public readonly record struct ViaPointExportOptions(
        bool Symbols,
        bool TripExtensions,
        bool BaseCampHeader,
        bool KeepRefine,
        bool DepartureTime,
        bool EmbedTrack
    ) {
        public static ViaPointExportOptions Standard => new ViaPointExportOptions(
            Symbols: true, TripExtensions: false, BaseCampHeader: false,
            KeepRefine: false, DepartureTime: false, EmbedTrack: true
        );
        /// <summary>
        /// Of the three presets, this is the only one that keeps the refine flag, and it leaves
        /// symbols off.
        /// </summary>
        public static ViaPointExportOptions DmdMra => new ViaPointExportOptions(
            Symbols: false, TripExtensions: false, BaseCampHeader: false,
            KeepRefine: true, DepartureTime: false, EmbedTrack: true
        );
        /// <summary>
        /// Turns on every flag except KeepRefine; BaseCampHeader leaves out the route's comment,
        /// description, color, vehicle, profile and hashtags.
        /// </summary>
        public static ViaPointExportOptions Tread => new ViaPointExportOptions(
            Symbols: true, TripExtensions: true, BaseCampHeader: true,
            KeepRefine: false, DepartureTime: true, EmbedTrack: true
        );
    }

    public static class ViaPointGpxExporter {
        public static void Export(Stream stream, GpxRoute sourceRoute, ViaPointExportOptions options, IReadOnlyList<GpxWayPoint>? embeddedPois = null) {
            // A null route, a null point list or fewer than two points throws before anything is
            // written to the stream; the count includes calculated points.
            if (sourceRoute?.RoutePoints == null || sourceRoute.RoutePoints.Count < 2)
                throw new ArgumentException(CoreLocalization.TrOr("Suite_RouteTooFewPoints", "Route enthält zu wenige Punkte."), nameof(sourceRoute));

            // Example: two user points with forty calculated points between them export as just
            // the two.
            var originalPoints = sourceRoute.RoutePoints.Where(p => p.Source != "calc").ToList();
            var targetRoute = new GpxRoute { Name = sourceRoute.Name };

            if (!options.BaseCampHeader) {
                targetRoute.Comment = sourceRoute.Comment;
                targetRoute.Description = sourceRoute.Description;
                targetRoute.DisplayColorHex = sourceRoute.DisplayColorHex;
                targetRoute.VehicleId = sourceRoute.VehicleId;
                targetRoute.RoutingProfileId = sourceRoute.RoutingProfileId;
                targetRoute.HashTags = sourceRoute.HashTags;
            }

            for (int i = 0; i < originalPoints.Count; i++) {
                var original = originalPoints[i];
                // Example: with 5 kept points, indexes 0 and 4 are via points, index 2 is one only
                // if its pause is above zero, and the rest are shaping points.
                bool isVia = i == 0 || i == originalPoints.Count - 1 || (original.PauseInMinutes.HasValue && original.PauseInMinutes.Value > 0);

                var newP = new GpxRoutePoint {
                    Latitude = original.Latitude,
                    Longitude = original.Longitude,
                    Elevation = original.Elevation,
                    Time = original.Time,
                    Name = original.Name,
                    Comment = original.Comment,
                    Type = original.Type,
                    Speed = original.Speed,
                    IsSnappedToRoad = original.IsSnappedToRoad,
                    Address = original.Address,
                    Bearing = original.Bearing,
                    SpeedLimit = original.SpeedLimit,
                    TruckSpeedLimit = original.TruckSpeedLimit,
                    PauseInMinutes = original.PauseInMinutes
                };

                if (options.KeepRefine)
                    newP.IsRefinedRoutePoint = original.IsRefinedRoutePoint;

                if (options.Symbols)
                    newP.Symbol = isVia ? "Flag, Blue" : "City (Small)";

                if (options.TripExtensions) {
                    // Each point gets exactly one of the two flags set to true and the other left
                    // null, not false.
                    newP.IsViaPoint = isVia ? true : null;
                    newP.IsShapingPoint = isVia ? null : true;

                    // Only the first point gets a departure time, taken from its own Time.
                    if (options.DepartureTime && i == 0)
                        newP.DepartureTime = original.Time;
                }

                targetRoute.RoutePoints.Add(newP);
            }

            // The writer is disposed when Export returns, after every part has been written in
            // order.
            using var writer = new GpxWriter(stream);
            writer.WriteMetadata(ExportFormatRegistry.BuildExportMetadata(sourceRoute.Name));

            if (embeddedPois != null) {
                foreach (var poi in embeddedPois) writer.WriteWayPoint(poi);
            }

            writer.WriteRoute(targetRoute);

            if (options.EmbedTrack) {
                // Built from sourceRoute, not targetRoute, so the track still follows the
                // calculated points; a null result writes no track.
                var calculatedTrack = RouteTrackConverter.Convert(sourceRoute);
                if (calculatedTrack != null) writer.WriteTrack(calculatedTrack);
            }
        }
    }
}
