/*
 * A map mode whose own layer comes from MichelinTileLayer, built from the same settings this mode
 * keeps.
 */
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class MichelinMapMode : CustomMapModeBase, ICustomMapMode
    {
        public MichelinMapMode(CustomMapSettings settings) : base(settings)
        {
            TileLayer = new MichelinTileLayer(settings);
        }
    }
}
