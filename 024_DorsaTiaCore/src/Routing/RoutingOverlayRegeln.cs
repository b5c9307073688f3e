namespace DorsaTia.Core.Routing
{
    /// <summary>
    /// Routing Overlay: die reinen Freigaberegeln des Overlay-Panels.
    /// </summary>
    public static class RoutingOverlayRegeln
    {
        /// <summary>Alle Bedingungen auf einmal.</summary>
        public static bool KannErstellen(bool experte, bool hatEintrag, bool animationLaeuft, bool quickRoutingAktiv, bool auswahlUnvollstaendig, bool videoLaeuft = false)
        {
            // Every condition must hold; any running animation or video, active quick routing or
            // incomplete selection blocks creation.
            return experte
&& hatEintrag
&& !animationLaeuft
&& !videoLaeuft
&& !quickRoutingAktiv
&& !auswahlUnvollstaendig;
        }

        /// <summary>
        /// Unvollständig, wenn weniger Einträge geladen als angehakt sind.
        /// </summary>
        public static bool IstAuswahlUnvollstaendig(int angehakt, int geladen)
        {
            // Loading more entries than are checked still counts as complete.
            return geladen < angehakt;
        }
    }
}
