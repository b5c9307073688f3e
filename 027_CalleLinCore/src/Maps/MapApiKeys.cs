namespace CalleLin.Core.Maps;

/// <summary>
/// API-Keys der Kartendienste (HERE, Azure Maps) und Aufbau der Tile-URLs.
/// Ohne persönlichen Key fällt <see cref="GetApiKeyByUrl"/> auf die eingebetteten Keys zurück.
/// </summary>
public static class MapApiKeys
{
    private const string ApiKeyAzureMaps = "YOUR_AZURE_MAPS_KEY";

    private const string ApiKeyHereMaps = "YOUR_HERE_MAPS_KEY";

    /// <summary>
    /// Baut die Tile-URL aus einem Basis-URL-Template plus optionalem Suffix
    /// und hängt den passenden API-Key (HERE/Azure) als Query-Parameter an.
    /// </summary>
    /// <param name="uriFormat">Basis-URL, z.B. "https://image.maps.hereapi.com/v3/base/mc/{z}/{x}/{y}/png8" oder "https://atlas.microsoft.com/map/tile/png?api-version=...".</param>
    /// <param name="apiKeySuffix">Zusatz, der vor der Key-Auswahl an die URL angehängt wird.</param>
    /// <param name="culture">Sprachkürzel für den Platzhalter "{culture}"; leer = "de".</param>
    public static string BuildTileUrl(string uriFormat, string apiKeySuffix, string culture)
    {
        // Null or empty templates, e.g. an unknown base map mode, produce an empty URL.
        if (string.IsNullOrEmpty(uriFormat))
        {
            return string.Empty;
        }

        var url = uriFormat;
        if (!string.IsNullOrEmpty(apiKeySuffix))
        {
            url += apiKeySuffix;
        }

        // The suffix is appended first so the key lookup and the '?' check see the final query
        // string.
        var key = GetApiKeyByUrl(url);
        if (!string.IsNullOrEmpty(key))
        {
            var sep = url.Contains('?') ? "&" : "?";
            // Azure Maps takes the key as subscription-key, HERE as apiKey.
            url += url.ToLowerInvariant().Contains("atlas.microsoft.com")
                ? $"{sep}subscription-key={key}"
                : $"{sep}apiKey={key}";
        }

        // The tile-service token comes from the licence, so it is added only after Initialize and
        // only when the manager returns one.
        if (url.ToLowerInvariant().Contains("tileservice.example"))
        {
            var token = CalleLin.Core.Licensing.LicenseGate.TileServiceAuthToken;
            if (!string.IsNullOrEmpty(token))
            {
                var sep = url.Contains('?') ? "&" : "?";
                url += $"{sep}token={token}";
            }
        }

        // The placeholder is replaced last; templates without {culture} are unchanged.
        url = url.Replace("{culture}", string.IsNullOrEmpty(culture) ? "de" : culture);

        return url;
    }

    /// <summary>Persönlicher HERE-Key; hat Vorrang vor dem eingebetteten Key.</summary>
    public static string PersonalHereKey { get; set; }

    /// <summary>Persönlicher Azure-Maps-Key; hat Vorrang vor dem eingebetteten Key.</summary>
    public static string PersonalAzureKey { get; set; }

    /// <summary>
    /// Liefert den API-Key passend zum Host der URL (hereapi.com bzw. atlas.microsoft.com),
    /// sonst einen leeren String.
    /// </summary>
    public static string? GetApiKeyByUrl(string? url)
    {
        // Returns an empty string, not null, for missing input, matching the no-match case.
        if (string.IsNullOrEmpty(url))
        {
            return string.Empty;
        }

        var u = url.ToLowerInvariant();

        // Substring match on the lowercased URL, so any URL containing the host name, even in its
        // query, selects that key.
        if (u.Contains("hereapi.com"))
        {
            // A personal key wins whenever it is non-empty; otherwise the embedded key is used.
            return !string.IsNullOrEmpty(PersonalHereKey) ? PersonalHereKey : ApiKeyHereMaps;
        }

        if (u.Contains("atlas.microsoft.com"))
        {
            return !string.IsNullOrEmpty(PersonalAzureKey) ? PersonalAzureKey : ApiKeyAzureMaps;
        }

        return string.Empty;
    }
}
