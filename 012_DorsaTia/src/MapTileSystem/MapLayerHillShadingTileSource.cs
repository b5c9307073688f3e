/*
 * Tile source for the hill-shading layer; all of its behaviour comes from TileSourceBase.
 */
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class MapLayerHillShadingTileSource : TileSourceBase, ITileCacheHost
    {
        public MapLayerHillShadingTileSource(CustomMapSettings settings) : base(settings)
        {
        }
    }
}
