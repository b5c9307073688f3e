namespace DorsaTia.Core.Models
{
    /// <summary>
    /// A WGS84 rectangle given by its south-west and north-east corners.
    /// </summary>
    public sealed class BoundingBox
    {
        public GeoLocation SouthWest { get; }

        public GeoLocation NorthEast { get; }

        public BoundingBox(GeoLocation southWest, GeoLocation northEast)
        {
            SouthWest = southWest;
            NorthEast = northEast;
        }
    }
}
