/*
 * Foreground tile layer that stores a default z/x/y template on the settings when they have none,
 * then gives a GrayScaleTileSource that template with ApiKey appended.
 */
using System;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class GrayScaleTileLayer : Microsoft.Maps.MapControl.WPF.MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public GrayScaleTileLayer(CustomMapSettings settings)
        {
            if (string.IsNullOrEmpty(settings.UriFormat))
            {
                // The default is written back to the caller's settings object.
                settings.UriFormat = "http://a.basemaps.cartocdn.com/light_all/{z}/{x}/{y}.png";
            }

            TileSource = new GrayScaleTileSource(settings);
            // This follows the TileSource assignment because the setter writes through to
            // TileSource. ApiKey is appended with no separator.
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
