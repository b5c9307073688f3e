/*
 * Turns a latitude/longitude pair into display text in the notation chosen by a CoordinateFormat
 * value, with plain six-decimal numbers for any other value. DMS and DDM go through private
 * helpers that turn the sign into a hemisphere letter and split the absolute value into whole
 * degrees and minutes. The decimal separator follows the current culture.
 */
using DorsaTia.Core.Models;
using System;

namespace DorsaTia.Core.Helpers
{

    public static class CoordinateFormatter
    {
        public static string Format(double latitude, double longitude, CoordinateFormat format)
        {
            return format switch
            {
                CoordinateFormat.DecimalDegrees =>
                    $"{latitude:F6}°, {longitude:F6}°",

                CoordinateFormat.DMS =>
                    $"{ToDms(latitude, true)}, {ToDms(longitude, false)}",

                CoordinateFormat.DDM =>
                    $"{ToDdm(latitude, true)}, {ToDdm(longitude, false)}",

                _ => $"{latitude:F6}, {longitude:F6}"
            };
        }

        private static string ToDms(double value, bool isLat)
        {
            string hemi = isLat
                ? value >= 0 ? "N" : "S"
                : value >= 0 ? "E" : "W";

            value = Math.Abs(value);

            int deg = (int)value;
            // For latitude -33.8568 the hemisphere is S, deg 33, minFloat 51.408, min 51 and sec
            // 24.48, giving 33° 51' 24.5" S; ToDdm on the same value gives 33° 51.408' S.
            double minFloat = (value - deg) * 60;
            int min = (int)minFloat;
            double sec = (minFloat - min) * 60;

            return $"{deg}° {min:D2}' {sec:00.0}\" {hemi}";
        }

        private static string ToDdm(double value, bool isLat)
        {
            string hemi = isLat
                ? value >= 0 ? "N" : "S"
                : value >= 0 ? "E" : "W";

            value = Math.Abs(value);

            int deg = (int)value;
            double min = (value - deg) * 60;

            return $"{deg}° {min:00.000}' {hemi}";
        }
    }
}
