/*
 * Request to save a route, carrying the view model of the route to be saved.
 */
using DorsaTia.ViewModels;

namespace DorsaTia.Messages
{
    public class SaveRouteRequestedMessage
    {
        #region Public Constructors

        public SaveRouteRequestedMessage(RouteViewModel route)
        {
            Route = route;
        }

        #endregion Public Constructors

        #region Public Properties

        public RouteViewModel Route { get; }

        #endregion Public Properties
    }
}
