/*
 * Turns a tile's x, y and zoom into a URI by filling placeholders in the template as given, with
 * no API key added. The URI is returned directly or through TileCache.Current, depending on
 * CachingMode, and any exception is traced with null returned.
 */
using System;
using System.Diagnostics;
using DorsaTia.Contracts;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class MapLayerCustomBackgroundTileSource : TileSourceBase, ITileCacheHost
    {
        public MapLayerCustomBackgroundTileSource(CustomMapSettings settings) : base(settings)
        {
            
        }

        public override Uri GetUri(int x, int y, int zoomLevel)
        {
            try
            {
                // An empty template yields null for every tile.
                if (string.IsNullOrEmpty(UriFormat))
                {
                    return null;
                }

                Uri uri = null;
                // ${x} is checked before {x} because {x} is contained in ${x}. For example,
                // template /${z}/${x}/${y} with x=2, y=7, zoom 3 becomes /3/2/7.
                if (UriFormat.Contains("${x}"))
                {
                    uri = new Uri(UriFormat.Replace("${x}", x.ToString()).Replace("${y}", y.ToString()).Replace("${z}", zoomLevel.ToString()));
                }
                else if (UriFormat.Contains("{x}"))
                {
                    uri = new Uri(UriFormat.Replace("{x}", x.ToString()).Replace("{y}", y.ToString()).Replace("{z}", zoomLevel.ToString()));
                }
                else if (UriFormat.Contains("{q}"))
                {
                    uri = new Uri(UriFormat.Replace("{q}", TileSystem.TileXYToQuadKey(x, y, zoomLevel)));
                }
                else if (UriFormat.Contains("{quadkey}"))
                {
                    uri = new Uri(UriFormat.Replace("{quadkey}", TileSystem.TileXYToQuadKey(x, y, zoomLevel)));
                }

                // If no placeholder matched, uri remains null and flows into the switch unchanged.
                switch (CachingMode)
                {
                    case MapCachingModeEnum.WhenTileIsRequested:
                        // CacheFolder is set on TileCache.Current right before each call, so the
                        // cache works in this source's CacheFolderPath.
                        TileCache.Current.CacheFolder = CacheFolderPath;
                        return TileCache.Current.GetCachedImageUri(uri);
                    case MapCachingModeEnum.FullBackgroundCaching:
                        TileCache.Current.CacheFolder = CacheFolderPath;
                        return TileCache.Current.GetImageUriAndDownloadAsync(uri);
                    default:
                        return uri;
                }
            }
            catch (Exception ex)
            {
                // Malformed templates make new Uri throw; the exception is traced under Error, and
                // null is returned below.
                Trace.WriteLine(string.Format("MapLayerCustomBackgroundTileSource.GetUri failed: {0}", ex), "Error");
            }

            return null;
        }
    }
}
