/*
 * Moves the files referenced by the Tracks, Routes and POIs tables into per-kind target folders
 * and rewrites each row's Attachment column to a bare file name. BuildPlan reads every row and
 * looks for its file in the target folder, then the legacy folder, then the row's old full path,
 * then (for tracks and routes) the GPX cache, recording one PlannedFile with its chosen action.
 * Check and Migrate both start from that plan. Migrate copies files, updates the database in one
 * transaction, and only then deletes legacy copies whose target exists. It then patches the saved
 * workspace JSON and reads every row back through Verify. A failure on one file downgrades that
 * entry to FileMissing so its row stays unchanged, while an exception outside the per-file
 * handlers ends the run with Success false.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using DorsaTia.Properties;

namespace DorsaTia.Helpers
{
   /// <summary>
   /// One-time move of the database-owned files (attachments of tracks, routes and POIs) from the old
   /// folders into the dedicated DatabaseFiles folder. Originals are only deleted after the database
   /// has been updated, and only if the file is really in the new folder.
   /// </summary>
   public static class DatabaseFilesMigrator
   {
      /// <summary>
      /// The action PlanOne chooses for one row. Migrate transfers only MoveFromLegacy and
      /// CopyFromForeign entries, and may downgrade an entry to FileMissing when its transfer
      /// fails.
      /// </summary>
      public enum PlannedAction
      {
         /// <summary>
         /// The file already exists under its name in the target folder; at most the column value
         /// still changes, for example from a full path to the bare name.
         /// </summary>
         AlreadyInPlace,
         /// <summary>
         /// The source is in the legacy folder, or at an old full path that IsDatabaseFile accepts.
         /// It is copied now, and a same-named legacy file is removed in the cleanup step.
         /// </summary>
         MoveFromLegacy,
         /// <summary>
         /// The source lies outside the database folders; it is copied and the original stays where
         /// it is.
         /// </summary>
         CopyFromForeign,
         /// <summary>
         /// No source was found or the transfer failed; rows with this action are never updated and
         /// are counted as Missing.
         /// </summary>
         FileMissing
      }

      /// <summary>
      /// One table row together with its planned file move. OldAttachment is the raw column value
      /// and NewAttachment the file name that will be written. TargetPath is the kind's target
      /// folder joined with NewAttachment, and SourcePath is where the file was found.
      /// </summary>
      public sealed class PlannedFile
      {
         public DatabaseFileKind Kind { get; set; }
         public long Id { get; set; }
         public string Guid { get; set; }
         public string OldAttachment { get; set; }
         public string NewAttachment { get; set; }
         public string SourcePath { get; set; }
         public string TargetPath { get; set; }
         /// <summary>
         /// Size of the source in bytes at planning time, or 0 if it could not be read. Migrate
         /// uses it for the disk-space check and as the expected size of the finished copy.
         /// </summary>
         public long Length { get; set; }
         public PlannedAction Action { get; set; }
      }

      /// <summary>
      /// Counters filled by Migrate. Copied counts MoveFromLegacy transfers and ForeignCopied
      /// counts CopyFromForeign transfers. Both also include targets that already existed with the
      /// planned size.
      /// </summary>
      public sealed class MigrationReport
      {
         public bool Success { get; set; }
         public string Error { get; set; }
         public string ProtocolPath { get; set; }

         public int Copied { get; set; }
         public int AlreadyInPlace { get; set; }
         public int ForeignCopied { get; set; }
         public int Missing { get; set; }
         /// <summary>
         /// Sum of the affected-row counts returned by the UPDATE statements in UpdateAttachments.
         /// </summary>
         public int NormalizedRows { get; set; }
         public int LegacyDeleted { get; set; }
         public int LegacyLeftBehind { get; set; }
         public long BytesCopied { get; set; }
         public int WorkspaceEntriesFixed { get; set; }

         /// <summary>
         /// Problem lines returned by Verify after the migration; these are also appended to the
         /// protocol.
         /// </summary>
         public List<string> Unresolved { get; } = new List<string>();
         /// <summary>
         /// Rows per kind whose action is not FileMissing after the transfer loop.
         /// </summary>
         public Dictionary<DatabaseFileKind, int> PerKind { get; } = new Dictionary<DatabaseFileKind, int>();

         /// <summary>
         /// One line per kind comes from PerKind, then a totals line. For example, Copied 3,
         /// AlreadyInPlace 10 and ForeignCopied 2 give a total of 15. The missing and left-behind
         /// lines are added only when their counters are above zero.
         /// </summary>
         public string BuildSummary()
         {
            var sb = new StringBuilder();
            foreach (var kind in DatabaseFileHelper.AllKinds)
            {
               // TryGetValue leaves count at 0 when PerKind has no entry for the kind, so every
               // kind still gets a line.
               int count;
               PerKind.TryGetValue(kind, out count);
               sb.AppendLine(String.Format(Resources.Migration_KindLine, KindTitle(kind), count));
            }
            sb.AppendLine(String.Format(Resources.Migration_TotalsLine, Copied + AlreadyInPlace + ForeignCopied, TdbFormat.Bytes(BytesCopied), NormalizedRows));
            if (Missing > 0)
            {
               sb.AppendLine(String.Format(Resources.Migration_MissingLine, Missing));
            }
            if (LegacyLeftBehind > 0)
            {
               sb.AppendLine(String.Format(Resources.Migration_LeftBehindLine, LegacyLeftBehind));
            }
            return sb.ToString();
         }
      }

      /// <summary>
      /// Result of Check. Needed and IsEmptyOrDone are always set as opposites, including in the
      /// error path.
      /// </summary>
      public sealed class MigrationCheck
      {
         /// <summary>Files are still scattered or names are not normalized - migration needed.</summary>
         public bool Needed { get; set; }
         /// <summary>The DatabaseFiles folder does not exist.</summary>
         public bool LooksLikeFailedMigration { get; set; }
         /// <summary>Nothing to migrate.</summary>
         public bool IsEmptyOrDone { get; set; }
         /// <summary>
         /// Records counts plan entries that WouldChangeSomething accepts. Bytes sums the Length of
         /// those among them that need a file transfer.
         /// </summary>
         public int Records { get; set; }
         public long Bytes { get; set; }
         public string Reason { get; set; }
      }

      /// <summary>
      /// Any kind other than Track and Route falls to the POI text.
      /// </summary>
      public static string KindTitle(DatabaseFileKind kind)
      {
         switch (kind)
         {
            case DatabaseFileKind.Track:
               return Resources.Text_Tracks;
            case DatabaseFileKind.Route:
               return Resources.Text_Routes;
            default:
               return Resources.Label_POIs;
         }
      }

      public static string KindTitleSingular(DatabaseFileKind kind)
      {
         switch (kind)
         {
            case DatabaseFileKind.Track:
               return Resources.Text_Track;
            case DatabaseFileKind.Route:
               return Resources.Text_Route;
            default:
               return Resources.Text_POI;
         }
      }

      /// <summary>
      /// The table name is concatenated into SQL text; it can only be one of these three fixed
      /// literals.
      /// </summary>
      private static string TableOf(DatabaseFileKind kind)
      {
         switch (kind)
         {
            case DatabaseFileKind.Track:
               return "Tracks";
            case DatabaseFileKind.Route:
               return "Routes";
            default:
               return "POIs";
         }
      }

      /// <summary>
      /// Check without changing any file. Offers the migration if something is scattered, denormalized,
      /// or still left in the old folders.
      /// </summary>
      public static MigrationCheck Check()
      {
         var check = new MigrationCheck();
         try
         {
            // Without an initialized database there is nothing to plan, so the result reports
            // nothing to do.
            if (!SqliteDatabaseHelper.IsDatabaseInitialized)
            {
               check.IsEmptyOrDone = true;
               check.Reason = "Keine initialisierte Datenbank.";
               return check;
            }

            // BuildPlan opens the database and enumerates folders but writes nothing, so Check
            // leaves all files and rows unchanged.
            var plan = BuildPlan();
            var entriesNeedingWork = plan.Where(WouldChangeSomething).ToList();
            check.Records = entriesNeedingWork.Count;
            // AlreadyInPlace entries that only need their column rewritten add no bytes.
            check.Bytes = entriesNeedingWork.Where(p => p.Action == PlannedAction.MoveFromLegacy || p.Action == PlannedAction.CopyFromForeign).Sum(p => p.Length);

            // files in the old folder that are still referenced
            var leftovers = CountLegacyLeftovers(plan);

            // This depends only on whether the root folder exists and is set independently of
            // Needed.
            check.LooksLikeFailedMigration = !DatabaseFileHelper.RootFolderExists;
            // Work is needed when some row would change or the legacy folder still holds
            // referenced files. For example, 0 changing rows and 2 leftovers still give Needed =
            // true.
            check.Needed = entriesNeedingWork.Any() || leftovers > 0;
            check.IsEmptyOrDone = !check.Needed;
            if (check.Needed)
            {
               check.Reason = String.Format("{0} Datensaetze, {1} Restdateien im alten Archiv.", entriesNeedingWork.Count, leftovers);
            }
            else
            {
               check.Reason = "Alle Datenbankdateien liegen bereits in DatabaseFiles.";
            }
         }
         catch (Exception ex)
         {
            // Any failure, such as the database or a folder being unreadable, is reported as
            // nothing to do, with the exception message as Reason.
            Trace.WriteLine(String.Format("DatabaseFilesMigrator.Check failed: {0}", ex), "Error");
            check.Needed = false;
            check.IsEmptyOrDone = true;
            check.Reason = ex.Message;
         }
         return check;
      }

      /// <summary>
      /// An AlreadyInPlace entry counts only when its column value differs ordinally from the bare
      /// name, for example a stored full path versus "a.gpx". FileMissing entries never count.
      /// </summary>
      private static bool WouldChangeSomething(PlannedFile entry)
      {
         switch (entry.Action)
         {
            case PlannedAction.MoveFromLegacy:
            case PlannedAction.CopyFromForeign:
               return true;
            case PlannedAction.AlreadyInPlace:
               return !String.Equals(entry.OldAttachment, entry.NewAttachment, StringComparison.Ordinal);
            default:
               return false;
         }
      }

      /// <summary>
      /// For each kind, counts files in the legacy folder whose name matches, case-insensitively,
      /// the NewAttachment of any plan entry of that kind. This includes AlreadyInPlace entries, so
      /// a file present in both folders counts until it is deleted.
      /// </summary>
      private static int CountLegacyLeftovers(List<PlannedFile> plan)
      {
         int leftovers = 0;
         foreach (var kind in DatabaseFileHelper.AllKinds)
         {
            var legacyFolder = DatabaseFileHelper.GetLegacyFolder(kind);
            if (!Directory.Exists(legacyFolder))
            {
               continue;
            }
            var referenced = new HashSet<string>(plan.Where(p => p.Kind == kind && !String.IsNullOrEmpty(p.NewAttachment)).Select(p => p.NewAttachment), StringComparer.OrdinalIgnoreCase);
            try
            {
               // Only the top level is searched. An enumeration error for one folder is logged,
               // and that kind adds nothing while the other kinds are still counted.
               leftovers += Directory.EnumerateFiles(legacyFolder, "*", SearchOption.TopDirectoryOnly).Count(f => referenced.Contains(Path.GetFileName(f)));
            }
            catch (Exception ex)
            {
               Trace.WriteLine(String.Format("DatabaseFilesMigrator.CountLegacyLeftovers({0}) failed: {1}", legacyFolder, ex.Message), "Warning");
            }
         }
         return leftovers;
      }

      /// <summary>
      /// Builds the plan. Reads data only, changes nothing.
      /// </summary>
      public static List<PlannedFile> BuildPlan()
      {
         // One connection serves all three tables. Each kind gets its own target, legacy and cache
         // index, each mapping file name to full path case-insensitively. POIs get an empty cache
         // index.
         var plan = new List<PlannedFile>();
         using (var connection = SqliteDatabaseHelper.CreateOpenConnection())
         {
            foreach (var kind in DatabaseFileHelper.AllKinds)
            {
               // the folder the file is supposed to live in - that one wins
               var targetIndex = BuildFileIndex(DatabaseFileHelper.GetFolder(kind));
               // the old folder
               var legacyIndex = BuildFileIndex(DatabaseFileHelper.GetLegacyFolder(kind));
               // last resort: the GPX cache
               var foreignIndex = kind == DatabaseFileKind.POI ? new Dictionary<string, string>() : BuildFileIndex(PathHelper.GetGpxCache());

               using (var command = connection.CreateCommand())
               {
                  // The table name comes from TableOf, so no outside text enters the SQL.
                  command.CommandText = "SELECT \"Id\", \"GUID\", \"Attachment\" FROM \"" + TableOf(kind) + "\"";
                  using (var reader = command.ExecuteReader())
                  {
                     while (reader.Read())
                     {
                        // A NULL Id becomes 0, and NULL GUID and Attachment values become null.
                        var entry = new PlannedFile
                        {
                           Kind = kind,
                           Id = reader.IsDBNull(0) ? 0 : Convert.ToInt64(reader[0]),
                           Guid = reader.IsDBNull(1) ? null : Convert.ToString(reader[1]),
                           OldAttachment = reader.IsDBNull(2) ? null : Convert.ToString(reader[2])
                        };

                        // PlanOne fills the name, paths, length and action from the three indexes.
                        PlanOne(entry, legacyIndex, targetIndex, foreignIndex);

                        // A row is kept only if it got a new name or was marked FileMissing. A POI
                        // without any file has neither and is left out, so it is never counted,
                        // updated or verified against the plan.
                        if (entry.NewAttachment != null || entry.Action == PlannedAction.FileMissing)
                        {
                           plan.Add(entry);
                        }
                     }
                  }
               }
            }
         }

         // Runs after all kinds are read because it groups over the whole plan.
         ResolveNameCollisions(plan);

         return plan;
      }

      /// <summary>
      /// DatabaseFiles is flat - two records could carry the same file name.
      /// The first keeps its name, later ones get a -{Id} suffix so nothing is overwritten.
      /// </summary>
      private static void ResolveNameCollisions(List<PlannedFile> plan)
      {
         // Groups are formed by kind and lower-cased name, and only groups with more than one
         // entry are touched.
         foreach (var group in plan.Where(p => p.NewAttachment != null).GroupBy(p => new { p.Kind, Name = p.NewAttachment.ToLowerInvariant() }).Where(g => g.Count() > 1))
         {
            // entries with the same name and the same source share one file
            var perSource = new Dictionary<string, PlannedFile>(StringComparer.OrdinalIgnoreCase);
            // Ordering by Id means the lowest Id keeps the plain name. For example, ids 5 and 9
            // both naming "trip.gpx" from different sources give 5 "trip.gpx" and 9 "trip-9.gpx".
            // If 9 had the same SourcePath as 5, it would share "trip.gpx".
            foreach (var candidate in group.OrderBy(p => p.Id))
            {
               // Entries without a source, such as FileMissing ones, all share the empty key and
               // so share one name.
               var sourceKey = candidate.SourcePath ?? String.Empty;
               PlannedFile kept;
               if (!perSource.TryGetValue(sourceKey, out kept))
               {
                  // The first source in the group keeps the name and TargetPath that PlanOne gave
                  // it.
                  if (perSource.Count == 0)
                  {
                     perSource[sourceKey] = candidate;
                  }
                  else
                  {
                     var baseName = Path.GetFileNameWithoutExtension(candidate.NewAttachment);
                     var extension = Path.GetExtension(candidate.NewAttachment);
                     // The Id is inserted before the extension, for example "photo.jpg" for Id 12
                     // becomes "photo-12.jpg".
                     candidate.NewAttachment = String.Format("{0}-{1}{2}", baseName, candidate.Id, extension);
                     candidate.TargetPath = Path.Combine(DatabaseFileHelper.GetFolder(candidate.Kind), candidate.NewAttachment);
                     perSource[sourceKey] = candidate;
                     Trace.WriteLine(String.Format("DatabaseFilesMigrator: Namenskollision - {0} #{1} wird als {2} abgelegt.", KindTitleSingular(candidate.Kind), candidate.Id, candidate.NewAttachment), "Warning");
                  }
               }
               else
               {
                  // Rows with the same source reuse the kept name and target. In Migrate, the
                  // second transfer then finds the target with the planned size and accepts it
                  // without copying again.
                  candidate.NewAttachment = kept.NewAttachment;
                  candidate.TargetPath = kept.TargetPath;
               }
            }
         }
      }

      private static void PlanOne(PlannedFile entry, Dictionary<string, string> legacyByName, Dictionary<string, string> targetByName, Dictionary<string, string> cacheByName)
      {
         // A null result means the column yields no usable file name.
         var name = DatabaseFileHelper.ToAttachmentValue(entry.OldAttachment);

         if (name == null)
         {
            // POIs could live as Guid.jpg without a column value - recover them.
            if (entry.Kind == DatabaseFileKind.POI && !String.IsNullOrEmpty(entry.Guid))
            {
               // The guessed "<GUID>.jpg" name is used only if such a file exists in the target or
               // legacy folder.
               var guessed = entry.Guid + ".jpg";
               if (targetByName.ContainsKey(guessed) || legacyByName.ContainsKey(guessed))
               {
                  name = guessed;
               }
            }
         }

         // Tracks and routes without a name become FileMissing. POIs keep the default action and a
         // null NewAttachment, so BuildPlan drops them.
         if (name == null)
         {
            // nothing linked - for POIs that is just empty
            if (entry.Kind != DatabaseFileKind.POI)
            {
               entry.Action = PlannedAction.FileMissing;
               entry.NewAttachment = null;
            }
            return;
         }

         entry.NewAttachment = name;
         entry.TargetPath = Path.Combine(DatabaseFileHelper.GetFolder(entry.Kind), name);

         string path;
         // The order of the lookups decides precedence: target folder, then legacy folder, then
         // the old full path, then the GPX cache, then a GUID match in the legacy folder.
         if (targetByName.TryGetValue(name, out path))
         {
            entry.Action = PlannedAction.AlreadyInPlace;
            entry.SourcePath = path;
            entry.Length = SafeLength(path);
            return;
         }
         if (legacyByName.TryGetValue(name, out path))
         {
            entry.Action = PlannedAction.MoveFromLegacy;
            entry.SourcePath = path;
            entry.Length = SafeLength(path);
            return;
         }
         // the old full path may still be valid
         if (!String.IsNullOrEmpty(entry.OldAttachment) && SafeExists(entry.OldAttachment))
         {
            entry.SourcePath = entry.OldAttachment;
            entry.Length = SafeLength(entry.OldAttachment);
            entry.Action = DatabaseFileHelper.IsDatabaseFile(entry.OldAttachment) ? PlannedAction.MoveFromLegacy : PlannedAction.CopyFromForeign;
            return;
         }
         // The cache index is empty for POIs, so this step never matches them.
         if (cacheByName.TryGetValue(name, out path))
         {
            entry.Action = PlannedAction.CopyFromForeign;
            entry.SourcePath = path;
            entry.Length = SafeLength(path);
            return;
         }
         // fall back to a file in the old folder whose name contains the Guid
         if (!String.IsNullOrEmpty(entry.Guid))
         {
            // Takes the first legacy file name containing the GUID, ignoring case. If several
            // match, dictionary enumeration order decides which one is used.
            var byGuid = legacyByName.FirstOrDefault(kv => kv.Key.IndexOf(entry.Guid, StringComparison.OrdinalIgnoreCase) >= 0);
            // A default KeyValuePair has a null Value, which means nothing matched.
            if (byGuid.Value != null)
            {
               entry.Action = PlannedAction.MoveFromLegacy;
               entry.SourcePath = byGuid.Value;
               entry.NewAttachment = Path.GetFileName(byGuid.Value);
               entry.TargetPath = Path.Combine(DatabaseFileHelper.GetFolder(entry.Kind), entry.NewAttachment);
               entry.Length = SafeLength(byGuid.Value);
               return;
            }
         }

         // The name set earlier stays, so this FileMissing entry still carries a NewAttachment and
         // takes part in collision grouping.
         entry.Action = PlannedAction.FileMissing;
      }

      private static Dictionary<string, string> BuildFileIndex(string folder)
      {
         // A missing folder gives an empty index. An error during enumeration keeps whatever was
         // indexed up to that point.
         var index = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
         try
         {
            if (Directory.Exists(folder))
            {
               foreach (var file in Directory.EnumerateFiles(folder, "*", SearchOption.TopDirectoryOnly))
               {
                  index[Path.GetFileName(file)] = file;
               }
            }
         }
         catch (Exception ex)
         {
            Trace.WriteLine("DatabaseFilesMigrator.BuildFileIndex(" + folder + ") failed: " + ex.Message, "Warning");
         }
         return index;
      }

      /// <summary>
      /// Any exception, such as a malformed path in an old column value, counts as not existing.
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
      /// Returns 0 for a missing file and on any error, so an unreadable source is planned with
      /// Length 0.
      /// </summary>
      private static long SafeLength(string path)
      {
         try
         {
            var info = new FileInfo(path);
            return info.Exists ? info.Length : 0;
         }
         catch
         {
            return 0;
         }
      }

      /// <summary>
      /// Runs the migration. Synchronous - call on a background thread. The progress callback receives display strings.
      /// </summary>
      public static MigrationReport Migrate(Action<string> progress)
      {
         var report = new MigrationReport();
         try
         {
            // Creating the folders first ensures copy destinations exist before any File.Copy.
            DatabaseFileHelper.EnsureFoldersCreated();
            var plan = BuildPlan();
            var sb = new StringBuilder();
            // sb collects the protocol text that WriteProtocol writes at the end.
            sb.AppendLine("Dateiumzug nach " + DatabaseFileHelper.RootFolder);
            sb.AppendLine(String.Format("Datensaetze im Plan: {0}", plan.Count));
            sb.AppendLine();

            var transfers = plan.Where(p => p.Action == PlannedAction.MoveFromLegacy || p.Action == PlannedAction.CopyFromForeign).ToList();
            // Throws an IOException when free space is too small, which the outer catch turns into
            // a failed report before any file is copied.
            EnsureEnoughDiskSpace(transfers.Sum(p => p.Length));

            int done = 0;
            foreach (var entry in transfers)
            {
               done++;
               // Progress is reported for the first file and every tenth, for example at 1, 10, 20
               // and 30.
               if (done % 10 == 0 || done == 1)
               {
                  Report(progress, String.Format(Resources.Progress_FileOfTotal, done, transfers.Count, Path.GetFileName(entry.SourcePath)));
               }

               try
               {
                  // An existing target with the planned size is accepted as-is, so a rerun after
                  // an interruption does not copy again. A different size downgrades the entry and
                  // leaves both the source and the row untouched.
                  if (File.Exists(entry.TargetPath))
                  {
                     // already present (maybe first run was interrupted) - verify, then continue
                     if (SafeLength(entry.TargetPath) != entry.Length)
                     {
                        sb.AppendLine(String.Format("KONFLIKT {0} {1}: Ziel existiert mit abweichender Groesse - Quelle bleibt liegen, Verweis unveraendert.", entry.Kind, entry.NewAttachment));
                        Trace.WriteLine(String.Format("DatabaseFilesMigrator: {0} existiert mit abweichender Groesse - {1} #{2} bleibt unveraendert.", entry.TargetPath, KindTitleSingular(entry.Kind), entry.Id), "Warning");
                        entry.Action = PlannedAction.FileMissing;
                        continue;
                     }
                  }
                  else
                  {
                     // With overwrite false, a target created between the check and the copy makes
                     // File.Copy throw, and the catch below handles it.
                     File.Copy(entry.SourcePath, entry.TargetPath, false);
                  }

                  // The size check also covers reused targets. A source planned with Length 0
                  // because it could not be read fails here if the copy is non-empty.
                  if (SafeLength(entry.TargetPath) != entry.Length)
                  {
                     throw new IOException("Kopie unvollstaendig: " + entry.TargetPath);
                  }

                  // BytesCopied also includes targets that already existed with the planned size.
                  report.BytesCopied += entry.Length;
                  if (entry.Action == PlannedAction.CopyFromForeign)
                  {
                     report.ForeignCopied++;
                     sb.AppendLine(String.Format("KOPIERT  {0} {1} -> {2} (Original bleibt)", entry.Kind, entry.SourcePath, entry.TargetPath));
                  }
                  else
                  {
                     report.Copied++;
                     sb.AppendLine(String.Format("UMGEZOGEN {0} {1} -> {2}", entry.Kind, entry.SourcePath, entry.TargetPath));
                  }
               }
               catch (Exception ex)
               {
                  // one bad file must not stop the rest - its record keeps its old value
                  entry.Action = PlannedAction.FileMissing;
                  // The protocol line records the source path, because the target may be partial
                  // or absent.
                  sb.AppendLine(String.Format("FEHLER   {0} {1}: {2}", entry.Kind, entry.SourcePath, ex.Message));
                  Trace.WriteLine("DatabaseFilesMigrator: " + entry.SourcePath + " konnte nicht kopiert werden: " + ex.Message, "Error");
               }
            }

            // These counts are taken after the transfer loop, so downgraded entries count as
            // Missing.
            report.AlreadyInPlace = plan.Count(p => p.Action == PlannedAction.AlreadyInPlace);
            report.Missing = plan.Count(p => p.Action == PlannedAction.FileMissing);

            foreach (var kind in DatabaseFileHelper.AllKinds)
            {
               // PerKind excludes FileMissing entries, including ones downgraded during the
               // transfer loop.
               report.PerKind[kind] = plan.Count(p => p.Kind == kind && p.Action != PlannedAction.FileMissing);
            }

            // 1) point the database at the new files first
            Report(progress, Resources.Progress_Database);
            // The database is updated before anything is deleted. If it throws, the outer catch
            // ends the run with every legacy file still present.
            report.NormalizedRows = UpdateAttachments(plan);

            // 2) delete only verified copies - found by name in the target folder
            Report(progress, Resources.Progress_Cleanup);
            // FileMissing entries are excluded, so files whose transfer failed are never deleted.
            foreach (var entry in plan.Where(p => p.NewAttachment != null && p.Action != PlannedAction.FileMissing))
            {
               // The candidate is chosen by the new name, not by SourcePath. A renamed collision
               // such as "trip-9.gpx" therefore does not match its legacy original. Sources from
               // old paths or the cache are deleted only if a same-named file sits in the legacy
               // folder.
               var legacyCandidate = Path.Combine(DatabaseFileHelper.GetLegacyFolder(entry.Kind), entry.NewAttachment);
               try
               {
                  // When the legacy folder and target folder resolve to the same path, deleting
                  // here would remove the migrated file itself.
                  if (String.Equals(legacyCandidate, entry.TargetPath, StringComparison.OrdinalIgnoreCase))
                  {
                     continue;
                  }
                  // Deletion requires the target to exist, the legacy file to exist, and
                  // IsDatabaseFile to accept it.
                  if (File.Exists(entry.TargetPath) && File.Exists(legacyCandidate) && DatabaseFileHelper.IsDatabaseFile(legacyCandidate))
                  {
                     File.Delete(legacyCandidate);
                     report.LegacyDeleted++;
                  }
               }
               catch (Exception ex)
               {
                  // Only failed deletions are counted as left behind; files skipped because the
                  // condition was false are not counted.
                  report.LegacyLeftBehind++;
                  sb.AppendLine("NICHT GELOESCHT " + legacyCandidate + ": " + ex.Message);
                  Trace.WriteLine("DatabaseFilesMigrator: " + legacyCandidate + " konnte nicht entfernt werden: " + ex.Message, "Warning");
               }
            }

            // 3) the workspace json keeps paths - fix references that still point into the old folder
            report.WorkspaceEntriesFixed = FixWorkspaceReferences();

            // 4) read everything back
            Report(progress, Resources.Progress_Verify);
            // Verify reads every row again, so Unresolved also lists rows that were not in the
            // plan.
            report.Unresolved.AddRange(Verify());

            // Success is true even with unresolved rows or failed transfers; only an exception
            // outside the per-file handlers makes it false.
            report.Success = true;
            sb.AppendLine();
            sb.AppendLine(report.BuildSummary());
            if (report.Unresolved.Any())
            {
               sb.AppendLine("Nicht aufloesbar:");
               foreach (var item in report.Unresolved)
               {
                  sb.AppendLine("  " + item);
               }
            }
            // ProtocolPath stays null if the protocol could not be written.
            report.ProtocolPath = WriteProtocol(sb.ToString());
            Trace.WriteLine("DatabaseFilesMigrator: Umzug abgeschlossen.\n" + report.BuildSummary(), "Info");
         }
         catch (Exception ex)
         {
            report.Success = false;
            report.Error = ex.Message;
            Trace.WriteLine(String.Format("DatabaseFilesMigrator.Migrate failed: {0}", ex), "Error");
         }
         return report;
      }

      /// <summary>
      /// All kinds are updated in one transaction. If an exception occurs before Commit, disposing
      /// the transaction rolls back every update. Only rows whose new name differs ordinally from
      /// the stored value are written.
      /// </summary>
      private static int UpdateAttachments(List<PlannedFile> plan)
      {
         int updated = 0;
         using (var connection = SqliteDatabaseHelper.CreateOpenConnection())
         {
            using (var transaction = connection.BeginTransaction())
            {
               foreach (var kind in DatabaseFileHelper.AllKinds)
               {
                  var entries = plan.Where(p => p.Kind == kind && p.Action != PlannedAction.FileMissing && !String.Equals(p.OldAttachment, p.NewAttachment, StringComparison.Ordinal)).ToList();
                  if (!entries.Any())
                  {
                     continue;
                  }
                  using (var command = connection.CreateCommand())
                  {
                     command.Transaction = transaction;
                     command.CommandText = "UPDATE \"" + TableOf(kind) + "\" SET \"Attachment\" = @attachment WHERE \"Id\" = @id";
                     // The parameters are created once per command and only their values change
                     // for each row.
                     var attachment = new SQLiteParameter("@attachment");
                     var id = new SQLiteParameter("@id");
                     command.Parameters.Add(attachment);
                     command.Parameters.Add(id);
                     foreach (var entry in entries)
                     {
                        // A null name would be written as a database NULL.
                        attachment.Value = (object)entry.NewAttachment ?? DBNull.Value;
                        id.Value = entry.Id;
                        // ExecuteNonQuery returns the affected-row count, which is 0 if the Id no
                        // longer exists.
                        updated += command.ExecuteNonQuery();
                     }
                  }
               }
               transaction.Commit();
            }
         }
         // Releases pooled SQLite connections after the update so none stay open on the database
         // file.
         SQLiteConnection.ClearAllPools();
         return updated;
      }

      /// <summary>
      /// Reads every attachment and checks it exists - no file deletion here, so it can also serve as "nothing was lost" check.
      /// </summary>
      public static List<string> Verify()
      {
         // Reads Id, Name and Attachment of every row of every kind and collects one text line per
         // problem.
         var problems = new List<string>();
         using (var connection = SqliteDatabaseHelper.CreateOpenConnection())
         {
            foreach (var kind in DatabaseFileHelper.AllKinds)
            {
               using (var command = connection.CreateCommand())
               {
                  command.CommandText = "SELECT \"Id\", \"Name\", \"Attachment\" FROM \"" + TableOf(kind) + "\"";
                  using (var reader = command.ExecuteReader())
                  {
                     while (reader.Read())
                     {
                        var id = reader.IsDBNull(0) ? 0 : Convert.ToInt64(reader[0]);
                        var name = reader.IsDBNull(1) ? "?" : Convert.ToString(reader[1]);
                        var attachment = reader.IsDBNull(2) ? null : Convert.ToString(reader[2]);
                        // An empty attachment is a problem only for tracks and routes, because
                        // POIs may have no file.
                        if (String.IsNullOrEmpty(attachment))
                        {
                           if (kind != DatabaseFileKind.POI)
                           {
                              problems.Add(String.Format("{0} #{1} \"{2}\": ohne Datei", KindTitleSingular(kind), id, name));
                           }
                           continue;
                        }
                        // A value that still needs normalizing is reported as such, and file
                        // existence is checked only for already-normalized values.
                        if (DatabaseFileHelper.NeedsNormalization(attachment))
                        {
                           problems.Add(String.Format("{0} #{1} \"{2}\": Spalte enthaelt noch einen Pfad", KindTitleSingular(kind), id, name));
                        }
                        else if (!DatabaseFileHelper.Exists(kind, attachment))
                        {
                           problems.Add(String.Format("{0} #{1} \"{2}\": Datei {3} fehlt", KindTitleSingular(kind), id, name, attachment));
                        }
                     }
                  }
               }
            }
         }
         SQLiteConnection.ClearAllPools();
         return problems;
      }

      /// <summary>
      /// Track.Filename/Route.Filename references from the saved tabs. Paths into the old folder that no longer
      /// exist are redirected to the new one if the file has the same name, otherwise the entry stays.
      /// </summary>
      private static int FixWorkspaceReferences()
      {
         // The workspace file is a JSON array in the user settings folder. If it does not exist,
         // there is nothing to fix.
         var path = Path.Combine(PathHelper.GetUserSettingsFolder(), "TracksAndRoutes.json");
         try
         {
            if (!File.Exists(path))
            {
               return 0;
            }
            var root = Newtonsoft.Json.Linq.JArray.Parse(File.ReadAllText(path));
            int fixedCount = 0;
            // Only object elements are examined; other tokens in the array are skipped.
            foreach (Newtonsoft.Json.Linq.JObject obj in root.OfType<Newtonsoft.Json.Linq.JObject>())
            {
               var filename = obj.Value<string>("Filename");
               // Entries are skipped when the path is empty, lies outside the legacy GPX archive,
               // or still points to an existing file.
               if (String.IsNullOrEmpty(filename) || !DatabaseFileHelper.IsUnder(DatabaseFileHelper.LegacyGpxArchiveFolder, filename) || File.Exists(filename))
               {
                  continue;
               }
               var name = Path.GetFileName(filename);
               // TracksFolder is tried before RoutesFolder, and the first folder holding a file of
               // the same name wins.
               var newPath = new[] { DatabaseFileHelper.TracksFolder, DatabaseFileHelper.RoutesFolder }.Select(folder => Path.Combine(folder, name)).FirstOrDefault(File.Exists);
               if (newPath != null)
               {
                  obj["Filename"] = newPath;
                  fixedCount++;
               }
            }
            if (fixedCount > 0)
            {
               // Writing to a temporary file and then calling File.Replace means the original file
               // is changed only after the full text was written. No backup file is kept.
               var tmp = path + ".tmp";
               File.WriteAllText(tmp, root.ToString(Newtonsoft.Json.Formatting.Indented), Encoding.UTF8);
               File.Replace(tmp, path, null, true);
               Trace.WriteLine(String.Format("DatabaseFilesMigrator: {0} Verweise im Arbeitsbereich nachgezogen.", fixedCount), "Info");
            }
            return fixedCount;
         }
         catch (Exception ex)
         {
            // Any error is logged and reported as 0 fixed entries, and it does not fail the
            // migration.
            Trace.WriteLine("DatabaseFilesMigrator.FixWorkspaceReferences failed: " + ex.Message, "Warning");
            return 0;
         }
      }

      /// <summary>
      /// Requires the needed bytes plus a 50 MiB margin, for example 250 MiB free for 200 MiB of
      /// transfers. An IOException is rethrown so it aborts Migrate. A drive that is not ready
      /// skips the check, and other errors are only logged.
      /// </summary>
      private static void EnsureEnoughDiskSpace(long bytesNeeded)
      {
         try
         {
            var drive = Path.GetPathRoot(DatabaseFileHelper.RootFolder);
            if (String.IsNullOrEmpty(drive))
            {
               return;
            }
            var info = new DriveInfo(drive);
            if (info.IsReady && info.AvailableFreeSpace < bytesNeeded + 50L * 1024 * 1024)
            {
               throw new IOException(String.Format(Resources.Error_NotEnoughDiskSpace, TdbFormat.Bytes(bytesNeeded), TdbFormat.Bytes(info.AvailableFreeSpace)));
            }
         }
         catch (IOException)
         {
            throw;
         }
         catch (Exception ex)
         {
            Trace.WriteLine("DatabaseFilesMigrator.EnsureEnoughDiskSpace failed: " + ex.Message, "Warning");
         }
      }

      /// <summary>
      /// The fixed file name means each run overwrites the previous protocol. A write error returns
      /// null instead of failing the migration.
      /// </summary>
      private static string WriteProtocol(string content)
      {
         try
         {
            var path = Path.Combine(PathHelper.GetTempFolder(), "Dateiumzug.log");
            File.WriteAllText(path, content, Encoding.UTF8);
            return path;
         }
         catch (Exception ex)
         {
            Trace.WriteLine("DatabaseFilesMigrator.WriteProtocol failed: " + ex.Message, "Warning");
            return null;
         }
      }

      /// <summary>
      /// Exceptions from the progress callback are logged and swallowed so a failing display cannot
      /// abort the migration.
      /// </summary>
      private static void Report(Action<string> progress, string text)
      {
         try
         {
            if (progress != null)
            {
               progress(text);
            }
         }
         catch (Exception ex)
         {
            Trace.WriteLine("DatabaseFilesMigrator.Report failed: " + ex.Message, "Warning");
         }
      }
   }
}
