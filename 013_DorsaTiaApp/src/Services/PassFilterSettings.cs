/*
 * Stores the pass filter and the visibility flag of the passes layer through ISettingsService,
 * with one key per filter field. Load starts from a new PassFilter and overwrites its defaults
 * only where stored values exist. Save writes every field and then persists once. Countries use
 * '|' as separator and "*" for no restriction, while the four string sets use commas, so Save's
 * formats must stay in step with Load's parsing.
 */
using DorsaTia.Core.Passes;
using DorsaTia.Core.Services;

namespace DorsaTia.App.Services;

/// <summary>
/// Lade-/Speicherschicht für den Pässe-Filter (Einstellungen → "PassesFilter*"/"PassesVisible").
/// </summary>
public static class PassFilterSettings
{
    private const string KeyVisible = "PassesVisible";
    private const string KeyCountries = "PassesFilterCountries";
    private const string KeyElevMin = "PassesFilterElevMin";
    private const string KeyElevMax = "PassesFilterElevMax";
    private const string KeySurfaces = "PassesFilterSurfaces";
    private const string KeyTraffic = "PassesFilterTraffic";
    private const string KeyCurviness = "PassesFilterCurviness";
    private const string KeyTypes = "PassesFilterTypes";
    private const string KeyWinter = "PassesFilterWinter";
    /// <summary>
    /// The stored key name differs from the constant's name; changing the string would leave
    /// already saved values unread.
    /// </summary>
    private const string KeyGradMin = "PassesFilterGradPct";

    /// <summary>Sentinel-String für „alle Länder“.</summary>
    private const string AllCountriesSentinel = "*";

    public static bool LoadVisible(ISettingsService s) => s.Get<bool>(KeyVisible, false);

    public static void SaveVisible(ISettingsService s, bool visible)
    {
        s.Set(KeyVisible, visible);
        s.Save();
    }

    public static PassFilter Load(ISettingsService s)
    {
        var f = new PassFilter();
        var countries = s.Get<string>(KeyCountries, AllCountriesSentinel);
        // A missing value or "*" gives null, meaning all countries. An empty string gives an empty
        // set, which is distinct from null. Otherwise "AT|ch" becomes a case-insensitive set that
        // also matches "CH".
        f.Countries = countries is AllCountriesSentinel or null
            ? null
            : countries.Length == 0
                ? new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                : new HashSet<string>(countries.Split('|', StringSplitOptions.RemoveEmptyEntries), StringComparer.OrdinalIgnoreCase);
        f.ElevMin = s.Get<int>(KeyElevMin, 0);
        f.ElevMax = s.Get<int>(KeyElevMax, 3000);
        f.GradMin = s.Get<int>(KeyGradMin, 0);
        ApplySet(s, KeySurfaces, f.Surfaces);
        ApplySet(s, KeyTraffic, f.Traffic);
        ApplySet(s, KeyCurviness, f.Curviness);
        ApplySet(s, KeyTypes, f.Types);
        // Save writes Winter.ToString(), so these labels must match the enum member names; any
        // unknown or missing value falls back to All.
        f.Winter = s.Get<string>(KeyWinter, "All") switch
        {
            "Open" => WinterFilter.Open,
            "Closed" => WinterFilter.Closed,
            _ => WinterFilter.All,
        };
        return f;
    }

    public static void Save(ISettingsService s, PassFilter f)
    {
        // kein Ländersatz (null) = "alle" = Sentinel
        s.Set(KeyCountries, f.Countries is null ? AllCountriesSentinel : string.Join("|", f.Countries));
        s.Set(KeyElevMin, f.ElevMin);
        s.Set(KeyElevMax, f.ElevMax);
        s.Set(KeyGradMin, f.GradMin);
        s.Set(KeySurfaces, string.Join(",", f.Surfaces));
        s.Set(KeyTraffic, string.Join(",", f.Traffic));
        s.Set(KeyCurviness, string.Join(",", f.Curviness));
        s.Set(KeyTypes, string.Join(",", f.Types));
        s.Set(KeyWinter, f.Winter.ToString());
        s.Save();
    }

    /// <summary>
    /// The target keeps whatever the new PassFilter put in it when the key is absent or null. A
    /// stored empty string clears it, so a saved empty set reloads as empty rather than as the
    /// defaults.
    /// </summary>
    private static void ApplySet(ISettingsService s, string key, HashSet<string> target)
    {
        if (!s.Contains(key)) return;
        var val = s.Get<string>(key, null);
        if (val is null) return;
        target.Clear();
        foreach (var v in val.Split(',', StringSplitOptions.RemoveEmptyEntries)) target.Add(v);
    }
}
