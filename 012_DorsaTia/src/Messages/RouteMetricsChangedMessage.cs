/*
 * Notice that route metrics changed, naming either the whole route or a single route point; the
 * constructor used decides which one is set, and the other stays null.
 */
using DorsaTia.Core.Gpx;
using DorsaTia.ViewModels;

namespace DorsaTia.Messages
{
    public class RouteMetricsChangedMessage
    {
        #region Public Constructors

        public RouteMetricsChangedMessage(RouteViewModel route)
        {
            Route = route;
        }

        public RouteMetricsChangedMessage(EditGpxRoutePointViewModel routePoint)
        {
            RoutePoint = routePoint;
        }

        #endregion Public Constructors

        #region Public Properties

        public RouteViewModel Route { get; }

        public EditGpxRoutePointViewModel RoutePoint { get; }

        #endregion Public Properties
    }
}
