using System;
using System.Collections.Generic;
using System.Linq;
using DorsaTia.Models;

namespace DorsaTia.Extensions
{

    public static class LinqExtensions
    {

        #region Enumerable Extensions

        #region Return/Take items from a List

        /// <summary>
        /// Returns the items found in exactly one of the two sequences; duplicates collapse and the
        /// order is not kept.
        /// </summary>
        public static IEnumerable<T> SymmetricExcept<T>(this IEnumerable<T> seq1, IEnumerable<T> seq2)
        {

            var set = new HashSet<T>(seq1);
            set.SymmetricExceptWith(seq2);
            return set.Select(x => x);
        }

        /// <summary>
        /// Returns the element before the last by position; a null last item gives default.
        /// </summary>
        public static T Penultimate<T>(this IEnumerable<T> source)
        {
            if (source != null && source.Any())
            {
                T last = source.Last();
                if (last != null)
                {
                    return source.Reverse().Skip(1).FirstOrDefault();
                }
            }
            return default(T);
        }

        /// <summary>
        /// Returns the last N items; with N larger than the count, it returns everything.
        /// </summary>
        public static IEnumerable<T> TakeLast<T>(this IEnumerable<T> source, int N)
        {
            return source.Skip(Math.Max(0, source.Count() - N));
        }

        public static IEnumerable<T> SkipFirst<T>(this IEnumerable<T> source)
        {
            return source.Skip(1);
        }

        /// <summary>
        /// Drops the last item; an empty source gives Take(-1), which is an empty result.
        /// </summary>
        public static IEnumerable<T> SkipLast<T>(this IEnumerable<T> source)
        {
            return source.Take(source.Count() - 1);
        }


        /// <summary>
        /// Returns the every Nth element in the list.
        /// Useful for UI when you want to display every second item in a list.
        /// Ex. GetNth(2) will return every second item, while GetNth(3) will return every third item.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="n">Tells the function that we want every nth item</param>
        /// <returns></returns>
        public static IEnumerable<T> GetNth<T>(this IEnumerable<T> list, int n)
        {
            if (n < 0)
                throw new ArgumentOutOfRangeException("n");

            if (n > 0)
            {
                int i = 0;
                foreach (var item in list)
                {
                    if (i % n == 0)
                    {
                        yield return item;
                    }

                    i++;
                }
            }
        }

        /// <summary>
        /// Indexed version that jumps straight to every nth position rather than walking every
        /// item.
        /// </summary>
        public static IEnumerable<T> GetNth<T>(this IList<T> list, int n)
        {
            if (n < 0)
                throw new ArgumentOutOfRangeException("n");

            if (n > 0)
            {
                int counter = 0;
                while (counter < list.Count)
                {
                    yield return list[counter];
                    counter += n;
                }
            }
        }

        /// <summary>
        /// Removes random items in place until max remain and returns the same list instance.
        /// Random.Next's upper bound is exclusive, so the last item is never the one removed.
        /// </summary>
        public static List<T> RandomReduce<T>(this List<T> list, int max)
        {
            if (list.Count <= max)
            {
                return list;
            }

            var count = list.Count;
            var random = new Random();
            while (count > max)
            {
                var index = random.Next(0, count - 1);
                list.RemoveAt(index);
                count--;
            }
            return list;
        }

        /// <summary>
        /// Thins the list by stepping through it, with the step chosen so that no more than max
        /// items remain; the first and last items are always kept. Example: 10 items with max 3
        /// gives step 5, so positions 0, 5 and 9 are picked.
        /// </summary>
        public static List<T> TakeMax<T>(this List<T> list, int max)
        {
            if (max == 0)
            {
                return new List<T>();
            }

            if (list.Count <= max)
            {
                return list;
            }

            var count = (list.Count - 1 + Math.Max(1, max - 1) - 1) / Math.Max(1, max - 1);

            var items = new List<T>();

            foreach (var item in list.GetNth(count))
            {
                items.Add(item);
            }

            if (!items.Contains(list.Last()))
            {
                items.Add(list.Last());
            }

            return items;
        }




        /// <summary>
        /// Return the item following the current item in the enumerable list
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="current"></param>
        /// <returns></returns>
        public static T GetNext<T>(this IEnumerable<T> list, T current)
        {
            // Returns the item after the first element equal to current, or default when current
            // is null, missing, or the last item.
            try
            {
                if (current == null)
                {
                    return default(T);
                }

                return list.SkipWhile((x => !x.Equals(current))).Skip(1).FirstOrDefault();
            }
            catch
            {
                return default(T);
            }
        }

        /// <summary>
        /// Returns the item before the first match; when current is missing, this is the last item
        /// in the list.
        /// </summary>
        public static T GetPrevious<T>(this IEnumerable<T> list, T current)
        {
            try
            {
                return list.TakeWhile((x => !x.Equals(current))).LastOrDefault();
            }
            catch
            {
                return default(T);
            }
        }

        public static bool IsFirst<T>(this IEnumerable<T> list, T current)
        {
            if (current == null)
            {
                return false;
            }

            try
            {
                var item = list.FirstOrDefault();
                return item.Equals(current);
            }
            catch
            {
                return false;
            }
        }

        public static bool IsLast<T>(this IEnumerable<T> list, T current)
        {
            if (current == null)
            {
                return false;
            }

            try
            {
                var item = list.LastOrDefault();
                return item.Equals(current);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Batches a sequence into smaller ones (batches) with ease!
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="items"></param>
        /// <param name="noOfItemsPerBatch"></param>
        /// <returns></returns>
        public static IEnumerable<IEnumerable<T>> Batch<T>(
                                this IEnumerable<T> items, int noOfItemsPerBatch)
        {
            // The integer division runs before the decimal cast, so the count is rounded down and
            // trailing items are left out, e.g. 7 items in batches of 3 gives 2 batches.
            int noOfExpectedBatches = (int)Math.Ceiling((decimal)(items.Count() / noOfItemsPerBatch));
            var batches = new List<IEnumerable<T>>();

            for (int i = 0; i < noOfExpectedBatches; i++)
            {
                T[] values = items.Skip(i * noOfItemsPerBatch)
                                  .Take(noOfItemsPerBatch).ToArray();
                batches.Add(values);
            }

            return batches;
        }

        /// <summary>
        /// Batches a sequence into smaller ones (batches) with ease!
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="items"></param>
        /// <param name="noOfItemsPerBatch"></param>
        /// <returns></returns>
        public static IEnumerable<IEnumerable<T>> BatchWithTail<T>(
                                this IEnumerable<T> items, int noOfItemsPerBatch)
        {
            // Same as Batch, but any leftover items are added as a final shorter batch, e.g. 7
            // items in batches of 3 give 3, 3 and 1.
            var sum = 0;
            var countAll = items.Count();
            int noOfExpectedBatches = (int)Math.Ceiling((decimal)(countAll / noOfItemsPerBatch));
            var batches = new List<IEnumerable<T>>();

            for (int i = 0; i < noOfExpectedBatches; i++)
            {
                sum += noOfItemsPerBatch;
                T[] values = items.Skip(i * noOfItemsPerBatch)
                                  .Take(noOfItemsPerBatch).ToArray();
                batches.Add(values);
            }

            if (sum < countAll)
            {
                var rest = countAll - sum;
                T[] values = items.Skip(sum)
                                  .Take(rest).ToArray();
                batches.Add(values);
            }

            return batches;
        }

        /// <summary>
        /// Returns all elements of the sequence except its last element,
        /// enumerating the sequence only once (i.e. it does not take the Count() first).
        /// Exceptions are thrown just as the regular Count() / Take() enumeration.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <returns></returns>
        public static IEnumerable<T> TakeAllExceptLast<T>(this IEnumerable<T> source)
        {
            var it = source.GetEnumerator();
            var hasRemainingItems = false;
            var isFirst = true;
            T item = default(T);

            do
            {
                hasRemainingItems = it.MoveNext();
                if (hasRemainingItems)
                {
                    if (!isFirst)
                    {
                        yield return item;
                    }

                    item = it.Current;
                    isFirst = false;
                }
            } while (hasRemainingItems);
        }

        /// <summary>
        /// Puts itemNew where the first itemOld was; when itemOld is missing, IndexOf gives -1 and
        /// Insert throws, which is logged.
        /// </summary>
        public static void Replace<T>(this List<T> list, T itemOld, T itemNew)
        {
            if (itemOld == null || itemNew == null)
            {
                return;
            }

            try
            {
                var index = list.IndexOf(itemOld);
                list.Insert(index, itemNew);
                list.Remove(itemOld);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.Write(string.Format("LinqExtensions.Replace failed: {0}", ex), "Error");
            }
        }


        /// <summary>
        /// Inserts before the first item whose key is greater, so items with equal keys stay in
        /// insertion order.
        /// </summary>
        public static void InsertOrderedBy<TSource, TKey>(
                  this IList<TSource> source, TSource item,
                  Func<TSource, TKey> keySelector) where TKey : IComparable<TKey>
        {
            var first = source.Select((Value, Index) => new { Value, Index })
                  .FirstOrDefault(x => keySelector(x.Value).CompareTo(keySelector(item)) > 0);
            if (first == null)
            {
                source.Add(item);
            }
            else
            {
                source.Insert(first.Index, item);
            }
        }

        /// <summary>
        /// Throws when no item matches, because First is used.
        /// </summary>
        public static int FindIndex<T>(this IEnumerable<T> list, Func<T, bool> predicate)
        {
            return
                list.Select((value, index) => new { value, index })
                    .Where(x => predicate(x.value))
                    .Select(x => x.index)
                    .First();
        }

        #endregion


        #endregion

    }
}
