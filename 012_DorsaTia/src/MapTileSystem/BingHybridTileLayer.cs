/*
 * Foreground tile layer that writes a default quadkey template into the settings when they have
 * none, then hands that template, with the API key appended, to a BingHybridTileSource.
 */
using System;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class BingHybridTileLayer : Microsoft.Maps.MapControl.WPF.MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public BingHybridTileLayer(CustomMapSettings settings)
        {
            if (string.IsNullOrEmpty(settings.UriFormat))
            {
                // This writes into the caller's settings object, so the default stays on it after
                // construction.
                settings.UriFormat = "http://ecn.t3.tiles.virtualearth.net/tiles/a{q}.jpeg?g=1";
            }
            TileSource = new BingHybridTileSource(settings);
            // This must run after TileSource is assigned, because the setter writes through to it.
            // ApiKey is appended as-is, with no separator.
            UriFormat = settings.UriFormat + settings.ApiKey;
        }

        public string UriFormat
        {
            get => TileSource.UriFormat;
            set => TileSource.UriFormat = value;
        }

        /// <summary>
        /// The cast succeeds only while TileSource holds a source that implements ITileCacheHost,
        /// as the one set in the constructor does.
        /// </summary>
        ITileCacheHost ITileLayer.TileSource => (ITileCacheHost)TileSource;
    }
}
