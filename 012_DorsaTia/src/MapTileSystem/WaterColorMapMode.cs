/*
 * Map mode whose tile layer is a WaterColorTileLayer, built from the settings object the base
 * receives.
 */
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class WaterColorMapMode : CustomMapModeBase, ICustomMapMode
    {
        public WaterColorMapMode(CustomMapSettings settings) : base(settings)
        {
            TileLayer = new WaterColorTileLayer(settings);
        }
    }
}
