/*
 * Map mode whose tile layer is a TransportationTileLayer, built from the settings object the base
 * receives.
 */
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class TransportationMapMode : CustomMapModeBase, ICustomMapMode
    {
        public TransportationMapMode(CustomMapSettings settings) : base(settings)
        {
            TileLayer = new TransportationTileLayer(settings);
        }
    }
}
