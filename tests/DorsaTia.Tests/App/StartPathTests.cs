using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using DorsaTia.App.Platform;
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
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DorsaTia.Tests.App;

/// <summary>What the program's own start (<see cref="RealStart"/>) builds for a new user.</summary>
[Collection(DataFolderCollection.Name)]
public sealed class StartPathTests
{
    private static readonly GeoLocation[] Two = { new(48.0, 11.0), new(48.1, 11.1) };

    [AvaloniaFact]
    public async Task StartBuildsServicesMainViewModelAndDatabaseInTheFreeEdition()
    {
        using var start = await RealStart.RunAsync();
        var (desktop, seen) = (start.Desktop, start.Seen);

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
        Assert.StartsWith(start.Sandbox.Root, services.GetRequiredService<IPlatformService>().GetAppDataFolder());
        Assert.NotNull(services.GetRequiredService<TdDatabase>());
        Assert.True(vm.IsDatabaseAvailable);
        Assert.NotNull(vm.DatabaseVm);
        Assert.True(File.Exists(Path.Combine(start.Sandbox.Root, "data", TdPaths.DatabaseFileName)));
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
}
