using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace DorsaTia.App.Services;

/// <summary>
/// Verbindung der Desktop-App zum Web-Portal.
///
/// Der Lizenzschlüssel, den die App zur Pro-Freischaltung ohnehin hat, reicht gleichzeitig als
/// Anmeldeausweis für die Web-Oberflächen → kein zweites Passwort, keine Benutzerverwaltung.
/// </summary>
public static class TdPortalService
{
    /// <summary>Adresse des Portals.</summary>
    public const string PortalBaseUrl = "https://portal.vendor.example";

    /// <summary>
    /// The portal takes the license key as the login credential; the generated script posts to
    /// this path with the wanted page as Target.
    /// </summary>
    public const string AppLoginPath = "/Account/AppLogin";
    public const string CommunityGalleryPath = "/Community/Gallery";
    public const string MyRoutesPath = "/Routes";

    /// <summary>Short timeout: the answer only decides whether the page opens with auto-login.</summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(5) };

    /// <summary>
    /// Ob das Portal die App-Anmeldung anbietet: die Anmeldeadresse antwortet (ein reiner
    /// POST-Endpunkt darf GET mit 405 ablehnen). Nicht erreichbar, 404 oder Serverfehler ⇒ false.
    /// </summary>
    public static async Task<bool> IsAppLoginAvailableAsync(CancellationToken cancellationToken)
    {
        try
        {
            using var antwort = await Http.GetAsync(PortalBaseUrl + AppLoginPath, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
            return antwort.IsSuccessStatusCode || antwort.StatusCode == HttpStatusCode.MethodNotAllowed;
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"TdPortalService.IsAppLoginAvailableAsync: {ex.Message}", "Warning");
            return false;
        }
    }

    /// <summary>
    /// Erzeugt das selbstauslösende JavaScript, das beim Anzeigen der Seite mit dem
    /// Lizenzschlüssel anmeldet: ein Formular wird an das Portal gePOSTet, die Weiterleitung läuft
    /// im Browser ab. Der Schlüssel wird als JSON-Zeichenkette eingebettet (maskiert).
    /// </summary>
    public static string BuildAutoLoginScript(string licenseKey, string target = CommunityGalleryPath)
    {
        // JsonConvert.ToString yields a quoted, escaped JavaScript string literal, so quotes or
        // backslashes in the key or target cannot break out of the script.
        var keyLit = JsonConvert.ToString(licenseKey ?? string.Empty);
        var targetLit = JsonConvert.ToString(string.IsNullOrEmpty(target) ? CommunityGalleryPath : target);
        var actionLit = JsonConvert.ToString(AppLoginPath);
        // The script returns 'submitted' or 'error: …', so the host can tell whether the form was sent.
        return
            "(function () {" +
            "  try {" +
            "    var f = document.createElement('form');" +
            "    f.method = 'post';" +
            "    f.action = " + actionLit + " + '?Target=' + encodeURIComponent(" + targetLit + ");" +
            "    f.style.display = 'none';" +
            "    var i = document.createElement('input');" +
            "    i.type = 'hidden'; i.name = 'LicenseKey'; i.value = " + keyLit + ";" +
            "    f.appendChild(i);" +
            "    document.body.appendChild(f);" +
            "    f.submit();" +
            "    return 'submitted';" +
            "  } catch (e) { return 'error: ' + e; }" +
            "})();";
    }
}
