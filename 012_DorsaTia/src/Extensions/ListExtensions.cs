/*
 * Extension helpers for List<T>: set comparison, joining string lists into tag or delimited text,
 * insertion relative to an existing element, and adding only when not already present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DorsaTia.Extensions
{
    public static class ListExtensions
    {
        /// <summary>
        /// Except works on distinct values, so order and duplicates are ignored: [1, 1, 2] and [2,
        /// 1] are equivalent, while [1, 2] and [1, 3] are not.
        /// </summary>
        public static bool SetwiseEquivalentTo<T>(this List<T> list, List<T> other) where T : IEquatable<T>
        {
            if (list.Except(other).Any())
            {
                return false;
            }
            if (other.Except(list).Any())
            {
                return false;
            }
            return true;
        }

        public static string GetHashTagsString(this List<string> hashTags)
        {
            if (hashTags == null)
            {
                return null;
            }
            // Each tag gets a trailing space before the join, so tags end up two spaces apart:
            // ["a", "b"] gives "a  b"; Trim only removes the outer whitespace.
            return string.Join(@" ", hashTags.Select(t => t + " ").ToArray()).Trim();
        }

        public static string GetHashTagsStringWithHashtags(this List<string> hashTags)
        {
            if (hashTags == null)
            {
                return null;
            }
            StringBuilder result = new StringBuilder();
            foreach (string tag in hashTags)
            {
                // Spaces and any '#' are stripped before one '#' is prefixed, with no separator:
                // ["a b", "#c"] gives "#ab#c".
                result.Append("#" + tag.Replace(" ", "").Replace("#", ""));
            }
            return result.ToString();
        }

        public static string GetCSV(this List<string> list, char separator)
        {
            return string.Join(separator.ToString(), list);
        }

        public static void TryAdd<T>(this List<T> list, T item)
        {
            if (!list.Contains(item))
            {
                list.Add(item);
            }
        }

        public static void InsertBefore<T>(this List<T> list, T item, T right)
        {
            int indexOfRight = list.IndexOf(right);
            // If right is absent, IndexOf gives -1 and Insert throws ArgumentOutOfRangeException.
            list.Insert(indexOfRight, item);
        }

        public static void InsertBetween<T>(this List<T> list, T item, T left, T right)
        {
            int indexOfLeft = list.IndexOf(left);
            int indexOfRight = list.IndexOf(right);
            list.Insert(indexOfRight, item);
        }

        public static void InsertAfter<T>(this List<T> list, T item, T left)
        {
            int indexOfLeft = list.IndexOf(left);
            // If left is absent, IndexOf gives -1, so item is inserted at index 0.
            if (indexOfLeft <= list.Count() - 1)
            {
                list.Insert(indexOfLeft + 1, item);
            }
            else
            {
                list.Add(item);
            }
        }

        public static List<string> ReplaceText(List<string> list, string text, string replace)
        {
            // A null or empty list comes back as the same instance; otherwise a new list is built
            // and the input is left unchanged.
            if (list.IsNullOrEmpty())
            {
                return list;
            }
            List<string> result = new List<string>();

            foreach (string t in list.ToList())
            {
                result.Add(t.Replace(text, replace));
            }

            return result;
        }
    }
}
