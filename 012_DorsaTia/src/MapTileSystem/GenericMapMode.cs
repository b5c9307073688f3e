/*
 * Map mode whose tile layer is a GenericTileLayer, built from the settings object the base
 * receives.
 */
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class GenericMapMode : CustomMapModeBase, ICustomMapMode
    {
        public GenericMapMode(CustomMapSettings settings) : base(settings)
        {
            TileLayer = new GenericTileLayer(settings);
        }
    }
}
