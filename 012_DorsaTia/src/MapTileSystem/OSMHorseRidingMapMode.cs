using Microsoft.Maps.MapControl.WPF;
using System;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    /// <summary>
    /// Map mode that shows riding trail tiles.
    /// </summary>
    public class OSMHorseRidingMapMode : CustomMapModeBase, ICustomMapMode
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public OSMHorseRidingMapMode(CustomMapSettings settings)
            : base(settings)
        {
            // The layer may write a default format into these settings.
            TileLayer = new OSMHorseRidingTileLayer(settings);
        }
    }

    /// <summary>
    /// Tile layer for riding trail tiles. A configured format overrides the default.
    /// </summary>
    public class OSMHorseRidingTileLayer : MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public OSMHorseRidingTileLayer(CustomMapSettings settings)
        {
            // The default applies only when no format is configured.
            if(string.IsNullOrEmpty(settings.UriFormat))
            {
                settings.UriFormat = "https://tile.waymarkedtrails.org/riding/{z}/{x}/{y}.png";
            }

            TileSource = new OSMHorseRidingTileSource(settings);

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
