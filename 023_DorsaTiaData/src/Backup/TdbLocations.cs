/*
 * Resolves where backed-up data lives. The app data and temp folders can be redirected through the
 * override methods, while the profile and garage folders sit under TdPaths.DataFolder. It also
 * fixes the lists of extra settings and cache files that are backed up.
 */
using System;
using System.IO;

namespace DorsaTia.Data.Backup;

/// <summary>
/// Ablageorte der zu sichernden Bereiche.
/// </summary>
public static class TdbLocations
{
    private static string? _appDataOverride;
    private static string? _tempOverride;

    public static void OverrideAppDataFolder(string folder) { _appDataOverride = folder; }
    public static void OverrideTempFolder(string folder) { _tempOverride = folder; }

    /// <summary>
    /// Every read creates the folder if it is missing, so callers can write into it right away. An
    /// override replaces the default location for all later reads.
    /// </summary>
    public static string AppDataFolder { get { var f = _appDataOverride ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DorsaTia-Mac"); Directory.CreateDirectory(f); return f; } }
    /// <summary>
    /// Temp defaults to a subfolder of the app data folder, so redirecting app data also moves temp
    /// unless temp has its own override.
    /// </summary>
    public static string TempFolder    { get { var f = _tempOverride ?? Path.Combine(AppDataFolder, "Temp"); Directory.CreateDirectory(f); return f; } }
    public static string SettingsFile  => Path.Combine(AppDataFolder, "settings.json");

    public static string RoutingProfilesFolder => Path.Combine(TdPaths.DataFolder, "RoutingProfiles");
    public static string GarageFolder          => Path.Combine(TdPaths.DataFolder, "Garage");

    /// <summary>Weitere Einstellungsdateien im AppData-Ordner.</summary>
    public static readonly string[] SettingsSideFiles = { "ExportProfiles.json", "KnownDevices.json", "WindowPositions.json" };

    /// <summary>Cache-Dateien, die nicht reproduzierbar sind; normale Caches werden nicht gesichert.</summary>
    public static readonly string[] SettingsCacheFiles = { "DatabaseFavorites.json" };

    /// <summary>Name der Markierungsdatei im Routingprofile-Ordner.</summary>
    public const string ProfilTempoMerkerDatei = "routingprofiles-speed-kmh.done";
}
