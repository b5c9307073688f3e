/*
 * Collection helpers for ObservableCollection and IList: copying, bulk adding and reloading,
 * neighbour lookup, in-place sorting and ordered insertion. POI membership tests compare by GUID
 * rather than by reference. Each element is added with its own Add call, so bound views get one
 * change notification per item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using DorsaTia.ViewModels;

namespace DorsaTia.Extensions
{
    public static class ObservableCollectionExtensions
    {
        public static ObservableCollection<T> Clone<T>(this ObservableCollection<T> collection)
        {
            // A new collection that holds the same elements; reference-type items are shared, not
            // duplicated.
            var n = new ObservableCollection<T>();
            n.AddRange(collection);
            return n;
        }

        public static void CopyTo<T>(this ObservableCollection<T> collection, ObservableCollection<T> other)
        {
            // other is emptied first, so passing the same collection as both arguments leaves it
            // empty.
            other.Clear();
            foreach (var point in collection)
                other.Add(point);
        }

        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> range)
        {
            foreach (var item in range)
                collection.Add(item);
        }

        public static bool ContainsPOI(this ObservableCollection<PoiViewModel> collection, PoiViewModel poi)
        {
            // Matches by GUID, so a different instance with the same GUID counts as contained.
            return collection.Any(p => p.GUID == poi.GUID);
        }

        public static void TryRemovePOI(this ObservableCollection<PoiViewModel> collection, PoiViewModel poi)
        {
            // Removes the stored instance with the matching GUID, which need not be poi itself;
            // only the first match is removed.
            if (collection.Any(p => p.GUID == poi.GUID))
                collection.Remove(collection.First(p => p.GUID == poi.GUID));
        }

        public static void TryAddPOI(this ObservableCollection<PoiViewModel> collection, PoiViewModel poi)
        {
            if (!collection.Any(p => p.GUID == poi.GUID))
                collection.Add(poi);
        }

        public static T NextOrDefault<T>(this ObservableCollection<T> collection, T current)
        {
            // An absent current gives -1, which returns the first element of a non-empty
            // collection; at the last element the result is default.
            var index = collection.IndexOf(current);
            if (index < collection.Count - 1)
                return collection[index + 1];

            return default;
        }

        public static T PrevOrDefault<T>(this ObservableCollection<T> collection, T current)
        {
            var index = collection.IndexOf(current);
            if (index > 0)
                return collection[index - 1];

            return default;
        }

        public static void Sort<TSource, TKey>(this ObservableCollection<TSource> source,
            Func<TSource, TKey> keySelector, IComparer<TKey> comparer)
        {
            try
            {
                // ToArray materialises the lazy OrderBy before Clear, because enumerating it after
                // Clear would yield nothing. OrderBy is stable, so equal keys keep their order.
                var sortedCol = comparer == null
                    ? source.OrderBy(keySelector).ToArray()
                    : source.OrderBy(keySelector, comparer).ToArray();

                source.Clear();

                foreach (var sorted in sortedCol)
                {
                    source.Add(sorted);
                }
            }
            catch (Exception ex)
            {

                Trace.WriteLine(string.Format("ObservableCollectionExtensions.Sort failed: {0}", (object)ex), "Warning");
            }
        }

        public static void Reload<T>(this ObservableCollection<T> collection, IEnumerable<T> elements)
        {
            collection.Clear();

            foreach (var element in elements)
            {
                collection.Add(element);
            }
        }

        public static void AddSorted<T>(this IList<T> list, T item, IComparer<T> comparer = null)
        {
            if (comparer == null)
                comparer = Comparer<T>.Default;

            int i;
            // A linear scan stops at the first element not less than item, so the list must
            // already be sorted. For [1, 3, 5] and 3, it inserts at index 1, before the existing
            // 3.
            for (i = 0; i < list.Count && comparer.Compare(list[i], item) < 0; i++);
            list.Insert(i, item);
        }

        public static void AddRange<T>(this ObservableCollection<T> collection, List<T> items)
        {
            // Chosen over the IEnumerable overload for List arguments; a null collection, or items
            // for which IsNullOrEmpty holds, adds nothing.
            if(collection == null || items.IsNullOrEmpty())
                return;

            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
