using System;
using System.IO;
using System.Linq;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Die internen Pfade der TDB-Datei.
    ///
    /// <para>
    /// Diese Namen sind wörtlich zu nehmen: Ein Archiv muss unverändert lesbar bleiben,
    /// also dürfen diese Schlüssel weder übersetzt noch gekürzt noch anders geschrieben werden.
    /// </para>
    /// </summary>
    public static class TdbEntries
    {
        /// <summary>
        /// All entry names use '/' regardless of platform. ToSafeTargetPath converts them to local
        /// separators.
        /// </summary>
        public const string Manifest       = "manifest.json";
        public const string Database       = "Database/DorsaTia.db";
        public const string TracksPrefix   = "Database/Tracks/";
        public const string RoutesPrefix   = "Database/Routes/";
        public const string PoisPrefix     = "Database/POIs/";

        /// <summary>
        /// Eingesammelter Altbestand.
        /// </summary>
        public const string LegacyGpxArchivePrefix = "Database/GpxArchive/";
        public const string LegacyPoiArchivePrefix = "Database/POIArchive/";
        public const string PoiIconsPrefix = "Database/POIIcons/";
        /// <summary>Die Benutzereinstellungen.</summary>
        public const string UserSettings = "Settings/UserSettings.xml";

        /// <summary>Datendateien der Einstellungen.</summary>
        public const string SettingsFilesPrefix = "Settings/Files/";

        /// <summary>Zwischengespeicherte Dateien der Einstellungen.</summary>
        public const string SettingsCachePrefix = "Settings/Cache/";
        public const string RoutingProfilesPrefix = "RoutingProfiles/";

        /// <summary>
        /// Das Inhaltsverzeichnis des Arbeitsbereichs.
        /// </summary>
        public const string WorkspaceTracksAndRoutes = "Workspace/TracksAndRoutes.json";

        /// <summary>Die POIs des Arbeitsbereichs.</summary>
        public const string WorkspacePois = "Workspace/poi.db";

        /// <summary>
        /// Die Dateien des Arbeitsbereichs.
        /// </summary>
        public const string WorkspaceFilesPrefix = "Workspace/Files/";

        /// <summary>
        /// Die Dateien der Garage.
        /// </summary>
        public const string GarageFilesPrefix = "Garage/Files/";

        /// <summary>
        /// Die Symbole der Garage.
        /// </summary>
        public const string GarageIconsPrefix = "Garage/Icons/";

        /// <summary>
        /// Ermittelt, ob der Archiveintrag innerhalb des angegebenen Pfad-Präfix liegt, und liefert den zugehörigen lokalen Dateipfad zurück.
        /// </summary>
        /// <param name="entryName">Dateiname in der Archivdatei</param>
        /// <param name="prefix">Liegt der <paramref name="entryName"/> innerhalb des <paramref name="prefix"/> Ordners oder Dateipfades?</param>
        /// <param name="targetFolder">Lokaler als Basis genutzter Zielordner.</param>
        /// <returns>null, wenn es keine gültige passende Zuweisung gibt</returns>
        public static string ToSafeTargetPath(string entryName, string prefix, string targetFolder)
        {
            // Returning null for anything outside the prefix lets callers pass every entry and
            // simply skip the ones that don't match.
            if (string.IsNullOrEmpty(entryName) ||
                !entryName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                return null;

            string relative = entryName.Substring(prefix.Length)
                                       .Replace('/', Path.DirectorySeparatorChar);

            // Rejects the bare prefix itself, any "." or ".." segment, and rooted paths. For
            // example, "Database/Tracks/../x.db" gives null.
            if (relative.Length == 0 ||
                relative.Split(Path.DirectorySeparatorChar).Any(segment => segment == ".." || segment == ".") ||
                Path.IsPathRooted(relative))
                return null;

            string full = Path.GetFullPath(Path.Combine(targetFolder, relative));
            // Trailing separators are trimmed so "C:\t\" and "C:\t" both become "C:\t\" when
            // checked. A sibling such as "C:\t2\a" therefore fails the prefix test.
            var root = Path.GetFullPath(targetFolder).TrimEnd(Path.DirectorySeparatorChar);
            // This is a second guard after normalization: the resolved path must lie strictly
            // below the target folder.
            if (!full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                return null;

            return full;
        }
    }
}
