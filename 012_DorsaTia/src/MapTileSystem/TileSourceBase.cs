/*
 * Tile source base class that turns a tile's x, y and zoom into a URI from the UriFormat template.
 * Depending on the caching mode in its settings, it then passes that URI through the shared
 * TileCache instance. Its ITileCacheHost members switch that shared cache's downloads on and off.
 */
using Microsoft.Maps.MapControl.WPF;
using System;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
	//https://learn.microsoft.com/en-us/azure/azure-maps/zoom-levels-and-tile-grid?tabs=csharp
	//https://github.com/microsoft/MapControl

	public abstract class TileSourceBase : TileSource,ITileCacheHost
	{
		public string CacheFolderPath => Settings.CacheFolderPath;
		public virtual bool IsCachingSupported => true;
        /// <summary>
        /// Reads and writes straight through to Settings, so a change affects every source that
        /// shares that settings object.
        /// </summary>
        public MapCachingModeEnum CachingMode { get => Settings.CachingMode; set => Settings.CachingMode = value; }
        public CustomMapSettings Settings { get; set; }

		public TileSourceBase(CustomMapSettings settings)
		{
			Settings = settings;
		}

		public override Uri GetUri(int x, int y, int zoomLevel)
		{
			try
			{
				if(string.IsNullOrEmpty(UriFormat)) return null;

				Uri uri = null;

				// "${x}" is tested before "{x}" because it also contains "{x}"; replacing only
				// "{x}" there would leave the "$" in the URI.
				if(UriFormat.Contains("${x}"))
				{
					uri = new Uri(UriFormat.Replace("${x}", x.ToString()).Replace("${y}",y.ToString()).Replace("${z}", zoomLevel.ToString()));
				}
				else if(UriFormat.Contains("{x}"))
				{
                    uri = new Uri(UriFormat.Replace("{x}", x.ToString()).Replace("{y}", y.ToString()).Replace("{z}", zoomLevel.ToString()));
                }
				else if(UriFormat.Contains("{q}"))
				{
					uri = new Uri(UriFormat.Replace("{q}", TileSystem.TileXYToQuadKey(x,y,zoomLevel)));
				}
                else if(UriFormat.Contains("{quadkey}"))
                {
                    uri = new Uri(UriFormat.Replace("{quadkey}", TileSystem.TileXYToQuadKey(x, y, zoomLevel)));
                }

				switch(CachingMode)
                {
                    case MapCachingModeEnum.WhenTileIsRequested:
						// The folder is set on the shared cache before each use, since other
						// sources may point it elsewhere.
						TileCache.Current.CacheFolder = CacheFolderPath;
                        return TileCache.Current.GetCachedImageUri(uri);
                    case MapCachingModeEnum.FullBackgroundCaching:
                        TileCache.Current.CacheFolder = CacheFolderPath;
                        return TileCache.Current.GetImageUriAndDownloadAsync(uri);
                    default:
						return uri;
				}
			}
			catch(Exception ex)
			{
				// Any failure, including a null Settings or a malformed URI, is traced and yields
				// null.
				System.Diagnostics.Trace.WriteLine($"TileSourceBase.GetUri failed: {ex}", "Error");
			}
			return null;
		}

		void ITileCacheHost.EnableTileCaching()
		{
            TileCache.Current.EnableDownloads();
		}

		void ITileCacheHost.StopTileCaching()
		{
			TileCache.Current.StopDownloads();
		}
	}
}
