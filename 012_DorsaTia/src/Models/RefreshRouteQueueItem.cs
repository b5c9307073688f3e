/*
 * Pairs a track or a route view model with two flags about centring the map, so the pair can be
 * queued as one refresh request. The two classes have the same shape and differ only in the kind
 * of view model they hold.
 */
using Microsoft.Maps.MapControl.WPF;
using System.Windows;
using DorsaTia.ViewModels;

namespace DorsaTia.Models
{
    public class RefreshTrackQueueItem
    {
        public CurrentTrackViewModel Track { get; set; }

        public bool SetMapCenter { get; set; }
        public bool ForceSetMapCenter { get; set; }

        /// <summary>
        /// The parameter is named route but is stored in Track.
        /// </summary>
        public RefreshTrackQueueItem(CurrentTrackViewModel route, bool setMapCenter, bool forceSetMapCenter)
        {
            this.Track = route;
            this.SetMapCenter = setMapCenter;
            this.ForceSetMapCenter = forceSetMapCenter;
        }
    }

    public class RefreshRouteQueueItem
    {
        public RouteViewModel Route { get; set; }

        public bool SetMapCenter { get; set; }
        public bool ForceSetMapCenter { get; set; }

        public RefreshRouteQueueItem(RouteViewModel route, bool setMapCenter, bool forceSetMapCenter)
        {
            this.Route = route;
            this.SetMapCenter = setMapCenter;
            this.ForceSetMapCenter = forceSetMapCenter;
        }
    }
}
