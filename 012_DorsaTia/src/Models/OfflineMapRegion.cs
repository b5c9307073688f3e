/*
 * Describes one downloaded offline region. Its map and routing files live in a folder derived from
 * Id. Json.NET serializes the stored fields, while the [JsonIgnore] members are recomputed from
 * disk on every read.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using DorsaTia.Helpers;

namespace DorsaTia.Models
{
    public class OfflineMapRegion
    {
        public string Id { get; set; }

        public string DisplayName { get; set; }

        public int MinZoom { get; set; }

        public int MaxZoom { get; set; }

        public long MapSizeBytes { get; set; }

        public long RoutingSizeBytes { get; set; }

        public DateTime? InstalledAt { get; set; }

        [JsonIgnore]
        public string FolderPath => PathHelper.GetOfflineMapRegionFolder(this.Id);

        [JsonIgnore]
        public string MapFilePath => Path.Combine(this.FolderPath, "map.pmtiles");

        [JsonIgnore]
        public string RoutingFilePath => Path.Combine(this.FolderPath, "tiles.tar");

        /// <summary>
        /// Checks the disk each time it is read, so the result changes as soon as a file is added
        /// or deleted. An empty Id returns false before any path is built.
        /// </summary>
        [JsonIgnore]
        public bool HasMap => !string.IsNullOrEmpty(this.Id) && File.Exists(this.MapFilePath);

        [JsonIgnore]
        public bool HasRouting => !string.IsNullOrEmpty(this.Id) && File.Exists(this.RoutingFilePath);

        /// <summary>
        /// True when either file is present, so a region with only a map counts as installed.
        /// </summary>
        [JsonIgnore]
        public bool IsInstalled => this.HasMap || this.HasRouting;

        /// <summary>
        /// Divides the byte sum by 1024 twice, e.g. 52428800 + 26214400 bytes gives 75.0.
        /// </summary>
        [JsonIgnore]
        public double TotalSizeMb => (this.MapSizeBytes + this.RoutingSizeBytes) / 1024d / 1024d;

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(this.DisplayName))
            {
                return this.DisplayName;
            }
            return this.Id ?? string.Empty;
        }
    }
}
