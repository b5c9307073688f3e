/*
 * Uncached road tile layer that creates its own settings and source, and bakes the subscription
 * key into the template once at construction.
 */
using System;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Contracts;
using DorsaTia.Managers;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
	public class MapLayerAzureRoad : MapTileLayer, ITileLayer, IForegroundTileLayer
	{
		public MapLayerAzureRoad()
		{
			TileSource = new MapLayerAzureRoadTileSource(new CustomMapSettings { IsEnabled = true, CachingMode = MapCachingModeEnum.NoCaching});
			UriFormat = "https://atlas.microsoft.com/map/tile?api-version=2024-04-01&tilesetId=microsoft.base.road&zoom={z}&x={x}&y={y}&tileSize=256";
			// The getter reads the source's template, so the key is looked up by the bare template
			// and then appended.
			UriFormat += "&subscription-key=" + ApiKeyManager.Current.GetApiKeyByUrl(UriFormat);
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
