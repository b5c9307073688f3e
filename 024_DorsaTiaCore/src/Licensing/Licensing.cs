using System;
using System.Linq;

namespace DorsaTia.Core.Licensing;

/// <summary>
/// Request body sent to the AI service; ActionEnum defaults to Undefined unless set.
/// </summary>
public class AiRequest
{
    public enum ActionEnum
    {
        // Nicht definiert
        Undefined,
        // Prompt wird gestartet.
        ProcessPrompt
    }

    /// <summary>
    /// Die Aktion an die KI Server.
    /// </summary>
    public ActionEnum Action { get; set; } = ActionEnum.Undefined;

    /// <summary>
    /// Der im Desktop freigeschaltete Lizenz-Key, sofern der Desktop eine Lizenz 
    /// hat.
    /// </summary>
    public string? Key { get; set; }

    /// <summary>
    /// Ein spezieller Free Edition-Key.
    /// </summary>
    public string? KeyFreeEdition { get; set; }

    /// <summary>
    /// Der zu verarbeitende Prompt.
    /// </summary>
    public string? Prompt { get; set; }

    /// <summary>
    /// Optionale Temperatur für die Antwort der KI.
    /// </summary>
    public double? Temperature { get; set; }

    /// <summary>
    /// Maximale Anzahl der Tokens der Antwort.
    /// </summary>
    public int MaxTokens { get; set; }

    /// <summary>
    /// Die Sprache, für welche die KI die Ergebnisse bereitstellen sollte.
    /// </summary>
    public string? ISOCode { get; set; }
}

/// <summary>
/// The answer is base64 text; callers must decode ResultBase64 themselves.
/// </summary>
public class AiResponse
{
    /// <summary>
    /// Contains the base64-encoded answer from the AI.
    /// </summary>
    public string? ResultBase64 { get; set; }

    /// <summary>
    /// Error details when the the request fails.
    /// </summary>
    public string? Error { get; set; }

    /// <summary>
    /// True when the AI returned a non-empty base64-encoded content string.
    /// </summary>
    public bool HasResult => !String.IsNullOrEmpty(ResultBase64);

    /// <summary>
    /// True when the server report Error.
    /// </summary>
    public bool HasError => !String.IsNullOrEmpty(Error);
}
