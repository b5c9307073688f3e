/*
 * Saves a header index of all tracks and routes as indented JSON in the user settings folder, and
 * reads it back filtered by item type. Saving builds headers from the view models, writes a
 * temporary file and swaps it into place. Loading reads the file and passes the text to a parse
 * method with no file access. Public methods catch and trace exceptions: a failed save throws
 * nothing, and a failed read returns null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using DorsaTia.Contracts;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.ViewModels;

namespace DorsaTia.Managers
{
    public class LastLoadedManager
    {
        private const string SettingsFilename = "TracksAndRoutes.json";

        /// <summary>
        /// Schreibt die Header aller Tracks und Routen als JSON in den Benutzer-Einstellungsordner.
        /// </summary>
        public static void SaveLastLoadedTracksAndRoutes(MainViewModel mainViewModel)
        {
            try
            {
                // BuildHeaders may write a cache path into tracks that have no source file, so
                // saving changes those view models.
                var headers = BuildHeaders(mainViewModel.Tracks, mainViewModel.Routes);
                var fullpath = Path.Combine(PathHelper.GetUserSettingsFolder(), SettingsFilename);
                var json = JsonConvert.SerializeObject(headers, Newtonsoft.Json.Formatting.Indented);

                // Erst in eine temporaere Datei schreiben und dann die bestehende Datei ersetzen.
                var tempPath = fullpath + ".tmp";
                // The JSON is written next to the target first, so a failure here leaves the
                // existing file untouched.
                File.WriteAllText(tempPath, json, Encoding.UTF8);

                try
                {
                    if (File.Exists(fullpath))
                    {
                        // A null backup name means no backup copy is kept. ignoreMetadataErrors
                        // stops attribute or ACL merge problems from failing the swap. Move covers
                        // the case where there is no destination yet.
                        File.Replace(tempPath, destinationFileName: fullpath, destinationBackupFileName: null, ignoreMetadataErrors: true);
                    }
                    else
                    {
                        File.Move(tempPath, fullpath);
                    }
                }
                catch (Exception e)
                {
                    // If the swap fails, the JSON is written straight over the target. The temp
                    // file is then deleted, and errors while deleting are ignored. If the direct
                    // write throws, the outer catch traces it and the temp file stays.
                    Trace.WriteLine($"LastLoadedManager: Ersetzen nicht moeglich, Rueckfall auf direktes Schreiben: {e.Message}", "Error");

                    // Last Resort.
                    File.WriteAllText(fullpath, json, Encoding.UTF8);

                    try
                    {
                        if (File.Exists(tempPath))
                        {
                            File.Delete(tempPath);
                        }
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"LastLoadedManager.SaveLastLoadedTracksAndRoutes failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Baut die Header aus den Tracks und Routen. Tracks ohne Quelldatei erhalten einen
        /// Cache-Dateipfad, Routen ohne Quelldatei werden uebersprungen.
        /// </summary>
        internal static List<LastLoadedGpxFile> BuildHeaders(IEnumerable<TrackViewModel> tracks, IEnumerable<RouteViewModel> routes)
        {
            // Tracks come before routes in the result. Any item whose header build throws is
            // traced and skipped, so the other items are still saved.
            var lazyLoadables = new List<LastLoadedGpxFile>();

            if (tracks != null)
            {
                foreach (var track in tracks)
                {
                    try
                    {
                        if (String.IsNullOrEmpty(track.GpxSourceFilePath))
                        {
                            // The generated cache path is written back into the track view model,
                            // so the header has a filename for lazy loading.
                            track.GpxSourceFilePath = CachedFileHelper.GetCachedTrackFilePath();
                        }
                        lazyLoadables.Add(new LastLoadedGpxFile(track));
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"LastLoadedManager.BuildHeaders: Track '{track?.Name}' uebersprungen: {ex}", "Error");
                    }
                }
            }
            if (routes != null)
            {
                foreach (var route in routes)
                {
                    try
                    {
                        if (String.IsNullOrEmpty(route.GpxSourceFilePath))
                        {
                            // Routes without a source file are left out, so they are not restored
                            // from this index.
                            continue;
                        }
                        lazyLoadables.Add(new LastLoadedGpxFile(route));
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"LastLoadedManager.BuildHeaders: Route '{route?.Name}' uebersprungen: {ex}", "Error");
                    }
                }
            }
            return lazyLoadables;
        }

        /// <summary>
        /// Liest die JSON und gibt die Eintraege des angegebenen Typs zurueck.
        /// </summary>
        public static List<LastLoadedGpxFile> GetLastLoadedTracksOrRoutes(GpxItemType gpxItemType)
        {
            try
            {
                var fullpath = Path.Combine(PathHelper.GetUserSettingsFolder(), SettingsFilename);

                // A missing file returns null, just like a read or parse failure, not an empty
                // list.
                if (File.Exists(fullpath))
                {
                    var json = File.ReadAllText(fullpath);
                    return ParseLastLoadedTracksOrRoutes(json, gpxItemType);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"LastLoadedManager.GetLastLoadedTracksOrRoutes failed: {ex}", "Error");
            }
            return null;
        }

        /// <summary>
        /// Reine Deserialize-Verarbeitung ohne File.IO, gaenzlich testbar.
        /// </summary>
        internal static List<LastLoadedGpxFile> ParseLastLoadedTracksOrRoutes(string json, GpxItemType gpxItemType)
        {
            try
            {
                var lastLoadLazyLoadable = JsonConvert.DeserializeObject<List<LastLoadedGpxFile>>(json);

                // A null or empty array gives null. Otherwise the list is filtered by Type and may
                // be empty: a file holding only tracks, asked for routes, returns an empty list.
                if (lastLoadLazyLoadable?.Any() == true)
                {
                    return lastLoadLazyLoadable.Where(i => i.Type == gpxItemType).ToList();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"LastLoadedManager.ParseLastLoadedTracksOrRoutes failed: {ex}", "Error");
            }
            return null;
        }
    }
}
