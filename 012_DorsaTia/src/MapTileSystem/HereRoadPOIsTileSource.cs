/*
 * Builds tile addresses by appending an API key and a language to the template, then filling in x,
 * y and zoom or a quadkey. CachingMode then chooses between the remote address and a TileCache
 * one. The key comes from ApiKeyManager by template, and the language comes from UiCulture.
 * Exceptions are traced and return null.
 */
using System;
using System.Diagnostics;
using DorsaTia.Contracts;
using DorsaTia.Managers;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
	public class HereRoadPOIsTileSource : TileSourceBase
	{
		public HereRoadPOIsTileSource(CustomMapSettings settings)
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

				Uri hereUri = null;
				string hereApiKey = ApiKeyManager.Current.GetApiKeyByUrl(UriFormat);
				// The key is joined with "?" or "&" depending on whether a query exists; the
				// layer's default template has none, so it gets "?apiKey=".
				string uriFormat = UriFormat.Contains("?") ? UriFormat + "&apiKey=" + hereApiKey : UriFormat + "?apiKey=" + hereApiKey;
				// A language is added only if the template sets none; "&" fits here because the
				// key step guarantees a "?".
				if (!uriFormat.Contains("?lang=") && !uriFormat.Contains("&lang="))
				{
					uriFormat += "&lang=" + UiCulture.GetHERECulture();
				}

				// Forms are tried in order and only the first match is substituted.
				if (uriFormat.Contains("${x}"))
				{
					hereUri = new Uri(uriFormat.Replace("${x}", x.ToString())
						.Replace("${y}", y.ToString())
						.Replace("${z}", zoomLevel.ToString()));
				}
				else if (uriFormat.Contains("{x}"))
				{
					hereUri = new Uri(uriFormat.Replace("{x}", x.ToString())
						.Replace("{y}", y.ToString())
						.Replace("{z}", zoomLevel.ToString()));
				}
				else if (uriFormat.Contains("{q}"))
				{
					// Quadkey forms use uriFormat, so key and language are on these addresses
					// too.
					hereUri = new Uri(uriFormat.Replace("{q}", TileSystem.TileXYToQuadKey(x, y, zoomLevel)));
				}
				else if (uriFormat.Contains("{quadkey}"))
				{
					hereUri = new Uri(uriFormat.Replace("{quadkey}", TileSystem.TileXYToQuadKey(x, y, zoomLevel)));

				}

				switch (CachingMode)
				{
					case MapCachingModeEnum.WhenTileIsRequested:
						TileCache.Current.CacheFolder = CacheFolderPath;
						return TileCache.Current.GetCachedImageUri(hereUri);
					case MapCachingModeEnum.FullBackgroundCaching:
						TileCache.Current.CacheFolder = CacheFolderPath;
						return TileCache.Current.GetImageUriAndDownloadAsync(hereUri);
					default:
						return hereUri;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine(string.Format("HereRoadPOIsTileSource.GetUri failed: {0}", ex), "Error");
			}

			return null;
		}
	}
}
