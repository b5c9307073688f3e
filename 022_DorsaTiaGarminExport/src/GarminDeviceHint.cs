using System;
using System.Collections.Generic;
using System.Linq;

namespace DorsaTia.GarminExport;

/// <summary>
/// Was von den eigenen Karten schon auf einem Geraet liegt: Grundlage fuer die Kennzeichnung
/// "auf dem Geraet" und den USB-Hinweis.
/// </summary>
public static class GarminDeviceHint
{
    /// <summary>
    /// Die Dateien in Garmin\ aller Speicher des Geraets. Ein Speicher, der sich nicht lesen
    /// laesst, traegt nichts bei.
    /// </summary>
    public static IReadOnlyList<GarminFileEntry> GarminFilesOf(GarminDevice device)
    {
        var files = new List<GarminFileEntry>();
        foreach (var storage in device.Storages)
        {
            try { files.AddRange(storage.ListGarminFolder()); }
            catch (Exception) { /* Speicher nicht lesbar: uebergehen */ }
        }
        return files;
    }

    /// <summary>
    /// Eigene Karten (TD-*.img) direkt in Garmin\; Ordner und Dateien in Unterordnern zaehlen
    /// nicht.
    /// </summary>
    public static IEnumerable<GarminFileEntry> OwnMapsOf(IEnumerable<GarminFileEntry> files)
        => files.Where(f => !f.IsFolder
            && f.RelativePath.StartsWith("Garmin\\", StringComparison.OrdinalIgnoreCase)
            && f.RelativePath.IndexOf('\\', "Garmin\\".Length) < 0
            && GarminMapNaming.IsOwnMapFile(f.Name));

    /// <summary>
    /// true, wenn die Karte der Region (Dateiname nach <see cref="GarminMapNaming.FileNameFor"/>,
    /// Schreibweise egal) unter den Dateien ist; eine ungueltige Regionskennung gibt false.
    /// </summary>
    public static bool IsOnDevice(string regionKey, IEnumerable<GarminFileEntry> files)
    {
        string fileName;
        try { fileName = GarminMapNaming.FileNameFor(regionKey); }
        catch (ArgumentException) { return false; }
        return OwnMapsOf(files).Any(f => string.Equals(f.Name, fileName, StringComparison.OrdinalIgnoreCase));
    }
}
