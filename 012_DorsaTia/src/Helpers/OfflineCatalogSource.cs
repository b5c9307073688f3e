using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Where the routing tiles of the setup wizard are loaded from.
    ///
    /// Normally the fixed production location is used. A catalog can be pointed elsewhere
    /// through a single file inside the offline maps folder, without rebuilding the program:
    /// <code>
    ///   &lt;offline maps folder&gt;\routing-katalog.txt
    /// </code>
    /// The first line there that is neither empty nor a comment must be a complete https address.
    /// </summary>
    internal static class OfflineCatalogSource
    {
        /// <summary>
        /// The file name that switches the catalog location for this installation.
        /// </summary>
        internal const string OverrideFileName = "routing-katalog.txt";

        /// <summary>
        /// Resolves the base location of the routing tiles.
        /// </summary>
        /// <param name="offlineMapsFolder">The folder of the offline map data.</param>
        /// <returns>The https location of the tiles.</returns>
        internal static string ResolveRoutingBaseUrl(string offlineMapsFolder)
        {
            // Used whenever the override is missing, unusable or fails to read.
            const string production = "https://offline-tiles.example/routing";

            try
            {
                if (string.IsNullOrWhiteSpace(offlineMapsFolder))
                {
                    return production;
                }

                // The override applies only to this installation's offline maps folder.
                var path = Path.Combine(offlineMapsFolder, OverrideFileName);
                if (!File.Exists(path))
                {
                    return production;
                }

                // Every other line of the file after the first one with content is ignored.
                var requested = ReadFirstMeaningfulLine(path);
                if (string.IsNullOrEmpty(requested))
                {
                    Trace.WriteLine($@"OfflineCatalogSource: {OverrideFileName} enthaelt keine URL - es bleibt beim Produktivkatalog.", "Warning");
                    return production;
                }

                // anything but a complete https address does not switch the catalog
                if (!requested.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    Trace.WriteLine($@"OfflineCatalogSource: {OverrideFileName} nennt ""{requested}"" - nur https wird angenommen, es bleibt beim Produktivkatalog.", "Warning");
                    return production;
                }

                Trace.WriteLine($@"OfflineCatalogSource: Routingkatalog umgestellt auf ""{requested}"" (Quelle: {path}).", "Information");
                return requested;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($@"OfflineCatalogSource.ResolveRoutingBaseUrl failed: {ex}", "Error");
                return production;
            }
        }

        /// <summary>
        /// The first line with content - comment lines, which start with '#', are skipped.
        /// </summary>
        private static string ReadFirstMeaningfulLine(string path)
        {
            // Reads the whole file at once. An I/O error reaches the catch in the caller, which
            // falls back to the production catalog.
            foreach (var line in File.ReadAllLines(path))
            {
                var content = (line ?? string.Empty).Trim();
                // Only a '#' at the start of the trimmed line marks a comment; a '#' later in the
                // line is kept.
                if (content.Length == 0 || content[0] == '#')
                {
                    continue;
                }

                return content;
            }

            return string.Empty;
        }
    }
}
