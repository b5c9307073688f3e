using System;
using System.Collections.Generic;

namespace DorsaTia.MapRendering
{
    /// <summary>
    /// Thins out map symbols that would overlap on screen.
    /// </summary>
    public static class ScreenDeclutter
    {
        /// <summary>
        /// Projects the items to Web Mercator pixels at the zoom level and keeps one item per
        /// square of minPixelDistance pixels (the first in list order). Items for which keepAlways
        /// answers true are always kept and take their square first. The order of the kept items
        /// is the input order.
        /// </summary>
        public static List<T> Thin<T>(IEnumerable<T> items, Func<T, GeoPoint> position, Func<T, bool> keepAlways, double zoomLevel, double minPixelDistance)
        {
            var list = new List<T>();
            if (items == null)
            {
                return list;
            }

            var input = new List<T>(items);
            if (position == null || minPixelDistance <= 0 || input.Count < 2)
            {
                return input;
            }

            double mapSize = 256d * Math.Pow(2, zoomLevel);
            var occupied = new HashSet<(long, long)>();
            var keep = new bool[input.Count];

            for (int pass = 0; pass < 2; pass++)
            {
                for (int i = 0; i < input.Count; i++)
                {
                    bool always = keepAlways != null && keepAlways(input[i]);
                    if ((pass == 0) != always)
                    {
                        continue;
                    }

                    var cell = Cell(position(input[i]), mapSize, minPixelDistance);
                    if (always)
                    {
                        occupied.Add(cell);
                        keep[i] = true;
                    }
                    else if (occupied.Add(cell))
                    {
                        keep[i] = true;
                    }
                }
            }

            for (int i = 0; i < input.Count; i++)
            {
                if (keep[i])
                {
                    list.Add(input[i]);
                }
            }

            return list;
        }

        private static (long, long) Cell(GeoPoint point, double mapSize, double cellPixels)
        {
            double latitude = Math.Max(-85.05112878, Math.Min(85.05112878, point.Latitude));
            double x = (point.Longitude + 180d) / 360d * mapSize;
            double sinLatitude = Math.Sin(latitude * Math.PI / 180d);
            double y = (0.5 - Math.Log((1 + sinLatitude) / (1 - sinLatitude)) / (4 * Math.PI)) * mapSize;
            return ((long)Math.Floor(x / cellPixels), (long)Math.Floor(y / cellPixels));
        }
    }
}
