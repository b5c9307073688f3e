using System.Linq;
using System.Threading.Tasks;
using DorsaTia.Helpers;

namespace DorsaTia.ViewModels
{
    public partial class RouteViewModel
    {
        /// <summary>
        /// A route is drawn on the map while it is selected (the selected route is the current
        /// one), so it counts as visible then.
        /// </summary>
        public bool IsVisible => IsSelected;

        /// <summary>
        /// Moves the route points onto the nearest roads (RoutingProviderBase retries a leg that
        /// found no route between its waypoints with snapped points). With forceSnapToRoad every
        /// point is sent again, also those already snapped or tried before.
        /// </summary>
        public async Task SnapToRoadAsync(RoutingProfileViewModel routingProfile, bool forceSnapToRoad = false)
        {
            await SnapToRoadHelperAzureMaps.SnapPointsToRoadsAsync(RoutePoints.ToList(), routingProfile, forceSnapToRoad);
        }
    }
}
