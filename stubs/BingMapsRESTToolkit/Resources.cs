// Stand-in for BingMapsRESTToolkit (not usable on net10.0): plain data types of a geocoding result
// (location, point, address) and of a point snapped to a road, as the program builds and reads them.

namespace BingMapsRESTToolkit
{
    public class Coordinate
    {
        public Coordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public class Point
    {
        /// <summary>Latitude at index 0, longitude at index 1.</summary>
        public double[] Coordinates { get; set; }

        public Coordinate GetCoordinate()
        {
            if (Coordinates != null && Coordinates.Length >= 2)
            {
                return new Coordinate(Coordinates[0], Coordinates[1]);
            }
            return null;
        }
    }

    public class SnappedPoint
    {
        public Coordinate Coordinate { get; set; }
    }

    public class Address
    {
        public string AddressLine { get; set; }

        public string AdminDistrict { get; set; }

        public string AdminDistrict2 { get; set; }

        public string CountryRegion { get; set; }

        public string CountryRegionIso2 { get; set; }

        public string FormattedAddress { get; set; }

        public string Locality { get; set; }

        public string PostalCode { get; set; }
    }

    public class Location
    {
        public string Name { get; set; }

        public Point Point { get; set; }

        public Point[] GeocodePoints { get; set; }

        public Address Address { get; set; }

        public string EntityType { get; set; }
    }
}
