using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    /// <summary>
    /// Tile source for topographic tiles. Address building comes from TileSourceBase.
    /// </summary>
    public class OSMTopoTileSource : TileSourceBase, ITileCacheHost
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="settings">The setting to customize the tile source.</param>
        public OSMTopoTileSource(CustomMapSettings settings)
            : base(settings)
        {

        }

        /// <summary>
        /// This source reports caching support, unlike the sources that do not override this
        /// property.
        /// </summary>
        public override bool IsCachingSupported { get { return true; } }

    }
}
