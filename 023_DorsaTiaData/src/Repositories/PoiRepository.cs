/*
 * Reads and writes rows of the POIs table in SQLite and turns them into POI objects. Every method
 * opens its own connection from the shared TdDatabase. Reads go through Query, which also attaches
 * the POI type and category objects. Writes bind every column from the POI through Bind and then
 * report a change through RaiseChanged, either one event per row or one Bulk event. Deletes can
 * also remove attachment files from disk, but only once no remaining row still refers to that
 * file.
 */
using Microsoft.Data.Sqlite;
using DorsaTia.Data.Entities;

namespace DorsaTia.Data.Repositories;

public sealed class PoiRepository
{
    /// <summary>
    /// The order of these columns sets the ordinals that Read uses (Id at 0, HashTags at 19), so
    /// adding or reordering a column means changing Read to match.
    /// </summary>
    private const string Columns = "Id, GUID, Identifier, Name, Address, POITypeId, POICategoryId, Description, Comment, Phone, Source, WebSite, ExifInfo, Latitude, Longitude, Elevation, OriginalPathname, Attachment, Rating, HashTags";

    private readonly TdDatabase _db;
    internal PoiRepository(TdDatabase db) { _db = db; }

    public int Count(string? where = null, IReadOnlyDictionary<string, object?>? parameters = null)
    {
        using var conn = _db.OpenConnection();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT COUNT(*) FROM POIs" + (string.IsNullOrWhiteSpace(where) ? "" : " WHERE " + where);
        AddParameters(cmd, parameters);
        return Convert.ToInt32(cmd.ExecuteScalar());
    }

    public List<POI> GetAll(int? limit = null) => Query(where: null, orderBy: "Name COLLATE NOCASE", limit: limit);

    public POI? Get(int id)
        => Query("Id=@id", new Dictionary<string, object?> { ["@id"] = id }).FirstOrDefault();

    public POI? GetByGuid(string guid)
        => Query("GUID=@g", new Dictionary<string, object?> { ["@g"] = guid }).FirstOrDefault();

    /// <summary>
    /// Ids are made distinct and sent in IN lists of at most 500. For example, 1200 ids give three
    /// queries of 500, 500 and 200 ids. Each query is sorted by name, so the combined list is
    /// sorted only within each chunk. An empty input returns an empty list without touching the
    /// database.
    /// </summary>
    public List<POI> GetByIds(IEnumerable<int> ids)
    {
        var list = ids.Distinct().ToList();
        if (list.Count == 0) return [];
        var result = new List<POI>();
        foreach (var part in list.Chunk(500))
            result.AddRange(Query("Id IN (" + string.Join(",", part) + ")"));
        return result;
    }

    /// <summary>
    /// Both ranges use BETWEEN, so points lying exactly on an edge are included. The west value
    /// must not be greater than the east value, or no longitude matches.
    /// </summary>
    public List<POI> GetInBounds(GeoBounds b, int? limit = null)
        => Query("Latitude BETWEEN @s AND @n AND Longitude BETWEEN @w AND @e",
                 new Dictionary<string, object?> { ["@s"] = b.South, ["@n"] = b.North, ["@w"] = b.West, ["@e"] = b.East },
                 limit: limit);

    public List<POI> GetByType(int typeId)
        => Query("POITypeId=@t", new Dictionary<string, object?> { ["@t"] = typeId });

    public List<POI> GetByCategory(int categoryId)
        => Query("POICategoryId=@c", new Dictionary<string, object?> { ["@c"] = categoryId });

    /// <summary>
    /// Returns only the ids, in the order SQLite yields them, with no type or category lookup. An
    /// empty or whitespace where string returns every id.
    /// </summary>
    public List<int> QueryIds(string where, IReadOnlyDictionary<string, object?>? parameters = null)
    {
        var ids = new List<int>();
        using var conn = _db.OpenConnection();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT Id FROM POIs" + (string.IsNullOrWhiteSpace(where) ? "" : " WHERE " + where);
        AddParameters(cmd, parameters);
        using var r = cmd.ExecuteReader();
        while (r.Read()) ids.Add(r.GetInt32(0));
        return ids;
    }

    public HashSet<int> UsedTypeIds() => DistinctIds("POITypeId");
    public HashSet<int> UsedCategoryIds() => DistinctIds("POICategoryId");

    /// <summary>
    /// The column name is interpolated, not bound, and both callers pass fixed column names. Rows
    /// where the column is NULL are skipped.
    /// </summary>
    private HashSet<int> DistinctIds(string column)
    {
        var set = new HashSet<int>();
        using var conn = _db.OpenConnection();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = $"SELECT DISTINCT {column} FROM POIs WHERE {column} IS NOT NULL";
        using var r = cmd.ExecuteReader();
        while (r.Read()) set.Add(r.GetInt32(0));
        return set;
    }

    /// <summary>
    /// Each call first loads all POI types and categories into dictionaries keyed by id. Each POI
    /// read can then get its POIType and POICategory without a further query.
    /// </summary>
    public List<POI> Query(string? where, IReadOnlyDictionary<string, object?>? parameters = null, string? orderBy = "Name COLLATE NOCASE", int? limit = null)
    {
        var types = _db.PoiTypes.GetAll().ToDictionary(t => t.Id);
        var cats = _db.PoiCategories.GetAll().ToDictionary(c => c.Id);
        var list = new List<POI>();
        using var conn = _db.OpenConnection();
        using var cmd = conn.CreateCommand();
        // The where, orderBy and limit parts are each left out when blank or null. Passing orderBy
        // null therefore returns rows in SQLite's own order.
        cmd.CommandText = "SELECT " + Columns + " FROM POIs" + (string.IsNullOrWhiteSpace(where) ? "" : " WHERE " + where)
                          + (string.IsNullOrWhiteSpace(orderBy) ? "" : " ORDER BY " + orderBy)
                          + (limit is { } n ? " LIMIT " + n : "");
        AddParameters(cmd, parameters);
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            var p = Read(reader);
            // If the stored type or category id has no matching row, the navigation property is
            // left unset while the id itself stays on the POI.
            if (p.POITypeId is { } ti && types.TryGetValue(ti, out var pt)) p.POIType = pt;
            if (p.POICategoryId is { } ci && cats.TryGetValue(ci, out var pc)) p.POICategory = pc;
            list.Add(p);
        }
        return list;
    }

    /// <summary>
    /// A null or empty identifier returns false without running a query.
    /// </summary>
    public bool ExistsByIdentifier(string identifier)
        => !string.IsNullOrEmpty(identifier) && Count("Identifier=@i", new Dictionary<string, object?> { ["@i"] = identifier }) > 0;

    public bool ExistsByGuid(string guid)
        => !string.IsNullOrEmpty(guid) && Count("GUID=@g", new Dictionary<string, object?> { ["@g"] = guid }) > 0;

    /// <summary>
    /// Finds an existing POI with the same name and exact coordinates.
    /// </summary>
    public POI? FindDuplicate(string? name, double? lat, double? lon)
    {
        // Only the name is trimmed, and matching is exact, with case and full coordinate
        // precision. FindDuplicates uses looser rules than this.
        if (string.IsNullOrWhiteSpace(name) || lat == null || lon == null) return null;
        return Query("Name=@n AND Latitude=@la AND Longitude=@lo",
            new Dictionary<string, object?> { ["@n"] = name.Trim(), ["@la"] = lat.Value, ["@lo"] = lon.Value },
            orderBy: "Id", limit: 1).FirstOrDefault();
    }

    /// <summary>
    /// Loads every POI and groups them in memory by trimmed upper-case name and coordinates rounded
    /// to 6 decimals. For example, latitudes 48.1234564 and 48.1234561 both round to 48.123456 and
    /// fall in the same group. POIs without a name or a location are left out. Only groups of two
    /// or more are returned, each sorted by Id.
    /// </summary>
    public List<List<POI>> FindDuplicates()
        => Query(where: null, orderBy: "Id")
            .Where(p => !string.IsNullOrWhiteSpace(p.Name) && p.HasLocation)
            .GroupBy(p => (Name: p.Name!.Trim().ToUpperInvariant(), Lat: Math.Round(p.Latitude!.Value, 6), Lon: Math.Round(p.Longitude!.Value, 6)))
            .Where(g => g.Count() > 1)
            .Select(g => g.OrderBy(p => p.Id).ToList())
            .ToList();

    /// <summary>
    /// Columns with the leading "Id, " removed, so the list starts at GUID. Its order must match
    /// the VALUES placeholders in the insert statements.
    /// </summary>
    private static readonly string InsertColumns = Columns.Substring("Id, ".Length);

    /// <summary>
    /// A blank GUID is filled in before binding, so the caller's object receives it. The id that
    /// SQLite assigns comes from the trailing SELECT last_insert_rowid() and is written back to
    /// p.Id.
    /// </summary>
    public void Insert(POI p)
    {
        if (string.IsNullOrWhiteSpace(p.GUID)) p.GUID = Guid.NewGuid().ToString();
        using var conn = _db.OpenConnection();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "INSERT INTO POIs (" + InsertColumns + ") VALUES (@GUID, @Identifier, @Name, @Address, @POITypeId, @POICategoryId, @Description, @Comment, @Phone, @Source, @WebSite, @ExifInfo, @Latitude, @Longitude, @Elevation, @OriginalPathname, @Attachment, @Rating, @HashTags); SELECT last_insert_rowid();";
        Bind(cmd, p);
        p.Id = Convert.ToInt32(cmd.ExecuteScalar());
        _db.RaiseChanged(new DatabaseChange("POIs", DatabaseChangeKind.Inserted, p.Id));
    }

    /// <summary>
    /// All rows go in one transaction, and one command is reused for every row. If a row throws,
    /// the transaction is disposed without Commit, but the earlier POI objects keep the GUIDs and
    /// ids already written to them.
    /// </summary>
    public int InsertMany(IEnumerable<POI> pois)
    {
        int count = 0;
        using var conn = _db.OpenConnection();
        using var tx = conn.BeginTransaction();
        using var cmd = conn.CreateCommand();
        cmd.Transaction = tx;
        cmd.CommandText = "INSERT INTO POIs (" + InsertColumns + ") VALUES (@GUID, @Identifier, @Name, @Address, @POITypeId, @POICategoryId, @Description, @Comment, @Phone, @Source, @WebSite, @ExifInfo, @Latitude, @Longitude, @Elevation, @OriginalPathname, @Attachment, @Rating, @HashTags); SELECT last_insert_rowid();";
        foreach (var p in pois)
        {
            if (string.IsNullOrWhiteSpace(p.GUID)) p.GUID = Guid.NewGuid().ToString();
            // Bind adds parameters rather than replacing their values, so the previous row's
            // parameters are cleared first.
            cmd.Parameters.Clear();
            Bind(cmd, p);
            p.Id = Convert.ToInt32(cmd.ExecuteScalar());
            count++;
        }
        tx.Commit();
        // One Bulk event is raised instead of one event per row, and none when the sequence was
        // empty.
        if (count > 0) _db.RaiseChanged(new DatabaseChange("POIs", DatabaseChangeKind.Bulk));
        return count;
    }

    /// <summary>
    /// Raises Updated for p.Id even when no row has that id, because the affected-row count is not
    /// checked.
    /// </summary>
    public void Update(POI p)
    {
        using var conn = _db.OpenConnection();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "UPDATE POIs SET GUID=@GUID, Identifier=@Identifier, Name=@Name, Address=@Address, POITypeId=@POITypeId, POICategoryId=@POICategoryId, Description=@Description, Comment=@Comment, Phone=@Phone, Source=@Source, WebSite=@WebSite, ExifInfo=@ExifInfo, Latitude=@Latitude, Longitude=@Longitude, Elevation=@Elevation, OriginalPathname=@OriginalPathname, Attachment=@Attachment, Rating=@Rating, HashTags=@HashTags WHERE Id=@Id";
        Bind(cmd, p);
        SqlHelpers.Add(cmd, "@Id", p.Id);
        cmd.ExecuteNonQuery();
        _db.RaiseChanged(new DatabaseChange("POIs", DatabaseChangeKind.Updated, p.Id));
    }

    /// <summary>
    /// A fresh command is built for each POI, all inside one transaction. The Bulk event is raised
    /// even when the sequence is empty.
    /// </summary>
    public void UpdateMany(IEnumerable<POI> pois)
    {
        using var conn = _db.OpenConnection();
        using var tx = conn.BeginTransaction();
        foreach (var p in pois)
        {
            using var cmd = conn.CreateCommand();
            cmd.Transaction = tx;
            cmd.CommandText = "UPDATE POIs SET GUID=@GUID, Identifier=@Identifier, Name=@Name, Address=@Address, POITypeId=@POITypeId, POICategoryId=@POICategoryId, Description=@Description, Comment=@Comment, Phone=@Phone, Source=@Source, WebSite=@WebSite, ExifInfo=@ExifInfo, Latitude=@Latitude, Longitude=@Longitude, Elevation=@Elevation, OriginalPathname=@OriginalPathname, Attachment=@Attachment, Rating=@Rating, HashTags=@HashTags WHERE Id=@Id";
            Bind(cmd, p);
            SqlHelpers.Add(cmd, "@Id", p.Id);
            cmd.ExecuteNonQuery();
        }
        tx.Commit();
        _db.RaiseChanged(new DatabaseChange("POIs", DatabaseChangeKind.Bulk));
    }

    /// <summary>
    /// Exec raises a Bulk change event on its own here because the SQL starts with UPDATE and at
    /// least one row changed.
    /// </summary>
    public int ReassignType(int fromTypeId, int toTypeId)
        => Exec("UPDATE POIs SET POITypeId=@to WHERE POITypeId=@from",
                ("@to", (object?)toTypeId), ("@from", (object?)fromTypeId));
    public int ReassignCategory(int fromCategoryId, int toCategoryId)
        => Exec("UPDATE POIs SET POICategoryId=@to WHERE POICategoryId=@from",
                ("@to", (object?)toCategoryId), ("@from", (object?)fromCategoryId));

    /// <summary>
    /// A null typeId is bound as a database null through ToDb, which clears the type on those rows.
    /// </summary>
    public int SetType(IEnumerable<int> ids, int? typeId)
        => ExecIds("UPDATE POIs SET POITypeId=@v WHERE Id IN ({0})", ids, SqlHelpers.ToDb(typeId));
    public int SetCategory(IEnumerable<int> ids, int? categoryId)
        => ExecIds("UPDATE POIs SET POICategoryId=@v WHERE Id IN ({0})", ids, SqlHelpers.ToDb(categoryId));
    public int SetRating(IEnumerable<int> ids, int? rating)
        => ExecIds("UPDATE POIs SET Rating=@v WHERE Id IN ({0})", ids, SqlHelpers.ToDb(rating));
    public int SetHashTags(IEnumerable<int> ids, string? hashTags)
        => ExecIds("UPDATE POIs SET HashTags=@v WHERE Id IN ({0})", ids, SqlHelpers.ToDb(hashTags));

    /// <summary>
    /// The POI is read before the delete so that its attachment name is still known. The reference
    /// check in TryDeleteAttachment runs after the delete, so this row no longer counts as a user
    /// of the file.
    /// </summary>
    public void Delete(int id, bool deleteAttachment = true)
    {
        var p = deleteAttachment ? Get(id) : null;
        Exec("DELETE FROM POIs WHERE Id=@id", ("@id", (object)id));
        if (p != null) TryDeleteAttachment(p);
        _db.RaiseChanged(new DatabaseChange("POIs", DatabaseChangeKind.Deleted, id));
    }

    /// <summary>
    /// Attachments are gathered before deleting and checked after, as in Delete. Ids are chunked by
    /// 500, with one DELETE statement per chunk. The Bulk event is raised for any non-empty id
    /// list, even if no row was removed.
    /// </summary>
    public int DeleteMany(IEnumerable<int> ids, bool deleteAttachments = true)
    {
        var list = ids.Distinct().ToList();
        if (list.Count == 0) return 0;
        var pois = deleteAttachments ? GetByIds(list) : [];
        int n = 0;
        foreach (var part in list.Chunk(500))
            n += Exec("DELETE FROM POIs WHERE Id IN (" + string.Join(",", part) + ")");
        foreach (var p in pois) TryDeleteAttachment(p);
        _db.RaiseChanged(new DatabaseChange("POIs", DatabaseChangeKind.Bulk));
        return n;
    }

    /// <summary>Deletes all POIs, optionally removing their attachment files as well.</summary>
    public int DeleteAll(bool deleteAttachments = true)
    {
        // When deleteAttachments is true, every POI is loaded first only so that its attachment
        // can be cleaned up after the table is emptied.
        var pois = deleteAttachments ? GetAll() : [];
        var n = Exec("DELETE FROM POIs");
        foreach (var p in pois) TryDeleteAttachment(p);
        _db.RaiseChanged(new DatabaseChange("POIs", DatabaseChangeKind.Bulk));
        return n;
    }

    /// <summary>Deletes the POI's attachment file when no other POI still references it.</summary>
    private void TryDeleteAttachment(POI p)
    {
        // Any exception, from the count query, path resolution or the file deletion, is swallowed.
        // A failed cleanup therefore never undoes or interrupts a delete that has already been
        // done.
        try
        {
            if (string.IsNullOrWhiteSpace(p.Attachment)) return;
            if (Count("Attachment=@a", new Dictionary<string, object?> { ["@a"] = p.Attachment }) > 0) return; // still referenced
            var path = DatabaseFileHelper.Resolve(DatabaseFileKind.POI, p.Attachment);
            if (File.Exists(path)) File.Delete(path);
        }
        catch { /* attachment cleanup is best-effort */ }
    }

    /// <summary>
    /// Only UPDATE statements that changed rows raise a change event here. DELETE callers raise
    /// their own Deleted or Bulk event afterwards.
    /// </summary>
    private int Exec(string sql, params (string Name, object? Value)[] ps)
    {
        using var conn = _db.OpenConnection();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (name, value) in ps) SqlHelpers.Add(cmd, name, value);
        int n = cmd.ExecuteNonQuery();
        if (n > 0 && sql.StartsWith("UPDATE", StringComparison.OrdinalIgnoreCase))
            _db.RaiseChanged(new DatabaseChange("POIs", DatabaseChangeKind.Bulk));
        return n;
    }

    private int ExecIds(string sqlFormat, IEnumerable<int> ids, object? value)
    {
        int n = 0;
        foreach (var part in ids.Distinct().Chunk(500))
        {
            using var conn = _db.OpenConnection();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = string.Format(sqlFormat, string.Join(",", part));
            SqlHelpers.Add(cmd, "@v", value);
            n += cmd.ExecuteNonQuery();
        }
        if (n > 0) _db.RaiseChanged(new DatabaseChange("POIs", DatabaseChangeKind.Bulk));
        return n;
    }

    private static void AddParameters(SqliteCommand cmd, IReadOnlyDictionary<string, object?>? parameters)
    {
        if (parameters == null) return;
        foreach (var (k, v) in parameters)
            SqlHelpers.Add(cmd, k.StartsWith('@') ? k : "@" + k, v ?? DBNull.Value);
    }

    private static void Bind(SqliteCommand cmd, POI p)
    {
        SqlHelpers.Add(cmd, "@GUID", SqlHelpers.ToDb(p.GUID));
        SqlHelpers.Add(cmd, "@Identifier", SqlHelpers.ToDb(p.Identifier));
        SqlHelpers.Add(cmd, "@Name", SqlHelpers.ToDb(p.Name));
        SqlHelpers.Add(cmd, "@Address", SqlHelpers.ToDb(p.Address));
        SqlHelpers.Add(cmd, "@POITypeId", SqlHelpers.ToDb(p.POITypeId));
        SqlHelpers.Add(cmd, "@POICategoryId", SqlHelpers.ToDb(p.POICategoryId));
        SqlHelpers.Add(cmd, "@Description", SqlHelpers.ToDb(p.Description));
        SqlHelpers.Add(cmd, "@Comment", SqlHelpers.ToDb(p.Comment));
        SqlHelpers.Add(cmd, "@Phone", SqlHelpers.ToDb(p.Phone));
        SqlHelpers.Add(cmd, "@Source", SqlHelpers.ToDb(p.Source));
        SqlHelpers.Add(cmd, "@WebSite", SqlHelpers.ToDb(p.WebSite));
        SqlHelpers.Add(cmd, "@ExifInfo", SqlHelpers.ToDb(p.ExifInfo));
        SqlHelpers.Add(cmd, "@Latitude", SqlHelpers.ToDb(p.Latitude));
        SqlHelpers.Add(cmd, "@Longitude", SqlHelpers.ToDb(p.Longitude));
        SqlHelpers.Add(cmd, "@Elevation", SqlHelpers.ToDb(p.Elevation));
        SqlHelpers.Add(cmd, "@OriginalPathname", SqlHelpers.ToDb(p.OriginalPathname));
        SqlHelpers.Add(cmd, "@Attachment", SqlHelpers.ToDb(p.Attachment));
        SqlHelpers.Add(cmd, "@Rating", SqlHelpers.ToDb(p.Rating));
        SqlHelpers.Add(cmd, "@HashTags", SqlHelpers.ToDb(p.HashTags));
    }

    /// <summary>
    /// The ordinals follow the Columns list, so the field at index 13 is Latitude only as long as
    /// Columns keeps that order.
    /// </summary>
    private static POI Read(SqliteDataReader r) => new()
    {
        Id = r.GetInt32(0),
        GUID = SqlHelpers.GetString(r, 1),
        Identifier = SqlHelpers.GetString(r, 2),
        Name = SqlHelpers.GetString(r, 3),
        Address = SqlHelpers.GetString(r, 4),
        POITypeId = SqlHelpers.GetInt(r, 5),
        POICategoryId = SqlHelpers.GetInt(r, 6),
        Description = SqlHelpers.GetString(r, 7),
        Comment = SqlHelpers.GetString(r, 8),
        Phone = SqlHelpers.GetString(r, 9),
        Source = SqlHelpers.GetString(r, 10),
        WebSite = SqlHelpers.GetString(r, 11),
        ExifInfo = SqlHelpers.GetString(r, 12),
        Latitude = SqlHelpers.GetDouble(r, 13),
        Longitude = SqlHelpers.GetDouble(r, 14),
        Elevation = SqlHelpers.GetDouble(r, 15),
        OriginalPathname = SqlHelpers.GetString(r, 16),
        Attachment = SqlHelpers.GetString(r, 17),
        Rating = SqlHelpers.GetInt(r, 18),
        HashTags = SqlHelpers.GetString(r, 19)
    };
}
