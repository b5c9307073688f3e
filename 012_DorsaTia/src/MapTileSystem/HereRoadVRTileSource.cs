/*
 * Computes the URI for each vehicle-restrictions road tile. GetUri appends a key from
 * ApiKeyManager and, when missing, a lang value from UiCulture to the layer's UriFormat. It fills
 * x/y/zoom or quadkey placeholders and then, based on CachingMode, returns the remote URI or one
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
    public class HereRoadVRTileSource : TileSourceBase, ITileCacheHost
    {
        public HereRoadVRTileSource(CustomMapSettings settings) : base(settings) { }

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
                // The default format already has "?features=...", so the key is joined with
                // "&apiKey=". A format without "?" would get "?apiKey=" instead, which keeps
                // "&lang=" valid.
                string pUriFormat = UriFormat.Contains("?") ? UriFormat + "&apiKey=" + pToken : UriFormat + "?apiKey=" + pToken;

                if (!pUriFormat.Contains("?lang=") && !pUriFormat.Contains("&lang="))
                {
                    pUriFormat += "&lang=" + UiCulture.GetHERECulture();
                }

                // "${x}" is tested first because it contains "{x}". With x=3, y=5 and zoom 4, the
                // default becomes ".../4/3/5/png8?...".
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
                    // For "{q}" and "{quadkey}", the whole token is replaced by the string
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
                            // TileCache.Current is shared across sources, so its folder is set to
                            // this source's path just before the lookup.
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
                // Any exception is traced, and null is returned.
                Trace.WriteLine(string.Format("HereRoadVRTileSource.GetUri failed: {0}", ex), "Error");
            }
            return null;
        }
    }
}
