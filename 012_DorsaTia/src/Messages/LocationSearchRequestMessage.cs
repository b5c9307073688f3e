/*
 * Request to search for a location for an editable route point, with the search parameters passed
 * as one string.
 */
using DorsaTia.ViewModels;

namespace DorsaTia.Messages
{
    public class LocationSearchRequestMessage
    {

        #region Public Constructors

        public LocationSearchRequestMessage(EditGpxRoutePointViewModel routePoint, string searchParameters)
        {
            RoutePoint = routePoint;
            SearchParameters = searchParameters;
        }

        #endregion Public Constructors

        #region Public Properties

        public EditGpxRoutePointViewModel RoutePoint { get; }

        public string SearchParameters { get; }

        #endregion Public Properties
    }
}
