using System;
using System.Collections.Generic;
using System.Linq;

namespace CalleLin.Core.Helpers
{
    // Applies when no color is stored.
    public static class RouteColorPalette
    {
        /// <summary>
        /// Thirty-two default colours; Clone keeps this table untouched whatever the palette
        /// becomes.
        /// </summary>
        private static readonly (byte R, byte G, byte B)[] Defaults = new (byte R, byte G, byte B)[]
        {
            (255, 0, 0),
            (255, 0, 255),
            (0, 0, 255),
            (0, 190, 190),
            (0, 220, 0),
            (255, 140, 0),
            (235, 3, 134),
            (45, 71, 149),
            (20, 155, 210),
            (183, 29, 39),
            (174, 30, 115),
            (6, 144, 207),
            (186, 40, 41),
            (193, 16, 102),
            (4, 79, 141),
            (124, 25, 40),
            (235, 78, 151),
            (38, 37, 86),
            (93, 137, 192),
            (211, 78, 45),
            (241, 143, 183),
            (125, 126, 178),
            (106, 205, 140),
            (234, 180, 70),
            (88, 37, 94),
            (26, 36, 84),
            (136, 215, 142),
            (153, 217, 18),
            (53, 152, 190),
            (128, 44, 194),
            (169, 220, 32),
            (32, 180, 85),
        };

        /// <summary>The colorscheme (user-changeable).</summary>
        public static (byte R, byte G, byte B)[] Colors { get; private set; } = ((byte R, byte G, byte B)[])Defaults.Clone();

        /// <summary>Gets the color at the given index. Wrap around at end of array.</summary>
        public static (byte R, byte G, byte B) GetColor(int index)
            => Colors[index % Colors.Length];

        /// <summary>Gets the color at the given index as ARGB hexstring, wrap around at end of array.</summary>
        public static string GetColorHex(int index)
            => ToHex(GetColor(index));

        /// <summary>
        /// Always fully opaque, e.g. (0, 190, 190) gives "#FF00BEBE".
        /// </summary>
        public static string ToHex((byte R, byte G, byte B) c)
            => $"#FF{c.R:X2}{c.G:X2}{c.B:X2}";

        /// <summary>RGB index of an ARGB/RGB hexstring within the current palette, or -1 if not a palette color.</summary>
        public static int IndexOfHex(string? hex)
        {
            // Comparison ignores alpha and case, so "#80ff0000" matches red at index 0.
            var rgb = NormalizeRgb(hex);
            if (rgb is null) return -1;
            for (int i = 0; i < Colors.Length; i++)
                if (string.Equals(ToRgbHex(Colors[i]), rgb, StringComparison.Ordinal)) return i;
            return -1;
        }

        /// <summary>Next palette color after the highest-index color in use.
        /// Wraps circularly; an empty list yields the first color.</summary>
        public static string GetNextColorHex(IEnumerable<string>? usedColorHexes)
        {
            // Entries that are not palette colours give -1 and so never raise the maximum.
            var used = usedColorHexes == null ? new List<string>() : usedColorHexes.ToList();
            if (used.Count == 0) return ToHex(Colors[0]);

            // Starting at 0 means that if no used colour is in the palette, the second colour is
            // returned.
            int max = 0;
            foreach (var h in used)
            {
                var i = IndexOfHex(h);
                if (i >= max) max = i;
            }
            // While any higher colour is unused, the next one after the highest in use is taken.
            if (max < Colors.Length - 1)
                return GetColorHex(max + 1);

            // Wrap: continue right after the last existing color.
            int lastIndex = IndexOfHex(used[^1]);
            // After the final colour, or after a colour not in the palette, this restarts at index
            // 0.
            if (lastIndex >= Colors.Length - 1) lastIndex = -1;
            if (lastIndex >= Colors.Length - 1) return GetColorHex(0);
            return GetColorHex(lastIndex + 1);
        }

        /// <summary>Uppercase 6-digit RGB (no '#', no alpha) of an ARGB/RGB hexstring, or null if invalid.</summary>
        private static string? NormalizeRgb(string? hex)
        {
            if (string.IsNullOrWhiteSpace(hex)) return null;
            var h = hex.Trim().TrimStart('#');
            // Eight digits are read as ARGB, so the first two are dropped.
            if (h.Length == 8) h = h.Substring(2); // strip alpha
            if (h.Length != 6) return null;
            foreach (var c in h)
                if (!Uri.IsHexDigit(c)) return null;
            return h.ToUpperInvariant();
        }

        private static string ToRgbHex((byte R, byte G, byte B) c)
            => $"{c.R:X2}{c.G:X2}{c.B:X2}";

        // ---------------------------------------------------------------
        // Palette management for user-defined colors
        // ---------------------------------------------------------------

        /// <summary>Replace the active palette.</summary>
        public static void SetColors(IReadOnlyList<(byte R, byte G, byte B)> colors)
        {
            // The palette length is always the default length: extra colours are dropped and
            // missing ones stay default.
            var palette = ((byte R, byte G, byte B)[])Defaults.Clone();
            for (int i = 0; i < palette.Length && i < colors.Count; i++)
                palette[i] = colors[i];
            Colors = palette;
        }

        /// <summary>Reset to defaults.</summary>
        public static void ResetToDefaults() => Colors = ((byte R, byte G, byte B)[])Defaults.Clone();

        /// <summary>Serialize the current palette to a comma-separated string: "R1,G1,B1;R2,G2,B2;…"</summary>
        public static string Serialize()
            => string.Join(";", Colors.Select(c => $"{c.R},{c.G},{c.B}"));

        /// <summary>Load palette from a comma-separated string.</summary>
        public static void Load(string? serialized)
        {
            // Empty input keeps the current palette rather than resetting it.
            if (string.IsNullOrWhiteSpace(serialized)) return;
            var parts = serialized.Split(';', StringSplitOptions.RemoveEmptyEntries);
            var colors = new List<(byte, byte, byte)>();
            foreach (var part in parts)
            {
                var fields = part.Split(',');
                // Entries with the wrong field count or a value outside 0–255 are skipped, so
                // later colours move up a slot.
                if (fields.Length == 3
                    && byte.TryParse(fields[0], System.Globalization.NumberStyles.Integer,
                        System.Globalization.CultureInfo.InvariantCulture, out var r)
                    && byte.TryParse(fields[1], System.Globalization.NumberStyles.Integer,
                        System.Globalization.CultureInfo.InvariantCulture, out var g)
                    && byte.TryParse(fields[2], System.Globalization.NumberStyles.Integer,
                        System.Globalization.CultureInfo.InvariantCulture, out var b))
                    colors.Add((r, g, b));
            }
            // If nothing parses, the current palette stays.
            if (colors.Count > 0) SetColors(colors);
        }
    }
}
