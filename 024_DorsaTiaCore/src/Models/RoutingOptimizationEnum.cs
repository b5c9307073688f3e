using DorsaTia.Core.Routing;

namespace DorsaTia.Core.Models
{
    /// <summary>
    /// Values are fixed numbers; several depend on one routing provider, as their names show.
    /// </summary>
    public enum RoutingOptimizationEnum
    {
        None = 0,
        Distance = 1,
        Time = 2,
        TimeWithTraffic = 3,
        TimeAvoidClosure = 4,
        Scenic = 5,
        // Traffic Unaware optimized for time
        TrafficUnawareGoogle = 6,
        // Traffic Aware optimized for distance
        TrafficAwareGoogle = 7,
        // Traffic Aware optimized for time
        TrafficAwareOptimalGoogle = 8,
        StandardGraphHopper = 9,
        ScenicGraphHopper = 10,
        Eco = 11,
        Fastest = 12,
        Shortest = 13,
        Thrilling = 14,
        Alternatives = 15,
        EcoIgnoreTraffic = 16,
        FastestIgnoreTraffic = 17,
        ShortestIgnoreTraffic = 18,
        ThrillingIgnoreTraffic = 19,
        AlternativesIgnoreTraffic = 20,
        // DorsaTia proprietary algorithm
        Allanex = 21,
        // HERE-Optimierungen (von 015 benutzt)
        BestCurviness = 22,
        IncludeClimbLinks = 23,
        ShortestTimeConsiderDiff = 24,
        ExcludeClimbLinks = 25,
        BestScenicRoute = 26
    }
}
