namespace DorsaTia.MapRendering
{
    /// <summary>
    /// A position in degrees (WGS84), independent of the map control's Location class.
    /// </summary>
    public readonly struct GeoPoint
    {
        public GeoPoint(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F6},{1:F6}", Latitude, Longitude);
        }
    }
}
