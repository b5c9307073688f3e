/*
 * Foreground layer that needs no settings: it builds its own enabled, non-caching settings and
 * uses a fixed dark z/x/y template with no API key.
 */
using System;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class MapLayerDark : Microsoft.Maps.MapControl.WPF.MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public MapLayerDark()
        {
            // A fresh settings object is created here, so nothing outside this layer shares it.
            TileSource = new MapLayerDarkTileSource(new CustomMapSettings() { IsEnabled = true, CachingMode = MapCachingModeEnum.NoCaching });
            UriFormat = "http://a.basemaps.cartocdn.com/dark_all/{z}/{x}/{y}.png";
        }

        public string UriFormat
        {
            get => TileSource.UriFormat;
            set => TileSource.UriFormat = value;
        }

        /// <summary>
        /// The cast holds because the constructor assigns a source that implements ITileCacheHost.
        /// </summary>
        ITileCacheHost ITileLayer.TileSource => (ITileCacheHost)TileSource;
    }
}
