/*
 * Uncached topographic tile layer that creates its own MapLayerHereStandardTileSource and stores a
 * template with the API key already attached.
 */
using System;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Contracts;
using DorsaTia.Managers;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
	public class MapLayerHereStandard : MapTileLayer, ITileLayer, IForegroundTileLayer
	{
		public MapLayerHereStandard()
		{
			TileSource = new MapLayerHereStandardTileSource(new CustomMapSettings { IsEnabled = true, CachingMode = MapCachingModeEnum.NoCaching});
			UriFormat = "https://image.maps.hereapi.com//v3/base/mc/{z}/{x}/{y}/png8?style=topo.day";
			// The template already has a "?style=" query, so the key is joined with "&"; the
			// lookup uses the keyless template.
			UriFormat += "&apiKey=" + ApiKeyManager.Current.GetApiKeyByUrl(UriFormat);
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
