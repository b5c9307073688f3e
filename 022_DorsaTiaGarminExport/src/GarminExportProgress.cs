/*
 * Describes one progress event of an export: the stage, an optional percentage, byte counts and
 * tile counters. `GarminExportEta.Report` reads `Percent` first and falls back to `Bytes` and
 * `TotalBytes` when no percentage is given.
 */
namespace DorsaTia.GarminExport
{
    /// <summary>Ein Fortschritts-Schritt fuer die Fortschrittsanzeige.</summary>
    public sealed class GarminExportProgress
    {
        /// <summary>
        /// Stage, percentage, detail and byte counts are fixed at construction. The tile counters
        /// and the region key stay settable afterwards.
        /// </summary>
        public GarminExportProgress(GarminExportStage stage, double? percent,
            string detail = null, long bytes = 0, long totalBytes = 0)
        {
            Stage = stage;
            Percent = percent;
            Detail = detail;
            Bytes = bytes;
            TotalBytes = totalBytes;
        }

        public GarminExportStage Stage { get; }

        /// <summary>0..100 oder null bei unklarem Fortschritt.</summary>
        public double? Percent { get; }

        public string Detail { get; }

        /// <summary>Bisher verarbeitete Bytes.</summary>
        public long Bytes { get; }

        /// <summary>Erwartete Gesamtbytes, 0 wenn unbekannt.</summary>
        public long TotalBytes { get; }

        /// <summary>
        /// The tile counters and region key are not used by the time estimate.
        /// </summary>
        public int TilesDone { get; set; }
        public int TilesTotal { get; set; }
        public string RegionKey { get; set; }

        /// <summary>Kurzform fuer Protokolle.</summary>
        public override string ToString() =>
            Stage + " " + (Percent?.ToString("0") ?? "?") + "% " + Detail;
    }
}
