/*
 * Foreground traffic layer that supplies no default template. It passes the settings template with
 * ApiKey appended to a TrafficTileSource.
 */
using System;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class TrafficTileLayer : Microsoft.Maps.MapControl.WPF.MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public TrafficTileLayer(CustomMapSettings settings)
        {
            TileSource = new TrafficTileSource(settings);
            // If settings.UriFormat is empty, only ApiKey is left; if both are empty, the template
            // is empty.
            UriFormat = settings.UriFormat + settings.ApiKey;
        }

        public string UriFormat
        {
            get => TileSource.UriFormat;
            set => TileSource.UriFormat = value;
        }

        ITileCacheHost ITileLayer.TileSource => (ITileCacheHost)TileSource;
    }
}
