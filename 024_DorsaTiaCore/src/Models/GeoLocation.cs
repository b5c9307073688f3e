namespace DorsaTia.Core.Models
{
    /// <summary>
    /// A WGS84 latitude / longitude coordinate (decimal degrees).
    /// Shared by the core, the routing clients and the offline map code.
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

        /// <summary>
        /// Great-circle (haversine) distance to the other location in metres, on a sphere of
        /// radius 6,371 km; altitude is ignored.
        /// </summary>
        public double DistanceTo(GeoLocation other)
        {
            double lat1 = ToRadians(Latitude);
            double lat2 = ToRadians(other.Latitude);
            double dLat = lat2 - lat1;
            double dLon = ToRadians(other.Longitude - Longitude);
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                       + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * EarthRadiusMeters * Math.Asin(Math.Min(1.0, Math.Sqrt(a)));
        }

        /// <summary>
        /// Initial bearing to the other location in degrees, 0 (north) up to 360 clockwise.
        /// </summary>
        public double BearingTo(GeoLocation other)
        {
            double lat1 = ToRadians(Latitude);
            double lat2 = ToRadians(other.Latitude);
            double dLon = ToRadians(other.Longitude - Longitude);
            double y = Math.Sin(dLon) * Math.Cos(lat2);
            double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon);
            return (Math.Atan2(y, x) * 180.0 / Math.PI + 360.0) % 360.0;
        }

        private const double EarthRadiusMeters = 6371000.0;

        private static double ToRadians(double degrees) => degrees * Math.PI / 180.0;

        public override string ToString()
        {
            // Six fixed decimals, about 0.1 m of latitude; altitude is left out. The round-trip
            // "F" format uses the current culture, so the decimal mark can be a comma.
            return Latitude.ToString("F6") + "," + Longitude.ToString("F6");
        }
    }
}
