/*
 * Tile source for the fixed dark layer; it adds nothing to TileSourceBase.
 */
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class MapLayerDarkTileSource : TileSourceBase, ITileCacheHost
    {
        public MapLayerDarkTileSource(CustomMapSettings settings) : base(settings)
        {
        }
    }
}
