/*
 * Maps x, y and zoom to a tile address for a satellite source. The template is suffixed with an
 * API key and, if it lacks one, a language, and then its placeholders are replaced. CachingMode
 * sends the result straight back or through the shared TileCache. A failure anywhere is traced and
 * yields null.
 */
using System;
using System.Diagnostics;
using DorsaTia.Contracts;
using DorsaTia.Managers;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
	public class HereSatelliteTileSource : TileSourceBase
	{
		public HereSatelliteTileSource(CustomMapSettings settings)
			: base(settings)
		{
		}

		public override Uri GetUri(int x, int y, int zoomLevel)
		{
			try
			{
				// An empty template gives null without touching the key lookup or the cache.
				if (string.IsNullOrEmpty(UriFormat))
				{
					return null;
				}

				Uri hereUri = null;
				string hereApiKey = ApiKeyManager.Current.GetApiKeyByUrl(UriFormat);
				string uriFormat = UriFormat.Contains("?") ? UriFormat + "&apiKey=" + hereApiKey : UriFormat + "?apiKey=" + hereApiKey;
				// Checking both "?lang=" and "&lang=" catches a language set as the first or a
				// later query option, so none is appended twice.
				if (!uriFormat.Contains("?lang=") && !uriFormat.Contains("&lang="))
				{
					uriFormat += "&lang=" + UiCulture.GetHERECulture();
				}

				// The dollar form goes first because "${x}" also contains "{x}"; in the reverse
				// order, y=7 would come out as "$7".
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
					// Quadkey templates are filled from uriFormat, so the appended key and
					// language reach these addresses too.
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
				Trace.WriteLine(string.Format("HereSatelliteTileSource.GetUri failed: {0}", ex), "Error");
			}

			return null;
		}
	}
}
