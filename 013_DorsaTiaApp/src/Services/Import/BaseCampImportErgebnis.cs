namespace DorsaTia.App.Services.Import;

/// <summary>
/// Was ein BaseCamp-Import mitgebracht hat.
/// </summary>
/// <param name="Routen">Die neu angelegten Routen.</param>
/// <param name="RoutenUebersprungen">Die übersprungenen, bereits vorhandenen Routen.</param>
/// <param name="Pois">Die neu angelegten POIs.</param>
/// <param name="PoisUebersprungen">Die übersprungenen, bereits vorhandenen POIs.</param>
/// <param name="RoutenOhneGeometrie">Die Routen ohne Geometrie.</param>
/// <param name="UnvollstaendigeRouten">Die unvollständigen Routen.</param>
/// <param name="UngeleseneTracks">Die Tracks, die nicht gelesen werden konnten.</param>
/// <param name="Fehler">Die Fehlermeldungen zu übersprungenen Datenteilen.</param>
public sealed record BaseCampImportErgebnis(int Routen, int RoutenUebersprungen, int Pois, int PoisUebersprungen, int RoutenOhneGeometrie, int UnvollstaendigeRouten, int UngeleseneTracks, IReadOnlyList<string> Fehler);
