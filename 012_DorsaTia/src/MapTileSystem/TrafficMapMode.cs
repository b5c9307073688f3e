/*
 * Map mode whose tile layer is a TrafficTileLayer, built from the settings object the base
 * receives.
 */
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class TrafficMapMode : CustomMapModeBase, ICustomMapMode
    {
        public TrafficMapMode(CustomMapSettings settings) : base(settings)
        {
            TileLayer = new TrafficTileLayer(settings);
        }
    }
}
