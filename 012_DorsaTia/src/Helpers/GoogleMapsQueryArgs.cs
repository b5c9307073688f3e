/*
 * Converts between a '!'-separated parameter string and nested lists of objects. In Decode, a
 * token of the form "<key>m<count>" opens a nested list built from the next count tokens. Encode
 * walks such lists back into tokens and uses CountElements to compute each nested count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DorsaTia.Helpers
{
    public class GoogleMapsQueryArgs
    {
        public static List<object> Decode(string protocolBuffer)
        {
            // Trimming '!' at both ends keeps empty tokens from appearing at the edges. An empty
            // input still yields one empty token, which Parse rejects with an exception.
            return Parse(protocolBuffer.Trim('!').Split('!'));
        }

        /// <summary>
        /// Top-level calls prefix the result with '!'. Each element's key is its index unless
        /// realKey is given. For example, Encode([["e3"]]) yields "!0m1!0e3": the inner list gets
        /// key 0, count 1 and its own '!'-prefixed encoding.
        /// </summary>
        public static string Encode(List<object> messages, int? realKey = null)
        {
            var parts = new List<string>();
            for (var i = 0; i < messages.Count; i++)
            {
                var value = messages[i];
                if (value is List<object> array)
                {
                    // A list whose first element is a KeyValuePair<int, object> is written flat:
                    // each of its elements uses this outer index as its key, with no m header.
                    if (IsList(array))
                    {
                        parts.Add(Encode(array, i));
                    }
                    else
                    {
                        parts.Add((realKey ?? i) + "m" + CountElements(array) + Encode(array));
                    }
                }
                else
                {
                    parts.Add((realKey ?? i) + value.ToString());
                }
            }

            return (realKey == null ? "!" : "") + string.Join("!", parts);
        }

        /// <summary>
        /// Counts scalar leaves plus one header for each nested list that is not a key-value list;
        /// for example, ["a", ["b", "c"]] gives 4.
        /// </summary>
        protected static int CountElements(List<object> array, int total = 0)
        {
            foreach (var value in array)
            {
                if (value is List<object> list)
                {
                    if(IsList(list)){
                        total = CountElements(list, total);
                    }
                    else{
                        total = CountElements(list, total+1);
                    }
                }
                else
                {
                    total++;
                }
            }

            return total;
        }

        /// <summary>
        /// A key is used as a position only when that index is already occupied, and then the new
        /// value is merged into that slot; otherwise the value is appended. For example, "3m1!1e3"
        /// decodes to [["e3"]].
        /// </summary>
        protected static List<object> Parse(string[] messages)
        {
            var hash = new List<object>();
            for (var i = 0; i < messages.Length; i++)
            {
                var message = messages[i];
                var match = Regex.Match(message, @"^(\d+)m(\d+)");
                if (match.Success)
                {
                    var key = match.Groups[1].Value;
                    var numElements = int.Parse(match.Groups[2].Value);
                    if (hash.Count > int.Parse(key))
                    {
                        // The occupied slot is replaced by a pair holding the old value and the
                        // new nested list.
                        hash[int.Parse(key)] = new List<object> { hash[int.Parse(key)], Parse(messages.Skip(i + 1).Take(numElements).ToArray()) };
                    }
                    else
                    {
                        hash.Add(Parse(messages.Skip(i + 1).Take(numElements).ToArray()));
                    }

                    // Skips the tokens the nested Parse consumed. A count larger than the tokens
                    // remaining takes only what is left.
                    i += numElements;
                    continue;
                }

                // Scalar tokens keep their type letter and value but drop the key, so "1e3" is
                // stored as "e3".
                match = Regex.Match(message, @"^(\d+)([bdefisuvxyz])(.*)$");
                if (match.Success)
                {
                    var key = match.Groups[1].Value;
                    var type = match.Groups[2].Value;
                    var chunk = match.Groups[3].Value;
                    if (hash.Count > int.Parse(key))
                    {
                        // If the slot is not already a list, it is wrapped in one, and the new
                        // value is then appended.
                        if (!(hash[int.Parse(key)] is List<object> param))
                        {
                            param = new List<object> { hash[int.Parse(key)] };
                            hash[int.Parse(key)] = param;
                        }

                        param.Add(type + chunk);
                    }
                    else
                    {
                        hash.Add(type + chunk);
                    }

                    continue;
                }

                // A token matching neither pattern aborts the whole decode.
                throw new InvalidOperationException("Unknown param format: " + message);
            }

            return hash;
        }

        /// <summary>
        /// True only for a non-empty list that starts with a KeyValuePair&lt;int, object&gt;; Parse
        /// itself never produces such pairs.
        /// </summary>
        private static bool IsList(List<object> list)
        {
            if (list.Count > 0)
            {
                return list[0] is KeyValuePair<int, object>;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// True for an empty list or for a list with no null elements.
        /// </summary>
        public static bool ArrayIsList(List<object> arr)
        {
            if (arr.Count == 0)
            {
                return true;
            }

            for (var key = 0; key < arr.Count; key++)
            {
                if (arr[key] == null)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
