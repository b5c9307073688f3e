/*
 * Supplies an OpenWeatherMap cloud overlay. The layer owns a tile source with caching switched
 * off, and UriFormat reads and writes the template stored on that source.
 */
using Microsoft.Maps.MapControl.WPF;
using System;
using DorsaTia.Contracts;
using DorsaTia.Managers;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class MapLayerClouds : MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public MapLayerClouds()
        {
            TileSource = new MapLayerCloudsTileSource(new CustomMapSettings { IsEnabled = true, CachingMode = MapCachingModeEnum.NoCaching });
            // This is set after TileSource exists, because the property writes through to it. The
            // template carries no key parameter.
            UriFormat = "https://tile.openweathermap.org/map/clouds_new/{z}/{x}/{y}.png";
        }

        public string UriFormat { get => TileSource.UriFormat; set => TileSource.UriFormat = value; }
        ITileCacheHost ITileLayer.TileSource => TileSource as ITileCacheHost;
    }

    public class MapLayerCloudsTileSource : TileSourceBase, ITileCacheHost
    {
        public MapLayerCloudsTileSource(CustomMapSettings settings) : base(settings)
        {

        }
    }
}
