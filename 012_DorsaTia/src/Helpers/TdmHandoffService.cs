using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Übergibt die aktuell angezeigte Route an die TDM-Android-App.
    /// </summary>
    /// <remarks>
    /// Die Route wird als GPX-Datei in einen temporären Ordner kopiert und über
    /// das Protokoll <c>tdm://</c> an TDM übergeben.
    /// </remarks>
    public static class TdmHandoffService
    {
        public const string Protokoll = "tdm";
        /// <summary>
        /// Package family name of the mobile app; the registry path below repeats it and must be
        /// changed with it.
        /// </summary>
        private const string Paketfamilie = "Dipl.-Ing.RalvaDex.Dorsatia-Mobile_0a7dm4sghvar6";
        private const string StoreProduktId = "YOUR_TDM_STORE_PRODUCT_ID";

        /// <summary>
        /// Übergabe-Dateien sind Durchgang, kein Archiv. Nach diesen Tagen räumt
        /// TOdaY sie von selbst weg – sonst sammelten sich ewig Fragmente in %TEMP%.
        /// </summary>
        private const int UebergabeAufbewahrungTage = 30;

        /// <summary>
        /// Ist TDM installiert? Geprüft werden der Paketordner im lokalen
        /// Anwendungsdatenordner und die AppModel-Registrierung des Pakets.
        /// </summary>
        public static bool IstTdmInstalliert()
        {
            try
            {
                string paketOrdner = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Packages", Paketfamilie);
                // Either the package folder or the AppModel registry key counts as installed; any
                // exception counts as not installed.
                if (Directory.Exists(paketOrdner)) return true;

                using (RegistryKey anwendungEigner = Registry.CurrentUser.OpenSubKey(
                    @"Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\" +
                    @"SystemAppData\Dipl.-Ing.RalvaDex.Dorsatia-Mobile_0a7dm4sghvar6"))
                {
                    return anwendungEigner != null;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format(
                    "TdmHandoffService.IstTdmInstalliert failed: {0}", ex), "Warning");
                return false;
            }
        }

        /// <summary>Öffnet TDMs Seite im Store, falls TDM nicht installiert ist.</summary>
        public static bool OeffneStoreSeite()
        {
            try
            {
                Process.Start(new ProcessStartInfo(
                    "ms-windows-store://pdp/?productid=" + StoreProduktId)
                { UseShellExecute = true });
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format(
                    "TdmHandoffService.OeffneStoreSeite failed: {0}", ex), "Error");
                return false;
            }
        }

        public static bool IstTdmBereit()
        {
            try
            {
                // Readiness means the tdm scheme is registered under HKCR with an "URL Protocol"
                // value; without that value the shell does not treat the key as a protocol
                // handler.
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(Protokoll))
                {
                    if (key == null)
                        return false;
                    // Ein Protokoll ohne Verkettungshinweis wäre kein Protokoll.
                    return key.GetValue("URL Protocol") != null;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format(
                    "TdmHandoffService.IstTdmBereit failed: {0}", ex), "Warning");
                return false;
            }
        }

        /// <summary>
        /// Exportiert die Route und übergibt sie an TDM.
        /// </summary>
        public static string OeffneRouteInTdm(RouteViewModel route)
        {
            try
            {
                if (route == null || !route.IsValid)
                    return Resources.Error_TdmNoValidRoute;
                if (!IstTdmBereit())
                    return Resources.Error_TdmNotReady;

                // The export can change GpxSourceFilePath; the finally block puts the old value
                // back even when the export throws.
                string altePfad = route.GpxSourceFilePath;
                string dateiPfad;
                try
                {
                    dateiPfad = GpxHelper.ExportRouteToCacheEx(route);
                }
                finally
                {
                    // Der bisherige Quellpfad der Route bleibt erhalten.
                    route.GpxSourceFilePath = altePfad;
                }

                // A missing result file is reported as a failed export before anything is handed
                // over.
                if (string.IsNullOrEmpty(dateiPfad) || !File.Exists(dateiPfad))
                    return Resources.Text_FailedToCreateGpxFile;

                return UebergebeDateiAnTdm(dateiPfad, route.Name);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format(
                    "TdmHandoffService.OeffneRouteInTdm failed: {0}", ex), "Error");
                // All methods here return null on success and a user-facing message otherwise,
                // including the exception text.
                return ex.Message;
            }
        }

        /// <summary>
        /// Übergibt eine fertige GPX-Datei an TDM – ohne Neu-Export.
        /// </summary>
        public static string UebergebeDateiAnTdm(string gpxPfad, string anzeigeName)
        {
            try
            {
                if (string.IsNullOrEmpty(gpxPfad) || !File.Exists(gpxPfad))
                    return Resources.Error_TdmHandoffFileMissing;
                if (!IstTdmBereit())
                    return Resources.Error_TdmNotReady;

                string ordner = PathHelper.EnsureDirectoryExists(
                    Path.Combine(Path.GetTempPath(), "DorsaTia", "TDM"));

                // Old files are pruned before the new copy, so the file being handed over is never
                // older than the retention limit at this point.
                RaeumeUebergabeordnerAuf(ordner);

                // Der Name wird zum Dateinamen – unzulässige Zeichen raus.
                string saubererName = string.Concat(
                    (anzeigeName ?? "Route").Split(Path.GetInvalidFileNameChars()));
                // A name made only of invalid characters leaves an empty string, so "Route" is
                // used; names are cut to 60 characters to keep the path short.
                if (string.IsNullOrWhiteSpace(saubererName))
                    saubererName = "Route";
                if (saubererName.Length > 60)
                    saubererName = saubererName.Substring(0, 60);

                // The same route name always maps to the same file, and File.Copy with overwrite
                // replaces an earlier hand-over.
                string ziel = Path.Combine(ordner, saubererName + ".gpx");
                // Copying a file onto itself would fail, so the copy is skipped when source and
                // target are the same path, ignoring case.
                if (!string.Equals(Path.GetFullPath(gpxPfad), Path.GetFullPath(ziel),
                        StringComparison.InvariantCultureIgnoreCase))
                    File.Copy(gpxPfad, ziel, true);

                // The full path is percent-encoded, so spaces and reserved characters survive as
                // one query value.
                string url = "tdm://route?file=" + Uri.EscapeDataString(ziel);
                Trace.WriteLine("TdmHandoffService: uebergebe '" + Path.GetFileName(ziel) + "' an TDM.",
                    "Info");

                // Protokoll über die Shell starten.
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });

                return null;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format(
                    "TdmHandoffService.UebergebeDateiAnTdm failed: {0}", ex), "Error");
                return ex.Message;
            }
        }

        /// <summary>
        /// Entfernt Übergabedateien, die älter als die Aufbewahrungsfrist sind.
        /// </summary>
        /// <remarks>Jede Datei wird einzeln behandelt: lässt sich eine nicht löschen,
        /// bleibt sie erhalten und wird beim nächsten Übergeben erneut versucht.</remarks>
        internal static void RaeumeUebergabeordnerAuf(string ordner)
        {
            try
            {
                if (string.IsNullOrEmpty(ordner) || !Directory.Exists(ordner))
                    return;
                // Compared against UTC write times; with 30 days, a file last written 31 days ago
                // is deleted.
                DateTime grenze = DateTime.UtcNow.AddDays(-UebergabeAufbewahrungTage);
                foreach (string datei in Directory.GetFiles(ordner, "*.gpx"))
                {
                    try
                    {
                        if (File.GetLastWriteTimeUtc(datei) < grenze)
                        {
                            File.Delete(datei);
                            Trace.WriteLine("TdmHandoffService: alte Uebergabedatei entfernt: "
                                + Path.GetFileName(datei), "Info");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Gesperrt (TDM liest noch) – beim nächsten Übergeben erneut.
                        Trace.WriteLine("TdmHandoffService: '" + Path.GetFileName(datei)
                            + "' liess sich nicht loeschen: " + ex.Message, "Warning");
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format(
                    "TdmHandoffService.RaeumeUebergabeordnerAuf failed: {0}", ex), "Warning");
            }
        }
    }
}
