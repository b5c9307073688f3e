/*
 * Recognises map links from Google Maps, Street View, Google Earth, Kurviger and a gas-station
 * finder site, and pulls coordinates, zoom levels, place names and route stops out of them. The
 * checks and parsers rely on the static regexes declared at the top; apart from the one-entry
 * CurrentResult cache used by CanCreatePOI, no state is kept between calls. The route readers turn
 * path segments or the "data=" part into GpxRoutePoint lists, look up names or coordinates through
 * the routing resolvers, and report progress through ProgressInfoManager, always closing their
 * instance in a finally block. The location readers try several URL shapes in turn and fall back
 * to TryGetLocationFromGoogleMapsUrl. Failures are logged with Trace and end in null or false
 * rather than an exception; the Street View overload that takes a sender also broadcasts the
 * parsed position through the MVVM Light messenger.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Extensions;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Routing;
using GpxPoint = DorsaTia.Core.Gpx.GpxPoint;
using GpxRoutePoint = DorsaTia.Core.Gpx.GpxRoutePoint;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Every method is static; the only state shared between calls is the CurrentResult cache, and
    /// the public constructor does nothing.
    /// </summary>
    [Localizable(false)]
    public class UrlHelper
    {
        /// <summary>
        /// Each character in this set is dropped by RemoveReservedCharacters; lookup is by IndexOf,
        /// so order and duplicates do not matter.
        /// </summary>
        private static string ReservedCharacters { get; } = "!*'();:@&=+$,/?%#[]";

        /// <summary>
        /// The fractional group has no "?", so only numbers with a decimal point match:
        /// "47.5486911" and "-3.2" match, while "212m" and "5z" do not. Because it is unanchored,
        /// it also finds "13.5" inside "13.5z".
        /// </summary>
        private static Regex RegexDouble { get; } = new Regex(@"-?\d+(?:\.\d+)");

        /// <summary>
        /// Matches a run of digits and dots followed by "z", the zoom token of a map view, as in
        /// "5z" or "13.5z".
        /// </summary>
        private static Regex RegexZoom { get; } = new Regex(@"[\.0-9]+z");
        /// <summary>
        /// Matches a "lat,lon" pair of decimals, such as "47.57,12.03"; RemoveReservedCharacters
        /// uses it to spot a string that is only such a pair.
        /// </summary>
        private static Regex RegexLocation { get; } = new Regex(@"-?\d+(?:\.\d+),-?\d+(?:\.\d+)");
        private static Regex GoogleMapsDirections { get; } = new Regex("^(http|https)://www.google.[a-z]*/maps/dir/.*");
        /// <summary>
        /// The same prefix as GoogleMapsDirections, without the trailing wildcard; since IsMatch
        /// does not anchor the end, both match the same URLs.
        /// </summary>
        private static Regex GoogleMapsBaseAddress { get; } = new Regex("^(http|https)://www.google.[a-z]*/maps/dir/");
        /// <summary>
        /// Map-view links whose path starts with "/maps/@" and whose last character is "z", i.e. a
        /// view that ends in its zoom token.
        /// </summary>
        private static Regex GoogleMapsInitialSearch { get; } = new Regex("^(http|https)://www.google.[a-z]*/maps/@.*[z]$");
        private static Regex GoogleMapsPlace { get; } = new Regex("^(http|https)://www.google.[a-z]*/maps/place/.*");
        private static Regex RegexDoubleAt { get; } = new Regex(@"@-?\d+(?:\.\d+),-?\d+(?:\.\d+)");
        /// <summary>
        /// A data-part pair such as "!1d11.57!2d48.13"; GetLocationsFromDataSegmentAsync collects
        /// every occurrence in order.
        /// </summary>
        private static Regex RegexDoubles1d2d { get; } = new Regex(@"!1d-?\d+(?:\.\d+)!2d-?\d+(?:\.\d+)");
        /// <summary>
        /// Single data-part keys "!1d", "!2d", "!3d" and "!4d", each followed by a decimal.
        /// </summary>
        private static Regex RegexDouble1d { get; } = new Regex(@"!1d-?\d+(?:\.\d+)");
        private static Regex RegexDouble2d { get; } = new Regex(@"!2d-?\d+(?:\.\d+)");
        private static Regex RegexDouble3d { get; } = new Regex(@"!3d-?\d+(?:\.\d+)");
        private static Regex RegexDouble4d { get; } = new Regex(@"!4d-?\d+(?:\.\d+)");

        private static Regex RegexGoogleStreetViewLocation1 { get; } = new Regex(@"^(http|https)://www.google.[a-z]*/maps/@");
        private static Regex RegexGoogleStreetViewLocation2 { get; } = new Regex(@"^(http|https)://www.google.[a-z]*/maps?");
        /// <summary>
        /// The centre with its "@", and the popup form below without it, which finds the first bare
        /// decimal pair anywhere, as in "cbll=47.32,11.33".
        /// </summary>
        private static Regex RegexGoogleStreetViewCenter = new Regex(@"@-?\d+(?:\.\d+),-?\d+(?:\.\d+)");
        private static Regex RegexGoogleStreetViewCenterPopup = new Regex(@"-?\d+(?:\.\d+),-?\d+(?:\.\d+)");

        /// <summary>
        /// Google Earth web links, either a located view ("/web/@") or a search ("/web/search/").
        /// </summary>
        private static Regex RegexGoogleEarthLocation { get; } = new Regex(@"^(http|https)://earth.google.com/web/@");
        private static Regex RegexGoogleEarthSearch { get; } = new Regex("^(http|https)://earth.google.com/web/search/");
        
        /// <summary>
        /// Gas-station finder links: a "/#/" fragment, optionally followed by "@", after the listed
        /// host.
        /// </summary>
        private static Regex AralTankstellenFinder { get; } = new Regex("^(http|https)://tankstellenfinder.aral.de/#/@?.*");

        /// <summary>
        /// Kurviger route links: the host, any number of slashes, then a "?point=" query.
        /// </summary>
        private static Regex KurvigerRouteDirections { get; } = new Regex(@"^(http|https)://kurviger.de/*\?point=.*");

        /// <summary>
        /// One-entry cache shared by every caller: the last URL passed to CanCreatePOI and the
        /// answer given for it.
        /// </summary>
        private static UriHelperResult CurrentResult { get; } = new UriHelperResult();

        /// <summary>
        /// Removing Reserved Characters causes often to break down of uri
        /// So both removing and checking should be combined.
        /// </summary>
        public static string RemoveReservedCharacters(string url)
        {
            // A string that is exactly one decimal pair is returned unchanged, because the comma
            // is in ReservedCharacters and stripping it would merge the numbers: "47.57,12.03"
            // stays as it is.
            if (RegexLocation.IsMatch(url))
            {
                var m = RegexLocation.Matches(url);
                // Both conditions are needed: "47.57,12.03,5z" holds one match, but the match is
                // not the whole string, so it is stripped to "47.5712.035z".
                if (m.Count == 1 && m[0].Value == url)
                {
                    return url;
                }
            }
            if (string.IsNullOrEmpty(url)) { return string.Empty; }
            var newUrl = new StringBuilder();
            // Every character found in ReservedCharacters is skipped and the rest keep their
            // order, so "a,b/c?d" becomes "abcd".
            foreach (char character in url)
            {
                if (ReservedCharacters.IndexOf(character) == -1)
                {
                    newUrl.Append(character);
                }
            }
            return newUrl.ToString();
        }

        /// <summary>
        /// Answers whether a link points at a single place that can become a POI, reusing the
        /// cached answer when the same URL is asked again.
        /// </summary>
        public static bool CanCreatePOI(string url)
        {
            // Seeded from the cache so that, if an exception is caught, the previous answer is
            // returned and stored again.
            bool result = CurrentResult.Result;
            try
            {
                if (string.IsNullOrEmpty(url))
                {
                    // Each return assigns result first, because the finally block below writes
                    // result into the cache and must see the value being returned.
                    return result = false;
                }
                else
                {
                    // A cache hit returns at once; the finally still runs and rewrites the same
                    // URL and result.
                    if (CurrentResult.Url == url) { return CurrentResult.Result; }
                    // Finder links always qualify, and this test runs before the Google tests.
                    if (AralTankstellenFinder.IsMatch(url))
                    {
                        return result = true;
                    }
                    else if (GoogleMapsDirections.IsMatch(url) || GoogleMapsInitialSearch.IsMatch(url))
                    {
                        return result = false;
                    }
                    else if (
                        new Regex[]
                        {
                            new Regex(@"^(http|https)://www.google.[a-z]*/maps/place/.*"),
                            new Regex(@"^(http|https)://www.google.[a-z]*/maps/@.*") ,
                            new Regex(@"^(http|https)://maps.google.[a-z]*/?.*"),
                            new Regex(@"^(http|https)://www.google.[a-z]*/maps?.*")

                        }
                        .Any(r => r.IsMatch(url)))
                    {
                        return result = true;
                    }
                    else
                    {
                        return result = false;
                    }

                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("UrlHelper.CanCreatePOI failed: " + ex.Message + " Url: " + url, "Error");
            }
            finally
            {
                // Runs on every exit, including the null or empty case, so the cache always holds
                // the last URL asked about.
                CurrentResult.Result = result;
                CurrentResult.Url = url;
            }

            return result;
        }

        /// <summary>
        /// Only finder links can become gas stations; empty input and anything else give false.
        /// </summary>
        public static bool CanCreateGasStation(string url)
        {
            try
            {
                if (string.IsNullOrEmpty(url))
                {
                    return false;
                }
                else
                {
                    if (AralTankstellenFinder.IsMatch(url))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("UrlHelper.CanCreatePOI failed: " + ex.Message + " Url: " + url, "Error");
            }

            return false;
        }

        public static bool IsSteetviewUrl(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                if (RegexGoogleStreetViewLocation1.IsMatch(url) ||
                     RegexGoogleStreetViewLocation2.IsMatch(url))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only for Google Earth web links with "/web/@" or "/web/search/"; null and empty
        /// give false.
        /// </summary>
        public static bool IsGoogleEarthUrl(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                if (RegexGoogleEarthLocation.IsMatch(url) ||
                    RegexGoogleEarthSearch.IsMatch(url))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Search links ("/maps/search/") are not among these four patterns and give false.
        /// </summary>
        public static bool IsGoogleMapsUrl(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                if (GoogleMapsDirections.IsMatch(url) || GoogleMapsBaseAddress.IsMatch(url)
                    || GoogleMapsInitialSearch.IsMatch(url) || GoogleMapsPlace.IsMatch(url))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool CanCreateRouteFromGoogleMaps(string url)
        {
            try
            {
                if (string.IsNullOrEmpty(url))
                {
                    return false;
                }
                else
                {
                    if (GoogleMapsDirections.IsMatch(url))
                    {
                        // IsMatch is checked before Matches, so the count test below runs only
                        // when at least one decimal exists.
                        if (RegexDouble.IsMatch(url))
                        {
                            MatchCollection m = RegexDouble.Matches(url);
                            if (m != null && m.Count >= 2)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("UrlHelper.CanCreateRouteFromGoogleMaps failed: " + ex.Message + " Url: " + url, "Error");
            }
            return false;
        }

        /// <summary>
        /// Same test as for Google directions, applied to Kurviger "?point=" links: two or more
        /// decimals make a route possible.
        /// </summary>
        public static bool CanCreateRouteFromKurviger(string url)
        {
            try
            {
                if (string.IsNullOrEmpty(url))
                {
                    return false;
                }
                else
                {
                    if (KurvigerRouteDirections.IsMatch(url))
                    {
                        if (RegexDouble.IsMatch(url))
                        {
                            MatchCollection m = RegexDouble.Matches(url);
                            if (m != null && m.Count >= 2)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("UrlHelper.CanCreateRouteFromKurviger failed: " + ex.Message + " Url: " + url, "Error");
            }
            return false;
        }

        /// <summary>
        /// Builds one route point per stop in a directions link, keeping the stops in the link's
        /// order. It returns null for non-directions input, and for any failure, which is logged.
        /// </summary>
        public static async Task<List<GpxRoutePoint>> GetRoutePointsFromGoogleMapsDirectionUrlAsync(string url)
        {
            try
            {
                if (string.IsNullOrEmpty(url) || !GoogleMapsDirections.IsMatch(url))
                { return null; }
                else
                {
                    // For a directions link the base prefix always matches as well, so this branch
                    // is taken whenever the guard above lets the URL through.
                    if (GoogleMapsDirections.IsMatch(url) && GoogleMapsBaseAddress.IsMatch(url))
                    {
                        List<GpxRoutePoint> points = new List<GpxRoutePoint>();
                        // Uri.Segments keeps each trailing slash, e.g. "/", "maps/", "dir/",
                        // "Munich/", "Salzburg/", "@47.9,12.4,9z/", "data=!4m...", which is why
                        // the technical segments are listed with their slashes.
                        var u = new Uri(url);

                        var technicalSegments = new[] { "/", "maps/", "dir/" };
                        var mapCenterSegment = u.Segments.FirstOrDefault(s => s.StartsWith("@"));
                        var dataSegment = u.Segments.FirstOrDefault(s => s.StartsWith("data="));
                        // What remains are the stops, here "Munich/" and "Salzburg/"; the map
                        // centre and data part are removed by value, and a missing data part
                        // leaves dataSegment null.
                        var segments = u.Segments.Where(s => !technicalSegments.Contains(s) && s != mapCenterSegment && s != dataSegment).ToList();

                        // The progress bar counts one step per stop segment, from 0 to
                        // segments.Count.
                        Managers.ProgressInfoManager.Current.Open(
                            ViewModels.MainViewModel.GetMainWindow(),
                            0,
                            segments.Count,
                            0,
                            $"{Properties.Resources.Progress_ProcessingGoogleMapsRoute}...",
                            instanceName: nameof(GetRoutePointsFromGoogleMapsDirectionUrlAsync));

                        // Each stop is first read as coordinates from its own text; a stop that is
                        // only a name gives null here and gets a placeholder.
                        foreach (string text in segments)
                        {
                            GpxRoutePoint point = await TryGetRoutePointFromStringAsync(text);
                            if (point != null)
                            {
                                // Progress advances only for stops resolved here; placeholders
                                // advance it later when the data part fills them.
                                Managers.ProgressInfoManager.Current.IncrementProgress(nameof(GetRoutePointsFromGoogleMapsDirectionUrlAsync));
                                points.Add(point);
                            }
                            else
                            {
                                // neccessary to keep the correct sequence
                                points.Add(new GpxRoutePoint());
                            }
                        }

                        //location information is missing and must be determined with the data part of the url
                        if (points.Any(p => !p.HasLocation()))
                        {
                            // The data part lists !1d/!2d pairs in stop order; the n-th point
                            // without a location takes the n-th pair. Pairs whose name lookup
                            // returns nothing are kept without a name.
                            var locations = await GetLocationsFromDataSegmentAsync(dataSegment);
                            // The n-th placeholder takes the n-th located pair from the data part.
                            var locationIndex = 0;
                            foreach (GpxPoint point in points.Where(p => !p.HasLocation()))
                            {
                                Managers.ProgressInfoManager.Current.IncrementProgress(nameof(GetRoutePointsFromGoogleMapsDirectionUrlAsync));
                                // ElementAt throws when the data part yields fewer pairs than
                                // there are placeholders; the catch below then logs it and the
                                // whole call returns null. A null data part fails in the regex
                                // call in the same way.
                                var location = locations.ElementAt(locationIndex++);
                                point.Name = location.Name;
                                point.Latitude = location.Latitude;
                                point.Longitude = location.Longitude;
                            }
                        }

                        // Returns a fresh copy of the list.
                        return points.ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("UrlHelper.GetRoutePointsFromGoogleMapsDirectionUrl failed: " + ex.Message + " Url: " + url, "Error");
            }
            finally
            {
                // Runs on every exit, including the early null returns, and closes the progress
                // instance named after this method.
                Managers.ProgressInfoManager.Current.Close(instanceName: nameof(GetRoutePointsFromGoogleMapsDirectionUrlAsync));
            }

            return null;
        }

        /// <summary>
        /// Newer entry point for directions links: parsing and address resolution are done by
        /// TryParseGoogleMapsUrlV7, and an empty or null result becomes null.
        /// </summary>
        public static async Task<List<GpxRoutePoint>> GetRoutePointsFromGoogleMapsDirectionUrlAsyncV7(string url)
        {
            try
            {
                if (string.IsNullOrEmpty(url) || !GoogleMapsDirections.IsMatch(url))
                { return null; }

                var routePoints = await TryParseGoogleMapsUrlV7(url);
                if(routePoints !=null && routePoints.Any())
                {
                    return routePoints;
                } 
            }
            catch (Exception ex)
            {
                Trace.WriteLine("UrlHelper.GetRoutePointsFromGoogleMapsDirectionUrlAsyncV7 failed: " + ex.Message + " Url: " + url, "Error");
            }
            finally
            {
                // Closes this method's own progress instance; TryParseGoogleMapsUrlV7 closes its
                // own instance separately.
                Managers.ProgressInfoManager.Current.Close(instanceName: nameof(GetRoutePointsFromGoogleMapsDirectionUrlAsyncV7));
            }

            return null;
        }

        /// <summary>
        /// Parses the link with GoogleMapsUrlHelperV7, then geocodes by address each point that
        /// came back without coordinates. Any exception is swallowed without logging and gives
        /// null.
        /// </summary>
        static async Task<List<GpxRoutePoint>> TryParseGoogleMapsUrlV7(string url)
        {
            try
            {
                var routePoints = GoogleMapsUrlHelperV7.ParseUrl(url);
                if (routePoints?.Any() == true)
                {
                    if (routePoints.Any(p => !p.HasLocation()))
                    {
                        var locationResolver = new LocationResolverAzureMaps();

                        // Materialised first so that the progress maximum and the loop use the
                        // same set, even as points gain coordinates during the loop.
                        var pointsToResolve = routePoints.Where(p => !p.HasLocation()).ToList();

                        Managers.ProgressInfoManager.Current.Open(
                        ViewModels.MainViewModel.GetMainWindow(),
                        0,
                        pointsToResolve.Count,
                        0,
                        $"{Properties.Resources.Progress_ProcessingGoogleMapsRoute}...",
                        instanceName: nameof(TryParseGoogleMapsUrlV7));

                        foreach (var pointToResolve in pointsToResolve)
                        {
                            // Progress is advanced before the cancel check, so a cancel shows the
                            // step that was about to start.
                            Managers.ProgressInfoManager.Current.IncrementProgress(nameof(TryParseGoogleMapsUrlV7));

                            if (Managers.ProgressInfoManager.Current.IsCancellationRequested)
                            {
                                // Cancelling discards the whole route, including points already
                                // resolved.
                                return null;
                            }

                            // Address separators ",+" become ",", so "Munich,+Germany" is sent as
                            // "Munich,Germany"; Item1 of the result is read as latitude and Item2
                            // as longitude.
                            var location = await locationResolver.ResolveAsync(pointToResolve.Address?.Replace(",+", ","));
                            if(location != null)
                            {
                                pointToResolve.Latitude = location.Item1;
                                pointToResolve.Longitude = location.Item2;
                            }
                        }
                    }

                    // Points whose address could not be resolved stay in the list without
                    // coordinates.
                    return routePoints;
                }
            }
            catch(Exception)
            {
            }
            finally
            {
                Managers.ProgressInfoManager.Current.Close(instanceName: nameof(TryParseGoogleMapsUrlV7));
            }

            return null;
        }

        /// <summary>
        /// Checks the Kurviger pattern and hands the parsing to KurvigerHelper; null or empty
        /// results and any exception give null, and exceptions are logged.
        /// </summary>
        public static List<GpxRoutePoint> GetRoutePointsFromKurigerDirectionUrl(string url)
        {
            try
            {
                if (string.IsNullOrEmpty(url) || !KurvigerRouteDirections.IsMatch(url))
                { return null; }

                List<GpxRoutePoint> points = new List<GpxRoutePoint>();
                // Uri construction throws UriFormatException on a malformed link, which the catch
                // turns into a null result.
                var u = new Uri(url);

                var kurvigerPoints = KurvigerHelper.GetRoutePointsFromUrl(url);
                if (kurvigerPoints.IsNullOrEmpty())
                {
                    return null;
                }

                // Copies the points one by one, advancing progress once per point under this
                // method's name.
                foreach (var point in kurvigerPoints)
                {
                    Managers.ProgressInfoManager.Current.IncrementProgress(nameof(GetRoutePointsFromKurigerDirectionUrl));
                    points.Add(point);
                }


                return points.ToList();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("UrlHelper.GetRoutePointsFromKurigerDirectionUrl failed: " + ex.Message + " Url: " + url, "Error");
            }

            return null;
        }

        /// <summary>
        /// Reads coordinates from a single path segment through the GetLocation extension; on
        /// success the name comes from WayPointResolver, otherwise the result is null.
        /// </summary>
        private static async Task<GpxRoutePoint> TryGetRoutePointFromStringAsync(string text)
        {
            if (text != null)
            {
                var location = text.GetLocation();//retrieved from url string
                if (location != null)
                {
                    var point = new GpxRoutePoint(location.Latitude, location.Longitude);
                    point.Name = await DorsaTia.Routing.WayPointResolver.TryGetLocationName(location);
                    return point;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects every "!1d..!2d.." pair from the data part in order, turns each into a point
        /// with GetLocationFrom1d2d, and names it through WayPointResolver.
        /// </summary>
        private static async Task<List<GpxRoutePoint>> GetLocationsFromDataSegmentAsync(string dataSegment)
        {
            var locations = new List<GpxRoutePoint>();

            if (RegexDoubles1d2d.IsMatch(dataSegment))
            {
                MatchCollection m = RegexDoubles1d2d.Matches(dataSegment);
                foreach (var match in m.Cast<Match>().Select(m => m.Value))
                {
                    // Pairs that give no location are left out, so the list can be shorter than
                    // the number of pairs matched.
                    var location = match.GetLocationFrom1d2d();

                    if (location != null)
                    {
                        string name = await DorsaTia.Routing.WayPointResolver.TryGetLocationName(location);
                        locations.Add(new GpxRoutePoint(location.Latitude, location.Longitude) { Name = name });
                    }
                }
            }

            return locations;
        }

        //https://www.google.com/maps/place/Schloss+Hohenschwangau/@47.5486911,10.7314598,212m/
        public static Microsoft.Maps.MapControl.WPF.Location TryGetLocationFromUrl(string url)
        {
            try
            {
                if (string.IsNullOrEmpty(url)) { return null; }

                // The prefix test is done on a lower-case copy, so upper-case variants of the same
                // link are recognised too.
                if (url.ToLowerInvariant().StartsWith("https://maps.google.com/?cbll="))
                {
                    return TryGetLocationFromStreetViewUrl(url);
                }

                var p = url.IndexOf("/data=");

                // Picks the first of the two prefixes the URL matches and takes its match; m stays
                // null when neither matches.
                var m = new[]
                {
                    new Regex(@"^(http|https)://www.google.[a-z]*/maps/place/"),
                    new Regex(@"^(http|https)://www.google.[a-z]*/maps/@")
                }
                .FirstOrDefault(r => r.IsMatch(url))
                ?.Match(url);

                if (m != null && m != Match.Empty)
                {
                    // Removing the prefix leaves e.g. "Place+Name/@47.54,10.73,212m/".
                    url = url.Replace(m.Value, string.Empty);
                }
                else
                {
                    // Search links and other forms not covered above are handed to the Google Maps
                    // parser, which also knows "/maps/search/".
                    var googleMapsLocation = TryGetLocationFromGoogleMapsUrl(url);
                    if (googleMapsLocation != null)
                    {
                        return googleMapsLocation.Location;
                    }
                    return null;
                }

                // Splitting "Place+Name/@47.54,10.73,212m/" on '/', '@' and ',' gives
                // "Place+Name", "47.54", "10.73", "212m".
                var segments = url.Split(new char[] { '/', '@', ',' }, StringSplitOptions.RemoveEmptyEntries);

                if (segments.Length >= 3)
                {
                    // Segments holding a decimal are kept, here "47.54" and "10.73"; "212m" has
                    // none, while a zoom token such as "13.5z" would count and make three.
                    var doubles = segments.Where(p => RegexDouble.IsMatch(p)).ToArray();
                    if (doubles.Length == 2 || doubles.Length == 4)
                    {
                        // With two or four such segments the first two are read as latitude and
                        // longitude, so the example gives (47.54, 10.73). The whole segment must
                        // parse, so a first segment like "13.5z" fails here.
                        if (
                         double.TryParse(
                               doubles[0],
                               NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                               CultureInfo.InvariantCulture,
                               out double latitude2)
                         &&
                         double.TryParse(
                               doubles[1],
                               NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                               CultureInfo.InvariantCulture,
                               out double longitude2))
                        {
                            return new Microsoft.Maps.MapControl.WPF.Location { Latitude = latitude2, Longitude = longitude2 };
                        }
                    }

                    p = url.IndexOf("/data=");
                    // Without a data part there is nothing more to try.
                    if (p == -1) { return null; }
                    // Takes everything after the slash before "data=", e.g.
                    // "data=!4m6!3m5!...!3d47.59!4d12.16".
                    var s = url.Substring(p + 1, url.Length - p - 1);
                    if (!string.IsNullOrEmpty(s))
                    {
                        // Splitting on '!' and '?' gives tokens such as "data=", "4m6", "3d47.59"
                        // and "4d12.16".
                        segments = s.Split(new char[] { '!', '?' }, StringSplitOptions.RemoveEmptyEntries);

                        // First tries the first "1d"/"2d" tokens; both must exist and parse.
                        var lat = segments.FirstOrDefault(p => p.StartsWith("1d"));
                        var lon = segments.FirstOrDefault(p => p.StartsWith("2d"));
                        if (!string.IsNullOrEmpty(lat) && !string.IsNullOrEmpty(lon))
                        {
                            // Replace removes the key from the token, so "1d47.59" becomes
                            // "47.59".
                            lat = lat.Replace("1d", "");
                            lon = lon.Replace("2d", "");
                            if (double.TryParse(lat, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                            CultureInfo.InvariantCulture, out double latitude3)
                            && double.TryParse(lon, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                            CultureInfo.InvariantCulture, out double longitude3))
                            {
                                return new Microsoft.Maps.MapControl.WPF.Location { Latitude = latitude3, Longitude = longitude3 };
                            }
                        }

                        // Next, the first "3d"/"4d" pair; the place marker in a place link is
                        // carried in these keys.
                        lat = segments.FirstOrDefault(p => p.StartsWith("3d"));
                        lon = segments.FirstOrDefault(p => p.StartsWith("4d"));
                        if (!string.IsNullOrEmpty(lat) && !string.IsNullOrEmpty(lon))
                        {
                            lat = lat.Replace("3d", "");
                            lon = lon.Replace("4d", "");
                            if (double.TryParse(lat, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                            CultureInfo.InvariantCulture, out double latitude3)
                            && double.TryParse(lon, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                            CultureInfo.InvariantCulture, out double longitude3))
                            {
                                return new Microsoft.Maps.MapControl.WPF.Location { Latitude = latitude3, Longitude = longitude3 };
                            }
                        }

                        // Last, the final "3d"/"4d" pair, reached only when the first pair is
                        // missing or does not parse.
                        lat = segments.LastOrDefault(p => p.StartsWith("3d"));
                        lon = segments.LastOrDefault(p => p.StartsWith("4d"));
                        if (!string.IsNullOrEmpty(lat) && !string.IsNullOrEmpty(lon))
                        {
                            lat = lat.Replace("3d", "");
                            lon = lon.Replace("4d", "");
                            if (double.TryParse(lat, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                            CultureInfo.InvariantCulture, out double latitude3)
                            && double.TryParse(lon, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                            CultureInfo.InvariantCulture, out double longitude3))
                            {
                                return new Microsoft.Maps.MapControl.WPF.Location { Latitude = latitude3, Longitude = longitude3 };
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the whole exception, stack trace included, and falls through to null.
                Trace.WriteLine(string.Format("UrlHelper.TryGetLocationFromIUrl failed: {0}", ex), "Error");
            }
            return null;
        }

        public static Microsoft.Maps.MapControl.WPF.Location TryGetGasStationLocationFromUrl(string url)
        {
            if (string.IsNullOrEmpty(url)) { return null; }

            if (RegexDouble.IsMatch(url))
            {
                MatchCollection m = RegexDouble.Matches(url);
                if (m != null && m.Count != 2)
                {
                    return null;
                }

                // RegexDouble only yields sign, digits and one decimal point, so the
                // invariant-culture Parse accepts every match.
                var latitude = double.Parse(m[0].Value, CultureInfo.InvariantCulture);
                var longitude = double.Parse(m[1].Value, CultureInfo.InvariantCulture);

                return new Microsoft.Maps.MapControl.WPF.Location { Latitude = latitude, Longitude = longitude };
            }
            return null;
        }

        /// <summary>
        /// Returns only the position from TryGetLocationFromGoogleMapsUrl and drops its zoom level.
        /// </summary>
        public static Microsoft.Maps.MapControl.WPF.Location TryGetPOILocationFromGoogleMapsUrl(string url)
        {
            GoogleMapsLocation loc = UrlHelper.TryGetLocationFromGoogleMapsUrl(url);
            if (loc != null)
            {
                return loc.Location;
            }
            return null;
        }

        /// <summary>
        /// Reads latitude, longitude and zoom from search, place or "@" links. Decimals found in
        /// the link are preferred; whole path segments are the fallback. Returns null for other
        /// forms and for any failure, which is logged.
        /// </summary>
        public static GoogleMapsLocation TryGetLocationFromGoogleMapsUrl(string url)
        {
            try
            {
                if (string.IsNullOrEmpty(url)) { return null; }

                var m = new[]
                {
                    new Regex(@"^(http|https)://www.google.[a-z]*/maps/search/"),
                    new Regex(@"^(http|https)://www.google.[a-z]*/maps/place/"),
                    new Regex(@"^(http|https)://www.google.[a-z]*/maps/@")
                }
                .FirstOrDefault(r => r.IsMatch(url))
                ?.Match(url);

                if (m != null && m != Match.Empty)
                {
                    url = url.Replace(m.Value, string.Empty);
                }
                else
                {
                    return null;
                }
                // Splitting on '/', '@' and ',' turns "Name/@47.57,12.03,5z/data=..." into "Name",
                // "47.57", "12.03", "5z", "data=...".
                var segments = url.Split(new char[] { '/', '@', ',' }, StringSplitOptions.RemoveEmptyEntries);

                if (segments.Length >= 3)
                {
                    // Coordinates start at null and zoom at zero, so the HasValue check below
                    // passes only once both coordinates were parsed.
                    const double defaultZoomLevel = 0d;
                    double? latitude = null;
                    double? longitude = null;
                    double? zoomLevel = 0d;

                    if (segments.Length >= 3)
                    {
                        if (segments.Any(p => RegexDouble.IsMatch(p)))
                        {
                            // Decimals are taken from the whole remaining text, data part
                            // included, not from the segments.
                            var doubles = RegexDouble.Matches(url).OfType<Match>().ToList();
                            // With four or more decimals the last two win if both pass
                            // IsDouble(5). For "Name/@47.57,12.03,5z/data=...!3d47.59!4d12.16"
                            // this yields (47.59, 12.16), the data-part pair, rather than the view
                            // centre.
                            if (doubles != null && doubles.Count >= 4)
                            {
                                var d1 = doubles[doubles.Count - 2];
                                var d2 = doubles[doubles.Count - 1];
                                if (d1.Value.IsDouble(5) && d2.Value.IsDouble(5))
                                {
                                    if (double.TryParse(d1.Value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                                      CultureInfo.InvariantCulture, out var lat) && double.TryParse(d2.Value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                                      CultureInfo.InvariantCulture, out var lon))
                                    {
                                        latitude = lat;
                                        longitude = lon;
                                    }
                                }
                                else
                                {
                                    // If the last two do not pass, the first two are used instead,
                                    // under the same IsDouble(5) test.
                                    d1 = doubles[0];
                                    d2 = doubles[1];

                                    if (d1.Value.IsDouble(5) && d2.Value.IsDouble(5) && double.TryParse(d1.Value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                                      CultureInfo.InvariantCulture, out var lat) && double.TryParse(d2.Value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                                      CultureInfo.InvariantCulture, out var lon))
                                    {
                                        latitude = lat;
                                        longitude = lon;
                                    }
                                }
                            }
                            else if(doubles != null && doubles.Count >= 2)
                            {
                                // With two or three decimals the first two are used, without the
                                // IsDouble(5) test.
                                var d1 = doubles[0];
                                var d2 = doubles[1];
                                if (double.TryParse(d1.Value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                                      CultureInfo.InvariantCulture, out var lat) && double.TryParse(d2.Value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                                      CultureInfo.InvariantCulture, out var lon))
                                {
                                    latitude = lat;
                                    longitude = lon;
                                }
                            }

                            // The zoom comes from the first segment holding digits or dots
                            // followed by "z"; "5z" becomes 5 once every "z" is removed.
                            var regex = new Regex(@"[\.0-9]+z");
                            if (segments.Any(p => regex.IsMatch(p)))
                            {
                                if (double.TryParse(segments.First(p => regex.IsMatch(p)).Replace("z", ""), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                                    CultureInfo.InvariantCulture, out double z))
                                {
                                    zoomLevel = z;
                                }
                            }

                            if (latitude.HasValue && longitude.HasValue && zoomLevel.HasValue)
                            {
                                // zoomLevel is seeded with 0 and only ever set to a parsed number,
                                // so its HasValue checks always pass and the default is never
                                // chosen.
                                var val = zoomLevel.HasValue ? (double)zoomLevel : defaultZoomLevel;
                                return new GoogleMapsLocation((double)latitude, (double)longitude, val);
                            }
                        }
                    }

                    // Only reached when no coordinates were parsed; then the third segment, such as
                    // "212m", gives the zoom digits.
                    if (segments.Length == 3)
                    {
                        // The pattern can match an empty string, so IsMatch always succeeds; Match
                        // takes the leading digits, "212m" gives "212", and a segment that starts
                        // with a letter gives "", which does not parse.
                        var regex = new Regex(@"[\.\,0-9]*");
                        if (regex.IsMatch(segments[2]))
                        {
                            if (double.TryParse(regex.Match(segments[2]).Value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double z))
                            {
                                zoomLevel = z;
                            }
                        }
                    }

                    // Last resort: the first two segments are read as whole numbers. "47/12/10z"
                    // has no decimals and so skips the block above; the zoom step then reads 10,
                    // and the result is (47, 12, zoom 10).
                    if (double.TryParse(segments[0], NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                        CultureInfo.InvariantCulture, out double latitude2)
                        && double.TryParse(segments[1], NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                        CultureInfo.InvariantCulture, out double longitude2))
                    {
                        var val = zoomLevel.HasValue ? (double)zoomLevel : defaultZoomLevel;
                        return new GoogleMapsLocation(latitude2, longitude2, val);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("UrlHelper.TryGetLocationFromGoogleMapsUrl failed: {0}", ex), "Error");
            }
            return null;
        }

        //https://maps.google.com/?cbll=47.320432,11.331687&cbp=11,156.65,0,0,-6.77&layer=c
        public static Microsoft.Maps.MapControl.WPF.Location TryGetLocationFromStreetViewUrl(string url)
        {
            if (string.IsNullOrEmpty(url) || !RegexGoogleStreetViewCenter.IsMatch(url))
            {
                if (RegexGoogleStreetViewCenterPopup.IsMatch(url))
                {
                    return TryGetLocationFromStreetViewUrlPopup(url);
                }

                return null;
            }

            // "@47.32,11.33" loses its "@" and splits into "47.32" and "11.33".
            var segments = RegexGoogleStreetViewCenter.Match(url).Value.Replace("@", "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (segments.Length >= 2)
            {
                double latitude = 0d;
                double longitude = 0d;
                if (double.TryParse(segments[0], NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                    CultureInfo.InvariantCulture, out latitude)
                    && double.TryParse(segments[1], NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                    CultureInfo.InvariantCulture, out longitude))
                {
                    return new Microsoft.Maps.MapControl.WPF.Location { Latitude = latitude, Longitude = longitude };
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the first bare decimal pair anywhere in the link, e.g. "47.320432,11.331687" from
        /// a "cbll=" query.
        /// </summary>
        private static Microsoft.Maps.MapControl.WPF.Location TryGetLocationFromStreetViewUrlPopup(string url)
        {
            if (string.IsNullOrEmpty(url) || !RegexGoogleStreetViewCenterPopup.IsMatch(url))
            {
                return null;
            }

            var segments = RegexGoogleStreetViewCenterPopup.Match(url).Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (segments.Length >= 2)
            {
                double latitude = 0d;
                double longitude = 0d;
                if (double.TryParse(segments[0], NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                    CultureInfo.InvariantCulture, out latitude)
                    && double.TryParse(segments[1], NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                    CultureInfo.InvariantCulture, out longitude))
                {
                    return new Microsoft.Maps.MapControl.WPF.Location { Latitude = latitude, Longitude = longitude };
                }
            }

            return null;
        }

        /// <summary>
        /// Parses a Street View link and, on success, broadcasts its position and heading with the
        /// given sender. Returns true only after the message has been sent.
        /// </summary>
        public static bool TryGetLocationFromStreetViewUrl(object sender, string streetViewUrl)
        {
            bool result = false;
            if (string.IsNullOrEmpty(streetViewUrl) || (!RegexGoogleStreetViewLocation1.IsMatch(streetViewUrl) && !RegexGoogleStreetViewLocation2.IsMatch(streetViewUrl)))
            {
                return result;
            }
            try
            {
                // Only this exact prefix is removed; in any other form segments[0] keeps the
                // prefix text, the latitude parse fails, and the method returns false.
                string replacedURL = streetViewUrl.Replace("https://www.google.com/maps/@", string.Empty);
                // "47.32,11.33,3a,75y,156.65h,90t" splits into coordinates followed by view
                // tokens, of which the one ending in "h" holds the heading.
                var segments = replacedURL.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                if (segments.Length >= 2)
                {
                    double latitude = 0d;
                    double longitude = 0d;
                    double h = 0;
                    double heading = 0d;
                    if (double.TryParse(segments[0], NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                        CultureInfo.InvariantCulture, out latitude)
                        && double.TryParse(segments[1], NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                        CultureInfo.InvariantCulture, out longitude))
                    {
                        if (segments.Any(p => p.EndsWith("h")))
                        {
                            // A heading token that does not parse leaves h at 0, because TryParse
                            // sets its out value to zero on failure.
                            double.TryParse(segments.First(p => p.EndsWith("h")).Replace("h", ""), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                                CultureInfo.InvariantCulture, out h);
                        }

                        // 0 to 360 is kept as it is; a negative heading counts back from 360 (-30
                        // gives 330); above 360 the excess is kept (400 gives 40).
                        if (h >= 0 && h <= 180)
                        {
                            heading = h;
                        }
                        else if (h > 180 && h <= 360)
                        {
                            heading = h;
                        }
                        else if (h < 0)
                        {
                            heading = 360 - Math.Abs(h);
                        }
                        else if (h > 360)
                        {
                            h = Math.Abs(360 - h);
                            heading = h;
                        }

                        // MVVM Light's default messenger delivers the message to every recipient
                        // registered for StreetviewLocationChangedMessage.
                        Messenger.Default.Send<StreetviewLocationChangedMessage>(new StreetviewLocationChangedMessage(sender, latitude, longitude, heading));
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("UrlHelper.GetLocationFromStreetViewUrl failed: {0}", ex), "Error");
            }
            return result;
        }

        /// <summary>
        /// Reads latitude and longitude from the first "@" path segment of a Google Earth link.
        /// Search links without such a segment return null.
        /// </summary>
        public static Microsoft.Maps.MapControl.WPF.Location TryGetLocationFromGoogleEarthUrl(string googleEarthUrl)
        {
            Microsoft.Maps.MapControl.WPF.Location location = null;
            if (string.IsNullOrEmpty(googleEarthUrl) || (!RegexGoogleEarthLocation.IsMatch(googleEarthUrl) && !RegexGoogleEarthSearch.IsMatch(googleEarthUrl)))
            {
                return location;
            }
            try
            {
                var u = new Uri(googleEarthUrl);
                if (u.Segments != null)
                {
                    if (u.Segments.Any(s => s.StartsWith("@")))
                    {
                        // A segment like "@47.5,11.2,800a,35y,0h,0t,0r/" gives the match
                        // "@47.5,11.2"; values without a decimal point, such as "800a", are never
                        // picked up.
                        var c = u.Segments.FirstOrDefault(s => s.StartsWith("@"));

                        if (RegexDoubleAt.IsMatch(c))
                        {
                            var m = RegexDoubleAt.Match(c);
                            if (m != null)
                            {
                                var matches = RegexDouble.Matches(m.Value).OfType<Match>();
                                // Exactly two decimals must be found in the matched text, the
                                // first read as latitude and the last as longitude.
                                if (matches != null
                                    && matches.Count() == 2
                                    && double.TryParse(matches.First().Value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                                    CultureInfo.InvariantCulture, out double latitude)
                                    && double.TryParse(matches.Last().Value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                                    CultureInfo.InvariantCulture, out double longitude))
                                {
                                    location = new Microsoft.Maps.MapControl.WPF.Location(latitude, longitude);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("UrlHelper.TryGetLocationFromGoogleEarthUrl failed: {0}", ex), "Error");
            }

            return location;
        }

        //https://www.google.com/maps/place/Kufstein,+%C3%96sterreich/@47.5709302,12.0322753,5z/data=!4m6!3m5!1s0x479dd10e2e3fbb95:0xd9fdf39a63355088!8m2!3d47.5912478!4d12.1680699!5m1!1e1
        public static string TryGetNameFromGoogleMapsUrl(string url)
        {
            if (AralTankstellenFinder.IsMatch(url) || url.IndexOf("/data=") == -1)
            {
                return null;
            }

            // This pattern is not anchored, so the place prefix is found anywhere in the URL and
            // every occurrence of it is removed.
            var m = new[]
            {
                    new Regex(@"https://www.google.[a-z]*/maps/place/")
            }
                .FirstOrDefault(r => r.IsMatch(url))
                ?.Match(url);

            if (m != null && m != Match.Empty)
            {
                url = url.Replace(m.Value, string.Empty);
            }
            else
            {
                return null;
            }
            // The comma is also a separator, so "City,+Region/@..." gives segments[0] = "City",
            // and only the text before the first comma is returned.
            var segments = url.Split(new char[] { '/', '@', ',' }, StringSplitOptions.RemoveEmptyEntries);

            if (segments.Length >= 3)
            {
                // "+" becomes a space before UrlDecode resolves any %-escapes, so "Name+One" is
                // returned as "Name One".
                return System.Web.HttpUtility.UrlDecode(segments[0].Replace("+", " "));
            }
            return null;
        }

        public UrlHelper()
        {
            
        }

        static Regex IsHyperLinkRegEx = new Regex(@"(http|https)://([\\w+?\\.\\w+])?([a-zA-Z0-9\\~\\!\\@\\#\\$\\%\\^\\&amp;\\*\\_\\-\\=\\+\-\\\\\/\\?\\.\\:\\;\\'\\,]*)?", RegexOptions.IgnoreCase);

        /// <summary>
        /// The hyperlink must not be null, because Regex.IsMatch throws ArgumentNullException for
        /// null input.
        /// </summary>
        public static bool IsHyperlinkValid(string hyperlink)
        {
            return IsHyperLinkRegEx.IsMatch(hyperlink);
        }
    }
}
