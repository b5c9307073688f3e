/*
 * Maps rows of one SQLite table to GpxItemEntity subclasses and back. Each subclass, such as
 * TrackRepository, supplies the table name and the attachment file kind. Reads go through Query,
 * which builds a SELECT from a caller-supplied WHERE fragment, order and limit, binds named
 * parameters and turns each row into an entity with Read; Count, Get and the lookup helpers are
 * thin wrappers over these two. Each statement opens and disposes its own connection. Write
 * methods report a DatabaseChange through the shared TdDatabase after their SQL runs, and
 * deletions can also remove an attachment file from disk once no remaining row refers to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.Sqlite;
using DorsaTia.Data.Entities;

namespace DorsaTia.Data.Repositories
{
    /// <summary>
    /// Subclasses only supply Table and Kind; T needs a parameterless constructor because Read
    /// creates each entity with new T() before filling its properties.
    /// </summary>
    public abstract class GpxItemRepository<T> where T : GpxItemEntity, new()
    {
        /// <summary>
        /// Column order here is the ordinal contract for Read (Id is 0, HashTags is 28), so
        /// InsertValues, UpdateSet, Bind and Read must change together when a column is added;
        /// InsertColumns is derived from this string by dropping the leading Id.
        /// </summary>
        private const string Columns = "Id, GUID, Identifier, Name, Attachment, Description, Source, WebSite, Start, End, DurationHours, Distance, StartLatitude, StartLongitude, EndLatitude, EndLongitude, PointCount, Rating, TopSpeed, AverageSpeed, Curves, Curviness, Difficulty, DifficultyDisplayText, ElevationMax, ElevationDeltaTotal, ElevationDeltaUp, ElevationDeltaDown, HashTags";
        private const string InsertValues = "@GUID, @Identifier, @Name, @Attachment, @Description, @Source, @WebSite, @Start, @End, @DurationHours, @Distance, @StartLatitude, @StartLongitude, @EndLatitude, @EndLongitude, @PointCount, @Rating, @TopSpeed, @AverageSpeed, @Curves, @Curviness, @Difficulty, @DifficultyDisplayText, @ElevationMax, @ElevationDeltaTotal, @ElevationDeltaUp, @ElevationDeltaDown, @HashTags";
        private const string UpdateSet = "GUID=@GUID, Identifier=@Identifier, Name=@Name, Attachment=@Attachment, Description=@Description, Source=@Source, WebSite=@WebSite, Start=@Start, End=@End, DurationHours=@DurationHours, Distance=@Distance, StartLatitude=@StartLatitude, StartLongitude=@StartLongitude, EndLatitude=@EndLatitude, EndLongitude=@EndLongitude, PointCount=@PointCount, Rating=@Rating, TopSpeed=@TopSpeed, AverageSpeed=@AverageSpeed, Curves=@Curves, Curviness=@Curviness, Difficulty=@Difficulty, DifficultyDisplayText=@DifficultyDisplayText, ElevationMax=@ElevationMax, ElevationDeltaTotal=@ElevationDeltaTotal, ElevationDeltaUp=@ElevationDeltaUp, ElevationDeltaDown=@ElevationDeltaDown, HashTags=@HashTags";

        protected readonly TdDatabase Db;
        protected GpxItemRepository(TdDatabase db) => Db = db;

        /// <summary>
        /// Table is spliced into the SQL inside double quotes rather than bound, since SQLite
        /// cannot take identifiers as parameters.
        /// </summary>
        protected abstract string Table { get; }
        /// <summary>
        /// Passed to DatabaseFileHelper.Resolve to turn a stored Attachment value into a file path.
        /// </summary>
        protected abstract DatabaseFileKind Kind { get; }

        // ---- reads ----

        public int Count(string where = null, IReadOnlyDictionary<string, object> parameters = null)
        {
            // The where text is raw SQL appended after WHERE, while values go in parameters, whose
            // names may be given with or without the leading @; a blank where counts every row.
            using var conn = Db.OpenConnection();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT COUNT(*) FROM \"" + Table + "\"" + (string.IsNullOrWhiteSpace(where) ? "" : " WHERE " + where);
            AddParameters(cmd, parameters);
            // COUNT(*) comes back from SQLite as a 64-bit integer, hence Convert.ToInt32.
            return Convert.ToInt32(cmd.ExecuteScalar());
        }

        /// <summary>
        /// Rows are sorted case-insensitively by name, and a limit, when given, keeps only the
        /// first rows of that sorted result.
        /// </summary>
        public List<T> GetAll(int? limit = null) => Query(null, null, "Name COLLATE NOCASE", limit);

        /// <summary>
        /// FirstOrDefault yields null when no row has this Id.
        /// </summary>
        public T Get(int id) => Query("Id=@id", new Dictionary<string, object> { ["@id"] = id }).FirstOrDefault();

        public T GetByGuid(string guid) => Query("GUID=@g", new Dictionary<string, object> { ["@g"] = guid }).FirstOrDefault();

        /// <summary>
        /// When several rows share an identifier, the one with the lowest Id is returned, because
        /// the query orders by Id and stops after one row.
        /// </summary>
        public T GetByIdentifier(string identifier) =>
            Query("Identifier=@i", new Dictionary<string, object> { ["@i"] = identifier }, "Id", 1).FirstOrDefault();

        /// <summary>
        /// A null or empty identifier short-circuits to false without touching the database.
        /// </summary>
        public bool ExistsByIdentifier(string identifier) =>
            !string.IsNullOrEmpty(identifier) && Count("Identifier=@i", new Dictionary<string, object> { ["@i"] = identifier }) > 0;

        public bool ExistsByGuid(string guid) =>
            !string.IsNullOrEmpty(guid) && Count("GUID=@g", new Dictionary<string, object> { ["@g"] = guid }) > 0;

        /// <summary>
        /// Duplicates are removed, and the ids go as literal integers into IN lists of at most 500;
        /// 1,200 ids run as queries of 500, 500 and 200. Name ordering holds only inside each
        /// chunk, so past 500 ids the result is a series of sorted runs. Ids with no row are simply
        /// absent.
        /// </summary>
        public List<T> GetByIds(IEnumerable<int> ids)
        {
            var distinct = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Distinct(ids));
            var r = new List<T>();
            foreach (var chunk in System.Linq.Enumerable.Chunk(distinct, 500))
            {
                r.AddRange(Query($"Id IN ({string.Join(",", chunk)})", null, "Name COLLATE NOCASE"));
            }
            return r;
        }

        /// <summary>
        /// A row matches when either its start point or its end point lies in the box; BETWEEN is
        /// inclusive, so points exactly on an edge count.
        /// </summary>
        public List<T> GetInBounds(GeoBounds b) =>
            Query("(StartLatitude BETWEEN @s AND @n AND StartLongitude BETWEEN @w AND @e) OR " +
                  "(EndLatitude BETWEEN @s AND @n AND EndLongitude BETWEEN @w AND @e)",
                  new Dictionary<string, object> { ["@s"] = b.South, ["@n"] = b.North, ["@w"] = b.West, ["@e"] = b.East });

        /// <summary>
        /// The reader the other lookups build on: where and orderBy are raw SQL fragments, blank
        /// ones are left out, and LIMIT is appended only when limit has a value.
        /// </summary>
        public List<T> Query(string where, IReadOnlyDictionary<string, object> parameters = null,
            string orderBy = "Name COLLATE NOCASE", int? limit = null)
        {
            var list = new List<T>();
            using var conn = Db.OpenConnection();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT " + Columns + " FROM \"" + Table + "\"" +
                              (string.IsNullOrWhiteSpace(where) ? "" : " WHERE " + where) +
                              (string.IsNullOrWhiteSpace(orderBy) ? "" : " ORDER BY " + orderBy) +
                              (limit.HasValue ? " LIMIT " + limit.Value : "");
            AddParameters(cmd, parameters);
            // Each row is turned into an entity by Read, which depends on the column order fixed
            // in Columns.
            using var reader = cmd.ExecuteReader();
            while (reader.Read()) list.Add(Read(reader));
            return list;
        }

        // ---- writes ----

        public void Insert(T item)
        {
            // A blank GUID is replaced with a new one before binding, so the caller's object holds
            // the GUID that gets stored.
            if (string.IsNullOrWhiteSpace(item.GUID)) item.GUID = System.Guid.NewGuid().ToString();
            using var conn = Db.OpenConnection();
            using var cmd = conn.CreateCommand();
            // Id is left out so SQLite assigns it. The trailing SELECT last_insert_rowid() runs on
            // the same connection, and its value, returned by ExecuteScalar, is written back to
            // item.Id.
            cmd.CommandText = @"INSERT INTO """ + Table + @""" (" + InsertColumns + @") VALUES (" + InsertValues + @"); SELECT last_insert_rowid();";
            Bind(cmd, item);
            item.Id = Convert.ToInt32(cmd.ExecuteScalar());
            Db.RaiseChanged(new DatabaseChange(Table, DatabaseChangeKind.Inserted, item.Id));
        }

        public void Update(T item)
        {
            using var conn = Db.OpenConnection();
            using var cmd = conn.CreateCommand();
            // Every column except Id is overwritten from the item's current property values, with
            // the row chosen by @Id bound after Bind.
            cmd.CommandText = @"UPDATE """ + Table + @""" SET " + UpdateSet + @" WHERE Id=@Id";
            Bind(cmd, item);
            SqlHelpers.Add(cmd, "@Id", item.Id);
            cmd.ExecuteNonQuery();
            // The row count from ExecuteNonQuery is not checked, so Updated is raised whether or
            // not a row with this Id existed.
            Db.RaiseChanged(new DatabaseChange(Table, DatabaseChangeKind.Updated, item.Id));
        }

        public int SetRating(IEnumerable<int> ids, int? rating) => ExecIds("UPDATE \"" + Table + "\" SET Rating=@v WHERE Id IN ({0})", ids, SqlHelpers.ToDb(rating));
        public int SetHashTags(IEnumerable<int> ids, string hashTags) => ExecIds("UPDATE \"" + Table + "\" SET HashTags=@v WHERE Id IN ({0})", ids, SqlHelpers.ToDb(hashTags));

        public void Delete(int id, bool deleteAttachment = true)
        {
            // The row is loaded first because its Attachment value is needed after the delete to
            // find the file.
            var item = Get(id);
            using (var conn = Db.OpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM \"" + Table + "\" WHERE Id=@id";
                SqlHelpers.Add(cmd, "@id", id);
                cmd.ExecuteNonQuery();
            }
            // The attachment is handled only after the row is gone, so the reference count inside
            // TryDeleteAttachment no longer sees this row.
            if (deleteAttachment && item != null) TryDeleteAttachment(item);
            Db.RaiseChanged(new DatabaseChange(Table, DatabaseChangeKind.Deleted, id));
        }

        public int DeleteMany(IEnumerable<int> ids, bool deleteAttachments = true)
        {
            var distinct = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Distinct(ids));
            // An empty id list returns 0 without raising a change event.
            if (distinct.Count == 0) return 0;
            // Rows are fetched before deleting so their attachment names are still readable; when
            // deleteAttachments is false nothing is fetched.
            var items = deleteAttachments ? GetByIds(distinct) : new List<T>();
            int deleted = 0;
            foreach (var chunk in System.Linq.Enumerable.Chunk(distinct, 500))
            {
                using var conn = Db.OpenConnection();
                using var cmd = conn.CreateCommand();
                cmd.CommandText = @"DELETE FROM """ + Table + @""" WHERE Id IN (" + string.Join(",", chunk) + @")";
                deleted += cmd.ExecuteNonQuery();
            }
            // Attachments are processed only after every chunk is deleted, so a file shared only
            // among the deleted rows is no longer referenced and can be removed.
            foreach (var i in items) TryDeleteAttachment(i);
            // One Bulk event without an id covers the whole batch, raised even when no rows
            // matched.
            Db.RaiseChanged(new DatabaseChange(Table, DatabaseChangeKind.Bulk));
            return deleted;
        }

        public int DeleteAll(bool deleteAttachments = true)
        {
            // GetAll runs first so the attachment names are read before the rows disappear.
            var items = deleteAttachments ? GetAll() : new List<T>();
            int deleted;
            using (var conn = Db.OpenConnection())
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM \"" + Table + "\"";
                deleted = cmd.ExecuteNonQuery();
            }
            foreach (var i in items) TryDeleteAttachment(i);
            Db.RaiseChanged(new DatabaseChange(Table, DatabaseChangeKind.Bulk));
            return deleted;
        }

        /// <summary>
        /// Deletes an item's file only when no remaining row references it. Any exception, whether
        /// from the count query or the file system, is swallowed, so a failed file removal does not
        /// reach the caller after the row is already deleted.
        /// </summary>
        private void TryDeleteAttachment(T item)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(item.Attachment)) return;
                // The pattern is % followed by the normalized attachment, so any row whose
                // Attachment ends with that value counts as a reference, whatever precedes it.
                if (Count("Attachment LIKE @a", new Dictionary<string, object> { ["@a"] = "%" + DatabaseFileHelper.NormalizeAttachment(item.Attachment) }) > 0)
                    return; // still referenced by another row
                var path = DatabaseFileHelper.Resolve(Kind, item.Attachment);
                if (System.IO.File.Exists(path)) System.IO.File.Delete(path);
            }
            catch { }
        }

        /// <summary>
        /// sqlFormat holds {0} where the comma-joined chunk of distinct ids is inserted. Rows
        /// changed across all chunks are summed, and the Bulk event fires only when that sum is
        /// above zero, so an empty list or ids with no rows raise nothing.
        /// </summary>
        private int ExecIds(string sqlFormat, IEnumerable<int> ids, object value)
        {
            int r = 0;
            foreach (var chunk in System.Linq.Enumerable.Chunk(System.Linq.Enumerable.Distinct(ids), 500))
            {
                using var conn = Db.OpenConnection();
                using var cmd = conn.CreateCommand();
                cmd.CommandText = string.Format(sqlFormat, string.Join(",", chunk));
                SqlHelpers.Add(cmd, "@v", value);
                r += cmd.ExecuteNonQuery();
            }
            if (r > 0) Db.RaiseChanged(new DatabaseChange(Table, DatabaseChangeKind.Bulk));
            return r;
        }

        /// <summary>
        /// Keys without a leading @ get one added, and null values are bound as DBNull so SQLite
        /// receives NULL.
        /// </summary>
        private static void AddParameters(SqliteCommand cmd, IReadOnlyDictionary<string, object> parameters)
        {
            if (parameters == null) return;
            foreach (var kv in parameters) SqlHelpers.Add(cmd, kv.Key.StartsWith('@') ? kv.Key : "@" + kv.Key, kv.Value ?? System.DBNull.Value);
        }

        /// <summary>
        /// Built from Columns by removing the leading "Id, " (4 characters), so the insert column
        /// list mirrors the select list minus Id.
        /// </summary>
        private static readonly string InsertColumns = Columns.Substring("Id, ".Length);

        private static void Bind(SqliteCommand cmd, T i)
        {
            SqlHelpers.Add(cmd, "@GUID", SqlHelpers.ToDb(i.GUID));
            SqlHelpers.Add(cmd, "@Identifier", SqlHelpers.ToDb(i.Identifier));
            SqlHelpers.Add(cmd, "@Name", SqlHelpers.ToDb(i.Name));
            SqlHelpers.Add(cmd, "@Attachment", SqlHelpers.ToDb(i.Attachment));
            SqlHelpers.Add(cmd, "@Description", SqlHelpers.ToDb(i.Description));
            SqlHelpers.Add(cmd, "@Source", SqlHelpers.ToDb(i.Source));
            SqlHelpers.Add(cmd, "@WebSite", SqlHelpers.ToDb(i.WebSite));
            SqlHelpers.Add(cmd, "@Start", SqlHelpers.ToDb(i.Start));
            SqlHelpers.Add(cmd, "@End", SqlHelpers.ToDb(i.End));
            SqlHelpers.Add(cmd, "@DurationHours", SqlHelpers.ToDb(i.DurationHours));
            SqlHelpers.Add(cmd, "@Distance", SqlHelpers.ToDb(i.Distance));
            SqlHelpers.Add(cmd, "@StartLatitude", SqlHelpers.ToDb(i.StartLatitude));
            SqlHelpers.Add(cmd, "@StartLongitude", SqlHelpers.ToDb(i.StartLongitude));
            SqlHelpers.Add(cmd, "@EndLatitude", SqlHelpers.ToDb(i.EndLatitude));
            SqlHelpers.Add(cmd, "@EndLongitude", SqlHelpers.ToDb(i.EndLongitude));
            SqlHelpers.Add(cmd, "@PointCount", SqlHelpers.ToDb(i.PointCount));
            SqlHelpers.Add(cmd, "@Rating", SqlHelpers.ToDb(i.Rating));
            SqlHelpers.Add(cmd, "@TopSpeed", SqlHelpers.ToDb(i.TopSpeed));
            SqlHelpers.Add(cmd, "@AverageSpeed", SqlHelpers.ToDb(i.AverageSpeed));
            SqlHelpers.Add(cmd, "@Curves", SqlHelpers.ToDb(i.Curves));
            SqlHelpers.Add(cmd, "@Curviness", SqlHelpers.ToDb(i.Curviness));
            SqlHelpers.Add(cmd, "@Difficulty", SqlHelpers.ToDb(i.Difficulty));
            SqlHelpers.Add(cmd, "@DifficultyDisplayText", SqlHelpers.ToDb(i.DifficultyDisplayText));
            SqlHelpers.Add(cmd, "@ElevationMax", SqlHelpers.ToDb(i.ElevationMax));
            SqlHelpers.Add(cmd, "@ElevationDeltaTotal", SqlHelpers.ToDb(i.ElevationDeltaTotal));
            SqlHelpers.Add(cmd, "@ElevationDeltaUp", SqlHelpers.ToDb(i.ElevationDeltaUp));
            SqlHelpers.Add(cmd, "@ElevationDeltaDown", SqlHelpers.ToDb(i.ElevationDeltaDown));
            SqlHelpers.Add(cmd, "@HashTags", SqlHelpers.ToDb(i.HashTags));
        }

        /// <summary>
        /// Reads by ordinal, so positions 0 to 28 must match Columns exactly. Id is read directly
        /// with GetInt32, while every other column goes through a SqlHelpers getter.
        /// </summary>
        private static T Read(SqliteDataReader r)
        {
            var i = new T();
            i.Id = r.GetInt32(0);
            i.GUID = SqlHelpers.GetString(r, 1);
            i.Identifier = SqlHelpers.GetString(r, 2);
            i.Name = SqlHelpers.GetString(r, 3);
            i.Attachment = SqlHelpers.GetString(r, 4);
            i.Description = SqlHelpers.GetString(r, 5);
            i.Source = SqlHelpers.GetString(r, 6);
            i.WebSite = SqlHelpers.GetString(r, 7);
            i.Start = SqlHelpers.GetDateTime(r, 8);
            i.End = SqlHelpers.GetDateTime(r, 9);
            i.DurationHours = SqlHelpers.GetDouble(r, 10);
            i.Distance = SqlHelpers.GetDouble(r, 11);
            i.StartLatitude = SqlHelpers.GetDouble(r, 12);
            i.StartLongitude = SqlHelpers.GetDouble(r, 13);
            i.EndLatitude = SqlHelpers.GetDouble(r, 14);
            i.EndLongitude = SqlHelpers.GetDouble(r, 15);
            i.PointCount = SqlHelpers.GetInt(r, 16);
            i.Rating = SqlHelpers.GetInt(r, 17);
            i.TopSpeed = SqlHelpers.GetDouble(r, 18);
            i.AverageSpeed = SqlHelpers.GetDouble(r, 19);
            i.Curves = SqlHelpers.GetDouble(r, 20);
            i.Curviness = SqlHelpers.GetDouble(r, 21);
            i.Difficulty = SqlHelpers.GetInt(r, 22);
            i.DifficultyDisplayText = SqlHelpers.GetString(r, 23);
            i.ElevationMax = SqlHelpers.GetDouble(r, 24);
            i.ElevationDeltaTotal = SqlHelpers.GetDouble(r, 25);
            i.ElevationDeltaUp = SqlHelpers.GetDouble(r, 26);
            i.ElevationDeltaDown = SqlHelpers.GetDouble(r, 27);
            i.HashTags = SqlHelpers.GetString(r, 28);
            return i;
        }
    }

    /// <summary>
    /// Binds the generic repository to the Tracks table and to track attachment files; the internal
    /// constructor means instances are created only inside this assembly.
    /// </summary>
    public sealed class TrackRepository : GpxItemRepository<Track>
    {
        internal TrackRepository(TdDatabase db) : base(db) { }
        protected override string Table => "Tracks";
        protected override DatabaseFileKind Kind => DatabaseFileKind.Track;
    }
}
