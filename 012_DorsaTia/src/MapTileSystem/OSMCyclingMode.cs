using Microsoft.Maps.MapControl.WPF;
using System;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    /// <summary>
    /// Map mode that shows cycling tiles.
    /// </summary>
    public class OSMCyclingMapMode : CustomMapModeBase, ICustomMapMode
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public OSMCyclingMapMode(CustomMapSettings settings)
            : base(settings)
        {
            // The layer may write a default format into these settings.
            TileLayer = new OSMCyclingTileLayer(settings);
        }
    }

    /// <summary>
    /// Tile layer for cycling tiles. A configured format overrides the default.
    /// </summary>
    public class OSMCyclingTileLayer : MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public OSMCyclingTileLayer(CustomMapSettings settings)
        {
            // The default applies only when no format is configured.
            if(string.IsNullOrEmpty(settings.UriFormat))
            {
                settings.UriFormat = "https://a.tile-cyclosm.openstreetmap.fr/cyclosm/{z}/{x}/{y}.png";
            }

            TileSource = new OSMCyclingTileSource(settings);

            // ApiKey is appended to the end of the format as given. Nothing is added when it is
            // null or empty.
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
