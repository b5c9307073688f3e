/*
 * Detects tile URL templates that point at a host listed in Table and swaps the whole template for
 * that host's replacement, either for a single string or inside the JSON settings files of a
 * folder. TryGetReplacement walks Table in order and uses MatchesHostToken, which accepts a token
 * only where it stands as a host name and not inside a longer word. IsKnownOutdated and Normalize
 * are thin wrappers over TryGetReplacement. UpgradeSettingsFiles checks the whole file first, then
 * rewrites each UriFormat value on its own and writes the result through a temporary file and
 * File.Replace.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace DorsaTia.Helpers
{
    public static class KnownOutdatedTileServers
    {
        /// <summary>
        /// Pairs of host token and replacement template; the first matching entry wins.
        /// </summary>
        static readonly System.Collections.Generic.KeyValuePair<string, string>[] Table =
            new[]
            {
                new System.Collections.Generic.KeyValuePair<string, string>(
                    "openstreetmap.de", OpenStreetMapRedirect.LiveUriFormat),
            };

        /// <summary>
        /// Group 1 is the key up to the opening quote, group 2 the value without quotes or
        /// backslashes, group 3 the closing quote.
        /// </summary>
        static readonly Regex UriFormatEintrag = new Regex(
            "(\"UriFormat\"\\s*:\\s*\")([^\"\\\\]*)(\")", RegexOptions.Compiled);

        public static bool IsKnownOutdated(string text)
        {
            return TryGetReplacement(text, out _);
        }
        /// <summary>
        /// The replacement is the complete template from Table, not a host substitution, so the old
        /// value's path and placeholders are dropped. Null or empty text gives false with a null
        /// replacement.
        /// </summary>
        public static bool TryGetReplacement(string text, out string replacement)
        {
            replacement = null;
            if (string.IsNullOrEmpty(text))
                return false;

            foreach (var eintrag in Table)
            {
                if (MatchesHostToken(text, eintrag.Key))
                {
                    replacement = eintrag.Value;
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Checks each case-insensitive occurrence. A hit counts only when the character before it
        /// is the start, a dot, slash or quote, and the character after it is the end, a slash,
        /// colon, question mark or quote. For a token t, ".t/" matches, but "xt/" and "t.net" do
        /// not.
        /// </summary>
        static bool MatchesHostToken(string text, string token)
        {
            int start = 0;

            while (start <= text.Length - token.Length)
            {
                int idx = text.IndexOf(token, start, StringComparison.OrdinalIgnoreCase);
                if (idx < 0)
                    return false;

                bool linksOk = idx == 0 || IstLinkeHostGrenze(text[idx - 1]);
                int danach = idx + token.Length;
                bool rechtsOk = danach >= text.Length || IstRechteHostGrenze(text[danach]);

                if (linksOk && rechtsOk)
                    return true;

                // Restarting one character past a rejected hit means overlapping occurrences are
                // still checked.
                start = idx + 1;
            }

            return false;
        }

        static bool IstLinkeHostGrenze(char c)
        {
            return c == '.' || c == '/' || c == '"';
        }

        static bool IstRechteHostGrenze(char c)
        {
            return c == '/' || c == ':' || c == '?' || c == '"';
        }

        public static string Normalize(string uriFormat)
        {
            return TryGetReplacement(uriFormat, out var ersatz) ? ersatz : uriFormat;
        }

        /// <summary>
        /// Returns the number of files rewritten; a null, empty or missing folder gives 0, and
        /// errors are traced, never thrown.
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
                        // This whole-file check only filters; each UriFormat value is tested again
                        // below, so a token found elsewhere in the file leaves the file unchanged.
                        if (!IsKnownOutdated(inhalt))
                            continue;

                        string neu = UriFormatEintrag.Replace(inhalt,
                            m => TryGetReplacement(m.Groups[2].Value, out string gueltig)
                                ? m.Groups[1].Value + gueltig + m.Groups[3].Value
                                : m.Value);

                        if (string.Equals(neu, inhalt, StringComparison.Ordinal))
                            continue;

                        // The new text goes to a side file first and then replaces the original
                        // through File.Replace without a backup. If the replace fails, the side
                        // file is deleted, errors from that delete are ignored, and the first
                        // exception goes on to the per-file handler.
                        string temp = datei + ".heilung.tmp";
                        File.WriteAllText(temp, neu);
                        try
                        {
                            File.Replace(temp, datei, null);
                        }
                        catch
                        {
                            try
                            {
                                File.Delete(temp);
                            }
                            catch
                            {
                            }

                            throw;
                        }

                        // A file is counted only after the replace has succeeded.
                        geaendert++;

                        System.Diagnostics.Trace.WriteLine(
                            "KnownOutdatedTileServers: " + Path.GetFileName(datei) +
                            " auf aktuellen Kachelserver umgestellt.",
                            "Information");
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format(
                            "KnownOutdatedTileServers: {0} nicht umstellbar: {1}", datei, ex), "Error");
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(
                    string.Format("KnownOutdatedTileServers.UpgradeSettingsFiles failed: {0}", ex), "Error");
            }

            return geaendert;
        }
    }
}
