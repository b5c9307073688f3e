/*
 * Adapts the Azure Maps POI search to the provider interface. Every search and the last failure
 * pass straight through to one AzurePoiSearch instance, and every entity type is reported as
 * supported.
 */
using DorsaTia.App.Services.Import;
using DorsaTia.Core.Models;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.Services.Pois;

/// <summary>
/// <see cref="IPoiSearchProvider"/>-Adapter über die Azure-Maps-POI-Suche.
/// </summary>
public sealed class AzureSearchProvider : IPoiSearchProvider
{
    private readonly AzurePoiSearch _search;

    /// <summary>
    /// A given search object is used as is; null creates a new AzurePoiSearch.
    /// </summary>
    public AzureSearchProvider(AzurePoiSearch? search = null) { _search = search ?? new AzurePoiSearch(); }

    public PoiSearchSourceKind Kind => PoiSearchSourceKind.AzureMaps;
    public string DisplayName => PoiSearchQuellen.Name(Kind);
    public bool Supports(PoiEntityType entityType) => true;

    public Exception? LastFailure => _search.LastFailure;

    public Task<List<PoiImportItem>> SearchAroundAsync(PoiEntityType entityType, double lat, double lon, double radiusMeters, int maxResults, CancellationToken ct = default) => _search.SearchAroundAsync(entityType, lat, lon, radiusMeters, maxResults, ct);
}
