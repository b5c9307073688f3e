/*
 * Collects "curvy" line segments from vector tiles, either for a latitude/longitude rectangle or
 * for a base route. For a route, its bounding box is widened by a corridor in kilometres and
 * passed on to the rectangle loader. The rectangle is mapped to an XYZ tile range with the Web
 * Mercator formulas. Each tile is fetched through the caller's callback and decoded for the
 * "curvy" layer, and each line with at least two points becomes a CurvySegment with tier and
 * curvature read from its attributes. Tiles that cannot be read or decoded are logged and skipped.
 * Records for double-driving options and events sit alongside.
 */
using System.Globalization;
using CalleLin.Core.Models;
using CalleLin.Core.OfflineMaps;

namespace CalleLin.Core.Routing.Allanex;

/// <summary>
/// Lädt die Linienebene "curvy" (Kurvenstrecken) aus Vektorkacheln, die über einen
/// Kachel-Lieferanten (zoom, x, y) bereitgestellt werden.
/// </summary>
public static class AllanexCurvySegmentLoader
{
    /// <summary>
    /// Empfohlene Kacheltiefe für die "curvy"-Ebene.
    /// </summary>
    public const int PreferredZoom = 10;

    /// <summary>Gesuchte Vektor-Ebene.</summary>
    public const string CurvyLayerName = "curvy";

    // Deckel gegen pathologische Suchrechtecke.
    public const int MaxTiles = 1024;

    /// <summary>
    /// Lädt alle Kurvensegmente der Ebene "curvy" aus den Kacheln, die das Suchrechteck
    /// <paramref name="bounds"/> überdecken (höchstens <see cref="MaxTiles"/> Kacheln).
    /// </summary>
    public static IReadOnlyList<CurvySegment> LoadSegmentsInBounds(
        Func<int, int, int, byte[]?> getTile,
        int zoom, BoundingBox bounds,
        Action<string>? log = null,
        CancellationToken cancellationToken = default)
    {
        if (getTile is null) throw new ArgumentNullException(nameof(getTile));

        var result = new List<CurvySegment>();
        // A null rectangle yields an empty list rather than an exception, unlike a null callback.
        if (bounds is null) return result;

        var south = bounds.SouthWest.Latitude;
        var north = bounds.NorthEast.Latitude;
        var west = bounds.SouthWest.Longitude;
        var east = bounds.NorthEast.Longitude;

        // tileCount is 2^zoom, e.g. 1024 per axis at zoom 10. Clamping pulls coordinates beyond
        // the world edge onto the last valid index, e.g. longitude 180 gives 1024, clamped to
        // 1023.
        var tileCount = 1 << zoom;
        var minTileX = Math.Clamp(LonToTileX(west, zoom), 0, tileCount - 1);
        var maxTileX = Math.Clamp(LonToTileX(east, zoom), 0, tileCount - 1);
        var minTileY = Math.Clamp(LatToTileY(north, zoom), 0, tileCount - 1); // oben (kleine Y)
        var maxTileY = Math.Clamp(LatToTileY(south, zoom), 0, tileCount - 1); // unten (große Y)

        // Computed as long so wide ranges at high zoom cannot overflow int, e.g. 65536 × 65536 at
        // zoom 16.
        var totalTiles = (long)(maxTileX - minTileX + 1) * (maxTileY - minTileY + 1);
        if (totalTiles > MaxTiles && log is not null)
            log($"ALLANEX: Suchrechteck umfasst {totalTiles} Kacheln (z{zoom}) — auf {MaxTiles} gedeckelt");

        int tilesRead = 0;
        // The cap is enforced by counting, row by row from the north-west corner, so surplus
        // southern and eastern tiles are dropped. For 40 × 40 tiles, 25 full rows plus 24 tiles of
        // row 26 are read, giving 1024.
        for (var ty = minTileY; ty <= maxTileY && tilesRead < MaxTiles; ty++)
        {
            for (var tx = minTileX; tx <= maxTileX && tilesRead < MaxTiles; tx++)
            {
                // Kooperativer Abbruch je Kachel.
                cancellationToken.ThrowIfCancellationRequested();
                // Counted before fetching, so failed and empty tiles also use up the cap.
                tilesRead++;

                byte[]? bytes;
                // Any exception from the callback is logged and skipped, including a cancellation
                // it throws itself. Only the token check above ends the loop.
                try { bytes = getTile(zoom, tx, ty); }
                catch (Exception ex)
                {
                    // Vereinzelte nicht lesbare Kachel ist kein Abbruchgrund.
                    log?.Invoke($"ALLANEX: Kachel z{zoom}/{tx}/{ty} nicht lesbar ({ex.GetType().Name}) — übersprungen");
                    continue;
                }

                // A null or zero-length result means no tile and is skipped without a log entry.
                if (bytes is not { Length: > 0 }) continue;

                IReadOnlyList<MvtReader.MvtLineString> lineStrings;
                try { lineStrings = MvtReader.ReadLineStrings(bytes, CurvyLayerName, zoom, tx, ty); }
                catch (Exception ex)
                {
                    // Nicht dekodierbare Kachel überspringen, Nachbarkacheln bleiben erhalten.
                    log?.Invoke($"ALLANEX: Kachel z{zoom}/{tx}/{ty} nicht dekodierbar ({ex.GetType().Name}) — übersprungen");
                    continue;
                }

                foreach (var ls in lineStrings)
                {
                    // A line needs two points, so single-point geometries are dropped.
                    if (ls.Points.Count < 2) continue;
                    result.Add(new CurvySegment(ls.Points, TierOf(ls.Properties), CurvatureOf(ls.Properties)));
                }
            }
        }

        return result;
    }

    public static IReadOnlyList<CurvySegment> LoadSegments(
        Func<int, int, int, byte[]?> getTile,
        int zoom,
        IReadOnlyList<GeoLocation> baseRoute,
        double corridorKm,
        Action<string>? log = null,
        CancellationToken cancellationToken = default)
    {
        if (getTile is null) throw new ArgumentNullException(nameof(getTile));
        // A null or empty route returns an empty list without fetching any tile.
        if (baseRoute is not { Count: > 0 }) return new List<CurvySegment>();

        var minLat = double.MaxValue; var maxLat = double.MinValue;
        var minLon = double.MaxValue; var maxLon = double.MinValue;
        foreach (var p in baseRoute)
        {
            if (p.Latitude < minLat) minLat = p.Latitude;
            if (p.Latitude > maxLat) maxLat = p.Latitude;
            if (p.Longitude < minLon) minLon = p.Longitude;
            if (p.Longitude > maxLon) maxLon = p.Longitude;
        }

        var midLat = (minLat + maxLat) / 2.0;
        // One degree of latitude is taken as 111.32 km, and a degree of longitude shrinks with
        // cos(latitude). For 5 km at 60°, the latitude pad is about 0.045° and the longitude pad
        // about 0.090°. The 0.2 floor limits the longitude pad to five times the latitude pad near
        // the poles.
        var corridorLat = corridorKm / 111.32;
        var corridorLon = corridorKm / (111.32 * Math.Max(0.2, Math.Cos(midLat * Math.PI / 180.0)));

        var south = minLat - corridorLat;
        var north = maxLat + corridorLat;
        var west = minLon - corridorLon;
        var east = maxLon + corridorLon;

        var bounds = new BoundingBox(new GeoLocation(south, west), new GeoLocation(north, east));
        return LoadSegmentsInBounds(getTile, zoom, bounds, log, cancellationToken);
    }

    // Attribut "tier". Fehlend → leer.
    private static string TierOf(IReadOnlyDictionary<string, object> props)
    {
        // Invariant culture renders numeric tiers with a dot. A null conversion result falls back
        // to empty.
        return props.TryGetValue("tier", out var t)
            ? Convert.ToString(t, CultureInfo.InvariantCulture) ?? string.Empty
            : string.Empty;
    }

    // Attribut "curvature". Fehlend oder nicht numerisch → 0.
    private static double CurvatureOf(IReadOnlyDictionary<string, object> props)
    {
        if (!props.TryGetValue("curvature", out var v) || v is null) return 0.0;
        // Only double, long and string are read, so int or float values give 0. "3.5" parses to
        // 3.5, but "3,5" fails, because NumberStyles.Float does not allow thousands separators,
        // and gives 0.
        return v switch
        {
            double d => d,
            long l => l,
            bool => 0.0,
            string s => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var pd) ? pd : 0.0,
            _ => 0.0,
        };
    }

    // XYZ-Kachelindex für einen Längen- bzw. Breitengrad.
    internal static int LonToTileX(double lon, int zoom)
        => (int)Math.Floor((lon + 180.0) / 360.0 * (1 << zoom));

    internal static int LatToTileY(double lat, int zoom)
    {
        // ±85.05112878 is the edge of the square Web Mercator world. There y reaches 0 in the
        // north and 2^zoom in the south, and the caller clamps the latter.
        var clampedLat = Math.Clamp(lat, -85.05112878, 85.05112878);
        var latRad = clampedLat * Math.PI / 180.0;
        // y = (1 − ln(tan φ + sec φ)/π)/2 · 2^zoom. For latitude 0 the logarithm is 0, giving 512
        // at zoom 10.
        return (int)Math.Floor((1.0 - Math.Log(Math.Tan(latRad) + 1.0 / Math.Cos(latRad)) / Math.PI) / 2.0 * (1 << zoom));
    }
}

/// <summary>Optionen für das Allanex-Doppelfahren-Matching.</summary>
public sealed record AllanexDoubleDrivingOptions
{
    /// <summary>
    /// Init-only defaults let callers override single values with an initializer or a
    /// with-expression. The record itself checks none of them.
    /// </summary>
    public double SampleStepMeters { get; init; } = 20.0;

    public double CellSizeMeters { get; init; } = 25.0;

    public double MaxPairDistanceMeters { get; init; } = 15.0;
    public double CollinearMaxAngleDeg { get; init; } = 25.0;
    public double MinArcSeparationMeters { get; init; } = 30.0;

    public double MaxClusterGapMeters { get; init; } = 50.0;

    public double MinEventLengthMeters { get; init; } = 150.0;
}

/// <summary>Ein Doppelfahrt-Ereignis aus dem Matching.</summary>
public sealed record AllanexDoubleDrivingEvent(
    GeoLocation MidPoint,
    double DoubledLengthMeters,
    double FirstPassStartArcMeters,
    double FirstPassEndArcMeters,
    double SecondPassStartArcMeters,
    double SecondPassEndArcMeters,
    bool OppositeDirection)
{
    /// <summary>
    /// Returns the first pass's start arc as stored, without comparing it to the other arc values.
    /// </summary>
    public double MinArcMeters => FirstPassStartArcMeters;
}
