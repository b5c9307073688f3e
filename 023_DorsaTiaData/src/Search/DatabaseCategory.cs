namespace DorsaTia.Data.Search;

/// <summary>
/// Verwaltete Datenbankkategorie einer Suchzeile. Zahlen sind Anzeigefilter,
/// keine stabile Datenbank-ID.
/// </summary>
public enum DatabaseCategory
{
  /// <summary>
  /// Only the order matters for display; values may change without breaking stored data.
  /// </summary>
  Tracks,
  Routes,
  POIs,
}
