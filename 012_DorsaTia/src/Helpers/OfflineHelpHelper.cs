/*
 * Opens the offline help, which ships as HTML files named chapter.language.html in a Help folder
 * next to the application. ResolveLanguage picks the UI language when it is in HelpLanguages.
 * BuildLocalHelpUri turns a chapter and an optional anchor into a file URI with fallbacks, and
 * OpenInDefaultBrowser hands that URI to the shell. TryGetChapterForLegacyUrl maps the paths of
 * former online help pages to chapter names through LegacySlugToChapter. Each public method traces
 * exceptions and returns a fallback value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace DorsaTia.Helpers
{
    public static class OfflineHelpHelper
    {
        /// <summary>
        /// Two-letter language codes that have translated help pages; lookups ignore case.
        /// </summary>
        static readonly HashSet<string> HelpLanguages = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "en", "de", "fr", "es", "it", "pt", "nl", "ro", "ru", "ja", "zh"
        };

        /// <summary>
        /// Keys are URL path slugs of former online pages and values are chapter base names in the
        /// Help folder; several slugs share one chapter, and lookups ignore case.
        /// </summary>
        static readonly Dictionary<string, string> LegacySlugToChapter =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                {"help-de", "index"},
                {"help-en", "index"},
                {"faqs", "index"},
                {"routing-settings", "routing"},
                {"quick-routing", "routing"},
                {"routing-overlays", "routing"},
                {"routing-profile", "routing"},
                {"refine-route", "routen-erstellen"},
                {"travelday-splitting", "routen-erstellen"},
                {"export-parameter", "export"},
                {"export-device", "export"},
                {"export-format", "export"},
                {"export-maxnumber", "export"},
                {"export-route-prefix", "export"},
                {"manage-export-settings", "export"},
                {"routen-exportieren", "export"},
                {"export-targets", "export-ziele"},
                {"garmin-memory-card", "garmin"},
                {"ai-routing", "ai-routen"},
                {"aiden", "ai-routen"},
                {"custom-maps", "karten-routing"},
                {"lizenzen-verwalten", "lizenz"},
                {"license-utility", "lizenz"},
                {"offline-modus", "offline"},
                {"regionen", "offline"},
                {"regions", "offline"},
                {"online-management", "cloud"},
                {"poi-powersearch", "recherche"},
                {"favorites", "pois"},
                {"tastaturbefehle", "tastenkuerzel"},
                {"video-options", "videos"},
                {"datenbanken-migrieren", "datenbank"},
                {"database-errors", "datenbank"},
                {"garage", "index"},
            };

        /// <summary>
        /// Resolved from the application base directory each time it is read.
        /// </summary>
        public static string HelpFolder => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help");

        /// <summary>
        /// Help counts as installed only when the English index page exists.
        /// </summary>
        public static bool IsAvailable => File.Exists(Path.Combine(HelpFolder, "index.en.html"));

        public static string ResolveLanguage()
        {
            try
            {
                // Example: a German UI gives "de"; a language outside the set gives "en", and so
                // does any exception.
                string lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                return HelpLanguages.Contains(lang) ? lang.ToLowerInvariant() : "en";
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("OfflineHelpHelper.ResolveLanguage failed: {0}", ex), "Error");
                return "en";
            }
        }

        /// <summary>
        /// Null or empty chapter means index. Files are tried in this order: the chapter in the UI
        /// language, the chapter in English, then the index in the UI language; if none exists the
        /// result is null. Example: chapter "export", anchor "format" and a French UI try
        /// export.fr.html, export.en.html, then index.fr.html, and the anchor is appended even to
        /// the index fallback.
        /// </summary>
        public static string BuildLocalHelpUri(string chapter, string anchor = null)
        {
            try
            {
                if (string.IsNullOrEmpty(chapter))
                    chapter = "index";

                string lang = ResolveLanguage();
                string path = Path.Combine(HelpFolder, chapter + "." + lang + ".html");
                if (!File.Exists(path))
                    path = Path.Combine(HelpFolder, chapter + ".en.html");
                if (!File.Exists(path))
                    path = Path.Combine(HelpFolder, "index." + lang + ".html");
                if (!File.Exists(path))
                    return null;

                string uri = new Uri(path).AbsoluteUri;
                return string.IsNullOrEmpty(anchor) ? uri : uri + "#" + anchor;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("OfflineHelpHelper.BuildLocalHelpUri failed: {0}", ex), "Error");
                return null;
            }
        }

        public static bool TryGetChapterForLegacyUrl(string url, out string chapter)
        {
            chapter = null;
            try
            {
                // Only URLs that contain the former help site's host name are considered; any
                // other URL returns false without being parsed.
                if (string.IsNullOrEmpty(url) ||
                    url.IndexOf("routenplaner.example", StringComparison.OrdinalIgnoreCase) < 0)
                    return false;

                var uri = new Uri(url);
                // Example: the path "/en/export-format/" trims to "en/export-format", loses its
                // "en/" prefix and maps to "export". A slug with more segments, or one not in the
                // table, returns false with chapter null.
                string slug = uri.AbsolutePath.Trim('/');
                if (slug.StartsWith("en/", StringComparison.OrdinalIgnoreCase))
                    slug = slug.Substring(3);

                return LegacySlugToChapter.TryGetValue(slug, out chapter);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("OfflineHelpHelper.TryGetChapterForLegacyUrl failed: {0}", ex),
                    "Error");
                return false;
            }
        }

        /// <summary>
        /// Does nothing when no help file is found; Process.Start with a file URI leaves it to the
        /// shell's registered handler to open the page.
        /// </summary>
        public static void OpenInDefaultBrowser(string chapter, string anchor = null)
        {
            try
            {
                string uri = BuildLocalHelpUri(chapter, anchor);
                if (uri != null)
                    Process.Start(uri);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("OfflineHelpHelper.OpenInDefaultBrowser failed: {0}", ex), "Error");
            }
        }
    }
}
