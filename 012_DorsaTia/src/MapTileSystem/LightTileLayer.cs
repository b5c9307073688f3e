/*
 * Foreground tile layer that stores a default z/x/y template on the settings when they have none,
 * then gives a LightTileSource that template with ApiKey appended.
 */
using System;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class LightTileLayer : Microsoft.Maps.MapControl.WPF.MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public LightTileLayer(CustomMapSettings settings)
        {
            if (string.IsNullOrEmpty(settings.UriFormat))
            {
                // The caller's settings object keeps this default after construction.
                settings.UriFormat = "https://1.basemaps.cartocdn.com/rastertiles/voyager/{z}/{x}/{y}.png";
            }
            TileSource = new LightTileSource(settings);
            // TileSource must already be set, since the UriFormat setter writes into it. ApiKey is
            // concatenated as-is.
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
