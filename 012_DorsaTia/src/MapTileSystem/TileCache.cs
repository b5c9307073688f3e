using System;
using System.Linq;
using System.IO;
using System.Diagnostics;
using DorsaTia.Models;

namespace DorsaTia.MapTileSystem
{
    /// <summary>
    /// A tile cache should not be a regular class that can be instantiated.
    /// </summary>
    public class TileCache
    {
        /// <summary>
        /// The single shared instance. It is created lazily on first access and without locking.
        /// </summary>
        private static TileCache current;
        /// <summary>
        /// The map mode the current tile loader was built for.
        /// </summary>
        private MapModeEnum mapModeEnum;
        private TileLoader tileLoader;

        /// <summary>
        /// The only way to get a TileCache instance.
        /// </summary>
        public static TileCache Current
        {
            get
            {
                // The instance is created lazily on first use.
                if (current == null)
                {
                    current = new TileCache();
                }

                return current;
            }
        }

        /// <summary>
        /// The constructor is private, so Current is the only way to get the cache.
        /// </summary>
        private TileCache()
        {

        }

        /// <summary>
        /// If true, then the download is stopped.
        /// </summary>
        public bool IsStopped { get; private set; } = true;

        /// <summary>
        /// Manage tile loader.
        /// </summary>
        public MapModeEnum MapModeEnum
        {
            get { return mapModeEnum; }
            set
            {
                // Setting the same mode again keeps the existing loader and its queue.
                if(mapModeEnum != value)
                {
                    // Pending downloads are stopped first, so tiles of the old mode are not
                    // written while the loader is swapped.
                    StopDownloads();
                    tileLoader = null;
                    // The new loader starts stopped. Downloads must be enabled again before they
                    // resume.
                    tileLoader = new TileLoader(value);
                }

                mapModeEnum = value;
            }
        }

        /// <summary>
        /// Enable the tile download again.
        /// </summary>
        public void EnableDownloads()
        {
            // The flag is cleared before the loader starts, so lookups that arrive meanwhile are
            // not refused.
            IsStopped = false;

            TileLoader.Start();
        }

        /// <summary>
        /// Stop the tile downloads.
        /// </summary>
        public void StopDownloads()
        {
            // The flag is set first, so new lookups return null while the loader is stopping.
            IsStopped = true;

            TileLoader.Stop();
        }

        /// <summary>
        /// Get the current tile loader.
        /// </summary>
        private TileLoader TileLoader
        {
            get
            {
                // The loader is created on demand for the current mode, so Start and Stop work
                // even before a mode has been set.
                if(tileLoader == null)
                {
                    tileLoader = new TileLoader(MapModeEnum);
                }

                return tileLoader;
            }
        }

        /// <summary>
        /// The folder to cache the tiles.
        /// </summary>
        public string CacheFolder { get; set; }

        /// <summary>
        /// User agent used for map tile web responses.
        /// </summary>
        public string UserAgent { get; set; }

        /// <summary>
        /// Get the image uri for a certain uri.
        /// </summary>
        /// <param name="uri">The image uri to check.</param>
        /// <returns>A uri that can be used for the image.</returns>
        public Uri GetCachedImageUri(Uri uri)
        {
            // Check if the downloads are enabled
            if (IsStopped)
            {
                // While stopped, this returns no address at all, not even the remote one.
                return null;
            }

            Uri getUri = null;

            try
            {
                // The cache file name is derived from the tile address and the folder currently
                // set by the calling tile source.
                string fileName = TileCacheFilenameParser.GetCacheFileName(uri, CacheFolder);

                // Change path char.
                fileName = fileName.Replace("/", "\\");

                if (File.Exists(fileName))
                {
                    // A cached tile is served from disk as a file URI.
                    getUri = new Uri(fileName);
                }
                else
                {
                    // A tile is queued only once. A repeated request for the same address does not
                    // add a duplicate entry.
                    if(!TileLoader.DownloadQueue.Any(i => i.Uri == uri))
                    {
                        TileLoader.DownloadQueue.Add(new TileDownloadItem(uri, fileName));

                        // The background timer is started only if it is idle, so queuing many
                        // tiles does not restart it.
                        if(!TileLoader.BackgroundWorkTimer.IsEnabled)
                        {
                            TileLoader.BackgroundWorkTimer.Start();
                        }
                    }                                     

                    // Use the remote source directly. 
                    getUri = uri;
                }
            }
            catch (Exception ex)
            {
                // On failure this returns null, or the file URI if that was already set.
                Trace.WriteLine($"TileCache.GetCachedImageUri failed: {ex}","Error");
            }

            return getUri;
        }

        /// <summary>
        /// Method to get the cached image uri that downloads missing images in their own background thread.
        /// </summary>
        /// <param name="uri">The requested web image uri.</param>
        /// <returns>The cached uri.</returns>
        public Uri GetImageUriAndDownloadAsync(Uri uri)
        {
            // A null address or a stopped cache yields no tile.
            if(IsStopped || uri == null)
            {
                return null;
            }

            Uri getUri = null;
            
            try
            {
                // The file name is built from the address and the folder set just before this
                // call.
                string fileName = TileCacheFilenameParser.GetCacheFileName(uri, CacheFolder);

                // This is the same separator normalisation as in GetCachedImageUri, so both
                // methods map an address to the same file.
                fileName = fileName.Replace("/", "\\");
                
                // Check if the tile is already cached.
                if (File.Exists(fileName))
                {
                    getUri = new Uri(fileName);
                }
                else
                {
                    // A tile is queued only once, and later requests only get the remote address.
                    if (!TileLoader.DownloadQueue.Any(i => i.Uri == uri))
                    {
                        TileLoader.DownloadQueue.Add(new TileDownloadItem(uri, fileName));
                        
                        // The timer is started only when it is idle.
                        if (!TileLoader.BackgroundWorkTimer.IsEnabled)
                        {
                            TileLoader.BackgroundWorkTimer.Start();
                        }
                    }

                    // Use the remote source directly. 
                    getUri = uri;

                }
            }
            catch (Exception ex)
            {
                // On failure this returns null, or the file URI if that was already set.
                Trace.WriteLine($"TileCache.GetImageUriAndDownloadAsync failed: {ex}","Error");
            }

            return getUri;
        }
    }
}
