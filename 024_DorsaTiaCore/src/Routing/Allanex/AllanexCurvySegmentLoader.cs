/*
 * Loads line geometry from vector map tiles and returns it as CurvySegment objects. LoadSegments
 * takes the bounding box of a route, widens it by a corridor in kilometres and passes it to
 * LoadSegmentsInBounds. That method turns the box into a range of tiles at one zoom level and
 * fetches each tile through the caller's getTile delegate. It then decodes the "curvy" layer and,
 * if requested, the "scenic" layer. Tiles that cannot be fetched or decoded are logged and
 * skipped. At most MaxTiles tiles are visited, and cancellation is checked before each tile.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using DorsaTia.Core.Models;
using DorsaTia.Core.OfflineMaps;

namespace DorsaTia.Core.Routing.Allanex;

/// <summary>
/// Lädt die "curvy"-Ebene aus den MVT-Kacheln und liefert sie als geometrische CurvySegments.
/// Kacheln, die nicht geladen werden können, werden übersprungen; eine beschädigte Vektor-Kachel
/// reißt den gesamten Durchlauf nicht mit.
/// </summary>
public static class AllanexCurvySegmentLoader
{
    /// <summary>Bevorzugter Kachel-Zoom.</summary>
    public const int PreferredZoom = 10;

    /// <summary>
    /// Layer names passed to MvtReader.ReadLineStrings; both layers are read from the same tile
    /// bytes.
    /// </summary>
    public const string CurvyLayerName = "curvy";
    public const string ScenicLayerName = "scenic";

    /// <summary>Sicherheitsdeckel, falls die Suchkorridor-Kachelmenge bei langen Routen aufbricht.</summary>
    public const int MaxTiles = 1024;

    /// <param name="getTile">Lädt ein *.pbf-Tile als Protobuf-Rohdatenblock; wirft bei "nicht vorhanden".</param>
    public static IReadOnlyList<CurvySegment> LoadSegments(
        Func<int, int, int, byte[]> getTile, int zoom,
        IReadOnlyList<GeoLocation> baseRoute, double corridorKm,
        Action<string>? log = null, CancellationToken cancellationToken = default,
        bool includeScenic = false)
    {
        ArgumentNullException.ThrowIfNull(getTile);
        // An empty or null route returns an empty list without fetching any tile.
        if (baseRoute == null || baseRoute.Count == 0)
            return new List<CurvySegment>();

        // Starting from the opposite extremes lets the first point set all four bounds.
        double minLat = double.MaxValue, maxLat = double.MinValue;
        double minLon = double.MaxValue, maxLon = double.MinValue;
        foreach (var p in baseRoute)
        {
            if (p.Latitude < minLat) minLat = p.Latitude;
            if (p.Latitude > maxLat) maxLat = p.Latitude;
            if (p.Longitude < minLon) minLon = p.Longitude;
            if (p.Longitude > maxLon) maxLon = p.Longitude;
        }

        // Breitengrad-Versatz für den zentralen Breitengrad; der Längengradversatz wird mit cos(lat) verbreitert.
        double centerLat = (minLat + maxLat) / 2.0;
        // One degree of latitude is taken as 111.32 km, so a 5 km corridor pads by about 0.0449°.
        double latPad = corridorKm / 111.32;
        // The cosine is floored at 0.2, so near the poles lonPad grows to at most five times
        // latPad. At 60° the cosine is 0.5, so 5 km gives about 0.0898°.
        double lonPad = corridorKm / (111.32 * Math.Max(0.2, Math.Cos(centerLat * Math.PI / 180.0)));

        var bbox = new BoundingBox(
            new GeoLocation(minLat - latPad, minLon - lonPad),
            new GeoLocation(maxLat + latPad, maxLon + lonPad));

        return LoadSegmentsInBounds(
            getTile, zoom, bbox, log, cancellationToken, includeScenic);
    }

    public static IReadOnlyList<CurvySegment> LoadSegmentsInBounds(
        Func<int, int, int, byte[]> getTile, int zoom, BoundingBox bounds,
        Action<string>? log = null, CancellationToken cancellationToken = default,
        bool includeScenic = false)
    {
        ArgumentNullException.ThrowIfNull(getTile);

        var result = new List<CurvySegment>();
        // A null box yields an empty list rather than an exception.
        if (bounds == null)
            return result;

        double minLat = bounds.SouthWest.Latitude;
        double maxLat = bounds.NorthEast.Latitude;
        double minLon = bounds.SouthWest.Longitude;
        double maxLon = bounds.NorthEast.Longitude;

        // Tiles per axis; zoom 10 gives 1024.
        int n = 1 << zoom;
        // Clamping keeps padded boxes that cross ±180° or the Mercator limits inside 0..n-1.
        int x0 = Math.Clamp(LonToTileX(minLon, zoom), 0, n - 1);
        int x1 = Math.Clamp(LonToTileX(maxLon, zoom), 0, n - 1);
        // The northern edge (maxLat) gives the smaller y, so y0 ≤ y1.
        int y0 = Math.Clamp(LatToTileY(maxLat, zoom), 0, n - 1);       // north = smaller y
        int y1 = Math.Clamp(LatToTileY(minLat, zoom), 0, n - 1);

        // The count uses long so large rectangles cannot overflow int. It is the uncapped count
        // and is used only for the log message.
        long total = (long)(x1 - x0 + 1) * (y1 - y0 + 1);
        if (total > MaxTiles && log is not null)
            log($"ALLANEX: Suchrechteck umfasst {total} Kacheln (z{zoom}) — auf {MaxTiles} gedeckelt");

        int done = 0;
        // The cap does not shrink the box. Tiles are visited row by row from the north-west, and
        // the loops stop after MaxTiles tiles, so a large box loses its southern and eastern
        // tiles.
        for (int ty = y0; ty <= y1 && done < MaxTiles; ty++)
        {
            for (int tx = x0; tx <= x1 && done < MaxTiles; tx++)
            {
                // Throws OperationCanceledException, which discards the segments collected so far.
                cancellationToken.ThrowIfCancellationRequested();
                // The counter is raised before the fetch, so tiles that fail also count toward
                // MaxTiles.
                done++;

                byte[]? bytes;
                try
                {
                    bytes = getTile(zoom, tx, ty);
                }
                catch (Exception ex)
                {
                    // nicht vorhandene Kachel: Lücke, übersprungen
                    if (log is not null)
                        log($"ALLANEX: Kachel z{zoom}/{tx}/{ty} nicht lesbar ({ex.GetType().Name}) — übersprungen");
                    continue;
                }
                // Null or empty tile data is skipped without a log entry.
                if (bytes is null || bytes.Length == 0) continue;

                IReadOnlyList<MvtReader.MvtLineString> lines;
                try
                {
                    lines = MvtReader.ReadLineStrings(bytes, CurvyLayerName, zoom, tx, ty);
                }
                catch (Exception ex)
                {
                    // beschädigte Kachel überspringen, nie den gesamten Durchgang abbrechen
                    if (log is not null)
                        log($"ALLANEX: Kachel z{zoom}/{tx}/{ty} nicht dekodierbar ({ex.GetType().Name}) — übersprungen");
                    // If the curvy layer fails to decode, the scenic layer of the same tile is
                    // also skipped.
                    continue;
                }

                foreach (var line in lines)
                {
                    // A line needs at least two points to form a segment.
                    if (line.Points.Count < 2) continue;
                    result.Add(new CurvySegment(
                        line.Points,
                        TierOf(line.Properties),
                        CurvatureOf(line.Properties)));
                }

                if (includeScenic)
                    AddScenicSegments(result, bytes, zoom, tx, ty, log);
            }
        }

        return result;
    }

    private static void AddScenicSegments(List<CurvySegment> result, byte[] bytes,
        int zoom, int tx, int ty, Action<string>? log)
    {
        IReadOnlyList<MvtReader.MvtLineString> scenicLines;
        try
        {
            scenicLines = MvtReader.ReadLineStrings(bytes, ScenicLayerName, zoom, tx, ty);
        }
        catch (Exception ex)
        {
            // gleiche Fehlertoleranz wie curvy
            if (log is not null)
                log($"ALLANEX: Scenic-Ebene z{zoom}/{tx}/{ty} nicht dekodierbar ({ex.GetType().Name}) — übersprungen");
            return;
        }

        foreach (var line in scenicLines)
        {
            // Rank is truncated toward zero, so a value of 2.7 becomes 2. A missing rank reads as
            // 0, and the line is dropped.
            int rank = (int)NumberOf(line.Properties, "rank");
            if (line.Points.Count < 2 || rank <= 0) continue;
            // Scenic segments carry an empty tier and use the score as their curvature value.
            result.Add(new CurvySegment(line.Points, string.Empty, NumberOf(line.Properties, "score"), rank));
        }
    }

    // Wert wird unverändert durchgereicht — kein Casing, kein Trimming.
    private static string TierOf(IReadOnlyDictionary<string, object?> props)
        => props.TryGetValue("tier", out var v) && v is not null
            ? (Convert.ToString(v, CultureInfo.InvariantCulture) ?? string.Empty)
            : string.Empty;

    private static double CurvatureOf(IReadOnlyDictionary<string, object?> props) => NumberOf(props, "curvature");

    // Zahlen-Property-Wert tolerant gegenüber Double, Float, Long, Int oder String.
    // Unlesbarer/fehlender Wert ist 0.0.
    private static double NumberOf(IReadOnlyDictionary<string, object?> props, string name)
    {
        if (!props.TryGetValue(name, out var v) || v is null)
            return 0.0;

        // Booleans and unknown types read as 0.0. Strings are parsed with the invariant culture,
        // so "1.5" gives 1.5 while "1,5" fails and gives 0.0.
        return v switch
        {
            double d => d,
            float f => f,
            long l => l,
            int i => i,
            bool => 0.0,
            string s => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var r) ? r : 0.0,
            _ => 0.0,
        };
    }

    /// <summary>
    /// Slippy-map column: at zoom 10, longitude -180 gives 0 and longitude 0 gives 512.
    /// </summary>
    internal static int LonToTileX(double lon, int zoom)
        => (int)Math.Floor((lon + 180.0) / 360.0 * (1 << zoom));

    internal static int LatToTileY(double lat, int zoom)
    {
        // The clamp to the Web Mercator limit keeps tan and cos finite at the poles.
        double latRad = Math.Clamp(lat, -85.05112878, 85.05112878) * Math.PI / 180.0;
        // Latitude 0 gives floor(0.5 * n), which is 512 at zoom 10.
        return (int)Math.Floor((1.0 - Math.Log(Math.Tan(latRad) + 1.0 / Math.Cos(latRad)) / Math.PI) / 2.0 * (1 << zoom));
    }
}
