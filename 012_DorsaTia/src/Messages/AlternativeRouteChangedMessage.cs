/*
 * Data class that holds a single RouteViewModel, set by the constructor and settable afterward.
 */
using DorsaTia.ViewModels;

namespace DorsaTia.Messages
{
    public class AlternativeRouteChangedMessage
    {
        public RouteViewModel Route { get; set; }       
        public AlternativeRouteChangedMessage(RouteViewModel route)
        {
            Route = route;     
        }
    }
}
