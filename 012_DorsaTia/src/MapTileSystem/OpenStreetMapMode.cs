using System;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Contracts;
using DorsaTia.Helpers;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    /// <summary>
    /// Map mode that shows standard street map tiles.
    /// </summary>
    public class OpenStreetMapMode : CustomMapModeBase, ICustomMapMode
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public OpenStreetMapMode(CustomMapSettings settings)
            : base(settings)
        {
            // The layer normalises the format stored in these settings.
            TileLayer = new OpenStreetMapTileLayer(settings);
        }
    }

    /// <summary>
    /// Tile layer for street map tiles. The configured format is passed through
    /// OpenStreetMapRedirect before use.
    /// </summary>
    public class OpenStreetMapTileLayer : MapTileLayer, ITileLayer, IForegroundTileLayer
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public OpenStreetMapTileLayer(CustomMapSettings settings)
        {
            // This runs before the tile source is built, so the source gets the normalised format.
            settings.UriFormat = OpenStreetMapRedirect.NormalizeUri(settings.UriFormat);

            TileSource = new OpenStreetMapTileSource(settings);

            // ApiKey is appended after normalisation, as is. A null or empty key adds nothing.
            UriFormat = settings.UriFormat + settings.ApiKey;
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
    /// Tile source for street map tiles. No token is appended to its addresses.
    /// </summary>
    public class OpenStreetMapTileSource : TileSourceBase, ITileCacheHost
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="settings">The setting to customize the tile source.</param>
        public OpenStreetMapTileSource(CustomMapSettings settings)
            : base(settings)
        {

        }

        /// <summary>
        /// This has to be overwritten for all tile providers who support caching.
        /// </summary>
        public override bool IsCachingSupported { get { return true; } }

        /// <param name="x">The x-tile number.</param>
        /// <param name="y">The y-tile number.</param>
        /// <param name="zoomLevel">The zoom level.</param>
        public override Uri GetUri(int x, int y, int zoomLevel)
        {
            // Any failure is traced and ends in a null tile.
            try
            {
                // With no format, no tile is requested.
                if (string.IsNullOrEmpty(UriFormat))
                {
                    return null;
                }

                string uri = UriFormat;

                // Placeholders are filled only when {x} is present. Example: zoom 2, x 1, y 3
                // gives "2/1/3".
                if (uri.Contains("{x}"))
                {
                    uri = uri
                        .Replace("{culture}", UiCulture.CurrentCulture.ISOCode)
                        .Replace("{x}", x.ToString())
                        .Replace("{y}", y.ToString())
                        .Replace("{z}", zoomLevel.ToString());
                }

                // Unlike the token-based sources, the filled format is used as the address
                // directly.
                var uriValue = new Uri(uri);

                switch (CachingMode)
                {
                    case MapCachingModeEnum.WhenTileIsRequested:
                        // The shared cache folder is set per call because all sources use the same
                        // TileCache.
                        TileCache.Current.CacheFolder = CacheFolderPath;
                        return TileCache.Current.GetCachedImageUri(uriValue);
                    case MapCachingModeEnum.FullBackgroundCaching:
                        TileCache.Current.CacheFolder = CacheFolderPath;
                        return TileCache.Current.GetImageUriAndDownloadAsync(uriValue);
                    default:
                        // Without caching, the remote address is returned.
                        return uriValue;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"OpenStreetMapMode.GetUri failed: {ex}","Error");
            }

            return null;
        }
    }
}
