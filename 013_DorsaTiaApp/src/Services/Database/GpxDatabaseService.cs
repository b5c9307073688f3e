/*
 * Stores GPX tracks and routes from view models as database rows. Each row gets a .gpx attachment
 * named after its GUID in the folder for its kind. Duplicate detection tries a computed identifier
 * first and then falls back to a query on name plus point count; AddTrack and AddRoute use the
 * result to skip, update in place, or insert. AddGpxFile streams a file through GpxReader and
 * feeds each track or route into those methods, while Rename, ReadGpx and OpenInMainWindow start
 * from an existing row's attachment found via ResolveGpxFile. The attachment is written before the
 * row is inserted or updated, so an exception while writing leaves the row untouched.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;
using DorsaTia.Data;
using DorsaTia.Data.Entities;
using Route = DorsaTia.Data.Entities.Route;

namespace DorsaTia.App.Services.Database;

/// <summary>
/// The Database tab service: adds GPX tracks and routes to the database,
/// detects duplicates, renames and opens stored items. Each stored item keeps
/// its own .gpx attachment file.
/// </summary>
public sealed class GpxDatabaseService
{
    private readonly TdDatabase _db;
    public GpxDatabaseService(TdDatabase db) => _db = db;

    /// <summary>
    /// Copies the view model's display values into the shared entity base, so tracks and routes
    /// store the same columns. Distance is rounded to three decimals, so 12.34567 km becomes
    /// 12.346. Duration prefers the recorded duration over the traffic duration and stays null when
    /// both are missing.
    /// </summary>
    private static void FillMetadata(GpxItemEntity e, RouteItemViewModel item)
    {
        e.Name = item.Name;
        e.Description = item.Description;
        e.Distance = Math.Round(item.DistanceKm, 3);
        e.PointCount = item.PointCount;
        e.Start = item.StartTime;
        e.End = item.EndTime;
        e.DurationHours = (item.RecordedDuration ?? item.TrafficDuration)?.TotalHours;
        e.TopSpeed = item.MaxSpeedKmh;
        e.AverageSpeed = item.AvgSpeedKmh;
        e.Curves = item.CurvesTotal;
        e.Curviness = item.Curviness;
        // Difficulty is set to null when the item has none, so an in-place update clears an old
        // rating.
        e.Difficulty = item.HasDifficulty ? item.DifficultyStars : null;
        e.DifficultyDisplayText = item.HasDifficulty ? item.DifficultyText : null;
        e.ElevationMax = item.MaxElevationM;
        e.ElevationDeltaUp = item.ElevationGainM;
        e.ElevationDeltaDown = item.ElevationLossM;
        // The total is gain plus loss, so 300 m up and 280 m down give 580.
        e.ElevationDeltaTotal = item.ElevationGainM + item.ElevationLossM;
        // With no points the start and end coordinates are left as they are, so an updated row
        // keeps its previous values.
        if (item.Points.Count > 0)
        {
            e.StartLatitude = item.Points[0].Latitude;
            e.StartLongitude = item.Points[0].Longitude;
            e.EndLatitude = item.Points[^1].Latitude;
            e.EndLongitude = item.Points[^1].Longitude;
        }

        // The GPX creator takes precedence over the file name as the stored source.
        e.Source = string.IsNullOrWhiteSpace(item.GpxCreator)
            ? item.SourceFileName
            : item.GpxCreator;

        // Tags come from the track if it is a GpxTrackOrRoute, otherwise from the route; blank
        // tags leave the entity's existing HashTags unchanged.
        string? hashTags = (item.SourceTrack as GpxTrackOrRoute)?.HashTags
            ?? (item.SourceRoute as GpxTrackOrRoute)?.HashTags;
        if (!string.IsNullOrWhiteSpace(hashTags))
            e.HashTags = HashTagHelper.Normalize(hashTags);
    }

    /// <summary>
    /// The endpoints are passed as null when there are no points. Since the name is part of the
    /// input, renaming changes the identifier, which is why Rename recomputes it.
    /// </summary>
    public static string BuildIdentifier(RouteItemViewModel item) =>
        GpxIdentifier.Build(item.Name, item.DistanceKm, item.PointCount,
            item.StartTime, item.EndTime,
            item.Points.Count > 0 ? (item.Points[0].Latitude, item.Points[0].Longitude) : null,
            item.Points.Count > 0
                ? (item.Points[^1].Latitude, item.Points[^1].Longitude)
                : null);

    /// <summary>
    /// Returns the row with a matching identifier, or else the first row from the name and
    /// point-count query, so a track whose times or endpoints differ can still be reported as a
    /// duplicate.
    /// </summary>
    public Track? FindTrackDuplicate(RouteItemViewModel item)
    {
        string identifier = BuildIdentifier(item);
        Track? byId = _db.Tracks.GetByIdentifier(identifier);
        return byId ?? _db.Tracks.Query("Name=@n AND PointCount=@p",
            new Dictionary<string, object?>
            {
                ["@n"] = item.Name,
                ["@p"] = item.PointCount
            }, "Id", 1).FirstOrDefault();
    }

    public Route? FindRouteDuplicate(RouteItemViewModel item)
    {
        string identifier = BuildIdentifier(item);
        Route? byId = _db.Routes.GetByIdentifier(identifier);
        return byId ?? _db.Routes.Query("Name=@n AND PointCount=@p",
            new Dictionary<string, object?>
            {
                ["@n"] = item.Name,
                ["@p"] = item.PointCount
            }, "Id", 1).FirstOrDefault();
    }

    /// <summary>
    /// Add one item, keeping the existing row's GUID on replace (an in-place
    /// update) and rewriting the .gpx attachment under
    /// <see cref="DatabaseFileKind.Track"/>.
    /// </summary>
    public AddToDatabaseResult AddTrack(
        RouteItemViewModel item, bool replace = false, Track? existing = null)
    {
        // Without a parsed source track there is nothing to write to the attachment, so the call
        // fails before any lookup.
        if (item.SourceTrack == null) return AddToDatabaseResult.Failed;
        // A caller-supplied existing row bypasses the lookup; AddRouteWithAction's Replace relies
        // on this for routes.
        existing ??= FindTrackDuplicate(item);
        // A duplicate without replace returns before the file or the database is touched.
        if (existing != null && !replace) return AddToDatabaseResult.SkippedDuplicate;

        // A replaced row keeps its GUID, so its attachment name stays the same and the old file is
        // overwritten; only a blank GUID on an existing row is regenerated.
        var entity = existing ?? new Track { GUID = Guid.NewGuid().ToString() };
        if (string.IsNullOrWhiteSpace(entity.GUID))
            entity.GUID = Guid.NewGuid().ToString();
        FillMetadata(entity, item);
        entity.Identifier = BuildIdentifier(item);
        entity.Attachment = entity.GUID + ".gpx";

        var path = Path.Combine(
            DatabaseFileHelper.GetFolder(DatabaseFileKind.Track), entity.Attachment);
        // File.Create truncates an existing attachment, so an update fully replaces the old GPX
        // content.
        using (var f = File.Create(path))
        using (var gpx = new GpxWriter(f))
            gpx.WriteTrack(item.SourceTrack);

        // The returned result tells the caller whether an existing row was updated or a new one
        // inserted.
        if (existing != null)
        {
            _db.Tracks.Update(entity);
            return AddToDatabaseResult.Updated;
        }
        _db.Tracks.Insert(entity);
        return AddToDatabaseResult.Added;
    }

    public AddToDatabaseResult AddRoute(
        RouteItemViewModel item, bool replace = false, Route? existing = null)
    {
        if (item.SourceRoute == null) return AddToDatabaseResult.Failed;
        existing ??= FindRouteDuplicate(item);
        if (existing != null && !replace) return AddToDatabaseResult.SkippedDuplicate;

        var entity = existing ?? new Route { GUID = Guid.NewGuid().ToString() };
        if (string.IsNullOrWhiteSpace(entity.GUID))
            entity.GUID = Guid.NewGuid().ToString();
        FillMetadata(entity, item);
        entity.Identifier = BuildIdentifier(item);
        entity.Attachment = entity.GUID + ".gpx";

        var path = Path.Combine(
            DatabaseFileHelper.GetFolder(DatabaseFileKind.Route), entity.Attachment);
        using (var f = File.Create(path))
        using (var gpx = new GpxWriter(f))
            gpx.WriteRoute(item.SourceRoute);

        if (existing != null)
        {
            _db.Routes.Update(entity);
            return AddToDatabaseResult.Updated;
        }
        _db.Routes.Insert(entity);
        return AddToDatabaseResult.Added;
    }

    /// <summary>
    /// A blank name never counts as existing; otherwise any route row with that exact Name
    /// parameter matches.
    /// </summary>
    public bool RouteNameExists(string name) =>
        !string.IsNullOrWhiteSpace(name) && _db.Routes.Count("Name=@n",
            new Dictionary<string, object?> { ["@n"] = name }) > 0;

    public bool AnyRouteNameExists(IEnumerable<string> names) =>
        names.Any(RouteNameExists);

    /// <summary>
    /// Adds one route according to the chosen <paramref name="action"/>.
    /// </summary>
    public AddToDatabaseResult AddRouteWithAction(
        RouteItemViewModel item, AddRouteToDatabaseAction action)
    {
        // Every action needs the parsed route, because each insert path writes it to the
        // attachment.
        if (item.SourceRoute == null) return AddToDatabaseResult.Failed;
        switch (action.Action)
        {
            // Undefined writes nothing and reports it as a skipped duplicate.
            case AddItemToDatabaseAction.Undefined:
                return AddToDatabaseResult.SkippedDuplicate;
            // Ignore checks only the name, not the identifier, and inserts only when no route has
            // that name.
            case AddItemToDatabaseAction.Ignore:
                return RouteNameExists(item.Name)
                    ? AddToDatabaseResult.SkippedDuplicate
                    : InsertRouteAsNew(item);
            case AddItemToDatabaseAction.Insert:
                // Insert always creates a new row and file, even when a route with the same name
                // or identifier exists.
                return InsertRouteAsNew(item);
            case AddItemToDatabaseAction.InsertAsNewElement:
                // The new name is set on both the view model and the source route, so the stored
                // row and the written GPX agree; a blank new name keeps the old one.
                if (!string.IsNullOrWhiteSpace(action.NewItemName))
                {
                    item.Name = action.NewItemName;
                    item.SourceRoute.Name = action.NewItemName;
                }
                return InsertRouteAsNew(item);
            case AddItemToDatabaseAction.Replace:
            {
                // Replace overwrites the last row of the name query and falls back to a fresh
                // insert when no route has that name.
                Route? target = _db.Routes.Query("Name=@n",
                        new Dictionary<string, object?> { ["@n"] = item.Name }, "Id")
                    .LastOrDefault();
                return target == null
                    ? InsertRouteAsNew(item)
                    : AddRoute(item, replace: true, existing: target);
            }
            default:
                return AddToDatabaseResult.Failed;
        }
    }

    /// <summary>Always-new path: a fresh GUID and its own file.</summary>
    private AddToDatabaseResult InsertRouteAsNew(RouteItemViewModel item)
    {
        // This path skips duplicate detection entirely, so two rows may end up with the same
        // identifier.
        if (item.SourceRoute == null) return AddToDatabaseResult.Failed;
        var entity = new Route { GUID = Guid.NewGuid().ToString() };
        FillMetadata(entity, item);
        entity.Identifier = BuildIdentifier(item);
        entity.Attachment = entity.GUID + ".gpx";
        string path = Path.Combine(
            DatabaseFileHelper.GetFolder(DatabaseFileKind.Route), entity.Attachment);
        using (FileStream f = File.Create(path))
        using (var gpx = new GpxWriter(f))
            gpx.WriteRoute(item.SourceRoute);
        _db.Routes.Insert(entity);
        return AddToDatabaseResult.Added;
    }

    /// <summary>
    /// Renames an item: rewrites every track/route in its own .gpx file under
    /// the new name and refreshes the DB row. Returns <c>false</c> when there's
    /// no file to rewrite — only the DB row gets the new name, then.
    /// </summary>
    public bool Rename(GpxItemEntity entity, string newName)
    {
        // The attachment must be read before File.Create below truncates the same file; reversing
        // the order would rewrite it empty.
        var (tracks, routes) = ReadGpx(entity);
        string? path = ResolveGpxFile(entity);
        // With no file, or a file holding no tracks or routes, only the name changes and the
        // identifier stays as it was.
        if (path == null || (tracks.Count == 0 && routes.Count == 0))
        {
            entity.Name = newName;
            Save(entity);
            return false;
        }

        // The first track, or the first route when there are no tracks, provides the data for the
        // new identifier.
        RouteItemViewModel? primaryItem = null;
        using (var f = File.Create(path))
        using (var gpx = new GpxWriter(f))
        {
            // Tracks are written before routes, so a file that mixed them comes back with all
            // tracks first.
            foreach (GpxTrack t in tracks)
            {
                t.Name = newName;
                gpx.WriteTrack(t);
                primaryItem ??= new RouteItemViewModel(t);
            }
            foreach (GpxRoute r in routes)
            {
                r.Name = newName;
                gpx.WriteRoute(r);
                primaryItem ??= new RouteItemViewModel(r);
            }
        }

        entity.Name = newName;
        if (primaryItem != null)
        {
            primaryItem.Name = newName;
            // The identifier is rebuilt with the new name so that later duplicate lookups match
            // the renamed item.
            entity.Identifier = BuildIdentifier(primaryItem);
        }
        Save(entity);
        return true;
    }

    /// <summary>
    /// Entities that are neither Track nor Route are not saved.
    /// </summary>
    private void Save(GpxItemEntity entity)
    {
        if (entity is Track t) _db.Tracks.Update(t);
        else if (entity is Route r) _db.Routes.Update(r);
    }

    /// <summary>
    /// Import a GPX file into the database: read tracks and/or routes with the
    /// reader and store each one. Returns counts of added tracks, added routes,
    /// and skipped duplicates; throws on an unreadable file.
    /// </summary>
    public (int Tracks, int Routes, int Skipped) AddGpxFile(
        string gpxFile, bool skipDuplicates = true,
        bool importTracks = true, bool importRoutes = true)
    {
        int added = 0, routesAdded = 0, skipped = 0;

        using FileStream stream = File.OpenRead(gpxFile);
        using var reader = new GpxReader(stream);

        // The creator from the metadata applies to every track or route read after it; items read
        // before any metadata get an empty creator.
        string? creator = null;
        string fileName = Path.GetFileName(gpxFile);
        while (reader.Read())
        {
            switch (reader.ObjectType)
            {
                case GpxObjectType.Metadata:
                    creator = reader.Attributes?.Creator;
                    break;
                case GpxObjectType.Track:
                    if (reader.Track != null && importTracks)
                    {
                        var item = new RouteItemViewModel(reader.Track)
                        {
                            GpxCreator = creator ?? "",
                            SourceFileName = fileName,
                            SourceFilePath = gpxFile
                        };
                        // With skipDuplicates false, replace is true, so an existing duplicate is
                        // updated in place.
                        AddToDatabaseResult result = AddTrack(item, replace: !skipDuplicates);
                        // Updated results count as added; Failed results are counted nowhere.
                        if (result == AddToDatabaseResult.SkippedDuplicate) skipped++;
                        else if (result != AddToDatabaseResult.Failed) added++;
                    }
                    break;
                case GpxObjectType.Route:
                    if (reader.Route != null && importRoutes)
                    {
                        var item = new RouteItemViewModel(reader.Route)
                        {
                            GpxCreator = creator ?? "",
                            SourceFileName = fileName,
                            SourceFilePath = gpxFile
                        };
                        AddToDatabaseResult result = AddRoute(item, replace: !skipDuplicates);
                        if (result == AddToDatabaseResult.SkippedDuplicate) skipped++;
                        else if (result != AddToDatabaseResult.Failed) routesAdded++;
                    }
                    break;
            }
        }
        return (added, routesAdded, skipped);
    }

    /// <summary>Absolute path of the attachment, or <c>null</c> when there's
    /// no attachment or the file is gone.</summary>
    public static string? ResolveGpxFile(GpxItemEntity item)
    {
        // An empty path from Resolve means the row has no attachment.
        string path = DatabaseFileHelper.Resolve(item.FileKind, item.Attachment);
        return path.Length > 0 && File.Exists(path) ? path : null;
    }

    /// <summary>
    /// Open the item in the main window: resolve the attachment and run it
    /// through the regular open path. <c>false</c> when the file's gone — the
    /// caller decides what to show.
    /// </summary>
    public bool OpenInMainWindow(MainWindowViewModel main, GpxItemEntity item)
    {
        string? path = ResolveGpxFile(item);
        if (path == null) return false;
        // The file is opened through the same loading path as any GPX file, not from the row's
        // stored metadata.
        main.LoadGpxFromFile(path);
        return true;
    }

    /// <summary>
    /// Parse the item's attachment into track and route objects.
    /// </summary>
    public static (List<GpxTrack> Tracks, List<GpxRoute> Routes) ReadGpx(GpxItemEntity item)
    {
        var tracks = new List<GpxTrack>();
        var routes = new List<GpxRoute>();
        string? path = ResolveGpxFile(item);
        // A missing attachment gives two empty lists rather than an exception, which Rename treats
        // as nothing to rewrite.
        if (path == null) return (tracks, routes);
        using FileStream stream = File.OpenRead(path);
        using var reader = new GpxReader(stream);
        while (reader.Read())
        {
            if (reader.ObjectType == GpxObjectType.Track && reader.Track != null)
                tracks.Add(reader.Track);
            else if (reader.ObjectType == GpxObjectType.Route && reader.Route != null)
                routes.Add(reader.Route);
        }
        return (tracks, routes);
    }
}
