/*
 * Notice that the Street View position changed, carrying latitude, longitude, bearing and the
 * sender.
 */
using Microsoft.Maps.MapControl.WPF;

namespace DorsaTia.Messages;

public class StreetviewLocationChangedMessage
{
    #region Public Constructors

    public StreetviewLocationChangedMessage(object sender, double latitude, double longitude, double bearing)
    {
        Sender = sender;
        Latitude = latitude;
        Longitude = longitude;
        // Builds a map Location from the same two numbers, so Location always matches the separate
        // Latitude and Longitude properties.
        Location = new Location()
        {
            Latitude = latitude,
            Longitude = longitude
        };
        Bearing = bearing;
    }

    #endregion Public Constructors

    #region Public Properties

    public double Bearing { get; }

    public double Latitude { get; }

    public double Longitude { get; }

    public Location Location { get; }

    public object Sender { get; }

    #endregion Public Properties
}
