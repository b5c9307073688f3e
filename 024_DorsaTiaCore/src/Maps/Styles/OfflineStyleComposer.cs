/*
 * Turns one style variant into a compact MapLibre V8 style JSON string with a single vector
 * source. Compose walks the element catalog in several passes, and layer order in the array is
 * drawing order, bottom to top: background and areas, then tunnels, road casings, road centres,
 * bridges, and finally lines and labels. For each catalog entry the element comes from the variant
 * by id, or else from the catalog's DayDefault. LineLayer, Base and Stops assemble the layer
 * objects, and ComputeKey hashes the finished string.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace DorsaTia.Core.Maps.Styles;

/// <summary>
/// Baut aus einer <see cref="OfflineMapStyle"/>-Variante das vollstaendige MapLibre-Stil-Dokument
/// (V8), mit der einzigen Quelle <see cref="SourceName"/>. Die Layer-IDs folgen dem Schema
/// "element-nummer".
/// </summary>
public static class OfflineStyleComposer
{
    /// <summary>Quellbezeichner im Stil.</summary>
    public const string SourceName = "protomaps";

    /// <summary>
    /// Erzeugt das Stil-JSON der Variante. Die Strassen-Elemente bestimmen Farbe und Breite
    /// jeder Klasse; Tunnel und Bruecken nutzen zusaetzlich ihre eigenen Elemente.
    /// </summary>
    public static string Compose(OfflineStyleVariant variant)
    {
        ArgumentNullException.ThrowIfNull(variant);

        // Layers added later are drawn above earlier ones in MapLibre, so the order of the passes
        // below decides what covers what.
        var layers = new JsonArray();
        foreach (var def in OfflineStyleCatalog.Elements)
        {
            var element = variant.Find(def.Id) ?? def.DayDefault;
            // This pass emits only area-type entries; roads, the Lines group and the Labels group
            // are emitted later, and AddLayers itself drops Bridge and Tunnel kinds.
            if (def.Kind == OfflineStyleKind.Road || def.Group == OfflineStyleGroup.Lines || def.Group == OfflineStyleGroup.Labels)
                continue; // Strassen-, Linien- und Beschriftungsebenen: unten
            AddLayers(layers, def, element);
        }

        // Tunnels come before every surface road layer, so roads on the surface are painted over
        // them.
        AddTunnelLayers(layers, variant);

        // Je Strassenklasse erst der Rand aller Abschnitte, dann alle Mitten: ein Casing vom
        // naechsten Segment ueberdeckt so keine Strasse.
        foreach (var def in OfflineStyleCatalog.Elements.Where(d => d.Kind == OfflineStyleKind.Road))
        {
            var element = variant.Find(def.Id) ?? def.DayDefault;
            // A road whose element is hidden, or whose casing is switched off, gets no casing
            // layers at all; its centre layers are still decided separately below.
            if (!element.Visible || !element.CasingVisible)
                continue;
            // The counter restarts for each class, so ids stay unique per class, for example
            // "x-casing-0" and "x-casing-1" for a class with two layer specs.
            var i = 0;
            foreach (var spec in def.Layers) // alle Abschnitte einer Klasse behalten ihren Rand
                layers.Add(LineLayer($"{def.Id}-casing-{i++}", spec, spec.CasingStops ?? spec.WidthStops,
                    element.CasingColor, 1.0, element.WidthPercent, round: true));
        }

        foreach (var def in OfflineStyleCatalog.Elements.Where(d => d.Kind == OfflineStyleKind.Road))
        {
            var element = variant.Find(def.Id) ?? def.DayDefault;
            if (!element.Visible)
                continue;
            var i = 0;
            foreach (var spec in def.Layers)
                layers.Add(LineLayer($"{def.Id}-{i++}", spec, spec.WidthStops,
                    element.Color, 1.0, element.WidthPercent, round: true));
        }

        // Bruecken nach den Strassen, damit sie ueber ihnen liegen.
        AddBridgeLayers(layers, variant);

        // Linien (Bahn, Grenzen, Fluesse) und Beschriftungen zuletzt: hoeher als Flaechen,
        // Strassen und Bruecken.
        foreach (var def in OfflineStyleCatalog.Elements)
        {
            if (def.Group != OfflineStyleGroup.Lines && def.Group != OfflineStyleGroup.Labels)
                continue;
            AddLayers(layers, def, variant.Find(def.Id) ?? def.DayDefault);
        }

        var root = new JsonObject
        {
            ["version"] = 8,
            ["name"] = "TD Kartenstil",
            ["sources"] = new JsonObject
            {
                [SourceName] = new JsonObject { ["type"] = "vector" },
            },
            ["layers"] = layers,
        };
        return root.ToJsonString(new JsonSerializerOptions
        {
            WriteIndented = false,
            Encoder       = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        });
    }

    /// <summary>Fingerabdruck des Stils: die ersten fuenf Bytes seines SHA-1-Hashs als Hex.</summary>
    public static string ComputeKey(string styleJson)
    {
        using var sha = SHA1.Create();
        // A null input is hashed as the empty string rather than throwing.
        var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(styleJson ?? ""));
        var sb   = new StringBuilder();
        // Five bytes give a key of exactly 10 lowercase hex characters.
        for (var i = 0; i < 5; i++) sb.Append(hash[i].ToString("x2"));
        return sb.ToString();
    }

    /// <summary>
    /// Only Road-kind classes have casings; Line-kind classes in the Roads group take part in the
    /// tunnel and bridge roadway passes but never get a plain casing.
    /// </summary>
    private static IEnumerable<OfflineStyleElementDefinition> RoadClasses() =>
        OfflineStyleCatalog.Elements.Where(d =>
            d.Group == OfflineStyleGroup.Roads &&
            (d.Kind == OfflineStyleKind.Road || d.Kind == OfflineStyleKind.Line));

    /// <summary>Kopie des Layers mit dem <c>brunnel</c>-Filter fuer das angegebene Merkmal, ohne Strichelung.</summary>
    private static OfflineStyleLayerSpec Brunnel(OfflineStyleLayerSpec spec, string flag) => new()
    {
        SourceLayer = spec.SourceLayer,
        Filter      = OfflineStyleCatalog.BrunnelFilter(spec.Filter, flag),
        WidthStops  = spec.WidthStops,
        CasingStops = spec.CasingStops,
        WidthBase   = spec.WidthBase,
        Dash        = null,
        MinZoom     = spec.MinZoom,
        MaxZoom     = spec.MaxZoom,
    };

    /// <summary>Strichmuster der Tunnel.</summary>
    internal static readonly double[] TunnelDash = [1.5, 1.0];
    internal const double BridgeRimFactor = 1.5;

    /// <summary>
    /// Tunnel: bei sichtbarem Tunnel-Rand erst gestrichelte Raender in der Tunnelfarbe, dann die
    /// Fahrbahnen mit der Deckkraft des Tunnel-Elements (mindestens 0,05).
    /// </summary>
    private static void AddTunnelLayers(JsonArray layers, OfflineStyleVariant variant)
    {
        var def      = OfflineStyleCatalog.Find("tunnels");
        var tunnels  = variant.Find(def.Id) ?? def.DayDefault;
        if (!tunnels.Visible) return;

        var casing   = tunnels.CasingVisible;
        // The tunnel opacity never drops below 0.05; an Opacity of 0 becomes 0.05.
        var tunnelOpacity = Math.Max(0.05, tunnels.Opacity);

        // Raender aller Strassenklassen, gestrichelt sobald der Tunnel-Rand sichtbar ist.
        foreach (var def2 in RoadClasses().Where(d => d.Kind == OfflineStyleKind.Road))
        {
            var element = variant.Find(def2.Id) ?? def2.DayDefault;
            if (!element.Visible) continue;
            var i = 0;
            foreach (var raw in def2.Layers)
            {
                var spec = Brunnel(raw, "is_tunnel");
                // Dashed tunnel casings use round false, because round is only set when Dash is
                // null.
                spec.Dash = casing ? TunnelDash : null;
                layers.Add(LineLayer($"{def2.Id}-tunnel-casing-{i++}", spec, spec.CasingStops ?? spec.WidthStops,
                    tunnels.Color, 1.0, element.WidthPercent, round: spec.Dash == null));
            }
        }

        // Fahrbahnen; Linien-Klassen werden bei sichtbarem Tunnel-Rand ebenfalls gestrichelt.
        foreach (var def2 in RoadClasses())
        {
            var element = variant.Find(def2.Id) ?? def2.DayDefault;
            if (!element.Visible) continue;
            var i = 0;
            foreach (var raw in def2.Layers)
            {
                var spec = Brunnel(raw, "is_tunnel");
                // Road-kind classes are never dashed here; only Line-kind classes take the dash,
                // and only while the tunnel casing is on.
                if (def2.Kind == OfflineStyleKind.Line & casing) spec.Dash = TunnelDash;
                // Line-kind classes multiply the two opacities, for example 0.5 times 0.8 gives
                // 0.4; road classes use the tunnel opacity alone.
                var opacity = def2.Kind == OfflineStyleKind.Line ? tunnelOpacity * element.Opacity : tunnelOpacity;
                layers.Add(LineLayer($"{def2.Id}-tunnel-{i++}", spec, spec.WidthStops,
                    element.Color, opacity, element.WidthPercent, round: spec.Dash == null));
            }
        }
    }

    /// <summary>
    /// Bruecken: ist das Brueckenelement sichtbar, erhaelt jede Strassenklasse einen verbreiterten
    /// Rand in dessen Farbe, sonst den gewohnten Strassenrand. Darueber liegen die Fahrbahnen.
    /// </summary>
    private static void AddBridgeLayers(JsonArray layers, OfflineStyleVariant variant)
    {
        var bridgeDef = OfflineStyleCatalog.Find("bridges");
        // The bridge element's visibility only chooses the kind of rim; the bridge roadway layers
        // further down are drawn either way.
        var bridges   = variant.Find(bridgeDef.Id) ?? bridgeDef.DayDefault;

        // Rand: Linien-Klassen bekommen eine aus ihrer Breite skalierte Umrissbreite.
        foreach (var def in RoadClasses())
        {
            var element = variant.Find(def.Id) ?? def.DayDefault;
            if (!element.Visible) continue;
            var i = 0;
            foreach (var raw in def.Layers)
            {
                var spec = Brunnel(raw, "is_bridge");
                if (bridges.Visible)
                {
                    // Line-kind classes derive the rim from their own width, because they carry no
                    // casing stops.
                    var stops = def.Kind != OfflineStyleKind.Road ? ScaleStops(spec.WidthStops, 2.4, 1.0) : (spec.CasingStops ?? spec.WidthStops);
                    // Worked example: a class at 100 percent with the bridge element at 120
                    // percent gives 100 * 120 / 100 * 1.5 = 180 percent.
                    var rim = (int)Math.Round(element.WidthPercent * bridges.WidthPercent / 100.0 * BridgeRimFactor);
                    layers.Add(LineLayer($"{def.Id}-bridge-casing-{i++}", spec, stops, bridges.Color, 1.0, rim, round: false));
                }
                else if (def.Kind == OfflineStyleKind.Road && element.CasingVisible)
                {
                    layers.Add(LineLayer($"{def.Id}-bridge-casing-{i++}", spec, spec.CasingStops ?? spec.WidthStops, element.CasingColor, 1.0, element.WidthPercent, round: true));
                }
            }
        }

        // Fahrbahnen der Bruecken ueber ihren Raendern.
        foreach (var def in RoadClasses())
        {
            var element = variant.Find(def.Id) ?? def.DayDefault;
            if (!element.Visible) continue;
            var i = 0;
            foreach (var raw in def.Layers)
            {
                var spec = Brunnel(raw, "is_bridge");
                var opacity = def.Kind == OfflineStyleKind.Line ? element.Opacity : 1.0;
                // Bridge roadways are always drawn with round set to false; only Line-kind classes
                // carry their element opacity, while roads stay fully opaque.
                layers.Add(LineLayer($"{def.Id}-bridge-{i++}", spec, spec.WidthStops, element.Color, opacity, element.WidthPercent, round: false));
            }
        }
    }

    /// <summary>Jede Breitenstufe mit Faktor und +Zuschlag skaliert – Umriss zur Fahrbahn je Stufe.</summary>
    private static double[][] ScaleStops(double[][] stops, double factor, double add)
    {
        // Each stop is read as a [zoom, width] pair; for example [14, 2] becomes [14, 2 * 2.4 + 1
        // = 5.8]. The zoom is left as it is.
        return [.. stops.Select(s => new[] { s[0], (s[1] * factor) + add })];
    }

    private static void AddLayers(JsonArray layers, OfflineStyleElementDefinition def, OfflineStyleElement element)
    {
        if (def.Kind == OfflineStyleKind.Bridge || def.Kind == OfflineStyleKind.Tunnel)
            return; // Nebenstrecken-Layer: AddTunnelLayers/AddBridgeLayers

        // Entries that cannot be hidden still produce their layer even when Visible is false.
        if (!element.Visible && def.CanHide)
            return; // ausgeblendet: gar kein Layer statt einer unsichtbaren Flaeche

        if (def.Kind == OfflineStyleKind.Background)
        {
            // The background layer has no source, filter or zoom range, and it is emitted once
            // whatever the number of layer specs.
            layers.Add(new JsonObject
            {
                ["id"]    = "background",
                ["type"]  = "background",
                ["paint"] = new JsonObject { ["background-color"] = element.Color },
            });
            return;
        }

        var i = 0;
        foreach (var spec in def.Layers)
        {
            var id = $"{def.Id}-{i++}";
            switch (def.Kind)
            {
                case OfflineStyleKind.Fill:
                {
                    var paint = new JsonObject { ["fill-color"] = element.Color };
                    // Opacity at 0.999 or above leaves out fill-opacity, so MapLibre's default of
                    // full opacity applies; otherwise it is rounded, for example 0.456 to 0.46.
                    if (element.Opacity < 0.999)
                        paint["fill-opacity"] = Math.Round(element.Opacity, 2);
                    layers.Add(Base(id, "fill", spec, paint));
                    break;
                }
                case OfflineStyleKind.Line:
                    layers.Add(LineLayer(id, spec, spec.WidthStops, element.Color, element.Opacity,
                        element.WidthPercent, round: false));
                    break;
                case OfflineStyleKind.Label:
                {
                    // For labels, WidthPercent scales the text size stops, without a base.
                    var layout = new JsonObject { ["text-field"] = spec.TextField, ["text-size"] = Stops(spec.TextSizeStops, element.WidthPercent, null) };
                    if (!string.IsNullOrEmpty(spec.Placement))
                        layout["symbol-placement"] = spec.Placement;
                    if (!string.IsNullOrEmpty(spec.Font))
                        layout["text-font"] = new JsonArray(JsonValue.Create(spec.Font));
                    var paint = new JsonObject
                    {
                        ["text-color"]      = element.Color,
                        ["text-halo-color"] = element.HaloColor,
                        ["text-halo-width"] = spec.HaloWidth,
                    };
                    var symbol = Base(id, "symbol", spec, paint);
                    symbol["layout"] = layout;
                    layers.Add(symbol);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Builds one line layer from the given stops rather than from spec.WidthStops, so callers can
    /// pass casing or scaled stops with the same spec.
    /// </summary>
    private static JsonObject LineLayer(string id, OfflineStyleLayerSpec spec, double[][] stops,
        string color, double opacity, int widthPercent, bool round)
    {
        var paint = new JsonObject
        {
            ["line-color"] = color,
            ["line-width"] = Stops(stops, widthPercent, spec.WidthBase),
        };
        // Same threshold as for fills: 0.999 or more writes no line-opacity.
        if (opacity < 0.999)
            paint["line-opacity"] = Math.Round(opacity, 2);
        if (spec.Dash != null)
            paint["line-dasharray"] = new JsonArray(spec.Dash.Select(d => (JsonNode?)JsonValue.Create(d)).ToArray());

        var layer = Base(id, "line", spec, paint);
        // Round caps and joins are only set when asked for; otherwise the layer has no layout
        // object.
        if (round)
            layer["layout"] = new JsonObject { ["line-cap"] = "round", ["line-join"] = "round" };
        return layer;
    }

    private static JsonObject Base(string id, string type, OfflineStyleLayerSpec spec, JsonObject paint)
    {
        var layer = new JsonObject
        {
            ["id"]           = id,
            ["type"]         = type,
            ["source"]       = SourceName,
            ["source-layer"] = spec.SourceLayer,
        };

        if (spec.MinZoom.HasValue) layer["minzoom"] = spec.MinZoom.Value;
        if (spec.MaxZoom.HasValue) layer["maxzoom"] = spec.MaxZoom.Value;
        // The filter is stored as JSON text and parsed into a node here, so a malformed filter
        // string makes JsonNode.Parse throw and aborts Compose.
        if (!string.IsNullOrEmpty(spec.Filter)) layer["filter"] = JsonNode.Parse(spec.Filter);

        layer["paint"] = paint;
        return layer;
    }

    /// <summary>Zoomstufen mit ihren um den Prozentsatz skalierten Werten, optional mit Basis.</summary>
    private static JsonObject Stops(double[][] stops, int percent, double? baseValue)
    {
        // Dividing by 100.0 keeps the scaling in floating point; 150 percent turns the stop [12,
        // 3] into [12, 4.5], rounded to two decimals.
        var factor = percent / 100.0;
        var array = new JsonArray();
        foreach (var stop in stops)
            array.Add(new JsonArray(JsonValue.Create(stop[0]), JsonValue.Create(Math.Round(stop[1] * factor, 2))));
        var node = new JsonObject();
        // A base is written only when one is passed; labels pass null, so their size stops have
        // none.
        if (baseValue.HasValue)
            node["base"] = baseValue.Value;
        node["stops"] = array;
        return node;
    }
}
