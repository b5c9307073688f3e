/*
 * Adapts the Google Maps POI search to the provider interface. Searches and the last failure are
 * forwarded unchanged to one GooglePoiSearch. Because every entity type is claimed as supported, a
 * fallback chain that leads with this source always tries it first.
 */
using DorsaTia.App.Services.Import;
using DorsaTia.Core.Models;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.Services.Pois;

/// <summary>
/// <see cref="IPoiSearchProvider"/>-Adapter über die Google-Maps-POI-Suche.
/// </summary>
public sealed class GoogleSearchProvider : IPoiSearchProvider
{
    private readonly GooglePoiSearch _search;

    /// <summary>
    /// A given search object is used as is; null creates a new GooglePoiSearch.
    /// </summary>
    public GoogleSearchProvider(GooglePoiSearch? search = null) { _search = search ?? new GooglePoiSearch(); }

    public PoiSearchSourceKind Kind => PoiSearchSourceKind.GoogleMaps;
    public string DisplayName => PoiSearchQuellen.Name(Kind);
    public bool Supports(PoiEntityType entityType) => true;

    public Exception? LastFailure => _search.LastFailure;

    public Task<List<PoiImportItem>> SearchAroundAsync(PoiEntityType entityType, double lat, double lon, double radiusMeters, int maxResults, CancellationToken ct = default) => _search.SearchAroundAsync(entityType, lat, lon, radiusMeters, maxResults, ct);
}
