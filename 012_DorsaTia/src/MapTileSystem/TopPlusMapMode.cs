/*
 * A map mode whose own layer comes from TopPlusTileLayer, built from the settings this mode also
 * keeps.
 */
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class TopPlusMapMode : CustomMapModeBase, ICustomMapMode
    {
        public TopPlusMapMode(CustomMapSettings settings) : base(settings)
        {
            TileLayer = new TopPlusTileLayer(settings);
        }
    }

}
