using System.IO.Compression;
using Microsoft.Data.Sqlite;
using DorsaTia.Data.Backup;

namespace DorsaTia.Data;

/// <summary>
///   Resetting the database <b>file</b> onto its empty template: the five GPX tables are cleared,
///   the categories, types and default icon are put back as they are on a fresh database, the
///   auto-increment counters start anew, and the file folders are emptied.
/// </summary>
/// <remarks>
///   A backup of the file as it is now is written first, and until that exists nothing is
///   touched; the cache folder is zipped beside it. The tables are then emptied inside one
///   transaction and the change is committed; the database is seeded once afterwards.
/// </remarks>
public static class DatabaseReset
{
  /// <summary>The tables — the same set the table-change signal names.</summary>
  public static readonly string[] ClearedTables = ["Tracks", "Routes", "POIs", "POITypes", "POICategories"];

  /// <summary>A backup in the backups folder, named after the second it was made.</summary>
  public static string BackupFileFor(DateTime now) => Path.Combine(
    TdPaths.BackupsFolder, $"DorsaTia.vor-zuruecksetzen-{now:yyyyMMdd-HHmmss}.tdb");

  /// <summary>
  ///   Runs the whole reset. Throws when there is no database or the backup cannot be written:
  ///   without that certainty nothing may go.
  /// </summary>
  public static Result Run(
    TdDatabase db,
    Func<string, string>? localize = null,
    Action<string>? copyDefaultIcon = null,
    string? appVersion = null,
    Action<TdbBackupWriter.ProgressStep>? progress = null)
  {
    ArgumentNullException.ThrowIfNull(db);

    if (!db.FileExists)
    {
      throw new InvalidOperationException(DataTexte.TrOr("Suite_DbNone", "Es ist keine Datenbank vorhanden."));
    }

    DateTime now = DateTime.Now;
    string backupFile = BackupFileFor(now);

    // The backup comes before any deletion; if it throws, Run stops and the database stays
    // untouched.
    TdbBackupWriter.Create(db, backupFile, null, progress);

    // the cache is no database file: collected into a zip of its own at the same moment
    string? cacheBackup = BackupCacheRoot(now);

    Result result = new() { BackupFile = backupFile, CacheBackupFile = cacheBackup };

    using (SqliteConnection connection = db.OpenConnection())
    {
      using SqliteTransaction transaction = connection.BeginTransaction();

      // POIs are deleted first and categories last, so rows are removed before the types and
      // categories they may refer to.
      foreach (string table in new[] { "POIs", "Tracks", "Routes", "POITypes", "POICategories" })
      {
        using SqliteCommand delete = connection.CreateCommand();
        delete.Transaction = transaction;
        // Table names come from a fixed list and are quoted as identifiers, never taken from
        // input.
        delete.CommandText = "DELETE FROM \"" + table + "\"";
        delete.ExecuteNonQuery();
      }

      // Counters are reset only after the commit; a failed delete rolls back all five tables
      // together.
      transaction.Commit();
    }

    db.ResetAutoIncrementCounters();
    // Seeding runs after the counter reset, so the restored categories, types and icon start again
    // from the first ids.
    db.SeedIfEmpty(localize, copyDefaultIcon, appVersion);

    string[] folders =
    [
      Path.Combine(DatabaseFileHelper.RootFolderPath, DatabaseFileHelper.TracksFolderName),
      Path.Combine(DatabaseFileHelper.RootFolderPath, DatabaseFileHelper.RoutesFolderName),
      Path.Combine(DatabaseFileHelper.RootFolderPath, DatabaseFileHelper.PoisFolderName),
      DatabaseFileHelper.LegacyGpxArchiveFolder,
      DatabaseFileHelper.LegacyPoiArchiveFolder,
      TdPaths.CacheFolder,
    ];

    foreach (string folder in folders)
    {
      if (!Directory.Exists(folder))
      {
        continue;
      }

      // Only top-level files are deleted; subfolders and their contents stay.
      foreach (string path in Directory.EnumerateFiles(folder))
      {
        try
        {
          File.Delete(path);
          result.DeletedFiles++;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
          result.SkippedFiles.Add(path);
          TdbDiag.Write("DatabaseReset: " + path + " nicht geloescht: " + e.Message);
        }
      }
    }

    // cleared tables, fresh files: whatever was on screen refills against the new state
    foreach (string table in ClearedTables)
    {
      // Zero is passed as the id because a bulk change concerns a whole table and no single row.
      db.RaiseChanged(new DatabaseChange(table, DatabaseChangeKind.Bulk, 0));
    }

    TdbDiag.Write("DatabaseReset: Datenbank zurueckgesetzt, Sicherung " + backupFile);

    return result;
  }

  /// <summary>The cache folder as one zip; null when there is nothing in it.</summary>
  private static string? BackupCacheRoot(DateTime now)
  {
    // Only the top-level files of the cache are backed up, matching what the reset deletes from
    // it.
    List<string> root = Directory.EnumerateFiles(TdPaths.CacheFolder).ToList();

    if (root.Count == 0)
    {
      return null;
    }

    string compressed = Path.Combine(TdPaths.BackupsFolder, $"Cache.vor-zuruecksetzen-{now:yyyyMMdd-HHmmss}.zip");
    // The zip is written under a temporary name and moved into place at the end, so a half-written
    // archive never carries the final name.
    string staging = compressed + ".tmp";

    // A leftover from an earlier failed run would make FileMode.CreateNew throw.
    if (File.Exists(staging))
    {
      File.Delete(staging);
    }

    using (FileStream out_ = new(staging, FileMode.CreateNew, FileAccess.Write, FileShare.None))
    using (ZipArchive zip = new(out_, ZipArchiveMode.Create))
    {
      foreach (string file in root)
      {
        try
        {
          zip.CreateEntryFromFile(file, Path.GetFileName(file), CompressionLevel.Optimal);
        }
        catch (IOException e)
        {
          TdbDiag.Write("DatabaseReset: " + file + " nicht gesichert: " + e.Message);
        }
      }
    }

    File.Move(staging, compressed, overwrite: true);

    return compressed;
  }

  /// <summary>What was deleted, and the files left behind.</summary>
  public sealed class Result
  {
    /// <summary>The backup, written before anything was deleted.</summary>
    public string BackupFile { get; init; } = "";

    /// <summary>The cache folder’s zip; null when there was nothing in it.</summary>
    public string? CacheBackupFile { get; init; }

    /// <summary>Cache and database files that were removed.</summary>
    public int DeletedFiles { get; set; }

    /// <summary>Files that could not be removed.</summary>
    public List<string> SkippedFiles { get; } = [];
  }
}
