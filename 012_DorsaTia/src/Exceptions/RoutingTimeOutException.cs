/*
 * Exception for a routing timeout that holds the edited route point, the point list, the vehicle
 * and the routing profile as read-only properties.
 */
using DorsaTia.Core.Gpx;
using System;
using System.Collections.Generic;
using DorsaTia.ViewModels;

namespace DorsaTia.Exceptions
{
    public class RoutingTimeOutException : Exception
    {
        public EditGpxRoutePointViewModel RoutePoint { get; }

        public List<GpxRoutePoint> Points { get; }

        public VehicleViewModel Vehicle { get; }

        public RoutingProfileViewModel RoutingProfile { get; }

        /// <summary>
        /// Every argument is required: a null one throws ArgumentNullException naming it, so all
        /// four properties are non-null after construction.
        /// </summary>
        public RoutingTimeOutException(EditGpxRoutePointViewModel routePoint, List<GpxRoutePoint> points, VehicleViewModel vehicle, RoutingProfileViewModel routingProfile)
        {
            this.RoutePoint = routePoint ?? throw new ArgumentNullException(nameof(routePoint));
            this.Points = points ?? throw new ArgumentNullException(nameof(points));
            this.Vehicle = vehicle ?? throw new ArgumentNullException(nameof(vehicle));
            this.RoutingProfile = routingProfile ?? throw new ArgumentNullException(nameof(routingProfile));
        }
    }
}
