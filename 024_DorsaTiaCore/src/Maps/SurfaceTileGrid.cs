using System;
using System.Collections.Generic;
using System.Globalization;

namespace DorsaTia.Core.Maps
{
    /// <summary>
    /// Der feste Kachelraster für Oberflächen-Cache-Kacheln — 0.5° pro Kachel.
    /// </summary>
    public static class SurfaceTileGrid
    {
        /// <summary>
        /// Der feste Rasterabstand in Grad.
        /// </summary>
        public const double TileSizeDegrees = 0.5;

        /// <summary>
        /// Wandelt einen Hüllkurven-Minimalpunkt in den stabilen Kachelschlüssel
        /// <c>tile_{latK}_{lonK}</c> um.
        /// </summary>
        public static string TileKey(double minLat, double minLon, double tileSize = TileSizeDegrees)
        {
            // Zero would divide to infinity, and a negative size would flip the cell numbering.
            if (tileSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(tileSize));
            }

            // Floor rather than truncation keeps negative coordinates in their own cell: -0.2 /
            // 0.5 gives -1, so the key reads tile_-1_…, while 47.3 gives 94.
            int latK = (int)Math.Floor(minLat / tileSize);
            int lonK = (int)Math.Floor(minLon / tileSize);
            return string.Create(CultureInfo.InvariantCulture, $"tile_{latK}_{lonK}");
        }

        /// <summary>
        /// Zerlegt ein Großblatt-Rechteck in seine Kacheln. Die Rastergrenzen liegen
        /// <i>relativ zum Blatt</i>, nicht auf festen Geokoordinaten; die letzten
        /// Kacheln werden am Blattrand abgeschnitten.
        /// </summary>
        public static IEnumerable<(double MinLat, double MinLon, double MaxLat, double MaxLon)> SplitBoundingBox(
            double minLat,
            double minLon,
            double maxLat,
            double maxLon,
            double tileSize = TileSizeDegrees)
        {
            // Because this is an iterator, the check runs only when enumeration starts, not at the
            // call.
            if (tileSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(tileSize));
            }

            // Rows step from the sheet corner. With minLat 47.2 and maxLat 48.4 the rows are
            // 47.2–47.7, 47.7–48.2 and 48.2–48.4. If max is not above min, nothing is yielded.
            for (double lat = minLat; lat < maxLat; lat += tileSize)
            {
                for (double lon = minLon; lon < maxLon; lon += tileSize)
                {
                    // The upper edges are clamped, so the last row and column are narrower than
                    // tileSize.
                    yield return (lat, lon,
                        Math.Min(lat + tileSize, maxLat),
                        Math.Min(lon + tileSize, maxLon));
                }
            }
        }
    }
}
