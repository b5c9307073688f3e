namespace DorsaTia.Data.Backup;

/// <summary>
/// Art des Problems einer Datei, die sich nicht als GPX lesen laesst.
/// </summary>
public enum FileProblem
{
  /// <summary>
  /// None is the default value, meaning the file has no problem.
  /// </summary>
  None,
  Empty,
  NotGpx,
  NoGpxRoot,
  XmlBroken,
  Other,
}

/// <summary>
/// Hinweise und Probleme, die das Pruefwerkzeug festhaelt. Nicht veraendern:
/// die Zahlen stehen in vorhandenen Berichten.
/// </summary>
public enum FindingKind
{
  /// <summary>
  /// The numbers are set explicitly so that inserting or reordering members can never shift values
  /// already stored in reports.
  /// </summary>
  DatabaseCorrupt = 0,
  RecordWithoutFile = 1,
  RecordWithoutAttachment = 2,
  AttachmentNotNormalized = 3,
  FileUnreadable = 4,
  OrphanFile = 5,
  LegacyLeftover = 6,
  BrokenReference = 7,
}

/// <summary>
/// Schwere eines Befunds des Pruefwerkzeugs.
/// </summary>
public enum FindingSeverity
{
  Hint,
  Problem,
}
