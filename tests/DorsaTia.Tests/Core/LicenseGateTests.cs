using DorsaTia.Core.Licensing;
using DorsaTia.Core.Maps;
using DorsaTia.Core.Models;
using DorsaTia.Core.Routing;
using DorsaTia.Tests.Data;
using Xunit;

namespace DorsaTia.Tests.Core;

/// <summary>
/// LicenseGate is static state: this test starts from an empty gate, and runs in the collection of
/// the tests that fill it (the program's start, the licence wizard), never beside them.
/// </summary>
[Collection(DataFolderCollection.Name)]
public class LicenseGateTests
{
    private static readonly GeoLocation[] Two = { new(48.0, 11.0), new(48.1, 11.1) };

    [Fact]
    public async Task WithoutLicenceManagerTheFreeEditionApplies()
    {
        LicenseGate.Initialize(null!);
        Assert.Null(LicenseGate.Current);
        Assert.True(LicenseGate.IsFreeEdition);
        Assert.False(ProFeatures.IsProValid);
        Assert.False(ProFeatures.IsCloudAllowed);
        Assert.False(ProFeatures.IsRoutingTypeAllowed(RoutingTypeEnum.Here));
        Assert.True(ProFeatures.IsRoutingTypeAllowed(RoutingTypeEnum.Valhalla));
        Assert.True(ProFeatures.IsMapModeAllowed(MapModeEnum.OfflineMap));
        Assert.False(ProFeatures.IsMapModeAllowed(MapModeEnum.OpenStreetMap));

        // The Pro notice path: a Pro routing type wrapped in the licence guard refuses ...
        var here = new LizenzgeschuetzterAnbieter(new CrowFliesRoutingProvider(), RoutingTypeEnum.Here);
        Assert.False(here.DarfRechnen);
        var refused = await Assert.ThrowsAsync<ProLizenzErforderlichException>(() => here.CalculateRouteAsync(Two, new RoutingOptions()));
        Assert.Equal(RoutingTypeEnum.Here, refused.Art);
        Assert.Equal("Straight Line", refused.Dienst);

        // ... while a free routing type passes through to the inner provider.
        var valhalla = new LizenzgeschuetzterAnbieter(new CrowFliesRoutingProvider(), RoutingTypeEnum.Valhalla);
        var result = await valhalla.CalculateRouteAsync(Two, new RoutingOptions());
        Assert.Equal(Two[0].DistanceTo(Two[1]), result.DistanceMeters, 6);
    }
}
