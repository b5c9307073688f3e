namespace DorsaTia.App.ViewModels.Database;

public sealed class DatabaseTableInfo
{
    public string Name { get; init; } = string.Empty;

    public long RowCount { get; init; }

    /// <summary>
    /// Two spaces separate name and count, e.g. "Tracks  (42)".
    /// </summary>
    public string DisplayText => $"{Name}  ({RowCount})";
}
