/*
 * Navigation and aggregate helpers for GpxPointCollection: neighbour lookup by position, bulk
 * adding of track points, total path length through GpxHelper, and StartPoint and EndPoint
 * extension properties. The neighbour lookups return null at either end of the collection rather
 * than throwing.
 */
using System.Collections.Generic;
using System.Linq;
using DorsaTia.Core.Gpx;
using DorsaTia.Helpers;

namespace DorsaTia.Extensions
{
    public static class GpxPointCollectionExtensions
    {
        public static void AddRange(this GpxPointCollection<GpxTrackPoint> collection,
            List<GpxTrackPoint> range)
        {
            foreach (var T in range)
                collection.Add(T);
        }

        public static T NextOrDefault<T>(this GpxPointCollection<T> collection, T current) where T : GpxPoint
        {
            // If IndexOf reports -1 for an absent point, then -1 < Count - 1 holds for any
            // non-empty collection, and the first point is returned.
            var index = collection.IndexOf(current);
            if (index < collection.Count - 1)
                return collection[index + 1];

            return null;
        }


        /// <summary>
        /// The caller's index is used directly and current is never read, which skips the IndexOf
        /// scan; index must be the position of current.
        /// </summary>
        public static T NextOrDefault<T>(this GpxPointCollection<T> collection, T current, int index) where T : GpxPoint
        {
            if (index < collection.Count - 1)
                return collection[index + 1];

            return null;
        }

        public static T PrevOrDefault<T>(this GpxPointCollection<T> collection, T current) where T : GpxPoint
        {
            var index = collection.IndexOf(current);
            if (index > 0)
                return collection[index - 1];

            return null;
        }

        /// <summary>
        /// Sum of the distances between neighbouring points (GpxHelper.GetTotalDistance); 0 for
        /// fewer than two points.
        /// </summary>
        public static double GetTotalDistance<T>(this GpxPointCollection<T> collection) where T : GpxPoint
        {
            // Cast and ToList build a new List of GpxPoint for the helper on every call.
            return GpxHelper.GetTotalDistance(collection.Cast<GpxPoint>().ToList());
        }

        extension<T>(GpxPointCollection<T> collection) where T : GpxPoint
        {
            /// <summary>The first point, or null when the collection is empty.</summary>
            public T StartPoint => collection.FirstOrDefault();

            /// <summary>The last point, or null when the collection is empty.</summary>
            public T EndPoint => collection.LastOrDefault();
        }
    }
}
