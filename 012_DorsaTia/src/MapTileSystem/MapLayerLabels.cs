/*
 * Foreground labels layer with its own enabled, non-caching settings. Its fixed template uses the
 * {quadkey} placeholder rather than x, y and z.
 */
using System;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class MapLayerLabels : Microsoft.Maps.MapControl.WPF.MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public MapLayerLabels()
        {
            TileSource = new MapLayerLabelsTileSource(new CustomMapSettings() { IsEnabled = true, CachingMode = MapCachingModeEnum.NoCaching });
            // The template names a market in its query string, and no API key is appended.
            UriFormat = "http://ecn.t2.tiles.virtualearth.net/tiles/ho{quadkey}?g=671&mkt=en-US";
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
