using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace DorsaTia.Offline
{
    /// <summary>
    /// Welche Rangstufen in der Curvy-Routen-Anzeige angezeigt werden.
    /// </summary>
    public struct CurvyTierSelection
    {
        public CurvyTierSelection(bool tier1, bool tier2, bool tier3)
        {
            Tier1 = tier1;
            Tier2 = tier2;
            Tier3 = tier3;
        }

        public bool Tier1 { get; }
        public bool Tier2 { get; }
        public bool Tier3 { get; }

        public static CurvyTierSelection All => new CurvyTierSelection(true, true, true);

        public bool IsAll => Tier1 && Tier2 && Tier3;
        public bool IsNone => !Tier1 && !Tier2 && !Tier3;

        public bool Includes(int tier)
        {
            switch (tier)
            {
                case 1: return Tier1;
                case 2: return Tier2;
                case 3: return Tier3;
                // Any rank other than 1 to 3 is kept only while all three tiers are selected.
                default: return IsAll;
            }
        }

        /// <summary>Rangstufe aus einem Textwert; <c>0</c>, wenn nicht lesbar.</summary>
        public static int ParseRank(string value)
        {
            if (string.IsNullOrEmpty(value)) return 0;
            int rank;
            // Zero marks an unreadable rank, so a literal "0" is treated the same as an unparsable
            // value.
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out rank) ? rank : 0;
        }

        /// <summary>Stabiler Schluessel je Auswahl.</summary>
        public string CacheKey =>
            (Tier1 ? "1" : "-") + (Tier2 ? "2" : "-") + (Tier3 ? "3" : "-");
    }

    /// <summary>
    /// Kuerzt den Style der Curvy-Anzeige so, dass nur Layer der gewaehlten
    /// Rangstufen stehen bleiben; Layer mit mehreren Rangstufen bekommen einen
    /// auf die gewaehlten Stufen verengten Filter.
    /// </summary>
    public static class CurvyOverlayStyleFilter
    {
        private const string TierProperty = "tier";

        /// <remarks>
        /// Layer bleiben in ihrer Reihenfolge unangetastet.
        /// </remarks>
        /// <returns>
        /// Dieselbe Zeichenkette, wenn nichts zu kuerzen ist oder der Style nicht
        /// geparst werden kann.
        /// </returns>
        public static string Apply(string styleJson, CurvyTierSelection tiers)
        {
            // With every tier selected nothing is removed, so the parse and reserialize are
            // skipped and the text is returned unchanged.
            if (string.IsNullOrWhiteSpace(styleJson) || tiers.IsAll) return styleJson;

            JsonNode doc;
            try { doc = JsonNode.Parse(styleJson); }
            catch (JsonException) { return styleJson; }

            JsonObject style = doc as JsonObject;
            if (style == null) return styleJson;

            JsonArray layers = style["layers"] as JsonArray;
            if (layers == null) return styleJson;

            JsonArray kept = new JsonArray();
            // Each layer is deep-cloned because a JsonNode can belong to only one parent; adding
            // the original to kept would throw.
            foreach (JsonNode rawLayer in layers.ToList())
            {
                if (rawLayer == null) continue;
                JsonObject layer = rawLayer.DeepClone() as JsonObject;
                if (layer == null) continue;

                IReadOnlyList<int> values = TierValuesOf(layer["filter"]);
                if (values.Count == 0)
                {
                    // Kein auswertbarer Rangfilter: Layer unveraendert behalten
                    kept.Add(layer);
                    continue;
                }

                List<int> wanted = values.Where(tiers.Includes).ToList();
                // Layers whose tiers are all deselected are dropped entirely.
                if (wanted.Count == 0) continue;
                // The filter is rewritten only when some of its tiers were removed; for example
                // ["in","tier",1,2,3] with tiers 1 and 3 becomes ["in","tier",1,3], and
                // ["in","tier","1","2","3"] becomes ["in","tier","1","3"].
                if (wanted.Count != values.Count)
                    layer["filter"] = BuildFilter(wanted, (JsonArray)layer["filter"]);
                kept.Add(layer);
            }

            style["layers"] = kept;
            return style.ToJsonString();
        }

        /// <summary>
        /// Liest die Rangstufen aus einem Filter der Form <c>["==", "tier", n]</c>
        /// oder <c>["in", "tier", n, ...]</c>; sonst eine leere Liste.
        /// </summary>
        public static IReadOnlyList<int> TierValuesOf(JsonNode filter)
        {
            JsonArray arr = filter as JsonArray;
            if (arr == null || arr.Count < 3) return new int[0];
            string op = AsString(arr[0]);
            if (op != "==" && op != "in") return new int[0];
            if (!string.Equals(AsString(arr[1]), TierProperty, StringComparison.Ordinal)) return new int[0];
            // An "==" filter with extra operands is not treated as a tier filter, so its layer is
            // kept unchanged.
            if (op == "==" && arr.Count != 3) return new int[0];

            List<int> values = new List<int>();
            for (int i = 2; i < arr.Count; i++)
            {
                int rank = CurvyTierSelection.ParseRank(ValueAsString(arr[i]));
                // A single unreadable value discards the whole list, so the layer is kept
                // unchanged rather than partly filtered.
                if (rank == 0) return new int[0];
                // Duplicate ranks are collapsed, so ["in","tier",2,2] counts as a single tier.
                if (!values.Contains(rank)) values.Add(rank);
            }
            return values;
        }

        private static JsonArray BuildFilter(IReadOnlyList<int> tiers, JsonArray original)
        {
            JsonArray filter = new JsonArray(
                JsonValue.Create(tiers.Count == 1 ? "==" : "in"),
                JsonValue.Create(TierProperty));
            // Each kept value is copied from the original filter, so numbers stay numbers and
            // strings stay strings, matching the feature properties the filter was written for.
            foreach (int rank in tiers)
                filter.Add(original.Skip(2).First(v => CurvyTierSelection.ParseRank(ValueAsString(v)) == rank).DeepClone());
            return filter;
        }

        private static string AsString(JsonNode node)
        {
            JsonValue value = node as JsonValue;
            string text;
            return value != null && value.TryGetValue<string>(out text) ? text : null;
        }

        private static string ValueAsString(JsonNode node)
        {
            JsonValue value = node as JsonValue;
            if (value == null) return null;
            string text;
            if (value.TryGetValue<string>(out text)) return text;
            int number;
            // Whole-number JSON values are accepted as well as strings; a value such as 2.5 yields
            // null, which ParseRank turns into 0.
            if (value.TryGetValue<int>(out number)) return number.ToString(CultureInfo.InvariantCulture);
            return null;
        }
    }
}
