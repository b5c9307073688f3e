/*
 * Produces the address of one tile for the satellite map mode. The template gets
 * "&subscription-key=" plus a key that ApiKeyManager chooses by template, and then its
 * placeholders are filled. CachingMode picks between the plain address and one from TileCache.
 * Failures are traced and give null.
 */
using System;
using System.Diagnostics;
using DorsaTia.Contracts;
using DorsaTia.Managers;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
	public class AzureSatelliteTileSource : TileSourceBase
	{
		public AzureSatelliteTileSource(CustomMapSettings settings)
			: base(settings)
		{
		}

		public override Uri GetUri(int x, int y, int zoomLevel)
		{
			try
			{
				if (string.IsNullOrEmpty(UriFormat))
				{
					return null;
				}

				Uri azureUri = null;
				// With x=3, y=5 and zoom 4, "zoom={z}&x={x}&y={y}" becomes "zoom=4&x=3&y=5", and
				// the key stays at the end.
				string uriFormat = UriFormat + "&subscription-key=" + ApiKeyManager.Current.GetApiKeyByUrl(UriFormat);
				if (uriFormat.Contains("${x}"))
				{
					azureUri = new Uri(uriFormat.Replace("${x}", x.ToString())
						.Replace("${y}", y.ToString())
						.Replace("${z}", zoomLevel.ToString()));
				}
				else if (uriFormat.Contains("{x}"))
				{
					azureUri = new Uri(uriFormat.Replace("{x}", x.ToString())
						.Replace("{y}", y.ToString())
						.Replace("{z}", zoomLevel.ToString()));
				}
				else if (uriFormat.Contains("{q}"))
				{
					// Quadkey forms use uriFormat and so carry the key.
					azureUri = new Uri(uriFormat.Replace("{q}", TileSystem.TileXYToQuadKey(x, y, zoomLevel)));
				}
				else if (uriFormat.Contains("{quadkey}"))
				{
					azureUri = new Uri(uriFormat.Replace("{quadkey}", TileSystem.TileXYToQuadKey(x, y, zoomLevel)));

				}

				switch (CachingMode)
				{
					case MapCachingModeEnum.WhenTileIsRequested:
						// The folder is set before each cache call since TileCache.Current is one
						// shared instance.
						TileCache.Current.CacheFolder = CacheFolderPath;
						return TileCache.Current.GetCachedImageUri(azureUri);
					case MapCachingModeEnum.FullBackgroundCaching:
						TileCache.Current.CacheFolder = CacheFolderPath;
						return TileCache.Current.GetImageUriAndDownloadAsync(azureUri);
					default:
						return azureUri;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("AzureSatelliteTileSource.GetUri failed: {0}", ex), "Error");
			}

			return null;
		}
	}
}
