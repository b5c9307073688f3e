using System;
using System.IO;
using DorsaTia.Core.OfflineMaps;

namespace DorsaTia.App.Maps;

/// <summary>
/// Resolves the packaged Curvy Roads PMTiles source the overlay reads. The default is the
/// canonical location inside the display-map cache; a user override may relocate it. An
/// invalid stored override never breaks the overlay: it falls back to the default.
/// </summary>
public static class CurvyDataLocator
{
    /// <summary>
    /// The effective packaged-pack path: the non-empty trimmed <paramref name="overridePath"/>
    /// when <paramref name="fileExists"/> confirms a file there, else
    /// <paramref name="defaultPath"/>. Pure and IO-free apart from the caller-provided probe.
    /// </summary>
    public static string ResolveEffectivePath(string? overridePath, string defaultPath, Func<string, bool> fileExists)
    {
        // The probe is checked before the override is read, so a null probe always throws, even
        // when no override is set.
        if (fileExists == null)
        {
            throw new ArgumentNullException(nameof(fileExists));
        }
        var trimmed = overridePath?.Trim();
        // Whitespace around a stored override is ignored; " C:\a.pmtiles " is probed and returned
        // as "C:\a.pmtiles". The default is returned without probing.
        return !string.IsNullOrEmpty(trimmed) && fileExists(trimmed) ? trimmed : defaultPath;
    }

    /// <summary>Production wrapper using the real file system probe.</summary>
    public static string ResolveEffectivePath(string? overridePath, string defaultPath)
        => ResolveEffectivePath(overridePath, defaultPath, File.Exists);

    /// <summary>The bundled pack's default location inside the display-map cache.</summary>
    public static string DefaultPath(DisplayMapCatalog catalog) => Path.Combine(catalog.Root, "curvy", "map.pmtiles");

    /// <summary>
    /// The folder the packaged-pack picker should start in: the effective path's containing
    /// directory when it exists, else the default path's, else null. Only a start hint: the
    /// user may browse anywhere afterwards.
    /// </summary>
    public static string? PickerStartFolder(string? effectivePath, string defaultPath, Func<string, bool> directoryExists)
    {
        // The effective path is tried before the default, so the picker opens beside a working
        // override.
        foreach (var path in new[] { effectivePath, defaultPath })
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                continue;
            }
            string? directory;
            try
            {
                // GetDirectoryName can throw on malformed paths; such a path is skipped, and a
                // root path gives null and is skipped too.
                directory = Path.GetDirectoryName(path);
            }
            catch
            {
                continue; // an unusable stored path - try the next candidate
            }
            if (!string.IsNullOrEmpty(directory) && directoryExists(directory))
            {
                return directory;
            }
        }
        // Null means neither candidate folder exists; the caller picks its own start location.
        return null;
    }

    /// <summary>Production wrapper using the real file system probe.</summary>
    public static string? PickerStartFolder(string? effectivePath, string defaultPath)
        => PickerStartFolder(effectivePath, defaultPath, Directory.Exists);
}
