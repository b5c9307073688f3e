/*
 * Resolves one road tile address. The template is extended with an API key looked up by
 * ApiKeyManager and, unless one is present, a language from UiCulture; then its placeholders are
 * filled. CachingMode decides whether that address is returned directly or replaced by one from
 * TileCache. Errors are traced and give null.
 */
using System;
using System.Diagnostics;
using DorsaTia.Contracts;
using DorsaTia.Managers;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
	public class HereRoadTileSource : TileSourceBase
	{
		public HereRoadTileSource(CustomMapSettings settings)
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
				// The default template already has "?features=", so the key follows as "&apiKey=";
				// a template with no "?" would get "?apiKey=" instead.
				string uriFormat = UriFormat.Contains("?") ? UriFormat + "&apiKey=" + hereApiKey : UriFormat + "?apiKey=" + hereApiKey;
				if (!uriFormat.Contains("?lang=") && !uriFormat.Contains("&lang="))
				{
					uriFormat += "&lang=" + UiCulture.GetHERECulture();
				}

				// Placeholder forms are tried in order and only the first match is used; with
				// none, hereUri stays null.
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
					// Quadkey addresses are built from uriFormat and so carry key and language.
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
				Trace.WriteLine(string.Format("HereRoadTileSource.GetUri failed: {0}", ex), "Error");
			}

			return null;
		}
	}
}
