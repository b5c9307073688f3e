using System;
using System.Diagnostics;
using System.Net.Http;
using Newtonsoft.Json;
using DorsaTia.Managers;
using DorsaTia.Properties;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Verbindung der Desktop-App zum TdPortal.
    ///
    /// Der Lizenzschlüssel, den die App zur Pro-Freischaltung ohnehin auf der
    /// Festplatte hat, reicht gleichzeitig als Anmeldeausweis für die
    /// Web-Oberflächen → kein zweites Passwort, keine Benutzerverwaltung.
    /// </summary>
    public static class TdPortalService
    {
        /// <summary>
        /// The portal takes the license key as the login credential; the generated script posts to
        /// this path with the wanted page as Target.
        /// </summary>
        public const string AppLoginPath = "/Account/AppLogin";
        public const string CommunityGalleryPath = "/Community/Gallery";
        public const string MyRoutesPath = "/Routes";

        /// <summary>
        /// Liefert einen gültigen Lizenzschlüssel oder null.
        /// </summary>
        public static string GetPortalLicenseKey()
        {
            try
            {
                // A key from the live license check wins; the stored setting is only a fallback
                // when the license is recognised from local data alone.
                if (LicenseManager.Current.HasValidLicense)
                {
                    string current = LicenseManager.Current.GetLicenseKey();
                    if (!string.IsNullOrEmpty(current))
                        return current;
                }
                if (LicenseManager.Current.IsProEditionByLocalData)
                {
                    string stored = Settings.Default.CurrentLicenseKey;
                    if (!string.IsNullOrEmpty(stored))
                        return stored;
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading the license ends as null, so callers simply show the
                // page without auto-login.
                Trace.WriteLine(string.Format("TdPortalService.GetPortalLicenseKey failed: {0}", ex), "Error");
            }
            return null;
        }

        /// <summary>
        /// Erzeugt das JavaScript, das beim Anzeigen der Seite automatisch einen
        /// Login mit dem vorhandenen Lizenzschlüssel ausführt. Das Skript POSTet
        /// ein Formular an das Portal, die Weiterleitung läuft im WebView ab.
        /// Liefert null, wenn kein Schlüssel vorhanden ist.
        /// </summary>
        public static string TryBuildAutoLoginScript(string target = CommunityGalleryPath)
        {
            string key = GetPortalLicenseKey();
            if (string.IsNullOrEmpty(key))
                return null;
            return BuildAutoLoginScript(key, target);
        }

        /// <summary>
        /// Erzeugt das selbstauslösende JavaScript. Der Lizenzschlüssel wird als
        /// JSON-Zeichenkette eingebettet (Anführungszeichen/Backslashes maskiert).
        /// </summary>
        public static string BuildAutoLoginScript(string licenseKey, string target = CommunityGalleryPath)
        {
            // JsonConvert.ToString yields a quoted, escaped JavaScript string literal, so quotes
            // or backslashes in the key or target cannot break out of the script. A null key
            // becomes "".
            string keyLit = JsonConvert.ToString(licenseKey ?? string.Empty);
            // An empty target falls back to the gallery, so the form always has a landing page.
            string targetLit = JsonConvert.ToString(string.IsNullOrEmpty(target) ? CommunityGalleryPath : target);
            string actionLit = JsonConvert.ToString(AppLoginPath);
            // The script returns 'submitted' or 'error: …' as its result, so the host can tell
            // whether the form was sent.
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
}
