/*
 * Moves files between the app and Azure file shares: it lists and downloads tutorial videos,
 * downloads a cached offers list, uploads and downloads GPX tracks and routes through
 * caller-supplied SAS URIs, and fetches elevation data by ranged HTTP requests. Share-key methods
 * build a ShareClient from a connection string, create a read SAS valid for ten minutes and fetch
 * the file with WebClient, while SAS-URI methods build a ShareFileClient straight from the URI.
 * The blocking downloads drive the shared ProgressInfoManager.Current display, opening it before
 * the work and closing it in a finally block. The video, tutorial-list and offers methods log
 * failures with Trace and return false or null, the uploads return false, and the track, route and
 * elevation downloads throw instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Device.Location;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Azure.Storage.Files.Shares;
using Azure.Storage.Files.Shares.Models;
using Azure.Storage.Sas;
using Newtonsoft.Json;
using DorsaTia.Contracts;
using DorsaTia.Exceptions;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.ViewModels;
using Windows.Devices.Geolocation;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Holds only static members; the one piece of shared state is the download flag below.
    /// </summary>
    public class AzureStorageHelper
    {
        /// <summary>
        /// Shared between DownloadTutorialVideo and its completion handler; true while a video
        /// download is in flight, so a second call returns false instead of starting another.
        /// </summary>
        private static bool IsDownloadActive { get; set; }

        /// <summary>
        /// Starts an asynchronous WebClient download of the named file from the share's Videos
        /// folder to targetVideoName, then blocks the caller in a polling loop with a progress
        /// display until it ends or is cancelled. Returns true only if the target file exists
        /// afterwards; a video not in the listing, a cancelled download or any exception gives
        /// false.
        /// </summary>
        public static bool DownloadTutorialVideo(Window window, string videoName, string targetVideoName)
        {
            try
            {
                if (IsDownloadActive)
                    return false;

                var share = new ShareClient(
                "DefaultEndpointsProtocol=https;AccountName=<video-storage-account>;AccountKey=<video-storage-account-key>;EndpointSuffix=core.windows.net",
                "jumpstart");

                var client = share.GetRootDirectoryClient();
                var directoryClient = client.GetSubdirectoryClient("Videos");

                // Lists the whole Videos folder and matches the name with ordinal, case-sensitive
                // string equality, so a file is only fetched when it is listed under exactly that
                // name.
                if (directoryClient.GetFilesAndDirectories().Any(i => i.Name == videoName))
                {
                    var fileClient = directoryClient.GetFileClient(videoName);
                    // CanGenerateSasUri is true only when the client holds the shared-key
                    // credential from the connection string, which the SAS must be signed with.
                    if (fileClient.CanGenerateSasUri)
                    {
                        // Read-only SAS that expires ten minutes from now; WebClient then fetches
                        // the file over HTTPS with that URI alone, needing no Azure credentials
                        // itself.
                        var sasUri = fileClient.GenerateSasUri(ShareFileSasPermissions.Read, DateTimeOffset.Now.AddMinutes(10));
                        if (sasUri != null)
                        {
                            var wc = new WebClient();
                            // Removing an old copy first means the File.Exists result at the end
                            // can only be true for a file this call wrote.
                            if (File.Exists(targetVideoName))
                                File.Delete(targetVideoName);

                            wc.DownloadFileCompleted += WebClient_DownloadFileCompleted;
                            wc.DownloadFileAsync(sasUri, targetVideoName);
                            // Set after starting the download; the completion handler clears it,
                            // and the wait loop below also ends once the client is no longer busy.
                            IsDownloadActive = true;

                            // progress counts one-second ticks and max is the starting total; each
                            // tick reports progress out of max + progress, e.g. 1 of 11, then 2 of
                            // 12, then 3 of 13, so the bar creeps upward without reaching full.
                            var progress = 1;
                            var max = 10;
                            ProgressInfoManager.Current.Open(window, 0, progress, max, Resources.Progress_DownloadingVideo, null, nameof(DownloadTutorialVideo));

                            // Blocks the calling thread, polling once a second until the
                            // client finishes, the completion handler clears the flag or the
                            // user cancels.
                            while (IsDownloadActive && wc.IsBusy)
                            {
                                ProgressInfoManager.Current.ReportProgress(Resources.Progress_DownloadingVideo, progress, max + progress, nameof(DownloadTutorialVideo));
                                progress++;

                                System.Threading.Thread.Sleep(1000);

                                // Cancellation is checked after each sleep; CancelAsync stops the
                                // WebClient and the method returns false, with the finally block
                                // still clearing the flag and closing the progress display.
                                if (ProgressInfoManager.Current.IsCancellationRequested)
                                {
                                    wc.CancelAsync();
                                    return false;
                                }
                            }
                        }
                    }

                    // Reached after the loop ends or when no SAS could be made; success is judged
                    // only by the presence of the target file.
                    return File.Exists(targetVideoName);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("AzureStorageHelper.DownloadFile failed: {0}", ex), "Error");
            }
            finally
            {
                // Closing here as well as in the completion handler covers exits where the handler
                // has not run, such as cancellation or an exception.
                IsDownloadActive = false;
                ProgressInfoManager.Current.Close(false, nameof(DownloadTutorialVideo));
            }

            return false;
        }

        /// <summary>
        /// Raised by WebClient when the async download finishes, fails or is cancelled; it closes
        /// the progress display and clears the flag, which ends the wait loop in
        /// DownloadTutorialVideo.
        /// </summary>
        private static void WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                ProgressInfoManager.Current.Close(false, nameof(WebClient_DownloadFileCompleted));
                IsDownloadActive = false;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("AzureStorageHelper.WebClient_DownloadFileCompleted failed: {0}", ex), "Error");
            }
            finally
            {
                // Resets the mouse cursor to the arrow even if closing the progress display threw.
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Returns every file and subfolder entry in the share's Videos folder, or null if the
        /// listing fails, so callers must check for null rather than an empty list.
        /// </summary>
        public static List<ShareFileItem> GetAvailableTutorials()
        {
            try
            {
                var share = new ShareClient(
                    "DefaultEndpointsProtocol=https;AccountName=<video-storage-account>;AccountKey=<video-storage-account-key>;EndpointSuffix=core.windows.net",
                    "jumpstart");
                var client = share.GetRootDirectoryClient();
                var directoryClient = client.GetSubdirectoryClient("Videos");
                var directory = directoryClient.GetFilesAndDirectories().ToList();
                return directory;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("AzureStorageHelper.GetAvailableTutorials failed: {0}", ex), "Error");
            }
            return null;
        }

        /// <summary>
        /// Returns the offers list from RegionalOffers.json, reading a copy cached in the user's
        /// temp folder when one exists, is recent enough and forceDownload is false, and otherwise
        /// downloading a fresh copy from the offers share over a ten-minute read SAS. Returns null
        /// if the file is not on the share, no SAS can be made or anything throws.
        /// </summary>
        public static List<RegionalOffer> GetRegionalOffers(bool forceDownload = false)
        {
            string filename = "RegionalOffers.json";
            try
            {
                string filenameExt = Path.Combine(Path.GetTempPath(), filename);
                if (File.Exists(filenameExt) && forceDownload == false)
                {
                    var creationTime = File.GetCreationTime(filenameExt);
                    // The cache is reused while its creation time plus seven days is on or after
                    // today's midnight; e.g. a file created on the 3rd at 15:00 is still read on
                    // the 10th and re-downloaded from the 11th.
                    if (creationTime.AddDays(7) >= DateTime.Today)
                    {
                        var offers = File.ReadAllText(filenameExt);
                        // The raw JSON has the key "NortWest" rewritten to "NorthWest" before
                        // deserializing, so either spelling in the file is read under the
                        // NorthWest key.
                        return JsonConvert.DeserializeObject<List<RegionalOffer>>(offers.Replace("\"NortWest\":", "\"NorthWest\":"));
                    }
                }

                var share = new ShareClient(
                    "DefaultEndpointsProtocol=https;AccountName=<offers-storage-account>;AccountKey=<offers-storage-account-key>;EndpointSuffix=core.windows.net",
                    "offers");
                var client = share.GetRootDirectoryClient();
                var directory = client.GetFilesAndDirectories();
                if (directory.Any(i => i.Name == filename))
                {
                    var fileName = directory.First(i => i.Name == filename);
                    var fileClient = client.GetFileClient(fileName.Name);
                    if (fileClient.CanGenerateSasUri)
                    {
                        var sasUri = fileClient.GenerateSasUri(ShareFileSasPermissions.Read, DateTimeOffset.Now.AddMinutes(10));
                        if (sasUri != null)
                        {
                            var wc = new WebClient();

                            if (File.Exists(filenameExt))
                                File.Delete(filenameExt);

                            // Synchronous download straight into the temp cache path, so later
                            // calls can read it from disk instead of the share.
                            wc.DownloadFile(sasUri, filenameExt);

                            if (File.Exists(filenameExt))
                            {
                                var offers = File.ReadAllText(filenameExt);
                                return JsonConvert.DeserializeObject<List<RegionalOffer>>(offers.Replace("\"NortWest\":", "\"NorthWest\":"));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("AzureStorageHelper.DownloadRegionalOffers failed: {0}", ex), "Error");
            }

            return null;
        }

        /// <summary>
        /// Exports the track to a GPX file in the cache, overwrites the existing share file named
        /// by the SAS URI with its bytes and returns true. It returns false if that share file does
        /// not exist or any step throws, and the exported file is deleted in every case.
        /// </summary>
        public static async Task<bool> UploadTrackAsync(TrackViewModel track, string sasUri)
        {
            string trackFilename = string.Empty;
            try
            {
                trackFilename = GpxHelper.ExportTrackToCacheEx(track);
                
                var shareFile = new ShareFileClient(new Uri(sasUri));
                if ((await shareFile.ExistsAsync()).Value)
                {
                    var bytes = File.ReadAllBytes(trackFilename);
                    // With overwrite set, OpenWrite recreates the share file at exactly MaxSize
                    // bytes and writes from offset 0, so the old content is fully replaced by the
                    // local bytes.
                    var stream = shareFile.OpenWrite(true, 0, new ShareFileOpenWriteOptions { MaxSize = bytes.Length });
                    stream.Write(bytes, 0, bytes.Length);
                    await stream.FlushAsync();
                    return true;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // trackFilename stays empty if the export threw, and File.Exists on an empty path
                // is false, so nothing is deleted then.
                if (File.Exists(trackFilename))
                    File.Delete(trackFilename);
            }

            return false;
        }

        /// <summary>
        /// Same upload as UploadTrackAsync for a route; when routeFilename is given the export is
        /// skipped and that file is uploaded instead, and in either case the local file is deleted
        /// afterwards, so callers must not pass a file they still need.
        /// </summary>
        public static async Task<bool> UploadRouteAsync(RouteViewModel route, string sasUri, string routeFilename=null)
        {
            try
            {
                if (routeFilename == null)
                    routeFilename = GpxHelper.ExportRouteToCacheEx(route);

                var shareFile = new ShareFileClient(new Uri(sasUri));
                if ((await shareFile.ExistsAsync()).Value)
                {
                    var bytes = File.ReadAllBytes(routeFilename);
                    var stream = shareFile.OpenWrite(true, 0, new ShareFileOpenWriteOptions { MaxSize = bytes.Length });
                    stream.Write(bytes, 0, bytes.Length);
                    await stream.FlushAsync();
                    return true;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (File.Exists(routeFilename))
                    File.Delete(routeFilename);
            }

            return false;
        }

        /// <summary>
        /// Uploads an existing GPX file as it is through the SAS URI; unlike the track and route
        /// uploads, the local file is left in place.
        /// </summary>
        public static async Task<bool> UploadGpxFileAsync(string filename, string sasUri)
        {
            try
            {
                var shareFile = new ShareFileClient(new Uri(sasUri));
                if ((await shareFile.ExistsAsync()).Value)
                {
                    var bytes = File.ReadAllBytes(filename);
                    var stream = shareFile.OpenWrite(true, 0, new ShareFileOpenWriteOptions { MaxSize = bytes.Length });
                    stream.Write(bytes, 0, bytes.Length);
                    await stream.FlushAsync();
                    return true;
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// Downloads the file behind trackInfo.SasUri into the cache under trackInfo.Filename and
        /// returns normally only if that file then exists. A null or invalid trackInfo, or a share
        /// file that does not exist, ends in InvalidDataException; any exception thrown during the
        /// attempt is logged and rethrown as CloudAccessException carrying only its message.
        /// </summary>
        internal static async Task DownloadTrack(TrackInfo trackInfo)
        {
            string file = string.Empty;
            try
            {
                if (trackInfo != null && trackInfo.IsValid)
                {
                    var shareFile = new ShareFileClient(new Uri(trackInfo.SasUri));
                    if ((await shareFile.ExistsAsync()).Value)
                    {
                        // Resolved through GetCacheFilePath, so a filename that points outside the
                        // cache folder throws there and surfaces as CloudAccessException.
                        file = GetCacheFilePath(trackInfo.Filename);
                        if (File.Exists(file))
                            File.Delete(file);

                        // The response Content stream is copied into the local file, which
                        // FileMode.Create creates or truncates.
                        ShareFileDownloadInfo download = await shareFile.DownloadAsync();
                        if (download != null)
                        {
                            using (Stream stream = File.Open(file, FileMode.Create))
                            {
                                download.Content.CopyTo(stream);
                                await stream.FlushAsync();
                                stream.Close();
                            }
                        }

                        if (File.Exists(file))
                            return;

                        file = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("AzureStorageHelper.DownloadTrack failed: {0}", ex), "Error");
                throw new CloudAccessException(ex.Message);
            }

            // Reached only when no file was written, including an invalid info object or a missing
            // share file.
            throw new InvalidDataException("TrackInfo is not valid");
        }

        /// <summary>
        /// Mirrors DownloadTrack for routes, with the same cache placement, success check and
        /// exception mapping.
        /// </summary>
        internal static async Task DownloadRoute(RouteInfo routeInfo)
        {
            string file = string.Empty;
            try
            {
                if (routeInfo != null && routeInfo.IsValid)
                {
                    var shareFile = new ShareFileClient(new Uri(routeInfo.SasUri));
                    if ((await shareFile.ExistsAsync()).Value)
                    {
                        file = GetCacheFilePath(routeInfo.Filename);
                        if (File.Exists(file))
                            File.Delete(file);

                        ShareFileDownloadInfo download = await shareFile.DownloadAsync();
                        if (download != null)
                        {
                            using (Stream stream = File.Open(file, FileMode.Create))
                            {
                                download.Content.CopyTo(stream);
                                await stream.FlushAsync();
                                stream.Close();
                            }
                        }

                        if (File.Exists(file))
                            return;

                        file = null;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("AzureStorageHelper.DownloadRoute failed: {0}", ex), "Error");
                throw new CloudAccessException(ex.Message);
            }

            throw new InvalidDataException("RouteInfo is not valid");
        }

        /// <summary>
        /// Joins filename to the cache folder and resolves it, refusing any result that escapes the
        /// folder; an empty cache path falls back to the current directory. E.g. base C:\cache with
        /// "a.gpx" gives C:\cache\a.gpx, but "..\a.gpx" resolves to C:\a.gpx, which lacks the
        /// C:\cache\ prefix and throws InvalidDataException.
        /// </summary>
        private static string GetCacheFilePath(string filename)
        {
            var cachePath = CachedFileHelper.GetCachePath();
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(cachePath) ? "." : cachePath);
            var fullPath = Path.GetFullPath(Path.Combine(basePath, filename));
            // The trailing separator makes the case-insensitive prefix test exact, so a sibling
            // such as C:\cache2 does not pass as inside C:\cache.
            var prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Filename is not valid");
            return fullPath;
        }

        /// <summary>
        /// Replaces the elevation data file by downloading url in 1 MB ranges, one HTTP request per
        /// block, writing each to the target in order and advancing the progress display once per
        /// block. Cancellation between blocks deletes the partial file and stops without an error;
        /// any exception is logged and rethrown, and the progress display is closed either way.
        /// </summary>
        public static void DownloadElevationDataFromAzureStorage(Window window, string url)
        {
            try
            {
                var targetFile = Elevation.ElevationDataConfiguration.ElevationDataFilePath;
                // The existing file is deleted before any request, so a failed download leaves no
                // elevation file at all.
                if (File.Exists(targetFile))
                    File.Delete(targetFile);

                // A HEAD request reads only the size from ContentLength, which fixes the number of
                // ranged GET requests below.
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "HEAD";

                long totalSize;
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    totalSize = response.ContentLength;
                }

                const int blockSize = 1024 * 1024; // 1 MB blocks
                // Rounds up so a short last block is fetched; e.g. 2,500,000 bytes gives 3 blocks.
                // A length of 0, or -1 when the server sends none, gives 0 blocks and leaves an
                // empty file.
                var totalBlocks = (long)Math.Ceiling((double)totalSize / blockSize);

                ProgressInfoManager.Current.Open(window, 0, (int)totalBlocks, 1, Resources.Progress_DownloadingElevationData, null, nameof(DownloadElevationDataFromAzureStorage));

                using (var fileStream = new FileStream(targetFile, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    long position = 0;

                    for (long block = 0; block < totalBlocks; block++)
                    {
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            fileStream.Close();
                            if (File.Exists(targetFile))
                                File.Delete(targetFile);
                            break;
                        }

                        long start = position;
                        // Inclusive byte range clamped to the last byte; for 2,500,000 bytes the
                        // blocks are 0-1048575, 1048576-2097151 and 2097152-2499999.
                        long end = Math.Min(position + blockSize - 1, totalSize - 1);
                        var blockRequest = (HttpWebRequest)WebRequest.Create(url);
                        blockRequest.Method = "GET";
                        blockRequest.AddRange(start, end);

                        using (var response = (HttpWebResponse)blockRequest.GetResponse())
                        using (var stream = response.GetResponseStream())
                        {
                            byte[] buffer = new byte[64 * 1024];
                            int bytesRead;

                            while ((bytesRead = stream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                fileStream.Write(buffer, 0, bytesRead);
                            }
                        }

                        // Advances by the range length requested, not by the bytes actually read,
                        // so positions follow the planned block layout.
                        position += (end - start + 1);

                        ProgressInfoManager.Current.IncrementProgress(nameof(DownloadElevationDataFromAzureStorage));
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("AzureStorageHelper.DownloadElevationDataFromAzureStorage failed: {0}", ex), "Error");
                throw;
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(DownloadElevationDataFromAzureStorage));
            }
        }
    }
}
