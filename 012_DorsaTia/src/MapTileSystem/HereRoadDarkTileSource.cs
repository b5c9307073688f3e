/*
 * Produces the URI for each dark road tile. GetUri joins the layer's UriFormat with a key from
 * ApiKeyManager and, if none is present, a lang parameter from UiCulture. It then substitutes
 * either x/y/zoom or a quadkey into the placeholders. Depending on CachingMode, the result is
 * returned directly or passed through the shared TileCache.
 */
using System;
using DorsaTia.Contracts;
using Microsoft.Maps.MapControl.WPF;
using System.Diagnostics;
using DorsaTia.Models;
using DorsaTia.Managers;

namespace DorsaTia.MapTileSystem
{
    public class HereRoadDarkTileSource : TileSourceBase, ITileCacheHost
    {
        public HereRoadDarkTileSource(CustomMapSettings settings) : base(settings) { }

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
                // If the format has a "?", the key is joined with "&apiKey="; otherwise "?apiKey="
                // opens the query. Either way, the "&lang=" added next lands after a "?".
                string pUriFormat = UriFormat.Contains("?") ? UriFormat + "&apiKey=" + pToken : UriFormat + "?apiKey=" + pToken;

                if (!pUriFormat.Contains("?lang=") && !pUriFormat.Contains("&lang="))
                {
                    pUriFormat += "&lang=" + UiCulture.GetHERECulture();
                }

                // Only the first matching placeholder style is filled. "${x}" is checked before
                // "{x}" because it contains it. For x=3, y=5 and zoom 4, ".../{z}/{x}/{y}/png8"
                // becomes ".../4/3/5/png8".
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
                    // "{q}" and "{quadkey}" are two spellings for the same thing, and both are
                    // replaced by the string that TileSystem.TileXYToQuadKey builds from x, y and
                    // zoom.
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
                            // The shared TileCache.Current is pointed at this source's folder
                            // immediately before it is asked for a URI.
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
                // Exceptions from key lookup, URI parsing or caching are traced, and null is
                // returned instead.
                Trace.WriteLine(string.Format("HereRoadDarkTileSource.GetUri failed: {0}", ex), "Error");
            }
            return null;
        }
    }
}
