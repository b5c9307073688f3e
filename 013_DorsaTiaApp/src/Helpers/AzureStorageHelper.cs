/*
 * Downloads the elevation data file over HTTP in byte-range chunks into a ".part" file beside the
 * target, then moves it over the installed file, so an aborted download leaves the old file
 * untouched. Both methods first send a HEAD request to learn the total length and reject a missing
 * or zero length. They then send ranged GETs in sequence, each appending to one FileStream. The
 * first method reports chunk counts through the shared ProgressInfoManager and polls its
 * cancellation flag. The second reports byte counts through a caller-supplied IProgress and
 * honours a CancellationToken.
 */
using System;
using DorsaTia.App.Services;

using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using DorsaTia.Common;
using DorsaTia.Common.Downloads;
using DorsaTia.Elevation;
using DorsaTia.Valhalla;

namespace DorsaTia.App.Helpers;

/// <summary>
/// Helper methods for downloading from Azure Storage within the app.
/// </summary>
public static class AzureStorageHelper
{
    /// <summary>
    /// Progress here is counted in chunks, not bytes, and cancellation is checked only before each
    /// chunk, so a GET already in flight runs to completion.
    /// </summary>
    public static async Task DownloadElevationDataFromAzureStorageAsync(string url)
    {
        ProgressInfoManager progress = ProgressInfoManager.Current;
        // Stays null until Open succeeds, so the finally block closes a progress entry only if one
        // was opened; a failing HEAD request closes nothing.
        string? progressKey = null;
        try
        {
            string target = ElevationDataConfiguration.ElevationDataFilePath;
            string partFile = target + ".part";
            Directory.CreateDirectory(ElevationDataConfiguration.ElevationDataFolder);
            // A stale part file left by an earlier run is removed before the new download starts.
            if (File.Exists(partFile))
            {
                File.Delete(partFile);
            }

            bool cancelled = false;
            using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromMinutes(5) })
            {
                long total;
                using (HttpRequestMessage head = new HttpRequestMessage(HttpMethod.Head, url))
                using (HttpResponseMessage headResponse = await client.SendAsync(head))
                {
                    headResponse.EnsureSuccessStatusCode();
                    // A missing Content-Length becomes 0, which the next check rejects with
                    // InvalidDataException.
                    total = headResponse.Content.Headers.ContentLength ?? 0;
                }

                if (total <= 0)
                    throw new InvalidDataException("Content length unknown");

                long chunkSize = 1024 * 1024;
                // Example: a total of 2,500,000 bytes with 1 MiB chunks gives ceil(2.384) = 3
                // chunks, so progress runs from 0 to 3.
                long chunks = (long)Math.Ceiling((double)total / chunkSize);

                string baseMessage = Localization.Loc.Instance["Progress_DownloadingElevationData"];
                progressKey = progress.Open(baseMessage, 0, (int)chunks, 1, nameof(DownloadElevationDataFromAzureStorageAsync));
                await using (FileStream fs = new FileStream(partFile, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    for (long index = 0; index < chunks; index++)
                    {
                        if (progress.IsCancellationRequested)
                        {
                            cancelled = true;
                            break;
                        }

                        long start = index * chunkSize;
                        // Range ends are inclusive, so the last chunk is clamped to total - 1; in
                        // the example, chunk 2 covers bytes 2,097,152 to 2,499,999.
                        long end = Math.Min(start + chunkSize - 1, total - 1);

                        using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url))
                        {
                            request.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(start, end);
                            using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
                            {
                                response.EnsureSuccessStatusCode();
                                await using (Stream stream = await response.Content.ReadAsStreamAsync())
                                {
                                    // Responses are appended in request order, so the file layout
                                    // relies on each body holding exactly the requested range.
                                    await stream.CopyToAsync(fs);
                                }
                            }
                        }

                        progress.Report((int)(index + 1), progressKey);
                    }
                }

                // Cancellation only exits the loop and deletes the part file without throwing, so
                // the caller sees a normal completion.
                if (cancelled)
                {
                    // Discard the partial download and keep the previously installed file intact.
                    if (File.Exists(partFile)) File.Delete(partFile);
                }
                else if (!SafeFileMove.MoveReplacingWithRetry(partFile, target, null, out string? moveError, 5))
                {
                    // If the move fails after its retries, the "elevation" file-in-use event is
                    // raised before the IOException carrying the move's message is thrown.
                    OfflineSharingEvents.RaiseFileInUse("elevation");
                    throw new IOException(moveError ?? "elevation data could not be installed");
                }
            }
        }
        finally
        {
            if (progressKey != null)
            {
                // Runs after success, cancellation or an exception alike, once a progress entry
                // exists.
                progress.Close(progressKey);
            }
        }
    }

    /// <summary>
    /// Variant with caller-supplied progress and cancellation. Same chunked HEAD/GET flow as
    /// <see cref="DownloadElevationDataFromAzureStorageAsync"/> into the same elevation data file, but reports
    /// a tuple <c>(BytesDownloaded, BytesTotal)</c> via
    /// <paramref name="progress"/>, and observes the supplied cancellation token directly.
    /// </summary>
    public static async Task DownloadElevationDataToAsync(
        string url,
        IProgress<(long BytesDownloaded, long BytesTotal)>? progress,
        System.Threading.CancellationToken ct)
    {
        // Receives the error text from the move if installation fails.
        string? errorMessage = null;
        string target = ElevationDataConfiguration.ElevationDataFilePath;
        string partFile = target + ".part";
        Directory.CreateDirectory(ElevationDataConfiguration.ElevationDataFolder);
        if (File.Exists(partFile))
        {
            File.Delete(partFile);
        }

        using HttpClient client = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };

        // The HEAD request sits outside the try; no part file exists yet, so a failure or
        // cancellation here needs no cleanup.
        long total;
        using (HttpRequestMessage head = new HttpRequestMessage(HttpMethod.Head, url))
        using (HttpResponseMessage headResponse = await client.SendAsync(head, ct))
        {
            headResponse.EnsureSuccessStatusCode();
            total = headResponse.Content.Headers.ContentLength ?? 0;
        }

        if (total <= 0)
            throw new InvalidDataException("Content length unknown");

        bool success = false;
        try
        {
            // Example: a total of 10,000,000 bytes gives offsets 0, 4,194,304 and 8,388,608, and
            // the last range is clamped to 8,388,608 to 9,999,999.
            long chunkSize = 4 * 1024 * 1024; // 4 MB per GET - coarser than the 1 MB chunks above.
            await using (FileStream fs = new FileStream(partFile, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                for (long offset = 0; offset < total; offset += chunkSize)
                {
                    // Unlike the first method, cancellation throws OperationCanceledException,
                    // which reaches the finally block and deletes the part file.
                    ct.ThrowIfCancellationRequested();

                    long start = offset;
                    long end = Math.Min(offset + chunkSize - 1, total - 1);

                    using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url))
                    {
                        request.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(start, end);
                        using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct))
                        {
                            response.EnsureSuccessStatusCode();
                            await using (Stream stream = await response.Content.ReadAsStreamAsync(ct))
                            {
                                await stream.CopyToAsync(fs, ct);
                            }
                        }
                    }

                    // Cap at total in case the last range was short.
                    progress?.Report((Math.Min(offset + chunkSize, total), total));
                }
            }

            // The move replaces the installed file only after every chunk has been written and the
            // stream has been closed.
            if (!SafeFileMove.MoveReplacingWithRetry(partFile, target, null, out errorMessage, 5))
            {
                OfflineSharingEvents.RaiseFileInUse("elevation");
                throw new IOException(errorMessage ?? "elevation data could not be installed");
            }

            // Set only after a successful move, so any exception before it, including a failed
            // move, triggers the part-file cleanup below.
            success = true;
        }
        finally
        {
            // Errors while deleting are swallowed so they cannot replace the exception already
            // propagating.
            if (!success)
            {
                // Cancel/error: discard the partial download, keep the previously installed file intact.
                try { if (File.Exists(partFile)) File.Delete(partFile); } catch { }
            }
        }
    }
}
