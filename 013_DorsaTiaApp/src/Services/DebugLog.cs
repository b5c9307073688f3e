using System;
using System.Diagnostics;
using System.IO;

namespace DorsaTia.App.Services
{
    /// <summary>
    /// Schreibt Meldungen in die Datei <c>debug.log</c> im Datenordner der Mac-Fassung
    /// (<c>DorsaTia-Mac</c> unter dem Anwendungsdatenordner). Die Datei wird bei jedem
    /// Programmstart neu begonnen.
    /// </summary>
    public static class DebugLog
    {
        private static readonly object _lock = new();
        /// <summary>
        /// The path is set once on first use of the class; the file is overwritten then, so each
        /// run starts a new log.
        /// </summary>
        private static readonly string _path = Init();

        public static string FilePath => _path;

        private static string Init()
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DorsaTia-Mac");
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, "debug.log");
            try
            {
                File.WriteAllText(path, $"=== DorsaTia (Mac) debug.log — Run @ {DateTime.Now:yyyy-MM-dd HH:mm:ss} ===\n");
            }
            catch
            {
                // Ist die Datei nicht schreibbar, wird trotzdem weitergemacht — das Protokoll ist
                // Hilfsmittel, nicht Pflicht.
            }
            return path;
        }

        /// <summary>
        /// Eine protokollierte Eintragung mit Zeitangabe (Stunde:Minute:Sekunde und Millisekunde),
        /// gleichzeitig über <see cref="Trace"/> ausgegeben.
        /// </summary>
        public static void Write(string message)
        {
            var line = $"[{DateTime.Now:HH:mm:ss.fff}] {message}";
            // The lock keeps appends from background tasks and the UI thread from interleaving.
            lock (_lock)
            {
                try
                {
                    File.AppendAllText(_path, line + "\n");
                }
                catch
                {
                    // Protokollieren darf nie die Anzeige stilllegen (z. B. wenn die Datei gerade von einem
                    // anderen Programm festgehalten wird) — Fehler hier bleiben ignoriert, der Text geht
                    // weiterhin an Trace.
                }
            }
            // This sits outside the lock and the try, so Trace gets the line even when the file
            // write failed.
            Trace.WriteLine(line);
        }
    }
}
