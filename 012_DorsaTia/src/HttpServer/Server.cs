/*
 * Serves the files of one local folder over HTTP with an HttpListener. Start registers a single
 * prefix built from Host, Port and RootPath, then hands that listener to a background accept loop.
 * Each accepted request is answered on its own task. Answer accepts only GET and HEAD and maps the
 * URL through TryMapPath, using index.html for a folder. It then streams the file with a content
 * type looked up by extension. Stop clears the listener field before stopping it, so IsRunning and
 * a later Start see no listener while the old loop winds down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace DorsaTia.HttpServer
{
    /// <summary>
    /// A small static file server: answers GET and HEAD requests under the root path with the
    /// files of a folder (index.html for a folder). Host "loopback" listens on localhost only;
    /// any other value is used as the host name of the listener prefix.
    /// </summary>
    public class Server
    {
        /// <summary>
        /// Lookup ignores case, so ".PNG" maps like ".png"; extensions not listed fall back to
        /// application/octet-stream in Answer.
        /// </summary>
        private static readonly Dictionary<string, string> ContentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".html", "text/html; charset=utf-8" },
            { ".htm", "text/html; charset=utf-8" },
            { ".js", "application/javascript" },
            { ".mjs", "application/javascript" },
            { ".css", "text/css" },
            { ".json", "application/json" },
            { ".gpx", "application/gpx+xml" },
            { ".xml", "application/xml" },
            { ".kml", "application/vnd.google-earth.kml+xml" },
            { ".png", "image/png" },
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" },
            { ".gif", "image/gif" },
            { ".svg", "image/svg+xml" },
            { ".ico", "image/x-icon" },
            { ".wasm", "application/wasm" },
            { ".glb", "model/gltf-binary" },
            { ".gltf", "model/gltf+json" },
            { ".txt", "text/plain; charset=utf-8" }
        };

        private readonly string folder;
        private HttpListener listener;

        /// <param name="port">TCP port.</param>
        /// <param name="rootPath">URL path the files are served under, e.g. "/".</param>
        /// <param name="folder">Folder whose files are served.</param>
        /// <param name="host">"loopback" for localhost, otherwise the host name to listen on.</param>
        public Server(int port, string rootPath, string folder, string host)
        {
            Port = port;
            // Gives a leading and trailing slash in every case: null, "" and "/" give "/", while
            // "maps" and "/maps/" both give "/maps/".
            RootPath = "/" + (rootPath ?? string.Empty).Trim('/');
            if (!RootPath.EndsWith("/"))
            {
                RootPath += "/";
            }

            this.folder = folder;
            // Null, empty or "loopback" (any casing) become "localhost".
            Host = string.IsNullOrEmpty(host) || host.Equals("loopback", StringComparison.OrdinalIgnoreCase) ? "localhost" : host;
        }

        public int Port { get; }

        public string RootPath { get; }

        public string Host { get; }

        public bool IsRunning => listener?.IsListening ?? false;

        /// <summary>Starts listening; throws an HttpListenerException when the port cannot be bound.</summary>
        public void Start()
        {
            if (IsRunning)
            {
                return;
            }

            listener = new HttpListener();
            listener.Prefixes.Add($"http://{Host}:{Port}{RootPath}");
            listener.Start();
            // The loop receives this instance as an argument, so it keeps using it after Stop sets
            // the field to null; the task is not awaited.
            Task.Run(() => ListenAsync(listener));
        }

        public void Stop()
        {
            var running = listener;
            // Clearing the field first makes a second Stop return early and lets Start create a
            // fresh listener.
            listener = null;
            if (running == null)
            {
                return;
            }

            try
            {
                running.Stop();
                running.Close();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private async Task ListenAsync(HttpListener running)
        {
            while (running.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await running.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }

                // Not awaited, so the next accept starts while this response is still being
                // copied.
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                var request = context.Request;
                if (request.HttpMethod != "GET" && request.HttpMethod != "HEAD")
                {
                    response.StatusCode = (int)HttpStatusCode.MethodNotAllowed;
                    return;
                }

                string path = TryMapPath(request.Url.AbsolutePath);
                if (path != null && Directory.Exists(path))
                {
                    // If the folder has no index.html, the File.Exists check below answers 404.
                    path = Path.Combine(path, "index.html");
                }

                if (path == null || !File.Exists(path))
                {
                    response.StatusCode = (int)HttpStatusCode.NotFound;
                    return;
                }

                // GetExtension includes the dot, matching the table keys.
                response.ContentType = ContentTypes.TryGetValue(Path.GetExtension(path), out var contentType) ? contentType : "application/octet-stream";
                response.AddHeader("Access-Control-Allow-Origin", "*");
                using (var file = File.OpenRead(path))
                {
                    // Set for HEAD too, so the header reports the file size without a body.
                    response.ContentLength64 = file.Length;
                    if (request.HttpMethod == "GET")
                    {
                        file.CopyTo(response.OutputStream);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"HttpServer.Server.Answer failed: {ex}", "Error");
                try
                {
                    // Once the body has started, the status can no longer change and this throws
                    // InvalidOperationException.
                    response.StatusCode = (int)HttpStatusCode.InternalServerError;
                }
                catch (InvalidOperationException)
                {
                    // Headers already sent.
                }
            }
            finally
            {
                try
                {
                    // Closing sends the response (including the 405 and 404 statuses set before
                    // the early returns) and ends it; failures here are ignored.
                    response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>The file path for a URL path under the root, or null when it lies outside the folder.</summary>
        private string TryMapPath(string urlPath)
        {
            // A URL outside the root prefix gives null; with RootPath "/maps/", "/other/x" yields
            // null and so a 404.
            if (string.IsNullOrEmpty(folder) || urlPath == null || !urlPath.StartsWith(RootPath, StringComparison.Ordinal))
            {
                return null;
            }

            // "/maps/a%20b/x.gpx" under root "/maps/" becomes "a b" plus separator plus "x.gpx".
            string relative = Uri.UnescapeDataString(urlPath.Substring(RootPath.Length)).Replace('/', Path.DirectorySeparatorChar);
            string root = Path.GetFullPath(folder);
            // GetFullPath resolves ".." segments, so the check below compares the resolved
            // location.
            string full = Path.GetFullPath(Path.Combine(root, relative));
            string rootWithSeparator = root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar;
            // The trailing separator stops a sibling such as "site2" from matching root "site";
            // equality covers a request for the root folder itself.
            return full == root || full.StartsWith(rootWithSeparator, StringComparison.OrdinalIgnoreCase) ? full : null;
        }
    }
}
