/*
 * Drives the settings panel, the licence wizard, the free-edition gate, the analysis window, the
 * offline maps list and the ffmpeg lookup through real views and view models on Avalonia's
 * headless platform. Each test either runs the program's real start or builds an app-data sandbox,
 * so settings and data files are written below that sandbox and read back from there. The licence
 * tests point the manager at a server that nothing listens on, so no online check can succeed and
 * the edition stays free. InteractionRecorder stands in for the database view model's host: it
 * collects the messages the host is asked to show and gives default answers to everything else.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using DorsaTia.App.Platform;
using Avalonia.VisualTree;
using Avalonia.Threading;
using DorsaTia.App.Localization;
using DorsaTia.App.Services.Database;
using DorsaTia.App.ViewModels;
using DorsaTia.App.ViewModels.Database;
using DorsaTia.App.Views;
using DorsaTia.App.Views.LicenseUtility;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.OfflineMaps;
using DorsaTia.Core.Services;
using DorsaTia.Core.Video;
using DorsaTia.Data.Search;
using DorsaTia.Tests.Data;
using DorsaTia.Valhalla;
using Xunit;

namespace DorsaTia.Tests.App;

/// <summary>
/// xUnit runs the tests of one collection one after another, so these tests never share the data
/// folder with another test of that collection at the same time.
/// </summary>
[Collection(DataFolderCollection.Name)]
public sealed class SettingsLicenceTests
{
    /// <summary>Nothing listens here: the licence server is unreachable, as on this machine.</summary>
    private const string UnreachableLicenceServer = "http://localhost:9/";

    [AvaloniaFact]
    public async Task ChangedSettingIsKeptAfterRestart()
    {
        // Disposing the start at the end of the test shuts down what it built.
        using var start = await RealStart.RunAsync();
        // The settings are later read back from the same path, which stands in for a restart.
        string settingsPath = Path.Combine(new DesktopPlatformService().GetAppDataFolder(), "settings.json");
        // F7 / the settings button: the settings panel over the map shows the stored values.
        start.Vm.OpenSettings(null);
        // Draining the dispatcher lets the panel be built and placed in the visual tree before it
        // is searched.
        Dispatcher.UIThread.RunJobs();
        var view = start.Main.GetVisualDescendants().OfType<SettingsView>().Single();
        // The stroke box is found by its stored value 4, and Single fails if no text box or more
        // than one shows "4".
        var stroke = view.GetVisualDescendants().OfType<TextBox>().Single(b => b.Text == "4");
        stroke.Text = "7";
        // The button is matched by its localized caption, so the lookup follows the current
        // language.
        var close = view.GetVisualDescendants().OfType<Button>().Single(b => Equals(b.Content, Loc.Instance["St_Close"]));
        close.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.False(start.Vm.IsSettingsVisible);

        // A fresh service that loads the file sees only what was written to disk, so reading 7
        // shows that closing the panel saved the change.
        var restarted = new JsonSettingsService(settingsPath);
        restarted.Load();
        using var settings = new SettingsViewModel(restarted);
        Assert.Equal(7, settings.StrokeThickness);
    }

    [AvaloniaFact]
    public async Task LicenceWizardRefusesATypedKeyAndTheEditionStaysFree()
    {
        using var s = new AppDataSandbox(withDatabase: false);
        var manager = new LicenseManager(s.Settings, new CloudLicenseService(UnreachableLicenceServer));
        // LicenseGate is static, so this call makes the gate answer from this manager for the rest
        // of the test.
        LicenseGate.Initialize(manager);
        const string key = "NOT-A-LICENCE-KEY";

        var wizard = new LicenseUtilityWindow();
        wizard.Show();
        var info = Assert.IsType<LicenseUtilityInfoView>(wizard.FindControl<ContentControl>("PageHost")!.Content);
        // The wizard opens on its info page, and clicking Register replaces the PageHost content
        // with the register view.
        info.FindControl<Button>("RegisterButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        var register = Assert.IsType<LicenseUtilityRegisterView>(wizard.FindControl<ContentControl>("PageHost")!.Content);
        register.FindControl<TextBox>("UserBox")!.Text = "rider";
        register.FindControl<TextBox>("EmailBox")!.Text = "rider@example.org";
        register.FindControl<TextBox>("PwdBox")!.Text = "Secret#2024";
        var details = register.FindControl<LicenseUtilityDetailsView>("Details")!;
        // The text is captured before the key is typed, so the wait below ends on the first change
        // the key causes.
        string before = details.LicenseText;
        register.FindControl<TextBox>("KeyBox")!.Text = key;
        await AppDataSandbox.Until(() => details.LicenseText != before);

        Assert.StartsWith(Loc.Instance["Licc_EnterValidLicenseKeyHint"], details.LicenseText);
        Assert.False(register.FindControl<Button>("RegisterButton")!.IsEnabled);
        Assert.False(register.FindControl<Button>("ActivateButton")!.IsEnabled);
        // The manager refuses the same key directly, which shows the refusal does not depend on
        // the wizard's buttons.
        await Assert.ThrowsAsync<InvalidOperationException>(
            () => manager.AddLicenseToStoreAsync(key, "rider", "rider@example.org", LicenseHelper.GetSha1("Secret#2024")));
        wizard.Close();

        // Nothing was stored once the wizard closes: the key is empty, startup validation gives
        // None, and the gate reports the free edition.
        Assert.Equal("", manager.LicenseKey);
        Assert.Equal(LicenseState.None, await manager.ValidateOnStartupAsync());
        Assert.True(LicenseGate.IsFreeEdition);
        Assert.False(ProFeatures.IsProValid);
    }

    [AvaloniaFact]
    public async Task CloudUploadFromTheDatabaseInTheFreeEditionGivesTheGoProNotice()
    {
        using var s = new AppDataSandbox();
        LicenseGate.Initialize(new LicenseManager(s.Settings, new CloudLicenseService(UnreachableLicenceServer)));
        // Loading a track and adding it to the database gives the upload command something to
        // select.
        s.Main.LoadGpxFromFile(s.WriteFile("tour.gpx", DatabasePoiTests.TourGpx));
        s.Main.GpxDatabase!.AddTrack(s.Main.TrackList.Items[0]);

        DatabaseViewModel db = s.Main.DatabaseVm!;
        // DispatchProxy.Create returns an IDatabaseInteraction, and every call on it is routed to
        // InteractionRecorder.Invoke.
        var interaction = DispatchProxy.Create<IDatabaseInteraction, InteractionRecorder>();
        db.Interaction = interaction;
        db.SelectedCategory = DatabaseCategory.Tracks;
        db.RefreshView();
        // Selecting every track is what lets CanExecute return true below.
        db.SetSelection(DatabaseCategory.Tracks, db.Tracks.Cast<object>().ToList());
        Assert.True(db.UploadSelectedTracksToCloudCommand.CanExecute(null));
        await db.UploadSelectedTracksToCloudCommand.ExecuteAsync(null);

        // The proxy's static type is the interface, so it is cast through object to reach the
        // recorder's Messages.
        var messages = ((InteractionRecorder)(object)interaction).Messages;
        // Exactly one message is recorded, and it is the go-pro notice.
        Assert.Equal(Loc.Instance["TdCloud_GoProMessage"], Assert.Single(messages));
    }

    [AvaloniaFact]
    public void AnalysisWindowOfALoadedTrackShowsItsElevationProfile()
    {
        using var s = new AppDataSandbox(withDatabase: false);
        s.Main.LoadGpxFromFile(s.WriteFile("tour.gpx", DatabasePoiTests.TourGpx));
        RouteItemViewModel track = Assert.Single(s.Main.TrackList.Items);

        var window = new AnalysisWindow(track);
        window.Show();
        // The window builds its own view model from the track and exposes it as DataContext.
        var analysis = Assert.IsType<AnalysisViewModel>(window.DataContext);

        Assert.True(analysis.HasElevationData);
        // These are the elevations of the tour's points, in point order.
        Assert.Equal(new[] { 1200.0, 1500, 1900, 1700 }, analysis.ElevationCurve.Select(p => p.Value));
        Assert.Equal(0, analysis.ElevationCurve[0].DistanceKm);
        // The last point's distance matches the track distance to one decimal place.
        Assert.Equal(track.DistanceKm, analysis.ElevationCurve[^1].DistanceKm, 1);
        // 18 minutes on the road: the moving average is the distance over that time.
        Assert.Equal(track.DistanceKm / 0.3, analysis.AverageSpeedKmh, 0);
        window.Close();
    }

    [AvaloniaFact]
    public void AnalysisAverageOfASlowAndAFastLegIsTheDistanceOverTheTime()
    {
        using var s = new AppDataSandbox(withDatabase: false);
        s.Main.LoadGpxFromFile(s.WriteFile("legs.gpx", """
            <?xml version="1.0" encoding="utf-8"?>
            <gpx version="1.1" creator="apptests" xmlns="http://www.topografix.com/GPX/1/1">
              <trk><name>Zwei Tempi</name><trkseg>
                <trkpt lat="46.50" lon="10.40"><time>2024-05-01T08:00:00Z</time></trkpt>
                <trkpt lat="46.51" lon="10.40"><time>2024-05-01T08:06:00Z</time></trkpt>
                <trkpt lat="46.54" lon="10.40"><time>2024-05-01T08:12:00Z</time></trkpt>
              </trkseg></trk>
            </gpx>
            """));
        RouteItemViewModel track = Assert.Single(s.Main.TrackList.Items);

        // The view model is built without a window because only its computed speed is checked.
        var analysis = new AnalysisViewModel(track);

        // About 1.1 km and 3.3 km in 6 minutes each: 4.4 km in 12 minutes, about 22 km/h.
        Assert.Equal(track.DistanceKm / 0.2, analysis.AverageSpeedKmh, 0);
    }

    [AvaloniaFact]
    public void OfflineMapsViewModelListsTheCatalogueRegions()
    {
        using var s = new AppDataSandbox(withDatabase: false);
        // Both catalogue roots are new folders below the sandbox, so no region is installed, and
        // the assertion on HasInstalledMaps relies on that.
        var routing = new ValhallaTileCatalog(tilesRoot: Path.Combine(s.Root, "routing"), baseUrl: null, userAgent: "DorsaTia-Mac/8.0");
        var display = new DisplayMapCatalog(mapsRoot: Path.Combine(s.Root, "display"), baseUrl: null, userAgent: "DorsaTia-Mac/8.0");

        var maps = new OfflineMapsViewModel(routing, display);

        // Union removes duplicates, so a region listed in both catalogues is expected only once,
        // and pseudo regions are left out.
        var expected = routing.Catalog.Select(r => r.Id).Union(display.Catalog.Select(r => r.Id))
            .Where(id => !DisplayMapCatalog.IsPseudoRegion(id)).OrderBy(id => id);
        Assert.NotEmpty(maps.Maps);
        Assert.Equal(expected, maps.Maps.Select(m => m.Id).OrderBy(id => id));
        Assert.Equal(maps.Maps.Count, maps.FilteredMaps.Count);
        Assert.False(maps.HasInstalledMaps);
        Assert.Contains(Loc.Instance["OfflineMaps_NoActiveRegion"], maps.StatusText);

        // The middle entry is used; filtering by its upper-cased name has to keep it in the list
        // and still leave fewer rows than the full list.
        OfflineRegionItemViewModel some = maps.Maps[maps.Maps.Count / 2];
        maps.FilterText = some.Name.ToUpperInvariant();
        Assert.Contains(some, maps.FilteredMaps);
        Assert.True(maps.FilteredMaps.Count < maps.Maps.Count);
    }

    [AvaloniaFact]
    public void RenderVideoReportsFfmpegMissingUntilOneIsInTheAppFolder()
    {
        using var s = new AppDataSandbox(withDatabase: false);
        // PATH is replaced by an empty folder, so searching PATH finds no ffmpeg; the finally
        // block restores it.
        string? oldPath = Environment.GetEnvironmentVariable("PATH");
        string emptyDir = Directory.CreateDirectory(Path.Combine(s.Root, "emptybin")).FullName;
        Environment.SetEnvironmentVariable("PATH", emptyDir);
        try
        {
            string missing = string.Format(Loc.Instance["Vid_Message_FfmpegMissing"], MainWindowViewModel.FfmpegZielordner);
            // This is called before every read of FfmpegPfad that has to reflect the folders as
            // they are now.
            s.Main.FfmpegSucheVerwerfen();
            // The fixed system folders are searched too; only where they hold no ffmpeg is the
            // missing branch reachable here.
            if (!FfmpegSuche.LinuxOrte.Any(d => File.Exists(Path.Combine(d, "ffmpeg"))))
            {
                Assert.Null(s.Main.FfmpegPfad);
                Assert.Contains(missing, s.Main.TooltipRenderVideo);
            }

            // An empty file named ffmpeg in the program's target folder is enough to be found; it
            // is never run here.
            string ffmpeg = Path.Combine(Directory.CreateDirectory(MainWindowViewModel.FfmpegZielordner).FullName, "ffmpeg");
            File.WriteAllText(ffmpeg, "");
            s.Main.FfmpegSucheVerwerfen();
            Assert.Equal(ffmpeg, s.Main.FfmpegPfad);
            Assert.DoesNotContain(missing, s.Main.TooltipRenderVideo);
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", oldPath);
        }
    }
}

/// <summary>Records the messages the database view model hands to its host; every other request answers "no".</summary>
public class InteractionRecorder : DispatchProxy
{
    /// <summary>
    /// Holds the messages in the order they were shown.
    /// </summary>
    public List<string> Messages { get; } = new();

    protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
    {
        // Only ShowMessageAsync is recorded, and its first argument is the message text.
        if (targetMethod!.Name == nameof(IDatabaseInteraction.ShowMessageAsync)) Messages.Add((string)args![0]!);
        Type type = targetMethod.ReturnType;
        if (type == typeof(Task)) return Task.CompletedTask;
        // For Task<T>, T is known only at run time, so Task.FromResult is called by reflection
        // with T's default value: false for bool, which reads as "no", and null for reference
        // types.
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
        {
            Type result = type.GetGenericArguments()[0];
            return typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(result)
                .Invoke(null, new[] { result.IsValueType ? Activator.CreateInstance(result) : null });
        }
        // Other value types get their default value; void and reference types get null.
        return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
    }
}
