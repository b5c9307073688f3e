/*
 * Publishes, lists, downloads, edits and deletes GPX tracks and routes through one cloud endpoint,
 * where every operation is a GpxItemRequest whose action code selects what the service does. Every
 * call goes through PostAsync, which stamps the license hash into the request, posts it, logs a
 * redacted copy of the exchange and returns the parsed GpxItemResponse, or null on any failure.
 * Uploads run in a fixed order. First a SAS URI and item id are requested, then the GPX text is
 * written through the _sasWriter delegate, then a commit request carrying that item id and the
 * metadata is posted. Downloads request a download SAS URI and read the file back. Failures are
 * reported as false, null or an empty list rather than thrown, apart from the serializer calls
 * made before an upload starts.
 */
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Azure.Storage.Files.Shares;
using Azure.Storage.Files.Shares.Models;
using CalleLin.Core.Contracts;
using CalleLin.Core.Gpx;
using CalleLin.Core.Licensing;

namespace CalleLin.Core.Services
{
    /// <summary>
    /// Cloud client for the GPX web service: publishes a track / route so it
    /// becomes visible on the map portal, and reads the my track &amp; route list.
    /// <para>
    /// Upload is two steps (GetSasUri → write the GPX to the Azure file share →
    /// commit metadata) and is authenticated by the license-SHA1 <c>Key</c> on
    /// every request.
    /// </para>
    /// <para>
    /// <b>Diagnostics:</b> every action records a detailed step log to
    /// <c>CloudDiagnostics.LogFilePath</c> — per-action requests/responses,
    /// SAS URI/step progress (GetSasUri → write → Commit) and all exceptions with
    /// stack traces. The license/SHA1 key itself is never logged in the clear.
    /// </para>
    /// </summary>
    public class CloudGpxService : ICloudGpxService
    {
        /// <summary>Production web-service base URL (routes under api/GpxItem/).</summary>
        public const string DefaultBaseUrl = "https://cloudservice.example/";

        // Shared, long-lived HttpClient (reused across calls to avoid socket
        // exhaustion). Used whenever no client is injected — see the ctor below.
        private static readonly HttpClient _sharedHttp = new() { Timeout = TimeSpan.FromSeconds(60) };

        /// <summary>
        /// Either the injected client or the shared static one; this class only sends through it
        /// and never disposes it.
        /// </summary>
        private readonly HttpClient _http;
        /// <summary>
        /// Read on every request by AddAuth, so a changed license key is used from the next call
        /// on.
        /// </summary>
        private readonly LicenseManager _license;
        private readonly string _endpoint;

        /// <summary>
        /// A null naming policy keeps the C# property names as written. WhenWritingNull drops null
        /// members at every level, so Country and a null Bounds are not sent at all. The same
        /// options are used to read responses, with case-sensitive name matching by default.
        /// </summary>
        private static readonly JsonSerializerOptions _json = new()
        {
            PropertyNamingPolicy = null,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };

        /// <summary>
        /// Passes null for the client and the writer, which selects the shared HttpClient and the
        /// Azure Files SDK writer.
        /// </summary>
        public CloudGpxService(LicenseManager license, string? baseUrl = null)
            : this(license, baseUrl, null, null)
        {
        }

        /// <summary>
        /// Test/upload-seam ctor: optionally inject a pre-configured
        /// <see cref="HttpClient"/> (for integration/fake-server tests) and a
        /// <c>sasWriter</c> delegate that takes the SAS URI and GPX text and writes
        /// the bytes to the Azure Files share. The default delegate uses the
        /// Azure Files SDK.
        /// </summary>
        internal CloudGpxService(
            LicenseManager license,
            string? baseUrl,
            HttpClient? http,
            Func<string, string, Task<int>>? sasWriter)
        {
            // There is no null check here. A null license only surfaces when AddAuth runs inside
            // PostAsync's try, where it turns into a null response.
            _license = license;
            // Without an injected client, reuse the shared static client.
            _http = http ?? _sharedHttp;
            // The single endpoint; the service dispatches by the action code.
            _endpoint = (baseUrl ?? DefaultBaseUrl).TrimEnd('/') + "/api/GpxItem/";
            // The writer receives the SAS URI and the GPX text and returns the byte count, which
            // is used only for logging. Failure is signalled by throwing.
            _sasWriter = sasWriter ?? UploadGpxToSasAsync;
        }

        /// <summary>Absolute path of the persistent cloud diagnostics log.</summary>
        public static string DiagnosticsLogPath => CloudDiagnostics.LogFilePath;

        /// <summary>
        /// Assigned once, in the constructor. UploadAsync calls it between the GetSasUri and Commit
        /// stages and catches anything it throws.
        /// </summary>
        private readonly Func<string, string, Task<int>> _sasWriter;

        // ------------------------------------------------------------------
        // ICloudGpxService: connectivity + read list
        // ------------------------------------------------------------------

        public async Task<bool> PingAsync(CancellationToken ct = default)
        {
            // Any exception, including cancellation through ct or a timeout of the shared client,
            // makes the ping return false.
            try
            {
                // The unified endpoint is POST-only, so a plain GET returns 405 —
                // which still proves the host is reachable & the route is wired.
                using var req = new HttpRequestMessage(HttpMethod.Get, _endpoint);
                // A bare GET with no body and no key, so the license is not involved in a ping.
                using var resp = await _http.SendAsync(req, ct);
                // True for any 2xx status or 405. Any other status, for example 404 or 500, counts
                // as unreachable.
                return resp.IsSuccessStatusCode || resp.StatusCode == HttpStatusCode.MethodNotAllowed;
            }
            catch (Exception ex)
            {
                // Only the message is logged here, without the stack trace that the other failure
                // paths record.
                Trace.WriteLine("CloudGpxService.Ping failed: " + ex.Message);
                CloudDiagnostics.Log("Ping failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// A transport failure and an account with no tracks both yield an empty list. An error
        /// response that still parses returns whatever TrackInfos it holds.
        /// </summary>
        public async Task<IReadOnlyList<TrackInfo>> GetMyTracksAsync(CancellationToken ct = default)
        {
            // The request carries only the action and, once PostAsync adds it, the key.
            var response = await PostAsync(new GpxItemRequest { Action = GpxItemRequest.ActionEnum.GetMyTracks }, ct);
            return response?.TrackInfos ?? Array.Empty<TrackInfo>();
        }

        /// <summary>
        /// Same contract as GetMyTracksAsync, but it reads RouteInfos.
        /// </summary>
        public async Task<IReadOnlyList<RouteInfo>> GetMyRoutesAsync(CancellationToken ct = default)
        {
            var response = await PostAsync(new GpxItemRequest { Action = GpxItemRequest.ActionEnum.GetMyRoutes }, ct);
            return response?.RouteInfos ?? Array.Empty<RouteInfo>();
        }

        // ------------------------------------------------------------------
        // ICloudGpxService: upload (Track / Route)
        // ------------------------------------------------------------------

        public Task<bool> UploadTrackAsync(GpxTrack track, string name, string description, string hashTags,
                                           bool isPrivate, double startLat, double startLon,
                                           CancellationToken ct = default)
        {
            // SerializeTrack runs synchronously before UploadAsync starts. An exception from the
            // GPX writer therefore reaches the caller instead of being returned as false.
            return UploadAsync(GpxItemType.Track, track, null, SerializeTrack(track), name, description,
                               hashTags, isPrivate, startLat, startLon, ct);
        }

        /// <summary>
        /// Passes a null track, so ComputeBounds takes its points from the route.
        /// </summary>
        public Task<bool> UploadRouteAsync(GpxRoute route, string name, string description, string hashTags,
                                           bool isPrivate, double startLat, double startLon,
                                           CancellationToken ct = default)
        {
            return UploadAsync(GpxItemType.Route, null, route, SerializeRoute(route), name, description,
                               hashTags, isPrivate, startLat, startLon, ct);
        }

        /// <summary>
        /// Returns true only when all three stages succeed. Each stage failure is logged with its
        /// stage number and ends the upload with false.
        /// </summary>
        private async Task<bool> UploadAsync(GpxItemType type, GpxTrack? track, GpxRoute? route, string gpx,
                                             string name, string description, string hashTags,
                                             bool isPrivate, double startLat, double startLon,
                                             CancellationToken ct)
        {
            // Picks both the action codes and which response collection (TrackInfos or RouteInfos)
            // holds the item id and SAS URI.
            bool isTrack = type == GpxItemType.Track;
            // Coordinates are logged to at most five decimals, so 47.1234567 appears as 47.12346.
            // A null gpx is counted as zero bytes instead of throwing.
            CloudDiagnostics.Log(
                $"=== Upload START: type={type}, name='{name}', isPrivate={isPrivate}, " +
                $"start=({startLat:0.#####},{startLon:0.#####}), gpxBytes={Encoding.UTF8.GetByteCount(gpx ?? string.Empty)} ===");
            try
            {
                // 1) Get the SAS URI where this item's data must be written. A track
                //    and a route have the very same contract except for the action
                //    code and the matching response collection.
                CloudDiagnostics.Log("Upload stage 1/3: GetSasUri (" + (isTrack ? "Track" : "Route") + ") …");
                // This request carries no item data. The service answers with the id and upload
                // location for the new item.
                var sasResponse = await PostAsync(new GpxItemRequest
                {
                    Action = isTrack ? GpxItemRequest.ActionEnum.GetSasUriTrack : GpxItemRequest.ActionEnum.GetSasUriRoute
                }, ct);
                // Null covers a non-success status, an exception or an unparsable body, because
                // PostAsync folds all of these into null.
                if (sasResponse is null || sasResponse.HasError)
                {
                    Trace.WriteLine("CloudGpxService.Upload GetSasUri error: " + sasResponse?.Error);
                    CloudDiagnostics.Log($"Upload stage 1/3 FAILED: response null={sasResponse is null}, error='{sasResponse?.Error}'");
                    return false;
                }

                // Only the first entry of the matching collection is used, and the item id and the
                // SAS URI come from that same entry.
                var itemId = isTrack ? sasResponse.TrackInfos?.FirstOrDefault()?.ItemId : sasResponse.RouteInfos?.FirstOrDefault()?.ItemId;
                var sasUri = isTrack ? sasResponse.TrackInfos?.FirstOrDefault()?.SasUri : sasResponse.RouteInfos?.FirstOrDefault()?.SasUri;
                CloudDiagnostics.Log($"Upload stage 1/3 OK: itemId='{itemId}', sasUri={CloudDiagnostics.SafeUri(sasUri)}, hasSasUri={!string.IsNullOrEmpty(sasUri)}");
                // Stops before anything is written, so no file and no commit exist for a response
                // lacking either value.
                if (string.IsNullOrEmpty(itemId) || string.IsNullOrEmpty(sasUri))
                {
                    Trace.WriteLine($"CloudGpxService.Upload: missing ItemId/SasUri (itemId='{itemId}', hasSasUri={!string.IsNullOrEmpty(sasUri)}).");
                    CloudDiagnostics.Log("Upload ABORT: GetSasUri response did not contain ItemId/SasUri.");
                    return false;
                }
                // An empty or null serialization stops before the write, so no empty file is
                // stored and no commit is sent.
                if (string.IsNullOrEmpty(gpx))
                {
                    Trace.WriteLine("CloudGpxService.Upload: serialized GPX is empty — aborting.");
                    CloudDiagnostics.Log("Upload ABORT: serialized GPX is empty.");
                    return false;
                }

                // 2) Write the bytes into the Azure file share.
                CloudDiagnostics.Log("Upload stage 2/3: SAS write …");
                // The inner try tags a write failure as stage 2 in the log. The default writer
                // logs and then rethrows, so its failure lands here.
                try
                {
                    // The write must finish before the commit, because the commit refers to the
                    // file through itemId.
                    int written = await _sasWriter(sasUri, gpx);
                    CloudDiagnostics.Log($"Upload stage 2/3 OK: wrote {written} bytes.");
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("CloudGpxService.Upload: SAS write failed: " + ex.Message);
                    CloudDiagnostics.Log($"Upload stage 2/3 FAILED: {ex}");
                    return false;
                }

                // 3) Commit the metadata (name, description, hash tags, private
                //    flag, license SHA1 key, start coords, ISO code, bounds, timestamp).
                CloudDiagnostics.Log("Upload stage 3/3: Commit metadata …");
                // The itemId from stage 1 ties this metadata to the file written in stage 2.
                var commit = BuildCommitRequest(type, track, route, itemId, name, description,
                                                hashTags, isPrivate, startLat, startLon);
                // PostAsync sets the key on this request again, so the commit is authenticated
                // like the first call.
                var storeResponse = await PostAsync(commit, ct);
                if (storeResponse is null || storeResponse.HasError)
                {
                    Trace.WriteLine("CloudGpxService.Upload commit error: " + storeResponse?.Error);
                    CloudDiagnostics.Log($"Upload stage 3/3 FAILED: response null={storeResponse is null}, error='{storeResponse?.Error}'");
                    return false;
                }
                // Success is logged only after the commit response parses without HasError.
                CloudDiagnostics.Log($"=== Upload SUCCESS: type={type}, itemId='{itemId}', name='{name}' ===");
                return true;
            }
            catch (Exception ex)
            {
                // Catches what PostAsync and the inner write catch do not handle, such as an
                // exception thrown while enumerating points for the bounds.
                Trace.WriteLine("CloudGpxService.Upload failed: " + ex.Message);
                CloudDiagnostics.Log($"Upload EXCEPTION: {ex}");
                return false;
            }
        }

        // ------------------------------------------------------------------
        // Commit request builder (testable: produces the metadata request)
        // ------------------------------------------------------------------

        internal static GpxItemRequest BuildCommitRequest(GpxItemType type, GpxTrack? track, GpxRoute? route,
                                                          string itemId, string name, string description,
                                                          string hashTags, bool isPrivate,
                                                          double startLat, double startLon)
        {
            // Builds the stage 3 request without network access. It reads only the UI culture, the
            // user name and the local clock, so tests can inspect the result directly.
            bool isTrack = type == GpxItemType.Track;
            // Null when the item has no points. The JSON options then leave Bounds out of the
            // body.
            var bounds = ComputeBounds(track, route);
            // The language part of the UI culture is sent, so "de-DE" gives "de". The invariant
            // culture gives "iv".
            var ci = CultureInfo.CurrentUICulture;
            // Action, TargetDevice and ItemInfo.Type all follow the item type. Metadata.Time is
            // local DateTime.Now, not UTC, and Author comes from ResolveUserName.
            return new GpxItemRequest
            {
                Action = isTrack ? GpxItemRequest.ActionEnum.StoreTrack : GpxItemRequest.ActionEnum.StoreRoute,
                ItemId = itemId,
                Name = name,
                Description = description,
                HashTags = hashTags,
                IsPrivate = isPrivate,
                Latitude = startLat,
                Longitude = startLon,
                TargetDevice = isTrack ? "Track" : "TD-Native",
                // Culture-dependent ISO code (UI culture).
                ISOCode = ci.TwoLetterISOLanguageName,
                Country = null,
                ItemInfo = new GpxItemInfo
                {
                    Type = type,
                    Metadata = new GpxMetadata
                    {
                        Name = name,
                        Author = new GpxPerson { Name = ResolveUserName() },
                        Time = DateTime.Now,
                        Keywords = hashTags,
                        Bounds = bounds
                    }
                }
            };
        }

        /// <summary>
        /// Any exception from reading the user name yields an empty author instead of failing the
        /// commit.
        /// </summary>
        private static string ResolveUserName()
        {
            try
            {
                return Environment.UserName ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>The GPX bounds computed over the track/route point cloud, or
        /// null when the item has no points.</summary>
        internal static GpxBounds? ComputeBounds(GpxTrack? track, GpxRoute? route)
        {
            // If both arguments are given, the track wins. If both are null, there are no points
            // and no bounds.
            IEnumerable<GpxPoint>? points = track != null ? track.ToGpxPoints() : route?.ToGpxPoints();
            if (points is null) return null;
            // The flag is needed because with zero points the sentinels would otherwise produce
            // bounds of MaxValue/MinValue.
            bool any = false;
            double minLat = double.MaxValue, minLon = double.MaxValue;
            double maxLat = double.MinValue, maxLon = double.MinValue;
            // Example: points (47.1, 8.5) and (47.3, 8.2) give min 47.1/8.2 and max 47.3/8.5.
            foreach (var p in points)
            {
                any = true;
                // Separate ifs, not else-if, so the first point sets both the minimum and the
                // maximum of each axis.
                if (p.Latitude < minLat) minLat = p.Latitude;
                if (p.Latitude > maxLat) maxLat = p.Latitude;
                if (p.Longitude < minLon) minLon = p.Longitude;
                if (p.Longitude > maxLon) maxLon = p.Longitude;
            }
            return any
                ? new GpxBounds { MinLatitude = minLat, MinLongitude = minLon, MaxLatitude = maxLat, MaxLongitude = maxLon }
                : null;
        }

        // ------------------------------------------------------------------
        // ICloudGpxService: download
        // ------------------------------------------------------------------

        public async Task<string?> DownloadTrackGpxAsync(string itemId, CancellationToken ct = default)
        {
            // The item id tells the service which stored file to issue a read SAS URI for.
            var sas = await PostAsync(new GpxItemRequest
            {
                Action = GpxItemRequest.ActionEnum.GetSasUriDownloadTrack,
                ItemId = itemId
            }, ct);
            // Null when the call failed or returned no entry. The download step then returns null
            // without contacting storage.
            var uri = sas?.TrackInfos?.FirstOrDefault()?.SasUri;
            // The cancellation token is not passed on, so the storage read itself cannot be
            // cancelled.
            return await DownloadGpxFromSasAsync(uri);
        }

        /// <summary>
        /// Route counterpart of DownloadTrackGpxAsync, reading the URI from RouteInfos.
        /// </summary>
        public async Task<string?> DownloadRouteGpxAsync(string itemId, CancellationToken ct = default)
        {
            var sas = await PostAsync(new GpxItemRequest
            {
                Action = GpxItemRequest.ActionEnum.GetSasUriDownloadRoute,
                ItemId = itemId
            }, ct);
            var uri = sas?.RouteInfos?.FirstOrDefault()?.SasUri;
            // The route download ends the same way as the track download, with null on any missing
            // URI or read failure.
            return await DownloadGpxFromSasAsync(uri);
        }

        // ------------------------------------------------------------------
        // ICloudGpxService: write generic actions (delete / privacy / edit / search)
        // ------------------------------------------------------------------

        public Task<bool> DeleteTrackAsync(string itemId, CancellationToken ct = default)
            => SimpleOkAsync(new GpxItemRequest { Action = GpxItemRequest.ActionEnum.DeleteTrack, ItemId = itemId }, ct);

        /// <summary>
        /// Deletes one route by id. True only when the service returns a parsable response without
        /// HasError.
        /// </summary>
        public Task<bool> DeleteRouteAsync(string itemId, CancellationToken ct = default)
            => SimpleOkAsync(new GpxItemRequest { Action = GpxItemRequest.ActionEnum.DeleteRoute, ItemId = itemId }, ct);

        /// <summary>
        /// Carries no item id. The key alone scopes which tracks are removed.
        /// </summary>
        public Task<bool> DeleteAllTracksAsync(CancellationToken ct = default)
            => SimpleOkAsync(new GpxItemRequest { Action = GpxItemRequest.ActionEnum.DeleteAllTracks }, ct);

        /// <summary>
        /// Route counterpart of DeleteAllTracksAsync, scoped the same way by the key only.
        /// </summary>
        public Task<bool> DeleteAllRoutesAsync(CancellationToken ct = default)
            => SimpleOkAsync(new GpxItemRequest { Action = GpxItemRequest.ActionEnum.DeleteAllRoutes }, ct);

        /// <summary>
        /// Sends only the id and the new flag. Other metadata is left to the service.
        /// </summary>
        public Task<bool> SetTrackPrivacyAsync(string itemId, bool isPrivate, CancellationToken ct = default)
            => SimpleOkAsync(new GpxItemRequest
            {
                Action = GpxItemRequest.ActionEnum.UpdateTrackPrivacy,
                ItemId = itemId,
                IsPrivate = isPrivate
            }, ct);

        /// <summary>
        /// Route counterpart of SetTrackPrivacyAsync.
        /// </summary>
        public Task<bool> SetRoutePrivacyAsync(string itemId, bool isPrivate, CancellationToken ct = default)
            => SimpleOkAsync(new GpxItemRequest
            {
                Action = GpxItemRequest.ActionEnum.UpdateRoutePrivacy,
                ItemId = itemId,
                IsPrivate = isPrivate
            }, ct);

        /// <summary>
        /// Applies one privacy flag to every track under the key, with no item id.
        /// </summary>
        public Task<bool> SetAllTracksPrivacyAsync(bool isPrivate, CancellationToken ct = default)
            => SimpleOkAsync(new GpxItemRequest
            {
                Action = GpxItemRequest.ActionEnum.UpdateAllTracksPrivacy,
                IsPrivate = isPrivate
            }, ct);

        /// <summary>
        /// Route counterpart of SetAllTracksPrivacyAsync.
        /// </summary>
        public Task<bool> SetAllRoutesPrivacyAsync(bool isPrivate, CancellationToken ct = default)
            => SimpleOkAsync(new GpxItemRequest
            {
                Action = GpxItemRequest.ActionEnum.UpdateAllRoutesPrivacy,
                IsPrivate = isPrivate
            }, ct);

        /// <summary>
        /// Name, description and hash tags are sent together. A null argument is dropped from the
        /// JSON rather than sent as null.
        /// </summary>
        public Task<bool> UpdateTrackMetadataAsync(string itemId, string name, string description,
                                                   string hashTags, CancellationToken ct = default)
            => SimpleOkAsync(new GpxItemRequest
            {
                Action = GpxItemRequest.ActionEnum.UpdateTrackNameDescriptionHashTags,
                ItemId = itemId,
                Name = name,
                Description = description,
                HashTags = hashTags
            }, ct);

        /// <summary>
        /// Route counterpart of UpdateTrackMetadataAsync.
        /// </summary>
        public Task<bool> UpdateRouteMetadataAsync(string itemId, string name, string description,
                                                   string hashTags, CancellationToken ct = default)
            => SimpleOkAsync(new GpxItemRequest
            {
                Action = GpxItemRequest.ActionEnum.UpdateRouteNameDescriptionHashTags,
                ItemId = itemId,
                Name = name,
                Description = description,
                HashTags = hashTags
            }, ct);

        /// <summary>
        /// Null when the call fails or the response lacks search metadata. HasError is not checked
        /// here.
        /// </summary>
        public async Task<SearchMetaData?> GetSearchMetaDataAsync(CancellationToken ct = default)
        {
            var response = await PostAsync(new GpxItemRequest
            {
                Action = GpxItemRequest.ActionEnum.GetSearchMetaData
            }, ct);
            return response?.SearchMetaData;
        }

        /// <summary>
        /// Returns the raw response, or null on failure, so the caller must check HasError itself.
        /// SearchType is copied to the top level of the request as well as sent inside
        /// SearchParameters.
        /// </summary>
        public Task<GpxItemResponse?> RunSearchAsync(SearchParameters parameters, CancellationToken ct = default)
            => PostAsync(new GpxItemRequest
            {
                Action = GpxItemRequest.ActionEnum.RunSearch,
                SearchType = parameters.SearchType,
                SearchParameters = parameters
            }, ct);

        /// <summary>
        /// Turns a response into a plain outcome: true only when it parsed to non-null and HasError
        /// is false.
        /// </summary>
        private async Task<bool> SimpleOkAsync(GpxItemRequest request, CancellationToken ct)
        {
            var response = await PostAsync(request, ct);
            if (response is null || response.HasError)
            {
                // The action enum name identifies which operation failed in the trace.
                Trace.WriteLine($"CloudGpxService.{request.Action} error: {response?.Error}");
                return false;
            }
            return true;
        }

        // ------------------------------------------------------------------
        // Auth + transport
        // ------------------------------------------------------------------

        private void AddAuth(GpxItemRequest request)
            => request.Key = LicenseHelper.GetSha1(_license.LicenseKey);

        /// <summary>
        /// Changes the caller's request by setting its Key. It returns null for a non-success
        /// status, any exception (cancellation included) or a body that deserializes to null.
        /// </summary>
        private async Task<GpxItemResponse?> PostAsync(GpxItemRequest request, CancellationToken ct)
        {
            try
            {
                // Must run before serialization so that Key is part of the body.
                AddAuth(request);
                var json = JsonSerializer.Serialize(request, _json);
                // The key is replaced by its short form before logging, and the logged JSON is cut
                // to 2000 characters.
                CloudDiagnostics.Log($"POST {request.Action}: requestJson(keyHash={CloudDiagnostics.ShortKey(request.Key)})={CloudDiagnostics.Trunc(RedactKey(json, request.Key), 2000)}");
                // Every action goes to the same URL; the action code in the body selects the
                // operation.
                using var resp = await _http.PostAsJsonAsync(_endpoint, json, _json, ct);
                // Always log the status code + response body BEFORE the success check
                // so a 4xx/5xx response is logged with its HTTP cause.
                var body = await resp.Content.ReadAsStringAsync(ct);
                // Logged as number and name, for example "HTTP 404 NotFound", together with the
                // body cut to 2000 characters.
                CloudDiagnostics.Log($"POST {request.Action} ← HTTP {(int)resp.StatusCode} {resp.StatusCode}: response={CloudDiagnostics.Trunc(body, 2000)}");
                // The body has already been logged above, so this path only traces it and returns
                // null.
                if (!resp.IsSuccessStatusCode)
                {
                    Trace.WriteLine($"CloudGpxService.Post {request.Action} → {resp.StatusCode}: {body}");
                    return null;
                }
                // A body of "null" deserializes to null. Malformed JSON throws and is caught
                // below, also giving null.
                return JsonSerializer.Deserialize<GpxItemResponse>(body, _json);
            }
            catch (Exception ex)
            {
                // Both the trace and the log record the failure. Only the log keeps the full
                // exception with its stack trace.
                Trace.WriteLine($"CloudGpxService.Post {request.Action} failed: {ex.Message}");
                CloudDiagnostics.Log($"POST {request.Action} EXCEPTION: {ex}");
                return null;
            }
        }

        // -------------------- Serialization (minimal GPX) ----------------------

        /// <summary>Redacts the raw license/SHA1 key (which travels in the request
        /// body's <c>Key</c> field) in a serialized request, replacing it with the
        /// short key form.</summary>
        private static string RedactKey(string json, string key)
            => string.IsNullOrEmpty(key) ? json : json.Replace(key, CloudDiagnostics.ShortKey(key));

        /// <summary>
        /// The inner using ends the writer before the buffer is read, so whatever the writer emits
        /// when disposed is included.
        /// </summary>
        internal static string SerializeRoute(GpxRoute route)
        {
            using var ms = new MemoryStream();
            using (var writer = new GpxWriter(ms))
                writer.WriteRoute(route);
            // The bytes are decoded as UTF-8, the same encoding used later to write them to the
            // share.
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        /// <summary>
        /// Track counterpart of SerializeRoute.
        /// </summary>
        internal static string SerializeTrack(GpxTrack track)
        {
            using var ms = new MemoryStream();
            using (var writer = new GpxWriter(ms))
                writer.WriteTrack(track);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        // -------------------- Azure file-share transfer ------------------------

        /// <summary>Writes the serialized GPX into the SAS-scoped Azure file share
        /// (absolute-URI SAS on a file, as returned by GetSasUri). Logs the
        /// resource URI, byte length and any create/write errors to the cloud
        /// diagnostics channel.</summary>
        /// <returns>Number of bytes written (for diagnostics).</returns>
        private static async Task<int> UploadGpxToSasAsync(string sasUri, string gpx)
        {
            // Encoded once. The length is used as the file size and as the return value.
            var bytes = Encoding.UTF8.GetBytes(gpx);
            // A malformed URI throws here, outside both try blocks, and reaches the stage 2 catch
            // in UploadAsync.
            var shareFile = new ShareFileClient(new Uri(sasUri));
            try
            {
                // Best-effort pre-existence probe (do not fail the upload on it).
                var exists = await shareFile.ExistsAsync();
                // Only logged. The result does not change whether the file is written.
                CloudDiagnostics.Log($"SAS write: ExistsAsync={exists.Value}, bytesToWrite={bytes.Length}, uri={CloudDiagnostics.SafeUri(sasUri)}");
            }
            catch (Exception exExists)
            {
                // A failed probe, for example when the SAS grants no read right, is logged and the
                // write still proceeds.
                CloudDiagnostics.Log($"SAS write: ExistsAsync threw (non-fatal, continuing): {exExists}");
            }

            // Write the bytes through a writable stream. OpenWriteAsync(overwrite: true)
            // creates/truncates the file and commits the buffered bytes as the file
            // content on Flush/Dispose.
            try
            {
                // MaxSize equal to the byte count fixes the file size, and position 0 writes from
                // the start over any previous content.
                await using (var stream = await shareFile.OpenWriteAsync(
                    overwrite: true,
                    position: 0,
                    options: new ShareFileOpenWriteOptions { MaxSize = bytes.Length }))
                {
                    // The whole buffer is written in one call and then flushed so it is committed
                    // before the stream closes.
                    await stream.WriteAsync(bytes, 0, bytes.Length);
                    await stream.FlushAsync();
                }
                CloudDiagnostics.Log($"SAS write: OpenWrite/Flush OK ({bytes.Length} bytes).");
                // This count is what the stage 2 log reports as written.
                return bytes.Length;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CloudGpxService.UploadGpxToSas failed: " + ex.Message);
                CloudDiagnostics.Log($"SAS write FAILED: {ex}");
                // Rethrown so the stage 2 catch in UploadAsync reports the failure and returns
                // false.
                throw;
            }
        }

        /// <summary>Reads GPX text back from a SAS-scoped file share (download path).</summary>
        private static async Task<string?> DownloadGpxFromSasAsync(string? sasUri)
        {
            // A missing URI returns null without touching storage.
            if (string.IsNullOrEmpty(sasUri)) return null;
            try
            {
                // Created inside the try, so a malformed URI yields null here instead of throwing.
                var shareFile = new ShareFileClient(new Uri(sasUri));
                var response = await shareFile.DownloadAsync();
                // The StreamReader detects a byte-order mark and otherwise reads the content as
                // UTF-8.
                using var reader = new StreamReader(response.Value.Content);
                return await reader.ReadToEndAsync();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CloudGpxService.DownloadGpxFromSas failed: " + ex.Message);
                CloudDiagnostics.Log($"Download SAS read FAILED: {ex}");
                // Any read failure is returned as null, the same result as a missing URI.
                return null;
            }
        }
    }
}
