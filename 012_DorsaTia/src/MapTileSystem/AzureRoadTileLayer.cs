/*
 * Road tile layer that falls back to a built-in template when the settings lack one, and hands
 * tile addressing to an AzureRoadTileSource.
 */
using System;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
	public class AzureRoadTileLayer : MapTileLayer, ITileLayer, IForegroundTileLayer
	{
		public AzureRoadTileLayer(CustomMapSettings settings)
		{
			if (string.IsNullOrEmpty(settings.UriFormat))
			{
				settings.UriFormat = "https://atlas.microsoft.com/map/tile?api-version=2024-04-01&tilesetId=microsoft.base.road&zoom={z}&x={x}&y={y}&tileSize=256";
			}

			// Assigned first because the UriFormat setter below writes straight into TileSource.
			TileSource = new AzureRoadTileSource(settings);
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
