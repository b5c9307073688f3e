/*
 * Carries one Location from the WPF map control library, set by the constructor.
 */
using Microsoft.Maps.MapControl.WPF;

namespace DorsaTia.Messages
{
    public class MeasurementMessage
    {
        public Location Location { get; set; }
        public MeasurementMessage(Location location)
        {
            Location = location;
        }
    }
}
