/*
 * Reads and writes rows of the POICategories table, opening and disposing its own TdDatabase
 * connection in each call. Lookups by id or name load the whole table through GetAll and filter in
 * memory, and GetOrAdd combines FindByName with Insert. Insert, Update and Delete raise a change
 * notice after their SQL runs, while DeleteUnused raises one only when it removed rows.
 */
using Microsoft.Data.Sqlite;
using DorsaTia.Data.Entities;

namespace DorsaTia.Data.Repositories;

public sealed class PoiCategoryRepository
{
    private readonly TdDatabase _db;
    /// <summary>
    /// Internal constructor, so instances are created only inside this assembly around a shared
    /// TdDatabase.
    /// </summary>
    internal PoiCategoryRepository(TdDatabase db) { _db = db; }

    public int Count()
    {
        using var c = _db.OpenConnection();
        using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT COUNT(*) FROM POICategories";
        // SQLite returns COUNT(*) as a 64-bit integer, which Convert.ToInt32 narrows; an empty
        // table gives 0.
        return Convert.ToInt32(cmd.ExecuteScalar());
    }

    public List<POICategory> GetAll()
    {
        var list = new List<POICategory>();
        using var c = _db.OpenConnection();
        using var cmd = c.CreateCommand();
        // NOCASE sorts case-insensitively, so "apple" comes before "Banana".
        cmd.CommandText = "SELECT Id, Name, ThumbnailName FROM POICategories ORDER BY Name COLLATE NOCASE";
        using var r = cmd.ExecuteReader();
        while (r.Read())
            list.Add(new POICategory { Id = r.GetInt32(0), Name = SqlHelpers.GetString(r, 1), ThumbnailName = SqlHelpers.GetString(r, 2) });
        return list;
    }

    /// <summary>
    /// Scans the full list on every call; returns null when no row has this id.
    /// </summary>
    public POICategory? Get(int id) => GetAll().FirstOrDefault(t => t.Id == id);
    public POICategory? FindByName(string name)
    {
        // Null, empty or whitespace-only names return null without touching the database.
        if (string.IsNullOrWhiteSpace(name)) return null;
        // Only the argument is trimmed, not stored names: " Parks " matches a stored "parks" but
        // not " parks".
        return GetAll().FirstOrDefault(t => string.Equals(t.Name, name.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Looks up or creates a POI category by name.</summary>
    public POICategory GetOrAdd(string name, string? thumbnailName = null)
    {
        // On a match, the stored thumbnail is kept and the thumbnailName argument is ignored.
        var existing = FindByName(name);
        if (existing != null) return existing;
        var t = new POICategory { Name = name.Trim(), ThumbnailName = thumbnailName };
        Insert(t);
        return t;
    }

    public void Insert(POICategory c)
    {
        using var con = _db.OpenConnection();
        using var cmd = con.CreateCommand();
        // Both statements share one command, so the scalar is the rowid just inserted on this
        // connection, copied into c.Id.
        cmd.CommandText = "INSERT INTO POICategories (Name, ThumbnailName) VALUES (@n, @t); SELECT last_insert_rowid();";
        SqlHelpers.Add(cmd, "@n", SqlHelpers.ToDb(c.Name));
        SqlHelpers.Add(cmd, "@t", SqlHelpers.ToDb(c.ThumbnailName));
        c.Id = Convert.ToInt32(cmd.ExecuteScalar());
        _db.RaiseChanged(new DatabaseChange("POICategories", DatabaseChangeKind.Inserted, c.Id));
    }

    public void Update(POICategory c)
    {
        using var con = _db.OpenConnection();
        using var cmd = con.CreateCommand();
        // Matches on Id alone; with no such row nothing changes, yet the Updated notice below
        // still fires.
        cmd.CommandText = "UPDATE POICategories SET Name=@n, ThumbnailName=@t WHERE Id=@id";
        SqlHelpers.Add(cmd, "@n", SqlHelpers.ToDb(c.Name));
        SqlHelpers.Add(cmd, "@t", SqlHelpers.ToDb(c.ThumbnailName));
        SqlHelpers.Add(cmd, "@id", c.Id);
        cmd.ExecuteNonQuery();
        _db.RaiseChanged(new DatabaseChange("POICategories", DatabaseChangeKind.Updated, c.Id));
    }

    /// <summary>Deletes a category, setting POIs that referenced it to "none" (NULL).</summary>
    public void Delete(int id)
    {
        using var c = _db.OpenConnection();
        // The transaction makes clearing POIs and deleting the category succeed or fail together.
        using var tx = c.BeginTransaction();
        using (var cmd = c.CreateCommand())
        {
            cmd.Transaction = tx;
            // POIs are detached first, so none is left pointing at the removed id.
            cmd.CommandText = "UPDATE POIs SET POICategoryId=NULL WHERE POICategoryId=@id; DELETE FROM POICategories WHERE Id=@id";
            SqlHelpers.Add(cmd, "@id", id);
            cmd.ExecuteNonQuery();
        }
        // If ExecuteNonQuery throws, Commit and the notice are skipped, and disposing tx rolls
        // back both statements.
        tx.Commit();
        _db.RaiseChanged(new DatabaseChange("POICategories", DatabaseChangeKind.Deleted, id));
    }

    public int CountUsage(int id)
    {
        using var c = _db.OpenConnection();
        using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT COUNT(*) FROM POIs WHERE POICategoryId=@id";
        SqlHelpers.Add(cmd, "@id", id);
        return Convert.ToInt32(cmd.ExecuteScalar());
    }

    /// <summary>Deletes all unused POI categories, returns the number deleted.</summary>
    public int DeleteUnused()
    {
        using var c = _db.OpenConnection();
        using var cmd = c.CreateCommand();
        // The IS NOT NULL filter is needed because a NULL inside NOT IN makes the test unknown for
        // every row, which would delete nothing.
        cmd.CommandText = "DELETE FROM POICategories WHERE Id NOT IN (SELECT DISTINCT POICategoryId FROM POIs WHERE POICategoryId IS NOT NULL)";
        var n = cmd.ExecuteNonQuery();
        // One Bulk notice with id 0 stands for any number of removed rows.
        if (n > 0) _db.RaiseChanged(new DatabaseChange("POICategories", DatabaseChangeKind.Bulk, 0));
        return n;
    }
}
