/*
 * Map mode whose tile layer is a GoogleMapsHybridTileLayer, built from the settings object the
 * base receives.
 */
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class GoogleMapsHybridMode : CustomMapModeBase, ICustomMapMode
    {
        public GoogleMapsHybridMode(CustomMapSettings settings) : base(settings)
        {
            TileLayer = new GoogleMapsHybridTileLayer(settings);
        }
    }
}
