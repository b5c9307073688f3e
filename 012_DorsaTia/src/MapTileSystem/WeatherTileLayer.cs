/*
 * Builds OpenWeatherMap precipitation tiles from settings, defaulting the template when it is
 * empty, and keeps the final template, key included, on its tile source.
 */
using Microsoft.Maps.MapControl.WPF;
using System;
using DorsaTia.Contracts;
using DorsaTia.Models;
using DorsaTia.ViewModels;

namespace DorsaTia.MapTileSystem
{
    public class WeatherTileLayer : MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public WeatherTileLayer(CustomMapSettings settings)
        {
            if (string.IsNullOrEmpty(settings.UriFormat))
            {
                // The template ends with appid= so the key appended below completes the query.
                // This default is saved into the settings object.
                settings.UriFormat = "https://tile.openweathermap.org/map/precipitation_new/{z}/{x}/{y}.png?appid=";
            }

            TileSource = new WeatherTileSource(settings);
            // For example, the key abc gives ...png?appid=abc, and a null key leaves appid empty.
            UriFormat = settings.UriFormat + settings.ApiKey;
        }

        public string UriFormat { get => TileSource.UriFormat; set => TileSource.UriFormat = value; }
        ITileCacheHost ITileLayer.TileSource => TileSource as ITileCacheHost;
    }

    public class WeatherTileSource : TileSourceBase, ITileCacheHost
    {
        public WeatherTileSource(CustomMapSettings settings) : base(settings)
        {

        }
    }
}
