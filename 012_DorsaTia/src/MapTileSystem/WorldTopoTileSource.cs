/*
 * Tile source for the topographic layer that reports caching as supported and leaves URI building
 * to TileSourceBase.
 */
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class WorldTopoTileSource : TileSourceBase, ITileCacheHost
    {
        public WorldTopoTileSource(CustomMapSettings settings) : base(settings)
        {

        }

        public override bool IsCachingSupported => true;
    }
}
