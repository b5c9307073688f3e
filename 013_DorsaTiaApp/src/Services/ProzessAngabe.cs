namespace DorsaTia.App.Services;

/// <summary>
/// Kennung und Name eines laufenden Prozesses.
/// </summary>
public sealed record ProzessAngabe(int Id, string Name);
