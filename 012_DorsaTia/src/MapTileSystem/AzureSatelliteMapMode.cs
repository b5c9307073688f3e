/*
 * Map mode whose tile layer is an AzureSatelliteTileLayer created from the settings it receives.
 */
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
	public class AzureSatelliteMapMode : CustomMapModeBase, ICustomMapMode
	{
		public AzureSatelliteMapMode(CustomMapSettings settings)
			: base(settings)
		{
			TileLayer = new AzureSatelliteTileLayer(settings);
		}
	}
}
