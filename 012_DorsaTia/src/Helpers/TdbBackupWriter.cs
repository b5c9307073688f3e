/*
 * Builds a .tdb backup: a ZIP archive holding a JSON manifest, a consistent copy of the SQLite
 * database and the files of each chosen component. It also reports how many rows, files and bytes
 * each component covers. Describe is the single place that maps a component to its counts and to a
 * list of FileEntry items; Inspect calls it for every component, and Create calls it for the
 * chosen ones and then writes exactly those lists. Create stages the database copy and the
 * exported settings in a timestamped temporary folder and writes the archive to a ".tmp" file next
 * to the target before moving it into place. On failure the temporary archive is deleted and the
 * exception rethrown, and the staging folder is removed whether or not the backup succeeded.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using DorsaTia.Properties;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Erstellt .tdb-Sicherungen (DorsaTia Database) und ermittelt deren Umfang.
    /// </summary>
    public static class TdbBackupWriter
    {
        /// <summary>
        /// Eintrag für eine einzelne Datei im Backup-Archiv.
        /// </summary>
        public sealed class FileEntry
        {
            /// <summary>
            /// Full path of the file to read; AddFile stores FileInfo.FullName here, not the path
            /// it was given.
            /// </summary>
            public string SourcePath { get; set; }

            /// <summary>
            /// Name inside the archive, built from a component prefix such as "Database/Tracks/"
            /// plus a file name or relative path; Create compares it case-insensitively to skip
            /// duplicates within one component.
            /// </summary>
            public string EntryName { get; set; }

            /// <summary>
            /// Size in bytes when the file was listed; it is summed into the component's Bytes, so
            /// it can differ from what is later written if the file changes in between.
            /// </summary>
            public long Length { get; set; }
        }

        /// <summary>
        /// Ermittelt Anzahl und Umfang aller Komponenten.
        /// </summary>
        public static TdbManifest Inspect()
        {
            // Every enum value is described in declaration order.
            var manifest = NewManifest();

            foreach (TdbComponent component in Enum.GetValues(typeof(TdbComponent)))
            {
                try
                {
                    manifest.Components.Add(Describe(component));
                }
                catch (Exception ex)
                {
                    // A component whose Describe throws is logged and left out, so the manifest
                    // can hold fewer components than the enum has values.
                    Trace.WriteLine(string.Format("TdbBackupWriter.Inspect({0}) failed: {1}", component, ex), "Error");
                }
            }

            return manifest;
        }

        /// <summary>
        /// Erstellt eine Sicherung mit den angegebenen Bestandteilen.
        /// </summary>
        public static TdbManifest Create(string targetFile, ISet<TdbComponent> optionalComponents, Action<string> progress)
        {
            // Checked before any folder or file is created, so a missing database leaves nothing
            // behind.
            if (!SqliteDatabaseHelper.IsDatabaseInitialized)
            {
                throw new InvalidOperationException("Es ist keine initialisierte Datenbank vorhanden.");
            }

            // Tracks, Routes and POIs are always included and come first; optional ones follow in
            // enum order. A mandatory one passed again is dropped, so no component appears twice,
            // and a null set means only the three.
            var components = new List<TdbComponent> { TdbComponent.Tracks, TdbComponent.Routes, TdbComponent.POIs };
            components.AddRange((optionalComponents ?? new HashSet<TdbComponent>()).Where(c => !components.Contains(c)).OrderBy(c => c));

            var manifest = NewManifest();
            // The folder name carries local time down to the second, so two backups started in the
            // same second share one staging folder.
            var stage = Path.Combine(PathHelper.GetTempFolder(), string.Format("Backup-{0:yyyyMMdd-HHmmss}", DateTime.Now));
            // The archive is built under the target name plus ".tmp", so an existing target stays
            // untouched until the archive is complete.
            var temporaryFile = targetFile + ".tmp";

            try
            {
                Directory.CreateDirectory(stage);

                // Report swallows exceptions from the callback, so a failing progress listener
                // cannot abort the backup.
                Report(progress, Resources.Progress_Database);
                var databaseStage = Path.Combine(stage, "DorsaTia.db");
                // Copied through the SQLite backup API into the staging folder; the archive later
                // takes the database from there, not from the live file.
                CopyDatabase(SqliteDatabaseHelper.DatabaseFilePath, databaseStage);

                string settingsStage = null;
                if (components.Contains(TdbComponent.Settings))
                {
                    settingsStage = Path.Combine(stage, "UserSettings.xml");
                    // Throws when the config file or its settings section is missing, which aborts
                    // the whole backup through the catch below.
                    ExportUserSettings(settingsStage);
                }

                // Dateien je Komponente ermitteln.
                var entriesPerComponent = new Dictionary<TdbComponent, List<FileEntry>>();
                foreach (var component in components)
                {
                    // Counts and file lists come from the live database and folders; the returned
                    // info object is what the manifest records for this component.
                    var info = Describe(component, out var entries);

                    // Die exportierten Einstellungen liegen staged, nicht im Live-Ordner.
                    if (component == TdbComponent.Settings && settingsStage != null)
                    {
                        // The staged XML is put first in the list, and FileCount and Bytes are
                        // recomputed so the manifest includes it.
                        var staged = new FileEntry { SourcePath = settingsStage, EntryName = "Settings/UserSettings.xml", Length = new FileInfo(settingsStage).Length };
                        entries.Insert(0, staged);
                        info.FileCount = entries.Count;
                        info.Bytes = entries.Sum(e => e.Length);
                    }

                    // Kept for the writing loop, so the files written are exactly the ones listed
                    // and counted here.
                    entriesPerComponent[component] = entries;
                    manifest.Components.Add(info);
                }

                // A leftover ".tmp" from an aborted run would make FileMode.CreateNew fail, so it
                // is removed first.
                if (File.Exists(temporaryFile))
                {
                    File.Delete(temporaryFile);
                }

                // CreateNew fails if the file reappears in between, and FileShare.None keeps
                // others from opening the half-written archive.
                using (var stream = new FileStream(temporaryFile, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
                {
                    // The manifest is the first entry and is written before any file. Its counts
                    // come from the listing above, so files later skipped as duplicates or after
                    // an IOException are still counted; UTF8Encoding(false) writes no byte order
                    // mark.
                    using (var writer = new StreamWriter(archive.CreateEntry("manifest.json", CompressionLevel.Optimal).Open(), new UTF8Encoding(false)))
                    {
                        writer.Write(manifest.ToJson());
                    }

                    // The database is stored under this fixed name regardless of which components
                    // were chosen.
                    archive.CreateEntryFromFile(databaseStage, "Database/DorsaTia.db", CompressionLevel.Optimal);

                    foreach (var component in components)
                    {
                        var entries = entriesPerComponent[component];
                        // One status line per component before its files.
                        Report(progress, ProgressTextFor(component));

                        // Doppelte Eintraege innerhalb einer Komponente nur einmal ablegen
                        var written = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        for (var i = 0; i < entries.Count; i++)
                        {
                            var file = entries[i];
                            // HashSet.Add returns false for a name already written in this
                            // component, for example the same attachment listed twice; names are
                            // not compared across components.
                            if (!written.Add(file.EntryName))
                            {
                                continue;
                            }

                            // Only every 25th index reports, counted over all entries including
                            // skipped duplicates: with 60 entries the texts show 1, 26 and 51 of
                            // 60.
                            if (i % 25 == 0)
                            {
                                Report(progress, string.Format(Resources.Progress_FileOfTotal, i + 1, entries.Count, Path.GetFileName(file.SourcePath)));
                            }

                            try
                            {
                                // Compression is chosen per file by extension.
                                archive.CreateEntryFromFile(file.SourcePath, file.EntryName, CompressionFor(file.SourcePath));
                            }
                            catch (IOException ex)
                            {
                                // A locked or unreadable file that raises an IOException is logged
                                // and left out; any other exception aborts the backup.
                                Trace.WriteLine("TdbBackupWriter: " + file.SourcePath + " uebersprungen: " + ex.Message, "Warning");
                            }
                        }
                    }
                }

                // The move overwrites an existing target only once it succeeds, so a failed move leaves it in place.
                File.Move(temporaryFile, targetFile, overwrite: true);
                // The log line repeats the manifest so the counts of this backup can be traced
                // afterwards.
                Trace.WriteLine("TdbBackupWriter: Sicherung erstellt: " + targetFile + "\n" + manifest.ToJson(), "Info");
                return manifest;
            }
            catch
            {
                // The partial archive is deleted and the original exception rethrown; TryDelete
                // only logs its own failures, so it cannot replace that exception.
                TryDelete(temporaryFile);
                throw;
            }
            finally
            {
                // Runs on success and on failure; TryDeleteFolder first releases pooled SQLite
                // connections that may still hold the staged database open.
                TryDeleteFolder(stage);
            }
        }

        /// <summary>
        /// Ermittelt Anzahl und Umfang einer Komponente.
        /// </summary>
        public static TdbComponentInfo Describe(TdbComponent component)
        {
            // The file list is discarded; only the counts are needed.
            return Describe(component, out _);
        }

        /// <summary>
        /// Ermittelt Anzahl und Umfang einer Komponente und liefert deren Dateien mit.
        /// </summary>
        public static TdbComponentInfo Describe(TdbComponent component, out List<FileEntry> entries)
        {
            // Each branch fills RowCount (and for POIs the type and category counts) and the file
            // list. FileCount and Bytes are derived from the list at the end, so they cover only
            // files that existed when listed.
            var info = TdbComponentInfo.For(component);
            entries = new List<FileEntry>();

            switch (component)
            {
                case TdbComponent.Tracks:
                    info.RowCount = CountRows("Tracks");
                    // Attachment values are resolved through DatabaseFileHelper and stored under
                    // the prefix with the attachment value as name.
                    AddReferencedFiles(entries, ReadColumn("Tracks", "Attachment"), DatabaseFileKind.Track, "Database/Tracks/");
                    break;

                case TdbComponent.Routes:
                    info.RowCount = CountRows("Routes");
                    AddReferencedFiles(entries, ReadColumn("Routes", "Attachment"), DatabaseFileKind.Route, "Database/Routes/");
                    break;

                case TdbComponent.POIs:
                    info.RowCount = CountRows("POIs");
                    info.TypeCount = CountRows("POITypes");
                    info.CategoryCount = CountRows("POICategories");
                    // Each POI contributes its attachment and a GUID-named .jpg; names whose files
                    // do not exist are dropped by AddFile.
                    AddReferencedFiles(entries, ReadPoiImageNames(), DatabaseFileKind.POI, "Database/POIs/");
                    // Type and category thumbnails share one icon folder and one name set, so a
                    // thumbnail used by both is added once.
                    AddReferencedFiles(entries, ReadColumn("POITypes", "ThumbnailName").Concat(ReadColumn("POICategories", "ThumbnailName")), CachedFileHelper.GetPOIIconPath(), "Database/POIIcons/");
                    break;

                case TdbComponent.Settings:
                    // The whole user settings folder except .tmp files and the workspace file,
                    // which belongs to the Workspace component.
                    AddFolder(entries, PathHelper.GetUserSettingsFolder(), "Settings/Files/", file => !IsWorkspaceFile(file) && !file.EndsWith(".tmp", StringComparison.OrdinalIgnoreCase));
                    foreach (var configured in new[] { "DatabaseFavorites.json", "KnowDevices.json" })
                    {
                        // Two fixed cache files; either one is skipped when absent.
                        AddFile(entries, Path.Combine(PathHelper.GetGpxCache(), configured), "Settings/Cache/" + configured);
                    }

                    // RowCount here is the number of stored settings, not of files, and is 0 when
                    // the config file is missing or unreadable.
                    info.RowCount = CountUserSettings();
                    break;

                case TdbComponent.RoutingProfiles:
                    AddFolder(entries, PathHelper.GetRoutingProfilesFolder(), "RoutingProfiles/", file => true);
                    // RowCount counts only *.json files directly in the folder, while the file
                    // list takes every file in all subfolders.
                    info.RowCount = Directory.GetFiles(PathHelper.GetRoutingProfilesFolder(), "*.json").Length;
                    break;

                case TdbComponent.Workspace:
                {
                    var tracksAndRoutes = Path.Combine(PathHelper.GetUserSettingsFolder(), "TracksAndRoutes.json");
                    AddFile(entries, tracksAndRoutes, "Workspace/TracksAndRoutes.json");
                    // The cache database is taken as a single file when it exists.
                    AddFile(entries, Path.Combine(PathHelper.GetGpxCache(), "poi.db"), "Workspace/poi.db");

                    // Dateien unterhalb des Datenbankordners gehoeren zu Tracks/Routes; nur die
                    // uebrigen Dateien unterhalb des Anwendungsdatenordners gehoeren hierher
                    var appData = PathHelper.GetAppDataFolder();
                    foreach (var filename in ReadWorkspaceFilenames(tracksAndRoutes))
                    {
                        // Every listed filename counts as a row, including those skipped below.
                        info.RowCount++;
                        // Files under the database root are already archived by Tracks or Routes
                        // and are not taken a second time.
                        if (DatabaseFileHelper.IsUnder(DatabaseFileHelper.RootFolder, filename))
                        {
                            continue;
                        }

                        // Only existing files below the application data folder are taken, keeping
                        // their relative path; a file outside it gives null and is left out.
                        var relative = RelativeTo(appData, filename);
                        if (relative != null && File.Exists(filename))
                        {
                            AddFile(entries, filename, "Workspace/Files/" + relative.Replace('\\', '/'));
                        }
                    }

                    break;
                }

                case TdbComponent.Garage:
                    AddFolder(entries, PathHelper.GetGarageFolder(), "Garage/Files/", file => true);
                    // RowCount counts only *.json directly in the garage folder.
                    info.RowCount = Directory.GetFiles(PathHelper.GetGarageFolder(), "*.json").Length;

                    // POI-Icons gehoeren nach Database/POIIcons
                    var poiIcons = CachedFileHelper.GetPOIIconPath().TrimEnd('\\') + "\\";
                    // The trailing backslash makes the match exclude only the POI icon folder
                    // itself: with "C:\Icons\POI\" a file "C:\Icons\POI\a.png" is skipped, but
                    // "C:\Icons\POIOld\b.png" is kept.
                    AddFolder(entries, PathHelper.GetIconFolder(), "Garage/Icons/", file => !file.StartsWith(poiIcons, StringComparison.OrdinalIgnoreCase));
                    break;
            }

            info.FileCount = entries.Count;
            info.Bytes = entries.Sum(e => e.Length);
            return info;
        }

        /// <summary>
        /// Prueft, ob es sich um die Arbeitsbereichsdatei TracksAndRoutes.json handelt.
        /// </summary>
        private static bool IsWorkspaceFile(string file)
        {
            // Only the file name is compared, so a file with this name in any subfolder matches
            // too.
            return string.Equals(Path.GetFileName(file), "TracksAndRoutes.json", StringComparison.OrdinalIgnoreCase);
        }

        #region Datenbank lesen

        /// <summary>
        /// Oeffnet die aktuelle Datenbank schreibgeschuetzt.
        /// </summary>
        private static SQLiteConnection OpenReadOnly()
        {
            // Takes the application's normal connection string and only switches on ReadOnly, so
            // counting and reading cannot change the live database.
            var connection = new SQLiteConnection(new SQLiteConnectionStringBuilder(SqliteDatabaseHelper.BuildConnectionString(null)) { ReadOnly = true }.ConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Anzahl der Zeilen einer Tabelle; 0, wenn die Datenbankdatei fehlt.
        /// </summary>
        private static int CountRows(string table)
        {
            // With no database file the count is 0 instead of an open error.
            if (!SqliteDatabaseHelper.DatabaseFileExists)
            {
                return 0;
            }

            using (var connection = OpenReadOnly())
            using (var command = connection.CreateCommand())
            {
                // The table name is quoted and inserted as given; callers in this class pass only
                // literal names.
                command.CommandText = "SELECT COUNT(*) FROM \"" + table + "\"";
                // COUNT(*) comes back as a 64-bit value and is converted to int.
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Alle nicht-leeren Werte einer Spalte; leer, wenn die Datenbankdatei fehlt.
        /// </summary>
        private static List<string> ReadColumn(string table, string column)
        {
            var result = new List<string>();

            if (!SqliteDatabaseHelper.DatabaseFileExists)
            {
                return result;
            }

            using (var connection = OpenReadOnly())
            using (var command = connection.CreateCommand())
            {
                // NULL and empty values are filtered in SQL, so callers get only non-empty text.
                command.CommandText = "SELECT \"" + column + "\" FROM \"" + table + "\" WHERE \"" + column + "\" IS NOT NULL AND \"" + column + "\" <> ''";
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Convert.ToString also turns non-text column values into strings.
                        result.Add(Convert.ToString(reader[0]));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Alle POI-Bilder: Attachment und die nach der GUID benannte JPG-Datei.
        /// </summary>
        private static List<string> ReadPoiImageNames()
        {
            var result = new List<string>();

            if (!SqliteDatabaseHelper.DatabaseFileExists)
            {
                return result;
            }

            using (var connection = OpenReadOnly())
            using (var command = connection.CreateCommand())
            {
                // Both columns are read per row, so one pass yields attachments and GUID-based
                // image names.
                command.CommandText = "SELECT \"GUID\", \"Attachment\" FROM \"POIs\"";
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // IsDBNull is checked so NULL columns are skipped instead of being
                        // converted.
                        var attachment = reader.IsDBNull(1) ? null : Convert.ToString(reader[1]);
                        if (!string.IsNullOrEmpty(attachment))
                        {
                            result.Add(attachment);
                        }

                        var guid = reader.IsDBNull(0) ? null : Convert.ToString(reader[0]);
                        if (!string.IsNullOrEmpty(guid))
                        {
                            // A GUID value g becomes the name "g.jpg"; whether that file exists is
                            // checked later.
                            result.Add(guid + ".jpg");
                        }
                    }
                }
            }

            return result;
        }
        #endregion

        #region Anlegen

        /// <summary>
        /// Kopiert die Datenbank ueber die SQLite-Sicherung in eine Datei; so sind auch Daten aus
        /// noch nicht zurueckgeschriebenen WAL-Seiten enthalten.
        /// </summary>
        private static void CopyDatabase(string sourceFile, string targetFile)
        {
            // The source is the live database opened read-only; the target is a new file in the
            // staging folder.
            using (var source = OpenReadOnly())
            using (var target = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = targetFile, Version = 3 }.ConnectionString))
            {
                target.Open();
                // A page count of -1 copies the whole database in one step, with no callback and
                // no retry delay.
                source.BackupDatabase(target, "main", "main", -1, null, 0);
            }

            // Haltedateien der Quelldatei loesen, sonst kann der temporaere Ordner spaeter nicht geloescht werden
            SQLiteConnection.ClearAllPools();
        }

        /// <summary>
        /// Exportiert die Anwendungseinstellungen als eigenstaendige XML-Datei.
        /// </summary>
        private static void ExportUserSettings(string targetFile)
        {
            // The per-user config file that holds the application's saved settings.
            var file = SettingsHelper.GetDefaultExeConfigPath(ConfigurationUserLevel.PerUserRoamingAndLocal);
            if (!File.Exists(file))
            {
                throw new FileNotFoundException("Einstellungsdatei nicht gefunden.", file);
            }

            // Nur der Abschnitt der Anwendungseinstellungen wird uebernommen.
            var document = XDocument.Load(file);
            // Only the first DorsaTia.Properties.Settings element under userSettings is taken; a
            // missing root also leads to the exception below.
            var settings = document.Root?.Elements("userSettings").Elements("DorsaTia.Properties.Settings").FirstOrDefault();
            if (settings == null)
            {
                throw new InvalidDataException("Die Einstellungsdatei enthaelt keinen Abschnitt DorsaTia.Properties.Settings.");
            }

            // new XElement(settings) copies the element, so the saved document has it as root
            // without the surrounding configuration.
            new XDocument(new XElement(settings)).Save(targetFile);
        }

        /// <summary>
        /// Anzahl der gespeicherten Einstellungen.
        /// </summary>
        private static int CountUserSettings()
        {
            try
            {
                var file = SettingsHelper.GetDefaultExeConfigPath(ConfigurationUserLevel.PerUserRoamingAndLocal);
                if (!File.Exists(file))
                {
                    return 0;
                }

                // Counts the setting elements in every matching section; a missing root gives 0
                // through the null coalescing.
                return XDocument.Load(file).Root?.Elements("userSettings").Elements("DorsaTia.Properties.Settings").Elements("setting").Count() ?? 0;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("TdbBackupWriter.CountUserSettings failed: " + ex.Message, "Warning");
                return 0;
            }
        }

        /// <summary>
        /// Liest TracksAndRoutes.json und liefert die darin eingetragenen Dateinamen.
        /// </summary>
        private static IEnumerable<string> ReadWorkspaceFilenames(string tracksAndRoutesFile)
        {
            // This is a lazy iterator: nothing is read until it is enumerated, and a missing or
            // unparsable file yields an empty sequence instead of an exception.
            if (!File.Exists(tracksAndRoutesFile))
            {
                yield break;
            }

            JArray tracks;
            try
            {
                tracks = JArray.Parse(File.ReadAllText(tracksAndRoutesFile));
            }
            catch (Exception ex)
            {
                Trace.WriteLine("TdbBackupWriter.ReadWorkspaceFilenames failed: " + ex.Message, "Warning");
                yield break;
            }

            // Only JSON objects in the top-level array are read; other items, and objects without
            // a non-empty Filename, are skipped.
            foreach (var track in tracks.OfType<JObject>())
            {
                var filename = track.Value<string>("Filename");
                if (!string.IsNullOrEmpty(filename))
                {
                    yield return filename;
                }
            }
        }

        /// <summary>
        /// Nimmt die von der Datenbank verwalteten Dateien in die Liste auf; der Speicherort wird
        /// aus dem Attachment ermittelt, ein noch absoluter Alt-Pfad wird unveraendert benutzt.
        /// </summary>
        private static void AddReferencedFiles(List<FileEntry> entries, IEnumerable<string> references, DatabaseFileKind kind, string prefix)
        {
            // Duplicates are tracked per call, by attachment value and case-insensitively.
            var added = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var reference in references)
            {
                // References are first converted to their attachment value, so two spellings of
                // the same file are added only once.
                var attachment = DatabaseFileHelper.ToAttachmentValue(reference);
                if (string.IsNullOrEmpty(attachment) || !added.Add(attachment))
                {
                    continue;
                }

                // The resolved file is preferred; if it does not exist, the raw reference is tried
                // as a path, which covers values that are still absolute paths.
                var resolved = DatabaseFileHelper.Resolve(kind, attachment);
                if (!string.IsNullOrEmpty(resolved) && File.Exists(resolved))
                {
                    AddFile(entries, resolved, prefix + attachment);
                }
                else if (!string.IsNullOrEmpty(reference) && SafeExists(reference))
                {
                    // The archive name is still built from the attachment, so both cases land
                    // under the same entry name.
                    AddFile(entries, reference, prefix + attachment);
                }
            }
        }

        /// <summary>
        /// Returns false instead of throwing when the path is invalid or cannot be checked.
        /// </summary>
        private static bool SafeExists(string path)
        {
            try
            {
                return File.Exists(path);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Nimmt gueltige Dateinamen (ohne Pfad) aus einem Datenordner in die Liste auf.
        /// </summary>
        private static void AddReferencedFiles(List<FileEntry> entries, IEnumerable<string> references, string folder, string prefix)
        {
            var added = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (var reference in references)
            {
                // Only the name part counts, so a value holding a path is reduced to its file name
                // and looked up in the given folder.
                var filename = Path.GetFileName(reference);
                if (string.IsNullOrEmpty(filename) || !added.Add(filename))
                {
                    continue;
                }

                // Names without a file in the folder are dropped by AddFile.
                AddFile(entries, Path.Combine(folder, filename), prefix + filename);
            }
        }

        /// <summary>
        /// Nimmt alle Dateien eines Ordners (mit Unterordnern) in die Liste auf.
        /// </summary>
        private static void AddFolder(List<FileEntry> entries, string folder, string prefix, Func<string, bool> filter)
        {
            // A missing folder adds nothing.
            if (!Directory.Exists(folder))
            {
                return;
            }

            // Searches all subfolders; the filter gets the full path of each file.
            foreach (var file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
            {
                if (!filter(file))
                {
                    continue;
                }

                var relative = RelativeTo(folder, file);
                if (relative != null)
                {
                    // Backslashes become forward slashes: "sub\a.json" under the prefix
                    // "RoutingProfiles/" becomes "RoutingProfiles/sub/a.json".
                    AddFile(entries, file, prefix + relative.Replace('\\', '/'));
                }
            }
        }

        /// <summary>
        /// Nimmt eine Datei in die Liste auf, sofern sie existiert.
        /// </summary>
        private static void AddFile(List<FileEntry> entries, string file, string entryName)
        {
            try
            {
                // Any exception, such as a denied access or an invalid path, is logged and the
                // file is left out instead of failing the whole listing.
                var info = new FileInfo(file);
                if (info.Exists)
                {
                    // The length is captured now and later summed into the component's Bytes.
                    entries.Add(new FileEntry { SourcePath = info.FullName, EntryName = entryName, Length = info.Length });
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("TdbBackupWriter.AddFile(" + file + ") failed: " + ex.Message, "Warning");
            }
        }

        /// <summary>
        /// Relativer Pfad einer Datei unterhalb eines Ordners, sonst null.
        /// </summary>
        public static string RelativeTo(string root, string file)
        {
            try
            {
                // With root "C:\Data\" the trimmed path is "C:\Data" and the prefix "C:\Data\", so
                // "C:\Data\a\b.gpx" gives "a\b.gpx" while "C:\DataX\f" does not match.
                var rootPath = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar);
                var prefix = rootPath + Path.DirectorySeparatorChar;
                var fullFile = Path.GetFullPath(file);
                // The match ignores case; the root folder itself yields null because it lacks the
                // trailing separator.
                return fullFile.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? fullFile.Substring(prefix.Length) : null;
            }
            catch
            {
                // An invalid root or file path yields null, just like a file outside the root.
                return null;
            }
        }

        /// <summary>
        /// Bereits komprimierte Formate (Bilder, Videos, ZIP) werden nicht nochmals komprimiert.
        /// </summary>
        private static CompressionLevel CompressionFor(string file)
        {
            // A file without extension yields an empty string and therefore Optimal.
            var extension = Path.GetExtension(file).ToLowerInvariant();
            // The extension is lowercased first, so "photo.JPG" is also stored without
            // compression.
            return extension == ".jpg" || extension == ".jpeg" || extension == ".png" || extension == ".gif" || extension == ".mp4" || extension == ".zip"
                ? CompressionLevel.NoCompression
                : CompressionLevel.Optimal;
        }
        #endregion

        /// <summary>
        /// Statuszeile der laufenden Sicherung.
        /// </summary>
        private static string ProgressTextFor(TdbComponent component)
        {
            // Tracks and Routes share one status text.
            switch (component)
            {
                case TdbComponent.Tracks:
                case TdbComponent.Routes:
                    return Resources.Text_GpxFiles;

                case TdbComponent.POIs:
                    return Resources.Text_PoiImages;
            }

            // Every other component shows its title.
            return TdbTexts.ComponentTitle(component);
        }

        private static void Report(Action<string> progress, string text)
        {
            try
            {
                // A null callback is allowed and simply reports nothing.
                progress?.Invoke(text);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("TdbBackupWriter.Report failed: " + ex.Message, "Warning");
            }
        }

        /// <summary>
        /// Leeres Manifest mit den immer gleichen Kopfdaten.
        /// </summary>
        private static TdbManifest NewManifest()
        {
            // The timestamp is UTC, unlike the local-time name of the staging folder; every
            // manifest is written with SchemaVersion 1.
            return new TdbManifest
            {
                CreatedUtc = DateTime.UtcNow,
                AppVersion = AppVersionHelper.GetAssemblyVersion(),
                MachineName = Environment.MachineName,
                UserName = Environment.UserName,
                SchemaVersion = 1
            };
        }

        /// <summary>
        /// A missing file does nothing; failures are logged and never thrown, so this can run
        /// inside a catch block.
        /// </summary>
        internal static void TryDelete(string file)
        {
            try
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("TdbBackupWriter.TryDelete(" + file + ") failed: " + ex.Message, "Warning");
            }
        }

        /// <summary>
        /// Releases pooled SQLite connections before deleting, since a connection still held open
        /// on the staged database would block the recursive delete; failures are only logged.
        /// </summary>
        internal static void TryDeleteFolder(string folder)
        {
            try
            {
                // Verbindungen aus dem Pool freigeben, sonst bleibt die Datenbankdatei im
                // temporaeren Ordner gesperrt.
                SQLiteConnection.ClearAllPools();
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("TdbBackupWriter.TryDeleteFolder(" + folder + ") failed: " + ex.Message, "Warning");
            }
        }
    }
}
