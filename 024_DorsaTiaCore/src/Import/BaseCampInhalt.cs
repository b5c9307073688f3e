namespace DorsaTia.Core.Import;

/// <summary>
/// Was man im Fund findet, und das Haekchen davor.
/// </summary>
public sealed record BaseCampEintrag(BaseCampArt Art, int Nummer,
    string Name, int Punkte, bool Lesbar = true);

public static class BaseCampInhalt
{
    public const string OhneNamen = "(ohne Namen)";

    /// <summary>
    /// Listet, was im Fund steckt: Routen, Wegpunkte und die
    /// unlesbaren Track-Ablagen.
    /// </summary>
    public static IReadOnlyList<BaseCampEintrag> Lies(GdbBestand bestand)
    {
        if (bestand == null)
        {
            throw new ArgumentNullException(nameof(bestand));
        }

        var liste = new List<BaseCampEintrag>();
        for (int i = 0; i < bestand.Routen.Count; i++)
        {
            var r = bestand.Routen[i];
            // Nummer is the position within its own kind, which is what Filtere matches against
            // later.
            liste.Add(new BaseCampEintrag(BaseCampArt.Route, i,
                Benenne(r.Name), r.Punkte.Count));
        }

        for (int i = 0; i < bestand.Wegpunkte.Count; i++)
        {
            var w = bestand.Wegpunkte[i];
            liste.Add(new BaseCampEintrag(BaseCampArt.Wegpunkt, i,
                Benenne(w.Name), 1));
        }

        // Tracks are only counted, so each gets a placeholder entry marked unreadable with no name
        // and no points.
        for (int i = 0; i < bestand.UebergangeneTrackSaetze; i++)
        {
            liste.Add(new BaseCampEintrag(BaseCampArt.Track, i,
                OhneNamen, 0, Lesbar: false));
        }

        return liste;
    }

    /// <summary>
    /// Behaelt nur die ausgewaehlten Routen und Wegpunkte.
    /// Gezaehlt wird je Art, damit ein Punkt mit demselben Index
    /// unter Routen nicht mit dem unter Wegpunkten verrutscht.
    /// </summary>
    public static GdbBestand Filtere(GdbBestand bestand,
        IEnumerable<BaseCampEintrag> auswahl)
    {
        if (bestand == null)
        {
            throw new ArgumentNullException(nameof(bestand));
        }

        if (auswahl == null)
        {
            throw new ArgumentNullException(nameof(auswahl));
        }

        var ausgewaehlt = auswahl.ToList();
        // Track entries are ignored here; the skipped track count is passed through unchanged.
        var routen = new HashSet<int>(ausgewaehlt
            .Where(e => e.Art == BaseCampArt.Route).Select(e => e.Nummer));
        var wegpunkte = new HashSet<int>(ausgewaehlt
            .Where(e => e.Art == BaseCampArt.Wegpunkt).Select(e => e.Nummer));

        // The index filter keeps the original order; numbers outside the range or repeated simply
        // match nothing extra.
        var neueWegpunkte = bestand.Wegpunkte
            .Where((_, i) => wegpunkte.Contains(i)).ToList();
        var neueRouten = bestand.Routen
            .Where((_, i) => routen.Contains(i)).ToList();

        return new GdbBestand(neueWegpunkte, neueRouten,
            bestand.Erzeuger, bestand.UebergangeneTrackSaetze);
    }

    /// <summary>
    /// Wieviele lesbare Eintraege es je Art gibt.
    /// </summary>
    public static int Zaehle(IEnumerable<BaseCampEintrag> eintraege,
        BaseCampArt art)
        => eintraege?.Count(e => e.Art == art && e.Lesbar) ?? 0;

    public static IReadOnlyList<BaseCampEintrag> NurArt(
        IEnumerable<BaseCampEintrag> eintraege, BaseCampArt art)
        => (eintraege?.Where(e => e.Art == art && e.Lesbar).ToList())
            ?? (IReadOnlyList<BaseCampEintrag>)Array.Empty<BaseCampEintrag>();

    private static string Benenne(string? name)
        => String.IsNullOrWhiteSpace(name) ? OhneNamen : name!;
}
