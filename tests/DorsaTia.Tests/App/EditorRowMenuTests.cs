/*
 * Starts the real program under the headless platform and loads a GPX sample with one route (three
 * named points and router-made "calc" points) and two tracks. It then reaches the route editor,
 * the track editor and the row-menu jobs the way a user does: right-clicking list rows, clicking
 * main-menu entries and typing into text boxes. The helpers share one order of use: load the
 * sample, pump the dispatcher around a layout pass, find a row container, raise its context
 * request, then pick an entry by its localized header. Each test disposes its start through using,
 * so the windows and process-wide state are put back before the next test of the collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using DorsaTia.App.Localization;
using DorsaTia.App.ViewModels;
using DorsaTia.App.ViewModels.RouteEditor;
using DorsaTia.App.Views;
using DorsaTia.Tests.Data;
using Xunit;

namespace DorsaTia.Tests.App;

/// <summary>
/// The editors and list rows: the route and track editors beside the map, and the jobs of
/// the route and track rows' context menus, clicked in the main window of the real start.
/// </summary>
[Collection(DataFolderCollection.Name)]
public sealed class EditorRowMenuTests
{
    // A calculated route (points between the waypoints come from the router: src "calc") and two tracks.
    private const string Gpx = """
        <?xml version="1.0" encoding="UTF-8"?>
        <gpx version="1.1" creator="test" xmlns="http://www.topografix.com/GPX/1/1">
          <rte><name>Alpenrunde</name>
            <rtept lat="47.5000" lon="11.1000"><name>Start</name></rtept>
            <rtept lat="47.4667" lon="11.1667"><src>calc</src></rtept>
            <rtept lat="47.4333" lon="11.2333"><src>calc</src></rtept>
            <rtept lat="47.4000" lon="11.3000"><name>Via</name></rtept>
            <rtept lat="47.3667" lon="11.3667"><src>calc</src></rtept>
            <rtept lat="47.3333" lon="11.4333"><src>calc</src></rtept>
            <rtept lat="47.3000" lon="11.5000"><name>Ziel</name></rtept>
          </rte>
          <trk><name>Heimweg</name><trkseg>
            <trkpt lat="47.3000" lon="11.5000"><ele>800</ele></trkpt>
            <trkpt lat="47.3500" lon="11.4000"><ele>820</ele></trkpt>
            <trkpt lat="47.4000" lon="11.3000"><ele>900</ele></trkpt>
          </trkseg></trk>
          <trk><name>Abstecher</name><trkseg>
            <trkpt lat="47.4000" lon="11.3000"><ele>900</ele></trkpt>
            <trkpt lat="47.4500" lon="11.2000"><ele>950</ele></trkpt>
            <trkpt lat="47.5000" lon="11.1000"><ele>700</ele></trkpt>
          </trkseg></trk>
        </gpx>
        """;

    /// <summary>
    /// Writes the sample below the sandbox root, so the file goes when the sandbox is deleted.
    /// Layout has to run before returning, because RightClickRow asks the list boxes for containers
    /// that only exist after a layout pass.
    /// </summary>
    private static async Task<RealStart> StartWithSampleAsync()
    {
        var start = await RealStart.RunAsync();
        string path = Path.Combine(start.Sandbox.Root, "Alpenrunde.gpx");
        File.WriteAllText(path, Gpx);
        start.Vm.LoadGpxFromFile(path);
        Layout(start);
        return start;
    }

    /// <summary>
    /// Jobs run on both sides of UpdateLayout. The first run flushes what loading queued, so the
    /// lists hold their items. Layout then realizes the row containers, and the second run handles
    /// whatever the layout pass queued.
    /// </summary>
    private static void Layout(RealStart start)
    {
        Dispatcher.UIThread.RunJobs();
        start.Main.UpdateLayout();
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>
    /// FindControl returns null for an unknown name; the null-forgiving operator lets that surface
    /// as an exception where the list is used.
    /// </summary>
    private static ListBox List(RealStart start, string name) => start.Main.FindControl<ListBox>(name)!;

    /// <summary>Right-clicks row <paramref name="index"/> of the list as a user does and returns the row's menu.</summary>
    private static ContextMenu RightClickRow(RealStart start, string list, int index)
    {
        // Fails the test if the row has no realized container, for example when Layout was
        // skipped.
        var item = Assert.IsType<ListBoxItem>(List(start, list).ContainerFromIndex(index));
        // The row's context menu hangs on a control inside the item template, not on the
        // ListBoxItem. The first visual descendant that has one is the target of the context
        // request.
        var row = item.GetVisualDescendants().OfType<Control>().First(c => c.ContextMenu is not null);
        row.RaiseEvent(new ContextRequestedEventArgs());
        // Lets the opened menu apply its bindings, so visibility and enabled state reflect the
        // view model before an entry is read.
        Dispatcher.UIThread.RunJobs();
        return row.ContextMenu!;
    }

    /// <summary>
    /// Headers are compared with the current localized text, so the test follows the active
    /// culture. Single fails if the key matches no entry or more than one.
    /// </summary>
    private static MenuItem Entry(ItemsControl menu, string key) =>
        menu.GetLogicalDescendants().OfType<MenuItem>().Single(i => Equals(i.Header, Loc.Instance[key]));

    /// <summary>A menu item's click runs its Click handlers and its command.</summary>
    private static void Click(MenuItem item) => item.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));

    [AvaloniaFact]
    public async Task RouteMenuOpensTheRouteEditorBesideTheMapAndItsListChangesAPoint()
    {
        using var start = await StartWithSampleAsync();
        var route = start.Vm.RoutesList.Items.Single();
        var rowMenu = RightClickRow(start, "RouteListBox", 0);
        // The row's menu reaches the main view model: no "close editor" while none is open.
        Assert.False(Entry(rowMenu, "Menu_CloseRouteEditor").IsVisible);
        // The row menu is closed before the main menu is used, so only one menu is open at a time.
        rowMenu.Close();

        Click(Entry(start.Main.FindControl<Menu>("Hauptmenue")!, "Mn_EditTrackOrRoute"));
        Layout(start);

        var panel = start.Main.FindControl<Border>("EditorPanel")!;
        Assert.True(panel.IsEffectivelyVisible);
        var editor = panel.GetVisualDescendants().OfType<RouteEditorView>().Single();
        Assert.True(editor.IsEffectivelyVisible);
        var points = editor.FindControl<ListBox>("ListeRoutenpunkte")!;
        // Sets the text of the first text box in editor row 1. The assertion then looks in the
        // source route for the first named point other than Start. The calc points carry no name,
        // so before the edit that point is Via.
        var nameBox = points.ContainerFromIndex(1)!.GetVisualDescendants().OfType<TextBox>().First();
        nameBox.Text = "Kesselberg";

        // There is no dispatcher pump between setting Text and this check, so the edit has to
        // reach the source route synchronously through the binding.
        Assert.Equal("Kesselberg", route.SourceRoute.RoutePoints.First(p => p.Name is not null && p.Name != "Start").Name);
    }

    [AvaloniaFact]
    public async Task ShapingOnForOnePointMakesItAShapingPoint()
    {
        using var start = await StartWithSampleAsync();
        // The route is selected before the main-menu entry is clicked, and the editor then opens
        // on it.
        start.Vm.RoutesList.SelectedItem = start.Vm.RoutesList.Items.Single();
        Click(Entry(start.Main.FindControl<Menu>("Hauptmenue")!, "Mn_EditTrackOrRoute"));
        Layout(start);
        var editor = Assert.IsType<RouteEditorViewModel>(start.Main.FindControl<Border>("EditorPanel")!
            .GetVisualDescendants().OfType<RouteEditorView>().Single().DataContext);
        var via = editor.Route!.RoutePoints[1];

        // The shaping commands take the point's GUID, not its index.
        editor.SetShapingPointOnCommand.Execute(via.GUID);

        Assert.True(via.IsShapingPoint);
        // Both the editor row and the route point it wraps are checked, so the change has to reach
        // the model and not only the row.
        Assert.True(via.RoutePoint.IsShapingPoint);
        editor.SetShapingPointOffCommand.Execute(via.GUID);
        // Switching shaping off turns the point back into a via point.
        Assert.True(via.RoutePoint.IsViaPoint);
    }

    [AvaloniaFact]
    public async Task MovingTheLastPointForwardDropsTheStoredVariantsOfTheFirstSegment()
    {
        using var start = await StartWithSampleAsync();
        // The provider is picked by its name from the routing service's list.
        start.Vm.Routing.SelectedProvider = start.Vm.Routing.Providers.Single(p => p.Name == "CrowFlies");
        start.Vm.RoutesList.SelectedItem = start.Vm.RoutesList.Items.Single();
        Click(Entry(start.Main.FindControl<Menu>("Hauptmenue")!, "Mn_EditTrackOrRoute"));
        Layout(start);
        var editor = Assert.IsType<RouteEditorViewModel>(start.Main.FindControl<Border>("EditorPanel")!
            .GetVisualDescendants().OfType<RouteEditorView>().Single().DataContext);
        // Recalculating Start -> Via stores the old and the new leg as variants of row 0.
        await editor.CalculateSegmentCommand.ExecuteAsync(editor.Route!.RoutePoints[0].GUID);
        // ToList takes a copy of the variants, so later changes to the point's collection cannot
        // alter what is compared.
        var stale = editor.Route!.RoutePoints[0].CalculatedRoutes.ToList();
        Assert.NotEmpty(stale);

        // Ziel moves before Via, so row 0 now leads to Ziel and its Start -> Via variants are gone.
        await editor.ToWayPointPredecessorCommand.ExecuteAsync(editor.Route.RoutePoints[2].GUID);

        // Editor rows 0, 1 and 2 were Start, Via and Ziel. Moving row 2 before its predecessor
        // gives Start, Ziel, Via.
        Assert.Equal("Ziel", editor.Route!.RoutePoints[1].RoutePoint.Name);
        // Uses the saved copy as the predicate: none of the earlier variants may remain on row 0.
        Assert.DoesNotContain(editor.Route.RoutePoints[0].CalculatedRoutes, stale.Contains);
    }

    [AvaloniaFact]
    public async Task TrackRowMenuOpensTheTrackEditorBesideTheMap()
    {
        using var start = await StartWithSampleAsync();

        // Row 0 of the track list is Heimweg, the first track of the sample.
        Click(Entry(RightClickRow(start, "TrackListBox", 0), "Menu_EditTrack"));
        Layout(start);

        var editor = start.Main.FindControl<Border>("EditorPanel")!.GetVisualDescendants().OfType<TrackEditorView>().Single();
        Assert.True(editor.IsEffectivelyVisible);
        // Heimweg has three track points, so the editor shows exactly that track.
        Assert.Equal(3, start.Vm.TrackEditor.TrackPoints.Count);
    }

    [AvaloniaFact]
    public async Task RouteRowMenuAddsTheRouteToTheTourDatabase()
    {
        using var start = await StartWithSampleAsync();

        Click(Entry(RightClickRow(start, "RouteListBox", 0), "MenuItem_AddRouteToLocalGPXDatabase"));

        // Adding to the tour database finishes later. Until pumps the dispatcher until the route
        // name is found, or fails after 30 s.
        await RealStart.Until(() => start.Vm.GpxDatabase!.RouteNameExists("Alpenrunde"));
    }

    [AvaloniaFact]
    public async Task RouteRowMenuOpensTheGpxPreviewOfTheRoute()
    {
        using var start = await StartWithSampleAsync();

        Click(Entry(RightClickRow(start, "RouteListBox", 0), "Tr_GpxPreview"));

        // The preview opens as its own window in the lifetime's window list, so the test waits for
        // it there.
        await RealStart.Until(() => start.Desktop.Windows.OfType<GpxPreviewDialog>().Any());
        var preview = start.Desktop.Windows.OfType<GpxPreviewDialog>().Single();
        // Some text box in the preview has to show the route's name.
        Assert.Contains(preview.GetVisualDescendants().OfType<TextBox>(), t => t.Text?.Contains("Alpenrunde") == true);
    }

    [AvaloniaFact]
    public async Task RouteRowMenuSplitsTheRouteIntoTravelDays()
    {
        using var start = await StartWithSampleAsync();

        Click(Entry(RightClickRow(start, "RouteListBox", 0), "Rt_Menu_SplitIntoTravelingDays"));
        // The options window opens asynchronously, so the test pumps until it is there.
        await RealStart.Until(() => start.Desktop.Windows.OfType<TravelDayOptionsWindow>().Any());
        var options = start.Desktop.Windows.OfType<TravelDayOptionsWindow>().Single();
        var plan = Assert.IsType<RoutingTravelDayViewModel>(options.DataContext);
        // Custom splitting is switched on before its values are set, and the values are given as a
        // comma-separated list of kilometres.
        plan.IsCustomSplittingEnabled = true;
        plan.CustomSplittingValues = "15,15";
        var ok = RealStart.Buttons(options).Single(b => b.IsDefault);
        // If the OK button were disabled, the split values would not have been accepted; the check
        // fails before the command runs.
        Assert.True(ok.IsEffectivelyEnabled);
        // Runs the default button's command with its own parameter, the same as a click would.
        ok.Command!.Execute(ok.CommandParameter);

        // The route stays; 15 + 15 km of about 37 km give three days beside it.
        await RealStart.Until(() => start.Vm.RoutesList.Items.Count == 4);
    }

    [AvaloniaFact]
    public async Task CheckedTracksAreMergedFromTheTrackRowMenu()
    {
        using var start = await StartWithSampleAsync();
        var tracks = List(start, "TrackListBox");

        // Ticks the check boxes of both track rows, which decides the tracks the merge takes.
        foreach (int i in new[] { 0, 1 })
            tracks.ContainerFromIndex(i)!.GetVisualDescendants().OfType<CheckBox>().Single().IsChecked = true;
        // The menu comes from row 0, but the merge acts on every checked track.
        var merge = Entry(RightClickRow(start, "TrackListBox", 0), "MenuItem_MergeSelectedTracks");
        Assert.True(merge.IsEffectivelyEnabled);
        Click(merge);

        var merged = start.Vm.TrackList.Items.Last();
        // The two sample tracks stay, and the merge adds a third at the end.
        Assert.Equal(3, start.Vm.TrackList.Items.Count);
        // Each merged track brings in its own segment, so two sources give two segments.
        Assert.Equal(2, merged.SourceTrack!.Segments.Count);
    }

    [AvaloniaFact]
    public async Task TrackRowMenuConvertsTheTrackToARoute()
    {
        using var start = await StartWithSampleAsync();

        Click(Entry(RightClickRow(start, "TrackListBox", 0), "Menu_ConvertTrackToRoute"));

        // The sample's route Alpenrunde plus the new route converted from row 0.
        Assert.Equal(2, start.Vm.RoutesList.Items.Count);
        Assert.Contains(start.Vm.RoutesList.Items, r => r.Name == "Heimweg");
    }

    [AvaloniaFact]
    public async Task TrackToRouteSpreadsTheWaypointsOverTheWholeTrack()
    {
        // Starts without the shared sample, so the only track is the seven-point one.
        using var start = await RealStart.RunAsync();
        // Seven points in a row, converted with at most five waypoints.
        string path = Path.Combine(start.Sandbox.Root, "Sieben.gpx");
        // Seven track points along longitude 11.0, from latitude 47.0 up to 47.6 in steps of 0.1.
        File.WriteAllText(path, "<gpx version=\"1.1\" creator=\"test\" xmlns=\"http://www.topografix.com/GPX/1/1\"><trk><name>Sieben</name><trkseg>"
            + string.Concat(Enumerable.Range(0, 7).Select(i => $"<trkpt lat=\"47.{i}\" lon=\"11.0\"/>")) + "</trkseg></trk></gpx>");
        start.Vm.LoadGpxFromFile(path);
        Layout(start);
        // The limit is set on the view model before the menu entry converts the track.
        start.Vm.TrackConversionWayPointNumber = 5;

        Click(Entry(RightClickRow(start, "TrackListBox", 0), "Menu_ConvertTrackToRoute"));

        var points = start.Vm.RoutesList.Items.Single(r => r.Name == "Sieben").SourceRoute.RoutePoints;
        // Indices of the points that are not router-made: 0, 2, 4 and 6. That is four waypoints
        // under the limit of five, with every second point kept and both ends included.
        Assert.Equal(new[] { 0, 2, 4, 6 }, Enumerable.Range(0, points.Count).Where(i => points[i].Source != "calc"));
    }
}
