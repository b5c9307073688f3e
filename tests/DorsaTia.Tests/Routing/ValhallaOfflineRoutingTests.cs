using DorsaTia.Api.Valhalla;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;
using Xunit;

namespace DorsaTia.Tests.Routing;

public class ValhallaOfflineRoutingTests
{
    private static readonly GeoLocation[] Abc =
        [new(48.1, 11.5), new(48.2, 11.6), new(48.3, 11.55)];

    [Fact]
    public async Task WithoutEngineAndTilesTheRouteIsRefusedAsUnavailable()
    {
        // No native Valhalla library and an empty tile folder here.
        var provider = new ValhallaOfflineRoutingProvider(Path.Combine(Path.GetTempPath(), "no-valhalla-tiles"));

        // Without an engine, IsAvailable is false. The route call throws a dedicated exception
        // instead of returning a route.
        Assert.False(provider.IsAvailable);
        await Assert.ThrowsAsync<ValhallaEngineUnavailableException>(
            () => provider.CalculateRouteAsync(Abc, new RoutingOptions()));
    }

    [Fact]
    public void MoreThanFiftyWaypointsNeedPro()
    {
        var free = new ValhallaOfflineRoutingProvider("tiles", proLicenseProvider: () => false);
        var pro = new ValhallaOfflineRoutingProvider("tiles", proLicenseProvider: () => true);

        // The free limit is exactly 50: 50 passes, 51 exceeds it, and a pro license lifts it.
        Assert.False(free.UeberschreitetWegpunktGrenze(50));
        Assert.True(free.UeberschreitetWegpunktGrenze(51));
        Assert.False(pro.UeberschreitetWegpunktGrenze(51));
    }
}
