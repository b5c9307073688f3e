/*
 * Restores chosen parts of a DorsaTia.tdb ZIP backup into the live installation. Restore opens the
 * archive and reads its manifest. It keeps only the requested components the manifest lists,
 * sorted by enum value. Tracks, Routes and POIs first get a safety copy of the live database, then
 * a table-by-table copy from the backup database attached on the same connection, then their
 * attachment files. Settings, routing profiles and garage files are then unpacked on top of the
 * current folders, with existing profile and garage JSON files moved aside first. Any exception
 * ends the run with Success false and the message in Error; the temporary work folder is removed
 * in every case.
 */
using System.Data;
using System.IO.Compression;
using System.Text;
using Microsoft.Data.Sqlite;

namespace DorsaTia.Data.Backup;

/// <summary>
/// Wiederherstellung aus einer DorsaTia.tdb (docs/backup-system.md, ZIP-
/// Aufbau siehe TdbEntries): ausgewaehlte Bestandteile zurueckschreiben, vorher
/// eine Sicherheitskopie der Datenbank anlegen. WPF-frei.
/// </summary>
public static class TdbRestoreRunner
{
  /// <summary>Liest die Manifest-Datei der Sicherung, ohne irgendetwas zu aendern.</summary>
  public static TdbManifest ReadManifest(string tdbFile)
  {
    // The public overload only opens the archive to read it and disposes it again, so inspecting a
    // backup never writes anything.
    using var archive = ZipFile.OpenRead(tdbFile);
    return ReadManifest(archive);
  }

  static TdbManifest ReadManifest(ZipArchive archive)
  {
    // A backup without manifest.json is rejected with InvalidDataException before any entry is
    // read.
    var entry = archive.GetEntry("manifest.json")
      ?? throw new InvalidDataException(DataTexte.TrOr("Suite_BackupEntryMissing",
        "Eintrag {0} fehlt in der Sicherung.", "manifest.json"));
    using var stream = new StreamReader(entry.Open(), Encoding.UTF8);
    var manifest = TdbManifest.FromJson(stream.ReadToEnd());
    // Manifests up to format 2 are accepted; a higher FormatVersion means the backup was written
    // by a newer format and the read is refused.
    if (manifest.FormatVersion > 2)
      throw new InvalidDataException(DataTexte.TrOr("Suite_BackupTooNew",
        "Die Sicherung stammt aus einer neueren Programmfassung (Format {0}).", manifest.FormatVersion));
    return manifest;
  }

  /// <summary>
  /// Stellt die gewaehlten Bestandteile wieder her. <paramref name="components"/>
  /// wird ueber das Manifest ausgewaehlt: wiederhergestellt wird nur, was tatsaechlich
  /// in der Datei liegt (docs/backup-system.md, "Wiederherstellung").
  /// </summary>
  public static RestoreResult Restore(TdDatabase db, string tdbFile, ISet<TdbComponent> components, Action<ProgressStep>? progress = null)
  {
    var result = new RestoreResult();
    // The millisecond part keeps two restores started within the same second from sharing a work
    // folder.
    string workFolder = Path.Combine(TdbLocations.TempFolder, $"Restore-{DateTime.Now:yyyyMMdd-HHmmss-fff}");
    try
    {
      Directory.CreateDirectory(workFolder);

      using var archive = ZipFile.OpenRead(tdbFile);
      var manifest = ReadManifest(archive);

      // Nur Bestandteile, die die Datei tatsaechlich enthaelt; die Reihenfolge der
      // Enum-Werte haelt die Datenbank vor den Dateien wieder her.
      var chosen = (components ?? new HashSet<TdbComponent>()).Where(manifest.Contains).OrderBy(c => c).ToList();
      // When components is null the chosen list is empty, so nothing is restored and the run still
      // ends with Success true.
      TdbDiag.Write("TdbRestoreRunner: Wiederherstellung aus " + tdbFile + ": " + string.Join(", ", chosen));

      // Only Tracks, Routes and POIs live in the database; if none of them is chosen, no safety
      // copy is made and the live database is not touched.
      var databaseParts = chosen.Where(IsDatabaseComponent).ToList();
      if (databaseParts.Count > 0)
      {
        // A single Database step is reported for all database components together, before any
        // table is written.
        progress?.Invoke(new ProgressStep(null, Database: true));
        // Taken before any table is changed; stays null in the result when the live database file
        // does not exist.
        result.SafetyCopyPath = CreateSafetyCopy(db);

        // Die Datenbank der Sicherung komplett entpacken und ueber ATTACH lesend
        // zugreifen: so bleiben beide Datenbanken auf einer Verbindung ansprechbar.
        string databaseCopy = Path.Combine(workFolder, "DorsaTia.db");
        // Because the entry is required, a backup missing its database throws here before any
        // table is emptied.
        ExtractEntry(archive, "Database/DorsaTia.db", databaseCopy, required: true);
        // Must run before ExtractGpx, which reads attachment names from the restored rows.
        RestoreTables(db, databaseCopy, databaseParts, result);

        // Die Anhang-Ordner muessen vor dem Zurueckschreiben der Dateien bestehen.
        DatabaseFileHelper.EnsureFoldersCreated();

        // Tracks and Routes share one result line, "Gpx", whose count is the sum of both
        // extractions.
        if (databaseParts.Contains(TdbComponent.Tracks) || databaseParts.Contains(TdbComponent.Routes))
        {
          int files = 0;
          if (databaseParts.Contains(TdbComponent.Tracks))
          {
            progress?.Invoke(new ProgressStep(TdbComponent.Tracks, Database: false));
            files += ExtractGpx(db, archive, DatabaseFileKind.Track);
          }
          if (databaseParts.Contains(TdbComponent.Routes))
          {
            progress?.Invoke(new ProgressStep(TdbComponent.Routes, Database: false));
            files += ExtractGpx(db, archive, DatabaseFileKind.Route);
          }
          result.Lines.Add(new RestoreLine(RestoreLineKind.FilesRestored, "Gpx", files));
        }

        if (databaseParts.Contains(TdbComponent.POIs))
        {
          progress?.Invoke(new ProgressStep(TdbComponent.POIs, Database: false));
          // Both POI image prefixes go into the same POI folder, so equal file names from
          // POIArchive overwrite those from POIs; icons go to their own folder.
          int images = ExtractPrefix(archive, "Database/POIs/", DatabaseFileHelper.GetFolder(DatabaseFileKind.POI));
          images += ExtractPrefix(archive, "Database/POIArchive/", DatabaseFileHelper.GetFolder(DatabaseFileKind.POI));
          images += ExtractPrefix(archive, "Database/POIIcons/", TdPaths.PoiIconsFolder);
          result.Lines.Add(new RestoreLine(RestoreLineKind.FilesRestored, "PoiImages", images));
        }
      }

      if (chosen.Contains(TdbComponent.Settings))
      {
        progress?.Invoke(new ProgressStep(TdbComponent.Settings, Database: false));
        int files = 0;
        // settings.json is optional and is not written to disk here: its text is handed back in
        // RestoredSettingsJson and counted as one file.
        var settings = archive.GetEntry("Settings/settings.json");
        if (settings is not null)
        {
          using var reader = new StreamReader(settings.Open(), Encoding.UTF8);
          result.RestoredSettingsJson = reader.ReadToEnd();
          files++;
        }
        files += ExtractPrefix(archive, "Settings/Files/", TdbLocations.AppDataFolder);
        files += ExtractPrefix(archive, "Settings/Cache/", TdPaths.CacheFolder);
        result.Lines.Add(new RestoreLine(RestoreLineKind.FilesRestored, "Settings", files));
      }

      if (chosen.Contains(TdbComponent.RoutingProfiles))
      {
        progress?.Invoke(new ProgressStep(TdbComponent.RoutingProfiles, Database: false));
        // Current top-level *.json profiles are moved aside first, so profiles missing from the
        // backup do not remain next to the restored ones.
        MoveAside(result, TdbLocations.RoutingProfilesFolder, "*.json", "RoutingProfiles");
        // The marker file is removed before extraction, so it is present afterwards only if the
        // backup's RoutingProfiles entries contain it.
        string marker = Path.Combine(TdbLocations.RoutingProfilesFolder, "routingprofiles-speed-kmh.done");
        if (File.Exists(marker)) File.Delete(marker);
        int files = ExtractPrefix(archive, "RoutingProfiles/", TdbLocations.RoutingProfilesFolder);
        result.Lines.Add(new RestoreLine(RestoreLineKind.FilesRestored,
          "RoutingProfiles", files));
      }

      if (chosen.Contains(TdbComponent.Garage))
      {
        progress?.Invoke(new ProgressStep(TdbComponent.Garage, Database: false));
        // Only garage JSON files are moved aside; garage icons are written over the icons folder
        // without clearing it.
        MoveAside(result, TdbLocations.GarageFolder, "*.json", "Garage");
        int files = ExtractPrefix(archive, "Garage/Files/", TdbLocations.GarageFolder);
        files += ExtractPrefix(archive, "Garage/Icons/", TdPaths.IconsFolder);
        result.Lines.Add(new RestoreLine(RestoreLineKind.FilesRestored, "Garage", files));
      }

      result.Success = true;
      TdbDiag.Write("TdbRestoreRunner: Wiederherstellung abgeschlossen.");
    }
    catch (Exception ex)
    {
      result.Success = false;
      result.Error = ex.Message;
      TdbDiag.Write($"TdbRestoreRunner.Restore failed: {ex}");
    }
    finally
    {
      // Removes the extracted database copy as well, whether the run succeeded or failed.
      TdbBackupWriter.TryDeleteFolder(workFolder);
    }
    return result;
  }

  // ---- Datenbank --------------------------------------------------------

  public static bool IsDatabaseComponent(TdbComponent component) =>
    component == TdbComponent.Tracks || component == TdbComponent.Routes || component == TdbComponent.POIs;

  /// <summary>Sicherheitskopie der aktuellen Datenbank; gibt den Dateipfad zurueck.</summary>
  public static string CreateSafetyCopy(TdDatabase db)
  {
    // Returns null when there is no database file to copy, which leaves SafetyCopyPath null.
    if (!db.FileExists) return null!;
    // The name carries the time to the second, so a second safety copy within the same second goes
    // to the same path.
    var path = Path.Combine(TdPaths.BackupsFolder, $"DorsaTia.vor-wiederherstellung-{DateTime.Now:yyyyMMdd-HHmmss}.db");
    TdbBackupWriter.CopyDatabase(db, path);
    TdbDiag.Write("TdbRestoreRunner: Sicherheitskopie angelegt: " + path);
    return path;
  }

  static void RestoreTables(TdDatabase db, string databaseCopy, List<TdbComponent> components, RestoreResult result)
  {
    // Creates the schema when needed so the main tables exist for the DELETE and INSERT statements
    // below.
    if (!db.IsInitialized) db.EnsureSchemaCreated();
    using (var connection = db.OpenConnection())
    {
      // The path is embedded as a single-quoted SQL literal, so each apostrophe is doubled, for
      // example O'Brien becomes O''Brien.
      Execute(connection, $"ATTACH DATABASE '{databaseCopy.Replace("'", "''")}' AS backup");
      try
      {
        // All components run in one transaction: if any table fails, none of the deletions or
        // inserts are committed.
        using var transaction = connection.BeginTransaction();
        foreach (var component in components)
        {
          // Every table of a component is emptied first, in listed order; for POIs that is POIs,
          // POICategories, POITypes, and the inserts then run POITypes, POICategories, POIs.
          string[] tables = TablesOf(component);
          foreach (string table in tables)
            Execute(connection, $"DELETE FROM main.\"{table}\"", transaction);
          // Uebergeordnete Tabellen zuerst.
          foreach (string table in ((IEnumerable<string>)tables).Reverse())
          {
            // An empty list means the table exists in neither schema or in only one of them, which
            // is reported as a missing entry and aborts the transaction.
            var columns = CommonColumns(connection, table);
            if (columns.Count == 0) throw new InvalidDataException(DataTexte.TrOr("Suite_BackupEntryMissing", "Eintrag {0} fehlt in der Sicherung.", table));
            string list = string.Join(", ", columns.Select(c => $"\"{c}\""));
            Execute(connection, $"INSERT INTO main.\"{table}\" ({list}) SELECT {list} FROM backup.\"{table}\"", transaction);
            // Both counts are read inside the transaction after the insert; for example 120 backup
            // rows against 118 in main throws the row mismatch error.
            long copied = Scalar(connection, $"SELECT COUNT(*) FROM backup.\"{table}\"", transaction);
            long now = Scalar(connection, $"SELECT COUNT(*) FROM main.\"{table}\"", transaction);
            if (copied != now)
              throw new InvalidDataException(DataTexte.TrOr("Suite_BackupRowMismatch", "{0}: Sicherung {1} Zeilen, uebernommen {2} Zeilen.", table, copied, now));
            result.Lines.Add(new RestoreLine(RestoreLineKind.RowsRestored, table, (int)now));
          }
        }
        // Results lines are already added before the commit, but a failure throws and the caller
        // discards success through Success false.
        transaction.Commit();
      }
      finally
      {
        // Runs after the transaction is disposed, whether it committed or rolled back; a failed
        // DETACH is only logged, so it cannot hide an earlier exception.
        try { Execute(connection, "DETACH DATABASE backup"); }
        catch (Exception ex) { TdbDiag.Write("TdbRestoreRunner: DETACH failed: " + ex.Message); }
      }
    }
    // Clears Microsoft.Data.Sqlite connection pools after the connection is closed, so later
    // connections are opened anew.
    SqliteConnection.ClearAllPools();
  }

  /// <summary>
  /// Only database components reach this switch from Restore; any other value yields no tables.
  /// </summary>
  static string[] TablesOf(TdbComponent component) => component switch
  {
    TdbComponent.Tracks => ["Tracks"],
    TdbComponent.Routes => ["Routes"],
    TdbComponent.POIs => ["POIs", "POICategories", "POITypes"],
    _ => [],
  };

  /// <summary>
  /// Spalten, die in beiden Datenbanken vorkommen. Spalten, die es in dieser
  /// Fassung nicht mehr gibt, werden nicht uebernommen; das steht im Diagnoseprotokoll.
  /// </summary>
  static List<string> CommonColumns(SqliteConnection connection, string table)
  {
    // The intersection keeps the live table's column order. For example, backup A, B, C against
    // live A, B, D logs C, copies A and B, and leaves D to its default.
    var liveColumns = ReadColumns(connection, "main", table);
    var backupColumns = ReadColumns(connection, "backup", table);
    foreach (string removed in backupColumns.Where(c => !liveColumns.Contains(c)))
      TdbDiag.Write($"TdbRestoreRunner: {table}.{removed} existiert in dieser Programmfassung nicht und wird nicht uebernommen.");
    return liveColumns.Where(backupColumns.Contains).ToList();
  }

  static HashSet<string> ReadColumns(SqliteConnection connection, string schema, string table)
  {
    // Column names are compared without regard to case, so a column whose case differs between
    // versions still matches.
    var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    using var cmd = connection.CreateCommand();
    cmd.CommandText = $"PRAGMA {schema}.table_info(\"{table}\")";
    using var reader = cmd.ExecuteReader();
    while (reader.Read()) result.Add(Convert.ToString(reader["name"]) ?? "");
    return result;
  }

  /// <summary>
  /// With a transaction the statement joins it; without one, as for ATTACH and DETACH, it runs
  /// directly on the connection.
  /// </summary>
  static void Execute(SqliteConnection connection, string sql, SqliteTransaction? transaction = null)
  {
    using var cmd = connection.CreateCommand();
    cmd.Transaction = transaction;
    cmd.CommandText = sql;
    cmd.ExecuteNonQuery();
  }

  static long Scalar(SqliteConnection connection, string sql, SqliteTransaction? transaction = null)
  {
    using var cmd = connection.CreateCommand();
    cmd.Transaction = transaction;
    cmd.CommandText = sql;
    // COUNT(*) results are converted to long; the caller narrows them to int for the result lines.
    return Convert.ToInt64(cmd.ExecuteScalar());
  }

  // ---- Anhaenge und Ablage ----------------------------------------------

  static int ExtractGpx(TdDatabase db, ZipArchive archive, DatabaseFileKind kind)
  {
    // Tracks and Routes each extract the shared GpxArchive prefix into their own folder, filtered
    // by their own table's attachment names.
    string folder = DatabaseFileHelper.GetFolder(kind);
    int files = ExtractPrefix(archive, kind == DatabaseFileKind.Track ? "Database/Tracks/" : "Database/Routes/", folder);
    // Reads the rows already committed by RestoreTables; run earlier, it would see the pre-restore
    // rows.
    var wanted = ReadAttachmentNames(db, DatabaseFileHelper.TableOf(kind));
    // Archiv-Legacy wird nur entpackt, wenn eine Zeile den Namen fuehrt.
    files += ExtractPrefix(archive, "Database/GpxArchive/", folder, name => wanted.Contains(name));
    return files;
  }

  /// <summary>Dateinamen, die die wiederhergestellten Zeilen im Feld Attachment fuehren.</summary>
  static HashSet<string> ReadAttachmentNames(TdDatabase db, string table)
  {
    // Matching is without regard to case, and the filter compares against the entry's file name
    // only, not its path.
    var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    // Opens its own connection, separate from the one RestoreTables used.
    using var connection = db.OpenConnection();
    using var cmd = connection.CreateCommand();
    cmd.CommandText = $"SELECT \"Attachment\" FROM main.\"{table}\" WHERE \"Attachment\" IS NOT NULL AND \"Attachment\" <> ''";
    using var reader = cmd.ExecuteReader();
    while (reader.Read())
    {
      // Each stored value is normalized first; values the helper turns into null are skipped.
      string? value = DatabaseFileHelper.ToAttachmentValue(Convert.ToString(reader[0]));
      if (value is not null) result.Add(value);
    }
    return result;
  }

  /// <summary>Einen Eintrag nach <paramref name="targetFile"/> entpacken; fehlt er und ist er nicht verlangt, bleibt die Datei unveraendert.</summary>
  static bool ExtractEntry(ZipArchive archive, string entryName, string targetFile, bool required)
  {
    var entry = archive.GetEntry(entryName);
    if (entry is null)
    {
      // A missing optional entry returns false and leaves any existing target file as it was.
      if (required) throw new InvalidDataException(DataTexte.TrOr("Suite_BackupEntryMissing", "Eintrag {0} fehlt in der Sicherung.", entryName));
      return false;
    }
    string folder = Path.GetDirectoryName(targetFile)!;
    if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
    // An existing target file is replaced.
    entry.ExtractToFile(targetFile, overwrite: true);
    return true;
  }

  /// <summary>
  /// Entpackt alle Eintraege unter <paramref name="prefix"/> nach
  /// <paramref name="targetFolder"/>. Eintraege mit unzulaessigem Pfad werden
  /// uebersprungen, anstatt die Sicherung abzubrechen (backup-system.md).
  /// </summary>
  static int ExtractPrefix(ZipArchive archive, string prefix, string targetFolder, Func<string, bool>? nameFilter = null)
  {
    int restored = 0;
    foreach (var entry in archive.Entries)
    {
      // The prefix is compared without regard to case, so "database/pois/" entries also match.
      if (!entry.FullName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) continue;
      // Directory entries have an empty Name and produce no file.
      if (string.IsNullOrEmpty(entry.Name)) continue; // Ordnereintrag
      if (nameFilter is not null && !nameFilter(entry.Name)) continue;
      // A null target means the entry's path is not accepted under the target folder; it is logged
      // and skipped without aborting the restore.
      string? target = TdbEntries.ToSafeTargetPath(entry.FullName, prefix, targetFolder);
      if (target is null)
      {
        TdbDiag.Write("TdbRestoreRunner: Eintrag " + entry.FullName + " uebersprungen (unzulaessiger Pfad).");
        continue;
      }
      string folder = Path.GetDirectoryName(target)!;
      if (!string.IsNullOrEmpty(folder)) Directory.CreateDirectory(folder);
      // Nur Dateien zurueck: eine gleichnamige vorhandene Datei wird ueberschrieben,
      // alles andere der aktuellen Ablage bleibt (backup-system.md).
      entry.ExtractToFile(target, overwrite: true);
      // Only files actually written are counted; skipped and filtered entries are not.
      restored++;
    }
    return restored;
  }

  /// <summary>
  /// Vorhandene Dateien werden vor dem Zurueckschreiben nicht geloescht, sondern
  /// unter "Backups\vor-wiederherstellung-..." beiseitegelegt; das Ergebnis nennt
  /// den Ordner.
  /// </summary>
  static void MoveAside(RestoreResult result, string folder, string pattern, string bereich)
  {
    // Nothing is moved when the folder is missing or holds no matching top-level file, and
    // MovedAsideFolder then stays unchanged.
    if (!Directory.Exists(folder)) return;
    string[] leftovers = Directory.GetFiles(folder, pattern, SearchOption.TopDirectoryOnly);
    if (leftovers.Length == 0) return;
    // Set only once per restore, so routing profiles and garage files end up in separate
    // subfolders of the same timestamped folder.
    result.MovedAsideFolder ??= Path.Combine(TdPaths.BackupsFolder, $"vor-wiederherstellung-{DateTime.Now:yyyyMMdd-HHmmss}");
    string destination = Path.Combine(result.MovedAsideFolder, bereich);
    Directory.CreateDirectory(destination);
    foreach (string file in leftovers)
    {
      // A file that cannot be moved is logged and left in place; the loop continues with the next
      // file.
      try { File.Move(file, Path.Combine(destination, Path.GetFileName(file)), overwrite: true); }
      catch (Exception ex) { TdbDiag.Write($"TdbRestoreRunner.MoveAside({file}) failed: {ex.Message}"); }
    }
    TdbDiag.Write($"TdbRestoreRunner: {leftovers.Length} Datei(en) aus {bereich} beiseitegeraeumt nach {destination}");
  }

  // ---- Fortschritt -------------------------------------------------------

  /// <summary>
  /// Ein Fortschrittsschritt. <see cref="Database"/> wird gemeldet, sobald
  /// Datenbankzeilen zurueckgeschrieben werden, nicht einzeln fuer
  /// Tracks, Routen und POIs.
  /// </summary>
  /// <param name="Component">Der Bestandteil, der gerade wiederhergestellt wird.</param>
  /// <param name="Database">Gesetzt, wenn Datenbankzeilen verarbeitet werden.</param>
  public readonly record struct ProgressStep(TdbComponent? Component, bool Database);
}
