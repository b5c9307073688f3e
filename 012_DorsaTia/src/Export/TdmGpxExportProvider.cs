/*
 * Exports a route as an ordinary gpx file and then works the tdmr data into that file on disk:
 * routing defaults, per-point routing profiles and point marks, and, depending on the settings, a
 * track built from the calculated points and the POIs that lie along the route. RunExportAsync
 * writes either to a file picked in a save dialog or to every instant-sharing folder. It records
 * the last written path in zuletztGeschriebeneDatei, and its follow-up step reads that path to
 * upload a temporary copy to the cloud and open the portal. The same follow-up step can remember
 * the file for TDM, and EndExportRun hands it over; between BeginExportRun and EndExportRun only
 * the first remembered file counts. RunCloudExportAsync instead writes the file into the temp
 * folder, uploads it and deletes it. The install check, the upload step, the TDM handoff and the
 * POI query sit in assignable static delegates, and the methods call those delegates rather than
 * the implementations directly.
 */
using DorsaTia.Core.Gpx;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.TdmFormat;
using DorsaTia.ViewModels;
using DorsaTia.Views;
using Microsoft.Win32;

namespace DorsaTia.Export
{
    /// <summary>
    /// Der DorsaTia-eigene .gpx-Export: schreibt eine ganz normale gpx-Datei und fuegt
    /// die .tdmr-Angaben von TDM ein (Routenstandard, Punktprofile, Punktmarken).
    /// </summary>
    public class TdmGpxExportProvider : ExportProviderBase
    {
        /// <summary>
        /// Key for finding an already open portal browser window and for naming a new one, so
        /// repeated portal openings reuse a single window.
        /// </summary>
        private const string PortalInstanzName = "TDPortal";

        public override ExportRouteProviderTypeEnum ProviderType => ExportRouteProviderTypeEnum.TDM;

        /// <summary>
        /// Zuletzt geschriebene Datei - damit die Nacharbeit (Wolke, TDM) auf der
        /// richtigen Datei aufsetzt, auch wenn mehrere Dateien geschrieben werden.
        /// </summary>
        private string zuletztGeschriebeneDatei;

        /// <summary>
        /// Unterstuetzter Exportumfang: alle Routenpunkte.
        /// </summary>
        private Dictionary<ExportRouteFormatEnum, string> supportedExportFormats;
        /// <summary>
        /// Built on the first get and cached afterwards; it offers only AllPoints, and
        /// ErzeugeEigeneEinstellungen forces AllPoints on the settings copy in any case.
        /// </summary>
        public override Dictionary<ExportRouteFormatEnum, string> SupportedExportFormats
        {
            get
            {
                if (supportedExportFormats == null)
                {
                    supportedExportFormats = new Dictionary<ExportRouteFormatEnum, string>();
                    supportedExportFormats.Add(ExportRouteFormatEnum.AllPoints, Resources.ComboBoxItem_RouteExportOptionsALL);
                }

                return supportedExportFormats;
            }
        }

        /// <summary>
        /// Wohin die geschriebene Datei landet.
        /// </summary>
        private Dictionary<ExportRouteTargetEnum, string> supportedExportTargets;
        /// <summary>
        /// Each of the two entries matches a branch in RunExportAsync; any other target value makes
        /// that method throw NotSupportedException.
        /// </summary>
        public override Dictionary<ExportRouteTargetEnum, string> SupportedExportTargets
        {
            get
            {
                if (supportedExportTargets == null)
                {
                    supportedExportTargets = new Dictionary<ExportRouteTargetEnum, string>();
                    supportedExportTargets.Add(ExportRouteTargetEnum.FileSystem, Resources.Text_ExportBehaviorFileSystem);
                    supportedExportTargets.Add(ExportRouteTargetEnum.InstantSharing, Resources.Text_ExportBehaviorInstantSharing);
                }

                return supportedExportTargets;
            }
        }

        /// <summary>
        /// POIs bis in die Datei mitnehmen.
        /// </summary>
        public override bool IsEmbedPOIsSupported => true;

        /// <summary>
        /// Den berechneten Track als Angabe in die Datei mitnehmen.
        /// </summary>
        public override bool IsEmbedTrackSupported => true;

        /// <summary>
        /// Die geschriebene Datei nach dem Export an TDM uebergeben.
        /// </summary>
        public override bool IsOpenAfterExportSupported => true;

        /// <summary>
        /// Die geschriebene Datei ins DorsaTia-Portal laden und auf dem Portal oeffnen.
        /// </summary>
        public override bool IsOpenInPortalSupported => true;

        /// <summary>
        /// Die geschriebene Datei wird in die DorsaTia-Wolke geladen.
        /// </summary>
        public override bool IsCloudExportSupported => true;

        /// <summary>
        /// Appending POI names and AR are not offered; ErzeugeEigeneEinstellungen also switches AR
        /// off on the copy of the settings used for writing.
        /// </summary>
        public override bool IsAppendPOINameSupported => false;

        public override bool IsARSupported => false;

        public override bool IsOfflineSupported => true;

        /// <summary>
        /// Starts as true; every RefreshUI call overwrites it with the result of the TDM install
        /// check.
        /// </summary>
        private bool isCheckBoxOpenAfterExportEnabled = true;
        public override bool IsCheckBoxOpenAfterExportEnabled => isCheckBoxOpenAfterExportEnabled;

        /// <summary>
        /// Die fuer die Uebergabe an TDM gemerkte Datei dieses Exportlaufs und ihr Routenname.
        /// </summary>
        private string anTdmZuUebergebendeDatei;
        /// <summary>
        /// Route name belonging to anTdmZuUebergebendeDatei; the two fields are always set and
        /// cleared together.
        /// </summary>
        private string anTdmZuUebergebenderName;

        /// <summary>
        /// These static delegates are internal and assignable, so code in the same assembly can
        /// replace the install check, the cloud upload and the TDM handoff; each one defaults to
        /// the real implementation.
        /// </summary>
        internal static Func<bool> IstTdmInstalliertPruefung = TdmHandoffService.IstTdmInstalliert;
        internal static Func<RouteViewModel, string, ExportRouteSettings, Task<bool>> WolkenUpload = StandardWolkenUpload;
        internal static Action<string, string> TdmUebergabe = OeffneInTdm;

        public TdmGpxExportProvider()
        {
        }

        /// <summary>
        /// Das Haekchen "nach dem Export oeffnen" ist nur aktiv, wenn TDM installiert ist;
        /// sonst wird es auch in den Einstellungen abgeschaltet.
        /// </summary>
        public override void RefreshUI(ExportRouteSettings settings)
        {
            // Stores the install check result and passes the property name, so the enabled state
            // is re-evaluated on every refresh.
            SetProperty(ref isCheckBoxOpenAfterExportEnabled, IstTdmInstalliertPruefung(), nameof(IsCheckBoxOpenAfterExportEnabled));
            // The setting is only ever forced off here; a positive install check never switches
            // IsOpenAfterExportEnabled back on.
            if (settings != null && !isCheckBoxOpenAfterExportEnabled)
            {
                settings.IsOpenAfterExportEnabled = false;
            }
            // ExportSettings may be unset, hence the null-conditional call.
            ExportSettings?.RefreshUI();
        }

        /// <summary>
        /// A null settings object always fails validation; otherwise the common checks of the base
        /// class decide.
        /// </summary>
        public override bool ValidateSettings(ExportRouteSettings settings)
        {
            if (settings == null)
            {
                return false;
            }

            return ValidateCommonSettings(settings);
        }

        /// <summary>
        /// Schreibt die Route an das gewaehlte Ziel und fuehrt danach die Nacharbeit aus.
        /// </summary>
        public override async Task<bool> RunExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            bool result;
            // Each target fills result; on an unknown target the exception goes to the caller, and
            // no follow-up step runs.
            switch (settings.ExportRouteTarget)
            {
                case ExportRouteTargetEnum.FileSystem:
                    result = await ExportToFileSystem(parent, route, settings);
                    break;
                case ExportRouteTargetEnum.InstantSharing:
                    result = await ExportToInstantSharing(parent, route, settings);
                    break;
                default:
                    throw new NotSupportedException();
            }

            // The follow-up only runs on success. A cancelled save dialog also returns true, but
            // it leaves zuletztGeschriebeneDatei null, so FuehreNacharbeitAusAsync returns at
            // once.
            if (result)
            {
                await FuehreNacharbeitAusAsync(parent, route, settings);
            }
            return result;
        }

        /// <summary>
        /// Schreibt die Route als eigene Datei auf die Festplatte.
        /// </summary>
        public async Task<bool> ExportToFileSystem(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            try
            {
                // Cleared first so that a cancelled or failed run can never hand the previous
                // run's file to the follow-up step.
                zuletztGeschriebeneDatei = null;
                // Falls back to the app data folder when no export folder has been remembered yet
                // or the remembered one no longer exists.
                if (string.IsNullOrEmpty(Settings.Default.LastExportFolder)
                    || !Directory.Exists(Settings.Default.LastExportFolder))
                {
                    Settings.Default.LastExportFolder = PathHelper.GetAppDataFolder();
                }

                // The suggested name is the route's gpx filename with the configured prefix, with
                // characters that are invalid in a path removed.
                string defaultFilename = FilenameHelper.AddPrefix(route.FilenameGPX, settings.ExportFilenamePrefix);
                defaultFilename = FilenameHelper.RemoveInvalidCharactersFromPath(defaultFilename);

                var dlg = new SaveFileDialog()
                {
                    Title = settings.DisplayName,
                    FileName = defaultFilename,
                    InitialDirectory = Settings.Default.LastExportFolder,
                    CheckPathExists = true,
                    DefaultExt = "gpx",
                    Filter = Resources.Text_FilterGPXFilesGpxAllFiles,
                };

                // The result is a nullable bool: true writes the file, false returns success
                // without writing, and null also ends at the final return true without writing.
                var dialogResult = CommonDialogHelper.ShowDialog(dlg);
                if (dialogResult == true)
                {
                    // Remembers the chosen directory for the next dialog and saves the settings
                    // right away.
                    Settings.Default.LastExportFolder = Path.GetDirectoryName(dlg.FileName);
                    Settings.Default.Save();

                    // The progress window is registered under nameof(ExportToFileSystem); the
                    // Close in finally uses the same key and runs on every path, including the
                    // early return.
                    ProgressInfoManager.Current.Open(
                        parent,
                        0, 2, 5,
                        Resources.Text_Exporting + " " + defaultFilename,
                        500,
                        nameof(ExportToFileSystem));

                    // SchreibeDateiAsync returns the path that was actually written, which can
                    // differ from dlg.FileName; the follow-up step uses that returned path.
                    zuletztGeschriebeneDatei = await SchreibeDateiAsync(route, dlg.FileName, settings);
                }
                else if (dialogResult == false)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the enrichment step that escapes it, is logged
                // and turned into false.
                Trace.WriteLine($"{nameof(TdmGpxExportProvider)}.{nameof(ExportToFileSystem)} failed: {ex}", "Error");
                return false;
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(ExportToFileSystem));
            }

            return true;
        }

        /// <summary>
        /// Schreibt die Route in jeden Ordner der Sofortfreigabe.
        /// </summary>
        public async Task<bool> ExportToInstantSharing(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            try
            {
                zuletztGeschriebeneDatei = null;
                // The progress maximum is the number of sharing folders, and the loop increments
                // it once per folder.
                ProgressInfoManager.Current.Open(
                    parent,
                    0, InstantSharingManager.Folders.Count, 0,
                    Resources.Text_Exporting + " " + route.Name,
                    500,
                    nameof(ExportToInstantSharing));

                // Die Kartenangabe kommt aus der Datei, aus der die Route stammt.
                TdmMapReference mapForRoute = TdmFormatHelper.LiesKartenangabeAusDatei(route?.GpxSourceFilePath);
                // The map reference is read once from the route's source file and reused for every
                // folder, instead of being read again for each write as the three-argument
                // overload would do.
                foreach (var folder in InstantSharingManager.Folders)
                {
                    ProgressInfoManager.Current.IncrementProgress(nameof(ExportToInstantSharing));

                    // Every folder gets the same prefixed file name; unlike the file-system path,
                    // invalid characters are not stripped here.
                    string outputFilePath = FilenameHelper.AddPrefix(route.FilenameGPX, settings.ExportFilenamePrefix);
                    outputFilePath = Path.Combine(folder, outputFilePath);
                    // An existing file is never overwritten; FileHelper.GetUniqueFilename provides
                    // a free name next to it.
                    if (File.Exists(outputFilePath))
                    {
                        // Eine vorhandene Datei nicht ueberschreiben, lieber einen neuen Namen.
                        outputFilePath = FileHelper.GetUniqueFilename(outputFilePath);
                    }

                    // Overwritten on each pass, so only the last folder's file reaches the
                    // follow-up step. With three folders, the upload and the TDM handoff use the
                    // copy in the third folder. An exception in any folder ends the loop and the
                    // method returns false.
                    zuletztGeschriebeneDatei = await SchreibeDateiAsync(route, outputFilePath, settings, mapForRoute);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(TdmGpxExportProvider)}.{nameof(ExportToInstantSharing)} failed: {ex}", "Error");
                return false;
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(ExportToInstantSharing));
            }

            return true;
        }

        /// <summary>
        /// Die Einzelfassung: die Karte kommt aus der Quelldatei der Route.
        /// </summary>
        internal Task<string> SchreibeDateiAsync(RouteViewModel route, string zielPfad, ExportRouteSettings settings)
            => SchreibeDateiAsync(route, zielPfad, settings, TdmFormatHelper.LiesKartenangabeAusDatei(route?.GpxSourceFilePath));

        /// <summary>
        /// Schreibt eine vollstaendige .gpx-Datei mit den .tdmr-Angaben an den vorgegebenen Ort
        /// und meldet den tatsaechlich belegten Pfad zurueck.
        /// </summary>
        private async Task<string> SchreibeDateiAsync(RouteViewModel route, string zielPfad, ExportRouteSettings settings, TdmMapReference vorherigeKarte)
        {
            // The base gpx is written with a copy of the settings (all points, no AR). Only
            // afterwards are the tdmr data added, because PflegeTdmAngabenEin reloads the file
            // from disk and saves it back in place.
            var datei = await GpxHelper.ExportRouteCoreV6Async(route, zielPfad, ErzeugeEigeneEinstellungen(settings));
            // Errors inside the enrichment are logged and swallowed, so a plain gpx file still
            // counts as written.
            PflegeTdmAngabenEin(route, datei, vorherigeKarte, settings);
            return datei;
        }

        /// <summary>
        /// Die Nacharbeit hinter einem Routenexport: Datei ins Portal laden und dort oeffnen,
        /// und - je nach gesetzter Markierung - die Datei fuer TDM merken.
        /// </summary>
        private async Task FuehreNacharbeitAusAsync(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            try
            {
                // Without a written file that still exists, there is nothing to upload or hand
                // over.
                if (settings == null
                    || string.IsNullOrEmpty(zuletztGeschriebeneDatei)
                    || !File.Exists(zuletztGeschriebeneDatei))
                {
                    return;
                }

                // The portal step runs before the TDM step. LadeInsPortalUndOeffneAsync reports
                // failure by returning false rather than throwing, so the TDM file is still
                // remembered after a failed upload.
                if (settings.IsOpenInPortalEnabled)
                {
                    await LadeInsPortalUndOeffneAsync(parent, route, settings, zuletztGeschriebeneDatei);
                }

                if (settings.IsOpenAfterExportEnabled)
                {
                    // This only remembers the file; the actual handoff to TDM happens later, in
                    // EndExportRun.
                    MerkeFuerTdm(route?.Name, zuletztGeschriebeneDatei);
                }
            }
            catch (Exception ex)
            {
                // Follow-up errors are only logged; RunExportAsync still returns the result of the
                // export itself.
                Trace.WriteLine($"{nameof(TdmGpxExportProvider)}.{nameof(FuehreNacharbeitAusAsync)} failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Laedt eine Kopie der geschriebenen Datei in die Wolke und oeffnet das Portal.
        /// </summary>
        private async Task<bool> LadeInsPortalUndOeffneAsync(Window parent, RouteViewModel route, ExportRouteSettings settings, string datei)
        {
            try
            {
                // A copy is uploaded because the upload path deletes the file it was given; the
                // exported file at its chosen location stays in place.
                bool erfolgreich = await LadeKopieInDieWolkeAsync(route, settings, datei);
                if (!erfolgreich)
                {
                    // On a failed or timed-out upload the user sees a warning, and the portal is
                    // not opened.
                    MessageBoxEx.Show(
                        parent,
                        Resources.Message_UploadToPortalFailed,
                        new object[] { Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Warning });
                    return false;
                }

                // The portal is opened only after a successful upload.
                OeffnePortal();
                return true;
            }
            catch (Exception ex)
            {
                // Exceptions such as a failing File.Copy end up here, and their message is
                // appended to the warning text.
                Trace.WriteLine($"{nameof(TdmGpxExportProvider)}.{nameof(LadeInsPortalUndOeffneAsync)} failed: {ex}", "Error");
                MessageBoxEx.Show(
                    parent,
                    Resources.Message_UploadToPortalFailed + Environment.NewLine + Environment.NewLine + ex.Message,
                    new object[] { Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Warning });
                return false;
            }
        }

        /// <summary>
        /// Der Standard-Uploadschritt: die Datei unveraendert hochladen, hoechstens eine Minute lang.
        /// </summary>
        private static Task<bool> StandardWolkenUpload(RouteViewModel route, string datei, ExportRouteSettings settings)
        {
            // The upload is tagged with this provider's short name from
            // ExportRouteProviderManager.
            return CloudManager.Current.UploadRouteFromFileAsync(
                route,
                datei,
                ProviderShortNameFuerWolke,
                settings).TimeoutAfter(TimeSpan.FromSeconds(60d));
        }

        /// <summary>
        /// Die Zwischendatei fuer den Wolkenhochladeschritt: im TEMP-Ordner unter dem Dateinamen
        /// der Route mit angehaengter Guid.
        /// </summary>
        internal static string ErzeugeZwischenDateiPfad(RouteViewModel route, ExportRouteSettings settings)
        {
            // Route and settings may be null here; if the prefixed and cleaned name ends up empty,
            // "Route.gpx" is used instead.
            string basisname = FilenameHelper.AddPrefix(route?.FilenameGPX, settings?.ExportFilenamePrefix);
            basisname = FilenameHelper.RemoveInvalidCharactersFromPath(basisname);
            if (string.IsNullOrEmpty(basisname))
            {
                basisname = "Route.gpx";
            }

            // Example: "Tour.gpx" gives the stem "Tour" and the extension ".gpx", so the result is
            // "Tour-" followed by 32 hex digits and ".gpx" in the temp folder. A name without an
            // extension gets ".gpx" appended.
            string stamm = Path.GetFileNameWithoutExtension(basisname);
            string endung = Path.GetExtension(basisname);
            if (string.IsNullOrEmpty(endung))
            {
                endung = ".gpx";
            }

            // The Guid makes every call produce a fresh path, so repeated uploads of the same
            // route don't clash in the temp folder.
            return Path.Combine(PathHelper.GetTempFolder(), $"{stamm}-{Guid.NewGuid():N}{endung}");
        }

        /// <summary>
        /// Laedt die Datei in die Wolke und loescht sie danach.
        /// </summary>
        internal static async Task<bool> LadeDateiInDieWolkeAsync(RouteViewModel route, ExportRouteSettings settings, string datei)
        {
            try
            {
                // A missing file is logged and reported as a failed upload.
                if (string.IsNullOrEmpty(datei) || !File.Exists(datei))
                {
                    Trace.WriteLine($"{nameof(TdmGpxExportProvider)}: Die hochzuladende Datei fehlt: {datei}", "Error");
                    return false;
                }

                // Goes through the assignable WolkenUpload delegate, which StandardWolkenUpload
                // fills by default.
                return await WolkenUpload(route, datei, settings);
            }
            finally
            {
                // The finally block deletes the given file on every path, including a successful
                // upload, a missing file and an exception. Callers must therefore pass only
                // temporary files: a fresh copy, or a file written into the temp folder.
                LoescheStill(datei);
            }
        }

        /// <summary>
        /// Die Datei wird in den TEMP-Ordner unter eigenem Namen kopiert,
        /// daraus hochgeladen und geloescht.
        /// </summary>
        internal static async Task<bool> LadeKopieInDieWolkeAsync(RouteViewModel route, ExportRouteSettings settings, string datei)
        {
            if (string.IsNullOrEmpty(datei) || !File.Exists(datei))
            {
                Trace.WriteLine($"{nameof(TdmGpxExportProvider)}: Die hochzuladende Datei fehlt: {datei}", "Error");
                return false;
            }

            // The copy goes to a new temp path, and LadeDateiInDieWolkeAsync deletes that copy
            // after the upload; exceptions from File.Copy propagate to the caller.
            string zwischenDatei = ErzeugeZwischenDateiPfad(route, settings);
            File.Copy(datei, zwischenDatei, overwrite: true);
            return await LadeDateiInDieWolkeAsync(route, settings, zwischenDatei);
        }

        /// <summary>
        /// Zwischendateien nicht liegenlassen; Fehler beim Loeschen werden nur protokolliert.
        /// </summary>
        private static void LoescheStill(string datei)
        {
            try
            {
                // Does nothing for an empty path or a file that is already gone.
                if (!string.IsNullOrEmpty(datei) && File.Exists(datei))
                {
                    File.Delete(datei);
                }
            }
            catch (Exception ex)
            {
                // Never throws; a file that cannot be deleted is only logged as a warning.
                Trace.WriteLine($"{nameof(TdmGpxExportProvider)}: Zwischendatei liess sich nicht loeschen: {ex}", "Warning");
            }
        }

        /// <summary>
        /// Der Kurzname des Anbieters fuer den Upload in die Wolke.
        /// </summary>
        private static string ProviderShortNameFuerWolke => ExportRouteProviderManager.GetProviderShortName(
            ExportRouteProviderTypeEnum.TDM);

        /// <summary>
        /// Oeffnet das DorsaTia-Portal im Browser-Fenster (<see cref="ModalBrowserView2"/>);
        /// ein schon offenes Fenster wird nach vorne geholt.
        /// </summary>
        private static void OeffnePortal()
        {
            try
            {
                // Looks for a window registered under the portal instance name; an existing one is
                // only brought to front, and its page is not reloaded.
                var browser = ModalBrowserView2.GetExistingInstance(PortalInstanzName);
                if (browser == null)
                {
                    browser = new ModalBrowserView2(PortalInstanzName);
                    browser.InstanceName = PortalInstanzName;
                    browser.Title = Resources.Text_OpenInTdPortal;
                    browser.Owner = DorsaTia.ViewModels.MainViewModel.GetMainWindow();
                    // The auto-login script for the "/Routes" page is set before the URL and
                    // before the window is shown.
                    browser.PendingScript = TdPortalService.TryBuildAutoLoginScript("/Routes");
                    // The portal address depends on the current UI culture setting.
                    browser.Url = BrowserFavorites.GetPortalUrl(Settings.Default.CurrentUICulture);
                    browser.Show();
                }
                else
                {
                    browser.BringToFront();
                }
            }
            catch (Exception ex)
            {
                // Errors while opening the browser are only logged and do not affect the export
                // result.
                Trace.WriteLine($"{nameof(TdmGpxExportProvider)}.{nameof(OeffnePortal)} failed: {ex}", "Error");
            }
        }

        // === Uebergabe an TDM ==================================
        //
        // Je Exportlauf wird nur eine Route an TDM uebergeben; die erste gemerkte Datei gilt.
        internal void MerkeFuerTdm(string routenName, string datei)
        {
            // The first file remembered in a run wins. If a run exports route A and then route B,
            // A is handed over and B is only logged.
            if (!string.IsNullOrEmpty(anTdmZuUebergebendeDatei))
            {
                Trace.WriteLine($"{nameof(TdmGpxExportProvider)}: '{routenName}' wird NICHT an TDM uebergeben - " +
                    "je Exportlauf geht nur eine Route hinueber.", "Info");
                return;
            }

            anTdmZuUebergebendeDatei = datei;
            anTdmZuUebergebenderName = routenName;
        }

        /// <summary>
        /// Der Exportlauf beginnt: die gemerkte Datei wird geleert.
        /// </summary>
        public override void BeginExportRun()
        {
            // Cleared at the start of a run so that a file left over from an earlier run is never
            // handed over.
            anTdmZuUebergebendeDatei = null;
            anTdmZuUebergebenderName = null;
        }

        /// <summary>
        /// Der Exportlauf ist durch: die gemerkte Datei wird an TDM uebergeben.
        /// </summary>
        public override void EndExportRun()
        {
            // The values are copied into locals and the fields are cleared before the handoff
            // runs, so they are empty afterwards even if a replaced delegate throws.
            string datei = anTdmZuUebergebendeDatei;
            string routenName = anTdmZuUebergebenderName;

            anTdmZuUebergebendeDatei = null;
            anTdmZuUebergebenderName = null;

            // A run in which no file was remembered ends without any handoff.
            if (string.IsNullOrEmpty(datei))
            {
                return;
            }

            TdmUebergabe(routenName, datei);
        }

        /// <summary>
        /// Liefert die geschriebene Datei an TDM. Ist TDM nicht installiert, wird die Store-Seite
        /// geoeffnet; ist es installiert, aber nicht bereit, wird angeboten, die Store-Seite zu oeffnen.
        /// </summary>
        private static void OeffneInTdm(string routenName, string datei)
        {
            try
            {
                // When TDM is not ready, two cases are separated: if it is not installed, the
                // store page opens directly; if it is installed, the user is asked first.
                if (!TdmHandoffService.IstTdmBereit())
                {
                    if (!TdmHandoffService.IstTdmInstalliert())
                    {
                        TdmHandoffService.OeffneStoreSeite();
                        return;
                    }

                    if (MessageBoxEx.Show(
                            Resources.Message_TdmTooOld,
                            new object[] { Resources.MenuItem_OpenRouteInTdm, MessageBoxButton.YesNo, MessageBoxImage.Information })
                        == MessageBoxResult.Yes)
                    {
                        // OeffneStoreSeite reports failure through its bool result, which leads to
                        // a message that the store is not available.
                        if (!TdmHandoffService.OeffneStoreSeite())
                        {
                            MessageBoxEx.Show(
                                Resources.Message_StoreNotAvailable,
                                new object[] { Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Warning });
                        }
                    }

                    return;
                }

                // The handoff returns an error text; a null or empty text means it succeeded.
                string fehler = TdmHandoffService.UebergebeDateiAnTdm(datei, routenName);
                if (!string.IsNullOrEmpty(fehler))
                {
                    MessageBoxEx.Show(
                        Resources.Message_OpenRouteInTdmFailed + Environment.NewLine + Environment.NewLine + fehler,
                        new object[] { Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error });
                }
            }
            catch (Exception ex)
            {
                // Any exception during the handoff is only logged.
                Trace.WriteLine($"{nameof(TdmGpxExportProvider)}.{nameof(OeffneInTdm)} failed: {ex}", "Error");
            }
        }

        // === Cloud-Export =========================

        /// <summary>
        /// Der Wolken-Export dieses Anbieters: die Datei schreiben, in die Wolke laden
        /// und bei Bedarf das Portal oeffnen.
        /// </summary>
        public override Task<bool> RunCloudExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            // Forwards to CloudExportCore, which owns the progress window and the error message.
            return CloudExportCore(parent, route, settings);
        }

        private async Task<bool> CloudExportCore(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            try
            {
                // The progress window is registered under nameof(CloudExportCore) and advanced
                // once after the upload; finally closes it on every path.
                ProgressInfoManager.Current.Open(
                    parent,
                    0, 3, 1,
                    Resources.Text_Exporting + " " + route.Name,
                    500,
                    nameof(CloudExportCore));

                bool erfolgreich = await WolkenExportKernAsync(route, settings);

                ProgressInfoManager.Current.IncrementProgress(nameof(CloudExportCore));

                // The portal opens only when the upload succeeded and the setting asks for it.
                if (erfolgreich && settings.IsOpenInPortalEnabled)
                {
                    OeffnePortal();
                }

                return erfolgreich;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(TdmGpxExportProvider)}.{nameof(CloudExportCore)} failed: {ex}", "Error");
                // Besides logging, the user gets a warning that includes the exception message,
                // and the method returns false.
                MessageBoxEx.Show(
                    parent,
                    Resources.Message_UploadToPortalFailed + Environment.NewLine + Environment.NewLine + ex.Message,
                    new object[] { Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Warning });
                return false;
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(CloudExportCore));
            }
        }

        /// <summary>
        /// Schreibt die Datei in den TEMP-Ordner unter eigenem Namen und laedt sie in die Wolke.
        /// </summary>
        internal async Task<bool> WolkenExportKernAsync(RouteViewModel route, ExportRouteSettings settings)
        {
            // The file is written straight into a fresh temp path, so no separate copy is needed
            // before the upload.
            string zwischenDatei = ErzeugeZwischenDateiPfad(route, settings);

            // The three-argument overload reads the map reference from the route's source file.
            string schreibDatei = await SchreibeDateiAsync(route, zwischenDatei, settings);
            // If nothing was written, there is nothing to upload or delete.
            if (string.IsNullOrEmpty(schreibDatei) || !File.Exists(schreibDatei))
            {
                // Nichts geschrieben - nichts zum Hochladen da.
                return false;
            }

            // Uploads the temp file and deletes it afterwards, whether the upload succeeds or
            // fails.
            return await LadeDateiInDieWolkeAsync(route, settings, schreibDatei);
        }

        /// <summary>
        /// Eigene Exporteinstellungen: immer alle Routenpunkte, ohne AR.
        /// </summary>
        private static ExportRouteSettings ErzeugeEigeneEinstellungen(ExportRouteSettings settings)
        {
            // The caller's settings are never modified. If Clone returns null, the original
            // settings are used unchanged, and AllPoints and the AR switch are then not forced.
            var tdmSettings = settings.Clone();
            if (tdmSettings == null)
            {
                return settings;
            }

            tdmSettings.ExportRouteFormat = ExportRouteFormatEnum.AllPoints;
            tdmSettings.IsAREnabled = false;

            return tdmSettings;
        }

        // === Die Angaben fuer die geschriebene Datei zusammenstellen =============

        /// <summary>
        /// Pflegt die .tdmr-Angaben in die geschriebene .gpx-Datei ein.
        /// </summary>
        private void PflegeTdmAngabenEin(RouteViewModel route, string dateiPfad, TdmMapReference vorherigeKarte, ExportRouteSettings settings)
        {
            try
            {
                // The file must already exist on disk, because it is reloaded with XDocument.Load
                // further down.
                if (string.IsNullOrEmpty(dateiPfad) || !File.Exists(dateiPfad))
                {
                    Trace.WriteLine(
                        $"{nameof(TdmGpxExportProvider)}: Die geschriebene Datei wurde nicht gefunden: {dateiPfad}",
                        "Error");
                    return;
                }

                // The origin entry always names "TD8" as the app, together with the current
                // version display text.
                var erzeuger = new TdmOrigin()
                {
                    App = "TD8",
                    Version = VersionHelper.GetDisplayText(),
                };

                // Point marks are not wrapped in OhneAbsturz, so an exception here goes to the
                // outer catch and the file keeps its plain gpx content.
                var punktmarken = ErzeugePunktMarken(route, settings);

                // Routing defaults and point profiles are each guarded; if one fails it becomes
                // null, and the remaining tdmr data are still written.
                TdmRouteDefaults routenStandard = OhneAbsturz(
                    () => ErzeugeRoutenStandard(route),
                    "Routenstandard");

                var punktProfile = OhneAbsturz(
                    () => ErzeugePunktProfile(route),
                    "Punktprofile");

                // All further changes are made to this in-memory document and are only saved at
                // the end.
                var dokument = XDocument.Load(dateiPfad);

                // The track is added before the POIs are handled, and only when the settings ask
                // for it.
                if (settings != null && settings.IsEmbedTrackIntoRouteEnabled)
                {
                    BetteTrackEin(dokument, route);
                }

                var poisZumVereinigen = new List<TdmPoiEintrag>();
                var symbolkatalog = new List<TdmSymbolImage>();
                if (settings != null && settings.IsEmbedPOIsIntoRouteEnabled)
                {
                    // The route geometry comes from the first rte element, matched by local name
                    // so that the namespace does not matter.
                    var routenGeometrie = TdmFormatHelper.SammleRoutenPunkte(
                        dokument.Root?.Elements().FirstOrDefault(e => e.Name.LocalName == "rte"));
                    var poisImKorridor = SammlePoisImKorridor(routenGeometrie);
                    // The symbol catalog is built from all POIs in the corridor, including those
                    // that are later merged into existing wpt elements. A failure yields an empty
                    // catalog.
                    symbolkatalog = OhneAbsturz(
                        () => TdmSymbolKatalogHelper.ErzeugeKatalog(poisImKorridor),
                        "Symbolkatalog") ?? new List<TdmSymbolImage>();

                    // POIs, die schon als wpt-Element in der Datei stehen, werden dort ergaenzt;
                    // nur die uebrigen werden neu geschrieben.
                    poisZumVereinigen = EntferneDoppelteUndVeredele(dokument, poisImKorridor);
                }

                TdmFormatHelper.PflegeTdmAngabenEin(
                    dokument,
                    erzeuger,
                    routenStandard,
                    punktProfile,
                    poisZumVereinigen,
                    vorherigeKarte,
                    false,
                    punktmarken,
                    symbolkatalog);

                // The file is rewritten only when every step got this far; after any exception it
                // keeps the content written by the base exporter.
                TdmFormatHelper.SpeichereDokument(dokument, dateiPfad);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(TdmGpxExportProvider)}.{nameof(PflegeTdmAngabenEin)} failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Haengt den berechneten Track an die Datei an, falls sie noch keinen enthaelt.
        /// </summary>
        private static void BetteTrackEin(XDocument dokument, RouteViewModel route)
        {
            try
            {
                // Without a document root or a route, nothing is appended.
                if (dokument?.Root == null || route == null)
                {
                    return;
                }

                // A file that already contains a trk element keeps it, and no second track is
                // added.
                if (dokument.Root.Elements().Any(e => e.Name.LocalName == "trk"))
                {
                    Trace.WriteLine(
                        $"{nameof(TdmGpxExportProvider)}.{nameof(BetteTrackEin)}: Die Datei enthaelt bereits einen Track - "
                        + "es wird kein zweiter angehaengt.",
                        "Info");
                    return;
                }

                // The track is built from the calculated points, so a route without them gets no
                // track.
                if (!route.HasCalculatedPoints)
                {
                    Trace.WriteLine(
                        $"{nameof(TdmGpxExportProvider)}.{nameof(BetteTrackEin)}: Die Route hat keine berechneten Punkte - "
                        + "es wird kein Track angehaengt.",
                        "Info");
                    return;
                }

                var track = RoutingHelper.ConvertRouteToGpxTrackAsync(route);
                if (track == null || track.Segments.Count == 0)
                {
                    Trace.WriteLine(
                        $"{nameof(TdmGpxExportProvider)}.{nameof(BetteTrackEin)}: Zu dieser Route liess sich kein Track bilden.",
                        "Warning");
                    return;
                }

                // The track takes over the route's name, description and hashtags.
                track.Name = route.Name;
                track.Description = route.Description;
                track.HashTags = route.HashTags;

                // Das Element ueber GpxWriter schreiben und als XElement uebernehmen.
                byte[] trackBytes;
                // Dispose is called before ToArray so the writer's output is complete in the
                // stream; MemoryStream.ToArray still works after the stream has been closed.
                using (var ms = new MemoryStream())
                {
                    var writer = new GpxWriter(ms);
                    writer.WriteTrack(track);
                    writer.Dispose();
                    trackBytes = ms.ToArray();
                }

                using (var ms = new MemoryStream(trackBytes))
                {
                    // The bytes are parsed back and the first trk element is taken by local name,
                    // which works regardless of the namespace GpxWriter uses.
                    var trackElement = XDocument.Load(ms).Root?.Elements()
                        .FirstOrDefault(e => e.Name.LocalName == "trk");
                    if (trackElement == null)
                    {
                        return;
                    }

                    // The element is detached from its temporary document first, so Add moves it
                    // instead of adding a copy.
                    trackElement.Remove();
                    dokument.Root.Add(trackElement);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(TdmGpxExportProvider)}.{nameof(BetteTrackEin)} failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// The tolerance in degrees for treating a wpt and a POI as the same place. With 111 km per
        /// degree of latitude, 2e-05 degrees is about 2.2 m.
        /// </summary>
        private const double PositionsToleranzGrad = 2e-05;

        /// <summary>
        /// Returns the POIs that have no matching wpt; a POI that matches one is written into that
        /// wpt through TdmGpxWriter.WritePoi. An empty input gives an empty list, a document
        /// without wpt elements gives the input list itself, and an exception also returns the
        /// whole input list.
        /// </summary>
        private static List<TdmPoiEintrag> EntferneDoppelteUndVeredele(XDocument dokument, List<TdmPoiEintrag> pois)
        {
            var rest = new List<TdmPoiEintrag>();

            try
            {
                if (pois == null || pois.Count == 0)
                {
                    return rest;
                }

                // The wpt elements are matched by local name, so the namespace of the written file
                // does not matter.
                var existingeWegpunkte = dokument?.Root?.Elements()
                    .Where(e => e.Name.LocalName == "wpt")
                    .ToList() ?? new List<XElement>();
                if (existingeWegpunkte.Count == 0)
                {
                    return pois;
                }

                foreach (var poi in pois)
                {
                    if (poi == null)
                    {
                        continue;
                    }

                    // Takes the first wpt within tolerance; several POIs can end up enriching the
                    // same wpt.
                    var vorhanden = existingeWegpunkte.FirstOrDefault(w => IstDieselbePosition(w, poi));
                    if (vorhanden == null)
                    {
                        rest.Add(poi);
                        continue; // an dieser Stelle noch nicht vorhanden
                    }

                    // Bereits vorhandenes wpt-Element um die POI-Angaben ergaenzen.
                    TdmGpxWriter.WritePoi(vorhanden, poi.Daten);
                }

                return rest;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(TdmGpxExportProvider)}.{nameof(EntferneDoppelteUndVeredele)} failed: {ex}", "Error");
                return pois;
            }
        }

        private static bool IstDieselbePosition(XElement wpt, TdmPoiEintrag poi)
        {
            // A wpt whose lat or lon attribute is missing or unreadable never counts as a match.
            if (!TdmNumbers.TryRead((string)wpt.Attribute("lat"), out double lat)
                || !TdmNumbers.TryRead((string)wpt.Attribute("lon"), out double lon))
            {
                return false;
            }

            // Both axes must be within tolerance. For example, a wpt at lat 47.00001 and a POI at
            // 47.00002 differ by 1e-05, which is within 2e-05, so they match if their longitudes
            // are also close enough.
            return Math.Abs(lat - poi.Latitude) <= PositionsToleranzGrad
                   && Math.Abs(lon - poi.Longitude) <= PositionsToleranzGrad;
        }

        /// <summary>
        /// Der Routenstandard: Routingprofil der Route und Kartenangabe aus dem eingestellten Kartenmodus.
        /// </summary>
        private static TdmRouteDefaults ErzeugeRoutenStandard(RouteViewModel route)
        {
            // The routing profile comes from the route itself, while the map entry comes from the
            // global map mode setting and not from the route's source file.
            var routenStandard = new TdmRouteDefaults
            {
                RoutingProfile = TdmFormatHelper.ErzeugeProfilAngaben(route?.RoutingProfile),
                Map = TdmFormatHelper.ErzeugeKartenangabe(Settings.Default.MapMode),
            };

            // Returns null instead of an empty defaults object.
            return routenStandard.IsEmpty ? null : routenStandard;
        }

        /// <summary>
        /// Je Routenpunkt ein Routingprofil oder null, wenn der Punkt keines bekommt.
        /// Hat der erste Punkt kein eigenes Profil, gilt das Profil der Route.
        /// </summary>
        private static List<TdmRoutingProfileData> ErzeugePunktProfile(RouteViewModel route)
        {
            // The list index matches the route point index; null entries keep the positions
            // aligned for points that get no profile.
            var profile = new List<TdmRoutingProfileData>();
            if (route?.RoutePoints == null)
            {
                return profile;
            }

            var punkte = route.RoutePoints.ToList();
            for (int i = 0; i < punkte.Count; i++)
            {
                var punkt = punkte[i];
                bool istKopfpunkt = i == 0;

                // TdmFormatHelper decides, from the index and the via and shaping flags, whether a
                // point gets a profile at all.
                if (!TdmFormatHelper.BekommtPunktEinProfil(i, punkt.IsViaPoint, punkt.IsShapingPoint))
                {
                    profile.Add(null);
                    continue;
                }

                var daten = TdmFormatHelper.ErzeugeProfilAngaben(punkt.RoutingProfile);
                // Only the first point falls back to the route's profile. Point 0 without its own
                // profile gets the route's profile, while a later point without one stays null.
                if (daten == null && istKopfpunkt)
                {
                    daten = TdmFormatHelper.ErzeugeProfilAngaben(route.RoutingProfile);
                }

                profile.Add(daten);
            }

            return profile;
        }

        /// <summary>
        /// Je Routenpunkt eine Punktmarke (Via-, Stuetz- oder Wegpunkt).
        /// </summary>
        private static List<TdmRoutePointMark> ErzeugePunktMarken(RouteViewModel route, ExportRouteSettings settings)
        {
            var marken = new List<TdmRoutePointMark>();
            if (route?.RoutePoints == null)
            {
                return marken;
            }

            // When shaping points are disabled in the settings, this flag is passed on to every
            // mark decision.
            bool stuetzpunkteUnnoetig = settings != null
                && settings.ShapingPointOption == ShapingPointOptionEnum.Disabled;

            var punkte = route.RoutePoints.ToList();
            for (int i = 0; i < punkte.Count; i++)
            {
                var punkt = punkte[i];
                // Each point gets exactly one mark, decided from its index, the total point count,
                // its via, shaping and pause flags, and the shaping flag above.
                marken.Add(TdmFormatHelper.BestimmePunktMarke(
                    i,
                    punkte.Count,
                    punkt.IsViaPoint,
                    punkt.IsShapingPoint,
                    punkt.HasPause,
                    stuetzpunkteUnnoetig));
            }

            return marken;
        }

        /// <summary>
        /// Fuehrt einen Teilschritt aus; scheitert er, wird das protokolliert und der Standardwert geliefert.
        /// </summary>
        private static T OhneAbsturz<T>(Func<T> arbeit, string was)
        {
            try
            {
                // If the step throws, the result is default(T), which is null for the reference
                // types used here; callers must handle null.
                return arbeit();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(
                    $"{nameof(TdmGpxExportProvider)}: {was} liess sich nicht ermitteln - der Rest der tdmr-Angaben wird trotzdem geschrieben: {ex}",
                    "Warning");
                return default(T);
            }
        }

        /// <summary>
        /// Die POI-Kandidaten im Rechteck aus der Datenbank.
        /// </summary>
        private static List<POI> LiesPoiKandidatenAusDatenbank(double minLat, double maxLat, double minLon, double maxLon)
        {
            // Without a database context the result is an empty candidate list.
            var datenbank = MainViewModel.GetDatabaseContext();
            if (datenbank == null)
            {
                return new List<POI>();
            }

            // A bounding-box prefilter with inclusive bounds; POIs without coordinates are
            // excluded.
            return datenbank.POIs
                .Where(p => p.Latitude.HasValue && p.Longitude.HasValue
                            && p.Latitude.Value >= minLat && p.Latitude.Value <= maxLat
                            && p.Longitude.Value >= minLon && p.Longitude.Value <= maxLon)
                .ToList();
        }

        /// <summary>
        /// Sammelt die POIs, die entlang der Routengeometrie liegen.
        /// </summary>
        private static List<TdmPoiEintrag> SammlePoisImKorridor(List<TdmLatLon> geometrie)
        {
            var pois = new List<TdmPoiEintrag>();
            if (geometrie == null || geometrie.Count == 0)
            {
                return pois;
            }

            try
            {
                // The corridor half-width is 2 km. The box margin is 2/111 + 0.01, about 0.028
                // degrees, which is roughly 3.1 km in latitude, so the box is wider than the
                // corridor test that follows.
                double umkreisKm = 2.0;
                double grad = umkreisKm / 111.0 + 0.01; // ein Grad Breite je 111 km
                double minLat = geometrie.Min(p => p.Lat) - grad;
                double maxLat = geometrie.Max(p => p.Lat) + grad;
                double minLon = geometrie.Min(p => p.Lon) - grad;
                double maxLon = geometrie.Max(p => p.Lon) + grad;

                // Goes through the assignable KorridorPoiKandidaten delegate, which queries the
                // database by default; a null result yields no POIs.
                var kandidaten = KorridorPoiKandidaten(minLat, maxLat, minLon, maxLon);
                if (kandidaten == null)
                {
                    return pois;
                }

                foreach (POI poi in kandidaten)
                {
                    // Candidates without coordinates are skipped.
                    if (poi?.Latitude == null || poi.Longitude == null)
                    {
                        continue;
                    }

                    // The exact test: a POI counts only if TdmPoiCorridor places it within the
                    // same 2 km of the route geometry.
                    if (!TdmPoiCorridor.IsAlongRoute(
                            poi.Latitude.Value,
                            poi.Longitude.Value,
                            geometrie,
                            umkreisKm))
                    {
                        continue;
                    }

                    string kategorie = poi.POICategory?.Name;
                    string typ = poi.POIType?.Name;
                    // The thumbnail of the POI type is preferred, and the category thumbnail is
                    // the fallback.
                    string symbol = poi.POIType?.ThumbnailName;
                    if (string.IsNullOrEmpty(symbol))
                    {
                        symbol = poi.POICategory?.ThumbnailName;
                    }

                    // The entry's Symbol is the category name, or the type name if there is no
                    // category, whereas Daten.Symbol holds the thumbnail chosen above.
                    pois.Add(new TdmPoiEintrag
                    {
                        Latitude = poi.Latitude.Value,
                        Longitude = poi.Longitude.Value,
                        Elevation = poi.Elevation,
                        Name = poi.Name,
                        Description = poi.Description,
                        Comment = poi.Comment,
                        Symbol = !string.IsNullOrEmpty(kategorie) ? kategorie : typ,
                        Type = typ,
                        Daten = new TdmPoiData
                        {
                            Id = poi.GUID,
                            Category = kategorie,
                            Symbol = symbol,
                            Address = poi.Address,
                            Phone = poi.Phone,
                            Website = poi.WebSite,
                            Comment = poi.Comment,
                            HashTags = poi.HashTags,
                            Source = poi.Source,
                            Rating = poi.Rating,
                        },
                    });
                }
            }
            catch (Exception ex)
            {
                // On an exception, the POIs collected up to that point are still returned.
                Trace.WriteLine($"{nameof(TdmGpxExportProvider)}.{nameof(SammlePoisImKorridor)} failed: {ex}", "Error");
            }

            return pois;
        }

        /// <summary>
        /// The candidate query is an assignable delegate that defaults to
        /// LiesPoiKandidatenAusDatenbank.
        /// </summary>
        internal static Func<double, double, double, double, List<POI>> KorridorPoiKandidaten =
            LiesPoiKandidatenAusDatenbank;
    }
}
