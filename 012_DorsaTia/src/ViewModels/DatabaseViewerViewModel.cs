/*
 * Shows the application's SQLite database in a read-only viewer: it lists the user tables with
 * their row counts and file details, loads the selected table into a DataTable capped at MaxRows,
 * filters it through a DataView and exports the filtered rows as CSV. The constructor and the
 * integrity check call Refresh. Refresh fills Tables and then sets SelectedTable, whose setter
 * calls LoadSelectedTable, which ends in ApplyFilter; changing FilterText also calls ApplyFilter.
 * The loaded DataTable is held in one field that loading, filtering and export all use, and each
 * database read opens its own connection through OpenReadOnly.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Helpers;


namespace DorsaTia.ViewModels
{
  /// <summary>
  /// One table in the backup database.
  /// </summary>
  public class DatabaseTableInfo
  {
    /// <summary>
    /// Table name.
    /// </summary>
    public string Name { get; set; }


    /// <summary>
    /// Number of rows.
    /// </summary>
    public long RowCount { get; set; }


    /// <summary>
    /// Display text for the table list.
    /// </summary>
    public string DisplayText { get { return string.Format("{0}  ({1})", Name, RowCount); } }
  }


  /// <summary>
  /// View model for the database viewer window.
  /// </summary>
  public class DatabaseViewerViewModel : ViewModelBase, IWindowPersistance
  {
    #region Private members variables 

    /// <summary>
    /// The full loaded table, at most MaxRows rows, is the source for every filtered view. It is
    /// null when no table is selected or loading failed, and ApplyFilter then clears Rows.
    /// </summary>
    private DataTable table = null;
    private DataView rows = null;

    private DatabaseTableInfo selectedTable = null;
    private string filterText;
    private string infoText;
    private string rowCountText;
    private bool isLimitReached = false;

    /// <summary>
    /// Each command is created on first access and cached in these fields, so bindings always get
    /// the same instance.
    /// </summary>
    private ICommand refreshCommand = null;
    private ICommand closeCommand = null;
    private ICommand openFolderCommand = null;
    private ICommand checkIntegrityCommand = null;
    private ICommand exportCsvCommand = null;


    /// <summary>
    /// Persistance name.
    /// </summary>
    string IWindowPersistance.PersistanceName { get { return "DatabaseViewerViewModel"; } }

    #endregion


    #region public members

    /// <summary>
    /// Maximum number of rows shown per table.
    /// </summary>
    public const int MaxRows = 20000;


    /// <summary>
    /// Tables in the database.
    /// </summary>
    public ObservableCollection<DatabaseTableInfo> Tables { get; } = new ObservableCollection<DatabaseTableInfo>();


    /// <summary>
    /// C'tor.
    /// </summary>
    public DatabaseViewerViewModel()
    {
      // Loads the table list straight away, so the window has content as soon as it is bound. If
      // the database is missing, only InfoText is set.
      Refresh();
    }


    /// <summary>
    /// Selected table.
    /// </summary>
    public DatabaseTableInfo SelectedTable
    {
      get { return selectedTable; }
      set
      {
        // DatabaseTableInfo does not override equality, so this is a reference check. Refresh
        // builds new instances, so picking a table with the same name again still counts as a
        // change and reloads it.
        if (selectedTable != value)
        {
          selectedTable = value;
          OnPropertyChanged("SelectedTable");
          LoadSelectedTable();
        }
      }
    }


    /// <summary>
    /// Rows of the selected table (filtered).
    /// </summary>
    public DataView Rows
    {
      get { return rows; }
      private set { rows = value; OnPropertyChanged("Rows"); }
    }


    /// <summary>
    /// Filter text.
    /// </summary>
    public string FilterText
    {
      get { return filterText; }
      set
      {
        if (filterText != value)
        {
          filterText = value;
          OnPropertyChanged("FilterText");
          // Refiltering runs on every change, so typing narrows the rows at once without reading
          // the database again.
          ApplyFilter();
        }
      }
    }


    /// <summary>
    /// Info about the database file.
    /// </summary>
    public string InfoText
    {
      get { return infoText; }
      private set { infoText = value; OnPropertyChanged("InfoText"); }
    }


    /// <summary>
    /// Row counter, e.g. 42 of 189 Rows.
    /// </summary>
    public string RowCountText
    {
      get { return rowCountText; }
      private set { rowCountText = value; OnPropertyChanged("RowCountText"); }
    }


    /// <summary>
    /// True, if the row limit was reached.
    /// </summary>
    public bool IsLimitReached
    {
      get { return isLimitReached; }
      // The visibility and hint text are derived from this flag, so notifications for them are
      // raised here too.
      private set { isLimitReached = value; OnPropertyChanged("IsLimitReached"); OnPropertyChanged("LimitHintVisibility"); OnPropertyChanged("LimitHint"); }
    }


    /// <summary>
    /// Visibility of the limit note.
    /// </summary>
    public Visibility LimitHintVisibility { get { return isLimitReached ? Visibility.Visible : Visibility.Collapsed; } }


    /// <summary>
    /// Note about the row limit.
    /// </summary>
    public string LimitHint { get { return string.Format(Properties.Resources.Text_RowLimitReached, MaxRows); } }
    #endregion


    private static SQLiteConnection OpenReadOnly()
    {
      SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder
      {
        DataSource = SqliteDatabaseHelper.DatabaseFilePath,
        Version = 3,
        ReadOnly = true,
        BinaryGUID = false,
        DateTimeFormat = SQLiteDateFormats.ISO8601,
        DateTimeKind = System.DateTimeKind.Unspecified,
        BusyTimeout = 5000,
        DefaultTimeout = 30
      };

      SQLiteConnection result = new SQLiteConnection(builder.ConnectionString);
      result.Open();

      using (SQLiteCommand command = result.CreateCommand())
      {
        command.CommandText = "PRAGMA query_only = 1";
        command.ExecuteNonQuery();
      }

      return result;
    }


    /// <summary>
    /// Reads all tables again.
    /// </summary>
    public void Refresh()
    {
      try
      {
        // The old name is captured before Tables is cleared, so the same table can be selected
        // again once the list is rebuilt.
        string previous = SelectedTable?.Name;
        Tables.Clear();

        // With no database file, the list stays empty and the selection is cleared, which also
        // clears Rows through the setter chain.
        if (!SqliteDatabaseHelper.DatabaseFileExists)
        {
          InfoText = Properties.Resources.Message_BackupNoDatabase;
          SelectedTable = null;
          return;
        }

        long userVersion;
        string engineVersion;
        string journalMode;
        using (SQLiteConnection connection = OpenReadOnly())
        {
          List<string> names = new List<string>();
          using (SQLiteCommand command = connection.CreateCommand())
          {
            command.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' ORDER BY name";
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
              while (reader.Read())
              {
                names.Add(Convert.ToString(reader[0]));
              }
            }
          }

          foreach (string name in names)
          {
            // Each table name is put in double quotes, with embedded quotes doubled. For example,
            // my"tab becomes "my""tab", so unusual names still form a valid statement.
            Tables.Add(new DatabaseTableInfo { Name = name, RowCount = Scalar<long>(connection, "SELECT COUNT(*) FROM \"" + name.Replace("\"", "\"\"") + "\"") });
          }

          // These values feed only the info line. If a query returns no value, Scalar gives 0 or
          // null.
          userVersion = Scalar<long>(connection, "PRAGMA user_version");
          engineVersion = Scalar<string>(connection, "SELECT sqlite_version()");
          journalMode = Scalar<string>(connection, "PRAGMA journal_mode");
        }

        FileInfo database = new FileInfo(SqliteDatabaseHelper.DatabaseFilePath);
        // The WAL side file sits beside the database. When it does not exist, a size of 0 is
        // shown.
        FileInfo wal = new FileInfo(SqliteDatabaseHelper.DatabaseFilePath + "-wal");
        InfoText = string.Format(Properties.Resources.Text_DatabaseInfoLine,
                                 database.FullName,
                                 TdbFormat.Bytes(database.Length),
                                 wal.Exists ? TdbFormat.Bytes(wal.Length) : TdbFormat.Bytes(0),
                                 userVersion,
                                 engineVersion,
                                 journalMode);

        // Prefers the table that was selected before. Otherwise the first table is taken, or null
        // when there are none, and the assignment then triggers a reload of the rows.
        SelectedTable = Tables.FirstOrDefault(t => t.Name == previous) ?? Tables.FirstOrDefault();
      }
      catch (Exception exp)
      {
        // On failure, Tables may hold only the tables added before the error, and the message
        // replaces the info line.
        Trace.WriteLine(string.Format("DatabaseViewerViewModel.Refresh failed: {0}", exp), LogLevels.Error);
        InfoText = exp.Message;
      }
    }


    /// <summary>
    /// Runs one statement and converts its first value to T with the invariant culture. A missing
    /// or NULL result gives default(T), meaning 0 for long and null for string.
    /// </summary>
    private static T Scalar<T>(SQLiteConnection connection, string sql)
    {
      using (SQLiteCommand command = connection.CreateCommand())
      {
        command.CommandText = sql;
        object value = command.ExecuteScalar();

        if ((value == null) || (value == DBNull.Value))
        {
          return default(T);
        }

        return (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
      }
    }


    /// <summary>
    /// Reads the selected table.
    /// </summary>
    private void LoadSelectedTable()
    {
      // Cleared before loading so that, if reading fails, ApplyFilter below sees no table and
      // empties the view instead of showing the old one.
      table = null;
      IsLimitReached = false;

      // A null selection comes from an empty database or a cleared list. The view and counter are
      // reset, and ApplyFilter is not reached.
      if (SelectedTable == null)
      {
        Rows = null;
        RowCountText = string.Empty;
        return;
      }

      try
      {
        DataTable result = new DataTable(SelectedTable.Name);

        using (SQLiteConnection connection = OpenReadOnly())
        using (SQLiteCommand command = connection.CreateCommand())
        {
          // One row extra, to detect, if there are more rows than the maximum.
          command.CommandText = string.Format("SELECT * FROM \"{0}\" LIMIT {1}", SelectedTable.Name.Replace("\"", "\"\""), MaxRows + 1);

          using (SQLiteDataReader reader = command.ExecuteReader())
          {
            // Column types come from the reader's reported field type, or object when it gives
            // none, and every column accepts nulls.
            for (int i = 0; i < reader.FieldCount; i++)
            {
              Type type = reader.GetFieldType(i) ?? typeof(object);
              result.Columns.Add(new DataColumn(reader.GetName(i), type) { AllowDBNull = true });
            }

            // One buffer is reused for every row, and GetValues fills it with the current row's
            // values.
            object[] values = new object[reader.FieldCount];

            while (reader.Read())
            {
              reader.GetValues(values);

              try
              {
                result.Rows.Add(values);
              }
              catch (Exception exp)
              {
                // The storage class may differ from the column type (e.g. text in numeric columns).
                // Show it as read instead of skipping it.
                Trace.WriteLine("DatabaseViewerViewModel: Zeile als Text uebernommen: " + exp.Message, LogLevels.Warning);
                // Retry with every value as an invariant string and nulls kept as DBNull. The
                // columns are switched to object first, so a typed column can take the string.
                result = WithObjectColumns(result);
                // From here on the columns are object-typed. WithObjectColumns returns the same
                // table when that is already true, so later failing rows do not rebuild it again.
                result.Rows.Add(values.Select(v => (v == null) || (v == DBNull.Value) ? (object)DBNull.Value : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray());
              }
            }
          }
        }

        // The query asks for MaxRows + 1 rows. With MaxRows 20000, getting 20001 rows back means
        // more exist: the extra row is dropped and the hint is shown. Exactly 20000 rows sets no
        // flag.
        if (result.Rows.Count > MaxRows)
        {
          result.Rows.RemoveAt(result.Rows.Count - 1);
          IsLimitReached = true;
        }

        // Stored only after a full, successful read, so a failed load leaves table null.
        table = result;
      }
      catch (Exception exp)
      {
        Trace.WriteLine(string.Format("DatabaseViewerViewModel.LoadSelectedTable failed: {0}", exp), LogLevels.Error);
        MessageBoxEx.Show(exp.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
      }

      // Runs on both success and failure, so the current FilterText is applied to the new table,
      // or the view is cleared.
      ApplyFilter();
    }


    /// <summary>
    /// Copies the table into one with the same column names, each typed as object, so that cells of
    /// any type, such as strings in numeric columns, can be added.
    /// </summary>
    private static DataTable WithObjectColumns(DataTable source)
    {
      if (source.Columns.Cast<DataColumn>().All(c => c.DataType == typeof(object)))
      {
        return source;
      }

      DataTable target = new DataTable(source.TableName);

      foreach (DataColumn column in source.Columns)
      {
        target.Columns.Add(new DataColumn(column.ColumnName, typeof(object)) { AllowDBNull = true });
      }

      // Existing rows are carried over value by value through ItemArray, so rows already read are
      // kept.
      foreach (DataRow row in source.Rows)
      {
        target.Rows.Add(row.ItemArray);
      }

      return target;
    }


    /// <summary>
    /// Applies the filter.
    /// </summary>
    private void ApplyFilter()
    {
      if (table == null)
      {
        Rows = null;
        RowCountText = string.Empty;
        return;
      }

      // A new view is built on each call, so no old RowFilter carries over.
      DataView view = new DataView(table);
      // A null filter is treated as empty, and surrounding spaces are ignored. An all-blank filter
      // shows every row.
      string filter = (FilterText ?? string.Empty).Trim();

      if (filter.Length > 0)
      {
        // Search in all columns, independent of the type.
        // Quotes, wildcards and brackets are escaped for the DataView filter syntax.
        string escaped = EscapeLike(filter);
        // Every column is converted to string and matched with LIKE '%text%', joined with OR, so a
        // row matches if any column contains the text. A ] in a column name is doubled inside the
        // brackets; for example, a]b becomes [a]]b].
        IEnumerable<string> conditions = table.Columns.Cast<DataColumn>().Select(column => "Convert([" + column.ColumnName.Replace("]", "]]") + "], 'System.String') LIKE '%" + escaped + "%'");

        try
        {
          view.RowFilter = string.Join(" OR ", conditions);
        }
        catch (Exception exp)
        {
          Trace.WriteLine("DatabaseViewerViewModel.ApplyFilter failed: " + exp.Message, LogLevels.Warning);
          // If the built expression is rejected, the filter is dropped and all rows are shown,
          // rather than leaving the view in an error state.
          view.RowFilter = string.Empty;
        }
      }

      Rows = view;
      // The counter shows the visible rows against the loaded rows. Loaded rows are capped at
      // MaxRows, so this is not always the table's real row count.
      RowCountText = string.Format(Properties.Resources.Text_RowsOfTotal, view.Count, table.Rows.Count);
    }


    /// <summary>
    /// Escapes a filter text for LIKE.
    /// </summary>
    /// <param name="text">Text.</param>
    /// <returns>Escaped text.</returns>
    public static string EscapeLike(string text)
    {
      // Builds the pattern for the DataView LIKE expression that ApplyFilter wraps in % signs.
      StringBuilder builder = new StringBuilder(text.Length + 8);

      foreach (char character in text)
      {
        switch (character)
        {
          // A single quote is doubled so it cannot end the string literal. For example, it's
          // becomes it''s.
          case '\'':
            builder.Append("''");
            break;
          // These four characters are wrapped in brackets so they match themselves. For example,
          // 50% becomes 50[%]. Every other character is copied unchanged.
          case '[':
          case ']':
          case '*':
          case '%':
            builder.Append('[').Append(character).Append(']');
            break;
          default:
            builder.Append(character);
            break;
        }
      }

      return builder.ToString();
    }


    /// <summary>
    /// Refresh command.
    /// </summary>
    public ICommand RefreshCommand
    {
      get
      {
        if (refreshCommand == null)
        {
          // Reloads both the table list and the current table from disk, keeping the selection by
          // name.
          refreshCommand = new CommandHandler(() => Refresh(), () => true);
        }

        return refreshCommand;
      }
    }


    /// <summary>
    /// Close command.
    /// </summary>
    public ICommand CloseCommand
    {
      get
      {
        if (closeCommand == null)
        {
          closeCommand = new CommandHandler(() =>
          {
            if (View != null)
            {
              View.Close();
            }
          },
          () =>
          {
            return true;
          });
        }

        return closeCommand;
      }
    }


    /// <summary>
    /// Command to open the folder of the database.
    /// </summary>
    public ICommand OpenFolderCommand
    {
      get
      {
        if (openFolderCommand == null)
        {
          openFolderCommand = new CommandHandler(() =>
          {
            try
            {
              Process.Start("explorer.exe", "/select,\"" + SqliteDatabaseHelper.DatabaseFilePath + "\"");
            }
            catch (Exception exp)
            {
              Trace.WriteLine(string.Format("DatabaseViewerViewModel.OpenFolder failed: {0}", exp), LogLevels.Error);
            }
          },
          () =>
          {
            return SqliteDatabaseHelper.DatabaseFileExists;
          });
        }

        return openFolderCommand;
      }
    }


    /// <summary>
    /// Command to check the integrity.
    /// </summary>
    public ICommand CheckIntegrityCommand
    {
      get
      {
        if (checkIntegrityCommand == null)
        {
          // The async lambda lets the check run without blocking. Like the folder command, it is
          // only enabled while the database file exists.
          checkIntegrityCommand = new CommandHandler(async () => await CheckIntegrityAsync(), () => SqliteDatabaseHelper.DatabaseFileExists);
        }

        return checkIntegrityCommand;
      }
    }


    private async System.Threading.Tasks.Task CheckIntegrityAsync()
    {
      try
      {
        // The check runs inside a progress dialog owned by this window, or by the main window when
        // this view has no window.
        DatabaseIntegrityChecker.IntegrityReport report = await ProgressDialogHelper.RunAsync(View ?? MainViewModel.GetMainWindow(),
                                                                                              Properties.Resources.Title_IntegrityCheck,
                                                                                              Properties.Resources.Text_IntegrityRunning,
                                                                                              (progress) => DatabaseIntegrityChecker.Check(progress));

        // An incomplete check shows its error text, or a generic one, and then stops, so no
        // cleanup is offered and nothing is refreshed.
        if (!report.Completed)
        {
          MessageBoxEx.Show(report.Error ?? Properties.Resources.Error_AnErrorOccured,
                            Properties.Resources.Text_Error,
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
          return;
        }

        MessageBoxEx.Show(report.BuildSummary(), Properties.Resources.Title_IntegrityCheck, MessageBoxButton.OK, report.IsClean ? MessageBoxImage.Information : MessageBoxImage.Warning);

        // The summary is shown first. Cleanup is offered only afterwards and only if orphaned
        // images were found.
        await OfferOrphanCleanupAsync(report);

        // Reloads the tables after the check and any deletion, so the row counts and file sizes
        // shown are current.
        Refresh();
      }
      catch (Exception exp)
      {
        Trace.WriteLine(string.Format("DatabaseViewerViewModel.CheckIntegrityAsync failed: {0}", exp), LogLevels.Error);
        MessageBoxEx.Show(exp.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }


    private async System.Threading.Tasks.Task OfferOrphanCleanupAsync(DatabaseIntegrityChecker.IntegrityReport report)
    {
      // Only the orphaned image findings from the report are offered for deletion. Other findings
      // are only shown in the summary.
      List<DatabaseIntegrityChecker.Finding> orphans = report.OrphanPoiImages;

      if (!orphans.Any())
      {
        return;
      }

      // The total size of all orphaned files goes into the confirmation question together with
      // their count.
      long bytes = orphans.Sum(f => f.Bytes);

      if (MessageBoxEx.Show(string.Format(Properties.Resources.Question_DeleteOrphanImages, orphans.Count, TdbFormat.Bytes(bytes)),
                            Properties.Resources.Text_Question, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
      {
        return;
      }

      // Filled inside the progress lambda from the out parameter and read only after the await
      // returns.
      List<string> failures = null;
      int deleted = await ProgressDialogHelper.RunAsync(View ?? MainViewModel.GetMainWindow(),
                                                        Properties.Resources.Title_IntegrityCheck,
                                                        Properties.Resources.Progress_DeletingOrphans,
                                                        (progress) => { List<string> result; int count = DatabaseIntegrityChecker.DeleteFiles(orphans, out result); failures = result; return count; });

      string message = string.Format(Properties.Resources.Message_OrphansDeleted, deleted);

      // Failed deletions do not stop the others. They only add a second line to the result message
      // with their count.
      if ((failures != null) && failures.Any())
      {
        message = message + Environment.NewLine + string.Format(Properties.Resources.Message_OrphansDeleteFailed, failures.Count);
      }

      MessageBoxEx.Show(message, Properties.Resources.Text_Success, MessageBoxButton.OK, MessageBoxImage.Information);
    }


    /// <summary>
    /// Command to export the selected table as CSV.
    /// </summary>
    public ICommand ExportCsvCommand
    {
      get
      {
        if (exportCsvCommand == null)
        {
          // Export needs both a view and a selected table, because the default file name comes
          // from the table name.
          exportCsvCommand = new CommandHandler(() => ExportCsv(), () => (Rows != null) && (SelectedTable != null));
        }

        return exportCsvCommand;
      }
    }


    private void ExportCsv()
    {
      try
      {
        SaveFileDialog dialog = new SaveFileDialog
        {
          Title = Properties.Resources.Content_ExportCsv,
          Filter = Properties.Resources.Filter_CsvExport,
          DefaultExt = "csv",
          FileName = SelectedTable.Name + ".csv",
          CheckPathExists = true,
          InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
        };

        if (!CommonDialogHelper.ShowDialog(dialog).GetValueOrDefault())
        {
          return;
        }

        // Exports the current view, so only the rows that match the filter are written, in the
        // view's order.
        WriteCsv(Rows, dialog.FileName);

        MessageBoxEx.Show(string.Format(Properties.Resources.Message_CsvExported, dialog.FileName), Properties.Resources.Text_Success, MessageBoxButton.OK, MessageBoxImage.Information);
      }
      catch (Exception exp)
      {
        Trace.WriteLine(string.Format("DatabaseViewerViewModel.ExportCsv failed: {0}", exp), LogLevels.Error);
        MessageBoxEx.Show(exp.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }


    /// <summary>
    /// Writes a DataView as CSV, separated by the list separator of the current culture.
    /// </summary>
    /// <param name="view">View.</param>
    /// <param name="filename">Target file.</param>
    public static void WriteCsv(DataView view, string filename)
    {
      System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
      // The separator follows the current culture's list separator. It is a comma under en-US and
      // a semicolon in cultures that use a comma as the decimal mark, so the file matches that
      // spreadsheet convention.
      string separator = culture.TextInfo.ListSeparator;

      // The file is overwritten, never appended to, and written as UTF-8 with a byte order mark.
      using (StreamWriter writer = new StreamWriter(filename, false, new UTF8Encoding(true)))
      {
        List<DataColumn> columns = view.Table.Columns.Cast<DataColumn>().ToList();
        writer.WriteLine(string.Join(separator, columns.Select(c => Quote(c.ColumnName, separator))));

        foreach (DataRowView row in view)
        {
          IEnumerable<string> values = columns.Select(c =>
          {
            object value = row[c.ColumnName];

            if ((value == null) || (value == DBNull.Value))
            {
              return string.Empty;
            }

            // Dates use one fixed, culture-independent format, so they read the same on every
            // machine.
            if (value is DateTime)
            {
              return Quote(((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), separator);
            }

            // Numbers and other formattable values use the current culture. For example, 1.5
            // becomes 1,5 under a German culture, where the separator is a semicolon, so the value
            // needs no quoting.
            if (value is IFormattable)
            {
              return Quote(((IFormattable)value).ToString(null, culture), separator);
            }

            return Quote(Convert.ToString(value, culture), separator);
          });

          writer.WriteLine(string.Join(separator, values));
        }
      }
    }


    /// <summary>
    /// Quotes a field only when it contains the separator, a double quote or a line break, and
    /// doubles any inner quotes. For example, say "hi" becomes "say ""hi""". A null value becomes
    /// an empty field.
    /// </summary>
    private static string Quote(string value, string separator)
    {
      if (value == null)
      {
        return string.Empty;
      }

      if (value.Contains(separator) || value.Contains("\"") || value.Contains("\n") || value.Contains("\r"))
      {
        return "\"" + value.Replace("\"", "\"\"") + "\"";
      }

      return value;
    }
  }
}
