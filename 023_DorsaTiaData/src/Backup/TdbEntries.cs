using System;
using System.IO;
using System.Linq;

namespace DorsaTia.Data.Backup;

/// <summary>
/// Feste Archivpfade, damit Export und Import dieselbe Struktur nutzen.
/// </summary>
public static class TdbEntries
{
    public const string Manifest        = "manifest.json";
    public const string Database        = "Database/DorsaTia.db";
    public const string TracksPrefix    = "Database/Tracks/";
    public const string RoutesPrefix    = "Database/Routes/";
    public const string PoisPrefix      = "Database/POIs/";
    // Legacy-Archivordner werden beim Export nicht geschrieben.
    public const string LegacyGpxArchivePrefix = "Database/GpxArchive/";
    public const string LegacyPoiArchivePrefix = "Database/POIArchive/";
    public const string PoiIconsPrefix  = "Database/POIIcons/";
    public const string SettingsJson        = "Settings/settings.json";
    public const string SettingsFilesPrefix = "Settings/Files/";   // ExportProfiles, KnownDevices, WindowPositions
    public const string SettingsCachePrefix = "Settings/Cache/";
    public const string RoutingProfilesPrefix = "RoutingProfiles/";
    public const string GarageFilesPrefix   = "Garage/Files/";
    public const string GarageIconsPrefix    = "Garage/Icons/";

    /// <summary>
    /// Bildet einen Archiv-Pfad <paramref name="entryName"/> (Schraegstriche) unter
    /// <paramref name="targetFolder"/> ab. Liefert einen absoluten, bereinigten Pfad, oder null,
    /// wenn der Eintrag ausserhalb <paramref name="prefix"/> liegt oder der aufgeloeste Pfad
    /// den Zielordner verlassen wuerde (Zip-Slip-Schutz).
    /// </summary>
    public static string? ToSafeTargetPath(string entryName, string prefix, string targetFolder)
    {
        if (string.IsNullOrEmpty(entryName) || !entryName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            return null;

        var relative = entryName.Substring(prefix.Length)
                                .Replace('/', Path.DirectorySeparatorChar)
                                .Replace('\\', Path.DirectorySeparatorChar);

        // Weitere Traversal-Formen ablehnen, bevor Path.Combine zum Zuge kommt.
        if (relative.Length == 0 || relative.Split(Path.DirectorySeparatorChar).Any(s => s == ".." || s == ".")
            || Path.IsPathRooted(relative))
            return null;

        var candidate = Path.GetFullPath(Path.Combine(targetFolder, relative));
        var rootFull  = Path.GetFullPath(targetFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        // The final containment check also catches cases the segment test misses, such as links
        // resolved by GetFullPath.
        if (!candidate.StartsWith(rootFull, StringComparison.OrdinalIgnoreCase))
            return null;

        return candidate;
    }
}
