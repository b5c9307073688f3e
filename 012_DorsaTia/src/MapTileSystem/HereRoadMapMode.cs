/*
 * Map mode whose tile layer is a HereRoadTileLayer built from the given settings.
 */
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
	public class HereRoadMapMode : CustomMapModeBase, ICustomMapMode
	{
		public HereRoadMapMode(CustomMapSettings settings)
			: base(settings)
		{
			TileLayer = new HereRoadTileLayer(settings);
		}
	}
}
