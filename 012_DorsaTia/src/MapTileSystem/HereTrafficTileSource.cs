/*
 * Generates the URI for each traffic flow tile. GetUri extends the layer's UriFormat with a key
 * from ApiKeyManager and, when absent, a lang value from UiCulture, then substitutes x/y/zoom or a
 * quadkey. Depending on CachingMode, it returns the remote URI or one provided by the shared
 * TileCache, and exceptions are traced and produce null.
 */
using System;
using DorsaTia.Contracts;
using Microsoft.Maps.MapControl.WPF;
using System.Diagnostics;
using DorsaTia.Models;
using DorsaTia.Managers;

namespace DorsaTia.MapTileSystem
{
    public class HereTrafficTileSource : TileSourceBase, ITileCacheHost
    {
        public HereTrafficTileSource(CustomMapSettings settings) : base(settings) { }

        public override Uri GetUri(int x, int y, int zoomLevel)
        {
            try
            {
                if (string.IsNullOrEmpty(UriFormat))
                {
                    return null;
                }

                Uri Uri = null;

                string pToken = ApiKeyManager.Current.GetApiKeyByUrl(UriFormat);
                // The default ".../png" has no "?", so it becomes ".../png?apiKey=" plus the
                // token. A format with a query would get "&apiKey=" instead, and either way
                // "&lang=" is then valid.
                string pUriFormat = UriFormat.Contains("?") ? UriFormat + "&apiKey=" + pToken : UriFormat + "?apiKey=" + pToken;

                if (!pUriFormat.Contains("?lang=") && !pUriFormat.Contains("&lang="))
                {
                    pUriFormat += "&lang=" + UiCulture.GetHERECulture();
                }

                // "${x}" is tested before "{x}" because it contains it. With x=3, y=5 and zoom 4,
                // ".../{z}/{x}/{y}/png" becomes ".../4/3/5/png?apiKey=...".
                if (pUriFormat.Contains("${x}"))
                {
                    Uri = new Uri(pUriFormat.Replace("${x}", x.ToString()).Replace("${y}", y.ToString()).Replace("${z}", zoomLevel.ToString()));
                }

                else if (pUriFormat.Contains("{x}"))
                {
                    Uri = new Uri(pUriFormat.Replace("{x}", x.ToString()).Replace("{y}", y.ToString()).Replace("{z}", zoomLevel.ToString()));
                }

                else if (pUriFormat.Contains("{q}"))
                {
                    // "{q}" and "{quadkey}" are each replaced by the string
                    // TileSystem.TileXYToQuadKey returns for x, y and zoom.
                    Uri = new Uri(pUriFormat.Replace("{q}", TileSystem.TileXYToQuadKey(x, y, zoomLevel)));
                }

                else if (pUriFormat.Contains("{quadkey}"))
                {
                    Uri = new Uri(pUriFormat.Replace("{quadkey}", TileSystem.TileXYToQuadKey(x, y, zoomLevel)));
                }

                switch (CachingMode)
                {
                    case MapCachingModeEnum.WhenTileIsRequested:
                        {
                            // TileCache.Current is shared, so its folder is reset to this source's
                            // path right before each request.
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
                Trace.WriteLine(string.Format("HereTrafficTileSource.GetUri failed: {0}", ex), "Error");
            }
            return null;
        }
    }
}
