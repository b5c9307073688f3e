using System.Collections.Generic;

namespace DorsaTia.Extensions
{
    /// <summary>
    /// Helpers for filling dictionaries.
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Adds every pair of the range; a key already present takes the value from the range.
        /// </summary>
        public static void AddRange<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, IEnumerable<KeyValuePair<TKey, TValue>> range)
        {
            foreach (var pair in range)
            {
                dictionary[pair.Key] = pair.Value;
            }
        }
    }
}
