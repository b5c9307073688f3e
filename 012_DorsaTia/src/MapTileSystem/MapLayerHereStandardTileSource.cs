/*
 * Tile source with no logic of its own; it hands its settings to TileSourceBase.
 */
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
	public class MapLayerHereStandardTileSource : TileSourceBase
	{
		public MapLayerHereStandardTileSource(CustomMapSettings settings)
			: base(settings)
		{
		}
	}
}
