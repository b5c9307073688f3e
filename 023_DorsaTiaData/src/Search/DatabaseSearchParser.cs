/*
 * Turns a free-form search string into a WHERE fragment plus named parameters for the
 * repositories' Query and Count. TokenRegex splits the text into key-operator-value criteria,
 * quoted phrases and bare words. Recognised criteria become column comparisons through
 * BuildCriterion, while unknown keys, phrases and words become free-text LIKE terms across a
 * category-specific set of text columns. A counter shared through the next delegate hands out @p0,
 * @p1 and onward, giving each value its own parameter. Criteria are AND-ed with each other and
 * with the free-text group.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DorsaTia.Data.Entities;

namespace DorsaTia.Data.Search
{
    /// <summary>Converts search text into a parameterized SQL WHERE (no prefix).</summary>
    public static class DatabaseSearchParser
    {
        /// <summary>
        /// Alternatives are tried left to right at each position: first a key with a quoted value,
        /// so name="big loop" keeps its space, then a key with an unquoted value, then a quoted
        /// phrase, and finally any run of non-space characters. The two-character operators are
        /// listed before = &gt; &lt; so they are not cut short.
        /// </summary>
        private static readonly Regex TokenRegex = new(
            @"(?<key>[a-zA-Z]+)(?<op>!=|>=|<=|=|>|<)""(?<val>[^""]*)""|" +
            @"(?<key>[a-zA-Z]+)(?<op>!=|>=|<=|=|>|<)(?<val>\S+)|" +
            @"""(?<phrase>[^""]*)""|(?<word>\S+)",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public static ParsedSearch Parse(DatabaseCategory category, string text,
            System.Collections.Generic.IReadOnlyDictionary<string, int> typeIdsByName = null,
            System.Collections.Generic.IReadOnlyDictionary<string, int> categoryIdsByName = null)
        {
            var result = new ParsedSearch();
            // Blank text returns the fresh ParsedSearch untouched.
            if (string.IsNullOrWhiteSpace(text)) return result;

            var otherParts = new System.Collections.Generic.List<string>();
            var criteria = new System.Collections.Generic.List<string>();
            // A single or anywhere switches every free-text term to OR; it never affects the key
            // criteria, which stay AND-ed.
            bool hasOr = false;
            int pIndex = 0;
            // Each call allocates the next @pN name and stores the value under it. Criteria call
            // it while tokens are read and free-text terms afterwards, so criteria get the lower
            // numbers.
            System.Func<object, string> next = v =>
            {
                var n = "@p" + pIndex++;
                result.Parameters[n] = v;
                return n;
            };

            foreach (Match m in TokenRegex.Matches(text))
            {
                if (m.Groups["key"].Success)
                {
                    var key = m.Groups["key"].Value.ToLowerInvariant();
                    var op = m.Groups["op"].Value;
                    var val = m.Groups["val"].Value;
                    var sql = BuildCriterion(category, key, op, val, next, typeIdsByName, categoryIdsByName);
                    // BuildCriterion returns null for an unknown key, a non-integer id, or a type
                    // or category key without a lookup; the whole token, operator included, is
                    // then searched as plain text.
                    if (sql != null) criteria.Add(sql);
                    else otherParts.Add(m.Value); // unknown key -> free text
                    continue;
                }
                if (m.Groups["phrase"].Success)
                {
                    // An empty pair of quotes contributes nothing.
                    if (m.Groups["phrase"].Value.Length > 0) otherParts.Add(m.Groups["phrase"].Value);
                    continue;
                }
                var w = m.Groups["word"].Value;
                // The words and, & and && are dropped, since terms are AND-ed unless an or
                // appears.
                if (string.Equals(w, "or", StringComparison.OrdinalIgnoreCase) || w == "|" || w == "||") hasOr = true;
                else if (string.Equals(w, "and", StringComparison.OrdinalIgnoreCase) || w == "&" || w == "&&") continue;
                else otherParts.Add(w);
            }

            var parts = new System.Collections.Generic.List<string>();
            // POIs search their own text columns; every other category searches the track-style
            // columns.
            string[] textCols = category == DatabaseCategory.POIs
                ? new[] { "Name", "Description", "Comment", "Address", "ExifInfo", "HashTags", "Phone" }
                : new[] { "Name", "Description", "Source", "WebSite", "HashTags" };
            var txt = new System.Collections.Generic.List<string>();
            foreach (var tk in otherParts)
            {
                // One parameter per term is reused across all text columns. The term is wrapped in
                // % so it matches anywhere, and any % or _ typed by the user acts as a LIKE
                // wildcard.
                var p = next("%" + tk + "%");
                txt.Add("(" + string.Join(" OR ", textCols.Select(c => c + " LIKE " + p)) + ")");
            }
            if (txt.Count > 0) parts.Add("(" + string.Join(hasOr ? " OR " : " AND ", txt) + ")");
            parts.AddRange(criteria);

            // The free-text group comes first, then each criterion, all joined by AND; the
            // parameters collected in result are copied into the returned object.
            var pr = new ParsedSearch { Where = string.Join(" AND ", parts) };
            foreach (var kv in result.Parameters) pr.Parameters[kv.Key] = kv.Value;
            return pr;
        }

        /// <summary>
        /// Keys shared by all categories are checked first, then the POI-only or track-only set.
        /// neg is true only for !=, and for the LIKE-based keys any other operator behaves as a
        /// plain contains.
        /// </summary>
        private static string BuildCriterion(DatabaseCategory category, string key, string op, string val,
            System.Func<object, string> next,
            System.Collections.Generic.IReadOnlyDictionary<string, int> types,
            System.Collections.Generic.IReadOnlyDictionary<string, int> cats)
        {
            bool poi = category == DatabaseCategory.POIs;
            bool neg = op == "!=";

            switch (key)
            {
                case "name": return Like("Name", val, next, neg);
                case "description": return Like("Description", val, next, neg);
                case "tags": case "hashtags": case "hashtag": case "tag":
                    {
                        // A missing # is added, so tag=hike searches for %#hike%; the negated form
                        // also matches rows with no tags at all.
                        var tag = val.StartsWith('#') ? val : "#" + val;
                        var p = next("%" + tag + "%");
                        return neg ? "(HashTags IS NULL OR HashTags NOT LIKE " + p + ")" : "HashTags LIKE " + p;
                    }
                // A non-integer id yields null so the token falls back to free text; only != is
                // distinguished, and every other operator acts as equality.
                case "id": return int.TryParse(val, NumberStyles.Integer, CultureInfo.InvariantCulture, out var idv)
                        ? (neg ? "Id <> " + next(idv) : "Id = " + next(idv)) : null;
                case "rating": return NumOrDate("Rating", op, val, next, neg);
                case "source": return Like("Source", val, next, neg);
                case "website": case "web": return Like("WebSite", val, next, neg);
                case "guid": return Like("GUID", val, next, neg);
            }

            if (poi)
            {
                switch (key)
                {
                    case "address": return Like("Address", val, next, neg);
                    case "phone": return Like("Phone", val, next, neg);
                    case "comment": return Like("Comment", val, next, neg);
                    case "exif": return Like("ExifInfo", val, next, neg);
                    case "elevation": case "ele": return NumOrDate("Elevation", op, val, next, neg);
                    case "type": return IdCriterion("POITypeId", val, neg, types, next);
                    case "cat": case "category": return IdCriterion("POICategoryId", val, neg, cats, next);
                    case "lat": case "latitude": return NumOrDate("Latitude", op, val, next, neg);
                    case "longitude": case "lon": return NumOrDate("Longitude", op, val, next, neg);
                }
            }
            else
            {
                switch (key)
                {
                    case "distance": case "km": return NumOrDate("Distance", op, val, next, neg);
                    case "points": return NumOrDate("PointCount", op, val, next, neg);
                    case "curves": return NumOrDate("Curves", op, val, next, neg);
                    case "curviness": return NumOrDate("Curviness", op, val, next, neg);
                    case "difficulty": return NumOrDate("Difficulty", op, val, next, neg);
                    case "elevation": case "elevationmax": return NumOrDate("ElevationMax", op, val, next, neg);
                    case "up": return NumOrDate("ElevationDeltaUp", op, val, next, neg);
                    case "down": return NumOrDate("ElevationDeltaDown", op, val, next, neg);
                    case "start": return NumOrDate("Start", op, val, next, neg, true);
                    case "end": return NumOrDate("End", op, val, next, neg, true);
                    case "duration": case "hours": return NumOrDate("DurationHours", op, val, next, neg);
                    case "vmax": case "speed": return NumOrDate("TopSpeed", op, val, next, neg);
                    case "vavg": return NumOrDate("AverageSpeed", op, val, next, neg);
                }
            }
            return null;
        }

        /// <summary>
        /// Negation also accepts NULL columns, because NOT LIKE against NULL would leave those rows
        /// out.
        /// </summary>
        private static string Like(string column, string val, System.Func<object, string> next, bool neg)
        {
            var p = next("%" + val + "%");
            return neg ? $"({column} IS NULL OR {column} NOT LIKE {p})" : column + " LIKE " + p;
        }

        /// <summary>
        /// != maps to SQL &lt;&gt;, and every other operator from the regex (=, &gt;, &lt;, &gt;=,
        /// &lt;=) is emitted as written. Rows whose column is NULL never satisfy these comparisons.
        /// </summary>
        private static string NumOrDate(string column, string op, string val, System.Func<object, string> next, bool neg, bool isDate = false)
        {
            if (op == "!=")
            {
                var p = next(ParseNumberOrDate(val, isDate));
                return column + " <> " + p;
            }
            var np = next(ParseNumberOrDate(val, isDate));
            return $"{column} {op} {np}";
        }

        /// <summary>
        /// The value is matched as a case-insensitive substring of the names in lookup, so
        /// type=park selects the id of every name containing park. With no name match, a plain
        /// integer is used as a raw id; otherwise the result is 1=0 (nothing) or, when negated, 1=1
        /// (everything).
        /// </summary>
        private static string IdCriterion(string column, string val, bool neg,
            System.Collections.Generic.IReadOnlyDictionary<string, int> lookup, System.Func<object, string> next)
        {
            if (lookup == null) return null;
            var ids = lookup.Where(kv => kv.Key.Contains(val, StringComparison.OrdinalIgnoreCase)).Select(kv => kv.Value).Distinct().ToList();
            if (ids.Count == 0)
            {
                if (int.TryParse(val, out var raw)) ids.Add(raw);
                else return neg ? "1=1" : "1=0";
            }
            var inList = string.Join(",", ids.Select(i => next(i)));
            return neg ? $"({column} IS NULL OR {column} NOT IN ({inList}))" : $"{column} IN ({inList})";
        }

        /// <summary>
        /// Dates are tried in the current culture, then the invariant one, and rewritten in the
        /// fixed yyyy-MM-dd HH:mm:ss.fff layout. Numbers accept a comma as the decimal point, so
        /// 12,5 becomes 12.5. Anything unparseable is bound as the original string.
        /// </summary>
        private static object ParseNumberOrDate(string val, bool isDate)
        {
            if (isDate)
            {
                if (DateTime.TryParse(val, CultureInfo.CurrentCulture, DateTimeStyles.None, out var d) ||
                    DateTime.TryParse(val, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                    return d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                return val;
            }
            if (double.TryParse(val.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var n)) return n;
            return val;
        }
    }
}
