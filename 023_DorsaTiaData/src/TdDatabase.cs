using Microsoft.Data.Sqlite;
using DorsaTia.Data.Repositories;

namespace DorsaTia.Data;

/// <summary>
/// SQLite-backed store of Dorsatia. The database lives in the
/// user's own folder and can be backed up by copying one file.
///
/// Schema, seed and connection all live here and nowhere else.
/// </summary>
public sealed class TdDatabase {
    /// <summary>The schema version written to <c>user_version</c>.</summary>
    public const int SchemaVersion = 1;

    /// <summary>
    /// Runs as one multi-statement command. IF NOT EXISTS lets it run again on an existing file,
    /// but it never alters a table that already exists, so a column added here reaches only new
    /// databases. NOCASE makes equality, sorting and the indexes on those text columns ignore ASCII
    /// case. POITypeId and POICategoryId are plain int columns with no REFERENCES clause.
    /// </summary>
    public const string SchemaDdl =
        "CREATE TABLE IF NOT EXISTS \"POICategories\" (\r\n" +
        "    \"Id\" INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,\r\n" +
        "    \"Name\" nvarchar COLLATE NOCASE,\r\n" +
        "    \"ThumbnailName\" nvarchar COLLATE NOCASE\r\n" +
        ");\r\n" +
        "CREATE TABLE IF NOT EXISTS \"POIs\" (\r\n" +
        "    \"Id\" INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,\r\n" +
        "    \"GUID\" nvarchar COLLATE NOCASE,\r\n" +
        "    \"Identifier\" nvarchar COLLATE NOCASE,\r\n" +
        "    \"Name\" nvarchar COLLATE NOCASE,\r\n" +
        "    \"Address\" nvarchar COLLATE NOCASE,\r\n" +
        "    \"POITypeId\" int,\r\n" +
        "    \"POICategoryId\" int,\r\n" +
        "    \"Description\" nvarchar COLLATE NOCASE,\r\n" +
        "    \"Comment\" nvarchar COLLATE NOCASE,\r\n" +
        "    \"Phone\" nvarchar COLLATE NOCASE,\r\n" +
        "    \"Source\" nvarchar COLLATE NOCASE,\r\n" +
        "    \"WebSite\" nvarchar COLLATE NOCASE,\r\n" +
        "    \"ExifInfo\" nvarchar COLLATE NOCASE,\r\n" +
        "    \"Latitude\" float,\r\n" +
        "    \"Longitude\" float,\r\n" +
        "    \"Elevation\" float,\r\n" +
        "    \"OriginalPathname\" nvarchar COLLATE NOCASE,\r\n" +
        "    \"Attachment\" nvarchar COLLATE NOCASE,\r\n" +
        "    \"Rating\" int,\r\n" +
        "    \"HashTags\" nvarchar COLLATE NOCASE\r\n" +
        ");\r\n" +
        "CREATE TABLE IF NOT EXISTS \"POITypes\" (\r\n" +
        "    \"Id\" INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,\r\n" +
        "    \"Name\" nvarchar COLLATE NOCASE,\r\n" +
        "    \"ThumbnailName\" nvarchar COLLATE NOCASE\r\n" +
        ");\r\n" +
        "CREATE TABLE IF NOT EXISTS \"Routes\" (\r\n" +
        "    \"Id\" INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,\r\n" +
        "    \"GUID\" nvarchar COLLATE NOCASE,\r\n" +
        "    \"Identifier\" nvarchar COLLATE NOCASE,\r\n" +
        "    \"Name\" nvarchar COLLATE NOCASE,\r\n" +
        "    \"Attachment\" nvarchar COLLATE NOCASE,\r\n" +
        "    \"Description\" nvarchar COLLATE NOCASE,\r\n" +
        "    \"Source\" nvarchar COLLATE NOCASE,\r\n" +
        "    \"WebSite\" nvarchar COLLATE NOCASE,\r\n" +
        "    \"Start\" datetime,\r\n" +
        "    \"End\" datetime,\r\n" +
        "    \"DurationHours\" float,\r\n" +
        "    \"Distance\" float,\r\n" +
        "    \"StartLatitude\" float,\r\n" +
        "    \"StartLongitude\" float,\r\n" +
        "    \"EndLatitude\" float,\r\n" +
        "    \"EndLongitude\" float,\r\n" +
        "    \"PointCount\" int,\r\n" +
        "    \"Rating\" int,\r\n" +
        "    \"TopSpeed\" float,\r\n" +
        "    \"AverageSpeed\" float,\r\n" +
        "    \"Curves\" float,\r\n" +
        "    \"Curviness\" float,\r\n" +
        "    \"Difficulty\" int,\r\n" +
        "    \"DifficultyDisplayText\" nvarchar COLLATE NOCASE,\r\n" +
        "    \"ElevationMax\" float,\r\n" +
        "    \"ElevationDeltaTotal\" float,\r\n" +
        "    \"ElevationDeltaUp\" float,\r\n" +
        "    \"ElevationDeltaDown\" float,\r\n" +
        "    \"HashTags\" nvarchar COLLATE NOCASE\r\n" +
        ");\r\n" +
        "CREATE TABLE IF NOT EXISTS \"SupportedVersions\" (\r\n" +
        "    \"Id\" INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,\r\n" +
        "    \"Version\" nvarchar COLLATE NOCASE NOT NULL\r\n" +
        ");\r\n" +
        "CREATE TABLE IF NOT EXISTS \"Tracks\" (\r\n" +
        "    \"Id\" INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,\r\n" +
        "    \"GUID\" nvarchar COLLATE NOCASE,\r\n" +
        "    \"Identifier\" nvarchar COLLATE NOCASE,\r\n" +
        "    \"Name\" nvarchar COLLATE NOCASE,\r\n" +
        "    \"Attachment\" nvarchar COLLATE NOCASE,\r\n" +
        "    \"Description\" nvarchar COLLATE NOCASE,\r\n" +
        "    \"Source\" nvarchar COLLATE NOCASE,\r\n" +
        "    \"WebSite\" nvarchar COLLATE NOCASE,\r\n" +
        "    \"Start\" datetime,\r\n" +
        "    \"End\" datetime,\r\n" +
        "    \"DurationHours\" float,\r\n" +
        "    \"Distance\" float,\r\n" +
        "    \"TopSpeed\" float,\r\n" +
        "    \"AverageSpeed\" float,\r\n" +
        "    \"Curves\" float,\r\n" +
        "    \"Curviness\" float,\r\n" +
        "    \"Difficulty\" int,\r\n" +
        "    \"DifficultyDisplayText\" nvarchar COLLATE NOCASE,\r\n" +
        "    \"ElevationMax\" float,\r\n" +
        "    \"ElevationDeltaTotal\" float,\r\n" +
        "    \"ElevationDeltaUp\" float,\r\n" +
        "    \"ElevationDeltaDown\" float,\r\n" +
        "    \"StartLatitude\" float,\r\n" +
        "    \"StartLongitude\" float,\r\n" +
        "    \"EndLatitude\" float,\r\n" +
        "    \"EndLongitude\" float,\r\n" +
        "    \"PointCount\" int,\r\n" +
        "    \"Rating\" int,\r\n" +
        "    \"HashTags\" nvarchar COLLATE NOCASE\r\n" +
        ");\r\n" +
        "CREATE INDEX IF NOT EXISTS \"IDX_Name\" ON \"POIs\" (\"Name\");\r\n" +
        "CREATE INDEX IF NOT EXISTS \"IDX_Latitude\" ON \"POIs\" (\"Latitude\");\r\n" +
        "CREATE INDEX IF NOT EXISTS \"IDX_Longitude\" ON \"POIs\" (\"Longitude\");";

    public string FilePath { get; }

    /// <summary>
    /// A null path resolves through TdPaths.DatabaseFilePath, which reads DataFolder right away. It
    /// therefore throws here under a test run that has no override.
    /// </summary>
    public TdDatabase(string? filePath = null) {
        FilePath = filePath ?? TdPaths.DatabaseFilePath;
        Pois = new PoiRepository(this);
        PoiTypes = new PoiTypeRepository(this);
        PoiCategories = new PoiCategoryRepository(this);
        Tracks = new TrackRepository(this);
        Routes = new RouteRepository(this);
    }

    public PoiRepository Pois { get; }
    public PoiTypeRepository PoiTypes { get; }
    public PoiCategoryRepository PoiCategories { get; }
    public TrackRepository Tracks { get; }
    public RouteRepository Routes { get; }

    /// <summary>
    /// Wird bei jeder Änderung ausgelöst.
    /// </summary>
    public event Action<DatabaseChange>? Changed;

    /// <summary>
    /// Handlers run synchronously on the caller's thread. If one throws, the exception reaches the
    /// caller and later handlers do not run.
    /// </summary>
    internal void RaiseChanged(DatabaseChange change) => Changed?.Invoke(change);

    // ------------------------------------------------------------------ connection

    public bool FileExists => File.Exists(FilePath);

    /// <summary>
    /// Returns false for a missing file without opening it. Otherwise it returns true only when the
    /// SupportedVersions table exists, and that table comes from SchemaDdl. Any failure while
    /// opening or querying is traced and reported as false.
    /// </summary>
    public bool IsInitialized {
        get {
            if (!FileExists) { return false; }
            try {
                using SqliteConnection conn = OpenConnection();
                using SqliteCommand cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='SupportedVersions'";
                return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
            } catch (Exception ex) {
                System.Diagnostics.Trace.WriteLine($"TdDatabase.IsInitialized failed: {ex}");
                return false;
            }
        }
    }

    /// <summary>
    /// Built again on each read. DefaultTimeout is the command timeout in seconds. Pooling lets the
    /// many short-lived connections opened here reuse native handles.
    /// </summary>
    public string ConnectionString {
        get {
            return new SqliteConnectionStringBuilder {
                DataSource = FilePath,
                Mode = SqliteOpenMode.ReadWriteCreate,
                Cache = SqliteCacheMode.Default,
                Pooling = true,
                DefaultTimeout = 30,
                ForeignKeys = true
            }.ToString();
        }
    }

    /// <summary>
    /// Opens a connection with the pragmas Dorsatia needs:
    /// WAL, a busy timeout and foreign keys.
    /// </summary>
    public SqliteConnection OpenConnection() {
        // Creates the database folder so that ReadWriteCreate can make a new file there.
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        SqliteConnection conn = new(ConnectionString);
        conn.Open();
        // Own LIKE, registered for the two- and the three-argument form.
        conn.CreateFunction<string, string, bool?>("like", SqliteLike.Invoke, isDeterministic: true);
        conn.CreateFunction<string, string, string, bool?>("like", SqliteLike.Invoke, isDeterministic: true);
        using (SqliteCommand cmd = conn.CreateCommand()) {
            // journal_mode=WAL is stored in the file and stays once set. busy_timeout makes a
            // locked database wait up to 5000 ms before failing. foreign_keys repeats the
            // connection-string setting.
            cmd.CommandText = "PRAGMA journal_mode=WAL; PRAGMA busy_timeout=5000; PRAGMA foreign_keys=ON;";
            cmd.ExecuteNonQuery();
        }
        // The caller owns the open connection and must dispose of it.
        return conn;
    }

    // ------------------------------------------------------------------ create / seed

    /// <summary>
    /// Legt die Datenbank an oder holt sie auf die aktuelle Version.
    ///
    /// Läuft beim Start – für eine frische Installation genauso wie nach jedem
    /// Update. Beide Schritte sind idempotent: einmal aufgesetzt, wird nichts
    /// mehr geschrieben.
    /// </summary>
    public void EnsureCreated(
        Func<string, string>? localize = null,
        Action<string>? copyDefaultIcon = null,
        string? appVersion = null) {
        // Order matters: seeding counts and inserts rows in tables that exist only after the
        // schema step.
        EnsureSchemaCreated();
        SeedIfEmpty(localize, copyDefaultIcon, appVersion);
    }

    /// <summary>
    /// Nur Tables und Indizes, samt <c>user_version</c>. Keine Daten.
    /// </summary>
    public void EnsureSchemaCreated() {
        using SqliteConnection conn = OpenConnection();
        using SqliteTransaction tx = conn.BeginTransaction();
        // The DDL and user_version share one transaction, so a failure leaves neither applied.
        using (SqliteCommand cmd = conn.CreateCommand()) {
            cmd.Transaction = tx;
            cmd.CommandText = SchemaDdl;
            cmd.ExecuteNonQuery();
        }
        using (SqliteCommand version = conn.CreateCommand()) {
            version.Transaction = tx;
            version.CommandText = $"PRAGMA user_version = {SchemaVersion};";
            version.ExecuteNonQuery();
        }
        tx.Commit();
    }

    /// <summary>Single-read <c>user_version</c> probe — uses the SQLite pragma, not a COUNT query.</summary>
    public int ReadUserVersion() {
        using SqliteConnection conn = OpenConnection();
        using SqliteCommand cmd = conn.CreateCommand();
        // A file the schema step has not touched yet returns 0, since SQLite starts user_version
        // at 0.
        cmd.CommandText = "PRAGMA user_version;";
        return Convert.ToInt32(cmd.ExecuteScalar());
    }

    /// <summary>
    /// Legt Grundtypen/-kategorien an, wenn sie noch fehlen, und vermerkt die
    /// Versionen in <c>SupportedVersions</c>, falls die Tabelle leer ist.
    /// </summary>
    /// <param name="localize">übersetzt die Lokalisierungsschlüssel — in der Datenbank liegt der Name</param>
    /// <param name="copyDefaultIcon">kopiert das mitgelieferte Piktogramm von der Anwendung in den Datenordner</param>
    /// <param name="appVersion">Versionsangabe, die in <c>SupportedVersions</c> steht</param>
    public void SeedIfEmpty(
        Func<string, string>? localize = null,
        Action<string>? copyDefaultIcon = null,
        string? appVersion = null) {
        // Without a translator, the stored names are the English ones from DefaultPoiData.
        localize ??= DefaultPoiData.EnglishName;

        // A table is seeded only while it has no rows at all, so one existing row, even a user's
        // own, skips every default. Entries are inserted sorted by localized name in the current
        // culture, so the Ids follow that order. Under English, ALLANEX gets the first Id and Bing
        // Maps the second.
        if (PoiTypes.Count() == 0) {
            foreach ((string key, string icon) in DefaultPoiData.Types.OrderBy((t) => localize(t.Key), StringComparer.CurrentCulture)) {
                string name = localize(key);
                if (PoiTypes.FindByName(name) is null) {
                    // The icon is copied before the row is written. The row stores a null
                    // thumbnail if the file is still missing afterwards.
                    string? thumb = EnsureIcon(icon, copyDefaultIcon);
                    // Rows go in one at a time without a shared transaction. If an insert throws,
                    // the rows already written stay, and the table, now non-empty, is not seeded
                    // again on the next start.
                    PoiTypes.Insert(new DorsaTia.Data.Entities.POIType { Name = name, ThumbnailName = thumb });
                }
            }
        }
        if (PoiCategories.Count() == 0) {
            foreach ((string key, string icon) in DefaultPoiData.Categories.OrderBy((c) => localize(c.Key), StringComparer.CurrentCulture)) {
                string name = localize(key);
                if (PoiCategories.FindByName(name) is null) {
                    string? thumb = EnsureIcon(icon, copyDefaultIcon);
                    PoiCategories.Insert(new DorsaTia.Data.Entities.POICategory { Name = name, ThumbnailName = thumb });
                }
            }
        }
        // Version nur vermerken, wenn noch keine eingetragen ist.
        using SqliteConnection conn = OpenConnection();
        using (SqliteCommand check = conn.CreateCommand()) {
            check.CommandText = "SELECT COUNT(*) FROM SupportedVersions";
            // Any existing version row ends the method here. appVersion is then ignored, so a
            // later start with another version adds no row.
            if (Convert.ToInt32(check.ExecuteScalar()) > 0) { return; }
        }
        using SqliteCommand ins = conn.CreateCommand();
        ins.CommandText = "INSERT INTO SupportedVersions (Version) VALUES (@v)";
        // Bound as a parameter. Without appVersion, the fixed fallback text is stored.
        ins.Parameters.AddWithValue("@v", appVersion ?? "8.0.0");
        ins.ExecuteNonQuery();
    }

    /// <summary>
    /// Holt das Piktogramm aus der Anwendung in den Datenordner und liefert den im Datensatz zu vermerkenden
    /// Dateinamen — nur wenn er danach auch tatsächlich dort steht, sonst <see langword="null"/>.
    /// </summary>
    /// <param name="icon">Dateiname des Symbols</param>
    /// <param name="copyDefaultIcon">Kopierer, kopiert das Symbol aus dem laufenden Programm ins Datenverzeichnis</param>
    private static string? EnsureIcon(string icon, Action<string>? copyDefaultIcon) {
        // An exception from the copier is traced and ignored, so one failed icon does not stop
        // seeding. A null copier skips the copy but the existence check below still runs.
        try { copyDefaultIcon?.Invoke(icon); }
        catch (Exception ex) { System.Diagnostics.Trace.WriteLine($"TdDatabase.EnsureIcon({icon}) failed: {ex.Message}"); }

        // The file counts if it is in either Icons or Icons/POI. Reading these two getters also
        // creates both folders.
        return File.Exists(Path.Combine(TdPaths.IconsFolder, icon)) || File.Exists(Path.Combine(TdPaths.PoiIconsFolder, icon))
            ? icon : null;
    }

    // ------------------------------------------------------------------ queries

    public List<string> ListSupportedVersions() {
        List<string> result = new();
        using SqliteConnection conn = OpenConnection();
        using SqliteCommand cmd = conn.CreateCommand();
        // Id order is insertion order, so the first recorded version comes first.
        cmd.CommandText = "SELECT Version FROM SupportedVersions ORDER BY Id";
        using SqliteDataReader reader = cmd.ExecuteReader();
        while (reader.Read()) { result.Add(reader.GetString(0)); }
        return result;
    }

    /// <summary>
    /// Table names are quoted into the SQL because identifiers cannot be bound as parameters. They
    /// come only from the fixed TableNames array, and the result keys follow it.
    /// </summary>
    public Dictionary<string, long> CountRows() {
        var result = new Dictionary<string,long>();
        using SqliteConnection conn = OpenConnection();
        foreach (string table in TableNames) {
            using SqliteCommand cmd = conn.CreateCommand();
            cmd.CommandText = $"SELECT COUNT(*) FROM \"{table}\"";
            result[table] = Convert.ToInt64(cmd.ExecuteScalar());
        }
        return result;
    }

    public string IntegrityCheck() {
        using SqliteConnection conn = OpenConnection();
        using SqliteCommand cmd = conn.CreateCommand();
        cmd.CommandText = "PRAGMA integrity_check;";
        // ExecuteScalar keeps only the first row: "ok" for a healthy file, otherwise only the
        // first reported problem.
        return Convert.ToString(cmd.ExecuteScalar()) ?? "";
    }

    /// <summary>
    /// Once its sqlite_sequence row is gone, an AUTOINCREMENT table takes its next Id from its
    /// current largest Id. An emptied Tracks table gives Id 1 again; one whose highest remaining Id
    /// is 40 gives 41.
    /// </summary>
    public void ResetAutoIncrementCounters() {
        using SqliteConnection conn = OpenConnection();
        using SqliteCommand cmd = conn.CreateCommand();
        cmd.CommandText = "DELETE FROM sqlite_sequence WHERE name IN ('Tracks','Routes','POIs','POITypes','POICategories','SupportedVersions')";
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Rewrites the whole file to reclaim free pages. VACUUM cannot run inside a transaction, and
    /// this fresh connection has none open.
    /// </summary>
    public void Vacuum() {
        using SqliteConnection conn = OpenConnection();
        using SqliteCommand cmd = conn.CreateCommand();
        cmd.CommandText = "VACUUM;";
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// The order in which CountRows queries the tables and fills its result.
    /// </summary>
    public static readonly string[] TableNames = { "SupportedVersions", "Tracks", "Routes", "POITypes", "POICategories", "POIs" };
}
