namespace DorsaTia.Core.Video;

/// <summary>
/// Auswahloption der Cockpit-Breite: interner Wert, Breite und Text-Schlüssel für die Oberfläche.
/// </summary>
public sealed record CockpitBreitenOption(CockpitBreite Wert, double Breite, string TextSchluessel)
{
    /// <summary>Ob das Cockpit eingeblendet wird.</summary>
    public bool IstAn => Wert != CockpitBreite.Aus;
}

/// <summary>
/// Auswahllisten und Sperren der Videoausgabe.
/// </summary>
public static class VideoSperren
{
    /// <summary>Waehlbare Cockpit-Breiten; die erste schaltet das Cockpit aus.</summary>
    public static readonly IReadOnlyList<CockpitBreitenOption> CockpitOptionen =
    [
        new(CockpitBreite.Aus, 0, "Vid_Cockpit_Off"),
        new(CockpitBreite.Klein, 400, "Vid_Cockpit_Small"),
        new(CockpitBreite.Mittel, 800, "Vid_Cockpit_Medium"),
        new(CockpitBreite.Standard, 1000, "Vid_Cockpit_Standard"),
        new(CockpitBreite.Gross, 1280, "Vid_Cockpit_Large"),
        new(CockpitBreite.SehrGross, 1600, "Vid_Cockpit_Superwide"),
    ];

    /// <summary>
    /// Allowed frame rates; GueltigeBildrate accepts only values from this list.
    /// </summary>
    public static readonly IReadOnlyList<int> Bildraten = [5, 6, 10, 12, 15, 24, 25, 30, 50, 60];

    /// <summary>Gespeicherte Cockpit-Breite; unbekannte Werte fallen zurück.</summary>
    public static CockpitBreitenOption CockpitOption(int gespeichert)
    {
        foreach (var option in CockpitOptionen)
        {
            // The stored number is compared with the enum value, not with the list position, so
            // reordering the list keeps stored values working.
            if ((int)option.Wert == gespeichert) return option;
        }
        // Unknown values turn the cockpit off, since the first entry is Aus.
        return CockpitOptionen[0];
    }

    /// <summary>Gespeicherte Bildrate; unbekannte Werte fallen auf 30 zurück.</summary>
    public static int GueltigeBildrate(int gespeichert)
    {
        foreach (var wert in Bildraten)
        {
            if (wert == gespeichert) return wert;
        }
        return 30;
    }

    /// <summary>
    /// Standbildsekunden am Anfang oder Ende; Werte ausserhalb von 0 bis 10 werden zu 0.
    /// </summary>
    public static int GueltigeStandbildSekunden(int gespeichert)
    {
        return gespeichert is < 0 or > 10 ? 0 : gespeichert;
    }

    /// <summary>
    /// Ob ein Video erzeugt werden kann: ein laufendes Video bleibt bedienbar. Sonst braucht es
    /// einen gueltigen Track oder eine Route mit berechneten Punkten, und weder Animation,
    /// Datenbank, Street View, Infoseiten, Editor, Teilen, Einstellungen noch Auswertung
    /// duerfen offen sein.
    /// </summary>
    public static bool KannVideoErzeugen(
        bool trackGueltig,
        bool routeMitBerechnetenPunkten,
        bool videoLaeuft,
        bool animationLaeuft,
        bool datenbankOffen,
        bool streetViewOffen,
        bool editorOffen,
        bool teilenOffen,
        bool einstellungenOffen,
        bool infoseitenOffen = false,
        bool auswertungOffen = false)
    {
        // A running video stays operable so it can be controlled even while other windows are
        // open.
        if (videoLaeuft) return true;
        return (trackGueltig || routeMitBerechnetenPunkten) &&
               !animationLaeuft && !datenbankOffen && !streetViewOffen && !infoseitenOffen &&
               !editorOffen && !teilenOffen && !einstellungenOffen && !auswertungOffen;
    }
}
