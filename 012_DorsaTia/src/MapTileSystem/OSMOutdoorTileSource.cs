using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    /// <summary>
    /// Tile source for outdoor tiles. Address building comes from TileSourceBase.
    /// </summary>
    public class OSMOutdoorTileSource : TileSourceBase, ITileCacheHost
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="settings">The setting to customize the tile source.</param>
        public OSMOutdoorTileSource(CustomMapSettings settings)
            : base(settings)
        {

        }        
    }
}
