namespace DorsaTia.Models
{
    /// <summary>
    /// Prüflogik für den Free-Map-Mode-Merker.
    /// </summary>
    internal static class ProMapModeWish
    {
        /// <summary>
        /// Steht der gemerkte Wunsch weiter offen? <paramref name="requested"/> ist
        /// das dateigetragene ProMap, <paramref name="activated"/> der aktuell echte
        /// Karten-Modus, <paramref name="isFreeEdition"/> der Free-Anschlag.
        /// </summary>
        internal static bool MustBeRemembered(MapModeEnum requested, MapModeEnum activated, bool isFreeEdition)
        {
            // Wunsch ist schon erfüllt – nichts zu merken.
            if (requested == activated)
            {
                // Requested mode is already active, so nothing is left to remember.
                return false;
            }

            // In der Vollversion gibt es keinen Anschlag: der Wunsch ist
            // unmittelbar wirksam, der Merker erübrigt sich.
            if (!isFreeEdition)
            {
                // Outside the free edition a differing mode is not kept as a wish.
                return false;
            }

            // Wunsch steht offen UND der Free-Anschlag hat auf OpenStreetMap
            // zurückgesetzt: diesen Wunsch MERKEN.
            return activated == MapModeEnum.OpenStreetMap;
        }

        /// <summary>
        /// Liefert den Karten-Modus, der für den gemerkten Wunsch gespeichert wird.
        /// </summary>
        internal static MapModeEnum ModeToPersist(MapModeEnum requested, MapModeEnum activated)
        {
            // Es gewinnt immer, was tatsächlich eingestellt wurde.
            // Der Wunsch spielt für den Merker keine Rolle.
            return activated;
        }
    }
}
