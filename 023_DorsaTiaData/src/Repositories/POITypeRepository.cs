/*
 * Handles the POITypes table with one short-lived TdDatabase connection per call. Get and
 * FindByName filter the ordered list from GetAll, and GetOrAdd inserts only when FindByName finds
 * no match. Changes announce themselves through RaiseChanged, Delete clears POIs.POITypeId within
 * a transaction before removing the row, and DeleteUnused drops types with no referencing POI.
 */
using Microsoft.Data.Sqlite;
using DorsaTia.Data.Entities;

namespace DorsaTia.Data.Repositories;

public sealed class PoiTypeRepository
{
    private readonly TdDatabase _db;
    /// <summary>
    /// Created only from within the assembly, bound to the given database for its lifetime.
    /// </summary>
    internal PoiTypeRepository(TdDatabase db) { _db = db; }

    public int Count()
    {
        using var c = _db.OpenConnection();
        using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT COUNT(*) FROM POITypes";
        // Narrows SQLite's 64-bit count to int; 0 when the table is empty.
        return Convert.ToInt32(cmd.ExecuteScalar());
    }

    public List<POIType> GetAll()
    {
        var list = new List<POIType>();
        using var c = _db.OpenConnection();
        using var cmd = c.CreateCommand();
        // Orders by name ignoring case, matching how FindByName compares names.
        cmd.CommandText = "SELECT Id, Name, ThumbnailName FROM POITypes ORDER BY Name COLLATE NOCASE";
        using var r = cmd.ExecuteReader();
        while (r.Read())
            list.Add(new POIType { Id = r.GetInt32(0), Name = SqlHelpers.GetString(r, 1), ThumbnailName = SqlHelpers.GetString(r, 2) });
        return list;
    }

    /// <summary>
    /// Loads every type before filtering, so cost grows with the table; null if the id is absent.
    /// </summary>
    public POIType? Get(int id) => GetAll().FirstOrDefault(t => t.Id == id);
    public POIType? FindByName(string name)
    {
        // Blank input short-circuits to null with no query.
        if (string.IsNullOrWhiteSpace(name)) return null;
        // Trims the argument but compares stored names as-is, with ordinal case-insensitive
        // equality.
        return GetAll().FirstOrDefault(t => string.Equals(t.Name, name.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Looks up or creates a POI type by name.</summary>
    public POIType GetOrAdd(string name, string? thumbnailName = null)
    {
        // An existing type is returned unchanged, even if thumbnailName differs from its stored
        // value.
        var existing = FindByName(name);
        if (existing != null) return existing;
        // Storing the trimmed name lets a later FindByName with the same padded text find it.
        var t = new POIType { Name = name.Trim(), ThumbnailName = thumbnailName };
        Insert(t);
        return t;
    }

    public void Insert(POIType t)
    {
        using var c = _db.OpenConnection();
        using var cmd = c.CreateCommand();
        // last_insert_rowid runs on the same connection right after the INSERT and yields the new
        // row's Id.
        cmd.CommandText = "INSERT INTO POITypes (Name, ThumbnailName) VALUES (@n, @t); SELECT last_insert_rowid();";
        SqlHelpers.Add(cmd, "@n", SqlHelpers.ToDb(t.Name));
        SqlHelpers.Add(cmd, "@t", SqlHelpers.ToDb(t.ThumbnailName));
        t.Id = Convert.ToInt32(cmd.ExecuteScalar());
        // Raised only once ExecuteScalar has returned without throwing.
        _db.RaiseChanged(new DatabaseChange("POITypes", DatabaseChangeKind.Inserted, t.Id));
    }

    public void Update(POIType t)
    {
        using var c = _db.OpenConnection();
        using var cmd = c.CreateCommand();
        // Overwrites both columns; a null ThumbnailName goes through ToDb like Name.
        cmd.CommandText = "UPDATE POITypes SET Name=@n, ThumbnailName=@t WHERE Id=@id";
        SqlHelpers.Add(cmd, "@n", SqlHelpers.ToDb(t.Name));
        SqlHelpers.Add(cmd, "@t", SqlHelpers.ToDb(t.ThumbnailName));
        SqlHelpers.Add(cmd, "@id", t.Id);
        cmd.ExecuteNonQuery();
        _db.RaiseChanged(new DatabaseChange("POITypes", DatabaseChangeKind.Updated, t.Id));
    }

    /// <summary>Deletes a type, setting POIs that referenced it to "none" (NULL).</summary>
    public void Delete(int id)
    {
        using var c = _db.OpenConnection();
        // Both statements commit together, so a failure leaves POIs and POITypes untouched.
        using var tx = c.BeginTransaction();
        using (var cmd = c.CreateCommand())
        {
            cmd.Transaction = tx;
            // POIs lose the reference before the type row goes, so none ends up with a dangling
            // id.
            cmd.CommandText = "UPDATE POIs SET POITypeId=NULL WHERE POITypeId=@id; DELETE FROM POITypes WHERE Id=@id";
            SqlHelpers.Add(cmd, "@id", id);
            cmd.ExecuteNonQuery();
        }
        // Commit must come before the notice so listeners see the committed state.
        tx.Commit();
        _db.RaiseChanged(new DatabaseChange("POITypes", DatabaseChangeKind.Deleted, id));
    }

    public int CountUsage(int id)
    {
        using var c = _db.OpenConnection();
        using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT COUNT(*) FROM POIs WHERE POITypeId=@id";
        SqlHelpers.Add(cmd, "@id", id);
        return Convert.ToInt32(cmd.ExecuteScalar());
    }

    /// <summary>Deletes all unused POI types, returns the number deleted.</summary>
    public int DeleteUnused()
    {
        using var c = _db.OpenConnection();
        using var cmd = c.CreateCommand();
        // Without the IS NOT NULL filter, a single NULL in the subquery would make NOT IN never
        // true.
        cmd.CommandText = "DELETE FROM POITypes WHERE Id NOT IN (SELECT DISTINCT POITypeId FROM POIs WHERE POITypeId IS NOT NULL)";
        var n = cmd.ExecuteNonQuery();
        // A single Bulk notice with id 0 covers any number of removed rows, and none is raised
        // when none were deleted.
        if (n > 0) _db.RaiseChanged(new DatabaseChange("POITypes", DatabaseChangeKind.Bulk, 0));
        return n;
    }
}
