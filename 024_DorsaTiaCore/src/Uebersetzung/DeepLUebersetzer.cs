namespace DorsaTia.Core.Uebersetzung;

using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Uebersetzt Texte mit DeepL.
/// </summary>
/// <remarks>
/// <para>
/// Nur Zugang, Quote oder Netz sind Fehler, und auch dann kommt der Text <b>unveraendert</b>
/// zurueck, nie die Fehlermeldung.
/// </para>
/// <para>
/// Die Adresse haengt am <b>Schluessel</b>: die Endung <c>:fx</c> heisst Gratis-Fassung,
/// jeder andere Schluessel die bezahlte.
/// </para>
/// </remarks>
public sealed class DeepLUebersetzer : IUebersetzer, IDisposable
{
    /// <summary>Adresse der bezahlten API.</summary>
    public const string Adresse = "https://api.deepl.com/v2/translate";

    /// <summary>Adresse der Gratis-API.</summary>
    public const string AdresseKostenlos = "https://api-free.deepl.com/v2/translate";

    /// <summary>:fx - die Endung des Gratis-Schluessels, jede andere die bezahlte Fassung.</summary>
    public static string AdresseFuer(string schluessel) => schluessel != null
        && schluessel.EndsWith(":fx", StringComparison.OrdinalIgnoreCase)
        ? AdresseKostenlos
        : Adresse;


    /// <summary>
    /// Either built here or handed in; _eigenerClient records which, and Dispose relies on it.
    /// </summary>
    readonly HttpClient _http;
    readonly bool _eigenerClient;
    readonly string _schluessel;

    /// <summary>Im Standalone-Ablauf: eigener Client, Schluessel aus der Umgebung.</summary>
    public DeepLUebersetzer(HttpMessageHandler handler = null, string schluessel = null)
    {
        // Without an explicit key, the key comes from MapApiKeys for the DeepL service.
        _schluessel = schluessel ?? Maps.MapApiKeys.Fuer(Maps.MapApiKeys.Dienst.DeepL);
        _eigenerClient = true;
        // A handler can be injected so requests run without the network; the client disposes it
        // along with itself.
        _http = handler == null ? new HttpClient() : new HttpClient(handler);
        // Caps each request at 20 seconds; a timeout lands in the catch below and returns the text
        // unchanged.
        _http.Timeout = TimeSpan.FromSeconds(20);
    }

    /// <summary>Im Zuhause-Ablauf: der Client gehoert dem Zuhause, der Schluessel der Nutzerin.</summary>
    public DeepLUebersetzer(HttpClient http, string schluessel)
    {
        // Borrowed client: its timeout and lifetime are not touched here.
        _http = http;
        _schluessel = schluessel;
        _eigenerClient = false;
    }

    /// <inheritdoc />
    public async Task<string> UebersetzeAsync(string text,
        string vonKultur, string nachKultur, CancellationToken abbruch = default)
    {
        // Null or empty text yields null, not the input; callers must allow for a null result
        // here.
        if (string.IsNullOrEmpty(text))
            return null;
        // Missing culture on either side means no call is made and the text is returned as is.
        if (string.IsNullOrWhiteSpace(vonKultur) || string.IsNullOrWhiteSpace(nachKultur))
            return text;
        // Skips the request when both cultures map to the same target code, e.g. "de" and "de-DE"
        // both give "DE".
        if (!DeepLSprachen.LohntSich(vonKultur, nachKultur))
            return text;

        try
        {
            // The host follows the key: a key ending in ":fx" goes to the free endpoint, any other
            // key to the paid one.
            using var anfrage = new HttpRequestMessage(HttpMethod.Post, AdresseFuer(_schluessel))
            {
                Content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["text"] = text,
                    ["source_lang"] = DeepLSprachen.AlsQuelle(vonKultur),
                    ["target_lang"] = DeepLSprachen.AlsZiel(nachKultur),
                }),
            };
            // TryAddWithoutValidation keeps the header from being rejected for its custom
            // "DeepL-Auth-Key" scheme.
            anfrage.Headers.TryAddWithoutValidation("Authorization", "DeepL-Auth-Key " + _schluessel);
            using var antwort = await _http.SendAsync(anfrage, abbruch).ConfigureAwait(false);
            if (!antwort .IsSuccessStatusCode)
                return text; // Zugang/Quote/Netz: Text unveraendert, nie die Fehlermeldung

            // A success reply without a readable translation also falls back to the original text.
            return LiesUebersetzung( await antwort.Content.ReadAsStringAsync(abbruch).ConfigureAwait(false)) ?? text;
        }
        catch (Exception)
        {
            // Catches everything, including cancellation, so callers never see an exception from
            // this method.
            return text; // Zugang/Quote/Netz: Text unveraendert, nie die Fehlermeldung
        }
    }

    /// <summary>
    /// Die uebersetzte Fassung aus der Antwort - <c>null</c>, wenn es keine gibt oder die
    /// Antwort kein gueltiges JSON ist.
    /// </summary>
    public static string LiesUebersetzung(string json)
    {
        if (string.IsNullOrWhiteSpace(json))
            return null;
        try
        {
            using var dok = JsonDocument.Parse(json);
            // Expects the shape {"translations":[{"text":"..."}]}; only the first entry is read.
            if (!dok.RootElement.TryGetProperty("translations", out var treffer))
                return null;
            if (treffer.ValueKind != JsonValueKind.Array || treffer.GetArrayLength() == 0)
                return null;
            var erste = treffer[0];
            return erste.TryGetProperty("text", out var txt) && txt.ValueKind == JsonValueKind.String
                ? txt.GetString() : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>Der Client, soweit wir ihn gebaut haben - den des Zuhause gibt die Schale frei.</summary>
    public void Dispose()
    {
        if (_eigenerClient)
            _http.Dispose();
    }
}
