/*
 * Map mode whose tile layer is an AzureSatelliteNoLabelsTileLayer created from the settings it
 * receives.
 */
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
	public class AzureSatelliteNoLabelsMapMode : CustomMapModeBase, ICustomMapMode
	{
		public AzureSatelliteNoLabelsMapMode(CustomMapSettings settings)
			: base(settings)
		{
			TileLayer = new AzureSatelliteNoLabelsTileLayer(settings);
		}
	}
}
