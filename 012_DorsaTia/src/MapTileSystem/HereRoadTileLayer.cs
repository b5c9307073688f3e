/*
 * Road tile layer whose fallback template switches points of interest off through its features
 * query option. Tile addressing is delegated to a HereRoadTileSource through the forwarded
 * UriFormat.
 */
using System;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
	public class HereRoadTileLayer : MapTileLayer, ITileLayer, IForegroundTileLayer
	{
		public HereRoadTileLayer(CustomMapSettings settings)
		{
			if (string.IsNullOrEmpty(settings.UriFormat))
			{
				settings.UriFormat = "https://maps.hereapi.com/v3/base/mc/{z}/{x}/{y}/png8?features=pois:disabled";
			}

			TileSource = new HereRoadTileSource(settings);
			// Template and ApiKey text are concatenated with nothing in between.
			UriFormat = settings.UriFormat + settings.ApiKey;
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
