/*
 * Foreground tile layer that fills in a default z/x/y template when the settings carry none, then
 * gives a DarkTileSource the template with ApiKey appended.
 */
using System;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class DarkTileLayer : Microsoft.Maps.MapControl.WPF.MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public DarkTileLayer(CustomMapSettings settings)
        {
            if (string.IsNullOrEmpty(settings.UriFormat))
            {
                // The default is stored on the caller's settings object, not only on this layer.
                settings.UriFormat = "http://a.basemaps.cartocdn.com/dark_all/{z}/{x}/{y}.png";
            }
            TileSource = new DarkTileSource(settings);
            // The source must exist first, because the UriFormat setter dereferences TileSource.
            UriFormat = settings.UriFormat + settings.ApiKey;
        }

        public string UriFormat
        {
            get => TileSource.UriFormat;
            set => TileSource.UriFormat = value;
        }

        /// <summary>
        /// The cast throws InvalidCastException if TileSource is ever replaced by a source that
        /// does not implement ITileCacheHost.
        /// </summary>
        ITileCacheHost ITileLayer.TileSource => (ITileCacheHost)TileSource;
    }
}
