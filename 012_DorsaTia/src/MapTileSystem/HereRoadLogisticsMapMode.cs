/*
 * Map mode that hands its settings to the base class and installs a road logistics tile layer
 * built from those same settings.
 */
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    /// <summary>This implements HereMapRoadLogisticsMode</summary>
    public class HereRoadLogisticsMapMode : CustomMapModeBase, ICustomMapMode
    {
        public HereRoadLogisticsMapMode(CustomMapSettings settings) : base(settings)
        {
            TileLayer = new HereRoadLogisticsTileLayer(settings);
        }
    }
}
