/*
 * Builds Google Maps street-view links from latitude, longitude and heading, and supplies the
 * checks and headings they depend on. BuildForRoutePoint chains the parts: it checks the index and
 * the location, derives the heading with HeadingAlongRoute, and formats through Build, which folds
 * the heading with NormalizeHeading.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using DorsaTia.Core.Helpers;
using DorsaTia.Core.Models;

namespace DorsaTia.App.ViewModels
{
    public static class StreetViewUrlBuilder
    {
        public const string BlankUrl = "about:blank";

        public static string Build(double latitude, double longitude, double heading = 0.0)
        {
            // Invariant culture keeps a dot as decimal separator, so a comma culture cannot break
            // the comma-separated cbll pair; six decimals are fixed.
            string lat = latitude.ToString("0.000000", CultureInfo.InvariantCulture);
            string lon = longitude.ToString("0.000000", CultureInfo.InvariantCulture);

            return $"https://maps.google.com/?cbll={lat},{lon}&cbp=11,{NormalizeHeading(heading)},0,0,0&layer=c";
        }

        public static string Build(GeoLocation location, double heading = 0.0) =>
            location is null ? null : Build(location.Latitude, location.Longitude, heading);

        public static int NormalizeHeading(double heading)
        {
            // NaN or infinite headings become 0 instead of reaching the integer cast.
            if (double.IsNaN(heading) || double.IsInfinity(heading))
            {
                return 0;
            }

            // The cast truncates toward zero before the modulo, so -90.7 gives -90, then -90 % 360
            // is -90, and adding 360 yields 270; 725.9 gives 725 % 360 = 5.
            int result = (int)heading % 360;

            if (result < 0)
            {
                result += 360;
            }

            return result;
        }

        /// <summary>
        /// Der Kurs der Route am Punkt: zum naechsten Punkt hin, am letzten
        /// Punkt vom vorigen her. 0 bei nur einem Punkt oder gleichen
        /// Koordinaten.
        /// </summary>
        public static double HeadingAlongRoute(IReadOnlyList<GeoLocation> points, int index)
        {
            if (points is null || index < 0 || index >= points.Count)
            {
                return 0;
            }

            GeoLocation from = null;
            GeoLocation to = null;

            // The segment to the next point is preferred; only the last point looks back, so its
            // heading still runs in the direction of travel. With a single point neither branch
            // applies and the result is 0.
            if (index + 1 < points.Count)
            {
                from = points[index];
                to = points[index + 1];
            }
            else if (index > 0)
            {
                from = points[index - 1];
                to = points[index];
            }

            if (from is null || to is null)
            {
                return 0;
            }

            // Two points within 1e-12 degrees on both axes have no direction, so 0 is returned
            // without calling the bearing helper.
            if (Math.Abs(from.Latitude - to.Latitude) < 1e-12
                && Math.Abs(from.Longitude - to.Longitude) < 1e-12)
            {
                return 0;
            }

            return BearingHelper.DegreeBearing(from.Latitude, from.Longitude, to.Latitude, to.Longitude);
        }

        /// <summary>Der URL fuer einen Routenpunkt mit dem Kurs aus dem Verlauf
        /// der Liste; null bei ungueltigem Ort.</summary>
        public static string BuildForRoutePoint(IReadOnlyList<GeoLocation> points, int index)
        {
            if (points is null || index < 0 || index >= points.Count)
            {
                return null;
            }

            GeoLocation location = points[index];
            if (location is null || !IsValid(location))
            {
                return null;
            }

            return Build(location.Latitude, location.Longitude, HeadingAlongRoute(points, index));
        }

        public static bool IsValid(GeoLocation location)
        {
            if (location is null)
            {
                return false;
            }

            if (double.IsNaN(location.Latitude) || double.IsNaN(location.Longitude))
            {
                return false;
            }

            if (location.Latitude < -90 || location.Latitude > 90)
            {
                return false;
            }

            if (location.Longitude < -180 || location.Longitude > 180)
            {
                return false;
            }

            // A location within 1e-9 of 0,0 on both axes is invalid, while (0, 5) passes.
            return Math.Abs(location.Latitude) >= 1e-9 || Math.Abs(location.Longitude) >= 1e-9;
        }
    }
}
