/*
 * Builds the six factory map styles, each starting from the catalog's default day and night
 * variants and then adjusted element by element. CreateAll assembles them in a fixed order
 * (Standard, Classic, High Contrast, Outdoor, Motorcycle, Dark) and can replace each built-in name
 * through a lookup keyed by NameKey. Set is the single edit path: it finds an element by id in one
 * variant and overwrites only the properties that were passed. Dark does not use Set; it swaps in
 * the night defaults for day and dims the night colours.
 */
using System;
using System.Collections.Generic;

namespace DorsaTia.Core.Maps.Styles
{
    /// <summary>
    /// Werkseitige Vorlagen: sechs Farbstile (Standard, Classic, High Contrast, Outdoor,
    /// Motorcycle, Dark),
    /// jeder mit Tag- und Nachtbelegung.
    /// </summary>
    public static class OfflineStyleTemplates
    {
        /// <summary>
        /// Identifiers that NameKey maps to resource keys; the standard id has no constant and is
        /// written as a literal both in NameKey and in Standard, so the two must stay identical.
        /// </summary>
        public const string ClassicId = "factory-classic";
        public const string HighContrastId = "factory-contrast";
        public const string OutdoorId = "factory-outdoor";
        public const string MotorcycleId = "factory-motorcycle";
        public const string DarkId = "factory-dark";

        /// <summary>
        /// Any id not listed, including custom style ids, yields an empty key.
        /// </summary>
        public static string NameKey(string id) => id switch
        {
            "factory-standard" => "MapStyle_Template_Standard",
            ClassicId => "MapStyle_Template_Classic",
            HighContrastId => "MapStyle_Template_Contrast",
            OutdoorId => "MapStyle_Template_Outdoor",
            MotorcycleId => "MapStyle_Template_Motorcycle",
            DarkId => "MapStyle_Template_Dark",
            _ => ""
        };

        /// <summary>
        /// Builds a new list on every call; the list order is the display order of the six
        /// templates.
        /// </summary>
        public static List<OfflineMapStyle> CreateAll(Func<string, string>? nameLookup = null)
        {
            var result = new List<OfflineMapStyle>
            {
                Standard(), Classic(), HighContrast(), Outdoor(), Motorcycle(), Dark()
            };
            foreach (var s in result)
                s.Name = nameLookup?.Invoke(NameKey(s.Id)) ?? s.Name;
            return result;
        }

        /// <summary>
        /// Every template starts with IsFactory set and with day and night variants from the
        /// catalog defaults, which the template methods below then modify in place.
        /// </summary>
        private static OfflineMapStyle New(string id, string name) => new()
        {
            Id = id,
            Name = name,
            IsFactory = true,
            Day = OfflineStyleCatalog.CreateDefaultVariant(false),
            Night = OfflineStyleCatalog.CreateDefaultVariant(true)
        };

        // Änderungswrapper mit optionalen Eigenschaften.
#pragma warning disable S107 // Wrapper
        private static void Set(OfflineStyleVariant v, string id,
            string? color = null, bool? visible = null, int? width = null,
            string? casing = null, double? opacity = null, string? halo = null,
            bool? casingVisible = null)
        {
            // An element id missing from the variant throws, so one misspelled id in any template
            // makes the whole CreateAll call fail.
            var el = v.Find(id) ?? throw new InvalidOperationException("Unbekanntes Element " + id);
            // A null argument means "leave as is", so passing color: null behaves exactly like
            // omitting it.
            if (color != null) el.Color = color;
            if (visible != null) el.Visible = visible.Value;
            if (width != null) el.WidthPercent = width.Value;
            if (casing != null) el.CasingColor = casing;
            if (opacity != null) el.Opacity = opacity.Value;
            if (halo != null) el.HaloColor = halo;
            if (casingVisible != null) el.CasingVisible = casingVisible.Value;
        }
#pragma warning restore S107

        /// <summary>
        /// Uses the catalog defaults unchanged.
        /// </summary>
        private static OfflineMapStyle Standard() => New("factory-standard", "Standard");

        private static OfflineMapStyle Classic()
        {
            var s = New(ClassicId, "Classic");
            // The visibility switches are shared by day and night, while the land-cover colours
            // below differ per variant.
            foreach (var v in new[] { s.Day, s.Night })
            {
                Set(v, "settlement", visible: true);
                Set(v, "farmland", visible: true);
                Set(v, "rock", visible: true);
                Set(v, "glacier", visible: true);
                Set(v, "wetland", visible: true);
                Set(v, "military", visible: true);
                Set(v, "ferry", visible: true);
            }
            Set(s.Day, "meadow", color: "#d3eabf");
            Set(s.Day, "forest", color: "#9fd09a");
            // Protected areas are drawn at 35 percent opacity so that the land cover beneath stays
            // visible.
            Set(s.Day, "protected", color: "#8fcf9f", opacity: 0.35);
            Set(s.Night, "meadow", color: "#1d2820");
            Set(s.Night, "forest", color: "#1a2b1d");
            Set(s.Night, "protected", color: "#2a4a35", opacity: 0.35);
            return s;
        }

        private static OfflineMapStyle HighContrast()
        {
            var s = New(HighContrastId, "Contrast");
            var d = s.Day;
            // The day variant brightens the land to white and saturates the water, so that roads
            // and labels stand out.
            Set(d, "background", color: "#e0e0e0");
            Set(d, "earth", color: "#ffffff");
            Set(d, "water", color: "#4fc3f7");
            Set(d, "sea", color: "#4fc3f7");
            Set(d, "forest", color: "#b9e3b0");
            Set(d, "wood", color: "#b9e3b0");
            Set(d, "meadow", color: "#d9f0cf");
            Set(d, "park", color: "#c7e9c0");
            // Buildings are hidden in both variants of this style to reduce clutter.
            Set(d, "buildings", visible: false);
            // Major roads get 130 as WidthPercent and a black casing; minor and service roads get
            // 120 with grey casings.
            Set(d, "highway", color: "#1565c0", width: 130, casing: "#000000");
            Set(d, "trunk", color: "#b71c1c", width: 130, casing: "#000000");
            Set(d, "primary", color: "#e53935", width: 130, casing: "#000000");
            Set(d, "secondary", color: "#fb8c00", width: 130, casing: "#000000");
            Set(d, "tertiary", color: "#fdd835", width: 130, casing: "#000000");
            Set(d, "link", color: "#fb8c00", width: 130, casing: "#000000");
            Set(d, "minor", color: "#ffffff", width: 120, casing: "#555555");
            Set(d, "service", color: "#ffffff", width: 120, casing: "#777777");
            Set(d, "track", color: "#5d4037", width: 130);
            Set(d, "path", color: "#424242", width: 130);
            Set(d, "country", color: "#000000", width: 150);
            Set(d, "bridges", color: "#000000", width: 120);
            Set(d, "tunnels", color: "#555555", opacity: 0.45);
            // Place and road-number labels share width and halo settings; only roadref gets dark
            // blue text, the others black, all with a white halo.
            foreach (var r in new[] { "city", "town", "village", "hood", "region", "roadref" })
                Set(d, r, color: r == "roadref" ? "#0d2c5a" : "#000000", width: 110, halo: "#ffffff");
            var n = s.Night;
            Set(n, "background", color: "#101010");
            Set(n, "earth", color: "#000000");
            Set(n, "water", color: "#0d2a40");
            Set(n, "sea", color: "#0d2a40");
            Set(n, "forest", color: "#0f2414");
            Set(n, "wood", color: "#0f2414");
            Set(n, "meadow", color: "#12200f");
            Set(n, "park", color: "#12200f");
            Set(n, "buildings", visible: false);
            Set(n, "highway", color: "#42a5f5", width: 130, casing: "#000000");
            Set(n, "trunk", color: "#e53935", width: 130, casing: "#000000");
            Set(n, "primary", color: "#ef5350", width: 130, casing: "#000000");
            Set(n, "secondary", color: "#ffa726", width: 130, casing: "#000000");
            Set(n, "tertiary", color: "#ffee58", width: 130, casing: "#000000");
            Set(n, "link", color: "#ffa726", width: 130, casing: "#000000");
            Set(n, "minor", color: "#9e9e9e", width: 120, casing: "#000000");
            Set(n, "service", color: "#7a7a7a", width: 120, casing: "#000000");
            Set(n, "track", color: "#a1887f", width: 130);
            Set(n, "path", color: "#9e9e9e", width: 130);
            Set(n, "country", color: "#ffffff", width: 150);
            Set(n, "bridges", color: "#d0d0d0", width: 120);
            Set(n, "tunnels", color: "#9e9e9e", opacity: 0.45);
            // At night, label colours are inverted: white text on a black halo.
            foreach (var r in new[] { "city", "town", "village", "hood", "region", "roadref" })
                Set(n, r, color: "#ffffff", width: 110, halo: "#000000");
            return s;
        }

        private static OfflineMapStyle Outdoor()
        {
            var s = New(OutdoorId, "Outdoor");
            // Turns on the terrain layers (rock, glacier, wetland, farmland) plus military and
            // ferry in both variants.
            foreach (var v in new[] { s.Day, s.Night })
            {
                Set(v, "rock", visible: true);
                Set(v, "glacier", visible: true);
                Set(v, "wetland", visible: true);
                Set(v, "farmland", visible: true);
                Set(v, "military", visible: true);
                Set(v, "ferry", visible: true);
            }
            var d = s.Day;
            Set(d, "earth", color: "#f1eee6");
            Set(d, "forest", color: "#8cc78a");
            Set(d, "wood", color: "#a8d49a");
            Set(d, "meadow", color: "#d3eab5");
            Set(d, "farmland", color: "#f2efd8");
            Set(d, "rock", color: "#d9d0c1");
            Set(d, "wetland", color: "#b8dcd5");
            Set(d, "protected", color: "#5fae63", opacity: 0.3);
            // Tracks and paths are widened to 170 and 150, while minor roads in the day variant
            // are narrowed to 90, shifting emphasis toward off-road ways.
            Set(d, "track", color: "#8b5a2b", width: 170);
            Set(d, "path", color: "#a0522d", width: 150);
            Set(d, "minor", width: 90);
            // Night changes only the woodland, protected-area, track and path elements; every
            // other night element keeps its default.
            var n = s.Night;
            Set(n, "forest", color: "#18301c");
            Set(n, "wood", color: "#1c2c1c");
            Set(n, "protected", color: "#2e5a32", opacity: 0.3);
            Set(n, "track", color: "#b07a45", width: 170);
            Set(n, "path", color: "#9a6a40", width: 150);
            return s;
        }

        private static OfflineMapStyle Motorcycle()
        {
            var s = New(MotorcycleId, "Motorcycle");
            // Both variants hide paths and tracks and show settlements and ferries.
            foreach (var v in new[] { s.Day, s.Night })
            {
                Set(v, "settlement", visible: true);
                Set(v, "path", color: null, visible: false);
                Set(v, "track", color: null, visible: false);
                Set(v, "ferry", visible: true);
            }
            var d = s.Day;
            Set(d, "settlement", color: "#ece4e4");
            // In the day variant the highway is muted and narrowed to 90, while trunk through
            // tertiary roads grow from 110 to 125 in warm colours, each with a darker casing.
            Set(d, "highway", color: "#9aa5b1", width: 90, casing: "#6b7785");
            Set(d, "trunk", color: "#c0392b", width: 110, casing: "#7b241c");
            Set(d, "primary", color: "#e74c3c", width: 115, casing: "#922b21");
            Set(d, "secondary", color: "#f39c12", width: 125, casing: "#a04000");
            Set(d, "tertiary", color: "#f1c40f", width: 125, casing: "#b7950b");
            // Building opacity is halved in the day variant only.
            Set(d, "buildings", opacity: 0.5);
            Set(d, "bridges", color: "#3b3b3b", width: 110);
            var n = s.Night;
            Set(n, "settlement", color: "#262222");
            Set(n, "highway", color: "#5d6d7e", width: 90, casing: "#2c3e50");
            Set(n, "trunk", color: "#a93226", width: 110, casing: "#3b0f0b");
            Set(n, "primary", color: "#c0392b", width: 115, casing: "#3b0f0b");
            Set(n, "secondary", color: "#d68910", width: 125, casing: "#3e2603");
            Set(n, "tertiary", color: "#b7950b", width: 125, casing: "#3a2f03");
            Set(n, "bridges", color: "#000000", width: 110);
            return s;
        }

        private static OfflineMapStyle Dark()
        {
            var s = New(DarkId, "Dark");
            // Day is replaced by the night default variant, so both variants start dark; only the
            // night variant is dimmed below, so day keeps the undimmed night defaults.
            s.Day = OfflineStyleCatalog.CreateDefaultVariant(true);
            foreach (var e in s.Night.Elements)
            {
                // The catalog entry for the element's id supplies its Kind, which selects the
                // dimming factor.
                var d = OfflineStyleCatalog.Find(e.Id);
                // Bridges keep their default night colour.
                if (d.Kind == OfflineStyleKind.Bridge) continue;
                // Roads, lines, labels and tunnels are scaled by 0.75 and every other kind by 0.7,
                // so linear features and text get a different factor from areas.
                if (d.Kind is OfflineStyleKind.Road or OfflineStyleKind.Line or
                    OfflineStyleKind.Label or OfflineStyleKind.Tunnel)
                    e.Color = OfflineStyleColor.Scale(e.Color, 0.75);
                else
                    e.Color = OfflineStyleColor.Scale(e.Color, 0.7);
            }
            return s;
        }
    }
}
