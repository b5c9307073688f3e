namespace DorsaTia.GarminExport
{
    /// <summary>
    /// Everything needed to produce one map file. The file name and the map
    /// name are derived from RegionKey and RegionDisplayName, not set freely.
    /// </summary>
    public sealed class GarminMapRequest
    {
        /// <summary>
        /// Region designation (e.g. "DE", "FR"). Used for the file name and
        /// the region lookup.
        /// </summary>
        public string RegionKey { get; set; } = "";

        /// <summary>
        /// Display name of the region. Used as the map name.
        /// </summary>
        public string RegionDisplayName { get; set; } = "";

        /// <summary>
        /// Maximum Java heap in MB for the mkgmap/splitter call.
        /// </summary>
        public int JavaMaxHeapMb { get; set; } = 3072;

        /// <summary>
        /// The TYP style applied to the map.
        /// Null means the default Garmin TYP embedded by mkgmap.
        /// </summary>
        public GarminTypStyle Style { get; set; }

        /// <summary>
        /// The map density level. Standard leaves the build key unchanged.
        /// </summary>
        public GarminMapQuality Quality { get; set; } = GarminMapQuality.Standard;

        /// <summary>
        /// Geofabrik-schema bounds [minlon, minlat, maxlon, maxlat], or null. Must
        /// be the bounds the extract(s) were actually fetched with.
        /// </summary>
        public double[] Bounds { get; set; }
    }
}
