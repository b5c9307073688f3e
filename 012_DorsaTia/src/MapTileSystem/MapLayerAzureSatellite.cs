/*
 * Uncached imagery tile layer that sets up its own settings and a
 * MapLayerAzureSatelliteTileSource. It writes the subscription key into the template when
 * constructed, so the key is part of the stored text.
 */
using System;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Contracts;
using DorsaTia.Managers;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
	public class MapLayerAzureSatellite : MapTileLayer, ITileLayer, IForegroundTileLayer
	{
		public MapLayerAzureSatellite()
		{
			// TileSource is set before UriFormat, since both UriFormat accessors go through it.
			TileSource = new MapLayerAzureSatelliteTileSource(new CustomMapSettings { IsEnabled = true, CachingMode = MapCachingModeEnum.NoCaching});
			UriFormat = "https://atlas.microsoft.com/map/tile?api-version=2024-04-01&tilesetId=microsoft.imagery&zoom={z}&x={x}&y={y}";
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
