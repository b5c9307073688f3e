using System;
using System.IO;
using System.Text.RegularExpressions;
using DorsaTia.App.Services;
using DorsaTia.Core.OfflineMaps;

namespace DorsaTia.App.Maps;

/// <summary>
/// Erkennt, ob eine vorhandene PMTiles-Krümmungskarte (CurvySubset-Format)
/// bereits eine zusätzliche "scenic"-Ebene enthält.
///
/// Maßgebend ist die "id": "scenic" im Layer-Metadatenblock des PMTiles-
/// Archivs.
/// </summary>
public static class CurvyScenicLayer
{
    /// <summary>
    /// Matches the id text anywhere in the metadata JSON, with any whitespace around the colon; it
    /// does not parse the JSON.
    /// </summary>
    private static readonly Regex EbeneScenic =
        new("\"id\"\\s*:\\s*\"scenic\"", RegexOptions.Compiled);

    /// <summary>
    /// One lock serializes all checks and protects the single remembered key/result pair.
    /// </summary>
    private static readonly object Gate = new();
    private static string? _gemerkteDatei;
    private static bool _gemerktesErgebnis;

    /// <summary>Rein textuell; prüft nur den Metadaten-JSON-Text auf die
    /// scenic-Ebene.</summary>
    public static bool MetadataHasScenicLayer(string? metadataJson)
        => !string.IsNullOrEmpty(metadataJson) && EbeneScenic.IsMatch(metadataJson!);

    /// <summary>Liegt eine gültige PMTiles-Krümmungskarte unter
    /// <paramref name="pmtilesPath"/> und enthält sie eine scenic-Ebene?
    /// Ergebnis pro Dateiname+Zeitstempel/Größe gemerkt, damit eine
    /// wiederholte Prüfung das Archiv nicht jedes Mal neu öffnet.</summary>
    public static bool IsPresent(string? pmtilesPath)
    {
        if (string.IsNullOrEmpty(pmtilesPath)) return false;
        lock (Gate)
        {
            try
            {
                var fi = new FileInfo(pmtilesPath!);
                if (!fi.Exists) return false;
                // The key combines path, size and write time, so replacing the file at the same
                // path causes a new check.
                var key = $"{pmtilesPath}|{CurvyOverlayCacheKey.PackStamp(fi.Length, fi.LastWriteTimeUtc)}";
                if (key != _gemerkteDatei)
                {
                    using var archive = new PmTilesArchive(pmtilesPath!);
                    _gemerktesErgebnis = MetadataHasScenicLayer(archive.GetMetadataJson());
                    // The key is stored only after the read succeeds; a failing archive is never
                    // marked as checked and is retried on the next call.
                    _gemerkteDatei = key;
                }
                return _gemerktesErgebnis;
            }
            catch (Exception ex)
            {
                DebugLog.Write($"[CurvyScenicLayer] Pruefung fehlgeschlagen: {ex.Message}");
                // Any failure, including a corrupt archive, counts as "no scenic layer".
                return false;
            }
        }
    }
}
