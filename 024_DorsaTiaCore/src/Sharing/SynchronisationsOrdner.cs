using System;

namespace DorsaTia.Core.Sharing
{
    /// <summary>
    /// Entscheidet, ob der Knopf "den Synchronisationsordner oeffnen" bedienbar ist,
    /// und liefert den Pfad dazu.
    ///
    /// Rein, ohne WinForms: so laesst sich die Entscheidung pruefen, ohne dass die
    /// Shell in der gewuenschten Lage stecken muss.
    /// </summary>
    public static class SynchronisationsOrdner
    {
        /// <summary>
        /// Bedienbar nur, wenn die Synchronisation eingeschaltet ist und weder ein Teilen,
        /// der Einstellungsdialog, ein Video, eine Animation noch der Auswertungsdialog laeuft.
        /// </summary>
        public static bool IstBedienbar(
            bool synchronisationEingeschaltet,
            bool teilenLaeuft = false,
            bool einstellungenOffen = false,
            bool videoLaeuft = false,
            bool animationLaeuft = false,
            bool auswertungOffen = false)
        {
            // Synchronisation being switched off alone blocks the button, whatever the other flags
            // say. Each further flag is one state that keeps the button disabled.
            if (!synchronisationEingeschaltet) return false;
            if (teilenLaeuft) return false;
            if (einstellungenOffen) return false;
            if (videoLaeuft) return false;
            if (animationLaeuft) return false;
            if (auswertungOffen) return false;

            return true;
        }

        /// <summary>
        /// Der eingestellte Ordner ohne fuehrende und folgende Leerzeichen;
        /// null, wenn keiner eingestellt ist.
        /// </summary>
        public static string ZuOeffnenderPfad(string eingestellterOrdner)
        {
            if (string.IsNullOrWhiteSpace(eingestellterOrdner)) return null;
            // Only surrounding whitespace is removed. The path is neither checked for existence
            // nor normalised, so "  C:\Sync  " becomes "C:\Sync".
            return eingestellterOrdner.Trim();
        }

        /// <summary>Ein Ordner ist eingestellt und der Knopf ist bedienbar.</summary>
        public static bool LaesstSichOeffnen(
            string eingestellterOrdner,
            bool synchronisationEingeschaltet,
            bool teilenLaeuft = false,
            bool einstellungenOffen = false,
            bool videoLaeuft = false,
            bool animationLaeuft = false,
            bool auswertungOffen = false)
        {
            // An unset or whitespace-only folder blocks opening even when the button would
            // otherwise be usable.
            return ZuOeffnenderPfad(eingestellterOrdner) != null
                && IstBedienbar(
                    synchronisationEingeschaltet,
                    teilenLaeuft,
                    einstellungenOffen,
                    videoLaeuft,
                    animationLaeuft,
                    auswertungOffen);
        }
    }
}
