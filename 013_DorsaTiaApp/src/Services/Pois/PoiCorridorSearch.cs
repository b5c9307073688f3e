/*
 * Finds local database POIs near a line of points, or inside a map section, filtered either by
 * type and category names or by hash tags. Candidates and CandidatesByHashTags load POIs from the
 * map bounds, or all POIs when no bounds are given, and keep only those with coordinates.
 * AlongLine then narrows the candidates with a padded bounding box and keeps a POI when its
 * distance to the nearest line point is within the limit. The Find methods chain these two steps;
 * the map-section variants skip AlongLine.
 */
using DorsaTia.Core.Models;
using DorsaTia.Data;
using DorsaTia.Data.Entities;
using DorsaTia.Data.Repositories;

namespace DorsaTia.App.Services.Pois;

/// <summary>
/// Entfernungssuche wie im Original-TOTD (Valhalla-POI-Filter): POIs auf oder in der Nähe des Track-Weges.
/// </summary>
public static class PoiCorridorSearch
{
    /// <summary>
    /// Upper limit on line points per search; longer lines are thinned by ReducePoints before
    /// distances are measured.
    /// </summary>
    public const int MaxLinePoints = 10_000;

    /// <summary>
    /// Alle POIs in der Map-Box mit gültigen Koordinaten, nach Typ/Kategorie-Text gefiltert.
    /// </summary>
    public static List<POI> Candidates(
        TdDatabase db,
        GeoBounds? bounds,
        IReadOnlyCollection<string>? typeNames,
        IReadOnlyCollection<string>? categoryNames)
    {
        var pois = bounds.HasValue
            ? db.Pois.GetInBounds(bounds.Value)
            : db.Pois.GetAll();

        return pois
            .Where(p => p.HasLocation && MatchesTypeAndCategory(p, typeNames, categoryNames))
            .ToList();
    }

    public static List<POI> CandidatesByHashTags(
        TdDatabase db,
        GeoBounds? bounds,
        string? hashTags)
    {
        // A blank hash-tag filter returns an empty list without querying the database, unlike an
        // empty type or category filter, which matches everything.
        if (string.IsNullOrWhiteSpace(hashTags))
            return new List<POI>();

        var pois = bounds.HasValue
            ? db.Pois.GetInBounds(bounds.Value)
            : db.Pois.GetAll();

        return pois
            .Where(p =>
                p.HasLocation &&
                !string.IsNullOrEmpty(p.HashTags) &&
                HashTagHelper.MatchesAny(p.HashTags, hashTags))
            .ToList();
    }

    public static bool MatchesTypeAndCategory(
        POI poi,
        IReadOnlyCollection<string>? typeNames,
        IReadOnlyCollection<string>? categoryNames)
    {
        // A null or empty filter set disables that check, and a POI whose type or category name is
        // null passes the check too.
        if (typeNames is { Count: > 0 })
        {
            var t = poi.POIType?.Name;
            if (t != null && !typeNames.Contains(t, StringComparer.OrdinalIgnoreCase))
                return false;
        }
        if (categoryNames is { Count: > 0 })
        {
            var c = poi.POICategory?.Name;
            if (c != null && !categoryNames.Contains(c, StringComparer.OrdinalIgnoreCase))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Wie Original FindPOIsAlongRoute: POI liegt auf einer Punktfolge, wenn
    /// es mindestens einen Track-Punkt gibt, der innerhalb der Suchentfernung liegt.
    /// </summary>
    public static List<POI> AlongLine(
        IReadOnlyList<POI> candidates,
        IReadOnlyList<GeoLocation> linePoints,
        double maxDistanceKm)
    {
        var result = new List<POI>();
        // Empty candidates or an empty line give an empty result; this also keeps Min and Max
        // below from throwing on an empty sequence.
        if (candidates.Count == 0 || linePoints.Count == 0)
            return result;

        var pts = ReducePoints(linePoints, MaxLinePoints);
        var maxMeters = maxDistanceKm * 1000.0;

        var minLat = pts.Min(p => p.Latitude);
        var maxLat = pts.Max(p => p.Latitude);
        var minLon = pts.Min(p => p.Longitude);
        var maxLon = pts.Max(p => p.Longitude);
        // Pads the line's bounding box by the search distance in degrees: about 111 km per degree
        // of latitude, and per degree of longitude scaled by the cosine of the middle latitude,
        // floored at 0.1 near the poles. For 5 km at 60° this gives about 0.045° of latitude and
        // 0.09° of longitude.
        var latPad = maxDistanceKm / 111.0;
        var lonPad = maxDistanceKm / (111.0 * Math.Max(0.1, Math.Cos((minLat + maxLat) / 2 * Math.PI / 180)));

        foreach (var poi in candidates)
        {
            // Candidates only contain POIs with HasLocation, so both coordinates are assumed to be
            // present.
            var lat = poi.Latitude!.Value;
            var lon = poi.Longitude!.Value;
            // A cheap box test that skips the full distance scan for POIs that are clearly too far
            // away.
            if (lat < minLat - latPad || lat > maxLat + latPad ||
                lon < minLon - lonPad || lon > maxLon + lonPad)
                continue;

            var loc = new GeoLocation(lat, lon);
            // Distance is measured to the nearest line point, not to the segments between points,
            // so the spacing of the points affects which POIs are kept.
            if (MinDistanceMeters(loc, pts) <= maxMeters)
                result.Add(poi);
        }

        return result;
    }

    public static double MinDistanceMeters(GeoLocation loc, IReadOnlyList<GeoLocation> pts)
    {
        // With no points the result stays double.MaxValue, so no POI counts as near.
        var min = double.MaxValue;
        foreach (var p in pts)
        {
            var d = loc.DistanceTo(p);
            if (d < min)
                min = d;
        }
        return min;
    }

    public static IReadOnlyList<GeoLocation> ReducePoints(IReadOnlyList<GeoLocation> points, int max)
    {
        // Lines at or under the limit are returned as the same instance, without copying.
        if (points.Count <= max)
            return points;

        var reduced = new List<GeoLocation>(max);
        // Spreads the kept indices evenly so that both the first and the last point are kept: for
        // 25,000 points and max 10,000, step ≈ 2.4999, index 0 maps to 0 and index 9,999 maps to
        // 24,999.
        var step = (points.Count - 1) / (double)(max - 1);
        for (var i = 0; i < max; i++)
            reduced.Add(points[(int)Math.Round(i * step)]);
        return reduced;
    }

    /// <summary>
    /// Suche auf oder in der Nähe von GPX/KML/TDBT (Originalweg) — wie Valhalla per Route,
    /// ohne dafür einen passenden Valhalla-Backend-Server zu benötigen.
    /// </summary>
    public static List<POI> FindAlongLine(
        TdDatabase db,
        GeoBounds? mapBounds,
        IReadOnlyList<GeoLocation> line,
        double maxDistanceKm,
        IReadOnlyCollection<string>? typeNames,
        IReadOnlyCollection<string>? categoryNames)
    {
        // Map bounds only limit the database query; the distance check still uses the whole line.
        var candidates = Candidates(db, mapBounds, typeNames, categoryNames);
        return AlongLine(candidates, line, maxDistanceKm);
    }

    public static List<POI> FindAlongLineByHashTags(
        TdDatabase db,
        GeoBounds? mapBounds,
        IReadOnlyList<GeoLocation> line,
        double maxDistanceKm,
        string? hashTags)
    {
        var candidates = CandidatesByHashTags(db, mapBounds, hashTags);
        return AlongLine(candidates, line, maxDistanceKm);
    }

    /// <summary>
    /// Suche nur im angezeigten Kartenausschnitt — wie Original
    /// DatabaseFilterPOI ohne Valhalla-Route ("Search POI in section").
    /// </summary>
    public static List<POI> FindInMapSection(
        TdDatabase db,
        GeoBounds mapBounds,
        IReadOnlyCollection<string>? typeNames,
        IReadOnlyCollection<string>? categoryNames) =>
        Candidates(db, mapBounds, typeNames, categoryNames);

    public static List<POI> FindInMapSectionByHashTags(
        TdDatabase db,
        GeoBounds mapBounds,
        string? hashTags) =>
        CandidatesByHashTags(db, mapBounds, hashTags);
}
