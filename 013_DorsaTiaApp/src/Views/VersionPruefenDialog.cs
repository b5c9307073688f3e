/*
 * Runs a user-triggered check that compares the installed version with the newest version in the
 * store and offers to open the store page when the store has a newer one. AusfuehrenAsync asks
 * StoreUpdateCheck for the app's own package. With a package id, StoreUpdateCheck supplies both
 * store version and product id. Without one, a fixed product id is queried through
 * HoleStoreVersionAsync, which reads the store catalog and takes the highest version found in the
 * package names. Each outcome (lookup failed, own version unknown, up to date, newer available)
 * ends in its own message box, and exceptions end in an error box.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;

namespace DorsaTia.App.Views;

/// <summary>
/// Prueft, ob im Store eine neuere Version liegt, und bietet dann an, die
/// Store-Seite zu oeffnen. Kein Hintergrund-Check.
/// </summary>
public static class VersionPruefenDialog
{
    /// <summary>
    /// Product id used only when no package id is available.
    /// </summary>
    private const string Td8StandardProduktId = "9n65n4tlw7zz";

    public static async Task AusfuehrenAsync(Window owner)
    {
        var loc = Loc.Instance;
        try
        {
            Version? storeVersion;
            Version? eigeneVersion;
            string? produktId;

            // The wait cursor is restored in the finally block, even when a lookup throws.
            var alterCursor = owner.Cursor;
            owner.Cursor = new Cursor(StandardCursorType.Wait);
            try
            {
                var (version, paketId) = StoreUpdateCheck.EigenesPaket();
                eigeneVersion = version;
                if (paketId != null)
                {
                    (storeVersion, produktId) = await StoreUpdateCheck.HoleStoreStandAsync(paketId);
                }
                else
                {
                    produktId = Td8StandardProduktId;
                    storeVersion = await HoleStoreVersionAsync(produktId);
                }
            }
            finally
            {
                owner.Cursor = alterCursor;
            }

            var titel = loc["St_MenuCheckVersion"];
            // A null store version means the lookup failed; this is reported as a warning, not as
            // an error.
            if (storeVersion == null)
            {
                await MessageBox.ShowAsync(owner, loc["AbDlg_VersionCheckFailed"], titel, MessageBoxIcon.Warning);
                return;
            }

            // Without an own version there is nothing to compare, so only the store version is
            // shown.
            if (eigeneVersion == null)
            {
                await MessageBox.ShowMitSymbolAsync(owner,
                    string.Format(loc["St_VersionStoreOnly"], storeVersion), titel, MessageBoxIcon.Information);
                return;
            }

            if (storeVersion <= eigeneVersion)
            {
                await MessageBox.ShowMitSymbolAsync(owner,
                    string.Format(loc["St_VersionUpToDate"], eigeneVersion, storeVersion), titel, MessageBoxIcon.Information);
                return;
            }

            var oeffnen = await MessageBox.ConfirmAsync(owner,
                string.Format(loc["StoreUpdate_Message"], storeVersion, eigeneVersion),
                loc["StoreUpdate_Title"], MessageBoxIcon.Information);
            if (oeffnen)
                StoreUpdateCheck.OeffneStoreSeite(produktId);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"VersionPruefenDialog failed: {ex}", "Error");
            await MessageBox.ShowAsync(owner, loc["AbDlg_VersionCheckFailed"], loc["Common_Error"], MessageBoxIcon.Error);
        }
    }

    /// <summary>Holt die Version ueber displaycatalog.mp.microsoft.com.</summary>
    private static async Task<Version?> HoleStoreVersionAsync(string produktId)
    {
        try
        {
            // The market comes from the current region, and languages=neutral keeps the reply
            // independent of the UI language.
            var url = "https://displaycatalog.mp.microsoft.com/v7.0/products/"
                + produktId + "?market=" + Markt()
                + "&languages=neutral&fieldsTemplate=Details";

            // A new client is created for each call. A timeout after 20 seconds throws, which is
            // caught below and turned into null.
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
            client.DefaultRequestHeaders.Add("MS-CV", "DGU1mJVFAAAA");
            using var doc = JsonDocument.Parse(await client.GetStringAsync(url));

            // If Product or DisplaySkuAvailabilities is missing, the result is null and the caller
            // reports a failed check.
            if (!doc.RootElement.TryGetProperty("Product", out var product)) return null;
            if (!product.TryGetProperty("DisplaySkuAvailabilities", out var avail)) return null;

            Version? hoechste = null;
            // Walks every package of every SKU, skipping entries that lack Sku, Properties,
            // Packages or PackageFullName, and keeps the highest parsed version.
            foreach (var verfuegbarkeit in avail.EnumerateArray())
            {
                if (!verfuegbarkeit.TryGetProperty("Sku", out var sku)) continue;
                if (!sku.TryGetProperty("Properties", out var eigenschaften)) continue;
                if (!eigenschaften.TryGetProperty("Packages", out var pakete)) continue;

                foreach (var paket in pakete.EnumerateArray())
                {
                    if (!paket.TryGetProperty("PackageFullName", out var name)) continue;
                    var version = VersionAusPaketnamen(name.GetString());
                    if (version is null) continue;
                    if (hoechste == null || version > hoechste) hoechste = version;
                }
            }
            return hoechste;
        }
        catch (Exception ex)
        {
            // Only the message is logged, and null is returned, so the caller shows the failure
            // warning rather than the error box.
            System.Diagnostics.Trace.WriteLine("VersionPruefenDialog.HoleStoreVersion failed: " + ex.Message, "Warning");
            return null;
        }
    }

    /// <summary>Erster Block mit vier Ziffern-Gruppen — der Paketversion "8.7.0.4".</summary>
    private static Version? VersionAusPaketnamen(string? paketname)
    {
        if (string.IsNullOrEmpty(paketname)) return null;
        foreach (var stueck in paketname.Split('_'))
        {
            if (stueck.Count(c => c == '.') == 3 && Version.TryParse(stueck, out var v))
                return v;
        }
        return null;
    }

    /// <summary>Zwei-Buchstaben-Region fuer den market.</summary>
    private static string Markt()
    {
        try
        {
            var region = System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName;
            // An empty or whitespace region falls back to "US", and so does any exception while
            // reading the region.
            return string.IsNullOrWhiteSpace(region) ? "US" : region.ToUpperInvariant();
        }
        catch { return "US"; }
    }
}
