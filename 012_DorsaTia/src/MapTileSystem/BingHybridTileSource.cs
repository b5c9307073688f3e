/*
 * Tile source for the Bing hybrid layer; all of its behaviour comes from TileSourceBase.
 */
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class BingHybridTileSource : TileSourceBase, ITileCacheHost
    {
        public BingHybridTileSource(CustomMapSettings settings) : base(settings)
        {
        }
    }
}
