using System;
using System.IO;
using System.Text;

namespace DorsaTia.Common.Downloads
{
    /// <summary>
    /// Marker of the active offline region inside an offline-maps root. Several programs can share
    /// one root, so each program keeps its own marker ("active.&lt;appId&gt;.txt"); the shared
    /// "active.txt" is read as long as the program has none of its own.
    /// </summary>
    public static class OfflineActiveMarker
    {
        public const string SharedMarkerFile = "active.txt";

        /// <summary>Marker file of the given program; the shared file when no app id is set.</summary>
        public static string MarkerPath(string root, string appId) =>
            Path.Combine(root, string.IsNullOrEmpty(appId) ? SharedMarkerFile : "active." + appId + ".txt");

        /// <summary>
        /// Active region id, or null when none is set or the marker cannot be read. An own marker
        /// that is empty means "no active region" and hides the shared one.
        /// </summary>
        public static string Read(string root, string appId)
        {
            try
            {
                if (string.IsNullOrEmpty(root)) return null;
                var own = MarkerPath(root, appId);
                var path = File.Exists(own) ? own : Path.Combine(root, SharedMarkerFile);
                if (!File.Exists(path)) return null;
                var id = File.ReadAllText(path).Trim();
                return id.Length == 0 ? null : id;
            }
            catch { return null; }
        }

        /// <summary>
        /// Writes the active region id (null or empty: none). The text goes to a temporary file
        /// first and is then moved over the marker, so readers never see half a marker. Failures
        /// go to <paramref name="log"/> and are not thrown.
        /// </summary>
        public static void Write(string root, string appId, string regionId, Action<string> log)
        {
            try
            {
                if (string.IsNullOrEmpty(root)) return;
                Directory.CreateDirectory(root);
                var path = MarkerPath(root, appId);
                var tmp = path + "." + Environment.ProcessId + ".tmp";
                File.WriteAllText(tmp, regionId ?? string.Empty, new UTF8Encoding(false));
                if (!SafeFileMove.TryMove(tmp, path, true, out var error))
                {
                    try { File.Delete(tmp); } catch { }
                    log?.Invoke("Aktiv-Marker nicht schreibbar: " + error);
                }
            }
            catch (Exception ex)
            {
                log?.Invoke("Aktiv-Marker nicht schreibbar: " + ex.Message);
            }
        }
    }
}
