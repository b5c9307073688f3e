/*
 * Foreground ocean layer that creates its own enabled, non-caching settings and uses a fixed z/y/x
 * template with no API key.
 */
using System;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class MapLayerOcean : Microsoft.Maps.MapControl.WPF.MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public MapLayerOcean()
        {
            TileSource = new MapLayerOceanTileSource(new CustomMapSettings() { IsEnabled = true, CachingMode = MapCachingModeEnum.NoCaching });
            // The path orders the placeholders z, then y, then x.
            UriFormat = "https://services.arcgisonline.com/ArcGIS/rest/services/Ocean/World_Ocean_Base/MapServer/tile/{z}/{y}/{x}";
        }

        public string UriFormat
        {
            get => TileSource.UriFormat;
            set => TileSource.UriFormat = value;
        }

        /// <summary>
        /// The cast throws if TileSource is later swapped for a source that does not implement
        /// ITileCacheHost.
        /// </summary>
        ITileCacheHost ITileLayer.TileSource => (ITileCacheHost)TileSource;
    }
}
