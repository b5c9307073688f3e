/*
 * Turns a tile's x, y and zoom into a URI by filling a placeholder template and adding an apiKey
 * query parameter, which it looks up by the template's URL. The URI is then returned directly or
 * routed through TileCache.Current, depending on CachingMode. Any exception is traced, and null is
 * returned.
 */
using System;
using Microsoft.Maps.MapControl.WPF;
using System.Diagnostics;
using DorsaTia.Contracts;
using DorsaTia.Managers;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    public class GenericTileSource : TileSourceBase, ITileCacheHost
    {
        public GenericTileSource(CustomMapSettings settings) : base(settings)
        {

        }

        /// <summary>
        /// Overrides the base so this source reports caching support.
        /// </summary>
        public override bool IsCachingSupported => true;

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
                // The key is looked up using the template string itself.
                string apiKey = ApiKeyManager.Current.GetApiKeyByUrl(UriFormat);
                // It joins with '&' when the template already has a query string, and otherwise
                // starts one with '?'. For example, a template ending /{z}/{y}/{x} with x=3, y=5,
                // zoom 4 and key K gives /4/5/3?apiKey=K.
                string uriFormat = !UriFormat.Contains("?") ? UriFormat + "?apiKey=" + apiKey : UriFormat + "&apiKey=" + apiKey;
                // ${x} is tested before {x} because {x} is a substring of ${x}; testing {x} first
                // would leave a stray '$' in the result.
                if (uriFormat.Contains("${x}"))
                {
                    uri = new Uri(uriFormat.Replace("${x}", x.ToString()).Replace("${y}", y.ToString()).Replace("${z}", zoomLevel.ToString()));
                }
                else if (uriFormat.Contains("{x}"))
                {
                    uri = new Uri(uriFormat.Replace("{x}", x.ToString()).Replace("{y}", y.ToString()).Replace("{z}", zoomLevel.ToString()));
                }
                else if (uriFormat.Contains("{q}"))
                {
                    uri = new Uri(UriFormat.Replace("{q}", TileSystem.TileXYToQuadKey(x, y, zoomLevel)));
                }
                else if (uriFormat.Contains("{quadkey}"))
                {
                    uri = new Uri(UriFormat.Replace("{quadkey}", TileSystem.TileXYToQuadKey(x, y, zoomLevel)));
                }

                // If no placeholder matched, uri is still null at this point, and that null is
                // what gets returned or passed to TileCache.
                switch (CachingMode)
                {
                    case MapCachingModeEnum.WhenTileIsRequested:
                        // CacheFolder is set on TileCache.Current just before each call, so the
                        // lookup uses this source's CacheFolderPath.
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
                // A malformed template makes new Uri throw; the error is traced under the Error
                // category and control falls through to return null.
                Trace.WriteLine(string.Format("GenericTileSource.GetUri failed: {0}", ex), "Error");
            }

            return null;
        }
    }
}
