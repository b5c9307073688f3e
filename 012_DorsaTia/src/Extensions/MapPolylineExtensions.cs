/*
 * Extension helpers for MapPolyline: total path length from distances between consecutive
 * Locations, a travel-time estimate built on that length, and a copy that duplicates style and
 * points.
 */
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using System.Linq;

namespace DorsaTia.Extensions
{
    public static class MapPolylineExtensions
    {
        /// <summary>
        /// The line length is in kilometres; with miles, averageSpeed is in mph and is converted to
        /// km/h first: 10 km at 20 km/h gives 30 minutes. A zero speed gives infinity or NaN before
        /// the int cast.
        /// </summary>
        public static int GetMinutes(this MapPolyline line, double averageSpeed, GpxDistanceUnit distanceUnit)
        {
            // A null line or one without locations gives distance 0, so the result is 0 minutes
            // for any non-zero speed.
            double distance = line.GetDistance();
            if (distanceUnit == GpxDistanceUnit.Miles)
            {
                return (int)System.Math.Round(distance / averageSpeed.MilesToKilometres() * 60, 0);
            }
            else
            {
                return (int)System.Math.Round((double)(distance / averageSpeed * 60), 0);
            }
        }

        public static double GetDistance(this MapPolyline line)
        {
            double distance = 0;
            if (line == null)
            {
                return 0;
            }
            if (line.Locations == null)
            {
                return 0;
            }
            if (!line.Locations.Any())
            {
                return 0;
            }
            Location start = line.Locations.First();
            // Sums each segment between neighbouring points: for A, B, C the result is d(B, A) +
            // d(C, B); a single point gives 0.
            foreach (Location l in line.Locations.Skip(1))
            {
                distance += l.DistanceFrom(start);
                start = l;
            }
            return distance;
        }

        public static MapPolyline Clone(this MapPolyline line)
        {
            MapPolyline poly = new MapPolyline();
            poly.Opacity = line.Opacity;
            poly.Fill = line.Fill;
            poly.FillRule = line.FillRule;
            poly.Stroke = line.Stroke;
            poly.StrokeThickness = line.StrokeThickness;
            poly.StrokeLineJoin = line.StrokeLineJoin;

            // A fresh collection filled with cloned Locations keeps later edits to either
            // polyline's points from reaching the other; the source's Locations must not be null
            // or the loop throws.
            poly.Locations = new LocationCollection();

            foreach (Location loc in line.Locations)
            {
                poly.Locations.Add(loc.Clone());
            }

            return poly;
        }
    }
}
