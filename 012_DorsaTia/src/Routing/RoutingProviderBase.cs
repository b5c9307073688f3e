/*
 * Shared route calculation for routing providers. The entry point splits a route into legs grouped
 * by routing profile, has the derived provider compute each leg with that leg's profile or the
 * caller's, and appends the results to each leg. A "between waypoint" routing error triggers one
 * snap-to-road pass and a full recalculation. Other leg failures become warnings on the leg's
 * first point. ValidateRoutePoints lets derived providers build a route directly from a cluster of
 * nearby points.
 */
using DorsaTia.Core.Gpx;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using DorsaTia.Exceptions;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Models;
using DorsaTia.ViewModels;

namespace DorsaTia.Routing
{
    public abstract class RoutingProviderBase : IRoutingProvider
    {
        public abstract RoutingTypeEnum RoutingType { get; }
        public virtual bool CanCalculateWithoutInternet => false;
        public async virtual Task<List<RouteLeg>> CalculateRouteLegsAsync(RouteViewModel routeViewModel, RoutingProfileViewModel routingProfile, DateTime? time, GpxTimeType timeType, bool isRetry = false)
        {
            if (routeViewModel == null)
            {
                throw new ArgumentNullException(nameof(routeViewModel));
            }
            // A route needs at least two points to form a leg.
            if (routeViewModel.RoutePoints.Count < 2)
            {
                throw new ArgumentOutOfRangeException($"RoutePoints");
            }

            try
            {
                //Gets legs only
                var routeLegs = routeViewModel.RouteLegsGroupedByRoutingProfile();
                // This exception is not handled per leg. Like any failure outside the leg loop, it
                // reaches the outer catches, which log it and rethrow it.
                if (routeLegs.IsNullOrEmpty())
                {
                    throw new ArgumentOutOfRangeException("Routeslegs cannot be empty.");
                }

                //Calculate at every leg specific profile
                foreach (var legViewModel in routeLegs)
                {
                    var points = legViewModel.RoutePoints.Select(p => p.RoutePoint).ToList();
                    try
                    {
                        var routingProfileForLeg = legViewModel.HasRoutingProfile ? legViewModel.RoutingProfile : routingProfile;
                        var routes = await CalculateRouteLegsSpecificProviderAsync(points, routingProfileForLeg, time, timeType);
                        // A null or empty result leaves the leg's route list unchanged.
                        if (!routes.IsNullOrEmpty())
                        {
                            legViewModel.Routes.AddRange(routes);
                        }
                    }
                    catch (RoutingErrorException routingErrorException)
                    {
                        // Only the first attempt may retry. The recursive call passes isRetry
                        // true, so a second failure falls through to the warning instead of
                        // looping.
                        if (!isRetry)
                        {
                            if (routingErrorException.RoutingError?.Contains("between waypoint") ?? false)
                            {
                                try
                                {
                                    //No route found already tried - try to snap to road
                                    await routeViewModel.SnapToRoadAsync(routingProfile, true);
                                    // The retry's result replaces this whole pass and covers all
                                    // legs, not only the failed one.
                                    return await CalculateRouteLegsAsync(routeViewModel, routingProfile, time, timeType, true);
                                }
                                catch (Exception)
                                {
                                    // Do nothing - the original error is better than this.
                                }
                            }
                        }

                        // The warning goes on the route point matched with == against the failing
                        // leg's first point. If nothing matches, no warning is recorded, and the
                        // loop still continues with the next leg.
                        var routePoint = routeViewModel.RoutePoints.FirstOrDefault(p => p.RoutePoint == points.First());
                        routePoint?.AddWarning(routingErrorException);
                    }
                }

                return routeLegs;
            }
            catch (NotAuthorizedException ex)
            {
                Trace.WriteLine($"RouteResolverAzure.CalculateRouteLegsAsync failed: {ex}", "Error");
                throw;
            }
            catch (RoutingErrorException ex)
            {
                Trace.WriteLine($"RouteResolverAzure.CalculateRouteLegsAsync failed: {ex}", "Error");
                throw;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"RouteResolverAzure.CalculateRouteLegsAsync failed: {ex}", "Error");
                throw;
            }
        }
        public abstract Task<List<GpxRouteEx>> CalculateRouteLegsSpecificProviderAsync(List<GpxRoutePoint> points, RoutingProfileViewModel routingProfile, DateTime? time, GpxTimeType timeType, bool isRetry = false);

        /// <summary>
        /// Builds at most one route. It is returned only when every point lies closer to the first
        /// point than minimumDistance. Otherwise, or with fewer than two points, the list is empty.
        /// </summary>
        protected static List<GpxRouteEx> ValidateRoutePoints(List<GpxRoutePoint> points, string units, DateTime? time, GpxTimeType timeType, double? minimumDistance)
        {
            var result = new List<GpxRouteEx>();
            var distances = new List<double>();
            double time_T = 0;
            if (points != null && points.Count > 1)
            {
                var routePointA = points.First();
                foreach (var next in points.Skip(1))
                {
                    // Distances are measured from the first point, not between neighbours. For
                    // example, distances of 0.04 and 0.08 with a minimumDistance of 0.1 give a max
                    // of 0.08, so a route is built. A further point at 0.12 would yield no route.
                    distances.Add(next.GetDistanceFrom(routePointA));
                    if (routePointA.Time != null)
                    {
                        if (next.Time != null)
                        {
                            time_T = ((DateTime)next.Time - (DateTime)routePointA.Time).TotalMilliseconds;
                        }
                    }
                }

                if (distances.Max() < minimumDistance.Value)
                {
                    // The route lasts from the first point's time to the last timed point's;
                    // GpxRouteEx takes that duration in seconds. Without times it is 0.
                    var route = new GpxRouteEx(units, time, timeType, time_T / 1000, time_T / 1000);
                    foreach (var rp in points)
                    {
                        route.RoutePoints.Add(rp.Clone());
                    }

                    result.Add(route);
                }
            }

            return result;
        }
    }
}
