/*
 * Audits the database and its files without changing either, and collects the results as findings
 * in an IntegrityReport. Check stops early with an error if the database is not initialized.
 * Otherwise it runs SQLite's quick_check and two dangling-id counts. It then reads the table of
 * each file kind to test every record's attachment and to collect the file names records point to,
 * and finally walks the database folders to flag files that no record names. CheckRecords fills a
 * per-kind set of referenced names that CheckOrphans only reads, so it must run first. DeleteFiles
 * removes only the paths handed to it, and only when they lie under a database folder.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Prueft den Datenbestand auf Inkonsistenzen.
    ///
    /// Die Pruefung ist bewusst <b>rein lesend</b>. Sie meldet, sie entfernt nichts.
    /// Verwaiste Dateien werden nur ueber <see cref="DeleteFiles"/> geloescht, wenn der
    /// Anwender das ausdruecklich will.
    /// </summary>
    public static class DatabaseIntegrityChecker
    {
        /// <summary>
        /// Result of one Check run: row counts, the findings in the order they were added, and
        /// views that filter them for display and deletion.
        /// </summary>
        public sealed class IntegrityReport
        {
            /// <summary>
            /// Set only after every step of Check has finished without an exception; a run that
            /// stopped early stays false even if it has no findings.
            /// </summary>
            public bool Completed { get; set; }
            /// <summary>
            /// Holds the missing-database message or the exception message when Check could not
            /// finish; otherwise it stays null.
            /// </summary>
            public string Error { get; set; }

            public int TrackCount { get; set; }
            public int RouteCount { get; set; }
            public int PoiCount { get; set; }
            /// <summary>
            /// Counts only records whose attachment resolved to an existing file; missing files and
            /// records without an attachment are not included.
            /// </summary>
            public int FilesChecked { get; set; }

            public List<Finding> Findings { get; } = new List<Finding>();

            /// <summary>
            /// Filtered on each access; findings with Hint severity, such as orphans and legacy
            /// leftovers, are left out.
            /// </summary>
            public IEnumerable<Finding> Problems => Findings.Where(f => f.Severity == FindingSeverity.Problem);

            /// <summary>
            /// Nur die verwaisten POI-Bilder.
            /// </summary>
            public List<Finding> OrphanPoiImages
            {
                get
                {
                    // Builds a new list on every get; only orphan findings with a path and the POI
                    // folder kind qualify.
                    return Findings.Where(f => f.Kind == FindingKind.OrphanFile
                                               && f.FileKind.GetValueOrDefault() == DatabaseFileKind.POI
                                               && !string.IsNullOrEmpty(f.Path))
                                   .ToList();
                }
            }

            /// <summary>
            /// Verwaiste Dateien im Datenbankordner, die keine POI-Bilder sind – also nichts
            /// in der Datenbank adressiert sie mehr.
            /// </summary>
            public List<Finding> OrphanGpxFiles
            {
                get
                {
                    // Same filter as OrphanPoiImages with the kind test inverted, so orphan files
                    // from every non-POI folder end up here.
                    return Findings.Where(f => f.Kind == FindingKind.OrphanFile
                                               && f.FileKind.GetValueOrDefault() != DatabaseFileKind.POI
                                               && !string.IsNullOrEmpty(f.Path))
                                   .ToList();
                }
            }

            public bool IsClean
            {
                // Requires Completed so that an aborted run, which may have no findings, is never
                // shown as clean.
                get { return Completed && Findings.Count == 0; }
            }

            /// <summary>
            /// Produces the counts line, then either the no-findings line or one block per finding
            /// kind, with at most 12 entries listed per block.
            /// </summary>
            public string BuildSummary()
            {
                var sb = new StringBuilder();
                sb.AppendLine(string.Format(Properties.Resources.Integrity_Counted,
                    TrackCount, RouteCount, PoiCount, FilesChecked));

                if (IsClean)
                {
                    sb.AppendLine(Properties.Resources.Integrity_NoFindings);
                    return sb.ToString();
                }

                // Problem sorts after Hint in the enum, so descending order puts real problems
                // first; each group's severity is read from its first finding.
                foreach (var group in Findings.GroupBy(f => f.Kind)
                                              .OrderByDescending(g => g.First().Severity))
                {
                    // Bytes are set only on legacy and orphan findings, so other groups show a
                    // plain count; e.g. orphans of 1000, 2000 and 0 bytes give "3, 2.9 KB".
                    long bytes = group.Sum(f => f.Bytes);
                    string detail = bytes > 0
                        ? string.Format("{0}, {1}", group.Count(), TdbFormat.Bytes(bytes))
                        : group.Count().ToString();

                    sb.AppendLine();
                    sb.AppendLine(string.Format(TitleOf(group.Key), detail));
                    foreach (var finding in group.Take(12))
                        sb.AppendLine("   " + finding.Text);
                    // With 15 findings in a group, 12 are listed and the and-more line reports the
                    // remaining 3.
                    if (group.Count() > 12)
                        sb.AppendLine("   " + string.Format(Properties.Resources.Integrity_AndMore, group.Count() - 12));
                }

                return sb.ToString();
            }

            /// <summary>
            /// BrokenReference has no case of its own and falls to the default branch, together
            /// with any kind added later.
            /// </summary>
            private static string TitleOf(FindingKind kind)
            {
                switch (kind)
                {
                    case FindingKind.DatabaseCorrupt:        return Properties.Resources.Integrity_TitleDatabaseCorrupt;
                    case FindingKind.RecordWithoutFile:      return Properties.Resources.Integrity_TitleRecordWithoutFile;
                    case FindingKind.RecordWithoutAttachment:return Properties.Resources.Integrity_TitleRecordWithoutAttachment;
                    case FindingKind.AttachmentNotNormalized:return Properties.Resources.Integrity_TitleNotNormalized;
                    case FindingKind.FileUnreadable:         return Properties.Resources.Integrity_TitleFileUnreadable;
                    case FindingKind.OrphanFile:             return Properties.Resources.Integrity_TitleOrphanFile;
                    case FindingKind.LegacyLeftover:         return Properties.Resources.Integrity_TitleLegacyLeftover;
                    default:                                 return Properties.Resources.Integrity_TitleBrokenReference;
                }
            }
        }

        /// <summary>
        /// The declaration order matters: BuildSummary sorts groups by this value, so Problem must
        /// stay after Hint.
        /// </summary>
        public enum FindingSeverity
        {
            /// <summary>Nur zur Kenntnis – kein Problem fuer Anzeige oder Funktion.</summary>
            Hint,
            /// <summary>Die Daten passen wirklich nicht zusammen.</summary>
            Problem
        }

        public enum FindingKind
        {
            DatabaseCorrupt,
            RecordWithoutFile,
            RecordWithoutAttachment,
            AttachmentNotNormalized,
            FileUnreadable,
            OrphanFile,
            LegacyLeftover,
            BrokenReference
        }

        public sealed class Finding
        {
            public FindingKind Kind { get; set; }
            public FindingSeverity Severity { get; set; }

            /// <summary>Welcher Ordner. <c>null</c>, wenn der Fund ausserhalb der Dateien liegt.</summary>
            public DatabaseFileKind? FileKind { get; set; }

            public string Text { get; set; }

            /// <summary>Voller Pfad bei Dateifunden, sonst <c>null</c>.</summary>
            public string Path { get; set; }

            /// <summary>
            /// Zero for findings that carry no file size, and when reading the file length failed.
            /// </summary>
            public long Bytes { get; set; }
        }

        /// <summary>
        /// Prueft die Datenbasis. <paramref name="progress"/> erhaelt laufende Meldungen;
        /// darf <c>null</c> sein. Laeuft synchron, daher nicht aus dem UI-Thread.
        /// </summary>
        public static IntegrityReport Check(Action<string> progress)
        {
            // Created before the try block so that the early return and the catch both hand back
            // the same object, with any findings gathered up to that point.
            IntegrityReport report = new IntegrityReport();
            try
            {
                // Without a database the report is returned with Error set, Completed false and no
                // findings.
                if (!SqliteDatabaseHelper.IsDatabaseInitialized)
                {
                    report.Error = Properties.Resources.Message_BackupNoDatabase;
                    return report;
                }

                Report(progress, Properties.Resources.Progress_Database);

                CheckDatabaseFile(report);

                // Case-insensitive sets, so an attachment named "a.GPX" matches a file named
                // "a.gpx" in CheckOrphans.
                var referenced = new Dictionary<DatabaseFileKind, HashSet<string>>();
                foreach (DatabaseFileKind kind in DatabaseFileHelper.AllKinds)
                    referenced[kind] = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                // Must precede CheckOrphans: the orphan test is only as complete as the referenced
                // sets that CheckRecords fills.
                CheckRecords(report, referenced, progress);
                CheckOrphans(report, referenced, progress);

                report.Completed = true;
                // The full summary goes to the trace log as well, including when there are no
                // findings.
                Trace.WriteLine(string.Format("DatabaseIntegrityChecker: {0} Befunde.\n{1}",
                    report.Findings.Count, report.BuildSummary()), "Info");
            }
            catch (Exception ex)
            {
                // Any exception from the three steps ends the check here; the findings already
                // added remain in the report.
                report.Completed = false;
                report.Error = ex.Message;
                Trace.WriteLine(string.Format("DatabaseIntegrityChecker.Check failed: {0}", ex), "Error");
            }
            return report;
        }

        /// <summary>quick_check plus die beiden Kind-Fremdschluessel.</summary>
        private static void CheckDatabaseFile(IntegrityReport report)
        {
            using (SQLiteConnection connection = SqliteDatabaseHelper.CreateOpenConnection(null))
            {
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    // quick_check returns a single "ok" row when it finds nothing, otherwise one
                    // row of text per problem; each non-ok row becomes its own finding.
                    command.CommandText = "PRAGMA quick_check";
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string line = Convert.ToString(reader[0]);
                            if (!string.Equals(line, "ok", StringComparison.OrdinalIgnoreCase))
                            {
                                report.Findings.Add(new Finding
                                {
                                    Kind = FindingKind.DatabaseCorrupt,
                                    Severity = FindingSeverity.Problem,
                                    Text = line
                                });
                            }
                        }
                    }
                }

                // Null and 0 mean "no type" or "no category"; only other ids with no matching row
                // are counted. E.g. 4 POIs pointing to a deleted category give one finding with
                // count 4 and "POICategoryId".
                var childQueries = new[]
                {
                    new { Sql = "SELECT COUNT(*) FROM POIs p WHERE p.POITypeId IS NOT NULL AND p.POITypeId <> 0" +
                                " AND NOT EXISTS (SELECT 1 FROM POITypes t WHERE t.Id = p.POITypeId)",
                          What = "POITypeId" },
                    new { Sql = "SELECT COUNT(*) FROM POIs p WHERE p.POICategoryId IS NOT NULL AND p.POICategoryId <> 0" +
                                " AND NOT EXISTS (SELECT 1 FROM POICategories c WHERE c.Id = p.POICategoryId)",
                          What = "POICategoryId" }
                };

                foreach (var query in childQueries)
                {
                    using (SQLiteCommand check = connection.CreateCommand())
                    {
                        check.CommandText = query.Sql;
                        int count = Convert.ToInt32(check.ExecuteScalar());
                        if (count > 0)
                        {
                            report.Findings.Add(new Finding
                            {
                                Kind = FindingKind.BrokenReference,
                                Severity = FindingSeverity.Problem,
                                Text = string.Format(Properties.Resources.Integrity_BrokenReference, count, query.What)
                            });
                        }
                    }
                }
            }
            // Clears the provider's connection pools after this connection is disposed, so no
            // pooled connection keeps the database file open.
            SQLiteConnection.ClearAllPools();
        }

        private static void CheckRecords(IntegrityReport report,
            Dictionary<DatabaseFileKind, HashSet<string>> referenced, Action<string> progress)
        {
            // A single connection serves the query for each file kind; each reader is disposed
            // before the next kind starts.
            using (SQLiteConnection connection = SqliteDatabaseHelper.CreateOpenConnection(null))
            {
                foreach (DatabaseFileKind kind in DatabaseFileHelper.AllKinds)
                {
                    Report(progress, DatabaseFilesMigrator.KindTitle(kind));
                    int count = 0;

                    using (SQLiteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = string.Format("SELECT \"Id\", \"Name\", \"GUID\", \"Attachment\" FROM \"{0}\"", TableOf(kind));
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                count++;
                                // Reports progress every 10 rows, e.g. at 10 and 20 for a table of
                                // 25 rows, so long tables don't flood the callback.
                                if (count % 10 == 0)
                                    Report(progress, string.Format("{0}: {1}", DatabaseFilesMigrator.KindTitle(kind), count));

                                // NULL columns become id 0, name "?", and a null GUID or
                                // attachment, which CheckOneRecord treats as absent.
                                long id = reader.IsDBNull(0) ? 0L : Convert.ToInt64(reader[0]);
                                string name = reader.IsDBNull(1) ? "?" : Convert.ToString(reader[1]);
                                string guid = reader.IsDBNull(2) ? null : Convert.ToString(reader[2]);
                                string attachment = reader.IsDBNull(3) ? null : Convert.ToString(reader[3]);

                                CheckOneRecord(report, referenced, kind, id, name, guid, attachment);
                            }
                        }
                    }

                    // The default branch means any kind other than Track or Route writes its count
                    // into PoiCount.
                    switch (kind)
                    {
                        case DatabaseFileKind.Track: report.TrackCount = count; break;
                        case DatabaseFileKind.Route: report.RouteCount = count; break;
                        default:                     report.PoiCount = count; break;
                    }
                }
            }
            SQLiteConnection.ClearAllPools();
        }

        private static void CheckOneRecord(IntegrityReport report,
            Dictionary<DatabaseFileKind, HashSet<string>> referenced,
            DatabaseFileKind kind, long id, string name, string guid, string attachment)
        {
            // Builds the prefix shown in every finding for this record: singular kind title, id
            // and name, e.g. "Track #42" followed by the quoted name.
            string label = string.Format("{0} #{1} \"{2}\"", DatabaseFilesMigrator.KindTitleSingular(kind), id, name);

            // The GUID is registered before the attachment test, so the image "G.jpg" of a POI
            // with GUID G counts as referenced even when the POI has no attachment.
            if (kind == DatabaseFileKind.POI && !string.IsNullOrEmpty(guid))
                referenced[kind].Add(guid + ".jpg");

            // Empty or whitespace attachments end the check for this record; only non-POI records
            // are reported for it.
            if (string.IsNullOrWhiteSpace(attachment))
            {
                // Ein POI ohne Bild ist der gewoehnliche Fall und kein Befund.
                if (kind != DatabaseFileKind.POI)
                {
                    report.Findings.Add(new Finding
                    {
                        Kind = FindingKind.RecordWithoutAttachment,
                        Severity = FindingSeverity.Problem,
                        FileKind = kind,
                        Text = label
                    });
                }
                return;
            }

            // The converted value is what CheckOrphans later compares with file names; a null
            // result is simply not registered.
            string value = DatabaseFileHelper.ToAttachmentValue(attachment);
            if (value != null)
                referenced[kind].Add(value);

            // A non-normalized attachment is reported but not skipped; the raw attachment is still
            // resolved and the file is checked below.
            if (DatabaseFileHelper.NeedsNormalization(attachment))
            {
                report.Findings.Add(new Finding
                {
                    Kind = FindingKind.AttachmentNotNormalized,
                    Severity = FindingSeverity.Problem,
                    FileKind = kind,
                    Text = label + ": " + attachment
                });
            }

            // A missing or unresolvable file ends the check for this record, so FilesChecked, the
            // legacy test and file inspection apply only to existing files.
            string path = DatabaseFileHelper.Resolve(kind, attachment);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                report.Findings.Add(new Finding
                {
                    Kind = FindingKind.RecordWithoutFile,
                    Severity = FindingSeverity.Problem,
                    FileKind = kind,
                    Text = label + ": " + value
                });
                return;
            }

            report.FilesChecked++;

            // A file found in the legacy folder is only a hint; the same record can still get a
            // FileUnreadable finding below.
            if (DatabaseFileHelper.IsUnder(DatabaseFileHelper.GetLegacyFolder(kind), path))
            {
                report.Findings.Add(new Finding
                {
                    Kind = FindingKind.LegacyLeftover,
                    Severity = FindingSeverity.Hint,
                    FileKind = kind,
                    Text = label + ": " + DatabaseFileHelper.ToDisplayPath(path),
                    Path = path,
                    Bytes = Length(path)
                });
            }

            // InspectFile returns null for a readable file, otherwise the reason text that is
            // stored in the finding.
            string failure = InspectFile(kind, path);
            if (failure != null)
            {
                report.Findings.Add(new Finding
                {
                    Kind = FindingKind.FileUnreadable,
                    Severity = FindingSeverity.Problem,
                    FileKind = kind,
                    Text = label + ": " + failure,
                    Path = path
                });
            }
        }

        /// <summary>
        /// <c>null</c> = die Datei liess sich lesen; sonst der Grund, warum nicht
        /// (leer, kein XML, nicht GPX).
        /// </summary>
        private static string InspectFile(DatabaseFileKind kind, string path)
        {
            try
            {
                // A zero-length file fails for every kind, POI images included; images are not
                // inspected beyond this length test.
                var info = new FileInfo(path);
                if (info.Length == 0)
                    return Properties.Resources.Integrity_FileEmpty;

                // POI-Bilder sind keine XML-Dateien.
                if (kind == DatabaseFileKind.POI)
                    return null;

                // DTDs are prohibited and no resolver is set, so a file with a DOCTYPE raises
                // XmlException and is reported as broken XML.
                var settings = new XmlReaderSettings
                {
                    DtdProcessing = DtdProcessing.Prohibit,
                    XmlResolver = null,
                    IgnoreComments = true,
                    IgnoreWhitespace = true
                };

                // FileShare.ReadWrite lets the file be opened even while another handle has it
                // open for writing.
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (XmlReader reader = XmlReader.Create(stream, settings))
                {
                    bool sawRoot = false;
                    // Reading continues to the end after the root matches, so malformed XML
                    // further down still raises XmlException.
                    while (reader.Read())
                    {
                        // Only the first element is tested: its local name must be gpx, in any
                        // namespace and any case; e.g. a root named kml returns NotGpx with "kml".
                        if (reader.NodeType == XmlNodeType.Element && !sawRoot)
                        {
                            sawRoot = string.Equals(reader.LocalName, "gpx", StringComparison.OrdinalIgnoreCase);
                            if (!sawRoot)
                                return string.Format(Properties.Resources.Integrity_NotGpx, reader.LocalName);
                        }
                    }
                    // Reached when the file holds no element at all, e.g. only a declaration or
                    // comments.
                    if (!sawRoot)
                        return Properties.Resources.Integrity_NoGpxRoot;
                }
                return null;
            }
            catch (XmlException ex)
            {
                return string.Format(Properties.Resources.Integrity_XmlBroken, ex.Message);
            }
            catch (Exception ex)
            {
                // Any other read failure, such as a locked or inaccessible file, returns the raw
                // exception message as the reason.
                return ex.Message;
            }
        }

        private static void CheckOrphans(IntegrityReport report,
            Dictionary<DatabaseFileKind, HashSet<string>> referenced, Action<string> progress)
        {
            Report(progress, Properties.Resources.Progress_Orphans);

            // Tracks paths across all kinds, so a file that appears in more than one enumeration
            // is reported at most once.
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (DatabaseFileKind kind in DatabaseFileHelper.AllKinds)
            {
                foreach (string path in DatabaseFileHelper.EnumerateFiles(kind, true))
                {
                    if (!seen.Add(path))
                        continue;

                    string name = Path.GetFileName(path);
                    // Files in the POI folder that are not POI images are ignored rather than
                    // reported as orphans.
                    if (kind == DatabaseFileKind.POI && !DatabaseFileHelper.IsPoiImage(name))
                        continue;

                    // Matching is by file name only, not by folder, against the names collected
                    // for this kind.
                    if (referenced[kind].Contains(name))
                        continue;

                    // A track or route file counts as used when any other kind references the same
                    // name; POI images must be referenced by a POI.
                    if (kind != DatabaseFileKind.POI && ExistsAnywhereElse(referenced, kind, name))
                        continue;

                    report.Findings.Add(new Finding
                    {
                        Kind = FindingKind.OrphanFile,
                        Severity = FindingSeverity.Hint,
                        FileKind = kind,
                        Text = DatabaseFileHelper.ToDisplayPath(path),
                        Path = path,
                        Bytes = Length(path)
                    });
                }
            }
        }

        /// <summary>
        /// Scans every kind's referenced set except the given kind; true on the first set that
        /// contains the name.
        /// </summary>
        private static bool ExistsAnywhereElse(Dictionary<DatabaseFileKind, HashSet<string>> referenced,
            DatabaseFileKind kind, string name)
        {
            foreach (var item in referenced)
            {
                if (item.Key == kind)
                    continue;
                if (item.Value.Contains(name))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Loescht die uebergebenen Dateien und meldet, wie viele weg sind. Nimmt nur Pfade,
        /// die tatsaechlich unter einem der Datenbankordner liegen; alle anderen landen in
        /// <paramref name="failures"/>.
        /// </summary>
        public static int DeleteFiles(IEnumerable<Finding> findings, out List<string> failures)
        {
            failures = new List<string>();
            int deleted = 0;

            // A null sequence deletes nothing; null findings and findings without a path are
            // skipped.
            foreach (Finding finding in findings ?? Enumerable.Empty<Finding>())
            {
                string path = finding?.Path;
                if (string.IsNullOrEmpty(path))
                    continue;

                // Paths outside the database folders are never deleted; they are listed in
                // failures instead.
                if (!DatabaseFileHelper.IsDatabaseFile(path))
                {
                    failures.Add(path);
                    Trace.WriteLine("DatabaseIntegrityChecker.DeleteFiles: " + path + " liegt ausserhalb der Datenbankordner - uebersprungen.", "Warning");
                    continue;
                }

                try
                {
                    // A file that has already gone is neither counted nor listed as a failure.
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                        deleted++;
                        Trace.WriteLine("DatabaseIntegrityChecker: verwaiste Datei geloescht: " + path, "Info");
                    }
                }
                catch (Exception ex)
                {
                    // A failed delete is recorded and the loop goes on with the next path.
                    failures.Add(path);
                    Trace.WriteLine("DatabaseIntegrityChecker.DeleteFiles(" + path + ") failed: " + ex.Message, "Warning");
                }
            }
            // Counts only files actually deleted in this call.
            return deleted;
        }

        /// <summary>
        /// Any kind other than Track or Route maps to the POIs table.
        /// </summary>
        private static string TableOf(DatabaseFileKind kind)
        {
            switch (kind)
            {
                case DatabaseFileKind.Track: return "Tracks";
                case DatabaseFileKind.Route: return "Routes";
                default:                     return "POIs";
            }
        }

        private static long Length(string path)
        {
            try
            {
                FileInfo info = new FileInfo(path);
                // Returns 0 for a file that no longer exists or whose size cannot be read, so size
                // sums in BuildSummary never fail.
                return info.Exists ? info.Length : 0L;
            }
            catch
            {
                return 0L;
            }
        }

        /// <summary>
        /// Exceptions thrown by the callback are only logged, so a failing progress display cannot
        /// abort the check.
        /// </summary>
        private static void Report(Action<string> progress, string text)
        {
            try
            {
                if (progress != null)
                    progress(text);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("DatabaseIntegrityChecker.Report failed: " + ex.Message, "Warning");
            }
        }
    }
}
