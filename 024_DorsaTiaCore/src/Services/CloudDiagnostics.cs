using System.Diagnostics;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace DorsaTia.Core.Services;

/// <summary>
/// Schrittprotokoll der Cloud-Aktionen (Anfragen, Antworten, SAS-Schritte, Ausnahmen) in einer
/// dauerhaften Logdatei. Schlüssel erscheinen nur als Kurz-Hash, SAS-Adressen ohne Token.
/// Ein Fehler beim Schreiben des Protokolls erreicht nie den Aufrufer.
/// </summary>
public static class CloudDiagnostics
{
    private static readonly object Schloss = new();
    private static string? _logFilePath;

    /// <summary>
    /// Voller Pfad der Logdatei (Ordner DorsaTia/Logs unter den lokalen Anwendungsdaten,
    /// sonst im Temp-Ordner); null, wenn kein Ordner angelegt werden kann.
    /// </summary>
    public static string? LogFilePath
    {
        get
        {
            if (_logFilePath != null) return _logFilePath;
            try
            {
                string basis = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                if (string.IsNullOrEmpty(basis)) basis = Path.GetTempPath();
                string ordner = Path.Combine(basis, "DorsaTia", "Logs");
                Directory.CreateDirectory(ordner);
                _logFilePath = Path.Combine(ordner, "cloud-diagnostics.log");
            }
            catch
            {
                _logFilePath = null;
            }
            return _logFilePath;
        }
    }

    /// <summary>Eine Zeile mit Zeitstempel ins Protokoll (und in den Trace).</summary>
    public static void Log(string message)
    {
        string zeile = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + message;
        try { Trace.WriteLine(zeile, "Cloud"); } catch { }
        try
        {
            string? pfad = LogFilePath;
            if (pfad == null) return;
            lock (Schloss)
            {
                File.AppendAllText(pfad, zeile + Environment.NewLine, Encoding.UTF8);
            }
        }
        catch
        {
            // Das Protokoll darf keine Cloud-Aktion stoeren.
        }
    }

    /// <summary>Adresse ohne Abfrageteil (dort steht das SAS-Token); null/leer ⇒ "(none)".</summary>
    public static string SafeUri(string? uri)
    {
        if (string.IsNullOrEmpty(uri)) return "(none)";
        int frage = uri.IndexOf('?');
        return frage < 0 ? uri : uri[..frage] + "?<sas>";
    }

    /// <summary>Kurz-Hash eines Schlüssels (8 Hex-Zeichen aus SHA-256); der Schlüssel selbst erscheint nie.</summary>
    public static string ShortKey(string? key)
    {
        if (string.IsNullOrEmpty(key)) return "(none)";
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(key));
        return "#" + Convert.ToHexString(hash, 0, 4).ToLowerInvariant();
    }

    /// <summary>Kürzt einen Text auf <paramref name="max"/> Zeichen und hängt die Gesamtlänge an.</summary>
    public static string Trunc(string? text, int max)
    {
        if (text == null) return "(null)";
        if (max < 0 || text.Length <= max) return text;
        return text[..max] + "…(" + text.Length.ToString(CultureInfo.InvariantCulture) + " chars)";
    }
}
