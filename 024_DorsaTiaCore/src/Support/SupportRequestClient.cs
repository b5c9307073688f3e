/*
 * Sends a zipped support package to a portal as a multipart form POST and turns the reply into one
 * result object. The caller fills a SupportRequestUpload, builds a base address with
 * NormalizePortalBase, and passes a long-lived client from CreateHttpClient to PostAsync.
 * PostAsync returns a SupportRequestOutcome: Ok with a SupportRequestResult read from the JSON
 * body, or Fail with an error chosen by FromResponse, by the kind of exception caught, or by the
 * missing-package check. Null arguments throw; other problems come back as outcomes. BuildMailto
 * is a separate route that opens a mail program instead of uploading.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DorsaTia.Core.Support
{
    /// <summary>Das multipart-Paket, das ein Support-Mail-Request an den Server schickt.</summary>
    public sealed class SupportRequestUpload
    {
        /// <summary>
        /// A null or empty array makes PostAsync fail with server code "file_missing" before
        /// anything is sent.
        /// </summary>
        public byte[] ZipBytes { get; set; }
        /// <summary>
        /// PostAsync falls back to "support.zip" when this is null or empty.
        /// </summary>
        public string FileName { get; set; } = "support.zip";
        /// <summary>
        /// These string fields become form fields of the same lower-case name; null leaves the
        /// field out entirely.
        /// </summary>
        public string Product { get; set; }
        public string Version { get; set; }
        public string Platform { get; set; }
        public string Lang { get; set; }
        /// <summary>Der Nutzertext; null laesst das Feld weg.</summary>
        public string Description { get; set; }
        /// <summary>false: nicht an den Support.</summary>
        public bool ToSupport { get; set; }
        /// <summary>
        /// Sent as a single form field exactly as given; nothing here splits or checks the list.
        /// </summary>
        public string Recipients { get; set; }   // kommagetrennt, optional
        public string ReplyTo { get; set; }      // nur ohne Account
        public string LicenseKey { get; set; }   // nur ohne Account
    }

    /// <summary>Eingelieferte Support-Mail. MailsSent kann kleiner sein als MailsTotal.</summary>
    public sealed class SupportRequestResult
    {
        /// <summary>
        /// FromJson returns null without a ticket id, so every result it builds carries a non-empty
        /// one.
        /// </summary>
        public string TicketId { get; set; }
        public string PortalUrl { get; set; }
        public int MailsSent { get; set; }
        /// <summary>
        /// Zero when the server omits the count, which makes both derived flags false.
        /// </summary>
        public int MailsTotal { get; set; }

        // Auch bei Erfolg koennen Mails fehlen.
        public bool MailIncomplete { get { return MailsTotal > 0 && MailsSent < MailsTotal; } }
        /// <summary>
        /// Example: total 3 and sent 0 sets this flag, and MailIncomplete is true as well.
        /// </summary>
        public bool NoMailSent { get { return MailsTotal > 0 && MailsSent == 0; } }
        // Begruendung des Servers, getrimmt.
        public string Detail { get; set; }

        /// <summary>
        /// Returns null for a null object through the ?. operator. A missing "mailsSent" falls back
        /// to the total, so {"ticketId":"T1","mailsTotal":2} gives 2 of 2 sent and no incomplete
        /// flag.
        /// </summary>
        public static SupportRequestResult FromJson(JObject json)
        {
            string id = (string)json?["ticketId"];
            if (string.IsNullOrEmpty(id)) return null;
            int? total = (int?)json["mailsTotal"];
            return new SupportRequestResult
            {
                TicketId = id,
                PortalUrl = (string)json["portalUrl"],
                MailsTotal = total ?? 0,
                MailsSent = (int?)json["mailsSent"] ?? total ?? 0,
                Detail = string.IsNullOrWhiteSpace((string)json["detail"])
                    ? null
                    : ((string)json["detail"]).Trim()
            };
        }
    }

    /// <summary>Gemeinsames Ergebnis der portal-backed Support-Annahmen.</summary>
    public sealed class SupportRequestOutcome
    {
        /// <summary>
        /// The private constructor leaves Ok and Fail as the only ways to build an outcome.
        /// </summary>
        SupportRequestOutcome() { }
        /// <summary>
        /// Fail never stores None, so a failed outcome cannot report success.
        /// </summary>
        public bool Success { get { return Error == SupportRequestError.None; } }
        public SupportRequestResult Value { get; private set; }
        public SupportRequestError Error { get; private set; }
        public int? HttpStatus { get; private set; }
        public string ServerCode { get; private set; }
        public string Message { get; private set; }
        public TimeSpan? RetryAfter { get; private set; }

        public static SupportRequestOutcome Ok(SupportRequestResult value)
        {
            return new SupportRequestOutcome { Value = value };
        }

        public static SupportRequestOutcome Fail(SupportRequestError error, string message = null,
            int? httpStatus = null, string serverCode = null, TimeSpan? retryAfter = null)
        {
            // A caller passing None is turned into Unknown to keep that rule.
            return new SupportRequestOutcome
            {
                Error = error == SupportRequestError.None ? SupportRequestError.Unknown : error,
                Message = message, HttpStatus = httpStatus, ServerCode = serverCode, RetryAfter = retryAfter
            };
        }

        public override string ToString()
        {
            // Example: Fail(RateLimited, "slow", 429, "rate_limited") prints "RateLimited (429
            // rate_limited) slow"; a missing status prints "-".
            return Success ? "OK" : Error + " (" + (HttpStatus?.ToString() ?? "-") + " "
                + ServerCode + ") " + Message;
        }
    }

    /// <summary>
    /// Der gemeinsame Post-Layer aller Support-Annahmen. Stabile Fehlercodes kommen aus dem
    /// JSON-Feld "error", nicht aus freiem Text. Mit Account geht der JWS im Authorization-Header,
    /// ohne Account tragen Schluessel und Antwortadresse das Formular.
    /// </summary>
    public static class SupportRequestClient
    {
        public const string SupportRequestPath = "api/support/request";
        /// <summary>
        /// Mask in SupportPackage redacts a token that follows this same word, so a copied header
        /// in a log is hidden.
        /// </summary>
        public const string AccountAuthScheme = "TdLic";
        /// <summary>10 MB-Paket allein auf DSL ist bei 60 s Gesamttimeout nicht gesichert.</summary>
        public static TimeSpan SupportUploadTimeout = TimeSpan.FromMinutes(5);

        /// <summary>Neuer HttpClient mit unendlichem Timeout: die echte Grenze setzt PostAsync
        /// mit SupportUploadTimeout und dem Absagetoken des Aufrufers.</summary>
        public static HttpClient CreateHttpClient(string userAgent)
        {
            // The built-in 100-second default would cut off large uploads; the linked token in
            // PostAsync sets the limit instead.
            HttpClient http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
            if (!string.IsNullOrWhiteSpace(userAgent))
            {
                // A user agent string that does not parse is ignored, and the client is returned
                // without it.
                try { http.DefaultRequestHeaders.UserAgent.ParseAdd(userAgent); }
                catch { }
            }
            return http;
        }

        /// <summary>Der Lizenzschluessel ohne Account geht nur an den offiziellen https-Ursprung.</summary>
        public static bool MayLegacyKeyGoTo(Uri portalBase, bool overridden)
        {
            // A missing base or one set by override never receives the key.
            if (portalBase == null || overridden) return false;   // kein stiller Schluesselausstieg
            // Only the scheme and host are compared; port and path are not checked.
            Uri official = new Uri("https://portal.example/");
            return portalBase.Scheme == Uri.UriSchemeHttps
                && string.Equals(portalBase.Host, official.Host, StringComparison.OrdinalIgnoreCase);
        }

        public static Uri NormalizePortalBase(string value)
        {
            // Returns null for blank, relative or non-http(s) input, so the caller can treat null
            // as "no usable portal".
            if (string.IsNullOrWhiteSpace(value)) return null;
            Uri uri;
            if (!Uri.TryCreate(value.Trim(), UriKind.Absolute, out uri)) return null;
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) return null;
            string left = uri.GetLeftPart(UriPartial.Path);
            if (!left.EndsWith("/", StringComparison.Ordinal)) left = left + "/";
            return new Uri(left);
        }

        /// <summary>Baut die multipart-Form und postet. Der HttpClient kommt vom Aufrufer;
        /// er haelt die Verbindung warm und soll nicht je Request weggeworfen
        /// werden (Socket-Erschoepfung).</summary>
        public static async Task<SupportRequestOutcome> PostAsync(HttpClient http, Uri portalBase,
            string jws, SupportRequestUpload upload, CancellationToken ct = default)
        {
            if (http == null) throw new ArgumentNullException("http");
            if (portalBase == null) throw new ArgumentNullException("portalBase");
            if (upload == null) throw new ArgumentNullException("upload");
            // Checked before any network use, so an empty package costs no request.
            if (upload.ZipBytes == null || upload.ZipBytes.Length == 0)
                return SupportRequestOutcome.Fail(SupportRequestError.Unknown, "Paket fehlt.", serverCode: "file_missing");

            Uri url = new Uri(portalBase, SupportRequestPath);
            // The linked source fires when the caller cancels or when SupportUploadTimeout runs
            // out; the catch filters below tell the two apart.
            using (CancellationTokenSource linked = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                linked.CancelAfter(SupportUploadTimeout);
                try
                {
                    using (HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Post, url))
                    {
                        req.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                        // Den Account-JWS nur mitschicken, wenn es einen gibt; ohne Account
                        // tragen Schluessel und Mail den Formularteil.
                        if (!string.IsNullOrEmpty(jws))
                            req.Headers.Authorization = new AuthenticationHeaderValue(AccountAuthScheme, jws);

                        using (MultipartFormDataContent form = new MultipartFormDataContent())
                        {
                            // Owned by the form and disposed with it.
                            ByteArrayContent file = new ByteArrayContent(upload.ZipBytes);
                            file.Headers.ContentType = new MediaTypeHeaderValue("application/zip");
                            form.Add(file, "file", string.IsNullOrEmpty(upload.FileName) ? "support.zip" : upload.FileName);
                            AddField(form, "product", upload.Product);
                            AddField(form, "version", upload.Version);
                            AddField(form, "platform", upload.Platform);
                            AddField(form, "lang", upload.Lang);
                            AddField(form, "description", upload.Description);
                            // Always sent as a literal "true" or "false", unlike the optional
                            // fields.
                            AddField(form, "toSupport", upload.ToSupport ? "true" : "false");
                            AddField(form, "recipients", upload.Recipients);
                            AddField(form, "replyTo", upload.ReplyTo);
                            AddField(form, "licenseKey", upload.LicenseKey);
                            req.Content = form;

                            // ResponseContentRead buffers the body under the same token, so the
                            // time limit also covers downloading the reply.
                            using (HttpResponseMessage res = await http.SendAsync(req, HttpCompletionOption.ResponseContentRead, linked.Token).ConfigureAwait(false))
                            {
                                string text = res.Content != null ? await res.Content.ReadAsStringAsync(linked.Token).ConfigureAwait(false) : null;
                                int status = (int)res.StatusCode;
                                // Null for an empty or non-JSON body; the ?. lookups below then
                                // yield null code and message.
                                JObject json = ParseJson(text);
                                if (res.IsSuccessStatusCode)
                                {
                                    SupportRequestResult parsed = SupportRequestResult.FromJson(json);
                                    // A 2xx reply without a ticket id still counts as a failure,
                                    // with its status kept.
                                    return parsed != null
                                        ? SupportRequestOutcome.Ok(parsed)
                                        : SupportRequestOutcome.Fail(SupportRequestError.Unknown, "Antwort ohne ticketId.", status);
                                }
                                string code = (string)json?["error"];
                                // "detail" takes priority over "message".
                                string msg = (string)json?["detail"] ?? (string)json?["message"];
                                TimeSpan? retryAfter = null;
                                RetryConditionHeaderValue ra = res.Headers.RetryAfter;
                                // Only the delta form of Retry-After is used; a date form leaves
                                // RetryAfter null.
                                if (ra != null && ra.Delta.HasValue) retryAfter = ra.Delta.Value;
                                return SupportRequestOutcome.Fail(FromResponse(status, code), msg, status, code, retryAfter);
                            }
                        }
                    }
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested)
                {
                    // This filter must come before the plain catch: cancellation by the caller is
                    // Cancelled, and any other cancellation can only be the timer, reported as
                    // Timeout.
                    return SupportRequestOutcome.Fail(SupportRequestError.Cancelled);
                }
                catch (OperationCanceledException)
                {
                    return SupportRequestOutcome.Fail(SupportRequestError.Timeout, "Zeitlimit ueberschritten.");
                }
                catch (HttpRequestException ex)
                {
                    // The innermost message usually names the socket or TLS cause.
                    return SupportRequestOutcome.Fail(SupportRequestError.Network, Unwrap(ex));
                }
                catch (Exception ex)
                {
                    // Every other exception is also reported as a network failure, with its type
                    // name in front of the message.
                    return SupportRequestOutcome.Fail(SupportRequestError.Network, ex.GetType().Name + ": " + ex.Message);
                }
            }
        }

        public static SupportRequestError FromResponse(int status, string serverCode)
        {
            // The server code wins over the status: a 503 with "rate_limited" maps to RateLimited.
            if (string.Equals(serverCode, "rate_limited", StringComparison.OrdinalIgnoreCase))
                return SupportRequestError.RateLimited;
            switch (status)
            {
                case 400: return SupportRequestError.InvalidRequest;
                case 401: return SupportRequestError.Unauthorized;
                case 403: return SupportRequestError.NotEntitled;
                case 404: return SupportRequestError.NotFound;
                case 422: return SupportRequestError.InvalidRequest;
                case 429: return SupportRequestError.RateLimited;
            }
            // Example: 502 maps to ServerError, while an unlisted 409 falls through to Unknown.
            if (status >= 500) return SupportRequestError.ServerError;
            return SupportRequestError.Unknown;
        }

        private static JObject ParseJson(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            // Malformed JSON yields null rather than an exception, so a bad body cannot hide the
            // HTTP status.
            try { return JObject.Parse(text); }
            catch { return null; }
        }

        private static void AddField(MultipartFormDataContent form, string name, string value)
        {
            // Null leaves the field out, but an empty string is still sent as an empty field.
            if (value == null) return;
            form.Add(new StringContent(value), name);
        }

        private static string Unwrap(Exception ex)
        {
            // Follows the chain of inner exceptions down to the last one.
            Exception cur = ex;
            while (cur.InnerException != null) cur = cur.InnerException;
            return cur.Message;
        }

        /// <summary>mailto-Uri mit Empfaengern, Betreff und Text. Ohne Anhang:
        /// den haengt der Nutzer dort selbst an.</summary>
        public static string BuildMailto(IEnumerable<string> recipients, string subject, string body)
        {
            // Recipients are joined with commas and not escaped; subject and body are
            // percent-encoded, with null giving empty text. Example: ["a@x","b@y"] and "Hi there"
            // give mailto:a@x,b@y?subject=Hi%20there&body=.
            string to = string.Join(",", recipients ?? new string[0]);
            return "mailto:" + to
                + "?subject=" + Uri.EscapeDataString(subject ?? "")
                + "&body=" + Uri.EscapeDataString(body ?? "");
        }
    }
}
