using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DorsaTia.Helpers {

    /// <summary>
    /// Zentraler Helfer fuer die Anhaenge-Dateien der Datenbank
    /// (Tracks, Routen, POIs).
    ///
    /// Anhaenge liegen im Unterordner <see cref="RootFolderName"/> von
    /// <c>PathHelper.GetAppDataFolder()</c>. Dieser Helfer loest aus einem
    /// im Datenbankfeld gespeicherten Wert den vollen Pfad auf; Dateien, die noch
    /// im alten <c>PathHelper.GetGpxCache()\GpxArchive</c>-/<c>POIArchive</c>-Unterordner
    /// liegen, bleiben lesbar.
    /// </summary>
    public static class DatabaseFileHelper {

        /// <summary>
        /// Unterordner, in dem saemtliche Anhaenge liegen (innerhalb von
        /// <c>PathHelper.GetAppDataFolder()</c>).
        /// </summary>
        public const string RootFolderName = "DatabaseFiles";

        /// <summary>Unterordner fuer GPX-Dateien von Tracks.</summary>
        public const string TracksFolderName = "Tracks";

        /// <summary>Unterordner fuer GPX-Dateien von Routen.</summary>
        public const string RoutesFolderName = "Routes";

        /// <summary>Unterordner fuer POI-Bilddateien.</summary>
        public const string PoisFolderName = "POIs";

        /// <summary>
        /// Liefert den vollstaendigen Pfad zum Stammverzeichnis der Anhaenge.
        /// </summary>
        public static string RootFolder {
            // PathHelper.GetAppDataFolder is read on every access and not cached, so these paths
            // follow any change of the app data folder.
            get { return Path.Combine(PathHelper.GetAppDataFolder(), RootFolderName); }
        }

        /// <summary>Stammverzeichnis fuer GPX-Dateien von Tracks.</summary>
        public static string TracksFolder {
            get { return Path.Combine(RootFolder, TracksFolderName); }
        }

        /// <summary>Stammverzeichnis fuer GPX-Dateien von Routen.</summary>
        public static string RoutesFolder {
            get { return Path.Combine(RootFolder, RoutesFolderName); }
        }

        /// <summary>Stammverzeichnis fuer POI-Bilddateien.</summary>
        public static string PoisFolder {
            get { return Path.Combine(RootFolder, PoisFolderName); }
        }

        /// <summary>
        /// <c>true</c>, wenn das Stammverzeichnis der Anhaenge existiert.
        /// </summary>
        public static bool RootFolderExists {
            get { return Directory.Exists(RootFolder); }
        }

        /// <summary>
        /// Liefert das Stammverzeichnis fuer die jeweilige Anhaenge-Art.
        /// </summary>
        public static string GetFolder(DatabaseFileKind kind) {
            switch (kind) {

                case DatabaseFileKind.Track:

                    return TracksFolder;

                case DatabaseFileKind.Route:

                    return RoutesFolder;

                case DatabaseFileKind.POI:

                    return PoisFolder;

                default:

                    // Only Track, Route and POI have a folder. Any other enum value throws here
                    // instead of getting a default folder.
                    throw new ArgumentOutOfRangeException("kind");
            }
        }

        /// <summary>
        /// Alle drei Anhaenge-Arten (Tracks, Routen, POIs).
        /// </summary>
        public static IEnumerable<DatabaseFileKind> AllKinds {
            get { return new[] { DatabaseFileKind.Track, DatabaseFileKind.Route, DatabaseFileKind.POI }; }
        }

        /// <summary>
        /// Legt das Stammverzeichnis und alle drei Unterordner an, falls noch nicht vorhanden.
        /// </summary>
        public static void EnsureFoldersCreated() {
            string[] folders = new[] { RootFolder, TracksFolder, RoutesFolder, PoisFolder };
            foreach (string folder in folders) {
                if (!Directory.Exists(folder)) {
                    Directory.CreateDirectory(folder);
                }
            }
        }

        #region Legacy-Ordner

        /// <summary>
        /// Alter Ablageort fuer Track-/Routen-GPX (<c>PathHelper.GetGpxCache()\GpxArchive</c>).
        /// </summary>
        public static string LegacyGpxArchiveFolder {
            get { return Path.Combine(PathHelper.GetGpxCache(), "GpxArchive"); }
        }

        /// <summary>
        /// Alter Ablageort fuer POI-Bilder (<c>PathHelper.GetGpxCache()\POIArchive</c>).
        /// </summary>
        public static string LegacyPoiArchiveFolder {
            get { return Path.Combine(PathHelper.GetGpxCache(), "POIArchive"); }
        }

        #endregion

        /// <summary>
        /// Liefert den Unterordner fuer die jeweilige Anhaenge-Art im alten Ablageort.
        /// </summary>
        public static string GetLegacyFolder(DatabaseFileKind kind) {
            switch (kind) {

                case DatabaseFileKind.POI:

                    return LegacyPoiArchiveFolder;

                default:

                    // Tracks and routes share one legacy folder, so a track and a route with the
                    // same file name resolve to the same legacy file.
                    return LegacyGpxArchiveFolder;
            }
        }

        /// <summary>
        /// Loest einen im Datenbankfeld gespeicherten Wert (nur einen Dateinamen oder
        /// einen vollstaendigen Pfad) in einen vollen Pfad auf.
        ///
        /// Wird <c>null</c>/leerer Wert uebergeben, wird <c>null</c> geliefert (kein Anhaenge hinterlegt). Existiert
        /// die so ermittelte Datei im aktuellen Stammverzeichnis nicht, wird ein letzter Versuch im alten
        /// Ablageort (<see cref="GetLegacyFolder(DatabaseFileKind)"/>) unternommen, bevor der zukuenftige Pfad
        /// im neuen Stammverzeichnis zurueckgegeben wird.
        /// </summary>
        public static string Resolve(DatabaseFileKind kind, string attachment) {
            if (string.IsNullOrWhiteSpace(attachment)) {
                return null;
            }

            string fileName;
            try {
                // Only the file name is kept, so a stored absolute path from an older layout
                // resolves inside the current folders. Characters that are invalid in paths throw
                // ArgumentException here.
                fileName = Path.GetFileName(attachment);
            }
            catch (ArgumentException exception) {

                System.Diagnostics.Trace.WriteLine("DatabaseFileHelper.Resolve: unbrauchbarer Wert '" + attachment + "': " + exception.Message, "Warning");
                return null;
            }

            // A value that ends in a directory separator, such as "Tracks\", has no file name and
            // counts as "no attachment".
            if (string.IsNullOrEmpty(fileName)) {
                return null;
            }

            string currentPath = Path.Combine(GetFolder(kind), fileName);
            // The current folder takes precedence: if both places hold the same name, the legacy
            // copy is never returned.
            if (File.Exists(currentPath)) {
                return currentPath;
            }

            string legacyPath = Path.Combine(GetLegacyFolder(kind), fileName);
            if (File.Exists(legacyPath)) {
                return legacyPath;
            }

            // If the file is in neither place, the path in the current folder is returned. It does
            // not exist yet, so callers that need a real file must check it themselves, as Exists
            // does.
            return currentPath;
        }

        /// <summary>
        /// Wie <see cref="Resolve(DatabaseFileKind, string)"/>, aber fuer Track-Anhaenge (.gpx).
        /// </summary>
        /// <param name="attachment">Im Datenbankfeld gespeicherter Dateiname/Pfad.</param>
        /// <returns>Der vollstaendige Dateipfad oder <c>null</c>, wenn der Wert leer ist.</returns>
        public static string ResolveTrackFile(string attachment) {
            return Resolve(DatabaseFileKind.Track, attachment);
        }

        /// <summary>
        /// Wie <see cref="Resolve(DatabaseFileKind, string)"/>, aber fuer Routen-Anhaenge (.gpx).
        /// </summary>
        /// <param name="attachment">Im Datenbankfeld gespeicherter Dateiname/Pfad.</param>
        /// <returns>Der vollstaendige Dateipfad oder <c>null</c>, wenn der Wert leer ist.</returns>
        public static string ResolveRouteFile(string attachment) {
            return Resolve(DatabaseFileKind.Route, attachment);
        }

        /// <summary>
        /// Wie <see cref="Resolve(DatabaseFileKind, string)"/>, aber fuer POI-Bilder.
        /// </summary>
        /// <param name="attachment">Im Datenbankfeld gespeicherter Dateiname/Pfad.</param>
        /// <returns>Der vollstaendige Dateipfad oder <c>null</c>, wenn der Wert leer ist.</returns>
        public static string ResolvePoiFile(string attachment) {
            return Resolve(DatabaseFileKind.POI, attachment);
        }

        /// <summary>
        /// <c>true</c>, wenn zu einem im Datenbankfeld gespeicherten Wert tatsaechlich eine Datei existiert.
        /// </summary>
        public static bool Exists(DatabaseFileKind kind, string attachment) {
            string path = Resolve(kind, attachment);
            // Resolve can return a path whose file does not exist, so checking for null is not
            // enough.
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }

        /// <summary>
        /// Liefert den Zielpfad einer neuen Datei im jeweiligen Stammverzeichnis und legt das
        /// Verzeichnis bei Bedarf an.
        /// </summary>
        /// <param name="kind">Art der Anhaenge-Datei (bestimmt das Zielverzeichnis).</param>
        /// <param name="filename">Dateiname (entweder bereits der reine Dateiname oder ein vollstaendiger
        /// Pfad – letzterer wird auf den reinen Dateinamen reduziert).</param>
        /// <returns>Der vollstaendige Pfad der Datei im Stammverzeichnis.</returns>
        public static string GetPathForNewFile(DatabaseFileKind kind, string filename) {
            string folder = GetFolder(kind);
            if (!Directory.Exists(folder)) {
                Directory.CreateDirectory(folder);
            }

            // Path.GetFileName drops any directory part, so a caller cannot write outside the
            // kind's folder. A file with the same name is not detected here and would be
            // overwritten by the caller.
            return Path.Combine(folder, Path.GetFileName(filename));
        }

        /// <summary>
        /// Wandelt einen vollen Pfad in den reinen Dateinamen fuer die Datenbankzuordnung um.
        /// </summary>
        public static string ToAttachmentValue(string filenameOrPath) {
            if (string.IsNullOrWhiteSpace(filenameOrPath)) {
                return null;
            }

            try {
                string fileName = Path.GetFileName(filenameOrPath);
                // "C:\dir\" yields an empty name and becomes null, so this matches what Resolve
                // treats as "no attachment".
                return string.IsNullOrEmpty(fileName) ? null : fileName;
            }
            catch (ArgumentException exception) {

                System.Diagnostics.Trace.WriteLine("DatabaseFileHelper.ToAttachmentValue: unbrauchbarer Wert '" + filenameOrPath + "': " + exception.Message, "Warning");
                return null;
            }
        }

        /// <summary>
        /// <c>true</c>, wenn im Datenbankfeld noch ein Pfad statt eines reinen Dateinamens hinterlegt ist.
        /// </summary>
        public static bool NeedsNormalization(string attachment) {
            return !string.IsNullOrEmpty(attachment)
                && (attachment.IndexOf(Path.DirectorySeparatorChar) >= 0 || attachment.IndexOf(Path.AltDirectorySeparatorChar) >= 0
                    || attachment.IndexOf(Path.VolumeSeparatorChar) >= 0);
        }

        /// <summary>
        /// Testet, ob ein Dateipfad unter dem Stammverzeichnis oder einem der alten Ablageorte liegt
        /// und damit eine Datenbank-Anhaenge-Datei ist.
        /// </summary>
        public static bool IsDatabaseFile(string path) {
            if (string.IsNullOrEmpty(path)) {
                return false;
            }

            foreach (string folder in new[] { RootFolder, LegacyGpxArchiveFolder, LegacyPoiArchiveFolder }) {

                if (IsUnder(folder, path)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Testet, ob ein Dateipfad unterhalb eines bestimmten Ordners liegt (ueber den vollen Pfad
        /// normalisiert, Gross-/Kleinschreibung wird ignoriert).
        /// </summary>
        public static bool IsUnder(string folder, string path) {
            if (string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(path)) {
                return false;
            }

            try {
                // The trailing separator makes a sibling folder that starts with the same name,
                // such as "DatabaseFilesOld", fail the StartsWith test.
                string rootPath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // GetFullPath resolves "..", so "DatabaseFiles\..\x" does not count as inside the
                // folder.
                return Path.GetFullPath(path).StartsWith(rootPath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception exception) {

                // Malformed paths count as "not under" the folder, so IsDatabaseFile and
                // TryDeleteFile refuse them.
                System.Diagnostics.Trace.WriteLine("DatabaseFileHelper.IsUnder failed: " + exception.Message, "Warning");
                return false;
            }
        }

        /// <summary>
        /// Liefert einen vollen Dateipfad fuer die Anzeige relativ zum Anwendungsordner
        /// (<c>PathHelper.GetAppDataFolder()</c>). Liegt der Pfad nicht unter dem Anwendungsordner,
        /// wird der volle Pfad geliefert.
        /// </summary>
        public static string ToDisplayPath(string path) {
            if (string.IsNullOrEmpty(path)) {
                return path;
            }

            try {
                string rootPath = Path.GetFullPath(PathHelper.GetAppDataFolder()).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(path);
                // Worked example: root "C:\App\" and path "C:\App\DatabaseFiles\POIs\a.jpg" give
                // "DatabaseFiles\POIs\a.jpg".
                return fullPath.StartsWith(rootPath, StringComparison.OrdinalIgnoreCase) ? fullPath.Substring(rootPath.Length) : fullPath;
            }
            catch (Exception exception) {

                System.Diagnostics.Trace.WriteLine("DatabaseFileHelper.ToDisplayPath failed: " + exception.Message, "Warning");
                return path;
            }
        }

        /// <summary>
        /// Dateiendungen, die als POI-Bild akzeptiert werden.
        /// </summary>
        public static readonly string[] PoiImageExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".heic", ".webp" };

        /// <summary>
        /// <c>true</c>, wenn eine Datei anhand ihrer Endung als POI-Bild akzeptiert wird.
        /// </summary>
        public static bool IsPoiImage(string filename) {
            if (string.IsNullOrEmpty(filename)) {
                return false;
            }

            string extension = Path.GetExtension(filename);
            // GetExtension returns only the last extension, so "photo.jpg.txt" is not accepted.
            return PoiImageExtensions.Any(e => string.Equals(e, extension, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Entfernt eine Datenbank-Anhaenge-Datei, sofern sie im Stammverzeichnis oder einem der alten
        /// Ablageorte liegt. Wirft nie eine Ausnahme; liefert <c>false</c> bei Fehlern.
        /// </summary>
        public static bool TryDeleteFile(DatabaseFileKind kind, string attachment) {
            try {
                string path = Resolve(kind, attachment);
                // IsDatabaseFile makes sure only files under the attachment folders can be
                // deleted, whatever path was stored.
                if (string.IsNullOrEmpty(path) || !File.Exists(path) || !IsDatabaseFile(path)) {
                    return false;
                }

                File.Delete(path);
                System.Diagnostics.Trace.WriteLine(string.Format("DatabaseFileHelper: {0}-Datei geloescht: {1}", kind, path), "Info");
                return true;
            }
            catch (Exception exception) {

                System.Diagnostics.Trace.WriteLine(string.Format("DatabaseFileHelper.TryDeleteFile({0}, {1}) failed: {2}", kind, attachment, exception.Message), "Warning");
                return false;
            }
        }

        /// <summary>
        /// Entfernt das Bild eines POIs sowie, falls abweichend, das nach seiner GUID benannte Bild
        /// (<c>GUID.jpg</c>). Liefert die Anzahl der geloeschten Dateien.
        /// </summary>
        public static int DeletePoiImages(string attachment, string guid) {
            int deleted = 0;

            // An empty or null attachment simply deletes nothing here, and only the GUID-named
            // image is tried next.
            if (TryDeleteFile(DatabaseFileKind.POI, attachment)) {

                deleted++;
            }

            if (!string.IsNullOrEmpty(guid)) {

                string byGuid = guid + ".jpg";
                // This skips a second delete of the same file when the attachment is already
                // "GUID.jpg", so the count never counts one file twice.
                if (!string.Equals(ToAttachmentValue(attachment), byGuid, StringComparison.OrdinalIgnoreCase)) {

                    if (TryDeleteFile(DatabaseFileKind.POI, byGuid)) {

                        deleted++;
                    }
                }
            }

            return deleted;
        }

        /// <summary>
        /// Listet alle Dateien eines Anhaenge-Typs im Stammverzeichnis und, auf Wunsch, im alten
        /// Ablageort auf. Wirft bei nicht existierendem Ordner nie.
        /// </summary>
        public static List<string> EnumerateFiles(DatabaseFileKind kind, bool includeLegacy = false) {
            List<string> result = new List<string>();
            // The current folder comes first, so in the result current files come before legacy
            // ones. A name that exists in both places appears twice.
            string[] folders = includeLegacy ? new[] { GetFolder(kind), GetLegacyFolder(kind) } : new[] { GetFolder(kind) };
            foreach (string folder in folders) {

                try {
                    if (Directory.Exists(folder)) {

                        // Only the top level is listed, so subfolders are ignored. Enumerating
                        // starts lazily, but AddRange runs it inside the try, so errors stay per
                        // folder.
                        result.AddRange(Directory.EnumerateFiles(folder, "*", SearchOption.TopDirectoryOnly));
                    }
                }
                catch (Exception exception) {

                    System.Diagnostics.Trace.WriteLine("DatabaseFileHelper.EnumerateFiles(" + folder + ") failed: " + exception.Message, "Warning");
                }
            }

            return result;
        }
    }
}
