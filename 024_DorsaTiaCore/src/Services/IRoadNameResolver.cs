namespace DorsaTia.Core.Services;

/// <summary>
/// Straßenname zur Koordinate.
/// </summary>
public interface IRoadNameResolver
{
    /// <summary>
    /// Name der Straße, auf der die Koordinate liegt.
    /// </summary>
    Task<string?> GetRoadNameAsync(
        double latitude,
        double longitude,
        string? language = null,
        CancellationToken ct = default);
}
