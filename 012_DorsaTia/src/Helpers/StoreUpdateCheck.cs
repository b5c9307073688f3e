/*
 * Checks at most once per local calendar day whether the Store catalog lists a newer package than
 * the running one. PruefeEinmalTaeglichAsync reads a date stamp file in the user settings folder
 * and writes today's date. It then pairs the own package version from GetCurrentPackageFullName
 * with the highest version found in the display catalog JSON into a Befund. Both versions are
 * taken from full package names by VersionAusPaketnamen, and Befund.NeuereVorhanden compares them.
 * The methods that do I/O catch their own exceptions and report failure as null or false.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using DorsaTia.Properties;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Prüft einmal am Tag, ob im Microsoft Store ein neuerer TOdaY-Build vorliegt.
    /// </summary>
    /// <remarks>
    /// Die Version wird aus den Paketnamen gelesen, die der Store-Katalog für das
    /// Produkt führt.
    /// Quelle = Microsoft Store Services (displaycatalog.mp.microsoft.com).
    /// </remarks>
    public static class StoreUpdateCheck
    {
        /// <summary>Produktkennung von TOdaY im Store.</summary>
        private const string StoreProduktId = "YOUR_STORE_PRODUCT_ID";

        /// <summary>
        /// File that holds the date of the last check in yyyy-MM-dd form, located in the user
        /// settings folder (see Merkdatei).
        /// </summary>
        private const string MerkdateiName = "store-update-check.txt";

        /// <summary>
        /// Return codes of GetCurrentPackageFullName as named here: the first means the process has
        /// no package identity, and the second means the buffer is too small, in which case laenge
        /// holds the needed length.
        /// </summary>
        private const int ApiFehlerKeinPaket = 15700;
        private const int ApiFehlerPufferKlein = 122;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern int GetCurrentPackageFullName(ref int laenge, StringBuilder puffer);

        public static string ProduktId
        {
            get { return StoreProduktId; }
        }

        /// <summary>
        /// Prüfung, höchstens einmal am Tag. Liefert null, wenn nichts abzufragen war.
        /// </summary>
        public static async Task<Befund> PruefeEinmalTaeglichAsync()
        {
            try
            {
                // A day that is already stamped returns null, so callers get null both for
                // "nothing to check" and for any failure caught below.
                if (HeuteSchonGeprueft())
                    return null;
                var befund = new Befund
                {
                    Eigene = EigenePaketversion()
                };
                // The date is stored before the network query, so an unreachable catalog still
                // counts as today's check and is not retried until the next day.
                MerkePruefung();
                befund.ImStore = await HoleStoreVersionAsync(StoreProduktId).ConfigureAwait(false);
                Trace.WriteLine("StoreUpdateCheck: eigene=" + (befund.Eigene?.ToString() ?? "nicht paketiert")
                    + ", " + string.Format("Store={0}, neuer={1}",
                        befund.ImStore?.ToString() ?? "unbekannt", befund.NeuereVorhanden), "Info");
                return befund;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format(
                    "StoreUpdateCheck.PruefeEinmalTaeglichAsync failed: {0}", ex), "Warning");
                return null;
            }
        }

        /// <summary>Version der eigenen MSIX-Installationseinheit, null außerhalb des Pakets.</summary>
        public static Version EigenePaketversion()
        {
            try
            {
                // This is a two-call pattern. The first call, with length 0 and no buffer, is
                // expected to fail with the buffer-too-small code and set laenge to the required
                // size. Any other outcome, including a zero length, is treated as not packaged.
                int laenge = 0;
                int rc = GetCurrentPackageFullName(ref laenge, null);
                if (rc == ApiFehlerKeinPaket)
                    return null;
                if (rc != ApiFehlerPufferKlein || laenge <= 0)
                    return null;
                var puffer = new StringBuilder(laenge);
                if (GetCurrentPackageFullName(ref laenge, puffer) != 0)
                    return null;
                return VersionAusPaketnamen(puffer.ToString());
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format(
                    "StoreUpdateCheck.EigenePaketversion failed: {0}", ex), "Warning");
                return null;
            }
        }

        /// <summary>
        /// Liest die Version aus einem Paketnamen (Name_Version_Architektur_Ressourcen_Herausgeberkennung).
        /// </summary>
        internal static Version VersionAusPaketnamen(string paketname)
        {
            if (string.IsNullOrEmpty(paketname))
                return null;
            foreach (string teil in paketname.Split('_'))
            {
                Version v;
                if (teil.Count(c => c == '.') == 3
                    && Version.TryParse(teil, out v))
                    return v;
            }
            return null;
        }

        /// <summary>
        /// Höchste Paketversion des Produkts laut Store-Katalog.
        /// </summary>
        public static async Task<Version> HoleStoreVersionAsync(string produktId)
        {
            try
            {
                // Builds the catalog query from the product id, the region-derived market and the
                // neutral language; the JSON path below reads package names from the Details
                // response.
                string url = "https://displaycatalog.mp.microsoft.com/v7.0/products/" + produktId
                    + "?market=" + Markt()
                    + "&languages=neutral"
                    + "&fieldsTemplate=Details";
                using (var client = new HttpClient())
                {
                    // The 20-second timeout caps the wait; a timeout, an HTTP error or a JSON
                    // parse error ends in the catch and gives null.
                    client.Timeout = TimeSpan.FromSeconds(20);
                    client.DefaultRequestHeaders.Add("MS-CV", "DGU1mJVFAAAA");
                    string json = await client.GetStringAsync(url).ConfigureAwait(false);
                    JObject wurzel = JObject.Parse(json);
                    Version hoechste = null;
                    foreach (JToken token in wurzel.SelectTokens(
                                 "$.Product.DisplaySkuAvailabilities[*].Sku.Properties.Packages[*].PackageFullName"))
                    {
                        Version v = VersionAusPaketnamen(token.ToString());
                        if (v == null)
                            continue;
                        if (hoechste == null || v > hoechste)
                            hoechste = v;
                    }
                    return hoechste;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("StoreUpdateCheck.HoleStoreVersionAsync failed: " + ex.Message,
                    "Warning");
                return null;
            }
        }

        /// <summary>Zweibuchstabiges Marktkennzeichen aus der Sprachregion, Vorgabe US.</summary>
        private static string Markt()
        {
            try
            {
                // Uses the region of the current culture settings, upper-cased; an empty value or
                // any exception falls back to US.
                string z = RegionInfo.CurrentRegion.TwoLetterISORegionName;
                return string.IsNullOrWhiteSpace(z) ? "US" : z.ToUpperInvariant();
            }
            catch
            {
                return "US";
            }
        }

        private static string Merkdatei()
        {
            return System.IO.Path.Combine(PathHelper.GetUserSettingsFolder(), MerkdateiName);
        }

        /// <summary>
        /// A missing, unreadable or unparsable stamp counts as not checked today, so the check runs
        /// again. The comparison uses the local date, the same one MerkePruefung writes.
        /// </summary>
        private static bool HeuteSchonGeprueft()
        {
            try
            {
                string p = Merkdatei();
                if (!System.IO.File.Exists(p))
                    return false;
                DateTime zeitpunkt;
                if (!DateTime.TryParse(System.IO.File.ReadAllText(p).Trim(),
                        CultureInfo.InvariantCulture, DateTimeStyles.None, out zeitpunkt))
                    return false;
                return zeitpunkt.Date == DateTime.Now.Date;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A failed write is only logged, so the check simply repeats on the next call.
        /// </summary>
        private static void MerkePruefung()
        {
            try
            {
                System.IO.File.WriteAllText(Merkdatei(),
                    DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            }
            catch (Exception ex)
            {
                Trace.WriteLine("StoreUpdateCheck.MerkePruefung failed: " + ex.Message,
                    "Warning");
            }
        }

        /// <summary>Öffnet die TOdaY-Seite im Microsoft Store.</summary>
        public static bool OeffneStoreSeite()
        {
            try
            {
                // UseShellExecute lets the shell resolve the ms-windows-store protocol; if the
                // start throws, the method returns false.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                    "ms-windows-store://pdp/?productid=" + StoreProduktId)
                { UseShellExecute = true });
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format(
                    "StoreUpdateCheck.OeffneStoreSeite failed: {0}", ex), "Error");
                return false;
            }
        }

        /// <summary>Prüfungsergebnis; die Anzeige bei Fund legt die aufrufende Schicht fest.</summary>
        public sealed class Befund
        {
            /// <summary>Version des laufenden Builds (null außerhalb eines MSIX-Pakets).</summary>
            public Version Eigene { get; set; }

            /// <summary>Höchste im Store angebotene Version (null, wenn nicht ermittelbar).</summary>
            public Version ImStore { get; set; }

            /// <summary>True, wenn der Store einen neueren Build führt als man selbst.</summary>
            public bool NeuereVorhanden
            {
                get { return Eigene != null && ImStore != null && ImStore > Eigene; }
            }

            /// <summary>Kennung des Store-Eintrags.</summary>
            public string ProduktId
            {
                get { return StoreProduktId; }
            }
        }
    }
}
