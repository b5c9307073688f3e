namespace DorsaTia.Core.Import;

using DorsaTia.Core.Gpx;

/// <summary>
/// Die Vorschau dessen, was aus einer BaseCamp-Datei übernommen wird: die Wegpunkte als Fundstellen
/// und die vollständigen Routen als Erlebnisse, dazu die Zahl der unvollständigen Routen.
/// </summary>
public sealed record BaseCampUmsetzung(
    IReadOnlyList<GpxWayPoint> Pois,
    IReadOnlyList<GpxRoute> Routen,
    int UnvollstaendigeRouten);
