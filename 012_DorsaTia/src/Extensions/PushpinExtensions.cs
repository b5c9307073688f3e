/*
 * Extension helpers that check whether a Bing Maps pushpin has a usable position and copy that
 * position.
 */
using Microsoft.Maps.MapControl.WPF;

namespace DorsaTia.Extensions
{
    public static class PushpinExtensions
    {
        /// <summary>
        /// A latitude or longitude of exactly 0 counts as having no location, so a pin at (0, 10)
        /// returns false.
        /// </summary>
        public static bool HasLocation(this Pushpin pushpin)
        {
            return (pushpin.Location != (Microsoft.Maps.MapControl.WPF.Location)null &&
                    pushpin.Location.Latitude != 0 &&
                    pushpin.Location.Longitude != 0);
        }

        /// <summary>
        /// Returns a new Location built from only the latitude and longitude, so later changes to
        /// it do not move the pushpin.
        /// </summary>
        public static Microsoft.Maps.MapControl.WPF.Location GetLocation(this Pushpin pushpin)
        {
            return new Microsoft.Maps.MapControl.WPF.Location(pushpin.Location.Latitude, pushpin.Location.Longitude);
        }
    }
}
