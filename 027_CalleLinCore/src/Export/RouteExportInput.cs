/*
 * Bundles the data one export needs: a name, an optional computed route and track, all points,
 * user waypoints, and optional POIs, routing profile and corridor width.
 */
using CalleLin.Core.Gpx;
using CalleLin.Core.Models;

namespace CalleLin.Core.Export
{
    public record RouteExportInput(
        string Name,
        GpxRoute? Route,
        GpxTrack? Track,
        IReadOnlyList<GeoLocation> Points,
        IReadOnlyList<GeoLocation> Waypoints)
    {
        // TDM-POI einer bereits berechneten Route – optional
        public IReadOnlyList<GpxWayPoint> Pois { get; init; } = [];
        public RoutingProfile? RoutingProfile { get; init; }
        /// <summary>
        /// Unless set, this is 2 km; only the TDM GPX export reads it.
        /// </summary>
        public double PoiCorridorKm { get; init; } = 2.0;
    }
}
