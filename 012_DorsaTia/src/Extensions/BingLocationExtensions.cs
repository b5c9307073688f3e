/*
 * Converts REST toolkit locations into the WPF map control's Location or into a GpxPoint,
 * returning null for a null input. It also rounds a map Location's coordinates in place to a given
 * number of decimals.
 */
using BingMapsRESTToolkit;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using System;
using Location = Microsoft.Maps.MapControl.WPF.Location;

namespace DorsaTia.Extensions
{
    public static class BingLocationExtensions
    {
        public static Location GetLocation(this BingMapsRESTToolkit.Location location)
        {
            if (location == null)
            {
                return null;
            }

            // Latitude and longitude both come from the location's Point, whose coordinate is
            // fetched once for each axis.
            return new Location(location.Point.GetCoordinate().Latitude, location.Point.GetCoordinate().Longitude);
        }

        public static GpxPoint ToGpxPoint(this BingMapsRESTToolkit.Location location)
        {
            if (location == null)
            {
                return null;
            }

            return new GpxPoint { Latitude = location.Point.GetCoordinate().Latitude, Longitude = location.Point.GetCoordinate().Longitude };
        }

        public static void SetPrecision(this Location location, int precision)
        {
            if (location != null)
            {
                // Math.Round uses round-half-to-even here, so 47.1234567 at precision 4 becomes
                // 47.1235; precision outside 0 to 15 throws ArgumentOutOfRangeException.
                location.Latitude = Math.Round(location.Latitude, precision);
                location.Longitude = Math.Round(location.Longitude, precision);
            }
        }
    }
}
