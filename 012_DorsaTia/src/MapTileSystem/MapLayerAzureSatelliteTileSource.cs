/*
 * Tile source that adds nothing to TileSourceBase beyond forwarding its settings.
 */
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
	public class MapLayerAzureSatelliteTileSource : TileSourceBase
	{
		public MapLayerAzureSatelliteTileSource(CustomMapSettings settings)
			: base(settings)
		{
		}
	}
}
