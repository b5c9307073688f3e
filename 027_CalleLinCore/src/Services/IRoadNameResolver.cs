/*
 * Async road-name lookup at a coordinate, optionally in a given language. The result may be null.
 */
namespace CalleLin.Core.Services;

public interface IRoadNameResolver
{
    Task<string?> GetRoadNameAsync(double latitude, double longitude, string? language = null, CancellationToken ct = default);
}
