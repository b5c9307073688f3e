/*
 * Pairs the previous and the next RouteViewModel in one object; the constructor stores both as
 * given, without checking either for null.
 */
using DorsaTia.ViewModels;

namespace DorsaTia.Messages
{
    public class CurrentRouteChangingMessage
    {
        public RouteViewModel OldRoute { get; set; }
        public RouteViewModel NewRoute { get; set; }
        public CurrentRouteChangingMessage(RouteViewModel oldRoute, RouteViewModel newRoute)
        {
            OldRoute = oldRoute;
            NewRoute = newRoute;
        }
    }
}
