namespace DorsaTia.Core.Video;

/// <summary>
/// Sperre für die Streetview-Suche: nur für Pro, nie parallel und nur einmal — bis eine
/// Suche ohne bezahlte Abrufe und ohne Treffer endet oder der Nutzer alle Bilder entfernt.
/// </summary>
public sealed class StreetViewSuchSperre
{
    public StreetViewSuchSperre(bool bereitsGesucht = false) => BereitsGesucht = bereitsGesucht;

    public bool BereitsGesucht { get; private set; }

    public bool Laeuft { get; private set; }

    /// <summary>
    /// The order matters: without Pro the state is always NurPro, even while a search runs.
    /// </summary>
    public StreetViewSuchZustand Zustand(bool istPro)
        => !istPro          ? StreetViewSuchZustand.NurPro
          : Laeuft         ? StreetViewSuchZustand.Laeuft
          : !BereitsGesucht ? StreetViewSuchZustand.Frei
          :                    StreetViewSuchZustand.Gesperrt;

    public bool KannSuchen(bool istPro) =>
        Zustand(istPro) == StreetViewSuchZustand.Frei;

    public bool Beginne(bool istPro)
    {
        if (!KannSuchen(istPro)) return false;
        Laeuft = true;
        // The lock is set as soon as a search starts, so a second Beginne returns false even
        // before Beende.
        BereitsGesucht = true;
        return true;
    }

    /// <summary>
    /// Any paid retrieval or any hit keeps the lock. Only a free search with no hits releases it.
    /// </summary>
    public void Beende(int bezahlteBildabrufe, int treffer)
    {
        Laeuft = false;
        // Ohne bezahlte Abrufe und ohne Treffer gibt die Sperre wieder frei.
        if (bezahlteBildabrufe == 0 && treffer == 0) BereitsGesucht = false;
    }

    public void NutzerHatEntfernt(int anzahlRechts)
    {
        // Removing every image releases the lock only when no search is running.
        if (anzahlRechts == 0 && !Laeuft) BereitsGesucht = false;
    }
}
