/*
 * Converts tile coordinates into a logistics-map request URI. GetUri takes UriFormat, adds an API
 * key looked up by that format through ApiKeyManager, and adds a UiCulture language if none is
 * given. It then fills either x/y/zoom or quadkey placeholders. CachingMode decides whether the
 * URI goes out as is or through the shared TileCache.
 */
using System;
using DorsaTia.Contracts;
using Microsoft.Maps.MapControl.WPF;
using System.Diagnostics;
using DorsaTia.Models;
using DorsaTia.Managers;

namespace DorsaTia.MapTileSystem
{
    public class HereRoadLogisticsTileSource : TileSourceBase, ITileCacheHost
    {
        public HereRoadLogisticsTileSource(CustomMapSettings settings) : base(settings) { }

        public override Uri GetUri(int x, int y, int zoomLevel)
        {
            try
            {
                // With no format there is nothing to fill, so the method returns null before any
                // key lookup.
                if (string.IsNullOrEmpty(UriFormat))
                {
                    return null;
                }

                Uri Uri = null;

                string pToken = ApiKeyManager.Current.GetApiKeyByUrl(UriFormat);
                // The separator depends on whether a query string exists: ".../png" gets
                // "?apiKey=" and ".../png?style=a" gets "&apiKey=". Afterwards "&lang=" is always
                // valid.
                string mUriFormat = UriFormat.Contains("?") ? UriFormat + "&apiKey=" + pToken : UriFormat + "?apiKey=" + pToken;

                if (!mUriFormat.Contains("?lang=") && !mUriFormat.Contains("&lang="))
                {
                    mUriFormat += "&lang=" + UiCulture.GetHERECulture();
                }

                // "${x}" must be tried before "{x}", since the shorter pattern would match inside
                // it and leave the "$" characters. For example, x=7, y=2 and zoom 3 give
                // ".../3/7/2/...".
                if (mUriFormat.Contains("${x}"))
                {
                    Uri = new Uri(mUriFormat.Replace("${x}", x.ToString()).Replace("${y}", y.ToString()).Replace("${z}", zoomLevel.ToString()));
                }

                else if (mUriFormat.Contains("{x}"))
                {
                    Uri = new Uri(mUriFormat.Replace("{x}", x.ToString()).Replace("{y}", y.ToString()).Replace("{z}", zoomLevel.ToString()));
                }

                else if (mUriFormat.Contains("{q}"))
                {
                    // The quadkey forms replace a single token with the TileSystem.TileXYToQuadKey
                    // string rather than three separate numbers.
                    Uri = new Uri(mUriFormat.Replace("{q}", TileSystem.TileXYToQuadKey(x, y, zoomLevel)));
                }

                else if (mUriFormat.Contains("{quadkey}"))
                {
                    Uri = new Uri(mUriFormat.Replace("{quadkey}", TileSystem.TileXYToQuadKey(x, y, zoomLevel)));
                }

                switch (CachingMode)
                {
                    case MapCachingModeEnum.WhenTileIsRequested:
                        {
                            // CacheFolder lives on the shared TileCache.Current, so it is
                            // reassigned on every call to use this source's path.
                            TileCache.Current.CacheFolder = CacheFolderPath;
                            return TileCache.Current.GetCachedImageUri(Uri);
                        }
                    case MapCachingModeEnum.FullBackgroundCaching:
                        {
                            TileCache.Current.CacheFolder = CacheFolderPath;
                            return TileCache.Current.GetImageUriAndDownloadAsync(Uri);
                        }
                    default:
                        return Uri;
                }
            }
            catch (Exception ex)
            {
                // Failures are traced and yield null.
                Trace.WriteLine(string.Format("HereRoadLogisticsTileSource.GetUri failed: {0}", ex), "Error");
            }
            return null;
        }
    }
}
