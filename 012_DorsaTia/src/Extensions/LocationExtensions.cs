/*
 * Extension helpers for the WPF map control's Location: validity checks, fixed-precision text
 * output and parsing of "lat,lon" strings, distance tests that copy coordinates into GpxPoint and
 * use its GetDistanceFrom, and conversions to rectangles, arrays and the Azure Maps Position type.
 * Text output uses invariant culture, so the decimal separator is a dot whatever the current
 * culture.
 */
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Globalization;
using DorsaTia.AzureMaps.Api;

namespace DorsaTia.Extensions
{
    public static class LocationExtensions
    {
        /// <summary>
        /// Both minimums must be given for the magnitude test to apply; with only one, just the NaN
        /// and infinity checks run. The test is strict: latitude -0.5 with minLatitude 0.5 fails.
        /// </summary>
        public static bool IsValid(this Location location, double? minLatitude = null, double? minLongitude = null)
        {
            if (location == null)
            {
                return false;
            }

            if (minLatitude != null && minLongitude != null)
            {
                return !double.IsNaN(location.Latitude) && !double.IsInfinity(location.Latitude) && !double.IsNaN(location.Longitude) && !double.IsInfinity(location.Longitude) && Math.Abs(location.Latitude) > minLatitude.Value && Math.Abs(location.Longitude) > minLongitude.Value;
            }

            return !double.IsNaN(location.Latitude) && !double.IsInfinity(location.Latitude) && !double.IsNaN(location.Longitude) && !double.IsInfinity(location.Longitude);
        }

        public static bool IsDefault(this Location location)
        {
            if (location == null)
            {
                return false;
            }

            // Unlike IsValid, a null location is not treated as default; NaN, infinite or exactly
            // (0, 0) coordinates are.
            return double.IsNaN(location.Latitude) || double.IsInfinity(location.Latitude) || double.IsNaN(location.Longitude) || double.IsInfinity(location.Longitude) || (location.Latitude == 0 && location.Longitude == 0);
        }

        public static string ToFormattedString(this Location location)
        {
            if (location == null)
            {
                return string.Empty;
            }
            // Seven fixed decimals: latitude 47.6 and longitude -122.33 give
            // "47.6000000,-122.3300000".
            return location.Latitude.ToString("0.0000000", CultureInfo.InvariantCulture) + "," + location.Longitude.ToString("0.0000000", CultureInfo.InvariantCulture);
        }

        public static string ToFormattedString(this Location location, string delimiter)
        {
            if (location == null)
            {
                return string.Empty;
            }
            return location.Latitude.ToString("0.0000000", CultureInfo.InvariantCulture) + delimiter + location.Longitude.ToString("0.0000000", CultureInfo.InvariantCulture);
        }

        public static string ToLatitudeLongitudeString(this Location location, string delimiter)
        {
            if (location == null)
            {
                return string.Empty;
            }
            return location.Latitude.ToString("0.0000000", CultureInfo.InvariantCulture) + delimiter + location.Longitude.ToString("0.0000000", CultureInfo.InvariantCulture);
        }

        public static string ToLongitudeLatitudeString(this Location location, string delimiter)
        {
            if (location == null)
            {
                return string.Empty;
            }
            // Longitude comes first here, e.g. "-122.3300000;47.6000000" with delimiter ";".
            return location.Longitude.ToString("0.0000000", CultureInfo.InvariantCulture) + delimiter + location.Latitude.ToString("0.0000000", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses into and returns the given instance rather than a new Location; a null location
        /// yields null without parsing.
        /// </summary>
        public static Location FromFormattedString(this Location location, string formattedString)
        {
            if (location == null)
            {
                return null;
            }
            // RemoveEmptyEntries drops empty parts, so "1,,2" still counts as two values, while
            // "1,2,3" or "1" returns null.
            string[] values = formattedString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (values == null || values.Length != 2)
            {
                return null;
            }
            // The number styles allow only a leading sign and a decimal point, so a value such as
            // "1e3" fails to parse.
            if (double.TryParse(values[0].GetTrimmedString(), NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out double lat))
            {
                if (double.TryParse(values[1].GetTrimmedString(), NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out double lon))
                {
                    // Both coordinates are assigned only after both parse, so a failed longitude
                    // leaves the location unchanged.
                    location.Latitude = lat;
                    location.Longitude = lon;
                    return location;
                }
            }
            return null;
        }

        public static string GetDisplayText(this Location location)
        {
            if (location == null)
            {
                return string.Empty;
            }
            // Display text uses five decimals and three spaces as separator, e.g. "47.60000
            // -122.33000".
            return location.Latitude.ToString("0.00000", CultureInfo.InvariantCulture) + "   " + location.Longitude.ToString("0.00000", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Only b is null-checked; a null a throws when its coordinates are read.
        /// </summary>
        public static bool IsMatch(this Location a, Location b)
        {
            if (b == null)
            {
                return false;
            }
            GpxPoint gpxPoint = new GpxPoint();
            gpxPoint.Latitude = a.Latitude;
            gpxPoint.Longitude = a.Longitude;
            GpxPoint gpxPoint2 = new GpxPoint { Latitude = b.Latitude, Longitude = b.Longitude };
            // The fixed tolerance 0.01 is compared in the units GpxPoint.GetDistanceFrom returns;
            // IsInRange and the three-argument IsMatch apply the same test with a caller-given
            // limit.
            return gpxPoint.GetDistanceFrom(gpxPoint2) <= 0.01;
        }

        public static bool IsInRange(this Location a, Location b, double range)
        {
            if (b == null)
            {
                return false;
            }
            GpxPoint gpxPoint = new GpxPoint();
            gpxPoint.Latitude = a.Latitude;
            gpxPoint.Longitude = a.Longitude;
            GpxPoint gpxPoint2 = new GpxPoint { Latitude = b.Latitude, Longitude = b.Longitude };
            return gpxPoint.GetDistanceFrom(gpxPoint2) <= range;
        }

        public static bool IsMatch(this Location a, Location b, double maxDistance)
        {
            if (b == null)
            {
                return false;
            }
            GpxPoint gpxPoint1 = new GpxPoint { Latitude = a.Latitude, Longitude = a.Longitude };
            GpxPoint gpxPoint2 = new GpxPoint { Latitude = b.Latitude, Longitude = b.Longitude };
            return maxDistance >= gpxPoint1.GetDistanceFrom(gpxPoint2);
        }

        /// <summary>
        /// Copies only latitude, longitude and altitude into a new instance, so changes to the copy
        /// leave the original untouched.
        /// </summary>
        public static Location Clone(this Location location)
        {
            return new Location { Latitude = location.Latitude, Longitude = location.Longitude, Altitude = location.Altitude };
        }

        public static LocationRect GetLocationRect(this Location location)
        {
            return new LocationRect(location, 0, 0);
        }

        public static LocationRect GetLocationRect(this Location location, double radius)
        {
            // The LocationRect width and height are full spans, so doubling the radius puts a span
            // of radius on each side of the centre: radius 0.5 gives a 1 by 1 rectangle.
            return new LocationRect(location, radius * 2, radius * 2);
        }

        public static double DistanceFrom(this Location a, Location b)
        {
            // A null on either side gives 0, the same as two identical points, so the result alone
            // cannot tell the cases apart.
            if (a == null)
            {
                return 0;
            }
            if (b == null)
            {
                return 0;
            }
            GpxPoint gpxPoint = new GpxPoint();
            gpxPoint.Latitude = a.Latitude;
            gpxPoint.Longitude = a.Longitude;
            GpxPoint gpxPoint2 = new GpxPoint { Latitude = b.Latitude, Longitude = b.Longitude };
            return gpxPoint.GetDistanceFrom(gpxPoint2);
        }

        public static double[] GetLonLatArray(this Location location)
        {
            // Longitude comes first; GetLatLonArray below gives latitude first.
            return new double[] { location.Longitude, location.Latitude };
        }

        public static double[] GetLatLonArray(this Location location)
        {
            return new double[] { location.Latitude, location.Longitude };
        }

        public static Position GetAzureApiPositon(this Location location)
        {
            // Position takes longitude as x and latitude as y.
            return new Position() { x = location.Longitude, y = location.Latitude };
        }

        public static string GetLatLonString(this Location location)
        {
            // Same text as ToFormattedString() but with no null check, so a null location throws.
            return location.Latitude.ToString("0.0000000", CultureInfo.InvariantCulture) + "," + location.Longitude.ToString("0.0000000", CultureInfo.InvariantCulture);
        }

        public static string GetLonLatString(this Location location)
        {
            return location.Longitude.ToString("0.0000000", CultureInfo.InvariantCulture) + "," + location.Latitude.ToString("0.0000000", CultureInfo.InvariantCulture);
        }
    }
}
