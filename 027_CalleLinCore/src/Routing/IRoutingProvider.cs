/*
 * Contract for a named routing backend that asynchronously turns an ordered waypoint list and
 * options into a RouteResult, plus small routing enums whose values run from zero, unlike the
 * Models enums.
 */
using CalleLin.Core.Models;

namespace CalleLin.Core.Routing;

public interface IRoutingProvider
{
    string Name { get; }

    string DisplayName { get; }

    bool IsAvailable { get; }

    Task<RouteResult> CalculateRouteAsync(
        IReadOnlyList<GeoLocation> waypoints,
        RoutingOptions options,
        CancellationToken cancellationToken = default);
}

public enum TravelMode { Car, Truck, Bicycle, Pedestrian, Motorcycle }
public enum RouteOptimization { Fastest, Shortest }
public enum RouteWindingness { None, Low, Curvy, VeryCurvy }
public enum RouteBicycleType { Default, Road, Mountain }
