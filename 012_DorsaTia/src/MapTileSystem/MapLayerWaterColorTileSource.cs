/*
 * Tile source for the fixed watercolor layer; its behaviour comes from TileSourceBase.
 */
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class MapLayerWaterColorTileSource : TileSourceBase, ITileCacheHost
    {
        public MapLayerWaterColorTileSource(CustomMapSettings settings) : base(settings)
        {
        }
    }
}
