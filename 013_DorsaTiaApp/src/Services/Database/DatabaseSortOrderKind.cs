namespace DorsaTia.App.Services.Database;

/// <summary>
/// Kind of sort order.
/// </summary>
public enum DatabaseSortOrderKind
{
    /// <summary>
    /// All has value zero and sets no limit; the others pair a direction with a limit of 10, 100 or
    /// 1000.
    /// </summary>
    All,
    AscendingTop10,
    DescendingTop10,
    AscendingTop100,
    DescendingTop100,
    AscendingTop1000,
    DescendingTop1000
}
