/*
 * Carries a visibility flag plus either a track or a route; each constructor sets exactly one of
 * them and leaves the other null.
 */
using DorsaTia.ViewModels;

namespace DorsaTia.Messages
{
    public class DisplayTrackOrRouteDescriptionMessage
    {
        public TrackViewModel Track { get; set; }
        public RouteViewModel Route { get; set; } 
        /// <summary>
        /// Get-only, so it is fixed at construction, unlike Track and Route, which stay settable.
        /// </summary>
        public bool IsVisible { get; }
        public DisplayTrackOrRouteDescriptionMessage(bool isVisible, TrackViewModel track)
        {
            IsVisible = isVisible;
            Track = track;
        }
        public DisplayTrackOrRouteDescriptionMessage(bool isVisible, RouteViewModel route)
        {
            IsVisible = isVisible;
            Route = route;
        }
    }
}
