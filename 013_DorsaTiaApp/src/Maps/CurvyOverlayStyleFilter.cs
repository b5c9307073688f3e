using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using DorsaTia.Core.Maps;

namespace DorsaTia.App.Maps;

/// <summary>
/// Keeps the Curvy Roads layers the checkbox selection asks for and drops the rest, so a
/// deselected tier paints nothing. Layers whose tier or rank filter names only non-selected
/// values are removed; filters naming some non-selected values are narrowed. Styles without
/// recognizable filters pass through unchanged.
/// </summary>
public static class CurvyOverlayStyleFilter
{
    private const string TierProperty = "tier";
    private const string RankProperty = "rank";

    /// <summary>
    /// Returns styleJson with every layer whose tier/rank filter names only non-selected
    /// values removed, and the remaining filters narrowed to the selected values. Returns
    /// the input unchanged when it parses to no JSON object with a layers array or when the
    /// selection is all-display.
    /// </summary>
    public static string Apply(string styleJson, CurvyTierSelection tiers)
    {
        // An all-display selection needs no filtering, and returning the original text avoids
        // reserializing it.
        if (string.IsNullOrWhiteSpace(styleJson) || tiers.IsAllDisplay)
        {
            return styleJson;
        }

        JsonNode? root;
        try
        {
            // Malformed JSON is passed through untouched rather than hiding the whole overlay.
            root = JsonNode.Parse(styleJson);
        }
        catch (JsonException)
        {
            return styleJson;
        }

        if (root is not JsonObject style || style["layers"] is not JsonArray layers)
        {
            return styleJson;
        }

        var filtered = new JsonArray();
        // Each layer is cloned because a node can belong to only one parent and it is being moved
        // into the new array.
        foreach (var layerNode in layers.ToList())
        {
            if (layerNode?.DeepClone() is not JsonObject layer)
            {
                continue;
            }
            // Rank filters are checked first, then tier filters; both drop the values the
            // selection does not include.
            var rankValues = ValuesOf(layer["filter"], RankProperty);
            // A layer with a rank filter is decided by ranks alone; its tier filter, if any, is
            // not checked.
            if (rankValues.Count > 0)
            {
                var keptRanks = rankValues.Where(tiers.IncludesRank).ToList();
                if (keptRanks.Count == 0)
                {
                    continue;
                }
                if (keptRanks.Count != rankValues.Count)
                {
                    // Narrowing runs only when some values were dropped, so untouched filters keep
                    // their original form.
                    layer["filter"] = BuildFilter(keptRanks, RankProperty, (JsonArray)layer["filter"]!);
                }
                filtered.Add(layer);
                continue;
            }
            var tierValues = TierValuesOf(layer["filter"]);
            if (tierValues.Count == 0)
            {
                // Layers with no recognizable tier filter, such as base lines or labels, are
                // always kept.
                filtered.Add(layer);
                continue;
            }
            var kept = tierValues.Where(tiers.Includes).ToList();
            if (kept.Count == 0)
            {
                continue; // every tier this layer renders is unselected - draw nothing
            }
            if (kept.Count != tierValues.Count)
            {
                layer["filter"] = BuildFilter(kept, TierProperty, (JsonArray)layer["filter"]!);
            }
            filtered.Add(layer);
        }

        style["layers"] = filtered;
        // Layers that are not JSON objects have been dropped by now, so the output can be shorter
        // than the input even when every filter is kept.
        return style.ToJsonString();
    }

    /// <summary>
    /// The tier numbers a supported tier filter names: ["==", "tier", 2] or
    /// ["in", "tier", 1, 2, 3, 4]. Empty for every other filter shape, which makes Apply
    /// pass the layer through unchanged.
    /// </summary>
    public static IReadOnlyList<int> TierValuesOf(JsonNode? filter) => ValuesOf(filter, TierProperty);

    /// <summary>Same shapes as <see cref="TierValuesOf"/> but over the given property.</summary>
    private static IReadOnlyList<int> ValuesOf(JsonNode? filter, string property)
    {
        if (filter is not JsonArray parts || parts.Count < 3)
        {
            return Array.Empty<int>();
        }
        var filterOperator = ValueAsString(parts[0]);
        if (filterOperator != "==" && filterOperator != "in")
        {
            return Array.Empty<int>();
        }
        if (!string.Equals(ValueAsString(parts[1]), property, StringComparison.Ordinal))
        {
            return Array.Empty<int>();
        }
        // "==" names exactly one value; a multi-value filter must use "in".
        if (filterOperator == "==" && parts.Count != 3)
        {
            return Array.Empty<int>();
        }
        var values = new List<int>();
        for (var index = 2; index < parts.Count; index++)
        {
            // A value that ParseRank returns as 0 makes the whole filter unrecognized, so the
            // layer is not narrowed on a partial reading.
            var value = CurvyTierSelection.ParseRank(ValueAsString(parts[index]));
            if (value == 0)
            {
                return Array.Empty<int>();
            }
            // Duplicates are collapsed so that ["in","tier",2,2] counts as one value and compares
            // correctly with the kept set.
            if (!values.Contains(value))
            {
                values.Add(value);
            }
        }
        return values;
    }

    /// <summary>Builds ["==", prop, x] for one value, ["in", prop, x, y, ...] otherwise.</summary>
    private static JsonArray BuildFilter(IReadOnlyList<int> values, string property, JsonArray original)
    {
        var filter = new JsonArray(values.Count == 1 ? "==" : "in", property);
        foreach (var value in values)
        {
            // Each value is copied from the original filter, so a filter that named integers
            // still names integers after narrowing, and one that named strings names strings.
            filter.Add(original.Skip(2).First(v => CurvyTierSelection.ParseRank(ValueAsString(v)) == value)!.DeepClone());
        }
        return filter;
    }

    /// <summary>
    /// The value as a string: string values as they are, integer values in invariant
    /// culture, null for anything else.
    /// </summary>
    private static string? ValueAsString(JsonNode? node)
    {
        if (node is not JsonValue value)
        {
            return null;
        }
        if (value.TryGetValue<string>(out var text))
        {
            return text;
        }
        // Numbers that do not fit an int, such as 2.5, give null and therefore an unrecognized
        // filter.
        return value.TryGetValue<int>(out var number) ? number.ToString(CultureInfo.InvariantCulture) : null;
    }
}
