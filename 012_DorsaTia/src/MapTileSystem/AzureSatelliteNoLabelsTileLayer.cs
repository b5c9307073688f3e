/*
 * Imagery tile layer that uses a built-in template when the settings have none. It forwards its
 * UriFormat to an AzureSatelliteNoLabelsTileSource, which builds each tile address.
 */
using System;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
	public class AzureSatelliteNoLabelsTileLayer : MapTileLayer, ITileLayer, IForegroundTileLayer
	{
		public AzureSatelliteNoLabelsTileLayer(CustomMapSettings settings)
		{
			if (string.IsNullOrEmpty(settings.UriFormat))
			{
				settings.UriFormat = "https://atlas.microsoft.com/map/tile?api-version=2024-04-01&tilesetId=microsoft.imagery&zoom={z}&x={x}&y={y}";
			}

			TileSource = new AzureSatelliteNoLabelsTileSource(settings);
			// The stored template is the configured one followed directly by the settings' ApiKey
			// text.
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
