/*
 * Adapts an OverpassPoiSearch to IPoiSearchProvider. A category counts as supported only when the
 * catalog yields an OSM filter for it. A search builds an OverpassCategory from that filter and
 * delegates. Any non-cancellation exception is recorded in LastFailure and then rethrown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DorsaTia.App.Services.Pois;

/// <summary>
/// OpenStreetMap-Suche (Overpass) in der Radius-Suche.
/// </summary>
public sealed class OverpassSearchProvider : IPoiSearchProvider
{
    private readonly OverpassPoiSearch _search;

    public OverpassSearchProvider(OverpassPoiSearch? search = null)
    {
        _search = search ?? new OverpassPoiSearch();
    }

    public PoiSearchSourceKind Kind => PoiSearchSourceKind.OpenStreetMap;
    public string DisplayName => PoiSearchQuellen.Name(Kind);

    // Nur die Kategorien, fuer die es einen OSM-Filter gibt (OsmFilterFor).
    public bool Supports(PoiEntityType entityType) =>
        PoiCategoryCatalog.OsmFilterFor(entityType?.CategoryId) != null;

    /// <inheritdoc cref="IPoiSearchProvider.LastFailure"/>
    public Exception? LastFailure { get; private set; }

    public async Task<List<PoiImportItem>> SearchAroundAsync(
        PoiEntityType entityType, double lat, double lon, double radiusMeters,
        int maxResults, CancellationToken ct = default)
    {
        // Cleared first, so a failure from an earlier search is not reported after this one
        // succeeds or returns empty.
        LastFailure = null;
        var filter = PoiCategoryCatalog.OsmFilterFor(entityType?.CategoryId);
        if (filter == null)
        {
            // An unsupported category gives an empty list rather than an error, and LastFailure
            // stays null.
            return new List<PoiImportItem>();
        }

        var category = new OverpassCategory(entityType?.CategoryId ?? "raw", string.Empty,
            filter, "OSM", entityType?.DisplayText ?? "OSM POI");
        try
        {
            return await _search.SearchAroundAsync(category, lat, lon, radiusMeters, maxResults, ct);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Cancellation requested through the caller's token is rethrown unrecorded. An
            // OperationCanceledException while the token is not cancelled falls through to the
            // next handler and is stored as a failure.
            throw;
        }
        catch (Exception e)
        {
            LastFailure = e;
            throw;
        }
    }
}
