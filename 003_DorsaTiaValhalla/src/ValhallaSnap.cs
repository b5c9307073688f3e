using System;
using System.Collections.Generic;
using System.Text.Json;

namespace DorsaTia.Valhalla
{
    /// <summary>What the engine decided about one point.</summary>
    public enum ValhallaSnapVerdict
    {
        /// <summary>No decision: no usable answer.</summary>
        Undetermined,
        /// <summary>The point was matched onto a road; Lat/Lon hold the matched position.</summary>
        Snapped,
        /// <summary>The engine found no road for the point.</summary>
        NotSnappedToRoad,
    }

    public sealed class ValhallaSnapResult
    {
        public ValhallaSnapVerdict Verdict { get; set; }
        public double Lat { get; set; }
        public double Lon { get; set; }
        /// <summary>Distance from the given point to the matched position in metres, when reported.</summary>
        public double? DistanceMeters { get; set; }
    }

    /// <summary>
    /// Snapping of a single point onto the road network through /trace_attributes (map_snap).
    /// </summary>
    public static class ValhallaSnap
    {
        // Valhalla error codes that mean "no road here": no suitable edges near the location, no
        // path for the input, map matching failed to find a path.
        private static readonly int[] NoRoadErrorCodes = { 171, 442, 444 };

        /// <summary>
        /// Request for one point. Map matching needs a shape of at least two points, so the point
        /// is sent twice.
        /// </summary>
        public static string BuildSnapRequestJson(double lat, double lon, ValhallaTravelMode travelMode)
        {
            var point = new Dictionary<string, object> { ["lat"] = lat, ["lon"] = lon };
            var req = new Dictionary<string, object>
            {
                ["shape"] = new[] { point, point },
                ["costing"] = ValhallaRequestBuilder.CostingFor(travelMode),
                ["shape_match"] = "map_snap",
                ["filters"] = new Dictionary<string, object>
                {
                    ["attributes"] = new[]
                    {
                        "matched.point", "matched.type", "matched.edge_index", "matched.distance_from_trace_point"
                    },
                    ["action"] = "include"
                }
            };
            return JsonSerializer.Serialize(req);
        }

        /// <summary>
        /// Reads the first matched point: "matched"/"interpolated" → Snapped, "unmatched" or a
        /// no-road error → NotSnappedToRoad, anything else → Undetermined. Never throws.
        /// </summary>
        public static ValhallaSnapResult ParseSnapResponse(string json)
        {
            var result = new ValhallaSnapResult { Verdict = ValhallaSnapVerdict.Undetermined };
            if (string.IsNullOrWhiteSpace(json)) return result;
            try
            {
                using var doc = JsonDocument.Parse(json);
                var root = doc.RootElement;
                if (root.ValueKind != JsonValueKind.Object) return result;

                if (root.TryGetProperty("error_code", out var code) && code.ValueKind == JsonValueKind.Number)
                {
                    if (Array.IndexOf(NoRoadErrorCodes, code.GetInt32()) >= 0)
                        result.Verdict = ValhallaSnapVerdict.NotSnappedToRoad;
                    return result;
                }

                if (!root.TryGetProperty("matched_points", out var points) || points.ValueKind != JsonValueKind.Array
                    || points.GetArrayLength() == 0)
                    return result;

                var first = points[0];
                var type = first.TryGetProperty("type", out var t) && t.ValueKind == JsonValueKind.String
                    ? t.GetString() : null;
                if (string.Equals(type, "unmatched", StringComparison.Ordinal))
                {
                    result.Verdict = ValhallaSnapVerdict.NotSnappedToRoad;
                    return result;
                }
                if ((type == "matched" || type == "interpolated")
                    && first.TryGetProperty("lat", out var la) && la.ValueKind == JsonValueKind.Number
                    && first.TryGetProperty("lon", out var lo) && lo.ValueKind == JsonValueKind.Number)
                {
                    result.Verdict = ValhallaSnapVerdict.Snapped;
                    result.Lat = la.GetDouble();
                    result.Lon = lo.GetDouble();
                    if (first.TryGetProperty("distance_from_trace_point", out var d) && d.ValueKind == JsonValueKind.Number)
                        result.DistanceMeters = d.GetDouble();
                }
            }
            catch (JsonException) { }
            return result;
        }
    }
}
