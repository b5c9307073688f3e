using DorsaTia.App.Localization;

namespace DorsaTia.App.Services.Database;

/// <summary>
/// Selectable database listing modes, pairing a direction with a result cap
/// (<see cref="DatabaseSortOrderKind"/>). Oldest and newest follow the record id.
/// </summary>
public sealed class DatabaseSortOrder
{
    public DatabaseSortOrder(int key, DatabaseSortOrderKind kind, string name)
    {
        Key = key;
        Kind = kind;
        Name = name;
    }

    public int Key { get; }
    public DatabaseSortOrderKind Kind { get; }
    public string Name { get; }

    /// <summary>
    /// Key runs 0 to 6 in list order; the first entry lists all records.
    /// </summary>
    public static List<DatabaseSortOrder> CreateValues() => new()
    {
        new DatabaseSortOrder(0, DatabaseSortOrderKind.All, Loc.Instance["Text_SortingAllElements"]),
        new DatabaseSortOrder(1, DatabaseSortOrderKind.AscendingTop10, Loc.Instance["Text_SortingTOP10OldestElements"]),
        new DatabaseSortOrder(2, DatabaseSortOrderKind.DescendingTop10, Loc.Instance["Text_SortingTOP10NewestElements"]),
        new DatabaseSortOrder(3, DatabaseSortOrderKind.AscendingTop100, Loc.Instance["Text_SortingTOP100OldestElements"]),
        new DatabaseSortOrder(4, DatabaseSortOrderKind.DescendingTop100, Loc.Instance["Text_SortingTOP100NewestElements"]),
        new DatabaseSortOrder(5, DatabaseSortOrderKind.AscendingTop1000, Loc.Instance["Text_SortingTOP1000OldestElements"]),
        new DatabaseSortOrder(6, DatabaseSortOrderKind.DescendingTop1000, Loc.Instance["Text_SortingTOP1000NewestElements"]),
    };

    /// <summary>All counts as ascending.</summary>
    public bool IsAscending => !IsDescending;

    public bool IsDescending =>
        Kind == DatabaseSortOrderKind.DescendingTop10 ||
        Kind == DatabaseSortOrderKind.DescendingTop100 ||
        Kind == DatabaseSortOrderKind.DescendingTop1000;

    /// <summary>Cap on the listed records; null for <see cref="DatabaseSortOrderKind.All"/>.</summary>
    public int? Limit => Kind switch
    {
        DatabaseSortOrderKind.AscendingTop10 or DatabaseSortOrderKind.DescendingTop10 => 10,
        DatabaseSortOrderKind.AscendingTop100 or DatabaseSortOrderKind.DescendingTop100 => 100,
        DatabaseSortOrderKind.AscendingTop1000 or DatabaseSortOrderKind.DescendingTop1000 => 1000,
        _ => null,
    };

    /// <summary>ORDER BY text for the repository queries: oldest (lowest id) or newest first.</summary>
    public string OrderBy => IsDescending ? "Id DESC" : "Id";

    public override string ToString() => Name;
}
