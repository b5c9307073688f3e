/*
 * Holds two editable route point view models, A and B, as one pair.
 */
using DorsaTia.ViewModels;

namespace DorsaTia.Helpers
{

    public class RoutePointPair
    {
        public EditGpxRoutePointViewModel A { get; set; }

        public EditGpxRoutePointViewModel B { get; set; }
    }
}
