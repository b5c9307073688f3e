/*
 * Builds the localized list of thirteen hotel links and chooses which one to open: one search page
 * first, then twelve map pages. Fuer joins the fixed file names in Karten with the label array for
 * the normalized language. Startadresse returns only that language's search page.
 * ZuOeffnendeAdresse accepts a remembered address only if it equals one of that language's
 * entries. All three go through Normiere, so a missing or unknown language falls back to "en".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorsaTia.Core.Hotels
{
    /// <summary>Ein Eintrag der Hotel-Favoriten.</summary>
    public sealed record HotelFavorit(string Adresse, string Beschriftung, bool IstSuchseite = false);

    /// <summary>
    /// Die dreizehn Hotel-Favoriten: eine Suchseite und zwölf Hotelkarten.
    /// </summary>
    public static class HotelFavoriten
    {
        /// <summary>
        /// Every address produced here is this prefix followed by a file name from Karten or
        /// Suchseiten.
        /// </summary>
        public const string Basis = "https://www.hotelkarten.example/static-pages/";

        /// <summary>
        /// Position i here pairs with label i + 1 in each Beschriftungen array, because label 0
        /// belongs to the search page, so reordering one side means reordering the other.
        /// </summary>
        private static readonly string[] Karten =
        [
            "HotelMapEuropeNorth.html",
            "HotelMapEuropeCentral.html",
            "HotelMapEuropeSouth.html",
            "HotelMapSwitzerland.html",
            "HotelMapEspana.html",
            "HotelMapBaleares.html",
            "HotelMapCanaryIslands.html",
            "HotelMapItalia.html",
            "HotelMapCorsica.html",
            "HotelMapSardinia.html",
            "HotelMapSicily.html",
            "HotelMapUSA.html",
        ];

        /// <summary>
        /// The keys must match those of Beschriftungen: Normiere checks only Beschriftungen, so a
        /// language listed there but missing here would throw KeyNotFoundException in Fuer and
        /// Startadresse.
        /// </summary>
        private static readonly Dictionary<string, string> Suchseiten =
            new(StringComparer.OrdinalIgnoreCase)
            {
                ["de"] = "HotelSearchDE.html",
                ["fr"] = "HotelSearchFR.html",
                ["es"] = "HotelSearchES.html",
                ["it"] = "HotelSearchIT.html",
                ["en"] = "HotelSearchEN.html",
            };

        /// <summary>
        /// Each array holds thirteen labels: index 0 for the search page, then one per Karten entry
        /// in the same order.
        /// </summary>
        private static readonly Dictionary<string, string[]> Beschriftungen =
            new(StringComparer.OrdinalIgnoreCase)
            {
                ["de"] =
                [
                    "Hotelsuche bei booking.com",
                    "Hotels in Nordeuropa",
                    "Hotels in Zentraleuropa",
                    "Hotels in Südeuropa",
                    "Hotels in der Schweiz",
                    "Hotels in Spanien",
                    "Hotels auf den Balearen",
                    "Hotels auf den Kanaren",
                    "Hotels in Italien",
                    "Hotels in Korsika",
                    "Hotels in Sardinien",
                    "Hotels in Sizilien",
                    "Hotels in den USA",
                ],
                ["en"] =
                [
                    "Search hotels on booking.com",
                    "Hotels in Northern Europe",
                    "Hotels in Central Europe",
                    "Hotels in Southern Europe",
                    "Hotels in Switzerland",
                    "Hotels in Spain",
                    "Hotels in the Balearic Islands",
                    "Hotels in the Canary Islands",
                    "Hotels in Italy",
                    "Hotels in Corsica",
                    "Hotels in Sardinia",
                    "Hotels in Sicily",
                    "Hotels in the USA",
                ],
                ["fr"] =
                [
                    "Rechercher des hôtels sur booking.com",
                    "Hôtels en Europe du Nord",
                    "Hôtels en Europe centrale",
                    "Hôtels en Europe du Sud",
                    "Hôtels en Suisse",
                    "Hôtels en Espagne",
                    "Hôtels aux Baléares",
                    "Hôtels aux Îles Canaries",
                    "Hôtels en Italie",
                    "Hôtels en Corse",
                    "Hôtels en Sardaigne",
                    "Hôtels en Sicile",
                    "Hôtels aux États-Unis",
                ],
                ["es"] =
                [
                    "Buscar hoteles en booking.com",
                    "Hoteles en el norte de Europa",
                    "Hoteles en Europa Central",
                    "Hoteles en el sur de Europa",
                    "Hoteles en Suiza",
                    "Hoteles en España",
                    "Hoteles en las Islas Baleares",
                    "Hoteles en Canarias",
                    "Hoteles en Italia",
                    "Hoteles en Córcega",
                    "Hoteles en Cerdeña",
                    "Hoteles en Sicilia",
                    "Hoteles en USA",
                ],
                ["it"] =
                [
                    "Hotels su booking.com",
                    "Hotels in Nord Europa",
                    "Hotels in Europa centrale",
                    "Hotels in Europa meridionale",
                    "Hotels in Svizzera",
                    "Hotels in Spagna",
                    "Hotels nelle Isole Baleari",
                    "Hotels alle Isole Canarie",
                    "Hotels in Italia",
                    "Hotels in Corsica",
                    "Hotels in Sardegna",
                    "Hotels in Sicilia",
                    "Hotels negli Stati Uniti",
                ],
            };

        /// <summary>
        /// Equals one search page plus Karten.Length and is used as the list capacity in Fuer, so
        /// it has to change together with the arrays.
        /// </summary>
        public const int Anzahl = 13;

        /// <summary>Die Favoriten einer Sprache; unbekannte Sprachen fallen auf Englisch zurück.</summary>
        public static IReadOnlyList<HotelFavorit> Fuer(string sprache)
        {
            // Normalizing first guarantees that both dictionary lookups below use a key that
            // exists in Beschriftungen.
            string schluessel = Normiere(sprache);
            string[] texte = Beschriftungen[schluessel];
            string suche = Suchseiten[schluessel];
            // The search page is always the first entry and the only one flagged as a search page.
            var ergebnis = new List<HotelFavorit>(Anzahl)
            {
                new(Basis + suche, texte[0], true),
            };
            // The Select index is shifted by one to skip the search-page label, so Karten[0] gets
            // texte[1].
            ergebnis.AddRange(Karten.Select((datei, i) =>
                new HotelFavorit(Basis + datei, texte[i + 1], false)));
            return ergebnis;
        }

        /// <summary>Die Hotelsuchseite der Sprache.</summary>
        public static string Startadresse(string sprache) =>
            Basis + Suchseiten[Normiere(sprache)];

        /// <summary>
        /// Die gemerkte Adresse, wenn sie einer der Favoriten der Sprache ist,
        /// sonst die Hotelsuchseite.
        /// </summary>
        public static string ZuOeffnendeAdresse(string? gemerkteAdresse, string sprache)
        {
            // Null, empty or whitespace-only input skips the comparison and yields the search
            // page.
            if (!string.IsNullOrWhiteSpace(gemerkteAdresse))
            {
                // The trimmed value is what gets returned, with the caller's casing kept, because
                // the match below ignores case.
                string gesucht = gemerkteAdresse!.Trim();
                // The comparison uses the current language's list. Map addresses are the same in
                // every language, but search pages differ, so a remembered German search page
                // asked for with "fr" falls back to the French search page.
                if (Fuer(sprache).Any(f => string.Equals(
                        f.Adresse, gesucht, StringComparison.OrdinalIgnoreCase)))
                    return gesucht;
            }
            return Startadresse(sprache);
        }

        /// <summary>
        /// Keeps only the first two characters after trimming. For example, "de-CH" gives "de", "
        /// IT " gives "it", and null, "d" or "pt-BR" give "en".
        /// </summary>
        private static string Normiere(string? sprache)
        {
            string kurz = (sprache ?? "").Trim();
            if (kurz.Length > 2) kurz = kurz[..2];
            // ContainsKey ignores case, so "DE" is accepted, and the result is lowercased anyway.
            return Beschriftungen.ContainsKey(kurz) ? kurz.ToLowerInvariant() : "en";
        }
    }
}
