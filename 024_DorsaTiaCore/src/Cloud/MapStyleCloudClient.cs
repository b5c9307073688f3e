/*
 * Talks to the portal's map-style collection over HTTP and turns each reply into a
 * MapStyleCloudResult whose Status tells the page whether to requery, retry or give up. Each JSON
 * call goes through SendAsync. SendAsync builds the request with Build, which adds the Accept
 * header and either JWS or license-key auth, then sends it and parses the body with Parse. A 2xx
 * body goes to the caller's reader, while any other status goes to Classify together with the
 * error code. GetPreviewAsync follows the same steps by hand because its success body is PNG
 * bytes. Inside SendAsync and GetPreviewAsync every exception is caught, and Failed maps it to
 * Cancelled or NetworkError.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace DorsaTia.Core.Cloud
{
    /// <summary>
    /// Ausgang einer Cloud-Anfrage in abgeschlossene GUI-Zustände:
    /// die Seite muss requery vs retry vs failed unterscheiden können,
    /// deshalb nicht nur Erfolg/Nicht-Erfolg.
    /// </summary>
    public enum MapStyleCloudStatus
    {
        /// <summary>
        /// Set for a 2xx reply whose body the reader turned into a non-null value, and by
        /// GetPreviewAsync for any 2xx.
        /// </summary>
        Ok,

        /// <summary>
        /// 409 conflict – Serverversion weicht von Baseversion ab;
        /// ConflictServer liefert den Serverstand.
        /// </summary>
        Conflict,

        /// <summary>
        /// 403.
        /// </summary>
        ProRequired,

        /// <summary>
        /// 401 – Lizenz fehlt/ungültig.
        /// </summary>
        Unauthorized,

        /// <summary>
        /// 404 – unbekannte Id.
        /// </summary>
        NotFound,

        /// <summary>
        /// 409 limit_reached – Sammlung am Limit.
        /// </summary>
        LimitReached,

        /// <summary>
        /// 400 / 413.
        /// </summary>
        Invalid,

        /// <summary>
        /// Netzfehler, Timeout, DNS.
        /// </summary>
        NetworkError,

        /// <summary>
        /// Andere Statuscodes oder unlesbare Antwort.
        /// </summary>
        ServerError,

        /// <summary>
        /// Used only when the caller's own token was cancelled; see Failed.
        /// </summary>
        Cancelled,
    }

    /// <summary>
    /// Ergebnis einer Cloud-Anfrage.
    /// </summary>
    public sealed class MapStyleCloudResult<T> where T : class
    {
        /// <summary>
        /// A fresh result starts as Ok, the enum's 0, and every return path of the client
        /// overwrites it.
        /// </summary>
        public MapStyleCloudStatus Status { get; internal set; }

        /// <summary>
        /// Nur Erfolg ist Success. Aufrufer unterscheiden sonst
        /// requery/retry/failed über Status.
        /// </summary>
        public bool Success => Status == MapStyleCloudStatus.Ok;
        /// <summary>
        /// Set only on success paths; DeleteAsync stores a boxed true here.
        /// </summary>
        public T Value { get; internal set; }
        /// <summary>
        /// Stays null when the request failed before a response was read, for example on a network
        /// error or cancellation.
        /// </summary>
        public int? HttpStatus { get; internal set; }

        /// <summary>
        /// Maschinenlesbares error-Feld der Cloud (conflict,
        /// limit_reached, …).
        /// </summary>
        public string ServerCode { get; internal set; }
        /// <summary>
        /// Filled by Failed with the innermost exception's text, or with a fixed text when a 2xx
        /// body was unreadable; Classify leaves it null.
        /// </summary>
        public string Message { get; internal set; }

        /// <summary>
        /// Nur bei Conflict: der Serverstand.
        /// </summary>
        public CloudMapStyle ConflictServer { get; internal set; }

        /// <summary>
        /// Example: a failure with message m and no response prints "NetworkError (- ) m", because
        /// HttpStatus falls back to "-" and ServerCode is null.
        /// </summary>
        public override string ToString() =>
            $"{Status} ({HttpStatus?.ToString(CultureInfo.InvariantCulture) ?? "-"} "
            + $"{ServerCode}) {Message}";
    }

    /// <summary>
    /// Stil-Sammlung in der Cloud. Anmeldung per JWS als
    /// "TdLic &lt;compact&gt;"; ohne JWS als Rückfall per "X-License-Key".
    /// </summary>
    public sealed class MapStyleCloudClient
    {
        /// <summary>
        /// This path is resolved relative to the portal base, so a base path that does not end in
        /// "/" loses its last segment instead of having this appended.
        /// </summary>
        public const string BasePath = "api/mapstyles";

        /// <summary>
        /// The HttpClient comes from the caller, and this class never disposes it.
        /// </summary>
        private readonly HttpClient http;
        private readonly Uri portal;
        /// <summary>
        /// Invoked again for each request in Build, so a renewed token takes effect on the next
        /// call; may be null.
        /// </summary>
        private readonly Func<string> jws;
        /// <summary>
        /// Consulted only when jws yields null or an empty string.
        /// </summary>
        private readonly Func<string> legacyKey;

        /// <param name="portalBase">Basisadresse des Portals.</param>
        /// <param name="jws">Liefert das aktuelle JWS oder null/leer.</param>
        /// <param name="legacyKey">Optionaler X-License-Key-Fallback.</param>
        public MapStyleCloudClient(HttpClient http, Uri portalBase,
            Func<string> jws, Func<string> legacyKey = null)
        {
            this.http = http ?? throw new ArgumentNullException(nameof(http));
            this.portal = portalBase
                ?? throw new ArgumentNullException(nameof(portalBase));
            this.jws = jws;
            this.legacyKey = legacyKey;
        }

        /// <summary>
        /// Example: the relative part "abc/preview/day" gives api/mapstyles/abc/preview/day under
        /// the portal base, while null or empty gives the collection itself; callers escape ids
        /// before passing them.
        /// </summary>
        public Uri Endpoint(string relative = null) =>
            new Uri(portal, BasePath
                + (string.IsNullOrEmpty(relative) ? "" : "/" + relative));

        /// <summary>
        /// Köpfe aller Stile der Sammlung.
        /// </summary>
        public Task<MapStyleCloudResult<List<CloudMapStyleInfo>>> ListAsync(
            CancellationToken ct = default) =>
            SendAsync(() => new HttpRequestMessage(HttpMethod.Get, Endpoint()),
                j =>
                {
                    // A missing or non-array styles field, or an unparsable body, gives an empty
                    // list, and that still counts as Ok because it is not null.
                    List<CloudMapStyleInfo> result = new List<CloudMapStyleInfo>();
                    if (j?["styles"] is JArray
                        arr)
                    {
                        foreach (JToken it
                            in arr)
                        {
                            CloudMapStyleInfo info =
                                CloudMapStyleInfo.From(it);
                            // Entries that are not objects or that carry no id are skipped.
                            if (info?.Id != null)
                                result.Add(info);
                        }
                    }
                    return result;
                }, ct);

        /// <summary>
        /// The id is escaped into a single path segment; a 2xx reply without an object style field
        /// reads as null and becomes ServerError.
        /// </summary>
        public Task<MapStyleCloudResult<CloudMapStyle>> GetAsync(
            string id, CancellationToken ct = default) =>
            SendAsync(
                () => new HttpRequestMessage(HttpMethod.Get, Endpoint(Uri.EscapeDataString(id))),
                CloudMapStyle.From, ct);

        /// <summary>
        /// Vorschau-PNG eines Stils holen (day/night).
        /// </summary>
        public async Task<MapStyleCloudResult<byte[]>> GetPreviewAsync(
            string id, bool night, CancellationToken ct = default)
        {
            MapStyleCloudResult<byte[]> result =
                new MapStyleCloudResult<byte[]>();
            try
            {
                using HttpRequestMessage req = Build(() => new HttpRequestMessage(HttpMethod.Get,
                    Endpoint(Uri.EscapeDataString(id) + "/preview/"
                        + (night ? "night" : "day"))));
                using HttpResponseMessage resp
                    = await http.SendAsync(req, ct).ConfigureAwait(false);
                result.HttpStatus = (int)resp.StatusCode;
                // Any 2xx counts as success, even an empty body, because the bytes are not
                // inspected.
                if (resp.IsSuccessStatusCode)
                {
                    result.Value = await resp.Content.ReadAsByteArrayAsync()
                        .ConfigureAwait(false);
                    result.Status = MapStyleCloudStatus.Ok;
                    return result;
                }
                // Error replies are parsed as text so that Classify can read the error field.
                string rt = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
                Classify(result, (int)resp.StatusCode, Parse(rt));
                return result;
            }
            catch (Exception ex)
            {
                return Failed(result, ex, ct);
            }
        }

        public Task<MapStyleCloudResult<CloudMapStyleInfo>> UploadAsync(
            CloudMapStyleUpload upload, CancellationToken ct = default)
        {
            // Thrown straight to the caller before any Task exists, because this method is not
            // async.
            if (upload == null)
                throw new ArgumentNullException(nameof(upload));
            // The form is built inside the factory, so it is created within SendAsync's try block
            // and disposed together with the request.
            return SendAsync(() =>
            {
                // Multipart: Stilinhalt und Felder als Text,
                // Vorschauen als PNG-Dateien.
                MultipartFormDataContent form = new MultipartFormDataContent();
                // Null fields are sent as empty strings and never left out.
                form.Add(new StringContent(upload.StyleJson ?? "", Encoding.UTF8,
                    "application/json"), "style");
                form.Add(new StringContent(upload.Name ?? ""), "name");
                form.Add(new StringContent(upload.Device ?? ""), "device");
                form.Add(new StringContent(upload.Product ?? ""), "product");
                // Invariant culture keeps the number free of culture-specific formatting.
                form.Add(new StringContent(upload.BaseVersion
                    .ToString(CultureInfo.InvariantCulture)), "baseVersion");
                // Sent as the lowercase literal true or false.
                form.Add(new StringContent(upload.Force ? "true" : "false"),
                    "force");
                // A missing or empty preview adds no part; see AddPng.
                AddPng(form, "day", upload.DayPng);
                AddPng(form, "night", upload.NightPng);

                // PUT to the style's id; a null Id throws inside SendAsync's try block and
                // therefore comes back as NetworkError.
                return new HttpRequestMessage(HttpMethod.Put,
                    Endpoint(Uri.EscapeDataString(upload.Id)))
                {
                    Content = form,
                };
            },
            CloudMapStyleInfo.From, ct);
        }

        public Task<MapStyleCloudResult<CloudMapStyleInfo>> RenameAsync(
            string id, string name, int? baseVersion = null,
            CancellationToken ct = default)
        {
            // baseVersion optional: wird nur mitgeschickt, wenn angegeben.
            JObject body = new JObject { ["name"] = name };
            // Added only when a value is given, so without one the body carries just the name.
            if (baseVersion is int bv)
                body["baseVersion"] = bv;
            // The JSON body is built once, outside the factory, and is only serialised inside it.
            return SendAsync(() =>
                new HttpRequestMessage(new HttpMethod("PATCH"),
                    Endpoint(Uri.EscapeDataString(id)))
                {
                    Content = new StringContent(body.ToString(),
                        Encoding.UTF8, "application/json"),
                },
            CloudMapStyleInfo.From, ct);
        }

        /// <summary>
        /// The reply body is ignored, so any 2xx gives Ok with a boxed true as Value.
        /// </summary>
        public Task<MapStyleCloudResult<object>> DeleteAsync(string id,
            CancellationToken ct = default) =>
            SendAsync<object>(() => new HttpRequestMessage(HttpMethod.Delete,
                Endpoint(Uri.EscapeDataString(id))),
            j => true, ct);

        private static void AddPng(MultipartFormDataContent form,
            string name, byte[] png)
        {
            // A null or empty preview adds no part at all.
            if (png == null || png.Length == 0)
                return;
            ByteArrayContent part = new ByteArrayContent(png);
            part.Headers.ContentType = new MediaTypeHeaderValue("image/png");
            // The part gets the file name day.png or night.png along with the field name.
            form.Add(part, name, name + ".png");
        }

        private HttpRequestMessage Build(
            Func<HttpRequestMessage> make)
        {
            // make runs here, inside the caller's try block, so its exceptions become results.
            HttpRequestMessage req = make();
            req.Headers.Accept.Add(
                new MediaTypeWithQualityHeaderValue("application/json"));

            // JWS takes precedence; the license key is read only when no token is available.
            string token = jws?.Invoke();
            if (!string.IsNullOrEmpty(token))
            {
                // Sent as "TdLic <token>" through the shared scheme constant.
                req.Headers.Authorization = new AuthenticationHeaderValue(
                    CloudAccessClient.AccountAuthScheme, token);
            }
            else
            {
                string lk = legacyKey?.Invoke();
                // With neither credential the request goes out without auth, and the 401 reply
                // then maps to Unauthorized.
                if (!string.IsNullOrEmpty(lk))
                    req.Headers.TryAddWithoutValidation("X-License-Key", lk);
            }
            return req;
        }

        private async Task<MapStyleCloudResult<T>> SendAsync<T>(
            Func<HttpRequestMessage> make,
            Func<JToken, T> read,
            CancellationToken ct) where T : class
        {
            MapStyleCloudResult<T> result =
                new MapStyleCloudResult<T>();
            try
            {
                using HttpRequestMessage req = Build(make);
                using HttpResponseMessage resp
                    = await http.SendAsync(req, ct).ConfigureAwait(false);

                // The body is read for error replies too, because Classify needs the error field.
                string body = resp.Content == null
                    ? null
                    : await resp.Content.ReadAsStringAsync().ConfigureAwait(false);

                JToken json = Parse(body);
                // Set only after the body has been read, so it stays null if the exchange failed
                // earlier.
                result.HttpStatus = (int)resp.StatusCode;

                if (resp.IsSuccessStatusCode)
                {
                    // read receives the parsed token, which is null for an empty or non-JSON body.
                    result.Value = read(json);
                    // A null from read means the 2xx body did not have the expected shape.
                    result.Status = result.Value != null
                        ? MapStyleCloudStatus.Ok
                        : MapStyleCloudStatus.ServerError;
                    if (result.Value == null)
                        result.Message = "Antwort unlesbar.";
                    return result;
                }

                Classify(result, (int)resp.StatusCode, json);
                return result;
            }
            catch (Exception ex)
            {
                return Failed(result, ex, ct);
            }
        }

        private static MapStyleCloudResult<T> Failed<T>(
            MapStyleCloudResult<T> result, Exception ex, CancellationToken ct)
            where T : class
        {
            // Example: an HttpClient timeout throws an OperationCanceledException while the
            // caller's token is not cancelled, so it is reported as NetworkError; only a cancelled
            // ct gives Cancelled.
            result.Status = ex is OperationCanceledException && ct.IsCancellationRequested
                ? MapStyleCloudStatus.Cancelled
                : MapStyleCloudStatus.NetworkError;
            // Uses the innermost exception's text rather than the wrapper's.
            result.Message = ex.GetBaseException().Message;
            return result;
        }

        internal static void Classify<T>(MapStyleCloudResult<T> result,
            int status, JToken json) where T : class
        {
            // code is null when the body was empty, was not JSON or has no error field.
            string code = (string)json?["error"];
            result.ServerCode = code;

            // The two 409 codes are checked first; a 409 with any other code falls through to
            // ServerError.
            if (status == 409 && code == "conflict")
            {
                result.Status = MapStyleCloudStatus.Conflict;
                // json cannot be null here because code matched; ConflictServer is null when
                // server is missing or lacks an object style.
                result.ConflictServer = CloudMapStyle.From(json["server"]);
                return;
            }
            if (status == 409 && code == "limit_reached")
            {
                result.Status = MapStyleCloudStatus.LimitReached;
                return;
            }
            // 403 and 401 are mapped by status alone, whatever the error code says.
            if (status == 403)
            {
                result.Status = MapStyleCloudStatus.ProRequired;
                return;
            }
            if (status == 401)
            {
                result.Status = MapStyleCloudStatus.Unauthorized;
                return;
            }
            if (status == 404)
            {
                result.Status = MapStyleCloudStatus.NotFound;
                return;
            }
            if (status == 400 || status == 413)
            {
                result.Status = MapStyleCloudStatus.Invalid;
                return;
            }
            // Example: a 500, or a 409 without a recognised code, ends up here.
            result.Status = MapStyleCloudStatus.ServerError;
        }

        private static JToken Parse(string text)
        {
            // Empty or whitespace bodies and invalid JSON both return null instead of throwing.
            if (string.IsNullOrWhiteSpace(text))
                return null;
            try
            {
                return JToken.Parse(text);
            }
            catch
            {
                return null;
            }
        }
    }
}
