/*
 * Map mode whose tile layer is a WorldTileLayer, built from the settings object the base receives.
 */
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class WorldMapMode : CustomMapModeBase, ICustomMapMode
    {
        public WorldMapMode(CustomMapSettings settings) : base(settings)
        {
            TileLayer = new WorldTileLayer(settings);
        }
    }
}
