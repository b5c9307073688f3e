using System;
using System.Collections.Generic;

namespace DorsaTia.MapRendering
{
    /// <summary>
    /// A grid index of positioned items: cells of a fixed size in degrees, so a viewport query
    /// only looks at the cells it covers.
    /// </summary>
    public class SpatialTileIndex<T>
    {
        private readonly double cellSize;
        private readonly Dictionary<long, List<KeyValuePair<GeoPoint, T>>> cells = new Dictionary<long, List<KeyValuePair<GeoPoint, T>>>();

        /// <param name="cellSize">Cell size in degrees (greater than zero).</param>
        public SpatialTileIndex(double cellSize)
        {
            if (cellSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(cellSize));
            }

            this.cellSize = cellSize;
        }

        public int Count { get; private set; }

        public void Add(GeoPoint point, T item)
        {
            long key = PolylineTiler.CellKey(point, cellSize);
            if (!cells.TryGetValue(key, out var list))
            {
                list = new List<KeyValuePair<GeoPoint, T>>();
                cells.Add(key, list);
            }

            list.Add(new KeyValuePair<GeoPoint, T>(point, item));
            Count++;
        }

        /// <summary>
        /// The items inside the viewport grown by the margin (a fraction of its size on each side,
        /// see GeoBounds.Inflate).
        /// </summary>
        public List<T> Query(GeoBounds viewport, double margin)
        {
            var result = new List<T>();
            GeoBounds bounds = viewport.Inflate(margin);

            long firstRow = (long)Math.Floor((bounds.South + 90d) / cellSize);
            long lastRow = (long)Math.Floor((bounds.North + 90d) / cellSize);
            long firstColumn = (long)Math.Floor((bounds.West + 180d) / cellSize);
            long lastColumn = (long)Math.Floor((bounds.East + 180d) / cellSize);
            double cellCount = (double)(lastRow - firstRow + 1) * (lastColumn - firstColumn + 1);

            if (cellCount > cells.Count)
            {
                // A wide viewport covers more cells than are filled: walking the filled ones is cheaper.
                foreach (var list in cells.Values)
                {
                    AddInside(list, bounds, result);
                }

                return result;
            }

            for (long row = firstRow; row <= lastRow; row++)
            {
                for (long column = firstColumn; column <= lastColumn; column++)
                {
                    if (cells.TryGetValue((row << 32) | (column & 0xFFFFFFFFL), out var list))
                    {
                        AddInside(list, bounds, result);
                    }
                }
            }

            return result;
        }

        private static void AddInside(List<KeyValuePair<GeoPoint, T>> list, GeoBounds bounds, List<T> result)
        {
            foreach (var entry in list)
            {
                if (bounds.Contains(entry.Key))
                {
                    result.Add(entry.Value);
                }
            }
        }
    }
}
