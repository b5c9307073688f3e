using Microsoft.Win32;
using DorsaTia.Data;

namespace DorsaTia.App.Services.Teilen;

/// <summary>Ablageort der Dokumente und Verfuegbarkeit der Office-Formen (Word und Excel).</summary>
public static class TeilenAusgabe
{
    /// <summary>Prueft per Lesen im Register unter <c>HKEY_CLASSES_ROOT\&lt;ProgId&gt;</c> bzw.
    /// <c>…\PackagedCom\ProgIdIndex\&lt;ProgId&gt;</c>.</summary>
    public static bool IstWordInstalliert => OperatingSystem.IsWindows() && ProgIdVorhanden("Word.Application");

    public static bool IstExcelInstalliert => OperatingSystem.IsWindows() && ProgIdVorhanden("Excel.Application");

    private static bool ProgIdVorhanden(string progId)
    {
        if (!OperatingSystem.IsWindows()) return false;
        try
        {
            // Classic installs register the ProgId directly under HKEY_CLASSES_ROOT.
            using var klassisch = Registry.ClassesRoot.OpenSubKey(progId);
            if (klassisch is not null) return true;
            // Paketierte Office-Installationen registrieren COM-Klassen unter PackagedCom.
            using var paketiert = Registry.ClassesRoot.OpenSubKey(@"PackagedCom\ProgIdIndex\" + progId);
            return paketiert is not null;
        }
        catch { return false; }
    }

    /// <summary>Pfad im Zwischenspeicher-Ordner der Anwendung: Der Dateiname ist der der Route, ohne Namen „Route-" mit dem
    /// heutigen Datum; ein schon vorhandener Name wird eindeutig gemacht. Die Datei bleibt liegen und lässt sich nachsehen.</summary>
    public static string Zwischenspeicherpfad(string name, string endung)
    {
        var ordner = Path.Combine(TdPaths.CacheFolder, "Documents");
        Directory.CreateDirectory(ordner);
        // The extension is swapped in by replacing ".gpx" in the generated name.
        var basis = string.IsNullOrWhiteSpace(name) ? $"Route-{DateTime.Today:dd-MM-yyyy}{endung}" : Import.Gesamtaustausch.GpxDateiname(name, "Route").Replace(".gpx", endung);
        // A numbered variant is chosen if the file exists, so earlier documents are not
        // overwritten.
        return Import.Gesamtaustausch.EindeutigerDateiname(Path.Combine(ordner, basis));
    }
}
