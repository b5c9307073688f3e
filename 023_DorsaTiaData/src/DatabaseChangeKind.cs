namespace DorsaTia.Data;

/// <summary>
/// Art einer Datenbank-Änderung, die per <see cref="TdDatabase.DatabaseChanged"/> gemeldet wird.
/// </summary>
public enum DatabaseChangeKind
{
  Inserted,
  Updated,
  Deleted,

  /// <summary>Mehrere Datensätze auf einmal.</summary>
  Bulk
}
