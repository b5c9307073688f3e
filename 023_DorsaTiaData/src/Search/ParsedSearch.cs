using Microsoft.Data.Sqlite;

namespace DorsaTia.Data.Search;

/// <summary>
/// Ergebnis einer übersetzten Suche: die WHERE-Klausel samt ihrer gebundenen Parameter.
/// </summary>
public sealed class ParsedSearch {
    public string Where { get; init; } = string.Empty;
    public Dictionary<string, object> Parameters { get; } = new();

    /// <summary>
    /// A whitespace-only clause counts as empty, even if Parameters still holds entries.
    /// </summary>
    public bool IsEmpty => string.IsNullOrWhiteSpace(Where);
}
