/*
 * Persists the session's loaded tracks and routes and reads them back. Save clears old GPX files
 * from the session cache folder. It writes each item that still holds its parsed track or route
 * into a new numbered GPX file. It then stores the name, original path, cached path, kind and
 * selection state of each item as an indented JSON list in the settings file. GetByType and GetAll
 * read that list back, and all three methods catch errors and log them, the readers returning an
 * empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Gpx;
using DorsaTia.Data;

namespace DorsaTia.App.Services;

public static class LastLoadedManager
{
    private const string SettingsFilename = "TracksAndRoutes.json";

    /// <summary>
    /// Builds the settings file path under the roaming application data folder, creating the folder
    /// first so callers can write to it at once.
    /// </summary>
    public static string GetSettingsFilePath()
    {
        var dir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "DorsaTia-Mac");
        Directory.CreateDirectory(dir);
        return Path.Combine(dir, SettingsFilename);
    }

    /// <summary>
    /// Returns the session cache folder, nested under the same application folder and created if
    /// absent.
    /// </summary>
    public static string GetCacheFolder()
    {
        var dir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "DorsaTia-Mac",
            "Cache",
            "Session");
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>
    /// isSelected is called once for each stored item to record its selection, and all tracks come
    /// before all routes in the saved list.
    /// </summary>
    public static void Save(
        IEnumerable<RouteItemViewModel> tracks,
        IEnumerable<RouteItemViewModel> routes,
        Func<RouteItemViewModel, bool> isSelected)
    {
        try
        {
            var cacheDir = GetCacheFolder();

            // Alte Cache-Dateien bereinigen
            try
            {
                // Every GPX file in the cache is removed first, so numbered files from an earlier,
                // longer session do not linger; a failed delete is ignored.
                foreach (var old in Directory.GetFiles(cacheDir, "*.gpx"))
                {
                    File.Delete(old);
                }
            }
            catch { }

            var list = new List<LastLoadedGpxFile>();

            // Tracks and routes keep separate counters, e.g. two tracks and one route give
            // track-000.gpx, track-001.gpx and route-000.gpx.
            var trackIdx = 0;
            foreach (var t in tracks)
            {
                var origPath = t.SourceFilePath;
                string? cachedPath = null;

                if (t.SourceTrack is not null)
                {
                    cachedPath = Path.Combine(cacheDir, $"track-{trackIdx++:D3}.gpx");
                    try
                    {
                        using var stream = File.Create(cachedPath);
                        using var writer = new GpxWriter(stream);
                        writer.WriteTrack(t.SourceTrack);
                    }
                    catch
                    {
                        // If the write fails, the item keeps only its original path.
                        cachedPath = null;
                    }
                }

                // An item with neither an original path nor a cached copy is dropped, since
                // nothing could reload it.
                if (!string.IsNullOrEmpty(origPath) || cachedPath is not null)
                {
                    list.Add(new LastLoadedGpxFile(
                        t.Name,
                        origPath ?? string.Empty,
                        cachedPath,
                        GpxItemType.Track,
                        isSelected(t)));
                }
            }

            var routeIdx = 0;
            foreach (var r in routes)
            {
                var origPath = r.SourceFilePath;
                string? cachedPath = null;

                if (r.SourceRoute is not null)
                {
                    cachedPath = Path.Combine(cacheDir, $"route-{routeIdx++:D3}.gpx");
                    try
                    {
                        using var stream = File.Create(cachedPath);
                        using var writer = new GpxWriter(stream);
                        writer.WriteRoute(r.SourceRoute);
                    }
                    catch
                    {
                        cachedPath = null;
                    }
                }

                if (!string.IsNullOrEmpty(origPath) || cachedPath is not null)
                {
                    list.Add(new LastLoadedGpxFile(
                        r.Name,
                        origPath ?? string.Empty,
                        cachedPath,
                        GpxItemType.Route,
                        isSelected(r)));
                }
            }

            // The list replaces the whole settings file; if anything above throws, the outer catch
            // logs it and this write does not happen.
            var json = JsonSerializer.Serialize(list, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(GetSettingsFilePath(), json);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"LastLoadedManager.Save failed: {ex}");
        }
    }

    public static List<LastLoadedGpxFile> GetByType(GpxItemType type)
    {
        try
        {
            var path = GetSettingsFilePath();
            // A missing file means nothing was saved yet and gives an empty list rather than an
            // error.
            if (!File.Exists(path)) return [];

            var json = File.ReadAllText(path);
            // A JSON literal null deserialises to null and is turned into an empty list.
            var all = JsonSerializer.Deserialize<List<LastLoadedGpxFile>>(json) ?? [];
            // Filtering keeps the saved order.
            return all.Where(i => i.Type == type).ToList();
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"LastLoadedManager.GetByType failed: {ex}");
            return [];
        }
    }

    /// <summary>
    /// Performs the same read as GetByType but without the type filter.
    /// </summary>
    public static List<LastLoadedGpxFile> GetAll()
    {
        try
        {
            var path = GetSettingsFilePath();
            if (!File.Exists(path)) return [];

            var json = File.ReadAllText(path);
            return JsonSerializer.Deserialize<List<LastLoadedGpxFile>>(json) ?? [];
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"LastLoadedManager.GetAll failed: {ex}");
            return [];
        }
    }
}
