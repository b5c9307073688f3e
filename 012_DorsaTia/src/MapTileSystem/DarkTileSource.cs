/*
 * Tile source for the dark layer; it adds nothing to TileSourceBase.
 */
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class DarkTileSource : TileSourceBase, ITileCacheHost
    {
        public DarkTileSource(CustomMapSettings settings) : base(settings)
        {
        }
    }
}
