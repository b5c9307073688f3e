using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DorsaTia.CustomControls;
using DorsaTia.Messages;
using DorsaTia.MapTileSystem;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Manages Overlay Layer for Google Street View Coverage
    /// </summary>
    public sealed class StreetViewCoverageManager
    {
        #region private members
        private static StreetViewCoverageManager instance;

        /// <summary>The overlay, kept so EnsureVisible can check and restore its position without
        /// rebuilding it. Null while hidden.</summary>
        private MapLayerStreetViewCoverage layer;

        /// <summary>The map the overlay is on.</summary>
        private CustomMap currentMap;

        /// <summary>Cached alpha channels of the overlay tiles, keyed "{z}/{x}/{y}". The cap bounds
        /// it over a long run of panning around; it's cheap to fill again.</summary>
        private readonly Dictionary<string, byte[]> tileAlphaCache = new Dictionary<string, byte[]>();
        private const int TileAlphaCacheLimit = 32;

        // Search window around the tested point, in pixels of a 256 px tile, and the minimum
        // alpha (0-255) for a pixel to count as "covered".
        private const int HitTestRadiusPixels = 3;
        private const int HitTestAlphaThreshold = 32;
        #endregion

        public static StreetViewCoverageManager Current
        {
            get
            {
                return instance ?? (instance = new StreetViewCoverageManager());
            }
        }

        /// <summary>Whether the overlay is currently on the map.</summary>
        public bool IsShown { get; private set; }

        /// <summary>
        /// Puts the street view coverage overlay on the given map, directly above its tile layers.
        /// No-op for a null map (e.g. before the page loaded). Safe to call repeatedly.
        /// </summary>
        public void Show(CustomMap map)
        {
            try
            {
                if (map == null) return;

                Hide();
                currentMap = map;
                layer = new MapLayerStreetViewCoverage();
                // Inserted just above the tiles rather than appended, so pins and routes added
                // earlier stay drawn over the coverage.
                InsertAboveTileLayers();

                // Listen for map mode switches so the overlay rises back above new tile layers.
                Messenger.Default.Register<MapModeChangedMessage>(this, OnMapModeChanged);

                IsShown = true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"StreetViewCoverageManager.Show failed: {ex}", "Error");
            }
        }

        /// <summary>Takes the overlay off the map. No-op when it isn't shown.</summary>
        public void Hide()
        {
            try
            {
                Messenger.Default.Unregister<MapModeChangedMessage>(this);
                if (currentMap != null && layer != null)
                    currentMap.Children.Remove(layer);
                layer = null;
                IsShown = false;
                // The cache is tied to one showing; a later Show fetches fresh tiles.
                lock (tileAlphaCache) { tileAlphaCache.Clear(); }
            }
            catch (Exception ex) { Trace.WriteLine($"StreetViewCoverageManager.Hide failed: {ex}", "Error"); }
        }

        /// <summary>Keeps the overlay above every tile layer without rebuilding it when nothing
        /// needs to change. It is only re-inserted when it's missing or a tile layer has been
        /// added on top of it since (e.g. the base map loading a new mode's tiles).</summary>
        public void EnsureVisible()
        {
            try
            {
                if (!IsShown || currentMap == null || layer == null) return;

                var layerIndex = currentMap.Children.IndexOf(layer);
                var tileLayerAbove = false;
                // layerIndex below zero ends the loop at once; the missing layer is then handled
                // by the check below.
                for (var i = layerIndex + 1; layerIndex >= 0 && i < currentMap.Children.Count; i++)
                {
                    if (currentMap.Children[i] is MapTileLayer) { tileLayerAbove = true; break; }
                }

                if (layerIndex < 0 || tileLayerAbove)
                    InsertAboveTileLayers();
            }
            catch (Exception ex) { Trace.WriteLine($"StreetViewCoverageManager.EnsureVisible failed: {ex}", "Error"); }
        }

        private void OnMapModeChanged(MapModeChangedMessage message)
        {
            EnsureVisible();
        }

        // The overlay sits directly above the map's last tile layer, below anything added after it.
        private void InsertAboveTileLayers()
        {
            if (currentMap == null || layer == null) return;

            // Removing first keeps the computed index valid and avoids adding the same element
            // twice, which WPF refuses.
            currentMap.Children.Remove(layer); // no-op when it isn't there yet
            var insertIndex = 0;
            for (var i = 0; i < currentMap.Children.Count; i++)
                if (currentMap.Children[i] is MapTileLayer) insertIndex = i + 1;
            currentMap.Children.Insert(insertIndex, layer);
        }

        /// <summary>
        /// Asynchronously checks whether the street view coverage layer has content at the given location.
        /// </summary>
        public async Task<bool> HitTestAsync(Location location, double mapZoomLevel)
        {
            try
            {
                if (!IsShown || location == null)
                    return false;

                // The coverage is only tested from zoom 14 up.
                if (Math.Round(mapZoomLevel) < 14) return false;

                // Zoom is capped at 21, so deeper map zooms test against zoom-21 tiles.
                int zoom = Math.Min((int)Math.Round(mapZoomLevel), 21);

                double numTiles = Math.Pow(2, zoom);
                const int tileSize = 256;

                double latRad = (location.Latitude * Math.PI) / 180.0;
                double lonRad = (location.Longitude + 180.0) / 360.0;
                // Web Mercator: y = 0.5 - ln(tan φ + sec φ) / 2π; at latitude 0 this is 0.5, the
                // middle of the world.
                double mercY = 0.5 - Math.Log(Math.Tan(latRad) + 1.0 / Math.Cos(latRad)) / (2 * Math.PI);

                // Clamped just below 1 so longitude 180 or polar latitudes still map to the last
                // tile instead of one past the edge.
                double normX = Math.Max(0, Math.Min(lonRad, 0.9999999));
                double normY = Math.Max(0, Math.Min(mercY, 0.9999999));

                double pixelX = normX * numTiles * tileSize;
                double pixelY = normY * numTiles * tileSize;

                // Example: at zoom 14 there are 16384 tiles per axis; a pixelX of 1000.7 gives
                // tileX 3 and offsetX 232.
                int tileX = (int)(pixelX / tileSize);
                int tileY = (int)(pixelY / tileSize);
                int offsetX = (int)(pixelX - (tileX * tileSize));
                int offsetY = (int)(pixelY - (tileY * tileSize));

                // Fetch the overlay tile and read back its alpha channel only.
                byte[] alpha = await GetTileAlphaAsync(zoom, tileX, tileY);
                if (alpha == null)
                    return false;

                // Any alpha above the threshold in a small window around the point counts as
                // "covered". A 512 px tile scales the point and the window along.
                int size = (int)Math.Round(Math.Sqrt(alpha.Length));
                // A 512 px tile gives scale 2; any other size yields 1, and ExtractAlphaChannel
                // only returns 256 or 512.
                int scale = Math.Max(1, size / tileSize);
                int centerX = offsetX * scale;
                int centerY = offsetY * scale;
                int radius = HitTestRadiusPixels * scale;
                for (int dy = -radius; dy <= radius; dy++)
                {
                    // Clamping to the tile edge means the window never reads from the neighbouring
                    // tile; points near an edge test edge pixels again instead.
                    int row = Math.Min(Math.Max(centerY + dy, 0), size - 1);
                    for (int dx = -radius; dx <= radius; dx++)
                    {
                        int column = Math.Min(Math.Max(centerX + dx, 0), size - 1);
                        // Example: radius 3 on a 256 px tile checks a 7×7 window, 49 pixels, and
                        // stops at the first alpha above 32.
                        if (alpha[row * size + column] > HitTestAlphaThreshold)
                            return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"StreetViewCoverageManager.HitTestAsync failed: {ex}", "Error");
                return false;
            }
        }

        /// <summary>
        /// One shared client for all tile requests; the 5 s timeout makes a slow tile count as no
        /// coverage instead of holding up the hit test.
        /// </summary>
        private static readonly HttpClient TileHttpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

        /// <summary>Fetches one overlay tile and returns its full-resolution alpha channel, or
        /// null if the tile can't be fetched or decoded. Cached per coordinate
        /// (see <see cref="tileAlphaCache"/>).</summary>
        private async Task<byte[]> GetTileAlphaAsync(int z, int x, int y)
        {
            var key = $"{z}/{x}/{y}";
            lock (tileAlphaCache)
            {
                // Two concurrent misses for one key both fetch; the later store just overwrites
                // the same data.
                if (tileAlphaCache.TryGetValue(key, out var cached)) return cached;
            }

            try
            {
                var url = StreetViewCoverageTileSource.BuildTileUri(x, y, z);
                // ConfigureAwait(false) keeps the fetch and decode off the UI thread; the lock
                // guards the cache across threads.
                var bytes = await TileHttpClient.GetByteArrayAsync(url).ConfigureAwait(false);
                // Offload the CPU-bound PNG-decode + alpha-extract to the thread pool.
                // ExtractAlphaChannel only reads `bytes` and allocates its own output arrays —
                // no shared state, safe off-thread.
                var alpha = await Task.Run(() => ExtractAlphaChannel(bytes)).ConfigureAwait(false);
                // Undecodable tiles are not cached, so the next hit test on that tile tries the
                // fetch again.
                if (alpha == null)
                    return null;

                lock (tileAlphaCache)
                {
                    if (tileAlphaCache.Count >= TileAlphaCacheLimit)
                        // Started fresh rather than evicting single entries: a forgotten tile
                        // costs one re-fetch.
                        tileAlphaCache.Clear();
                    tileAlphaCache[key] = alpha;
                }
                return alpha;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"StreetViewCoverageManager.GetTileAlphaAsync {key} failed: {ex}", "Warning");
                return null;
            }
        }

        /// <summary>Decodes raw PNG bytes and returns one alpha value per pixel (width² bytes),
        /// or null if the bytes don't decode to a square 256 or 512 px tile. The image is
        /// converted to BGRA32, whose last byte per pixel is the alpha.</summary>
        private static byte[] ExtractAlphaChannel(byte[] pngBytes)
        {
            using (var stream = new MemoryStream(pngBytes))
            {
                var decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                if (decoder.Frames.Count == 0) return null;

                BitmapSource source = decoder.Frames[0];
                var pixelSize = source.PixelWidth;
                // HitTestAsync derives the side length from the array length, so only square tiles
                // give a correct row stride.
                if (source.PixelHeight != pixelSize || (pixelSize != 256 && pixelSize != 512))
                    return null;   // not a square tile of known resolution -- refuse rather than guess

                // Converting to Bgra32 puts alpha at every fourth byte whatever the PNG's own
                // format, including ones without alpha, which come out fully opaque.
                var converted = new FormatConvertedBitmap(source, System.Windows.Media.PixelFormats.Bgra32, null, 0);
                var pixelCount = pixelSize * pixelSize;
                var bgra = new byte[pixelCount * 4];
                converted.CopyPixels(bgra, pixelSize * 4, 0);

                var alpha = new byte[pixelCount];
                for (var i = 0; i < alpha.Length; i++)
                    alpha[i] = bgra[i * 4 + 3];
                return alpha;
            }
        }
    }
}
