/*
 * Async forward geocoding from a text query to a list of results, and reverse lookup from
 * coordinates to one result or null.
 */
namespace CalleLin.Core.Services;

public interface IGeocodingService
{
    Task<IReadOnlyList<GeocodingResult>> SearchAsync(string query, CancellationToken ct = default);
    Task<GeocodingResult?> ReverseAsync(double latitude, double longitude, CancellationToken ct = default);
}
