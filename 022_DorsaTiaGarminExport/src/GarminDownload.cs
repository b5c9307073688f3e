/*
 * Downloads a large file so that it can be resumed, writing into a `.part` file and storing in
 * `.part.meta` the ETag or Last-Modified value the server sent. Before each request, the part
 * file's length and the stored validator decide whether to resume with Range and If-Range or to
 * start again from zero. One linked cancellation source limits both the wait for the response
 * headers and the wait for each data chunk, so a slow but steady transfer is never cut off, while
 * a silent one is. Only after the length checks pass is the part file renamed to the target and
 * the meta file removed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace DorsaTia.GarminExport
{
    /// <summary>
    /// Wiederaufnehmbarer Download grosser Dateien. Der Zwischenstand liegt in
    /// einer <c>.part</c>-Datei, ihr Gültigkeitsausweis (ETag oder Last-Modified)
    /// in <c>.part.meta</c>. Eine Fortsetzung sendet Range und If-Range; nur eine
    /// 206-Antwort wird angehängt, jede andere Erfolgsantwort beginnt die Datei neu.
    /// </summary>
    internal static class GarminDownload
    {
        /// <summary>Datenleerlauf-Zeitüberschreitung; jedes gelesene Paket setzt sie neu.</summary>
        internal static TimeSpan StallTimeout = TimeSpan.FromSeconds(60);

        /// <summary>
        /// The `progress` callback receives the absolute byte count of the whole file, including
        /// bytes from an earlier attempt, not just this request. A positive `expectedSize` enables
        /// the restart check and the overflow guard. `errorKind` is the error reported for most
        /// network failures.
        /// </summary>
        public static async Task DownloadAsync(
            HttpClient http,
            Uri url,
            string targetPath,
            IProgress<long> progress,
            CancellationToken ct,
            long expectedSize = -1,
            GarminExportError errorKind = GarminExportError.OsmDownloadFailed)
        {
            // The part and meta names come from the target path, so two downloads to the same
            // target share one intermediate state.
            string part = targetPath + ".part";
            string meta = part + ".meta";
            try
            {
                // Resume prüft eine tatsächlich angefangene Teildatei.
                long resumeFrom = System.IO.File.Exists(part)
                    ? new System.IO.FileInfo(part).Length : 0;
                // A missing meta file gives null and an empty one gives "", and either forces a
                // fresh start below.
                string storedValidator = System.IO.File.Exists(meta)
                    ? System.IO.File.ReadAllText(meta).Trim() : null;
                // Ohne Gültigkeitsausweis oder bei bereits erreichter Grösse wird neu begonnen.
                if (resumeFrom > 0 && (string.IsNullOrEmpty(storedValidator)
                    || (expectedSize > 0 && resumeFrom >= expectedSize)))
                {
                    // A part file that is already as large as expected, or that has no validator,
                    // is deleted. This prevents asking for a range past the end and prevents
                    // appending bytes that may belong to a changed file.
                    GarminToolsProvider.TryDelete(part);
                    resumeFrom = 0;
                }
                var req = new HttpRequestMessage(HttpMethod.Get, url);
                if (resumeFrom > 0)
                {
                    // Asks for everything from the first missing byte, with an open end, e.g.
                    // `bytes=1048576-` when the part file already holds 1 MiB.
                    req.Headers.Range = new RangeHeaderValue(resumeFrom, null);
                    // Der gespeicherte Gültigkeitsausweis wird als If-Range mitgeschickt.
                    if (storedValidator.StartsWith("\"", StringComparison.Ordinal) || storedValidator.StartsWith("W/", StringComparison.Ordinal))
                    {
                        // A stored weak tag such as `W/"abc"` is split into the quoted tag `"abc"`
                        // with the weak flag set, because `EntityTagHeaderValue` takes the quoted
                        // tag without the prefix.
                        req.Headers.IfRange = new RangeConditionHeaderValue(
                            new EntityTagHeaderValue(
                                storedValidator.StartsWith("W/") ? storedValidator.Substring(2) : storedValidator,
                                storedValidator.StartsWith("W/")));
                    }
                    else if (DateTimeOffset.TryParse(
                        storedValidator,
                        CultureInfo.InvariantCulture,
                        DateTimeStyles.AssumeUniversal, out DateTimeOffset stamp))
                    {
                        // The Last-Modified value was stored in "r" (RFC 1123) format, so it
                        // parses back with the invariant culture. If neither branch matches, Range
                        // is sent without If-Range.
                        req.Headers.IfRange = new RangeConditionHeaderValue(stamp);
                    }
                }

                // Datenleerlauf begrenzen (nicht die Gesamtdauer): das Warten auf
                // den Antwortkopf und auf jedes nächste Datenpaket.
                using (var stall = CancellationTokenSource.CreateLinkedTokenSource(ct))
                {
                    // This first deadline covers only the time until the response headers arrive,
                    // because `ResponseHeadersRead` returns before the body is read.
                    stall.CancelAfter(StallTimeout);

                    HttpResponseMessage response;
                    try
                    {
                        // `ResponseHeadersRead` keeps the body unbuffered, so it can be streamed
                        // to disk chunk by chunk under the stall timer.
                        response = await http.SendAsync(
                            req, HttpCompletionOption.ResponseHeadersRead, stall.Token).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException) when (!ct.IsCancellationRequested)
                    {
                        // A cancellation that did not come from the caller's token can only be the
                        // stall timer, so it is reported as a timeout and not as a user cancel.
                        throw new GarminExportException(errorKind, "Keine Antwort (Zeitueberschreitung): " + url);
                    }
                    using (response)
                    {
                        // Any non-2xx status ends the attempt, and the part file is left as it is
                        // for a later try.
                        if (!response.IsSuccessStatusCode)
                        {
                            throw new GarminExportException(errorKind, "Download fehlgeschlagen ("
                                + (int)response.StatusCode + "): " + url);
                        }
                        // Nur eine 206-Antwort auf eine Range-Anfrage wird angehängt.
                        bool append = resumeFrom > 0 && response.StatusCode == HttpStatusCode.PartialContent;
                        // `total` starts at the bytes already on disk, so progress values and the
                        // final length check refer to the full file.
                        long total = append ? resumeFrom : 0;
                        if (!append)
                        {
                            // Gültigkeitsausweis des neuen Starts merken.
                            string newValidator = response.Headers.ETag?.ToString();
                            try
                            {
                                // An ETag is stored if one is present, otherwise Last-Modified,
                                // otherwise "". An empty value makes the next start discard the
                                // part file.
                                System.IO.File.WriteAllText(meta, newValidator
                                    ?? response.Content.Headers.LastModified?.ToString("r", System.Globalization.CultureInfo.InvariantCulture)
                                    ?? "");
                            }
                            catch (System.IO.IOException)
                            {
                                // Ohne Ausweis: beim nächsten Start verworfen, kein IfRange.
                            }
                        }
                        // Opening is kept apart from the using block so that a file lock from
                        // another process can be turned into its own error kind.
                        FileStream dst;
                        try
                        {
                            // Create truncates any old part file on a fresh start, and Append
                            // continues after the existing bytes on a 206.
                            dst = new FileStream(part,
                                append ? FileMode.Append : FileMode.Create,
                                FileAccess.Write, FileShare.None, 64 * 1024, useAsync: true);
                        }
                        catch (System.IO.IOException ex) when (GarminWorkLock.IsLockConflict(ex))
                        {
                            // Another process holds the part file, so this error replaces the
                            // general download error.
                            throw new GarminExportException(
                                GarminExportError.BuildInProgressElsewhere,
                                "Wird gerade von einer anderen Anwendung geladen: " + url, ex);
                        }
                        using (Stream src = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                        {
                            using (dst)
                            {
                                // Reads and writes use 64 KiB chunks, the same size as the file
                                // stream buffer.
                                var buf = new byte[64 * 1024];
                                int n;
                                while (true)
                                {
                                    // Re-arming the timer before every read makes the limit apply
                                    // to each chunk, not to the total duration.
                                    stall.CancelAfter(StallTimeout);
                                    try
                                    {
                                        var read = src.ReadAsync(buf, 0, buf.Length, stall.Token);
                                        // The race against a separate delay ends the wait even if
                                        // the stream's `ReadAsync` does not honour the token. If
                                        // the delay wins, the read counts as stalled.
                                        if (await Task.WhenAny(read, Task.Delay(StallTimeout, ct)).ConfigureAwait(false) != read)
                                        {
                                            // When the caller cancelled, the delay ends early and
                                            // the user cancellation is raised here instead of a
                                            // stall error.
                                            ct.ThrowIfCancellationRequested();
                                            // Ein hängendes Lesen wird durch Schliessen des Streams beendet;
                                            // sein späterer Fehler wird beobachtet.
                                            try { src.Dispose(); } catch { }
                                            // The abandoned read usually faults after the stream
                                            // is disposed. Reading its `Exception` marks it as
                                            // observed, so no unobserved task exception is raised
                                            // later.
                                            read.ContinueWith(
                                                t => { _ = t.Exception; },
                                                TaskScheduler.Default);
                                            throw new OperationCanceledException("Download stockt.");
                                        }
                                        n = await read.ConfigureAwait(false);
                                    }
                                    catch (Exception ex) when (
                                        !ct.IsCancellationRequested
                                        && (ex is OperationCanceledException || ex is System.IO.IOException || ex is ObjectDisposedException))
                                    {
                                        // Timeouts, disposed streams and I/O errors that are not
                                        // user cancellations all become one download error. A user
                                        // cancellation passes through unchanged.
                                        throw new GarminExportException(errorKind,
                                            "Download stockt/abgebrochen: " + url, ex);
                                    }
                                    // A read of zero bytes marks the end of the body.
                                    if (n <= 0)
                                    {
                                        break;
                                    }
                                    await dst.WriteAsync(buf, 0, n, ct).ConfigureAwait(false);
                                    total += n;
                                    progress?.Report(total);
                                    // The limit allows 1024 bytes of slack. With `expectedSize`
                                    // 10,000 the check fails once `total` reaches 11,025.
                                    if (expectedSize > 0 && total > expectedSize + 1024)
                                    {
                                        // This error kind triggers the catch below, which deletes
                                        // both the part file and the meta file.
                                        throw new GarminExportException(GarminExportError.ToolsChecksumMismatch,
                                            "Datei groesser als erwartet: " + url);
                                    }
                                }
                            }
                        }
                        // Die gemeldete Länge muss zur geschriebenen passen; ein fehlendes
                        // Content-Length (chunked) wird nicht geprüft.
                        long? wire = append ? response.Content.Headers.ContentRange?.Length
                            : response.Content.Headers.ContentLength;
                        // On a 206, `ContentRange.Length` is the full resource size and is
                        // compared with `total`, which includes the resumed bytes. On a 200 the
                        // body length is compared instead.
                        if (wire.HasValue && wire.Value != total)
                        {
                            // A short body leaves the part file and its validator in place, so the
                            // next call can resume from there.
                            throw new GarminExportException(errorKind,
                                "Unvollstaendig (" + total + " von " + wire.Value + "): " + url);
                        }
                    }
                }
                // An existing target is removed first because `File.Move` will not overwrite.
                GarminToolsProvider.TryDelete(targetPath);
                System.IO.File.Move(part, targetPath);
                GarminToolsProvider.TryDelete(meta);
            }
            catch (HttpRequestException ex)
            {
                // Transport-level failures from `HttpClient` are wrapped in the caller's error
                // kind, with the original as inner exception.
                throw new GarminExportException(errorKind, "Download fehlgeschlagen: " + url + " - " + ex.Message, ex);
            }
            catch (GarminExportException ex) when (ex.Error == GarminExportError.ToolsChecksumMismatch)
            {
                // Eine zu grosse Datei ist unbrauchbar; der nächste Versuch beginnt neu.
                GarminToolsProvider.TryDelete(part);
                // An oversized file cannot be resumed into a valid one, so its validator goes too
                // and the next attempt starts from zero.
                GarminToolsProvider.TryDelete(meta);
                throw;
            }
        }
    }
}
