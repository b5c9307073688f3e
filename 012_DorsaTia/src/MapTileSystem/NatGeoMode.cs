using Microsoft.Maps.MapControl.WPF;
using System;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    /// <summary>
    /// Map mode that shows NatGeo tiles.
    /// </summary>
    public class NatGeoMapMode : CustomMapModeBase, ICustomMapMode
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public NatGeoMapMode(CustomMapSettings settings)
            : base(settings)
        {
            // The layer may fill in a default format on the shared settings.
            TileLayer = new NatGeoTileLayer(settings);
        }
    }

    /// <summary>
    /// Tile layer for NatGeo tiles. The default format uses {z}/{y}/{x}, so y comes before x.
    /// </summary>
    public class NatGeoTileLayer : MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public NatGeoTileLayer(CustomMapSettings settings)
        {
            // A configured format is kept, and the default applies only when none is set.
            if(string.IsNullOrEmpty(settings.UriFormat))
            {
                settings.UriFormat = "http://server.arcgisonline.com/ArcGIS/rest/services/NatGeo_World_Map/MapServer/tile/{z}/{y}/{x}.png";
            }

            TileSource = new NatGeoTileSource(settings);

            // ApiKey is appended to the raw format. A null or empty key leaves the format
            // unchanged.
            UriFormat = settings.UriFormat + settings.ApiKey;
        }

        /// <summary>
        /// The Uri format.
        /// It has to be defined in the tile layer not the tile source.
        /// </summary>
        public string UriFormat
        {
            // This forwards to the tile source, which holds the format.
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
