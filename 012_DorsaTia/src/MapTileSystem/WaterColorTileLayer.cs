/*
 * Foreground watercolor layer that fills in a default z/x/y .jpg template on the settings when
 * they have none, then gives a WaterColorTileSource that template with ApiKey appended.
 */
using System;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class WaterColorTileLayer : Microsoft.Maps.MapControl.WPF.MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public WaterColorTileLayer(CustomMapSettings settings)
        {
            if (string.IsNullOrEmpty(settings.UriFormat))
            {
                // The default stays on the caller's settings object.
                settings.UriFormat = "https://tiles.stadiamaps.com/tiles/stamen_watercolor/{z}/{x}/{y}.jpg";
            }
            TileSource = new WaterColorTileSource(settings);
            // TileSource must already be assigned, because the UriFormat setter dereferences it.
            // ApiKey is appended as-is.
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
