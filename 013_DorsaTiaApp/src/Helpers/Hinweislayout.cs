namespace DorsaTia.App.Helpers;

/// <summary>
/// Maße und Zeiten der schwebenden Hinweise (<see cref="Hinweisfenster"/>): Breite und Standzeit
/// wachsen mit der Textlänge, die Höhe wird auf den Bildschirm gedeckelt, und die Hinweise
/// stapeln sich von der Unterkante des Arbeitsbereichs nach oben. Alle Werte in
/// geräteunabhängigen Pixeln.
/// </summary>
public static class Hinweislayout
{
    /// <summary>Bis zu dieser Textlänge bleibt die Soll-Breite.</summary>
    private const int ZeichenOhneVerbreiterung = 200;

    /// <summary>Zusätzliche Breite je Zeichen über <see cref="ZeichenOhneVerbreiterung"/>.</summary>
    private const double BreiteJeZeichen = 0.5;

    /// <summary>Höchstens so viel breiter als die Soll-Breite wird ein Hinweis.</summary>
    private const double MaxBreitenFaktor = 1.6;

    /// <summary>Anteil der Bildschirmhöhe, den ein einzelner Hinweis höchstens einnimmt.</summary>
    private const double MaxHoehenAnteil = 0.5;

    /// <summary>Lesezeit, die je Zeichen zur Grundstandzeit hinzukommt.</summary>
    private static readonly TimeSpan LesezeitJeZeichen = TimeSpan.FromMilliseconds(50);

    /// <summary>Längste Standzeit, die die Textlänge ergeben kann.</summary>
    private static readonly TimeSpan MaxStandzeit = TimeSpan.FromSeconds(15);

    /// <summary>Senkrechter Abstand zwischen zwei gestapelten Hinweisen.</summary>
    private const double StapelAbstand = 5;

    /// <summary>Gesamtlänge der sichtbaren Texte eines Hinweises.</summary>
    public static int TextLaenge(string? titel, string? meldung, string? einzelheiten)
    {
        return (titel?.Length ?? 0) + (meldung?.Length ?? 0) + (einzelheiten?.Length ?? 0);
    }

    /// <summary>
    /// Breite eines Hinweises: die Soll-Breite, bei langen Texten etwas breiter, höchstens das
    /// <see cref="MaxBreitenFaktor"/>-fache.
    /// </summary>
    public static double BreiteFuer(double sollBreite, int textLaenge)
    {
        var zusatz = Math.Max(0, textLaenge - ZeichenOhneVerbreiterung) * BreiteJeZeichen;
        return Math.Min(sollBreite * MaxBreitenFaktor, sollBreite + zusatz);
    }

    /// <summary>
    /// Höchste Höhe eines Hinweises auf einem Bildschirm mit der gegebenen Arbeitshöhe; nie
    /// weniger als die Mindest-Höhe eines Hinweises.
    /// </summary>
    public static double MaxHoeheFuer(double schirmHoehe)
    {
        return Math.Max(Hinweisfenster.Hoehe, schirmHoehe * MaxHoehenAnteil);
    }

    /// <summary>
    /// Standzeit: die Grundstandzeit plus Lesezeit für den Text, höchstens <see cref="MaxStandzeit"/>
    /// (eine längere Grundstandzeit bleibt unverändert).
    /// </summary>
    public static TimeSpan StandzeitFuer(TimeSpan grundStandzeit, int textLaenge)
    {
        var standzeit = grundStandzeit + LesezeitJeZeichen * Math.Max(0, textLaenge);
        return standzeit > MaxStandzeit ? (grundStandzeit > MaxStandzeit ? grundStandzeit : MaxStandzeit) : standzeit;
    }

    /// <summary>
    /// Oberkanten der gestapelten Hinweise: der erste sitzt mit seiner Unterkante auf
    /// <paramref name="unterkante"/>, jeder weitere darüber mit <see cref="StapelAbstand"/> Abstand.
    /// </summary>
    public static List<double> StapelOberkanten(double unterkante, IReadOnlyList<double> hoehen)
    {
        var oberkanten = new List<double>(hoehen.Count);
        var kante = unterkante;
        foreach (var hoehe in hoehen)
        {
            var oben = kante - hoehe;
            oberkanten.Add(oben);
            kante = oben - StapelAbstand;
        }
        return oberkanten;
    }
}
