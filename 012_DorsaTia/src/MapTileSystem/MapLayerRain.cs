/*
 * Supplies an OpenWeatherMap precipitation overlay. The layer owns a tile source with caching
 * switched off, and UriFormat forwards to the template stored on that source.
 */
using Microsoft.Maps.MapControl.WPF;
using System;
using DorsaTia.Contracts;
using DorsaTia.Managers;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class MapLayerRain : MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public MapLayerRain()
        {
            TileSource = new MapLayerRainTileSource(new CustomMapSettings { IsEnabled = true, CachingMode = MapCachingModeEnum.NoCaching });
            // This must follow the TileSource assignment, because the setter writes to the source.
            // No key parameter is added here.
            UriFormat = "https://tile.openweathermap.org/map/precipitation_new/{z}/{x}/{y}.png";
        }

        public string UriFormat { get => TileSource.UriFormat; set => TileSource.UriFormat = value; }
        ITileCacheHost ITileLayer.TileSource => TileSource as ITileCacheHost;
    }

    public class MapLayerRainTileSource : TileSourceBase, ITileCacheHost
    {
        public MapLayerRainTileSource(CustomMapSettings settings) : base(settings)
        {

        }
    }
}
