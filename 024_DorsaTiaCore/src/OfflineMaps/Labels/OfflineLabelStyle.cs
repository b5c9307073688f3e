/*
 * Reads a MapLibre style JSON and turns each visible symbol layer that has a text-field into a
 * LabelRule. Each rule gets a priority from a coarse label class and the layer order, a filter
 * delegate, a zoom-dependent text size, colours parsed from CSS text and bold/italic flags from
 * the font names. It can also remove the symbol layers from a style. Filters become closures that
 * walk the original JSON filter node on every call through Eval, Lookup and ValueEquals. Str and
 * Num read JSON scalars and return null for a node of the wrong kind, which callers replace with
 * defaults.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace DorsaTia.Core.OfflineMaps.Labels;

/// <summary>
/// Erkennt und entfernt symbol-Layer aus einem Stilobjekt und liest daraus Etikettenregeln.
/// </summary>
public static class OfflineLabelStyle
{
    public const double StylePixelsPerDisplayPixel = 2.0;

    /// <summary>Priority = class × 1000 + Stilreihenfolge.</summary>
    public const int ClassStride = 1000;

    /// <summary>Liefert den Stil ohne symbol-Layer (unverändert, wenn es keine gibt).</summary>
    public static string StripSymbolLayers(string styleJson)
    {
        if (string.IsNullOrEmpty(styleJson))
            return styleJson;

        // Input that is not an object, or has no layers array, comes back unchanged. Malformed
        // JSON throws here, unlike in Parse.
        if (JsonNode.Parse(styleJson) is not JsonObject root
            || root["layers"] is not JsonArray layers)
            return styleJson;

        // The loop runs backwards so that RemoveAt does not shift entries still to be visited.
        for (var i = layers.Count - 1; i >= 0; i--)
        {
            if (string.Equals((string?)layers[i]?["type"], "symbol", StringComparison.Ordinal))
                layers.RemoveAt(i);
        }

        // The style is serialised again, so the formatting of the input is not kept.
        return root.ToJsonString();
    }

    /// <summary>true, wenn der Stil mindestens einen sichtbaren symbol-Layer mit text-field besitzt.</summary>
    public static bool HasSymbolLayers(string styleJson) => Parse(styleJson).Count > 0;

    /// <summary>
    /// Grobe Labelklasse: Länder 0, Regionen 1, Orte 2, Viertel 3, Sonstiges 4,
    /// Straßen 5 (Ref-Schilder) bzw. 6 (Namen).
    /// </summary>
    public static int LabelClass(string id, string sourceLayer, string? textField)
    {
        // All three inputs are lower-cased and null becomes empty, so every match below ignores
        // case.
        var layer = (id ?? "").ToLowerInvariant();
        var sourceLayerName = (sourceLayer ?? "").ToLowerInvariant();
        var field = (textField ?? "").ToLowerInvariant();

        // Orte: place-source-layer, alle place*-Layernamen, neighborhood.
        if (sourceLayerName is "places" or "place" or "populated_place" or "country_region"
            or "neighborhood" or "neighbourhood")
        {
            // The checks run in order. Example with source layer "places": id "place_country_1"
            // gives 0, "place_state" gives 1, "place_suburb" gives 3 and "place_city" gives 2.
            if (layer.Contains("country")) return 0;            // place_country_*
            if (layer.Contains("region") || layer.Contains("state")) return 1;
            if (layer.Contains("hood") || layer.Contains("neighbo") || layer.Contains("suburb")
                || sourceLayerName is "neighborhood" or "neighbourhood")
                return 3;                                         // neighborhood nah über dem Ort
            return 2;
        }

        // Straßen und Straßennamen: benannte 6, Ref-Schilder 5.
        if (sourceLayerName is "roads" or "road" or "road_labels" or "transportation_name")
        {
            // Example: text-field "{ref}" or id "road_shield" gives 5, while "{name}" on id
            // "road_label" gives 6.
            if (!field.Contains("{ref}") && !layer.Contains("ref") && !layer.Contains("shield"))
                return 6;
            return 5;
        }

        return 4; // Gewässer, Park-/Gebietsnamen
    }

    public static List<LabelRule> Parse(string styleJson)
    {
        var rules = new List<LabelRule>();
        if (string.IsNullOrEmpty(styleJson))
            return rules;

        JsonArray? layers;
        try
        {
            // Only JsonException is caught. A root that is not an object, or has no layers array,
            // gives an empty list.
            layers = (JsonNode.Parse(styleJson) as JsonObject)?["layers"] as JsonArray;
        }
        catch (JsonException)
        {
            return rules;
        }
        if (layers is null) return rules;

        var order = 0;
        // Non-object entries are skipped. order rises only for layers that become rules.
        foreach (var obj in layers.OfType<JsonObject>())
        {
            if (!string.Equals((string?)obj["type"], "symbol", StringComparison.Ordinal))
                continue;

            var layout = obj["layout"] as JsonObject;
            var paint = obj["paint"] as JsonObject;
            // Layers with visibility "none" produce no rule.
            if (layout is not null
                && string.Equals(Str(layout["visibility"]), "none", StringComparison.Ordinal))
                continue;

            var textField = Str(layout?["text-field"]) ?? "";
            if (textField.Length == 0) continue;   // icon-only-Stile: keine Etiketten

            // Id reads order before Priority increments it. Example: the third accepted layer
            // (order 2) of class 2 gets id fallback "label-2" and priority 2 × 1000 + 2 = 2002. A
            // lower class always sorts first as long as there are fewer than 1000 rules.
            var rule = new LabelRule
            {
                Id = Str(obj["id"]) ?? "label-" + order,
                Priority = LabelClass(Str(obj["id"]) ?? "", Str(obj["source-layer"]) ?? "", textField)
                    * ClassStride + order++,
                SourceLayer = Str(obj["source-layer"]) ?? "",
                MinZoom = Num(obj["minzoom"]) ?? 0,
                MaxZoom = Num(obj["maxzoom"]) ?? 24,
                Filter = CompileFilter(obj["filter"]),
                TextField = textField,
                TextSize = ParseStops(layout?["text-size"], 16),
                Color = ParseColor(Str(paint?["text-color"])) ?? new LabelColor(255, 0, 0, 0),
                HaloColor = ParseColor(Str(paint?["text-halo-color"])) ?? new LabelColor(0, 0, 0, 0),
                HaloWidth = Num(paint?["text-halo-width"]) ?? 0,
                Opacity = Num(paint?["text-opacity"]) ?? 1.0,
            };

            // "line-center" is treated like "line". Any other value, or none, leaves Placement
            // null.
            var placement = Str(layout?["symbol-placement"]);
            if (string.Equals(placement, "line", StringComparison.Ordinal)
                || string.Equals(placement, "line-center", StringComparison.Ordinal))
            {
                rule.Placement = LabelPlacement.Line;
            }
            else if (string.Equals(placement, "point", StringComparison.Ordinal))
            {
                rule.Placement = LabelPlacement.Point;
            }

            if (layout?["text-font"] is JsonArray fonts)
            {
                // Font names are joined and searched without regard to case; for example ["Noto
                // Sans Bold Italic"] sets both flags.
                var name = string.Join(" ", fonts.Select(f => Str(f) ?? ""));
                rule.Italic = name.IndexOf("Italic", StringComparison.OrdinalIgnoreCase) >= 0;
                rule.Bold = name.IndexOf("Bold", StringComparison.OrdinalIgnoreCase) >= 0;
            }

            rules.Add(rule);
        }

        return rules;
    }

    /// <summary>
    /// Ersetzt {name}-Platzhalter durch die Werte der Properties; das Ergebnis wird getrimmt.
    /// </summary>
    public static string ResolveTemplate(string template, IReadOnlyDictionary<string, object> props)
    {
        if (string.IsNullOrEmpty(template))
            return "";
        // A template without '{' is returned untrimmed, whereas a substituted result is trimmed.
        if (template.IndexOf('{') < 0)
            return template;

        var sb = new StringBuilder();
        var i = 0;
        while (i < template.Length)
        {
            var open = template.IndexOf('{', i);
            if (open < 0)
            {
                sb.Append(template, i, template.Length - i);
                break;
            }
            // An unclosed brace keeps the rest of the template verbatim, '{' included.
            var close = template.IndexOf('}', open + 1);
            if (close < 0)
            {
                sb.Append(template, i, template.Length - i);
                break;
            }

            sb.Append(template, i, open - i);
            // Example: "{name} ({ref})" with name "Main" and no ref gives "Main ()".
            var name = template.Substring(open + 1, close - open - 1);
            if (props.TryGetValue(name, out var value) && value is not null)
                sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            // Unbekannter {name}: wird weggelassen, nicht hingerendert.

            i = close + 1;
        }

        return sb.ToString().Trim();
    }

    /// <summary>
    /// Wertet einen MapLibre-style/2-Filter gegen die tolerierten MVT-Properties aus.
    /// Kein filter ergibt true; ein flacher Wert true/false gilt als er selbst.
    /// </summary>
    public static Func<MvtGeometryType, IReadOnlyDictionary<string, object>, bool> CompileFilter(JsonNode? filter)
        => filter is null
            ? (_, _) => true
            : (type, props) => Eval(filter, type, props);

    private static bool Eval(JsonNode node, MvtGeometryType type, IReadOnlyDictionary<string, object> props)
    {
        // A non-array node or empty array is treated as a literal: a boolean counts as itself, and
        // anything else passes.
        if (node is not JsonArray arr || arr.Count == 0)
        {
            if (node is JsonValue v && v.TryGetValue<bool>(out var flag))
                return flag;
            return true;
        }

        switch (Str(arr[0]) ?? "")
        {
            case "all":
                for (var i = 1; i < arr.Count; i++)
                    if (!Eval(arr[i], type, props))
                        return false;
                return true;
            case "any":
                for (var i = 1; i < arr.Count; i++)
                    if (Eval(arr[i], type, props))
                        return true;
                return false;
            case "none":
                for (var i = 1; i < arr.Count; i++)
                    if (Eval(arr[i], type, props))
                        return false;
                return true;
            case "!":
                // "!" without an operand is false.
                return arr.Count > 1 && !Eval(arr[1], type, props);

            case "has":
                return arr.Count > 1 && HasKey(arr[1], type, props);
            case "!has":
                return arr.Count > 1 && !HasKey(arr[1], type, props);

            case "in":
            case "!in":
                var neg = Str(arr[0]) == "!in";
                // Without a key, "in" is false and "!in" is true.
                if (arr.Count < 2)
                    return neg;
                var lhs = Lookup(arr[1], type, props);
                bool any = false;
                // Two forms are accepted: the list form ["in", key, v1, v2, ...] and the
                // expression form ["in", key, ["literal", [v1, v2]]].
                if (arr.Count == 3 && arr[2] is JsonArray rhs0
                    && Str(rhs0[0]) == "literal"
                    && rhs0.Count > 1 && rhs0[1] is JsonArray list)
                {
                    any = list.Any(item => ValueEquals(lhs, item));
                }
                else
                {
                    for (var i = 2; !any && i < arr.Count; i++)
                        any = ValueEquals(lhs, arr[i]);
                }
                return neg ? !any : any;

            case "==":
            case "!=":
            {
                // Without a right-hand side, "==" is false and "!=" is true.
                if (arr.Count < 3)
                    return arr[0] is { } opNode && Str(opNode) == "!=";
                var equals = ValueEquals(Lookup(arr[1], type, props), arr[2]);
                return (Str(arr[0]) ?? "") == "==" ? equals : !equals;
            }
            case "<":
            case "<=":
            case ">":
            case ">=":
            {
                if (arr.Count < 3)
                    return false;
                // The property goes through ToNumber, while the right side must be a JSON number.
                // Example: ["<=", "rank", 5] with rank "3" gives 3 <= 5, which is true.
                var a = ToNumber(Lookup(arr[1], type, props));
                var b = Num(arr[2]);
                if (a is null || b is null)
                    return false;
                return Str(arr[0]) switch
                {
                    "<" => a < b,
                    "<=" => a <= b,
                    ">" => a > b,
                    _ => a >= b,
                };
            }
            default:
                // Unknown operators let the feature through.
                return true; // unbekannter Operator: nicht unterdrücken
        }
    }

    private static bool HasKey(JsonNode keyNode, MvtGeometryType type, IReadOnlyDictionary<string, object> props)
    {
        var key = Str(keyNode);
        if (key is null)
            return false;
        // The geometry type always counts as present.
        if (key == "$type")
            return true;
        return props.ContainsKey(key);
    }

    private static object? Lookup(JsonNode keyNode, MvtGeometryType type, IReadOnlyDictionary<string, object> props)
    {
        string? key = null;
        // Accepts ["get", key], ["geometry-type"] and a bare key string.
        if (keyNode is JsonArray a1 && a1.Count > 1 && Str(a1[0]) == "get")
            key = Str(a1[1]);
        else if (keyNode is JsonArray a2 && a2.Count == 1 && Str(a2[0]) == "geometry-type")
            key = "$type";
        else
            key = Str(keyNode);

        if (key is null) return null;
        if (key == "$type")
        {
            // Other geometry types give null, which equals no literal.
            return type switch
            {
                MvtGeometryType.Point => "Point",
                MvtGeometryType.LineString => "LineString",
                MvtGeometryType.Polygon => "Polygon",
                _ => null
            };
        }

        return props.TryGetValue(key, out var value) ? value : null;
    }

    private static bool ValueEquals(object? value, JsonNode? literal)
    {
        if (value is null || literal is null)
            return false;

        if (literal is JsonValue jv)
        {
            // A string literal compares against the value's text form, so a value of 5L matches
            // "5".
            if (jv.TryGetValue<string>(out var s))
                return string.Equals(Convert.ToString(value, CultureInfo.InvariantCulture), s, StringComparison.Ordinal);
            if (jv.TryGetValue<bool>(out var b))
                return value is bool vb && vb == b;
            // Numbers match within 1e-9, so an int 3 matches the literal 3.0.
            var litNum = Num(literal);
            var valNum = ToNumber(value);
            return litNum is not null && valNum is not null && Math.Abs(litNum.Value - valNum.Value) < 1e-9;
        }
        return false;
    }

    /// <summary>
    /// Strings are parsed with invariant culture, and booleans count as 1 or 0.
    /// </summary>
    private static double? ToNumber(object? value) => value switch
    {
        null => null,
        double d => d,
        float f => f,
        long l => l,
        int i => i,
        bool b => b ? 1 : 0,
        string s when double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) => d,
        _ => null
    };

    /// <summary>
    /// Extrahiert Zoom-Stops (etwa text-size). Akzeptiert: Zahl, interpolate-Ausdruck
    /// und stops-Objekt. Ohne gelesene Stops kommt `fallback`.
    /// </summary>
    public static LabelStops ParseStops(JsonNode? node, double fallback)
    {
        if (node is null)
            return new LabelStops(fallback);

        // A plain number is a constant size.
        var scalar = Num(node);
        if (scalar is not null)
            return new LabelStops(scalar.Value);

        // The legacy form is {"stops": [[z, v], ...], "base": b}. Malformed pairs are dropped, and
        // the rest are sorted by zoom because LabelStops.Evaluate scans them in order.
        if (node is JsonObject obj && obj["stops"] is JsonArray stopsArr)
        {
            var list = new List<double[]>();
            foreach (var item in stopsArr.OfType<JsonArray>())
            {
                var z = item.Count > 0 ? Num(item[0]) : null;
                var v = item.Count > 1 ? Num(item[1]) : null;
                if (z is not null && v is not null)
                    list.Add(new[] { z.Value, v.Value });
            }
            if (list.Count > 0)
            {
                return new LabelStops(
                    list.OrderBy(s => s[0]).ToArray(),
                    Num(obj["base"]) ?? 1.0);
            }
        }

        // The expression form is ["interpolate", ["linear"] or ["exponential", b], input, z1, v1,
        // ...]; the input at index 2 is not checked. At least one zoom-value pair is needed, and
        // these stops are kept in the given order.
        if (node is JsonArray items
            && items.Count >= 5
            && Str(items[0]) == "interpolate")
        {
            var expBase = 1.0;
            if (items[1] is JsonArray kind && Str(kind[0]) == "exponential" && kind.Count > 1)
                expBase = Num(kind[1]) ?? 1.0;
            var list = new List<double[]>();
            for (var i = 3; i + 1 < items.Count; i += 2)
            {
                var z = Num(items[i]);
                var v = Num(items[i + 1]);
                if (z is not null && v is not null)
                    list.Add(new[] { z.Value, v.Value });
            }
            if (list.Count > 0)
                return new LabelStops(list.ToArray(), expBase);
        }

        return new LabelStops(fallback);
    }

    /// <summary>Farbe aus CSS-Text: #rgb/#rgba/#rrggbb/#rrggbbaa, rgb/rgba, hsl/hsla.</summary>
    public static LabelColor? ParseColor(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return null;
        var t = text.Trim();
        try
        {
            // The string cannot be empty here, since whitespace-only input returned null above.
            if (t[0] == '#')
            {
                var hex = t[1..];
                // Short forms double each digit; for example "#f80" becomes "ff8800".
                if (hex.Length is 3 or 4)
                    hex = string.Concat(hex.Select(c => new string(c, 2)));
                if (hex.Length == 6)
                    return new LabelColor(255, Hex(hex, 0), Hex(hex, 2), Hex(hex, 4));
                // In the 8-digit form alpha comes last; for example "#ff000080" gives red with
                // alpha 128.
                if (hex.Length == 8)
                    return new LabelColor(Hex(hex, 6), Hex(hex, 0), Hex(hex, 2), Hex(hex, 4));
                return null;
            }

            var open = t.IndexOf('(');
            var close = t.LastIndexOf(')');
            // open <= 0 means there is no function name before the parenthesis.
            if (open <= 0 || close <= open)
                return null;
            var kind = t[..open].Trim().ToLowerInvariant();
            var args = t[(open + 1)..close].Split(',').Select(p => p.Trim()).ToArray();

            if (kind is "rgb" or "rgba" && args.Length >= 3)
            {
                return new LabelColor(
                    args.Length > 3 ? (byte)Math.Round(Clamp01(double.Parse(args[3], CultureInfo.InvariantCulture)) * 255) : (byte)255,
                    Channel(args[0]), Channel(args[1]), Channel(args[2]));
            }
            if (kind is "hsl" or "hsla" && args.Length >= 3)
            {
                // Hue is in degrees, and saturation and lightness are percentages.
                var h = double.Parse(args[0], CultureInfo.InvariantCulture) / 360.0;
                var s = double.Parse(args[1].TrimEnd('%'), CultureInfo.InvariantCulture) / 100.0;
                var l = double.Parse(args[2].TrimEnd('%'), CultureInfo.InvariantCulture) / 100.0;
                var a = args.Length > 3 ? Clamp01(double.Parse(args[3], CultureInfo.InvariantCulture)) : 1.0;
                HslToRgb(h, s, l, out var r, out var g, out var b);
                // Example: hsl(120, 100%, 50%) gives h = 1/3, q = 1 and p = 0, so green is 255 and
                // red and blue are 0.
                return new LabelColor((byte)Math.Round(a * 255), r, g, b);
            }
        }
        catch (FormatException)
        {
        }
        catch (OverflowException)
        {
        }
        // Unknown functions, too few arguments, number format errors and overflow all end here as
        // null.
        return null;
    }

    private static byte Hex(string hex, int index) => byte.Parse(hex.AsSpan(index, 2),
        NumberStyles.HexNumber, CultureInfo.InvariantCulture);

    private static byte Channel(string part)
    {
        // Percent channels are scaled to 0–255 and plain numbers are clamped to that range; for
        // example "50%" gives 128.
        if (part.EndsWith("%", StringComparison.Ordinal))
            return (byte)Math.Round(Clamp01(double.Parse(part.TrimEnd('%'), CultureInfo.InvariantCulture) / 100.0) * 255);
        return (byte)Math.Max(0, Math.Min(255, Math.Round(double.Parse(part, CultureInfo.InvariantCulture))));
    }

    private static double Clamp01(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

    private static void HslToRgb(double h, double s, double l, out byte r, out byte g, out byte b)
    {
        // q and p are the upper and lower channel bounds for lightness l and saturation s.
        var q = l < 0.5 ? l * (1 + s) : l + s - l * s;
        var p = 2 * l - q;
        r = (byte)Math.Round(HueToRgb(p, q, h + 1.0 / 3.0) * 255);
        g = (byte)Math.Round(HueToRgb(p, q, h) * 255);
        b = (byte)Math.Round(HueToRgb(p, q, h - 1.0 / 3.0) * 255);
    }

    private static double HueToRgb(double p, double q, double t)
    {
        // Shifts t back into 0..1 after the ±1/3 offsets.
        if (t < 0) t += 1;
        if (t > 1) t -= 1;
        if (t < 1.0 / 6.0) return p + (q - p) * 6 * t;
        if (t < 1.0 / 2.0) return q;
        if (t < 2.0 / 3.0) return p + (q - p) * (2.0 / 3.0 - t) * 6;
        return p;
    }

    private static string? Str(JsonNode? node)
        => node is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;

    private static double? Num(JsonNode? node)
    {
        // Only JSON numbers yield a value. A numeric string gives null here, unlike in ToNumber.
        if (node is not JsonValue v)
            return null;
        if (v.TryGetValue<double>(out var d)) return d;
        if (v.TryGetValue<int>(out var i)) return i;
        if (v.TryGetValue<long>(out var l)) return l;
        if (v.TryGetValue<decimal>(out var m)) return (double)m;
        if (v.TryGetValue<JsonElement>(out var e) && e.ValueKind == JsonValueKind.Number)
            return e.GetDouble();
        return null;
    }
}
