using System.Collections.Generic;

namespace DorsaTia.App.Views.Database;

/// <summary>
/// Reine Namensregel für POI-Auflistungen: ein Name ist brauchbar, wenn er nach
/// dem Trimmen nicht leer und noch nicht vergeben ist (Groß-/Kleinschreibung wird
/// nach aktueller Kultur ignoriert). Statisch ausgelagert und ohne Avalonia nutzbar;
/// <c>NewPoiItemDialog</c> greift darauf zurück.
/// </summary>
public static class PoiLookupNameRule
{
    public static HashSet<string> Vergleichsmenge(IEnumerable<string> vorhandene)
    {
        // The same culture-aware, case-insensitive comparer is what makes IstBrauchbar ignore
        // case.
        var menge = new HashSet<string>(System.StringComparer.CurrentCultureIgnoreCase);
        // Null input yields an empty set, so every non-blank name is usable.
        if (vorhandene is null) return menge;
        foreach (var e in vorhandene)
        {
            var roh = (e ?? string.Empty).Trim();
            // Blank or null entries are dropped instead of stored as an empty key.
            if (roh.Length > 0) menge.Add(roh);
        }
        return menge;
    }

    public static bool IstBrauchbar(string name, IReadOnlySet<string> vergeben)
    {
        var versuch = (name ?? string.Empty).Trim();
        // For example, with " Bar " taken, "bar" is rejected and "   " is rejected as empty.
        return versuch.Length > 0 && !vergeben.Contains(versuch);
    }

    /// <summary>
    /// This builds a new set on every call; callers that check repeatedly should keep the result of
    /// Vergleichsmenge.
    /// </summary>
    public static bool IstBrauchbarGegenListe(string name, IEnumerable<string> vorhandene)
        => IstBrauchbar(name, Vergleichsmenge(vorhandene));
}
