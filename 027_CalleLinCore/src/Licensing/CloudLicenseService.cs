using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace CalleLin.Core.Licensing;

/// <summary>
/// Client für den Cloud-Service der Lizenz-, Benutzer- und Zugangsdatenverwaltung.
/// Ziel-Endpunkte:
///   - `POST /api/license/` → `LicenseResponse`
///   - `POST /api/user/` → `UserResponse`
///   - `POST /api/credentials/` → `CredentialsResponse`
/// </summary>
public class CloudLicenseService
{
    public const string DefaultBaseUrl = "https://cloudservice.example/";
    private readonly string _baseUrl;

    /// <param name="baseUrl">Optional override for tests; defaults to <see cref="DefaultBaseUrl"/>.</param>
    public CloudLicenseService(string? baseUrl = null)
    {
        // The trailing slash is trimmed because every endpoint path below starts with '/'.
        _baseUrl = (baseUrl ?? DefaultBaseUrl).TrimEnd('/');
    }

    /// <summary>Prüft, ob der Service erreichbar ist (`GET /api/license/` → 405 Method Not Allowed erwartet).</summary>
    public async Task<bool> PingAsync(CancellationToken ct = default)
    {
        try
        {
            using var req = new HttpRequestMessage(HttpMethod.Get, $"{_baseUrl}/api/license/");
            // Any thrown exception, including timeout or cancellation, is reported as unreachable.
            using var resp = await _http.SendAsync(req, ct);
            // 405 Method Not Allowed = lebt.
            return resp.IsSuccessStatusCode || resp.StatusCode == HttpStatusCode.MethodNotAllowed;
        }
        catch
        {
            return false;
        }
    }

    public Task<LicenseResponse?> PostLicenseAsync(LicenseRequest request, CancellationToken ct = default) =>
        PostAsync<LicenseRequest, LicenseResponse>($"{_baseUrl}/api/license/", request, ct);

    public Task<UserResponse?> PostUserAsync(UserRequest request, CancellationToken ct = default) =>
        PostAsync<UserRequest, UserResponse>($"{_baseUrl}/api/user/", request, ct);

    public Task<CredentialsResponse?> PostCredentialsAsync(CredentialsRequest request, CancellationToken ct = default) =>
        PostAsync<CredentialsRequest, CredentialsResponse>($"{_baseUrl}/api/credentials/", request, ct);

    // ------------------------------------------------------------------
    // Internal
    // ------------------------------------------------------------------

    private async Task<TResp?> PostAsync<TReq, TResp>(string url, TReq body, CancellationToken ct)
        where TResp : class
    {
        try
        {
            // The body is serialized to a string and that string is sent JSON-encoded again, so
            // the server receives one quoted JSON string.
            var json = JsonSerializer.Serialize(body, _json);
            using var resp = await _http.PostAsJsonAsync(url, json, _json, ct);
            var raw = await resp.Content.ReadAsStringAsync(ct);
            // Reads the body before checking status so the error text is traced with the status
            // code.
            if (!resp.IsSuccessStatusCode)
            {
                Trace.WriteLine($"CloudLicenseService.Post {url} → {resp.StatusCode}: {raw}");
                // HTTP errors, network failures and bad JSON all end in null; callers cannot tell
                // them apart.
                return null;
            }
            return JsonSerializer.Deserialize<TResp>(raw, _json);
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"CloudLicenseService.Post {url} failed: {ex.Message}");
            return null;
        }
    }
    // Der Service erwartet den gesamten Request als JSON-String im Body.
    // Ein statischer Client wird über alle Aufrufe wiederverwendet.
    private static readonly HttpClient _http = new()
    {
        Timeout = TimeSpan.FromSeconds(30)
    };

    /// <summary>
    /// Null properties are omitted, so optional fields not set are not sent at all.
    /// </summary>
    private static readonly JsonSerializerOptions _json = new()
    {
        // Property-Namen bleiben unverändert — camelCase würde das Server-Schema brechen.
        PropertyNamingPolicy = null,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };
}
