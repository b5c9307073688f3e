/*
 * Road tile layer whose fallback template, unlike HereRoadTileLayer's, carries no query string.
 * Tile addressing is delegated to a HereRoadPOIsTileSource through the forwarded UriFormat.
 */
using System;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
	public class HereRoadPOIsTileLayer : MapTileLayer, ITileLayer, IForegroundTileLayer
	{
		public HereRoadPOIsTileLayer(CustomMapSettings settings)
		{
			if (string.IsNullOrEmpty(settings.UriFormat))
			{
				settings.UriFormat = "https://maps.hereapi.com/v3/base/mc/{z}/{x}/{y}/png8";
			}

			// Must precede the UriFormat assignment, whose setter writes into TileSource.
			TileSource = new HereRoadPOIsTileSource(settings);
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
