/*
 * Checks at startup that a usable GPX database exists for the running app version, and provides
 * the Entity Framework context over tracks, routes, POIs and version rows. The work runs on one of
 * two engines: a SQLite file, or SQL Server LocalDB reached through a master-database connection
 * string. Both version checks can create, attach or migrate the database, show dialogs over the
 * splash screen, or end the process; on success they record the current assembly version and set
 * IsDatabaseAvailable. The LocalDB path retries itself once after a hung instance is restarted,
 * and the static restart flag bounds that retry. CleanupDatabase empties the tables, resets their
 * identity counters, re-seeds the POI types and categories, and deletes the stored files and
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Migrations;
using DorsaTia.Properties;
using DorsaTia.ViewModels;
using Configuration = DorsaTia.Migrations.Configuration;

namespace DorsaTia.DataModel
{
	public class GpxDataModel : DbContext
	{
		/// <summary>
		/// Database name looked up in master.sys.databases and used for the SupportedVersions table
		/// check on the LocalDB path.
		/// </summary>
		public const string DatabaseName = "DorsaTia.GpxDataModel";
		/// <summary>
		/// Backing field for CompatibleVersions; stays null until that property is first read.
		/// </summary>
		static List<string> compatibleVersions = null;
		/// <summary>
		/// Opened in the browser when the user declines the SQLite migration, and inserted into the
		/// decline message.
		/// </summary>
		public const string LegacyVersionUrl = "https://portal.example/Info/Products";
		/// <summary>
		/// Set once a LocalDB restart has been tried, so TryRecoverFromHangingLocalDb restarts at
		/// most once per process. This also stops CheckSupportedVersions from calling itself more
		/// than once from its catch blocks.
		/// </summary>
		static bool localDbRestartAttempted;

		/// <summary>
		/// Passing true makes the context own, and so dispose, the connection it gets from
		/// CreateDefaultEngineConnection.
		/// </summary>
		public GpxDataModel() : base(CreateDefaultEngineConnection(), true)
		{
			// Must run on every construction, because the initializer registered depends on which
			// engine is active at that moment.
			ApplyInitializerForActiveEngine();
		}

		/// <summary>
		/// Creates the connection for the active database engine: SQLite or SQL Server LocalDB.
		/// </summary>
		static DbConnection CreateDefaultEngineConnection()
		{
			if (SqliteDatabaseHelper.UseSqlite)
			{
				return SqliteDatabaseHelper.CreateEfConnection();
			}

			// LocalDB path: uses the "GpxDataModel" entry from the application configuration, not
			// the master connection string in Settings.
			return new SqlConnection(ConfigurationManager.ConnectionStrings["GpxDataModel"].ConnectionString);
		}

		static void ApplyInitializerForActiveEngine()
		{
			if (SqliteDatabaseHelper.UseSqlite)
			{
				// A null initializer keeps Entity Framework from creating or migrating the SQLite
				// schema. That schema is set up by SqliteDatabaseHelper.EnsureDatabaseCreated,
				// which CheckSupportedVersionsSqlite calls before the context is first used.
				Database.SetInitializer<GpxDataModel>(null);
			}
			else
			{
				Database.SetInitializer(new MigrateDatabaseToLatestVersion<GpxDataModel, Configuration>());
			}
		}

		/// <summary>
		/// Registers the migrations initializer whatever engine is active. CreateNewDatabase uses
		/// this constructor with an open master connection and contextOwnsConnection false, so the
		/// connection is not disposed with the context.
		/// </summary>
		public GpxDataModel(DbConnection existingConnection, bool contextOwnsConnection) : base(existingConnection, contextOwnsConnection)
		{
			Database.SetInitializer(new MigrateDatabaseToLatestVersion<GpxDataModel, Configuration>());
		}

        public GpxDataModel(string connectionString) : base(connectionString)
        {
			Database.SetInitializer(new MigrateDatabaseToLatestVersion<GpxDataModel, Configuration>());
		}

		#region Properties
		public DbSet<SupportedVersion> SupportedVersions { get; set; }

		public DbSet<Track> Tracks { get; set; }
        public DbSet<Route> Routes { get; set; }
		public DbSet<POIType> POITypes { get; set; }
		public DbSet<POICategory> POICategories { get; set; }
		public DbSet<POI> POIs { get; set; }

		/// <summary>
		/// Built on the first read; every later read returns that same list instance.
		/// </summary>
		public static List<string> CompatibleVersions
		{
			get
			{
				if (compatibleVersions == null)
				{
					compatibleVersions = new List<string>()
					{
						"6.0.0", "6.0.1", "6.0.2", "6.1.0",
						"7.0.0", "7.0.1", "7.0.2", "7.0.3", "7.0.4", "7.0.5", "7.0.6", "7.0.7", "7.0.8", "7.0.9", "7.0.10",
						"7.0.11", "7.0.12", "7.0.13", "7.0.14", "7.0.15",
						"7.1.0", "7.1.1", "7.1.2", "7.1.3", "7.1.4"
					};
				}
				return compatibleVersions;
			}
		}
		#endregion

		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			base.OnModelCreating(modelBuilder);
		}

		/// <summary>
		/// LocalDB path in order: check LocalDB is installed, check the database is registered and
		/// holds the SupportedVersions table, create or attach it if the user agrees, then read the
		/// stored versions and compare them with the assembly version. Returns true when the
		/// version is found or was just recorded, and false after a non-SQL error the user was
		/// shown.
		/// </summary>
		public static bool CheckSupportedVersions()
		{
			if (SqliteDatabaseHelper.UseSqlite)
			{
				return CheckSupportedVersionsSqlite();
			}

			Trace.WriteLine("GpxDataModel.CheckSupportedVersions Enter: " + DateTime.Now.ToString("HH:mm:ss:FFFF"), "Info");

			bool result = false;
			try
			{
				// Without LocalDB the engine setting is switched off and saved, the user is told,
				// and the SQLite check decides the result instead.
				if (!SqlServerLocalDBHelper.IsSqlServerLocalDBInstalled())
				{
					Trace.WriteLine("GpxDataModel: SQL-Server-Modus gewaehlt, aber keine LocalDB installiert - Rueckfall auf SQLite.", "Warning");
					Settings.Default.UseSqlServerLegacyEngine = false;
					Settings.Default.Save();

					SplashScreenHelper.Current.SendToBack();
					MessageBox.Show(SplashScreenHelper.Current.Window, Resources.Message_LegacyEngineWithoutLocalDb, Resources.Text_Hint, MessageBoxButton.OK, MessageBoxImage.Asterisk);

					return CheckSupportedVersionsSqlite();
				}

				string currentVersion = AppVersionHelper.GetAssemblyVersion();

				// The connection first targets master; it is pointed at the GPX database further
				// down.
				using (SqlConnection connection = new SqlConnection(Settings.Default.DatabaseConnectionStringMasterDB))
				{
					connection.Open();

					bool tablesExist = false;
					// Opens its own master connection; the table check below reuses this one and
					// names the database in a three-part query.
					bool databaseIsRegistered = CheckDatabaseIsRegistered(DatabaseName);
					if (databaseIsRegistered)
					{
						tablesExist = CheckTableExists(connection, DatabaseName, "SupportedVersions");
					}
					// Covers both an unregistered database and a registered one without the
					// SupportedVersions table.
					if (!databaseIsRegistered || !tablesExist)
					{
						SplashScreenHelper.Current.SendToBack();
						// The dialog below waits for the user, so the connection is not kept open
						// while it is shown.
						connection.Close();

						MessageBoxResult messageBoxResult = MessageBox.Show(SplashScreenHelper.Current.Window, Resources.Message_CreateSqlServerDatabase, Resources.Text_Question, MessageBoxButton.YesNo, MessageBoxImage.Question);
						if (messageBoxResult == MessageBoxResult.Yes)
						{
							// An unregistered database is attached when both the data and the log
							// file exist; otherwise a new database is created.
							if (!databaseIsRegistered && CheckDatabaseFilesExist())
							{
								// Both files being present means a database created earlier exists
								// on disk and is only missing from LocalDB's registry.
								AttachExistingDatabase();
							}
							else
							{
								CreateNewDatabase();
							}
						}
						else
						{
							OfflineHelpHelper.OpenInDefaultBrowser("datenbank");
							// Declining leaves no database to work with, so the process ends with
							// -1 after the help page opens.
							Environment.Exit(-1);
						}
					}

					// SqlConnection only accepts a new ConnectionString while closed, so the close
					// here is needed before the assignment below.
					connection.Close();

					GpxDataModel db = new GpxDataModel();

					// Reuses the same SqlConnection object, now pointed at the database the
					// context's connection string names.
					connection.ConnectionString = db.Database.Connection.ConnectionString;
					connection.Open();

					SqlCommand command = connection.CreateCommand();

					command.CommandText = "select VERSION from SupportedVersions";
					List<string> versions = new List<string>();
					using (SqlDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							// Collects every stored version string, in the order the reader
							// returns the rows.
							versions.Add(SqlHelper.Read<string>(reader, "Version"));
						}
					}

					// An exact string match decides the result. For example, assembly version
					// "7.1.4" passes only if a row holds exactly "7.1.4".
					if (versions.Any(v => v == currentVersion))
					{
						// ready!
						Trace.WriteLine($"Current GPX database version: {currentVersion}", "Info");
						result = true;
					}
					else if (!versions.Any(v => v == currentVersion))
					{
						SplashScreenHelper.Current.SendToBack();
						string msg = "";
						try
						{
							// versions.LastOrDefault() is the last row read, or null when the
							// table is empty. The fixed English text is a fallback for when
							// formatting the resource fails.
							msg = string.Format(Resources.Error_DatabaseOutdated, versions.LastOrDefault());
						}
						catch
						{
							msg = "The database seems to be outdated. Last supported Version: " + versions.LastOrDefault() + "\n\nDo you want to try to migrate the database to the latest version?";
						}
						Trace.WriteLine(msg, "Error");
						MessageBoxResult messageBoxResult = MessageBox.Show(SplashScreenHelper.Current.Window, msg, Resources.Text_VersionConflictDetected, MessageBoxButton.YesNo, MessageBoxImage.Question);
						// Only an explicit No ends the program (exit code 0). Yes goes on to
						// record the current version.
						if (messageBoxResult == MessageBoxResult.No)
						{
							// close program
							OfflineHelpHelper.OpenInDefaultBrowser("datenbank");
							Environment.Exit(0);
						}

						// Records the current version, and the flag and result below treat the
						// database as usable without querying it again.
						MigrationWorker.UpdateCurrentVersion(currentVersion);
#pragma warning disable CS0618 // Type or member is obsolete
						Settings.Default.IsDatabaseAvailable = true;
#pragma warning restore CS0618 // Type or member is obsolete
						result = true;
					}
				}
			}
			catch (SqlException ex)
			{
				Trace.WriteLine($"GpxDataModel.CheckSupportedVersions failed: {ex}", "Error");

				// The LocalDB instance can go unresponsive, e.g. after an unexpected reboot.
				// Restarting the instance restarts only the sqlservr.exe process - the MDF/LDF files stay untouched.
				if (TryRecoverFromHangingLocalDb())
				{
					// The restart worked, so the whole check runs again. The flag set in
					// TryRecoverFromHangingLocalDb makes a second failure skip this branch.
					return CheckSupportedVersions();
				}

				SplashScreenHelper.Current.SendToBack();
				// Native error 2 in the inner Win32Exception: the server was not found or access
				// was denied. Both this case and error 4060 below show the error, open the help
				// page and exit with -1.
				if (ex.InnerException != null && ex.InnerException is System.ComponentModel.Win32Exception && (ex.InnerException as System.ComponentModel.Win32Exception).NativeErrorCode == 2)
				{
					// SQL Sever-Fehler-ID 2
					// Der angegebene Server ist nicht vorhanden oder der Zugriff wurde verweigert: System.Data.SqlClient.SqlException
					MessageBox.Show(SplashScreenHelper.Current.Window, string.Format(Resources.Error_CreateDatabaseFailed, ex.Message), Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
					OfflineHelpHelper.OpenInDefaultBrowser("datenbank");
					Environment.Exit(-1);
				}
				if (ex.Number == 4060)
				{
					// Fehler                                      4060 (ErrorFailedToOpenDatabase)                               Cannot open database "{0}" requested by the login. The login failed.
					MessageBox.Show(SplashScreenHelper.Current.Window, string.Format(Resources.Error_CreateDatabaseFailed, ex.Message), Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
					OfflineHelpHelper.OpenInDefaultBrowser("datenbank");
					Environment.Exit(-1);
				}

				// Last resort before rethrowing: if LocalDB can be recreated, the user is told and
				// the process exits so the next start begins fresh.
				if (SqlServerLocalDBHelper.TryRecreateMSSQLLocalDB(SplashScreenHelper.Current.Window))
				{
					MessageBox.Show(SplashScreenHelper.Current.Window, Resources.Hint_ReCreateDatabaseSuccess, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Asterisk);
					Environment.Exit(-1);
				}
				// Rethrows to the caller; the sibling catch (Exception) below does not catch an
				// exception thrown from this block.
				throw;
			}
			catch (Exception ex)
			{
				string msg = string.Format("{0} {1}", Resources.Error_AnErrorOccured, ex.ToString());
				Trace.WriteLine(msg, "Error");

				if (TryRecoverFromHangingLocalDb())
				{
					return CheckSupportedVersions();
				}

				SplashScreenHelper.Current.CloseSplashScreen();
				MessageBox.Show(msg, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
			}

			return result;
		}

		/// <summary>
		/// The SQLite edition doesn't need a separately installed database engine. If the SQLite database is not
		/// initialized yet and an older LocalDB database is found, the user is offered to migrate it.
		/// </summary>
		static bool CheckSupportedVersionsSqlite()
		{
			// Order matters: drop an uninitialized file, offer the legacy LocalDB migration,
			// create the schema, move the database files, then record the current version. Unlike
			// the LocalDB path, a missing version is recorded without asking the user.
			Trace.WriteLine("GpxDataModel.CheckSupportedVersionsSqlite Enter: " + DateTime.Now.ToString("HH:mm:ss:FFFF"), "Info");

			try
			{
				// Runs before IsDatabaseInitialized is read below.
				SqliteDatabaseHelper.DeleteUninitializedDatabase();

				// Migration is offered only when the SQLite database is not initialized and a
				// legacy LocalDB database is found. legacyConnectionString is filled by
				// FindLegacyDatabase.
				if (!SqliteDatabaseHelper.IsDatabaseInitialized && LocalDbToSqliteMigrator.FindLegacyDatabase(out string legacyConnectionString))
				{
					SplashScreenHelper.Current.SendToBack();

					MessageBoxResult offerResult = MessageBox.Show(SplashScreenHelper.Current.Window, Resources.Message_SqliteMigrationOffer, Resources.Text_Question, MessageBoxButton.OKCancel, MessageBoxImage.Question);
					// Any answer other than OK shows the decline message, opens LegacyVersionUrl
					// and exits with code 0.
					if (offerResult != MessageBoxResult.OK)
					{
						MessageBox.Show(SplashScreenHelper.Current.Window, string.Format(Resources.Message_SqliteMigrationDeclined, LegacyVersionUrl), Resources.Text_Hint, MessageBoxButton.OK, MessageBoxImage.Asterisk);
						Process.Start(LegacyVersionUrl);
						Environment.Exit(0);
					}

					// The window runs on its own thread, so it keeps drawing while Migrate blocks
					// this thread.
					Action closeProgressWindow = ShowMigrationProgressWindow();
					LocalDbToSqliteMigrator.MigrationResult result;
					try
					{
						result = LocalDbToSqliteMigrator.Migrate(legacyConnectionString);
					}
					finally
					{
						// The finally block closes the window even when Migrate throws; that
						// exception then reaches the outer catch.
						closeProgressWindow();
					}

					if (!result.Success)
					{
						// A LocalDB that needs a computer restart exits with 0 after a warning;
						// every other failure exits with -1.
						if (result.RequiresComputerRestart)
						{
							MessageBox.Show(SplashScreenHelper.Current.Window, string.Format(Resources.Message_SqliteMigrationLocalDbUnavailable, result.FailureReason), Resources.Title_ComputerRestartRequired, MessageBoxButton.OK, MessageBoxImage.Warning);
							Environment.Exit(0);
						}

						MessageBox.Show(SplashScreenHelper.Current.Window, string.Format(Resources.Message_SqliteMigrationFailed, result.FailureReason), Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
						Environment.Exit(-1);
					}

					MessageBox.Show(SplashScreenHelper.Current.Window, string.Format(Resources.Message_SqliteMigrationDone, result.BuildSummary()), Resources.Text_Hint, MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}

				// The schema must exist here, because the SQLite initializer is null and the
				// context below would not create it.
				SqliteDatabaseHelper.EnsureDatabaseCreated();

				MigrateDatabaseFilesIfNeeded();

				string currentVersion = AppVersionHelper.GetAssemblyVersion();

				using (GpxDataModel db = new GpxDataModel())
				{
					// Version strings are read through the context; a current version not among
					// them is recorded by MigrationWorker.
					List<string> versions = db.SupportedVersions.Select(v => v.Version).ToList();
					if (!versions.Contains(currentVersion))
					{
						Trace.WriteLine("CheckSupportedVersionsSqlite: Version " + versions.LastOrDefault() + " -> " + currentVersion, "Info");
						MigrationWorker.UpdateCurrentVersion(currentVersion);
					}
				}

#pragma warning disable CS0618 // Type or member is obsolete
				Settings.Default.IsDatabaseAvailable = true;
#pragma warning restore CS0618 // Type or member is obsolete
				return true;
			}
			catch (Exception ex)
			{
				string msg = string.Format("{0} {1}", Resources.Error_AnErrorOccured, ex.ToString());
				Trace.WriteLine(msg, "Error");

				SplashScreenHelper.Current.CloseSplashScreen();
				MessageBox.Show(msg, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
			}

			return false;
		}

		/// <summary>
		/// Checks if the database files have to be moved into the current folder layout and, if so, moves them
		/// while a progress dialog is shown. A failed earlier move is only repeated after the user agrees.
		/// </summary>
		static void MigrateDatabaseFilesIfNeeded()
		{
			// Failures in the file move are logged and swallowed, so startup goes on whatever
			// happens here.
			try
			{
				DatabaseFilesMigrator.MigrationCheck check = DatabaseFilesMigrator.Check();
				if (!check.Needed)
				{
					// No move needed: only the folder structure is ensured.
					DatabaseFileHelper.EnsureFoldersCreated();
					return;
				}

				// Only a move that looks like an earlier failed attempt asks the user first; an
				// ordinary needed move runs without a prompt. After Cancel the check runs again on
				// the next call.
				if (check.LooksLikeFailedMigration)
				{
					SplashScreenHelper.Current.SendToBack();
					MessageBoxResult result = MessageBox.Show(SplashScreenHelper.Current.Window,
						string.Format(Resources.Message_DatabaseFilesMigrationOffer, DatabaseFileHelper.RootFolder, check.Records, TdbFormat.Bytes(check.Bytes)),
						Resources.Text_Question, MessageBoxButton.OKCancel, MessageBoxImage.Question);
					if (result != MessageBoxResult.OK)
					{
						Trace.WriteLine("GpxDataModel: Dateiumzug vom Anwender verschoben.", "Info");
						return;
					}
				}

				Trace.WriteLine("GpxDataModel: Dateiumzug noetig - " + check.Reason, "Info");

				// The progress dialog runs on its own thread and receives progress through
				// progress.Report; finally closes it even if Migrate throws.
				ProgressDialogHelper.Host progress = ProgressDialogHelper.ShowOnOwnThread(Resources.Title_DatabaseFilesMigration, Resources.Text_DatabaseFilesMigrationRunning);
				DatabaseFilesMigrator.MigrationReport report;
				try
				{
					report = DatabaseFilesMigrator.Migrate(progress.Report);
				}
				finally
				{
					progress.Close();
				}
				SplashScreenHelper.Current.SendToBack();

				if (!report.Success)
				{
					MessageBox.Show(SplashScreenHelper.Current.Window, string.Format(Resources.Message_DatabaseFilesMigrationFailed, report.Error), Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
					return;
				}

				// A summary is shown only when files were copied or some stayed unresolved. At
				// most the first 10 unresolved entries are listed, together with their full count,
				// and any unresolved entry switches the icon to a warning.
				if (report.Copied + report.ForeignCopied > 0 || report.Unresolved.Any())
				{
					string text = string.Format(Resources.Message_DatabaseFilesMigrationDone, DatabaseFileHelper.RootFolder, report.BuildSummary());
					if (report.Unresolved.Any())
					{
						text += Environment.NewLine + Environment.NewLine + string.Format(Resources.Message_DatabaseFilesUnresolved, report.Unresolved.Count, string.Join(Environment.NewLine, report.Unresolved.Take(10)));
					}
					MessageBox.Show(SplashScreenHelper.Current.Window, text, Resources.Text_Hint, MessageBoxButton.OK, report.Unresolved.Any() ? MessageBoxImage.Warning : MessageBoxImage.Information);
				}
			}
			catch (Exception exc)
			{
				// Never fatal.
				Trace.WriteLine($"GpxDataModel.MigrateDatabaseFilesIfNeeded failed: {exc}", "Error");
			}
		}

		/// <summary>
		/// Shows a bring-to-front migration progress window with its own user interface thread.
		/// Returns an action that closes the window again.
		/// </summary>
		static Action ShowMigrationProgressWindow()
		{
			// Assigned on the worker thread and read by the returned close action.
			Window progressWindow = null;
			var windowReady = new System.Threading.ManualResetEventSlim(false);
			// A WPF window needs an STA thread with its own dispatcher; Dispatcher.Run keeps it
			// pumping until the Closed handler shuts the dispatcher down.
			var thread = new System.Threading.Thread(() =>
			{
				try
				{
					var body = new System.Windows.Controls.StackPanel { Margin = new Thickness(24) };
					body.Children.Add(new System.Windows.Controls.TextBlock { Text = Resources.Message_SqliteMigrationRunning, MaxWidth = 480, TextWrapping = TextWrapping.Wrap });
					// Indeterminate, because the migration reports no progress values.
					body.Children.Add(new System.Windows.Controls.ProgressBar { IsIndeterminate = true, Height = 18, Margin = new Thickness(0, 16, 0, 0) });
					progressWindow = new Window
					{
						WindowStyle = WindowStyle.ToolWindow, Title = Resources.Text_Hint, ResizeMode = ResizeMode.NoResize,
						WindowStartupLocation = WindowStartupLocation.CenterScreen, SizeToContent = SizeToContent.WidthAndHeight,
						Topmost = true, ShowInTaskbar = false, Content = body
					};
					progressWindow.Loaded += (s, e) => windowReady.Set();
					progressWindow.Closed += (s, e) => progressWindow.Dispatcher.InvokeShutdown();
					progressWindow.Show();
					System.Windows.Threading.Dispatcher.Run();
				}
				catch (Exception exc)
				{
					Trace.WriteLine($"ShowMigrationProgressWindow failed: {exc}", "Error");
					// Signals readiness on failure too, so the caller does not wait out the full
					// timeout.
					windowReady.Set();
				}
			});
			thread.SetApartmentState(System.Threading.ApartmentState.STA);
			// A background thread does not keep the process alive if the window is never closed.
			thread.IsBackground = true;
			thread.Start();
			// Waits at most 5 seconds for Loaded; after that the caller goes on without waiting
			// any longer.
			windowReady.Wait(TimeSpan.FromSeconds(5));

			return () =>
			{
				try
				{
					// Close must run on the window's own thread, so it is marshalled through that
					// dispatcher. When progressWindow is still null, nothing is closed.
					progressWindow?.Dispatcher.Invoke(progressWindow.Close);
				}
				catch (Exception exc)
				{
					Trace.WriteLine($"ShowMigrationProgressWindow close failed: {exc}", "Error");
				}
			};
		}

		/// <summary>
		/// Checks if the LocalDB instance does not answer within a short timeout.
		/// </summary>
		static bool IsLocalDbUnreachable()
		{
			try
			{
				// A 5-second timeout keeps the probe short. With pooling off, every probe opens a
				// new physical connection instead of reusing a pooled one that may be stale.
				SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(Settings.Default.DatabaseConnectionStringMasterDB)
				{
					ConnectTimeout = 5,
					Pooling = false
				};

				using (SqlConnection connection = new SqlConnection(builder.ConnectionString))
				{
					connection.Open();
					connection.Close();
				}

				return false;
			}
			catch (Exception exc)
			{
				Trace.WriteLine($"GpxDataModel.IsLocalDbUnreachable: Instanz antwortet nicht: {exc.Message}", "Info");
				return true;
			}
		}

		/// <summary>
		/// Restarts the LocalDB instance once when it doesn't respond.
		/// Returns true when the instance can be used afterwards - the caller should retry the connection.
		/// </summary>
		static bool TryRecoverFromHangingLocalDb()
		{
			// Both early returns mean "don't retry": a restart was already tried, or the instance
			// answers, so the error had another cause.
			if (localDbRestartAttempted)
			{
				return false;
			}

			if (!IsLocalDbUnreachable())
			{
				return false;
			}

			// Set before the restart attempt, so even a failed restart is not tried again.
			localDbRestartAttempted = true;
			Trace.WriteLine("GpxDataModel: LocalDB antwortet nicht - versuche zerstoerungsfreien Neustart der Instanz.", "Info");

			if (!SqlServerLocalDBHelper.TryRestartMSSQLLocalDB())
			{
				return false;
			}

			// The restart replaced the process behind the named pipe: Old (hanging) connections in the pool have to be dropped.
			SqlConnection.ClearAllPools();

			// Probes again after the restart; only an answering instance tells the caller to
			// retry.
			if (IsLocalDbUnreachable())
			{
				Trace.WriteLine("GpxDataModel: Neustart der LocalDB-Instanz hat nicht geholfen.", "Error");
				return false;
			}

			Trace.WriteLine("GpxDataModel: LocalDB-Instanz antwortet wieder.", "Info");
			return true;
		}

		private static bool CheckDatabaseFilesExist()
		{
			// Both the data file and the log file must exist; sp_attach_db is given exactly these
			// two paths.
			return System.IO.File.Exists(PathHelper.GetDefaultDatabaseFilename()) && System.IO.File.Exists(PathHelper.GetDefaultDatabaseLogFilename());
		}

		/// <summary>
		/// The database files already exist, but the database is not registered.
		/// So we try to attach the database.
		/// </summary>
		private static void AttachExistingDatabase()
		{
			try
			{
				using (SqlConnection connection = new SqlConnection(Settings.Default.DatabaseConnectionStringMasterDB))
				{
					connection.Open();

					SqlCommand command = connection.CreateCommand();
					// The database name is fixed in the SQL text, and both file paths are passed
					// as parameters.
					command.CommandText = "EXEC sp_attach_db @dbname = N'DorsaTia.GpxDataModel', @filename1 = @databaseFile, @filename2 = @logFile";
					command.Parameters.AddWithValue("@databaseFile", PathHelper.GetDefaultDatabaseFilename());
					command.Parameters.AddWithValue("@logFile", PathHelper.GetDefaultDatabaseLogFilename());

					// The reader is opened only to run the procedure and is disposed at once.
					using (SqlDataReader reader = command.ExecuteReader())
					{
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("RegisterExistingDatabase failed: " + ex.Message, "Error");
			}
		}

		/// <summary>
		/// Checks if a database exists.
		/// Uses the sys.databases system table.
		/// https://docs.microsoft.com/en-us/previous-versions/technet-magazine/dn759416(v=msdn.10)?redirectedfrom=MSDN
		/// </summary>
		/// <param name="databaseName">Name of the database.</param>
		/// <returns></returns>
		private static bool CheckDatabaseIsRegistered(string databaseName)
		{
			try
			{
				bool result = false;

				using (SqlConnection connection = new SqlConnection(Settings.Default.DatabaseConnectionStringMasterDB))
				{
					connection.Open();

					SqlCommand command = connection.CreateCommand();
					// Reads column 0 of master.sys.databases, which is the database name, and
					// stops at the first match. The comparison is exact and case-sensitive.
					command.CommandText = "SELECT * FROM master.sys.databases;";
					using (SqlDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							var x = reader.GetString(0);
							Trace.WriteLine("Existing SQL-Server localdb database: '" + x + "'", "Info");
							if (x == databaseName)
							{
								result = true;
								break;
							}
						}
					}
				}
				return result;
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"GpxDataModel.CheckDatabaseExists failed: {ex}", "Error");
				throw;
			}
		}

		/// <summary>
		/// Checks if the table name exists.
		/// Uses the INFORMATION_SCHEMA.TABLES table to iterate all tables in the database.
		/// https://docs.microsoft.com/de-de/sql/relational-databases/sql-server-and-sql-database-configuration-management-objects/list-all-tables-in-a-sql-server-database?view=sql-server-ver15
		/// </summary>
		/// <param name="database">The database name.</param>
		/// <param name="tablename">The tablename.</param>
		/// <returns></returns>
		private static bool CheckTableExists(SqlConnection connection, string database, string tablename)
		{
			try
			{
				bool result = false;

				SqlCommand command = connection.CreateCommand();
				// A closing bracket in the database name is doubled so it stays inside the
				// bracketed identifier. The table name goes in as a parameter, and null becomes
				// DBNull, which matches no row. Only the dbo schema is searched.
				command.CommandText = "SELECT * FROM [" + database?.Replace("]", "]]") + "].INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = 'dbo' AND TABLE_NAME = @tableName;";
				command.Parameters.AddWithValue("@tableName", (object)tablename ?? DBNull.Value);
				using (SqlDataReader reader = command.ExecuteReader())
				{
					// The first row read is enough to prove the table exists.
					while (reader.Read())
					{
						result = true;
						break;
					}
				}

				return result;
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"GpxDataModel.CheckTableExists failed: {ex}", "Error");
				throw;
			}
		}

		/// <summary>
		/// Steps in order: delete all rows set by set, reset the identity counters, re-seed the POI
		/// types and categories, reload the in-memory managers, then clear the view model, the
		/// stored files and the cache. Errors are logged and rethrown, and the wait cursor is reset
		/// in finally.
		/// </summary>
		internal static void CleanupDatabase(GpxDataModel db)
		{
			Trace.WriteLine("GpxDataModel.CleanupDatabase: " + DateTime.Now.ToString("hh:mm:s:FFF"), "Info");
			try
			{
				Mouse.OverrideCursor = Cursors.Wait;

				// this is simple to delete them one after the another
				db.Tracks.RemoveRange(db.Tracks.ToList());
				db.SaveChanges();

				db.Routes.RemoveRange(db.Routes.ToList());
				db.SaveChanges();

				db.POIs.RemoveRange(db.POIs.ToList());
				db.SaveChanges();

				db.POITypes.RemoveRange(db.POITypes.ToList());
				db.SaveChanges();

				db.POICategories.RemoveRange(db.POICategories.ToList());
				db.SaveChanges();

				// reset identity counter
				if (SqliteDatabaseHelper.UseSqlite)
				{
					SqliteDatabaseHelper.ResetAutoIncrementCounters(db);
				}
				else
				{
					// RESEED to 0 on a table that has held rows makes its next identity value 1.
					db.Database.ExecuteSqlCommand("DBCC CHECKIDENT('Tracks', RESEED, 0)");
					db.Database.ExecuteSqlCommand("DBCC CHECKIDENT('Routes', RESEED, 0)");
					db.Database.ExecuteSqlCommand("DBCC CHECKIDENT('POIs', RESEED, 0)");
					db.Database.ExecuteSqlCommand("DBCC CHECKIDENT('POITypes', RESEED, 0)");
					db.Database.ExecuteSqlCommand("DBCC CHECKIDENT('POICategories', RESEED, 0)");
				}

				// Puts the default POI types and categories back after the delete; the managers
				// below reload from these rows.
				DorsaTia.Migrations.Configuration.InsertPOITypes(db);
				DorsaTia.Migrations.Configuration.InsertPOICategories(db);

				POITypeManager.Current.Refresh();
				POICategoryManager.Current.Refresh();
				POIIconManager.Current.Refresh();

				// Runs after the database work, so files are only deleted once the tables were
				// emptied and re-seeded without an exception.
				DeleteDatabaseContentAndClearCache();

			}
			catch (Exception ex)
			{
				Trace.WriteLine($"Database cleanup failed: {ex}", "Error");
				throw;
			}
			finally
			{
				Mouse.OverrideCursor = Cursors.Arrow;
			}
		}

		/// <summary>
		/// Creates the database through the master connection, forces migrations, and on failure
		/// deletes leftover files and tries once more. A fresh default context then checks the
		/// database exists, records the current version and inserts the POI defaults; if the
		/// database still does not exist, the user is told and the process exits with code 0.
		/// </summary>
		internal static void CreateNewDatabase()
		{
			Trace.WriteLine("GpxDataModel.CreateNewDatabase: " + DateTime.Now.ToString("hh:mm:s:FFF"), "Info");
			try
			{
				Mouse.OverrideCursor = Cursors.Wait;

				using (SqlConnection connection = new SqlConnection(Settings.Default.DatabaseConnectionStringMasterDB))
				{
					connection.Open();

					// contextOwnsConnection is false, so disposing the context does not dispose
					// the master connection, which the outer using still owns.
					using (GpxDataModel db = new GpxDataModel(connection, false))
					{
						Trace.WriteLine("GpxDataModel.CreateNewDatabase: ConnectionString: '" + connection.ConnectionString + "'", "Info");
						// CreateIfNotExists returns false when the database already exists, so
						// false here does not mean failure.
						bool result = db.Database.CreateIfNotExists();
						Trace.WriteLine($"GpxDataModel.CreateNewDatabase: db.Database.CreateIfNotExists returned: {result}", "Info");

						connection.Close();
						db.Database.Connection.Open();

						try
						{
							// true forces the initializer to run again even if it already ran in
							// this process. Its failure is only logged, because Exists() below
							// decides what happens next.
							db.Database.Initialize(true);
						}
						catch (Exception exDbIni)
						{
							Trace.WriteLine($"GpxDataModel -> db.Database.Initialize(true); failed: {exDbIni}", "Error");
						}

						// A database that still does not exist may be blocked by leftover data and
						// log files, so both are deleted, each failure only logged, before one
						// more CreateIfNotExists.
						if (!db.Database.Exists())
						{
							string fileName = PathHelper.GetDefaultDatabaseFilename();
							if (File.Exists(fileName))
							{
								try
								{
									File.Delete(fileName);
								}
								catch (Exception ex1)
								{
									Trace.WriteLine($"GpxDataModel.CreateNewDatabase faild to delete file: {fileName} Error: {ex1}", "Error");
								}
							}
							fileName = PathHelper.GetDefaultDatabaseLogFilename();
							if (File.Exists(fileName))
							{
								try
								{
									File.Delete(fileName);
								}
								catch (Exception ex1)
								{
									Trace.WriteLine($"GpxDataModel.CreateNewDatabase faild to delete file: {fileName} Error: {ex1}", "Error");
								}
							}

							//try again
							result = db.Database.CreateIfNotExists();
							Trace.WriteLine($"GpxDataModel.CreateNewDatabase: db.Database.CreateIfNotExists returned: {result}", "Info");
						}
					}

					using (GpxDataModel db = new GpxDataModel())
					{
						db.Database.Connection.Open();

#pragma warning disable CS0618 // Type or member is obsolete
						// The availability flag is saved from Exists() before the version and POI
						// defaults are written.
						Settings.Default.IsDatabaseAvailable = db.Database.Exists();
#pragma warning restore CS0618 // Type or member is obsolete
						Settings.Default.Save();

						if (Settings.Default.IsDatabaseAvailable)
						{
							string currentVersion = AppVersionHelper.GetAssemblyVersion();
#pragma warning disable CS0618 // Type or member is obsolete
							// The current version row is added only if it is missing, so repeated
							// runs add no duplicate.
							if (!db.SupportedVersions.Any(v => v.Version == currentVersion))
#pragma warning restore CS0618 // Type or member is obsolete
							{
								SupportedVersion dbclass = db.SupportedVersions.Create();
								dbclass.Version = currentVersion;
								db.SupportedVersions.Add(dbclass);
								db.SaveChanges();
							}
						}
						else
						{
							Mouse.OverrideCursor = Cursors.Arrow;
							MessageBox.Show(SplashScreenHelper.Current.Window, Resources.Error_CreateDatabaseFailure, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
							OfflineHelpHelper.OpenInDefaultBrowser("datenbank");
							Environment.Exit(0);
						}

						DorsaTia.Migrations.Configuration.InsertPOITypes(db);
						DorsaTia.Migrations.Configuration.InsertPOICategories(db);



						db.Database.Connection.Close();
						Trace.WriteLine("GpxDataModel.CreateNewDatabase finished: " + DateTime.Now.ToString("hh:mm:s:FFF"), "Info");
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine($"GpxDataModel.CreateNewDatabase failed: {ex}", "Error");
				throw;
			}
			finally
			{
				Mouse.OverrideCursor = Cursors.Arrow;
			}
		}

		/// <summary>
		/// Deletes the files in the Tracks / Routes / POIs folders and in the legacy archive folders,
		/// and clears the cache folder.
		/// </summary>
		private static void DeleteDatabaseContentAndClearCache()
		{
			var mainVm = MainViewModel.Current;
			mainVm.POIs.Clear();
			mainVm.CloseAllTracksAndRoutes();

			var folders = new List<string>();
			folders.Add(DatabaseFileHelper.TracksFolder);
			folders.Add(DatabaseFileHelper.RoutesFolder);
			folders.Add(DatabaseFileHelper.PoisFolder);
			folders.Add(DatabaseFileHelper.LegacyGpxArchiveFolder);
			folders.Add(DatabaseFileHelper.LegacyPoiArchiveFolder);
			foreach (var folder in folders)
			{
				if (Directory.Exists(folder))
				{
					// EnumerateFiles lists only the top level of each folder, so subfolders and
					// their files are left in place. A file that cannot be deleted is logged and
					// skipped.
					foreach (var file in Directory.EnumerateFiles(folder))
					{
						try
						{
							File.Delete(file);
						}
						catch (Exception exc)
						{
							Trace.WriteLine("GpxDataModel.DeleteDatabaseContentAndClearCache: " + file + " nicht geloescht: " + exc.Message, "Warning");
						}
					}
				}
			}

			// The cache folder gets the same top-level, per-file deletion.
			var catalogFolder = CachedFileHelper.GetCachePath();
			if (Directory.Exists(catalogFolder))
			{
				foreach (var file in Directory.EnumerateFiles(catalogFolder))
				{
					try
					{
						File.Delete(file);
					}
					catch (Exception exc)
					{
						Trace.WriteLine("GpxDataModel.DeleteDatabaseContentAndClearCache: " + file + " nicht geloescht: " + exc.Message, "Warning");
					}
				}
			}
		}

	}



}
