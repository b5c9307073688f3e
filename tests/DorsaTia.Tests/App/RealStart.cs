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
using DorsaTia.Core.OfflineMaps;
using DorsaTia.Core.Routing;
using DorsaTia.Core.Services;
using DorsaTia.Data;
using DorsaTia.Valhalla;
using Microsoft.Data.Sqlite;
using Xunit;

namespace DorsaTia.Tests.App;

/// <summary>
/// The program's own start: App.OnFrameworkInitializationCompleted under a classic desktop
/// lifetime on the headless platform, as a new user starts it (empty app-data and data folders,
/// no licence, no network), with the start dialogs answered the way a user would. Dispose closes
/// the windows as a user would and puts the process-wide state back.
/// </summary>
internal sealed class RealStart : IDisposable
{
    private readonly DorsaTia.App.App _app;

    public StartSandbox Sandbox { get; } = new();
    public ClassicDesktopStyleApplicationLifetime Desktop { get; } = new() { ShutdownMode = ShutdownMode.OnExplicitShutdown };
    /// <summary>The start dialogs answered, in order.</summary>
    public List<string> Seen { get; } = new();
    public MainWindow Main => Assert.IsType<MainWindow>(Desktop.MainWindow);
    public MainWindowViewModel Vm => Assert.IsType<MainWindowViewModel>(Main.DataContext);

    private RealStart() => _app = Assert.IsType<DorsaTia.App.App>(Application.Current);

    /// <summary>
    /// Starts the program; <paramref name="beforeStart"/> gets the new user's app-data folder
    /// first (for what the user has installed). Returns once only the main window is left.
    /// </summary>
    public static async Task<RealStart> RunAsync(Action<string>? beforeStart = null)
    {
        var start = new RealStart();
        try
        {
            beforeStart?.Invoke(new DesktopPlatformService().GetAppDataFolder());
            SetLifetime(start._app, start.Desktop);
            start._app.OnFrameworkInitializationCompleted();
            // Splash, single-instance guard, services, main window, then EULA → devices → start page.
            await PumpUntil(() =>
            {
                AnswerStartDialogs(start.Desktop, start.Seen);
                return start.Seen.Contains(nameof(StartPageWindow))
                    && start.Desktop.Windows.All(w => w is MainWindow);
            }, start.Seen, start.Desktop);
            return start;
        }
        catch
        {
            start.Dispose();
            throw;
        }
    }

    public void Dispose()
    {
        // Close as a user would, but never through the lifetime's shutdown: it would stop the
        // dispatcher every headless test shares.
        Desktop.ShutdownMode = ShutdownMode.OnExplicitShutdown;
        foreach (var w in Desktop.Windows.Reverse().ToList())
            w.Close();
        Dispatcher.UIThread.RunJobs();
        Desktop.Dispose();
        SetLifetime(_app, null);
        // What the program leaves to the end of its process: the single-instance lock, and the
        // main window's handlers on the user-profile singleton (the next start raises it off the
        // UI thread, where the closed window's handler would throw).
        (typeof(DorsaTia.App.App).GetField("_einzelinstanzWache", BindingFlags.Static | BindingFlags.NonPublic)!
            .GetValue(null) as IDisposable)?.Dispose();
        typeof(UserProfileService).GetField(nameof(UserProfileService.PropertyChanged), BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(UserProfileService.Instance, null);
        Sandbox.AfterStart();
        Sandbox.Dispose();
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

    internal static IEnumerable<Button> Buttons(Window w) => w.GetVisualDescendants().OfType<Button>().Where(b => b.IsEffectivelyVisible);

    internal static void Click(Button b) => b.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    /// <summary>Runs the dispatcher in short steps until done, failing with <paramref name="what"/> after the given time.</summary>
    internal static async Task Until(Func<bool> done, Func<string>? what = null, int seconds = 30)
    {
        for (var end = DateTime.UtcNow.AddSeconds(seconds); ; await Task.Delay(20))
        {
            Dispatcher.UIThread.RunJobs();
            if (done()) return;
            Assert.True(DateTime.UtcNow < end, what?.Invoke() ?? "timed out");
        }
    }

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
    internal sealed class StartSandbox : IDisposable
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
