/*
 * Contract for a remote store of tracks and routes. Nearly every operation comes twice, once for
 * tracks and once for routes; beside these pairs there are a ping, a search metadata query and a
 * search. Every method is asynchronous and takes an optional CancellationToken that defaults to
 * none, and most return Task<bool>. Single items are addressed by a string itemId, and downloads
 * return a string.
 */
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Contracts;

namespace DorsaTia.Core.Services;

public interface ICloudGpxService
{
    Task<bool> PingAsync(CancellationToken ct = default);
    Task<IReadOnlyList<TrackInfo>> GetMyTracksAsync(CancellationToken ct = default);
    Task<IReadOnlyList<RouteInfo>> GetMyRoutesAsync(CancellationToken ct = default);

    /// <summary>
    /// metriken is optional and defaults to null; the start position comes as separate startLat and
    /// startLon values next to the track.
    /// </summary>
    Task<bool> UploadTrackAsync(GpxTrack track, string name,
        string description, string hashTags, bool isPrivate,
        double startLat, double startLon,
        GpxCloudMetriken? metriken = null,
        CancellationToken ct = default);

    Task<bool> UploadRouteAsync(GpxRoute route, string name,
        string description, string hashTags, bool isPrivate,
        double startLat, double startLon,
        GpxCloudMetriken? metriken = null,
        CancellationToken ct = default);
    Task<string> DownloadTrackGpxAsync(string itemId, CancellationToken ct = default);
    Task<string> DownloadRouteGpxAsync(string itemId, CancellationToken ct = default);
    Task<bool> DeleteTrackAsync(string itemId, CancellationToken ct = default);
    Task<bool> DeleteRouteAsync(string itemId, CancellationToken ct = default);
    Task<bool> DeleteAllTracksAsync(CancellationToken ct = default);
    Task<bool> DeleteAllRoutesAsync(CancellationToken ct = default);
    Task<bool> SetTrackPrivacyAsync(string itemId, bool isPrivate, CancellationToken ct = default);
    Task<bool> SetRoutePrivacyAsync(string itemId, bool isPrivate, CancellationToken ct = default);
    Task<bool> SetAllTracksPrivacyAsync(bool isPrivate, CancellationToken ct = default);
    Task<bool> SetAllRoutesPrivacyAsync(bool isPrivate, CancellationToken ct = default);
    Task<bool> UpdateTrackMetadataAsync(string itemId, string name, string description, string hashTags, CancellationToken ct = default);
    Task<bool> UpdateRouteMetadataAsync(string itemId, string name, string description, string hashTags, CancellationToken ct = default);
    /// <summary>
    /// The result is nullable, so callers must handle a null search metadata value.
    /// </summary>
    Task<SearchMetaData?> GetSearchMetaDataAsync(CancellationToken ct = default);
    Task<GpxItemResponse> RunSearchAsync(SearchParameters parameters, CancellationToken ct = default);
}
