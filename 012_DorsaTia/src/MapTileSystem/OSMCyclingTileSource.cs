using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    /// <summary>
    /// Tile source for cycling tiles. All address building comes from TileSourceBase.
    /// </summary>
    public class OSMCyclingTileSource : TileSourceBase, ITileCacheHost
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="settings">The setting to customize the tile source.</param>
        public OSMCyclingTileSource(CustomMapSettings settings)
            : base(settings)
        {

        }
    }
}
