using DorsaTia.Core.Models;

namespace DorsaTia.Core.Allanex;

/// <summary>
/// Ein Allanex-Punkt of Interest mit den Feldern <c>Name</c>,
/// <c>Latitude</c>, <c>Longitude</c>, <c>TypName</c> und <c>KategorieName</c>.
/// </summary>
public sealed record AllanexPoi(
    string Name,
    double Latitude,
    double Longitude,
    string TypName,
    string KategorieName)
{
    /// <summary>
    /// Abgeleitete Ortssicht.
    /// </summary>
    public GeoLocation Ort => new(Latitude, Longitude);
}

/// <summary>
/// Kartenausschnitt (POIs in einem Ausschnitt), begrenzt durch
/// Süd, West, Nord und Ost.
/// </summary>
public readonly record struct AllanexAusschnitt(
    double Sued,
    double West,
    double Nord,
    double Ost)
{
    /// <summary>
    /// Liegt der Punkt im Ausschnitt, Rand eingeschlossen.
    /// </summary>
    public bool Enthaelt(double lat, double lon)
        => lat >= Sued && lat <= Nord && lon >= West && lon <= Ost;
}
