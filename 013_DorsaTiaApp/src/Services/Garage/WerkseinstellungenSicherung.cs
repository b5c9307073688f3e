using System.IO;
using DorsaTia.Data;

namespace DorsaTia.App.Services.Garage;

/// <summary>
/// Legt vor einem Zurücksetzen auf die Werkseinstellungen eine Sicherung
/// der vorhandenen Daten an - <c>Backups/vor-werkseinstellungen-…</c>.
/// </summary>
public static class WerkseinstellungenSicherung
{
    /// <summary>Der Sicherungs-Ordner <c>Backups</c> im Datenordner.</summary>
    public static string BackupsFolder => Path.Combine(TdPaths.DataFolder, "Backups");

    /// <summary>
    /// Verschiebt alle JSON-Dateien aus <paramref name="quellOrdner"/> in einen neuen,
    /// zeitgestempelten Zweig unter <see cref="BackupsFolder"/> und liefert dessen Ordner zurück.
    /// Verschoben statt kopiert - nichts bleibt vom Original liegen.
    /// </summary>
    /// <returns>Der angelegte Ordner, oder <see langword="null"/> wenn es nichts zu sichern gab.</returns>
    public static string? VerschiebeDateien(string quellOrdner, string? zeitstempel = null)
    {
        // A blank, null or missing source folder counts as nothing to back up, so the caller gets
        // null and no backup folder is created.
        if (string.IsNullOrWhiteSpace(quellOrdner) || !Directory.Exists(quellOrdner)) return null;

        // A folder that cannot be listed is logged and treated like an empty one instead of
        // aborting the reset.
        string[] dateien;
        try { dateien = Directory.GetFiles(quellOrdner, "*.json", SearchOption.TopDirectoryOnly); }
        catch (Exception ex)
        {
            DebugLog.Write($"WerkseinstellungenSicherung: '{quellOrdner}' nicht lesbar: {ex}");
            return null;
        }
        // Without JSON files no timestamped folder is created, so no empty backups pile up.
        if (dateien.Length == 0) return null;

        // Callers pass the same timestamp to KopiereDatei so moved files and copies land in one
        // backup branch; without it, two calls straddling a second boundary would split them.
        string ts = zeitstempel ?? DateTime.Now.ToString("yyyy-MM-dd-HHmmss");
        // The source folder's own name becomes the subfolder, so several sources in one branch
        // stay apart.
        string ordnerName = new DirectoryInfo(quellOrdner).Name;
        string ziel = Path.Combine(BackupsFolder, "vor-werkseinstellungen-" + ts, ordnerName);
        Directory.CreateDirectory(ziel);

        foreach (var f in dateien)
        {
            try
            {
                string zielPfad = Path.Combine(ziel, Path.GetFileName(f));
                // Overwrite lets a repeated call with the same timestamp replace earlier moves
                // instead of throwing.
                File.Move(f, zielPfad, overwrite: true);
            }
            catch (Exception ex)
            {
                // A single file that fails is logged and skipped; the rest are still moved and the
                // folder is still returned.
                DebugLog.Write($"WerkseinstellungenSicherung: '{f}' nicht verschiebbar: {ex}");
            }
        }
        return ziel;
    }

    /// <summary>
    /// Kopiert <paramref name="datei"/> (z.B. die SQLite-Datenbank) an denselben Sicherungs-Ort,
    /// gemeinsam mit <see cref="VerschiebeDateien"/> aufgerufen - nutzt dessen <paramref name="zeitstempel"/>,
    /// damit beides zusammengehört. Das Original bleibt erhalten.
    /// </summary>
    /// <returns>Der Pfad der Kopie, oder <see langword="null"/> wenn nichts kopiert wurde.</returns>
    public static string? KopiereDatei(string? datei, string unterordner, string? zeitstempel = null)
    {
        if (string.IsNullOrWhiteSpace(datei) || !File.Exists(datei)) return null;
        try
        {
            string ts = zeitstempel ?? DateTime.Now.ToString("yyyy-MM-dd-HHmmss");
            string ziel = Path.Combine(BackupsFolder, "vor-werkseinstellungen-" + ts, unterordner);
            Directory.CreateDirectory(ziel);
            string zielPfad = Path.Combine(ziel, Path.GetFileName(datei));
            // The original stays in place; a failure here yields null rather than an exception.
            File.Copy(datei, zielPfad, overwrite: true);
            return zielPfad;
        }
        catch (Exception ex)
        {
            DebugLog.Write($"WerkseinstellungenSicherung: '{datei}' nicht kopierbar: {ex}");
            return null;
        }
    }
}
