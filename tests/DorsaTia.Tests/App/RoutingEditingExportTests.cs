/*
 * Drives the main view model that the real start builds, the way its window would. The tests open
 * a GPX file into the route and track lists, calculate straight-line routes from clicked points
 * and meet the paid-router block of the free edition. They also edit a route point, close the
 * location search, export through two profiles and check the status texts for bad input. Each test
 * but the location-search one starts a fresh sandboxed program and disposes it through using.
 * OpenSample writes the shared sample into that sandbox and loads it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using DorsaTia.App.Localization;
using DorsaTia.App.ViewModels;
using DorsaTia.App.ViewModels.RouteEditor;
using DorsaTia.Core.Export;
using DorsaTia.Core.Gpx;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;
using DorsaTia.Core.Services;
using DorsaTia.Tests.Data;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DorsaTia.Tests.App;

/// <summary>
/// Opening, routing, route editing, location search, export and input errors through the main view model the start
/// builds (see <see cref="RealStart"/>).
/// </summary>
[Collection(DataFolderCollection.Name)]
public sealed class RoutingEditingExportTests
{
    /// <summary>
    /// One route of three named points with elevations, plus one track of three points running from
    /// the route's end back to its middle point; the route's first point (lat 47.5, lon 11.1) is
    /// what the ITN check reads.
    /// </summary>
    private const string Gpx = """
        <?xml version="1.0" encoding="UTF-8"?>
        <gpx version="1.1" creator="test" xmlns="http://www.topografix.com/GPX/1/1">
          <rte><name>Alpenrunde</name>
            <rtept lat="47.5000" lon="11.1000"><ele>700</ele><name>Start</name></rtept>
            <rtept lat="47.4000" lon="11.3000"><ele>900</ele><name>Via</name></rtept>
            <rtept lat="47.3000" lon="11.5000"><ele>800</ele><name>Ziel</name></rtept>
          </rte>
          <trk><name>Heimweg</name><trkseg>
            <trkpt lat="47.3000" lon="11.5000"><ele>800</ele></trkpt>
            <trkpt lat="47.3500" lon="11.4000"><ele>820</ele></trkpt>
            <trkpt lat="47.4000" lon="11.3000"><ele>900</ele></trkpt>
          </trkseg></trk>
        </gpx>
        """;

    /// <summary>
    /// The file goes below the sandbox root, which the start's Dispose deletes; Assert.Single fails
    /// unless loading adds exactly one route, so callers always get that route.
    /// </summary>
    private static RouteItemViewModel OpenSample(RealStart start)
    {
        string path = Path.Combine(start.Sandbox.Root, "Alpenrunde.gpx");
        File.WriteAllText(path, Gpx);
        start.Vm.LoadGpxFromFile(path);
        return Assert.Single(start.Vm.RoutesList.Items);
    }

    [AvaloniaFact]
    public async Task OpenedGpxShowsItsRouteAndTrackInTheLists()
    {
        using var start = await RealStart.RunAsync();
        var route = OpenSample(start);

        var track = Assert.Single(start.Vm.TrackList.Items);
        Assert.Equal("Alpenrunde", route.Name);
        Assert.Equal("Heimweg", track.Name);
        Assert.Equal(3, route.SourceRoute.RoutePoints.Count);
        Assert.Equal(3, track.Points.Count);
        // The track of the file becomes the selection, so the map and profile show it.
        Assert.Same(track, start.Vm.TrackList.SelectedItem);
        Assert.Contains(Path.Combine(start.Sandbox.Root, "Alpenrunde.gpx"), start.Vm.LoadedFilePaths);
    }

    [AvaloniaFact]
    public async Task CrowFliesCalculatesARouteThroughThreeClickedPoints()
    {
        using var start = await RealStart.RunAsync();
        var vm = start.Vm;
        // Single throws unless exactly one provider has this name.
        vm.Routing.SelectedProvider = vm.Routing.Providers.Single(p => p.Name == "CrowFlies");

        // Route editing is switched on first; the points are then handed straight to the map view
        // model's click handler, not through the pointer path MapClickTests covers.
        vm.Map.ToggleRouteEditCommand.Execute(null);
        GeoLocation a = new(48.00, 11.00), b = new(48.05, 11.10), c = new(48.10, 11.00);
        foreach (var click in new[] { a, b, c }) vm.Map.OnMapClicked(click);
        await vm.CalculateRouteCommand.ExecuteAsync(null);

        var calculated = Assert.Single(vm.RoutesList.Items);
        // The new route is the only list item and also becomes the selection.
        Assert.Same(calculated, vm.RoutesList.SelectedItem);
        var pts = calculated.SourceRoute.RoutePoints;
        Assert.Equal((a.Latitude, a.Longitude), (pts[0].Latitude, pts[0].Longitude));
        Assert.Equal((c.Latitude, c.Longitude), (pts[^1].Latitude, pts[^1].Longitude));
        // Only the ends are pinned to positions; b only has to appear somewhere, so the check
        // holds whatever other points the route carries between the ends.
        Assert.Contains(pts, p => p.Latitude == b.Latitude && p.Longitude == b.Longitude);
        // 2 legs of about 9.1 and 13.4 km, straight lines
        Assert.InRange(calculated.DistanceKm, a.DistanceTo(b) / 1000 + b.DistanceTo(c) / 1000 - 0.01,
            a.DistanceTo(b) / 1000 + b.DistanceTo(c) / 1000 + 0.01);
    }

    [AvaloniaFact]
    public async Task ProRouterInTheFreeEditionGivesTheProNoticeAndNoRoute()
    {
        using var start = await RealStart.RunAsync();
        var vm = start.Vm;
        // The sandbox has no licence, so this is the free edition.
        vm.Routing.SelectedProvider = vm.Routing.Providers.Single(p => p.Name == "HERE");
        bool notice = false;
        // The handler only records that the event was raised at all.
        vm.Routing.ProRechnenGesperrt += () => notice = true;

        vm.Map.ToggleRouteEditCommand.Execute(null);
        vm.Map.OnMapClicked(new GeoLocation(48.0, 11.0));
        vm.Map.OnMapClicked(new GeoLocation(48.1, 11.1));
        await vm.CalculateRouteCommand.ExecuteAsync(null);

        Assert.True(notice);
        // The expected text is looked up through Loc, so the check holds in whatever UI culture
        // the start chose.
        Assert.Equal(Loc.Instance["Premium_RoutingMessage"], vm.Routing.RoutingStatus);
        Assert.Empty(vm.RoutesList.Items);
    }

    [AvaloniaFact]
    public async Task RoutePointEditedInTheRouteEditorChangesTheRoute()
    {
        using var start = await RealStart.RunAsync();
        var route = OpenSample(start);
        // The route must be the selection before OpenEditor, which loads the selected route into
        // RouteEditor.
        start.Vm.RoutesList.SelectedItem = route;
        start.Vm.OpenEditor();

        // Row 1 is the sample's middle point, named "Via" in the file.
        var row = start.Vm.RouteEditor.Route.RoutePoints[1];
        row.Name = "Kesselberg";
        row.Latitude = 47.45;

        var source = route.SourceRoute.RoutePoints[1];
        // The editor works on the very SourceRoute object of the list item, so the row setters
        // above write straight into it.
        Assert.Same(route.SourceRoute, start.Vm.RouteEditor.Route.SourceRoute);
        Assert.Equal("Kesselberg", source.Name);
        Assert.Equal(47.45, source.Latitude);
    }

    [AvaloniaFact]
    public void LocationSearchClosedWithoutEditsWritesTheSelectedResult()
    {
        // Built on its own without a started program; only the point and the search view model
        // take part.
        var point = new EditGpxRoutePointViewModel(new GpxRoutePoint { Latitude = 47.5, Longitude = 11.1 }, 1, "", (0, 0, 0));
        var search = new LocationSearchViewModel(new NominatimGeocodingService(), 47.5, 11.1);
        search.AttachRoute(new[] { point }, point, "Kochel");
        // Results are put into Locations by hand instead of being searched for.
        search.Locations.Add(new LocationResult("Kochel am See", 47.65, 11.37));
        search.Locations.Add(new LocationResult("Kesselberg", 47.62, 11.35));
        // Selects the second result, so the point should move from 47.5 to 47.62 and take the name
        // Kesselberg rather than Kochel.
        search.SelectedLocation = search.Locations[1];

        // Closing with no edits in the dialog's own fields writes the selected result into the
        // attached point.
        search.CloseDialogCommand.Execute(null);
        Assert.Equal("Kesselberg", point.Name);
        Assert.Equal(47.62, point.Latitude);
    }

    [AvaloniaFact]
    public async Task RouteExportsAsGpxAndItnToAFolderAndTheGpxOpensAgain()
    {
        using var start = await RealStart.RunAsync();
        var route = OpenSample(start);
        string folder = Directory.CreateDirectory(Path.Combine(start.Sandbox.Root, "export")).FullName;

        // A new user's profiles, made in the export profile editor; the export window lists them.
        var store = DorsaTia.App.App.Services.GetRequiredService<ExportProfileStore>();
        // The editor writes to the store the start registered, so the options view model built
        // from store.Profiles sees both new profiles.
        var editor = new ExportProfilesEditorViewModel(store, "en-US");
        editor.AddWithProvider("GPX", ExportRouteProviderType.GenericGPX);
        editor.AddWithProvider("TomTom", ExportRouteProviderType.TomTomITN);
        var options = new ExportRouteOptionsViewModel(store.Profiles);
        Assert.Equal(2, options.Profiles.Count);

        var written = new System.Collections.Generic.List<string>();
        // Profiles are taken in store order, GPX then TomTom, which the expected extensions "gpx",
        // "itn" and the indexes into written rely on.
        foreach (var profile in options.Profiles.ToList())
        {
            options.SelectedProfile = profile;
            Assert.True(options.IsExportAllowed);
            Assert.True(ExportFormatRegistry.IsSupported(profile.ExportRouteFormat));
            // As ExportRouteWindow.BuildExportInput/GenerateAsync hand the route to the engine
            var input = new RouteExportInput(route.Name, route.SourceRoute, route.SourceTrack, route.Points, route.Waypoints)
            {
                Pois = start.Vm.LoadedPois,
                RoutingProfile = start.Vm.Routing.SelectedRoutingProfile,
                RoutingProfiles = start.Vm.Routing.Profiles,
            };
            // The result carries the file bytes and an extension without a dot.
            var result = await ExportRouteEngine.ExportAsync(profile, input, null, "en-US");
            // With an empty prefix the GPX file would be "Alpenrunde.gpx" in the export folder.
            string file = Path.Combine(folder, profile.ExportFilenamePrefix + route.Name + "." + result.Extension);
            await File.WriteAllBytesAsync(file, result.Content);
            written.Add(file);
        }

        Assert.Equal(new[] { "gpx", "itn" }, written.Select(f => Path.GetExtension(f).TrimStart('.')));
        // Decoded as UTF-8 with a leading byte-order mark dropped, so StartsWith sees the first
        // record itself.
        string itn = Encoding.UTF8.GetString(File.ReadAllBytes(written[1])).TrimStart('\uFEFF');
        // Three lines holding '|', one for each route point of the sample.
        Assert.Equal(3, itn.Split('\n', StringSplitOptions.RemoveEmptyEntries).Count(l => l.Contains('|')));
        // Longitude comes first, times 100000: 11.1 gives 1110000 and 47.5 gives 4750000, the
        // sample's first route point.
        Assert.StartsWith("1110000|4750000|", itn);

        // Reopening the exported GPX appends a second route; its point coordinates must equal the
        // original's, in order.
        start.Vm.LoadGpxFromFile(written[0]);
        var again = start.Vm.RoutesList.Items[^1];
        Assert.Equal(2, start.Vm.RoutesList.Items.Count);
        Assert.Equal(route.SourceRoute.RoutePoints.Select(p => (p.Latitude, p.Longitude)),
            again.SourceRoute.RoutePoints.Select(p => (p.Latitude, p.Longitude)));
    }

    [AvaloniaFact]
    public async Task WrongInputGivesItsMessage()
    {
        using var start = await RealStart.RunAsync();
        var vm = start.Vm;

        // An empty file: the loading error names the file, nothing is added.
        string empty = Path.Combine(start.Sandbox.Root, "leer.gpx");
        // An empty file is not valid GPX, so loading must fail.
        File.WriteAllText(empty, "");
        vm.LoadGpxFromFile(empty);
        // The expected prefix uses the file name and an empty detail with trailing whitespace
        // trimmed, so whatever error detail the program appends still matches.
        Assert.StartsWith(string.Format(Loc.Instance["Mvm_ErrorLoading"], "leer.gpx", "").TrimEnd(), vm.StatusText);
        Assert.Empty(vm.RoutesList.Items);

        // One clicked point is no route.
        vm.Routing.SelectedProvider = vm.Routing.Providers.Single(p => p.Name == "CrowFlies");
        vm.Map.ToggleRouteEditCommand.Execute(null);
        // A single clicked point; the failed load above added no route either.
        vm.Map.OnMapClicked(new GeoLocation(48.0, 11.0));
        await vm.CalculateRouteCommand.ExecuteAsync(null);
        Assert.Equal(Loc.Instance["Mvm_PlaceTwoWaypoints"], vm.StatusText);

        // A route of one point cannot be recalculated.
        string one = Path.Combine(start.Sandbox.Root, "eins.gpx");
        // A valid GPX whose one route has a single point, so loading succeeds and Assert.Single
        // finds it.
        File.WriteAllText(one, """<?xml version="1.0"?><gpx version="1.1" xmlns="http://www.topografix.com/GPX/1/1"><rte><name>Eins</name><rtept lat="47.5" lon="11.1"><ele>700</ele></rtept></rte></gpx>""");
        vm.LoadGpxFromFile(one);
        vm.RoutesList.SelectedItem = Assert.Single(vm.RoutesList.Items);
        // Recalculation of the selected route needs at least two points and stops with the status
        // text instead.
        await vm.CalculateCurrentRouteCommand.ExecuteAsync(null);
        Assert.Equal(Loc.Instance["Mvm_RouteTooFewPoints"], vm.StatusText);
    }
}
