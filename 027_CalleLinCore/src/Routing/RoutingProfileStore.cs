/*
 * Keeps an ordered, in-memory list of routing profiles backed by one JSON file, with factory
 * profiles from an embedded resource serving first runs, top-ups and resets. Load fills the list
 * from the file or the resource, adds factory profiles whose GUID is absent, updates legacy
 * display names and sorts by SortingId, writing back when anything changed. Every mutating method
 * saves at once. Save renumbers SortingId from list position, which is what lets the next Load
 * restore the same order. The constructor only records the path, so the list stays empty until
 * Load runs.
 */
using System.Text.Json;
using CalleLin.Core.Models;

namespace CalleLin.Core.Routing;

/// <summary>
/// Loads/saves the routing-provider profile list and the factory defaults
/// (RoutingProfilesDefault.json, an embedded resource).
/// </summary>
public sealed class RoutingProfileStore
{
    /// <summary>
    /// Used for both reading and writing: output is indented, and property names in the file match
    /// regardless of case.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true
    };

    private readonly string _filePath;
    private readonly List<RoutingProfile> _profiles = [];

    public RoutingProfileStore(string filePath) => _filePath = filePath;

    public IReadOnlyList<RoutingProfile> Profiles => _profiles;

    /// <summary>
    /// Laedt die Profile. Fehlt die Datei, wird aus den eingebetteten Defaults
    /// angelegt. Profile, deren GUID noch nicht in der Datei steht, werden mit den
    /// Werksvorgaben ergänzt — ohne per Datei eigene GUIDs anzutasten.
    /// </summary>
    public void Load()
    {
        _profiles.Clear();
        var fileExists = File.Exists(_filePath);
        // Without a file, the embedded defaults serve as the content, and the save at the end then
        // creates the file from them.
        var json = fileExists ? File.ReadAllText(_filePath) : LoadDefaultJson();
        // A parse failure is only traced, so the list stays empty; the merge below then refills it
        // with every factory profile, which counts as a change and rewrites the file.
        try
        {
            var loaded = JsonSerializer.Deserialize<List<RoutingProfile>>(json, JsonOptions);
            if (loaded != null) _profiles.AddRange(loaded);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine("RoutingProfileStore.Load failed: " + ex.Message);
        }

        // Because the merge runs first, the rename also walks freshly added factory profiles;
        // their names already equal the factory names, so they never count as changed.
        var merged = MergeMissingFactoryProfiles();
        var renamed = RenameLegacyEngineNames();
        // Profiles without a SortingId sort after all numbered ones, e.g. ids 2, null, 0 end up
        // ordered 0, 2, null.
        _profiles.Sort((a, b) => (a.SortingId ?? int.MaxValue)
            .CompareTo(b.SortingId ?? int.MaxValue));

        // Writes only when the file was missing or a merge or rename changed something, and never
        // writes an empty list.
        if ((!fileExists || merged || renamed) && _profiles.Count > 0)
            Save();
    }

    /// <summary>
    /// Werks-Bezeichnungen, die noch den alten Engine-Namen tragen, auf die
    /// aktuellen Werks-Namen heben — aber nicht, wenn der Anwender dasselbe Profil
    /// umbenannt hat (erkennbar am davon abweichenden Namen).
    /// </summary>
    private bool RenameLegacyEngineNames()
    {
        List<RoutingProfile>? factory;
        try
        {
            factory = JsonSerializer.Deserialize<List<RoutingProfile>>(
                LoadDefaultJson(), JsonOptions);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine(
                "RoutingProfileStore: Werks-Defaults nicht lesbar: " + ex.Message);
            return false;
        }
        if (factory == null) return false;

        // Factory GUIDs must be unique when compared ignoring case, or ToDictionary throws here;
        // factory entries without a GUID are skipped.
        var factoryByGuid = factory.Where(d => d.GUID != null)
            .ToDictionary(d => d.GUID!, StringComparer.OrdinalIgnoreCase);

        bool changed = false;
        foreach (var profile in _profiles)
        {
            if (profile.GUID == null ||
                !factoryByGuid.TryGetValue(profile.GUID, out var def))
                continue; // eigenes Profil — fremde Bezeichnungen bleiben erhalten
            foreach (var prop in NamensEigenschaften)
            {
                // Only DisplayName properties whose text contains the old engine name, in any
                // case, are candidates. For example, "Valhalla Car" is replaced by the factory's
                // value for the same property of the profile with the same GUID.
                if (prop.GetValue(profile) is not string cur ||
                    !cur.Contains(AlterEngineName,
                        StringComparison.OrdinalIgnoreCase))
                    continue;
                var neu = prop.GetValue(def) as string;
                // A null or empty factory value, or one equal to the current text, leaves the
                // property untouched and does not count as a change.
                if (neu is { Length: > 0 } && neu != cur)
                {
                    prop.SetValue(profile, neu);
                    changed = true;
                }
            }
        }
        return changed;
    }

    /// <summary>Der alte Engine-Name, der bei vorhandenen Profilen weicht.</summary>
    private const string AlterEngineName = "Valhalla";

    /// <summary>
    /// Collected once by reflection: every public writable string property whose name starts with
    /// DisplayName, so further properties following that pattern are covered automatically.
    /// </summary>
    private static readonly System.Reflection.PropertyInfo[] NamensEigenschaften =
        typeof(RoutingProfile).GetProperties()
            .Where(p => p.Name.StartsWith("DisplayName", StringComparison.Ordinal)
                        && p.PropertyType == typeof(string) && p.CanWrite)
            .ToArray();

    /// <summary>
    /// Ergänzt fehlende Werks-Profile (anhand der GUID). Eigene Profile mit
    /// fremden GUIDs bleiben unberührt.
    /// </summary>
    private bool MergeMissingFactoryProfiles()
    {
        List<RoutingProfile>? factory;
        try
        {
            factory = JsonSerializer.Deserialize<List<RoutingProfile>>(
                LoadDefaultJson(), JsonOptions);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine(
                "RoutingProfileStore: Werks-Defaults nicht lesbar: " + ex.Message);
            return false;
        }
        if (factory == null) return false;

        // Holds the GUIDs already in the list, compared ignoring case. Add returning true marks a
        // factory GUID not yet present and also keeps a repeated factory GUID from being added
        // twice; factory entries without a GUID are never added.
        var known = new HashSet<string>(
            _profiles.Where(p => p.GUID != null).Select(p => p.GUID!),
            StringComparer.OrdinalIgnoreCase);

        bool added = false;
        foreach (var def in factory)
        {
            if (def.GUID != null && known.Add(def.GUID))
            {
                _profiles.Add(def);
                added = true;
            }
        }
        return added;
    }

    public void Save()
    {
        var dir = Path.GetDirectoryName(_filePath);
        // A bare file name has no directory part, so no folder is created and the file is written
        // relative to the working directory.
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        // Renumbering to 0..n-1 keeps SortingId equal to list position, so gaps or nulls read from
        // the file disappear on the first save.
        for (int i = 0; i < _profiles.Count; i++)
            _profiles[i].SortingId = i;
        File.WriteAllText(_filePath, JsonSerializer.Serialize(_profiles, JsonOptions));
    }

    public void Add(RoutingProfile profile)
    {
        _profiles.Add(profile);
        Save();
    }

    public bool Remove(RoutingProfile profile)
    {
        // Uses List.Remove's equality for RoutingProfile, and nothing is written when the profile
        // was not in the list.
        bool removed = _profiles.Remove(profile);
        if (removed) Save();
        return removed;
    }

    public void MoveUp(RoutingProfile profile)
    {
        int i = _profiles.IndexOf(profile);
        if (i < 0) return;
        _profiles.RemoveAt(i);
        // Moving the first profile up wraps it to the end: for [A, B, C], moving A gives [B, C,
        // A].
        if (i > 0) _profiles.Insert(i - 1, profile);
        else _profiles.Add(profile);
        Save();
    }

    public void MoveDown(RoutingProfile profile)
    {
        int i = _profiles.IndexOf(profile);
        if (i < 0) return;
        _profiles.RemoveAt(i);
        // The index is compared after removal, so the last profile wraps to the front: for [A, B,
        // C], moving C removes it (i = 2, Count = 2) and inserts at 0, giving [C, A, B].
        if (i < _profiles.Count) _profiles.Insert(i + 1, profile);
        else _profiles.Insert(0, profile);
        Save();
    }

    /// <summary>
    /// Unlike Load's merge, this discards all current profiles; if deserializing the defaults
    /// throws, the list is left empty and nothing is saved.
    /// </summary>
    public void RestoreFactoryDefaults()
    {
        _profiles.Clear();
        var factory = JsonSerializer.Deserialize<List<RoutingProfile>>(
            LoadDefaultJson(), JsonOptions);
        if (factory != null) _profiles.AddRange(factory);
        _profiles.Sort((a, b) => (a.SortingId ?? int.MaxValue)
            .CompareTo(b.SortingId ?? int.MaxValue));
        Save();
    }

    public static string LoadDefaultJson()
    {
        // Assembly.GetManifestResourceStream needs the EXACT manifest name (with dots,
        // odd casing included) — it does not do file-path-style fuzzy matching — so
        // resolve it by ending instead of hard-coding it.
        var asm = typeof(RoutingProfileStore).Assembly;
        // Takes the first resource whose name ends with the file name, ignoring case, and
        // otherwise throws InvalidOperationException. Load lets this escape only when no file
        // exists; with a file present, the merge and rename catch it and report no change.
        var resourceName = asm.GetManifestResourceNames()
                               .FirstOrDefault(n => n.EndsWith("RoutingProfilesDefault.json",
                                   StringComparison.OrdinalIgnoreCase))
                           ?? throw new InvalidOperationException(
                               "Eingebettete RoutingProfilesDefault.json nicht gefunden.");
        using var stream = asm.GetManifestResourceStream(resourceName)!;
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }
}
