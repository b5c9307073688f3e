/*
 * Keeps the route preference strings consistent and maps them onto route options. The conflict
 * pair table is shared by every method here: ResolveActivation reports which active values to drop
 * when one value is switched on. Normalize, NormalizeCsv and HasConflict trim and dedupe a list,
 * and resolve it when it already holds both sides of a pair. ApplyTo normalizes a list, copies the
 * three flags onto a ValhallaRouteOptions, and then lets ApplyContext clear PreferUnpaved in the
 * Allanex context.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorsaTia.Valhalla
{
    public static class ValhallaPreferenceRules
    {
        /// <summary>
        /// These strings are the values stored in preference lists, and AvoidUnpaved is also the
        /// cautious side of the conflict pair below.
        /// </summary>
        public const string AvoidUnpaved = "unpavedRoads";
        public const string PreferUnpaved = "preferUnpaved";
        public const string PreferMinorRoads = "preferMinorRoads";
        /// <summary>
        /// The request builder treats the MinorRoads values as upper bounds: it keeps any lower
        /// use_highways or top_speed that is already set.
        /// </summary>
        public const double PreferUnpavedTrackFactor = 1.0;
        public const double MinorRoadsUseHighways = 0.0;
        public const int MinorRoadsTopSpeed = 60;

        // Widersprüchliche Präferenzpaare. Wird eine Präferenz aktiviert,
        // wird ihr Partner abgewählt.
        public static readonly IReadOnlyList<ConflictPair> ConflictPairs = new[]
        {
            new ConflictPair("preferUnpaved", "unpavedRoads", AvoidUnpaved)
        };

        /// <summary>
        /// Returns each conflict partner of activated that is already in active, so the caller can
        /// remove those values. Matching is ordinal and case-sensitive, and a null list or an empty
        /// activated gives an empty list. Example: active {unpavedRoads, preferMinorRoads} with
        /// activated preferUnpaved gives [unpavedRoads].
        /// </summary>
        public static IReadOnlyList<string> ResolveActivation(IEnumerable<string>? active, string? activated)
        {
            var remove = new List<string>();
            if (active == null || string.IsNullOrEmpty(activated)) return remove;
            var set = new HashSet<string>(active.Where(v => !string.IsNullOrEmpty(v)), StringComparer.Ordinal);
            foreach (var p in ConflictPairs)
            {
                if (!p.Contains(activated)) continue;
                var partner = p.Partner(activated);
                if (set.Contains(partner) && !remove.Contains(partner)) remove.Add(partner);
            }
            return remove;
        }

        /// <summary>
        /// Trims entries and drops empty entries and later duplicates, keeping first-seen order. It
        /// then removes one side of each pair that is fully present. The side named by lastSet
        /// (compared untrimmed) wins; otherwise the pair's Cautious value wins. Example: ["
        /// preferUnpaved", "unpavedRoads"] with no lastSet gives [unpavedRoads].
        /// </summary>
        public static List<string> Normalize(IEnumerable<string>? values, string? lastSet = null)
        {
            var result = new List<string>();
            if (values == null)
                return result;

            foreach (var raw in values)
            {
                var value = raw?.Trim() ?? "";
                if (value.Length > 0 && !result.Contains(value))
                    result.Add(value);
            }

            foreach (var pair in ConflictPairs)
            {
                if (!result.Contains(pair.First) || !result.Contains(pair.Second)) continue;
                var winner = !string.IsNullOrEmpty(lastSet) && pair.Contains(lastSet!)
                    ? lastSet!
                    : pair.Cautious;
                result.Remove(pair.Partner(winner));
            }
            return result;
        }

        /// <summary>Bereinigt eine kommagetrennte Valhalla-Präferenzmenge.</summary>
        public static string NormalizeCsv(string csv, string? lastSet = null)
        {
            // A string with no conflict is returned exactly as given, spaces and empty entries
            // included, so only conflicting lists are rewritten.
            if (string.IsNullOrEmpty(csv)) return csv;
            var items = csv.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (!HasConflict(items)) return csv;
            return string.Join(",", Normalize(items, lastSet));
        }

        public static bool HasConflict(IEnumerable<string>? values)
        {
            if (values == null) return false;
            var set = new HashSet<string>(
                values.Select(v => v?.Trim() ?? ""),
                StringComparer.Ordinal);
            return ConflictPairs.Any(p => set.Contains(p.First) && set.Contains(p.Second));
        }

        /// <summary>Bei widersprüchlichem „Belag meiden" + „Feldweg bevorzugen" gewinnt die Meidung.</summary>
        public static bool Normalize(ValhallaRouteOptions options)
        {
            // Returns true only when it changed options; null options give false instead of an
            // exception.
            if (options == null || !options.AvoidUnpaved || !options.PreferUnpaved)
                return false;
            options.PreferUnpaved = false;
            return true;
        }

        public static void ApplyTo(ValhallaRouteOptions options, IEnumerable<string>? values)
        {
            ApplyTo(options, values, ValhallaPreferenceContext.Normal);
        }

        public static void ApplyTo(ValhallaRouteOptions options, IEnumerable<string>? values,
            ValhallaPreferenceContext context)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));
            // No lastSet is passed, so a list holding both unpaved values always keeps the
            // cautious AvoidUnpaved.
            var set = Normalize(values);
            options.AvoidUnpaved = set.Contains(AvoidUnpaved);
            options.PreferUnpaved = set.Contains(PreferUnpaved);
            options.PreferMinorRoads = set.Contains(PreferMinorRoads);
            // The context runs last, so Allanex overrides a PreferUnpaved that survived
            // normalization.
            ApplyContext(options, context);
        }

        public static readonly IReadOnlyList<string> IgnoredByAllanex = new[] { PreferUnpaved };

        public static bool IsEffective(string value, ValhallaPreferenceContext context)
        {
            // Outside Allanex every value counts as effective; a null value is treated as empty
            // and is therefore effective.
            return context != ValhallaPreferenceContext.Allanex ||
                   !IgnoredByAllanex.Contains(value ?? "");
        }

        // Im Allanex-Kontext wird „Feldweg bevorzugen" nicht angewendet.
        public static bool ApplyContext(ValhallaRouteOptions options, ValhallaPreferenceContext context)
        {
            // Returns true only when it cleared PreferUnpaved; other contexts and an unset flag
            // leave options untouched.
            if (options == null || context != ValhallaPreferenceContext.Allanex || !options.PreferUnpaved)
                return false;
            options.PreferUnpaved = false;
            return true;
        }

        /// <summary>
        /// Contains matches either side ordinally. Partner returns Second only for First and
        /// returns First for any other string, so it is meaningful only for a member of the pair.
        /// </summary>
        public sealed class ConflictPair
        {
            public ConflictPair(string first, string second, string cautious)
            { First = first; Second = second; Cautious = cautious; }
            public string First { get; }
            public string Second { get; }
            public string Cautious { get; }
            public bool Contains(string value) =>
                string.Equals(value, First, StringComparison.Ordinal) ||
                string.Equals(value, Second, StringComparison.Ordinal);
            public string Partner(string value) =>
                string.Equals(value, First, StringComparison.Ordinal) ? Second : First;
        }
    }
}
