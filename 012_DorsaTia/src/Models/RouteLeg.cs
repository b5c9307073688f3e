/*
 * Groups the route points of one stretch of an edited route, together with the routing profile and
 * calculation state taken from its first point. Legs are built from consecutive point pairs and
 * can be merged into one leg. The merged leg's point list keeps first-seen order without
 * duplicates.
 */
using System.Collections.Generic;
using System.Linq;
using DorsaTia.Core.Gpx;
using DorsaTia.ViewModels;

namespace DorsaTia.Models
{
    public class RouteLeg
    {
        public RoutingProfileViewModel RoutingProfile { get; private set; }
        public bool HasRoutingProfile { get; private set; }
        public bool IsCalculated { get; private set; }

        private List<EditGpxRoutePointViewModel> routePoints;

        public List<EditGpxRoutePointViewModel> RoutePoints
        {
            get
            {
                if (this.routePoints == null)
                {
                    this.routePoints = new List<EditGpxRoutePointViewModel>();
                }
                return this.routePoints;
            }
        }
        private List<GpxRouteEx> routes;

        public List<GpxRouteEx> Routes
        {
            get
            {
                if (this.routes == null)
                {
                    this.routes = new List<GpxRouteEx>();
                }
                return this.routes;
            }
        }

        public RouteLeg()
        {
        }

        public RouteLeg(EditGpxRoutePointViewModel pointFrom, EditGpxRoutePointViewModel pointTo)
        {
            RoutingProfile = pointFrom.RoutingProfile;
            if (RoutingProfile != null)
            {
                // HasRoutingProfile is true only when the starting point carries a profile other
                // than the one currently selected in the main routing options.
                HasRoutingProfile = RoutingProfile != MainViewModel.Current.RoutingOptionsViewModel.SelectedRoutingProfile;
            }

            IsCalculated = pointFrom.CurrentCalculatedRoute != null;
            RoutePoints.Add(pointFrom);
            RoutePoints.Add(pointTo);
        }

        public override string ToString()
        {
            if (RoutingProfile != null)
            {
                return $"{RoutePoints.FirstOrDefault()?.Name} - RoutingProfile:{RoutingProfile?.DisplayName} - IsCalculated:{IsCalculated}";
            }
            else
            {
                return $"{RoutePoints.FirstOrDefault()?.Name} - IsCalculated:{IsCalculated}";
            }
            
        }

        public void MergeLeg(RouteLeg legToMerge)
        {
            foreach (var routePoint in legToMerge.RoutePoints)
            {
                // Adjacent legs share their joint point, so merging [A, B] with [B, C] gives [A,
                // B, C]. Contains compares using the point type's equality.
                if (!RoutePoints.Contains(routePoint))
                {
                    RoutePoints.Add(routePoint);
                }
            }
        }

        internal static RouteLeg MergeRouteLegs(List<RouteLeg> legs)
        {
            // The merged leg starts empty, so its RoutingProfile is null, and HasRoutingProfile
            // and IsCalculated stay false whatever the input legs held.
            var newLeg = new RouteLeg();
            foreach (var leg in legs)
            {
                newLeg.MergeLeg(leg);
            }
            return newLeg;
        }
    }
}
