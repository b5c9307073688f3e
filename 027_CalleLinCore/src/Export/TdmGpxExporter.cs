/*
 * Builds a GPX from a route. The route geometry drives both POI selection and the optional
 * embedded track. POIs inside the corridor are written as waypoints before the route, and a
 * routing profile is stamped onto the route's points only while writing. FromRoutingProfile turns
 * an app routing profile into the GPX profile object by naming its enum values.
 */
using System.Collections.Generic;
using System.IO;
using CalleLin.Core.Gpx;
using CalleLin.Core.Models;
using RoutingProfile = CalleLin.Core.Models.RoutingProfile;

namespace CalleLin.Core.Export;

/// <summary>
/// Exports a route in TDM Viewer (Trip Data Manager) compatible GPX format.
/// </summary>
public static class TdmGpxExporter
{
    /// <summary>
    /// Default POI corridor radius, compared against GetDistanceFrom results.
    /// </summary>
    public const double DefaultPoiCorridorKm = 2.0;

    public static void Export(
        Stream stream,
        string name,
        GpxRoute route,
        bool embedTrack,
        IEnumerable<GpxWayPoint>? pois,
        GpxTdmRoutingProfile? routingProfile,
        double poiCorridorKm = DefaultPoiCorridorKm)
    {
        // Computed once and reused for POI selection and the embedded track.
        var geometry = route.ToGpxPoints();

        var pois2export = pois != null
            ? SelectPoisAlongRoute(pois, geometry, poiCorridorKm)
            : new List<GpxWayPoint>();

        // The profile is set on the start point and on every via and shaping point;
        // the previous profiles are restored after writing.
        var saved = new List<(GpxRoutePoint rp, GpxTdmRoutingProfile? prev)>();
        // A null or empty profile leaves every route point untouched, and saved stays empty.
        bool applyTcuProfile = routingProfile != null && !routingProfile.IsEmpty;

        if (applyTcuProfile)
        {
            for (int i = 0; i < route.RoutePoints.Count; i++)
            {
                var rp = route.RoutePoints[i];
                bool isStart = (i == 0);
                bool isViaOrShaping = rp.IsViaPoint == true || rp.IsShapingPoint == true;
                if (!isStart && !isViaOrShaping) continue;
                // The previous value is saved even when it is null, so the finally block puts back
                // exactly what was there.
                saved.Add((rp, rp.TdmRoutingProfile));
                // Each point gets its own clone rather than sharing routingProfile.
                rp.TdmRoutingProfile = routingProfile.Clone();
            }
        }

        try
        {
            using var writer = new CalleLin.Core.Gpx.GpxWriter(stream);
            writer.WriteMetadata(ExportFormatRegistry.BuildExportMetadata(name));

            foreach (var poi in pois2export)
                writer.WriteWayPoint(poi);

            writer.WriteRoute(route);

            if (embedTrack)
                writer.WriteTrack(BuildTrackFromGeometry(name, geometry));
        }
        finally
        {
            // Runs even if writing throws, so the caller's route points end with their original
            // profiles.
            foreach (var (rp, prev) in saved)
                rp.TdmRoutingProfile = prev;
        }
    }

    /// <summary>
    /// A POI is kept once, at the first geometry vertex within corridorKm. Distances are measured
    /// to vertices, not to the segments between them, and input order is kept. Empty geometry
    /// returns no POIs.
    /// </summary>
    public static List<GpxWayPoint> SelectPoisAlongRoute(IEnumerable<GpxWayPoint> pois, GpxPointCollection<GpxPoint> routeGeometry, double corridorKm)
    {
        var result = new List<GpxWayPoint>();
        if (routeGeometry.Count == 0) return result;

        foreach (var poi in pois)
        {
            foreach (var geo in routeGeometry)
            {
                if (poi.GetDistanceFrom(geo) <= corridorKm) { result.Add(poi); break; }
            }
        }
        return result;
    }

    private static GpxTrack BuildTrackFromGeometry(string name, GpxPointCollection<GpxPoint> geometry)
    {
        var track = new GpxTrack { Name = name };
        var seg = new GpxTrackSegment();
        foreach (var pt in geometry)
            seg.TrackPoints.Add(new GpxTrackPoint { Latitude = pt.Latitude, Longitude = pt.Longitude, Elevation = pt.Elevation, Time = pt.Time });
        track.Segments.Add(seg);
        return track;
    }

    /// <summary>
    /// Casts each numeric setting to its enum and stores the member name; a value with no named
    /// member becomes its number as text.
    /// </summary>
    public static GpxTdmRoutingProfile FromRoutingProfile(RoutingProfile profile)
        => new()
        {
            Name = profile.DisplayName,
            Provider = ((RoutingTypeEnum)profile.RoutingType).ToString(),
            TravelMode = ((TravelModeEnum)profile.RoutingTravelMode).ToString(),
            Optimization = ((RoutingOptimizationEnum)profile.RoutingOptimizations).ToString(),
            Preference = ((RoutingPreferenceEnum)profile.RoutingPreferenceEnum).ToString(),
            Avoids = profile.RoutingAvoids,
        };
}
