/*
 * Carries the map-control Location of a deleted route point, fixed at construction.
 */
using Microsoft.Maps.MapControl.WPF;

namespace DorsaTia.Messages
{
    public class RoutePointDeletedMessage
    {
        public Location Location { get; }
        public RoutePointDeletedMessage(Location location) 
        {
            Location = location;
        }
    }
}
