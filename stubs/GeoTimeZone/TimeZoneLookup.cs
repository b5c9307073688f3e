// Small working replacement for the GeoTimeZone package (not served on NuGet), written for
// DorsaTia.Core's TrackTimeZoneHelper, which calls TimeZoneLookup.GetTimeZone(lat, lon).Result.
// It is a coarse lookup, not the package's boundary data: a small table of rectangles (countries
// and time-zone regions, mostly Europe, plus North America, Australia, New Zealand and a few large
// countries) gives an IANA zone id; the first rectangle containing the point wins, so smaller
// areas come before the larger ones they overlap. Near borders a point can get the neighbour's
// zone. Outside the table the result is the nautical zone of the longitude band (15 degrees per
// hour) as an "Etc/GMT±N" id, or "Etc/UTC" for the band around Greenwich.

using System;
using System.Globalization;

namespace GeoTimeZone
{
    /// <summary>Result of a lookup: the IANA time-zone id.</summary>
    public sealed class TimeZoneResult
    {
        internal TimeZoneResult(string result)
        {
            Result = result;
        }

        public string Result { get; }
    }

    public static class TimeZoneLookup
    {
        // South, north, west, east (degrees), IANA id. Order matters: first match wins.
        private static readonly (double S, double N, double W, double E, string Id)[] Gebiete =
        {
            // Europe and around
            (63.0, 67.0, -25.0, -13.0, "Atlantic/Reykjavik"),
            (27.6, 29.5, -18.2, -13.3, "Atlantic/Canary"),
            (32.4, 33.2, -17.4, -16.2, "Atlantic/Madeira"),
            (36.8, 39.8, -31.5, -24.9, "Atlantic/Azores"),
            (51.4, 55.4, -10.7, -6.0, "Europe/Dublin"),
            (49.8, 60.9, -8.2, 1.8, "Europe/London"),
            (36.9, 42.2, -9.6, -6.2, "Europe/Lisbon"),
            (27.6, 35.9, -13.2, -1.0, "Africa/Casablanca"),
            (36.0, 43.8, -9.3, 4.4, "Europe/Madrid"),
            (50.7, 53.6, 3.3, 7.3, "Europe/Amsterdam"),
            (49.5, 51.5, 2.5, 6.4, "Europe/Brussels"),
            (49.4, 50.2, 5.7, 6.6, "Europe/Luxembourg"),
            (45.8, 47.8, 5.9, 10.5, "Europe/Zurich"),
            (41.3, 51.1, -5.2, 8.3, "Europe/Paris"),
            (54.5, 57.8, 8.0, 12.7, "Europe/Copenhagen"),
            (46.4, 47.8, 9.5, 13.0, "Europe/Vienna"),
            (46.4, 49.0, 13.0, 17.2, "Europe/Vienna"),
            (47.3, 55.1, 5.9, 15.0, "Europe/Berlin"),
            (48.5, 51.1, 12.1, 18.9, "Europe/Prague"),
            (49.0, 54.9, 14.1, 24.2, "Europe/Warsaw"),
            (47.7, 49.6, 16.8, 22.6, "Europe/Bratislava"),
            (45.7, 48.6, 16.1, 22.9, "Europe/Budapest"),
            (45.4, 46.9, 13.4, 16.6, "Europe/Ljubljana"),
            (36.6, 47.1, 6.6, 18.6, "Europe/Rome"),
            (42.4, 46.6, 13.5, 19.4, "Europe/Zagreb"),
            (42.5, 45.3, 15.7, 19.6, "Europe/Sarajevo"),
            (42.2, 46.2, 18.8, 23.0, "Europe/Belgrade"),
            (41.8, 43.6, 18.4, 20.4, "Europe/Podgorica"),
            (39.6, 42.7, 19.2, 21.1, "Europe/Tirane"),
            (40.8, 42.4, 20.4, 23.1, "Europe/Skopje"),
            (34.8, 41.8, 19.4, 28.3, "Europe/Athens"),
            (41.2, 44.2, 22.4, 28.6, "Europe/Sofia"),
            (43.6, 48.3, 20.3, 29.7, "Europe/Bucharest"),
            (35.8, 42.1, 26.0, 44.8, "Europe/Istanbul"),
            (57.5, 59.7, 21.8, 28.2, "Europe/Tallinn"),
            (55.7, 58.1, 21.0, 28.2, "Europe/Riga"),
            (53.9, 56.5, 21.0, 26.8, "Europe/Vilnius"),
            (59.8, 70.1, 24.2, 31.6, "Europe/Helsinki"),
            (55.3, 69.1, 11.0, 24.2, "Europe/Stockholm"),
            (57.9, 71.2, 4.5, 31.1, "Europe/Oslo"),
            (44.4, 52.4, 22.1, 40.2, "Europe/Kyiv"),
            (41.2, 70.0, 27.0, 50.0, "Europe/Moscow"),

            // North America
            (18.9, 22.3, -160.3, -154.8, "Pacific/Honolulu"),
            (51.0, 72.0, -170.0, -130.0, "America/Anchorage"),
            (31.3, 37.0, -114.8, -109.0, "America/Phoenix"),
            (24.5, 49.0, -125.0, -114.0, "America/Los_Angeles"),
            (24.5, 49.0, -114.0, -102.0, "America/Denver"),
            (24.5, 49.0, -102.0, -87.5, "America/Chicago"),
            (24.5, 49.0, -87.5, -67.0, "America/New_York"),
            (49.0, 84.0, -141.0, -120.0, "America/Vancouver"),
            (49.0, 84.0, -120.0, -110.0, "America/Edmonton"),
            (49.0, 84.0, -110.0, -102.0, "America/Regina"),
            (49.0, 84.0, -102.0, -90.0, "America/Winnipeg"),
            (44.0, 84.0, -90.0, -67.0, "America/Toronto"),
            (43.0, 84.0, -67.0, -52.0, "America/Halifax"),
            (14.5, 32.7, -118.4, -86.7, "America/Mexico_City"),

            // Oceania
            (-43.7, -39.5, 143.8, 148.5, "Australia/Hobart"),
            (-39.2, -34.0, 141.0, 150.0, "Australia/Melbourne"),
            (-29.0, -10.0, 138.0, 153.6, "Australia/Brisbane"),
            (-37.5, -28.2, 141.0, 153.7, "Australia/Sydney"),
            (-38.1, -26.0, 129.0, 141.0, "Australia/Adelaide"),
            (-26.0, -10.9, 129.0, 138.0, "Australia/Darwin"),
            (-35.2, -13.7, 112.9, 129.0, "Australia/Perth"),
            (-47.4, -34.3, 166.0, 178.6, "Pacific/Auckland"),

            // Asia, Africa, South America (large countries only)
            (24.0, 45.6, 122.9, 146.0, "Asia/Tokyo"),
            (33.0, 38.7, 124.5, 130.0, "Asia/Seoul"),
            (5.6, 20.5, 97.3, 105.7, "Asia/Bangkok"),
            (18.0, 53.6, 73.5, 135.0, "Asia/Shanghai"),
            (6.7, 35.7, 68.0, 97.4, "Asia/Kolkata"),
            (-35.0, -22.0, 16.4, 33.0, "Africa/Johannesburg"),
            (-34.0, 5.3, -53.0, -34.8, "America/Sao_Paulo"),
        };

        /// <summary>
        /// IANA id of the zone at the point (degrees); see the file header for how coarse it is.
        /// </summary>
        public static TimeZoneResult GetTimeZone(double latitude, double longitude)
        {
            if (double.IsNaN(latitude) || double.IsNaN(longitude) || latitude < -90 || latitude > 90 || longitude < -180 || longitude > 180)
                throw new ArgumentOutOfRangeException(nameof(latitude), "Coordinates out of range.");

            foreach (var g in Gebiete)
            {
                if (latitude >= g.S && latitude <= g.N && longitude >= g.W && longitude <= g.E)
                    return new TimeZoneResult(g.Id);
            }

            // Nautical band: UTC+1 covers 7.5..22.5 degrees east. Etc ids carry the inverted sign
            // (Etc/GMT-1 is UTC+1).
            int stunden = (int)Math.Round(longitude / 15.0, MidpointRounding.AwayFromZero);
            stunden = Math.Clamp(stunden, -12, 12);
            if (stunden == 0)
                return new TimeZoneResult("Etc/UTC");
            return new TimeZoneResult("Etc/GMT" + (stunden > 0 ? "-" : "+") + Math.Abs(stunden).ToString(CultureInfo.InvariantCulture));
        }
    }
}
