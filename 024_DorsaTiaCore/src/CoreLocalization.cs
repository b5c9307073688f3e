namespace DorsaTia.Core;

/// <summary>
/// Lokalisierung für Logik unterhalb der Anzeige. Die Anzeigeschicht hängt ihre
/// Übersetzung per <see cref="Resolver"/> daran. Ohne Resolver kommt der Schlüssel zurück —
/// ein sichtbarer Rückfall statt einer Ausnahme.
/// </summary>
public static class CoreLocalization
{
    /// <summary>Löst einen Schlüssel in der aktiven Sprache auf; unbekannt ⇒ der Schlüssel selbst.</summary>
    public static System.Func<string, string> Resolver { get; set; } = key => key;

    public static string Tr(string key)
    {
        // A resolver that throws or returns null falls back to the key, so a lookup never throws.
        try { return Resolver(key) ?? key; }
        catch { return key; }
    }

    /// <summary>Übersetzung, oder der angegebene Rückfalltext, wenn der Schlüssel unübersetzt bleibt.</summary>
    public static string TrOr(string key, string rueckfall)
    {
        string v = Tr(key);
        // A translation equal to its key counts as untranslated, so the fallback text is used then
        // too.
        return v != key ? v : rueckfall;
    }

    public static string TrOr(string key, string rueckfall, params object[] werte) =>
        string.Format(System.Globalization.CultureInfo.CurrentCulture, TrOr(key, rueckfall), werte);
}
