using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Versioning;
using Microsoft.Win32;
using DorsaTia.Core.Export;
using DorsaTia.Core.Gpx;
using DorsaTia.Data.Entities;
using DorsaTia.Data.Repositories;

namespace DorsaTia.App.Services;

/// <summary>
/// Sendet die aktuelle Tour an Dorsatia-Mobile (TDM).
///
/// Die GPX-Datei wird in den Uebergabeordner gelegt und ueber das Protokoll "tdm://" an TDM uebergeben. Auf Windows muss das Protokoll registriert sein; lehnt macOS die Adresse ab, wird die Datei im Dateimanager gezeigt.
/// </summary>
public static class TdmHandoffService
{
    /// <summary>Protokoll und Paketfamilie entsprechen TDM.</summary>
    public const string Protokoll = "tdm";
    private const string Paketfamilie = "Dipl.-Ing.Beispielverlag.Dorsatia-Mobile_0a7dm4sghvar6";

    /// <summary>Microsoft-Store-Produktkennung von TDM.</summary>
    private const string StoreProduktId = "YOUR_STORE_PRODUCT_ID";

    /// <summary>Wie lange auf das Ende von open gewartet wird.</summary>
    private const int OpenWartezeitMs = 10000;

    /// <summary>
    /// Der Uebergabeordner der Plattform, wie UebergabeordnerQuelle ihn liefert.
    /// </summary>
    public static string? UebergabeOrdner => UebergabeordnerQuelle();

    /// <summary>
    /// Ob sich eine Uebergabe von hier aus ausfuehren laesst: auf Linux nicht.
    /// </summary>
    public static bool IstVerfuegbar => !IstLinux();

    /// <summary>
    /// Ob Windows das Protokoll kennt: der Schluessel tdm in HKEY_CLASSES_ROOT mit dem Wert "URL Protocol".
    /// </summary>
    public static bool IstTdmBereit() => ProtokollBereitPruefung();

    /// <summary>
    /// Ob TDM auf diesem Rechner installiert ist: das Datenverzeichnis des Pakets unter LocalAppData\Packages oder sein Eintrag unter AppModel\SystemAppData in der Registry besteht.
    /// </summary>
    public static bool IstTdmInstalliert() => InstallationsPruefung();

    /// <summary>
    /// Oeffnet im Store die Seite von TDM.
    /// </summary>
    public static bool OeffneStoreSeite() => StoreUpdateCheck.OeffneStoreSeite(StoreProduktId);

    /// <summary>
    /// Ob der tdm-Weg auf dieser Plattform in Frage kommt: Windows oder macOS.
    /// </summary>
    public static bool IstProtokollwegMoeglich() => IstWindows() || IstMacOS();

    /// <summary>
    /// Ob jetzt uebergeben werden kann: auf macOS immer, sonst wenn das Protokoll bereit ist.
    /// </summary>
    public static bool IstUebergabeMoeglich()
    {
        // On macOS no registration is checked, because a rejected address falls back to showing
        // the file in the file manager.
        if (IstMacOS()) return true;
        return IstTdmBereit();
    }

    // Test-Ueberschreibbar: die Pruefungen der Registrierung und Installation.
    internal static Func<bool> ProtokollBereitPruefung = ErmittleProtokollBereit;
    internal static Func<bool> InstallationsPruefung = ErmittleInstalliert;

    // Test-Ueberschreibbar: Prozessstarts, Uebergabeordner und Plattformerkennung.
    internal static Func<string, bool> Adressstart = StarteAdresse;
    internal static Func<string?> UebergabeordnerQuelle = TdmHandoff.StandardUebergabeordner;
    internal static Action<string> DateiZeigen = ZeigeImDateimanager;
    internal static Func<bool> IstWindows = OperatingSystem.IsWindows;
    internal static Func<bool> IstMacOS = OperatingSystem.IsMacOS;
    internal static Func<bool> IstLinux = OperatingSystem.IsLinux;

    /// <summary>
    /// Uebergibt den aktuellen Track an TDM: als GPX-Datei im Uebergabeordner, dann ueber die tdm-Adresse.
    /// </summary>
    /// <param name="route">Der Track selbst, aus der App oder aus der Datenbank.</param>
    /// <param name="anzeigeName">Der Name, unter dem TDM die Tour fuehrt; danach richtet sich der Dateiname.</param>
    public static TdmHandoff.Ergebnis OeffneRouteInTdm(GpxRoute? route, string? anzeigeName, TdmExportOptions? optionen = null)
    {
        try
        {
            if (!IstVerfuegbar)
                return TdmHandoff.Ergebnis.Gescheitert(DorsaTia.App.Localization.Loc.Instance["Err_TdmNotReady"]);
            // A route needs at least two points; null or shorter routes are refused before any
            // file is written.
            if (route == null || route.RoutePoints.Count < 2)
                return TdmHandoff.Ergebnis.Gescheitert(DorsaTia.App.Localization.Loc.Instance["Err_TdmNoValidRoute"]);

            // Kommt der Protokollweg in Frage, ist aber nicht bereit, fuehrt die Uebergabe zu nichts.
            if (IstProtokollwegMoeglich() && !IstUebergabeMoeglich())
                return TdmHandoff.Ergebnis.Gescheitert(DorsaTia.App.Localization.Loc.Instance["Err_TdmNotReady"]);

            string? ordner = UebergabeOrdner;
            // A null folder makes CreateDirectory throw; the outer catch turns that into a failure
            // carrying the exception message.
            Directory.CreateDirectory(ordner!);
            string ziel = TdmHandoff.BaueZielpfad(ordner!, anzeigeName);

            try
            {
                // Ohne eingebetteten Track und ohne POIs; die uebrigen Optionen werden uebernommen.
                var exportOptionen = new TdmExportOptions
                {
                    EmbedTrack = false,
                    Pois = null, PoiKandidatenQuelle = null, SymbolKatalogQuelle = null,
                    RoutingProfile = optionen?.RoutingProfile,
                    RoutingProfileData = optionen?.RoutingProfileData,
                    VorhandeneProfile = optionen?.VorhandeneProfile,
                    MapMode = optionen?.MapMode,
                    VorherigeKarte = optionen?.VorherigeKarte,
                    KarteVomNutzerGewechselt = optionen?.KarteVomNutzerGewechselt ?? false,
                    FormpunkteAus = optionen?.FormpunkteAus ?? false,
                    OriginVersion = optionen?.OriginVersion
                };
                // File.Create overwrites an earlier file with the same target name.
                using (var stream = File.Create(ziel))
                    TdmGpxExporter.Export(stream, anzeigeName ?? "Route", route, exportOptionen);
            }
            catch (Exception ex)
            {
                DebugLog.Write($"TdmHandoffService: GPX schreiben nach '{ziel}' fehlgeschlagen: {ex}");
                return TdmHandoff.Ergebnis.Gescheitert(DorsaTia.App.Localization.Loc.Instance["Txt_FailedToCreateGpxFile"]);
            }

            // The file just written is already the target, so the copy step is skipped there; its
            // fresh write time keeps the cleanup from removing it.
            return UebergebeDateiAnTdm(ziel, anzeigeName);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"TdmHandoffService.OeffneRouteInTdm failed: {ex}");
            return TdmHandoff.Ergebnis.Gescheitert(ex.Message);
        }
    }

    /// <summary>
    /// Uebergibt eine GPX-Datei an TDM: sie wird in den Uebergabeordner kopiert und die tdm-Adresse gestartet.
    /// Auf Windows muss das Protokoll bereit sein. Lehnt macOS die Adresse ab, wird die Datei im Dateimanager gezeigt.
    /// </summary>
    /// <param name="gpxPfad">Die GPX-Datei, Endung .gpx.</param>
    /// <param name="anzeigeName">Der Name, unter dem TDM die Tour fuehrt; danach richtet sich der Dateiname im Uebergabeordner.</param>
    public static TdmHandoff.Ergebnis UebergebeDateiAnTdm(string gpxPfad, string? anzeigeName)
    {
        try
        {
            if (!IstVerfuegbar)
            {
                DebugLog.Write("TdmHandoffService: Uebergabe an TDM gibt es auf dieser Plattform nicht (Linux).");
                return TdmHandoff.Ergebnis.Gescheitert(DorsaTia.App.Localization.Loc.Instance["Err_TdmNotReady"]);
            }
            if (string.IsNullOrEmpty(gpxPfad) || !File.Exists(gpxPfad))
                return TdmHandoff.Ergebnis.Gescheitert(DorsaTia.App.Localization.Loc.Instance["Err_TdmHandoffFileMissing"]);

            bool windowsWeg = IstWindows();
            // Only Windows checks the registration here; macOS simply tries open and handles a
            // rejection below.
            if (windowsWeg && !ProtokollBereitPruefung())
                return TdmHandoff.Ergebnis.Gescheitert(DorsaTia.App.Localization.Loc.Instance["Err_TdmNotReady"]);

            string ordner = UebergabeOrdner!;
            Directory.CreateDirectory(ordner);

            // Abgelaufene Uebergabedateien vorher entfernen.
            RaeumeUebergabeordnerAuf(ordner);

            string ziel = TdmHandoff.BaueZielpfad(ordner, anzeigeName);

            // Copying a file onto itself is avoided when the caller already passes the target
            // path.
            if (!TdmHandoff.IstDieselbeDatei(gpxPfad, ziel))
                File.Copy(gpxPfad, ziel, overwrite: true);

            string adresse = TdmHandoff.BaueAdresse(ziel);
            DebugLog.Write($"TdmHandoffService: WEG = PROTOKOLL ({Protokoll}://route, {(windowsWeg ? "ShellExecute" : "open")}), uebergebe '{Path.GetFileName(ziel)}' an TDM.");

            // On Windows success only means the process was started, not that TDM accepted the
            // route.
            if (Adressstart(adresse))
                return TdmHandoff.Ergebnis.Gelungen(TdmHandoff.Weg.Protokoll, ziel);

            if (!windowsWeg)
            {
                // Die Datei bleibt im Uebergabeordner liegen und wird im Dateimanager gezeigt.
                DebugLog.Write($"TdmHandoffService: WEG = DATEIMANAGER (open hat '{Protokoll}:' abgewiesen): {ziel}");
                DateiZeigen(ziel);
                return TdmHandoff.Ergebnis.Gelungen(TdmHandoff.Weg.Dateimanager, ziel);
            }

            // The failure still carries the target path, because the copied file stays in the
            // handoff folder.
            return TdmHandoff.Ergebnis.Gescheitert(DorsaTia.App.Localization.Loc.Instance["Err_TdmNotReady"], ziel);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"TdmHandoffService.UebergebeDateiAnTdm failed: {ex}");
            return TdmHandoff.Ergebnis.Gescheitert(ex.Message);
        }
    }

    /// <summary>
    /// Entfernt GPX-Dateien im Uebergabeordner, deren Frist abgelaufen ist (TdmHandoff.IstAbgelaufen).
    /// </summary>
    internal static void RaeumeUebergabeordnerAuf(string ordner)
    {
        try
        {
            if (string.IsNullOrEmpty(ordner) || !Directory.Exists(ordner))
                return;
            // The limit is taken in UTC to match File.GetLastWriteTimeUtc.
            var grenze = DateTime.UtcNow;

            foreach (var datei in Directory.GetFiles(ordner, "*.gpx"))
            {
                // Each file has its own try, so one locked file does not stop the others from
                // being removed.
                try
                {
                    if (!TdmHandoff.IstAbgelaufen(File.GetLastWriteTimeUtc(datei), grenze))
                        continue;
                    File.Delete(datei);
                    DebugLog.Write($"TdmHandoffService: alte Uebergabedatei entfernt: {Path.GetFileName(datei)}");
                }
                catch (Exception ex)
                {
                    DebugLog.Write($"TdmHandoffService: '{Path.GetFileName(datei)}' liess sich nicht loeschen: {ex.Message}");
                }
            }
        }
        catch (Exception ex)
        {
            DebugLog.Write($"TdmHandoffService.RaeumeUebergabeordnerAuf failed: {ex}");
        }
    }

    /// <summary>Startet die Adresse: auf macOS per open, sonst per ShellExecute.</summary>
    private static bool StarteAdresse(string adresse)
    {
        try
        {
            if (OperatingSystem.IsMacOS())
            {
                // The address goes in as a single argument without a shell; stderr is redirected
                // so it can be logged if open fails.
                var x = new ProcessStartInfo("open", new[] { adresse }) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
                using var prozess = Process.Start(x);
                if (prozess == null) return false;
                // A hanging open counts as failure after OpenWartezeitMs (10 seconds).
                if (!prozess.WaitForExit(OpenWartezeitMs))
                {
                    DebugLog.Write($"TdmHandoffService.StarteAdresse('{adresse}'): open antwortet nicht.");
                    return false;
                }
                if (prozess.ExitCode != 0)
                {
                    string stderr = prozess.StandardError.ReadToEnd().Trim();
                    DebugLog.Write($"TdmHandoffService.StarteAdresse('{adresse}'): open Exit-Code {prozess.ExitCode}: {stderr}");
                    return false;
                }
                return true;
            }

            // ShellExecute hands the address to the handler registered for the protocol; returning
            // does not mean the handler succeeded.
            Process.Start(new ProcessStartInfo(adresse) { UseShellExecute = true });
            return true;
        }
        catch (Exception ex)
        {
            DebugLog.Write($"TdmHandoffService.StarteAdresse('{adresse}') failed: {ex}");
            return false;
        }
    }

    /// <summary>Zeigt die Datei im Dateimanager: macOS und Windows markieren sie, sonst wird ihr Ordner geoeffnet.</summary>
    private static void ZeigeImDateimanager(string ziel)
    {
        try
        {
            if (OperatingSystem.IsMacOS())
            {
                // open -R <Datei>: den Ordner oeffnen und die Datei darin markieren.
                Process.Start(new ProcessStartInfo("open", new[] { "-R", ziel }) { UseShellExecute = false });
                return;
            }
            string? ordner = Path.GetDirectoryName(ziel);
            if (string.IsNullOrEmpty(ordner))
                return;
            if (OperatingSystem.IsWindows())
            {
                // /select, with the quoted path opens the folder and marks the file, even when the
                // path contains spaces.
                Process.Start(new ProcessStartInfo("explorer.exe", $"/select,\"{ziel}\"") { UseShellExecute = false });
                return;
            }
            // Other platforms get only the folder opened, without the file being marked.
            Process.Start(new ProcessStartInfo("xdg-open", new[] { ordner }) { UseShellExecute = false });
        }
        catch (Exception ex)
        {
            DebugLog.Write($"TdmHandoffService.ZeigeImDateimanager('{ziel}') failed: {ex}");
        }
    }

    /// <summary>
    /// Ob das Protokoll in HKEY_CLASSES_ROOT als URL-Protokoll angemeldet ist.
    /// </summary>
    [SupportedOSPlatform("windows")]
    private static bool LiesProtokollAusRegistrierung()
    {
        try
        {
            using var protokoll = Registry.ClassesRoot.OpenSubKey(Protokoll);
            // Only the presence of the "URL Protocol" value is checked, not its content.
            return protokoll?.GetValue("URL Protocol") != null;
        }
        catch (Exception ex)
        {
            DebugLog.Write($"TdmHandoffService.IstTdmBereit failed: {ex}");
            return false;
        }
    }

    private static bool ErmittleProtokollBereit() =>
        OperatingSystem.IsWindows() && LiesProtokollAusRegistrierung();

    /// <summary>TDM gilt als installiert, wenn das Datenverzeichnis seines Pakets besteht oder - auf Windows - sein Eintrag in der Registry.</summary>
    private static bool ErmittleInstalliert()
    {
        try
        {
            string paketordner = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages", Paketfamilie);
            // The package folder is checked on every platform; the registry only on Windows.
            return Directory.Exists(paketordner) || (OperatingSystem.IsWindows() && LiesInstallationAusRegistrierung());
        }
        catch (Exception ex)
        {
            DebugLog.Write($"TdmHandoffService.IstTdmInstalliert failed: {ex}");
            return false;
        }
    }

    [SupportedOSPlatform("windows")]
    private static bool LiesInstallationAusRegistrierung()
    {
        using var paketSchluessel = Registry.CurrentUser.OpenSubKey(
            "Software\\Classes\\Local Settings\\Software\\Microsoft\\Windows\\CurrentVersion\\AppModel\\SystemAppData\\" + Paketfamilie);
        return paketSchluessel != null;
    }
}
