/*
 * Map mode whose tile layer is a HereRoadPOIsTileLayer built from the given settings.
 */
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
	public class HereRoadPOIsMapMode : CustomMapModeBase, ICustomMapMode
	{
		public HereRoadPOIsMapMode(CustomMapSettings settings)
			: base(settings)
		{
			TileLayer = new HereRoadPOIsTileLayer(settings);
		}
	}
}
