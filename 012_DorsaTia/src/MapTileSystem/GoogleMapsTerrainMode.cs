using Microsoft.Maps.MapControl.WPF;
using System;
using System.Linq;
using DorsaTia.Contracts;
using DorsaTia.Managers;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    /// <summary>
    /// Map mode that shows terrain tiles through its own tile layer.
    /// </summary>
    public class GoogleMapsTerrainMode : CustomMapModeBase, ICustomMapMode
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public GoogleMapsTerrainMode(CustomMapSettings settings)
            : base(settings)
        {
            // The layer writes its fixed terrain format into the settings, so the settings object
            // is changed after this call.
            TileLayer = new GoogleMapsTerrainTileLayer(settings);
        }
    }

    /// <summary>
    /// Tile layer for terrain tiles. It replaces any configured format with the terrain address.
    /// </summary>
    public class GoogleMapsTerrainTileLayer : MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="settings">Settings to customize the tile source.</param>
        public GoogleMapsTerrainTileLayer(CustomMapSettings settings)
        {
            // Override settings
            settings.UriFormat = "https://tileservice.example/tiles/gt/{culture}/{z}/{x}/{y}";

            // The tile source copies the settings in its constructor, so the format has to be set
            // before this line.
            TileSource = new GoogleMapsTerrainTileSource(settings);

            // This writes the format through to the tile source, so the source sees it even if its
            // constructor did not read it.
            UriFormat = settings.UriFormat;
        }

        /// <summary>
        /// The Uri format.
        /// </summary>
        public string UriFormat
        {
            // The format lives on the tile source. This property only forwards to it.
            get { return TileSource.UriFormat; }
            set { TileSource.UriFormat = value; }
        }

        /// <summary>
        /// A method to get the cache host.
        /// </summary>
        ITileCacheHost ITileLayer.TileSource
        {  // That's a little bit ugly, but works in MapControl classes
            // The cast holds only because every tile source assigned here implements
            // ITileCacheHost.
            get { return (ITileCacheHost)TileSource; }
        }
    }

    /// <summary>
    /// Tile source for terrain tiles. It always builds addresses without caching.
    /// </summary>
    public class GoogleMapsTerrainTileSource : TileSourceBase, ITileCacheHost
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="settings">The settings to customize the tile source.</param>
        public GoogleMapsTerrainTileSource(CustomMapSettings settings)
            : base(settings)
        {
            // I f we don't disable the caching here, then the request will not receive the token stuff correctly.
            CachingMode = MapCachingModeEnum.NoCaching;
        }

        /// <param name="x">The x-tile number.</param>
        /// <param name="y">The y-tile number.</param>
        /// <param name="zoomLevel">The zoom level.</param>
        public override Uri GetUri(int x, int y, int zoomLevel)
        {
            // Any failure while building the address is traced and turns into a null tile.
            try
            {
                if (string.IsNullOrEmpty(UriFormat))
                {
                    return null;
                }

                string uri = UriFormat;

                // Placeholders are filled only when the format has an {x}.
                if (uri.Contains("{x}"))
                {
                    uri = uri
                        .Replace("{culture}", UiCulture.CurrentCulture.ISOCode)
                        .Replace("{x}", x.ToString())
                        .Replace("{y}", y.ToString())
                        .Replace("{z}", zoomLevel.ToString());
                }

                // Example: "…/5/17/11" becomes "…/5/17/11?token=" followed by the token, while
                // "…?a=1" gets "&token=".
                var separator = uri.Contains("?") ? "&" : "?";
                string uriWithToken = $"{uri}{separator}token={LicenseManager.Current.TileServiceAuthToken}";

                // A null token still produces a request, with an empty token value. Only a warning
                // is traced.
                if (LicenseManager.Current.TileServiceAuthToken == null)
                {
                    System.Diagnostics.Trace.WriteLine("GoogleMapsRoadModeTileSource.GetUri: No auth token available, cannot retrieve tile.", "Warning");
                }

                var uriValue = new Uri(uriWithToken);

                switch (CachingMode)
                {
                    case MapCachingModeEnum.WhenTileIsRequested:
                        TileCache.Current.CacheFolder = CacheFolderPath;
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
                System.Diagnostics.Trace.WriteLine($"GoogleMapsTerrainTileSource.GetUri failed: {ex}", "Error");
            }

            return null;
        }
    }
}
