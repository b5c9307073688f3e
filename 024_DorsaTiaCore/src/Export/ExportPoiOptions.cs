/*
 * Decides whether POIs are emitted as GPX waypoints for a profile, and tags route points near a
 * POI with that POI's name. PoisToEmbed applies the profile switch, the per-format exclusions and
 * an empty-list check. AppendPoiNames relies on NearestPoiInRange, which compares great-circle
 * distances from DistanceMeters against the 1000 m range.
 */
using System;
using System.Collections.Generic;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;

namespace DorsaTia.Core.Export;

/// <summary>
/// POI-Exportoptionen: Einbetten als Wegpunkte und Anhängen von POI-Namen an Routenpunkte.
/// </summary>
public static class ExportPoiOptions
{
    /// <summary>Reichweite in Metern, in der ein POI-Name an einen Routenpunkt angehängt wird.</summary>
    public const double AppendPoiNameRangeMeters = 1000.0;

    /// <summary>
    /// GoogleMaps, JSON and BMWWptList never get embedded POIs, whatever the profile says.
    /// </summary>
    public static bool IsEmbedPoisSkippedForFormat(ExportRouteFormat format) =>
        format is ExportRouteFormat.GoogleMaps or ExportRouteFormat.JSON
            or ExportRouteFormat.BMWWptList;

    /// <summary>POIs für wpt-Emit; null wenn Profil aus, Format-Regel greift oder keine POIs vorhanden.</summary>
    public static IReadOnlyList<GpxWayPoint>? PoisToEmbed(ExportProfile? profile, IReadOnlyList<GpxWayPoint>? pois)
    {
        // Every refusal returns null rather than an empty list, so callers only test for null.
        if (profile == null || !profile.IsEmbedPOIsIntoRouteEnabled)
        {
            return null;
        }

        if (IsEmbedPoisSkippedForFormat(profile.ExportRouteFormat))
        {
            return null;
        }

        // An empty list also becomes null.
        return pois is { Count: > 0 } ? pois : null;
    }

    /// <summary>Fügt POI-Namen an nahe Stützpunkte an (nativer GPX-Export).</summary>
    public static GpxRoute AppendPoiNames(GpxRoute route, IReadOnlyList<GpxWayPoint> pois)
    {
        // Points are renamed in place, so the route passed in is changed and returned as the same
        // object.
        foreach (var pt in route.RoutePoints)
        {
            var poi = NearestPoiInRange(pt.Latitude, pt.Longitude, pois);
            if (poi?.Name == null)
            {
                continue;
            }

            // E.g. an unnamed point near POI "Hut" becomes "POI:Hut".
            if (string.IsNullOrEmpty(pt.Name))
            {
                pt.Name = "POI:" + poi.Name;
                continue;
            }

            // A name that already contains the POI name only gets a marker, e.g. "Cafe Alpen" near
            // POI "Alpen" becomes "Cafe Alpen (POI)".
            if (pt.Name.Contains(poi.Name) && !pt.Name.Contains(" (POI"))
            {
                pt.Name += " (POI)";
                continue;
            }

            // Otherwise the POI name is appended once, e.g. "Pass" becomes "Pass (POI:Hut)"; the
            // Contains check stops a repeat call from adding it twice.
            if (!pt.Name.Contains(" (POI:" + poi.Name + ")"))
            {
                pt.Name = pt.Name + " (POI:" + poi.Name + ")";
            }
        }

        return route;
    }

    /// <summary>Naechster POI innerhalb von 1 km, null wenn keiner in Reichweite.</summary>
    public static GpxWayPoint? NearestPoiInRange(double lat, double lon, IReadOnlyList<GpxWayPoint>? pois)
    {
        if (pois == null || pois.Count == 0)
        {
            return null;
        }

        GpxWayPoint? best = null;
        // Starting bestDist at the range limits matches to 1000 m. With <=, a POI at exactly 1000
        // m still counts, and on equal distance the later POI wins.
        var bestDist = AppendPoiNameRangeMeters;
        foreach (var poi in pois)
        {
            var d = DistanceMeters(lat, lon, poi.Latitude, poi.Longitude);
            if (d <= bestDist)
            {
                bestDist = d;
                best = poi;
            }
        }

        return best;
    }

    private static double DistanceMeters(double lat1, double lon1, double lat2, double lon2)
    {
        var dLat = (lat2 - lat1) * Math.PI / 180.0;
        var dLon = (lon2 - lon1) * Math.PI / 180.0;
        var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(lat1 * Math.PI / 180.0) * Math.Cos(lat2 * Math.PI / 180.0)
                * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
        // Haversine formula with a mean Earth radius of 6371 km; the degree inputs are converted
        // to radians above.
        return 6371000.0 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
    }
}
