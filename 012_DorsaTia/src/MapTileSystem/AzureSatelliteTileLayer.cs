/*
 * Tile layer that, when the settings give no template, uses a labelled road template with a fixed
 * language and view. It then delegates addressing to an AzureSatelliteTileSource.
 */
using System;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
	public class AzureSatelliteTileLayer : MapTileLayer, ITileLayer, IForegroundTileLayer
	{
		public AzureSatelliteTileLayer(CustomMapSettings settings)
		{
			if (string.IsNullOrEmpty(settings.UriFormat))
			{
				settings.UriFormat = "https://atlas.microsoft.com/map/tile?api-version=2024-04-01&tilesetId=microsoft.base.labels.road&zoom={z}&x={x}&y={y}&tileSize=256&language=de&view=Unified";
			}

			TileSource = new AzureSatelliteTileSource(settings);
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

		/// <summary>
		/// Exposes the source through ITileLayer; the as cast yields null if the source is not an
		/// ITileCacheHost.
		/// </summary>
		ITileCacheHost ITileLayer.TileSource
		{
			get
			{
				return TileSource as ITileCacheHost;
			}
		}
	}
}
