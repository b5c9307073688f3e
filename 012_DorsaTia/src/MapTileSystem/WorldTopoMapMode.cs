/*
 * Map mode whose tile layer is a WorldTopoTileLayer, built from the settings object the base
 * receives.
 */
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class WorldTopoMapMode : CustomMapModeBase, ICustomMapMode
    {
        public WorldTopoMapMode(CustomMapSettings settings) : base(settings)
        {
            TileLayer = new WorldTopoTileLayer(settings);
        }
    }
}
