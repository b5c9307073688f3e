/*
 * Resolves the road surface under each point of a GPS track from OpenStreetMap ways. Data flows
 * from a bounding box or tiles for the track, through the Overpass query, the body check and
 * parsing, to an optional trim of the ways to a corridor of 0.01° cells around the track.
 * BuildSurfacePoints then indexes the ways in a grid and gives each point the surface tag of its
 * nearest way when that way lies under 40 m away. Finish groups equal neighbours into segments,
 * folds short ones into the one before, and writes the result back into the same point list. All
 * members are static and share no state.
 */
using System.Globalization;
using System.Text;
using Newtonsoft.Json;

using DorsaTia.Core.Models;

namespace DorsaTia.Core.Maps;

public static class SurfaceResolverLogik
{
    /// <summary>
    /// One cell of the grid built by BuildWaySpatialIndex: the cell's rectangle in degrees and
    /// every way whose bounding box overlaps it, so one way can sit in several buckets.
    /// </summary>
    public sealed class WayBucketIndex
    {
        /// <summary>
        /// Cell edges are the whole extent's minimum plus i or i + 1 steps, not the way's own box;
        /// MatchSurface widens them by KorridorSaum when picking candidates.
        /// </summary>
        public double MinLat;
        public double MinLon;
        public double MaxLat;
        public double MaxLon;
        public List<OsmWay> Ways = new();
    }

    /// <summary>
    /// Tile edge in degrees; TileIndices, TileFileName and SurfaceTileAnzeige always use this size,
    /// while TilesFor may enlarge it for a query.
    /// </summary>
    public const double DefaultTileSize = 0.5;
    /// <summary>
    /// Tile count above which TilesFor switches to larger tiles.
    /// </summary>
    public const int DefaultMaxTiles = 25;

    /// <summary>Optimierung A: Maximale Distanz für MatchSurface in Metern (Punkt zu Wegachse).
    /// Liegt der Track mehr als diese Distanz vom nächsten OSM-Weg entfernt, gilt die Oberfläche als unbekannt.</summary>
    public const double MaxDistMeters = 40.0;

    /// <summary>Optimierung B: Gitter-Zellgröße in Grad (≈ 1 km im Ostseeraum).
    /// Jeder Punkt wird einer Zelle dieser Größe zugeordnet; nur Wege in belegten Zellen (plus Saum) werden geladen.</summary>
    public const double KorridorZelle = 0.01;

    /// <summary>Optimierung B: Saum um den Track in Grad (≈ 1 km).
    /// Wege min. 1 km außerhalb des Tracks werden verworfen, da aus der Ferne niemand auf dem Track liegt.</summary>
    public const double KorridorSaum = 0.01;

    // ---------------------------------------------------------------
    // BBox
    // ---------------------------------------------------------------

    public static (double minLat, double minLon, double maxLat, double maxLon)
        GetBoundingBox(IReadOnlyList<GeoLocation> points)
    {
        // Null or empty input throws rather than returning an empty box. Each of the four extremes
        // comes from its own pass over the list, so point order does not matter.
        if (points == null || points.Count == 0)
            throw new ArgumentException("Keine Punkte.", nameof(points));

        double minLat = points.Min(p => p.Latitude);
        double minLon = points.Min(p => p.Longitude);
        double maxLat = points.Max(p => p.Latitude);
        double maxLon = points.Max(p => p.Longitude);

        return (minLat, minLon, maxLat, maxLon);
    }

    // ---------------------------------------------------------------
    // Kachelung
    // ---------------------------------------------------------------

    public static IEnumerable<(double minLat, double minLon, double maxLat, double maxLon)>
        SplitBoundingBox(double minLat, double minLon, double maxLat, double maxLon, double tileSize)
    {
        // Zero or negative sizes are rejected, since the loops below would never advance.
        if (tileSize <= 0)
            throw new ArgumentOutOfRangeException(nameof(tileSize));

        // Tiles are aligned to multiples of tileSize, not to the box, so the same area always
        // yields the same tile edges. Example with size 0.5: minLat 54.3 starts at 54.0, and with
        // maxLat 54.9 the loop emits rows 54.0 and 54.5 and stops at 55.0.
        double startLat = Math.Floor(minLat / tileSize) * tileSize;
        double startLon = Math.Floor(minLon / tileSize) * tileSize;

        // The strict < means no tile starts on a max that lies exactly on a grid line, and a box
        // with min equal to max on a grid line yields no tiles at all; tiles are produced lazily,
        // latitude in the outer loop.
        for (double lat = startLat; lat < maxLat; lat += tileSize)
        for (double lon = startLon; lon < maxLon; lon += tileSize)
            yield return (lat, lon, lat + tileSize, lon + tileSize);
    }

    /// <summary>
    /// Berechnet Kacheln; vergrößert die Kachelgröße, wenn die Kachelung die Obergrenze überschreitet.
    /// </summary>
    public static (List<(double minLat, double minLon, double maxLat, double maxLon)> tiles, double usedTileSize)
        TilesFor(
            (double minLat, double minLon, double maxLat, double maxLon) bbox,
            double tileSize)
    {
        // Example: a box needing 100 tiles of 0.5° exceeds 25, so factor = ceil(sqrt(100 / 25)) =
        // 2 and the box is split again with 1.0° tiles; 60 tiles gives ceil(sqrt(2.4)) = 2 as
        // well.
        var tiles = SplitBoundingBox(bbox.minLat, bbox.minLon, bbox.maxLat, bbox.maxLon, tileSize).ToList();

        if (tiles.Count > DefaultMaxTiles)
        {
            double factor = Math.Ceiling(Math.Sqrt((double)tiles.Count / DefaultMaxTiles));
            double adaptiveSize = tileSize * factor;

            tiles = SplitBoundingBox(bbox.minLat, bbox.minLon, bbox.maxLat, bbox.maxLon, adaptiveSize)
                .ToList();

            return (tiles, adaptiveSize);
        }

        return (tiles, tileSize);
    }

    /// <summary>Erzeugt pro Tracksegment eine BBox (minLat,minLon,maxLat,maxLon) mit Puffer (Grad).</summary>
    public static IEnumerable<(double minLat, double minLon, double maxLat, double maxLon)>
        BuildSegmentBBoxes(
            IReadOnlyList<GeoLocation> points,
            double bufferDegrees)
    {
        // Fewer than two points give no boxes; otherwise there is one box per consecutive pair, so
        // n points yield n − 1 boxes, each widened by bufferDegrees on all four sides.
        if (points.Count < 2) yield break;

        for (int i = 0; i < points.Count - 1; i++)
        {
            var a = points[i];
            var b = points[i + 1];

            yield return (
                Math.Min(a.Latitude, b.Latitude) - bufferDegrees,
                Math.Min(a.Longitude, b.Longitude) - bufferDegrees,
                Math.Max(a.Latitude, b.Latitude) + bufferDegrees,
                Math.Max(a.Longitude, b.Longitude) + bufferDegrees
            );
        }
    }

    /// <summary>
    /// Maps a tile's lower-left corner to integer grid indices at the fixed 0.5° size; Floor keeps
    /// negative coordinates consistent, e.g. 54.3 gives 108 and −0.2 gives −1 rather than 0.
    /// </summary>
    public static (int tileIndexLat, int tileIndexLon)
        TileIndices(double minLat, double minLon)
    {
        return (
            (int)Math.Floor(minLat / DefaultTileSize),
            (int)Math.Floor(minLon / DefaultTileSize)
        );
    }

    /// <summary>
    /// Names a tile file after its key at the fixed 0.5° size plus ".json", the same form
    /// SurfaceTileOrdner.PfadZu appends to a key.
    /// </summary>
    public static string TileFileName(double minLat, double minLon)
    {
        return SurfaceTileGrid.TileKey(minLat, minLon, DefaultTileSize) + ".json";
    }

    // ---------------------------------------------------------------
    // Overpass
    // ---------------------------------------------------------------

    public static string BuildOverpassQuery(
        double minLat,
        double minLon,
        double maxLat,
        double maxLon)
    {
        // Invariant culture forces a dot as decimal separator; under a German culture ToString
        // would write a comma and the coordinates would not parse as numbers in the query.
        var c = CultureInfo.InvariantCulture;

        StringBuilder sb = new StringBuilder();

        // Overpass QL with JSON output and a 25-second server timeout, selecting only ways that
        // carry both a surface and a highway tag; the bbox filter takes south, west, north, east,
        // which is the minLat, minLon, maxLat, maxLon order below, and "out geom" puts node
        // coordinates into each way for ParseWays to read as Geometry.
        sb.AppendLine("[out:json][timeout:25];");
        sb.AppendLine("way");
        sb.AppendLine("  [\"surface\"]");
        sb.AppendLine("  [\"highway\"]");
        sb.AppendLine($"  ({minLat.ToString(c)},");
        sb.AppendLine($"   {minLon.ToString(c)},");
        sb.AppendLine($"   {maxLat.ToString(c)},");
        sb.AppendLine($"   {maxLon.ToString(c)});");
        sb.AppendLine("out geom;");

        return sb.ToString();
    }

    /// <summary>
    /// Flags bodies that cannot be way JSON: empty or whitespace, anything starting with '&lt;'
    /// such as an XML or HTML page, or text containing the "OSM3S Response" marker.
    /// </summary>
    public static bool IsNonJsonResponse(string body)
    {
        return string.IsNullOrWhiteSpace(body)
               || body.TrimStart().StartsWith("<", StringComparison.Ordinal)
               || body.Contains("OSM3S Response", StringComparison.Ordinal);
    }

    public static List<OsmWay> ParseWays(string json)
    {
        // Empty input, malformed JSON and a missing elements array all give an empty list, so a
        // caller cannot tell a failed parse from an area without ways.
        if (string.IsNullOrWhiteSpace(json))
            return new List<OsmWay>();

        try
        {
            var data = JsonConvert.DeserializeObject<OsmRoot>(json);

            // Only elements typed "way" are kept; other element types in the response are dropped.
            return data?.Elements?
                .Where(e => e.Type == "way")
                .ToList()
                ?? new List<OsmWay>();
        }
        catch (Exception)
        {
            return new List<OsmWay>();
        }
    }

    // ---------------------------------------------------------------
    // Optimierung B: Korridor — nur Wege im Umkreis des Tracks laden
    // ---------------------------------------------------------------

    /// <summary>Gitterzellen, die von Track-Punkten belegt sind (KorridorZelle-Raster).</summary>
    public static HashSet<(int latIdx, int lonIdx)>
        KorridorZellen(IReadOnlyList<GeoLocation> points)
    {
        // Each point lands in cell (floor(lat / 0.01), floor(lon / 0.01)); e.g. 54.3215, 10.1347
        // gives (5432, 1013). Points sharing a cell collapse, so the set size is the number of
        // distinct cells, not of points.
        var zellen = new HashSet<(int, int)>();
        foreach (var p in points)
            zellen.Add((
                (int)Math.Floor(p.Latitude  / KorridorZelle),
                (int)Math.Floor(p.Longitude / KorridorZelle)));
        return zellen;
    }

    /// <summary>
    /// Behält nur Wege, deren BBox (mit KorridorSaum-Expansion) mindestens eine
    /// Gitterzelle mit einem Track-Punkt schneidet. Wege, deren BBox mehr als
    /// maxZellen Zellen umfasst, werden ohne Prüfung behalten.
    /// </summary>
    public static List<OsmWay> WegeImKorridor(
        List<OsmWay> ways,
        HashSet<(int latIdx, int lonIdx)> zellen,
        int maxZellen = 2500)
    {
        // An empty way list or an empty cell set returns an empty list, so with no track cells
        // every way is dropped.
        var ergebnis = new List<OsmWay>();
        if (ways == null || ways.Count == 0 || zellen.Count == 0)
            return ergebnis;

        foreach (var way in ways)
        {
            var geo = way.Geometry;
            // Ways without geometry are dropped, since they have no extent to test.
            if (geo == null || geo.Count == 0) continue;

            // The way's extent is found in one pass; the MaxValue and MinValue seeds are replaced
            // by the first point.
            double wayMinLat = double.MaxValue, wayMaxLat = double.MinValue;
            double wayMinLon = double.MaxValue, wayMaxLon = double.MinValue;
            foreach (var p in geo)
            {
                if (p.Lat < wayMinLat) wayMinLat = p.Lat;
                if (p.Lat > wayMaxLat) wayMaxLat = p.Lat;
                if (p.Lon < wayMinLon) wayMinLon = p.Lon;
                if (p.Lon > wayMaxLon) wayMaxLon = p.Lon;
            }

            // The way box is widened by KorridorSaum on each side and turned into an inclusive
            // range of cell indices. Example: latitudes 54.3032 to 54.3057 widen to 54.2932 to
            // 54.3157, giving rows 5429 through 5431.
            int lat0 = (int)Math.Floor((wayMinLat - KorridorSaum) / KorridorZelle);
            int lat1 = (int)Math.Floor((wayMaxLat + KorridorSaum) / KorridorZelle);
            int lon0 = (int)Math.Floor((wayMinLon - KorridorSaum) / KorridorZelle);
            int lon1 = (int)Math.Floor((wayMaxLon + KorridorSaum) / KorridorZelle);

            // Sehr großer Weg: ohne Zellprüfung behalten
            if ((long)(lat1 - lat0 + 1) * (lon1 - lon0 + 1) > maxZellen)
            {
                // The cell count above is multiplied in long so a huge range cannot overflow
                // before the comparison; above maxZellen (2500 by default, 50 × 50) the way is
                // kept unchecked, which bounds the work spent per way.
                ergebnis.Add(way);
                continue;
            }

            // Scans the widened range for any occupied cell; the inner break leaves the row, and
            // the !imKorridor test stops the outer loop.
            bool imKorridor = false;
            for (int li = lat0; li <= lat1 && !imKorridor; li++)
            for (int lj = lon0; lj <= lon1; lj++)
            {
                if (zellen.Contains((li, lj)))
                {
                    imKorridor = true;
                    break;
                }
            }

            if (imKorridor)
                ergebnis.Add(way);
        }

        return ergebnis;
    }

    // ---------------------------------------------------------------
    // Optimierung A: Gitter-Bucket-Index für schnelles Matching
    // ---------------------------------------------------------------

    /// <summary>
    /// Organisiert Wege in einem Gitter für schnellen Zugriff.
    /// Das Gitter teilt die Gesamt-BBox der Wege in gridSize × gridSize Zellen.
    /// </summary>
    public static List<WayBucketIndex> BuildWaySpatialIndex(List<OsmWay> ways, int gridSize = 50)
    {
        // Null or empty input, or ways whose geometries are all null or empty, give an empty
        // index, which MatchSurface answers by scanning all ways.
        var buckets = new List<WayBucketIndex>();
        if (ways == null || ways.Count == 0)
            return buckets;

        // Alle Wegpunkte sammeln, um Grenzen des Gitters zu bestimmen
        var allPoints = ways.SelectMany(w => w.Geometry ?? new List<OsmPoint>()).ToList();
        if (allPoints.Count == 0)
            return buckets;

        // The grid spans the extent of all way points together, so with gridSize 50 a 0.5°
        // latitude span gives 0.01° rows.
        double minLat = allPoints.Min(p => p.Lat);
        double maxLat = allPoints.Max(p => p.Lat);
        double minLon = allPoints.Min(p => p.Lon);
        double maxLon = allPoints.Max(p => p.Lon);

        // Gittergröße in Grad berechnen (basierend auf gewünschter Gitter-Dimension)
        double latStep = Math.Max(0.0001, (maxLat - minLat) / gridSize);
        // The 0.0001° floor keeps the step positive when all points share a latitude or longitude,
        // where the span and so the divisor would be zero.
        double lonStep = Math.Max(0.0001, (maxLon - minLon) / gridSize);

        // Dictionary von Zelle → WayBucketIndex für schnelle Lookups
        var cellIndex = new Dictionary<(int, int), WayBucketIndex>();

        // Für jeden Weg: BBox berechnen und in alle betroffenen Zellen einordnen
        foreach (var way in ways)
        {
            if (way.Geometry == null || way.Geometry.Count == 0)
                continue;

            double wayMinLat = way.Geometry.Min(p => p.Lat);
            double wayMaxLat = way.Geometry.Max(p => p.Lat);
            double wayMinLon = way.Geometry.Min(p => p.Lon);
            double wayMaxLon = way.Geometry.Max(p => p.Lon);

            // Cell ranges are measured from the whole extent's minimum; a way touching the maximum
            // edge can reach index gridSize, one past the last nominal row, because Floor((max −
            // min) / step) equals gridSize there.
            int cellLatMin = (int)Math.Floor((wayMinLat - minLat) / latStep);
            int cellLatMax = (int)Math.Floor((wayMaxLat - minLat) / latStep);
            int cellLonMin = (int)Math.Floor((wayMinLon - minLon) / lonStep);
            int cellLonMax = (int)Math.Floor((wayMaxLon - minLon) / lonStep);

            for (int i = cellLatMin; i <= cellLatMax; i++)
            {
                for (int j = cellLonMin; j <= cellLonMax; j++)
                {
                    var key = (i, j);
                    // Buckets are created on demand, so only cells touched by some way exist; a
                    // way joins every cell its box overlaps, so long ways appear in many buckets.
                    if (!cellIndex.TryGetValue(key, out var bucket))
                    {
                        bucket = new WayBucketIndex
                        {
                            MinLat = minLat + i * latStep,
                            MaxLat = minLat + (i + 1) * latStep,
                            MinLon = minLon + j * lonStep,
                            MaxLon = minLon + (j + 1) * lonStep
                        };
                        cellIndex[key] = bucket;
                    }

                    bucket.Ways.Add(way);
                }
            }
        }

        // Only the buckets are returned, without their cell keys, so MatchSurface tests every
        // bucket's rectangle instead of looking a cell up directly.
        return cellIndex.Values.ToList();
    }

    /// <summary>
    /// Returns the surface of the single nearest way, measured to each of its segments, and only
    /// when that distance is under MaxDistMeters; a nearest way without a surface tag, or with an
    /// unlisted value, gives Unknown even when another tagged way lies close.
    /// </summary>
    public static SurfaceEnum MatchSurface(
        GeoLocation point,
        List<OsmWay> ways,
        List<WayBucketIndex> index)
    {
        OsmWay? bestWay = null;
        double bestDist = double.MaxValue;

        // Optimierung A & B: Verwende Index falls vorhanden, sonst fallback zu brute-force
        IEnumerable<OsmWay> candidateWays = ways;
        
        // With a non-empty index, candidates are the ways of every bucket whose rectangle, widened
        // by KorridorSaum (0.01°, far more than 40 m), contains the point; Distinct removes the
        // copies of ways held by several matching buckets. A null or empty index falls back to all
        // ways.
        if (index != null && index.Count > 0)
        {
            // Sammle nur Wege aus Buckets, die nahe genug am Punkt sind
            candidateWays = index
                .Where(b => point.Latitude >= b.MinLat - KorridorSaum &&
                            point.Latitude <= b.MaxLat + KorridorSaum &&
                            point.Longitude >= b.MinLon - KorridorSaum &&
                            point.Longitude <= b.MaxLon + KorridorSaum)
                .SelectMany(b => b.Ways)
                .Distinct();
        }

        foreach (var way in candidateWays)
        {
            var geo = way.Geometry;
            // Ways with fewer than two points have no segment to measure.
            if (geo == null || geo.Count < 2)
                continue;

            for (int i = 0; i < geo.Count - 1; i++)
            {
                var p1 = geo[i];
                var p2 = geo[i + 1];

                double dist = DistancePointToSegment(
                    point.Latitude,
                    point.Longitude,
                    p1.Lat,
                    p1.Lon,
                    p2.Lat,
                    p2.Lon);

                // Strict < keeps the first way found on a tie.
                if (dist < bestDist)
                {
                    bestDist = dist;
                    bestWay = way;
                }
            }
        }

        // Optimierung A: Nur wenn Distanz unter MaxDistMeters, Oberfläche zuordnen
        if (bestWay != null && bestDist < MaxDistMeters)
        {
            if (bestWay.Tags != null && bestWay.Tags.TryGetValue("surface", out var surface))
                return MapSurface(surface);
        }

        return SurfaceEnum.Unknown;
    }

    /// <summary>
    /// Reine Berechnung ohne IO: ordnet 1:1 jedem Track-Punkt eine
    /// Untergrund-Art zu (kein Geglätte, keine Segmente).
    /// Optimiert mit Gitter-basierter räumlicher Index (50×50 in BBox).
    /// </summary>
    public static List<SurfacePoint> BuildSurfacePoints(
        IReadOnlyList<GeoLocation> points,
        List<OsmWay> ways)
    {
        // Optimierung A: Index einmalig aufbauen (50×50 Gitter)
        var index = BuildWaySpatialIndex(ways, gridSize: 50);
        
        // The index is built once per call and shared by all point lookups, so its cost is paid
        // once per track rather than per point. The output has one entry per input point, in
        // order, with Index equal to its position; smoothing is left to Finish.
        var result = new List<SurfacePoint>(points.Count);

        for (int i = 0; i < points.Count; i++)
        {
            var p = points[i];

            result.Add(new SurfacePoint
            {
                Index     = i,
                Latitude  = p.Latitude,
                Longitude = p.Longitude,
                Surface   = MatchSurface(p, ways, index)
            });
        }

        return result;
    }

    /// <summary>
    /// Splits the list into runs of equal Surface, each becoming one segment with inclusive start
    /// and end indices. Example: surfaces A, A, B, B, B, A give segments 0–1 A, 2–4 B and 5–5 A. An
    /// empty list gives no segments.
    /// </summary>
    public static List<SurfaceSegment> BuildSegments(List<SurfacePoint> points)
    {
        var result = new List<SurfaceSegment>();
        if (points.Count == 0)
            return result;

        int start = 0;

        for (int i = 1; i < points.Count; i++)
        {
            if (points[i].Surface != points[start].Surface)
            {
                result.Add(CreateSegment(points, start, i - 1));
                start = i;
            }
        }

        // The last run is never closed inside the loop, so it is added here.
        result.Add(CreateSegment(points, start, points.Count - 1));
        return result;
    }

    private static SurfaceSegment CreateSegment(
        List<SurfacePoint> pts,
        int start,
        int end)
    {
        return new SurfaceSegment
        {
            Surface      = pts[start].Surface,
            StartIndex   = start,
            EndIndex     = end,
            LengthMeters = ComputeSegmentLength(pts, start, end)
        };
    }

    /// <summary>
    /// Sums Haversine distances between consecutive points from start to end inclusive; a one-point
    /// segment has length 0, and the gap from a segment's last point to the next segment's first
    /// point counts toward neither.
    /// </summary>
    public static double ComputeSegmentLength(
        List<SurfacePoint> pts,
        int start,
        int end)
    {
        double len = 0;

        for (int i = start; i < end; i++)
        {
            len += Haversine(
                pts[i].Latitude,
                pts[i].Longitude,
                pts[i + 1].Latitude,
                pts[i + 1].Longitude);
        }

        return len;
    }

    /// <summary>
    /// Walks segments in order; one shorter than minLength is merged into the last kept segment by
    /// extending its end index and adding its length, so ApplySegmentsToPoints later gives its
    /// points that segment's surface. The first segment is always kept even if short, and only the
    /// current segment's length is compared, so a chain of short segments can all fold into one.
    /// </summary>
    public static List<SurfaceSegment> SmoothSegments(
        List<SurfaceSegment> segs,
        double minLength = 80.0)
    {
        var out_ = new List<SurfaceSegment>();

        foreach (var cur in segs)
        {
            if (cur.LengthMeters < minLength && out_.Count > 0)
            {
                var prev = out_[^1];
                prev.EndIndex      = cur.EndIndex;
                prev.LengthMeters += cur.LengthMeters;
            }
            else
            {
                out_.Add(cur);
            }
        }

        return out_;
    }

    /// <summary>
    /// Minimum segment length in meters for SmoothSegments: segmentCount / 5 in integer division,
    /// but at least 10. Example: 30 segments give 6, raised to 10 m; 200 segments give 40 m. More
    /// fragmented tracks thus get stronger smoothing.
    /// </summary>
    public static double SmootheningFor(int segmentCount)
    {
        int factor = segmentCount / 5;
        return factor > 10 ? factor : 10;
    }

    /// <summary>
    /// Overwrites the Surface of every point in each segment's inclusive range; indices must lie
    /// within the list, and after SmoothSegments the ranges together still cover the whole track.
    /// </summary>
    public static void ApplySegmentsToPoints(
        List<SurfacePoint> points,
        List<SurfaceSegment> segs)
    {
        foreach (var seg in segs)
        {
            for (int i = seg.StartIndex; i <= seg.EndIndex; i++)
                points[i].Surface = seg.Surface;
        }
    }

    /// <summary>
    /// Runs segmentation, smoothing and write-back in that order; the smoothing threshold depends
    /// on the number of raw segments. The input list is changed in place and the same instance
    /// returned.
    /// </summary>
    public static List<SurfacePoint> Finish(List<SurfacePoint> points)
    {
        var segments = BuildSegments(points);
        double smooth = SmootheningFor(segments.Count);

        segments = SmoothSegments(segments, smooth);
        ApplySegmentsToPoints(points, segments);

        return points;
    }

    /// <summary>
    /// Exact, case-sensitive match on OSM surface values; any other value, including differently
    /// cased ones, maps to Unknown.
    /// </summary>
    public static SurfaceEnum MapSurface(string surface)
    {
        return surface switch
        {
            "asphalt"      => SurfaceEnum.Asphalt,
            "paved"        => SurfaceEnum.Paved,
            "unpaved"      => SurfaceEnum.Unpaved,
            "gravel"       => SurfaceEnum.Gravel,
            "ground"       => SurfaceEnum.Ground,
            "dirt"         => SurfaceEnum.Dirt,
            "sand"         => SurfaceEnum.Sand,
            "rock"         => SurfaceEnum.Rock,
            "pebblestone"  => SurfaceEnum.Pebblestone,
            "grass"        => SurfaceEnum.Grass,
            "mud"          => SurfaceEnum.Mud,
            "wood"         => SurfaceEnum.Wood,
            "metal"        => SurfaceEnum.Metal,
            "cobblestone"      => SurfaceEnum.Cobblestone,
            "sett"             => SurfaceEnum.Sett,
            "paving_stones"    => SurfaceEnum.PavingStones,
            "compacted"        => SurfaceEnum.Compacted,
            "fine_gravel"      => SurfaceEnum.FineGravel,
            "ice"              => SurfaceEnum.Ice,
            "snow"             => SurfaceEnum.Snow,
            _                  => SurfaceEnum.Unknown
        };
    }

    // ---------------------------------------------------------------
    // Distanz zu Linie
    // ---------------------------------------------------------------

    /// <summary>
    /// Kürzeste Distanz von Punkt (p) zur Strecke (A–B).
    /// 
    /// Strategie:
    /// 1) Wenn Projektion auf Strecke möglich ist → echte Querdistanz zur Mittellinie
    /// 2) Wenn Projektion außerhalb liegt → Distanz zum nächsten Endpunkt
    /// 
    /// Wichtig: KEINE Messung zur gegenüberliegenden Straßenseite!
    /// Das würde bei breiten Straßen falsche Treffer erzeugen.
    /// </summary>
    public static double DistancePointToSegment(
        double lat,
        double lon,
        double lat1,
        double lon1,
        double lat2,
        double lon2)
    {
        // Distanzen zu den Endpunkten
        double da = Haversine(lat, lon, lat1, lon1);
        // The three Haversine distances are treated as a flat triangle, which suits the short
        // spans compared against 40 m; a segment under 0.0001 m counts as a point. Example: da 30,
        // db 40, dab 50 passes both angle tests, s = 60, area = sqrt(60·30·20·10) = 600, and the
        // distance is 2·600/50 = 24 m.
        double db = Haversine(lat, lon, lat2, lon2);

        // Streckenlänge (Achse)
        double dab = Haversine(lat1, lon1, lat2, lon2);

        // sehr kurze Strecke → direkt Punktdistanz
        if (dab < 0.0001)
            return da;

        // falls Winkel am Eckpunkt außerhalb → nächster Endpunkt
        if (da * da > db * db + dab * dab)
            return db;

        // When da² exceeds db² + dab², the angle at B is obtuse and the perpendicular's foot lies
        // beyond B, so B is nearest; this test is the mirror case for A.
        if (db * db > da * da + dab * dab)
            return da;

        // Höhe im Dreieck (Herons Formel)
        double s = (da + db + dab) / 2.0;
        // Max with 0 stops rounding from making the product slightly negative, which would make
        // Sqrt return NaN.
        double area = Math.Sqrt(Math.Max(s * (s - da) * (s - db) * (s - dab), 0));

        // Querdistanz = 2A / b
        return 2.0 * area / dab;
    }

    /// <summary>
    /// Great-circle distance in meters on a sphere of radius 6,371,000 m, with inputs in degrees;
    /// e.g. one degree of latitude gives about 111,195 m.
    /// </summary>
    public static double Haversine(
        double lat1,
        double lon1,
        double lat2,
        double lon2)
    {
        double dLat = (lat2 - lat1) * Math.PI / 180.0;
        double dLon = (lon2 - lon1) * Math.PI / 180.0;

        double a =
            Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
            Math.Cos(lat1 * Math.PI / 180.0) *
            Math.Cos(lat2 * Math.PI / 180.0) *
            Math.Sin(dLon / 2) *
            Math.Sin(dLon / 2);

        return 2 * 6371000 *
               Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
    }
}
