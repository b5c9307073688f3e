/*
 * Keeps the export profiles in memory and persists them as one indented JSON array at the given
 * path, falling back to the embedded factory file while that path does not exist. Load replaces
 * the list and writes the defaults to disk on first use. Add, Remove and RestoreFactoryDefaults
 * save immediately, while edits made directly to profile objects only reach disk on the next Save.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace DorsaTia.Core.Export;

/// <summary>
/// Lädt/speichert die Export-Profile als JSON-Datei; Werkseinstellungen stammen aus der
/// eingebetteten `ExportRouteSettingsV6.json`.
/// </summary>
public sealed class ExportProfileStore
{
    /// <summary>
    /// Case-insensitive names let JSON with differently cased keys still bind; the same options are
    /// used for reading and writing.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true
    };

    private readonly string _filePath;
    private readonly List<ExportProfile> _profiles = new();

    public ExportProfileStore(string filePath) => _filePath = filePath;

    public string FilePath => _filePath;
    public IReadOnlyList<ExportProfile> Profiles => _profiles;

    /// <summary>
    /// Evaluated lazily, so it reflects IsEnabled at enumeration time.
    /// </summary>
    public IEnumerable<ExportProfile> EnabledProfiles => _profiles.Where(p => p.IsEnabled);

    public void Load()
    {
        // The list is cleared before reading, so a failed parse leaves it empty rather than
        // holding old profiles.
        _profiles.Clear();
        // IO errors from reading the file, and a missing embedded resource, are thrown here,
        // outside the try.
        var json = File.Exists(_filePath) ? File.ReadAllText(_filePath) : LoadDefaultJson();
        try
        {
            var list = JsonSerializer.Deserialize<List<ExportProfile>>(json, JsonOptions);
            if (list != null)
            {
                _profiles.AddRange(list);
            }
        }
        catch (Exception ex)
        {
            // Parse failures are only traced; Load then returns with no profiles.
            Trace.WriteLine("ExportProfileStore.Load failed: " + ex.Message);
        }

        // Only the defaults path writes back. An existing file that failed to parse is left as it
        // is, because it still exists.
        if (!File.Exists(_filePath) && _profiles.Count > 0)
        {
            Save();
        }
    }

    public void Save()
    {
        // A bare file name has no directory part, so no directory is created.
        var dir = Path.GetDirectoryName(_filePath);
        if (!string.IsNullOrEmpty(dir))
        {
            Directory.CreateDirectory(dir);
        }

        // Rewrites the whole file from the current list.
        File.WriteAllText(_filePath, JsonSerializer.Serialize(_profiles, JsonOptions));
    }

    public void Add(ExportProfile profile)
    {
        _profiles.Add(profile);
        Save();
    }

    public bool Remove(ExportProfile profile)
    {
        // List.Remove compares with Equals, which ExportProfile does not override, so only the
        // same instance is removed.
        var removed = _profiles.Remove(profile);
        if (removed)
        {
            Save();
        }

        return removed;
    }

    /// <summary>
    /// Unlike Load, this method does not catch parse errors, and the list has already been cleared
    /// when one occurs.
    /// </summary>
    public void RestoreFactoryDefaults()
    {
        _profiles.Clear();
        var list = JsonSerializer.Deserialize<List<ExportProfile>>(LoadDefaultJson(), JsonOptions);
        if (list != null)
        {
            _profiles.AddRange(list);
        }

        Save();
    }

    public static string LoadDefaultJson()
    {
        var asm = typeof(ExportProfileStore).Assembly;
        // Manifest resource names carry a namespace prefix, so the first name that ends in the
        // file name is taken, ignoring case.
        var resName = asm.GetManifestResourceNames()
            .FirstOrDefault(n => n.EndsWith("ExportRouteSettingsV6.json", StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException("Eingebettete ExportRouteSettingsV6.json nicht gefunden.");
        // The stream is non-null because the name came from the assembly's own resource list.
        using var stream = asm.GetManifestResourceStream(resName)!;
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }
}
