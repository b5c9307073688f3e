namespace DorsaTia.Core.Export;

/// <summary>
/// Portal-Adresse, die die Sprache der Nutzerin setzt und sie dann dorthin schickt.
/// </summary>
public static class TdPortalUrl
{
    /// <summary>
    /// Basisadresse des Portals.
    /// </summary>
    public const String BaseUrl = "https://portal.routenplaner.example";

    /// <summary>
    /// Portal-Kultur, wenn die Oberflächenkultur unbekannt ist.
    /// </summary>
    private const String FallbackCulture = "en-GB";

    /// <summary>
    /// Portal-Kultur je Oberflächenkultur.
    /// </summary>
    private static readonly Dictionary<String, String> PortalCultureByUiCulture = new(StringComparer.InvariantCultureIgnoreCase)
    {
        ["de-DE"] = "de-DE",
        ["fr-FR"] = "fr-FR",
        ["es-ES"] = "es-ES",
        ["it-IT"] = "it-IT",
        ["pt-PT"] = "pt-PT",
        ["nl-NL"] = "nl-NL",

        ["en-EN"] = "en-GB",
        ["en-GB"] = "en-GB",
        ["en-US"] = "en-GB",
    };

    /// <summary>
    /// Adresse, die <paramref name="uiCulture" /> in die Portal-Sprache umsetzt.
    /// </summary>
    public static String ForCulture(String? uiCulture) =>
        $"{BaseUrl}/Language/SetCulture?culture={(!String.IsNullOrEmpty(uiCulture) && PortalCultureByUiCulture.TryGetValue(uiCulture, out var culture) ? culture : FallbackCulture)}&returnUrl=%2F";
}
