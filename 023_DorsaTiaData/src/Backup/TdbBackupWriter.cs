/*
 * Builds backup archives as ZIP files and reports what they would contain. Describe is the single
 * source for each component: it counts rows or files, collects FileEntry items that pair a source
 * path with a fixed entry name, and sums their sizes. Inspect runs it for every component without
 * writing anything. Create runs it for the chosen components and then streams the same entries
 * into the archive. Create first snapshots the database into a timestamped work folder, writes the
 * manifest and database copy, then the component files, and only then moves the temporary archive
 * onto the target.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;

namespace DorsaTia.Data.Backup;

/// <summary>
/// Schreibt TOTDBACKUP-Dateien (.tdb) und wertet ihren Inhalt aus.
///
/// Sicherungsweg fuer die Datenbank: SQLites eigener Backup-API-Aufruf
/// <c>BackupDatabase</c>, danach ClearAllPools. So landet auch der Inhalt einer
/// <c>DorsaTia.db-wal</c> vollstaendig in der kopierten Datenbankdatei.
/// </summary>
public static class TdbBackupWriter
{
    /// <summary>Was waere im Archiv enthalten (ohne es zu schreiben)? Fuer die Groessenvorschau.</summary>
    public static TdbManifest Inspect(TdDatabase db)
    {
        // The manifest starts with an empty component list, and each described component is
        // appended in enum order.
        var m = NewManifest(db);
        foreach (TdbComponent c in Enum.GetValues<TdbComponent>())
        {
            // A failing component is logged and left out, so the preview still shows the others
            // instead of failing as a whole; the file list from Describe is discarded here.
            try { m.Components.Add(Describe(db, c, out _)); }
            catch (Exception ex) { TdbDiag.Write($"TdbBackupWriter.Inspect({c}) failed: {ex.Message}"); }
        }
        return m;
    }

    /// <summary>
    /// Schreibt das Archiv atomar: zuerst nach &lt;Ziel&gt;.tmp, bei Erfolg nach &lt;Ziel&gt;.
    /// Ein fehlgeschlagener Export darf nie eine vorhandene, gute TOTDBACKUP-Datei ersetzen.
    /// </summary>
    public static TdbManifest Create(
        TdDatabase db,
        string targetFile,
        ISet<TdbComponent> optionalComponents,
        Action<ProgressStep>? progress = null)
    {
        if (db is null) throw new ArgumentNullException(nameof(db));
        // This is checked before anything is created on disk, so a missing database leaves no work
        // folder or temporary file behind.
        if (!db.FileExists)
            throw new InvalidOperationException(DataTexte.TrOr(
                "Suite_DbNotInitialized", "Es ist keine initialisierte Datenbank vorhanden."));

        // Tracks, Routes and POIs are always archived. Optional components already in this list
        // are dropped, and the rest are appended sorted by enum value, so the order does not
        // depend on the set's iteration order. A null set yields just the three fixed components.
        var components = new List<TdbComponent> { TdbComponent.Tracks, TdbComponent.Routes, TdbComponent.POIs };
        components.AddRange((optionalComponents ?? new HashSet<TdbComponent>())
            .Where(c => !components.Contains(c))
            .OrderBy(c => c));

        var manifest = NewManifest(db);
        // The millisecond timestamp keeps the work folders of back-to-back backups apart; the
        // finally block removes the folder whether or not the backup succeeds.
        var work = Path.Combine(TdbLocations.TempFolder, $"Backup-{DateTime.Now:yyyyMMdd-HHmmss-fff}");
        var tmpTarget = targetFile + ".tmp";
        try
        {
            Directory.CreateDirectory(work);
            // GetFullPath resolves a bare file name against the current directory, so a parent
            // folder can still be found and created.
            var targetDir = Path.GetDirectoryName(Path.GetFullPath(targetFile));
            if (!string.IsNullOrEmpty(targetDir)) Directory.CreateDirectory(targetDir);

            // A step with no component and zero counts signals the start, before the database copy
            // runs.
            progress?.Invoke(new ProgressStep(null, 0, 0, null));

            // 1) Datenbank sauber kopieren (WAL-sicher).
            var dbCopy = Path.Combine(work, "DorsaTia.db");
            // The snapshot goes into the work folder, so the archive is built from a
            // self-contained copy rather than from the live database file.
            CopyDatabase(db, dbCopy);

            // 2) Dateilisten je Komponente vorab sammeln – so liegt die Fortschrittssumme fest.
            var perComponent = new Dictionary<TdbComponent, List<FileEntry>>();
            foreach (var c in components)
            {
                // The manifest's counts and sizes come from this pass, before any file is added to
                // the archive.
                var info = Describe(db, c, out var entries);
                perComponent[c] = entries;
                manifest.Components.Add(info);
            }

            // 3) ZIP schreiben.
            if (File.Exists(tmpTarget)) File.Delete(tmpTarget);
            using (var fs = new FileStream(tmpTarget, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            using (var archive = new ZipArchive(fs, ZipArchiveMode.Create))
            {
                // The manifest is the first entry, written as UTF-8 without a byte order mark.
                // Disposing the writer closes the entry stream, and that must happen before the
                // next entry can be created in Create mode.
                using (var w = new StreamWriter(
                    archive.CreateEntry(TdbEntries.Manifest, CompressionLevel.Optimal).Open(), new System.Text.UTF8Encoding(false)))
                    w.Write(manifest.ToJson());

                archive.CreateEntryFromFile(dbCopy, TdbEntries.Database, CompressionLevel.Optimal);

                foreach (var c in components)
                {
                    var list = perComponent[c];
                    var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase); // doppelte Zielnamen ueberspringen
                    for (int i = 0; i < list.Count; i++)
                    {
                        var e = list[i];
                        // Names are compared ignoring case, so Foo.gpx and foo.gpx in one
                        // component yield a single entry, and the first one in list order wins.
                        if (!seen.Add(e.EntryName)) continue;
                        // Progress fires only on every 25th index: i = 0, 25 and 50 report 1, 26
                        // and 51 of Total. Skipped duplicates still advance the index.
                        if (i % 25 == 0 && progress is not null)
                            progress(new ProgressStep(c, i + 1, list.Count, Path.GetFileName(e.SourcePath)));
                        // Only IOException is caught, so a file that vanished or is locked is
                        // logged and left out while the archive goes on. Any other exception
                        // aborts the whole backup through the outer catch.
                        try { archive.CreateEntryFromFile(e.SourcePath, e.EntryName, CompressionFor(e.SourcePath)); }
                        catch (IOException ex) { TdbDiag.Write($"TdbBackupWriter: {e.SourcePath} uebersprungen: {ex.Message}"); }
                    }
                }
            }

            // The move overwrites an existing target only once it succeeds, so a failed move leaves it in place.
            File.Move(tmpTarget, targetFile, overwrite: true);
            TdbDiag.Write($"TdbBackupWriter: Sicherung erstellt: {targetFile}");
            return manifest;
        }
        catch
        {
            // The partial temporary archive is removed. The target file has not been replaced
            // because the move either never ran or did not complete, and the original exception is
            // then rethrown.
            TryDelete(tmpTarget);
            throw;
        }
        finally { TryDeleteFolder(work); }
    }

    /// <summary>Bestand, Dateien und Groesse fuer eine Komponente plus deren Dateiliste.</summary>
    public static TdbComponentInfo Describe(TdDatabase db, TdbComponent component, out List<FileEntry> entries)
    {
        // Key holds the enum name; count fields that a component does not set stay zero.
        var info = TdbComponentInfo.For(component);
        entries = new List<FileEntry>();

        // An enum value without a case falls through and yields an info with zero rows, files and
        // bytes.
        switch (component)
        {
            case TdbComponent.Tracks:
                // RowCount is the table's row count, while files come only from distinct non-empty
                // Attachment values, so the two numbers can differ.
                info.RowCount = CountRows(db, "Tracks");
                AddReferencedFiles(entries, ReadColumn(db, "Tracks", "Attachment"),
                    DatabaseFileKind.Track, TdbEntries.TracksPrefix);
                break;
            case TdbComponent.Routes:
                info.RowCount = CountRows(db, "Routes");
                AddReferencedFiles(entries, ReadColumn(db, "Routes", "Attachment"),
                    DatabaseFileKind.Route, TdbEntries.RoutesPrefix);
                break;
            case TdbComponent.POIs:
            {
                info.RowCount = CountRows(db, "POIs");
                info.TypeCount = CountRows(db, "POITypes");
                info.CategoryCount = CountRows(db, "POICategories");
                // Bilder ausschliesslich aus der POIs-Tabelle; Aufloesung laeuft ueber den zentralen Dateiresolver.
                var imageRefs = ReadPoiImageNames(db);
                // imageRefs can name a POI twice, once by attachment and once by its GUID-based
                // name. Repeats and names that lead to no existing file are dropped. The icon
                // names from both type tables are then looked up directly in the POI icon folder.
                AddReferencedFiles(entries, imageRefs, DatabaseFileKind.POI, TdbEntries.PoisPrefix);
                // POIIcons: referenziert ueber POITypes und POICategories.
                AddFolderFiles(entries,
                    ReadColumn(db, "POITypes", "ThumbnailName")
                        .Concat(ReadColumn(db, "POICategories", "ThumbnailName")),
                    TdPaths.PoiIconsFolder, TdbEntries.PoiIconsPrefix);
                break;
            }
            case TdbComponent.Settings:
                AddFile(entries, TdbLocations.SettingsFile, TdbEntries.SettingsJson);
                foreach (var side in TdbLocations.SettingsSideFiles)
                    AddFile(entries, Path.Combine(TdbLocations.AppDataFolder, side),
                        TdbEntries.SettingsFilesPrefix + side);
                foreach (var cache in TdbLocations.SettingsCacheFiles)
                    AddFile(entries, Path.Combine(TdPaths.CacheFolder, cache),
                        TdbEntries.SettingsCachePrefix + cache);
                // For settings, RowCount is the number of files found, so it is 0 when none of
                // them exist on disk.
                info.RowCount = entries.Count;
                break;
            case TdbComponent.RoutingProfiles:
                // The whole profile folder is archived recursively, including non-JSON files,
                // while RowCount counts only the top-level .json files.
                AddFolder(entries, TdbLocations.RoutingProfilesFolder, TdbEntries.RoutingProfilesPrefix);
                info.RowCount = CountJsonFiles(TdbLocations.RoutingProfilesFolder);
                break;
            case TdbComponent.Garage:
                // This uses the same split as profiles: every file below the garage folder is
                // archived, but only top-level .json files are counted.
                AddFolder(entries, TdbLocations.GarageFolder, TdbEntries.GarageFilesPrefix);
                info.RowCount = CountJsonFiles(TdbLocations.GarageFolder);
                // Icons getrennt von POIIcons: ein POI-Typ-Symbol gehoert zum POI,
                // ein Fahrzeugbild zum Garage-Eintrag.
                var poiIcons = TdPaths.PoiIconsFolder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // poiIcons ends in exactly one separator, so the prefix test excludes files inside
                // the POI icon folder but keeps a sibling folder whose name merely starts the same
                // way.
                AddFolder(entries, TdPaths.IconsFolder, TdbEntries.GarageIconsPrefix,
                    file => !file.StartsWith(poiIcons, StringComparison.OrdinalIgnoreCase));
                break;
        }

        // FileCount and Bytes cover every entry of the component. For example, two files of 1000
        // and 2500 bytes give FileCount 2 and Bytes 3500.
        info.FileCount = entries.Count;
        info.Bytes = entries.Sum(e => e.Length);
        return info;
    }

    // ---------------------------------------------------------------- interne Hilfen

    internal static int CountRows(TdDatabase db, string table)
    {
        // Returns 0 when no database file exists, which lets Inspect run before the database has
        // been initialized.
        if (!db.FileExists) return 0;
        using var conn = db.OpenConnection();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT COUNT(*) FROM \"" + table + "\"";
        return Convert.ToInt32(cmd.ExecuteScalar());
    }

    private static List<string> ReadColumn(TdDatabase db, string table, string column)
    {
        var list = new List<string>();
        if (!db.FileExists) return list;
        using var conn = db.OpenConnection();
        using var cmd = conn.CreateCommand();
        // NULL and empty values are filtered out in SQL, so callers only see non-empty strings;
        // non-text values are turned into text by Convert.ToString.
        cmd.CommandText = $"SELECT \"{column}\" FROM \"{table}\" WHERE \"{column}\" IS NOT NULL AND \"{column}\" <> ''";
        using var r = cmd.ExecuteReader();
        while (r.Read()) list.Add(Convert.ToString(r[0]) ?? "");
        return list;
    }

    /// <summary>POI-Bilder aus POIs.Attachment, zusaetzlich der Name aus GUID plus .jpg.</summary>
    private static List<string> ReadPoiImageNames(TdDatabase db)
    {
        var list = new List<string>();
        if (!db.FileExists) return list;
        using var conn = db.OpenConnection();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT \"GUID\", \"Attachment\" FROM \"POIs\"";
        using var r = cmd.ExecuteReader();
        // Each row can add up to two names: its Attachment, then its GUID with .jpg appended. A
        // row with GUID abc and no attachment adds only abc.jpg.
        while (r.Read())
        {
            var att = r.IsDBNull(1) ? null : Convert.ToString(r[1]);
            if (!string.IsNullOrEmpty(att)) list.Add(att!);
            var guid = r.IsDBNull(0) ? null : Convert.ToString(r[0]);
            if (!string.IsNullOrEmpty(guid)) list.Add(guid + ".jpg"); // alter Speicherort historisch mit GUID
        }
        return list;
    }

    /// <summary>Erzeugt eine eigenstaendige, vollstaendige DB-Datei am Zielort.</summary>
    internal static void CopyDatabase(TdDatabase db, string targetFile)
    {
        // An existing file at the target is deleted, so the backup writes into a fresh database.
        if (File.Exists(targetFile)) File.Delete(targetFile);
        using var src = db.OpenConnection();
        var dest = new Microsoft.Data.Sqlite.SqliteConnectionStringBuilder { DataSource = targetFile }.ToString();
        using var copy = new Microsoft.Data.Sqlite.SqliteConnection(dest);
        copy.Open();
        src.BackupDatabase(copy);
        // Pooled connections keep their files open after Dispose. Clearing the pools releases the
        // handle on the copy, so the copy can be zipped and the work folder deleted.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
    }

    private static void AddReferencedFiles(List<FileEntry> entries, IEnumerable<string> references,
        DatabaseFileKind kind, string prefix)
    {
        // Deduplication applies within one call and ignores case, and it works on the normalized
        // attachment value rather than the raw reference.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var raw in references)
        {
            var attachment = DatabaseFileHelper.ToAttachmentValue(raw);
            if (attachment is null || !seen.Add(attachment)) continue;
            // The resolver's path is preferred; if it gives no existing file, the raw reference is
            // tried as a path of its own. Either way the entry name uses the normalized value, so
            // both sources end up under the same archive name.
            var resolved = DatabaseFileHelper.Resolve(kind, attachment);
            if (!string.IsNullOrEmpty(resolved) && File.Exists(resolved)) AddFile(entries, resolved!, prefix + attachment);
            else if (!string.IsNullOrEmpty(raw) && SafeExists(raw)) AddFile(entries, raw, prefix + attachment);
        }
    }

    private static void AddFolderFiles(List<FileEntry> entries, IEnumerable<string?> references, string folder, string prefix)
    {
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var raw in references)
        {
            var attachment = DatabaseFileHelper.ToAttachmentValue(raw);
            if (attachment is null || !seen.Add(attachment)) continue;
            // There is no resolver here: the name is joined to the folder directly, and AddFile
            // skips it if the file is absent.
            AddFile(entries, Path.Combine(folder, attachment), prefix + attachment);
        }
    }

    private static void AddFolder(List<FileEntry> entries, string folder, string prefix,
        Func<string, bool>? filter = null)
    {
        // A missing folder contributes nothing instead of throwing.
        if (!Directory.Exists(folder)) return;
        foreach (var file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
        {
            if (filter is not null && !filter(file)) continue;
            // rel is null when RelativeTo fails or the file lies outside the folder, and such
            // files are skipped.
            var rel = RelativeTo(folder, file);
            if (rel is null) continue;
            // Backslashes become forward slashes for ZIP entry names, so Sub\a.json under prefix
            // Garage/Files/ becomes Garage/Files/Sub/a.json.
            AddFile(entries, file, prefix + rel.Replace('\\', '/'));
        }
    }

    private static void AddFile(List<FileEntry> entries, string file, string entryName)
    {
        try
        {
            // Errors from FileInfo, such as an invalid path, are logged and the file is skipped,
            // so one bad reference does not stop the listing.
            var info = new FileInfo(file);
            if (!info.Exists) return;
            // The full path and the size at listing time are stored; Create reads the file again
            // when it zips it.
            entries.Add(new FileEntry { SourcePath = info.FullName, EntryName = entryName, Length = info.Length });
        }
        catch (Exception ex) { TdbDiag.Write($"TdbBackupWriter.AddFile({file}) failed: {ex.Message}"); }
    }

    private static int CountJsonFiles(string folder)
    {
        // Only .json files directly in the folder are counted, not those in subfolders, and any
        // error counts as 0.
        try { return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json").Length : 0; }
        catch { return 0; }
    }

    public static string? RelativeTo(string root, string file)
    {
        try
        {
            // The appended separator stops a sibling path such as /data2/x from matching the root
            // /data. Returned paths keep the platform's separators.
            var rootFull = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fileFull = Path.GetFullPath(file);
            return fileFull.StartsWith(rootFull, StringComparison.OrdinalIgnoreCase)
                ? fileFull.Substring(rootFull.Length) : null;
        }
        catch { return null; }
    }

    /// <summary>
    /// This is used for raw references, which may not be valid paths at all, so any exception is
    /// treated as the file not existing.
    /// </summary>
    private static bool SafeExists(string path)
    {
        try { return File.Exists(path); } catch { return false; }
    }

    private static CompressionLevel CompressionFor(string file)
    {
        // The extension is lower-cased, so photo.JPG is stored uncompressed just like photo.jpg; a
        // file with no extension gets Optimal compression.
        var ext = Path.GetExtension(file).ToLowerInvariant();
        // Bilder/Videos/bereits komprimierte Daten lohnen kein weiteres Komprimieren.
        return ext is ".jpg" or ".jpeg" or ".png" or ".gif" or ".mp4" or ".zip"
            ? CompressionLevel.NoCompression : CompressionLevel.Optimal;
    }

    /// <summary>
    /// SchemaVersion is fixed at 1, and AppVersion falls back to an empty string when the assembly
    /// has no version. CreatedUtc is taken when the manifest is built, so Inspect and Create each
    /// stamp their own time.
    /// </summary>
    private static TdbManifest NewManifest(TdDatabase db) => new()
    {
        FormatVersion = TdbManifest.CurrentFormatVersion,
        AppVersion = typeof(TdbBackupWriter).Assembly.GetName().Version?.ToString() ?? "",
        CreatedUtc = DateTime.UtcNow,
        MachineName = Environment.MachineName,
        UserName = Environment.UserName,
        SchemaVersion = 1,
    };

    /// <summary>
    /// Failures are logged instead of thrown because this runs inside Create's catch and must not
    /// replace the exception being rethrown.
    /// </summary>
    internal static void TryDelete(string file)
    {
        try { if (File.Exists(file)) File.Delete(file); }
        catch (Exception ex) { TdbDiag.Write($"TdbBackupWriter.TryDelete({file}) failed: {ex.Message}"); }
    }

    /// <summary>
    /// This runs from Create's finally block, and errors are only logged so cleanup never masks the
    /// backup's own result or exception.
    /// </summary>
    internal static void TryDeleteFolder(string folder)
    {
        try
        {
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools(); // sonstige Handles auf die kopierte DB freigeben
            if (Directory.Exists(folder)) Directory.Delete(folder, recursive: true);
        }
        catch (Exception ex) { TdbDiag.Write($"TdbBackupWriter.TryDeleteFolder({folder}) failed: {ex.Message}"); }
    }

    /// <summary>Eine zu sichernde Datei: Quellpfad, Name im ZIP und Groesse.</summary>
    public sealed class FileEntry
    {
        /// <summary>
        /// Holds the absolute path taken from FileInfo.FullName.
        /// </summary>
        public string SourcePath { get; init; } = "";
        /// <summary>
        /// Holds the forward-slash path inside the archive, which begins with one of the TdbEntries
        /// prefixes.
        /// </summary>
        public string EntryName { get; init; } = "";
        /// <summary>
        /// Holds the size in bytes at listing time, which is summed into TdbComponentInfo.Bytes.
        /// </summary>
        public long Length { get; init; }
    }

    /// <summary>
    /// Component is null for the start signal. Index is 1-based, and Total is the number of entries
    /// listed for the component, duplicates included.
    /// </summary>
    public readonly record struct ProgressStep(TdbComponent? Component, int Index, int Total, string? FileName);
}
