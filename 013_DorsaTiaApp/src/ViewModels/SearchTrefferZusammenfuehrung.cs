using System;
using System.Collections.Generic;
using System.Linq;
using DorsaTia.Core.Services;
using DorsaTia.Data.Entities;

namespace DorsaTia.App.ViewModels
{
    /// <summary>
    /// Fügt Online-Geocoding-Treffer und lokale POI-Treffer zur gemeinsamen Trefferliste
    /// zusammen.
    /// </summary>
    public static class SearchTrefferZusammenfuehrung
    {
        /// <summary>
        /// Die Textspalten, in denen die Suche stattfindet.
        /// </summary>
        public static readonly IReadOnlyList<string> Suchspalten = new[]
        {
            nameof(POI.Name),
            nameof(POI.Address),
            nameof(POI.Description),
            nameof(POI.Phone),
            nameof(POI.Comment)
        };

        /// <summary>
        /// Baut die WHERE-Klausel für die POI-Textsuche. Liefert die WHERE-Klausel (ohne das
        /// <c>WHERE</c>-Schlüsselwort) samt dem zugehörigen Parameterdictionary.
        ///
        /// Der Suchtext wird über die Suchspalten OR-verknüpft gesucht. Platzhalterzeichen im
        /// Suchtext werden maskiert, der Parameter wird vorne und hinten mit <c>%</c> ergänzt.
        /// </summary>
        public static (string WhereKlausel, IReadOnlyDictionary<string, object> Parameter) PoiWhereKlausel(string suchtext)
        {
            // The backslash is doubled first. Otherwise the escapes added for '%' and '_' would be
            // doubled again. "50%_a" becomes "50\%\_a", and the parameter becomes "%50\%\_a%".
            // Null or blank text gives "%%", which matches every non-null column value.
            string suchwort = (suchtext ?? string.Empty).Trim()
                .Replace("\\", "\\\\")
                .Replace("%", "\\%")
                .Replace("_", "\\_");

            // Column names come only from the fixed list, never from the search text. All columns
            // share the one parameter @q, and ESCAPE makes the backslash the escape character.
            string bedingung = string.Join(" OR ", Suchspalten.Select(s => $"{s} LIKE @q ESCAPE '\\'"));
            Dictionary<string, object> parameter = new() { ["@q"] = "%" + suchwort + "%" };
            return (bedingung, parameter);
        }

        /// <summary>
        /// Fügt Online-Treffer und lokale POI-Treffer zur gemeinsamen <c>SearchResultItem</c>-Liste
        /// zusammen. Online-Treffer kommen unverändert zuerst, POI-Treffer danach; POIs ohne Position
        /// werden übersprungen, ein POI mit bereits aufgenommener Id kommt nicht doppelt in die Liste.
        /// </summary>
        public static List<SearchResultItem> Zusammenfuehren(
            IEnumerable<GeocodingResult> online,
            IEnumerable<POI> pois)
        {
            List<SearchResultItem> ergebnis = new();
            // Null sequences count as empty. Online hits are never deduplicated and keep their
            // order.
            foreach (GeocodingResult treffer in online ?? Array.Empty<GeocodingResult>())
            {
                ergebnis.Add(new SearchResultItem(treffer));
            }

            HashSet<int> bereitsDa = new();
            foreach (POI poi in pois ?? Array.Empty<POI>())
            {
                // Without a position a POI cannot be shown or navigated to, so it is dropped.
                if (!poi.HasLocation) continue;
                // Only positive Ids are deduplicated, and the first occurrence wins. POIs with Id
                // 0 or below are always added, even if they repeat.
                if (poi.Id > 0 && !bereitsDa.Add(poi.Id)) continue;
                ergebnis.Add(new SearchResultItem(poi));
            }

            return ergebnis;
        }
    }
}
