namespace DorsaTia.Offline
{
    /// <summary>
    /// A WGS84 latitude / longitude coordinate (decimal degrees).
    /// Self-contained — deliberately does NOT reference DorsaTia.Models,
    /// so this project stays free of app dependencies.
    /// </summary>
    public sealed class GeoLocation
    {
        public double Latitude { get; }

        public double Longitude { get; }

        /// <summary>Optional altitude in metres; null if unknown.</summary>
        public double? Altitude { get; }

        /// <summary>
        /// No range check: values are kept as given, so callers own keeping latitude within ±90 and
        /// longitude within ±180.
        /// </summary>
        public GeoLocation(double latitude, double longitude, double? altitude = null)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }

        public override string ToString()
        {
            // Six fixed decimals, about 0.1 m of latitude; altitude is left out. The round-trip
            // "F" format uses the current culture, so the decimal mark can be a comma.
            return Latitude.ToString("F6") + "," + Longitude.ToString("F6");
        }
    }
}
