/*
 * Holds either a track or a route view model, never both; each constructor sets one get-only
 * property, and HasTrack or HasRoute reports which one is set.
 */
using DorsaTia.ViewModels;

namespace DorsaTia.Messages
{
    public class OpenTrackOrRouteInTomTomPlanMessage
    {
        public TrackViewModel TrackViewModel { get; }
        public RouteViewModel RouteViewModel { get; }
        /// <summary>
        /// If the constructor received null, both flags are false.
        /// </summary>
        public bool HasTrack { get { return TrackViewModel != null; } }
        public bool HasRoute { get { return RouteViewModel != null; } }

        public OpenTrackOrRouteInTomTomPlanMessage(TrackViewModel trackViewModel) 
        { 
            TrackViewModel = trackViewModel;
        }
        public OpenTrackOrRouteInTomTomPlanMessage(RouteViewModel routeViewModel)
        {
            RouteViewModel = routeViewModel;
        }
    }
}
