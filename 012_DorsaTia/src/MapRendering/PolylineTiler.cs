using System;
using System.Collections.Generic;

namespace DorsaTia.MapRendering
{
    /// <summary>
    /// A piece of a polyline whose start lies in one grid cell. TileKey names the cell; a line
    /// that leaves and re-enters a cell gives several tiles with the same key.
    /// </summary>
    public class PolylineTile
    {
        public PolylineTile(long tileKey, IReadOnlyList<GeoPoint> points)
        {
            TileKey = tileKey;
            Points = points;
        }

        /// <summary>Grid cell of the first point (row in the upper 32 bits, column in the lower).</summary>
        public long TileKey { get; }

        private IReadOnlyList<GeoPoint> points;
        private GeoBounds? bounds;

        /// <summary>The points; replacing them (e.g. by a simplified copy) recomputes Bounds.</summary>
        public IReadOnlyList<GeoPoint> Points
        {
            get
            {
                return points;
            }
            set
            {
                points = value ?? new List<GeoPoint>();
                bounds = null;
            }
        }

        public GeoBounds Bounds
        {
            get
            {
                if (!bounds.HasValue)
                {
                    bounds = GeoBounds.FromPoints(points);
                }

                return bounds.Value;
            }
        }
    }

    /// <summary>
    /// Cuts polylines into grid-cell pieces so that only the pieces near the viewport need to be
    /// drawn.
    /// </summary>
    public static class PolylineTiler
    {
        /// <summary>
        /// Grid cell size in degrees for a zoom level: the width of two 256-pixel map tiles, at
        /// most 90 degrees.
        /// </summary>
        public static double CellSizeForZoom(int zoomLevel)
        {
            int zoom = Math.Max(0, Math.Min(zoomLevel, 23));
            return Math.Min(90d, 360d / Math.Pow(2, zoom) * 2d);
        }

        /// <summary>
        /// Splits the polyline where it crosses from one grid cell into another. The point that
        /// lies in the next cell ends the current piece and starts the next one, so the pieces
        /// join without gaps. A cell size of zero or less gives one piece with all points.
        /// </summary>
        public static List<PolylineTile> Split(IReadOnlyList<GeoPoint> points, double cellSize)
        {
            var tiles = new List<PolylineTile>();
            if (points == null || points.Count == 0)
            {
                return tiles;
            }

            if (cellSize <= 0)
            {
                tiles.Add(new PolylineTile(0, new List<GeoPoint>(points)));
                return tiles;
            }

            long currentKey = CellKey(points[0], cellSize);
            var current = new List<GeoPoint> { points[0] };
            for (int i = 1; i < points.Count; i++)
            {
                GeoPoint point = points[i];
                long key = CellKey(point, cellSize);
                current.Add(point);
                if (key != currentKey)
                {
                    tiles.Add(new PolylineTile(currentKey, current));
                    current = new List<GeoPoint> { point };
                    currentKey = key;
                }
            }

            // A last piece of a single point only repeats the end of the previous piece.
            if (current.Count > 1 || tiles.Count == 0)
            {
                tiles.Add(new PolylineTile(currentKey, current));
            }

            return tiles;
        }

        internal static long CellKey(GeoPoint point, double cellSize)
        {
            long row = (long)Math.Floor((point.Latitude + 90d) / cellSize);
            long column = (long)Math.Floor((point.Longitude + 180d) / cellSize);
            return (row << 32) | (column & 0xFFFFFFFFL);
        }
    }
}
