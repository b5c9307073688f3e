namespace DorsaTia.MapTileSystem
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using GalaSoft.MvvmLight.Messaging;
    using DorsaTia.Helpers;
    using DorsaTia.Messages;
    using DorsaTia.Models;
    using DorsaTia.ViewModels;

    /// <summary>
    /// Queues tile downloads for one map mode and runs at most four at once from a dispatcher
    /// timer, pausing hosts that fail repeatedly.
    /// </summary>
    public class TileLoader
    {
        /// <summary>
        /// The maximum number of parallel tile downloads.
        /// </summary>
        private const int MaxConcurrentDownloads = 4;

        /// <summary>
        /// Timeout for a single tile request.
        /// </summary>
        private const int TileRequestTimeoutMs = 10000;

        /// <summary>
        /// After this many consecutive failures a host gets paused.
        /// </summary>
        private const int FailuresBeforePause = 5;

        private static readonly TimeSpan HostPauseDuration = TimeSpan.FromMinutes(2);
        /// <summary>
        /// Host state is static and shared by all loaders, and download threads touch it, so every
        /// access goes through this lock.
        /// </summary>
        private static readonly object hostGate = new object();
        private static readonly Dictionary<string, int> hostFailures = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, DateTime> hostPausedUntil = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Hosts which already had their outdated map definitions rewritten.
        /// Used so the one-time healing only happens once per session.
        /// </summary>
        private static readonly HashSet<string> healedHosts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private static bool IsHostPaused(Uri uri)
        {
            if (uri == null)
            {
                return false;
            }

            lock (hostGate)
            {
                // An expired pause is removed on the next check and its failure count reset, so
                // the host gets a fresh run of five tries.
                if (hostPausedUntil.TryGetValue(uri.Host, out var pausedUntil))
                {
                    if (DateTime.UtcNow < pausedUntil)
                    {
                        return true;
                    }

                    hostPausedUntil.Remove(uri.Host);
                    hostFailures[uri.Host] = 0;
                }

                return false;
            }
        }

        private static void ReportHostSuccess(Uri uri)
        {
            if (uri == null)
            {
                return;
            }

            lock (hostGate)
            {
                hostFailures[uri.Host] = 0;
                hostPausedUntil.Remove(uri.Host);
            }
        }

        private static void ReportHostFailure(Uri uri)
        {
            if (uri == null)
            {
                return;
            }

            var shouldHeal = false;

            lock (hostGate)
            {
                hostFailures.TryGetValue(uri.Host, out var failures);
                failures++;
                hostFailures[uri.Host] = failures;

                // The pause is set only once while active, so further failures during a pause do
                // not extend it.
                if (failures >= FailuresBeforePause && !hostPausedUntil.ContainsKey(uri.Host))
                {
                    hostPausedUntil[uri.Host] = DateTime.UtcNow.Add(HostPauseDuration);
                    Trace.WriteLine($"TileLoader: {uri.Host} nach {failures} Fehlschlaegen fuer {HostPauseDuration.TotalMinutes} Minuten ausgesetzt.", "Warning");

                    // a host known to be outdated gets the stored map mode definitions
                    // that still reference it rewritten once
                    if (KnownOutdatedTileServers.TryGetReplacement(uri.Host, out var replacement)
                        && healedHosts.Add(replacement))
                    {
                        shouldHeal = true;
                    }
                }
            }

            // The rewrite runs outside the lock so file work does not block other downloads.
            if (shouldHeal)
            {
                HealOutdatedHost(uri.Host);
            }
        }

        /// <summary>
        /// Rewrites the stored definitions of all map modes which still use a host that
        /// we know to be outdated (see <see cref="KnownOutdatedTileServers"/>).
        /// </summary>
        private static void HealOutdatedHost(string host)
        {
            try
            {
                // Changes apply only after a mode switch or restart; loaders already running keep
                // their URIs.
                var updated = KnownOutdatedTileServers.UpgradeSettingsFiles(PathHelper.GetMapCache());
                Trace.WriteLine($"TileLoader: veralteter Kachelserver {host} erkannt - {updated} gespeicherte Kartendefinition(en) auf den aktuellen Server umgeschrieben (wirkt nach Moduswechsel/Neustart).", "Warning");
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"TileLoader.HealOutdatedHost failed: {ex}", "Error");
            }
        }

        private Regex XYZValues { get; } = new Regex(@"x=(\d+)|y=(\d+)|z=(\d+)");

        private Regex ThreeIntValues { get; } = new Regex(@"(\d+)/(\d+)/(\d+)");

        /// <summary>
        /// Initializes a new instance of the <see cref="TileLoader"/> class.
        /// </summary>
        public TileLoader(MapModeEnum mapModeEnum)
        {
            IsStopped = true;
            MapModeEnum = mapModeEnum;
        }

        /// <summary>
        /// Gets the map mode.
        /// </summary>
        public MapModeEnum MapModeEnum { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is stopped.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is stopped; otherwise, <c>false</c>.
        /// </value>
        public bool IsStopped { get; private set; }

        /// <summary>
        /// Start this instance.
        /// </summary>
        public void Start()
        {
            IsStopped = false;
        }

        /// <summary>
        /// Stop this instance.
        /// </summary>
        public void Stop()
        {
            IsStopped = true;

            // Stopping clears the queue, so restarting begins with nothing pending.
            if (BackgroundWorkTimer.IsEnabled)
            {
                BackgroundWorkTimer.Stop();
            }

            DownloadQueue.Clear();
        }

        private DispatcherTimer backgroundWorkTimer;

        /// <summary>
        /// Gets the background work timer.
        /// </summary>
        /// <value>
        /// The background work timer.
        /// </value>
        public DispatcherTimer BackgroundWorkTimer
        {
            get
            {
                if (backgroundWorkTimer == null)
                {
                    // Created lazily on first use; a DispatcherTimer ticks on the thread that
                    // created it.
                    backgroundWorkTimer = new DispatcherTimer
                    {
                        Interval = TimeSpan.FromMilliseconds(250.0),
                    };

                    backgroundWorkTimer.Tick += DoBackgroundWork;
                }

                return backgroundWorkTimer;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is background work active.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is background work active; otherwise, <c>false</c>.
        /// </value>
        private bool IsBackgroundWorkActive { get; set; }

        /// <summary>
        /// Does the background work.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void DoBackgroundWork(object sender, EventArgs e)
        {
            if (MainViewModel.Current?.IsOfflineModeActive == true)
            {
                return;
            }

            // The flag guards against a tick arriving while a pass is still running.
            if (IsStopped || IsBackgroundWorkActive)
            {
                return;
            }

            try
            {
                // The timer is halted during the pass and restarted at the end only while work
                // remains.
                BackgroundWorkTimer.Stop();
                IsBackgroundWorkActive = true;

                // reset items which are finished
                if (DownloadQueue.Any())
                {
                    var removeItems = DownloadQueue.Where(d => d.Status == TileDownloadItem.StatusEnum.FinishedSuccessFully).ToArray();
                    foreach (var removeItem in removeItems)
                    {
                        DownloadQueue.Remove(removeItem);
                    }

                    // drop items which failed
                    var failedItems = DownloadQueue.Where(d => d.Status == TileDownloadItem.StatusEnum.FinishedWithErrors).ToArray();
                    if (failedItems.Any())
                    {
                        foreach (var failedItem in failedItems)
                        {
                            DownloadQueue.Remove(failedItem);
                        }
                    }

                    var downloads = DownloadQueue.Where(d => d.Status == TileDownloadItem.StatusEnum.Created).ToArray();
                    var activeCounter = DownloadQueue.Count(d => d.Status == TileDownloadItem.StatusEnum.Active);
                    // Free slots out of four, e.g. one active download leaves three to start.
                    var workload = MaxConcurrentDownloads - activeCounter;

                    // only process a limited amount of items
                    if (downloads.Any() && workload > 0)
                    {
                        // Reversed so the most recently added tiles start first.
                        foreach (var download in downloads.Reverse().Take(workload).ToList())
                        {
                            // Tiles for a zoom level other than the map's current one are dropped
                            // instead of downloaded.
                            if (download.ZoomLevel != (int)MainViewModel.Current.Map.ZoomLevel)
                            {
                                DownloadQueue.Remove(download);
                                continue;
                            }

                            var folder = Path.GetDirectoryName(download.Filename);
                            if (!Directory.Exists(folder))
                            {
                                Directory.CreateDirectory(folder);
                            }

                            Messenger.Default.Send(new TileDownloaderMessage(MapModeEnum, DownloadQueue));
                            DownloadTileAsync(download);
                        }
                    }
                }

                // send information about finished files
                if (!DownloadQueue.Any(d => d.Status == TileDownloadItem.StatusEnum.Created || d.Status == TileDownloadItem.StatusEnum.Active))
                {
                    // With nothing created or active, a message without a queue signals that all
                    // downloads are done, and the timer stays stopped until a new tile is queued.
                    Messenger.Default.Send(new TileDownloaderMessage(MapModeEnum));
                }
                else
                {
                    BackgroundWorkTimer.Start();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"TileLoader.DoBackgroundWork failed: {ex}", "Error");
            }
            finally
            {
                IsBackgroundWorkActive = false;
            }
        }

        /// <summary>
        /// Downloads the tile asynchronous.
        /// </summary>
        /// <param name="download">The download.</param>
        private void DownloadTileAsync(TileDownloadItem download)
        {
            try
            {
                // check local name
                if (string.IsNullOrEmpty(download.Filename))
                {
                    download.Status = TileDownloadItem.StatusEnum.FinishedWithErrors;
                    download.Error = "Name of map tile cannot be null";
                    return;
                }

                // check if item exists
                if (!File.Exists(download.Filename))
                {
                    // Marked active before the task starts so the next tick counts it against the
                    // limit.
                    download.Status = TileDownloadItem.StatusEnum.Active;
                    Task.Factory.StartNew(
                        () =>
                        {
                            DownloadBitmap(download);
                        });
                }
                else
                {
                    // check existing file - delete it if the file is invalid
                    var extension = Path.GetExtension(download.Filename).ToLowerInvariant();
                    // An existing file with another extension is deleted and the item failed; an
                    // existing .png or .jpg counts as finished.
                    if (extension != ".png" &&
                        extension != ".jpg")
                    {
                        try
                        {
                            File.Delete(download.Filename);
                        }
                        catch
                        {
                        }

                        download.Status = TileDownloadItem.StatusEnum.FinishedWithErrors;
                        download.Error = "Name of map tile is invalid";
                    }
                    else
                    {
                        download.Status = TileDownloadItem.StatusEnum.FinishedSuccessFully;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"DownloadTileAsync failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Downloads the bitmap.
        /// </summary>
        /// <param name="download">The download.</param>
        internal static void DownloadBitmap(TileDownloadItem download, bool isRetry = false)
        {
            MemoryStream ms = null;

            try
            {
                download.Status = TileDownloadItem.StatusEnum.Active;

                // A paused host fails at once without any request, so no time is spent on a server
                // already judged unreachable.
                if (IsHostPaused(download.Uri))
                {
                    download.Status = TileDownloadItem.StatusEnum.FinishedWithErrors;
                    download.Error = "Kachelserver derzeit nicht erreichbar";
                    return;
                }

                var request = (HttpWebRequest)WebRequest.Create(download.Uri);
                request.UserAgent = TileRequestUserAgent.UserAgent;
                request.Timeout = TileRequestTimeoutMs;
                request.ReadWriteTimeout = TileRequestTimeoutMs;
                ms = new MemoryStream();

                using (var response = request.GetResponse())
                {
                    // Any status other than OK ends the item with an error, without counting a
                    // host failure.
                    if (response is HttpWebResponse resp && resp.StatusCode == HttpStatusCode.OK)
                    {
                        var stream = response.GetResponseStream();
                        stream.CopyTo(ms);
                        stream.Close();

                        ms.Position = 0;
                        // The data is decoded and re-encoded by the file's extension before the
                        // item counts as finished.
                        SaveImage(ms, download);
                        download.Status = TileDownloadItem.StatusEnum.FinishedSuccessFully;
                        ReportHostSuccess(download.Uri);
                    }
                    else
                    {
                        download.Status = TileDownloadItem.StatusEnum.FinishedWithErrors;
                        download.Error = "Unexpected response status";
                    }
                }
            }
            catch (WebException wex)
            {
                Trace.WriteLine($"TileLoader.DownloadBitmap failed: {wex}", "Error");

                // The failure counts before the retry check, so a retry can be skipped when this
                // failure caused a pause.
                ReportHostFailure(download.Uri);

                // retry protocol errors once while the host is not paused
                if (wex.Status == WebExceptionStatus.ProtocolError && !isRetry && !IsHostPaused(download.Uri))
                {
                    Thread.Sleep(500);
                    // Only one retry: the recursive call passes isRetry, and its own failure ends
                    // the item.
                    DownloadBitmap(download, isRetry: true);
                }
                else
                {
                    download.Status = TileDownloadItem.StatusEnum.FinishedWithErrors;
                    download.Error = wex.Message;
                }
            }
            catch (NotSupportedException nex)
            {
                download.Status = TileDownloadItem.StatusEnum.FinishedWithErrors;
                download.Error = nex.Message;
                Trace.WriteLine($"TileLoader.DownloadBitmap failed: {nex}", "Error");
            }
            catch (Exception ex)
            {
                download.Status = TileDownloadItem.StatusEnum.FinishedWithErrors;
                download.Error = ex.Message;
                Trace.WriteLine($"TileLoader.DownloadBitmap failed: {ex}", "Error");
            }
            finally
            {
                if (ms != null)
                {
                    ms.Dispose();
                }
            }
        }

        /// <summary>
        /// Saves the image.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="download">The download.</param>
        private static void SaveImage(Stream stream, TileDownloadItem download)
        {
            var localName = download.Filename;
            Stream fileStream = null;

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(localName));
                // An existing file is never overwritten, e.g. when another download already saved
                // the same tile.
                if (!File.Exists(localName))
                {
                    fileStream = File.Create(localName);

                    if (Path.GetExtension(localName).Equals(".png", StringComparison.InvariantCultureIgnoreCase))
                    {
                        var encoder = new PngBitmapEncoder()
                        {
                            Frames =
                            {
                                BitmapFrame.Create(stream),
                            },
                        };
                        encoder.Save(fileStream);
                    }
                    else if (Path.GetExtension(localName).Equals(".jpg", StringComparison.InvariantCultureIgnoreCase) ||
                             Path.GetExtension(localName).Equals(".jpeg", StringComparison.InvariantCultureIgnoreCase))
                    {
                        var encoder = new JpegBitmapEncoder()
                        {
                            Frames =
                            {
                                BitmapFrame.Create(stream),
                            },
                        };
                        encoder.Save(fileStream);
                    }
                    else
                    {
                        // Other extensions leave an empty file, because it was created above.
                        Trace.WriteLine("TileLoader.SaveImage failed: Invalid path: " + localName);
                    }
                }
            }
            catch (IOException ioex)
            {
                Trace.WriteLine($"TileLoader.SaveImage failed: {ioex}", "Error");
            }
            catch (Exception) when (fileStream != null)
            {
                fileStream.Dispose();
                fileStream = null;
                File.Delete(localName);
                throw;
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Dispose();
                }
            }
        }

        /// <summary>
        /// Gets the layer queue.
        /// </summary>
        /// <value>
        /// The layer queue.
        /// </value>
        public List<TileDownloadItem> DownloadQueue
        {
            get
            {
                if (downloadQueue == null)
                {
                    downloadQueue = new List<TileDownloadItem>();
                }

                return downloadQueue;
            }
        }

        private List<TileDownloadItem> downloadQueue;

        /// <summary>
        /// Adds to layer queue.
        /// </summary>
        /// <param name="downloadItem">The download item.</param>
        private void AddToDownloadQueue(TileDownloadItem downloadItem)
        {
            try
            {
                // Higher zoom requests remove waiting lower zoom items, so zooming in drops tiles
                // no longer needed.
                if (DownloadQueue.Count > 0 && downloadItem.ZoomLevel > 0)
                {
                    // remove all items in the queue which have a lower zoom level
                    var removeItems = DownloadQueue.Where(d => d.Status == TileDownloadItem.StatusEnum.Created && d.ZoomLevel > 0 && d.ZoomLevel < downloadItem.ZoomLevel)
                        .ToList();

                    if (removeItems is { Count: > 0 })
                    {
                        foreach (var removeItem in removeItems)
                        {
                            DownloadQueue.Remove(removeItem);
                        }
                    }
                }

                DownloadQueue.Add(downloadItem);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Downloads the tile.
        /// </summary>
        /// <param name="tileUri">The tile URI.</param>
        /// <param name="localName">Name of the local file.</param>
        public void DownloadTile(Uri tileUri, string localName)
        {
            if (IsStopped)
            {
                return;
            }

            if (!IsUriValid(tileUri))
            {
                return;
            }

            // do not add if the item already exists
            if (!DownloadQueue.Any(i => i.Uri.AbsoluteUri == tileUri.AbsoluteUri))
            {
                AddToDownloadQueue(new TileDownloadItem(tileUri, localName));
                if (!BackgroundWorkTimer.IsEnabled)
                {
                    BackgroundWorkTimer.Start();
                }
            }
        }

        /// <summary>
        /// Determines whether [is URI valid] [the specified URI].
        /// </summary>
        /// <param name="uri">The URI.</param>
        /// <returns>
        ///   <c>true</c> if [is URI valid] [the specified URI]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsUriValid(Uri uri)
        {
            // With && this rejects only relative URIs that also lack an image extension; absolute
            // URIs always go on to the pattern tests.
            if (!uri.IsAbsoluteUri &&
                !uri.AbsoluteUri.EndsWith(".png", StringComparison.InvariantCultureIgnoreCase) &&
                !uri.AbsoluteUri.EndsWith(".jpg", StringComparison.InvariantCultureIgnoreCase) &&
                !uri.AbsoluteUri.EndsWith(".jpeg", StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            // x/y/z parameters at google
            if (XYZValues.IsMatch(uri.AbsoluteUri) && XYZValues.Matches(uri.AbsoluteUri).Count == 3)
            {
                return true;
            }

            // y/z/x pattern at bing
            if (ThreeIntValues.IsMatch(uri.AbsoluteUri) && ThreeIntValues.Matches(uri.AbsoluteUri).Count == 1)
            {
                return true;
            }

            // jpeg files
            if (uri.AbsoluteUri.Contains(".jpeg?"))
            {
                return true;
            }

            // other cases are (yet) unknown
            return false;
        }
    }
}
