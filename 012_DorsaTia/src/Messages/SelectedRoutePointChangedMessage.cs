/*
 * Notice that the selected route point changed, carrying the editable route point view model that
 * is now selected.
 */
using DorsaTia.ViewModels;

namespace DorsaTia.Messages
{
    public class SelectedRoutePointChangedMessage
    {
        #region Public Constructors

        public SelectedRoutePointChangedMessage(EditGpxRoutePointViewModel routePoint)
        {
            RoutePoint = routePoint;
        }

        #endregion Public Constructors

        #region Public Properties

        public EditGpxRoutePointViewModel RoutePoint { get; }

        #endregion Public Properties
    }
}
