/*
 * Checks the offline Valhalla routing pieces without a native engine: refusal when engine and
 * tiles are missing, the free-edition waypoint limit, tile coverage read from a tar listing, and
 * the Allanex fallback profile. Each test builds its own inputs; only the coverage test writes a
 * temporary file, which it deletes at the end.
 */
using System.Formats.Tar;
using DorsaTia.Api.Valhalla;
using DorsaTia.App.Maps;
using DorsaTia.Core.Allanex;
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

        // Unavailability shows both as a false IsAvailable and as
        // ValhallaEngineUnavailableException from CalculateRouteAsync.
        Assert.False(provider.IsAvailable);
        await Assert.ThrowsAsync<ValhallaEngineUnavailableException>(
            () => provider.CalculateRouteAsync(Abc, new RoutingOptions()));
    }

    [Fact]
    public void MoreThanFiftyWaypointsNeedPro()
    {
        // The edition is read through the given delegate, so each provider has a fixed answer for
        // its test.
        var free = new ValhallaOfflineRoutingProvider("tiles", proLicenseProvider: () => false);
        var pro = new ValhallaOfflineRoutingProvider("tiles", proLicenseProvider: () => true);

        // The limit is inclusive: 50 waypoints pass in the free edition, 51 exceed it, and with
        // Pro 51 pass.
        Assert.False(free.UeberschreitetWegpunktGrenze(50));
        Assert.True(free.UeberschreitetWegpunktGrenze(51));
        Assert.False(pro.UeberschreitetWegpunktGrenze(51));
    }

    [Fact]
    public void TileCoverageFindsThePointsTileWhenCalledAsTheRoutingDoes()
    {
        // Tile of lat 48.1, lon 11.6; callers hand over each point as (longitude, latitude).
        var tar = Path.Combine(Path.GetTempPath(), $"coverage-{Guid.NewGuid():N}.tar");
        using (var writer = new TarWriter(File.Create(tar)))
            writer.WriteEntry(new PaxTarEntry(TarEntryType.RegularFile, "2/000/795/646.gph"));

        Assert.True(ValhallaTileCoverage.CoversAll(tar, [(11.6, 48.1)]));
        // A second point whose tile is absent from the archive makes CoversAll false, even though
        // the first point is covered.
        Assert.False(ValhallaTileCoverage.CoversAll(tar, [(11.6, 48.1), (2.35, 48.85)]));
        File.Delete(tar);
    }

    [Fact]
    public void AllanexFallbackProfileRoutesAMotorcycle()
    {
        // A null argument to RoutingProfil yields the fallback profile, whose travel mode is
        // Motorcycle.
        Assert.Equal((int)TravelModeEnum.Motorcycle, AllanexRegeln.RoutingProfil(null).RoutingTravelMode);
    }
}
