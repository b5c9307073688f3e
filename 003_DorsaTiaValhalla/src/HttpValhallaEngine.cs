using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DorsaTia.Valhalla
{
    /// <summary>
    /// Routing backend over a Valhalla HTTP server: the request document is posted to
    /// &lt;baseUrl&gt;/route or &lt;baseUrl&gt;/trace_attributes and the response document is
    /// handed back as it came, error documents included. The base URL comes from the caller's
    /// settings; without one the engine is not available.
    /// </summary>
    public sealed class HttpValhallaEngine : IValhallaEngine
    {
        private readonly HttpClient _http;
        private readonly string _baseUrl;

        public HttpValhallaEngine(string baseUrl, HttpClient httpClient = null)
        {
            _baseUrl = string.IsNullOrWhiteSpace(baseUrl) ? null : baseUrl.Trim().TrimEnd('/');
            _http = httpClient ?? new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        }

        public string Name => "http";

        public string BaseUrl => _baseUrl;

        public bool IsAvailable => _baseUrl != null;

        /// <summary>The server keeps its own configuration, so there is nothing to set up.</summary>
        public bool Configure(string configJson) => IsAvailable;

        public Task<string> RouteAsync(string requestJson, CancellationToken ct = default)
            => PostAsync("/route", requestJson, ct);

        public Task<string> TraceAttributesAsync(string requestJson, CancellationToken ct = default)
            => PostAsync("/trace_attributes", requestJson, ct);

        private async Task<string> PostAsync(string action, string requestJson, CancellationToken ct)
        {
            if (!IsAvailable)
                throw new InvalidOperationException("Valhalla HTTP: keine Server-URL eingestellt");
            using var content = new StringContent(requestJson ?? string.Empty, Encoding.UTF8, "application/json");
            using var resp = await _http.PostAsync(_baseUrl + action, content, ct).ConfigureAwait(false);
            var body = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            // Valhalla answers errors with a JSON document (error_code, error); that document is
            // passed on so the parsers can read it. Only an error without a body is raised.
            if (!resp.IsSuccessStatusCode)
            {
                ValhallaDiag.Log($"Valhalla HTTP {action}: {(int)resp.StatusCode} {Shorten(body)}");
                if (string.IsNullOrWhiteSpace(body))
                    throw new HttpRequestException($"Valhalla HTTP {action}: {(int)resp.StatusCode}");
            }
            return body;
        }

        private static string Shorten(string text) =>
            text == null ? string.Empty : (text.Length > 200 ? text.Substring(0, 200) : text);
    }
}
