/*
 * Foreground layer with its own enabled, non-caching settings and a fixed template. The template
 * puts y before x in the path and requests .jpg tiles, with no API key.
 */
using System;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class MapLayerHillShading : Microsoft.Maps.MapControl.WPF.MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public MapLayerHillShading()
        {
            TileSource = new MapLayerHillShadingTileSource(new CustomMapSettings() { IsEnabled = true, CachingMode = MapCachingModeEnum.NoCaching });
            // This must follow the TileSource assignment, because the setter writes into
            // TileSource.
            UriFormat = "https://server.arcgisonline.com/ArcGIS/rest/services/Canvas/World_Light_Gray_Base/MapServer/tile/{z}/{y}/{x}.jpg";
        }

        public string UriFormat
        {
            get => TileSource.UriFormat;
            set => TileSource.UriFormat = value;
        }

        /// <summary>
        /// The cast holds only while TileSource is a source implementing ITileCacheHost.
        /// </summary>
        ITileCacheHost ITileLayer.TileSource => (ITileCacheHost)TileSource;
    }
}
