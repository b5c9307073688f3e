/*
 * Immutable record of a dock panel's view state. Capture builds it from live values, and Empty
 * holds the defaults that IsEmpty tests against.
 */
namespace DorsaTia.App.ViewModels;

/// <summary>Gesicherter Ansichtszustand eines Dock-Panels (Tab, Filter, Suche, Auswahl).</summary>
public sealed record DockStateSnapshot(
    int SelectedTabIndex,
    string? Filter,
    string? SearchText,
    IReadOnlyList<int> SelectedIds)
{
    public static readonly DockStateSnapshot Empty = new(0, null, null, Array.Empty<int>());

    public static DockStateSnapshot Capture(int tabIndex, string? filter, string? searchText, IEnumerable<int>? selectedIds)
    {
        // ToArray copies the ids, so later changes to the source do not reach the snapshot; null
        // becomes an empty list.
        var ids = selectedIds?.ToArray() ?? Array.Empty<int>();
        return new DockStateSnapshot(tabIndex, filter, searchText, ids);
    }

    /// <summary>
    /// A null and an empty filter or search text count the same.
    /// </summary>
    public bool IsEmpty =>
        SelectedTabIndex == 0
        && string.IsNullOrEmpty(Filter)
        && string.IsNullOrEmpty(SearchText)
        && SelectedIds.Count == 0;
}
