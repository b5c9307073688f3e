/*
 * Request to open a route stored in the database, carrying the route entity itself.
 */
using DorsaTia.DataModel;

namespace DorsaTia.Messages
{
    public class OpenRouteFromDatabaseMessage
    {
        #region Public Constructors

        public OpenRouteFromDatabaseMessage(Route route)
        {
            Route = route;
        }

        #endregion Public Constructors

        #region Public Properties

        public Route Route { get; }

        #endregion Public Properties
    }
}
