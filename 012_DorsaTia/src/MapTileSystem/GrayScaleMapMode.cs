/*
 * Map mode whose tile layer is a GrayScaleTileLayer, built from the settings object the base
 * receives.
 */
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class GrayScaleMapMode : CustomMapModeBase, ICustomMapMode
    {
        public GrayScaleMapMode(CustomMapSettings settings) : base(settings)
        {
            TileLayer = new GrayScaleTileLayer(settings);
        }
    }
}
