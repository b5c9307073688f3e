/*
 * Offers and runs an in-place update of the packaged app through the Store API, with the Store
 * product page as the fallback. BieteAnUndFuehreAusAsync asks the user first. It picks the message
 * text by whether the process has package identity, which StoreUpdateCheck.EigenePaketversion
 * decides, and then either opens the Store page or calls AktualisiereAsync. AktualisiereAsync
 * repeats the identity check and turns any exception into NichtMoeglich. AktualisiereCoreAsync
 * does the actual work with StoreContext and maps the Store's overall state onto
 * SelbstaktualisierungErgebnis, using the window handle passed down as the owner of the Store
 * dialogs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using DorsaTia.CustomControls;
using DorsaTia.Properties;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Aktualisiert TOdaY selbst über den Microsoft Store.
    /// </summary>
    /// <remarks>
    /// Scheitert die Selbstaktualisierung, bleibt die Anzeige der Store-Seite als Abfangnetz.
    /// </remarks>
    public static class StoreSelfUpdate
    {
        /// <summary>Ob die Selbstaktualisierung versucht werden kann; ohne Paketidentität nicht.</summary>
        public static bool IstMoeglich()
        {
            // The own package version is null outside an MSIX package, so without package identity
            // the Store update API is never attempted.
            return StoreUpdateCheck.EigenePaketversion() != null;
        }

        /// <summary>
        /// Any answer other than Yes in the first dialog ends the flow with no action. After an
        /// update attempt, Abgebrochen and Laeuft end silently, while NichtMoeglich,
        /// KeineVerfuegbar and Fehlgeschlagen all show the failure message and then open the Store
        /// page.
        /// </summary>
        public static async Task BieteAnUndFuehreAusAsync(Version imStore, Version eigene, IntPtr fenster)
        {
            bool kannAktualisieren = IstMoeglich();
            string meldung = kannAktualisieren
                ? string.Format(Resources.Message_StoreUpdateSelfInstall, imStore, eigene)
                : string.Format(Resources.Message_StoreUpdateAvailable, imStore, eigene);
            if (MessageBoxEx.Show(meldung, Resources.MenuItem_CheckVersion,
                    MessageBoxButton.YesNo, MessageBoxImage.Information) != MessageBoxResult.Yes)
                return;

            if (!kannAktualisieren)
            {
                StoreUpdateCheck.OeffneStoreSeite();
                return;
            }

            SelbstaktualisierungErgebnis ergebnis = await AktualisiereAsync(fenster);
            if (ergebnis == SelbstaktualisierungErgebnis.Abgebrochen
                || ergebnis == SelbstaktualisierungErgebnis.Laeuft)
                return;   // abgebrochen bzw. der Store meldet selbst fertig

            MessageBoxEx.Show(Resources.Message_UpdateFailed, Resources.MenuItem_CheckVersion,
                MessageBoxButton.OK, MessageBoxImage.Warning);
            StoreUpdateCheck.OeffneStoreSeite();
        }

        public static async Task<SelbstaktualisierungErgebnis> AktualisiereAsync(IntPtr fenster)
        {
            // Returns NichtMoeglich before StoreContext is touched when there is no package
            // identity.
            if (!IstMoeglich())
                return SelbstaktualisierungErgebnis.NichtMoeglich;
            try
            {
                return await AktualisiereCoreAsync(fenster);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format(
                    "StoreSelfUpdate.AktualisiereAsync failed: {0}", ex), "Warning");
                return SelbstaktualisierungErgebnis.NichtMoeglich;
            }
        }

        private static async Task<SelbstaktualisierungErgebnis> AktualisiereCoreAsync(IntPtr fenster)
        {
            // The StoreContext is bound to the owner window before any update call, because those
            // calls can show Store UI that needs a parent window; the COM cast goes through
            // object.
            var store = global::Windows.Services.Store.StoreContext.GetDefault();
            ((IInitializeWithWindow)(object)store).Initialize(fenster);

            IReadOnlyList<global::Windows.Services.Store.StorePackageUpdate> updates =
                await store.GetAppAndOptionalStorePackageUpdatesAsync();
            // Null and an empty list both mean KeineVerfuegbar, so the download request is only
            // made with at least one update.
            if (updates == null || updates.Count == 0)
                return SelbstaktualisierungErgebnis.KeineVerfuegbar;
            Trace.WriteLine(string.Format("StoreSelfUpdate: {0} Aktualisierung(en) gefunden.",
                updates.Count), "Info");

            global::Windows.Services.Store.StorePackageUpdateResult result =
                await store.RequestDownloadAndInstallStorePackageUpdatesAsync(updates);
            // Completed maps to Laeuft like the in-progress states, so the caller shows nothing
            // further; only a state outside these five is logged and becomes Fehlgeschlagen.
            switch (result.OverallState)
            {
                case global::Windows.Services.Store.StorePackageUpdateState.Completed:
                    return SelbstaktualisierungErgebnis.Laeuft;
                case global::Windows.Services.Store.StorePackageUpdateState.Canceled:
                    return SelbstaktualisierungErgebnis.Abgebrochen;
                case global::Windows.Services.Store.StorePackageUpdateState.Pending:
                case global::Windows.Services.Store.StorePackageUpdateState.Downloading:
                case global::Windows.Services.Store.StorePackageUpdateState.Deploying:
                    return SelbstaktualisierungErgebnis.Laeuft;   // Store führt weiter
                default:
                    Trace.WriteLine(string.Format(
                        "StoreSelfUpdate: Zustand {0}", result.OverallState), "Warning");
                    return SelbstaktualisierungErgebnis.Fehlgeschlagen;
            }
        }

        /// <summary>Bindet den StoreContext an das Fenster, das die Store-Dialoge besitzt.</summary>
        [ComImport]
        [Guid("3E68D4BD-7135-4D10-8018-9FB6D9F33FA1")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IInitializeWithWindow
        {
            void Initialize(IntPtr hwnd);
        }
    }
}
