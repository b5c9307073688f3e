/*
 * Map mode whose tile layer is a DarkTileLayer, built from the same settings object the base
 * receives.
 */
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class DarkMapMode : CustomMapModeBase, ICustomMapMode
    {
        public DarkMapMode(CustomMapSettings settings) : base(settings)
        {
            TileLayer = new DarkTileLayer(settings);
        }
    }
}
