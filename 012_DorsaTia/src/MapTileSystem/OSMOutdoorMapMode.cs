using Microsoft.Maps.MapControl.WPF;
using System;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    /// <summary>
    /// Map mode that shows outdoor tiles.
    /// </summary>
    public class OSMOutdoorMapMode : CustomMapModeBase, ICustomMapMode
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public OSMOutdoorMapMode(CustomMapSettings settings)
            : base(settings)
        {
            // The layer may write a default format into these settings.
            TileLayer = new OSMOutdoorTileLayer(settings);
        }
    }

    /// <summary>
    /// Tile layer for outdoor tiles. A configured format overrides the default.
    /// </summary>
    public class OSMOutdoorTileLayer : MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public OSMOutdoorTileLayer(CustomMapSettings settings)
        {
            // The default applies only when no format is configured.
            if(string.IsNullOrEmpty(settings.UriFormat))
            {
                settings.UriFormat = "https://api.maptiler.com/maps/outdoor/256/{z}/{x}/{y}.png";
            }

            TileSource = new OSMOutdoorTileSource(settings);

            // ApiKey is appended to the end as is, so a key that needs a query parameter must
            // include its own prefix.
            UriFormat = settings.UriFormat + settings.ApiKey;
        }

        /// <summary>
        /// The Uri format.
        /// It has to be defined in the tile layer not the tile source.
        /// </summary>
        public string UriFormat
        {
            // This forwards to the tile source.
            get { return TileSource.UriFormat; }
            set { TileSource.UriFormat = value; }
        }

        /// <summary>
        /// A method to get the cache host.
        /// </summary>
        ITileCacheHost ITileLayer.TileSource
        {  // That's a little bit ugly, but works in MapControl classes
            // The cast relies on the tile source implementing ITileCacheHost.
            get { return (ITileCacheHost)TileSource; }
        }

    }
}
