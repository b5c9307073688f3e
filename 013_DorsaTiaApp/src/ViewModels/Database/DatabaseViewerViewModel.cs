/*
 * Browses an SQLite file in read-only mode: the constructor wires the commands and loads the table
 * list at once, and picking the first table runs ApplyFilter through the SelectedTable setter to
 * fill Rows. Edits to FilterText come back through the object's own PropertyChanged event and
 * rerun ApplyFilter. Each load, count and check opens its own short-lived connection with the same
 * read-only settings, so no connection is held between calls. CSV export writes only the rows
 * currently held in Rows, and the integrity check reports SQLite's quick_check result through
 * RowCountText.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Data.Sqlite;
using DorsaTia.App.Services.Database;

namespace DorsaTia.App.ViewModels.Database;

/// <summary>
/// Read-only SQLite database viewer.
/// </summary>
/// <seealso cref="ViewModelBase"/>
public sealed partial class DatabaseViewerViewModel : ViewModelBase
{
    private readonly DatabaseViewerHost _databaseViewerHost;

    /// <summary>
    /// Initializes a new instance of the <see cref="DatabaseViewerViewModel"/> class.
    /// </summary>
    /// <param name="databasePath">The SQLite database path.</param>
    /// <param name="databaseViewerHost">The host that owns the viewer.</param>
    public DatabaseViewerViewModel(string databasePath, DatabaseViewerHost databaseViewerHost)
    {
        DatabasePath = databasePath;
        _databaseViewerHost = databaseViewerHost;
        RefreshCommand = new RelayCommand(LoadTables);
        OpenFolderCommand = new RelayCommand(OpenFolder);
        ExportCsvCommand = new AsyncRelayCommand(ExportCsvAsync);
        CheckIntegrityCommand = new AsyncRelayCommand(CheckIntegrityAsync);
        CloseCommand = new RelayCommand(Close);
        // The handler reacts only to FilterText; table changes are handled by the SelectedTable
        // setter instead, so the two triggers never overlap.
        PropertyChanged += DatabaseViewerViewModel_PropertyChanged;

        // Loading runs synchronously during construction, so a database that cannot be opened
        // makes the constructor throw.
        LoadTables();
    }

    /// <summary>
    /// Gets the database path.
    /// </summary>
    public string DatabasePath { get; }

    /// <summary>
    /// Gets the available tables.
    /// </summary>
    public ObservableCollection<DatabaseTableInfo> Tables { get; } = [];

    /// <summary>
    /// Gets the returned rows.
    /// </summary>
    public ObservableCollection<DatabaseViewerRow> Rows { get; } = [];

    /// <summary>
    /// Gets or sets the row count label.
    /// </summary>
    public string RowCountText
    {
        get;
        set => SetProperty(ref field, value);
    } = "Bereit";

    /// <summary>
    /// Gets the limit hint.
    /// </summary>
    public string LimitHint
    {
        get;
        private set => SetProperty(ref field, value);
    } = $"Anzeige ist auf {MaxRowsToDisplay:N0} Zeilen begrenzt.";

    /// <summary>
    /// Gets or sets a value indicating whether the display limit was reached.
    /// </summary>
    public bool IsLimitReached
    {
        get;
        set => SetProperty(ref field, value);
    }

    /// <summary>
    /// Gets or sets the selected table.
    /// </summary>
    public DatabaseTableInfo? SelectedTable
    {
        get;
        set
        {
            // SetProperty returns false when the value is unchanged, so setting the same table
            // again does not reload the rows.
            if (SetProperty(ref field, value))
            {
                ApplyFilter();
            }
        }
    }

    /// <summary>
    /// Gets or sets the filter text.
    /// </summary>
    public string FilterText
    {
        get;
        set => SetProperty(ref field, value);
    } = string.Empty;

    /// <summary>
    /// Gets the refresh command.
    /// </summary>
    public IRelayCommand RefreshCommand { get; }

    /// <summary>
    /// Gets the integrity check command.
    /// </summary>
    public IAsyncRelayCommand CheckIntegrityCommand { get; }

    /// <summary>
    /// Gets the folder command.
    /// </summary>
    public IRelayCommand OpenFolderCommand { get; }

    /// <summary>
    /// Gets the CSV export command.
    /// </summary>
    public IAsyncRelayCommand ExportCsvCommand { get; }

    /// <summary>
    /// Gets the close command.
    /// </summary>
    public IRelayCommand CloseCommand { get; }

    private void LoadTables()
    {
        // ReadOnly mode keeps the viewer from creating or changing the file, and DefaultTimeout
        // sets a 15-second command timeout.
        var connectionString = new SqliteConnectionStringBuilder
        {
            DataSource = DatabasePath,
            Mode = SqliteOpenMode.ReadOnly,
            DefaultTimeout = 15
        }.ToString();

        using var connection = new SqliteConnection(connectionString);
        connection.Open();

        // Both lists are cleared only after the connection opened, so a failed open leaves the
        // previous contents in place.
        Tables.Clear();
        Rows.Clear();

        using var command = connection.CreateCommand();
        command.CommandText =
            """
            select name
            from sqlite_master
            where type = 'table'
              and name not like 'sqlite_%'
            order by name
            """;

        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            var tableName = reader.GetString(0);
            // Row and column counts are queried per table on the same connection while the name
            // reader is still active.
            Tables.Add(new DatabaseTableInfo(tableName, GetRowCount(connection, tableName), GetColumnCount(connection, tableName)));
        }

        // For a database with no user tables this is null; going from null to null is no change,
        // so ApplyFilter does not run and RowCountText keeps its previous text.
        SelectedTable = Tables.FirstOrDefault();
    }

    private void ApplyFilter()
    {
        if (SelectedTable is null)
        {
            RowCountText = "Keine Tabelle ausgewählt";
            Rows.Clear();
            return;
        }

        var connectionString = new SqliteConnectionStringBuilder
        {
            DataSource = DatabasePath,
            Mode = SqliteOpenMode.ReadOnly,
            DefaultTimeout = 15
        }.ToString();

        using var connection = new SqliteConnection(connectionString);
        connection.Open();

        Rows.Clear();
        var tableName = SelectedTable.Name;
        // Doubling quotes makes the name safe inside a double-quoted identifier, e.g. my"tab
        // becomes "my""tab".
        var escapedTableName = tableName.Replace("\"", "\"\"");
        var columnInfos = GetColumnInfos(connection, tableName);
        var columnNames = columnInfos.Select(static column => column.Name).ToArray();

        var columnCount = columnNames.Length;
        // Builds a summary of normalized column kinds, e.g. columns INTEGER, TEXT, INTEGER give
        // "INTEGER: 2" and "TEXT: 1", sorted by kind.
        var typeCounts = columnInfos
            .GroupBy(static column => column.Kind, StringComparer.OrdinalIgnoreCase)
            .OrderBy(static group => group.Key, StringComparer.OrdinalIgnoreCase)
            .Select(static group => $"{group.Key}: {group.Count()}")
            .ToArray();
        var sqlType = typeCounts.Length == 0 ? "SQLite" : $"SQLite mit {string.Join(", ", typeCounts)}";
        var filter = FilterText.Trim();

        // The WHERE fragment stays empty when the filter is blank or the table reports no columns,
        // and that empty value selects the unfiltered queries below.
        var filterSql = string.IsNullOrWhiteSpace(filter) ? string.Empty : BuildFilterSql(columnInfos);
        // Rows are ordered by the first declared column; without columns no ORDER BY is added.
        var orderClause = BuildOrderByClause(columnNames.FirstOrDefault());

        var countSql = string.IsNullOrWhiteSpace(filterSql)
            ? $"select count(*) from \"{escapedTableName}\""
            : $"select count(*) from \"{escapedTableName}\" where {filterSql}";

        var totalRows = 0L;
        using (var countCommand = connection.CreateCommand())
        {
            countCommand.CommandText = countSql;
            // The @filter parameter is bound only when the SQL actually references it.
            if (!string.IsNullOrWhiteSpace(filterSql))
            {
                AddFilterParameters(countCommand, filter);
            }

            var countResult = countCommand.ExecuteScalar();
            // count(*) returns a row even for an empty table; the null and DBNull guard just
            // yields 0 for any other outcome.
            totalRows = countResult is null or DBNull ? 0 : Convert.ToInt64(countResult);
        }

        var dataSql = string.IsNullOrWhiteSpace(filterSql)
            ? $"select * from \"{escapedTableName}\" {orderClause} limit @limit"
            : $"select * from \"{escapedTableName}\" where {filterSql} {orderClause} limit @limit";

        using var dataCommand = connection.CreateCommand();
        dataCommand.CommandText = dataSql;
        // The row limit is passed as a parameter rather than formatted into the SQL text.
        dataCommand.Parameters.AddWithValue("@limit", MaxRowsToDisplay);

        if (!string.IsNullOrWhiteSpace(filterSql))
        {
            AddFilterParameters(dataCommand, filter);
        }

        using var dataReader = dataCommand.ExecuteReader();
        while (dataReader.Read())
        {
            var values = new object?[dataReader.FieldCount];
            for (var index = 0; index < dataReader.FieldCount; index++)
            {
                // DBNull values are stored as null so the row model sees plain nulls.
                values[index] = dataReader.IsDBNull(index) ? null : dataReader.GetValue(index);
            }

            Rows.Add(new DatabaseViewerRow(values, columnNames, values.Length, sqlType));
        }

        // Matching entries in the table list take the filtered total, so while a filter is active
        // the list shows the filtered count rather than the full table size.
        foreach (var table in Tables.Where(table => string.Equals(table.Name, tableName, StringComparison.OrdinalIgnoreCase)))
        {
            table.RowCount = totalRows;
        }

        var filterLabel = string.IsNullOrWhiteSpace(filter) ? null : $", Filter: '{filter}'";
        RowCountText =
            $"{tableName}: {Rows.Count:N0} von {totalRows:N0} Zeilen, {columnCount:N0} Spalten (Spaltentypen: {string.Join(", ", typeCounts)}){filterLabel}";

        // The limit counts as reached only when more rows exist than can be shown; a total exactly
        // equal to the limit shows all rows.
        IsLimitReached = totalRows > MaxRowsToDisplay;
        LimitHint = IsLimitReached
            ? $"Anzeige ist auf {MaxRowsToDisplay:N0} Zeilen begrenzt."
            : $"Angezeigt werden {Rows.Count:N0} Zeilen.";
    }

    private static long GetRowCount(SqliteConnection connection, string tableName)
    {
        using var command = connection.CreateCommand();
        command.CommandText = $"select count(*) from \"{tableName.Replace("\"", "\"\"")}\"";
        // SQLite returns count(*) as a 64-bit integer, which is why a direct cast to long works
        // here.
        return (long)(command.ExecuteScalar() ?? 0L);
    }

    private static int GetColumnCount(SqliteConnection connection, string tableName)
    {
        using var command = connection.CreateCommand();
        command.CommandText = $"select count(*) from pragma_table_info('{tableName.Replace("'", "''")}')";
        var result = command.ExecuteScalar();
        return result is null or DBNull ? 0 : Convert.ToInt32(result);
    }

    private static IReadOnlyList<DatabaseColumnInfo> GetColumnInfos(SqliteConnection connection, string tableName)
    {
        using var command = connection.CreateCommand();
        command.CommandText = $"select name, type from pragma_table_info('{tableName.Replace("'", "''")}')";

        using var reader = command.ExecuteReader();
        var columns = new List<DatabaseColumnInfo>();

        while (reader.Read())
        {
            var name = reader.GetString(0);
            // A missing declared type becomes an empty string, which NormalizeColumnKind maps to
            // TEXT.
            var declaredType = reader.IsDBNull(1) ? string.Empty : reader.GetString(1);
            columns.Add(new DatabaseColumnInfo(name, NormalizeColumnKind(declaredType)));
        }

        return columns;
    }

    /// <summary>
    /// Checks run in a fixed order and the first substring match wins, e.g. "DATETIME" gives DATE,
    /// "UNSIGNED BIG INT" gives INTEGER and "VARCHAR(20)" gives TEXT; a blank type gives TEXT and
    /// any other unrecognized type gives OTHER.
    /// </summary>
    private static string NormalizeColumnKind(string declaredType)
    {
        var normalizedType = declaredType.Trim().ToLowerInvariant();
        if (normalizedType.Contains("guid"))
        {
            return "GUID";
        }

        if (normalizedType.Contains("bool"))
        {
            return "BOOL";
        }

        if (normalizedType.Contains("int"))
        {
            return "INTEGER";
        }

        if (normalizedType.Contains("real") || normalizedType.Contains("floa") || normalizedType.Contains("doub"))
        {
            return "REAL";
        }

        if (normalizedType.Contains("date") || normalizedType.Contains("time"))
        {
            return "DATE";
        }

        if (normalizedType.Contains("text") || normalizedType.Contains("char") || normalizedType.Contains("clob"))
        {
            return "TEXT";
        }

        if (normalizedType.Contains("block") || normalizedType.Contains("byte") || normalizedType.Contains("bin"))
        {
            return "BLOB";
        }

        return string.IsNullOrWhiteSpace(declaredType) ? "TEXT" : "OTHER";
    }

    /// <summary>
    /// An empty column name yields an empty clause, so the query then has no ordering.
    /// </summary>
    private static string BuildOrderByClause(string? firstColumn) =>
        string.IsNullOrWhiteSpace(firstColumn) ? string.Empty : $"order by \"{firstColumn.Replace("\"", "\"\"")}\" asc";

    private static string BuildFilterSql(IReadOnlyList<DatabaseColumnInfo> columnInfos)
    {
        var whereClauses = new List<string>();

        for (var index = 0; index < columnInfos.Count; index++)
        {
            var column = columnInfos[index];
            var escapedColumn = column.Name.Replace("\"", "\"\"");

            // The ESCAPE character is a backslash, matching the escaping done in EscapeLike.
            whereClauses.Add($"lower(cast(\"{escapedColumn}\" as text)) like @filter escape '\\'");
        }

        return whereClauses.Count == 0 ? string.Empty : string.Join(" or ", whereClauses);
    }

    private static void AddFilterParameters(SqliteCommand command, string filter)
    {
        // Example: the filter "50%_Off" becomes "50%_off", is escaped to "50\%\_off" and is bound
        // as "%50\%\_off%", so % and _ match literally.
        var normalizedFilter = EscapeLike(filter.ToLowerInvariant());
        command.Parameters.AddWithValue("@filter", $"%{normalizedFilter}%");
    }

    private static string EscapeLike(string value) =>
        value.Replace("\\", "\\\\")
            .Replace("%", "\\%")
            .Replace("_", "\\_");

    private void DatabaseViewerViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The sender is discarded because the handler only listens to this instance.
        _ = sender;
        if (e.PropertyName == nameof(FilterText))
        {
            ApplyFilter();
        }
    }

    private void Close()
    {
        _databaseViewerHost.CloseViewer(this);
    }

    private void OpenFolder()
    {
        // GetDirectoryName can return null or empty for a bare file name or a root path; in that
        // case, or when the folder is gone, nothing is opened.
        var directoryPath = Path.GetDirectoryName(DatabasePath);
        if (string.IsNullOrWhiteSpace(directoryPath) || !Directory.Exists(directoryPath))
        {
            return;
        }

        // UseShellExecute lets the operating system open the folder with its default handler.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
        {
            FileName = directoryPath,
            UseShellExecute = true
        });
    }

    private async Task ExportCsvAsync()
    {
        // Only the loaded rows are exported, so at most the display limit of rows is written.
        if (Rows.Count == 0)
        {
            RowCountText = "Keine Daten zum Exportieren";
            return;
        }

        var tableName = SelectedTable?.Name ?? "database";
        // The file is named after the table plus a UTC timestamp and placed beside the database,
        // or in the application base directory when no directory is known; File.Create overwrites
        // an existing file of that name.
        var outputPath = Path.Combine(
            Path.GetDirectoryName(DatabasePath) ?? AppContext.BaseDirectory,
            $"{tableName}_{DateTime.UtcNow:yyyyMMdd_HHmmss}.csv");

        // The header comes from the first row's column names, which every row of the table shares.
        var columns = Rows[0].Columns;

        await using var stream = File.Create(outputPath);
        await using var writer = new StreamWriter(stream);

        await writer.WriteLineAsync(string.Join(',', columns.Select(EscapeCsv)));
        foreach (var row in Rows)
        {
            var values = row.Cells.Select(static cell => EscapeCsv(cell?.Text)).ToArray();
            await writer.WriteLineAsync(string.Join(',', values));
        }

        RowCountText = $"CSV gespeichert: {outputPath}";
    }

    private async Task CheckIntegrityAsync()
    {
        var connectionString = new SqliteConnectionStringBuilder
        {
            DataSource = DatabasePath,
            Mode = SqliteOpenMode.ReadOnly,
            DefaultTimeout = 15
        }.ToString();

        await using var connection = new SqliteConnection(connectionString);
        await connection.OpenAsync().ConfigureAwait(false);

        await using var command = connection.CreateCommand();
        // quick_check returns "ok" when no problems are found; ExecuteScalar reads only the first
        // result row, so at most one message is shown.
        command.CommandText = "pragma quick_check";
        var result = await command.ExecuteScalarAsync().ConfigureAwait(false);

        RowCountText = $"Integritätsprüfung: {result ?? string.Empty}";
    }

    /// <summary>
    /// Quotes are doubled first and the field is wrapped when it holds a quote, comma or line
    /// break, e.g. a"b,c becomes "a""b,c"; null becomes an empty field.
    /// </summary>
    private static string EscapeCsv(string? value)
    {
        if (value is null)
        {
            return string.Empty;
        }

        var escaped = value.Replace("\"", "\"\"");
        return escaped.Contains('"') || escaped.Contains(',') || escaped.Contains('\n') || escaped.Contains('\r')
            ? $"\"{escaped}\""
            : escaped;
    }
}
