/*
 * Maps a two-letter country code to the identifier of its offline map region through a fixed,
 * case-insensitive table, and yields null for anything the table does not contain.
 */
using System;
using System.Collections.Generic;

namespace DorsaTia.App.Helpers;

/// <summary>
/// Bildet zweistellige Laenderkuerzel auf die Kennung der Offline-Region ab.
/// </summary>
public static class OfflineRegionResolver
{
    /// <summary>
    /// Lookups ignore case, so "DE" and "de" both give "germany"; a region can serve several codes,
    /// as "je" and "gg" both map to "guernsey-jersey".
    /// </summary>
    private static readonly Dictionary<string, string> Map = new(StringComparer.OrdinalIgnoreCase)
    {
        ["de"] = "germany",
        ["at"] = "austria",
        ["li"] = "liechtenstein",
        ["ch"] = "switzerland",
        ["lu"] = "luxembourg",
        ["si"] = "slovenia",
        ["be"] = "belgium",
        ["nl"] = "netherlands",
        ["fr"] = "france",
        ["mc"] = "monaco",
        ["it"] = "italy",
        ["sm"] = "san-marino",
        ["es"] = "spain",
        ["ad"] = "andorra",
        ["pt"] = "portugal",
        ["gb"] = "great-britain",
        ["ie"] = "ireland",
        ["im"] = "isle-of-man",
        ["je"] = "guernsey-jersey",
        ["gg"] = "guernsey-jersey",
        ["dk"] = "denmark",
        ["cz"] = "czech-republic",
        ["sk"] = "slovakia",
        ["hu"] = "hungary",
        ["pl"] = "poland",
        ["hr"] = "croatia",
        ["ba"] = "bosnia-herzegovina",
        ["rs"] = "serbia",
        ["me"] = "montenegro",
        ["xk"] = "kosovo",
        ["mk"] = "macedonia",
        ["al"] = "albania",
        ["gr"] = "greece",
        ["ro"] = "romania",
        ["bg"] = "bulgaria",
        ["md"] = "moldova",
        ["tr"] = "turkey",
        ["by"] = "belarus",
        ["ua"] = "ukraine",
        ["se"] = "sweden",
        ["no"] = "norway",
        ["fi"] = "finland",
        ["is"] = "iceland",
        ["ee"] = "estonia",
        ["lv"] = "latvia",
        ["lt"] = "lithuania",
        ["cy"] = "cyprus",
        ["mt"] = "malta",
        ["fo"] = "faroe-islands",
        ["ma"] = "morocco",
        ["tn"] = "tunisia",
    };

    public static string? RegionIdForCountryCode(string? iso2)
    {
        // Null, empty or blank input returns null without touching the table.
        if (string.IsNullOrWhiteSpace(iso2)) return null;
        // Surrounding whitespace is trimmed first, so " at " yields "austria"; a code missing from
        // the table, such as "us", returns null.
        return Map.TryGetValue(iso2.Trim(), out var id) ? id : null;
    }
}
