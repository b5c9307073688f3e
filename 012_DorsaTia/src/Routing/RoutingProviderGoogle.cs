/*
 * Computes routes through an ordered list of GPX route points by posting them to the Google Routes
 * computeRoutes endpoint and turning each returned polyline into a timed GPX route. The public
 * entry splits the points into batches and sends each batch, in order, to a core method. The core
 * method builds the request, posts it with a field mask and converts every returned alternative.
 * The alternatives from later batches are appended by position onto those of the first batch. A
 * progress window opened by the entry method is advanced once per batch, checked for cancellation
 * and closed in its finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DorsaTia.Core.Gpx;
using DorsaTia.Exceptions;
using DorsaTia.Extensions;
using DorsaTia.GoogleMaps.Api;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.ViewModels;
using GpxWarning = DorsaTia.Core.Gpx.GpxWarning;
using GpxWarningType = DorsaTia.Core.Gpx.GpxWarningType;

namespace DorsaTia.Routing
{
    /// <summary>
    /// Supplies Google routing to the provider base by overriding the batch-splitting entry method
    /// and reporting the Google routing type.
    /// </summary>
    public class RoutingProviderGoogle : RoutingProviderBase
    {
        #region Properties

        public override RoutingTypeEnum RoutingType { get; } = RoutingTypeEnum.Google;

        #endregion

        #region Methods

        /// <summary>
        /// Needs at least two points. Returns the merged alternatives, or null when cancellation is
        /// requested through the progress window. Any exception from a batch is logged and
        /// rethrown, so a partly merged list never reaches the caller.
        /// </summary>
        public override async Task<List<GpxRouteEx>> CalculateRouteLegsSpecificProviderAsync(List<GpxRoutePoint> points, RoutingProfileViewModel routingProfile, DateTime? time, GpxTimeType timeType, bool isRetry = false)
        {
            if (points == null)
                throw new ArgumentNullException(nameof(points));

            if (points.Count < 2)
                throw new ArgumentOutOfRangeException(nameof(points));

            List<GpxRouteEx> alternativeRoutes = new List<GpxRouteEx>();

            // Google allows only up to 25 intermediate points, so we have to resolve them in batches
            int batchSizeInt = 25 + 1; // to accommodate start point
            try
            {
                // Sets only the maximum of the progress bar. For example, 52 points / 26 = 2.0
                // gives 2 steps, and 60 points / 26 ≈ 2.31 rounds to 2.
                int batchCount = (int)Math.Round((double)points.Count / batchSizeInt, MidpointRounding.AwayFromZero);
                ProgressInfoManager.Current.Open(MainViewModel.GetMainWindow(), 0, batchCount, 0, Resources.RoutingProgress_CalculatingRoute, instanceName: "CalculateRouteLegsSpecificProviderAsync");
                int batchIndex = 0;

                var batchesList = points.BatchWithTail(batchSizeInt);
                foreach (var batch in batchesList)
                {
                    // Copying the batch into a new list lets the shared point be inserted at its
                    // front without changing points.
                    List<GpxRoutePoint> batchItems = batch.ToList();

                    // we need to add previous point to the batch
                    if (batchIndex > 0)
                    {
                        // the last node of the previous batch and first node of this batch are the same
                        GpxRoutePoint previousPoint = points.GetPrevious(batch.First());
                        // With this point, a batch of 26 becomes 27 points, which the core method
                        // sends as an origin, a destination and 25 intermediates.
                        batchItems.Insert(0, previousPoint);
                    }

                    // Each batch is awaited before the next one starts, so the legs come back in
                    // point order and can be appended in sequence.
                    List<GpxRouteEx> routesBatch = await CalculateRouteLegsCore(batchItems, routingProfile, time, timeType, isRetry);
                    if (routesBatch != null)
                    {
                        // batchIndex only marks whether the first result has been stored. It goes
                        // from 0 to 1 once and is never increased again.
                        if (batchIndex == 0)
                        {
                            alternativeRoutes.AddRange(routesBatch);
                            batchIndex++;
                        }
                        else
                        {
                            int routeIndex = 0;
                            foreach (GpxRouteEx routeBatch in routesBatch)
                            {
                                // Appends this batch's alternatives by position onto the routes
                                // from the first batch. Alternatives beyond those from the first
                                // batch are ignored.
                                if (routeIndex >= alternativeRoutes.Count)
                                    break;
                                // For example, if the first batch gave 3 alternatives and this one
                                // gives 2, routes 0 and 1 get the new legs and route 2 is removed
                                // below. If this batch gives 4, the fourth is skipped by the
                                // break.
                                alternativeRoutes.ElementAt(routeIndex++).Append(routeBatch);
                            }
                            // routes that received no leg from this batch are incomplete
                            if (routeIndex < alternativeRoutes.Count)
                                alternativeRoutes.RemoveRange(routeIndex, alternativeRoutes.Count - routeIndex);
                        }
                    }

                    ProgressInfoManager.Current.IncrementProgress(instanceName: "CalculateRouteLegsSpecificProviderAsync");

                    // The check comes after the increment, so a cancelled run still advances the
                    // bar once and then returns null rather than a partial list.
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                        return null;
                }

                return alternativeRoutes;
            }
            catch (NotAuthorizedException ex)
            {
                // Every handler logs the same prefix and rethrows with a bare throw, which keeps
                // the original stack trace for the caller.
                Trace.WriteLine($"RouteResolverGoogle.CalculateRouteLegsAsync failed: {ex}", "Error");
                throw;
            }
            catch (RoutingErrorException ex)
            {
                Trace.WriteLine($"RouteResolverGoogle.CalculateRouteLegsAsync failed: {ex}", "Error");
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure is logged and rethrown as well, so the caller does not take
                // it for a leg with no routes.
                Trace.WriteLine($"RouteResolverGoogle.CalculateRouteLegsAsync failed: {ex}", "Error");
                throw;
            }
            finally
            {
                // Runs on a normal return, on the cancellation return and on every exception, with
                // the same instance name used by Open.
                ProgressInfoManager.Current.Close(instanceName: "CalculateRouteLegsSpecificProviderAsync");
            }
        }

        /// <summary>
        /// Sends one request for up to 27 points and returns one GpxRouteEx for each alternative
        /// that has a polyline that decodes to at least one location. The list is empty if no
        /// alternative qualifies. A response that carries an error or no routes becomes a
        /// RoutingErrorException.
        /// </summary>
        private async Task<List<GpxRouteEx>> CalculateRouteLegsCore(List<GpxRoutePoint> points, RoutingProfileViewModel routingProfile, DateTime? time, GpxTimeType timeType, bool isRetry = false)
        {
            if (points == null)
                throw new ArgumentNullException(nameof(points));

            if (points.Count < 2)
                throw new ArgumentOutOfRangeException(nameof(points));

            // A missing time becomes the local current time, so both the departure time and the
            // point timestamps below have a base value.
            if (time == null)
                time = DateTime.Now;

            List<GpxRouteEx> gpxRoutes = new List<GpxRouteEx>();

            try
            {
                // Any unit other than "mi", including null, gives METRIC.
                string units = routingProfile.RoutingDistanceUnit == "mi" ? "IMPERIAL" : "METRIC";

                RouteModifiers routeModifiers = null;
                // Other travel modes send no modifiers at all. A null RoutingAvoids turns all
                // three flags off.
                if (routingProfile.RoutingTravelMode == TravelModeEnum.Car || routingProfile.RoutingTravelMode == TravelModeEnum.Truck)
                {
                    routeModifiers = new RouteModifiers();
                    routeModifiers.avoidTolls = routingProfile.RoutingAvoids?.Contains("tolls") ?? false;
                    routeModifiers.avoidHighways = routingProfile.RoutingAvoids?.Contains("highways") ?? false;
                    routeModifiers.avoidFerries = routingProfile.RoutingAvoids?.Contains("ferry") ?? false;
                }

                // resolve routing optimization only for car/truck
                string routingPreference = null;
                if (routingProfile.RoutingTravelMode == TravelModeEnum.Car || routingProfile.RoutingTravelMode == TravelModeEnum.Truck)
                {
                    routingPreference = RoutingOptimization.GetRoutingParameterName(routingProfile.RoutingOptimizations);
                }

                CalculateRouteRequest request = new CalculateRouteRequest()
                {
                    origin = new Origin()
                    {
                        location = new CalculateRouteLocation()
                        {
                            latLng = new LatLng()
                            {
                                latitude = points.First().Latitude,
                                longitude = points.First().Longitude
                            }
                        }
                    },
                    destination = new Destination()
                    {
                        location = new CalculateRouteLocation()
                        {
                            latLng = new LatLng()
                            {
                                latitude = points.Last().Latitude,
                                longitude = points.Last().Longitude
                            }
                        }
                    },
                    travelMode = TravelModesGoogle.GetRoutingParameterName(routingProfile.RoutingTravelMode),
                    routingPreference = routingPreference,
                    polylineQuality = "OVERVIEW",   // result usage: https://developers.google.com/maps/documentation/routes/choose_quality
                    computeAlternativeRoutes = true,
                    routeModifiers = routeModifiers,
                    languageCode = UiCulture.CurrentCulture.ISOCode,
                    units = units,
                };

                // Every point except the first and the last becomes an intermediate. For example,
                // 27 points give 25 intermediates, and exactly 2 points leave intermediates unset.
                if (points.Count > 2)
                {
                    List<Intermediate> intermediatesList = new List<Intermediate>();
                    foreach (var routePoint in points.SkipFirst().SkipLast())
                    {
                        Intermediate intermediates = new Intermediate()
                        {
                            location = new CalculateRouteLocation()
                            {
                                latLng = new LatLng()
                                {
                                    latitude = routePoint.Latitude,
                                    longitude = routePoint.Longitude
                                }
                            }
                        };

                        intermediatesList.Add(intermediates);
                    }

                    request.intermediates = intermediatesList.ToArray();
                }

                // A departure time is sent only when the optimization is traffic-aware. In every
                // branch the time is converted to UTC before it is formatted with a "Z" suffix.
                if (routingProfile.RoutingOptimizations != RoutingOptimizationEnum.TrafficUnawareGoogle)
                {
                    // The Arrival and Departure branches build the same string. Both are stored as
                    // departureTime from the given time.
                    if (timeType == GpxTimeType.Arrival)
                    {
                        // Time when the user plans to arrive at the destination. Timestamps must be in RFC 3339 format: YYYY-MM-DDTHH:MM:SS +/-HH:MM (https://learn.microsoft.com/en-us/bingmaps/rest-services/directions/calculate-a-route)
                        request.departureTime = time.Value.ToUniversalTime().ToString("s") + "Z";
                    }
                    else if (timeType == GpxTimeType.Departure)
                    {
                        // Time when the user plans to travel. Timestamps must be in RFC 3339 format: YYYY-MM-DDTHH:MM:SS +/-HH:MM (https://learn.microsoft.com/en-us/bingmaps/rest-services/directions/calculate-a-route)
                        request.departureTime = time.Value.ToUniversalTime().ToString("s") + "Z";
                    }
                    else
                    {
                        // if the departure time is not set, it defaults to 'now'
                        request.departureTime = DateTime.UtcNow.ToString("s") + "Z";
                    }
                }

                // The field mask limits which response fields are returned. Warnings and steps are
                // asked for only when the profile uses them, so otherwise they stay null in the
                // response.
                string fieldMask = @"routes.distanceMeters,routes.duration,routes.polyline.encodedPolyline";
                if (routingProfile.IsProcessWarningsEnabled)
                {
                    fieldMask += @",routes.warnings";
                }
                if (routingProfile.IsCreateItineraryEnabled)
                {
                    fieldMask += @",routes.legs.steps";
                }

                // The API key is sent in the query string, taken from the key manager for the
                // Google Maps key type.
                Uri uriCalculateRoutes = new Uri($"https://routes.googleapis.com/directions/v2:computeRoutes?key={ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.GoogleMaps)}");
                CalculateRouteResponse responseCalculateRoutes = await PostCalculateRoutesRequestAsync(uriCalculateRoutes, request, fieldMask);
                // Conversion needs a response with no error and at least one route. Everything
                // else goes to the throwing branch.
                if (responseCalculateRoutes != null && responseCalculateRoutes.error == null && !responseCalculateRoutes.routes.IsNullOrEmpty())
                {
                    // This is declared outside the route loop and reset for each alternative,
                    // so every alternative starts its timestamps at the requested time.
                    double duration = 0; // running duration of the route

                    // display alternative routes
                    foreach (Route route in responseCalculateRoutes.routes.Where(r => r.polyline != null))
                    {
                        // Routes with no polyline were already filtered out. An empty decode
                        // result skips the route without an error.
                        var polylineLocations = PolylineEncoderDecoder.Decode(route.polyline.encodedPolyline);
                        duration = 0;
                        if (!polylineLocations.IsNullOrEmpty())
                        {
                            // The duration arrives as a seconds string with an "s" suffix. For
                            // example, "600s" becomes 600. int.Parse throws on fractional seconds,
                            // and the general catch rethrows that exception.
                            double routeDuration = int.Parse(route.duration.Replace("s", ""));
                            GpxRouteEx gpxRoute = new GpxRouteEx(routingProfile.RoutingDistanceUnit, time, timeType, routeDuration, routeDuration);
                            // Time is spread evenly over the points. With 600 s and 4 points, the
                            // step is 150 and the points are stamped at +0, +150, +300 and +450 s,
                            // so the last point falls one step short of the total.
                            double durationStep = routeDuration / polylineLocations.Count();
                            foreach (var polylineLocation in polylineLocations)
                            {
                                gpxRoute.RoutePoints.Add(new GpxRoutePoint()
                                {
                                    Latitude = polylineLocation.Latitude,
                                    Longitude = polylineLocation.Longitude,
                                    Time = time.Value.AddSeconds(duration),
                                });

                                duration += durationStep;
                            }

                            // Warnings are present only when the field mask asked for them. Each
                            // one is stored as plain text of type Other.
                            if (routingProfile.IsProcessWarningsEnabled && !route.warnings.IsNullOrEmpty())
                            {
                                foreach (string warning in route.warnings)
                                {
                                    gpxRoute.Warnings.Add(new GpxWarning() { Text = warning, WarningType = GpxWarningType.Other });
                                }
                            }

                            if (routingProfile.IsCreateItineraryEnabled)
                            {
                                // This stays null when no step has instructions or when building
                                // the itinerary fails, and the route is still added.
                                gpxRoute.ItineraryItemsBase64 = ProcessItineraryItems(route);
                            }

                            gpxRoutes.Add(gpxRoute);
                        }
                    }

                    // This can be empty if every alternative lacked a polyline, and the entry
                    // method then merges an empty batch.
                    return gpxRoutes;
                }
                else
                {
                    // If the post returned null, reading error here throws a
                    // NullReferenceException. The general catch below then logs and rethrows it.
                    if (responseCalculateRoutes.error != null)
                    {
                        // Passes on the service's error message.
                        throw new RoutingErrorException(responseCalculateRoutes.error.message);
                    }
                    else
                    {
                        // Reached when the response has no error but also no routes.
                        throw new RoutingErrorException("No route found")
                        {
                            Hint = Resources.Hint_GoogleMapsNoRouteFound
                        };
                    }
                }
            }
            catch (NotAuthorizedException ex)
            {
                Trace.WriteLine($"RouteResolverGoogle.CalculateRouteLegsAsync failed: {ex}", "Error");
                throw;
            }
            catch (RoutingErrorException ex)
            {
                Trace.WriteLine($"RouteResolverGoogle.CalculateRouteLegsAsync failed: {ex}", "Error");
                throw;
            }
            catch (Exception ex)
            {
                // Failures other than authorization and routing errors are logged and rethrown
                // too, so no empty or partial list is returned.
                Trace.WriteLine($"RouteResolverGoogle.CalculateRouteLegsAsync failed: {ex}", "Error");
                throw;
            }
        }

        private async Task<CalculateRouteResponse> PostCalculateRoutesRequestAsync(Uri uri, CalculateRouteRequest request, string fieldMask)
        {
            // A new HttpClient is created for each request, so the field-mask header set below
            // applies only to this request.
            var client = new HttpClient();

            // The request is serialized with Newtonsoft and sent as UTF-8 JSON.
            var requestContentString = JsonConvert.SerializeObject(request, Formatting.Indented);
            StringContent requestContent = new StringContent(requestContentString, Encoding.UTF8, @"application/json");
            client.DefaultRequestHeaders.Add(@"X-Goog-FieldMask", fieldMask);

            // The status code is not checked. An error body is read into the same response type,
            // which lets the caller see its error field.
            var httpResponse = await client.PostAsync(uri, requestContent).ConfigureAwait(false);
            using (Stream responseStream = await httpResponse.Content.ReadAsStreamAsync())
            {
                // The cast with as gives null if the deserializer returns another type, and the
                // caller then reaches its null case.
                CalculateRouteResponse response = new DataContractJsonSerializer(typeof(CalculateRouteResponse)).ReadObject(responseStream) as CalculateRouteResponse;
                return response;
            }
        }

        #endregion

        #region Itinerary

        /// <summary>
        /// Builds the itinerary from the steps of all legs and returns it Base64-encoded. It
        /// returns null if there are no usable steps or on any exception, which is logged and not
        /// rethrown, so a failed itinerary never fails the route.
        /// </summary>
        private string ProcessItineraryItems(Route route)
        {
            try
            {
                ItineraryItemsViewModel itineraryItems = new ItineraryItemsViewModel();

                if (route.legs?.Any() ?? false)
                {
                    // create itinerary items from steps

                    double itineraryItemDistance = 0;
                    // Legs without steps and steps without instruction text are dropped, and the
                    // steps of all legs are joined into one ordered sequence.
                    var instructions = route.legs.Where(l => l.steps?.Any() ?? false).SelectMany(l => l.steps).Where(s => s.navigationInstruction?.instructions != null); // steps from all legs
                    foreach (Step step in instructions)
                    {
                        // Each item receives the distance covered before it. For example, with
                        // step distances of 100 and 250, the items start at 0 and 100.
                        ItineraryItem itineraryItem = new ItineraryItem(step, itineraryItemDistance);
                        itineraryItems.Items.Add(itineraryItem);

                        itineraryItemDistance += itineraryItem.TravelDistance;
                    }
                }

                // An itinerary with no items gives null, not an empty encoding.
                if (itineraryItems.HasItems)
                    return itineraryItems.GetBase64();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"RouteResolverGoogle.{nameof(ProcessItineraryItems)} failed: {ex}", "Error");
            }

            return null;
        }

        #endregion
    }
}
