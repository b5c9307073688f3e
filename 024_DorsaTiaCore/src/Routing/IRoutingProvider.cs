/*
 * Exposes a Name, a DisplayName and an IsAvailable flag alongside CalculateRouteAsync, which takes
 * an ordered waypoint list, options, and an optional cancellation token that defaults to none.
 */
using DorsaTia.Core.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DorsaTia.Core.Routing
{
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
}
