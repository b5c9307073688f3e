using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using DorsaTia.Core.Licensing;

namespace DorsaTia.App.Services;

/// <summary>
/// Client of the cloud AI endpoint (api/ai/): sends a prompt with the licence hash and returns
/// the answer (HTML or text), or null when the service gives none or cannot be reached.
/// </summary>
public sealed class AiRoutingService
{
    private readonly string _baseUrl;

    /// <summary>
    /// AI answers take long, so the timeout is three minutes instead of HttpClient's 100 seconds.
    /// </summary>
    private static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromMinutes(3) };

    private static readonly JsonSerializerOptions _json = new()
    {
        PropertyNamingPolicy = null,
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>A null base URL uses the cloud service of the licence client.</summary>
    public AiRoutingService(string? baseUrl = null)
    {
        _baseUrl = (baseUrl ?? CloudLicenseService.DefaultBaseUrl).TrimEnd('/');
    }

    /// <summary>
    /// Sends the prompt and returns the decoded answer. licenseSha1 is the SHA-1 of the licence
    /// key (null without one), freeEditionKey the free edition's cloud key (null without one).
    /// </summary>
    public async Task<string?> RequestRouteHtmlAsync(string prompt, int maxTokens, double? temperature,
        string? licenseSha1, string? freeEditionKey, string? isoCode, CancellationToken ct = default)
    {
        var request = new AiRequest
        {
            Action = AiRequest.ActionEnum.ProcessPrompt,
            Key = licenseSha1,
            KeyFreeEdition = freeEditionKey,
            Prompt = prompt,
            MaxTokens = maxTokens,
            Temperature = temperature,
            ISOCode = isoCode,
        };
        try
        {
            using var resp = await _http.PostAsJsonAsync(_baseUrl + "/api/ai/", request, _json, ct).ConfigureAwait(false);
            if (!resp.IsSuccessStatusCode) return null;
            var answer = await resp.Content.ReadFromJsonAsync<AiResponse>(_json, ct).ConfigureAwait(false);
            if (answer == null || !answer.HasResult) return null;
            return Encoding.UTF8.GetString(Convert.FromBase64String(answer.ResultBase64!));
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception ex)
        {
            DebugLog.Write("[AiRoutingService] " + ex.Message);
            return null;
        }
    }
}
