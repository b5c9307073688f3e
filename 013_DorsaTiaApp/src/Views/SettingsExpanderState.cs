using System.Collections.Generic;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Views;

/// <summary>
/// Einklappzustand der Einstellungs-Abschnitte, der unabhängig von der Tab-Auswahl erhalten bleibt.
/// Der Zustand wird unter dem Benutzerdaten-Schlüssel "SettingsExpander_&lt;Abschnitt&gt;" abgelegt.
/// </summary>
internal static class SettingsExpanderState
{
    /// <summary>Präfix des Einstellungsschlüssels; der Schlüssel wird um den Abschnittsnamen ergänzt.</summary>
    public const string KeyPrefix = "SettingsExpander_";

    /// <summary>Vollständiger Einstellungsschlüssel eines Abschnitts.</summary>
    public static string FullKey(string key) => KeyPrefix + key;

    /// <summary>
    /// Stellt den gespeicherten Zustand her; fehlt er, gilt <paramref name="defaultExpanded"/>.
    /// </summary>
    public static bool Restore(ISettingsService settings, string key, bool defaultExpanded) =>
        settings.Get(FullKey(key), defaultExpanded);

    /// <summary>Schreibt den Zustand und speichert sofort.</summary>
    public static void Persist(ISettingsService settings, string key, bool expanded)
    {
        // Each toggle writes and saves at once, so the state survives even if the app ends without
        // a later save.
        settings.Set(FullKey(key), expanded);
        // This costs one settings write per expand or collapse.
        settings.Save();
    }

    /// <summary>Abschnitte der Einstellungen mit ihrem Schlüssel und dem Standard-Einklappzustand.</summary>
    public static readonly IReadOnlyList<(string, bool)> Sections = new (string, bool)[]
    {
        ("General", true),
        ("Features", false),
        ("ApiKeys", false),
        ("Device", false),
        ("Garage", false),
        ("ImportExport", false),
        ("Conversions", false),
        ("Routing", false),
        ("Offline", false),
        ("Database", false),
        ("TrackAnimation", false),
        ("Video", false),
        ("Diagnostics", false),
        ("Info", false),
    };
}
