/*
 * Wraps one RouteViewModel as a queued request to calculate that route.
 */
using DorsaTia.ViewModels;

namespace DorsaTia.Models
{
    public class CalculateRouteQueueItem
    {
        public RouteViewModel Route { get; set; }

        public CalculateRouteQueueItem(RouteViewModel route) 
        {
            Route = route;
        }
    }
}
