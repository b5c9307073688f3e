// Stand-in for the Bing Maps WPF control (Microsoft.Maps.MapControl.WPF), which is not served on NuGet.
// Compile-only plain types: a geographic position and its collections and rectangles, holding the
// values they are given; the members are the ones the program calls.

using System.Collections.ObjectModel;
using System.Globalization;

namespace Microsoft.Maps.MapControl.WPF
{
    public enum AltitudeReference
    {
        Ground,
        Ellipsoid,
        Geoid,
        SurfaceOrOcean
    }

    public class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public Location(double latitude, double longitude, double altitude)
            : this(latitude, longitude)
        {
            Altitude = altitude;
        }

        public Location(double latitude, double longitude, double altitude, AltitudeReference altitudeReference)
            : this(latitude, longitude, altitude)
        {
            AltitudeReference = altitudeReference;
        }

        public Location(Location location)
            : this(location.Latitude, location.Longitude, location.Altitude, location.AltitudeReference)
        {
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Altitude { get; set; }

        public AltitudeReference AltitudeReference { get; set; }

        public override bool Equals(object obj)
        {
            return obj is Location other
                && Latitude == other.Latitude
                && Longitude == other.Longitude
                && Altitude == other.Altitude
                && AltitudeReference == other.AltitudeReference;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Latitude, Longitude, Altitude, AltitudeReference);
        }

        public static bool operator ==(Location location1, Location location2)
        {
            if (ReferenceEquals(location1, location2))
            {
                return true;
            }
            if (location1 is null || location2 is null)
            {
                return false;
            }
            return location1.Equals(location2);
        }

        public static bool operator !=(Location location1, Location location2)
        {
            return !(location1 == location2);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{0:f5},{1:f5},{2:f5}", Latitude, Longitude, Altitude);
        }
    }

    public class LocationCollection : ObservableCollection<Location>
    {
    }

    public class LocationRect
    {
        public LocationRect()
        {
        }

        public LocationRect(double north, double west, double south, double east)
        {
            North = north;
            West = west;
            South = south;
            East = east;
        }

        public LocationRect(Location corner1, Location corner2)
            : this(Math.Max(corner1.Latitude, corner2.Latitude), Math.Min(corner1.Longitude, corner2.Longitude),
                   Math.Min(corner1.Latitude, corner2.Latitude), Math.Max(corner1.Longitude, corner2.Longitude))
        {
        }

        public LocationRect(Location center, double width, double height)
            : this(center.Latitude + height / 2.0, center.Longitude - width / 2.0, center.Latitude - height / 2.0, center.Longitude + width / 2.0)
        {
        }

        public LocationRect(IEnumerable<Location> locations)
        {
            bool first = true;
            foreach (Location location in locations)
            {
                if (first)
                {
                    North = South = location.Latitude;
                    West = East = location.Longitude;
                    first = false;
                    continue;
                }
                North = Math.Max(North, location.Latitude);
                South = Math.Min(South, location.Latitude);
                West = Math.Min(West, location.Longitude);
                East = Math.Max(East, location.Longitude);
            }
        }

        public LocationRect(LocationRect rect)
            : this(rect.North, rect.West, rect.South, rect.East)
        {
        }

        public double North { get; set; }

        public double West { get; set; }

        public double South { get; set; }

        public double East { get; set; }

        public double Width => East - West;

        public double Height => North - South;

        public Location Center => new Location((North + South) / 2.0, (West + East) / 2.0);

        public Location Northwest => new Location(North, West);

        public Location Northeast => new Location(North, East);

        public Location Southwest => new Location(South, West);

        public Location Southeast => new Location(South, East);

        public bool Intersects(LocationRect rect)
        {
            return !(rect.West > East || rect.East < West || rect.South > North || rect.North < South);
        }
    }
}
