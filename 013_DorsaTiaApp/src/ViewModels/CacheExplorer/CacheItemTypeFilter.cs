/*
 * Lists the categories a cache entry can be filtered by, and pairs each one with display text that
 * ToString returns.
 */
namespace DorsaTia.App.ViewModels.CacheExplorer;

public enum CacheItemTypeFilter
{
    All,
    Track,
    Route,
    Waypoint,
    RoutingOverlay,
}

public sealed class CacheItemTypeOption(CacheItemTypeFilter type, string name)
{
    public CacheItemTypeFilter Type => type;
    public string Name => name;

    public override string ToString() => Name;
}
