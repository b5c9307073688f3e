/*
 * Drives the distance unit and user profile in the settings panel, the offline maps window and the
 * cloud window through the program's real start, and checks both the controls and what reaches the
 * settings file. Restarted reads the settings file anew from the app-data folder, so a value it
 * finds was saved to disk. SettingsCombo opens the panel when needed and finds a choice list by
 * its options. OpenOfflineMapsWindow goes through the map-mode button and then the map selection
 * window. UnreachablePacks is passed to RealStart.RunAsync and writes unreachable pack URLs into
 * the settings before the start reads them, so any download fails at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using DorsaTia.App.Localization;
using DorsaTia.App.Platform;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.App.Views;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.Services;
using DorsaTia.Tests.Data;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DorsaTia.Tests.App;

/// <summary>
/// The distance unit and user profile in the settings panel, the offline maps window (extras,
/// a region download) and the cloud window, each through the program's real start.
/// </summary>
[Collection(DataFolderCollection.Name)]
public sealed class SettingsOfflineCloudTests
{
    /// <summary>Nothing listens here: every server call of these tests is refused at once.</summary>
    private const string Unreachable = "http://localhost:9";

    [AvaloniaFact]
    public async Task DistanceUnitChangesOnceConvertsAndIsKept()
    {
        using var start = await RealStart.RunAsync();
        // The unit list is recognised as the one whose options include "mi".
        var unit = SettingsCombo(start, o => o.Any(x => x.Key == "mi"));
        var flips = new List<bool>();
        // The event's backing field is private and static, so it is reached by reflection; setting
        // it to null removes every handler.
        var geaendert = typeof(Einheiten).GetField(nameof(Einheiten.Geaendert), BindingFlags.Static | BindingFlags.NonPublic)!;
        void Count()
        {
            // Each raise records whether miles are now active, so the list shows how many times
            // the unit flipped and in which direction.
            flips.Add(Einheiten.Meilen);
            // A unit that flips on and on never lets the dispatcher rest: its handlers are taken off.
            if (flips.Count > 6) geaendert.SetValue(null, null);
        }
        Einheiten.Geaendert += Count;
        try
        {
            unit.SelectedIndex = 1;
            Dispatcher.UIThread.RunJobs();
            // A single entry shows that one change raised the event exactly once.
            Assert.Equal(new[] { true }, flips);
            var rangeMarkers = start.Main.FindControl<MenuItem>("RangeMarkerMenu")!.Items.OfType<MenuItem>();
            Assert.Contains(rangeMarkers, m => Equals(m.Header, "62 " + Loc.Instance["Rt_Text_Miles"]));
            CloseSettings(start);
            // The saved "mi" is read through a fresh settings service after the panel is closed.
            Assert.Equal("mi", Restarted().Get("DistanceUnit", ""));

            SettingsCombo(start, o => o.Any(x => x.Key == "mi")).SelectedIndex = 0;
            Dispatcher.UIThread.RunJobs();
            // Switching back adds exactly one more entry, false.
            Assert.Equal(new[] { true, false }, flips);
        }
        finally
        {
            Einheiten.Geaendert -= Count;
            // The handler is removed and the unit is reset to km, so tests that follow start in
            // kilometres.
            Einheiten.Setze("km");
        }
    }

    [AvaloniaFact]
    public async Task ChosenUserProfileIsKept()
    {
        using var start = await RealStart.RunAsync();
        start.Vm.OpenSettings(null);
        Dispatcher.UIThread.RunJobs();
        // The features expander is opened before the profile list is looked up.
        start.Main.GetVisualDescendants().OfType<SettingsView>().Single().FindControl<Expander>("ExpFeatures")!.IsExpanded = true;
        var profile = SettingsCombo(start, o => o.Any(x => x.Label == Loc.Instance["TextUserProfiles_EXPERT"]));
        // The value "3" has to set the Expert mode and be stored as the integer 3.
        profile.SelectedValue = "3";
        Dispatcher.UIThread.RunJobs();

        Assert.Equal(UserProfileMode.Expert, UserProfileService.Instance.Mode);
        Assert.Equal(3, Restarted().Get("SelectedUserProfile", 0));
    }

    [AvaloniaFact]
    public async Task OfflineExtrasOptionsToggle()
    {
        using var start = await RealStart.RunAsync(UnreachablePacks);
        var window = await OpenOfflineMapsWindow(start);
        window.FindControl<Expander>("ExtrasExpander")!.IsExpanded = true;
        Dispatcher.UIThread.RunJobs();

        var tiers = window.FindControl<OfflineExtrasSection>("ExtrasSection")!.GetVisualDescendants().OfType<CheckBox>()
            .Where(c => c.IsEffectivelyVisible).ToList();
        // Only visible check boxes are counted; the extras section shows five of them.
        Assert.Equal(5, tiers.Count);
        tiers[0].IsChecked = !tiers[0].IsChecked;
        var settings = DorsaTia.App.App.Services!.GetRequiredService<ISettingsService>();
        // The default passed in is the opposite of the expected value, so the assertion passes
        // only if the toggle wrote the setting.
        Assert.Equal(tiers[0].IsChecked, settings.Get("CurvyTier1Enabled", !tiers[0].IsChecked));
    }

    [AvaloniaFact]
    public async Task RegionDownloadEndsInTheFailure()
    {
        using var start = await RealStart.RunAsync(UnreachablePacks);
        var window = await OpenOfflineMapsWindow(start);
        var maps = window.FindControl<OfflineMapsSection>("MapsSection")!;
        // The first text box filters the regions; "Elba" narrows the list so that Single finds
        // exactly one download button.
        maps.GetVisualDescendants().OfType<TextBox>().First().Text = "Elba";
        Dispatcher.UIThread.RunJobs();

        var download = maps.GetVisualDescendants().OfType<Button>()
            .Single(b => b.DataContext is OfflineRegionItemViewModel row && b.Command == row.DownloadCommand);
        var region = (OfflineRegionItemViewModel)download.DataContext!;
        // What the button's click does: its command.
        download.Command!.Execute(download.CommandParameter);
        // The pack server is unreachable, so the download ends in the failed status and the row is
        // no longer busy.
        await RealStart.Until(() => region.StatusText == Loc.Instance["OfflineMaps_DownloadFailed"],
            () => "status stays " + region.StatusText);
        Assert.False(region.IsBusy);
    }

    [AvaloniaFact]
    public async Task CloudWindowShowsItsListsAndTheFirstCommandsEnd()
    {
        using var start = await RealStart.RunAsync();
        // As the map toolbar's services button builds it, with a cloud endpoint on this machine.
        var cloud = new CloudGpxService(DorsaTia.App.App.Services!.GetRequiredService<LicenseManager>(), Unreachable);
        var vm = new TdCloudViewModel(start.Vm, cloud, DorsaTia.App.App.Services!.GetService<ISettingsService>());
        var window = new TdCloudWindow(vm, start.Vm);
        window.Show(start.Main);
        var status = window.FindControl<TextBlock>("StatusLine")!;
        // The free edition's first command (own uploads) ends in its hint.
        await RealStart.Until(() => status.Text == Loc.Instance["TdCloud_FreeEditionHint"], () => "status " + status.Text);

        var lists = window.GetVisualDescendants().OfType<ListBox>().Select(l => l.ItemsSource).ToList();
        // The window's two list boxes are bound to the track list and the route list, in that
        // order.
        Assert.Equal(new object[] { vm.Tracks, vm.Routes }, lists);
    }

    private static void UnreachablePacks(string appData)
    {
        // The settings file is loaded first so that saving keeps any values already in it.
        var settings = new JsonSettingsService(Path.Combine(appData, "settings.json"));
        settings.Load();
        settings.Set("ValhallaPackBaseUrl", Unreachable);
        settings.Set("DisplayMapPackBaseUrl", Unreachable);
        settings.Save();
    }

    private static JsonSettingsService Restarted()
    {
        var settings = new JsonSettingsService(Path.Combine(new DesktopPlatformService().GetAppDataFolder(), "settings.json"));
        settings.Load();
        return settings;
    }

    /// <summary>F7 / the settings button, then the panel's choice list that <paramref name="holds"/> the options.</summary>
    private static ComboBox SettingsCombo(RealStart start, Func<IReadOnlyList<SettingsOption>, bool> holds)
    {
        // The panel is opened only when it is closed, so a second call while it is open uses the
        // panel as it stands.
        if (!start.Vm.IsSettingsVisible) start.Vm.OpenSettings(null);
        Dispatcher.UIThread.RunJobs();
        var view = start.Main.GetVisualDescendants().OfType<SettingsView>().Single();
        // Single requires exactly one choice list whose options match the predicate.
        return view.GetVisualDescendants().OfType<ComboBox>()
            .Single(c => c.ItemsSource is IReadOnlyList<SettingsOption> o && holds(o));
    }

    private static void CloseSettings(RealStart start)
    {
        var view = start.Main.GetVisualDescendants().OfType<SettingsView>().Single();
        RealStart.Click(view.GetVisualDescendants().OfType<Button>().Single(b => Equals(b.Content, Loc.Instance["St_Close"])));
        Assert.False(start.Vm.IsSettingsVisible);
    }

    /// <summary>The map-mode button, then the offline map row's "manage offline maps" button.</summary>
    private static async Task<OfflineMapsWindow> OpenOfflineMapsWindow(RealStart start)
    {
        var grid = start.Main.GetVisualDescendants().OfType<ActionButtonGrid>().First();
        RealStart.Click(grid.GetVisualDescendants().OfType<Button>()
            .First(b => Equals(ToolTip.GetTip(b), Loc.Instance["Sh_Tooltip_MapMode"])));
        MapSelectionWindow? selection = null;
        // The predicate assigns the window it finds, so selection holds that window when the wait
        // ends.
        await RealStart.Until(() => (selection = start.Desktop.Windows.OfType<MapSelectionWindow>().FirstOrDefault()) is not null, () => "no map selection");
        RealStart.Click(selection!.GetVisualDescendants().OfType<Button>()
            .First(b => b.IsEffectivelyVisible && b.Tag is MapModeChoice { IsOfflineMode: true } && Equals(b.Content, "\uE838")));
        OfflineMapsWindow? window = null;
        await RealStart.Until(() => (window = start.Desktop.Windows.OfType<OfflineMapsWindow>().FirstOrDefault()) is not null, () => "no offline maps window");
        return window!;
    }
}
