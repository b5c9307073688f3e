/*
 * Talks to one licensed JSON endpoint. Each call POSTs a request object whose Action picks the
 * operation, then reads back a shared response type, and all of them go through PostAsync, which
 * first stamps the hashed license key onto the request. Uploads take three steps: ask for an item
 * id and a write SAS URI, write the GPX text straight into that Azure file-share slot, then commit
 * the metadata together with a country looked up from the start point. Downloads ask for a read
 * SAS URI and stream the text back. Management and search calls are single POSTs reduced to a flag
 * or a payload. Failures are mostly logged to Trace and CloudDiagnostics and returned as false or
 * null.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Diagnostics;
using Azure.Storage.Files.Shares;
using DorsaTia.Core.Contracts;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Licensing;

namespace DorsaTia.Core.Services;

/// <summary>
/// Typed client for the cloud GPX service (<c>/api/GpxItem</c>). Every request carries the license key
/// hash at the JSON root; the actual GPX moves through an Azure file-share SAS URI (obtained from the API,
/// written/read directly).
/// </summary>
public class CloudGpxService : ICloudGpxService
{
    /// <summary>Default host; a different base URL can be passed to the constructor.</summary>
    public const string DefaultBaseUrl = "https://gpx-api.example/";

    // Shared (process-wide) client: HttpClient is designed for reuse, so a shared instance avoids socket exhaustion.
    private static readonly HttpClient _sharedHttp = new() { Timeout = TimeSpan.FromSeconds(60) };

    // null => preserve property names.
    private static readonly JsonSerializerOptions _json = new()
    {
        PropertyNamingPolicy = null,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>
    /// Either the injected client or the static shared one; this class never disposes it.
    /// </summary>
    private readonly HttpClient _http;
    private readonly LicenseManager _license;
    private readonly string _endpoint;
    /// <summary>
    /// Stage-2 writer taking (sasUri, gpxText) and returning the byte count written; it defaults to
    /// UploadGpxToSasAsync and can be injected so that stage can be replaced without touching the
    /// share.
    /// </summary>
    private readonly Func<string, string, Task<int>> _sasWriter;
    /// <summary>
    /// Optional; when null, uploads skip the country lookup and commit with Country left null.
    /// </summary>
    private readonly IGeocodingService? _geocoding;

    /// <summary>
    /// Passes null for the client and the writer, so the shared HttpClient and the real SAS writer
    /// are used.
    /// </summary>
    public CloudGpxService(LicenseManager license, string? baseUrl = null, IGeocodingService? geocoding = null)
        : this(license, baseUrl, null, null, geocoding)
    {
    }

    /// <summary>Internal: injectable HTTP client + SAS writer.</summary>
    internal CloudGpxService(LicenseManager license, string? baseUrl,
                             HttpClient? http, Func<string, string, Task<int>>? sasWriter,
                             IGeocodingService? geocoding = null)
    {
        _license = license;
        _http = http ?? _sharedHttp;
        // Trimming first means a base URL with or without a trailing slash gives exactly one slash
        // before api/GpxItem/, and the endpoint keeps its own trailing slash.
        _endpoint = (baseUrl ?? DefaultBaseUrl).TrimEnd('/') + "/api/GpxItem/";
        _sasWriter = sasWriter ?? UploadGpxToSasAsync;
        _geocoding = geocoding;
    }

    /// <summary>Full path of the diagnostics log.</summary>
    public static string? DiagnosticsLogPath => CloudDiagnostics.LogFilePath;

    /// <summary>
    /// Lightweight connectivity check: the endpoint exists and is reachable. A GET on the endpoint
    /// returning 405 also counts as proof that the server is reachable.
    /// </summary>
    public async Task<bool> PingAsync(CancellationToken ct = default)
    {
        try
        {
            using var req = new HttpRequestMessage(HttpMethod.Get, _endpoint);
            using HttpResponseMessage resp = await _http.SendAsync(req, ct);
            // Any 2xx or a 405 counts as reachable; other statuses and all exceptions, including
            // cancellation, yield false.
            return resp.IsSuccessStatusCode || resp.StatusCode == HttpStatusCode.MethodNotAllowed;
        }
        catch (Exception ex)
        {
            Trace.WriteLine("CloudGpxService.Ping failed: " + ex.Message);
            CloudDiagnostics.Log("Ping failed: " + ex.Message);
            return false;
        }
    }

    public async Task<IReadOnlyList<TrackInfo>> GetMyTracksAsync(CancellationToken ct = default)
    {
        GpxItemResponse? resp = await PostAsync(new GpxItemRequest { Action = GpxItemRequest.ActionEnum.GetMyTracks }, ct);
        // A failed POST and an account with no tracks both produce an empty list, so callers
        // cannot tell them apart.
        return resp?.TrackInfos ?? Array.Empty<TrackInfo>();
    }

    public async Task<IReadOnlyList<RouteInfo>> GetMyRoutesAsync(CancellationToken ct = default)
    {
        GpxItemRequest req = new() { Action = GpxItemRequest.ActionEnum.GetMyRoutes };
        GpxItemResponse? resp = await PostAsync(req, ct);
        return resp?.RouteInfos ?? Array.Empty<RouteInfo>();
    }

    /// <summary>
    /// SerializeTrack runs before UploadAsync is entered, so an exception while serializing reaches
    /// the caller directly instead of being turned into false.
    /// </summary>
    public Task<bool> UploadTrackAsync(GpxTrack track, string name, string description, string hashTags, bool isPrivate,
                                       double startLat, double startLon, GpxCloudMetriken? metriken = null,
                                       CancellationToken ct = default)
        => UploadAsync(GpxItemType.Track, track, route: null, gpx: SerializeTrack(track), name, description, hashTags, isPrivate,
                       startLat, startLon, metriken, ct);

    /// <summary>
    /// As with tracks, route serialization happens outside UploadAsync's try block.
    /// </summary>
    public Task<bool> UploadRouteAsync(GpxRoute route, string name, string description, string hashTags, bool isPrivate,
                                       double startLat, double startLon, GpxCloudMetriken? metriken = null,
                                       CancellationToken ct = default)
        => UploadAsync(GpxItemType.Route, track: null, route: route, gpx: SerializeRoute(route), name, description, hashTags, isPrivate,
                       startLat, startLon, metriken, ct);

    /// <inheritdoc/>
    public Task<bool> UploadExportedRouteAsync(GpxRoute route, string exportedContent, string name, string description, string hashTags,
                                               string comment, string targetDevice, string exportFormat,
                                               double startLat, double startLon, GpxCloudMetriken? metriken = null,
                                               CancellationToken ct = default)
        => UploadAsync(GpxItemType.Route, track: null, route: route, gpx: exportedContent, name, description, hashTags,
                       isPrivate: true, startLat, startLon, metriken, ct, comment, targetDevice, exportFormat);

    // Three-step round trip: GetSasUri → write GPX bytes to the share → commit metadata as Add*.
    private async Task<bool> UploadAsync(GpxItemType type, GpxTrack? track, GpxRoute? route, string gpx, string name, string description,
                                         string hashTags, bool isPrivate, double startLat, double startLon,
                                         GpxCloudMetriken? metriken, CancellationToken ct,
                                         string? comment = null, string? targetDevice = null, string? exportFormat = null)
    {
        // Only Track is treated as a track; every other GpxItemType takes the route actions in all
        // three stages.
        bool isTrack = type == GpxItemType.Track;
        CloudDiagnostics.Log($"=== Upload START: type={type}, name='{name}', isPrivate={isPrivate}, " +
            $"start=({startLat:0.#####},{startLon:0.#####}), gpxBytes={System.Text.Encoding.UTF8.GetByteCount(gpx ?? string.Empty)} ===");

        try
        {
            // 1) Get a write SAS for the file slot.
            CloudDiagnostics.Log($"Upload stage 1/3: GetSasUri ({(isTrack ? "Track" : "Route")}) …");
            // Stage 1 asks the server for a new item id and a write SAS URI for the matching item
            // kind.
            GpxItemRequest sasReq = new() { Action = isTrack ? GpxItemRequest.ActionEnum.GetSasUriTrack : GpxItemRequest.ActionEnum.GetSasUriRoute };
            GpxItemResponse? sas = await PostAsync(sasReq, ct);
            // A null response covers HTTP errors, exceptions and unparseable bodies, all of which
            // PostAsync maps to null; HasError covers an error the server reports inside a
            // successful reply.
            if (sas == null || sas.HasError)
            {
                Trace.WriteLine("CloudGpxService.Upload GetSasUri error: " + sas?.Error);
                CloudDiagnostics.Log($"Upload stage 1/3 FAILED: response null={sas == null}, error='{sas?.Error}'");
                return false;
            }

            // Only the first info entry is read, and the item id and the SAS URI both come from
            // that same entry.
            string? itemId = isTrack ? sas.TrackInfos?.FirstOrDefault()?.ItemId : sas.RouteInfos?.FirstOrDefault()?.ItemId;
            string? sasUri = isTrack ? sas.TrackInfos?.FirstOrDefault()?.SasUri : sas.RouteInfos?.FirstOrDefault()?.SasUri;
            CloudDiagnostics.Log($"Upload stage 1/3 OK: itemId='{itemId}', sasUri={CloudDiagnostics.SafeUri(sasUri)}, hasSasUri={!string.IsNullOrEmpty(sasUri)}");

            // Both values are required, since the id is needed for the commit and the URI for the
            // write; a missing one stops the upload before anything is written.
            if (string.IsNullOrEmpty(itemId) || string.IsNullOrEmpty(sasUri))
            {
                Trace.WriteLine($"CloudGpxService.Upload: missing ItemId/SasUri (itemId='{itemId}', hasSasUri={!string.IsNullOrEmpty(sasUri)}).");
                CloudDiagnostics.Log("Upload ABORT: GetSasUri response did not contain ItemId/SasUri.");
                return false;
            }

            // 2) Write the GPX bytes directly to the SAS file slot.
            if (string.IsNullOrEmpty(gpx))
            {
                // This check runs only after stage 1, so an empty GPX string still costs one
                // GetSasUri round trip before the upload gives up.
                Trace.WriteLine("CloudGpxService.Upload: serialized GPX is empty — aborting.");
                CloudDiagnostics.Log("Upload ABORT: serialized GPX is empty.");
                return false;
            }
            CloudDiagnostics.Log("Upload stage 2/3: SAS write …");
            try
            {
                // The returned count is only logged; any exception from the writer, including the
                // default writer's rethrow, ends the upload with false.
                int written = await _sasWriter(sasUri, gpx);
                CloudDiagnostics.Log($"Upload stage 2/3 OK: wrote {written} bytes.");
            }
            catch (Exception ex)
            {
                Trace.WriteLine("CloudGpxService.Upload: SAS write failed: " + ex.Message);
                CloudDiagnostics.Log($"Upload stage 2/3 FAILED: {ex}");
                return false;
            }

            // 3) Commit the metadata (Add*). The owning country is resolved from the start point
            // and sent with the commit.
            CloudDiagnostics.Log("Upload stage 3/3: Commit metadata …");
            // The country is looked up after the file has been written; a null result does not
            // block the commit.
            string? country = await ErmittleLandAsync(startLat, startLon, ct);
            GpxItemRequest commitReq = BuildCommitRequest(type, track, route, itemId, name, description, hashTags,
                                                          isPrivate, startLat, startLon, metriken, country);
            // These overrides apply only on the exported-route path. An empty comment is still
            // sent, but an empty targetDevice keeps the default that BuildCommitRequest set.
            if (comment != null) commitReq.Comment = comment;
            if (!string.IsNullOrEmpty(targetDevice)) commitReq.TargetDevice = targetDevice;
            if (exportFormat != null) commitReq.ExportFormat = exportFormat;
            // If the commit fails, the bytes written in stage 2 stay in the share; nothing here
            // removes them.
            GpxItemResponse? commit = await PostAsync(commitReq, ct);
            if (commit == null || commit.HasError)
            {
                Trace.WriteLine("CloudGpxService.Upload commit error: " + commit?.Error);
                CloudDiagnostics.Log($"Upload stage 3/3 FAILED: response null={commit == null}, error='{commit?.Error}'");
                return false;
            }

            CloudDiagnostics.Log($"=== Upload SUCCESS: type={type}, itemId='{itemId}', name='{name}' ===");
            return true;
        }
        catch (Exception ex)
        {
            // Catches anything the inner steps let escape, such as a failure while building the
            // commit request, so the upload ends in false.
            Trace.WriteLine("CloudGpxService.Upload failed: " + ex.Message);
            CloudDiagnostics.Log($"Upload EXCEPTION: {ex}");
            return false;
        }
    }

    /// <summary>Builds the AddRoute/AddTrack commit request (ItemInfo + bounds + optional metrics).</summary>
    internal static GpxItemRequest BuildCommitRequest(GpxItemType type, GpxTrack? track, GpxRoute? route, string itemId,
                                                      string name, string description, string hashTags, bool isPrivate,
                                                      double startLat, double startLon, GpxCloudMetriken? metriken = null,
                                                      string? country = null)
    {
        bool isTrack = type == GpxItemType.Track;
        // Bounds come from the track or route object, not from the gpx string; for exported routes
        // they describe the route even though the uploaded text is exportedContent.
        GpxBounds? bounds = ComputeBounds(track, route);
        // Metric fields stay null when no metrics are given and are then left out of the JSON by
        // WhenWritingNull, except Difficulty, which falls back to 0 and is always sent.
        // Metadata.Time is local DateTime.Now, and TargetDevice is fixed per type.
        var request = new GpxItemRequest
        {
            Action = isTrack ? GpxItemRequest.ActionEnum.UploadTrack : GpxItemRequest.ActionEnum.UploadRoute,
            ItemId = itemId,
            Name = name,
            Description = description,
            HashTags = hashTags,
            IsPrivate = isPrivate,
            Latitude = startLat,
            Longitude = startLon,
            TargetDevice = isTrack ? "Track" : "TD-Native",
            // Language taken from the UI culture (en-US -> "en").
            ISOCode = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName,
            // Owning country/territory, if resolved.
            Country = country,
            IsRoundtrip = metriken?.IsRoundtrip,
            IsMountainous = metriken?.IsMountainous,
            Mountainousness = metriken?.Mountainousness,
            Difficulty = metriken?.Difficulty ?? 0,
            Distance = metriken?.DistanceKm,
            Duration = metriken?.DurationHours,
            AverageSpeed = metriken?.AverageSpeed,
            TopSpeed = metriken?.TopSpeed,
            CurvesTotal = metriken?.CurvesTotal,
            Curviness = metriken?.Curviness,
            MaxElevation = metriken?.MaxElevation,
            ElevationDeltaUp = metriken?.ElevationDeltaUp,
            ElevationDeltaDown = metriken?.ElevationDeltaDown,
            ElevationDeltaTotal = metriken?.ElevationDeltaTotal,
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
        return request;
    }

    /// <summary>
    /// Resolves the country/territory the upload falls into from the first GPS point.
    /// Skipped when the offline mode is on or no geocoder is wired, in which case the upload
    /// proceeds with a null country; lookup errors are non-fatal.
    /// </summary>
    private async Task<string?> ErmittleLandAsync(double latitude, double longitude, CancellationToken ct)
    {
        // The offline flag is a static read on each call, so switching offline mode stops lookups
        // for uploads that start afterwards.
        if (_geocoding == null || AzureMapsRoadNameResolver.IsOfflineModeActive) return null;
        // Lookup exceptions, including cancellation, are swallowed and yield null so the commit
        // can proceed.
        try { return await _geocoding.ReverseCountryNameAsync(latitude, longitude, ct); }
        catch (Exception ex)
        {
            CloudDiagnostics.Log("Country lookup failed (non-fatal): " + ex.Message);
            return null;
        }
    }

    private static string ResolveUserName()
    {
        // Any exception or null user name becomes an empty author name instead of failing the
        // commit build.
        try { return Environment.UserName ?? string.Empty; }
        catch { return string.Empty; }
    }

    /// <summary>Computes the geo bounding box from the data points (track points or route waypoints); null if no points.</summary>
    internal static GpxBounds? ComputeBounds(GpxTrack? track, GpxRoute? route)
    {
        // If both are given, the track wins and the route is ignored.
        IEnumerable<GpxPoint>? points = track != null ? track.ToGpxPoints()
                                      : route != null ? route.ToGpxPoints()
                                      : null;
        if (points == null) return null;

        bool any = false;
        // The sentinels make the first point set every bound. For example, points (47.1, 8.5) and
        // (46.9, 8.7) give minimum 46.9/8.5 and maximum 47.1/8.7.
        double minLat = double.MaxValue, minLon = double.MaxValue, maxLat = double.MinValue, maxLon = double.MinValue;
        foreach (GpxPoint p in points)
        {
            any = true;
            if (p.Latitude < minLat) minLat = p.Latitude;
            if (p.Latitude > maxLat) maxLat = p.Latitude;
            if (p.Longitude < minLon) minLon = p.Longitude;
            if (p.Longitude > maxLon) maxLon = p.Longitude;
        }
        // The any flag keeps an empty point list from returning the MaxValue/MinValue sentinels as
        // a box.
        return any ? new GpxBounds { MinLatitude = minLat, MinLongitude = minLon, MaxLatitude = maxLat, MaxLongitude = maxLon } : null;
    }

    // Two-step round trip: GetSasUri*Download* → read GPX bytes from the share.

    public async Task<string?> DownloadTrackGpxAsync(string itemId, CancellationToken ct = default)
    {
        // Asks for a read SAS URI for the given item; only the first returned track info is used.
        GpxItemResponse? resp = await PostAsync(new GpxItemRequest
        {
            Action = GpxItemRequest.ActionEnum.GetSasUriDownloadTrack,
            ItemId = itemId
        }, ct);
        // Null when the POST failed or returned no track info, and DownloadGpxFromSasAsync then
        // returns null without touching the share.
        string? sasUri = resp?.TrackInfos?.FirstOrDefault()?.SasUri;
        return await DownloadGpxFromSasAsync(sasUri);
    }

    public async Task<string?> DownloadRouteGpxAsync(string itemId, CancellationToken ct = default)
    {
        GpxItemResponse? resp = await PostAsync(new GpxItemRequest
        {
            Action = GpxItemRequest.ActionEnum.GetSasUriDownloadRoute,
            ItemId = itemId
        }, ct);
        // Same null rules as the track download, reading from RouteInfos instead.
        string? sasUri = resp?.RouteInfos?.FirstOrDefault()?.SasUri;
        return await DownloadGpxFromSasAsync(sasUri);
    }

    // --- Management actions (thin wrappers over the licensed POST /api/GpxItem/) ---------------------
    // Each returns true on success. Errors are logged, never thrown.

    public Task<bool> DeleteTrackAsync(string itemId, CancellationToken ct = default)
        => SimpleOkAsync(new GpxItemRequest { Action = GpxItemRequest.ActionEnum.DeleteTrack, ItemId = itemId }, ct);

    public Task<bool> DeleteRouteAsync(string itemId, CancellationToken ct = default)
        => SimpleOkAsync(new GpxItemRequest { Action = GpxItemRequest.ActionEnum.DeleteRoute, ItemId = itemId }, ct);

    public Task<bool> DeleteAllTracksAsync(CancellationToken ct = default)
        => SimpleOkAsync(new GpxItemRequest { Action = GpxItemRequest.ActionEnum.DeleteAllTracks }, ct);

    public Task<bool> DeleteAllRoutesAsync(CancellationToken ct = default)
        => SimpleOkAsync(new GpxItemRequest { Action = GpxItemRequest.ActionEnum.DeleteAllRoutes }, ct);

    /// <summary>
    /// Sets the privacy flag of a single track; the all-items variants below send no ItemId.
    /// </summary>
    public Task<bool> SetTrackPrivacyAsync(string itemId, bool isPrivate, CancellationToken ct = default)
        => SimpleOkAsync(new GpxItemRequest { Action = GpxItemRequest.ActionEnum.UpdateTrackPrivacy, ItemId = itemId, IsPrivate = isPrivate }, ct);

    public Task<bool> SetRoutePrivacyAsync(string itemId, bool isPrivate, CancellationToken ct = default)
        => SimpleOkAsync(new GpxItemRequest { Action = GpxItemRequest.ActionEnum.UpdateRoutePrivacy, ItemId = itemId, IsPrivate = isPrivate }, ct);

    public Task<bool> SetAllTracksPrivacyAsync(bool isPrivate, CancellationToken ct = default)
        => SimpleOkAsync(new GpxItemRequest { Action = GpxItemRequest.ActionEnum.UpdateAllTracksPrivacy, IsPrivate = isPrivate }, ct);

    public Task<bool> SetAllRoutesPrivacyAsync(bool isPrivate, CancellationToken ct = default)
        => SimpleOkAsync(new GpxItemRequest { Action = GpxItemRequest.ActionEnum.UpdateAllRoutesPrivacy, IsPrivate = isPrivate }, ct);

    // Name/Description/HashTags.
    public Task<bool> UpdateTrackMetadataAsync(string itemId, string name, string description, string hashTags, CancellationToken ct = default)
        => SimpleOkAsync(new GpxItemRequest
        {
            Action = GpxItemRequest.ActionEnum.UpdateTrackNameDescriptionHashTags,
            ItemId = itemId, Name = name, Description = description, HashTags = hashTags
        }, ct);

    public Task<bool> UpdateRouteMetadataAsync(string itemId, string name, string description, string hashTags, CancellationToken ct = default)
        => SimpleOkAsync(new GpxItemRequest
        {
            Action = GpxItemRequest.ActionEnum.UpdateRouteNameDescriptionHashTags,
            ItemId = itemId, Name = name, Description = description, HashTags = hashTags
        }, ct);

    public async Task<SearchMetaData?> GetSearchMetaDataAsync(CancellationToken ct = default)
    {
        GpxItemResponse? resp = await PostAsync(new GpxItemRequest { Action = GpxItemRequest.ActionEnum.GetSearchMetaData }, ct);
        // Null both when the request failed and when the reply carried no search metadata.
        return resp?.SearchMetaData;
    }

    /// <summary>Runs a search.</summary>
    public Task<GpxItemResponse?> RunSearchAsync(SearchParameters parameters, CancellationToken ct = default)
        => PostAsync(new GpxItemRequest
        {
            Action = GpxItemRequest.ActionEnum.RunSearch,
            SearchType = parameters.SearchType,
            SearchParameters = parameters
        }, ct);

    /// <summary>
    /// Adds only a Trace line on failure; PostAsync has already written the request and response
    /// details to CloudDiagnostics.
    /// </summary>
    private async Task<bool> SimpleOkAsync(GpxItemRequest request, CancellationToken ct)
    {
        GpxItemResponse? resp = await PostAsync(request, ct);
        if (resp == null || resp.HasError)
        {
            Trace.WriteLine($"CloudGpxService.{request.Action} error: {resp?.Error}");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Runs on every POST and overwrites any Key already on the request, so reusing a request
    /// object recomputes the hash.
    /// </summary>
    private void AddAuth(GpxItemRequest request)
    {
        // The license key travels as its SHA-1 hash at the JSON root.
        request.Key = LicenseHelper.GetSha1(_license.LicenseKey);
    }

    /// <summary>
    /// Serializes the request with the shared options, logs a redacted copy, posts it, logs the raw
    /// reply and deserializes it. Non-success statuses and every exception come back as null, so
    /// callers check only for null or HasError.
    /// </summary>
    private async Task<GpxItemResponse?> PostAsync(GpxItemRequest request, CancellationToken ct)
    {
        try
        {
            AddAuth(request);
            // With the _json options, property names stay exactly as declared and null properties
            // are left out.
            string json = JsonSerializer.Serialize(request, _json);
            // The key hash inside the logged JSON is replaced by its short form, and both request
            // and response logs are cut to 2000 characters.
            CloudDiagnostics.Log($"POST {request.Action}: requestJson(keyHash={CloudDiagnostics.ShortKey(request.Key)})=" +
                $"{CloudDiagnostics.Trunc(RedactKey(json, request.Key), 2000)}");
            using HttpResponseMessage resp = await _http.PostAsJsonAsync(_endpoint, json, _json, ct);
            // The body is read before the status check so that error bodies also reach the log.
            string text = await resp.Content.ReadAsStringAsync(ct);
            CloudDiagnostics.Log($"POST {request.Action} ← HTTP {(int)resp.StatusCode} {resp.StatusCode}: response={CloudDiagnostics.Trunc(text, 2000)}");
            if (!resp.IsSuccessStatusCode)
            {
                Trace.WriteLine($"CloudGpxService.Post {request.Action} → {resp.StatusCode}: {text}");
                return null;
            }
            // Invalid JSON throws here and is caught below, so it also ends as null.
            return JsonSerializer.Deserialize<GpxItemResponse>(text, _json);
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"CloudGpxService.Post {request.Action} failed: {ex.Message}");
            CloudDiagnostics.Log($"POST {request.Action} EXCEPTION: {ex}");
            return null;
        }
    }

    /// <summary>Replaces the key inside the request JSON with its short hash for logging.</summary>
    private static string RedactKey(string json, string key)
        => string.IsNullOrEmpty(key) ? json : json.Replace(key, CloudDiagnostics.ShortKey(key));

    // GPX serialization for the upload, using the library's GpxWriter.
    internal static string SerializeRoute(GpxRoute route)
    {
        // The writer's using block closes before ms.ToArray(), so the bytes are read only after
        // the writer has finished and been disposed.
        using var ms = new MemoryStream();
        using (var writer = new GpxWriter(ms))
            writer.WriteRoute(route);
        // The GPX bytes are decoded to a string here and encoded to UTF-8 again when written to
        // the share.
        return System.Text.Encoding.UTF8.GetString(ms.ToArray());
    }

    internal static string SerializeTrack(GpxTrack track)
    {
        using var ms = new MemoryStream();
        using (var writer = new GpxWriter(ms))
            writer.WriteTrack(track);
        return System.Text.Encoding.UTF8.GetString(ms.ToArray());
    }

    // Step 2 of the add round trip: write the GPX bytes into the Azure file-share slot the SAS URI
    // points at. The slot is first probed with ExistsAsync for diagnostics, then written via OpenWriteAsync.
    private static async Task<int> UploadGpxToSasAsync(string sasUri, string gpx)
    {
        // The length is in UTF-8 bytes, not characters; for example "ü" counts as 2, and this
        // count sets MaxSize and the return value.
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(gpx);
        // The SAS URI carries its own authorization, so no further credentials are given to the
        // client.
        var shareFile = new ShareFileClient(new Uri(sasUri));

        // Diagnostics only (never fatal).
        try
        {
            // The existence probe only adds a log line; its result does not change what happens
            // next.
            Azure.Response<bool> exists = await shareFile.ExistsAsync();
            CloudDiagnostics.Log($"SAS write: ExistsAsync={exists.Value}, bytesToWrite={bytes.Length}, uri={CloudDiagnostics.SafeUri(sasUri)}");
        }
        catch (Exception existsEx)
        {
            CloudDiagnostics.Log($"SAS write: ExistsAsync threw (non-fatal, continuing): {existsEx}");
        }

        try
        {
            // overwrite with MaxSize set to the exact byte count makes the file exactly as long as
            // the new content, written from position 0.
            await using (System.IO.Stream stream = await shareFile.OpenWriteAsync(
                overwrite: true,
                position: 0,
                options: new Azure.Storage.Files.Shares.Models.ShareFileOpenWriteOptions
                {
                    MaxSize = bytes.Length
                }))
            {
                await stream.WriteAsync(bytes, 0, bytes.Length);
                // Flushing inside the await using makes the data reach the share before the stream
                // is disposed and success is logged.
                await stream.FlushAsync();
            }
            CloudDiagnostics.Log($"SAS write: OpenWrite/Flush OK ({bytes.Length} bytes).");
            return bytes.Length;
        }
        catch (Exception ex)
        {
            Trace.WriteLine("CloudGpxService.UploadGpxToSas failed: " + ex.Message);
            CloudDiagnostics.Log($"SAS write FAILED: {ex}");
            // Rethrows after logging so that UploadAsync's stage-2 catch decides the outcome and
            // returns false.
            throw;
        }
    }

    // Step 2 of the download round trip: read the GPX text from the file-share slot behind the
    // SAS link returned by GetSasUri*Download*.
    private static async Task<string?> DownloadGpxFromSasAsync(string? sasUri)
    {
        // A missing URI from the download POST ends here as null without any storage call.
        if (string.IsNullOrEmpty(sasUri))
            return null;

        try
        {
            var shareFile = new ShareFileClient(new Uri(sasUri));
            Azure.Response<Azure.Storage.Files.Shares.Models.ShareFileDownloadInfo> dl = await shareFile.DownloadAsync();
            // StreamReader defaults to UTF-8 and honours a byte-order mark if the file has one.
            using var reader = new StreamReader(dl.Value.Content);
            return await reader.ReadToEndAsync();
        }
        catch (Exception ex)
        {
            Trace.WriteLine("CloudGpxService.DownloadGpxFromSas failed: " + ex.Message);
            CloudDiagnostics.Log($"Download SAS read FAILED: {ex}");
            // Read failures return null, the same result as a missing SAS URI, so callers see one
            // failure value.
            return null;
        }
    }
}
