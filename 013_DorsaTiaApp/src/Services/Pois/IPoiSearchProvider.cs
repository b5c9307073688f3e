using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DorsaTia.App.Services.Pois;

/// <summary>
/// POI search provider.
/// </summary>
public interface IPoiSearchProvider
{
    /// <summary>
    /// Internal identification of the provider.
    /// </summary>
    PoiSearchSourceKind Kind { get; }

    /// <summary>
    /// Label in the UI.
    /// </summary>
    string DisplayName { get; }

    /// <summary>
    /// Whether the provider supports the entity type.
    /// </summary>
    bool Supports(PoiEntityType entityType);

    /// <summary>
    /// Last failure reason of a call (exception), or <c>null</c>.
    /// </summary>
    Exception? LastFailure { get; }

    /// <summary>
    /// Locations around a coordinate (radius in metres). A failed call can be checked
    /// via <see cref="LastFailure"/>.
    /// </summary>
    Task<List<PoiImportItem>> SearchAroundAsync(
        PoiEntityType entityType, double lat, double lon, double radiusMeters,
        int maxResults, CancellationToken ct = default);
}
