/*
 * Resolves each standard-map tile to a URI. GetUri decorates UriFormat with a key from
 * ApiKeyManager and, when absent, a lang parameter from UiCulture. It then fills coordinate or
 * quadkey placeholders. CachingMode selects between the plain remote URI and one supplied by the
 * shared TileCache, and errors are traced and yield null.
 */
using System;
using DorsaTia.Contracts;
using Microsoft.Maps.MapControl.WPF;
using System.Diagnostics;
using DorsaTia.Models;
using DorsaTia.Managers;

namespace DorsaTia.MapTileSystem
{
    public class HereStandardTileSource : TileSourceBase, ITileCacheHost
    {
        public HereStandardTileSource(CustomMapSettings settings) : base(settings) { }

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
                // The default ".../png8?style=topo.day" has a "?", so it becomes "...&apiKey="
                // plus the token; ".../png" would become ".../png?apiKey=". After this, "&lang="
                // always follows an existing query.
                string pUriFormat = UriFormat.Contains("?") ? UriFormat + "&apiKey=" + pToken : UriFormat + "?apiKey=" + pToken;

                if (!pUriFormat.Contains("?lang=") && !pUriFormat.Contains("&lang="))
                {
                    pUriFormat += "&lang=" + UiCulture.GetHERECulture();
                }

                // "${x}" must be checked before "{x}", or the shorter match would leave "$" in the
                // URI. With x=3, y=5 and zoom 4, ".../{z}/{x}/{y}/..." becomes ".../4/3/5/...".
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
                    // "{q}" and "{quadkey}" are alternative tokens, and each is replaced by the
                    // TileSystem.TileXYToQuadKey result.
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
                            // TileCache.Current is a single shared object, so each call first
                            // points it at this source's CacheFolderPath.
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
                Trace.WriteLine(string.Format("HereStandardTileSource.GetUri failed: {0}", ex), "Error");
            }
            return null;
        }
    }
}
