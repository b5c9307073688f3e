namespace DorsaTia.Core.Helpers
{
    /// <summary>
    /// Zu welchem Abschnitt ein angeklickter Wegpunkt gehört.
    /// </summary>
    public enum WegpunktZweig
    {
        /// <summary>
        /// Keiner is 0, so an unset value means no section.
        /// </summary>
        Keiner,
        Trackpunkt,
        Routenpunkt,
    }
}
