using DorsaTia.Core.Helpers;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Regeln für den Platz des Archivs (<see cref="ArchivPlatz"/>): was jeder Platz im Fenster
/// belegt, wohin Einblenden und Schließen des eigenen Fensters führen, und wie der Platz in der
/// Einstellung „ArchivePlacement" steht (Name des Platzes; leer oder unbekannt = linke Spalte).
/// </summary>
public static class ArchivPlatzRegel
{
    /// <summary>Der Platz, wenn nichts gespeichert ist.</summary>
    public const ArchivPlatz Vorgabe = ArchivPlatz.LinkeSpalte;

    public static bool ZeigtDieLinkeSpalteDasArchiv(ArchivPlatz platz) => platz == ArchivPlatz.LinkeSpalte;

    public static bool BelegtDenBereichUnterDerKarte(ArchivPlatz platz) => platz == ArchivPlatz.UnterDerKarte;

    public static bool BrauchtEinEigenesFenster(ArchivPlatz platz) => platz == ArchivPlatz.EigenesFenster;

    public static bool IstVersteckt(ArchivPlatz platz) => platz == ArchivPlatz.Versteckt;

    /// <summary>Einblenden führt an den Platz vor dem Ausblenden zurück, nie wieder ins Versteck.</summary>
    public static ArchivPlatz NachDemEinblenden(ArchivPlatz vorher) =>
        vorher == ArchivPlatz.Versteckt ? Vorgabe : vorher;

    /// <summary>
    /// Schließen des eigenen Fensters dockt das Archiv wieder an: an den Platz vor dem Abdocken,
    /// sofern das ein Platz im Hauptfenster war.
    /// </summary>
    public static ArchivPlatz NachDemSchliessen(ArchivPlatz vorher) =>
        vorher is ArchivPlatz.LinkeSpalte or ArchivPlatz.UnterDerKarte ? vorher : Vorgabe;

    public static ArchivPlatz Lesen(string? text) =>
        Enum.TryParse<ArchivPlatz>(text, ignoreCase: true, out var platz) && Enum.IsDefined(platz) ? platz : Vorgabe;

    public static string Schreiben(ArchivPlatz platz) => platz.ToString();
}
