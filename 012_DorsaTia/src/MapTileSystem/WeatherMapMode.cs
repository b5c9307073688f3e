/*
 * A map mode whose own layer comes from WeatherTileLayer, built from the settings this mode also
 * keeps.
 */
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class WeatherMapMode : CustomMapModeBase, ICustomMapMode
    {
        public WeatherMapMode(CustomMapSettings settings) : base(settings)
        {
            TileLayer = new WeatherTileLayer(settings);
        }
    }
}
