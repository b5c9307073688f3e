using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class OfflineTileLayer : MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public OfflineTileLayer(CustomMapSettings settings)
        {
            // Any configured URL is overwritten, and the caller's settings object changes too;
            // offline tiles are never cached.
            settings.UriFormat = "offline://{z}/{x}/{y}.png";
            settings.CachingMode = MapCachingModeEnum.NoCaching;

            TileSource = new PmTilesTileSource(settings);
            UriFormat = settings.UriFormat;
        }

        /// <summary>
        /// Setzt die aktive Region im Archiv und passt das UriFormat an.
        /// </summary>
        public void ApplyConfiguration(OfflineMapsConfiguration configuration)
        {
            // Does nothing unless the source is a PM Tiles source.
            if (TileSource is not PmTilesTileSource pmTilesSource)
                return;

            // The region is set before the URL changes, so tiles requested under the new URL come
            // from the new region.
            pmTilesSource.SetRegion(configuration);

            // Eigenes UriFormat je Region.
            var regionId = configuration?.ActiveRegionId ?? "none";
            UriFormat = "offline://" + regionId + "/{z}/{x}/{y}.png";
        }

        /// <summary>
        /// Maximale Zoomstufe des PM Tiles Archivs, 0 wenn keines geladen ist.
        /// </summary>
        public int MaxZoom => (TileSource as PmTilesTileSource)?.MaxZoom ?? 0;

        /// <summary>
        /// Liefert die Abdeckung des PM Tiles Archivs.
        /// </summary>
        public bool TryGetCoverage(out double minLon, out double minLat, out double maxLon, out double maxLat)
        {
            if (TileSource is PmTilesTileSource pmTilesSource)
                return pmTilesSource.TryGetCoverage(out minLon, out minLat, out maxLon, out maxLat);

            minLon = minLat = maxLon = maxLat = 0d;
            return false;
        }

        public string UriFormat { get => TileSource.UriFormat; set => TileSource.UriFormat = value; }
        ITileCacheHost ITileLayer.TileSource => TileSource as ITileCacheHost;
    }
}
