/*
 * Exception for a failed routing request. It keeps the router's error text, classifies it as a
 * timeout or a no-route result, and can hold the route point or point list involved. Details turns
 * that context into a short description, and GetWarning wraps the exception in a WarningViewModel.
 */
using DorsaTia.Core.Gpx;
using System;
using System.Collections.Generic;
using System.Linq;
using DorsaTia.Extensions;
using DorsaTia.ViewModels;

namespace DorsaTia.Exceptions
{
    public class RoutingErrorException : Exception
    {
        public string RoutingError { get; set; }

        public string Hint { get; set; }

        /// <summary>
        /// Matches timeout anywhere in the error text, in any casing.
        /// </summary>
        public bool IsTimeOutError => this.RoutingError != null && this.RoutingError.ToLowerInvariant().Contains("timeout");

        public bool IsNoRouteFound => this.RoutingError != null &&
            (
                this.RoutingError.Equals("NoSolution", StringComparison.InvariantCultureIgnoreCase) ||
                this.RoutingError.StartsWith("No route was found", StringComparison.InvariantCultureIgnoreCase)
            );

        public EditGpxRoutePointViewModel RoutePoint { get; set; }

        public List<GpxRoutePoint> GpxRoutePoints { get; set; }

        public RoutingErrorException(EditGpxRoutePointViewModel routePoint, string routingError) : this(routingError)
        {
            this.RoutePoint = routePoint;
        }

        public RoutingErrorException(List<GpxRoutePoint> gpxRoutePoints, string routingError) : this(routingError)
        {
            this.GpxRoutePoints = gpxRoutePoints;
        }

        /// <summary>
        /// Both other constructors chain here first, so Hint is set before their context is stored.
        /// The base Exception message keeps its default, and the error text lives only in
        /// RoutingError.
        /// </summary>
        public RoutingErrorException(string routingError)
        {
            this.RoutingError = routingError;

            // Unlike IsNoRouteFound, this Could not find check is case-sensitive.
            if (this.IsNoRouteFound || (this.RoutingError?.StartsWith("Could not find") ?? false))
            {
                this.Hint = DorsaTia.Properties.Resources.Error_NoSolution;
            }
        }

        public WarningViewModel GetWarning() => new WarningViewModel(this);

        /// <summary>
        /// Prefers the route point's name. Otherwise it uses the first and last points' names,
        /// switching to their formatted locations if either name is empty. It returns an empty
        /// string when no context is set or a location is missing.
        /// </summary>
        public string Details
        {
            get
            {
                if (this.RoutePoint != null)
                {
                    return this.RoutePoint.Name;
                }

                if (!this.GpxRoutePoints.IsNullOrEmpty())
                {
                    if (string.IsNullOrEmpty(this.GpxRoutePoints.First().Name) || string.IsNullOrEmpty(this.GpxRoutePoints.Last().Name))
                    {
                        var from = this.GpxRoutePoints.First().GetLocation()?.ToFormattedString();
                        var to = this.GpxRoutePoints.Last().GetLocation()?.ToFormattedString();

                        if (from != null && to != null)
                        {
                            return $"From: {from}\nTo: {to}";
                        }
                    }
                    else
                    {
                        return $"From: {this.GpxRoutePoints.First().Name}\nTo: {this.GpxRoutePoints.Last().Name}";
                    }
                }

                return string.Empty;
            }
        }
    }
}
