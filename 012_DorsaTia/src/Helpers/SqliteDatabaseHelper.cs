using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using DorsaTia.DataModel;
using DorsaTia.Migrations;
using DorsaTia.Properties;

namespace DorsaTia.Helpers {

    /// <summary>
    /// Zentraler Helfer fuer die SQLite-Datenbank.
    ///
    /// Alle Anwendungsdaten liegen in einer einzelnen Datei
    /// <c>DorsaTia.db</c> im App-Data-Ordner. Diese Klasse kapselt das
    /// Oeffnen der Verbindung sowie das Initialisieren der Datei
    /// von Grund auf neu.
    ///
    /// Das Schema wird aus den EF-Metadaten von <see cref="GpxDataModel"/>
    /// abgeleitet.
    /// </summary>
    public static class SqliteDatabaseHelper
    {
        /// <summary>
        /// Aktuelle SQLite-Schemaversion.
        /// </summary>
        public const int SchemaVersion = 1;

        /// <summary>
        /// Set only after RegisterFunction succeeds, so a failed registration is tried again on the
        /// next connection. The flag is not synchronized, so two threads may both register on first
        /// use.
        /// </summary>
        private static bool functionsRegistered;

        /// <summary>
        /// <c>true</c>, wenn die SQLite-Datenbank verwendet wird; <c>false</c>,
        /// wenn <see cref="Settings.UseSqlServerLegacyEngine"/> gesetzt ist.
        /// </summary>
        public static bool UseSqlite
        {
            get
            {
                try
                {
                    return !Settings.Default.UseSqlServerLegacyEngine;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("SqliteDatabaseHelper.UseSqlite failed: {0}", ex), "Error");
                    // When the setting cannot be read, SQLite is taken as the engine, so a broken
                    // settings file never selects the legacy engine.
                    return true;
                }
            }
        }

        /// <summary>
        /// Liefert den vollen Pfad zur SQLite-Datenbankdatei.
        /// </summary>
        public static string DatabaseFilePath
        {
            get
            {
                return System.IO.Path.Combine(PathHelper.GetAppDataFolder(), "DorsaTia.db");
            }
        }

        /// <summary>
        /// <c>true</c>, wenn die SQLite-Datenbankdatei existiert.
        /// </summary>
        public static bool DatabaseFileExists
        {
            get
            {
                return System.IO.File.Exists(DatabaseFilePath);
            }
        }

        /// <summary>
        /// <c>true</c>, wenn die Datenbankdatei die Tabelle
        /// <c>SupportedVersions</c> enthaelt. Eine leere oder fremde Datei wird so
        /// von einer gueltigen Datenbank unterschieden.
        /// </summary>
        public static bool IsDatabaseInitialized
        {
            get
            {
                if (!DatabaseFileExists)
                {
                    return false;
                }
                try
                {
                    using (SQLiteConnection connection = CreateOpenConnection())
                    using (SQLiteCommand command = connection.CreateCommand())
                    {
                        // Only SupportedVersions is checked because SeedIfEmpty fills it last,
                        // after the schema exists. A file that SQLite can open but that lacks this
                        // table counts as uninitialized.
                        command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' " +
                            "AND name='SupportedVersions'";
                        return System.Convert.ToInt32(command.ExecuteScalar()) > 0;
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("SqliteDatabaseHelper.IsDatabaseInitialized failed: {0}", ex), "Error");
                    // A file that is not a SQLite database makes the open or the query throw, and
                    // that is reported as uninitialized, which lets DeleteUninitializedDatabase
                    // remove it.
                    return false;
                }
            }
        }

        /// <summary>
        /// Loescht eine bereits vorhandene, aber noch nicht initialisierte
        /// Datenbankdatei (samt WAL-/SHM-Begleitdateien) damit
        /// <see cref="EnsureDatabaseCreated"/> eine frische Datenbank anlegen
        /// kann.
        /// </summary>
        public static void DeleteUninitializedDatabase()
        {
            try
            {
                // A file that already holds SupportedVersions is never deleted here, so this call
                // does nothing to a working database.
                if (!DatabaseFileExists || IsDatabaseInitialized)
                {
                    return;
                }
                // Pooled connections, including the one IsDatabaseInitialized just opened, can
                // keep the file locked. They have to be released before File.Delete, or the delete
                // fails and is only logged.
                SQLiteConnection.ClearAllPools();
                // WAL mode leaves -wal and -shm files next to the database. If they stayed behind,
                // SQLite could replay an old journal into the new file.
                string[] files = new string[]
                {
                    DatabaseFilePath,
                    DatabaseFilePath + "-wal",
                    DatabaseFilePath + "-shm"
                };
                foreach (string file in files)
                {
                    if (System.IO.File.Exists(file))
                    {
                        System.IO.File.Delete(file);
                    }
                }
                System.Diagnostics.Trace.WriteLine("SqliteDatabaseHelper: uninitialisierte Datenbankdatei entfernt.", "Warning");
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the caller goes on to EnsureDatabaseCreated even if
                // the old file is still there.
                System.Diagnostics.Trace.WriteLine(string.Format("SqliteDatabaseHelper.DeleteUninitializedDatabase failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Registriert die benutzerdefinierte culture-aware LIKE-Funktion
        /// (<see cref="SqliteCultureAwareLikeFunction"/>) beim SQLite-Provider.
        /// </summary>
        public static void RegisterFunctions()
        {
            // SQLiteFunction.RegisterFunction registers for the whole process, so this runs once
            // per process and not once per connection.
            if (functionsRegistered)
            {
                return;
            }
            try
            {
                SQLiteFunction.RegisterFunction(typeof(SqliteCultureAwareLikeFunction));
                functionsRegistered = true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("SqliteDatabaseHelper.RegisterFunctions failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Baut die Verbindungszeichenfolge fuer die SQLite-Datenbank auf.
        /// </summary>
        /// <param name="databaseFilePath">Optionaler alternativer Dateipfad;
        /// ohne Angabe wird der Standardpfad <see cref="DatabaseFilePath"/> verwendet.</param>
        /// <returns>Die fertige Verbindungszeichenfolge.</returns>
        public static string BuildConnectionString(string databaseFilePath = null)
        {
            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder
            {
                DataSource = databaseFilePath ?? DatabaseFilePath,
                Version = 3,
                BinaryGUID = false,
                DateTimeFormat = SQLiteDateFormats.ISO8601,
                DateTimeKind = DateTimeKind.Unspecified,
                ForeignKeys = true,
                JournalMode = SQLiteJournalModeEnum.Wal,
                BusyTimeout = 5000,
                DefaultTimeout = 30
            };
            return builder.ConnectionString;
        }

        /// <summary>
        /// Erstellt eine ungeoeffnete <see cref="DbConnection"/> zur
        /// SQLite-Datenbank fuer den EF-Context.
        ///
        /// Registriert vorher die benutzerdefinierten SQLite-Funktionen.
        /// </summary>
        /// <returns>Eine ungeoeffnete Verbindung.</returns>
        public static DbConnection CreateEfConnection()
        {
            RegisterFunctions();
            // EF opens and closes this connection itself, so it is handed over unopened.
            return new SQLiteConnection(BuildConnectionString());
        }

        /// <summary>
        /// Erstellt und oeffnet eine Verbindung zur SQLite-Datenbank.
        /// </summary>
        /// <param name="databaseFilePath">Optionaler alternativer Dateipfad;
        /// ohne Angabe wird der Standardpfad <see cref="DatabaseFilePath"/> verwendet.</param>
        /// <returns>Eine geoeffnete Verbindung.</returns>
        public static SQLiteConnection CreateOpenConnection(string databaseFilePath = null)
        {
            // Functions must be registered before Open, so that the new connection already carries
            // the culture-aware LIKE.
            RegisterFunctions();
            SQLiteConnection connection = new SQLiteConnection(BuildConnectionString(databaseFilePath));
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Legt bei Bedarf die Datenbankdatei an, erstellt das Schema und
        /// befuellt die Nachschlagetabellen (POI-Typen, POI-Kategorien,
        /// unterstuetzte Versionen).
        ///
        /// Fuehrt zunaechst <see cref="EnsureSchemaCreated"/> aus (legt alle
        /// Tabellen an, falls sie fehlen) und befuellt danach die
        /// Nachschlagetabellen via <see cref="SeedIfEmpty"/>.
        /// </summary>
        public static void EnsureDatabaseCreated()
        {
            // The schema must exist before seeding, because SeedIfEmpty goes through EF and needs
            // the tables to be there.
            EnsureSchemaCreated();
            SeedIfEmpty();
        }

        /// <summary>
        /// Legt das Schema an, falls es noch nicht existiert, und setzt
        /// die Schemaversion.
        /// </summary>
        public static void EnsureSchemaCreated(string databaseFilePath = null)
        {
            RegisterFunctions();
            using (SQLiteConnection connection = CreateOpenConnection(databaseFilePath))
            {
                // Every statement uses IF NOT EXISTS, so running this on an existing database adds
                // only missing tables and indexes and never changes columns that already exist.
                string schemaDdl = BuildSchemaDdlFromEfMetadata();
                using (SQLiteCommand ddl = connection.CreateCommand())
                {
                    ddl.CommandText = schemaDdl;
                    // The whole script is sent as one command text, so it relies on the SQLite
                    // provider running every statement in it, one after another.
                    ddl.ExecuteNonQuery();
                }

                using (SQLiteCommand version = connection.CreateCommand())
                {
                    // user_version is written on every call, even when the tables already existed.
                    version.CommandText = string.Format("PRAGMA user_version = {0};", SchemaVersion);
                    version.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Befuellt die Nachschlagetabellen (POI-Typen, POI-Kategorien,
        /// unterstuetzte Versionen), falls sie leer sind.
        /// </summary>
        public static void SeedIfEmpty()
        {
            try
            {
                using (GpxDataModel db = new GpxDataModel())
                {
                    Configuration.InsertPOITypes(db);
                    Configuration.InsertPOICategories(db);

                    // SupportedVersions gets exactly one row, and only when the table is empty.
                    // IsDatabaseInitialized relies on this table existing.
                    if (!db.SupportedVersions.Any())
                    {
                        SupportedVersion d = db.SupportedVersions.Create();
                        d.Version = AppVersionHelper.GetAssemblyVersion();
                        db.SupportedVersions.Add(d);
                        db.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("SqliteDatabaseHelper.SeedIfEmpty failed: {0}", ex), "Error");
                // The error is rethrown after logging, so a failed seed stops
                // EnsureDatabaseCreated instead of leaving a half-filled database unnoticed.
                throw;
            }
        }

        /// <summary>
        /// Erzeugt das SQL-Skript zum Anlegen aller Tabellen aus dem
        /// EF-Metadatenmodell von <see cref="GpxDataModel"/> sowie der
        /// Indizes auf der POI-Tabelle.
        /// </summary>
        public static string BuildSchemaDdlFromEfMetadata()
        {
            StringBuilder sb = new StringBuilder();
            using (GpxDataModel context = new GpxDataModel())
            {
                System.Data.Entity.Core.Metadata.Edm.EntityContainer container = ((System.Data.Entity.Infrastructure.IObjectContextAdapter)context).ObjectContext.MetadataWorkspace
                    .GetItems<System.Data.Entity.Core.Metadata.Edm.EntityContainer>(System.Data.Entity.Core.Metadata.Edm.DataSpace.CSpace).Single();

                // CREATE TABLE is emitted in entity-set order and no FOREIGN KEY clauses are
                // generated, so the order of tables does not matter.
                foreach (System.Data.Entity.Core.Metadata.Edm.EntitySet entitySet
                    in container.BaseEntitySets.OfType<System.Data.Entity.Core.Metadata.Edm.EntitySet>())
                {
                    System.Data.Entity.Core.Metadata.Edm.EntityType entityType = entitySet.ElementType;
                    // Composite keys would put PRIMARY KEY on every key column, which SQLite
                    // rejects. This layout therefore assumes one integer key per entity.
                    HashSet<string> keyProps = new HashSet<string>(
                        entityType.KeyProperties.Select(k => k.Name));

                    sb.AppendLine(string.Format("CREATE TABLE IF NOT EXISTS \"{0}\" (", entitySet.Name));
                    List<string> columns = new List<string>();
                    foreach (System.Data.Entity.Core.Metadata.Edm.EdmProperty property in entityType.Properties)
                    {
                        string columnDef = "    \"" + property.Name + "\" " +
                            MapColumnType(property, keyProps.Contains(property.Name));
                        columns.Add(columnDef);
                    }
                    sb.AppendLine(string.Join("," + Environment.NewLine, columns));
                    sb.AppendLine(");");
                }
            }

            // POIs nach Name, nach Breite/Laenge sortieren (Umkreissuchen).
            sb.AppendLine("CREATE INDEX IF NOT EXISTS \"IDX_Name\" ON \"POIs\" (\"Name\");");
            // These indexes assume a "POIs" table with Name, Latitude and Longitude columns. If
            // that entity set is renamed, the script fails.
            sb.AppendLine("CREATE INDEX IF NOT EXISTS \"IDX_Latitude\" ON \"POIs\" (\"Latitude\");");
            sb.AppendLine("CREATE INDEX IF NOT EXISTS \"IDX_Longitude\" ON \"POIs\" (\"Longitude\");");

            return sb.ToString();
        }

        private static string MapColumnType(System.Data.Entity.Core.Metadata.Edm.EdmProperty property, bool isKey)
        {
            if (isKey)
            {
                // Any key column becomes an AUTOINCREMENT integer, whatever its model type.
                // Because of AUTOINCREMENT, SQLite records counters in sqlite_sequence, which
                // ResetAutoIncrementCounters clears.
                return "INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL";
            }

            System.Data.Entity.Core.Metadata.Edm.PrimitiveTypeKind kind =
                ((System.Data.Entity.Core.Metadata.Edm.PrimitiveType)property.TypeUsage.EdmType).PrimitiveTypeKind;

            string ddlType;
            switch (kind)
            {
                case System.Data.Entity.Core.Metadata.Edm.PrimitiveTypeKind.String:
                    // With NOCASE, "=" and ORDER BY on text columns ignore case, but only for
                    // ASCII letters.
                    ddlType = "nvarchar COLLATE NOCASE"; // Case-insensitiver Vergleich.
                    break;
                case System.Data.Entity.Core.Metadata.Edm.PrimitiveTypeKind.Int32:
                    ddlType = "int";
                    break;
                case System.Data.Entity.Core.Metadata.Edm.PrimitiveTypeKind.Int64:
                    ddlType = "bigint";
                    break;
                case System.Data.Entity.Core.Metadata.Edm.PrimitiveTypeKind.Double:
                case System.Data.Entity.Core.Metadata.Edm.PrimitiveTypeKind.Single:
                    // Single and Double both map to float, which SQLite stores as an 8-byte REAL.
                    ddlType = "float";
                    break;
                case System.Data.Entity.Core.Metadata.Edm.PrimitiveTypeKind.DateTime:
                    ddlType = "datetime";
                    break;
                case System.Data.Entity.Core.Metadata.Edm.PrimitiveTypeKind.Boolean:
                    ddlType = "bit";
                    break;
                case System.Data.Entity.Core.Metadata.Edm.PrimitiveTypeKind.Guid:
                    ddlType = "uniqueidentifier";
                    break;
                case System.Data.Entity.Core.Metadata.Edm.PrimitiveTypeKind.Decimal:
                    ddlType = "decimal";
                    break;
                case System.Data.Entity.Core.Metadata.Edm.PrimitiveTypeKind.Binary:
                    ddlType = "blob";
                    break;
                default:
                    // Unmapped kinds, for example DateTimeOffset or Time, stop schema creation
                    // completely instead of creating an untyped column.
                    throw new NotSupportedException(string.Format(
                        "SqliteDatabaseHelper: Spaltentyp {0} fuer {1} ist nicht abgebildet.", kind, property.Name));
            }

            return property.Nullable ? ddlType : ddlType + " NOT NULL";
        }

        /// <summary>
        /// Setzt die SQLite-AUTOINCREMENT-Zaehler der Anwendungstabellen zurueck.
        /// </summary>
        /// <param name="db">Der aktive <see cref="GpxDataModel"/>.</param>
        public static void ResetAutoIncrementCounters(GpxDataModel db)
        {
            // Only clears the counters; the caller must have emptied these tables first, or new
            // keys can collide with existing rows. Clearing also lets the next row start again at
            // 1.
            db.Database.ExecuteSqlCommand(
                "DELETE FROM sqlite_sequence WHERE name IN ('Tracks','Routes','POIs','POITypes','POICategories','SupportedVersions')",
                Array.Empty<object>());
        }
    }
}
