/*
 * Moves the data of an older SQL Server LocalDB database file into the application's SQLite
 * database. FindLegacyDatabase locates the .mdf file. Migrate builds a fresh SQLite file under a
 * side name, copies the tables listed in Tables inside one SQLite transaction, compares row counts
 * per table, and only then commits and moves the side file to the real database path. Failures
 * roll back or delete the side file. The outcome, with per-table counts and whether LocalDB could
 * not be reached, is returned in a MigrationResult rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using DorsaTia.Exceptions;

namespace DorsaTia.Helpers
{
    public static class LocalDbToSqliteMigrator
    {
        /// <summary>
        /// Order in which tables are copied and verified; MigrationResult.BuildSummary lists tables
        /// in the same order.
        /// </summary>
        static readonly string[] Tables = { "POITypes", "POICategories", "Tracks", "Routes", "POIs" };

        /// <summary>
        /// Checks the default database file name first, then the AttachDBFilename of the saved
        /// connection string; a path is returned only for a file that exists. Errors, such as an
        /// unparsable connection string, are traced and give false.
        /// </summary>
        public static bool FindLegacyDatabase(out string mdfPath)
        {
            mdfPath = null;
            try
            {
                var defaultPath = PathHelper.GetDefaultDatabaseFilename();
                if (File.Exists(defaultPath))
                {
                    mdfPath = defaultPath;
                    return true;
                }

                var connectionString = Properties.Settings.Default.DatabaseConnectionString;
                if (!string.IsNullOrEmpty(connectionString))
                {
                    var builder = new SqlConnectionStringBuilder(connectionString);
                    var attached = builder.AttachDBFilename;
                    if (!string.IsNullOrEmpty(attached) && File.Exists(attached))
                    {
                        mdfPath = attached;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(
                    string.Format("LocalDbToSqliteMigrator.FindLegacyDatabase failed: {0}", ex), "Error");
            }

            return mdfPath != null;
        }

        /// <summary>
        /// File.Move does not overwrite, so this only completes when no file exists yet at
        /// DatabaseFilePath; otherwise the move throws, and the catch block reports the failure and
        /// removes the side file.
        /// </summary>
        public static MigrationResult Migrate(string mdfPath)
        {
            var result = new MigrationResult();
            // A side file name is used so the real database path stays untouched until
            // verification passes; leftovers of an earlier run, with their -wal and -shm files,
            // are deleted first so the schema starts empty.
            var uebernahmeDatei = SqliteDatabaseHelper.DatabaseFilePath + ".uebernahme";

            try
            {
                DeleteSqliteDatabaseFiles(uebernahmeDatei);
                SqliteDatabaseHelper.EnsureSchemaCreated(uebernahmeDatei);

                using (var source = OpenSourceConnection(mdfPath))
                using (var target = SqliteDatabaseHelper.CreateOpenConnection(uebernahmeDatei))
                using (var transaction = target.BeginTransaction())
                {
                    // Every row goes through this one transaction, so nothing is committed to the
                    // side file until all tables are copied and verified.
                    foreach (var table in Tables)
                        result.CopiedRows[table] = CopyTable(source, target, transaction, table);

                    foreach (var table in Tables)
                    {
                        // Source names are quoted with brackets for SQL Server and target names
                        // with double quotes for SQLite. A mismatch rolls back, deletes the side
                        // file and returns Success false, with the table name and both counts in
                        // FailureReason.
                        var quelleZeilen = ExecuteScalarInt(source,
                            "SELECT COUNT(*) FROM [" + table + "]");
                        var zielZeilen = ExecuteScalarInt(target,
                            "SELECT COUNT(*) FROM \"" + table + "\"");

                        if (quelleZeilen != zielZeilen)
                        {
                            result.Success = false;
                            result.FailureReason =
                                string.Format("{0}: Quelle {1} Zeilen, Ziel {2} Zeilen.", table, quelleZeilen,
                                    zielZeilen);
                            System.Diagnostics.Trace.WriteLine(
                                "LocalDbToSqliteMigrator: Verifikation fehlgeschlagen - " + result.FailureReason,
                                "Error");
                            transaction.Rollback();
                            DeleteSqliteDatabaseFiles(uebernahmeDatei);
                            return result;
                        }
                    }

                    transaction.Commit();
                }

                // Pools are cleared so that no pooled SQLite connection still holds the side file
                // open when it is moved.
                SQLiteConnection.ClearAllPools();
                File.Move(uebernahmeDatei, SqliteDatabaseHelper.DatabaseFilePath);
                result.Success = true;
                System.Diagnostics.Trace.WriteLine(
                    "LocalDbToSqliteMigrator: Uebernahme erfolgreich.\n" + result.BuildSummary(), "Info");
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.FailureReason = ex.Message;
                // Set only when OpenSourceConnection could not open a connection even after
                // restarting LocalDB.
                result.RequiresComputerRestart = ex is LocalDbUnavailableException;

                System.Diagnostics.Trace.WriteLine(
                    string.Format("LocalDbToSqliteMigrator.Migrate failed: {0}", ex), "Error");
                DeleteSqliteDatabaseFiles(uebernahmeDatei);
            }

            return result;
        }

        /// <summary>
        /// Tries two connection strings, each with a 10-second connect timeout: the configured
        /// GpxDataModel string, and one built from its data source with the given .mdf attached and
        /// integrated security. At most four attempts are made: both strings, then both again after
        /// a LocalDB restart. The first connection that opens is returned open and belongs to the
        /// caller; if every attempt fails, LocalDbUnavailableException carries the last error.
        /// </summary>
        static SqlConnection OpenSourceConnection(string mdfPath)
        {
            var registriert =
                new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["GpxDataModel"]
                    .ConnectionString)
                {
                    ConnectTimeout = 10
                };
            var angehaengt = new SqlConnectionStringBuilder
            {
                DataSource = registriert.DataSource,
                AttachDBFilename = mdfPath,
                IntegratedSecurity = true,
                ConnectTimeout = 10
            };

            Exception letzter = null;
            for (int anlauf = 1; anlauf <= 2; anlauf++)
            {
                foreach (var builder in new[] { registriert, angehaengt })
                {
                    try
                    {
                        var connection = new SqlConnection(builder.ConnectionString);
                        connection.Open();
                        return connection;
                    }
                    catch (Exception ex)
                    {
                        letzter = ex;
                        System.Diagnostics.Trace.WriteLine(string.Format(
                            "LocalDbToSqliteMigrator: Verbindung (Anlauf {0}, {1}) fehlgeschlagen: {2}", anlauf,
                            builder == registriert ? "registriert" : "AttachDbFilename", ex.Message), "Warning");
                    }
                }

                if (anlauf == 1)
                {
                    System.Diagnostics.Trace.WriteLine(
                        "LocalDbToSqliteMigrator: LocalDB antwortet nicht - Instanz wird neu gestartet (TD-7-Nachlauf?).",
                        "Warning");
                    SqlServerLocalDBHelper.TryRestartMSSQLLocalDB();
                    // Clearing the SQL Server pools drops connections pooled before the restart,
                    // so the second round opens new ones.
                    SqlConnection.ClearAllPools();
                }
            }

            throw new LocalDbUnavailableException(letzter?.Message ?? "LocalDB antwortet nicht.", letzter);
        }

        /// <summary>
        /// Copies only the columns that exist in both the source and the target table. Source-only
        /// columns are traced and skipped, and target-only columns are left to their SQLite
        /// default. Names are matched case-insensitively and inserted with the source spelling.
        /// Returns the number of rows inserted.
        /// </summary>
        static int CopyTable(SqlConnection source, SQLiteConnection target, SQLiteTransaction transaction,
            string table)
        {
            int zeilen = 0;
            var zielSpalten = ReadTargetColumns(target, transaction, table);

            using (var command = source.CreateCommand())
            {
                command.CommandText = "SELECT * FROM [" + table + "]";
                using (var reader = command.ExecuteReader())
                {
                    var quelleSpalten = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList();
                    var spalten = quelleSpalten.Where(c => zielSpalten.Contains(c)).ToList();

                    foreach (var ungemappt in quelleSpalten.Except(spalten))
                        System.Diagnostics.Trace.WriteLine(
                            "LocalDbToSqliteMigrator: " + table + "." + ungemappt +
                            " existiert im heutigen Modell nicht mehr und wird nicht uebernommen.",
                            "Warning");

                    string spaltenListe = string.Join(", ", spalten.Select(c => "\"" + c + "\""));
                    string paramListe = string.Join(", ", spalten.Select(c => "@" + c));
                    // Example: with columns Id and Name this becomes INSERT INTO "POIs" ("Id",
                    // "Name") VALUES (@Id, @Name). The parameters are created once, and only their
                    // values change per row.
                    string insertSql = "INSERT INTO \"" + table + "\" (" + spaltenListe + ") VALUES (" + paramListe + ")";

                    using (var insert = target.CreateCommand())
                    {
                        insert.Transaction = transaction;
                        insert.CommandText = insertSql;
                        foreach (string spalte in spalten)
                            insert.Parameters.Add(new SQLiteParameter("@" + spalte));

                        while (reader.Read())
                        {
                            for (int i = 0; i < spalten.Count; i++)
                            {
                                // The ordinal is looked up by name because spalten is a filtered
                                // subset, so index i need not match the reader's column index.
                                int ordinal = reader.GetOrdinal(spalten[i]);
                                // Database nulls are passed as DBNull; every other value is passed
                                // on as the SQL Server reader returns it.
                                insert.Parameters[i].Value =
                                    reader.IsDBNull(ordinal) ? (object)DBNull.Value : reader.GetValue(ordinal);
                            }

                            insert.ExecuteNonQuery();
                            zeilen++;
                        }
                    }
                }
            }

            return zeilen;
        }

        static HashSet<string> ReadTargetColumns(SQLiteConnection target, SQLiteTransaction transaction,
            string table)
        {
            var spalten = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var command = target.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "PRAGMA table_info(\"" + table + "\")";
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        spalten.Add(Convert.ToString(reader["name"]));
            }

            return spalten;
        }

        /// <summary>
        /// Runs the query on the bare connection and converts the first column of the first row to
        /// int; it is used for COUNT(*) on both databases.
        /// </summary>
        static int ExecuteScalarInt(IDbConnection connection, string sql)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                return Convert.ToInt32(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// Clears the SQLite pools so open handles do not block deletion, then removes the file and
        /// its -wal and -shm companions. Errors are traced and swallowed, so callers carry on
        /// either way.
        /// </summary>
        static void DeleteSqliteDatabaseFiles(string databaseFilePath)
        {
            try
            {
                SQLiteConnection.ClearAllPools();
                foreach (var file in new[] { databaseFilePath, databaseFilePath + "-wal", databaseFilePath + "-shm" })
                {
                    if (File.Exists(file))
                        File.Delete(file);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(
                    string.Format("LocalDbToSqliteMigrator.DeleteSqliteDatabaseFiles failed: {0}", ex),
                    "Error");
            }
        }

        /// <summary>
        /// Outcome of Migrate; CopiedRows maps each copied table to the number of rows inserted
        /// into it.
        /// </summary>
        public sealed class MigrationResult
        {
            public Dictionary<string, int> CopiedRows { get; } = new Dictionary<string, int>();
            public bool Success { get; set; }
            public string FailureReason { get; set; }
            public bool RequiresComputerRestart { get; set; }

            /// <summary>
            /// Lists every table in Tables order as "name: count"; a table that was never reached
            /// shows 0.
            /// </summary>
            public string BuildSummary()
            {
                var sb = new StringBuilder();
                foreach (var table in Tables)
                {
                    CopiedRows.TryGetValue(table, out int zeilen);
                    sb.AppendLine(string.Format("{0}: {1}", table, zeilen));
                }

                return sb.ToString();
            }
        }
    }
}
