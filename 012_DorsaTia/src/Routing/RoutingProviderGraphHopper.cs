/*
 * Computes routes through the GraphHopper web routing service and turns its JSON paths into the
 * app's GPX route and track objects. Legacy routing splits the waypoint list into batches, builds
 * a GET request URL per batch with BuildRoutingRequestGraphHopper, fetches and deserializes it
 * with GetRoutesAsyncGraphHopper, then stitches the per-batch alternatives together. Round trips
 * send a single start point with the round_trip algorithm and convert the first usable path into a
 * route. Rerouting an existing round trip reuses the legacy request builder with a profile cloned
 * from the shared default in RoutingProfileInternal. Progress is reported through
 * ProgressInfoManager under each method's name.
 */
using DorsaTia.Core.Gpx;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using DorsaTia.Extensions;
using DorsaTia.GraphHopper.Api;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Routing
{
    public class RoutingProviderGraphHopper : RoutingProviderBase
    {
        #region Properties
        /// <summary>
        /// Backing field for RoutingProfileInternal; null until the getter first runs, after which
        /// the same instance is shared by all instances of this class.
        /// </summary>
        private static RoutingProfileViewModel routingProfileInternal;

        public override RoutingTypeEnum RoutingType => RoutingTypeEnum.GraphHopper;

        /// <summary>
        /// Lazily built default profile: car travel, Time_01 preference and an average driving
        /// speed of 50. Callers that need changes clone it first, as
        /// ReCalculateRoundtripGraphHopperAsync does, so the shared default stays untouched.
        /// </summary>
        internal static RoutingProfileViewModel RoutingProfileInternal
        {
            get
            {
                if (routingProfileInternal == null)
                {
                    routingProfileInternal = new RoutingProfileViewModel
                        {
                            RoutingType = RoutingTypeEnum.GraphHopper,
                            RoutingTravelMode = TravelModeEnum.Car,
                            RoutingPreferenceEnum = RoutingPreferenceEnum.Time_01,
                            RoutingAverageDrivingSpeed = 50
                        };
                }

                return routingProfileInternal;
            }
        }

        #endregion

        #region LegacyRouting

        /// <summary>
        /// Routes the points in batches of at most 29 and returns one GpxRouteEx per alternative,
        /// each spanning all batches. Returns null if the user cancels through the progress dialog.
        /// Throws if points is null or has fewer than two entries; any failure during routing is
        /// logged and rethrown.
        /// </summary>
        public override async Task<List<GpxRouteEx>> CalculateRouteLegsSpecificProviderAsync(List<GpxRoutePoint> points, RoutingProfileViewModel routingProfile, DateTime? time, GpxTimeType timeType, bool isRetry = false)
        {
            if (points == null)
            {
                throw new ArgumentNullException(nameof(points));
            }

            if (points.Count < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(points));
            }

            var alternativeRoutes = new List<GpxRouteEx>();

            try
            {
                var batchSize = 29;
                // Page count for the progress bar, rounded to the nearest whole number: 60 points
                // gives 60/29 = 2.07, so 2 pages; 73 points gives 2.52, so 3 pages.
                var numberOfPages = (int)Math.Round((double)points.Count / batchSize, MidpointRounding.AwayFromZero);

                ProgressInfoManager.Current.Open(
                    MainViewModel.GetMainWindow(),
                    0,
                    numberOfPages,
                    0,
                    Resources.RoutingProgress_CalculatingRoute,
                    instanceName: nameof(CalculateRouteLegsSpecificProviderAsync));

                var batchIndex = 0;

                // batchIndex becomes 1 once the first batch returns routes and stays 1 afterwards;
                // it only separates "first result" from "later results".
                foreach (var batch in points.BatchWithTail(batchSize))
                {
                    var pointsBatch = batch.ToList();
                    List<GpxRouteEx> gpxRoutes;

                    // Every batch after the first is prefixed with the point that precedes its
                    // first point in the full list, so consecutive batches share a boundary point
                    // and the appended legs join without a gap.
                    if (batchIndex > 0)
                    {
                        var prevPoint = points.GetPrevious(batch.First());
                        pointsBatch.Insert(0, prevPoint);
                    }

                    // Core operation
                    gpxRoutes = await CalculateRouteLegsCore(pointsBatch, routingProfile, time, timeType, isRetry);

                    if (gpxRoutes != null)
                    {
                        // The first successful batch defines how many alternatives exist; its
                        // routes become the accumulators that later batches extend.
                        if (batchIndex == 0)
                        {
                            alternativeRoutes.AddRange(gpxRoutes);
                            ++batchIndex;
                        }
                        else
                        {
                            var index = 0;

                            // Later batches append their alternatives to the accumulators by
                            // position; Take limits them to the count from the first batch, so any
                            // extra alternatives returned later are dropped.
                            foreach (var alternativeRoute in gpxRoutes.Take(alternativeRoutes.Count))
                            {
                                alternativeRoutes.ElementAt(index++).Append(alternativeRoute);
                            }
                        }
                    }

                    ProgressInfoManager.Current.IncrementProgress(nameof(CalculateRouteLegsSpecificProviderAsync));

                    // Checked after each batch, so a cancel takes effect only between GraphHopper
                    // requests, not during one.
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        return null;
                    }
                }
            }
            catch (Exceptions.NotAuthorizedException ex)
            {
                Trace.WriteLine(string.Format("RouteResolverGraphHopper.CalculateRouteLegsSpecificProviderAsync failed: {0}", ex), "Error");
                throw;
            }
            catch (Exceptions.RoutingErrorException ex)
            {
                Trace.WriteLine(string.Format("RouteResolverGraphHopper.CalculateRouteLegsSpecificProviderAsync failed: {0}", ex), "Error");
                throw;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("RouteResolverGraphHopper.CalculateRouteLegsSpecificProviderAsync failed: {0}", ex), "Error");
                throw;
            }

            return alternativeRoutes;
        }

        /// <summary>
        /// Routes one batch in a single request and converts every returned path that has
        /// coordinates into a GpxRouteEx. Returns an empty list when the response is null or has no
        /// paths and no message; a response message becomes a RoutingErrorException.
        /// </summary>
        private async Task<List<GpxRouteEx>> CalculateRouteLegsCore(List<GpxRoutePoint> points, RoutingProfileViewModel routingProfile, DateTime? time, GpxTimeType timeType, bool isRetry = false)
        {
            if (points == null)
            {
                throw new ArgumentNullException(nameof(points));
            }

            if (points.Count < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(points));
            }

            var gpxRoutes = new List<GpxRouteEx>();

            try
            {
                var uri = BuildRoutingRequestGraphHopper(points, routingProfile, time, timeType);
                var response = await GetRoutesAsyncGraphHopper(uri);

                if (response != null && !response.paths.IsNullOrEmpty())
                {
                    // Running offset in seconds from the requested time, assigned to each
                    // generated point; reset for every path so each alternative starts at the same
                    // time.
                    var currentTime = 0.0;
                    var validPaths = response.paths.Where(p => p.points != null);

                    foreach (var path in validPaths)
                    {
                        currentTime = 0.0;
                        // GraphHopper reports path time in milliseconds, so dividing by 1000 gives
                        // seconds; the last argument is that value increased by 10 percent.
                        var route = new GpxRouteEx(routingProfile.RoutingDistanceUnit, time, timeType, path.time / 1000, path.time / 1000 * 1.1);
                        // Spreads the path duration evenly over its coordinates: a path of 120000
                        // ms with 60 coordinates gives 120 / 60 = 2 seconds per point, so points
                        // get offsets 0, 2, 4 and so on.
                        var segmentTimeAverage = (path.time / 1000) / (double)path.points.coordinates.Count();

                        foreach (var coordinate in path.points.coordinates)
                        {
                            route.RoutePoints.Add(new GpxRoutePoint
                                {
                                    Longitude = coordinate[0],
                                    Latitude = coordinate[1],
                                    Time = time.Value.AddSeconds(currentTime)
                                });

                            currentTime += segmentTimeAverage;
                        }

                        gpxRoutes.Add(route);
                    }
                }
                else if (!string.IsNullOrEmpty(response?.message))
                {
                    // The service's "timeout" message is replaced by the localized route-too-long
                    // text; any other message is passed through unchanged.
                    if (response.message == "timeout")
                        throw new Exceptions.RoutingErrorException(Resources.Error_RouteTooLong);

                    throw new Exceptions.RoutingErrorException(response.message);
                }
            }
            catch (Exceptions.NotAuthorizedException ex)
            {
                Trace.WriteLine(string.Format("RouteResolverGraphHopper.CalculateRouteLegsCore failed: {0}", ex), "Error");
                throw;
            }
            catch (Exceptions.RoutingErrorException ex)
            {
                Trace.WriteLine(string.Format("RouteResolverGraphHopper.CalculateRouteLegsCore failed: {0}", ex), "Error");
                throw;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("RouteResolverGraphHopper.CalculateRouteLegsCore failed: {0}", ex), "Error");
                throw;
            }

            return gpxRoutes;
        }

        /// <summary>
        /// Builds the GET URL for a point-to-point route: one point parameter per waypoint in
        /// order, the vehicle name for the travel mode, optional avoid list, plain (unencoded)
        /// coordinates, no turn instructions, and the API key.
        /// </summary>
        private Uri BuildRoutingRequestGraphHopper(List<GpxRoutePoint> points, RoutingProfileViewModel routingProfile, DateTime? time, GpxTimeType timeType)
        {
            string jsonpoints = null;

            // The first point gets "point=", all later ones "&point=", so the query starts without
            // a leading ampersand.
            foreach (var point in points)
            {
                if (string.IsNullOrEmpty(jsonpoints))
                    jsonpoints += "point=" + point.GetLocation().ToFormattedString();
                else
                    jsonpoints += "&point=" + point.GetLocation().ToFormattedString();
            }

            // Alternative routes are requested only for exactly two points; with via points the
            // request returns a single path.
            var alternativeRoute = points.Count() == 2 ? "&algorithm=alternative_route" : string.Empty;
            string vehicle = TravelModesGraphHopper.GetRoutingParameterName(routingProfile.RoutingTravelMode);
            string avoids = "";

            // Avoid options are added only for car travel. The checks are substring matches, so
            // "tolls" also matches "toll". For example "highways,toll" yields
            // "&ch.disable=true&avoid=motorway;toll".
            if (routingProfile.RoutingTravelMode == TravelModeEnum.Car && !string.IsNullOrEmpty(routingProfile.RoutingAvoids))
            {
                // &ch.disable=true&avoid=motorway;ferry;toll
                avoids = "&ch.disable=true&avoid=";
                if(routingProfile.RoutingAvoids.Contains("highways"))
                    avoids += "motorway";
                if (routingProfile.RoutingAvoids.Contains("ferry"))
                {
                    // A separator is needed only if something was already appended after "avoid=".
                    if (!avoids.EndsWith("="))
                        avoids += ";";
                    avoids += "ferry";
                }
                if (routingProfile.RoutingAvoids.Contains("toll"))
                {
                    if (!avoids.EndsWith("="))
                        avoids += ";";
                    avoids += "toll";
                }
            }

            var uri = new Uri("https://graphhopper.com/api/1/route?" + jsonpoints + "&vehicle=" + vehicle + avoids + "&points_encoded=false&instructions=false" + alternativeRoute + "&key=" + ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.GraphHopper));

            return uri;
        }

        /// <summary>
        /// Sends the GET request and deserializes the whole body into CalculateRouteResponse
        /// regardless of the HTTP status, so error bodies still arrive as a response whose message
        /// field the callers inspect. Returns null when the body is empty.
        /// </summary>
        private async Task<CalculateRouteResponse> GetRoutesAsyncGraphHopper(Uri uri)
        {
            HttpResponseMessage response;
            StreamReader streamReader;
            string responseContent;

            var client = new HttpClient();
            response = await client.GetAsync(uri);

            using (var stream = await response.Content.ReadAsStreamAsync())
            {
                streamReader = new StreamReader(stream);

                responseContent = streamReader.ReadToEnd();

                if (!string.IsNullOrEmpty(responseContent))
                {
                    return JsonConvert.DeserializeObject<CalculateRouteResponse>(responseContent);
                }
            }

            return null;
        }

        #endregion

        #region Roundtrip

        /// <summary>
        /// Generates a round trip from the start location, distance and heading in the parameters,
        /// and returns the route built from the first path that has coordinates. Any exception,
        /// including the RoutingErrorException thrown here for a response message, is logged and
        /// swallowed, so the caller gets null on failure.
        /// </summary>
        internal async Task<RouteViewModel> GenerateRoundTripAsync(System.Windows.Window parent, RoundTripParametersViewModel roundTripParametersViewModel)
        {
            RouteViewModel route = null;
            var trackHelper = new TrackHelper();

            try
            {
                // The progress bar runs from 0 to 5 and starts at 1; it advances after the
                // response, after the track is built, and after dead-end detection when that is
                // enabled.
                ProgressInfoManager.Current.Open(
                    parent,
                    0,
                    5,
                    1,
                    Resources.Text_CalculatingRoundtrip,
                    instanceName: nameof(GenerateRoundTripAsync));

                var uri = BuildRoutingRequestRoundTripGraphHopper(roundTripParametersViewModel);
                var response = await GetRoundTripFromGraphHopperAsync(uri);

                ProgressInfoManager.Current.IncrementProgress(nameof(GenerateRoundTripAsync));

                if (response != null && !response.paths.IsNullOrEmpty())
                {
                    // Only the first path with coordinates is used; any later paths in the
                    // response are ignored.
                    var fastestPath = response.paths.FirstOrDefault(p => p.points != null);

                    if (fastestPath != null)
                    {
                        var track = new GpxTrack();
                        var segment = new GpxTrackSegment();

                        track.Segments.Add(segment);

                        foreach (var coordinate in fastestPath.points.coordinates)
                        {
                            // Track points carry only longitude and latitude from the response; no
                            // time or elevation is set.
                            segment.TrackPoints.Add(new GpxTrackPoint { Longitude = coordinate[0], Latitude = coordinate[1] });
                        }

                        ProgressInfoManager.Current.IncrementProgress(nameof(GenerateRoundTripAsync));

                        var trackViewModel = new TrackViewModel(track);
                        // The track is converted into a route with the arguments 0 and 29.
                        route = RoutingHelper.ConvertTrackToRoute(trackViewModel, 0, 29);

                        // Dead-end points are counted on the raw track points of the single
                        // segment built above; when removal is off the count is set to 0
                        // explicitly.
                        if (roundTripParametersViewModel.RemoveDeadEnds)
                        {
                            route.NumberOfDeadEndPoints = trackHelper.GetDeadEndTrackPoints(MainViewModel.GetMainWindow(), track.Segments.First().TrackPoints.ToList()).Count;

                            ProgressInfoManager.Current.IncrementProgress(nameof(GenerateRoundTripAsync));
                        }
                        else
                        {
                            route.NumberOfDeadEndPoints = 0;
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(response?.message))
                {
                    if (response.message == "timeout")
                        throw new Exceptions.RoutingErrorException(Resources.Error_RouteTooLong);

                    throw new Exceptions.RoutingErrorException(response.message);
                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("RouteResolver.GenerateRoundTrip failed: {0}", ex), "Error");
            }
            finally
            {
                // Runs on success, failure and an empty response alike, so the progress dialog
                // opened above is always closed.
                ProgressInfoManager.Current.Close(false, nameof(GenerateRoundTripAsync));
            }

            return route;
        }

        /// <summary>
        /// Builds the round-trip GET URL: a single start point, the transportation mode passed
        /// directly as the vehicle, a fixed seed of 1, the target distance (AverageDistance
        /// multiplied by 1000) and the heading.
        /// </summary>
        private Uri BuildRoutingRequestRoundTripGraphHopper(RoundTripParametersViewModel parameters)
        {
            var uri = new Uri("https://graphhopper.com/api/1/route?" +
                "point=" + parameters.StartLocation.ToLatitudeLongitudeString(",") +
                "&vehicle=" + parameters.TransportationMode +
                "&points_encoded=false" +
                "&instructions=false" +
                "&algorithm=round_trip" +
                "&round_trip.seed=1" +
                string.Format("&round_trip.distance={0}", parameters.AverageDistance * 1000) +
                string.Format("&heading={0}", parameters.Heading) +
                "&ch.disable=true" +
                "&key=" + ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.GraphHopper));

            return uri;
        }

        /// <summary>
        /// Same request-and-deserialize steps as GetRoutesAsyncGraphHopper: the body is parsed
        /// whatever the status code, and an empty body yields null.
        /// </summary>
        private async Task<CalculateRouteResponse> GetRoundTripFromGraphHopperAsync(Uri uri)
        {
            HttpResponseMessage response;
            StreamReader streamReader;
            string responseContent;
            var client = new HttpClient();

            response = await client.GetAsync(uri);

            using (var stream = await response.Content.ReadAsStreamAsync())
            {
                streamReader = new StreamReader(stream);

                responseContent = streamReader.ReadToEnd();

                if (!string.IsNullOrEmpty(responseContent))
                {
                    return JsonConvert.DeserializeObject<CalculateRouteResponse>(responseContent);
                }
            }

            return null;
        }

        #endregion

        #region ReroutingRoundtrip

        /// <summary>
        /// Recomputes an existing round trip along its current route points using the legacy
        /// request builder, and returns a new route from the first resulting path, or null when no
        /// path comes back or anything throws.
        /// </summary>
        internal async Task<RouteViewModel> ReCalculateRoundtripGraphHopperAsync(RouteViewModel roundtrip, RoundTripParametersViewModel parameters)
        {
            try
            {
                // Works on a clone so the shared default profile is not changed by the overrides
                // below.
                var routingProfile = RoutingProfileInternal.Clone();
                routingProfile.RoutingType = RoutingTypeEnum.GraphHopper;
                routingProfile.RoutingTravelMode = parameters.TravelMode;
                // Only these three transportation modes set an avoid option; any other value
                // leaves RoutingAvoids as it is in the clone.
                switch (parameters.TransportationMode)
                {
                    case "car_avoid_motorway":
                        routingProfile.RoutingAvoids = "highways";
                        break;
                    case "car_avoid_ferry":
                        routingProfile.RoutingAvoids = "ferry";
                        break;
                    case "car_avoid_toll":
                        routingProfile.RoutingAvoids = "tolls";
                        break;
                }

                var gpxRoutes = await CalculateGraphHopperRoutesCoreAsync(roundtrip, routingProfile);

                if (!gpxRoutes.IsNullOrEmpty())
                {
                    var track = new GpxTrack();
                    var segment = new GpxTrackSegment();

                    track.Segments.Add(segment);

                    foreach (var point in gpxRoutes.First().RoutePoints)
                    {
                        segment.TrackPoints.Add(point.ToGpxTrackPoint());
                    }

                    // The result is converted using the original round trip's point count.
                    return RoutingHelper.ConvertTrackToRoute(new TrackViewModel(track), 0, roundtrip.RoutePoints.Count);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("ReCalculateRoundtripGraphHopperAsync failed: {0}", ex), "Error");
            }

            return null;
        }

        /// <summary>
        /// Requests a route through all of the round trip's points with its start as departure
        /// time, and converts each path into a GpxRouteEx without point times or elevation. Every
        /// exception ends in the outer catch, so failures, including the argument checks below,
        /// produce an empty list rather than an exception.
        /// </summary>
        private async Task<List<GpxRouteEx>> CalculateGraphHopperRoutesCoreAsync(RouteViewModel roundtrip, RoutingProfileViewModel routingProfile)
        {
            var gpxRoutes = new List<GpxRouteEx>();

            try
            {
                // Validate passed data
                if (roundtrip == null)
                {
                    // Thrown inside the outer try, so it is logged by the outer catch and the
                    // method returns the empty list.
                    throw new ArgumentNullException(nameof(roundtrip));
                }

                if (roundtrip.RoutePoints.Count < 2)
                {
                    throw new ArgumentOutOfRangeException(nameof(roundtrip.RoutePoints));
                }

                try
                {
                    // Passes the round trip's start time, but the returned points are built below
                    // without times.
                    var uri = BuildRoutingRequestGraphHopper(roundtrip.RoutePoints.Select(p => p.RoutePoint).ToList(), routingProfile, roundtrip.Start,  GpxTimeType.Departure);
                    
                    var response = await GetRoutesAsyncGraphHopper(uri);

                    if (response != null && !response.paths.IsNullOrEmpty())
                    {
                        var validPaths = response.paths.Where(p => p.points != null);

                        foreach (var path in validPaths)
                        {
                            // As in CalculateRouteLegsCore, duration is path time in milliseconds
                            // divided by 1000, with a second value increased by 10 percent.
                            var route = new GpxRouteEx(routingProfile.RoutingDistanceUnit, roundtrip.Start, GpxTimeType.Departure, path.time / 1000, path.time / 1000 * 1.1);

                            foreach (var coordinate in path.points.coordinates)
                            {
                                route.RoutePoints.Add(new GpxRoutePoint
                                {
                                    Longitude = coordinate[0],
                                    Latitude = coordinate[1],
                                    Elevation = null
                                });
                            }

                            gpxRoutes.Add(route);
                        }
                    }
                    else if (!string.IsNullOrEmpty(response?.message))
                    {
                        if (response.message == "timeout")
                            throw new Exceptions.RoutingErrorException(Resources.Error_RouteTooLong);

                        throw new Exceptions.RoutingErrorException(response.message);
                    }
                }
                catch (Exceptions.NotAuthorizedException ex)
                {
                    Trace.WriteLine(string.Format("RouteResolver.CalculateGraphHopperRoutesAsync failed: {0}", ex), "Error");
                    // Rethrows to the outer catch, which logs it again and returns the list
                    // collected so far.
                    throw;
                }
                catch (Exceptions.RoutingErrorException ex)
                {
                    Trace.WriteLine(string.Format("RouteResolver.CalculateGraphHopperRoutesAsync failed: {0}", ex), "Error");
                    throw;
                }
                catch (Exception ex)
                {
                    // Other exceptions are logged here and not rethrown, so the method still
                    // returns the list.
                    Trace.WriteLine(string.Format("RouteResolver.CalculateGraphHopperRoutesAsync failed: {0}", ex), "Error");
                }

            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc);
            }

            return gpxRoutes;
        }

        #endregion
    }
}
