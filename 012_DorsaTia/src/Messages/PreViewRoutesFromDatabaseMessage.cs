/*
 * Request to preview database routes; a single route is wrapped in a new one-item list so
 * receivers get the same shape either way.
 */
using System.Collections.Generic;
using DorsaTia.DataModel;

namespace DorsaTia.Messages
{
    public class PreViewRoutesFromDatabaseMessage
    {
        #region Public Constructors

        public PreViewRoutesFromDatabaseMessage(Route route)
        {
            Routes = new List<Route>
            {
                route
            };
        }

        public PreViewRoutesFromDatabaseMessage(List<Route> routes)
        {
            // The list is stored as given, not copied, so later changes to the caller's list show
            // through, and null stays null.
            Routes = routes;
        }

        #endregion Public Constructors

        #region Public Properties

        public List<Route> Routes { get; }

        #endregion Public Properties
    }
}
