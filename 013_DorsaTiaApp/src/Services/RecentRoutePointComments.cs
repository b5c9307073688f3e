using DorsaTia.Core.Services;

namespace DorsaTia.App.Services;

/// <summary>
/// Führt die letzten verwendeten Hinweistexte für Routenpunkte in den Einstellungen.
/// Sie speichert eine Liste von Texten unter <see cref="Key"/>, den zuletzt
/// verwendeten Text zuerst. <see cref="Push"/> wird beim Übernehmen eines
/// Hinweistextes aufgerufen.
/// </summary>
public static class RecentRoutePointComments
{
    // Einstellungsschlüssel unter dem die letzten Hinweistexte abgelegt werden.
    public const string Key = "RecentRoutePointComments";

    // Maximale Anzahl an Hinweistexten, die in der Liste gehalten wird.
    public const int MaxEntries = 10;

    /// <summary>
    /// Liest die gespeicherten Hinweistexte.
    /// </summary>
    /// <param name="settings">Einstellungen.</param>
    /// <returns>Die aufgebaute Liste.</returns>
    public static List<string> Read(ISettingsService? settings)
    {
        // A missing settings service behaves like an empty list.
        if (settings == null)
            return [];

        List<string>? list;
        try
        {
            // A stored value that cannot be read as a string list is treated like no value.
            list = settings.Get<List<string>?>(Key, null);
        }
        catch
        {
            list = null;
        }

        if (list == null)
            return [];

        // Cleans stored data: blanks are dropped, entries trimmed, exact duplicates removed
        // keeping the first (most recent) one, at most MaxEntries kept.
        return list
            .Where(s => !string.IsNullOrWhiteSpace(s))
            .Select(s => s.Trim())
            .Distinct(StringComparer.Ordinal)
            .Take(MaxEntries)
            .ToList();
    }

    /// <summary>
    /// Führt Push durch.
    /// </summary>
    /// <param name="settings">Einstellungen.</param>
    /// <param name="comment">Hinweistext.</param>
    public static void Push(ISettingsService? settings, string? comment)
    {
        if (settings == null)
            return;

        // Stored entries are trimmed, so the value is trimmed too before comparing and inserting.
        var value = comment?.Trim();
        if (string.IsNullOrEmpty(value))
            return;

        var list = Read(settings);
        // An existing equal entry moves to the front instead of appearing twice.
        list.RemoveAll(s => string.Equals(s, value, StringComparison.Ordinal));
        list.Insert(0, value);
        // Example: 10 entries plus a new one makes 11, and the oldest is dropped.
        if (list.Count > MaxEntries)
            list.RemoveRange(MaxEntries, list.Count - MaxEntries);

        Write(settings, list);
    }

    /// <summary>
    /// Entfernt Remove.
    /// </summary>
    /// <param name="settings">Einstellungen.</param>
    /// <param name="comment">Hinweistext.</param>
    public static void Remove(ISettingsService? settings, string? comment)
    {
        // Matching is exact and ordinal against the trimmed stored entries, so the text is not
        // trimmed here and padding stops a match.
        if (settings == null || comment == null)
            return;

        var list = Read(settings);
        // Nothing is written when no entry matched.
        if (list.RemoveAll(s => string.Equals(s, comment, StringComparison.Ordinal)) == 0)
            return;

        Write(settings, list);
    }

    /// <summary>
    /// Leert Clear.
    /// </summary>
    /// <param name="settings">Einstellungen.</param>
    public static void Clear(ISettingsService? settings)
    {
        if (settings == null)
            return;

        Write(settings, []);
    }

    private static void Write(ISettingsService settings, List<string> list)
    {
        // Set runs outside the try, so only a failing Save is ignored; the value may stay in
        // memory without being saved.
        settings.Set(Key, list);
        try
        {
            settings.Save();
        }
        catch
        {
        }
    }
}
