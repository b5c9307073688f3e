/*
 * Recognizes Google Maps links and pulls coordinates, zoom and a place name out of them, using
 * regular expressions and invariant-culture number parsing. CanCreateRouteFromGoogleMaps and
 * CanCreatePOI only classify a URL. TryGetLocationFromGoogleMapsUrl does the parsing, and
 * TryGetPOILocationFromGoogleMapsUrl wraps it. Each public method returns false or null on empty
 * input or on any exception, and logs exceptions through Trace.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using DorsaTia.Core.Models;

namespace DorsaTia.App.Helpers
{
    #region GoogleMapsUrlHelper class

    /// <summary>
    /// Contains Google maps helper methods.
    /// </summary>
    public static class GoogleMapsUrlHelper
    {
        #region Properties

        /// <summary>
        /// The fractional group is not optional, so this matches only numbers with a decimal point.
        /// For example, "-8.6259409" matches, but "15" and the "15" in "15z" do not.
        /// </summary>
        private static readonly Regex RegexDouble = new Regex(@"-?\d+(?:\.\d+)", RegexOptions.Compiled);
        private static readonly Regex GoogleMapsDirections = new Regex(@"^(http|https)://www.google.[a-z]*/maps/dir/.*", RegexOptions.Compiled);

        #endregion Properties

        #region Methods

        /// <summary>
        /// Determines whether the specified URL can crete route from google maps.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns>True is a valid Google maps directions URL, otherwise false.</returns>
        public static bool CanCreateRouteFromGoogleMaps(string url)
        {
            try
            {
                if (string.IsNullOrEmpty(url))
                    return false;

                // A directions link is accepted only when it also holds at least two decimal
                // numbers, such as one coordinate pair.
                if (GoogleMapsDirections.IsMatch(url) && RegexDouble.IsMatch(url) && RegexDouble.Matches(url).Count >= 2)
                    return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GoogleMapsUrlHelper.CanCreateRouteFromGoogleMaps failed: {ex.Message} Url: {url}", "Error");
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified URL is valid google maps POI URL.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns>True if the URL is a valid Google maps POI, otherwise false.</returns>
        public static bool CanCreatePOI(string url)
        {
            try
            {
                if (string.IsNullOrEmpty(url))
                    return false;

                // Directions links are routes, never a single point of interest.
                if (GoogleMapsDirections.IsMatch(url))
                    return false;

                // https://www.google.de/maps/@52.7680835,8.6259409,15z
                if (Regex.IsMatch(url, @"^(http|https)://www.google.[a-z]*/maps/@.*[z]$"))
                    return false;

                // The patterns are checked in order, and the first match decides. Map-view links
                // ending in a zoom like "15z" were already rejected above.
                return new Regex[]
                {
                    new Regex(@"^(http|https)://www.google.[a-z]*/maps/place/.*"),
                    new Regex(@"^(http|https)://www.google.[a-z]*/maps/@.*"),
                    new Regex(@"^(http|https)://maps.google.[a-z]*/?.*"),
                    new Regex(@"^(http|https)://www.google.[a-z]*/maps?.*")
                }.Any(r => r.IsMatch(url));
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GoogleMapsUrlHelper.CanCreatePOI failed: {ex.Message} Url: {url}", "Error");
                return false;
            }
        }

        /// <summary>
        /// Tries to the get the location from google maps URL.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns>Location or nothing.</returns>
        public static GoogleMapsLocation TryGetLocationFromGoogleMapsUrl(string url)
        {
            try
            {
                if (string.IsNullOrEmpty(url))
                    return null;

                // Picks the first of the search, place or "@" prefixes that matches. Links with
                // none of them are rejected just below.
                var regexGoogleMaps = new[]
                    {
                        new Regex(@"^(http|https)://www.google.[a-z]*/maps/search/"),
                        new Regex(@"^(http|https)://www.google.[a-z]*/maps/place/"),
                        new Regex(@"^(http|https)://www.google.[a-z]*/maps/@")
                    }
                    .FirstOrDefault(r => r.IsMatch(url));

                var googlePart = regexGoogleMaps?.Match(url);

                if (googlePart != null && googlePart != Match.Empty)
                    url = url.Replace(googlePart.Value, string.Empty);
                else
                    return null;

                // Split in parts
                var parts = url.Split(new[] { '/', '@', ',' }, StringSplitOptions.RemoveEmptyEntries);

                // At least latitude, longitude and one more part are needed.
                if (parts.Length < 3)
                    return null;

                double lat, lon;
                // Coordinates start at null and zoom at zero, so the null checks below pass only
                // once both coordinates were parsed.
                double? latitude = null;
                double? longitude = null;
                double? zoom = 0;

                // This branch runs when some part holds a decimal number. Otherwise only the
                // three-part zoom branch and the integer fallback below remain.
                if (parts.Any(p => RegexDouble.IsMatch(p)))
                {
                    var matches = RegexDouble.Matches(url).OfType<Match>().ToList();

                    // With four or more decimal numbers, the last two are preferred, but only if
                    // both have at least five decimals. Otherwise the first two are tried under
                    // the same five-decimal rule. For example, with five matches, indexes 3 and 4
                    // are tested first.
                    if (matches.Count >= 4)
                    {
                        var latText = matches[matches.Count - 2].Value;
                        var lonText = matches[matches.Count - 1].Value;

                        // Parse location
                        if (IsDouble(latText, 5) && IsDouble(lonText, 5))
                        {
                            if (TryParse(latText, out lat) && TryParse(lonText, out lon))
                            {
                                latitude = lat;
                                longitude = lon;
                            }
                        }
                        else
                        {
                            latText = matches[0].Value;
                            lonText = matches[1].Value;

                            if (IsDouble(latText, 5) && IsDouble(lonText, 5))
                            {
                                if (TryParse(latText, out lat) && TryParse(lonText, out lon))
                                {
                                    latitude = lat;
                                    longitude = lon;
                                }
                            }
                        }
                    } 
                    else if (matches.Count >= 2)
                    {
                        // With two or three decimal numbers, the first two are taken without a
                        // decimal-count check. In the "@52.7680835,8.6259409,15z" example, these
                        // give latitude 52.7680835 and longitude 8.6259409.
                        var latText = matches[0].Value;
                        var lonText = matches[1].Value;

                        // Parse location
                        if (TryParse(latText, out lat) && TryParse(lonText, out lon))
                        {
                            latitude = lat;
                            longitude = lon;
                        }
                    }

                    // Zoom is a run of digits and dots followed by "z". "15z" gives 15 and "15.5z"
                    // gives 15.5.
                    var regexZoom = new Regex(@"[\.0-9]+z");

                    // Parse zoom
                    if (parts.Any(p => regexZoom.IsMatch(p)))
                    {
                        if (TryParse(parts.First(p => regexZoom.IsMatch(p)).Replace("z", ""), out var z))
                            zoom = z;
                    }

                    // This returns before the fallback below, so a link with parsed coordinates
                    // never reaches parts[0]/parts[1] parsing.
                    if (latitude != null && longitude != null && zoom != null)
                        return new GoogleMapsLocation(latitude.Value, longitude.Value, zoom.Value);
                }
                else if (parts.Length == 3)
                {
                    // Parse location
                    //wrong URL: https://www.google.de/maps/place/Heiliger+Hain+-+Luisenpark/@49.4837344,8.5049719,17z/data=!3m1!4b1!4m2!3m1!1s0x47979436a8a728c3:0x1197d6563c8474aa
                    //correct URL: https://www.google.de/maps/place/@49.4837344,8.5049719,17z
                    var regexZoom = new Regex(@"[\.\,0-9]*");

                    // Takes the leading run of digits and dots of the third part as zoom. "17z"
                    // yields 17. An empty run fails to parse, so zoom stays 0.
                    if (regexZoom.IsMatch(parts[2]))
                    {
                        if (TryParse(regexZoom.Match(parts[2]).Value, out var z))
                            zoom = z;
                    }
                }

                // Fallback for links without parsed coordinates: the first two parts must parse
                // as numbers themselves.
                if (TryParse(parts[0], out lat) && TryParse(parts[1], out lon))
                    return new GoogleMapsLocation(lat, lon, zoom ?? 0);
            }
            catch (Exception ex)
            {

                // Logs the whole exception, stack trace included, and then falls through to return
                // null.
                Trace.WriteLine($"GoogleMapsUrlHelper.TryGetLocationFromGoogleMapsUrl failed: {ex}", "Error");
            }

            return null;
        }

        /// <summary>
        /// Tries to get the POi location from google maps URL.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns></returns>
        public static GeoLocation TryGetPOILocationFromGoogleMapsUrl(string url)
        {
            // Null when no location could be parsed. Otherwise the latitude and longitude are
            // wrapped without the zoom.
            return TryGetLocationFromGoogleMapsUrl(url)?.Location;
        }

        /// <summary>
        /// Tries the get name from google maps URL.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns>Name or nothing.</returns>
        public static string TryGetNameFromGoogleMapsUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return null;

            // Only links carrying a "/data=" segment are treated as named places.
            if (url.IndexOf(@"/data=", StringComparison.Ordinal) == -1)
                return null;

            // Unlike the other checks, this accepts only https place links.
            var googlePart = Regex.Match(url, @"https://www.google.[a-z]*/maps/place/");

            // The name is the first path part after the prefix. "+" is turned into a space before
            // URL-decoding, so "Old+Town" becomes "Old Town" while an encoded "%2B" still decodes
            // to a literal plus.
            if (googlePart.Success)
                url = url.Replace(googlePart.Value, string.Empty);
            else
                return null;

            // Split in parts
            var parts = url.Split(new[] { '/', '@', ',' }, StringSplitOptions.RemoveEmptyEntries);

            // Parse name
            if (parts.Length >= 3)
                return HttpUtility.UrlDecode(parts[0].Replace("+", " "));

            return null;
        }

        #endregion Methods

        #region Utilities

        /// <summary>
        /// Only a leading sign and a decimal point are allowed, with "." as separator. Thousands
        /// separators, exponents, whitespace and suffixes like "z" make parsing fail.
        /// </summary>
        private static bool TryParse(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Requires a parsable number with a "." and at least minDecimals digits after it.
        /// "49.4837344" has 7 decimals and passes for 5, while "8.50" has 2 and fails.
        /// </summary>
        private static bool IsDouble(string text, int minDecimals)
        {
            if (!TryParse(text, out var d))
                return false;
            var index = text.IndexOf('.');
            if (index == -1)
                return false;
            return text.Length - index - 1 >= minDecimals;
        }

        #endregion Utilities
    }

    #endregion GoogleMapsUrlHelper class
}
