/*
 * Holds a map position together with a zoom level; the second constructor builds the Location from
 * raw latitude and longitude values instead of taking an existing one.
 */
namespace DorsaTia.Models
{
    using Microsoft.Maps.MapControl.WPF;

    public class GoogleMapsLocation
    {
        #region Properties

        public Location Location { get; set; }

        public double Zoom { get; set; }

        #endregion

        #region Construction

        public GoogleMapsLocation(Location location, double zoom)
        {
            this.Location = location;
            this.Zoom = zoom;
        }

        public GoogleMapsLocation(double latitude, double longitude, double zoom)
        {
            this.Location = new Location(latitude, longitude);
            this.Zoom = zoom;
        }

        #endregion
    }
}
