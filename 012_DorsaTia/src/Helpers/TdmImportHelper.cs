using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using DorsaTia.CustomControls;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.TdmFormat;
using DorsaTia.ViewModels;
using Resources = DorsaTia.Properties.Resources;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Gemeinsamer Umgang der Importwege mit eingebetteten Reise-Angaben einer TDM-Datei.
    /// Die Entscheidung, ob etwas von einer TDM-Datei uebernommen wird, liegt nicht bei der Datei, sondern bei der Einstellung des Benutzers - was eine Datei vorgibt, ist nur
    /// Vorschlag.
    /// </summary>
    public static class TdmImportHelper
    {
        /// <summary>Die Antwort des laufenden Imports - bei mehreren Dateien ist sie nur eine einzige Frage und kein einzelner Klick pro Datei.</summary>
        private static bool? antwortDesLaufendenImports;

        /// <summary>Die gespeicherte Einstellung in ihrer zulaessigen Form.</summary>
        public static TdmUebernahmeEnum AktuellerModus
        {
            get
            {
                int gespeichert = Settings.Default.TdmEmbeddedSettingsMode;
                // A stored value outside the enum, for example from a corrupted setting, falls
                // back to asking the user.
                if (!Enum.IsDefined(typeof(TdmUebernahmeEnum), gespeichert)) return TdmUebernahmeEnum.Fragen;
                return (TdmUebernahmeEnum)gespeichert;
            }
        }

        /// <summary>Der Import beginnt - die Frage gilt hoechstens fuer einen Import.</summary>
        public static void BeginneImport()
        {
            antwortDesLaufendenImports = null;
        }

        /// <summary>
        /// Die Entscheidung - als reine Rechenregel, damit sie sich ohne Fenster und ohne globalen Zustand pruefen laesst.
        /// Innerhalb eines Imports wird die Frage nur ein einziges Mal gestellt; die Antwort gilt fuer alle Dateien dieses Imports.
        /// </summary>
        public static bool DarfDauerhaftUebernommenWerden(TdmUebernahmeEnum modus, ref bool? bereitsGefragt, Func<bool> frage)
        {
            switch (modus)
            {
                case TdmUebernahmeEnum.Immer:
                    return true;
                case TdmUebernahmeEnum.Nie:
                    return false;
                default:
                    break;
            }

            // Once an answer exists, later files in the same import reuse it, including a "no".
            if (bereitsGefragt.HasValue) return bereitsGefragt.Value;

            // Without a question callback the answer is "no", and that "no" is remembered for the
            // rest of the import.
            bool antwort = frage != null && frage();
            bereitsGefragt = antwort;
            return antwort;
        }

        /// <summary>
        /// Entscheiden, welches Profil die Datei benutzen soll, und ob es dauerhaft aufgenommen werden darf - als Rechenregel mit injizierten Fragen, damit sie sich
        /// ohne Fenster und ohne globalen Zustand pruefen laesst.
        /// Gibt es schon ein Profil mit demselben Namen, wird dieses benutzt; sonst wird das eingebettete benutzt und gefragt, ob es dauerhaft aufgenommen werden darf.
        /// </summary>
        public static T WaehleProfil<T>(T eingebettet, IList<T> vorhandene, Func<T, string> kennungVon, Func<bool> darfDauerhaft, out bool dauerhaftAufnehmen) where T : class
        {
            dauerhaftAufnehmen = false;
            if (eingebettet == null || kennungVon == null) return null;

            // An embedded profile without a name is never matched against existing profiles; it is
            // always offered for permanent adoption.
            string name = kennungVon(eingebettet);
            if (vorhandene != null && !string.IsNullOrEmpty(name))
            {
                foreach (T vorhanden in vorhandene)
                {
                    if (vorhanden == null) continue;
                    // Names are compared without regard to case. An existing profile is returned
                    // with dauerhaftAufnehmen still false, so the user is not asked.
                    if (!string.Equals(kennungVon(vorhanden), name, StringComparison.OrdinalIgnoreCase)) continue;
                    // Ein Profil mit demselben Namen gibt es schon - es wird benutzt, ohne dass die Einstellungen des Empfaengers veraendert werden.
                    return vorhanden;
                }
            }

            dauerhaftAufnehmen = darfDauerhaft != null && darfDauerhaft();
            return eingebettet;
        }

        /// <summary>Die Entscheidung fuer den laufenden Import nach der gespeicherten Einstellung; gefragt wird hoechstens einmal je Import.</summary>
        public static bool DarfDauerhaftUebernommenWerden()
        {
            // The static answer goes through a local copy because a ref argument cannot be a
            // static field read in place here. The updated copy is written back afterwards.
            bool? bereitsGefragt = antwortDesLaufendenImports;
            bool antwort = DarfDauerhaftUebernommenWerden(AktuellerModus, ref bereitsGefragt, FrageNutzer);
            antwortDesLaufendenImports = bereitsGefragt;
            return antwort;
        }

        private static bool FrageNutzer()
        {
            try
            {
                var mainWindow = MainViewModel.GetMainWindow();
                // With no main window the answer is "no". Because of the caching above, it then
                // holds for the whole import.
                if (mainWindow == null) return false;

                System.Windows.MessageBoxResult ergebnis = MessageBoxEx.Show(mainWindow, Resources.Question_TdmApplyEmbeddedSettings, Resources.Text_Question, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
                return ergebnis == System.Windows.MessageBoxResult.Yes;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"TdmImportHelper.FrageNutzer failed: {ex}", "Error");
                return false;
            }
        }

        /// <summary>
        /// Eingebettete Angaben (Kartenmodus) auf die geladene TDM-Datei anwenden.
        /// Darf nur aufgerufen werden, wenn die Datei gelesen wurde - ein fehlgeschlagener Import bekommt so keinen Kartenmodus mit.
        /// </summary>
        public static void UebernehmeEingebetteteAngaben(byte[] inhalt)
        {
            try
            {
                // A cheap content check comes first, so non-TDM files are not parsed as XML.
                if (!TdmFormatHelper.KoennteTdmGpxSein(inhalt)) return;

                XDocument doku;
                using (MemoryStream eingang = new MemoryStream(inhalt))
                {
                    doku = XDocument.Load(eingang);
                }
                if (doku.Root == null) return;

                // Only the first "rte" child of the root is read for route defaults.
                XElement tdm = doku.Root.Elements().FirstOrDefault(e => e.Name.LocalName == "rte");
                if (tdm == null) return;

                var angaben = TdmGpxReader.ReadRouteDefaults(tdm);
                if (angaben == null || angaben.Map == null) return;

                // Der Kartenvorschlag wird nur nach der Einstellung des Benutzers uebernommen.
                TdmMapReference karte = angaben.Map;
                System.Windows.Threading.Dispatcher dp = System.Windows.Application.Current?.Dispatcher;
                // Applying the map mode touches the view model, so it must run on the UI thread.
                // Without an application it runs directly.
                if (dp == null || dp.CheckAccess())
                {
                    WendeKarteAn(karte);
                }
                else
                {
                    dp.BeginInvoke(new Action(() => WendeKarteAn(karte)));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"TdmImportHelper.UebernehmeEingebetteteAngaben failed: {ex}", "Error");
            }
        }

        private static void WendeKarteAn(TdmMapReference karte)
        {
            MainViewModel viewModel = MainViewModel.Current;
            if (viewModel == null || viewModel.MapModesViewModel == null) return;

            List<MapModeEnum> angeboten = viewModel.MapModesViewModel.Modes.Select(m => m.MapModeEnum).ToList();
            if (!TdmFormatHelper.VersucheKartenmodus(karte, angeboten, out MapModeEnum zielmodus)) return;
            // If the map mode already matches, nothing changes and the user is not asked.
            if (viewModel.MapMode == zielmodus) return;

            // The question comes only after a matching mode has been found, so the user is never
            // asked about something that cannot be applied.
            if (!DarfDauerhaftUebernommenWerden()) return;
            viewModel.SetMapMode(zielmodus, true);
        }
    }
}
