/*
 * Defines the lite day-style road map. The mode owns a HereRoadLiteTileLayer, which supplies a
 * default format and wraps a HereRoadLiteTileSource. The source's GetUri turns each tile's x, y
 * and zoom into a keyed, localized URI, which can optionally be routed through TileCache.
 */
using DorsaTia.Contracts;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Diagnostics;
using DorsaTia.Models;
using DorsaTia.Managers;

namespace DorsaTia.MapTileSystem
{
    public class HereRoadLiteMapMode : CustomMapModeBase, ICustomMapMode
    {
        public HereRoadLiteMapMode(CustomMapSettings settings) : base(settings)
        {
            TileLayer = new HereRoadLiteTileLayer(settings);
        }
    }

    public class HereRoadLiteTileLayer : MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        public HereRoadLiteTileLayer(CustomMapSettings settings)
        {
            if (string.IsNullOrEmpty(settings.UriFormat))
            {
                // The default is stored back into settings so the source built next sees it. The
                // doubled braces yield literal placeholders.
                settings.UriFormat = $"https://maps.hereapi.com/v3/base/mc/{{z}}/{{x}}/{{y}}/png8?style=lite.day";
            }

            TileSource = new HereRoadLiteTileSource(settings);
            // This runs after the source exists, because the setter writes to
            // TileSource.UriFormat. ApiKey is appended directly to the end of the format string.
            UriFormat = $"{settings.UriFormat}{settings.ApiKey}";
        }

        public string UriFormat
        {
            get { return TileSource.UriFormat; }
            set { TileSource.UriFormat = value; }
        }

        ITileCacheHost ITileLayer.TileSource
        {
            // The cast throws if TileSource is replaced by a source that is not an ITileCacheHost.
            get { return (ITileCacheHost)TileSource; }
        }
    }

    public class HereRoadLiteTileSource : TileSourceBase, ITileCacheHost
    {
        public HereRoadLiteTileSource(CustomMapSettings settings) : base(settings) { }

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
                // The default ".../png8?style=lite.day" already has a "?", so the key is joined
                // with "&apiKey=". Then "&lang=" plus the UiCulture value is added, unless a lang
                // parameter is already present.
                string pUriFormat = UriFormat.Contains("?") ? UriFormat + "&apiKey=" + pToken : UriFormat + "?apiKey=" + pToken;

                if (!pUriFormat.Contains("?lang=") && !pUriFormat.Contains("&lang="))
                {
                    pUriFormat += "&lang=" + UiCulture.GetHERECulture();
                }

                // "${x}" is checked before "{x}" because it contains it. Only the first matching
                // placeholder style is substituted.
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
                    // Both "{q}" and "{quadkey}" take the string that TileSystem.TileXYToQuadKey
                    // builds from x, y and zoom.
                    Uri = new Uri(pUriFormat.Replace("{q}", TileSystem.TileXYToQuadKey(x, y, zoomLevel)));
                }

                else if (pUriFormat.Contains("{quadkey}"))
                {
                    Uri = new Uri(pUriFormat.Replace("{quadkey}", TileSystem.TileXYToQuadKey(x, y, zoomLevel)));
                }

                // WhenTileIsRequested and FullBackgroundCaching both point the shared
                // TileCache.Current at this source's folder before asking it for a URI. Any other
                // mode returns the remote URI.
                switch (CachingMode)
                {
                    case MapCachingModeEnum.WhenTileIsRequested:
                        {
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
                // Any exception is traced under "Error", and the method falls through to return
                // null.
                Trace.WriteLine(string.Format("HereRoadLiteTileSource.GetUri failed: {0}", ex), "Error");
            }
            return null;
        }
    }
}
