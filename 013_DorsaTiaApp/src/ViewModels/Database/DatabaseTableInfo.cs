/*
 * Holds a table's name with its row and column counts; only RowCount can change after
 * construction, and DisplayText reads like "POI  (42)".
 */
namespace DorsaTia.App.ViewModels.Database;

public sealed class DatabaseTableInfo
{
    public DatabaseTableInfo()
    {
    }

    public DatabaseTableInfo(string name, long rowCount, int columnCount)
    {
        Name = name;
        RowCount = rowCount;
        ColumnCount = columnCount;
    }

    public string Name { get; init; } = string.Empty;

    public long RowCount { get; set; }

    public int ColumnCount { get; init; }

    public string DisplayText => $"{Name}  ({RowCount})";
}
