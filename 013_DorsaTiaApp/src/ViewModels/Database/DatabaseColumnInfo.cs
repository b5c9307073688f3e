namespace DorsaTia.App.ViewModels.Database;

/// <summary>
/// One column of a table shown by <see cref="DatabaseViewerViewModel"/>: its name and its
/// normalised kind (TEXT, INTEGER, DATE, GUID, ...).
/// </summary>
public sealed record DatabaseColumnInfo(string Name, string Kind);
