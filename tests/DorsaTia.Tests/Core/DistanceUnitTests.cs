using DorsaTia.Core.Gpx;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;
using Xunit;

namespace DorsaTia.Tests.Core;

public class DistanceUnitTests
{
    [Fact]
    public void MapPopupDistanceFromStartIsInKilometres()
    {
        // One degree of latitude is about 111.2 km; the popup shows DistanzAbStartKm as km.
        var punkte = new List<GpxRoutePoint> { new() { Latitude = 47.0, Longitude = 11.0 }, new() { Latitude = 48.0, Longitude = 11.0 } };

        Assert.InRange(KlickTreffer.DistanzAbStartKm(new GeoLocation(48.0, 11.0), punkte)!.Value, 111.0, 111.4);
    }
}
