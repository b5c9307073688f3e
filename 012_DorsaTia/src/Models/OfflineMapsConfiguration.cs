using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Windows.Media;
using System.Linq;

using Newtonsoft.Json;
using DorsaTia.Helpers;

namespace DorsaTia.Models
{
    /// <summary>
    /// Settings for offline map regions and map display, stored as indented JSON in the offline
    /// maps folder and reconciled with the region folders on disk after every load.
    /// </summary>
    public class OfflineMapsConfiguration
    {
        public List<OfflineMapRegion> Regions { get; set; } = new List<OfflineMapRegion>();

        /// <summary>
        /// Matched against region ids without regard to case; null or empty means no active region.
        /// </summary>
        public string ActiveRegionId { get; set; }

        public double MapLayerOpacity { get; set; } = 1.0;

        /// <summary>
        /// Parsed through BackgroundColorValue, so any string WPF's ColorConverter accepts works
        /// here, such as "#FF808080" or a named color.
        /// </summary>
        public string BackgroundColor { get; set; } = "#FF808080";

        public BaseMapModeEnum BaseMapMode { get; set; }

        public bool IsMapLayerLabelsEnabled { get; set; } = false;

        /// <summary>
        /// Not serialized: it tells SynchronizeWithFileSystem whether a missing ActiveRegionId is a
        /// user choice or just the absence of a settings file.
        /// </summary>
        [JsonIgnore]
        public bool WasLoadedFromFile { get; private set; }

        [JsonIgnore]
        public OfflineMapRegion ActiveRegion
        {
            get
            {
                // Returns null instead of throwing when the regions list was deserialized as null
                // or no region is active.
                if (string.IsNullOrEmpty(ActiveRegionId) || Regions == null)
                {
                    return null;
                }

                // Returns null when the stored id matches no region, for example after its folder
                // was removed.
                return Regions.FirstOrDefault(r =>
                    string.Equals(r.Id, ActiveRegionId, StringComparison.OrdinalIgnoreCase));
            }
        }

        [JsonIgnore]
        public Color BackgroundColorValue
        {
            get
            {
                try
                {
                    // ConvertFromString throws on malformed or null text, so a bad stored value
                    // falls back to gray instead of breaking the map display.
                    return (Color)ColorConverter.ConvertFromString(BackgroundColor);
                }
                catch
                {
                    return Colors.Gray;
                }
            }
        }

        /// <summary>
        /// Loads the configuration from the offline maps folder, or returns a
        /// new default configuration when no settings file exists yet and
        /// synchronizes it with the region folders found on disk.
        /// </summary>
        public static OfflineMapsConfiguration Load()
        {
            OfflineMapsConfiguration configuration = null;
            bool loadedFromFile = false;
            // Read and parse errors are only traced, so a damaged file behaves like a missing one
            // and defaults are used.
            try
            {
                string pfad = PathHelper.GetOfflineMapsConfigurationFile();
                if (File.Exists(pfad))
                {
                    string json = File.ReadAllText(pfad);
                    configuration = JsonConvert.DeserializeObject<OfflineMapsConfiguration>(json);
                    // A file holding the JSON literal null deserializes to null and counts as not
                    // loaded.
                    loadedFromFile = (configuration != null);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsConfiguration.Load failed: {ex}", "Error");
            }

            if (configuration == null)
            {
                configuration = new OfflineMapsConfiguration();
                loadedFromFile = false;
            }

            // Must be set before synchronizing, because choosing a default active region depends
            // on it.
            configuration.WasLoadedFromFile = loadedFromFile;
            configuration.SynchronizeWithFileSystem();
            return configuration;
        }

        /// <summary>
        /// Persists the current configuration as JSON into the offline maps folder.
        /// </summary>
        public void Save()
        {
            try
            {
                string json = JsonConvert.SerializeObject(this, Formatting.Indented);
                File.WriteAllText(PathHelper.GetOfflineMapsConfigurationFile(), json);
                // After a successful write, a cleared active region is treated as deliberate on
                // the next synchronization.
                WasLoadedFromFile = true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsConfiguration.Save failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Copies the configuration file found in the previously configured offline maps folder into the
        /// new, currently configured folder, but only when there is no configuration file in the
        /// new folder yet. This way installed regions, the active region or custom settings are not
        /// lost when moving the offline maps folder to a different directory.
        /// </summary>
        /// <param name="previousConfigurationFile">Full path of the configuration file in the
        /// previously configured folder, or <c>null</c> when there was none.</param>
        public static void CarryOverToCurrentFolder(string previousConfigurationFile)
        {
            try
            {
                if (string.IsNullOrEmpty(previousConfigurationFile) || !File.Exists(previousConfigurationFile))
                {
                    return;
                }

                string zielDatei = PathHelper.GetOfflineMapsConfigurationFile();

                // Both paths are made absolute so the same file reached through different
                // spellings is not copied onto itself.
                if (string.Equals(Path.GetFullPath(previousConfigurationFile),
                    Path.GetFullPath(zielDatei), StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                // An existing configuration in the target folder always wins and is never
                // overwritten.
                if (File.Exists(zielDatei))
                {
                    return;
                }

                File.Copy(previousConfigurationFile, zielDatei);
                Trace.WriteLine($"OfflineMapsConfiguration: Konfiguration in den neuen Kartenordner uebernommen ({zielDatei}).", "Info");
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsConfiguration.CarryOverToCurrentFolder failed: {ex}", "Warning");
            }
        }

        /// <summary>
        /// Ensures that every region folder on disk is represented by a configuration entry
        /// and that the file size values are up to date.
        /// </summary>
        public void SynchronizeWithFileSystem()
        {
            try
            {
                string root = PathHelper.GetOfflineMapsFolder();
                if (!Directory.Exists(root))
                {
                    return;
                }

                if (Regions == null)
                {
                    Regions = new List<OfflineMapRegion>();
                }

                // Each subfolder name is taken as a region id; a folder with no matching entry
                // gets a new one named after the folder.
                foreach (string verzeichnis in Directory.GetDirectories(root))
                {
                    string id = Path.GetFileName(verzeichnis);

                    OfflineMapRegion region = Regions.FirstOrDefault(r =>
                        string.Equals(r.Id, id, StringComparison.OrdinalIgnoreCase));

                    if (region == null)
                    {
                        // For a folder named "alps_east", the display name becomes "Alps East".
                        region = new OfflineMapRegion { Id = id, DisplayName = ToDisplayName(id) };
                        Regions.Add(region);
                    }

                    // Sizes are recomputed on every run; a missing or unreadable file gives 0.
                    region.MapSizeBytes = FileSizeOrZero(region.MapFilePath);
                    region.RoutingSizeBytes = FileSizeOrZero(region.RoutingFilePath);

                    if (region.IsInstalled)
                    {
                        // The install time is set only once and is then kept, taken from the map
                        // file when there is one, otherwise from the routing file.
                        if (region.InstalledAt is null)
                        {
                            region.InstalledAt = File.GetLastWriteTime(
                                region.HasMap? region.MapFilePath : region.RoutingFilePath);
                        }
                    }
                }

                // If the settings file did not exist (or was damaged), or the stored active region
                // is missing or no longer installed, pick the first installed region.
                if (!WasLoadedFromFile || !string.IsNullOrEmpty(ActiveRegionId))
                {
                    if (ActiveRegion == null || ActiveRegion.IsInstalled == false)
                    {
                        // Regions that have a map are preferred over regions that only have
                        // routing data; with no installed region the active id becomes null.
                        OfflineMapRegion erste = Regions.FirstOrDefault(r => r.HasMap) ??
                        Regions.FirstOrDefault(r => r.IsInstalled);

                        ActiveRegionId = erste?.Id;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OfflineMapsConfiguration.SynchronizeWithFileSystem failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Any failure while getting the size becomes 0, so one bad path cannot stop the
        /// synchronization.
        /// </summary>
        private static long FileSizeOrZero(string path)
        {
            try
            {
                return DateigroesseOderNull(path);
            }
            catch
            {
                return 0;
            }
        }

        private static string ToDisplayName(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return string.Empty;
            }

            // Converts "germany-baden-wuerttemberg" into "Germany Baden Wuerttemberg".
            string[] teile = id.Split(new[] { '-', '_' }, StringSplitOptions.RemoveEmptyEntries);
            // Parts of length one are uppercased whole; longer parts have only their first letter
            // raised, and the rest keeps its case.
            return string.Join(" ", teile.Select(p => p.Length > 1 ? char.ToUpperInvariant(p[0]) + p.Substring(1) : p.ToUpperInvariant()));
        }

        private static long DateigroesseOderNull(string pfad)
        {
            TryDateigroesse(pfad, out long groesse);
            return groesse;
        }

        /// <summary>
        /// Returns true with a size of 0 for an empty path or a missing file; returns false only
        /// when the file could not be examined.
        /// </summary>
        private static bool TryDateigroesse(string pfad, out long groesse)
        {
            groesse = 0;

            if (string.IsNullOrEmpty(pfad))
            {
                return true;
            }

            try
            {
                var info = new FileInfo(pfad);
                groesse = info.Exists ? info.Length : 0;
                return true;
            }
            catch (IOException)
            {
                // Datei in Benutzung o. ä.
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (NotSupportedException)
            {
                return false;
            }
            catch (SecurityException)
            {
                return false;
            }
        }
    }
}
