namespace DorsaTia.App.Maps;

/// <summary>
/// Die Kennung, die online an die Kachelserver geht.
/// </summary>
public static class MapTileUserAgent
{
    /// <summary>
    /// Comparison ignores case and surrounding spaces, so this placeholder is treated like an empty
    /// entry and yields null.
    /// </summary>
    private const string PlaceholderUserAgent = "user@tracker.example";

    /// <returns>Kennung oder null (leer oder Platzhalter).</returns>
    public static string? Effective(string? configured)
        => string.IsNullOrWhiteSpace(configured) || string.Equals(configured.Trim(), PlaceholderUserAgent, StringComparison.OrdinalIgnoreCase)
            ? null
            : configured.Trim();
}
