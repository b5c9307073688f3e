/*
 * Notice that a route changed, carrying the view model of the route that changed.
 */
using DorsaTia.ViewModels;

namespace DorsaTia.Messages
{
    public class RouteChangedMessage
    {
        #region Public Constructors

        public RouteChangedMessage(RouteViewModel route)
        {
            Route = route;
        }

        #endregion Public Constructors

        #region Public Properties

        public RouteViewModel Route { get; }

        #endregion Public Properties
    }
}
