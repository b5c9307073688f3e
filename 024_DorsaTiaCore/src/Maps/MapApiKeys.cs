using System;

namespace DorsaTia.Core.Maps;

/// <summary>
/// Resolves API keys for tile and service urls. A key entered in the settings takes precedence over
/// the built-in one.
/// </summary>
public static class MapApiKeys
{
    private const string ApiKeyAzureMaps = "<AZURE_MAPS_API_KEY>";
    private const string ApiKeyHereMaps = "<HERE_MAPS_API_KEY>";
    private const string ApiKeyGoogleMaps = "<GOOGLE_MAPS_API_KEY>";
    private const string ApiKeyGraphHopper = "<GRAPHHOPPER_API_KEY>";
    private const string ApiKeyDeepL = "<DEEPL_API_KEY>";
    private const string ApiKeyCesium = "<CESIUM_ACCESS_TOKEN>";

    /// <summary>Persönliche Schlüssel aus den Einstellungen, leer = den eingebauten verwenden.</summary>
    public static string? PersonalCesiumKey { get; set; }
    public static string? PersonalHereKey { get; set; }
    public static string? PersonalAzureKey { get; set; }
    public static string? PersonalGoogleKey { get; set; }
    public static string? PersonalGraphHopperKey { get; set; }
    public static string? PersonalDeepLKey { get; set; }

    /// <summary>Die Schlüssel der Dienste, die diese Bauart mitliefert. Alle anderen Schlüssel trägt der Anwender selbst ein.</summary>
    public enum Dienst
    {
        AzureMaps,
        HereMaps,
        GoogleMaps,
        GraphHopper,
        DeepL,
        Cesium
    }

    /// <summary>Der Schlüssel eines eingebauten Dienstes – der persönliche aus den Einstellungen, sonst der mitgelieferte.</summary>
    public static string Fuer(Dienst dienst) => dienst switch
    {
        Dienst.AzureMaps => Auswaehlen(PersonalAzureKey, ApiKeyAzureMaps),
        Dienst.HereMaps => Auswaehlen(PersonalHereKey, ApiKeyHereMaps),
        Dienst.GoogleMaps => Auswaehlen(PersonalGoogleKey, ApiKeyGoogleMaps),
        Dienst.GraphHopper => Auswaehlen(PersonalGraphHopperKey, ApiKeyGraphHopper),
        Dienst.DeepL => Auswaehlen(PersonalDeepLKey, ApiKeyDeepL),
        Dienst.Cesium => Auswaehlen(PersonalCesiumKey, ApiKeyCesium),
        _ => string.Empty,
    };

    /// <summary>Der für den angeforderten Kartendienst eingebaute API-Schlüssel.</summary>
    /// <param name="url">Die server­seitig aufzurufende Rohadresse des Kartendienstes.</param>
    /// <returns>Den Dienst­schlüssel, oder leer für Dienste ohne eingebauten Schlüssel.</returns>
    public static string GetApiKeyByUrl(string url)
    {
        // A null or empty url has no service and gets no key.
        if (string.IsNullOrEmpty(url))
            return string.Empty;

        // Lowercasing makes the host match case-insensitive, so "Maps.HereAPI.com" still finds the
        // HERE key.
        var normalized = url.ToLowerInvariant();

        if (normalized.Contains("hereapi.com"))
            return string.IsNullOrEmpty(PersonalHereKey) ? ApiKeyHereMaps : PersonalHereKey;

        if (normalized.Contains("atlas.microsoft.com"))
            return string.IsNullOrEmpty(PersonalAzureKey) ? ApiKeyAzureMaps : PersonalAzureKey;

        // Every other host, including OpenStreetMap and ArcGIS, gets no key from here.
        return string.Empty;
    }

    /// <summary>Baut die fertige Kartenkachel-Adresse aus Vorlage, Suffix und Kultur – Vorlage-Platzhalter sind bereits aufgelöst.</summary>
    public static string BuildTileUrl(string uriFormat, string? apiKeySuffix, string? culture)
    {
        if (string.IsNullOrEmpty(uriFormat))
            return string.Empty;

        var url = uriFormat;

        // Alte Adressen gehen an den Proxy – dort ohne Schlüssel-Suffix.
        if (TileProxy.TryRedirectLegacy(url, out var redirected))
        {
            url = redirected;
            apiKeySuffix = null;
        }

        // Open proxy endpoints never get the suffix.
        if (!string.IsNullOrEmpty(apiKeySuffix) && !TileProxy.IsOpenEndpoint(url))
            url += apiKeySuffix;

        // Azure Maps und HERE verwenden unterschiedliche Parameter für den Schlüssel
        var key = GetApiKeyByUrl(url);
        if (!string.IsNullOrEmpty(key))
        {
            // The key joins an existing query with '&', otherwise it starts one with '?'. For
            // example, "...png8" becomes "...png8?apiKey=...".
            var sep = url.Contains('?') ? "&" : "?";
            url += url.ToLowerInvariant().Contains("atlas.microsoft.com")
                ? $"{sep}subscription-key={key}"
                : $"{sep}apiKey={key}";
        }

        // Der eigene Kacheldienst erhält außerhalb der offenen Endpunkte das Token der Lizenz.
        if (url.ToLowerInvariant().Contains("tdtileservice") && !TileProxy.IsOpenEndpoint(url))
        {
            var token = Licensing.LicenseGate.TileServiceAuthToken;
            // Without a licence token the url is left without one.
            if (!string.IsNullOrEmpty(token))
            {
                var sep = url.Contains('?') ? "&" : "?";
                url = $"{url}{sep}token={token}";
            }
        }

        // The culture placeholder is filled last, after keys and token are appended. It falls back
        // to "de" when no culture is given.
        url = url.Replace("{culture}", string.IsNullOrEmpty(culture) ? "de" : culture);

        return url;
    }

    /// <summary>Der persönliche Schlüssel aus den Einstellungen, sonst der eingebaute.</summary>
    internal static string Auswaehlen(string? persoenlich, string eingebaut)
        => string.IsNullOrWhiteSpace(persoenlich) ? eingebaut : persoenlich.Trim();
}
