/*
 * Holds the fixed list of style element definitions (background and areas, roads, tunnels and
 * bridges, lines, labels), each with a group, a kind, day and night default elements and
 * source-layer specs whose filters are JSON-array strings. Build assembles the list through the
 * factory helpers Fill, Line, Road and Label, which all take their defaults from E, and Elements
 * keeps the result in a static field after first access. CreateDefaultVariant copies the defaults
 * in catalog order. Normalize rebuilds a stored variant against the catalog, repairing or clamping
 * each value. BrunnelFilter derives a bridge or tunnel filter from a road filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorsaTia.Core.Maps.Styles;

/// <summary>
/// Der feste Element-Katalog des eigenen Offline-Stils mit den Tages- und Nachtvorgaben je Element.
/// </summary>
public static class OfflineStyleCatalog
{
    /// <summary>
    /// Ids of the tunnel and bridge definitions that Build adds, so Find(TunnelsId) and
    /// Find(BridgesId) return those entries.
    /// </summary>
    public const string BridgesId = "bridges";
    public const string TunnelsId = "tunnels";

    // Schließt Tunnel und Brücken aus den normalen Straßen- und Wegfiltern aus.
    private const string NoTunnelBridge = @"[""!has"",""is_tunnel""],[""!has"",""is_bridge""]";

    // Breiten der Hauptstraßen (Zoom, Breite) für Füllung und Hülle.
    private static readonly double[][] MajorFill = [[7, 0.8], [10, 2.3], [12, 3.8], [14, 6.2], [16, 11]];
    /// <summary>
    /// Each inner array is a (zoom, width) pair. The casing is wider than the fill at every stop,
    /// e.g. at zoom 14 it is 9.4 against 6.2. Build passes these same array instances to all four
    /// major road types, so changing an entry changes all of them.
    /// </summary>
    private static readonly double[][] MajorCasing = [[7, 1.8], [10, 4], [12, 5.8], [14, 9.4], [16, 16]];

    /// <summary>
    /// Null until Elements is first read; after that it holds the list Build returned.
    /// </summary>
    private static List<OfflineStyleElementDefinition>? elements;

    /// <summary>
    /// Baut aus einem Straßenfilter den Filter für Brücken oder Tunnel: Der Ausschluss von Tunneln und
    /// Brücken wird durch die Bedingung auf <paramref name="flag"/> ersetzt, sonst wird sie vorangestellt.
    /// </summary>
    public static string BrunnelFilter(string? filter, string flag) {
        // For flag "is_bridge" this is ["has","is_bridge"].
        var positive = $"[\"has\",\"{flag}\"]";
        // A road with no filter at all only needs the flag condition.
        if (string.IsNullOrEmpty(filter))
            return positive;
        // The road filters in Build embed NoTunnelBridge verbatim, so this swaps the exclusion for
        // the flag check. For example, the service filter becomes
        // ["all",["has","is_bridge"],["==","kind","minor_road"],["==","kind_detail","service"]].
        // Every occurrence is replaced.
        if (filter.Contains(NoTunnelBridge))
            return filter.Replace(NoTunnelBridge, positive);
        // Filters without the exclusion are wrapped in "all" so both must hold. For example,
        // ["==","kind","rail"] with "is_tunnel" gives
        // ["all",["has","is_tunnel"],["==","kind","rail"]].
        return $"[\"all\",{positive},{filter}]";
    }

    /// <summary>
    /// The first read runs Build; later reads return the same cached list.
    /// </summary>
    public static IReadOnlyList<OfflineStyleElementDefinition> Elements => elements ??= Build();

    /// <summary>
    /// Linear search with an ordinal comparison of ids; returns null when no definition has that
    /// id.
    /// </summary>
    public static OfflineStyleElementDefinition? Find(string id) => Elements.FirstOrDefault(e => e.Id == id);

    /// <summary>
    /// Every definition contributes a Clone of its night or day default, in catalog order.
    /// </summary>
    public static OfflineStyleVariant CreateDefaultVariant(bool night) =>
        new() { Elements = [.. Elements.Select(e => (night ? e.NightDefault : e.DayDefault).Clone())] };

    /// <summary>
    /// Setzt den Stil in gültige Grenzen: fehlende Elemente werden mit den Vorgaben ergänzt, ungültige
    /// Farben ersetzt, Deckkraft und Breite begrenzt und nicht ausblendbare Elemente sichtbar gemacht.
    /// </summary>
    public static void Normalize(OfflineStyleVariant variant, bool night)
    {
        // The variant is rebuilt from the catalog. The result follows catalog order, has one
        // element per definition, and drops stored elements whose id is not in the catalog.
        var result = new List<OfflineStyleElement>();
        foreach (var definition in Elements)
        {
            // A stored element is cloned before repair; a missing one is replaced by a clone of
            // the default for the current mode.
            var current = variant.Find(definition.Id)?.Clone();
            if (current == null)
                current = (night ? definition.NightDefault : definition.DayDefault).Clone();
            // The id is forced to the definition's id.
            current.Id = definition.Id;
            // The defaults of the same mode supply the replacement for any colour that fails
            // validation.
            var defaults = night ? definition.NightDefault : definition.DayDefault;
            // A stored "#FF80DEEA" loses its alpha and becomes "#80deea"; a value such as "red"
            // falls back to the default colour.
            current.Color = OfflineStyleColor.NormalizeOr(current.Color, defaults.Color);
            current.CasingColor = OfflineStyleColor.NormalizeOr(current.CasingColor, defaults.CasingColor);
            current.HaloColor = OfflineStyleColor.NormalizeOr(current.HaloColor, defaults.HaloColor);
            // NaN becomes fully opaque; other values are clamped to 0..1, e.g. 1.7 → 1 and -0.2 →
            // 0.
            current.Opacity = double.IsNaN(current.Opacity) ? 1 : Math.Max(0, Math.Min(1, current.Opacity));
            // Width is a percentage of the catalog widths and is clamped to 25..400, e.g. 10 → 25
            // and 500 → 400.
            current.WidthPercent = Math.Max(25, Math.Min(400, current.WidthPercent));
            // Definitions that cannot be hidden are made visible whatever the stored value says.
            if (!definition.CanHide)
                current.Visible = true;
            result.Add(current);
        }
        // The variant's list is replaced as a whole, not edited in place.
        variant.Elements = result;
    }

    /// <summary>
    /// The order of this list is the element order that CreateDefaultVariant and Normalize produce:
    /// background and areas, then ways and roads, tunnels, bridges, rail and ferry, boundaries, and
    /// finally labels.
    /// </summary>
    private static List<OfflineStyleElementDefinition> Build()
    {
        // Background is built directly and has no layer specs. Most fills match a kind in both
        // landcover and landuse. Fills given visible: false start hidden in both modes. Water and
        // sea split water features on the same four kinds via NotIn and In, so a water polygon
        // matches exactly one of them.
        var definitions = new List<OfflineStyleElementDefinition>
        {
            new() { Id = "background", Group = OfflineStyleGroup.Areas, Kind = OfflineStyleKind.Background,
                DayDefault = E("background", "#cccccc"), NightDefault = E("background", "#34373d") },
            Fill("earth", "#e2dfda", "#1f1f1f", layers: [Layer("earth", null)]),
            Fill("settlement", "#e6dfdc", "#272626", visible: false, layers:
            [
                Layer("landcover", In("kind", "urban_area")),
                Layer("landuse", In("kind", "residential"))
            ]),
            Fill("industrial", "#d1dde1", "#222222",
                layers: [Layer("landuse", In("kind", "industrial", "commercial", "railway"))]),
            Fill("farmland", "#eef0d5", "#23251d", visible: false, layers:
            [
                Layer("landcover", In("kind", "farmland")),
                Layer("landuse", In("kind", "farmland"))
            ]),
            Fill("meadow", "#a7dbbf", "#192a24", layers:
            [
                Layer("landcover", In("kind", "grassland")),
                Layer("landuse", In("kind", "grassland", "grass", "meadow", "village_green"))
            ]),
            Fill("forest", "#a7dbbf", "#192a24", layers:
            [
                Layer("landcover", In("kind", "forest")),
                Layer("landuse", In("kind", "forest"))
            ]),
            Fill("wood", "#a9dba9", "#1e2721", layers:
            [
                Layer("landcover", In("kind", "scrub")),
                Layer("landuse", In("kind", "wood", "scrub"))
            ]),
            Fill("rock", "#ddd8d0", "#2a2a2a", visible: false, layers:
            [
                Layer("landcover", In("kind", "barren")),
                Layer("landuse", In("kind", "bare_rock"))
            ]),
            Fill("glacier", "#eef6fb", "#2c3236", visible: false, layers:
            [
                Layer("landcover", In("kind", "glacier")),
                Layer("landuse", In("kind", "glacier"))
            ]),
            Fill("sand", "#e8e4d0", "#28282a",
                layers: [Layer("landuse", In("kind", "beach", "sand"))]),
            Fill("wetland", "#c5e3dc", "#1c2826", visible: false,
                layers: [Layer("landuse", In("kind", "wetland"))]),
            Fill("park", "#a7dbbf", "#192a24", layers:
                [Layer("landuse", In("kind", "park", "garden", "allotments",
                    "recreation_ground", "cemetery", "golf_course", "dog_park",
                    "playground", "pitch", "zoo"))]),
            Fill("public", "#e4dad9", "#252424", layers:
                [Layer("landuse", In("kind", "hospital", "school", "university", "college",
                    "kindergarten"))]),
            Fill("aerodrome", "#dadbdf", "#1e1e1e", layers:
                [Layer("landuse", In("kind", "aerodrome", "airfield", "runway"))]),
            Fill("pedestrian", "#e3e0d4", "#1e1e1e", layers:
                [Layer("landuse", In("kind", "pedestrian", "dam", "pier", "platform"))]),
            Fill("protected", "#a7dbbf", "#192a24", layers:
                [Layer("landuse", In("kind", "national_park", "nature_reserve", "protected_area"))]),
            Fill("military", "#f0b4b4", "#4a2424", visible: false, opacity: 0.45,
                layers: [Layer("landuse", In("kind", "military"))]),
            // Binnengewässer und Meer sind getrennt einstellbar.
            Fill("water", "#80deea", "#31353f",
                layers: [Layer("water", NotIn("kind", "ocean", "sea", "bay", "strait"))]),
            Fill("sea", "#80deea", "#31353f",
                layers: [Layer("water", In("kind", "ocean", "sea", "bay", "strait"))]),
            Fill("buildings", "#a29c93", "#111111", opacity: 0.9,
                layers: [Layer("buildings", In("kind", "building", "building_part"))]),
        };
        {
            // Nachts werden die Gebäude schwächer gezeigt.
            var building = definitions.Find(d => d.Id == "buildings")!;
            // Fill gave both defaults opacity 0.9 in separate objects, so only the night default
            // drops to 0.6 and the day default keeps 0.9.
            building.NightDefault.Opacity = 0.6;
        }
        // Wege
        definitions.Add(Line("track", OfflineStyleGroup.Roads, "#7d7d7d", "#333333", true, RoadLayer(
            $"[\"all\",{NoTunnelBridge},[\"==\",\"kind\",\"path\"],[\"==\",\"kind_detail\",\"track\"]]",
            Stops(13, 0.6, 14, 1, 16, 2.6, 18, 5.5), null)));
        // Track takes path features whose kind_detail is track, and path takes kinds other and
        // path whose kind_detail is not track, so a path feature lands in only one element. Both
        // are plain lines with no casing or dash.
        definitions.Add(Line("path", OfflineStyleGroup.Roads, "#7d7d7d", "#333333", true, RoadLayer(
            $"[\"all\",{NoTunnelBridge},[\"in\",\"kind\",\"other\",\"path\"],[\"!=\",\"kind_detail\",\"track\"]]",
            Stops(13, 0.6, 14, 1, 16, 2.6, 18, 5.5), null)));
        // Straßen
        definitions.Add(Road("service", "#ffffff", "#c4c4c4", "#333333", "#1f1f1f", $"[\"all\",{NoTunnelBridge},[\"==\",\"kind\",\"minor_road\"],[\"==\",\"kind_detail\",\"service\"]]",
            fill: Stops(13, 0.5, 16, 3.5, 18, 8), casing: Stops(13, 0.8, 16, 5, 18, 10)));
        // Minor roads split on kind_detail: "service" goes to the service element above, and every
        // other minor_road comes here.
        definitions.Add(Road("minor", "#ffffff", "#b5b5b5", "#3d3d3d", "#1f1f1f", $"[\"all\",{NoTunnelBridge},[\"==\",\"kind\",\"minor_road\"],[\"!=\",\"kind_detail\",\"service\"]]",
            fill: Stops(12, 0.6, 13, 1.6, 14, 3.6, 16, 9, 18, 16), casing: Stops(12, 1.2, 13, 2.6, 14, 5.5, 16, 12, 18, 20)));
        // Links match on is_link for any kind. The highway element and the road label filters
        // exclude is_link, so ramps draw only with this element.
        definitions.Add(Road("link", "#f0b060", "#e0e0e0", "#7d6a3e", "#1f1f1f", $"[\"all\",{NoTunnelBridge},[\"has\",\"is_link\"]]",
            fill: Stops(13, 1.2, 14, 2.8, 16, 6), casing: Stops(13, 2.5, 14, 4.5, 16, 9)));
        // Hauptstraßen; tertiär umfasst alle übrigen Hauptstraßen.
        foreach (var (type, color, dayCasing, night, nightCasing) in new[]
        {
            ("tertiary", "#f2c14e", "#c9a23e", "#9c8a48", "#5f5730"),
            ("secondary", "#f2c14e", "#c9a23e", "#9c8a48", "#5f5730"),
            ("primary", "#f2c14e", "#c9a23e", "#9c8a48", "#5f5730"),
            ("trunk", "#f2c14e", "#c9a23e", "#9c8a48", "#5f5730")
        })
        {
            // Tertiary matches every major_road whose kind_detail is not trunk, primary or
            // secondary, so it catches the rest. The other three match their own kind_detail
            // exactly.
            var detail = type == "tertiary"
                ? "[\"!in\",\"kind_detail\",\"trunk\",\"primary\",\"secondary\"]"
                : $"[\"==\",\"kind_detail\",\"{type}\"]";
            // All four major types share one colour set and the same width arrays; they differ
            // only in id and filter.
            definitions.Add(Road(type, color, dayCasing, night, nightCasing,
                filter: $"[\"all\",{NoTunnelBridge},[\"==\",\"kind\",\"major_road\"],{detail}]",
                fill: OfflineStyleCatalog.MajorFill, casing: OfflineStyleCatalog.MajorCasing));
        }
        // Highways start at zoom 6, one step before the major roads, which start at zoom 7.
        var motor = Road("highway", "#3f77c8", "#24548f", "#4a6fa8", "#243a5e", $"[\"all\",{NoTunnelBridge},[\"==\",\"kind\",\"highway\"],[\"!has\",\"is_link\"]]",
            fill: Stops(6, 1.4, 10, 3, 12, 4.6, 14, 7.4, 16, 13), casing: Stops(6, 2.8, 10, 5, 12, 7, 14, 10.8, 16, 18));
        definitions.Add(motor);
        // Tunnel und Brücken werden aus den Straßenelementen abgeleitet.
        definitions.Add(new OfflineStyleElementDefinition { Id = TunnelsId, Group = OfflineStyleGroup.Roads,
            Kind = OfflineStyleKind.Tunnel, DayDefault = E(TunnelsId, "#8c8c8c", opacity: 0.5), NightDefault = E(TunnelsId, "#7a7a7a", opacity: 0.45) });
        // Neither the tunnel nor the bridge definition sets Layers. Tunnels default to opacity 0.5
        // by day and 0.45 by night, and bridges to "#333333" by day and black by night.
        definitions.Add(new OfflineStyleElementDefinition { Id = BridgesId, Group = OfflineStyleGroup.Roads,
            Kind = OfflineStyleKind.Bridge, DayDefault = E(BridgesId, "#333333"), NightDefault = E(BridgesId, "#000000") });
        // Linien
        var rail = Line("rail", OfflineStyleGroup.Lines, "#a7b1b3", "#454545", true, RoadLayer(
            "[\"==\",\"kind\",\"rail\"]", Stops(8, 0.4, 14, 1.4, 18, 4), [2,2], null));
        // RoadLayer does not set WidthBase, so it is set afterwards on the single layer that Line
        // wrapped.
        rail.Layers[0].WidthBase = 1.4;
        definitions.Add(rail);
        // Ferry is hidden by default and dashed 3 on, 2 off.
        definitions.Add(Line("ferry", OfflineStyleGroup.Lines, "#5a8fd0", "#3a5a80", false, RoadLayer(
            "[\"==\",\"kind\",\"ferry\"]", Stops(8, 0.6, 14, 1.4, 18, 3), [3,2], null)));
        // Grenzen
        definitions.Add(Line("boundaries", OfflineStyleGroup.Lines, "#adadad", "#5b6374", true, new OfflineStyleLayerSpec
        {
            SourceLayer = "boundaries", Filter = "[\"!=\",\"kind\",\"country\"]",
            WidthStops = Stops(4, 0.6, 10, 1.4), WidthBase = 1, Dash = [3, 2]
        }));
        // Country borders are split from other boundaries on kind "country". They draw black by
        // day and light grey by night, slightly wider than the dashed boundary lines.
        definitions.Add(Line("country", OfflineStyleGroup.Lines, "#000000", "#c8c8c8", true, new OfflineStyleLayerSpec
        {
            SourceLayer = "boundaries", Filter = "[\"==\",\"kind\",\"country\"]",
            WidthStops = Stops(4, 0.8, 10, 1.8), WidthBase = 1, Dash = [3, 2]
        }));

        // Beschriftungen
        definitions.Add(Label("roadref", "#1a3d6d", "#ffffff", "#b9d2f2", "#12161c", LabelLayer("roads",
            "[\"all\",[\"has\",\"ref\"],[\"!has\",\"is_link\"],[\"in\",\"kind\",\"major_road\"],[\"in\",\"kind_detail\",\"tertiary\"]]",
            "{ref}", Stops(13, 19, 14, 22), 2, 12), LabelLayer("roads",
            "[\"all\",[\"has\",\"ref\"],[\"!has\",\"is_link\"],[\"in\",\"kind\",\"major_road\"],[\"in\",\"kind_detail\",\"secondary\"]]",
            "{ref}", Stops(11, 20, 13, 25, 14, 28), 2.2, 11), LabelLayer("roads",
            "[\"all\",[\"has\",\"ref\"],[\"!has\",\"is_link\"],[\"in\",\"kind\",\"highway\",\"major_road\"],[\"in\",\"kind_detail\",\"motorway\",\"trunk\",\"primary\"]]",
            "{ref}", Stops(9, 25, 11, 28, 14, 33), 2.6, 9)));
        // Country names show from zoom 2 and, as the only label with a maxZoom, stop after zoom 8.
        definitions.Add(Label("countrylabel", "#6b6b6b", "#ffffff", "#bdbdbd", "#1f1f1f", LabelLayer("places", "[\"==\",\"kind\",\"country\"]",
            "{name}", Stops(2, 18, 5, 24, 7, 28), 1.6, 2, 8)));
        definitions.Add(Label("region", "#b3b3b3", "#e0e0e0", "#9a9a9a", "#1f1f1f", LabelLayer("places", "[\"==\",\"kind\",\"region\"]",
            "{name}", Stops(5, 17, 9, 21), 1.4, 4)));
        // Localities split by population_rank: city ≥ 13, town 10 to 12, and village for
        // everything below, in two layers (7 to 9 from zoom 11, under 7 from zoom 13). Each
        // locality matches one band; rank 9, for example, falls into village's first layer.
        definitions.Add(Label("city", "#3a3a3a", "#ffffff", "#f0f0f0", "#1f1f1f", LabelLayer("places", "[\"all\",[\"==\",\"kind\",\"locality\"],[\">=\",\"population_rank\",13]]",
            "{name}", Stops(5, 25, 8, 31, 12, 37, 14, 41), 1.8, 5)));
        definitions.Add(Label("town", "#4a4a4a", "#ffffff", "#d8d8d8", "#1f1f1f", LabelLayer("places", "[\"all\",[\"==\",\"kind\",\"locality\"],[\">=\",\"population_rank\",10],[\"<\",\"population_rank\",13]]",
            "{name}", Stops(7, 21, 11, 28, 14, 33), 1.6, 7)));
        definitions.Add(Label("village", "#5c5c5c", "#e0e0e0", "#c0c0c0", "#212121",
            LabelLayer("places", "[\"all\",[\"==\",\"kind\",\"locality\"],[\">=\",\"population_rank\",7],[\"<\",\"population_rank\",10]]",
            "{name}", Stops(9, 19, 12, 24, 14, 28), 1.5, 11), LabelLayer("places", "[\"all\",[\"==\",\"kind\",\"locality\"],[\"<\",\"population_rank\",7]]",
            "{name}", Stops(11, 17, 13, 21, 14, 23), 1.3, 13)));
        // Neighbourhood and macrohood names share one element and show from zoom 13.
        definitions.Add(Label("hood", "#8f8f8f", "#ffffff", "#8a8a8a", "#1f1f1f",
            LabelLayer("places", "[\"in\",\"kind\",\"neighbourhood\",\"macrohood\"]",
            "{name}", Stops(12, 15, 14, 18, 16, 20), 1.2, 13)));
        // Sea and inland water names share one element; null maxZoom and placement are passed only
        // to reach the italic font argument.
        definitions.Add(Label("waterlabel", "#3d6a9e", "#e3eef8", "#8fb4d9", "#0e1a26", LabelLayer("water",
            In("kind", "sea", "ocean", "bay", "strait", "fjord", "lake", "water", "reservoir", "lagoon"),
            "{name}", Stops(3, 20, 8, 24, 12, 26, 14, 28), 1.4, 3, null, null, "Noto Sans Italic")));
        // Names of natural and park points, shown from zoom 12.
        definitions.Add(Label("poi", "#4f6b3a", "#ffffff", "#a9c48f", "#1f1f1f", LabelLayer("pois",
            In("kind", "peak", "volcano", "park", "nature_reserve", "national_park", "protected_area", "forest", "beach", "glacier"),
            "{name}", Stops(12, 19, 14, 22, 16, 24), 1.4, 12)));
        // Placement "line" lays the name along the road geometry; links and roads without a name
        // are excluded.
        definitions.Add(Label("roadname", "#4d4d4d", "#ffffff", "#c8c8c8", "#1a1a1a", LabelLayer("roads",
            "[\"all\",[\"has\",\"name\"],[\"!has\",\"is_link\"],[\"in\",\"kind\",\"highway\",\"major_road\",\"minor_road\"]]",
            "{name}", Stops(13, 19, 15, 22, 17, 26), 1.6, 13, null, "line")));
        // River, canal and stream names also follow the line, in the same italic font as water
        // labels.
        definitions.Add(Label("waterway", "#3d6a9e", "#ffffff", "#8fb4d9", "#0e1a26", LabelLayer("water",
            In("kind", "river", "canal", "stream"), "{name}", Stops(12, 18, 14, 21, 16, 24), 1.4, 12, null, "line", "Noto Sans Italic")));
        return definitions;
    }

    /// <summary>
    /// Every default starts at WidthPercent 100 with the casing visible. The casing colour equals
    /// the main colour and the halo is white unless given, so fills and lines get a casing the
    /// colour of their fill.
    /// </summary>
    private static OfflineStyleElement E(string id, string color, bool visible = true, double opacity = 1,
        string? casing = null, string? halo = null) => new()
    {
        Id = id, Color = color, Visible = visible, Opacity = opacity, WidthPercent = 100,
        CasingVisible = true, CasingColor = casing ?? color, HaloColor = halo ?? "#ffffff"
    };

    /// <summary>
    /// Day and night defaults share visibility and opacity and differ only in colour; they are
    /// separate objects.
    /// </summary>
    private static OfflineStyleElementDefinition Fill(string id, string day, string night, bool visible = true,
        double opacity = 1, params OfflineStyleLayerSpec[] layers) => new()
    {
        Id = id, Group = OfflineStyleGroup.Areas, Kind = OfflineStyleKind.Fill, Layers = [.. layers],
        DayDefault = E(id, day, visible, opacity), NightDefault = E(id, night, visible, opacity)
    };

    /// <summary>
    /// Lines carry the caller's single layer spec and no casing colour of their own.
    /// </summary>
    private static OfflineStyleElementDefinition Line(string id, OfflineStyleGroup group, string day, string night,
        bool visible, OfflineStyleLayerSpec layer) => new()
    {
        Id = id, Group = group, Kind = OfflineStyleKind.Line, Layers = [layer],
        DayDefault = E(id, day, visible), NightDefault = E(id, night, visible)
    };

    /// <summary>
    /// Roads get one "roads" layer with fill and casing width stops and no dash, plus day and night
    /// casing colours.
    /// </summary>
    private static OfflineStyleElementDefinition Road(string id, string day, string dayCasing, string night,
        string nightCasing, string filter, double[][] fill, double[][] casing) => new()
    {
        Id = id, Group = OfflineStyleGroup.Roads, Kind = OfflineStyleKind.Road, Layers = [RoadLayer(filter, fill, null, casing)],
        DayDefault = E(id, day, casing: dayCasing), NightDefault = E(id, night, casing: nightCasing)
    };

    /// <summary>
    /// Labels differ per mode in text colour and halo colour; size, halo width and zooms come from
    /// the layer specs.
    /// </summary>
    private static OfflineStyleElementDefinition Label(string id, string day, string dayHalo,
        string night, string nightHalo, params OfflineStyleLayerSpec[] layers) => new()
    {
        Id = id, Group = OfflineStyleGroup.Labels, Kind = OfflineStyleKind.Label,
        Layers = [.. layers], DayDefault = E(id, day, halo: dayHalo), NightDefault = E(id, night, halo: nightHalo)
    };

    private static OfflineStyleLayerSpec Layer(string sourceLayer, string? filter) =>
        new() { SourceLayer = sourceLayer, Filter = filter };

    /// <summary>
    /// Despite the name, it also builds the rail, ferry, track and path specs; the source layer is
    /// always "roads".
    /// </summary>
    private static OfflineStyleLayerSpec RoadLayer(string? filter, double[][] width, double[]? dash,
        double[][]? casing = null) => new()
    {
        SourceLayer = "roads", Filter = filter, WidthStops = width, CasingStops = casing, Dash = dash
    };

    /// <summary>
    /// Size stops are (zoom, size) pairs; a null maxZoom, placement or font leaves that setting
    /// unset in the spec.
    /// </summary>
    private static OfflineStyleLayerSpec LabelLayer(string sourceLayer, string? filter, string field,
        double[][] size, double halo, int minZoom, int? maxZoom = null,
        string? placement = null, string? font = null) => new()
    {
        SourceLayer = sourceLayer, Filter = filter, TextField = field, TextSizeStops = size,
        HaloWidth = halo, MinZoom = minZoom, MaxZoom = maxZoom, Placement = placement, Font = font
    };

    /// <summary>
    /// In("kind", "beach", "sand") gives ["in","kind","beach","sand"].
    /// </summary>
    private static string In(string key, params string[] values) =>
        $"[\"in\",\"{key}\",{string.Join(",", values.Select(v => $"\"{v}\""))}]";

    /// <summary>
    /// The same list form with "!in", used to exclude the sea kinds from inland water.
    /// </summary>
    private static string NotIn(string key, params string[] values) =>
        $"[\"!in\",\"{key}\",{string.Join(",", values.Select(v => $"\"{v}\""))}]";

    /// <summary>
    /// Turns a flat zoom/value list into pairs, e.g. Stops(13, 19, 14, 22) → [[13,19],[14,22]].
    /// With an odd count, the last value is dropped by the integer division.
    /// </summary>
    private static double[][] Stops(params double[] pairs)
    {
        var result = new double[pairs.Length / 2][];
        for (var i = 0; i < result.Length; i++)
            result[i] = [pairs[2 * i], pairs[2 * i + 1]];
        return result;
    }
}
