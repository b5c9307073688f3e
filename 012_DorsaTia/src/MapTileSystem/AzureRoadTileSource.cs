/*
 * Turns tile coordinates into a road tile address. The template gets a subscription key appended
 * and its placeholders filled. Depending on CachingMode, the result is either returned as is or
 * routed through the shared TileCache. Errors are traced and yield null.
 */
using System;
using System.Diagnostics;
using DorsaTia.Contracts;
using DorsaTia.Managers;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
	public class AzureRoadTileSource : TileSourceBase
	{
		public AzureRoadTileSource(CustomMapSettings settings)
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
				string uriFormat = UriFormat + "&subscription-key=" + ApiKeyManager.Current.GetApiKeyByUrl(UriFormat);
				// "${x}" is tested before "{x}" because it contains "{x}"; the later branch would
				// leave the dollar sign, so x=5 would come out as "$5".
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
					// Quadkey addresses are built from uriFormat, with the key.
					azureUri = new Uri(uriFormat.Replace("{q}", TileSystem.TileXYToQuadKey(x, y, zoomLevel)));
				}
				else if (uriFormat.Contains("{quadkey}"))
				{
					azureUri = new Uri(uriFormat.Replace("{quadkey}", TileSystem.TileXYToQuadKey(x, y, zoomLevel)));
				}

				switch (CachingMode)
				{
					case MapCachingModeEnum.WhenTileIsRequested:
						// TileCache.Current is used by every source here, so its folder is set on
						// each call before the lookup.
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
				Trace.WriteLine(string.Format("AzureRoadTileSource.GetUri failed: {0}", ex), "Error");
			}

			return null;
		}
	}
}
