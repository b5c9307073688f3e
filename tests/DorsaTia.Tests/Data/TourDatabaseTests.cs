/*
 * Exercises the data layer against a real SQLite file in a new temporary folder for each test. The
 * tests cover storing and reading POIs, routes and tracks, bounding-box queries, backup into a
 * .tdb archive and restore from it, and turning search text into SQL filters. The constructor
 * points TdPaths and TdbLocations at that folder before any database exists. Dispose clears the
 * SQLite connection pools before deleting the folder. Because those path settings are static, the
 * class joins DataFolderCollection, whose definition turns off parallel runs for every class in
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using DorsaTia.Data;
using DorsaTia.Data.Backup;
using DorsaTia.Data.Entities;
using DorsaTia.Data.Repositories;
using DorsaTia.Data.Search;
using Microsoft.Data.Sqlite;
using Xunit;

namespace DorsaTia.Tests.Data;

/// <summary>TdPaths and TdbLocations are static: every class that sets them runs in this collection.</summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public sealed class DataFolderCollection
{
    /// <summary>
    /// The definition attribute and every [Collection] user share this name; a class with a
    /// different name would run outside the serial group.
    /// </summary>
    public const string Name = "DorsaTia data folder";
}

[Collection(DataFolderCollection.Name)]
public sealed class TourDatabaseTests : IDisposable
{
    /// <summary>
    /// A new GUID for each instance, and xUnit creates one instance per test, so tests never share
    /// files.
    /// </summary>
    private readonly string _tmp = Path.Combine(Path.GetTempPath(), "dorsatia-data-" + Guid.NewGuid().ToString("N"));

    public TourDatabaseTests()
    {
        // Under a test run TdPaths refuses to fall back to the user's own data folder.
        TdPaths.OverrideDataFolder(Path.Combine(_tmp, "data"));
        TdbLocations.OverrideAppDataFolder(Path.Combine(_tmp, "appdata"));
    }

    public void Dispose()
    {
        // Pooled connections can keep the database file open, so they are cleared before the
        // delete; the IOException catch hides only a failed cleanup.
        SqliteConnection.ClearAllPools();
        try { Directory.Delete(_tmp, recursive: true); } catch (IOException) { }
    }

    private TdDatabase NewDatabase()
    {
        // The file lies in the overridden data folder under the name TdPaths expects, so backup
        // and restore code that finds it by path reaches the same file. EnsureCreated is expected
        // to build the schema and seed rows such as the Photo POI type.
        var db = new TdDatabase(Path.Combine(_tmp, "data", TdPaths.DatabaseFileName));
        db.EnsureCreated();
        return db;
    }

    [Fact]
    public void StoresPoiRouteAndTrackAndQueriesThemBack()
    {
        var db = NewDatabase();
        int photoType = db.PoiTypes.FindByName("Photo")!.Id;
        var stelvio = new POI { Name = "Stilfser Joch", Latitude = 46.5286, Longitude = 10.4531, POITypeId = photoType, ExifInfo = "f/8" };
        var nordkap = new POI { Name = "Nordkap", Latitude = 71.1685, Longitude = 25.7838 };
        db.Pois.Insert(stelvio);
        db.Pois.Insert(nordkap);
        // Starts outside the box, ends inside it.
        var route = new Route { Name = "Alpenrunde", Distance = 150.5, StartLatitude = 48.14, StartLongitude = 11.58,
            EndLatitude = 46.5, EndLongitude = 10.4, Start = new DateTime(2024, 5, 1, 8, 30, 0) };
        db.Routes.Insert(route);
        db.Tracks.Insert(new Track { Name = "Heimfahrt", DurationHours = 1.5 });

        POI back = db.Pois.Get(stelvio.Id)!;
        Assert.Equal("Stilfser Joch", back.Name);
        Assert.Equal("Photo", back.POIType?.Name);   // seeded type joined onto the row
        // ExifInfo is written and Infos is read back, so the test expects the stored value to
        // surface under Infos.
        Assert.Equal("f/8", back.Infos);

        // Stelvio at 46.53/10.45 lies inside the box and Nordkap at 71.17/25.78 outside. The route
        // counts as inside because its end at 46.5/10.4 does, although its start at 48.14/11.58
        // does not.
        var box = new GeoBounds(46, 10, 47, 11);
        Assert.Equal(new[] { stelvio.Id }, db.Pois.GetInBounds(box).Select(p => p.Id));
        Route r = Assert.Single(db.Routes.GetInBounds(box));
        Assert.Equal(route.GUID, r.GUID);
        Assert.Equal(new DateTime(2024, 5, 1, 8, 30, 0), r.Start);
        Assert.Equal(150.5, r.Distance);
        // DurationHours 1.5 goes in, and Duration comes back as 90 minutes.
        Assert.Equal(TimeSpan.FromMinutes(90), Assert.Single(db.Tracks.GetAll()).Duration);
    }

    [Fact]
    public void BackupAndRestoreBringRowsAndAttachmentsBack()
    {
        var db = NewDatabase();
        // The attachment is placed in the route attachment folder so that the backup includes it
        // and the restore must bring it back.
        string gpx = Path.Combine(DatabaseFileHelper.GetFolder(DatabaseFileKind.Route), "alpen.gpx");
        File.WriteAllText(gpx, "<gpx/>");
        db.Pois.Insert(new POI { Name = "Stilfser Joch", Latitude = 46.5, Longitude = 10.4 });
        db.Routes.Insert(new Route { Name = "Alpenrunde", Attachment = "alpen.gpx" });
        db.Tracks.Insert(new Track { Name = "Heimfahrt" });
        string tdb = Path.Combine(_tmp, "out", "DorsaTia.tdb");

        // The manifest lists one route file, and no .tmp file may be left next to the archive once
        // Create returns.
        TdbManifest manifest = TdbBackupWriter.Create(db, tdb, new HashSet<TdbComponent>());

        Assert.Equal(1, manifest.Find(TdbComponent.Routes)!.FileCount);
        Assert.False(File.Exists(tdb + ".tmp"));
        db.Pois.DeleteAll();
        db.Routes.DeleteAll();   // also removes the no longer referenced attachment
        db.Tracks.DeleteAll();
        // Because DeleteAll has removed the attachment, the file check after the restore proves
        // that the restore recreated it.
        Assert.False(File.Exists(gpx));

        // All three components are restored. The result must point to an existing safety copy and
        // report one restored Gpx file among its lines.
        RestoreResult result = TdbRestoreRunner.Restore(db, tdb,
            new HashSet<TdbComponent> { TdbComponent.Tracks, TdbComponent.Routes, TdbComponent.POIs });

        Assert.True(result.Success, result.Error);
        Assert.True(File.Exists(result.SafetyCopyPath));
        Assert.Equal("Stilfser Joch", Assert.Single(db.Pois.GetAll()).Name);
        Assert.Equal("Alpenrunde", Assert.Single(db.Routes.GetAll()).Name);
        Assert.Equal("Heimfahrt", Assert.Single(db.Tracks.GetAll()).Name);
        // The seeded POI types must exist after the restore as well.
        Assert.True(db.PoiTypes.Count() > 0);
        Assert.Equal("<gpx/>", File.ReadAllText(gpx));
        Assert.Contains(new RestoreLine(RestoreLineKind.FilesRestored, "Gpx", 1), result.Lines);
    }

    [Fact]
    public void RestoreSkipsEscapingEntriesAndRefusesNewerFormats()
    {
        var db = NewDatabase();
        db.Routes.Insert(new Route { Name = "Alpenrunde" });
        string tdb = Path.Combine(_tmp, "DorsaTia.tdb");
        TdbBackupWriter.Create(db, tdb, new HashSet<TdbComponent>());
        var all = new HashSet<TdbComponent> { TdbComponent.Tracks, TdbComponent.Routes, TdbComponent.POIs };

        // An entry that climbs out of its folder is skipped; the rest still restores.
        using (var zip = ZipFile.Open(tdb, ZipArchiveMode.Update))
        using (var w = new StreamWriter(zip.CreateEntry("Database/Routes/../../evil.gpx").Open()))
            w.Write("x");
        RestoreResult slip = TdbRestoreRunner.Restore(db, tdb, all);
        Assert.True(slip.Success, slip.Error);
        Assert.False(File.Exists(Path.Combine(TdPaths.DataFolder, "evil.gpx")));
        Assert.Single(db.Routes.GetAll());

        // A backup from a newer program is refused before any row is touched.
        TdbManifest manifest = TdbRestoreRunner.ReadManifest(tdb);
        // The rewritten manifest claims a format one higher than this program writes.
        manifest.FormatVersion = TdbManifest.CurrentFormatVersion + 1;
        using (var zip = ZipFile.Open(tdb, ZipArchiveMode.Update))
        {
            zip.GetEntry(TdbEntries.Manifest)!.Delete();
            using var w = new StreamWriter(zip.CreateEntry(TdbEntries.Manifest).Open());
            w.Write(manifest.ToJson());
        }
        // This row is added after the backup; the refused restore must leave it in place, so the
        // count stays at 2.
        db.Routes.Insert(new Route { Name = "Neu seit der Sicherung" });
        RestoreResult tooNew = TdbRestoreRunner.Restore(db, tdb, all);
        Assert.False(tooNew.Success);
        Assert.False(string.IsNullOrEmpty(tooNew.Error));
        Assert.Equal(2, db.Routes.Count());
    }

    [Fact]
    public void PoiSearchBecomesSqlFilterThatFindsTheRows()
    {
        var db = NewDatabase();
        db.Pois.Insert(new POI { Name = "Stelvio", HashTags = "#pass #alpen" });
        db.Pois.Insert(new POI { Name = "Hotel Stelvio" });
        db.Pois.Insert(new POI { Name = "Gavia", HashTags = "#pass" });
        db.Pois.Insert(new POI { Name = "Grenzübergang Reschen" });

        // The plain word must match the name, and tag=pass becomes the LIKE pattern %#pass% on the
        // hashtags. Hotel Stelvio lacks the tag and Gavia lacks the name, so only Stelvio remains.
        ParsedSearch ps = DatabaseSearchParser.Parse(DatabaseCategory.POIs, "stelvio tag=pass");

        Assert.DoesNotContain("stelvio", ps.Where, StringComparison.OrdinalIgnoreCase);   // values only as parameters
        Assert.Contains("%#pass%", ps.Parameters.Values);
        Assert.Equal(new[] { "Stelvio" }, db.Pois.Query(ps.Where, ps.Parameters).Select(p => p.Name));
        // The database's own LIKE ignores case beyond ASCII.
        ParsedSearch umlaut = DatabaseSearchParser.Parse(DatabaseCategory.POIs, "ÜBERGANG");
        // The upper-case ÜBERGANG matches the lower-case übergang in the name only if the
        // comparison folds non-ASCII letters.
        Assert.Equal("Grenzübergang Reschen", Assert.Single(db.Pois.Query(umlaut.Where, umlaut.Parameters)).Name);
    }

    [Fact]
    public void RouteSearchComparesNumbersAndCombinesTerms()
    {
        var db = NewDatabase();
        db.Routes.Insert(new Route { Name = "Alpen lang", Distance = 150, HashTags = "#nass" });
        db.Routes.Insert(new Route { Name = "Alpen kurz", Distance = 50 });
        db.Routes.Insert(new Route { Name = "Dolomiten", Distance = 220 });
        string[] Find(string text)
        {
            ParsedSearch ps = DatabaseSearchParser.Parse(DatabaseCategory.Routes, text);
            return db.Routes.Query(ps.Where, ps.Parameters).Select(r => r.Name).ToArray();
        }

        // The terms combine as AND: Alpen lang (150 km) passes, Alpen kurz fails the number at 50,
        // and Dolomiten fails the word.
        Assert.Equal(new[] { "Alpen lang" }, Find("km>=100 alpen"));
        // 99,5 is read as 99.5, so only the 50 km route lies below it.
        Assert.Equal(new[] { "Alpen kurz" }, Find("distance<99,5"));   // decimal comma
        // The expected order is alphabetical, not the insertion order (lang, kurz, Dolomiten), so
        // Query must return rows sorted by name.
        Assert.Equal(new[] { "Alpen kurz", "Alpen lang", "Dolomiten" }, Find("alpen or dolomiten"));
        // A negated tag keeps rows that carry no tags at all.
        Assert.Equal(new[] { "Alpen kurz", "Dolomiten" }, Find("tag!=nass"));
    }
}
