using Microsoft.Data.Sqlite;
using DorsaTia.Data;

namespace DorsaTia.App.ViewModels.Database;

/// <summary>
/// What <see cref="DorsaTia.App.Views.Database.DatabaseViewerView"/> attaches to the viewer: the
/// opening from a tour database, the window's close, message and CSV file actions, and the column
/// names of the selected table for its grid columns.
/// </summary>
public sealed partial class DatabaseViewerViewModel
{
    /// <summary>Opens the viewer on the file of the tour database.</summary>
    public DatabaseViewerViewModel(TdDatabase db) : this(db.FilePath, new DatabaseViewerHost())
    {
        PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(SelectedTable))
                ReadColumns();
        };
        ReadColumns();
    }

    /// <summary>Most rows loaded into the grid at once (the WPF viewer's limit).</summary>
    public const int MaxRowsToDisplay = 20000;

    /// <summary>Closes the viewer's window.</summary>
    public Action? CloseRequested { get; set; }

    /// <summary>Shows a message (text, title).</summary>
    public Func<string, string?, Task>? ShowMessageAsync { get; set; }

    /// <summary>Asks for the CSV file to write, given a suggested name; null on cancel.</summary>
    public Func<string, Task<string?>>? PickCsvFileAsync { get; set; }

    /// <summary>Raised when <see cref="Columns"/> changes.</summary>
    public event Action? ColumnsChanged;

    /// <summary>Column names of the selected table.</summary>
    public IReadOnlyList<string> Columns { get; private set; } = Array.Empty<string>();

    private void ReadColumns()
    {
        var columns = new List<string>();
        if (SelectedTable is { } table && File.Exists(DatabasePath))
        {
            var connectionString = new SqliteConnectionStringBuilder
            {
                DataSource = DatabasePath,
                Mode = SqliteOpenMode.ReadOnly
            }.ToString();
            using var connection = new SqliteConnection(connectionString);
            connection.Open();
            columns.AddRange(GetColumnInfos(connection, table.Name).Select(c => c.Name));
        }
        Columns = columns;
        ColumnsChanged?.Invoke();
    }
}
