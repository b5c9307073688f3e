using Microsoft.Maps.MapControl.WPF;
using System;
using System.Linq;
using DorsaTia.Contracts;
using DorsaTia.Managers;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    /// <summary>
    /// Map mode that shows road tiles.
    /// </summary>
    public class GoogleMapsRoadMapMode : CustomMapModeBase, ICustomMapMode
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public GoogleMapsRoadMapMode(CustomMapSettings settings)
            : base(settings)
        {
            // The layer overwrites the format in these settings with the road address.
            TileLayer = new GoogleMapsRoadModeTileLayer(settings);
        }
    }

    /// <summary>
    /// Tile layer for road tiles. The format is always forced to the road address.
    /// </summary>
    public class GoogleMapsRoadModeTileLayer : MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="settings">Settings to customize the tile source.</param>
        public GoogleMapsRoadModeTileLayer(CustomMapSettings settings)
        {
            // Override settings
            settings.UriFormat = "https://tileservice.example/tiles/gr/{culture}/{z}/{x}/{y}";

            // The tile source is built from settings that already hold the road format.
            TileSource = new GoogleMapsRoadModeTileSource(settings);

            // This writes the format through to the tile source, which is where GetUri reads it.
            UriFormat = settings.UriFormat;
        }

        /// <summary>
        /// The Uri format.
        /// It has to be defined in the tile layer not the tile source.
        /// </summary>
        public string UriFormat
        {
            // This forwards to the tile source.
            get { return TileSource.UriFormat; }
            set { TileSource.UriFormat = value; }
        }

        /// <summary>
        /// A method to get the cache host.
        /// </summary>
        ITileCacheHost ITileLayer.TileSource
        {  // That's a little bit ugly, but works in MapControl classes
            // The cast relies on the tile source implementing ITileCacheHost.
            get { return (ITileCacheHost)TileSource; }
        }
    }

    /// <summary>
    /// Web service for google maps road tiles.
    /// </summary>
    public class GoogleMapsRoadModeTileSource : TileSourceBase, ITileCacheHost
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="settings">The setting to customize the tile source.</param>
        public GoogleMapsRoadModeTileSource(CustomMapSettings settings)
            : base(settings)
        {

        }

        /// <summary>
        /// Get the source for the google maps road tile.
        /// </summary>
        /// <param name="x">Tile x number.</param>
        /// <param name="y">Tile y number.</param>
        /// <param name="zoomLevel">The zoom level.</param>
        public override Uri GetUri(int x, int y, int zoomLevel)
        {
                // Any exception is traced, and the tile is then reported as null.
                try
                {
                    // With no format there is no tile to request.
                    if (string.IsNullOrEmpty(UriFormat))
                    {
                        return null;
                    }

                    string uri = UriFormat;

                    // The placeholders are substituted only when {x} is present.
                    if (uri.Contains("{x}"))
                    {
                        // Example: zoom 3, x 4, y 2 fills "{z}/{x}/{y}" as "3/4/2". {culture} is
                        // taken from the current UI culture.
                        uri = uri
                            .Replace("{culture}", UiCulture.CurrentCulture.ISOCode)
                            .Replace("{x}", x.ToString())
                            .Replace("{y}", y.ToString())
                            .Replace("{z}", zoomLevel.ToString());
                    }

                // "&" is used when the address already carries a query, and "?" otherwise.
                var separator = uri.Contains("?") ? "&" : "?";
                string uriWithToken = $"{uri}{separator}token={LicenseManager.Current.TileServiceAuthToken}";

                // A missing token is not fatal. The request is still built, ending in "token=".
                if(LicenseManager.Current.TileServiceAuthToken == null)
                {
                    System.Diagnostics.Trace.WriteLine("GoogleMapsRoadModeTileSource.GetUri: No auth token available, cannot retrieve tile.","Warning");
                }

                var uriValue = new Uri(uriWithToken);
                // The cache folder is assigned on the shared cache right before it is used, since
                // other sources may have changed it.
                switch (CachingMode)
                {
                    case MapCachingModeEnum.WhenTileIsRequested:
                        TileCache.Current.CacheFolder = CacheFolderPath;
                        return TileCache.Current.GetCachedImageUri(uriValue);
                    case MapCachingModeEnum.FullBackgroundCaching:
                        TileCache.Current.CacheFolder = CacheFolderPath;
                        return TileCache.Current.GetImageUriAndDownloadAsync(uriValue);
                    // Without caching, the tokenised remote address is returned.
                    default:
                        return uriValue;
                }
            }
                catch (Exception ex)
                {
                System.Diagnostics.Trace.WriteLine($"GoogleMapsRoadModeTileSource.GetUri failed: {ex}","Error");
            }

            return null;
        }
    }
}
