/*
 * Plans road routes through a list of waypoints with the Azure Maps route directions service and
 * turns the response into GpxRouteEx objects. CalculateRouteLegsSpecificProviderAsync splits the
 * points into batches, runs each batch through CalculateRouteLegsCore and joins the results by
 * position. While it runs, a shared progress window keyed by the method name is opened, advanced
 * once per batch and closed. CalculateRouteLegsCore and CalculateComplexRouteAsync both build a
 * GET URL with BuildRoutingRequest and fetch it with GetRoutesAsync. The first spreads each
 * route's travel time evenly over its points; the second sends all waypoints in one request and
 * attaches each returned leg to the waypoint at the leg's index. When the routing profile enables
 * itineraries, ProcessItineraryItems packs the guidance text into a base64 string.
 */
namespace DorsaTia.Routing
{
    using Exceptions;
    using DorsaTia.Core.Gpx;
    using Managers;
    using Models;
    using Newtonsoft.Json;
    using Properties;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;
    using DorsaTia.AzureMaps.Api.CalculateRouteResponse;
    using CalculateRouteResponse = DorsaTia.AzureMaps.Api.CalculateRouteResponse;
    using DorsaTia.Extensions;
    using ViewModels;

    /// <summary>
    /// Routing provider whose route calculations all go through the Azure Maps directions URL built
    /// in BuildRoutingRequest.
    /// </summary>
    public class RoutingProviderAzure : RoutingProviderBase
    {
        #region Properties

        public override RoutingTypeEnum RoutingType => RoutingTypeEnum.Azure;

        #endregion

        #region Routing Interface

        /// <summary>
        /// Needs a non-null list of at least two points, and time must have a value because
        /// BuildRoutingRequest reads time.Value. It returns one GpxRouteEx per alternative from the
        /// first batch, each extended by the matching alternatives of later batches. It returns
        /// null when cancellation is requested through the progress window.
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

            // Batch size passed to BatchWithTail and the divisor for the progress range.
            const int maxPoints = 149;

            try
            {
                // The progress maximum is the point count over 149, rounded to the nearest whole
                // number with halves going up. For example, 224 points give 1.503 and so 2, and
                // 300 points give 2.013 and so 2.
                var totalBatches = (int)Math.Round((double)points.Count / maxPoints, MidpointRounding.AwayFromZero);

                // Opened on the main window with a range of 0 to totalBatches. The method name is
                // the instance key, so IncrementProgress and Close below must use the same name.
                ProgressInfoManager.Current.Open((Window)MainViewModel.GetMainWindow(), 0, totalBatches, 0, Resources.RoutingProgress_CalculatingRoute, null, nameof(CalculateRouteLegsSpecificProviderAsync));

                // batchIndex works as a flag: it moves from 0 to 1 when the first batch with
                // non-null routes is stored, and it never changes after that.
                var batchIndex = 0;
                foreach (var batch in points.BatchWithTail(maxPoints))
                {
                    var batchPoints = batch.ToList();

                    // For every batch after the first, the point that GetPrevious returns for the
                    // batch's first point is put at the front. The request then begins at that
                    // point rather than at the batch's own first point.
                    if (batchIndex > 0)
                    {
                        var previousRoutePoint = points.GetPrevious(batch.First());
                        batchPoints.Insert(0, previousRoutePoint);
                    }

                    // Each batch is a separate service request. An exception here skips the
                    // remaining batches and leaves through the catch blocks and the finally block.
                    var routes = await CalculateRouteLegsCore(batchPoints, routingProfile, time, timeType, isRetry);
                    if (routes != null)
                    {
                        if (batchIndex == 0)
                        {
                            // The first batch's list becomes the result, so its number of
                            // alternatives caps how many routes later batches can extend.
                            alternativeRoutes.AddRange(routes);
                            batchIndex++;
                        }
                        else
                        {
                            var index = 0;
                            foreach (var route in routes.Take(alternativeRoutes.Count))
                            {
                                // Each later batch's routes are appended by position onto the
                                // routes from the first batch, so alternative N of every batch
                                // extends alternative N of the first. Routes beyond those of the
                                // first batch are left out.
                                alternativeRoutes.ElementAt(index++).Append(route);
                            }
                        }
                    }

                    // Progress advances once per batch, whether or not routes came back.
                    ProgressInfoManager.Current.IncrementProgress(nameof(CalculateRouteLegsSpecificProviderAsync));

                    // Cancellation is checked only between batches, so a request already sent
                    // finishes first. Returning null still runs the finally block, which closes
                    // the window.
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        return null;
                    }
                }
                return alternativeRoutes;
            }
            catch (NotAuthorizedException ex)
            {
                // Authorization and routing errors are logged and rethrown unchanged by the bare
                // throw, which keeps the original stack trace for callers that handle these types.
                Trace.WriteLine($"RouteProviderAzure.CalculateRouteLegsSpecificProviderAsync failed: {ex}", "Error");
                throw;
            }
            catch (RoutingErrorException ex)
            {
                Trace.WriteLine($"RouteProviderAzure.CalculateRouteLegsSpecificProviderAsync failed: {ex}", "Error");
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure is logged and rethrown after the progress window closes, so
                // routes that cover only the batches before it are not returned.
                Trace.WriteLine($"RouteProviderAzure.CalculateRouteLegsSpecificProviderAsync failed: {ex}", "Error");
                throw;
            }
            finally
            {
                // Runs on every exit, including the cancellation return and rethrown exceptions,
                // so the progress window is closed on those paths too.
                ProgressInfoManager.Current.Close(instanceName: nameof(CalculateRouteLegsSpecificProviderAsync));
            }
        }


        /// <summary>
        /// Sends one routing request and turns every returned route into a GpxRouteEx with evenly
        /// spaced point times. Every failure is logged and rethrown.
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
                // One request carries every point of the batch in list order.
                var routingResult = await GetRoutesAsync(BuildRoutingRequest(points, routingProfile, time, timeType));

                if (!routingResult.routes.IsNullOrEmpty())
                {
                    foreach (var route in routingResult.routes)
                    {
                        var departureTime = route.summary.departureTime;
                        var arrivalTime = route.summary.arrivalTime;

                        var travelTime = route.summary.travelTimeInSeconds;
                        // totalTime adds the traffic delay to the travel time. Both values go to
                        // GpxRouteEx, but only travelTime sets the spacing of point times below.
                        var totalTime = travelTime + route.summary.trafficDelayInSeconds;

                        // Counts points across all legs, because they are stamped as one
                        // continuous sequence.
                        var count = route.legs.SelectMany(l => l.points).Count();

                        // Spaces the times evenly: 600 seconds over 120 points gives 5 seconds per
                        // point. If the legs hold no points, the division gives infinity or NaN,
                        // but then no point is stamped with it.
                        var secondsPerPoint = travelTime / (double)count;

                        // The first point is stamped with the arrival time for GpxTimeType.Arrival
                        // and with the departure time otherwise. The same value is passed to the
                        // GpxRouteEx constructor.
                        var pointTime = timeType == GpxTimeType.Arrival ? arrivalTime : departureTime;

                        var routeResult = new GpxRouteEx(routingProfile.RoutingDistanceUnit, pointTime, timeType, travelTime, totalTime);

                        // Add the points from legs.
                        foreach (var leg in route.legs)
                        {
                            foreach (var point in leg.points)
                            {
                                routeResult.RoutePoints.Add(new GpxRoutePoint
                                {
                                    Latitude = point.latitude,
                                    Longitude = point.longitude,
                                    Time = pointTime
                                });

                                // Each later point gets the previous time plus secondsPerPoint, so
                                // at 5 seconds per point the third point is 10 seconds after the
                                // first.
                                pointTime = pointTime.AddSeconds(secondsPerPoint);
                            }
                        }

                        // ProcessItineraryItems may return null, which leaves ItineraryItemsBase64
                        // null for this route.
                        if (routingProfile.IsCreateItineraryEnabled)
                        {
                            routeResult.ItineraryItemsBase64 = ProcessItineraryItems(route);
                        }

                        gpxRoutes.Add(routeResult);
                    }
                }
                else if (routingResult.error != null)
                {
                    // A response with no routes but an error object is reported with the service's
                    // own message.
                    throw new RoutingErrorException(points, routingResult.error.message);
                }
                else
                {
                    // When there are neither routes nor an error object, the generic no-route
                    // resource text is used.
                    throw new RoutingErrorException(points, Resources.Error_NoRouteFound);
                }
            }
            catch (NotAuthorizedException ex)
            {
                Trace.WriteLine($"RouteProviderAzure.CalculateRouteLegsCore failed: {ex}", "Error");
                throw;
            }
            catch (RoutingErrorException ex)
            {
                Trace.WriteLine($"RouteProviderAzure.CalculateRouteLegsCore failed: {ex}", "Error");
                throw;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"RouteProviderAzure.CalculateRouteLegsCore failed: {ex}", "Error");
                throw;
            }

            // Reached only when at least one route was converted, because every other path throws.
            return gpxRoutes;
        }

        /// <summary>
        /// Turns the route's guidance instructions into itinerary items and returns them as base64.
        /// It returns null when there are no instructions, when no items result, or when anything
        /// throws. Failures are logged and not rethrown.
        /// </summary>
        private string ProcessItineraryItems(Route route)
        {
            if (route.guidance == null || route.guidance.instructions == null || route.guidance.instructions.IsNullOrEmpty())
            {
                return null;
            }

            try
            {
                var itineraryItems = new ItineraryItemsViewModel();

                foreach (var instruction in route.guidance.instructions.ToList())
                {
                    itineraryItems.Items.Add(new ItineraryItem(instruction));
                }

                if (itineraryItems.HasItems)
                {
                    var previousItem = itineraryItems.Items.First();
                    foreach (var item in itineraryItems.Items.SkipFirst())
                    {
                        // Each item's TravelDistance becomes the gap to the next item's
                        // TotalDistance. For example, totals of 0, 1200 and 3000 give 1200 and
                        // 1800. The last item is not changed here.
                        previousItem.TravelDistance = item.TotalDistance - previousItem.TotalDistance;
                        previousItem = item;
                    }

                    return itineraryItems.GetBase64();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"RouteProviderAzure.ProcessItineraryItems failed: {ex}", "Error");
            }

            return null;
        }

        /// <summary>
        /// Assembles the query string from the points and the profile. time must have a value. For
        /// trucks, the vehicle comes from the selected vehicle in MainViewModel rather than from
        /// the profile.
        /// </summary>
        private static Uri BuildRoutingRequest(List<GpxRoutePoint> points, RoutingProfileViewModel routingProfile, DateTime? time, GpxTimeType timeType, bool isRetry = false)
        {
            // Coordinates are joined with a colon between each pair, so three points give a:b:c
            // with no trailing colon.
            var coordinateSb = new StringBuilder();
            foreach (var routePoint in points)
            {
                _ = coordinateSb.Append(routePoint.GetLocation().ToFormattedString());
                if (!points.IsLast(routePoint))
                {
                    _ = coordinateSb.Append(":");
                }
            }
            var avoidSb = new StringBuilder();
            if (routingProfile.RoutingAvoidsViewModel.HasAvoids)
            {
                // Every checked avoid item adds its own avoid parameter, so the key repeats once
                // per item.
                foreach (var avoid in routingProfile.RoutingAvoidsViewModel.Items.Where(i => i.IsChecked))
                {
                    _ = avoidSb.Append("&avoid=" + avoid.Value);
                }
            }

            var windingness = string.Empty;
            // Windingness is sent only for the two thrilling modes, and any other preference value
            // adds nothing.
            if (routingProfile.RoutingOptimizations == RoutingOptimizationEnum.Thrilling ||
                routingProfile.RoutingOptimizations == RoutingOptimizationEnum.ThrillingIgnoreTraffic)
            {
                switch (routingProfile.RoutingPreferenceEnum)
                {
                    case RoutingPreferenceEnum.WindingnessLow:
                        windingness = "&windingness=low";
                        break;
                    case RoutingPreferenceEnum.WindingnessNormal:
                        windingness = "&windingness=normal";
                        break;
                    case RoutingPreferenceEnum.WindingnessHigh:
                        windingness = "&windingness=high";
                        break;
                }
            }

            // The alternative modes ask for up to 5 alternative routes; all other modes send no
            // maxAlternatives parameter.
            var maxAlternatives = routingProfile.RoutingOptimizations == RoutingOptimizationEnum.Alternatives ||
            routingProfile.RoutingOptimizations == RoutingOptimizationEnum.AlternativesIgnoreTraffic ? 5 : 0;

            var maxAlternativesSb = maxAlternatives > 0 ? $"&maxAlternatives={maxAlternatives}" : string.Empty;

            // The fallback is the lowercased enum name, used only for modes the switch does not
            // list. Both alternative modes map to eco.
            var routeType = "&routeType=" + routingProfile.RoutingOptimizations.ToString().ToLower();
            switch (routingProfile.RoutingOptimizations)
            {
                case RoutingOptimizationEnum.Eco:
                case RoutingOptimizationEnum.Alternatives:
                case RoutingOptimizationEnum.EcoIgnoreTraffic:
                case RoutingOptimizationEnum.AlternativesIgnoreTraffic:
                    routeType = "&routeType=eco";
                    break;
                case RoutingOptimizationEnum.Fastest:
                case RoutingOptimizationEnum.FastestIgnoreTraffic:
                    routeType = "&routeType=fastest";
                    break;
                case RoutingOptimizationEnum.Shortest:
                case RoutingOptimizationEnum.ShortestIgnoreTraffic:
                    routeType = "&routeType=shortest";
                    break;
                case RoutingOptimizationEnum.Thrilling:
                case RoutingOptimizationEnum.ThrillingIgnoreTraffic:
                    routeType = "&routeType=thrilling";
                    break;
            }

            // Date and time are formatted separately and joined with T. A null time throws
            // InvalidOperationException here, before any request is sent.
            var departAt = "&departAt=" + time.Value.ToString("yyyy-MM-dd") + "T" + time.Value.ToString("HH:mm:ss");

            var instructionsType = string.Empty;
            if (routingProfile.IsCreateItineraryEnabled)
            {
                instructionsType = "&instructionsType=text";
            }

            // Traffic is on by default and is turned off only for the five IgnoreTraffic modes.
            var useTraffic = "&traffic=true";
            switch (routingProfile.RoutingOptimizations)
            {
                case RoutingOptimizationEnum.EcoIgnoreTraffic:
                case RoutingOptimizationEnum.FastestIgnoreTraffic:
                case RoutingOptimizationEnum.ShortestIgnoreTraffic:
                case RoutingOptimizationEnum.AlternativesIgnoreTraffic:
                case RoutingOptimizationEnum.ThrillingIgnoreTraffic:
                    useTraffic = "&traffic=false";
                    break;
            }

            var commercialVehicle = string.Empty;
            // Any exception while reading the vehicle is swallowed. Parameters appended before the
            // failure stay, and the request goes out with them.
            try
            {
                if ((routingProfile.RoutingTravelMode == TravelModeEnum.Truck))
                {
                    // Truck data comes from the vehicle selected in RoutingOptionsViewModel; with
                    // no selected vehicle, no vehicle parameters are added.
                    var vehicle = MainViewModel.Current.RoutingOptionsViewModel.SelectedVehicle;
                    if (vehicle != null)
                    {
                        if (vehicle.Width.HasValue)
                        {
                            // Values are written with up to two decimals in invariant culture, so
                            // 2.5 is sent as 2.5 and 4 as 4, never with a comma.
                            commercialVehicle += "&vehicleWidth=" + vehicle.Width.Value.ToString("0.##", CultureInfo.InvariantCulture);
                        }

                        if (vehicle.Height.HasValue)
                        {
                            commercialVehicle += "&vehicleHeight=" + vehicle.Height.Value.ToString("0.##", CultureInfo.InvariantCulture);
                        }

                        if (vehicle.Length.HasValue)
                        {
                            commercialVehicle += "&vehicleLength=" + vehicle.Length.Value.ToString("0.##", CultureInfo.InvariantCulture);
                        }

                        if (vehicle.Weight.HasValue)
                        {
                            // A weight under 1000 is taken as tonnes: 7.5 is sent as 7500, while
                            // 12000 is sent unchanged.
                            var vehicleWeightValueKg = (double)(double)vehicle.Weight.Value;
                            if (vehicleWeightValueKg < 1000)
                            {
                                vehicleWeightValueKg *= 1000;
                            }

                            commercialVehicle += "&vehicleWeight=" + vehicleWeightValueKg.ToString("0.##", CultureInfo.InvariantCulture);
                        }
                        if (vehicle.Axles.HasValue)
                        {
                            // The axle weight divides the weight in kilograms, with values under
                            // 1000 read as tonnes as above. A weight of 7.5 over 3 axles sends
                            // 2500.
                            var axleWeight = vehicle.Weight.HasValue && vehicle.Axles.Value > 0 ? (vehicle.Weight.Value < 1000 ? vehicle.Weight.Value * 1000 : vehicle.Weight.Value) / vehicle.Axles.Value : decimal.Zero;
                            // A missing weight or zero axles gives zero, which leaves the axle
                            // weight parameter out.
                            if (axleWeight > decimal.Zero)
                            {
                                commercialVehicle += "&vehicleAxleWeight=" + axleWeight.ToString("0.##", CultureInfo.InvariantCulture);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Ignore exception when finding the vehicle
            }

            // Parameters are appended in a fixed order, ending with the UI language code and the
            // AzureMaps key from ApiKeyManager.
            var requestUri = new Uri(string.Format("https://atlas.microsoft.com/route/directions/json?api-version=1.0") +
                                     string.Format("&query={0}", coordinateSb) +
                                     "&travelmode=" + routingProfile.RoutingTravelMode.ToString().ToLower() +
                                     routeType +
                                     windingness +
                                     string.Format("{0}", avoidSb) +
                                     maxAlternativesSb +
                                     departAt +
                                     instructionsType +
                                     useTraffic +
                                     commercialVehicle +
                                     "&language=" + UiCulture.CurrentCulture.ISOCode +
                                     "&subscription-key=" + ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.AzureMaps));
            return requestUri;
        }

        /// <summary>
        /// Returns the route calculation response from the Azure Maps REST API using the GET method.
        /// </summary>
        /// <param name="uri">The route directions request URL as a <see cref="Uri"/>.</param>
        /// <returns>The deserialized response, or null if the response was empty.</returns>
        private static async Task<CalculateRouteResponse.ServiceResponse> GetRoutesAsync(Uri uri)
        {
            var httpClient = new HttpClient();

            // The body is read whatever the status code, so an error response is deserialized the
            // same way as a success. Only an empty body gives null.
            using (var responseStream = await (await httpClient.GetAsync(uri)).Content.ReadAsStreamAsync())
            {
                var sr = new StreamReader(responseStream);
                var json = sr.ReadToEnd();

                if (!string.IsNullOrEmpty(json))
                {
                    return JsonConvert.DeserializeObject<CalculateRouteResponse.ServiceResponse>(json);
                }
            }

            return null;
        }

        /// <summary>
        /// Sends all waypoints of the route view model in one request, without batching or a
        /// progress window. Every leg of every returned alternative is stored as a
        /// CalculatedRouteViewModel on the waypoint at the leg's index. Null arguments throw, and
        /// time must have a value for BuildRoutingRequest.
        /// </summary>
        public static async Task CalculateComplexRouteAsync(RouteViewModel routeViewModel, RoutingProfileViewModel routingProfile, DateTime? time, GpxTimeType timeType)
        {
            if (routeViewModel == null)
            {
                throw new ArgumentNullException(nameof(routeViewModel));
            }

            if (routingProfile == null)
            {
                throw new ArgumentNullException(nameof(routingProfile));
            }

            // Reset first.
            routeViewModel.RoutePoints.ToList().ForEach(p => p.ClearCalculatedRoutes());

            try
            {
                var routingResponse = await GetRoutesAsync(BuildRoutingRequest(routeViewModel.RoutePoints.Select(p => p.RoutePoint).ToList(), routingProfile, time, timeType));

                if (!routingResponse.routes.IsNullOrEmpty())
                {
                    // Add points from routing route for later assignment.
                    var routeIndex = 1;
                    foreach (var route in routingResponse.routes)
                    {
                        foreach (var leg in route.legs)
                        {
                            // Times come from the leg's own summary rather than the whole route.
                            // The leg's points get no time and no elevation.
                            var travelTime = leg.summary.travelTimeInSeconds;
                            var totalTime = leg.summary.travelTimeInSeconds + leg.summary.trafficDelayInSeconds;

                            var routeResult = new GpxRouteEx(routingProfile.RoutingDistanceUnit, time, timeType, travelTime, totalTime);

                            foreach (var point in leg.points)
                            {
                                routeResult.RoutePoints.Add(new GpxRoutePoint
                                {
                                    Latitude = point.latitude,
                                    Longitude = point.longitude,
                                    Elevation = null
                                });
                            }

                            // Assigns the new points to the matching route point.
                            var routePoint1Index = route.legs.IndexOf(leg);
                            // The leg's position selects the waypoint: leg 0 goes to the first
                            // waypoint, leg 1 to the second, and so on for each alternative.
                            var editRoutePoint1 = routeViewModel.RoutePoints.ElementAt(routePoint1Index);
                            // The label is the alternative's number over the route count, for
                            // example 2/3 for the second of three routes. It uses the waypoint's
                            // colour.
                            var calculatedRoute1 = new CalculatedRouteViewModel(routeResult, $"{routeIndex}/{routingResponse.routes.Count()}", editRoutePoint1.Color);
                            editRoutePoint1.CalculatedRoutes.Add(calculatedRoute1);
                            // Only the first calculated route added after the reset becomes
                            // current; later alternatives are just appended to the list.
                            if (editRoutePoint1.CurrentCalculatedRoute == null)
                            {
                                editRoutePoint1.CurrentCalculatedRoute = editRoutePoint1.CalculatedRoutes.FirstOrDefault();
                            }
                        }
                        // Advances once per route, so all legs of one alternative share the same
                        // label number.
                        routeIndex++;
                    }
                }
                else
                {
                    // Thrown with this fixed text whether or not the response carried an error
                    // message.
                    throw new RoutingErrorException("No route found");
                }
            }
            catch (NotAuthorizedException ex)
            {
                Trace.WriteLine($"RouteResolverAzure.CalculateComplexRouteAsyncAzure failed: {ex}", "Error");
                throw;
            }
            catch (RoutingErrorException ex)
            {
                Trace.WriteLine($"RouteResolverAzure.CalculateComplexRouteAsyncAzure failed: {ex}", "Error");
                throw;
            }
            catch (Exception ex)
            {
                // Other failures are logged and rethrown; any waypoints already filled keep
                // their partial results.
                Trace.WriteLine($"RouteResolverAzure.CalculateComplexRouteAsyncAzure failed: {ex}", "Error");
                throw;
            }
        }

        #endregion
    }
}
