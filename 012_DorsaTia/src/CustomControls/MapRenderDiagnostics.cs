using System;
using System.Globalization;
using System.IO;

namespace DorsaTia.CustomControls
{
    /// <summary>
    /// Optionales Laufzeit-Messprotokoll fuer die Kartenansicht - zum Nachvollziehen,
    /// was beim Zoomen in den Karten-Ebenen passiert.
    /// Standardmaessig aus: Schalter-Datei anlegen oder TD_MAPDIAG=1 setzen, dann nach
    /// %TEMP%\td-mapdiag.log schreiben (jede Zeile mit Uhrzeit in Millisekunden).
    /// </summary>
    public static class MapRenderDiagnostics
    {
        private static readonly object gate = new object();
        private static bool? enabled;
        private static string logPath;

        /// <summary>Ist die Messung aktiv? (Ergebnis wird einmal ausgewertet und dann gepuffert.)</summary>
        public static bool IsEnabled
        {
            get
            {
                if (!enabled.HasValue)
                {
                    try
                    {
                        // Read only once per process, so changing the variable or the switch file
                        // later has no effect until a restart.
                        enabled = Environment.GetEnvironmentVariable("TD_MAPDIAG") == "1"
                            || File.Exists(SwitchFilePath);
                    }
                    catch
                    {
                        // Any failure while checking turns logging off for good rather than
                        // throwing.
                        enabled = false;
                    }
                }

                return enabled.Value;
            }
        }

        /// <summary>Schalter-Datei mit festem Pfad.</summary>
        public static string SwitchFilePath
        {
            get
            {
                return @"C:\Temp\td-mapdiag.on";
            }
        }

        /// <summary>Ziel-Protokolldatei.</summary>
        public static string LogPath
        {
            get
            {
                if (logPath == null)
                {
                    logPath = Path.Combine(Path.GetTempPath(), "td-mapdiag.log");
                }

                return logPath;
            }
        }

        /// <summary>Schreibt eine Zeile mit Millisekunden (no-op bei ausgeschaltetem Schalter).</summary>
        public static void Log(string message)
        {
            if (!IsEnabled)
            {
                return;
            }

            try
            {
                // The lock keeps lines from concurrent callers from interleaving in the file.
                lock (gate)
                {
                    File.AppendAllText(LogPath,
                        DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture)
                        + "  " + message + Environment.NewLine);
                }
            }
            catch
            {
                // Messung darf nie zum Fehler werden.
            }
        }
    }
}
