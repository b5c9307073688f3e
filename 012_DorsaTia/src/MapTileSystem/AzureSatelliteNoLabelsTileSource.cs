/*
 * Builds imagery tile addresses from the template. A subscription key, looked up by the template,
 * is appended, and x, y and zoom or a quadkey are substituted. CachingMode then decides whether
 * the remote address or a cache-backed one from TileCache is returned. Any exception is traced and
 * null comes back.
 */
using System;
using System.Diagnostics;
using DorsaTia.Contracts;
using DorsaTia.Managers;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
	public class AzureSatelliteNoLabelsTileSource : TileSourceBase
	{
		public AzureSatelliteNoLabelsTileSource(CustomMapSettings settings)
			: base(settings)
		{
		}

		public override Uri GetUri(int x, int y, int zoomLevel)
		{
			try
			{
				// An empty template means no tile; null is returned before any key lookup.
				if (string.IsNullOrEmpty(UriFormat))
				{
					return null;
				}

				Uri azureUri = null;
				string uriFormat = UriFormat + "&subscription-key=" + ApiKeyManager.Current.GetApiKeyByUrl(UriFormat);
				// A template with none of the recognised placeholders leaves azureUri null.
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
					// Quadkey templates are filled from uriFormat, with the subscription key.
					azureUri = new Uri(uriFormat.Replace("{q}", TileSystem.TileXYToQuadKey(x, y, zoomLevel)));
				}
				else if (uriFormat.Contains("{quadkey}"))
				{
					azureUri = new Uri(uriFormat.Replace("{quadkey}", TileSystem.TileXYToQuadKey(x, y, zoomLevel)));

				}

				// NoCaching, and any other mode, returns the remote address; the two caching modes
				// hand it to TileCache instead.
				switch (CachingMode)
				{
					case MapCachingModeEnum.WhenTileIsRequested:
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
				Trace.WriteLine(string.Format("AzureSatelliteNoLabelsTileSource.GetUri failed: {0}", ex), "Error");
			}

			return null;
		}
	}
}
