namespace DorsaTia.Helpers
{
    /// <summary>
    /// Ergebnis eines Selbstaktualisierungsversuchs.
    /// </summary>
    public enum SelbstaktualisierungErgebnis
    {
        /// <summary>
        /// Values follow declaration order, starting at zero.
        /// </summary>
        Laeuft,
        KeineVerfuegbar,
        Abgebrochen,
        Fehlgeschlagen,
        NichtMoeglich
    }
}
