/*
 * Provides sequence and list helpers as extension methods: set difference, positional access,
 * sampling and thinning, neighbour lookup, batching, in-place replacement and ordered insertion.
 * Several of them walk the source more than once (Count followed by Skip or Take), so a lazily
 * generated sequence is re-run each time. TakeMax builds on the IList overload of GetNth. The
 * neighbour and position lookups swallow exceptions and answer with default values instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace LineChartControl.Extensions
{
    public static class LinqExtensions
    {
        /// <summary>
        /// Returns the items found in exactly one of the two sequences, e.g. {1,2,3} and {2,3,4}
        /// give 1 and 4. Duplicates collapse, and order follows the hash set, not the inputs.
        /// </summary>
        public static IEnumerable<T> SymmetricExcept<T>(this IEnumerable<T> seq1, IEnumerable<T> seq2)
        {
            var hashSet = new HashSet<T>(seq1);
            hashSet.SymmetricExceptWith(seq2);
            return hashSet.Select(x => x);
        }

        /// <summary>
        /// Penultimate element of <typeparamref name="T"/> collection
        /// </summary>
        /// <param name="source">source of this extension</param>
        public static T Penultimate<T>(this IEnumerable<T> source)
        {
            // A null or empty source and a null last element all give default. A single-element
            // source also gives default, because nothing remains after skipping one.
            if (source != null && source.Any())
            {
                var current = source.Last();
                if (current != null)
                {
                    return source.Reverse().Skip(1).FirstOrDefault();
                }
            }
            return default(T);
        }

        public static IEnumerable<T> TakeLast<T>(this IEnumerable<T> source, int N)
        {
            // Count() enumerates the source once and Skip a second time. With 5 items and N = 2,
            // three are skipped and the last 2 kept; an N larger than the count keeps everything.
            return source.Skip(Math.Max(0, source.Count() - N));
        }

        public static IEnumerable<T> SkipFirst<T>(this IEnumerable<T> source)
        {
            return source.Skip(1);
        }

        public static IEnumerable<T> SkipLast<T>(this IEnumerable<T> source)
        {
            // An empty source gives Take(-1), which yields nothing.
            return source.Take(source.Count() - 1);
        }

        /// <summary>
        /// Yields positions 0, n, 2n and so on, e.g. 7 items with n = 3 give indices 0, 3 and 6,
        /// and n = 0 yields nothing. Because this is an iterator, the negative-n check runs only
        /// when enumeration starts, not at the call.
        /// </summary>
        public static IEnumerable<T> GetNth<T>(this IEnumerable<T> list, int n)
        {
            if (n < 0)
                throw new ArgumentOutOfRangeException("n");
            if (n > 0)
            {
                int c = 0;
                foreach (var item in list)
                {
                    if (c % n == 0)
                        yield return item;
                    c++;
                }
            }
        }

        /// <summary>
        /// Gives the same positions as the enumerable overload but by index, stepping c by n
        /// instead of testing every item; a List&lt;T&gt; argument binds to this overload.
        /// </summary>
        public static IEnumerable<T> GetNth<T>(this IList<T> list, int n)
        {
            if (n < 0)
                throw new ArgumentOutOfRangeException("n");
            if (n > 0)
            {
                int c = 0;
                while (c < list.Count)
                {
                    yield return list[c];
                    c += n;
                }
            }
        }

        /// <summary>
        /// Removes random items in place until max remain and returns the same list instance.
        /// Random.Next's upper bound is exclusive, so index listCount - 1 is never drawn and the
        /// current last item always survives.
        /// </summary>
        public static List<T> RandomReduce<T>(this List<T> list, int max)
        {
            if (list.Count <= max)
            {
                return list;
            }

            int listCount = list.Count;
            Random rnd = new Random();
            while (listCount > max)
            {
                int index = rnd.Next(0, (listCount - 1));
                list.RemoveAt(index);
                listCount--;
            }

            return list;
        }

        /// <summary>
        /// Thins the list by sampling every nth item, with the step chosen so that no more than max
        /// items remain, then makes sure the last item is included. For example, 10 items with
        /// max 3 gives step 5: [0, 5, 9].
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

            // Ceiling division of the last index by max - 1, with a floor of 1. With 7 items and
            // max 4, (6 + 3 - 1) / 3 = 2, sampling indices 0, 2, 4 and 6.
            int n = (list.Count - 1 + Math.Max(1, max - 1) - 1) / Math.Max(1, max - 1);
            List<T> temp = new List<T>();
            foreach (var item in list.GetNth(n))
            {
                temp.Add(item);
            }

            // Contains compares by equality, so if an equal value was already sampled, the last
            // item is not appended a second time.
            if (!temp.Contains(list.Last()))
            {
                temp.Add(list.Last());
            }

            return temp;
        }

        //https://stackoverflow.com/questions/493803/efficient-way-of-finding-next-value-in-list-linq-version
        public static T GetNext<T>(this IEnumerable<T> list, T current)
        {
            try
            {
                if (current == null)
                {
                    return default(T);
                }
                // Skips up to and including the first element equal to current and returns the one
                // after it. The result is default if current is absent or last; a null element
                // makes x.Equals throw, which the catch turns into default.
                return list.SkipWhile(x => !x.Equals(current)).Skip(1).FirstOrDefault();
            }
            catch
            {
                return default(T);
            }
        }

        //https://stackoverflow.com/questions/493803/efficient-way-of-finding-next-value-in-list-linq-version
        public static T GetPrevious<T>(this IEnumerable<T> list, T current)
        {
            try
            {
                // Returns the element just before the first match, and default when current is
                // first. If current is absent, TakeWhile keeps the whole sequence, so the last
                // element comes back.
                return list.TakeWhile(x => !x.Equals(current)).LastOrDefault();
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
                // For an empty list of a reference type, first is null and Equals throws, which
                // the catch turns into false. For a value type, default(T) is compared instead, so
                // an empty int list reports 0 as first.
                var first = list.FirstOrDefault();
                return first.Equals(current);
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
                var last = list.LastOrDefault();
                return last.Equals(current);
            }
            catch
            {
                return false;
            }
        }

        //https://stackoverflow.com/questions/2140409/how-to-split-an-ienumerable-t-in-batches/ 
        public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> items, int noOfItemsPerBatch)
        {
            // Decimal division before Ceiling rounds a partial batch up: 10 items in batches of 3
            // give ceil(3.33) = 4 batches of 3, 3, 3 and 1. A batch size of 0 throws
            // DivideByZeroException, and each batch re-enumerates the source from the start.
            int noOfBatches = (int)Math.Ceiling((decimal)items.Count() / noOfItemsPerBatch);
            var list = new List<IEnumerable<T>>();
            for (int index = 0; index < noOfBatches; index++)
            {
                var itemsInBatch = items.Skip(index * noOfItemsPerBatch).Take(noOfItemsPerBatch).ToArray();
                list.Add(itemsInBatch);
            }
            return list;
        }

        //https://stackoverflow.com/questions/30973903/how-to-split-an-ienumerable-t-in-equal-batches-of-size-k
        public static IEnumerable<IEnumerable<T>> BatchWithTail<T>(this IEnumerable<T> items, int noOfItemsPerBatch)
        {
            var itemsInFullBatches = 0;
            var iTotalCount = items.Count();
            // Integer division happens before the cast, so this counts only full batches: 10 / 3 =
            // 3. The remaining item is added below as a tail batch, giving 3, 3, 3 and 1.
            int noOfBatches = (int)Math.Ceiling((decimal)(iTotalCount / noOfItemsPerBatch));
            var list = new List<IEnumerable<T>>();

            for (int index = 0; index < noOfBatches; index++)
            {
                itemsInFullBatches += noOfItemsPerBatch;
                var itemsInBatch = items.Skip(index * noOfItemsPerBatch).Take(noOfItemsPerBatch).ToArray();
                list.Add(itemsInBatch);
            }

            if (itemsInFullBatches < iTotalCount)
            {
                var lastBatchsize = iTotalCount - itemsInFullBatches;
                var itemsInLastBatch = items.Skip(itemsInFullBatches).Take(lastBatchsize).ToArray();
                list.Add(itemsInLastBatch);
            }
            return list;
        }

        /// <summary>
        /// Iterator yielding the values in <paramref name="source"/>
        /// except the last value in <paramref name="source"/>;
        /// If <paramref name="source"/> contains fewer than two values,
        /// an empty sequence is returned.
        /// </summary>
        /// 
        /// <remarks>
        /// This iterator avoids buffering and always lags one item behind.
        /// </remarks>
        public static IEnumerable<T> TakeAllExceptLast<T>(this IEnumerable<T> source)
        {
            // The using disposes the enumerator even when a caller stops iterating early, because
            // disposing the iterator runs this block's cleanup.
            using (var it = source.GetEnumerator())
            {

                bool hasRemainingItems = false;
                bool isFirst = true;
                T item = default(T);

                do
                {
                    hasRemainingItems = it.MoveNext();

                    if (hasRemainingItems)
                    {
                        if (!isFirst) yield return item;
                        item = it.Current;
                        isFirst = false;
                    }
                } while (hasRemainingItems);
            }
        }

        public static void Replace<T>(this List<T> list, T itemOld, T itemNew)
        {
            if (itemOld == null || itemNew == null)
            {
                return;
            }

            try
            {
                // Inserting at the old item's index shifts that item one place right, and Remove
                // then deletes its first occurrence. If itemOld is absent, IndexOf gives -1,
                // Insert throws, and the exception is traced with the list left unchanged.
                var index = list.IndexOf(itemOld);
                list.Insert(index, itemNew);
                list.Remove(itemOld);
            }
            catch (Exception e)
            {
                Trace.Write($"LinqExtensions.Replace failed: {e}", "Error");
            }
        }

        public static void InsertOrderedBy<TSource, TKey>(this IList<TSource> source, TSource item, Func<TSource, TKey> keySelector)
            where TKey : IComparable<TKey>
        {
            // Finds the first element whose key is strictly greater than the item's and inserts
            // before it, so equal keys keep their insertion order. For example, adding a 3 to keys
            // 1, 3, 3, 5 puts it at index 3, before the 5.
            var entry = source.Select((Value, Index) => new { Index, Value }).FirstOrDefault(x => keySelector(x.Value).CompareTo(keySelector(item)) > 0);
            if (entry == null)
                source.Add(item);     // bigger than the others or sequence empty
            else
                source.Insert(entry.Index, item);
        }

        public static int FindIndex<T>(this IEnumerable<T> list, Func<T, bool> predicate)
        {
            // First throws InvalidOperationException when nothing matches, unlike
            // List<T>.FindIndex, which returns -1.
            return list.Select((value, index) => new { value, index }).Where(x => predicate(x.value)).Select(x => x.index).First();
        }
    }
}
