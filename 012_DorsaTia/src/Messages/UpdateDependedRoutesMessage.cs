/*
 * Request to update the routes that depend on a route point, carrying that point and the list of
 * dependent route points, which is stored as given.
 */
using System.Collections.Generic;
using DorsaTia.ViewModels;

namespace DorsaTia.Messages
{
    public class UpdateDependedRoutesMessage
    {
        #region Public Constructors

        public UpdateDependedRoutesMessage(EditGpxRoutePointViewModel routePoint, List<EditGpxRoutePointViewModel> dependentRoutePoints)
        {
            RoutePoint = routePoint;
            DependentRoutePoints = dependentRoutePoints;
        }

        #endregion Public Constructors

        #region Public Properties

        public EditGpxRoutePointViewModel RoutePoint { get; }
        public List<EditGpxRoutePointViewModel> DependentRoutePoints { get; }

        #endregion Public Properties

    }
}
