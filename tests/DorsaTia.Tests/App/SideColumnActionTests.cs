/*
 * Starts the real program through RealStart, loads a small GPX file with the route Rundweg and the
 * track Feldweg, and reaches each job from the main window's buttons, menu entries and dialogs.
 * Controls are found by their localized tooltip or header text. Jobs that finish later or open a
 * window are awaited through WaitFor, which pumps the dispatcher until a probe returns something.
 * The last test does without the program: it drives SurfaceTileAnzeige with a fake map whose
 * drawing waits on a task the test completes, and with a fake store that holds one tile.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using DorsaTia.App.Localization;
using DorsaTia.App.Services;
using DorsaTia.App.Support;
using DorsaTia.App.ViewModels;
using DorsaTia.App.Views;
using DorsaTia.Core.Maps;
using DorsaTia.Core.Services;
using DorsaTia.Tests.Data;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DorsaTia.Tests.App;

/// <summary>
/// The side column, action grid, menus, surface bar, inspector, map chips and quitting through the main window the start
/// builds (see <see cref="RealStart"/>): each job is reached from its button or menu entry.
/// </summary>
[Collection(DataFolderCollection.Name)]
public sealed class SideColumnActionTests
{
    /// <summary>
    /// Builds 20 track points that each step 0.001 in latitude and longitude, with the elevation
    /// rising by one metre. For example, i = 5 gives lat 48.005, lon 8.005 and ele 305, so the
    /// track runs from 48.000/8.000 to 48.019/8.019.
    /// </summary>
    private static string SampleGpx()
    {
        var trk = new StringBuilder();
        for (int i = 0; i < 20; i++)
            trk.Append($"<trkpt lat=\"{48.0 + i * 0.001:0.000}\" lon=\"{8.0 + i * 0.001:0.000}\"><ele>{300 + i}</ele></trkpt>");
        return $"""
            <?xml version="1.0" encoding="UTF-8"?>
            <gpx version="1.1" creator="test" xmlns="http://www.topografix.com/GPX/1/1">
              <rte><name>Rundweg</name>
                <rtept lat="48.00" lon="8.00"/><rtept lat="48.05" lon="8.05"/><rtept lat="48.10" lon="8.00"/>
              </rte>
              <trk><name>Feldweg</name><trkseg>{trk}</trkseg></trk>
            </gpx>
            """;
    }

    /// <summary>
    /// Only one run of the dispatcher jobs follows loading; these tests find controls by tree and
    /// command, not by list containers.
    /// </summary>
    private static void OpenSample(RealStart start)
    {
        string path = Path.Combine(start.Sandbox.Root, "Rundweg.gpx");
        File.WriteAllText(path, SampleGpx());
        start.Vm.LoadGpxFromFile(path);
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>
    /// First rather than Single, so the same header text may appear on more than one entry in the
    /// window's menus.
    /// </summary>
    private static MenuItem MenuEntry(RealStart start, string key) =>
        start.Main.GetLogicalDescendants().OfType<MenuItem>().First(m => Equals(m.Header, Loc.Instance[key]));

    /// <summary>
    /// Single fails if no visible-tree button, or more than one, has this localized tooltip.
    /// </summary>
    private static Button ButtonWithTip(Control root, string key) =>
        root.GetVisualDescendants().OfType<Button>().Single(b => Equals(ToolTip.GetTip(b), Loc.Instance[key]));

    /// <summary>What a click on an enabled command button or menu entry does (a closed menu's entries have no visual parent).</summary>
    private static void Run(ICommand? command, Control control)
    {
        Assert.NotNull(command);
        // A disabled control or a command that refuses to run fails the test instead of being
        // executed anyway.
        Assert.True(control.IsEnabled && command!.CanExecute(null));
        command.Execute(null);
    }

    /// <summary>
    /// The probe's result is captured inside the loop, so the value that ended the wait is the one
    /// returned. A timeout names the awaited type.
    /// </summary>
    private static async Task<T> WaitFor<T>(Func<T?> probe) where T : class
    {
        T? found = null;
        await RealStart.Until(() => (found = probe()) is not null, () => "not there within 30 s: " + typeof(T).Name);
        return found!;
    }

    [AvaloniaFact]
    public async Task ClipButtonOfTheActionGridThinsTheSelectedTrack()
    {
        using var start = await RealStart.RunAsync();
        OpenSample(start);
        var track = Assert.Single(start.Vm.TrackList.Items);
        start.Vm.TrackList.SelectedItem = track;
        Dispatcher.UIThread.RunJobs();

        // The clip button is looked for only inside the action grid, so a button with the same
        // tooltip elsewhere cannot match.
        var clip = ButtonWithTip(start.Main.GetVisualDescendants().OfType<ActionButtonGrid>().Single(), "Sh_Tooltip_Clipping");
        Run(clip.Command, clip);

        // The selected track had 20 points; clipping leaves 11 in its single segment.
        Assert.Equal(11, track.SourceTrack!.Segments.Single().TrackPoints.Count);
    }

    [AvaloniaFact]
    public async Task RefineRouteFromTheRouteMenuAddsTheRefinedRoute()
    {
        using var start = await RealStart.RunAsync();
        OpenSample(start);
        start.Vm.RoutesList.SelectedItem = start.Vm.RoutesList.Items.Single();

        // Raises Click on the entry, which runs its handlers and its command just as a user's
        // click does.
        MenuEntry(start, "Mn_RefineRoute").RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        // The dialog opens asynchronously; only a visible one counts.
        var dialog = await WaitFor(() => start.Desktop.Windows.OfType<RefineRouteWindow>().FirstOrDefault(w => w.IsVisible));
        var ok = RealStart.Buttons(dialog).Single(b => b.IsDefault);
        Run(ok.Command, ok);

        // The probe returns the second route once there are two, and null before that.
        await WaitFor(() => start.Vm.RoutesList.Items.Count == 2 ? start.Vm.RoutesList.Items[1] : null);
        // The refined route is also left as the selected one.
        Assert.Same(start.Vm.RoutesList.Items[1], start.Vm.RoutesList.SelectedItem);
    }

    [AvaloniaFact]
    public async Task SupportRequestFromTheHelpMenuMakesItsPackage()
    {
        using var start = await RealStart.RunAsync();
        OpenSample(start);
        // Nothing listens here: the upload fails and the package is kept in the downloads folder.
        DorsaTia.App.App.Services!.GetRequiredService<ISettingsService>().Set(SupportPackageFactory.PortalSettingKey, "http://localhost:9/");

        MenuEntry(start, "Mn_SupportRequest").RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
        var dialog = await WaitFor(() => start.Desktop.Windows.OfType<SupportRequestWindow>().FirstOrDefault(w => w.IsVisible));
        var vm = Assert.IsType<SupportRequestViewModel>(dialog.DataContext);
        // The description typed into the dialog has to come back out of the package's
        // support.json.
        dialog.FindControl<TextBox>("DescriptionBox")!.Text = "The track list stays empty after opening a file twice.";
        var send = RealStart.Buttons(dialog).Single(b => b.IsDefault);
        Run(send.Command, send);

        // SavedPath is set only once the package has been written, so waiting on it also waits for
        // the failed upload.
        string saved = await WaitFor(() => vm.SavedPath);
        using var zip = ZipFile.OpenRead(saved);
        using var info = new StreamReader(zip.GetEntry("support.json")!.Open());
        Assert.Contains("The track list stays empty after opening a file twice.", info.ReadToEnd());
        // The package also holds an entry route.gpx.
        Assert.NotNull(zip.GetEntry("route.gpx"));
    }

    [AvaloniaFact]
    public async Task SurfaceBarShownFromTheViewMenuFillsTheInspectorsBar()
    {
        // The callback writes into the new user's app-data folder before the start reads it.
        using var start = await RealStart.RunAsync(appData =>
        {
            // The surface data of the track's tile, as an earlier download left it.
            Directory.CreateDirectory(Path.Combine(appData, "SurfaceData"));
            // Two ways with their surfaces: gravel from 48.000/8.000 to 48.010/8.010, then asphalt
            // to 48.019/8.019. Together they cover the sample track's whole extent.
            File.WriteAllText(Path.Combine(appData, "SurfaceData", "tile_96_16.json"), """
                {"elements":[
                  {"type":"way","id":1,"tags":{"surface":"gravel"},"geometry":[{"lat":48.000,"lon":8.000},{"lat":48.010,"lon":8.010}]},
                  {"type":"way","id":2,"tags":{"surface":"asphalt"},"geometry":[{"lat":48.010,"lon":8.010},{"lat":48.019,"lon":8.019}]}]}
                """);
        });
        OpenSample(start);
        start.Vm.TrackList.SelectedItem = start.Vm.TrackList.Items.Single();

        var show = MenuEntry(start, "Mn_ShowSurfaceBar");
        Run(show.Command, show);

        var bar = start.Main.GetLogicalDescendants().OfType<InspectorView>().Single()
            .GetLogicalDescendants().OfType<ItemsControl>().Single(c => c.Name == "SurfaceBar");
        // The bar fills later, so the test waits until it has items and then reads them as segment
        // visuals.
        var segments = await WaitFor(() => bar.ItemCount > 0 ? bar.Items.Cast<SurfaceSegmentVisual>().ToList() : null);
        // The segments follow the track's direction: gravel first, then asphalt.
        Assert.Equal(new[] { DorsaTia.Core.Maps.SurfaceEnum.Gravel, DorsaTia.Core.Maps.SurfaceEnum.Asphalt }, segments.Select(s => s.Surface));
    }

    [AvaloniaFact]
    public async Task InspectorOpenedFromTheViewMenuClosesWithItsButton()
    {
        using var start = await RealStart.RunAsync();
        OpenSample(start);
        start.Vm.TrackList.SelectedItem = start.Vm.TrackList.Items.Single();
        // The inspector is for the advanced profile: the map toolbar's Profile button switches to it.
        RealStart.Click(start.Main.GetVisualDescendants().OfType<Button>().Single(b => Equals(b.Content, "Profile")));
        // This entry is only used after the profile switch on the line before.
        var show = MenuEntry(start, "Mn_InspectorMenuItem1");
        Run(show.Command, show);
        var inspector = start.Main.GetVisualDescendants().OfType<InspectorView>().Single();
        Assert.True(inspector.IsVisible);

        // The first button in the inspector's logical tree is the one used to close it.
        var close = inspector.GetLogicalDescendants().OfType<Button>().First();
        Run(close.Command, close);

        Assert.False(inspector.IsVisible);
    }

    [AvaloniaFact]
    public async Task MapToolbarChipsShowTheirTitlesAndTheModeChipOpensTheMapChoice()
    {
        using var start = await RealStart.RunAsync();
        var chips = start.Main.GetVisualDescendants().OfType<MapModeChipView>().ToList();
        var titles = chips.Select(c => c.GetVisualDescendants().OfType<Button>().First()).ToList();
        // No file is loaded. The first chip shows the selected map mode's name, and the second
        // shows the localized passes title.
        Assert.Equal(new object?[] { start.Vm.Map.SelectedMode!.DisplayName, Loc.Instance["Passes_Title"] }, titles.Select(b => b.Content));

        RealStart.Click(titles[0]);

        // Clicking the mode chip opens the map choice as its own window.
        await WaitFor(() => start.Desktop.Windows.OfType<MapSelectionWindow>().FirstOrDefault(w => w.IsVisible));
    }

    [AvaloniaFact]
    public async Task CloseAllFromTheSideColumnEmptiesBothLists()
    {
        using var start = await RealStart.RunAsync();
        OpenSample(start);

        var closeAll = ButtonWithTip(start.Main.GetVisualDescendants().OfType<SideColumnTopView>().Single(), "Sh_Tooltip_ClearAllOpen");
        RealStart.Click(closeAll);
        // "Save all before closing?" — No.
        var question = await WaitFor(() => start.Desktop.Windows.FirstOrDefault(w => w.IsVisible && w is not MainWindow));
        RealStart.Click(RealStart.Buttons(question).Single(b => Equals(b.Content, Loc.Instance["Msg_No"])));

        // WaitFor needs a class result, so an empty string stands for done and null for not yet.
        await WaitFor(() => start.Vm.TrackList.Items.Count + start.Vm.RoutesList.Items.Count == 0 ? "" : null);
    }

    [AvaloniaFact]
    public async Task SaveAllFromTheSideColumnKeepsEveryItemOfTheFile()
    {
        using var start = await RealStart.RunAsync();
        OpenSample(start);

        // The file is read right after the click with no wait, so saving has to finish
        // synchronously.
        RealStart.Click(ButtonWithTip(start.Main.GetVisualDescendants().OfType<SideColumnTopView>().Single(), "Sh_Tooltip_SaveAllExceptGps"));

        // One route and one track came from Rundweg.gpx; both are written back into it.
        var saved = System.Xml.Linq.XDocument.Load(Path.Combine(start.Sandbox.Root, "Rundweg.gpx")).Root!.Elements()
            .Select(e => e.Name.LocalName + ":" + e.Elements().First(n => n.Name.LocalName == "name").Value);
        // The route and the track are both written back into the file they came from, in the order
        // route, then track.
        Assert.Equal(new[] { "rte:Rundweg", "trk:Feldweg" }, saved);
    }

    [AvaloniaFact]
    public async Task QuittingKeepsTheOpenRoutesAndTracksAndTheWindowPlace()
    {
        using var start = await RealStart.RunAsync();
        OpenSample(start);

        // The start made closing the main window end the program; here it must not stop the
        // dispatcher the other headless tests share.
        start.Desktop.ShutdownMode = Avalonia.Controls.ShutdownMode.OnExplicitShutdown;
        // Closing runs the program's own quitting path, which stores the open items and the window
        // placement.
        start.Main.Close();
        Dispatcher.UIThread.RunJobs();

        // Sorted by name, so the order in which the items were stored does not matter.
        Assert.Equal(new[] { "Feldweg", "Rundweg" }, LastLoadedManager.GetAll().Select(e => e.Name).OrderBy(n => n));
        // A new settings service reads the file from disk, so the check sees what quitting
        // actually saved.
        var settings = new JsonSettingsService(Path.Combine(new DorsaTia.App.Platform.DesktopPlatformService().GetAppDataFolder(), "settings.json"));
        settings.Load();
        Assert.NotNull(settings.Get<double?>("WindowWidth"));
    }

    /// <summary>
    /// A plain fact with no program start; the map and tile store are fakes.
    /// </summary>
    [Fact]
    public async Task SurfaceTilesToggledTwiceDuringADrawKeepTheRunGoing()
    {
        var karte = new DrawingSurfaceMap();
        var anzeige = new SurfaceTileAnzeige(karte, new OneSurfaceTile());
        // The first run is not awaited, so it stays pending on the fake map's drawing.
        var run = anzeige.ShowTilesAsync();

        // The second click cancels the run that is still drawing; that run stays the running one.
        await anzeige.ShowTilesAsync();
        // The run stays flagged as running after the second call returns.
        Assert.True(anzeige.IsRunning);

        // Completing the draw task lets the first run finish.
        karte.Draw.SetResult();
        await run;
        Assert.False(anzeige.IsRunning);
    }

    /// <summary>
    /// Returns the pending Draw task from every block draw and ignores the cancellation token, so a
    /// run only ends once the test completes it.
    /// </summary>
    private sealed class DrawingSurfaceMap : ISurfaceTileKarte
    {
        public readonly TaskCompletionSource Draw = new();
        /// <summary>
        /// This is the same box as the single tile's hull, so the tile lies inside the visible
        /// extent.
        /// </summary>
        public (double minLat, double minLon, double maxLat, double maxLon)? SichtbarerAusschnitt() => (48.1, 8.1, 48.2, 8.2);
        public Task EbenenSicherstellenAsync() => Task.CompletedTask;
        public void NurKachelnEntfernen() { }
        public Task BlockZeichnenAsync(IReadOnlyList<SurfaceTile> kacheln, System.Threading.CancellationToken abbruch) => Draw.Task;
        public Task AllesEntfernenAsync() => Task.CompletedTask;
    }

    /// <summary>
    /// Holds one file, and every tile key maps to it.
    /// </summary>
    private sealed class OneSurfaceTile : ISurfaceTileAblage
    {
        public IReadOnlyCollection<string> VorhandeneDateien() => ["tile.json"];
        public string PfadZu(string kachelSchluessel) => "tile.json";
        public SurfaceBBox? HuelleLesen(string pfad) => new SurfaceBBox(48.1, 8.1, 48.2, 8.2);
    }
}
