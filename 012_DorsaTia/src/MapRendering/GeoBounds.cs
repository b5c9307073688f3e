using System;
using System.Collections.Generic;

namespace DorsaTia.MapRendering
{
    /// <summary>
    /// A latitude/longitude rectangle in degrees. Rectangles across the antimeridian are not
    /// supported: West is always the smaller longitude.
    /// </summary>
    public readonly struct GeoBounds
    {
        public GeoBounds(double south, double west, double north, double east)
        {
            South = south;
            West = west;
            North = north;
            East = east;
        }

        public double South { get; }

        public double West { get; }

        public double North { get; }

        public double East { get; }

        public double Width => East - West;

        public double Height => North - South;

        /// <summary>
        /// The smallest rectangle holding all points; null or no points give the default (an
        /// empty rectangle at 0,0).
        /// </summary>
        public static GeoBounds FromPoints(IReadOnlyList<GeoPoint> points)
        {
            if (points == null || points.Count == 0)
            {
                return default;
            }

            double south = double.MaxValue, west = double.MaxValue, north = double.MinValue, east = double.MinValue;
            for (int i = 0; i < points.Count; i++)
            {
                GeoPoint p = points[i];
                south = Math.Min(south, p.Latitude);
                north = Math.Max(north, p.Latitude);
                west = Math.Min(west, p.Longitude);
                east = Math.Max(east, p.Longitude);
            }

            return new GeoBounds(south, west, north, east);
        }

        /// <summary>
        /// The rectangle grown on every side by the given fraction of its height and width (0.2
        /// adds 20 percent at each edge); latitudes stay within -90..90.
        /// </summary>
        public GeoBounds Inflate(double fraction)
        {
            double dLat = Height * fraction;
            double dLon = Width * fraction;
            return new GeoBounds(Math.Max(-90d, South - dLat), West - dLon, Math.Min(90d, North + dLat), East + dLon);
        }

        /// <summary>True when the rectangles overlap or touch.</summary>
        public bool Intersects(GeoBounds other)
        {
            return other.West <= East && other.East >= West && other.South <= North && other.North >= South;
        }

        /// <summary>True when the point lies inside or on the edge.</summary>
        public bool Contains(GeoPoint point)
        {
            return point.Latitude >= South && point.Latitude <= North && point.Longitude >= West && point.Longitude <= East;
        }
    }
}
