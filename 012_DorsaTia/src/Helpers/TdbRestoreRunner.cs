/*
 * Restores chosen parts of a .tdb backup (a ZIP archive with manifest.json, a database copy, files
 * and settings) in a freshly started process. ScheduleAndRestart saves a pending job, starts the
 * program again with the restore arguments and shuts the current instance down.
 * HandleStartupArguments lets the new process wait for the old one, and RunPendingRestoreIfAny
 * then loads, deletes and runs the job. Restore keeps only the requested parts the manifest
 * contains, copies the live SQLite database aside, replaces table rows from an attached copy of
 * the backup database and then extracts files for each part. Every step appends lines to one
 * shared RestoreResult, which feeds the final message box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using DorsaTia.Properties;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Wiederherstellung einer .tdb-Sicherung. Damit keine offene Datenbankverbindung stoert,
    /// laeuft sie in einem neuen Prozess:
    ///   1. der Auftrag wird in einer Datei vorgemerkt und das Programm startet sich mit
    ///      --restore-pending --wait-for-pid=&lt;pid&gt; neu,
    ///   2. der neue Prozess wartet auf das Ende des Vorgängers,
    ///   3. liest die Auftragsdatei und räumt sie weg,
    ///   4. spielt die angehakten Teile aus der .tdb ein und meldet das Ergebnis.
    /// </summary>
    public static class TdbRestoreRunner
    {
        /// <summary>Argument, mit dem das Programm für eine Wiederherstellung neu startet.</summary>
        public const string RestorePendingArgument = "--restore-pending";

        /// <summary>Argument mit der Prozess-Kennung des Vorgängers, auf den zu warten ist.</summary>
        public const string WaitForPidArgumentPrefix = "--wait-for-pid=";

        /// <summary>Ergebnis einer Wiederherstellung.</summary>
        public sealed class RestoreResult
        {
            /// <summary>
            /// Success is set only at the very end of Restore; Error is filled only when Restore
            /// catches an exception, and then holds just the exception message.
            /// </summary>
            public bool Success { get; set; }
            public string Error { get; set; }

            /// <summary>Wohin die Datenbank vor der Wiederherstellung kopiert wurde.</summary>
            public string SafetyCopyPath { get; set; }

            /// <summary>Eine Zeile je wiederhergestelltem Inhalt.</summary>
            public List<string> Lines { get; } = new List<string>();

            /// <summary>
            /// Joins the collected lines with the platform line break; with no lines the summary is
            /// an empty string.
            /// </summary>
            public string BuildSummary()
            {
                return string.Join(Environment.NewLine, Lines);
            }
        }

        /// <summary>
        /// Einstellungen, die NIE aus einer Sicherung eingespielt werden: Verbindungsangaben,
        /// die zum jeweiligen Rechner gehören.
        /// </summary>
        private static readonly HashSet<string> SettingsNotRestored = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "UseSqlServerLegacyEngine",
            "DatabaseConnectionString",
            "DatabaseConnectionStringMasterDB",
            "IsDatabaseAvailable"
        };

        /// <summary>
        /// Liest das Manifest einer Sicherung und prüft die Formatversion.
        /// </summary>
        public static TdbManifest ReadManifest(string tdbFile)
        {
            // The archive is opened only for the manifest check and is closed again before
            // returning, so the file is not kept locked.
            using (var archive = ZipFile.OpenRead(tdbFile))
            {
                return ReadManifest(archive);
            }
        }

        private static TdbManifest ReadManifest(ZipArchive archive)
        {
            // The entry lookup is by exact name at the archive root; a backup without it is
            // rejected as a whole.
            var entry = archive.GetEntry("manifest.json");
            if (entry == null)
            {
                throw new InvalidDataException("manifest.json fehlt.");
            }

            using (var reader = new StreamReader(entry.Open(), System.Text.Encoding.UTF8))
            {
                var manifest = TdbManifest.FromJson(reader.ReadToEnd());
                // Formats 1 and 2 are accepted and anything higher is refused, so a backup with
                // format 3 ends here with an InvalidDataException whose message names the version.
                if (manifest.FormatVersion > 2)
                {
                    throw new InvalidDataException("Die Sicherung stammt aus einer neueren Programmfassung (Format " +
                                                   manifest.FormatVersion + ").");
                }

                return manifest;
            }
        }

        /// <summary>
        /// Legt die Wiederherstellung vor und startet das Programm neu, damit sie
        /// ausserhalb des laufenden Zustands ablaeuft.
        /// </summary>
        public static void ScheduleAndRestart(string tdbFile, IEnumerable<TdbComponent> components)
        {
            // The job records the requesting process id, which is later passed on the command line
            // so the new instance knows which process to wait for.
            var job = new TdbPendingRestoreJob
            {
                BackupFile = tdbFile,
                Components = components.Select(c => c.ToString()).ToList(),
                RequestedByProcessId = Process.GetCurrentProcess().Id,
                RequestedUtc = DateTime.UtcNow
            };
            // The job must be on disk before the new process starts, otherwise
            // RunPendingRestoreIfAny in that process would find nothing to do.
            job.Save();
            Trace.WriteLine("TdbRestoreRunner: Wiederherstellung vorgemerkt: " + job.BackupFile +
                            " [" + string.Join(", ", job.Components) + "]", "Info");

            // The resulting command line looks like "--restore-pending --wait-for-pid=4711", where
            // 4711 is the id of the current process.
            var startInfo = new ProcessStartInfo(System.Windows.Application.ResourceAssembly.Location,
                                                 RestorePendingArgument + " " + WaitForPidArgumentPrefix +
                                                 job.RequestedByProcessId)
            {
                UseShellExecute = true
            };
            Process.Start(startInfo);
            // The current instance shuts down right after starting its successor; the successor
            // waits for this exit so that no connection of this process is still open during the
            // restore.
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Wird beim Start des Programms aufgerufen: Ist es als zweiter Prozess für eine
        /// Wiederherstellung gestartet worden, wartet es auf das Ende des Vorgängers.
        /// </summary>
        public static void HandleStartupArguments(string[] args)
        {
            // Every failure in here is logged and swallowed, so a malformed argument or an
            // inaccessible process never stops the program from starting.
            try
            {
                // A null argument array is treated as empty; the prefix match ignores case and
                // only the first matching argument counts.
                var waitFor = (args ?? new string[0]).FirstOrDefault(a =>
                    a.StartsWith(WaitForPidArgumentPrefix, StringComparison.OrdinalIgnoreCase));
                if (waitFor == null)
                {
                    return;
                }

                // A value after the prefix that is not an integer, such as "--wait-for-pid=abc",
                // means there is nothing to wait for.
                if (!int.TryParse(waitFor.Substring(WaitForPidArgumentPrefix.Length), out var processId))
                {
                    return;
                }

                Process previous;
                try
                {
                    // GetProcessById throws ArgumentException when no process with that id is
                    // running.
                    previous = Process.GetProcessById(processId);
                }
                catch (ArgumentException)
                {
                    return; // der Vorgaenger ist schon weg
                }

                using (previous)
                {
                    // Waits at most 90000 ms, which is 90 seconds; after that the restore
                    // continues anyway and only a warning is logged.
                    if (!previous.WaitForExit(90000))
                    {
                        Trace.WriteLine("TdbRestoreRunner: Vorgaengerprozess " + processId +
                                        " hat sich nicht beendet - Wiederherstellung wird trotzdem versucht.",
                                        "Warning");
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("TdbRestoreRunner.HandleStartupArguments failed: " + ex, "Error");
            }
        }

        /// <summary>
        /// Führt eine vorgemerkte Wiederherstellung aus (Start des Programms). Gibt true,
        /// wenn eine Wiederherstellung ausgeführt wurde.
        /// </summary>
        public static bool RunPendingRestoreIfAny()
        {
            // A null result means no job was scheduled, and the caller then starts normally; any
            // other outcome returns true.
            var job = TdbPendingRestoreJob.TryLoad();
            if (job == null)
            {
                return false;
            }
            TdbPendingRestoreJob.Delete(); // vor der Arbeit, damit ein Absturz keine Wiederholung beim naechsten Start ausloest

            // A missing or vanished backup file is reported to the user and still counts as a
            // handled restore, so true is returned.
            if (string.IsNullOrEmpty(job.BackupFile) || !File.Exists(job.BackupFile))
            {
                MessageBox.Show(string.Format(Resources.Message_BackupFileInvalid, job.BackupFile),
                                Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return true;
            }

            // The progress dialog runs on its own thread, which lets its Report method be handed
            // to Restore as the progress callback.
            var progress = ProgressDialogHelper.ShowOnOwnThread(
                Resources.Title_RestoreInProgress, Resources.Text_BackupPleaseWait);
            RestoreResult result;
            try
            {
                result = Restore(job.BackupFile, job.SelectedComponents, progress.Report);
            }
            finally
            {
                // Closing in finally removes the dialog even if Restore throws before it reaches
                // its own exception handling.
                progress.Close();
            }

            // No safety copy exists when no database part was restored or when there was no
            // database file, so the message shows "-" instead.
            var safety = result.SafetyCopyPath ?? "-";
            if (result.Success)
            {
                MessageBox.Show(string.Format(Resources.Message_RestoreDone, result.BuildSummary(), safety),
                                Resources.Text_Hint, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show(string.Format(Resources.Message_RestoreFailed, result.Error, safety),
                                Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return true;
        }

        /// <summary>
        /// Spielt eine Sicherung in das laufende Programm ein.
        /// </summary>
        public static RestoreResult Restore(string tdbFile, ISet<TdbComponent> components, Action<string> progress)
        {
            // The work folder lives in the temp folder and is named "Restore-" plus the local time
            // as yyyyMMdd-HHmmss; it holds only the extracted database and settings files and is
            // deleted in finally.
            var result = new RestoreResult();
            var workFolder = Path.Combine(PathHelper.GetTempFolder(), "Restore-" + DateTime.Now.ToString("yyyyMMdd-HHmmss"));

            try
            {
                Directory.CreateDirectory(workFolder);
                using (var archive = ZipFile.OpenRead(tdbFile))
                {
                    var manifest = ReadManifest(archive);
                    // A null component set becomes empty, and parts missing from the manifest are
                    // dropped; sorting by enum value fixes the processing order. An empty
                    // selection still ends with Success set to true and an empty summary.
                    var requested = (components ?? new HashSet<TdbComponent>()).Where(manifest.Contains)
                                     .OrderBy(c => c).ToList();
                    Trace.WriteLine("TdbRestoreRunner: Wiederherstellung aus " + tdbFile + ": " +
                                    string.Join(", ", requested), "Info");

                    // Only Tracks, Routes and POIs touch the database, so the safety copy and the
                    // table replacement happen only when at least one of them is requested.
                    var database = requested.Where(IsDatabaseComponent).ToList();
                    if (database.Any())
                    {
                        Report(progress, Resources.Progress_Database);
                        // The safety copy is written into the temp folder but outside the work
                        // folder, so the cleanup in finally does not remove it.
                        result.SafetyCopyPath = CreateSafetyCopy();
                        var databaseCopy = Path.Combine(workFolder, "DorsaTia.db");
                        // The database copy is required whenever a database part is requested; if
                        // it is missing, the exception ends the whole restore before any table is
                        // changed.
                        ExtractEntry(archive, "Database/DorsaTia.db", databaseCopy, required: true);
                        // The tables are replaced before the GPX files are extracted, because
                        // ExtractGpx reads the attachment names from the tables that were just
                        // restored.
                        RestoreTables(databaseCopy, database, result);

                        DatabaseFileHelper.EnsureFoldersCreated();
                        if (requested.Contains(TdbComponent.Tracks) || requested.Contains(TdbComponent.Routes))
                        {
                            Report(progress, Resources.Text_GpxFiles);
                            var gpxCount = 0;
                            if (requested.Contains(TdbComponent.Tracks))
                            {
                                gpxCount += ExtractGpx(archive, DatabaseFileKind.Track, "Tracks");
                            }

                            if (requested.Contains(TdbComponent.Routes))
                            {
                                gpxCount += ExtractGpx(archive, DatabaseFileKind.Route, "Routes");
                            }
                            result.Lines.Add(string.Format(Resources.Restore_FilesRestored, Resources.Text_GpxFiles, gpxCount));
                        }

                        if (requested.Contains(TdbComponent.POIs))
                        {
                            Report(progress, Resources.Text_PoiImages);
                            // The image counts of the three prefixes are added together into one
                            // number for the summary line.
                            var poiFiles = ExtractPrefix(archive, "Database/POIs/", DatabaseFileHelper.PoisFolder)
                                         + ExtractPrefix(archive, "Database/POIArchive/", DatabaseFileHelper.PoisFolder)
                                         + ExtractPrefix(archive, "Database/POIIcons/", CachedFileHelper.GetPOIIconPath());
                            result.Lines.Add(string.Format(Resources.Restore_FilesRestored, Resources.Text_PoiImages, poiFiles));
                        }
                    }

                    if (requested.Contains(TdbComponent.Settings))
                    {
                        Report(progress, TdbTexts.ComponentTitle(TdbComponent.Settings));
                        var settingsFile = Path.Combine(workFolder, "UserSettings.xml");
                        // A backup without UserSettings.xml skips only the setting values; the
                        // files under Settings/Files and Settings/Cache are still extracted.
                        if (ExtractEntry(archive, "Settings/UserSettings.xml", settingsFile, required: false))
                        {
                            ApplyUserSettings(settingsFile, result);
                        }

                        var files = ExtractPrefix(archive, "Settings/Files/", PathHelper.GetUserSettingsFolder());
                        files += ExtractPrefix(archive, "Settings/Cache/", PathHelper.GetGpxCache());
                        result.Lines.Add(string.Format(Resources.Restore_FilesRestored, TdbTexts.ComponentTitle(TdbComponent.Settings), files));
                    }

                    if (requested.Contains(TdbComponent.RoutingProfiles))
                    {
                        Report(progress, TdbTexts.ComponentTitle(TdbComponent.RoutingProfiles));
                        var folder = PathHelper.GetRoutingProfilesFolder();
                        // Only top-level *.json files are removed first, so profiles that are not
                        // in the backup disappear while other files in the folder stay.
                        DeleteFiles(folder, "*.json");
                        var profileFiles = ExtractPrefix(archive, "RoutingProfiles/", folder);
                        result.Lines.Add(string.Format(Resources.Restore_FilesRestored,
                                                       TdbTexts.ComponentTitle(TdbComponent.RoutingProfiles), profileFiles));
                    }

                    if (requested.Contains(TdbComponent.Workspace))
                    {
                        Report(progress, TdbTexts.ComponentTitle(TdbComponent.Workspace));
                        var workspaceFiles = 0;
                        // Fehlt eine Datei der Arbeitsfläche in der Sicherung, wird sie gelöscht,
                        // sonst bliebe der bisherige Stand liegen.
                        var workspaceFile = Path.Combine(PathHelper.GetUserSettingsFolder(), "TracksAndRoutes.json");
                        // Each call adds 1 when the file came from the backup and 0 when it was
                        // deleted instead, so two present files and three extracted files under
                        // Files give 5.
                        workspaceFiles += ExtractOrDelete(archive, "Workspace/TracksAndRoutes.json", workspaceFile);
                        workspaceFiles += ExtractOrDelete(archive, "Workspace/poi.db", Path.Combine(PathHelper.GetGpxCache(), "poi.db"));
                        // Dateien unter dem Datenbank-Ordner werden hier nicht ueberschrieben.
                        workspaceFiles += ExtractPrefix(archive, "Workspace/Files/", PathHelper.GetAppDataFolder(), null,
                            target => !DatabaseFileHelper.IsUnder(DatabaseFileHelper.RootFolder, target));
                        result.Lines.Add(string.Format(Resources.Restore_FilesRestored,
                                                       TdbTexts.ComponentTitle(TdbComponent.Workspace), workspaceFiles));
                    }

                    if (requested.Contains(TdbComponent.Garage))
                    {
                        Report(progress, TdbTexts.ComponentTitle(TdbComponent.Garage));
                        // As with routing profiles, existing top-level *.json files are cleared
                        // first; icons are only added or overwritten, never deleted.
                        DeleteFiles(PathHelper.GetGarageFolder(), "*.json");
                        var garageFiles = ExtractPrefix(archive, "Garage/Files/", PathHelper.GetGarageFolder());
                        garageFiles += ExtractPrefix(archive, "Garage/Icons/", PathHelper.GetIconFolder());
                        result.Lines.Add(string.Format(Resources.Restore_FilesRestored,
                                                       TdbTexts.ComponentTitle(TdbComponent.Garage), garageFiles));
                    }
                }

                // Success is reached only when every requested part has finished without an
                // exception.
                result.Success = true;
                Trace.WriteLine("TdbRestoreRunner: Wiederherstellung abgeschlossen.\n" + result.BuildSummary(), "Info");
            }
            catch (Exception ex)
            {
                // Steps finished before the exception stay in effect, for example committed tables
                // or extracted files, because nothing here rolls them back.
                result.Success = false;
                result.Error = ex.Message;
                Trace.WriteLine("TdbRestoreRunner.Restore failed: " + ex, "Error");
            }
            finally
            {
                // Runs on success and on failure, so the extracted temporary database and settings
                // file never remain in the temp folder.
                TdbBackupWriter.TryDeleteFolder(workFolder);
            }

            return result;
        }

        public static bool IsDatabaseComponent(TdbComponent component)
        {
            // These three parts are the ones stored in the database file; all other parts consist
            // of files only.
            return component == TdbComponent.Tracks || component == TdbComponent.Routes || component == TdbComponent.POIs;
        }

        /// <summary>
        /// Eigene Kopie der laufenden Datenbank (Backup-API, konsistent auch mit Verbindungen im Pool).
        /// </summary>
        private static string CreateSafetyCopy()
        {
            // Returns null when there is no live database file, which RunPendingRestoreIfAny later
            // shows as "-".
            if (!SqliteDatabaseHelper.DatabaseFileExists)
            {
                return null;
            }

            var target = Path.Combine(PathHelper.GetTempFolder(), "DorsaTia.vor-wiederherstellung-" +
                                                                  DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".db");
            using (var source = SqliteDatabaseHelper.CreateOpenConnection())
            using (var copy = new SQLiteConnection(new SQLiteConnectionStringBuilder
                    { DataSource = target, Version = 3 }.ConnectionString))
            {
                copy.Open();
                // A page count of -1 makes the SQLite backup API copy all pages in one step into
                // the new file.
                source.BackupDatabase(copy, "main", "main", -1, null, 0);
            }
            // Clearing the pools closes pooled connections so that neither the live database nor
            // the copy stays open after this method.
            SQLiteConnection.ClearAllPools();
            return target;
        }

        /// <summary>
        /// Spielt die Zeilen der Sicherung in einer Transaktion in die laufende Datenbank ein
        /// (je Tabelle erst leeren, dann einfuegen - POIs muessen vor Kategorien/Typen leer sein).
        /// Uebernommen werden die Felder, die in beiden Fassungen vorkommen.
        /// </summary>
        private static void RestoreTables(string databaseCopy, List<TdbComponent> components, RestoreResult result)
        {
            // Creating the schema first ensures the main tables exist for the DELETE and INSERT
            // statements below, even on a fresh installation.
            if (!SqliteDatabaseHelper.IsDatabaseInitialized)
            {
                SqliteDatabaseHelper.EnsureSchemaCreated();
            }

            using (var connection = SqliteDatabaseHelper.CreateOpenConnection())
            {
                // Single quotes in the path are doubled as SQLite string literals require, so a
                // path like C:\O'Neil\x.db still attaches correctly.
                Execute(connection, "ATTACH DATABASE '" + databaseCopy.Replace("'", "''") + "' AS backup");
                try
                {
                    // All parts share one transaction: an exception on any table leaves the
                    // transaction without Commit, it is rolled back on dispose, and the live
                    // tables keep their earlier rows.
                    using (var transaction = connection.BeginTransaction())
                    {
                        foreach (var component in components)
                        {
                            var tables = TablesOf(component);
                            foreach (var table in tables)
                            {
                                // For POIs the tables are emptied in the order POIs,
                                // POICategories, POITypes.
                                Execute(connection, "DELETE FROM main.\"" + table + "\"");
                            }

                            // The inserts run in reverse order, so POITypes and POICategories are
                            // filled before POIs.
                            foreach (var table in tables.Reverse())
                            {
                                var columns = CommonColumns(connection, table);
                                // An empty list means the table is absent in the backup
                                // (table_info then yields no rows), and the restore stops for all
                                // tables.
                                if (columns.Count == 0)
                                {
                                    throw new InvalidDataException("Tabelle " + table + " fehlt in der Sicherung.");
                                }

                                // The same list is used on both sides of INSERT ... SELECT, so the
                                // column order is irrelevant as long as the names match.
                                var columnList = string.Join(", ", columns.Select(c => "\"" + c + "\""));
                                Execute(connection, "INSERT INTO main.\"" + table + "\" (" + columnList +
                                                    ") SELECT " + columnList + " FROM backup.\"" + table + "\"");

                                var inBackup = Scalar(connection, "SELECT COUNT(*) FROM backup.\"" + table + "\"");
                                var written = Scalar(connection, "SELECT COUNT(*) FROM main.\"" + table + "\"");
                                // The table was emptied in this transaction, so the row counts
                                // must match exactly; 120 rows in the backup and 118 after the
                                // insert abort the restore with both numbers in the message.
                                if (inBackup != written)
                                {
                                    throw new InvalidDataException(table + ": Sicherung " + inBackup +
                                                                   " Zeilen, uebernommen " + written + " Zeilen.");
                                }
                                result.Lines.Add(string.Format(Resources.Restore_RowsRestored, table, written));
                            }
                        }

                        transaction.Commit();
                    }
                }
                finally
                {
                    // Detaching runs after the transaction has been committed or rolled back; a
                    // failure is only logged so that it does not hide the original exception.
                    try
                    {
                        Execute(connection, "DETACH DATABASE backup");
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("TdbRestoreRunner: DETACH failed: " + ex.Message, "Warning");
                    }
                }
            }

            SQLiteConnection.ClearAllPools();
        }

        /// <summary>Entpackt Track-/Routen-Dateien UND findet die benötigten Anhänge im Archiv.</summary>
        private static int ExtractGpx(ZipArchive archive, DatabaseFileKind kind, string table)
        {
            // Returns the number of files extracted from the direct folder plus the number of
            // matching archive files.
            var folder = DatabaseFileHelper.GetFolder(kind);
            // The attachment names come from the live table after RestoreTables, so only archive
            // files still referenced by restored rows are taken from GpxArchive.
            var needed = ReadAttachmentNames(new[] { table });
            // All entries under the folder of the given kind are extracted without a name filter.
            var direct = ExtractPrefix(archive, kind == DatabaseFileKind.Track ? "Database/Tracks/" : "Database/Routes/", folder);
            // The filter compares only the entry's file name, without case, against the attachment
            // names.
            var archived = ExtractPrefix(archive, "Database/GpxArchive/", folder, name => needed.Contains(name));
            return direct + archived;
        }

        /// <summary>Alle Anhang-Dateinamen der wiederhergestellten GPX-Tabellen.</summary>
        private static HashSet<string> ReadAttachmentNames(IEnumerable<string> tables)
        {
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var connection = SqliteDatabaseHelper.CreateOpenConnection())
            {
                foreach (var table in tables)
                {
                    using (var command = connection.CreateCommand())
                    {
                        // Rows with a NULL or empty Attachment are excluded already in SQL.
                        command.CommandText = "SELECT \"Attachment\" FROM main.\"" + table +
                                              "\" WHERE \"Attachment\" IS NOT NULL AND \"Attachment\" <> ''";
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Only the file name part is kept, so an attachment stored as
                                // "sub\a.gpx" matches an archive entry named "a.gpx".
                                var name = Path.GetFileName(Convert.ToString(reader[0]));
                                if (!string.IsNullOrEmpty(name))
                                {
                                    names.Add(name);
                                }
                            }
                        }
                    }
                }
            }
            SQLiteConnection.ClearAllPools(); // Sperre loesen vor der Dateientpackung
            return names;
        }

        /// <summary>
        /// The order of the names sets the delete order in RestoreTables; any part without tables
        /// gets an empty array and is skipped there.
        /// </summary>
        private static string[] TablesOf(TdbComponent component)
        {
            switch (component)
            {
                case TdbComponent.Tracks: return new[] { "Tracks" };
                case TdbComponent.Routes: return new[] { "Routes" };
                case TdbComponent.POIs: return new[] { "POIs", "POICategories", "POITypes" };
                default: return new string[0];
            }
        }

        /// <summary>
        /// Spalten, die in beiden Fassungen vorkommen (die Sicherung darf aeltere Felder tragen;
        /// neuere Felder der laufenden Programmfassung bleiben leer).
        /// </summary>
        private static List<string> CommonColumns(SQLiteConnection connection, string table)
        {
            // Example: live has Id, Name, Color and the backup has Id, Name, Legacy; the result is
            // Id and Name, Legacy is logged, and Color gets the column's default value in the
            // inserted rows.
            var live = ReadColumns(connection, "main", table);
            var backup = ReadColumns(connection, "backup", table);
            var common = live.Where(c => backup.Contains(c)).ToList();

            foreach (var missing in backup.Where(c => !live.Contains(c)))
            {
                Trace.WriteLine("TdbRestoreRunner: " + table + "." + missing + " existiert in dieser " +
                                "Programmfassung nicht und wird nicht uebernommen.", "Warning");
            }

            return common;
        }

        private static HashSet<string> ReadColumns(SQLiteConnection connection, string schema, string table)
        {
            var columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var command = connection.CreateCommand())
            {
                // The schema is either main or the attached backup, so the same query reads the
                // columns of either database.
                command.CommandText = "PRAGMA " + schema + ".table_info(\"" + table + "\")";
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The set ignores case, so columns differing only in case count as the
                        // same column.
                        columns.Add(Convert.ToString(reader["name"]));
                    }
                }
            }
            return columns;
        }

        private static void Execute(SQLiteConnection connection, string sql)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        private static long Scalar(SQLiteConnection connection, string sql)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                // Used for COUNT(*) results, which Convert.ToInt64 turns into a long for
                // comparison.
                return Convert.ToInt64(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Spielt die Einstellungsdatei über die vorhandenen Einstellungen ein — ohne zu
        /// löschen und ohne die Verbindungseinstellungen.
        /// </summary>
        public static void ApplyUserSettings(string settingsFile, RestoreResult result)
        {
            var document = XDocument.Load(settingsFile);
            // Accepts either a file whose root is the settings section itself or a file containing
            // it deeper, such as a user.config with a userSettings element around it.
            var root = document.Root?.Name.LocalName == "DorsaTia.Properties.Settings"
                ? document.Root
                : document.Root?.Descendants("DorsaTia.Properties.Settings").FirstOrDefault();
            if (root == null)
            {
                throw new InvalidDataException("Die gesicherten Einstellungen enthalten keinen Abschnitt " +
                                               "DorsaTia.Properties.Settings.");
            }

            var settings = Settings.Default;
            var imported = 0;
            var skipped = 0;
            // Each setting element carries its name in the name attribute, the serializeAs form
            // and a value child.
            foreach (var element in root.Elements("setting"))
            {
                var name = (string)element.Attribute("name");
                // Entries without a name or in the excluded set are passed over without being
                // counted as skipped.
                if (string.IsNullOrEmpty(name) || SettingsNotRestored.Contains(name))
                {
                    continue;
                }

                // A name the current settings class does not know is counted as skipped, for
                // example one from an older program version.
                var property = settings.Properties[name];
                if (property == null)
                {
                    skipped++;
                    continue;
                }

                try
                {
                    // A conversion failure affects only this one setting; the loop continues with
                    // the next one.
                    settings[name] = ReadSettingValue(element, property.PropertyType);
                    imported++;
                }
                catch (Exception ex)
                {
                    skipped++;
                    Trace.WriteLine("TdbRestoreRunner: Einstellung " + name + " nicht uebernommen: " + ex.Message, "Warning");
                }
            }

            // Saved once after all values; with 10 settings of which 1 is excluded, 1 unknown and
            // 1 unconvertible, the line reports 7 imported and 2 skipped.
            settings.Save();
            result.Lines.Add(string.Format(Resources.Restore_SettingsApplied, imported, skipped));
        }

        private static object ReadSettingValue(XElement setting, Type propertyType)
        {
            var value = setting.Element("value");
            if (string.Equals((string)setting.Attribute("serializeAs"), "Xml", StringComparison.OrdinalIgnoreCase))
            {
                // For XML-serialized values the first child element of value is deserialized with
                // an XmlSerializer for the property type; an empty value gives null.
                var inner = value?.Elements().FirstOrDefault();
                if (inner == null)
                {
                    return null;
                }

                using (var reader = inner.CreateReader())
                {
                    return new XmlSerializer(propertyType).Deserialize(reader);
                }
            }

            // A missing value element is read as an empty string.
            var text = value?.Value ?? string.Empty;
            if (propertyType == typeof(string))
            {
                return text;
            }
            // The invariant culture is used, so "1.5" becomes 1.5 whatever the UI culture; any
            // exception the converter raises is caught in ApplyUserSettings.
            return TypeDescriptor.GetConverter(propertyType).ConvertFromInvariantString(text);
        }

        /// <summary>Entpackt einen Eintrag an einen Zielpfad (legt den Ordner an).</summary>
        private static bool ExtractEntry(ZipArchive archive, string entryName, string targetFile, bool required)
        {
            // Entry names are looked up exactly as given, for example "Settings/UserSettings.xml".
            var entry = archive.GetEntry(entryName);
            if (entry == null)
            {
                if (required)
                {
                    throw new InvalidDataException("Eintrag " + entryName + " fehlt in der Sicherung.");
                }
                return false;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(targetFile));
            // An existing target file is overwritten.
            entry.ExtractToFile(targetFile, true);
            return true;
        }

        /// <summary>Entpackt oder löscht eine Einzeldatei: Fehlt sie, wurde sie geleert.</summary>
        private static int ExtractOrDelete(ZipArchive archive, string entryName, string targetFile)
        {
            // Returns 1 or 0 so that callers can add the result straight into a file count.
            if (ExtractEntry(archive, entryName, targetFile, required: false))
            {
                return 1;
            }
            TdbBackupWriter.TryDelete(targetFile);
            return 0;
        }

        /// <summary>
        /// Entpackt alle Einträge unter einem Archiv-Präfix (in den Zielordner; überschreibt).
        /// Einträge, deren Ziel im Filter verboten ist, bleiben unberührt.
        /// </summary>
        private static int ExtractPrefix(ZipArchive archive, string prefix, string targetFolder,
                                         Func<string, bool> nameFilter = null, Func<string, bool> targetFilter = null)
        {
            var count = 0;
            foreach (var entry in archive.Entries)
            {
                // Entries outside the prefix (compared without case) and folder entries, whose
                // Name is empty, are skipped and not counted.
                if (!entry.FullName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(entry.Name))
                {
                    continue;
                }

                // The name filter sees only the file name of the entry, not its path.
                if (nameFilter != null && !nameFilter(entry.Name))
                {
                    continue;
                }

                // ToSafeTargetPath maps the entry below the target folder; a null result skips the
                // entry with a warning.
                var target = TdbEntries.ToSafeTargetPath(entry.FullName, prefix, targetFolder);
                if (target == null)
                {
                    Trace.WriteLine("TdbRestoreRunner: Eintrag " + entry.FullName + " uebersprungen (unzulaessiger Pfad).", "Warning");
                    continue;
                }
                // The target filter gets the full target path, which lets Restore keep Workspace
                // files out of the database folder.
                if (targetFilter != null && !targetFilter(target))
                {
                    Trace.WriteLine("TdbRestoreRunner: Eintrag " + entry.FullName + " uebersprungen (Ziel gehoert einem anderen Bereich).", "Warning");
                    continue;
                }

                Directory.CreateDirectory(Path.GetDirectoryName(target));
                entry.ExtractToFile(target, true);
                // Only extracted files are counted, not filtered or skipped entries.
                count++;
            }
            return count;
        }

        private static void DeleteFiles(string folder, string pattern)
        {
            // A missing folder means there is nothing to delete.
            if (!Directory.Exists(folder))
            {
                return;
            }

            // Only the top level of the folder is searched; subfolders are left untouched.
            foreach (var found in Directory.GetFiles(folder, pattern, SearchOption.TopDirectoryOnly))
            {
                TdbBackupWriter.TryDelete(found);
            }
        }

        private static void Report(Action<string> progress, string text)
        {
            // An exception in the progress callback is only logged, so a broken progress display
            // never aborts a restore.
            try
            {
                progress?.Invoke(text);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("TdbRestoreRunner.Report failed: " + ex.Message, "Warning");
            }
        }
    }

    /// <summary>
    /// Texte der Sicherung/Wiederherstellung (lokalisiert).
    /// </summary>
    public static class TdbTexts
    {
        /// <summary>
        /// Maps each part to its localized title; an unknown value falls back to the enum name.
        /// </summary>
        public static string ComponentTitle(TdbComponent component)
        {
            switch (component)
            {
                case TdbComponent.Tracks: return Resources.Text_Tracks;
                case TdbComponent.Routes: return Resources.Text_Routes;
                case TdbComponent.POIs: return Resources.Label_POIs;
                case TdbComponent.Settings: return Resources.Component_Settings;
                case TdbComponent.RoutingProfiles: return Resources.Label_RoutingProfiles;
                case TdbComponent.Workspace: return Resources.Component_Workspace;
                case TdbComponent.Garage: return Resources.Label_Garage;
                default: return component.ToString();
            }
        }

        /// <summary>Mengenangabe eines Inhalts der Sicherung.</summary>
        public static string ComponentDetail(TdbComponentInfo info)
        {
            // A part absent from the backup gets only the "not contained" text, with no counts.
            if (info == null)
            {
                return Resources.Detail_NotContained;
            }

            var parts = new List<string>();
            if (info.Component == TdbComponent.POIs)
            {
                // For POIs the text shows three numbers: points, types and categories.
                parts.Add(string.Format(Resources.Detail_PoiCounts, info.RowCount, info.TypeCount, info.CategoryCount));
            }
            else if (info.Component == TdbComponent.Settings)
            {
                parts.Add(string.Format(Resources.Detail_SettingsCount, info.RowCount));
            }
            else
            {
                parts.Add(string.Format(Resources.Detail_Entries, info.RowCount));
            }

            // Every contained part ends with its file count and size, joined to the first part
            // with " · ".
            parts.Add(string.Format(Resources.Detail_Files, info.FileCount, TdbFormat.Bytes(info.Bytes)));
            return string.Join(" · ", parts);
        }
    }
}
