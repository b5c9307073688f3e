/*
 * Map mode whose tile layer is a LightTileLayer, built from the settings object the base receives.
 */
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class LightMapMode : CustomMapModeBase, ICustomMapMode
    {
        public LightMapMode(CustomMapSettings settings) : base(settings)
        {
            TileLayer = new LightTileLayer(settings);
        }
    }
}
