/*
 * Tile source for the traffic layer; it adds nothing to TileSourceBase.
 */
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class TrafficTileSource : TileSourceBase, ITileCacheHost
    {
        public TrafficTileSource(CustomMapSettings settings) : base(settings)
        {
        }
    }
}
