using Microsoft.Maps.MapControl.WPF;
using System;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    /// <summary>
    /// Map mode that shows topographic tiles.
    /// </summary>
    public class OSMTopoMapMode : CustomMapModeBase, ICustomMapMode
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public OSMTopoMapMode(CustomMapSettings settings)
            : base(settings)
        {
            // The layer may write a default format into these settings.
            TileLayer = new OSMTopoTileLayer(settings);
        }
    }

    /// <summary>
    /// Tile layer for topographic tiles. A configured format overrides the default.
    /// </summary>
    public class OSMTopoTileLayer : MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public OSMTopoTileLayer(CustomMapSettings settings)
        {
            // The default applies only when no format is configured.
            if(string.IsNullOrEmpty(settings.UriFormat))
            {
                settings.UriFormat = "https://tile.opentopomap.org/{z}/{x}/{y}.png";
            }

            TileSource = new OSMTopoTileSource(settings);

            // ApiKey is appended as is. A null or empty key adds nothing.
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
