using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using DorsaTia.App.Localization;
using DorsaTia.App.Platform;
using DorsaTia.App.Services;
using DorsaTia.App.Services.Routing;
using DorsaTia.App.ViewModels;
using DorsaTia.App.Views;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.Models;
using DorsaTia.Core.OfflineMaps;
using DorsaTia.Core.Routing;
using DorsaTia.Core.Services;
using DorsaTia.Data;
using DorsaTia.Tests.Data;
using DorsaTia.Valhalla;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DorsaTia.Tests.App;

/// <summary>
/// The program's own start: App.OnFrameworkInitializationCompleted under a classic desktop
/// lifetime on the headless platform, as a new user starts it (empty app-data and data folders,
/// no licence, no network), with the start dialogs answered the way a user would.
/// </summary>
[Collection(DataFolderCollection.Name)]
public sealed class StartPathTests
{
    private static readonly GeoLocation[] Two = { new(48.0, 11.0), new(48.1, 11.1) };

    [AvaloniaFact]
    public async Task StartBuildsServicesMainViewModelAndDatabaseInTheFreeEdition()
    {
        var app = Assert.IsType<DorsaTia.App.App>(Application.Current);
        using var sandbox = new StartSandbox();
        var desktop = new ClassicDesktopStyleApplicationLifetime { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        SetLifetime(app, desktop);
        var seen = new List<string>();
        try
        {
            app.OnFrameworkInitializationCompleted();

            // Splash, single-instance guard, services, main window, then EULA → devices → start page.
            await PumpUntil(() =>
            {
                AnswerStartDialogs(desktop, seen);
                return seen.Contains(nameof(StartPageWindow))
                    && desktop.Windows.All(w => w is MainWindow);
            }, seen, desktop);

            // Only the main window is left: it replaced the splash as the lifetime's main window.
            var mainWindow = Assert.IsType<MainWindow>(desktop.MainWindow);
            Assert.Same(mainWindow, Assert.Single(desktop.Windows));
            Assert.True(mainWindow.IsVisible);
            Assert.Equal(ShutdownMode.OnMainWindowClose, desktop.ShutdownMode);
            Assert.Contains(nameof(EulaWindow), seen);   // first start: the EULA is asked for
            var vm = Assert.IsType<MainWindowViewModel>(mainWindow.DataContext);

            // The provider the start built: one view model, settings and database below the sandbox.
            var services = Assert.IsAssignableFrom<IServiceProvider>(DorsaTia.App.App.Services);
            Assert.Same(vm, services.GetRequiredService<MainWindowViewModel>());
            var settings = Assert.IsType<JsonSettingsService>(services.GetRequiredService<ISettingsService>());
            Assert.StartsWith(sandbox.Root, services.GetRequiredService<IPlatformService>().GetAppDataFolder());
            Assert.NotNull(services.GetRequiredService<TdDatabase>());
            Assert.True(vm.IsDatabaseAvailable);
            Assert.NotNull(vm.DatabaseVm);
            Assert.True(File.Exists(Path.Combine(sandbox.Root, "data", TdPaths.DatabaseFileName)));
            // The device selector comes whenever there are export profiles to choose from.
            if (services.GetRequiredService<DorsaTia.Core.Export.ExportProfileStore>().Profiles.Count > 0)
                Assert.Contains(nameof(DeviceSelectorWindow), seen);
            Assert.NotNull(services.GetRequiredService<RoutingProfileStore>());
            Assert.NotNull(services.GetRequiredService<ValhallaTileCatalog>());
            Assert.NotNull(services.GetRequiredService<DisplayMapCatalog>());

            // No licence key: the free edition, and the gate answers with the start's manager.
            var licence = services.GetRequiredService<LicenseManager>();
            Assert.True(licence.IsFreeEdition);
            Assert.Same(licence, LicenseGate.Current);
            Assert.True(LicenseGate.IsFreeEdition);
            Assert.False(ProFeatures.IsProValid);

            // The routers in the start's order: free ones may calculate, the Pro ones refuse.
            var providers = vm.Routing.Providers.ToList();
            Assert.Equal(7, providers.Count);
            Assert.IsType<OsrmRoutingProvider>(providers[0]);
            var crowFlies = Assert.IsType<CrowFliesRoutingProvider>(providers[1]);
            Assert.IsType<DorsaTia.Api.Valhalla.ValhallaOfflineRoutingProvider>(providers[2]);
            Assert.Equal(new[] { true, true, true, false, false, false, false },
                providers.Select(RoutingViewModel.DarfAnbieterRechnen));
            var route = await crowFlies.CalculateRouteAsync(Two, new RoutingOptions());
            Assert.Equal(Two[0].DistanceTo(Two[1]), route.DistanceMeters, 6);
            var pro = providers.Skip(3).Cast<LizenzgeschuetzterAnbieter>().ToList();
            Assert.Equal(new[] { RoutingTypeEnum.GraphHopper, RoutingTypeEnum.Here, RoutingTypeEnum.Azure, RoutingTypeEnum.Google },
                pro.Select(p => p.Art));
            foreach (var p in pro)
                await Assert.ThrowsAsync<ProLizenzErforderlichException>(() => p.CalculateRouteAsync(Two, new RoutingOptions()));
            Assert.NotNull(vm.Routing.SelectedProvider);
            Assert.Empty(vm.RoutesList.Items);
            Assert.Empty(vm.TrackList.Items);

            // The EULA's unticked "show at start" is kept in the settings: the next start skips it.
            Assert.False(settings.Get("DisplayEulaView", true));
        }
        finally
        {
            // Close as a user would, but never through the lifetime's shutdown: it would stop the
            // dispatcher every headless test shares.
            desktop.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            foreach (var w in desktop.Windows.Reverse().ToList())
                w.Close();
            Dispatcher.UIThread.RunJobs();
            desktop.Dispose();
            SetLifetime(app, null);
            sandbox.AfterStart();
        }
    }

    /// <summary>
    /// What SetupWithLifetime does before the set-up, done afterwards: Avalonia 11.3 refuses a new
    /// ApplicationLifetime once the application is set up (the headless session sets it up without
    /// one), so the lifetime goes into the field the getter reads; and the lifetime's window list is
    /// only kept after its BeforeInit (internal ISetupApplicationLifetime), which subscribes to
    /// every window's open and close.
    /// </summary>
    private static void SetLifetime(Application app, ClassicDesktopStyleApplicationLifetime? lifetime)
    {
        typeof(Application).GetField("_applicationLifetime", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(app, lifetime);
        if (lifetime is not null)
            typeof(ClassicDesktopStyleApplicationLifetime).GetMethod("BeforeInit", BindingFlags.Instance | BindingFlags.NonPublic)!
                .Invoke(lifetime, null);
    }

    /// <summary>Answers whichever start dialog is open, as a user would, and notes which it was.</summary>
    private static void AnswerStartDialogs(IClassicDesktopStyleApplicationLifetime desktop, List<string> seen)
    {
        foreach (var w in desktop.Windows.ToList())
        {
            if (!w.IsVisible) continue;
            switch (w)
            {
                case SplashWindow:
                case MainWindow:
                case ProgressInfoWindow:   // the main window's start reads the archive; it closes itself
                    break;
                case EulaWindow eula:
                    seen.Add(nameof(EulaWindow));
                    // "Show at start" unticked, then OK.
                    eula.GetVisualDescendants().OfType<CheckBox>().Single().IsChecked = false;
                    Click(Buttons(eula).Single(b => b.IsDefault));
                    break;
                case DeviceSelectorWindow devices:
                    seen.Add(nameof(DeviceSelectorWindow));
                    Click(devices.FindControl<Button>("OkButton")!);
                    break;
                case StartPageWindow start:
                    seen.Add(nameof(StartPageWindow));
                    Click(Buttons(start).Single(b => b.IsCancel));
                    break;
                default:
                    // Another instance holds the single-instance lock (say, the program itself runs
                    // on this machine): "end the other one" kills nothing the lock alone found and
                    // lets the start go on. Any other message box is a fault of the start.
                    var other = Buttons(w).FirstOrDefault(b => Equals(b.Content, Loc.Instance["App_InstanceTerminateOther"]));
                    Assert.True(other is not null, "Unexpected window at start: " + w.GetType().Name + " " + w.Title + ": "
                        + string.Join(" | ", w.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text)));
                    seen.Add("SingleInstance");
                    Click(other!);
                    break;
            }
        }
    }

    private static IEnumerable<Button> Buttons(Window w) => w.GetVisualDescendants().OfType<Button>().Where(b => b.IsEffectivelyVisible);

    private static void Click(Button b) => b.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    /// <summary>Runs the dispatcher in short steps until done, bounded to a minute.</summary>
    private static async Task PumpUntil(Func<bool> done, List<string> seen, IClassicDesktopStyleApplicationLifetime desktop)
    {
        for (var end = DateTime.UtcNow.AddSeconds(60); ; await Task.Delay(20))
        {
            Dispatcher.UIThread.RunJobs();
            if (done()) return;
            Assert.True(DateTime.UtcNow < end, "start not finished within 60 s; dialogs seen: " + string.Join(", ", seen)
                + "; App.Services " + (DorsaTia.App.App.Services is null ? "unset" : "set")
                + "; main window " + desktop.MainWindow?.GetType().Name
                + "; windows " + string.Join(", ", desktop.Windows.Select(w => w.GetType().Name + (w.IsVisible ? "" : " (hidden)"))));
        }
    }

    /// <summary>
    /// A new user's machine below a temp folder (HOME, XDG_CONFIG_HOME, data folder), and the
    /// process-wide state the start sets, put back afterwards for the other tests.
    /// </summary>
    private sealed class StartSandbox : IDisposable
    {
        private static readonly string[] EnvNames = { "HOME", "XDG_CONFIG_HOME", TdPaths.DataFolderEnvironmentVariable };
        private readonly Dictionary<string, string?> _oldEnv = new();
        private readonly CultureInfo? _defaultCulture = CultureInfo.DefaultThreadCurrentCulture;
        private readonly CultureInfo? _defaultUiCulture = CultureInfo.DefaultThreadCurrentUICulture;
        private readonly CultureInfo _culture = CultureInfo.CurrentCulture;
        private readonly CultureInfo _uiCulture = CultureInfo.CurrentUICulture;
        private readonly CultureInfo _locCulture = Loc.Instance.Culture;
        private readonly Func<bool> _offlineRouting = ProFeatures.OfflineRoutingAvailableProvider;
        private readonly Func<bool> _elevationLocal = ProFeatures.ElevationDataLocalProvider;
        private readonly string? _iconFolder = RoutingProfileImages.CustomIconFolder;
        private readonly string _displayAppId = DisplayMapCatalog.AppId;
        private readonly string _valhallaAppId = ValhallaTileCatalog.AppId;
        private readonly string _lockAppId = DorsaTia.Common.Downloads.OfflineDownloadLock.AppId;

        public string Root { get; } = Path.Combine(Path.GetTempPath(), "dorsatia-start-" + Guid.NewGuid().ToString("N"));

        public StartSandbox()
        {
            foreach (string name in EnvNames) _oldEnv[name] = Environment.GetEnvironmentVariable(name);
            Environment.SetEnvironmentVariable("HOME", Path.Combine(Root, "home"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "home", ".config"));
            // A user's home has its config folder; without it the runtime reports no app-data folder.
            Directory.CreateDirectory(Path.Combine(Root, "home", ".config"));
            Environment.SetEnvironmentVariable(TdPaths.DataFolderEnvironmentVariable, Path.Combine(Root, "data"));
            TdPaths.OverrideDataFolder(Path.Combine(Root, "data"));

            // The one setting given beforehand: no mounting of cloud drives (gio) from a test.
            var settings = new JsonSettingsService(Path.Combine(new DesktopPlatformService().GetAppDataFolder(), "settings.json"));
            settings.Load();
            settings.Set(CloudMountWarmup.SettingKey, false);
            settings.Save();
        }

        /// <summary>Releases what the start built and puts the process-wide state back.</summary>
        public void AfterStart()
        {
            (DorsaTia.App.App.Services as IDisposable)?.Dispose();
            typeof(DorsaTia.App.App).GetProperty(nameof(DorsaTia.App.App.Services))!.SetValue(null, null);
            LicenseGate.Initialize(null!);
            ProFeatures.OfflineRoutingAvailableProvider = _offlineRouting;
            ProFeatures.ElevationDataLocalProvider = _elevationLocal;
            RoutingProfileImages.CustomIconFolder = _iconFolder;
            DisplayMapCatalog.AppId = _displayAppId;
            ValhallaTileCatalog.AppId = _valhallaAppId;
            DorsaTia.Common.Downloads.OfflineDownloadLock.AppId = _lockAppId;
            Loc.Instance.Culture = _locCulture;
            CultureInfo.DefaultThreadCurrentCulture = _defaultCulture;
            CultureInfo.DefaultThreadCurrentUICulture = _defaultUiCulture;
            CultureInfo.CurrentCulture = _culture;
            CultureInfo.CurrentUICulture = _uiCulture;
        }

        public void Dispose()
        {
            SqliteConnection.ClearAllPools();
            foreach (var (name, value) in _oldEnv) Environment.SetEnvironmentVariable(name, value);
            try { Directory.Delete(Root, recursive: true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
