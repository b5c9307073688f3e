namespace DorsaTia.Core.Maps;

/// <summary>
/// Eine gespeicherte Kachel mit Dateiname und Bounding-Box.
/// </summary>
public sealed record SurfaceTile(string Dateiname, SurfaceBBox Box);
