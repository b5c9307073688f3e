using System;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

using DorsaTia.Core.Services;

namespace DorsaTia.App.Services;

/// <summary>
/// Erinnerung an Programm-Updates, wenn das Programm als MSIX-Paket läuft.
///
/// <para>
/// Eigene Paketversion über die Win32-API (<c>GetCurrentPackageFullName</c>), Store-Version
/// über den öffentlichen Displaykatalog-Endpunkt anhand der <c>PackageFamilyName</c>.
/// Geprüft wird höchstens einmal am Tag, Fehler werden verschluckt.
/// </para>
/// </summary>
public static class StoreUpdateCheck
{
    private const string MerkerSchluessel = "StoreUpdateCheckTag";

    /// <summary>Win32-Fehler: die Anwendung hat keine Paket-Identität.</summary>
    private const int ApiFehlerKeinPaket = 15700;

    /// <summary>Win32-Fehler: Pufferlänge in <c>outPackageFullName</c> zu klein (Längenabfrage).</summary>
    private const int ApiFehlerPufferKlein = 122; // ERROR_INSUFFICIENT_BUFFER

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
    private static extern int GetCurrentPackageFullName(ref int paketnamenLaenge, StringBuilder? paketname);

    /// <summary>
    /// Eigene Paketversion und PackageFamilyName. <c>null</c> ⇒ kein MSIX-Paket – dann wird
    /// auch keine Store-Abfrage gemacht.
    /// </summary>
    public static (Version?, string?) EigenesPaket()
    {
        try
        {
            if (!OperatingSystem.IsWindows()) return (null, null);

            var laenge = 0;
            // First call with a null buffer is a length query; a packaged process answers with the
            // insufficient-buffer code and sets laenge.
            var fehler = GetCurrentPackageFullName(ref laenge, null);
            if (fehler == ApiFehlerKeinPaket) return (null, null);
            // Any other result, including success with no buffer, is treated as not packaged.
            if (fehler != ApiFehlerPufferKlein || laenge <= 0) return (null, null);

            // laenge as returned by the query already counts the terminating null character.
            var puffer = new StringBuilder(laenge);
            if (GetCurrentPackageFullName(ref laenge, puffer) != 0) return (null, null);

            var name = puffer.ToString();
            return (VersionAusPaketnamen(name), PaketfamilieAusPaketnamen(name));
        }
        catch (Exception)
        {
            return (null, null);
        }
    }

    /// <summary>Vierstellige Version aus dem Paketnamen, z. B. <c>…_0.36.0.0_…</c>, sonst <c>null</c>.</summary>
    internal static Version? VersionAusPaketnamen(string? paketname)
    {
        if (string.IsNullOrEmpty(paketname)) return null;
        foreach (var teil in paketname.Split('_'))
            if (teil.Count(c => c == '.') == 3 && Version.TryParse(teil, out var v))
                return v;
        return null;
    }

    /// <summary>
    /// „Name_PublisherId“ aus dem Paketnamen: erster und letzter Unterstrich-Abschnitt.
    /// </summary>
    internal static string? PaketfamilieAusPaketnamen(string? paketname)
    {
        if (string.IsNullOrEmpty(paketname)) return null;
        var teile = paketname.Split('_');
        if (teile.Length < 2) return null;
        return $"{teile[0]}_{teile[teile.Length - 1]}";
    }

    /// <summary>
    /// Stand im Store: die höchste vierstellige Version aus den <c>PackageFullName</c>-Einträgen
    /// aller Pakete plus die erste gefundene ProduktId. Bei einem Fehler <c>(null, null)</c>.
    /// </summary>
    public static async Task<(Version? ImStore, string? ProduktId)> HoleStoreStandAsync(
        string paketfamilie)
    {
        try
        {
            // The family name is escaped because it is placed as a query value.
            var adresse = "https://displaycatalog.mp.microsoft.com/v7.0/products/lookup" +
                          $"?market={Markt()}&languages=neutral&fieldsTemplate=Details" +
                          $"&alternateId=PackageFamilyName&value={Uri.EscapeDataString(paketfamilie)}";

            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

            // MS-CV: Korrelationsvektor der Anfrage an den Displaykatalog.
            client.DefaultRequestHeaders.Add("MS-CV", "DGU1mJVFAAAA");

            // Non-success status, timeout and malformed JSON all throw and end in (null, null).
            using var dok = JsonDocument.Parse(await client.GetStringAsync(adresse));

            if (!dok.RootElement.TryGetProperty("Products", out var produkte))
                return (null, null);

            Version? hoechste = null;
            string? produktId = null;

            foreach (var produkt in produkte.EnumerateArray())
            {
                // Only the first product's id is kept, but versions are collected from every
                // product.
                if (produkt.TryGetProperty("ProductId", out var idEl) && produktId == null)
                    produktId = idEl.GetString();

                if (!produkt.TryGetProperty("DisplaySkuAvailabilities", out var skus))
                    continue;

                foreach (var verfuegbarkeit in skus.EnumerateArray())
                {
                    if (!verfuegbarkeit.TryGetProperty("Sku", out var sku) ||
                        !sku.TryGetProperty("Properties", out var eigenschaften) ||
                        !eigenschaften.TryGetProperty("Packages", out var pakete))
                        continue;

                    foreach (var paket in pakete.EnumerateArray())
                    {
                        if (!paket.TryGetProperty("PackageFullName", out var nameEl))
                            continue;

                        var v = VersionAusPaketnamen(nameEl.GetString());
                        if (v != null && (hoechste == null || v > hoechste))
                            hoechste = v;
                    }
                }
            }

            return (hoechste, produktId);
        }
        catch (Exception)
        {
            return (null, null);
        }
    }

    /// <summary>
    /// Prüft <b>höchstens einmal am Tag</b> (Datum in den Einstellungen). Gibt einen Befund zurück,
    /// sobald eigenes Paket und Paketfamilie bekannt sind – ob der Store Neueres hat, sagt
    /// <see cref="Befund.NeuereVorhanden"/>; sonst <c>null</c> (auch wenn heute schon geprüft wurde).
    /// </summary>
    public static async Task<Befund?> PruefeEinmalTaeglichAsync(ISettingsService einstellungen)
    {
        try
        {
            if (!OperatingSystem.IsWindows()) return null;

            var heute = DateTime.Now.ToString("yyyy-MM-dd");
            // Local date, so the check resets at local midnight.
            if (einstellungen.Get<string>(MerkerSchluessel, string.Empty) == heute)
                return null; // heute schon geprüft

            // The day is recorded before the network call, so a failed or slow check is not
            // retried until the next day.
            einstellungen.Set(MerkerSchluessel, heute);
            einstellungen.Save();

            var (eigene, paketfamilie) = EigenesPaket();
            if (eigene == null || paketfamilie == null) return null;

            var (imStore, produktId) = await HoleStoreStandAsync(paketfamilie);
            // A Befund is returned even when the store lookup failed; ImStore is then null and
            // NeuereVorhanden is false.
            return new Befund(eigene, imStore, produktId);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>Gibt es im Store ein neueres Paket als das eigene?</summary>
    public sealed record Befund(Version Eigene, Version? ImStore, string? ProduktId)
    {
        /// <summary>
        /// Eigene is declared non-nullable but the null check keeps this false if null is passed
        /// anyway.
        /// </summary>
        public bool NeuereVorhanden => Eigene != null && ImStore != null && ImStore > Eigene;
    }

    /// <summary>
    /// Öffnet die Store-Seite zur ProduktId im Store-Frontend. Im Test (xunit geladen) wird
    /// nichts gestartet.
    /// </summary>
    public static bool OeffneStoreSeite(string? produktId)
    {
        if (string.IsNullOrEmpty(produktId)) return false;
        // Reports success under test so callers behave as if the page opened.
        if (LaeuftImTest()) return true;

        try
        {
            // UseShellExecute is required for the URI scheme to be handed to its registered
            // handler.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                "ms-windows-store://pdp/?productid=" + Uri.EscapeDataString(produktId)) { UseShellExecute = true });
            return true;
        }
        catch (Exception) { return false; }
    }

    private static bool LaeuftImTest() =>
        AppDomain.CurrentDomain.GetAssemblies().Any(a =>
            a.GetName().Name?.StartsWith("xunit", StringComparison.OrdinalIgnoreCase) == true);

    /// <summary>Zweistelliges Land für <c>market=</c> der Katalog-Anfrage, sonst „US“.</summary>
    private static string Markt()
    {
        // Falls back to US when the region is blank or cannot be determined.
        try { var c = System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName; return string.IsNullOrWhiteSpace(c) ? "US" : c.ToUpperInvariant(); }
        catch { return "US"; }
    }
}
