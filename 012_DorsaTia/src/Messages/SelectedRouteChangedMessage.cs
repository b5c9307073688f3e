/*
 * Notice that the selection changed to a track or a route. The constructor used sets one of the
 * two, and both can still be set afterwards.
 */
using DorsaTia.ViewModels;

namespace DorsaTia.Messages
{
    public class SelectedRouteChangedMessage
    {
        #region Public Constructors

        public SelectedRouteChangedMessage(TrackViewModel track)
        {
            Track = track;
        }

        public SelectedRouteChangedMessage(RouteViewModel route)
        {
            Route = route;
        }

        #endregion Public Constructors

        #region Public Properties

        public TrackViewModel Track { get; set; }

        public RouteViewModel Route { get; set; }

        #endregion Public Properties
    }
}
