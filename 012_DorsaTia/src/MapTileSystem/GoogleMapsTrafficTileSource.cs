/*
 * Builds the request URI for each traffic tile. GetUri adds an API key from ApiKeyManager and a
 * language from UiCulture to the UriFormat that its tile layer set, and fills the coordinate
 * placeholders. It then returns either the remote URI or, depending on CachingMode, one obtained
 * from the shared TileCache.
 */
using System;
using DorsaTia.Contracts;
using Microsoft.Maps.MapControl.WPF;
using System.Diagnostics;
using DorsaTia.Models;
using DorsaTia.Managers;

namespace DorsaTia.MapTileSystem
{
    public class GoogleMapsTrafficTileSource : TileSourceBase, ITileCacheHost
    {
        public GoogleMapsTrafficTileSource(CustomMapSettings settings) : base(settings) { }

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
                // A format that already has a query string gets "&apiKey=" and one without gets
                // "?apiKey=", so the later "&lang=" always follows a "?".
                string pUriFormat = UriFormat.Contains("?") ? UriFormat + "&apiKey=" + pToken : UriFormat + "?apiKey=" + pToken;

                if (!pUriFormat.Contains("?lang=") && !pUriFormat.Contains("&lang="))
                {
                    pUriFormat += "&lang=" + UiCulture.GetHERECulture();
                }

                // "${x}" is tested first because it contains "{x}", and the plain branch would
                // leave the "$" signs behind. With x=3, y=5 and zoom 4, ".../{z}/{x}/{y}/png"
                // becomes ".../4/3/5/png".
                if (pUriFormat.Contains("${x}"))
                {
                    Uri = new Uri(pUriFormat.Replace("${x}", x.ToString()).Replace("${y}", y.ToString()).Replace("${z}", zoomLevel.ToString()));
                }

                else if (pUriFormat.Contains("{x}"))
                {
                    Uri = new Uri(pUriFormat.Replace("{x}", x.ToString()).Replace("{y}", y.ToString()).Replace("{z}", zoomLevel.ToString()));
                }

                switch (CachingMode)
                {
                    case MapCachingModeEnum.WhenTileIsRequested:
                        {
                            // TileCache.Current is one shared instance, so its folder is set to
                            // this source's path right before each lookup.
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
                // Any failure is traced under "Error", and the caller gets null.
                Trace.WriteLine(string.Format("GoogleTrafficTileSource.GetUri failed: {0}", ex), "Error");
            }
            return null;
        }
    }
}
