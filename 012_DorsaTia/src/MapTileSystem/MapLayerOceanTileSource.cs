/*
 * Tile source for the ocean layer; it adds nothing to TileSourceBase.
 */
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class MapLayerOceanTileSource : TileSourceBase, ITileCacheHost
    {
        public MapLayerOceanTileSource(CustomMapSettings settings) : base(settings)
        {
        }
    }
}
