/*
 * Builds the address for one hybrid map tile and returns it, or a cached local file in its place.
 * The tile x, y, zoom and UI culture are filled into UriFormat, the license token is appended as a
 * query parameter, and CachingMode decides whether the shared TileCache is consulted. An empty
 * format or any exception yields null.
 */
using System;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Contracts;
using DorsaTia.Managers;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    /// <summary>
    /// Web service for google maps hybrid tiles.
    /// </summary>
    public class GoogleMapsHybridTileSource : TileSourceBase, ITileCacheHost
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="settings">The setting to customize the tile source.</param>
        public GoogleMapsHybridTileSource(CustomMapSettings settings)
            : base(settings)
        {

        }

        /// <summary>
        /// Get the source for the google maps hybrid tile.
        /// </summary>
        /// <param name="x">Tile x number.</param>
        /// <param name="y">Tile y number.</param>
        /// <param name="zoomLevel">The zoom level.</param>
        public override Uri GetUri(int x, int y, int zoomLevel)
        {
                try
                {
                    if (string.IsNullOrEmpty(UriFormat))
                    {
                        return null;
                    }

                    string uri = UriFormat;

                    // Placeholders are filled only when "{x}" is present; a format without it is
                    // used as-is, even if it holds "{culture}".
                    if (uri.Contains("{x}"))
                    {
                        uri = uri
                            .Replace("{culture}", UiCulture.CurrentCulture.ISOCode)
                            .Replace("{x}", x.ToString())
                            .Replace("{y}", y.ToString())
                            .Replace("{z}", zoomLevel.ToString());
                    }

                // For example, ".../3/5/2" gets "?token=", while ".../tile?s=h" gets "&token=".
                var separator = uri.Contains("?") ? "&" : "?";
                string uriWithToken = $"{uri}{separator}token={LicenseManager.Current.TileServiceAuthToken}";

                // A null token still produces "token=" with no value; the request goes ahead and
                // only a warning is traced.
                if(LicenseManager.Current.TileServiceAuthToken == null)
                {
                    System.Diagnostics.Trace.WriteLine("GoogleMapsRoadModeTileSource.GetUri: No auth token available, cannot retrieve tile.","Warning");
                }

                var uriValue = new Uri(uriWithToken);

                // TileCache is a process-wide singleton, so CacheFolder is set before each lookup
                // to point it at this source's folder.
                switch (CachingMode)
                {
                    case MapCachingModeEnum.WhenTileIsRequested:
                        TileCache.Current.CacheFolder = CacheFolderPath;
                        // Returns null while TileCache downloads are stopped, otherwise the cached
                        // file if present, else the remote address after queueing a download.
                        return TileCache.Current.GetCachedImageUri(uriValue);
                    case MapCachingModeEnum.FullBackgroundCaching:
                        TileCache.Current.CacheFolder = CacheFolderPath;
                        return TileCache.Current.GetImageUriAndDownloadAsync(uriValue);
                    default:
                        return uriValue;
                }
            }
                catch (Exception ex)
                {
                // Also catches the UriFormatException thrown when the built address is not a valid
                // absolute URI.
                System.Diagnostics.Trace.WriteLine($"GoogleMapsHybridTileSource.GetUri failed: {ex}","Error");
            }

            return null;
        }
    }
}
