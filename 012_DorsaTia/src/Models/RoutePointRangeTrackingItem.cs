/*
 * Keeps, for each route, a running distance and the two route points that bound a stretch of it.
 * Each route is identified by the route object itself. RoutePointRangeTrackingItem stores one
 * route's values, and RoutePointRangeTracker holds a list of items and looks them up or updates
 * them by route. DistanceItem is a separate integer range paired with a label.
 */
using DorsaTia.Core.Gpx;
using System.Collections.Generic;
using System.Linq;

namespace DorsaTia.Models
{
    public class RoutePointRangeTrackingItem
    {
        public GpxRouteEx Route { get; }
        public double Distance { get; set; }
        public GpxRoutePoint LowerBound { get; set; }
        public GpxRoutePoint UpperBound { get; set; }

        /// <summary>
        /// Every item starts at distance 0 with both bounds null until SetDistance fills them in.
        /// </summary>
        public RoutePointRangeTrackingItem(GpxRouteEx route)
        {
            Route = route;
            Distance = 0;
        }

        /// <summary>
        /// Creates one item per route in the leg, in leg order. Bounds stay unset.
        /// </summary>
        public static List<RoutePointRangeTrackingItem> Create(RouteLeg routeLeg)
        {
            var tracking = new List<RoutePointRangeTrackingItem>();
            foreach (var route in routeLeg.Routes)
            {
                tracking.Add(new RoutePointRangeTrackingItem(route));
            }
            return tracking;
        }
    };
    public class DistanceItem
    {
       
        public int LowerBound { get; set; }
        public int UpperBound { get; set;  }
        public string DisplayText { get; set; }

        /// <summary>
        /// Stores the arguments unchanged and does no check that lowerBond is not above upperRange.
        /// </summary>
        public DistanceItem(int lowerBond, int upperRange, string displayText)
        {
            LowerBound = lowerBond;
            UpperBound = upperRange;
            DisplayText = displayText;
        }
    }

    public class RoutePointRangeTracker
    {
        public List<RoutePointRangeTrackingItem> TrackingMatrix { get; } = new List<RoutePointRangeTrackingItem>();
        /// <summary>
        /// Adds one item per route in list order. A route listed twice gets two items, but the
        /// lookups below only ever reach the first one.
        /// </summary>
        public RoutePointRangeTracker(List<GpxRouteEx> routes)
        {
            foreach (var route in routes)
            {
                TrackingMatrix.Add(new RoutePointRangeTrackingItem(route));
            }
           
        }

        /// <summary>
        /// Uses First, so a route that was never passed to the constructor throws
        /// InvalidOperationException. The two bound getters below behave the same way.
        /// </summary>
        public double GetDistance(GpxRouteEx route)
        {
            return this.TrackingMatrix.First(d => d.Route == route).Distance;

        }
        public GpxRoutePoint GetLowerBound(GpxRouteEx route)
        {
            return this.TrackingMatrix.First(d => d.Route == route).LowerBound;

        }
        public GpxRoutePoint GetUpperBound(GpxRouteEx route)
        {
            return this.TrackingMatrix.First(d => d.Route == route).UpperBound;

        }
        /// <summary>
        /// Unlike the getters, an untracked route is silently ignored here, so a typo in the route
        /// reference loses the update without any error.
        /// </summary>
        public void SetDistance(GpxRouteEx route, double distance, GpxRoutePoint lowerBound, GpxRoutePoint upperBound)
        {
            var item = this.TrackingMatrix.FirstOrDefault(d => d.Route == route);
            if (item != null)
            {
                item.Distance = distance;
                item.LowerBound = lowerBound;
                item.UpperBound = upperBound;
            }

        }
    }
}
