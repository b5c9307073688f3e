/*
 * Runs the program through RealStart and checks routing profiles, file import and recent files,
 * undo of route point edits, export profile editing and the hotel dock. Most checks drive real
 * windows: buttons are clicked through RealStart.Click, windows are awaited with WindowOf, and
 * combo box contents are read from their opened drop-downs with ItemTexts. Each test gets a fresh
 * sandboxed start disposed at its end. The hotel test changes the shared user-profile mode and
 * puts it back in finally. The undo test calls Pause after each edit so every edit becomes its own
 * version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Avalonia.VisualTree;
using DorsaTia.App.Localization;
using DorsaTia.App.ViewModels;
using DorsaTia.App.ViewModels.Pois;
using DorsaTia.App.Views;
using DorsaTia.App.Views.Pois;
using DorsaTia.Core.Export;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;
using DorsaTia.Tests.Data;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DorsaTia.Tests.App;

/// <summary>
/// Routing profiles, file import and recent files, route point undo, export profiles and the hotel dock through the
/// program's real start (see <see cref="RealStart"/>).
/// </summary>
[Collection(DataFolderCollection.Name)]
public sealed class RoutingImportUndoTests
{
    /// <summary>
    /// The routing types are sorted by enum value before the comparison, so the expected array is
    /// in ascending RoutingTypeEnum order and the order Profiles keeps does not matter.
    /// </summary>
    [AvaloniaFact]
    public async Task NewUserPicksTheFactoryCrowFliesProfileAndGetsARouteThroughThreePoints()
    {
        using var start = await RealStart.RunAsync();
        var vm = start.Vm;
        // One factory profile for each routing type a registered provider calculates.
        Assert.Equal(new[] { RoutingTypeEnum.Azure, RoutingTypeEnum.Here, RoutingTypeEnum.Google, RoutingTypeEnum.GraphHopper, RoutingTypeEnum.AsTheCrowFlies, RoutingTypeEnum.Valhalla },
            vm.Routing.Profiles.Select(p => (RoutingTypeEnum)p.RoutingType).OrderBy(t => t));

        // Choosing the profile, not the provider, picks the router; the route must come out as the
        // straight-line sum.
        vm.Routing.SelectedRoutingProfile = vm.Routing.Profiles.Single(p => p.RoutingType == (int)RoutingTypeEnum.AsTheCrowFlies);
        vm.Map.ToggleRouteEditCommand.Execute(null);
        GeoLocation a = new(48.00, 11.00), b = new(48.05, 11.10), c = new(48.10, 11.00);
        foreach (var click in new[] { a, b, c }) vm.Map.OnMapClicked(click);
        await vm.CalculateRouteCommand.ExecuteAsync(null);

        var route = Assert.Single(vm.RoutesList.Items);
        // Metres summed and divided by 1000, compared to two decimal places in km, so within about
        // 10 m.
        Assert.Equal((a.DistanceTo(b) + b.DistanceTo(c)) / 1000, route.DistanceKm, 2);
    }

    [AvaloniaFact]
    public async Task ProfileOfOwnIsCreatedInTheEditWindow()
    {
        using var start = await RealStart.RunAsync();
        // The profiles list window is shown owned by the main window so the lifetime tracks it and
        // WindowOf can find the edit window it opens.
        var list = new RoutingProfilesWindow(start.Vm.Routing);
        list.Show(start.Main);
        Click(list, "\uE713");   // manage
        Click(list, "\uE710");   // new profile
        // The edit window opens through the dispatcher, so it is awaited rather than looked up at
        // once.
        var edit = await WindowOf<RoutingProfileEditWindow>(start);

        edit.FindControl<TextBox>("NameBox")!.Text = "Meine Luftlinie";
        var providers = edit.FindControl<ComboBox>("ProviderBox")!;
        // The provider box holds RpItem entries; Single picks the one for straight-line routing.
        providers.SelectedItem = providers.Items.OfType<RpItem<RoutingTypeEnum>>().Single(p => p.Value == RoutingTypeEnum.AsTheCrowFlies);
        // A new profile must come with an icon already chosen.
        Assert.NotNull(edit.FindControl<ComboBox>("IconBox")!.SelectedItem);
        RealStart.Click(RealStart.Buttons(edit).Single(b => b.IsDefault));
        // Saving reaches the profile list through the dispatcher, so the list is polled for up to
        // 30 s.
        await RealStart.Until(() => start.Vm.Routing.Profiles.Any(p => p.DisplayName == "Meine Luftlinie"));

        var own = start.Vm.Routing.Profiles.Single(p => p.DisplayName == "Meine Luftlinie");
        Assert.Equal((int)RoutingTypeEnum.AsTheCrowFlies, own.RoutingType);
        // The profile's routing type resolves to the provider named CrowFlies, the same one the
        // other file selects by name.
        Assert.Equal("CrowFlies", start.Vm.Routing.ResolveProviderFor(own)!.Name);
        list.Close();
    }

    [AvaloniaFact]
    public async Task ProfileWhoseProviderCannotRouteShowsWhyInTheStatus()
    {
        using var start = await RealStart.RunAsync();
        var vm = start.Vm;
        // The Valhalla factory profile in the new user's empty sandbox.
        vm.Routing.SelectedRoutingProfile = vm.Routing.Profiles.Single(p => p.RoutingType == (int)RoutingTypeEnum.Valhalla);
        vm.Map.ToggleRouteEditCommand.Execute(null);
        vm.Map.OnMapClicked(new GeoLocation(48.0, 11.0));
        vm.Map.OnMapClicked(new GeoLocation(48.1, 11.1));

        await vm.CalculateRouteCommand.ExecuteAsync(null);

        Assert.Empty(vm.RoutesList.Items);
        // No route is added and the status carries the localized Valhalla text, looked up through
        // Loc.
        Assert.Equal(Loc.Instance["Routing_ValhallaEngineUnavailable"], vm.StatusText);
    }

    [AvaloniaFact]
    public async Task DroppedKmzOpensItsLineAsTrackAndItsPointsForThePoiImport()
    {
        using var start = await RealStart.RunAsync();
        string kmz = Path.Combine(start.Sandbox.Root, "ausflug.kmz");
        // A KMZ is a zip; its single entry doc.kml holds one line and two points, with coordinates
        // in KML's longitude,latitude order.
        using (var zip = ZipFile.Open(kmz, ZipArchiveMode.Create))
        using (var doc = new StreamWriter(zip.CreateEntry("doc.kml").Open()))
            doc.Write("""
                <kml xmlns="http://www.opengis.net/kml/2.2"><Document>
                  <Placemark><name>Linie</name><LineString><coordinates>11.5,48.1 11.6,48.15 11.7,48.2</coordinates></LineString></Placemark>
                  <Placemark><name>Punkt Eins</name><Point><coordinates>11.55,48.12</coordinates></Point></Placemark>
                  <Placemark><name>Punkt Zwei</name><Point><coordinates>11.75,48.21</coordinates></Point></Placemark>
                </Document></kml>
                """);

        // The data object carries the file as a storage item, the form a desktop drop delivers.
        var data = new DataObject();
        // The file as the desktop hands it over in a drop.
        data.Set(DataFormats.Files, new IStorageItem[] { (await start.Main.StorageProvider.TryGetFileFromPathAsync(kmz))! });
        // The drop event is raised on the main window at a fixed point, with no drag gesture
        // before it.
        start.Main.RaiseEvent(new DragEventArgs(DragDrop.DropEvent, data, start.Main, new Point(400, 300), KeyModifiers.None));

        // The points go to the POI import window, and its preview fills later, so the test waits
        // until both show.
        var import = await WindowOf<PoiImportWindow>(start);
        var poiVm = Assert.IsType<PoiImportViewModel>(import.DataContext);
        await RealStart.Until(() => poiVm.PoiPreview.Count == 2);
        Assert.Equal(new[] { "Punkt Eins", "Punkt Zwei" }, poiVm.PoiPreview.Select(p => p.Name));
        // The line's three coordinates become the one track, named after its placemark.
        var track = Assert.Single(start.Vm.TrackList.Items);
        Assert.Equal("Linie", track.Name);
        Assert.Equal(3, track.Points.Count);
        import.Close();
    }

    [AvaloniaFact]
    public async Task GpxOpenedThroughTheOpenPathIsListedInRecentFiles()
    {
        using var start = await RealStart.RunAsync();
        string gpx = Path.Combine(start.Sandbox.Root, "Runde.gpx");
        File.WriteAllText(gpx, Gpx);

        // What the file picker hands on: the chosen paths, grouped by their ending.
        await (Task)typeof(MainWindow).GetMethod("VerteileNachEndungAsync", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)!
            .Invoke(start.Main, new object[] { new List<string> { gpx } })!;

        // One route from the file, its full path first in RecentFiles, and the menu entry shows
        // only the file name.
        Assert.Single(start.Vm.RoutesList.Items);
        Assert.Equal(gpx, start.Vm.RecentFiles.First());
        var recent = start.Main.FindControl<MenuItem>("RecentFilesMenu")!;
        Assert.Equal("Runde.gpx", Assert.IsType<MenuItem>(Assert.Single(recent.Items)).Header);
    }

    [AvaloniaFact]
    public async Task MovedDeletedAndAppendedRoutePointsAreUndoneOneByOne()
    {
        using var start = await RealStart.RunAsync();
        var vm = start.Vm;
        vm.Routing.SelectedRoutingProfile = vm.Routing.Profiles.Single(p => p.RoutingType == (int)RoutingTypeEnum.AsTheCrowFlies);
        string gpx = Path.Combine(start.Sandbox.Root, "Runde.gpx");
        File.WriteAllText(gpx, Gpx);
        vm.LoadGpxFromFile(gpx);
        vm.RoutesList.SelectedItem = vm.RoutesList.Items.Single();
        // Reads the current waypoints of the selected route as latitude and longitude pairs,
        // compared by value.
        List<(double, double)> Waypoints() => vm.RoutesList.SelectedItem!.RealWaypoints.Select(p => (p.Latitude, p.Longitude)).ToList();

        // states holds the waypoints before each edit: the loaded route, after the move, after the
        // delete.
        var states = new List<List<(double, double)>> { Waypoints() };
        // Moves point 1 without looking up a name for the new place.
        await vm.VerschiebeRoutenpunktAsync(1, new GeoLocation(47.45, 11.25), nameAufloesen: false);
        Pause();
        states.Add(Waypoints());
        // The count check below shows this removes one point: 3, then 2 after the delete, then 3
        // after the append.
        await vm.DeleteRoutePointCommand.ExecuteAsync(2);
        Pause();
        states.Add(Waypoints());
        await vm.AppendPointToCurrentRouteAsync(new GeoLocation(47.2, 11.6));
        Pause();
        Assert.Equal(3, Waypoints().Count);

        // Undo runs newest first: the first undo must give states[2] (before the append), then
        // states[1], then states[0], the route as loaded.
        for (int i = states.Count - 1; i >= 0; i--)
        {
            vm.UndoLastChangeCommand.Execute(null);
            Assert.Equal(states[i], Waypoints());
        }
    }

    [AvaloniaFact]
    public async Task NewExportProfileListsItsProvidersByName()
    {
        using var start = await RealStart.RunAsync();
        // The editor works on the export profile store the start registered.
        var editor = new ExportProfilesEditorViewModel(DorsaTia.App.App.Services!.GetRequiredService<ExportProfileStore>(), "en-US");
        var profiles = new ExportProfilesWindow(editor);
        profiles.Show(start.Main);
        Click(profiles, "\uE710");
        var dialog = await WindowOf<ExportProfileEditDialog>(start);

        // The provider names the dialog's drop-down shows.
        var names = ItemTexts(dialog.FindControl<ComboBox>("ProviderBox")!);
        Assert.NotEmpty(names);
        // Only the realized items come back from ItemTexts, so just that many leading names of
        // ProviderOptions are compared, in order.
        Assert.Equal(editor.ProviderOptions.Select(p => p.Name).Take(names.Count), names);
        dialog.Close();
        profiles.Close();
    }

    [AvaloniaFact]
    public async Task HotelDockListsItsFavouritesByName()
    {
        using var start = await RealStart.RunAsync();
        // UserProfileService.Instance outlives this start, so the mode is saved and put back in
        // finally for later tests.
        var mode = DorsaTia.App.Services.UserProfileService.Instance.Mode;
        DorsaTia.App.Services.UserProfileService.Instance.Mode = DorsaTia.App.Services.UserProfileMode.Advanced;
        try
        {
            var show = start.Main.FindControl<MenuItem>("CtxOpenHotelSearch")!;
            // Raises the menu item's click directly, without opening the context menu it belongs
            // to.
            show.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(MenuItem.ClickEvent));
            var dock = start.Main.FindControl<HotelDockView>("HotelDock")!;
            Assert.True(dock.IsVisible);

            var names = ItemTexts(dock.FindControl<ComboBox>("FavoritenListe")!);
            // ItemTexts returns only the containers the opened drop-down realized, so this counts
            // what the drop-down shows, and each must show a non-empty name.
            Assert.Equal(13, names.Count);
            Assert.All(names, n => Assert.False(string.IsNullOrEmpty(n)));
        }
        finally
        {
            DorsaTia.App.Services.UserProfileService.Instance.Mode = mode;
        }
    }

    /// <summary>
    /// Only a route of three named points without elevations or a track, so loading it adds exactly
    /// one route and no track.
    /// </summary>
    private const string Gpx = """
        <?xml version="1.0" encoding="UTF-8"?>
        <gpx version="1.1" creator="test" xmlns="http://www.topografix.com/GPX/1/1">
          <rte><name>Runde</name>
            <rtept lat="47.5000" lon="11.1000"><name>Start</name></rtept>
            <rtept lat="47.4000" lon="11.3000"><name>Via</name></rtept>
            <rtept lat="47.3000" lon="11.5000"><name>Ziel</name></rtept>
          </rte>
        </gpx>
        """;

    /// <summary>The pause a user makes between two edits: the waiting edit becomes its version.</summary>
    private static void Pause() => VersionsManager.Current.FlushPendingEdit();

    /// <summary>
    /// Finds the first visible button whose content is the given glyph; First throws if there is
    /// none.
    /// </summary>
    private static void Click(Window w, string glyph)
        => RealStart.Click(RealStart.Buttons(w).First(b => Equals(b.Content, glyph)));

    /// <summary>
    /// The texts the combo box shows for the items its opened drop-down shows (the first ones of a
    /// long list).
    /// </summary>
    private static List<string?> ItemTexts(ComboBox box)
    {
        // Opening the drop-down makes the combo box create item containers; RunJobs lets that
        // happen before they are read.
        box.IsDropDownOpen = true;
        Dispatcher.UIThread.RunJobs();
        // Containers are read by index until the first one not realized, and each yields the text
        // of its first TextBlock, or null if it has none.
        var texts = Enumerable.Range(0, box.ItemCount).Select(box.ContainerFromIndex).TakeWhile(c => c is not null)
            .Select(c => c!.GetVisualDescendants().OfType<TextBlock>().FirstOrDefault()?.Text)
            .ToList();
        // Closed again so the drop-down does not stay open for later steps of the test.
        box.IsDropDownOpen = false;
        return texts;
    }

    /// <summary>
    /// Waits up to Until's 30 s for a visible window of the type, then returns the first of that
    /// type in the lifetime's window list.
    /// </summary>
    private static async Task<T> WindowOf<T>(RealStart start) where T : Window
    {
        await RealStart.Until(() => start.Desktop.Windows.OfType<T>().Any(w => w.IsVisible));
        return start.Desktop.Windows.OfType<T>().First();
    }
}
