using DorsaTia.Core.Gpx;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DorsaTia.Models;
using DorsaTia.ViewModels;

namespace DorsaTia.Routing
{
    /// <summary>
    /// A routing service (RoutingProviderBase and its providers): which routing type it serves,
    /// whether it works offline, and the route legs it calculates for a route or for a list of points.
    /// </summary>
    public interface IRoutingProvider
    {
        RoutingTypeEnum RoutingType { get; }

        bool CanCalculateWithoutInternet { get; }

        Task<List<RouteLeg>> CalculateRouteLegsAsync(RouteViewModel routeViewModel, RoutingProfileViewModel routingProfile, DateTime? time, GpxTimeType timeType, bool isRetry = false);

        Task<List<GpxRouteEx>> CalculateRouteLegsSpecificProviderAsync(List<GpxRoutePoint> points, RoutingProfileViewModel routingProfile, DateTime? time, GpxTimeType timeType, bool isRetry = false);
    }
}
