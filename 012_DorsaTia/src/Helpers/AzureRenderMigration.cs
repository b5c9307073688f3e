/*
 * Rewrites Azure Maps tile URL templates from the older png endpoints to the tile endpoint built
 * with ApiVersion. It works on a single template or on the JSON settings files in a folder.
 * IsRenderV1 acts as the gate: UpgradeUriFormat returns any other input unchanged, and
 * UpgradeSettingsFiles skips files whose text does not pass it. UpgradeUriFormat splits the
 * template into base and query, maps the imagery path or layer and style to a tileset id through
 * Kachelsatz, and carries over zoom, x, y, tile size and three optional parameters. Parameter,
 * Wert and Anhaengen together form a small ordered query-string reader used by these steps.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace DorsaTia.Helpers
{
    public static class AzureRenderMigration
    {
        public const string ApiVersion = "2024-04-01";

        /// <summary>
        /// Shared prefix of every rebuilt URL; UpgradeUriFormat appends the tileset id straight
        /// after it, so it has to end with the tilesetId key and its equals sign.
        /// </summary>
        const string Wurzel = "https://atlas.microsoft.com/map/tile?api-version=" + ApiVersion +
                              "&tilesetId=";

        /// <summary>
        /// Ready-made road template, identical to what UpgradeUriFormat produces when the old query
        /// has no layer, style, zoom, x, y or tileSize.
        /// </summary>
        public const string RoadUriFormat = "https://atlas.microsoft.com/map/tile?api-version=" + ApiVersion +
                                            "&tilesetId=microsoft.base.road&zoom={z}&x={x}&y={y}&tileSize=256";

        /// <summary>
        /// Imagery template; like UpgradeUriFormat on the imagery path, it carries no tileSize
        /// parameter.
        /// </summary>
        public const string SatelliteUriFormat = "https://atlas.microsoft.com/map/tile?api-version=" + ApiVersion +
                                                 "&tilesetId=microsoft.imagery&zoom={z}&x={x}&y={y}";

        /// <summary>
        /// True only when the text contains the Azure Maps map path and also one of the two png
        /// paths, compared case-insensitively; null or empty gives false. It is applied both to
        /// single templates and to whole file contents.
        /// </summary>
        public static bool IsRenderV1(string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;

            return text.IndexOf("atlas.microsoft.com/map/", StringComparison.OrdinalIgnoreCase) >= 0 &&
                   (text.IndexOf("/map/tile/png", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    text.IndexOf("/map/imagery/png", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        public static string UpgradeUriFormat(string uriFormat)
        {
            if (!IsRenderV1(uriFormat))
                return uriFormat;

            // Everything before the first question mark is the base path; without one, the whole
            // string is the base and the parameter list is empty, so every default below applies.
            int q = uriFormat.IndexOf('?');
            string wurzel = q < 0 ? uriFormat : uriFormat.Substring(0, q);
            var parameter = Parameter(q < 0 ? string.Empty : uriFormat.Substring(q + 1));

            bool satellit = wurzel.IndexOf("/map/imagery/png", StringComparison.OrdinalIgnoreCase) >= 0;
            // Example: a tile/png template with layer=hybrid and style=dark becomes
            // microsoft.base.hybrid.darkgrey; the imagery path becomes microsoft.imagery whatever
            // layer or style says.
            string kachelsatz = satellit
                ? "microsoft.imagery"
                : Kachelsatz(Wert(parameter, "layer"), Wert(parameter, "style"));

            // Values from the old query win over placeholders; a missing zoom, x or y falls back
            // to {z}, {x} or {y}, so the result stays a template.
            var sb = new StringBuilder(Wurzel).Append(kachelsatz)
                .Append("&zoom=").Append(Wert(parameter, "zoom") ?? "{z}")
                .Append("&x=").Append(Wert(parameter, "x") ?? "{x}")
                .Append("&y=").Append(Wert(parameter, "y") ?? "{y}");

            // Imagery URLs get no tileSize; road-style tilesets default to 256 when the old query
            // had none.
            if (!satellit)
                sb.Append("&tileSize=").Append(Wert(parameter, "tileSize") ?? "256");

            // Only these three optional parameters are carried over, and only when non-empty;
            // every other old parameter is dropped.
            Anhaengen(sb, parameter, "language");
            Anhaengen(sb, parameter, "view");
            Anhaengen(sb, parameter, "subscription-key");

            return sb.ToString();
        }

        /// <summary>
        /// Returns the number of files rewritten; a null, empty or missing folder gives 0. Errors
        /// are traced instead of thrown, and a failure in one file does not stop the others.
        /// </summary>
        public static int UpgradeSettingsFiles(string ordner)
        {
            int geaendert = 0;

            try
            {
                if (string.IsNullOrEmpty(ordner) || !Directory.Exists(ordner))
                    return 0;

                foreach (string datei in Directory.EnumerateFiles(ordner, "*.json", SearchOption.TopDirectoryOnly))
                {
                    try
                    {
                        string inhalt = File.ReadAllText(datei);
                        if (!IsRenderV1(inhalt))
                            continue;

                        // Only the value of each "UriFormat" JSON property is rewritten; key,
                        // colon and quotes are kept from groups 1 and 3. Values that contain a
                        // quote or backslash do not match the pattern and stay as they are.
                        string neu = UriFormatEintrag.Replace(inhalt,
                            m => m.Groups[1].Value + UpgradeUriFormat(m.Groups[2].Value) + m.Groups[3].Value);

                        // If the v1 paths occur only outside matching UriFormat values, the
                        // content is unchanged, and the file is neither written nor counted.
                        if (string.Equals(neu, inhalt, StringComparison.Ordinal))
                            continue;

                        // The new content overwrites the original file in place.
                        File.WriteAllText(datei, neu);
                        geaendert++;

                        System.Diagnostics.Trace.WriteLine(
                            "AzureRenderMigration: " + Path.GetFileName(datei) + " auf Render " + ApiVersion +
                            " umgestellt.",
                            "Information");
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format(
                            "AzureRenderMigration: {0} nicht umstellbar: {1}", datei, ex), "Error");
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(
                    string.Format("AzureRenderMigration.UpgradeSettingsFiles failed: {0}", ex), "Error");
            }

            return geaendert;
        }

        /// <summary>
        /// A dark style selects the darkgrey variant; anything else, including null, selects road.
        /// Labels and hybrid layers get their own prefix, and any other layer gets the plain base
        /// tileset.
        /// </summary>
        static string Kachelsatz(string layer, string style)
        {
            string variante = string.Equals(style, "dark", StringComparison.OrdinalIgnoreCase)
                ? ".darkgrey"
                : ".road";

            if (string.Equals(layer, "labels", StringComparison.OrdinalIgnoreCase))
                return "microsoft.base.labels" + variante;
            if (string.Equals(layer, "hybrid", StringComparison.OrdinalIgnoreCase))
                return "microsoft.base.hybrid" + variante;
            return "microsoft.base" + variante;
        }

        /// <summary>
        /// Splits on '&amp;' and drops empty pieces; a piece without '=' becomes a key with an
        /// empty value, and only the first '=' separates key from value. Order and duplicate keys
        /// are kept, and nothing is URL-decoded.
        /// </summary>
        static System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> Parameter(
            string abfrage)
        {
            var liste = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();
            var teile = abfrage.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string t in teile)
            {
                int gleich = t.IndexOf('=');
                if (gleich < 0)
                    liste.Add(new System.Collections.Generic.KeyValuePair<string, string>(t, string.Empty));
                else
                    liste.Add(new System.Collections.Generic.KeyValuePair<string, string>(t.Substring(0, gleich),
                        t.Substring(gleich + 1)));
            }

            return liste;
        }

        /// <summary>
        /// Returns the value of the first key that matches case-insensitively, or null when there
        /// is none, so callers can use ?? for defaults. A key given with an empty value, as in
        /// "zoom=", returns an empty string, which ?? does not replace.
        /// </summary>
        static string Wert(
            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> parameter,
            string name)
        {
            foreach (var p in parameter)
            {
                if (string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase))
                    return p.Value;
            }

            return null;
        }

        /// <summary>
        /// Appends name=value using the caller's spelling of the name; a missing or empty value
        /// adds nothing.
        /// </summary>
        static void Anhaengen(StringBuilder sb,
            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> parameter,
            string name)
        {
            string wert = Wert(parameter, name);
            if (!string.IsNullOrEmpty(wert))
                sb.Append('&').Append(name).Append('=').Append(wert);
        }

        /// <summary>
        /// Group 1 runs from the key to the opening quote, group 2 is the value without quotes or
        /// backslashes, and group 3 is the closing quote.
        /// </summary>
        static readonly Regex UriFormatEintrag = new Regex(
            "(\"UriFormat\"\\s*:\\s*\")([^\"\\\\]*)(\")", RegexOptions.Compiled);
    }
}
