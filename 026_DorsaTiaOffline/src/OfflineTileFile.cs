using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace DorsaTia.Offline
{
    /// <summary>
    /// Schreiben einer fertigen Rasterkachel. Mehrere Threads koennen dieselbe Kachel zugleich als
    /// fehlend finden und schreiben. Die Kachel steht daher zuerst in einer eigenen Datei
    /// "&lt;Ziel&gt;.N.part" neben ihrem Ziel und wird danach verschoben: am Ziel liegt die Kachel
    /// stets vollstaendig, kein Leser findet eine abgeschnittene Datei.
    /// </summary>
    public static class OfflineTileFile
    {
        /// <summary>
        /// Shared by all threads. Interlocked.Increment gives every write its own .part name, even
        /// for the same tile.
        /// </summary>
        private static int counter;

        /// <returns>true, wenn die Datei am Ziel liegt.</returns>
        public static bool Write(string file, byte[] png)
        {
            if (string.IsNullOrEmpty(file) || png == null || png.Length == 0) return false;

            string dir = Path.GetDirectoryName(file);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir)) Directory.CreateDirectory(dir);

            // Example: "tile.png.7.part". It sits in the target directory so that Move stays on
            // the same volume.
            string partial = file + "." + Interlocked.Increment(ref counter) + ".part";
            try
            {
                File.WriteAllBytes(partial, png);
                // File.Move throws if the target already exists. A writer that finishes in between
                // lands in the catch below, which checks the target again.
                if (File.Exists(file))
                {
                    // anderer Thread hat die Kachel zuerst fertig: sie ist genauso richtig
                    File.Delete(partial);
                    return true;
                }
                File.Move(partial, file);
                return true;
            }
            catch (Exception ex)
            {
                // If the target exists despite the error, another writer finished the tile, and
                // this still counts as success.
                bool fine = File.Exists(file);
                if (!fine) Trace.WriteLine(string.Format("OfflineTileFile: {0} konnte nicht abgelegt werden: {1}", file, ex), "Error");
                // Cleanup errors are swallowed so that the result reflects only the target file.
                try { if (File.Exists(partial)) File.Delete(partial); } catch { }
                return fine;
            }
        }
    }
}
