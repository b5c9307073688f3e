/*
 * Sends license, user and credentials requests as JSON POSTs to a REST service under one base URL,
 * and can check whether that service answers. All instances share one HttpClient and one set of
 * serializer options. Each public call builds its endpoint URL from the trimmed base URL and goes
 * through PostAsync, which returns null instead of throwing when the request fails.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace DorsaTia.Core.Licensing;

public class CloudLicenseService
{
    public const string DefaultBaseUrl = "https://license-service.example/";
    private readonly string _baseUrl;

    /// <summary>
    /// Shared by all instances so connections are reused; a request running longer than 30 seconds
    /// fails and ends up in the catch blocks below.
    /// </summary>
    private static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
    /// <summary>
    /// Property names are written as declared in the C# classes, and null properties are left out
    /// of the sent JSON.
    /// </summary>
    private static readonly JsonSerializerOptions _json = new()
    {
        PropertyNamingPolicy = null,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
    };

    public CloudLicenseService(string? baseUrl = null)
    {
        // Trimming the trailing slash lets the paths below start with one, so a base ending in "/"
        // still yields a single slash before "api".
        _baseUrl = (baseUrl ?? DefaultBaseUrl).TrimEnd('/');
    }

    public async Task<bool> PingAsync(CancellationToken ct = default)
    {
        try
        {
            using var req = new HttpRequestMessage(HttpMethod.Get, _baseUrl + "/api/license/");
            using var resp = await _http.SendAsync(req, ct);
            // A 405 also counts as reachable: the server answered at that path, just not to GET.
            return resp.IsSuccessStatusCode
                || resp.StatusCode == System.Net.HttpStatusCode.MethodNotAllowed;
        }
        catch
        {
            // Any exception, including cancellation through ct or the timeout, is reported as
            // unreachable rather than thrown.
            return false;
        }
    }

    public Task<LicenseResponse?> PostLicenseAsync(LicenseRequest request, CancellationToken ct = default)
        => PostAsync<LicenseRequest, LicenseResponse>(_baseUrl + "/api/license/", request, ct);

    public Task<UserResponse?> PostUserAsync(UserRequest request, CancellationToken ct = default)
        => PostAsync<UserRequest, UserResponse>(_baseUrl + "/api/user/", request, ct);

    public Task<CredentialsResponse?> PostCredentialsAsync(CredentialsRequest request, CancellationToken ct = default)
        => PostAsync<CredentialsRequest, CredentialsResponse>(_baseUrl + "/api/credentials/", request, ct);

    private async Task<TResp?> PostAsync<TReq, TResp>(string url, TReq body, CancellationToken ct) where TResp : class
    {
        try
        {
            var payload = JsonSerializer.Serialize(body, _json);
            using var resp = await _http.PostAsJsonAsync(url, payload, _json, ct);
            var text = await resp.Content.ReadAsStringAsync(ct);

            // A non-success response is traced with its body and yields null, the same result
            // callers get when an exception is caught.
            if (!resp.IsSuccessStatusCode)
            {
                System.Diagnostics.Trace.WriteLine($"CloudLicenseService.Post {url} → {resp.StatusCode}: {text}");
                return null;
            }

            return JsonSerializer.Deserialize<TResp>(text, _json);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("CloudLicenseService.Post " + url + " failed: " + ex.Message);
            return null;
        }
    }
}
