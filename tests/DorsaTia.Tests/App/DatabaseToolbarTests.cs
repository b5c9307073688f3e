/*
 * These tests start the real program with RealStart and drive its windows in Avalonia's headless
 * mode through the visual tree. They cover the tour database view: search, rename and delete from
 * its toolbar, the POI tab, the docked smart folders, the default POI pin icon and the POI export
 * window. Most tests first save the sample GPX tour with SaveTourAndShowDatabase, then find
 * controls with Visible and press them with Click. Each UI step either runs the dispatcher's
 * queued jobs or waits with AppDataSandbox.Until, because dialogs, grid rows and database writes
 * appear only after later dispatcher work. The xUnit collection keeps these tests from running in
 * parallel with the other tests that share the data folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using DorsaTia.App.Localization;
using DorsaTia.App.Services.Database;
using DorsaTia.App.Services.Pois;
using DorsaTia.App.ViewModels.Database;
using DorsaTia.App.ViewModels.Pois;
using DorsaTia.App.Views.Database;
using DorsaTia.App.Views.Pois;
using DorsaTia.App.Views.SmartFolders;
using DorsaTia.Data.Entities;
using DorsaTia.Data.Search;
using DorsaTia.Tests.Data;
using Xunit;

namespace DorsaTia.Tests.App;

/// <summary>
/// The tour database view docked below the map, its toolbar, the docked smart folders, the POI
/// pins and the POI export window, on the program's own start (<see cref="RealStart"/>).
/// </summary>
[Collection(DataFolderCollection.Name)]
public sealed class DatabaseToolbarTests
{
    /// <summary>Opens the sample tour and saves its track and route into the tour database.</summary>
    private static DatabaseView SaveTourAndShowDatabase(RealStart start)
    {
        string path = Path.Combine(start.Sandbox.Root, "tour.gpx");
        File.WriteAllText(path, DatabasePoiTests.TourGpx);
        start.Vm.LoadGpxFromFile(path);
        GpxDatabaseService gpx = start.Vm.GpxDatabase!;
        // Both saves must report Added, so the database holds exactly one track and one route; the
        // delete test counts on that route still being there afterwards.
        Assert.Equal(AddToDatabaseResult.Added, gpx.AddTrack(start.Vm.TrackList.Items[0]));
        Assert.Equal(AddToDatabaseResult.Added, gpx.AddRouteWithAction(start.Vm.RoutesList.Items[0], AddRouteToDatabaseAction.InsertDefault));
        start.Main.Width = 1800;
        start.Main.Height = 1000;
        start.Vm.ShowDatabaseView();
        // Runs the queued dispatcher work so the docked view is created before the visual tree is
        // searched.
        Dispatcher.UIThread.RunJobs();
        // Single throws, and so fails the test, unless exactly one database view is visible.
        return start.Main.GetVisualDescendants().OfType<DatabaseView>().Single(v => v.IsEffectivelyVisible);
    }

    /// <summary>
    /// Zero or several matches throw, so a selector that is too loose fails the test instead of
    /// silently picking the wrong control.
    /// </summary>
    private static T Visible<T>(Control root, Func<T, bool> which) where T : Control
        => root.GetVisualDescendants().OfType<T>().Single(c => c.IsEffectivelyVisible && which(c));

    /// <summary>A click: a menu item runs its command on its click event, a button on its pointer release.</summary>
    private static void Click(Control c)
    {
        // A button bound to a command gets that command run with its CommandParameter; every other
        // control, including menu items and buttons without a command, gets the matching routed
        // Click event raised on it.
        if (c is Button { Command: { } command } b) command.Execute(b.CommandParameter);
        else c.RaiseEvent(new RoutedEventArgs(c is MenuItem ? MenuItem.ClickEvent : Button.ClickEvent));
    }

    [AvaloniaFact]
    public async Task SavedTrackIsFoundRenamedAndDeletedFromTheToolbar()
    {
        using var start = await RealStart.RunAsync();
        DatabaseView view = SaveTourAndShowDatabase(start);
        var vm = Assert.IsType<DatabaseViewModel>(view.DataContext);
        var grid = view.FindControl<DataGrid>("TracksGrid")!;
        // The grid draws its row (it needs the DataGrid theme).
        await AppDataSandbox.Until(() => grid.GetVisualDescendants().OfType<DataGridRow>().Any());

        // Search box of the toolbar, Enter.
        var search = Visible<DatabaseViewSearchTextbox>(view, _ => true);
        // A query that matches nothing must empty the list, which proves that Enter in the box
        // really starts a search.
        search.Text = "name=\"nomatch\"";
        search.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.Enter });
        Assert.Empty(vm.Tracks);
        // The lowercase query still finds the track named "Heimweg", so the name match ignores
        // case.
        search.Text = "name=\"heimweg\"";
        search.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.Enter });
        // Assert.Single checks there is exactly one hit and returns it; selecting it in the grid
        // gives the rename and delete commands their target.
        grid.SelectedItem = Assert.Single(vm.Tracks);

        // Tracks menu of the toolbar → rename; the rename dialog gets the new name.
        var menuButton = Visible<Button>(view, b => Equals(b.Content, Loc.Instance["Db_Text_Tracks"]));
        // The flyout has to be open, and its jobs run, before its menu items can be searched.
        menuButton.Flyout!.ShowAt(menuButton);
        Dispatcher.UIThread.RunJobs();
        // The rename entry is picked by its bound command, not by its text.
        Click(((MenuFlyout)menuButton.Flyout).Items.OfType<MenuItem>().Single(i => i.Command == vm.RenameTrackCommand));
        // The dialog opens asynchronously, so the test waits until it is among the desktop's
        // windows.
        await AppDataSandbox.Until(() => start.Desktop.Windows.OfType<RenamePoiDialog>().Any());
        var dialog = start.Desktop.Windows.OfType<RenamePoiDialog>().Single();
        dialog.FindControl<TextBox>("NewNameBox")!.Text = "Heimweg über Stelvio";
        Click(RealStart.Buttons(dialog).Single(b => b.IsDefault));
        // The check reads the database, so it proves the new name was stored and not only shown in
        // the grid.
        await AppDataSandbox.Until(() => start.Vm.Database!.Tracks.GetAll().Single().Name == "Heimweg über Stelvio");

        // Delete button of the toolbar.
        vm.SearchParameters = null;
        vm.StartSearchCommand.Execute(null);
        grid.SelectedItem = Assert.Single(vm.Tracks);
        Click(Visible<Button>(view, b => b.Command == vm.DeleteSelectedCommand));
        await AppDataSandbox.Until(() => !start.Vm.Database!.Tracks.GetAll().Any());
        // Deleting the selected track leaves the saved route in place.
        Assert.Single(start.Vm.Database!.Routes.GetAll());
    }

    [AvaloniaFact]
    public async Task PoiListOfTheDatabaseViewShowsItsRows()
    {
        using var start = await RealStart.RunAsync();
        // The POI goes straight into the database before the view is shown, so the list has a row
        // to load.
        start.Vm.Database!.Pois.Insert(new POI { Name = "Stilfser Joch", Latitude = 46.5286, Longitude = 10.4531 });
        start.Vm.ShowDatabaseView();
        Dispatcher.UIThread.RunJobs();
        var view = start.Main.GetVisualDescendants().OfType<DatabaseView>().Single(v => v.IsEffectivelyVisible);
        var vm = Assert.IsType<DatabaseViewModel>(view.DataContext);

        // The tab strip chooses the list the view model loads.
        view.FindControl<TabControl>("Tabs")!.SelectedIndex = 2;
        Assert.Equal(DatabaseCategory.POIs, vm.SelectedCategory);
        var grid = view.FindControl<DataGrid>("PoisGrid")!;
        await AppDataSandbox.Until(() => grid.GetVisualDescendants().OfType<DataGridRow>().Any());
        Assert.Equal("Stilfser Joch", Assert.Single(vm.Pois).Name);
    }

    [AvaloniaFact]
    public async Task SmartFolderButtonShowsTheTaggedRouteInItsFolder()
    {
        using var start = await RealStart.RunAsync();
        DatabaseView view = SaveTourAndShowDatabase(start);
        var vm = Assert.IsType<DatabaseViewModel>(view.DataContext);

        Click(Visible<Button>(view, b => b.Command == vm.SwitchToSmartFoldersCommand));
        Dispatcher.UIThread.RunJobs();
        var folders = start.Main.GetVisualDescendants().OfType<SmartFoldersView>().Single(v => v.IsEffectivelyVisible);
        // The "#alpen" folder must list both the tagged route "Passrunde" and the track "Heimweg".
        start.Vm.SmartFoldersVm!.SelectFolderByName("#alpen");
        Dispatcher.UIThread.RunJobs();
        var items = folders.GetVisualDescendants().OfType<SmartFolderView>().Single(v => v.IsEffectivelyVisible);
        await AppDataSandbox.Until(() => items.GetVisualDescendants().OfType<TextBlock>().Any(t => t.Text == "Passrunde"));
        Assert.Contains(items.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "Heimweg");
    }

    [AvaloniaFact]
    public void PoiPinWithoutItsOwnIconGetsTheBundledDefault()
    {
        // Only a data sandbox is set up; the pin's view model is built without starting the
        // program.
        using var s = new AppDataSandbox();
        // A POI of no type and no category: its pin draws the default icon file.
        string file = new PoiItemViewModel(new POI { Name = "Stilfser Joch", Latitude = 46.5286, Longitude = 10.4531 }).IconPath;
        // The default icon path lies under the sandbox root.
        Assert.StartsWith(s.Root, file);
        // The first four bytes must be the PNG signature, so the file is a real image and not an
        // empty placeholder.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(file).Take(4));
    }

    [AvaloniaFact]
    public async Task PoiExportWindowWritesAGarminGpiFile()
    {
        using var start = await RealStart.RunAsync();
        // The POI is given a named category before it is exported.
        int category = start.Vm.Database!.PoiCategories.GetOrAdd("Pässe").Id;
        start.Vm.Database.Pois.Insert(new POI { Name = "Stilfser Joch", Latitude = 46.5286, Longitude = 10.4531, POICategoryId = category });
        string outDir = Path.Combine(start.Sandbox.Root, "gpi");

        // The task is discarded and not awaited, because the export window it opens must first be
        // filled in by the test.
        _ = start.Vm.RequestExportPoisAsync(start.Vm.Database.Pois.GetAll());
        Dispatcher.UIThread.RunJobs();
        var window = start.Desktop.Windows.OfType<PoiExportWindow>().Single();
        // The procedure box is the one visible combo box whose items are export procedures.
        var procedures = Visible<ComboBox>(window, c => c.Items.OfType<PoiExportProcedureItem>().Any());
        procedures.SelectedItem = procedures.Items.OfType<PoiExportProcedureItem>().Single(p => p.Kind == PoiExportProcedureKind.Gpi);
        // The output folder box is the one visible text box that has a watermark.
        Visible<TextBox>(window, t => t.Watermark != null).Text = outDir;
        var export = Assert.IsType<PoiExportViewModel>(window.DataContext);
        Click(Visible<Button>(window, b => b.Command == export.ExportPoisCommand));
        // The export has finished once exactly one .gpi file exists in the output folder.
        await AppDataSandbox.Until(() => Directory.Exists(outDir) && Directory.GetFiles(outDir, "*.gpi").Length == 1, 60);
        // The export ends in its message over the export window; close it before the program ends.
        await AppDataSandbox.Until(() => start.Desktop.Windows.Any(w => w.Owner == window), 30);
        // The message window owned by the export window is closed so that the program can end when
        // the test disposes it.
        start.Desktop.Windows.First(w => w.Owner == window).Close();
    }
}
