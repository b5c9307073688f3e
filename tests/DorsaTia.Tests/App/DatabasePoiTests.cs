/*
 * Integration tests that drive the app's view models against a throwaway data folder.
 * AppDataSandbox points HOME, XDG_CONFIG_HOME and the data-folder variable at a temp root, loads
 * settings, builds the main view model and, unless told not to, creates the tour database and
 * attaches it. Dispose puts the variables back and deletes the root. The tests load one GPX tour,
 * import and export POIs, run a backup and a restore, search the database and store a vehicle. The
 * tests change process-wide environment variables, so they sit in one xUnit collection, whose
 * tests run one after another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using DorsaTia.App.Helpers;
using DorsaTia.App.Localization;
using DorsaTia.App.Platform;
using DorsaTia.App.Services.Database;
using DorsaTia.App.Services.Garage;
using DorsaTia.App.Services.Pois;
using DorsaTia.App.ViewModels;
using DorsaTia.App.ViewModels.Database;
using DorsaTia.App.ViewModels.Garage;
using DorsaTia.App.ViewModels.Pois;
using DorsaTia.Core.Models;
using DorsaTia.Core.Services;
using DorsaTia.Data;
using DorsaTia.Data.Backup;
using DorsaTia.Data.Entities;
using DorsaTia.Data.Search;
using DorsaTia.Tests.Data;
using Microsoft.Data.Sqlite;
using Xunit;

namespace DorsaTia.Tests.App;

/// <summary>
/// Temp data folder, temp HOME (the platform app-data folder), the settings file where App puts it,
/// the main view model and, on request, the tour database joined to it as App does at startup.
/// </summary>
internal sealed class AppDataSandbox : IDisposable
{
    /// <summary>
    /// The variables the constructor overwrites; their earlier values are saved first so that
    /// Dispose can restore them.
    /// </summary>
    private static readonly string[] EnvNames = { "HOME", "XDG_CONFIG_HOME", TdPaths.DataFolderEnvironmentVariable };
    /// <summary>
    /// A null value stands for a variable that was unset; setting it back to null in Dispose
    /// removes it again.
    /// </summary>
    private readonly Dictionary<string, string?> _oldEnv = new();

    /// <summary>
    /// A GUID in "N" format (32 hex digits) gives every sandbox its own root, so runs never share
    /// files.
    /// </summary>
    public string Root { get; } = Path.Combine(Path.GetTempPath(), "dorsatia-app-" + Guid.NewGuid().ToString("N"));
    public string SettingsPath { get; }
    public JsonSettingsService Settings { get; }
    public MainWindowViewModel Main { get; }
    public TdDatabase? Db { get; }

    /// <summary>
    /// The variables and folder overrides are set before the platform service is asked for a
    /// folder, so every path worked out afterwards already sees the sandbox.
    /// </summary>
    public AppDataSandbox(bool withDatabase = true)
    {
        foreach (string name in EnvNames) _oldEnv[name] = Environment.GetEnvironmentVariable(name);
        Environment.SetEnvironmentVariable("HOME", Path.Combine(Root, "home"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "home", ".config"));
        Environment.SetEnvironmentVariable(TdPaths.DataFolderEnvironmentVariable, Path.Combine(Root, "data"));
        TdPaths.OverrideDataFolder(Path.Combine(Root, "data"));
        // TdbLocations is given the same app-data folder that the platform service reports, so
        // both use one place under the temp root.
        string appData = new DesktopPlatformService().GetAppDataFolder();
        TdbLocations.OverrideAppDataFolder(appData);

        // Settings are loaded before the main view model is built, so it starts from the sandbox's
        // settings file.
        SettingsPath = Path.Combine(appData, "settings.json");
        Settings = new JsonSettingsService(SettingsPath);
        Settings.Load();
        Main = new MainWindowViewModel(Settings, new NominatimGeocodingService());
        // Without a database, Db stays null and the main view model has no database attached; the
        // garage test only needs settings.
        if (!withDatabase) return;
        Db = new TdDatabase();
        // Keys are looked up in the current localization and fall back to the English default POI
        // name; the app version passed in is a fixed string.
        Db.EnsureCreated(
            localize: key => Loc.Instance.TryGet(key) ?? DefaultPoiData.EnglishName(key),
            copyDefaultIcon: PoiIcons.EnsureBundledIcon,
            appVersion: "8.0.0");
        Main.InitializeDatabase(Db);
    }

    /// <summary>
    /// Writes text to Root/in/name, creating the folder, and returns the path; a file that already
    /// has the name is overwritten.
    /// </summary>
    public string WriteFile(string name, string text)
    {
        string path = Path.Combine(Root, "in", name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>
    /// Polls done every 25 ms. It checks done first, so a condition that already holds returns
    /// without waiting. Once the deadline passes (20 s by default), the assert fails the test.
    /// </summary>
    public static async Task Until(Func<bool> done, int seconds = 20)
    {
        for (var end = DateTime.UtcNow.AddSeconds(seconds); !done(); await Task.Delay(25))
            Assert.True(DateTime.UtcNow < end, "timed out");
    }

    public void Dispose()
    {
        // Pooled SQLite connections can keep the database file open and block the delete below, so
        // the pools are cleared first.
        SqliteConnection.ClearAllPools();
        foreach (var (name, value) in _oldEnv) Environment.SetEnvironmentVariable(name, value);
        // Cleanup errors are swallowed so that a leftover temp folder does not fail a test that
        // passed.
        try { Directory.Delete(Root, recursive: true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }
}

[Collection(DataFolderCollection.Name)]
public sealed class DatabasePoiTests
{
    /// <summary>
    /// One route with three points and the tag "#alpen", and one track with four timed points
    /// tagged "alpen regen" without '#'. The tests below check these counts and tags.
    /// </summary>
    internal const string TourGpx = """
        <?xml version="1.0" encoding="utf-8"?>
        <gpx version="1.1" creator="apptests" xmlns="http://www.topografix.com/GPX/1/1"
             xmlns:app="http://www.routeplanner.example/xmlschemas/AppExtensions/v1">
          <rte><name>Passrunde</name>
            <extensions><app:Route><app:HashTags>#alpen</app:HashTags></app:Route></extensions>
            <rtept lat="46.50" lon="10.40"><name>Bormio</name></rtept>
            <rtept lat="46.5286" lon="10.4531"><name>Stelvio</name></rtept>
            <rtept lat="46.62" lon="10.58"><name>Prad</name></rtept>
          </rte>
          <trk><name>Heimweg</name>
            <extensions><app:Track><app:HashTags>alpen regen</app:HashTags></app:Track></extensions>
            <trkseg>
              <trkpt lat="46.50" lon="10.40"><ele>1200</ele><time>2024-05-01T08:00:00Z</time></trkpt>
              <trkpt lat="46.52" lon="10.42"><ele>1500</ele><time>2024-05-01T08:06:00Z</time></trkpt>
              <trkpt lat="46.54" lon="10.44"><ele>1900</ele><time>2024-05-01T08:12:00Z</time></trkpt>
              <trkpt lat="46.56" lon="10.46"><ele>1700</ele><time>2024-05-01T08:18:00Z</time></trkpt>
            </trkseg>
          </trk>
        </gpx>
        """;

    /// <summary>
    /// The same track added twice gives SkippedDuplicate the second time. Route search by
    /// lower-case "passrunde" finds "Passrunde". Track search uses the tag syntax "tag=regen".
    /// </summary>
    [AvaloniaFact]
    public void SavedRouteAndTrackAreFoundBySearchAndInTheirHashTagFolder()
    {
        using var s = new AppDataSandbox();
        s.Main.LoadGpxFromFile(s.WriteFile("tour.gpx", TourGpx));
        RouteItemViewModel track = Assert.Single(s.Main.TrackList.Items);
        RouteItemViewModel route = Assert.Single(s.Main.RoutesList.Items);

        GpxDatabaseService gpx = s.Main.GpxDatabase!;
        Assert.Equal(AddToDatabaseResult.Added, gpx.AddTrack(track));
        Assert.Equal(AddToDatabaseResult.Added, gpx.AddRouteWithAction(route, AddRouteToDatabaseAction.InsertDefault));
        Assert.Equal(AddToDatabaseResult.SkippedDuplicate, gpx.AddTrack(track));

        DatabaseViewModel db = s.Main.DatabaseVm!;
        db.SelectedCategory = DatabaseCategory.Routes;
        db.SearchParameters = "passrunde";
        db.StartSearchCommand.Execute(null);
        Assert.Equal("Passrunde", Assert.Single(db.Routes).Item.Name);
        db.SelectedCategory = DatabaseCategory.Tracks;
        db.SearchParameters = "tag=regen";
        db.StartSearchCommand.Execute(null);
        GpxItemRow row = Assert.Single(db.Tracks);
        Assert.Equal("Heimweg", row.Item.Name);
        // The stored attachment holds the track itself.
        Assert.Equal(4, Assert.Single(GpxDatabaseService.ReadGpx(row.Item).Tracks).Segments[0].TrackPoints.Count);

        // The "#alpen" folder holds both the route and the track, and "#regen" holds only the
        // track, although the track's tags carry no '#'.
        var folders = s.Main.SmartFoldersVm!;
        folders.SelectFolderByName("#alpen");
        Assert.Equal(new[] { "Heimweg", "Passrunde" }, folders.SelectedFolder!.Items.Select(i => i.Name).OrderBy(n => n));
        folders.SelectFolderByName("#regen");
        Assert.Equal("Heimweg", Assert.Single(folders.SelectedFolder!.Items).Name);
    }

    [AvaloniaFact]
    public void BackupChosenInTheOptionsDialogRestoresTheSavedRoute()
    {
        using var s = new AppDataSandbox();
        s.Main.LoadGpxFromFile(s.WriteFile("tour.gpx", TourGpx));
        s.Main.GpxDatabase!.AddRouteWithAction(s.Main.RoutesList.Items[0], AddRouteToDatabaseAction.InsertDefault);
        // A saved setting is in place before the backup, so the restore can be checked to bring
        // back the settings JSON.
        s.Settings.Set("StrokeThickness", 9);
        s.Settings.Save();

        var backup = BackupOptionsDialogViewModel.ForBackup(TdbBackupWriter.Inspect(s.Db!));
        Assert.True(backup.CanCommit);
        // The database components must be both mandatory and selected in the backup dialog.
        Assert.All(backup.Components.Where(c => TdbRestoreRunner.IsDatabaseComponent(c.Component)),
            c => Assert.True(c.IsMandatory && c.IsSelected));
        string tdb = Path.Combine(s.Root, "out", "DorsaTia.tdb");
        TdbBackupWriter.Create(s.Db!, tdb, backup.SelectedOptionalComponents);

        // All routes are deleted, so the route found afterwards can only come from the restore.
        s.Db!.Routes.DeleteAll();
        var restore = BackupOptionsDialogViewModel.ForRestore(TdbRestoreRunner.ReadManifest(tdb));
        Assert.True(restore.CanCommit);
        RestoreResult result = TdbRestoreRunner.Restore(s.Db, tdb, new HashSet<TdbComponent>(restore.SelectedComponents));

        Assert.True(result.Success, result.Error);
        Assert.Contains("StrokeThickness", result.RestoredSettingsJson);
        DatabaseViewModel db = s.Main.DatabaseVm!;
        db.SelectedCategory = DatabaseCategory.Routes;
        // RefreshView reloads the routes list from the database after the restore.
        db.RefreshView();
        GpxItemRow row = Assert.Single(db.Routes);
        Assert.Equal("Passrunde", row.Item.Name);
        Assert.Equal(3, Assert.Single(GpxDatabaseService.ReadGpx(row.Item).Routes).RoutePoints.Count);
    }

    [AvaloniaFact]
    public async Task PoisFromCsvAndGpxFilesLandInTheDatabase()
    {
        using var s = new AppDataSandbox();
        // Each CSV line holds latitude, longitude, elevation and name. Of the two GPX waypoints,
        // only the first has an elevation.
        string csv = s.WriteFile("passes.csv", "46.5286,10.4531,2757,Stilfser Joch\n46.3536,10.4878,2621,Gaviapass\n");
        string gpx = s.WriteFile("huts.gpx", """
            <gpx version="1.1" creator="apptests" xmlns="http://www.topografix.com/GPX/1/1">
              <wpt lat="46.6167" lon="10.6833"><ele>2188</ele><name>Berghaus Stilfserjoch</name></wpt>
              <wpt lat="47.0742" lon="12.6947"><name>Hochtor</name></wpt>
            </gpx>
            """);

        foreach (string file in new[] { csv, gpx })
        {
            var import = new PoiImportViewModel(s.Main, new[] { file });
            // The preview fills in the background, so the test waits for both rows before it
            // starts the import.
            await AppDataSandbox.Until(() => import.PoiPreview.Count == 2);
            await import.StartImportCommand.ExecuteAsync(null);
            Assert.Equal(2, import.ImportedCount);
        }

        var pois = s.Db!.Pois.GetAll().ToDictionary(p => p.Name!);
        Assert.Equal(new[] { "Berghaus Stilfserjoch", "Gaviapass", "Hochtor", "Stilfser Joch" }, pois.Keys.OrderBy(n => n));
        Assert.Equal(2757, pois["Stilfser Joch"].Elevation);
        // Longitude is compared to six decimal places.
        Assert.Equal(12.6947, pois["Hochtor"].Longitude!.Value, 6);

        DatabaseViewModel db = s.Main.DatabaseVm!;
        db.SelectedCategory = DatabaseCategory.POIs;
        db.SearchParameters = "stilfser";
        db.StartSearchCommand.Execute(null);
        // "stilfser" matches inside both "Stilfser Joch" and "Berghaus Stilfserjoch", whatever the
        // case.
        Assert.Equal(new[] { "Berghaus Stilfserjoch", "Stilfser Joch" }, db.Pois.Select(p => p.Poi.Name).OrderBy(n => n));
    }

    [AvaloniaFact]
    public void ExportSelectedPoisWaitsForASelection()
    {
        using var s = new AppDataSandbox();
        s.Db!.Pois.Insert(new POI { Name = "Stilfser Joch", Latitude = 46.5286, Longitude = 10.4531 });
        DatabaseViewModel db = s.Main.DatabaseVm!;
        db.SelectedCategory = DatabaseCategory.POIs;
        db.StartSearchCommand.Execute(null);

        // Listed but none selected: nothing to export.
        Assert.False(db.ExportPoisCommand.CanExecute(null));
        // Selecting every listed POI is what enables the export command.
        db.SetSelection(DatabaseCategory.POIs, db.Pois);
        Assert.True(db.ExportPoisCommand.CanExecute(null));
    }

    [Fact]
    public void CsvPointColumnSplitsAtTheDelimiterAndWholeNumberPointsAreRead()
    {
        // With ';' as the delimiter, the quoted POINT splits into its two numbers, longitude
        // first. With ',' the quoted whole-number "POINT (10 46)" stays one field. An empty field
        // between two ';' is kept as "".
        Assert.Equal(new[] { "10.4531", "46.5286", "Stilfser Joch" }, CsvPoiParser.ParseRecord("\"POINT (10.4531 46.5286)\";Stilfser Joch", ';'));
        Assert.Equal(new[] { "POINT (10 46)", "Stilfser Joch", "46.5286", "10.4531" }, CsvPoiParser.ParseRecord("\"POINT (10 46)\",Stilfser Joch,46.5286,10.4531", ','));
        Assert.Equal(new[] { "-3.7038", "40.4168", "", "Madrid" }, CsvPoiParser.ParseRecord("\"POINT (-3.7038 40.4168)\";;Madrid", ';'));
    }

    [Fact]
    public void CsvRecordsAroundABlankLineStayApart()
    {
        // A blank line between two rows does not merge them: the names stay at index 3 of two
        // separate records.
        var records = new CsvPoiParser().ParseRecords(new[] { "46.5286,10.4531,2757,Stilfser Joch", "", "46.3536,10.4878,2621,Gaviapass" });
        Assert.Equal(new[] { "Stilfser Joch", "Gaviapass" }, records.Select(r => r[3]));
    }

    [Fact]
    public void CsvRowBeforeAWholeNumberRowKeepsItsLastField()
    {
        // A row of three fields followed by a row of whole numbers keeps "Stilfser Joch" as its
        // own last field.
        var records = new CsvPoiParser().ParseRecords(new[] { "46.5286,10.4531,Stilfser Joch", "46,10,Gaviapass" });
        Assert.Equal(new[] { "46.5286", "10.4531", "Stilfser Joch" }, records[0]);
    }

    [AvaloniaFact]
    public async Task EmptyOrColumnlessCsvGivesTheImportMessages()
    {
        using var s = new AppDataSandbox();
        var messages = new List<string>();
        // The first file is empty; the second has a header and a row but no coordinate columns.
        foreach (string text in new[] { "", "Name;Ort\nStelvio;Bormio\n" })
        {
            var import = new PoiImportViewModel(s.Main)
            {
                ShowMessageAsync = m => { messages.Add(m); return Task.CompletedTask; }
            };
            import.AddFiles(new[] { s.WriteFile(Guid.NewGuid() + ".csv", text) });
            // The message arrives in the background, so the test waits for it and for the import
            // to stop being busy.
            await AppDataSandbox.Until(() => messages.Count > 0 && !import.IsBusy);
            Assert.Empty(import.PoiPreview);
            Assert.False(import.StartImportCommand.CanExecute(null));
        }

        // The empty file yields the CSV-empty message; the header-only file yields a message that
        // starts with the mandatory-properties text.
        Assert.Equal(Loc.Instance["Poi_Error_CSVFileEmpty"], messages[0]);
        Assert.StartsWith(Loc.Instance["Poi_Text_MandatoryOfProperties"], messages[1]);
        Assert.Equal(0, s.Db!.Pois.Count());
    }

    [AvaloniaFact]
    public async Task PoisExportedAsGarminGpiComeBackFromTheGpiImport()
    {
        using var s = new AppDataSandbox();
        TdDatabase data = s.Db!;
        // The category is created or reused by name.
        int category = data.PoiCategories.GetOrAdd("Pässe").Id;
        // The "Photo" type must already exist once EnsureCreated has run; the test gives it to
        // only one of the two POIs.
        int photo = data.PoiTypes.FindByName("Photo")!.Id;
        data.Pois.Insert(new POI { Name = "Stilfser Joch", Latitude = 46.5286, Longitude = 10.4531, POICategoryId = category, POITypeId = photo, HashTags = "#pass" });
        data.Pois.Insert(new POI { Name = "Großglockner", Latitude = 47.0742, Longitude = 12.6947, POICategoryId = category, Phone = "+43 4824 2212" });
        string outDir = Path.Combine(s.Root, "gpi");

        var export = new PoiExportViewModel(s.Main, data.Pois.GetAll());
        // Picks the GPI export procedure from the list the view model offers.
        export.ExportProcedure = export.ExportProcedures.Single(p => p.Kind == PoiExportProcedureKind.Gpi);
        export.PoiExportDirectory = outDir;
        await export.ExportPoisCommand.ExecuteAsync(null);
        // Exactly one .gpi file must come out of the export.
        string gpi = Assert.Single(Directory.GetFiles(outDir, "*.gpi"));

        // All POIs are deleted, so what comes back can only come from the GPI import.
        data.Pois.DeleteAll();
        var import = new PoiImportViewModel(s.Main, new[] { gpi });
        // The import detects the GPI file type from the file it is given.
        Assert.Equal(PoiImportFileType.GPI, import.FileType);
        await AppDataSandbox.Until(() => import.PoiPreview.Count == 2);
        await import.StartImportCommand.ExecuteAsync(null);

        var back = data.Pois.GetAll().ToDictionary(p => p.Name!);
        Assert.Equal(new[] { "Großglockner", "Stilfser Joch" }, back.Keys.OrderBy(n => n));
        // Coordinates after the GPI round trip are compared to four decimal places only.
        Assert.Equal(46.5286, back["Stilfser Joch"].Latitude!.Value, 4);
        Assert.Equal(10.4531, back["Stilfser Joch"].Longitude!.Value, 4);
        Assert.Equal("Pässe", back["Stilfser Joch"].POICategory?.Name);
        Assert.Equal("Photo", back["Stilfser Joch"].POIType?.Name);
        Assert.Equal("#pass", back["Stilfser Joch"].HashTags);
        Assert.Equal("+43 4824 2212", back["Großglockner"].Phone);
    }

    [AvaloniaFact]
    public void VehicleAddedInTheEditDialogIsInTheGarageAfterReload()
    {
        using var s = new AppDataSandbox(withDatabase: false);
        var garage = new GarageService(s.Settings);
        garage.Load();
        // The count after Load is the baseline, so the test does not rely on how many vehicles a
        // fresh settings file holds.
        int before = garage.Vehicles.Count;

        var vehicle = new Vehicle { DisplayName = Loc.Instance["Veh_NewVehicleName"], VehicleType = VehicleTypeEnum.Car, FuelType = FuelTypeEnum.Gasoline };
        // The dialog edits edit.Item; ApplyTo writes the edited values back onto vehicle before it
        // is added.
        var edit = new VehicleEditViewModel(vehicle);
        edit.Item.DisplayName = "Ténéré 700";
        edit.Item.TankCapacity = 16;
        edit.ApplyTo(vehicle);
        garage.Add(vehicle);

        // A second GarageService over the same settings service must list one more vehicle, and
        // finds the new one by its GUID with the edited values.
        var reloaded = new GarageService(s.Settings);
        reloaded.Load();
        Assert.Equal(before + 1, reloaded.Vehicles.Count);
        Vehicle back = Assert.Single(reloaded.Vehicles, v => v.GUID == vehicle.GUID);
        Assert.Equal("Ténéré 700", back.DisplayName);
        Assert.Equal(16, back.TankCapacity);
        Assert.Equal(VehicleTypeEnum.Car, back.VehicleType);
    }
}
