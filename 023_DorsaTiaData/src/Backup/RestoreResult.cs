namespace DorsaTia.Data.Backup;

/// <summary>Ergebnis einer Wiederherstellung.</summary>
public sealed class RestoreResult
{
  public bool Success { get; set; }
  public string? Error { get; set; }

  /// <summary>Sicherheitskopie der Datenbank vor dem Aufspielen (endet auf .db).</summary>
  public string? SafetyCopyPath { get; set; }

  /// <summary>Ordner, in den vorhandene Dateien des Benutzers vor dem Zurueckschreiben beiseitegelegt wurden.</summary>
  public string? MovedAsideFolder { get; set; }

  /// <summary>Inhalt der Einstellungsdatei aus der Sicherung, falls sie vorhanden war.</summary>
  public string? RestoredSettingsJson { get; set; }

  /// <summary>
  /// Lines are added in restore order: table rows first, then file counts per component.
  /// </summary>
  public List<RestoreLine> Lines { get; } = [];
}

/// <summary>Eine Zeile der Erfolgsmeldung nach der Wiederherstellung.</summary>
public readonly record struct RestoreLine(RestoreLineKind Kind, string Subject, int Count);

public enum RestoreLineKind
{
  /// <summary>"{0} Zeilen wiederhergestellt".</summary>
  RowsRestored,
  /// <summary>"{0} Dateien wiederhergestellt"; <c>Subject</c> nennt den Bestandteil.</summary>
  FilesRestored,
}
