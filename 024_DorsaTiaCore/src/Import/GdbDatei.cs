namespace DorsaTia.Core.Import;

/// <summary>
/// Der Inhalt einer Garmin-Datenbankdatei (GDB/gmdb): die Wegpunkte als Fundstellen, die Routen
/// als Erlebnisse, der Erzeuger der Datei und die Zahl der übergangenen Track-Sätze.
/// </summary>
/// <param name="UebergangeneTrackSaetze">Track-Sätze, die nicht übernommen werden konnten.</param>
public sealed record GdbBestand(
    IReadOnlyList<GdbWegpunkt> Wegpunkte,
    IReadOnlyList<GdbRoute> Routen,
    string Erzeuger,
    int UebergangeneTrackSaetze = 0);

/// <summary>Ein Wegpunkt — eine Fundstelle.</summary>
public sealed record GdbWegpunkt(string Name, double Breite, double Laenge, int Klasse);

/// <summary>Ein Punkt der Wegführung zwischen zwei Stützpunkten.</summary>
public sealed record GdbPunkt(double Breite, double Laenge);

/// <summary>
/// Ein Stützpunkt einer Route mit der Wegführung zum nächsten Stützpunkt.
/// </summary>
public sealed record GdbStuetzpunkt(string Name, double Breite, double Laenge, int Klasse, IReadOnlyList<GdbPunkt> WegZumNaechsten);

/// <summary>
/// Eine Route: benannt und als geordnete Reihe ihrer Stützpunkte.
/// <see cref="AngegebenePunkte"/> ist die angegebene Punktzahl — ohne sie bleibt
/// unklar, ob die Punkteliste vollständig aufgelöst werden konnte.
/// </summary>
public sealed record GdbRoute(string Name, IReadOnlyList<GdbStuetzpunkt> Punkte, int AngegebenePunkte)
{
    /// <summary>Konnten alle angegebenen Stützpunkte aufgelöst werden?</summary>
    public bool Vollstaendig => Punkte.Count == AngegebenePunkte;

    /// <summary>Hat die Route stellenweise Wegführung zwischen den Stützpunkten?</summary>
    public bool HatWegGeometrie => Punkte.Any(p => p.WegZumNaechsten.Count > 0);
}
