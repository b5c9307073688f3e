using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    /// <summary>
    /// Web service for NatGeo tiles.
    /// </summary>
    public class NatGeoTileSource : TileSourceBase, ITileCacheHost
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="settings">The setting to customize the tile source.</param>
        public NatGeoTileSource(CustomMapSettings settings)
            : base(settings)
        {

        }
    }
}
