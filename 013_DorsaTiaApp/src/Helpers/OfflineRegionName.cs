using System;
using System.Collections.Generic;
using DorsaTia.App.Localization;
using DorsaTia.App.Maps;

namespace DorsaTia.App.Helpers;

/// <summary>Anzeigename einer Offline-Karten-Region in der Anwendungssprache.</summary>
public static class OfflineRegionName
{
    /// <summary>Der Name fuer die angezeigte Sprache, sonst der Ersatzname.</summary>
    public static string Resolve(
        IReadOnlyDictionary<string, string>? names,
        string fallbackName,
        string? lang = null)
    {
        // Only the two-letter code is used, so "de-AT" and "de-DE" both look up "de".
        lang ??= Loc.Instance.Culture.TwoLetterISOLanguageName;
        return names is not null && names.TryGetValue(lang, out var localized) && !string.IsNullOrEmpty(localized)
            ? localized
            : fallbackName;
    }

    /// <summary>Uebersetzter Name zu einer lokalen Regionskennung; ohne Uebersetzung die aufbereitete Kennung.</summary>
    public static string ForLocalId(string id)
    {
        if (string.IsNullOrWhiteSpace(id))
            return id;
        var key = "OfflineRegion_" + id;
        // Loc returns the key itself when a translation is missing; that case falls through to the
        // prettified id, just like an empty result.
        var localized = Loc.Instance[key];
        return !string.IsNullOrWhiteSpace(localized) && !string.Equals(localized, key, StringComparison.Ordinal)
            ? localized
            : OfflineCoverageBounds.PrettyId(id);
    }
}
