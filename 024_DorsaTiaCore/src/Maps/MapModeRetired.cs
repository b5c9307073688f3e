using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using DorsaTia.Core.Services;

namespace DorsaTia.Core.Maps;

/// <summary>
/// Kartenmodi, die nicht mehr mitgeliefert werden (Michelin, OSMOutdoorMap), und ihr Ersatz.
/// </summary>
public static class MapModeRetired
{
    /// <summary>Der Standard-Ersatzmodus.</summary>
    public const MapModeEnum Ersatz = MapModeEnum.OpenStreetMap;

    /// <summary>
    /// Die Einstellungs-Schlüssel, die einen Modusnamen halten.
    /// </summary>
    private static readonly string[] ModusSchluessel =
        ["MapMode", "LastOnlineMapMode", "LocationSearchMapMode", "PowerSearchMapMode"];

    /// <summary>
    /// This key stores the mode as a number, so it goes through Replace(int) rather than the
    /// name-based path.
    /// </summary>
    private const string VideoSchluessel = "VideoOptionsMapMode";

    /// <summary>Die Definitionsdateien der gefallenen Modi.</summary>
    public static readonly string[] RetiredDefinitionFiles = ["Michelin.json", "OSMOutdoorMap.json"];

    /// <summary>Ob ein Modus gefallen ist.</summary>
    public static bool IsRetired(MapModeEnum mode)
        => mode is MapModeEnum.Michelin or MapModeEnum.OSMOutdoorMap;

    /// <summary>Der Ersatz für einen gefallenen Modus: OSMOutdoorMap wird OSMTopoMap, alle anderen OpenStreetMap.</summary>
    public static MapModeEnum ErsatzFuer(MapModeEnum mode) => mode switch
    {
        MapModeEnum.OSMOutdoorMap => MapModeEnum.OSMTopoMap,
        _ => MapModeEnum.OpenStreetMap,
    };

    /// <summary>
    /// Der Ersatz eines gefallenen Modus; alle anderen Modi bleiben.
    /// </summary>
    public static MapModeEnum Replace(MapModeEnum mode)
        => IsRetired(mode) ? ErsatzFuer(mode) : mode;

    /// <summary>Dieselbe Umrechnung für eine Zahl – der gespeicherte Modus.</summary>
    public static int Replace(int mode)
        => Enum.IsDefined(typeof(MapModeEnum), mode) ? (int)Replace((MapModeEnum)mode) : mode;

    /// <summary>Dieselbe Umrechnung für einen Namen – die anderen Modi-Schlüssel.</summary>
    public static string? Replace(string? modeName)
    {
        if (string.IsNullOrWhiteSpace(modeName))
            return modeName;
        // Only exact, case-sensitive enum names are converted. Numeric text or unknown names come
        // back unchanged.
        if (!Enum.IsDefined(typeof(MapModeEnum), modeName))
            return modeName;
        // Parse cannot fail here because IsDefined has just confirmed the name.
        var mode = (MapModeEnum)Enum.Parse(typeof(MapModeEnum), modeName);
        return IsRetired(mode) ? ErsatzFuer(mode).ToString() : modeName;
    }

    /// <summary>
    /// Löscht die Dateien der gefallenen Modi und legt fehlende Vorgabedateien an.
    /// </summary>
    /// <returns>Die Zahl der angelegten Dateien.</returns>
    public static int SyncDefaultFiles(IEnumerable<(string Dateiname, string Inhalt)> vorgaben, string kartenOrdner)
    {
        // The folder is created first so the deletes and writes below never fail on a missing
        // directory.
        Directory.CreateDirectory(kartenOrdner);
        foreach (var dateiname in RetiredDefinitionFiles)
        {
            var pfad = Path.Combine(kartenOrdner, dateiname);
            try
            {
                // A file that cannot be deleted is only logged, and the remaining files are still
                // processed.
                if (File.Exists(pfad)) File.Delete(pfad);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                Trace.TraceWarning("MapModeRetired: {0} nicht geloescht: {1}", pfad, ex.Message);
            }
        }

        var angelegt = 0;
        foreach (var (dateiname, inhalt) in vorgaben)
        {
            // Defaults for retired files are skipped, compared case-insensitively, so the sync
            // never recreates what it just deleted.
            if (Array.Exists(RetiredDefinitionFiles, r => string.Equals(r, dateiname, StringComparison.OrdinalIgnoreCase)))
                continue;
            var pfad = Path.Combine(kartenOrdner, dateiname);
            try
            {
                // Existing files are never overwritten, so local edits survive. Only newly written
                // files are counted.
                if (File.Exists(pfad)) continue;
                File.WriteAllText(pfad, inhalt);
                angelegt++;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                Trace.TraceWarning("MapModeRetired: {0} nicht geschrieben: {1}", pfad, ex.Message);
            }
        }
        return angelegt;
    }

    /// <summary>
    /// Schreibt die Einstellungen, die auf einen gefallenen Modus zeigen, auf den Ersatz um.
    /// </summary>
    /// <returns>Ob mindestens ein Schalter umgelegt wurde.</returns>
    public static bool ScrubSettings(ISettingsService settings)
    {
        var umgelegt = false;

        foreach (var key in ModusSchluessel)
        {
            if (!settings.Contains(key))
                continue;
            var wert = settings.Get<string>(key);
            var neu = Replace(wert);
            // Null values are skipped, and a key is written only when its value actually changes,
            // so the result reports real changes only.
            if (neu is not null && wert is not null && !string.Equals(neu, wert, StringComparison.Ordinal))
            {
                settings.Set(key, neu);
                umgelegt = true;
            }
        }

        if (settings.Contains(VideoSchluessel))
        {
            var wert = settings.Get<int>(VideoSchluessel);
            // Numbers that are not defined enum values stay as they are.
            var neu = Replace(wert);
            if (neu != wert)
            {
                settings.Set(VideoSchluessel, neu);
                umgelegt = true;
            }
        }

        // Ein Pro-Modus-Merker auf einem gefallenen Modus wird geleert.
        if (settings.Get<string?>("LastActiveProMapMode", null) is "Michelin" or "OSMOutdoorMap")
        {
            // The value is cleared to an empty string rather than mapped to a replacement.
            settings.Set("LastActiveProMapMode", "");
            umgelegt = true;
        }

        return umgelegt;
    }
}
