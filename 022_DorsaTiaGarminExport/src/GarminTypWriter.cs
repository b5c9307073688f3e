/*
 * Turns a map style into the text source of a Garmin TYP file. A fixed table links style element
 * ids to TYP polygon or line type numbers, each with a label, a stroke width and a draw level.
 * Write keeps only the rows whose element exists in the style and is visible. It then emits an
 * [_id] header, a [_drawOrder] block for polygons, and one [_polygon] or [_line] section per row.
 * Norm coerces every colour to #RRGGBB, and Blend flattens opacity onto the style's day or night
 * background, since each emitted colour is a plain opaque value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace DorsaTia.GarminExport
{
    public static class GarminTypWriter
    {
        // Typennummern je Element des Stils (OSM-Subset des Garmin-TYP-Formats).
        // BaseWidth ist die Strichstaerke in Pixel bei 100 % Breite; 0 = Polygon.
        internal enum Shape { Polygon, Line }
        /// <summary>
        /// One table row. Several rows may share an ElementId, and those rows then take that
        /// element's colours, width and visibility together, differing only in type number, label,
        /// base width and draw level.
        /// </summary>
        internal sealed class TypeMapping
        {
            public TypeMapping(string elementId, Shape shape, int type, string label, int baseWidth = 0, int drawLevel = 1)
            {
                ElementId = elementId; ShapeKind = shape; Type = type; Label = label;
                BaseWidth = baseWidth; DrawLevel = drawLevel;
            }
            public string ElementId { get; }
            public Shape ShapeKind { get; }
            public int Type { get; }
            public string Label { get; }
            public int BaseWidth { get; }
            public int DrawLevel { get; }
        }

        /// <summary>
        /// Sections are emitted in this table order, while [_drawOrder] sorts polygons again by
        /// DrawLevel, then Type. Polygon rows leave BaseWidth at 0 and Write never reads it for
        /// them. The id "water" drives both polygon and line rows.
        /// </summary>
        internal static readonly TypeMapping[] Mappings =
        {
            // Flaechen
            new TypeMapping("sea", Shape.Polygon, 0x32, "Sea", drawLevel: 1),
            new TypeMapping("sea", Shape.Polygon, 0x3d, "Bay", drawLevel: 2),
            new TypeMapping("settlement", Shape.Polygon, 0x10, "Residential", drawLevel: 2),
            new TypeMapping("settlement", Shape.Polygon, 0x02, "Suburb", drawLevel: 2),
            new TypeMapping("settlement", Shape.Polygon, 0x03, "Village", drawLevel: 2),
            new TypeMapping("industrial", Shape.Polygon, 0x0c, "Industrial", drawLevel: 2),
            new TypeMapping("industrial", Shape.Polygon, 0x0f, "Commercial", drawLevel: 2),
            new TypeMapping("industrial", Shape.Polygon, 0x12, "Retail", drawLevel: 2),
            new TypeMapping("farmland", Shape.Polygon, 0x26, "Farm", drawLevel: 2),
            new TypeMapping("farmland", Shape.Polygon, 0x4e, "Orchard", drawLevel: 2),
            new TypeMapping("meadow", Shape.Polygon, 0x1c, "Meadow", drawLevel: 2),
            new TypeMapping("meadow", Shape.Polygon, 0x15, "Village green", drawLevel: 3),
            new TypeMapping("meadow", Shape.Polygon, 0x1d, "Common", drawLevel: 3),
            new TypeMapping("forest", Shape.Polygon, 0x50, "Forest", drawLevel: 3),
            new TypeMapping("wood", Shape.Polygon, 0x4f, "Scrub", drawLevel: 3),
            new TypeMapping("glacier", Shape.Polygon, 0x4d, "Glacier", drawLevel: 3),
            new TypeMapping("sand", Shape.Polygon, 0x53, "Sand", drawLevel: 3),
            new TypeMapping("wetland", Shape.Polygon, 0x51, "Wetland", drawLevel: 3),
            new TypeMapping("wetland", Shape.Polygon, 0x52, "Tundra", drawLevel: 3),
            new TypeMapping("park", Shape.Polygon, 0x17, "Park", drawLevel: 4),
            new TypeMapping("park", Shape.Polygon, 0x18, "Golf course", drawLevel: 4),
            new TypeMapping("park", Shape.Polygon, 0x19, "Sports", drawLevel: 4),
            new TypeMapping("park", Shape.Polygon, 0x1a, "Cemetery", drawLevel: 4),
            new TypeMapping("park", Shape.Polygon, 0x20, "Garden", drawLevel: 4),
            new TypeMapping("public", Shape.Polygon, 0x0a, "School", drawLevel: 4),
            new TypeMapping("public", Shape.Polygon, 0x0b, "Hospital", drawLevel: 4),
            new TypeMapping("aerodrome", Shape.Polygon, 0x07, "Airport", drawLevel: 4),
            new TypeMapping("aerodrome", Shape.Polygon, 0x0e, "Runway", drawLevel: 5),
            new TypeMapping("pedestrian", Shape.Polygon, 0x25, "Pedestrian area", drawLevel: 5),
            new TypeMapping("protected", Shape.Polygon, 0x16, "Nature reserve", drawLevel: 3),
            new TypeMapping("military", Shape.Polygon, 0x04, "Military", drawLevel: 4),
            new TypeMapping("military", Shape.Polygon, 0x11, "Danger area", drawLevel: 4),
            new TypeMapping("water", Shape.Polygon, 0x3c, "Lake", drawLevel: 6),
            new TypeMapping("water", Shape.Polygon, 0x3f, "Reservoir", drawLevel: 6),
            new TypeMapping("water", Shape.Polygon, 0x41, "Small lake", drawLevel: 6),
            new TypeMapping("water", Shape.Polygon, 0x46, "River", drawLevel: 6),
            new TypeMapping("water", Shape.Polygon, 0x48, "Canal", drawLevel: 6),
            new TypeMapping("water", Shape.Polygon, 0x4c, "Lock", drawLevel: 6),
            new TypeMapping("water", Shape.Polygon, 0x3b, "Water", drawLevel: 6),
            new TypeMapping("water", Shape.Polygon, 0x47, "Waterfall", drawLevel: 6),
            new TypeMapping("buildings", Shape.Polygon, 0x13, "Building", drawLevel: 7),
            // Linien
            new TypeMapping("highway", Shape.Line, 0x01, "Motorway", baseWidth: 6, drawLevel: 1),
            new TypeMapping("trunk", Shape.Line, 0x02, "Trunk road", baseWidth: 5, drawLevel: 1),
            new TypeMapping("primary", Shape.Line, 0x03, "Primary road", baseWidth: 5, drawLevel: 1),
            new TypeMapping("secondary", Shape.Line, 0x04, "Secondary road", baseWidth: 4, drawLevel: 1),
            new TypeMapping("tertiary", Shape.Line, 0x05, "Tertiary road", baseWidth: 4, drawLevel: 1),
            new TypeMapping("minor", Shape.Line, 0x06, "Residential road", baseWidth: 3, drawLevel: 1),
            new TypeMapping("service", Shape.Line, 0x07, "Service road", baseWidth: 2, drawLevel: 1),
            new TypeMapping("link", Shape.Line, 0x08, "Ramp", baseWidth: 3, drawLevel: 1),
            new TypeMapping("link", Shape.Line, 0x09, "Motorway ramp", baseWidth: 3, drawLevel: 1),
            new TypeMapping("link", Shape.Line, 0x0b, "Exit ramp", baseWidth: 3, drawLevel: 1),
            new TypeMapping("track", Shape.Line, 0x0a, "Track", baseWidth: 2, drawLevel: 1),
            new TypeMapping("path", Shape.Line, 0x16, "Path", baseWidth: 1, drawLevel: 1),
            new TypeMapping("path", Shape.Line, 0x11, "Cycleway", baseWidth: 1, drawLevel: 1),
            new TypeMapping("rail", Shape.Line, 0x14, "Railway", baseWidth: 2, drawLevel: 1),
            new TypeMapping("ferry", Shape.Line, 0x1a, "Ferry", baseWidth: 2, drawLevel: 1),
            new TypeMapping("ferry", Shape.Line, 0x1b, "Passenger ferry", baseWidth: 2, drawLevel: 1),
            new TypeMapping("boundaries", Shape.Line, 0x1c, "Boundary", baseWidth: 1, drawLevel: 1),
            new TypeMapping("boundaries", Shape.Line, 0x1d, "Region boundary", baseWidth: 1, drawLevel: 1),
            new TypeMapping("boundaries", Shape.Line, 0x29, "Power line", baseWidth: 1, drawLevel: 1),
            new TypeMapping("country", Shape.Line, 0x1e, "Country border", baseWidth: 2, drawLevel: 1),
            new TypeMapping("water", Shape.Line, 0x18, "Stream", baseWidth: 1, drawLevel: 1),
            new TypeMapping("water", Shape.Line, 0x1f, "River", baseWidth: 2, drawLevel: 1),
            new TypeMapping("water", Shape.Line, 0x26, "Intermittent water", baseWidth: 1, drawLevel: 1)
        };

        // Element-IDs, die aus dem Stil in den TYP fliessen.
        public static IEnumerable<string> MappedElementIds => Mappings.Select(m => m.ElementId).Distinct();

        /// <summary>
        /// Rejects a null style up front. familyId and productId are written in invariant culture,
        /// and every line ends in CRLF.
        /// </summary>
        public static string Write(GarminTypStyle style, int familyId, int productId = 1)
        {
            if (style == null) throw new ArgumentNullException(nameof(style));

            // The earth element supplies the backgrounds that translucent colours are blended
            // onto. If it is missing or its colours fail Norm, the fixed defaults are used,
            // uppercased by Norm.
            GarminStyleElement earth = style.Find("earth");
            string background = Norm(earth?.DayColor, "#e2dfda");
            string nightBackground = Norm(earth?.NightColor, "#1f1f1f");

            var sb = new StringBuilder();
            // Ascii keeps the style name inside its quotes and on this one comment line.
            sb.Append("; DorsaTia - Garmin-TYP aus dem Kartenstil \"").Append(Ascii(style.Name)).Append("\"\r\n");
            sb.Append("; Erzeugt von DorsaTia.GarminExport. Tag- und Nachtfarben je Typ.\r\n");
            sb.Append("[_id]\r\n");
            sb.Append("FID=").Append(familyId.ToString(CultureInfo.InvariantCulture)).Append("\r\n");
            sb.Append("ProductCode=").Append(productId.ToString(CultureInfo.InvariantCulture)).Append("\r\n");
            sb.Append("CodePage=1252\r\n");
            sb.Append("[end]\r\n\r\n");

            // Visibility is checked per row, so the later Find calls in both loops can rely on
            // getting a non-null element.
            List<TypeMapping> polys = Mappings.Where(m => m.ShapeKind == Shape.Polygon && IsVisible(style, m.ElementId)).ToList();
            List<TypeMapping> lines = Mappings.Where(m => m.ShapeKind == Shape.Line && IsVisible(style, m.ElementId)).ToList();

            if (polys.Count > 0)
            {
                sb.Append("[_drawOrder]\r\n");
                // Ties in level are broken by type number. Here the type gets three hex digits,
                // but the sections below use two; for example, Lake is written as "Type=0x03c,6"
                // here and as "Type=0x3c" below.
                foreach (TypeMapping p in polys.OrderBy(p => p.DrawLevel).ThenBy(p => p.Type))
                    sb.Append("Type=0x").Append(p.Type.ToString("x3", CultureInfo.InvariantCulture))
                      .Append(',').Append(p.DrawLevel.ToString(CultureInfo.InvariantCulture)).Append("\r\n");
                sb.Append("[end]\r\n\r\n");
            }

            foreach (TypeMapping m in polys)
            {
                GarminStyleElement el = style.Find(m.ElementId);
                sb.Append("[_polygon]\r\n");
                sb.Append("Type=0x").Append(m.Type.ToString("x2", CultureInfo.InvariantCulture)).Append("\r\n");
                sb.Append("String1=0x04,").Append(m.Label).Append("\r\n");
                // XPM header in the order width, height, colour count, characters per pixel: no
                // pixels, two colours. Colour 1 is the day fill and colour 2 is the night fill.
                sb.Append("Xpm=\"0 0 2 0\"\r\n");
                sb.Append("\"1 c ").Append(Blend(el.DayColor, background, el.DayOpacity)).Append("\"\r\n");
                sb.Append("\"2 c ").Append(Blend(el.NightColor, nightBackground, el.NightOpacity)).Append("\"\r\n");
                sb.Append("[end]\r\n\r\n");
            }

            foreach (TypeMapping m in lines)
            {
                GarminStyleElement el = style.Find(m.ElementId);
                // WidthPercent is clamped to 25..400 and scales BaseWidth, with a minimum of 1.
                // For example, base 5 at 150 % gives 7.5, and Math.Round makes that 8. Path at 25
                // % gives 0.25, which rounds to 0 and is then raised to 1.
                int width = Math.Max(1, (int)Math.Round(m.BaseWidth * Math.Max(25, Math.Min(400, el.WidthPercent)) / 100.0));
                // A border needs both the visible flag and a day border colour. Without one, the
                // border slots repeat the fill colours, so all four palette entries are always
                // filled.
                bool border = el.BorderVisible && el.DayBorderColor != null;
                string fc = Blend(el.DayColor, background, el.DayOpacity);
                string nf = Blend(el.NightColor, nightBackground, el.NightOpacity);
                // Border colours are not blended. An unparsable border colour falls back to the
                // blended fill, and a null night border reuses the day border.
                string bc = border ? Norm(el.DayBorderColor, fc) : fc;
                string nb = border ? Norm(el.NightBorderColor ?? el.DayBorderColor, nf) : nf;
                sb.Append("[_line]\r\n");
                sb.Append("Type=0x").Append(m.Type.ToString("x2", CultureInfo.InvariantCulture)).Append("\r\n");
                sb.Append("String1=0x04,").Append(m.Label).Append("\r\n");
                sb.Append("UseOrientation=Y\r\n");
                sb.Append("LineWidth=").Append(width.ToString(CultureInfo.InvariantCulture)).Append("\r\n");
                sb.Append("BorderWidth=").Append(border ? "1" : "0").Append("\r\n");
                // Four fixed slots: 1 day line, 2 day border, 3 night line, 4 night border.
                sb.Append("Xpm=\"0 0 4 0\"\r\n");
                sb.Append("\"1 c ").Append(fc).Append("\"\r\n");
                sb.Append("\"2 c ").Append(bc).Append("\"\r\n");
                sb.Append("\"3 c ").Append(nf).Append("\"\r\n");
                sb.Append("\"4 c ").Append(nb).Append("\"\r\n");
                sb.Append("[end]\r\n\r\n");
            }

            return sb.ToString();
        }

        private static bool IsVisible(GarminTypStyle style, string id)
        {
            GarminStyleElement e = style.Find(id);
            return e != null && e.Visible;
        }

        /// <summary>
        /// Accepts 3, 6 or 8 hex digits, with or without '#' and surrounding spaces. Three digits
        /// are doubled ("abc" becomes "#AABBCC"), and eight digits keep their first six. Anything
        /// else returns the fallback, uppercased, if it is '#' followed by six characters;
        /// otherwise it returns mid grey.
        /// </summary>
        internal static string Norm(string color, string fallback)
        {
            string c = (color ?? "").Trim().TrimStart('#');
            if (c.Length == 3) c = new string(new[] { c[0], c[0], c[1], c[1], c[2], c[2] });
            if (c.Length == 8) c = c.Substring(0, 6);
            if (c.Length != 6 || !int.TryParse(c, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _))
                return fallback.StartsWith("#", StringComparison.Ordinal) && fallback.Length == 7 ? fallback.ToUpperInvariant() : "#808080";
            return "#" + c.ToUpperInvariant();
        }

        /// <summary>
        /// Each channel becomes colour*opacity + background*(1-opacity), rounded and clamped to
        /// 0..255. NaN or opacity of 0.999 and above returns the colour unchanged, and negative
        /// opacity acts as 0. Example: #FF0000 at 0.5 over #FFFFFF gives 255, 127.5→128, 127.5→128,
        /// so #FF8080.
        /// </summary>
        internal static string Blend(string color, string background, double opacity)
        {
            string c = Norm(color, "#808080");
            if (double.IsNaN(opacity) || opacity >= 0.999) return c;
            string bg = Norm(background, "#FFFFFF");
            opacity = Math.Max(0, Math.Min(1, opacity));
            // Reads channel i from a normalised "#RRGGBB": red at offset 1, green at 3, blue at 5.
            // This relies on Norm having produced exactly that shape.
            Func<string, int, int> ch = (s, i) => int.Parse(s.Substring(1 + 2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            var o = new StringBuilder("#");
            for (int i = 0; i < 3; i++)
            {
                int v = (int)Math.Round(ch(c, i) * opacity + ch(bg, i) * (1 - opacity));
                o.Append(Math.Max(0, Math.Min(255, v)).ToString("X2", CultureInfo.InvariantCulture));
            }
            return o.ToString();
        }

        /// <summary>
        /// Keeps characters 32..126 except the double quote. Every other character, including line
        /// breaks and non-ASCII letters, becomes '_', and null yields an empty string.
        /// </summary>
        private static string Ascii(string s)
        {
            var sb = new StringBuilder();
            foreach (char c in s ?? "")
                sb.Append(c >= 32 && c < 127 && c != '"' ? c : '_');
            return sb.ToString();
        }
    }
}
