/*
 * Collects curvy-layer line features from vector tiles covering an area and turns each into a
 * CurvySegment with a tier string and a curvature number. LoadSegments reduces a route to its
 * latitude/longitude box, pads it by a corridor in kilometres and hands it to
 * LoadSegmentsInBounds. That method maps the box to slippy tile ranges, fetches each tile through
 * the caller's getTile(zoom, x, y) delegate and decodes it with MvtReader. Tiles that fail to load
 * or decode are logged and skipped, so one bad tile does not end the search. Cancellation and a
 * null getTile surface as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using DorsaTia.Core.Models;

namespace DorsaTia.Offline.Allanex
{
    /// <summary>
    /// Loads every <c>curvy</c>-layer segment intersecting a bounding box, with tier and
    /// curvature.
    /// </summary>
    public static class AllanexCurvySegmentLoader
    {
        public const int PreferredZoom = 10;

        /// <summary>Name des curvy-Layers im MVT.</summary>
        public const string CurvyLayerName = "curvy";

        /// <summary>
        /// Sicherheitsgrenze fuer die Anzahl Kacheln, die <c>LoadSegmentsInBounds</c>
        /// je Aufruf abarbeitet. Die Obergrenze verhindert, dass eine extrem breite
        /// Box den Aufrufer blockiert.
        /// </summary>
        public const int MaxTiles = 1024;

        /// <summary>
        /// Laedt die curvy-Segmente im Korridor um die geplante Route: die Begrenzungsbox
        /// der Route, um <paramref name="corridorKm"/> in jede Richtung erweitert.
        /// </summary>
        public static IReadOnlyList<CurvySegment> LoadSegments(
            Func<int, int, int, byte[]> getTile,
            int zoom,
            IReadOnlyList<GeoLocation> baseRoute,
            double corridorKm,
            Action<string> log = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            // getTile is checked before the route, so a null delegate throws even when the route
            // is empty.
            if (getTile == null)
            {
                throw new ArgumentNullException("getTile");
            }

            // An empty or null route gives an empty list without touching any tile.
            if (baseRoute == null || baseRoute.Count == 0)
            {
                return new List<CurvySegment>();
            }

            // The bounds start at the opposite extremes, so the first point sets all four of them.
            double minLat = double.MaxValue;
            double maxLat = double.MinValue;
            double minLon = double.MaxValue;
            double maxLon = double.MinValue;

            foreach (GeoLocation point in baseRoute)
            {
                if (point.Latitude < minLat) { minLat = point.Latitude; }
                if (point.Latitude > maxLat) { maxLat = point.Latitude; }
                if (point.Longitude < minLon) { minLon = point.Longitude; }
                if (point.Longitude > maxLon) { maxLon = point.Longitude; }
            }

            // Example: corridorKm 5 at a mid latitude of 60 degrees gives latPad 5 / 111.32 ≈
            // 0.045 degrees. With cos 60° = 0.5, lonPad is ≈ 0.090 degrees, because a degree of
            // longitude shrinks with the cosine of latitude.
            double midLat = (minLat + maxLat) / 2d;
            double latPad = corridorKm / 111.32;
            // The cosine is floored at 0.2, so near the poles the longitude padding grows to at
            // most five times the latitude padding instead of towards infinity.
            double lonPad = corridorKm / (111.32 * Math.Max(0.2, Math.Cos(midLat * Math.PI / 180d)));

            var bounds = new AllanexBounds(
                new GeoLocation(minLat - latPad, minLon - lonPad, null),
                new GeoLocation(maxLat + latPad, maxLon + lonPad, null));

            return LoadSegmentsInBounds(getTile, zoom, bounds, log, cancellationToken);
        }

        /// <summary>
        /// Laedt die curvy-Segmente aller Kacheln, die die gegebene Box schneiden.
        /// </summary>
        public static IReadOnlyList<CurvySegment> LoadSegmentsInBounds(
            Func<int, int, int, byte[]> getTile,
            int zoom,
            AllanexBounds bounds,
            Action<string> log = null,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            if (getTile == null)
            {
                throw new ArgumentNullException("getTile");
            }

            var segments = new List<CurvySegment>();
            if (bounds == null)
            {
                return segments;
            }

            double south = bounds.SouthWest.Latitude;
            double north = bounds.NorthEast.Latitude;
            double west = bounds.SouthWest.Longitude;
            double east = bounds.NorthEast.Longitude;

            // 1 << zoom is the number of tiles per axis, 1024 at zoom 10. The clamps keep indices
            // inside 0..tileCount-1 for boxes reaching past the map edge.
            int tileCount = 1 << zoom;
            int minX = MathCompat.Clamp(LonToTileX(west, zoom), 0, tileCount - 1);
            int maxX = MathCompat.Clamp(LonToTileX(east, zoom), 0, tileCount - 1);
            // Tile Y grows southwards, so the north edge yields the smallest Y and the south edge
            // the largest.
            int minY = MathCompat.Clamp(LatToTileY(north, zoom), 0, tileCount - 1);
            int maxY = MathCompat.Clamp(LatToTileY(south, zoom), 0, tileCount - 1);

            // The count is a long, so the product of the two spans cannot overflow int before the
            // comparison.
            long total = (long)(maxX - minX + 1) * (maxY - minY + 1);
            // The warning is written once per call. Tiles are still visited row by row from the
            // north-west, so the cap drops the southern and eastern part. Example: a 40 by 40 tile
            // box has 1600 tiles, and only the first 25 full rows plus 24 tiles of row 26 are
            // read.
            if (total > MaxTiles && log != null)
            {
                log($"ALLANEX: Suchbereich umfasst {total} Kacheln (Stufe {zoom}) - auf {MaxTiles} begrenzt");
            }

            int processed = 0;
            for (int y = minY; y <= maxY && processed < MaxTiles; y++)
            {
                for (int x = minX; x <= maxX && processed < MaxTiles; x++)
                {
                    // Cancellation is checked before each tile, so a cancelled call throws instead
                    // of returning the segments gathered so far.
                    cancellationToken.ThrowIfCancellationRequested();
                    // The counter goes up before the fetch, so failed and empty tiles also use up
                    // the MaxTiles budget.
                    processed++;

                    byte[] data;
                    try { data = getTile(zoom, x, y); }
                    catch (Exception ex)
                    {
                        if (log != null)
                        {
                            log($"ALLANEX: Kachel {zoom}/{x}/{y} nicht lesbar ({ex.GetType().Name}) - uebersprungen");
                        }

                        continue;
                    }

                    // A tile with no data is skipped silently, without a log line.
                    if (data == null || data.Length == 0)
                    {
                        continue;
                    }

                    List<MvtReader.MvtLineString> lines;
                    try
                    {
                        lines = MvtReader.ReadLineStrings(data, CurvyLayerName, zoom, x, y);
                    }
                    catch (Exception ex)
                    {
                        if (log != null)
                        {
                            log($"ALLANEX: Kachel {zoom}/{x}/{y} nicht auswertbar ({ex.GetType().Name}) - uebersprungen");
                        }

                        continue;
                    }

                    foreach (var line in lines)
                    {
                        // Features with fewer than two points cannot form a segment and are
                        // dropped.
                        if (line.Points.Count < 2)
                        {
                            continue;
                        }

                        segments.Add(new CurvySegment(
                            line.Points,
                            TierOf(line.Properties),
                            CurvatureOf(line.Properties)));
                    }
                }
            }

            return segments;
        }

        // Der Roh-Wert als String — die Normalisierung zur Zahl entscheidet nicht
        // dieser Loader.
        private static string TierOf(IReadOnlyDictionary<string, object> props)
        {
            object value;
            // A missing tier property gives an empty string. Any other value becomes its
            // invariant-culture text, so a number 2 becomes "2".
            if (!props.TryGetValue("tier", out value))
            {
                return string.Empty;
            }

            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        }

        private static double CurvatureOf(IReadOnlyDictionary<string, object> props)
        {
            object value;
            if (!props.TryGetValue("curvature", out value) || value == null)
            {
                return 0d;
            }

            // Numeric boxes are unpacked by exact type. Other numeric types such as short or
            // ulong, and booleans, end up as 0.
            if (value is double) { return (double)value; }
            if (value is float) { return (float)value; }
            if (value is long) { return (long)value; }
            if (value is int) { return (int)value; }
            if (value is bool) { return 0d; }

            string text = value as string;
            double parsed;
            // Strings are parsed with the invariant culture, so "12.5" gives 12.5, while "12,5"
            // does not parse and yields 0.
            if (text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
            {
                return parsed;
            }

            return 0d;
        }

        // Lon/Lat -> Slippy-Kachel-XY (Web-Mercator).
        internal static int LonToTileX(double lon, int zoom)
        {
            // Example at zoom 10: lon 11.4 gives (191.4 / 360) * 1024 ≈ 544.4, floored to 544.
            // Longitude 180 gives 1024, one past the last tile, which the caller's clamp pulls
            // back.
            return (int)Math.Floor((lon + 180d) / 360d * (1 << zoom));
        }

        internal static int LatToTileY(double lat, int zoom)
        {
            // Clamping to the Web-Mercator limit keeps tan and log finite. At latitude 0 the
            // result is 0.5 * 1024 = 512 at zoom 10, and higher latitudes give smaller Y.
            double clampedLat = MathCompat.Clamp(lat, -85.05112878d, 85.05112878d);
            double latRad = clampedLat * Math.PI / 180d;
            return (int)Math.Floor((1d - Math.Log(Math.Tan(latRad) + 1d / Math.Cos(latRad)) / Math.PI) / 2d * (1 << zoom));
        }
    }
}
