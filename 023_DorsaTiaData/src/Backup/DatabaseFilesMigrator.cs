using Microsoft.Data.Sqlite;
using DorsaTia.Data;
using System.Text;

namespace DorsaTia.Data.Backup;

/// <summary>
/// Verschiebt oder kopiert die Anhänge in die neue, einheitliche Ablage
/// (<see cref="DatabaseFileHelper.RootFolderPath"/>) und schreibt die Tabelle auf die relative Form um.
/// </summary>
/// <remarks>
/// Alle Entscheidungen fallen in <see cref="BuildPlan"/>, bevor die erste Datei angefasst wird.
/// <see cref="Migrate"/> führt nur noch aus. Dadurch bleiben Vorschau und Lauf identisch.
/// </remarks>
public static class DatabaseFilesMigrator
{
    /// <summary>Prüfung, ob der Umzug überhaupt noch etwas zu tun hat.</summary>
    public sealed class MigrationCheck
    {
        public bool Needed { get; set; }
        public bool LooksLikeFailedMigration { get; set; }
        public bool IsEmptyOrDone { get; set; }
        public int Records { get; set; }
        public long Bytes { get; set; }
        public string Reason { get; set; } = "";
    }

    public sealed class PlannedFile
    {
        public DatabaseFileKind Kind { get; set; }
        public long Id { get; set; }
        public string Guid { get; set; }
        public string OldAttachment { get; set; }
        public string NewAttachment { get; set; }
        public string SourcePath { get; set; }
        public string TargetPath { get; set; }
        public long Length { get; set; }
        public PlannedAction Action { get; set; }
    }

    public enum PlannedAction
    {
        /// <summary>Die Datei liegt bereits am Ziel.</summary>
        AlreadyInPlace,
        /// <summary>Die Datei liegt in der alten Ablage.</summary>
        MoveFromLegacy,
        /// <summary>Die Datei gehört nicht zur Datenbank — sie wird aus der gewählten Quelle übernommen. Das Original bleibt, wo es ist.</summary>
        CopyFromForeign,
        /// <summary>Keine Datei zum Datensatz gefunden. Der Datensatz bleibt, der Verweis wird nicht angefasst.</summary>
        FileMissing
    }

    /// <summary>Prüft, ob der Umzug noch nötig ist. Veraendert nichts.</summary>
    public static MigrationCheck Check(TdDatabase db)
    {
        MigrationCheck check = new();
        try
        {
            if (!db.IsInitialized)
            {
                check.IsEmptyOrDone = true;
                check.Reason = DataTexte.TrOr("Suite_DbNotInitialized", "Keine initialisierte Datenbank.");
                return check;
            }

            List<PlannedFile> plan = BuildPlan(db);
            List<PlannedFile> toDo = plan.Where(WouldChangeSomething).ToList();
            check.Records = toDo.Count;
            // AlreadyInPlace entries only need their reference rewritten, so only moves and copies
            // count toward the bytes shown.
            check.Bytes = toDo.Where(p => p.Action is PlannedAction.MoveFromLegacy or PlannedAction.CopyFromForeign).Sum(p => p.Length);

            int legacyLeftovers = CountLegacyLeftovers(plan);
            // A missing root folder is treated as a sign of an aborted run. It is set
            // independently of Needed.
            check.LooksLikeFailedMigration = !DatabaseFileHelper.RootFolderExists;
            check.Needed = toDo.Count > 0 || legacyLeftovers > 0;
            check.IsEmptyOrDone = !check.Needed;
            check.Reason = check.Needed
                ? $"{toDo.Count} Datensaetze, {legacyLeftovers} Restdateien im alten Archiv."
                : "Alle Datenbankdateien liegen bereits in DatabaseFiles.";
        }
        catch (Exception ex)
        {
            TdbDiag.Write("DatabaseFilesMigrator.Check failed: " + ex);
            check.Needed = false;
            check.IsEmptyOrDone = true;
            check.Reason = ex.Message;
        }
        return check;
    }

    /// <summary>Der alte Kind-Ordner enthält Dateien mit einem bekannten Dateinamen — aus einem
    /// früheren, abgebrochenen Lauf oder weil das Löschen am Dateizugriff scheiterte.
    /// Nur Dateien zählen, die wirklich zu einem Datensatz gehören.</summary>
    private static int CountLegacyLeftovers(List<PlannedFile> plan)
    {
        int count = 0;
        foreach (DatabaseFileKind kind in DatabaseFileHelper.AllKinds)
        {
            string legacyFolder = DatabaseFileHelper.GetLegacyFolder(kind);
            if (!Directory.Exists(legacyFolder))
                continue;

            // Only legacy files that some planned record will reference are counted. Unrelated
            // files in the legacy folder never make a migration look necessary.
            HashSet<string> referenced = new(
                plan.Where(p => p.Kind == kind && p.NewAttachment != null).Select(p => p.NewAttachment),
                StringComparer.OrdinalIgnoreCase);
            try
            {
                count += Directory.EnumerateFiles(legacyFolder, "*", SearchOption.TopDirectoryOnly)
                    .Count(f => referenced.Contains(Path.GetFileName(f)));
            }
            catch (Exception ex)
            {
                TdbDiag.Write("DatabaseFilesMigrator.CountLegacyLeftovers(" + legacyFolder + ") failed: " + ex.Message);
            }
        }
        return count;
    }

    /// <summary>Ob der Umzug für diesen Eintrag eine Datei bewegt oder den Verweis ändert.</summary>
    private static bool WouldChangeSomething(PlannedFile entry)
    {
        return entry.Action switch
        {
            // Bereits am Ziel: nur dann etwas zu tun, wenn der Verweis noch umgeschrieben werden muss.
            PlannedAction.AlreadyInPlace => !string.Equals(entry.OldAttachment, entry.NewAttachment, StringComparison.Ordinal),
            PlannedAction.MoveFromLegacy => true,
            PlannedAction.CopyFromForeign => true,
            _ => false
        };
    }

    /// <summary>Legt jeden Datensatz auf eine Datei ab. Es wird noch nichts kopiert oder verändert.</summary>
    public static List<PlannedFile> BuildPlan(TdDatabase db)
    {
        List<PlannedFile> plan = new();

        using SqliteConnection conn = db.OpenConnection();

        foreach (DatabaseFileKind kind in DatabaseFileHelper.AllKinds)
        {
            Dictionary<string, string> legacyByName = BuildFileIndex(DatabaseFileHelper.GetLegacyFolder(kind));
            Dictionary<string, string> targetByName = BuildFileIndex(DatabaseFileHelper.GetFolder(kind));
            Dictionary<string, string> cacheByName = kind == DatabaseFileKind.POI
                ? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) // POI: kein Abgleich mit dem Cache.
                : BuildFileIndex(TdPaths.CacheFolder);

            using SqliteCommand cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT \"Id\", \"GUID\", \"Attachment\" FROM \"" + DatabaseFileHelper.TableOf(kind) + "\"";
            using SqliteDataReader reader = cmd.ExecuteReader();

            while (reader.Read())
            {
                PlannedFile entry = new()
                {
                    Kind = kind,
                    Id = reader.IsDBNull(0) ? 0 : Convert.ToInt64(reader[0]),
                    Guid = reader.IsDBNull(1) ? null : Convert.ToString(reader[1]),
                    OldAttachment = reader.IsDBNull(2) ? null : Convert.ToString(reader[2])
                };

                PlanOne(entry, legacyByName, targetByName, cacheByName);

                // Datensätze mit einem Verweis oder mit fehlender Datei kommen in den Plan.
                if (entry.NewAttachment != null || entry.Action == PlannedAction.FileMissing)
                    plan.Add(entry);
            }
        }

        ResolveNameCollisions(plan);
        return plan;
    }

    /// <summary>
    /// Zwei Datensaetze im selben Ordner duerfen keinen gemeinsamen Dateinamen teilen. Sonst
    /// wuerde die zweite Datei die erste ueberschreiben. Der Gewinner behaelt den Namen, der andere
    /// bekommt mit seiner Id einen eindeutigen. Wer gewinnt, entscheidet die Id.
    /// </summary>
    private static void ResolveNameCollisions(List<PlannedFile> plan)
    {
        // Names are grouped lower-cased because every file index uses OrdinalIgnoreCase. "A.jpg"
        // and "a.jpg" would land on the same target on a case-insensitive file system.
        foreach (var group in plan.Where(p => p.NewAttachment != null)
            .GroupBy(p => new { p.Kind, Name = p.NewAttachment.ToLowerInvariant() })
            .Where(g => g.Count() > 1))
        {
            // Datensaetze mit derselben Quelldatei teilen sich das Ziel; jede weitere Quelle
            // bekommt die Id an den Namen angehaengt.
            Dictionary<string, PlannedFile> inGroup = new(StringComparer.OrdinalIgnoreCase);
            // Ordered by Id, so the lowest Id always keeps the plain name and the renaming stays
            // the same between the preview in Check and the run in Migrate. Records whose
            // SourcePath matches a source already in the group reuse that entry's name and target,
            // so one file referenced twice is copied once.
            foreach (PlannedFile p in group.OrderBy(p => p.Id))
            {
                // A null SourcePath (a POI with no file found) is keyed as the empty string, so
                // all such entries in a group count as one shared source.
                string source = p.SourcePath ?? string.Empty;
                if (!inGroup.TryGetValue(source, out PlannedFile winner))
                {
                    // Only the first source in a collision group keeps the name. Every later
                    // distinct source gets "-Id" before the extension, e.g. "photo.jpg" for record
                    // 42 becomes "photo-42.jpg".
                    if (inGroup.Count == 0)
                    {
                        inGroup[source] = p;
                    }
                    else
                    {
                        string stem = Path.GetFileNameWithoutExtension(p.NewAttachment);
                        string ext = Path.GetExtension(p.NewAttachment);
                        p.NewAttachment = $"{stem}-{p.Id}{ext}";
                        p.TargetPath = Path.Combine(DatabaseFileHelper.GetFolder(p.Kind), p.NewAttachment);
                        inGroup[source] = p;
                        TdbDiag.Write($"DatabaseFilesMigrator: Namenskollision — {p.Kind} #{p.Id} wird als {p.NewAttachment} abgelegt.");
                    }
                }
                else
                {
                    p.NewAttachment = winner.NewAttachment;
                    p.TargetPath = winner.TargetPath;
                }
            }
        }
    }

    /// <summary>
    /// Aufloesung: zuerst die neue Ablage, dann die alte Ablage, dann der bisherige Verweis als Pfad,
    /// dann der Cache, zuletzt eine Datei in der alten Ablage, deren Name die GUID enthaelt.
    /// </summary>
    private static void PlanOne(PlannedFile entry, Dictionary<string, string> legacyByName, Dictionary<string, string> targetByName, Dictionary<string, string> cacheByName)
    {
        string attachment = DatabaseFileHelper.ToAttachmentValue(entry.OldAttachment);
        // A POI with an empty reference is recovered only if "<GUID>.jpg" exists in the new or the
        // legacy folder. Any other extension is not tried.
        if (attachment == null && entry.Kind == DatabaseFileKind.POI && !string.IsNullOrEmpty(entry.Guid))
        {
            // POI ohne Dateinamen, aber die Datei ist programmgemaess nach ihrer GUID benannt.
            string guidJpg = entry.Guid + ".jpg";
            if (targetByName.ContainsKey(guidJpg) || legacyByName.ContainsKey(guidJpg))
                attachment = guidJpg;
        }

        if (attachment == null)
        {
            // POI records may legitimately have no file. They leave the plan with a null
            // NewAttachment and no action, while other kinds are reported as FileMissing.
            if (entry.Kind != DatabaseFileKind.POI)
            {
                entry.Action = PlannedAction.FileMissing;
                entry.NewAttachment = null;
            }
            return;
        }

        entry.NewAttachment = attachment;
        entry.TargetPath = Path.Combine(DatabaseFileHelper.GetFolder(entry.Kind), attachment);

        // Lookup order matters: a file already in the new folder wins over a copy with the same
        // name in the legacy folder, so a rerun never moves the same file twice.
        if (targetByName.TryGetValue(attachment, out string resolved))
        {
            entry.Action = PlannedAction.AlreadyInPlace;
            entry.SourcePath = resolved;
            entry.Length = SafeLength(resolved);
            return;
        }
        if (legacyByName.TryGetValue(attachment, out resolved))
        {
            entry.Action = PlannedAction.MoveFromLegacy;
            entry.SourcePath = resolved;
            entry.Length = SafeLength(resolved);
            return;
        }

        // Der bisherige Verweis zeigt auf eine vorhandene Datei: Gehoert sie zur Datenbank, wird sie
        // umgezogen, sonst kopiert — das Original bleibt dann liegen.
        if (!string.IsNullOrEmpty(entry.OldAttachment) && SafeExists(entry.OldAttachment))
        {
            entry.SourcePath = entry.OldAttachment;
            entry.Length = SafeLength(entry.OldAttachment);
            entry.Action = DatabaseFileHelper.IsDatabaseFile(entry.OldAttachment)
                ? PlannedAction.MoveFromLegacy
                : PlannedAction.CopyFromForeign;
            return;
        }
        if (cacheByName.TryGetValue(attachment, out resolved))
        {
            // Datei aus dem Cache uebernehmen; das Original bleibt.
            entry.Action = PlannedAction.CopyFromForeign;
            entry.SourcePath = resolved;
            entry.Length = SafeLength(resolved);
            return;
        }

        // Letzter Versuch: Liegt in der alten Ablage eine Datei, deren Name die GUID enthaelt,
        // wird sie mit ihrem Dateinamen uebernommen.
        if (!string.IsNullOrEmpty(entry.Guid))
        {
            // The first key containing the GUID wins. Dictionary order is not defined, so with
            // several matching files the chosen one is arbitrary. The file's own name replaces the
            // reference.
            var hit = legacyByName.FirstOrDefault(kv => kv.Key.Contains(entry.Guid, StringComparison.OrdinalIgnoreCase));
            if (hit.Value != null)
            {
                entry.Action = PlannedAction.MoveFromLegacy;
                entry.SourcePath = hit.Value;
                entry.NewAttachment = Path.GetFileName(hit.Value);
                entry.TargetPath = Path.Combine(DatabaseFileHelper.GetFolder(entry.Kind), entry.NewAttachment);
                entry.Length = SafeLength(hit.Value);
                return;
            }
        }

        entry.Action = PlannedAction.FileMissing;
    }

    /// <summary>
    /// Lookups are case-insensitive, and only the top level of the folder is indexed. A folder that
    /// is missing or unreadable yields an empty index rather than an error.
    /// </summary>
    private static Dictionary<string, string> BuildFileIndex(string folder)
    {
        Dictionary<string, string> index = new(StringComparer.OrdinalIgnoreCase);
        try
        {
            if (Directory.Exists(folder))
                foreach (string file in Directory.EnumerateFiles(folder, "*", SearchOption.TopDirectoryOnly))
                    index[Path.GetFileName(file)] = file;
        }
        catch (Exception ex)
        {
            TdbDiag.Write("DatabaseFilesMigrator.BuildFileIndex(" + folder + ") failed: " + ex.Message);
        }
        return index;
    }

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
    /// A file that is missing or unreadable gives length 0. This can make a size comparison pass
    /// for an empty file, and it leaves 0 bytes in the space estimate.
    /// </summary>
    private static long SafeLength(string path)
    {
        try
        {
            FileInfo fi = new(path);
            return fi.Exists ? fi.Length : 0;
        }
        catch
        {
            return 0;
        }
    }

    /// <summary>Führt den geprüften Plan aus und schreibt die Verweise um.</summary>
    public static MigrationReport Migrate(TdDatabase db, Action<ProgressStep> progress = null)
    {
        MigrationReport report = new();
        try
        {
            DatabaseFileHelper.EnsureFoldersCreated();

            List<PlannedFile> plan = BuildPlan(db);
            StringBuilder log = new();
            log.AppendLine($"Dateiumzug nach {DatabaseFileHelper.RootFolderPath}");
            log.AppendLine($"Datensaetze im Plan: {plan.Count}");
            log.AppendLine();

            // ---- Dateien bewegen --------------------------------------------------
            List<PlannedFile> toMove = plan.Where(p => p.Action is PlannedAction.MoveFromLegacy or PlannedAction.CopyFromForeign).ToList();
            // Runs before any copy, so a shortage aborts the whole migration with no file touched.
            // AlreadyInPlace files add nothing to the total.
            EnsureEnoughDiskSpace(toMove.Sum(p => p.Length));

            int index = 0;
            foreach (PlannedFile entry in toMove)
            {
                index++;
                // Progress is reported for the first file and then every tenth one, which keeps UI
                // calls down on large plans.
                if (index % 10 == 0 || index == 1)
                    progress?.Invoke(new ProgressStep(MigrationPhase.Copy, index, toMove.Count, Path.GetFileName(entry.SourcePath)));

                try
                {
                    // A target that already exists is never overwritten. It is accepted only when
                    // its length equals the planned source length, so a rerun after an interrupted
                    // copy picks up where it stopped.
                    if (File.Exists(entry.TargetPath))
                    {
                        // Ein früherer, unterbrochener Lauf kann die Datei schon am Ziel
                        // abgelegt haben. Dann reicht der Quellenabgleich — aber nur, wenn
                        // die Größe stimmt. Weicht sie ab, ließe sich nicht entscheiden, welche
                        // der beiden Dateien die richtige ist; das Ziel geht nicht verloren.
                        if (SafeLength(entry.TargetPath) != entry.Length)
                        {
                            log.AppendLine($"KONFLIKT {entry.Kind} {entry.NewAttachment}: Ziel existiert mit abweichender Groesse — Quelle bleibt liegen, Verweis unveraendert.");
                            // Setting FileMissing here keeps the reference unchanged in
                            // UpdateAttachments and excludes the entry from cleanup, so the legacy
                            // source is not deleted.
                            entry.Action = PlannedAction.FileMissing;
                            continue;
                        }
                    }
                    else
                    {
                        File.Copy(entry.SourcePath, entry.TargetPath, overwrite: false);
                    }

                    // Quelle erst löschen, wenn die Kopie vollständig vorliegt.
                    if (SafeLength(entry.TargetPath) != entry.Length)
                        throw new IOException(DataTexte.TrOr("Suite_CopyIncomplete", "Kopie unvollstaendig: {0}", entry.TargetPath));

                    report.BytesCopied += entry.Length;
                    if (entry.Action == PlannedAction.CopyFromForeign)
                    {
                        report.ForeignCopied++;
                        log.AppendLine($"KOPIERT   {entry.Kind} {entry.SourcePath} -> {entry.TargetPath} (Original bleibt)");
                    }
                    else
                    {
                        report.Copied++;
                        // Quelle bleibt vorerst liegen. Bevor der Verweis umgestellt wird, ist
                        // nichts mehr darauf angewiesen. Danach räumt der Aufräumlauf die alte Ablage.
                        log.AppendLine($"UMGEZOGEN {entry.Kind} {entry.SourcePath} -> {entry.TargetPath}");
                    }
                }
                catch (Exception ex)
                {
                    // Every later phase filters on FileMissing, so this one assignment prevents
                    // both the database update and the deletion of the legacy file for this
                    // record.
                    entry.Action = PlannedAction.FileMissing; // Verweis bleibt unverändert.
                    log.AppendLine($"FEHLER    {entry.Kind} {entry.SourcePath}: {ex.Message}");
                    TdbDiag.Write("DatabaseFilesMigrator: " + entry.SourcePath + " konnte nicht kopiert werden: " + ex.Message);
                }
            }

            // These counts are taken after the copy loop, so entries downgraded to FileMissing
            // during copying show up as missing.
            report.AlreadyInPlace = plan.Count(p => p.Action == PlannedAction.AlreadyInPlace);
            report.Missing = plan.Count(p => p.Action == PlannedAction.FileMissing);
            foreach (DatabaseFileKind kind in DatabaseFileHelper.AllKinds)
                report.PerKind[kind] = plan.Count(p => p.Kind == kind && p.Action != PlannedAction.FileMissing);

            // ---- Datenbank umschreiben --------------------------------------------
            progress?.Invoke(new ProgressStep(MigrationPhase.Database, 0, 0, null));
            report.NormalizedRows = UpdateAttachments(db, plan);

            // ---- Alte Ablage räumen -----------------------------------------------
            progress?.Invoke(new ProgressStep(MigrationPhase.Cleanup, 0, 0, null));
            // Cleanup runs only after UpdateAttachments has committed. A legacy file is deleted
            // only when its record now points at the new folder and the target file actually
            // exists.
            foreach (PlannedFile entry in plan.Where(p => p.NewAttachment != null && p.Action != PlannedAction.FileMissing))
            {
                string legacyPath = Path.Combine(DatabaseFileHelper.GetLegacyFolder(entry.Kind), entry.NewAttachment);
                try
                {
                    // The path comparison keeps a file from being deleted when the legacy and new
                    // folders resolve to the same place. IsDatabaseFile keeps files that were only
                    // copied from outside.
                    if (!string.Equals(legacyPath, entry.TargetPath, StringComparison.OrdinalIgnoreCase) && File.Exists(entry.TargetPath) && File.Exists(legacyPath) && DatabaseFileHelper.IsDatabaseFile(legacyPath))
                    {
                        File.Delete(legacyPath);
                        report.LegacyDeleted++;
                    }
                }
                catch (Exception ex)
                {
                    report.LegacyLeftBehind++;
                    log.AppendLine($"NICHT GELOESCHT {legacyPath}: {ex.Message}");
                    TdbDiag.Write("DatabaseFilesMigrator: " + legacyPath + " konnte nicht entfernt werden: " + ex.Message);
                }
            }

            // ---- Prüfen -----------------------------------------------------
            progress?.Invoke(new ProgressStep(MigrationPhase.Verify, 0, 0, null));
            report.Unresolved.AddRange(Verify(db));

            // Success means the run finished. Unresolved records and files left behind are
            // reported separately and do not clear this flag.
            report.Success = true;
            log.AppendLine();
            log.AppendLine($"Dateien gesamt: {report.TotalFiles} ({TdbFormat.Bytes(report.BytesCopied)}), Verweise angepasst: {report.NormalizedRows}");
            if (report.Unresolved.Count > 0)
            {
                log.AppendLine("Nicht aufloesbar:");
                foreach (UnresolvedRecord r in report.Unresolved)
                    log.AppendLine($"  {r.Kind} #{r.Id} \"{r.Name}\": {r.Reason} {r.Attachment}");
            }
            report.ProtocolPath = WriteProtocol(log.ToString());
            TdbDiag.Write($"DatabaseFilesMigrator: Umzug abgeschlossen — {report.TotalFiles} Dateien, {report.NormalizedRows} Verweise angepasst.");
        }
        catch (Exception ex)
        {
            report.Success = false;
            report.Error = ex.Message;
            TdbDiag.Write("DatabaseFilesMigrator.Migrate failed: " + ex);
        }

        return report;
    }

    /// <summary>Schreibt je Datensatz den neuen, relativen Verweis.</summary>
    private static int UpdateAttachments(TdDatabase db, List<PlannedFile> plan)
    {
        int updated = 0;
        using SqliteConnection conn = db.OpenConnection();
        using SqliteTransaction tx = conn.BeginTransaction();

        foreach (DatabaseFileKind kind in DatabaseFileHelper.AllKinds)
        {
            // FileMissing rows and rows whose reference is already byte-identical are skipped. All
            // kinds are written in one transaction, so a failure leaves every reference unchanged.
            List<PlannedFile> rows = plan.Where(p => p.Kind == kind && p.Action != PlannedAction.FileMissing && !string.Equals(p.OldAttachment, p.NewAttachment, StringComparison.Ordinal)).ToList();
            if (rows.Count == 0)
                continue;

            using SqliteCommand cmd = conn.CreateCommand();
            cmd.Transaction = tx;
            cmd.CommandText = "UPDATE \"" + DatabaseFileHelper.TableOf(kind) + "\" SET \"Attachment\" = @attachment WHERE \"Id\" = @id";
            SqliteParameter paramAttachment = cmd.Parameters.Add("@attachment", SqliteType.Text);
            SqliteParameter paramId = cmd.Parameters.Add("@id", SqliteType.Integer);

            foreach (PlannedFile entry in rows)
            {
                // NewAttachment is never null for rows reaching here, because FileMissing entries
                // were filtered out. DBNull only guards the parameter type.
                paramAttachment.Value = (object)entry.NewAttachment ?? DBNull.Value;
                paramId.Value = entry.Id;
                updated += cmd.ExecuteNonQuery();
            }
        }

        tx.Commit();
        // Verbindungen nicht im Pool halten.
        SqliteConnection.ClearAllPools();
        return updated;
    }

    /// <summary>Prüft am Ergebnis auf Verweise, die nicht aufgelöst werden können.</summary>
    public static List<UnresolvedRecord> Verify(TdDatabase db)
    {
        List<UnresolvedRecord> unresolved = new();

        using SqliteConnection conn = db.OpenConnection();
        foreach (DatabaseFileKind kind in DatabaseFileHelper.AllKinds)
        {
            using SqliteCommand cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT \"Id\", \"Name\", \"Attachment\" FROM \"" + DatabaseFileHelper.TableOf(kind) + "\"";
            using SqliteDataReader reader = cmd.ExecuteReader();

            while (reader.Read())
            {
                long id = reader.IsDBNull(0) ? 0 : Convert.ToInt64(reader[0]);
                string name = reader.IsDBNull(1) ? "?" : Convert.ToString(reader[1]) ?? "?";
                string attachment = reader.IsDBNull(2) ? null : Convert.ToString(reader[2]);

                if (string.IsNullOrEmpty(attachment))
                {
                    // Only non-POI records are flagged for an empty reference, matching the
                    // planning rule that POIs may have no file.
                    if (kind != DatabaseFileKind.POI)
                        unresolved.Add(new UnresolvedRecord(kind, id, name, UnresolvedReason.NoAttachment, null));
                    continue;
                }
                // A reference that still needs normalization is reported before the file check. It
                // is not counted as missing.
                if (DatabaseFileHelper.NeedsNormalization(attachment))
                {
                    unresolved.Add(new UnresolvedRecord(kind, id, name, UnresolvedReason.NotNormalized, attachment));
                    continue;
                }
                if (!DatabaseFileHelper.Exists(kind, attachment))
                    unresolved.Add(new UnresolvedRecord(kind, id, name, UnresolvedReason.FileMissing, attachment));
            }
        }

        // Verbindungen nicht im Pool halten.
        SqliteConnection.ClearAllPools();
        return unresolved;
    }

    public enum UnresolvedReason
    {
        NoAttachment,
        NotNormalized,
        FileMissing
    }
    public readonly record struct UnresolvedRecord(DatabaseFileKind Kind, long Id, string Name, UnresolvedReason Reason, string Attachment);

    public sealed class MigrationReport
    {
        public bool Success { get; set; }
        public string Error { get; set; }
        public string ProtocolPath { get; set; }

        public int Copied { get; set; }
        public int AlreadyInPlace { get; set; }
        public int ForeignCopied { get; set; }
        public int Missing { get; set; }
        public int NormalizedRows { get; set; }
        public int LegacyDeleted { get; set; }
        public int LegacyLeftBehind { get; set; }
        public long BytesCopied { get; set; }
        public int TotalFiles => Copied + AlreadyInPlace + ForeignCopied;

        public List<UnresolvedRecord> Unresolved { get; } = new();
        public Dictionary<DatabaseFileKind, int> PerKind { get; } = new();
    }

    public enum MigrationPhase { Copy, Database, Cleanup, Verify }
    public readonly record struct ProgressStep(MigrationPhase Phase, int Index, int Total, string FileName);

    private static void EnsureEnoughDiskSpace(long bytesNeeded)
    {
        try
        {
            string root = Path.GetPathRoot(DatabaseFileHelper.RootFolderPath);
            if (string.IsNullOrEmpty(root))
                return;
            DriveInfo drive = new(root);
            if (!drive.IsReady)
                return;
            // 50 MB of headroom is kept on top of the planned bytes. For example, 200 MB of files
            // needs at least 250 MB free.
            if (drive.AvailableFreeSpace < bytesNeeded + 50L * 1024 * 1024) // 50 MB Reserve.
                throw new IOException(DataTexte.TrOr("Suite_DiskSpaceLow", "Zu wenig freier Speicherplatz: benoetigt {0}, verfuegbar {1}.", TdbFormat.Bytes(bytesNeeded), TdbFormat.Bytes(drive.AvailableFreeSpace)));
        }
        catch (IOException)
        {
            throw;
        }
        catch (Exception ex)
        {
            TdbDiag.Write("DatabaseFilesMigrator.EnsureEnoughDiskSpace failed: " + ex.Message);
        }
    }

    private static string WriteProtocol(string content)
    {
        try
        {
            // The log file is overwritten on each run. On failure a null path is returned, and the
            // migration still counts as successful.
            string path = Path.Combine(TdbLocations.TempFolder, "Dateiumzug.log");
            File.WriteAllText(path, content, Encoding.UTF8);
            return path;
        }
        catch (Exception ex)
        {
            TdbDiag.Write("DatabaseFilesMigrator.WriteProtocol failed: " + ex.Message);
            return null;
        }
    }
}
