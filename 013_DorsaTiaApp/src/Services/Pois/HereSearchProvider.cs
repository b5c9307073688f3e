/*
 * Adapts a HerePoiSearch to the IPoiSearchProvider interface used by the radius search. It reports
 * every entity type as supported, passes each search straight through, and exposes the wrapped
 * search's LastFailure as its own.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DorsaTia.App.Services.Pois;

/// <summary>
/// HERE-Suche in der Radius-Suche.
/// </summary>
public sealed class HereSearchProvider : IPoiSearchProvider
{
    private readonly HerePoiSearch _search;

    /// <summary>
    /// When null, a new HerePoiSearch is created. Otherwise the given instance is used, and its
    /// LastFailure is what this provider reports.
    /// </summary>
    public HereSearchProvider(HerePoiSearch? search = null)
    {
        _search = search ?? new HerePoiSearch();
    }

    public PoiSearchSourceKind Kind => PoiSearchSourceKind.HereMaps;
    public string DisplayName => PoiSearchQuellen.Name(Kind);

    /// <summary>HERE unterstuetzt jede Kategorie.</summary>
    public bool Supports(PoiEntityType entityType) => true;

    /// <inheritdoc cref="HerePoiSearch.LastFailure"/>
    public Exception? LastFailure => _search.LastFailure;

    public Task<List<PoiImportItem>> SearchAroundAsync(
        PoiEntityType entityType, double lat, double lon, double radiusMeters,
        int maxResults, CancellationToken ct = default)
    {
        return _search.SearchAroundAsync(entityType, lat, lon, radiusMeters, maxResults, ct);
    }
}
