/*
 * Recomputes a route's driving time from its distance and the routing profile's average speed,
 * keeping any traffic delay the route already carried. A missing or zero speed leaves the route
 * untouched.
 */
using System;
using DorsaTia.Core.Gpx;
using DorsaTia.ViewModels;

namespace DorsaTia.Helpers
{
    public class TravelTimeHelper
    {
        public static void UpdateTravelTime(RoutingProfileViewModel routingProfile, GpxRouteEx route)
        {
            if (routingProfile == null || route == null) return;

            if (routingProfile.RoutingAverageDrivingSpeed == null ||
                routingProfile.RoutingAverageDrivingSpeed == 0)
            {
                return;
            }

            if (route.Distance == null)
            {
                route.CalculateDistance();
            }

            // The old delay is taken before Duration is overwritten. If DurationWithTraffic was 3
            // h and Duration 2.5 h, the 0.5 h delay is kept, so with Distance 120 and speed 60 the
            // new values are 2 h and 2.5 h.
            if (route.DurationWithTraffic != null && route.Duration != null)
            {
                var trafficDelay = route.DurationWithTraffic - route.Duration;
                route.Duration = TimeSpan.FromHours(route.Distance.Value / routingProfile.RoutingAverageDrivingSpeed.Value);
                route.DurationWithTraffic = route.Duration + trafficDelay;
            }
            else
            {
                route.Duration = TimeSpan.FromHours(route.Distance.Value / routingProfile.RoutingAverageDrivingSpeed.Value);
            }
        }
    }
}
