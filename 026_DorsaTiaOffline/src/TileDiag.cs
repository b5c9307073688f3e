using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace DorsaTia.Offline
{
    /// <summary>
    /// Tile-Diagnostik. Schaltet sich ueber die Umgebungsvariable TD_TILEDIAG=1
    /// ein. Ohne die Variable ist jede Methode ein kurzer Rueckkehr-Check –
    /// keine Zaehlung, keine Ausgabe, keine Wirkung auf das Verhalten.
    ///
    /// Mit TD_TILEDIAG=1 schreiben Log und Note eine Zeile nach
    /// System.Diagnostics.Trace (Kategorie "Info"). Zaehler werden je Ereignis
    /// hochgezaehlt; DumpCounters() druckt die Sammelstatistik.
    /// </summary>
    public static class TileDiag
    {
        /// <summary>
        /// Read once when the class is initialised. Only the exact string "1" turns diagnostics on,
        /// so changing the variable later has no effect in a running process.
        /// </summary>
        public static readonly bool IsEnabled =
            string.Equals(
                Environment.GetEnvironmentVariable("TD_TILEDIAG"),
                "1",
                StringComparison.Ordinal);

        /// <summary>
        /// A concurrent map lets counters be bumped from render threads without a shared lock.
        /// </summary>
        private static readonly ConcurrentDictionary<string, int> Counters =
            new ConcurrentDictionary<string, int>(StringComparer.Ordinal);

        public static void Count(string name)
        {
            if (!IsEnabled)
            {
                return;
            }

            // AddOrUpdate may run the update delegate more than once under contention, but only
            // one increment is stored each time.
            Counters.AddOrUpdate(name, 1, (key, old) => old + 1);
        }

        public static void Log(string message)
        {
            if (!IsEnabled)
            {
                return;
            }

            Trace.WriteLine("TILEDIAG " + message, "Info");
        }

        public static void Note(string name, string message)
        {
            if (!IsEnabled)
            {
                return;
            }

            // Note both counts the event and logs it under the same name.
            Counters.AddOrUpdate(name, 1, (key, old) => old + 1);
            Trace.WriteLine("TILEDIAG " + name + " " + message, "Info");
        }

        public static void DumpCounters(string headline)
        {
            if (!IsEnabled)
            {
                return;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("TILEDIAG ZWISCHENSTAND ").Append(headline).Append(" |");

            // Takes a snapshot first so that concurrent updates cannot disturb the sorted
            // enumeration.
            var snapshot = Counters.ToArray();
            // Ordinal sort gives the same key order in every dump, whatever the current culture.
            foreach (KeyValuePair<string, int> entry in snapshot.OrderBy(
                e => e.Key, StringComparer.Ordinal))
            {
                sb.Append(' ').Append(entry.Key).Append('=').Append(entry.Value);
            }

            Trace.WriteLine(sb.ToString(), "Info");
        }
    }
}
