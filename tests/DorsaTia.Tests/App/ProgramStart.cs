using System;
using System.IO;
using DorsaTia.App.Localization;
using DorsaTia.App.Platform;
using DorsaTia.App.Services;
using DorsaTia.App.ViewModels;
using DorsaTia.Core.Export;
using DorsaTia.Core.Licensing;
using DorsaTia.Core.Routing;
using DorsaTia.Core.Services;
using DorsaTia.Data;
using DorsaTia.Tests.Data;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DorsaTia.Tests.App;

/// <summary>
/// The start's registrations, step for step with the program's own classes, for the job tests
/// (RoutingEditingExportTests) that need a fresh main view model per test without the start's
/// windows. The real start itself runs in <see cref="StartPathTests"/>. LicenseGate.Initialize is
/// left out: the job tests run in the free edition's default.
/// </summary>
public sealed class ProgramStart : IDisposable
{
    private readonly string? _home = Environment.GetEnvironmentVariable("HOME");
    private readonly string? _xdg = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
    private readonly string? _dataEnv = Environment.GetEnvironmentVariable(TdPaths.DataFolderEnvironmentVariable);

    public string Root { get; } = Path.Combine(Path.GetTempPath(), "dorsatia-app-" + Guid.NewGuid().ToString("N"));
    public ServiceProvider Services { get; }
    public MainWindowViewModel Vm { get; }
    public string AppDataFolder { get; }

    public ProgramStart()
    {
        // Everything the start touches goes below Root: app data (HOME/.config), data folder.
        Environment.SetEnvironmentVariable("HOME", Path.Combine(Root, "home"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "home", ".config"));
        // A user's home has its config folder; without it the runtime reports no app-data folder
        // and DesktopPlatformService would fall back to a relative "DorsaTia-Mac" (see report).
        Directory.CreateDirectory(Path.Combine(Root, "home", ".config"));
        Environment.SetEnvironmentVariable(TdPaths.DataFolderEnvironmentVariable, Path.Combine(Root, "data"));
        TdPaths.OverrideDataFolder(Path.Combine(Root, "data"));

        var platform = new DesktopPlatformService();
        AppDataFolder = platform.GetAppDataFolder();
        var settingsService = new JsonSettingsService(Path.Combine(AppDataFolder, "settings.json"));
        settingsService.Load();
        // Elevation for loaded routes comes from a server; the run has none.
        settingsService.Set("AutoCalculateElevation", false);
        Loc.Instance.SetCulture("en");

        UserProfileService.Instance.Initialize(settingsService);
        var services = new ServiceCollection();
        services.AddSingleton<IPlatformService>(platform);
        services.AddSingleton<ISettingsService>(settingsService);
        services.AddSingleton<IGeocodingService, NominatimGeocodingService>();
        services.AddSingleton<IRoadNameResolver, AzureMapsRoadNameResolver>();
        var profileStore = new ExportProfileStore(Path.Combine(AppDataFolder, "ExportProfiles.json"));
        profileStore.Load();
        services.AddSingleton(profileStore);
        var routingProfileStore = new RoutingProfileStore(
            Path.Combine(TdPaths.DataFolder, "RoutingProfiles"),
            Path.Combine(AppDataFolder, "RoutingProfiles", "RoutingProfiles.json"),
            () => LicenseManager.LocalProState(settingsService),
            "TD-Mac " + typeof(DorsaTia.App.App).Assembly.GetName().Version?.ToString(3));
        routingProfileStore.Load();
        services.AddSingleton(routingProfileStore);
        services.AddSingleton(new CloudLicenseService());
        services.AddSingleton(sp => new LicenseManager(
            sp.GetRequiredService<ISettingsService>(), sp.GetRequiredService<CloudLicenseService>()));
        services.AddSingleton(sp => new MainWindowViewModel(
            sp.GetRequiredService<ISettingsService>(), sp.GetRequiredService<IGeocodingService>()));
        services.AddSingleton(sp =>
        {
            var db = new TdDatabase();
            db.EnsureCreated(
                localize: key => Loc.Instance.TryGet(key) ?? DefaultPoiData.EnglishName(key),
                copyDefaultIcon: DorsaTia.App.Helpers.PoiIcons.EnsureBundledIcon,
                appVersion: typeof(DorsaTia.App.App).Assembly.GetName().Version?.ToString(3));
            DorsaTia.App.Helpers.PoiIcons.EnsureAllBundledIcons();
            return db;
        });
        Services = services.BuildServiceProvider();

        Vm = Services.GetRequiredService<MainWindowViewModel>();
        Vm.InitializeDatabase(Services.GetRequiredService<TdDatabase>());

        // The providers as the start registers them on the UI thread (the offline Valhalla
        // provider needs an installed region and is left out), Pro routers in the licence wrapper.
        Vm.Routing.RegisterProvider(new OsrmRoutingProvider("https://router.project-osrm.org"));
        Vm.Routing.RegisterProvider(new CrowFliesRoutingProvider());
        Vm.Routing.RegisterProvider(new LizenzgeschuetzterAnbieter(
            new DorsaTia.Api.HERE.HereRoutingProvider(DorsaTia.Core.Maps.MapApiKeys.Fuer(DorsaTia.Core.Maps.MapApiKeys.Dienst.HereMaps)),
            DorsaTia.Core.Models.RoutingTypeEnum.Here));
        Vm.Routing.RegisterProvider(new LizenzgeschuetzterAnbieter(
            new DorsaTia.Api.GraphHopper.GraphHopperRoutingProvider(DorsaTia.Core.Maps.MapApiKeys.Fuer(DorsaTia.Core.Maps.MapApiKeys.Dienst.GraphHopper)),
            DorsaTia.Core.Models.RoutingTypeEnum.GraphHopper));
        Vm.Routing.LoadProfiles(routingProfileStore.Profiles, settingsService);
    }

    public void Dispose()
    {
        Services.Dispose();
        SqliteConnection.ClearAllPools();
        Environment.SetEnvironmentVariable("HOME", _home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _xdg);
        Environment.SetEnvironmentVariable(TdPaths.DataFolderEnvironmentVariable, _dataEnv);
        try { Directory.Delete(Root, recursive: true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }
}
