/*
 * Serves a player page and one video file over HTTP on a free localhost port, so an embedded
 * browser can play the video and seek in it. The constructor picks the port, starts the listener
 * and runs an accept loop that hands each request to its own task. Serve stores the video path and
 * the page under a lock and returns a time-stamped player address. Clear and Dispose empty both,
 * after which requests get 404. Video requests honour one byte range, answering 206 with
 * Content-Range, or 416 when the range lies outside the file.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using DorsaTia.App.Helpers;

namespace DorsaTia.App.Services;

/// <summary>
/// Kleiner HTTP-Server auf dieser Maschine fuer den eingebetteten Videospieler: liefert die
/// Spielerseite (VideoPlayerPage.BuildHtml) und das Video selbst, mit Range-Anfragen, damit
/// der Browser spulen kann.
/// </summary>
public sealed class VideoServer : IDisposable
{
    private readonly HttpListener _listener = new();
    /// <summary>
    /// Guards the path and page as a pair, so a request never sees the page from one Serve call
    /// with the video from another.
    /// </summary>
    private readonly object _gate = new();
    private readonly string _prefix;
    private string? _videoPath;
    private string _page = string.Empty;
    private bool _disposed;

    public VideoServer()
    {
        // Binding a TCP listener to port 0 lets the system choose an unused loopback port, which
        // is read back and released before HttpListener takes it.
        int port = FreePort();
        _prefix = $"http://localhost:{port}/";
        _listener.Prefixes.Add(_prefix);
        _listener.Start();
        _ = Task.Run(AcceptLoopAsync);
    }

    /// <summary>
    /// Stellt das Video bereit und liefert die Adresse der Spielerseite. Jede Seite bekommt
    /// eine neue Adresse, damit der Browser nichts aus dem Zwischenspeicher nimmt.
    /// </summary>
    public Uri Serve(string videoPath, double volume)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        // The same stamp goes into the page's video link and into the player address. Routing
        // looks only at the path, so the query gives a new address without changing what is
        // served.
        var stamp = DateTime.UtcNow.Ticks.ToString();
        lock (_gate)
        {
            _videoPath = videoPath;
            _page = VideoPlayerPage.BuildHtml("video?" + stamp, volume);
        }
        return new Uri(_prefix + "player?" + stamp);
    }

    /// <summary>Vergisst das aktuelle Video; Anfragen danach bekommen 404.</summary>
    public void Clear()
    {
        lock (_gate)
        {
            _videoPath = null;
            _page = string.Empty;
        }
    }

    public void Dispose()
    {
        if (_disposed) return;
        // The flag ends the accept loop. Stopping the listener makes the pending GetContextAsync
        // throw, and the loop treats that as its end.
        _disposed = true;
        Clear();
        try { _listener.Stop(); _listener.Close(); } catch { }
    }

    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private async Task AcceptLoopAsync()
    {
        while (!_disposed)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync().ConfigureAwait(false); }
            catch { return; }
            // Each request runs on its own task, so a long video transfer does not hold up the
            // next request, such as a seek.
            _ = Task.Run(() => HandleAsync(context));
        }
    }

    private async Task HandleAsync(HttpListenerContext context)
    {
        var response = context.Response;
        try
        {
            string path = context.Request.Url?.AbsolutePath ?? "/";
            string? video;
            string page;
            // Path and page are copied under the lock and used afterwards without it. A Serve or
            // Clear during a long transfer therefore neither waits for it nor changes the running
            // response.
            lock (_gate)
            {
                video = _videoPath;
                page = _page;
            }

            // After Clear the page is empty, so the player address answers 404 like any unknown
            // path.
            if (path == "/player" && page.Length > 0)
            {
                var bytes = Encoding.UTF8.GetBytes(page);
                response.ContentType = "text/html; charset=utf-8";
                response.ContentLength64 = bytes.Length;
                await response.OutputStream.WriteAsync(bytes).ConfigureAwait(false);
            }
            else if (path == "/video" && video != null && File.Exists(video))
            {
                await SendVideoAsync(context, video).ConfigureAwait(false);
            }
            else
            {
                response.StatusCode = 404;
            }
        }
        catch (Exception ex)
        {
            // The browser drops connections while seeking; that is not worth more than a log line.
            DebugLog.Write("[VideoServer] " + ex.Message);
        }
        finally
        {
            // The response is closed in every case, including 404 and failed transfers, which
            // sends the status to the browser.
            try { response.Close(); } catch { }
        }
    }

    private static async Task SendVideoAsync(HttpListenerContext context, string video)
    {
        var response = context.Response;
        // ReadWrite sharing lets the file be read while another process still has it open for
        // writing.
        await using var stream = new FileStream(video, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        long length = stream.Length;
        // Without a Range header the whole file is sent with the default status 200. For an empty
        // file end is -1 and the content length is 0.
        long start = 0, end = length - 1;

        string? range = context.Request.Headers["Range"];
        if (range != null && range.StartsWith("bytes=", StringComparison.OrdinalIgnoreCase))
        {
            var parts = range.Substring(6).Split('-');
            if (long.TryParse(parts[0], out var s)) start = s;
            if (parts.Length > 1 && long.TryParse(parts[1], out var e)) end = Math.Min(e, length - 1);
            if (start > end || start >= length)
            {
                response.StatusCode = 416;
                response.AddHeader("Content-Range", $"bytes */{length}");
                return;
            }
            response.StatusCode = 206;
            response.AddHeader("Content-Range", $"bytes {start}-{end}/{length}");
        }

        response.ContentType = ContentTypeOf(video);
        response.AddHeader("Accept-Ranges", "bytes");
        response.ContentLength64 = end - start + 1;
        stream.Seek(start, SeekOrigin.Begin);

        var buffer = new byte[81920];
        long left = end - start + 1;
        // Each round reads at most the bytes still owed. If the file ends early the loop stops and
        // the response is shorter than announced.
        while (left > 0)
        {
            int read = await stream.ReadAsync(buffer.AsMemory(0, (int)Math.Min(buffer.Length, left))).ConfigureAwait(false);
            if (read <= 0) break;
            await response.OutputStream.WriteAsync(buffer.AsMemory(0, read)).ConfigureAwait(false);
            left -= read;
        }
    }

    /// <summary>
    /// Any extension not listed, or none at all, is sent as MP4.
    /// </summary>
    private static string ContentTypeOf(string path) => Path.GetExtension(path).ToLowerInvariant() switch
    {
        ".webm" => "video/webm",
        ".mov" => "video/quicktime",
        ".mkv" => "video/x-matroska",
        _ => "video/mp4",
    };
}
