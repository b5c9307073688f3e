/*
 * Bundles a visibility flag with the RouteViewModel it applies to, both set by the single
 * constructor.
 */
using DorsaTia.ViewModels;

namespace DorsaTia.Messages
{
    public class DisplayItineraryItemsMessage
    {
        public bool IsVisible { get; set; }
        public RouteViewModel Route { get; set; }
        public DisplayItineraryItemsMessage(bool isVisible, RouteViewModel route)
        {
            IsVisible = isVisible;
            Route = route;
        }
    }
}
