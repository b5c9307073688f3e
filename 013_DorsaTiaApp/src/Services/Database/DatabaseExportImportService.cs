/*
 * Exports tour data into a folder and reads such files back into the database. ExportAll runs
 * tracks, routes, POIs and then the type and category lists, checking for cancellation before each
 * later stage. Every stage with a progress view reopens it with its own count. ImportAll first
 * stores the type and category lists. It then makes two passes over the same GPX files: tracks and
 * routes go through GpxDatabaseService.AddGpxFile, and waypoints go through GpxPoiParser and
 * PoiImportService. Both services write into the one TdDatabase held in _db.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using DorsaTia.App.Localization;
using DorsaTia.App.Services.Pois;
using DorsaTia.Data;
using DorsaTia.Data.Entities;
using Route = DorsaTia.Data.Entities.Route;

namespace DorsaTia.App.Services.Database;

/// <summary>
/// Export and import of the tour database as files: every track and route as its own GPX file
/// (the stored attachment), the POIs as one GPX file of waypoints, the POI types and categories
/// as JSON lists (*.POIType, *.POICategory). The import reads the same files back.
/// </summary>
public sealed class DatabaseExportImportService
{
    public const string PoiTypeExtension = ".POIType";
    public const string PoiCategoryExtension = ".POICategory";
    public const string PoisFileName = "POIs.gpx";

    private readonly TdDatabase _db;
    private readonly GpxDatabaseService _gpx;

    public DatabaseExportImportService(TdDatabase db, GpxDatabaseService? gpx)
    {
        _db = db;
        // Without a supplied service, a new one is built over the same database, so both write
        // paths share one store.
        _gpx = gpx ?? new GpxDatabaseService(db);
    }

    // ---- export ----

    /// <summary>Writes the whole database into <paramref name="folder"/>.</summary>
    public DatabaseExportSummary ExportAll(string folder, IDatabaseProgress progress)
    {
        Directory.CreateDirectory(folder);
        int tracks = ExportTracks(_db.Tracks.GetAll(), folder, progress);
        // A cancel during the track stage leaves routes, POIs and lists at zero, but a summary of
        // what was already written is still returned.
        int routes = progress.IsCancellationRequested ? 0 : ExportRoutes(_db.Routes.GetAll(), folder, progress);
        int pois = progress.IsCancellationRequested ? 0 : ExportPois(_db.Pois.GetAll(), folder, progress);
        int types = 0, categories = 0;
        if (!progress.IsCancellationRequested)
        {
            var typeList = _db.PoiTypes.GetAll();
            // The list files have fixed names, such as "POITypes.POIType", and File.WriteAllText
            // overwrites an earlier export in the same folder. These writes make no progress
            // reports.
            WriteLookups(Path.Combine(folder, "POITypes" + PoiTypeExtension), typeList.Select(t => (t.Name, t.ThumbnailName)));
            types = typeList.Count;
            var categoryList = _db.PoiCategories.GetAll();
            WriteLookups(Path.Combine(folder, "POICategories" + PoiCategoryExtension), categoryList.Select(c => (c.Name, c.ThumbnailName)));
            categories = categoryList.Count;
        }
        return new DatabaseExportSummary(tracks, routes, pois, types, categories);
    }

    /// <summary>Copies the GPX attachment of each track into the folder; returns the number written.</summary>
    public int ExportTracks(IEnumerable<Track> tracks, string folder, IDatabaseProgress progress)
        => ExportItems(tracks.Cast<GpxItemEntity>().ToList(), folder, progress, "Track");

    /// <summary>Copies the GPX attachment of each route into the folder; returns the number written.</summary>
    public int ExportRoutes(IEnumerable<Route> routes, string folder, IDatabaseProgress progress)
        => ExportItems(routes.Cast<GpxItemEntity>().ToList(), folder, progress, "Route");

    private int ExportItems(IReadOnlyList<GpxItemEntity> items, string folder, IDatabaseProgress progress, string fallbackName)
    {
        Directory.CreateDirectory(folder);
        // Progress is reported as i + 1 before the attachment is checked. Items without a file are
        // still counted in the bar, but not in the returned count.
        progress.Open(Loc.Instance["Db_Text_ExportRunning"], items.Count);
        int count = 0;
        for (int i = 0; i < items.Count; i++)
        {
            if (progress.IsCancellationRequested) break;
            var item = items[i];
            progress.Report(item.Name ?? string.Empty, i + 1);
            // An item whose attachment is gone has nothing to export.
            string? source = GpxDatabaseService.ResolveGpxFile(item);
            if (source == null) continue;
            // A blank item name falls back to "Track" or "Route" before sanitising.
            string name = PoiExportService.SanitizeFileName(string.IsNullOrWhiteSpace(item.Name) ? fallbackName : item.Name);
            string target = PoiExportService.GetUniqueFilename(Path.Combine(folder, name + ".gpx"));
            // File.Copy is called without overwrite, so a target that already exists throws and
            // ends the whole export.
            File.Copy(source, target);
            count++;
        }
        return count;
    }

    /// <summary>Writes the POIs as waypoints into one GPX file in the folder; returns the number written.</summary>
    public int ExportPois(IReadOnlyList<POI> pois, string folder, IDatabaseProgress progress)
    {
        // POIs without a location are dropped. If none remain, no file is written, no progress is
        // opened, and 0 is returned.
        var withLocation = pois.Where(p => p.HasLocation).ToList();
        if (withLocation.Count == 0) return 0;
        progress.Open(Loc.Instance["Db_Text_ExportRunning"], withLocation.Count);
        string file = PoiExportService.GetUniqueFilename(Path.Combine(folder, PoisFileName));
        PoiExportService.ExportGpx(withLocation, file, new PoiExportOptions { ExportDirectory = folder });
        // A single report after the file is written moves the bar straight from 0 to the full
        // count.
        progress.Report(Path.GetFileName(file), withLocation.Count);
        return withLocation.Count;
    }

    private static void WriteLookups(string file, IEnumerable<(string Name, string ThumbnailName)> items)
    {
        var array = new JsonArray();
        foreach (var (name, thumbnail) in items)
        {
            // Entries with blank names are left out; the thumbnail name is written as given.
            if (string.IsNullOrWhiteSpace(name)) continue;
            array.Add(new JsonObject { ["Name"] = name, ["ThumbnailName"] = thumbnail });
        }
        File.WriteAllText(file, array.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
    }

    // ---- import ----

    /// <summary>
    /// Reads GPX files (tracks, routes and waypoints) and POI type and category lists back into
    /// the database. Duplicates are skipped.
    /// </summary>
    public DatabaseImportSummary ImportAll(IEnumerable<string> paths, IDatabaseProgress progress)
    {
        // Paths that do not exist are dropped without notice. Extensions are compared
        // case-insensitively.
        var files = paths.Where(File.Exists).ToList();
        int types = 0, categories = 0, skipped = 0;
        foreach (var file in files.Where(f => f.EndsWith(PoiTypeExtension, StringComparison.OrdinalIgnoreCase)))
        {
            foreach (var (name, thumbnail) in ReadLookups(file))
            {
                // A name found by FindByName counts as skipped. For example, importing the list
                // ["Hut", "Peak"] into a database that already has "Hut" adds 1 type and skips 1.
                if (_db.PoiTypes.FindByName(name) != null) { skipped++; continue; }
                _db.PoiTypes.GetOrAdd(name, thumbnail);
                types++;
            }
        }
        foreach (var file in files.Where(f => f.EndsWith(PoiCategoryExtension, StringComparison.OrdinalIgnoreCase)))
        {
            foreach (var (name, thumbnail) in ReadLookups(file))
            {
                if (_db.PoiCategories.FindByName(name) != null) { skipped++; continue; }
                _db.PoiCategories.GetOrAdd(name, thumbnail);
                categories++;
            }
        }

        // The same GPX list feeds both passes, so each file is read twice: once for tracks and
        // routes, once for waypoints.
        var gpxFiles = files.Where(f => f.EndsWith(".gpx", StringComparison.OrdinalIgnoreCase)).ToList();
        // The skipped count from this pass is added to the skips from the lists, so the summary
        // shows one total.
        var (tracks, routes, skippedItems) = ImportGpxTracksAndRoutes(gpxFiles, progress, addTracks: true, addRoutes: true);
        skipped += skippedItems;
        int pois = 0;
        if (!progress.IsCancellationRequested)
        {
            // The waypoint pass runs only if the track pass was not cancelled. It reopens the
            // progress with the same file count.
            var (added, skippedPois) = ImportGpxPoisCore(gpxFiles, progress);
            pois = added;
            skipped += skippedPois;
        }
        return new DatabaseImportSummary(tracks, routes, pois, types, categories, skipped);
    }

    /// <summary>
    /// Reads an exported database folder back: the type and category lists among
    /// <paramref name="files"/>, the tracks, routes and waypoints of <paramref name="gpxFiles"/>.
    /// </summary>
    public DatabaseImportSummary Import(IEnumerable<string> files, IEnumerable<string> gpxFiles, IDatabaseProgress progress)
        => ImportAll(files.Where(f => !f.EndsWith(".gpx", StringComparison.OrdinalIgnoreCase)).Concat(gpxFiles).Distinct(), progress);

    /// <summary>
    /// Stores the tracks and/or routes of the GPX files; returns the numbers of added tracks,
    /// added routes and skipped duplicates.
    /// </summary>
    public (int Tracks, int Routes, int Skipped) ImportGpxTracksAndRoutes(
        IReadOnlyList<string> files, IDatabaseProgress progress, bool addTracks, bool addRoutes)
    {
        int tracks = 0, routes = 0, skipped = 0;
        progress.Open(Loc.Instance["Db_Text_ImportRunning"], files.Count);
        for (int i = 0; i < files.Count; i++)
        {
            if (progress.IsCancellationRequested) break;
            progress.Report(Path.GetFileName(files[i]), i + 1);
            // Each call returns the tracks added, the routes added and the duplicates skipped for
            // that single file. These are summed over all files.
            var (t, r, s) = _gpx.AddGpxFile(files[i], skipDuplicates: true, importTracks: addTracks, importRoutes: addRoutes);
            tracks += t;
            routes += r;
            skipped += s;
        }
        return (tracks, routes, skipped);
    }

    /// <summary>Stores the waypoints of the GPX files as POIs; returns the number stored.</summary>
    public int ImportGpxPois(IReadOnlyList<string> files, IDatabaseProgress progress)
        => ImportGpxPoisCore(files, progress).Added;

    private (int Added, int Skipped) ImportGpxPoisCore(IReadOnlyList<string> files, IDatabaseProgress progress)
    {
        int added = 0, skipped = 0;
        // Duplicate detection is handled by PoiImportService through SkipDuplicates. This loop
        // only sorts its results.
        var options = new PoiImportOptions { SkipDuplicates = true };
        progress.Open(Loc.Instance["Db_Text_ImportRunning"], files.Count);
        for (int i = 0; i < files.Count; i++)
        {
            if (progress.IsCancellationRequested) break;
            progress.Report(Path.GetFileName(files[i]), i + 1);
            foreach (var item in GpxPoiParser.ParseFile(files[i]))
            {
                var result = PoiImportService.Import(_db, item, options);
                // A null result and an update of an existing POI both count as skipped; only a
                // newly created POI counts as added.
                if (result == null || result.WasUpdate) skipped++;
                else added++;
            }
        }
        return (added, skipped);
    }

    private static IEnumerable<(string Name, string? ThumbnailName)> ReadLookups(string file)
    {
        var list = new List<(string, string?)>();
        // A file whose top level is not a JSON array yields an empty list. Text that is not valid
        // JSON makes JsonNode.Parse throw out of ImportAll.
        if (JsonNode.Parse(File.ReadAllText(file)) is not JsonArray array) return list;
        foreach (var node in array.OfType<JsonObject>())
        {
            // Array elements that are not objects are ignored, and so are entries with a blank or
            // missing Name. A ThumbnailName that is missing becomes null.
            var name = node["Name"]?.GetValue<string>();
            if (string.IsNullOrWhiteSpace(name)) continue;
            list.Add((name, node["ThumbnailName"]?.GetValue<string>()));
        }
        return list;
    }

    // ---- summaries ----

    public static string BuildExportSummaryText(DatabaseExportSummary s) =>
        Loc.Instance["Db_Text_ExportFinished"] + Environment.NewLine +
        s.Tracks + " " + Loc.Instance["Db_Text_TracksExported"] + Environment.NewLine +
        s.Routes + " " + Loc.Instance["Db_Text_RoutesExported"] + Environment.NewLine +
        s.Pois + " " + Loc.Instance["Db_Text_POIsExported"] + Environment.NewLine +
        s.PoiTypes + " " + Loc.Instance["Db_Text_POITypesExported"] + Environment.NewLine +
        s.PoiCategories + " " + Loc.Instance["Db_Text_POICategoriesExported"];

    /// <summary>
    /// Unlike the export text, this one ends with a skipped line. That line sums the duplicates
    /// from the lists, the tracks and routes, and the POIs.
    /// </summary>
    public static string BuildImportSummaryText(DatabaseImportSummary s) =>
        Loc.Instance["Db_Text_ImportFinished"] + Environment.NewLine +
        s.Tracks + " " + Loc.Instance["Db_Text_TracksImported"] + Environment.NewLine +
        s.Routes + " " + Loc.Instance["Db_Text_RoutesImported"] + Environment.NewLine +
        s.Pois + " " + Loc.Instance["Db_Text_POIsImported"] + Environment.NewLine +
        s.PoiTypes + " " + Loc.Instance["Db_Text_POITypesImported"] + Environment.NewLine +
        s.PoiCategories + " " + Loc.Instance["Db_Text_POICategoriesImported"] + Environment.NewLine +
        s.Skipped + " " + Loc.Instance["Db_Text_Skipped"];
}
