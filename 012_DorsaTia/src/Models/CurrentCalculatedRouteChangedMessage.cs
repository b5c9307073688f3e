/*
 * Carries a route point, its calculated route and that route's index as one message; the
 * constructor sets all three, and they are only exposed through getters.
 */
using DorsaTia.ViewModels;

namespace DorsaTia.Models
{
    public class CurrentCalculatedRouteChangedMessage
    {
        public EditGpxRoutePointViewModel RoutePoint { get; }
        public CalculatedRouteViewModel CalulatedRoute { get; }
        public int CalculatedRouteIndex { get; }

        public CurrentCalculatedRouteChangedMessage(EditGpxRoutePointViewModel routePoint, CalculatedRouteViewModel calulatedRoute, int calculatedRouteIndex)
        {
            RoutePoint = routePoint;
            CalulatedRoute = calulatedRoute;
            CalculatedRouteIndex = calculatedRouteIndex;
        }
    }
}
