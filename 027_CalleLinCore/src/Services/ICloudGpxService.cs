/*
 * Async contract for a cloud store of GPX tracks and routes, with parallel method pairs for the
 * two kinds. It covers a reachability ping and listing the caller's items. Uploads take a name,
 * description, hashtags, a privacy flag and a start coordinate passed apart from the GPX object.
 * Downloads return the GPX text for an item id and may be null. Per-item and bulk calls delete
 * items or set privacy, and metadata can be updated by id. A search takes SearchParameters, and
 * its metadata is fetched separately. Every method takes an optional CancellationToken. Most
 * report success as a bool.
 */
using CalleLin.Core.Contracts;
using CalleLin.Core.Gpx;

namespace CalleLin.Core.Services;

public interface ICloudGpxService
{
    Task<bool> PingAsync(CancellationToken ct = default);

    Task<IReadOnlyList<TrackInfo>> GetMyTracksAsync(CancellationToken ct = default);

    Task<IReadOnlyList<RouteInfo>> GetMyRoutesAsync(CancellationToken ct = default);

    Task<bool> UploadTrackAsync(GpxTrack track, string name, string description, string hashTags,
        bool isPrivate, double startLat, double startLon, CancellationToken ct = default);

    Task<bool> UploadRouteAsync(GpxRoute route, string name, string description, string hashTags,
        bool isPrivate, double startLat, double startLon, CancellationToken ct = default);

    Task<string?> DownloadTrackGpxAsync(string itemId, CancellationToken ct = default);

    Task<string?> DownloadRouteGpxAsync(string itemId, CancellationToken ct = default);

    Task<bool> DeleteTrackAsync(string itemId, CancellationToken ct = default);

    Task<bool> DeleteRouteAsync(string itemId, CancellationToken ct = default);

    Task<bool> DeleteAllTracksAsync(CancellationToken ct = default);

    Task<bool> DeleteAllRoutesAsync(CancellationToken ct = default);

    Task<bool> SetTrackPrivacyAsync(string itemId, bool isPrivate, CancellationToken ct = default);

    Task<bool> SetRoutePrivacyAsync(string itemId, bool isPrivate, CancellationToken ct = default);

    Task<bool> SetAllTracksPrivacyAsync(bool isPrivate, CancellationToken ct = default);

    Task<bool> SetAllRoutesPrivacyAsync(bool isPrivate, CancellationToken ct = default);

    Task<bool> UpdateTrackMetadataAsync(string itemId, string name, string description,
        string hashTags, CancellationToken ct = default);

    Task<bool> UpdateRouteMetadataAsync(string itemId, string name, string description,
        string hashTags, CancellationToken ct = default);

    Task<SearchMetaData?> GetSearchMetaDataAsync(CancellationToken ct = default);

    Task<GpxItemResponse?> RunSearchAsync(SearchParameters parameters, CancellationToken ct = default);
}
