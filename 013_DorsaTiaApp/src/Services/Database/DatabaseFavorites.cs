using System.Text.Json;
using DorsaTia.Data;

namespace DorsaTia.App.Services.Database;

/// <summary>
/// Gemerkte Suchausdruecke der Datenbank-Ansicht, als JSON-Liste von Zeichenketten in
/// <see cref="TdPaths.DatabaseFavoritesFile"/> (die Datensicherung nimmt die Datei mit).
/// </summary>
public static class DatabaseFavorites
{
    /// <summary>Liest die Favoriten; <paramref name="file"/> null = Standarddatei. Fehlt die Datei
    /// oder ist sie nicht lesbar, ist die Liste leer.</summary>
    public static List<string> Read(string? file)
    {
        try
        {
            var pfad = file ?? TdPaths.DatabaseFavoritesFile;
            if (!File.Exists(pfad)) return [];
            var list = JsonSerializer.Deserialize<List<string>>(File.ReadAllText(pfad));
            return list?.Where(f => !string.IsNullOrEmpty(f)).ToList() ?? [];
        }
        catch (Exception ex)
        {
            DebugLog.Write("DatabaseFavorites.Read failed: " + ex.Message);
            return [];
        }
    }

    /// <summary>Setzt <paramref name="search"/> an den Anfang der Liste (ein vorhandener gleicher
    /// Eintrag rueckt nach vorn), speichert sie und gibt die neue Liste zurueck.</summary>
    public static List<string> Add(IEnumerable<string> current, string search, string? file = null)
    {
        var neu = new List<string> { search };
        neu.AddRange(current.Where(f => !string.IsNullOrEmpty(f) && f != search));
        try
        {
            File.WriteAllText(file ?? TdPaths.DatabaseFavoritesFile, JsonSerializer.Serialize(neu));
        }
        catch (Exception ex)
        {
            DebugLog.Write("DatabaseFavorites.Add failed: " + ex.Message);
        }
        return neu;
    }
}
