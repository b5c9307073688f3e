namespace DorsaTia.Core.Video;

/// <summary>
/// Was das Cockpit anzeigt: Distanz, Zeit, Tempo, Hoehe, Kurs und Fahrzeit.
/// </summary>
/// <param name="Zeit">Die im Videofuss angezeigte Cockpit-Zeit.</param>
/// <param name="Kurs">Zielkurs in Grad 0-360.</param>
/// <param name="Fahrzeit">Fahrzeit ab Strecken-Beginn; nullable.</param>
public readonly record struct CockpitWerte(
    double DistanzKm,
    DateTime? Zeit,
    int TempoKmh,
    int? HoeheM,
    double Kurs,
    TimeSpan? Fahrzeit = null);
