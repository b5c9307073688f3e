/*
 * Map mode whose tile layer is an AzureRoadTileLayer built from the same settings.
 */
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
	public class AzureRoadMapMode : CustomMapModeBase, ICustomMapMode
	{
		public AzureRoadMapMode(CustomMapSettings settings)
			: base(settings)
		{
			TileLayer = new AzureRoadTileLayer(settings);
		}
	}
}
