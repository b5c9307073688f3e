/*
 * Defines the request and response shapes of an AI prompt endpoint. AiRequest carries the prompt,
 * the sampling limits and a language code, and AiResponse returns either a Base64 payload or an
 * error text.
 */
namespace CalleLin.Core.Licensing;

/// <summary>
/// AI-Endpoint-Request.
/// </summary>
public class AiRequest
{
    public enum ActionEnum { Undefined, ProcessPrompt }

    public ActionEnum Action { get; set; }
    public string Key { get; set; }
    public string KeyFreeEdition { get; set; }
    public string Prompt { get; set; }
    public double? Temperature { get; set; }
    public int MaxTokens { get; set; }

    // Sprachcode (ISO).
    public string ISOCode { get; set; }
}

/// <summary>
/// AI-Endpoint-Response.
/// </summary>
public class AiResponse
{
    /// <summary>Base64-kodierter Roh-Output.</summary>
    public string ResultBase64 { get; set; }

    public string Error { get; set; }

    /// <summary>
    /// Null and empty both count as no result, so callers should test this rather than ResultBase64
    /// itself.
    /// </summary>
    public bool HasResult => !string.IsNullOrEmpty(ResultBase64);
    public bool HasError => !string.IsNullOrEmpty(Error);
}
