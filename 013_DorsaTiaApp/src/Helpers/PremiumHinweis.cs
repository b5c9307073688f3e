using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using Avalonia.Controls;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;

namespace DorsaTia.App.Helpers;

/// <summary>
/// Hinweis, dass eine Funktion nur in der Vollversion zur Verfuegung steht, mit Knopf zum Shop.
/// </summary>
public static class PremiumHinweis
{
    /// <summary>Die Shop-Seite fuer den Wechsel in die Vollversion, abhaengig von der Oberflaechensprache.</summary>
    public static string ShopUrl =>
        CultureInfo.CurrentUICulture.Name.StartsWith("de", StringComparison.OrdinalIgnoreCase)
            ? "https://www.vendor-shop.example/shop"
            : "https://www.vendor-shop.example/en/produkt/pro-edition-en";

    public static Task ZeigeRoutingAsync(Window? besitzer) =>
        ZeigeAsync(besitzer, Loc.Instance["Premium_RoutingMessage"]);

    public static Task ZeigeRundtourAsync(Window? besitzer) =>
        ZeigeAsync(besitzer, Loc.Instance["Premium_RoundTripMessage"]);

    public static async Task ZeigeAsync(Window? besitzer, string text)
    {
        // Without an owner window, nothing is shown.
        if (besitzer is null)
            return;
        // Nur der Kauf-Knopf oeffnet den Shop.
        if (!await MessageBox.ZweiKnoepfeAsync(
                besitzer, text, Loc.Instance["Premium_Title"], Loc.Instance["Msg_Ok"],
                Loc.Instance["Premium_BuyPro"], MessageBoxIcon.Information))
            return;
        // UseShellExecute is required to open a URL in the default browser. A failure is only
        // logged.
        try {
            Process.Start(new ProcessStartInfo(ShopUrl) { UseShellExecute = true });
        } catch (Exception ex) {
            DebugLog.Write($"PremiumHinweis: Shop liess sich nicht oeffnen: {ex.Message}");
        }
    }
}
