/*
 * Foreground imagery layer that creates its own enabled, non-caching settings and uses a fixed
 * z/y/x template with no API key.
 */
using System;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class MapLayerWorld : Microsoft.Maps.MapControl.WPF.MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public MapLayerWorld()
        {
            // The settings object is private to this layer, so CachingMode here cannot be changed
            // through shared settings.
            TileSource = new MapLayerWorldTileSource(new CustomMapSettings() { IsEnabled = true, CachingMode = MapCachingModeEnum.NoCaching });
            UriFormat = "https://server.arcgisonline.com/ArcGIS/rest/services/World_Imagery/MapServer/tile/{z}/{y}/{x}";
        }

        public string UriFormat
        {
            get => TileSource.UriFormat;
            set => TileSource.UriFormat = value;
        }

        /// <summary>
        /// The cast holds only while TileSource implements ITileCacheHost.
        /// </summary>
        ITileCacheHost ITileLayer.TileSource => (ITileCacheHost)TileSource;
    }
}
