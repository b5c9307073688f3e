/*
 * Notice that the route point list changed. It carries the underlying GPX route points taken from
 * their editor view models, plus a flag for setting the map centre.
 */
using DorsaTia.Core.Gpx;
using System.Collections.Generic;
using System.Linq;
using DorsaTia.ViewModels;

namespace DorsaTia.Messages
{
    public class RoutePointItemsChangedMessage
    {
        #region Public Constructors

        public RoutePointItemsChangedMessage(List<EditGpxRoutePointViewModel> routePoints, bool setMapCenter)
        {
            SetMapCenter = setMapCenter;
            // A new list is always created, left empty for null or empty input, so RoutePoints is
            // never null.
            RoutePoints = new List<GpxRoutePoint>();

            if (routePoints != null && routePoints.Count > 0)
                RoutePoints.AddRange(routePoints.Select(p => p.RoutePoint));
        }

        #endregion Public Constructors

        #region Public Properties

        public List<GpxRoutePoint> RoutePoints { get; }

        public bool SetMapCenter { get; }

        #endregion Public Properties
    }
}
