/*
 * Uncached road tile layer whose MapLayerGoogleRoadTileSource receives a template with culture,
 * zoom and tile placeholders. No key is added here, because the source attaches an auth token to
 * each tile address.
 */
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
	public class MapLayerGoogleRoad : MapTileLayer, ITileLayer, IForegroundTileLayer
	{
		public MapLayerGoogleRoad()
		{
			TileSource = new MapLayerGoogleRoadTileSource(new CustomMapSettings { IsEnabled = true, CachingMode = MapCachingModeEnum.NoCaching});
			UriFormat = "https://mapbackend.example/tiles/gr/{culture}/{z}/{x}/{y}";
		}

		public string UriFormat
		{
			get
			{
				return TileSource.UriFormat;
			}
			set
			{
				TileSource.UriFormat = value;
			}
		}

		ITileCacheHost ITileLayer.TileSource
		{
			get
			{
				return TileSource as ITileCacheHost;
			}
		}
	}
}
