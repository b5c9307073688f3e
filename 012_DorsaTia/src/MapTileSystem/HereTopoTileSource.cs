/*
 * Maps each topo tile's x, y and zoom to a request URI. GetUri appends a key from ApiKeyManager
 * and, if missing, a lang from UiCulture to the layer's UriFormat, then fills the coordinate or
 * quadkey placeholders. CachingMode decides whether the shared TileCache supplies the returned
 * URI, and any failure is traced and gives null.
 */
using System;
using DorsaTia.Contracts;
using Microsoft.Maps.MapControl.WPF;
using System.Diagnostics;
using DorsaTia.Models;
using DorsaTia.Managers;

namespace DorsaTia.MapTileSystem
{
    public class HereTopoTileSource : TileSourceBase, ITileCacheHost
    {
        public HereTopoTileSource(CustomMapSettings settings) : base(settings) { }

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
                // The default ends in "?&style=topo.day", so it has a "?" and the key is joined
                // with "&apiKey=". Formats without "?" start the query with "?apiKey=".
                string pUriFormat = UriFormat.Contains("?") ? UriFormat + "&apiKey=" + pToken : UriFormat + "?apiKey=" + pToken;

                if (!pUriFormat.Contains("?lang=") && !pUriFormat.Contains("&lang="))
                {
                    pUriFormat += "&lang=" + UiCulture.GetHERECulture();
                }

                // "${x}" is checked first because it contains "{x}". Only one placeholder style is
                // filled; for x=3, y=5 and zoom 4, ".../{z}/{x}/{y}/png" becomes ".../4/3/5/png".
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
                    // Both quadkey spellings are replaced by one string from
                    // TileSystem.TileXYToQuadKey computed from x, y and zoom.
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
                            // The shared TileCache.Current must be pointed at this source's folder
                            // before each lookup.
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
                Trace.WriteLine(string.Format("HereTopoTileSource.GetUri failed: {0}", ex), "Error");
            }
            return null;
        }
    }
}
