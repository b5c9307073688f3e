/*
 * Turns a list of GPX route points into road routes from the HERE Routing v8 web service and
 * converts each answer into GpxRouteEx objects. The leg path runs
 * CalculateRouteLegsSpecificProviderAsync, which splits the points into batches of 40 and sends
 * each batch through CalculateRouteLegsCore, BuildRoutingRequest and GetRoutesAsync, then joins
 * the batch results alternative by alternative. The complex path calls CalculateComplexRouteAsync
 * to send every point in one request, keeping each section as its own route;
 * ProcessComplexRouteResult then hands those sections to a route's points in order. Both paths
 * decode section polylines, copy notices into warnings, and trace every failure before rethrowing
 * it.
 */
using DorsaTia.Core.Gpx;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using DorsaTia.Exceptions;
using DorsaTia.Extensions;
using DorsaTia.HERE.Api;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.ViewModels;

namespace DorsaTia.Routing
{
    public class RoutingProviderHere : RoutingProviderBase
    {
        public override RoutingTypeEnum RoutingType => RoutingTypeEnum.Here;
    
        /// <summary>
        /// Returns one joined GpxRouteEx per alternative found for the first batch that gave a
        /// result, or null when the progress dialog is cancelled. Fewer than two points is
        /// rejected, because a request needs both an origin and a destination.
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
            List<GpxRouteEx> alternativeRoutes = new List<GpxRouteEx>();
            // Each request carries at most this many of the caller's points, plus one point
            // carried over from the previous batch after the first.
            const int batchSize = 40;
            try
            {
                // The progress maximum is the point count over 40, rounded half away from zero, so
                // 100 points give 2.5 and then 3 steps, and 90 points give 2.25 and then 2.
                var steps = (int)Math.Round((double)points.Count / batchSize, MidpointRounding.AwayFromZero);
                ProgressInfoManager.Current.Open(MainViewModel.GetMainWindow(), 0, steps, 0, Properties.Resources.RoutingProgress_CalculatingRoute, null, nameof(CalculateRouteLegsSpecificProviderAsync));

                int batchIndex = 0;
                foreach (var batch in points.BatchWithTail(batchSize))
                {
                    // A copy is taken so the carried-over point can be inserted without changing
                    // the batch source.
                    var batchAsList = batch.ToList();
                    if (batchIndex > 0)
                    {
                        // Every batch after the first is prefixed with the point just before it in
                        // the full list. Each request then starts where the last one ended, and
                        // the appended legs meet without a gap.
                        var previousPoint = points.GetPrevious(batch.First());
                        batchAsList.Insert(0, previousPoint);
                    }
                    // Each batch is a full request of its own, with the same profile, start time
                    // and time type.
                    var r = await CalculateRouteLegsCore(batchAsList, routingProfile, time, timeType, isRetry);
                    if (r != null)
                    {
                        if (batchIndex == 0)
                        {
                            // this is first batch of points
                            alternativeRoutes.AddRange(r);
                            // The index only advances once a batch returns a result, so until then
                            // the next batch is still treated as the first and gets no
                            // carried-over point.
                            batchIndex++;
                        }
                        else
                        {
                            // this is consecutive batch of points
                            int i = 0;
                            // The later batch's alternatives are matched to the first batch's by
                            // position. Take drops any extra alternatives, and if the later batch
                            // returns fewer, the remaining first-batch alternatives are not
                            // extended.
                            foreach (var route in r.Take(alternativeRoutes.Count))
                            {
                                alternativeRoutes.ElementAt(i++).Append(route);
                            }
                        }
                    }
                    // Progress advances once per batch, whether or not that batch returned routes,
                    // and cancellation is checked only between batches.
                    ProgressInfoManager.Current.IncrementProgress(nameof(CalculateRouteLegsSpecificProviderAsync));
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        return null;
                    }
                }
                return alternativeRoutes;
            }
            catch (NotAuthorizedException ex)
            {
                Trace.WriteLine($"RouteResolverGraphHopper.CalculateRouteLegsSpecificProviderAsync failed: {ex}", "Error");
                throw;
            }
            catch (RoutingErrorException ex)
            {
                Trace.WriteLine($"RouteResolverGraphHopper.CalculateRouteLegsSpecificProviderAsync failed: {ex}", "Error");
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure is traced and rethrown, so routes that cover only the
                // batches before it are not returned.
                Trace.WriteLine($"RouteResolverGraphHopper.CalculateRouteLegsSpecificProviderAsync failed: {ex}", "Error");
                throw;
            }
        }

        /// <summary>
        /// Builds and sends one request for the given points and returns one merged GpxRouteEx per
        /// returned route that has sections. The list is empty when the body holds no routes and
        /// its status is neither 400 nor 403.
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
            if (time == null)
            {
                // A missing start time is replaced by the local clock time, and the point
                // timestamps below are offset from it.
                time = DateTime.Now;
            }
            List<GpxRouteEx> gpxRoutes = new List<GpxRouteEx>();
            try
            {
                var uri = BuildRoutingRequest(points, routingProfile, time, timeType);
                var routes = await GetRoutesAsync(uri);
                if (routes != null && !routes.routes.IsNullOrEmpty())
                {
                    GpxRouteEx gr = null;
                    // Routes without sections are skipped. Every kept route adds one section route
                    // per section, so bulkRoutes is filled and gr is always rebuilt for each route
                    // here.
                    foreach (var route in routes.routes.Where(r => !r.sections.IsNullOrEmpty()))
                    {
                        var bulkRoutes = new List<GpxRouteEx>();
                        // Sums the section durations into the duration of the whole merged route.
                        var totalDurationSeconds = 0.0;
                        // Despite the name, this holds elapsed seconds from the start time and is
                        // carried across sections, so timestamps keep rising through the whole
                        // route.
                        var distanceFromStart = 0.0;
                        foreach (var section in route.sections)
                        {
                            // A section's duration is its arrival time minus its departure time.
                            var durationSeconds = (section.arrival.time - section.departure.time).TotalSeconds;
                            GpxRouteEx currentGpxRoute = new GpxRouteEx(routingProfile.RoutingDistanceUnit, time, timeType, durationSeconds, durationSeconds);
                            totalDurationSeconds += durationSeconds;
                            var latLon = PolylineEncoderDecoder.Decode(section.polyline);
                            if (!latLon.IsNullOrEmpty())
                            {
                                // The section's seconds are spread evenly over its decoded points.
                                // For example, a 600 second section with 200 points advances each
                                // point by 3 seconds, so the first point sits at the running
                                // offset and the last at 597 seconds past it.
                                var sectionDistanceSpan = durationSeconds / latLon.Count();
                                foreach (var item in latLon)
                                {
                                    currentGpxRoute.RoutePoints.Add(
                                        new GpxRoutePoint
                                        {
                                            Latitude = item.Lat,
                                            Longitude = item.Lng,
                                            Elevation = item.Z,
                                            Time = time.Value.AddSeconds(distanceFromStart)
                                        });
                                    distanceFromStart += sectionDistanceSpan;
                                }
                            }
                            // fill warnings
                            if (routingProfile.IsProcessWarningsEnabled && section.notices != null)
                            {
                                foreach (var notice in section.notices)
                                {
                                    var warning = new DorsaTia.Core.Gpx.GpxWarning() 
                                    { 
                                        Text = notice.title, 
                                        Severity = notice.severity,
                                        WarningType = DorsaTia.Core.Gpx.GpxWarningType.Info
                                    };
                                    currentGpxRoute.Warnings.Add(warning);
                                }
                            }

                            if (currentGpxRoute != null)
                            {
                                bulkRoutes.Add(currentGpxRoute);
                            }
                        }
                        if (!bulkRoutes.IsNullOrEmpty())
                        {
                            // Sections are folded into a single route that holds all their points
                            // and warnings in section order, with the summed duration passed for
                            // both duration arguments.
                            gr = new GpxRouteEx(routingProfile.RoutingDistanceUnit, time, timeType, totalDurationSeconds, totalDurationSeconds);
                            foreach (var b in bulkRoutes)
                            {
                                gr.RoutePoints.AddRange(b.RoutePoints);
                                if (!b.Warnings.IsNullOrEmpty())
                                {
                                    gr.Warnings.AddRange(b.Warnings);
                                }
                            }
                            
                            if (routingProfile.IsCreateItineraryEnabled)
                            {
                                // The itinerary is built from the raw route's actions and stored
                                // as a Base64 string, or null when there are no items or building
                                // fails.
                                gr.ItineraryItemsBase64 = ProcessItineraryItems(route);
                            }
                        }

                        Helpers.TravelTimeHelper.UpdateTravelTime(routingProfile, gr);

                        gpxRoutes.Add(gr);
                    }
                }
                else
                {
                    // An empty or route-less answer becomes an error only for status 400 or 403,
                    // with the body's cause as the message.
                    if (routes.status == 400)
                    {
                        throw new RoutingErrorException(routes.cause);
                    }
                    else if (routes.status == 403)
                    {
                        throw new RoutingErrorException(routes.cause);
                    }
                }
            }
            catch (NotAuthorizedException ex)
            {
                Trace.WriteLine($"RouteResolverHere.CalculateRouteLegsCore failed: {ex}", "Error");
                throw;
            }
            catch (RoutingErrorException ex)
            {
                Trace.WriteLine($"RouteResolverHere.CalculateRouteLegsCore failed: {ex}", "Error");
                throw;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"RouteResolverHere.CalculateRouteLegsCore failed: {ex}", "Error");
                throw;
            }
            return gpxRoutes;
        }

        /// <summary>
        /// Returns the route's turn instructions as Base64, or null when there are none or any step
        /// throws, because failures here are traced and swallowed rather than failing the route.
        /// </summary>
        private string ProcessItineraryItems(Route route)
        {
            try
            {
                double distanceFromStart = 0;
                ItineraryItemsViewModel iis = new ItineraryItemsViewModel();

                List<GpxRoutePoint> routePoints = new List<GpxRoutePoint>();
                // Concatenates the points of every section that has a polyline, then recomputes
                // distances on the joined list so they run from the route's start rather than each
                // section's start. A polyline that decodes to nothing yields null here, and the
                // AddRange throw lands in the catch, giving a null itinerary.
                foreach (var section in route.sections.Where(s => s.polyline != null))
                {
                    routePoints.AddRange(GetRoutePointsFromPolyline(section.polyline));
                }
                Helpers.RoutePointHelper.CalculateDistanceFromStart(routePoints);

                foreach (var section in route.sections)
                {
                    if (section.actions?.Any() == true)
                    {
                        // Each action's length is added after it is handled, so an item gets the
                        // distance to where its action begins, for example 0 for the first action
                        // and 350 for one that follows a 350 long action. Actions without an
                        // instruction add no item but still move the distance forward.
                        foreach (var action in section.actions)
                        {
                            if (action.instruction != null)
                            {
                                iis.Items.Add(new ItineraryItem(action, distanceFromStart, routePoints));
                            }

                            distanceFromStart += action.length;
                        }
                    }
                }

                if (iis.HasItems)
                {
                    return iis.GetBase64();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"RouteResolverHere.ProcessItineraryItems failed: {ex}", "Error");
            }
            return null;
        }

        /// <summary>
        /// Decodes a polyline into points without timestamps and fills their distance from the
        /// first point, returning null instead of an empty list.
        /// </summary>
        private List<GpxRoutePoint> GetRoutePointsFromPolyline(string polyline)
        {
            var latLon = PolylineEncoderDecoder.Decode(polyline);
            if (latLon.IsNullOrEmpty())
            {
                return null;
            }
            List<GpxRoutePoint> points = new List<GpxRoutePoint>();
            foreach (var ll in latLon)
            {
                points.Add(new GpxRoutePoint { Latitude = ll.Lat, Longitude = ll.Lng, Elevation = ll.Z });
            }
            Helpers.RoutePointHelper.CalculateDistanceFromStart(points);
            return points;
        }

        /// <summary>
        /// Sends all points in one request without batching, alternatives, routing mode or truck
        /// settings. It returns one GpxRouteEx per section of each route, or the validation routes
        /// unchanged when validation reports problems.
        /// </summary>
        public async Task<List<GpxRouteEx>> CalculateComplexRouteAsync(List<GpxRoutePoint> points, RoutingProfileViewModel routingProfile, DateTime? time, GpxTimeType timeType)
        {
            if (points == null)
            {
                throw new ArgumentNullException(nameof(points));
            }

            // ValidateRoutePoints runs before any request is built, and a non-empty result is
            // returned at once as the answer.
            var gpxRoutes = ValidateRoutePoints(points, routingProfile.RoutingDistanceUnit, time, timeType, 0);
            if (gpxRoutes.Count > 0)
            {
                // validation finds errors in points
                return gpxRoutes;
            }

            try
            {
                var uri = BuildComplexRoutingRequest(points, routingProfile, time, timeType);
                var routes = await GetRoutesAsync(uri);

                if (routes != null && !routes.routes.IsNullOrEmpty())
                {
                    foreach (var route in routes.routes.Where(r => !r.sections.IsNullOrEmpty()))
                    {
                        var bulkRoutes = new List<GpxRouteEx>();
                        var totalDurationSeconds = 0.0;
                        // Unlike the leg path, sections are not merged and their points carry no
                        // timestamps, so each section stays a separate route with its own travel
                        // time.
                        foreach (var section in route.sections)
                        {
                            var durationSeconds = (section.arrival.time - section.departure.time).TotalSeconds;
                            GpxRouteEx currentGpxRoute = new GpxRouteEx(routingProfile.RoutingDistanceUnit, time, timeType, durationSeconds, durationSeconds);
                            totalDurationSeconds += durationSeconds;
                            var latLon = PolylineEncoderDecoder.Decode(section.polyline);
                            if (!latLon.IsNullOrEmpty())
                            {
                                foreach (var item in latLon)
                                {
                                    currentGpxRoute.RoutePoints.Add(new GpxRoutePoint { Latitude = item.Lat, Longitude = item.Lng, Elevation = item.Z });
                                }
                            }

                            // fill warnings
                            if (section.notices != null)
                            {
                                // Here notices are copied for every section, whatever the
                                // profile's warning setting.
                                foreach (var notice in section.notices)
                                {
                                    var warning = new DorsaTia.Core.Gpx.GpxWarning() 
                                    { 
                                        Text = notice.title, 
                                        Severity = notice.severity,
                                        WarningType = DorsaTia.Core.Gpx.GpxWarningType.Info
                                    };
                                    currentGpxRoute.Warnings.Add(warning);
                                }
                            }

                            if (currentGpxRoute != null)
                            {
                                Helpers.TravelTimeHelper.UpdateTravelTime(routingProfile, currentGpxRoute);
                                bulkRoutes.Add(currentGpxRoute);
                            }
                        }
                        // With several routes, sections from all of them go into the same flat
                        // list, route after route.
                        gpxRoutes.AddRange(bulkRoutes);
                    }
                }
                else
                {
                    // As in the leg path, only status 400 or 403 raises an error, and any other
                    // empty answer gives an empty list.
                    if (routes.status == 400)
                    {
                        throw new RoutingErrorException(routes.cause);
                    }
                    else if (routes.status == 403)
                    {
                        throw new RoutingErrorException(routes.cause);
                    }
                }
            }
            catch (NotAuthorizedException ex)
            {
                Trace.WriteLine($"RouteResolverHere.CalculateComplexRouteAsync failed: {ex}", "Error");
                throw;
            }
            catch (RoutingErrorException ex)
            {
                Trace.WriteLine($"RouteResolverHere.CalculateComplexRouteAsync failed: {ex}", "Error");
                throw;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"RouteResolverHere.CalculateComplexRouteAsync failed: {ex}", "Error");
                throw;
            }
            return gpxRoutes;
        }

        /// <summary>
        /// Pairs each route point, in order, with the result at the same index, so the results must
        /// hold at least as many entries as the route has points or ElementAt throws.
        /// </summary>
        public void ProcessComplexRouteResult(RouteViewModel route, List<GpxRouteEx> complexRouteResult)
        {
            if (complexRouteResult.IsNullOrEmpty())
            {
                // no results
                return;
            }
            int i = 0;
            foreach (var rpvm in route.RoutePoints)
            {
                // Each point gets one calculated route labelled 1/1 in the point's color, and
                // whatever is first in its list of calculated routes becomes the current one.
                CalculatedRouteViewModel crvm = new CalculatedRouteViewModel(complexRouteResult.ElementAt(i++), "1/1", rpvm.Color);
                rpvm.CalculatedRoutes.Add(crvm);
                rpvm.CurrentCalculatedRoute = rpvm.CalculatedRoutes.First();

                // The point's time and its start both take the calculated route's start, and its
                // end takes the calculated route's end.
                rpvm.Time = rpvm.CurrentCalculatedRoute.Start;
                rpvm.Start = rpvm.CurrentCalculatedRoute.Start;
                rpvm.End = rpvm.CurrentCalculatedRoute.End;
            }
        }

        /// <summary>
        /// Builds the same query as BuildRoutingRequest, minus the alternatives, routing mode and
        /// truck parameters.
        /// </summary>
        private Uri BuildComplexRoutingRequest(List<GpxRoutePoint> points, RoutingProfileViewModel routingProfile, DateTime? time, GpxTimeType timeType)
        {
            // Origin and destination are the first and last points, and every point between them
            // becomes a via parameter in list order. Each part starts with an ampersand, so the
            // builder can be placed after the other parameters.
            StringBuilder sb = new StringBuilder($"&origin={points.First().GetLocation().ToFormattedString()}" +  $"&destination={points.Last().GetLocation().ToFormattedString()}");
            foreach (var via in points.SkipFirst().SkipLast())
            {
                sb.Append($"&via={via.GetLocation().ToFormattedString()}");
            }
            var transportMode = $"transportMode={TravelModesHere.GetRoutingParameterName(routingProfile.RoutingTravelMode)}";
            string avoids = string.Empty;
            // Matches are substring checks on the profile's avoid text, so a value such as
            // highway,ferry gives &avoid[features]=controlledAccessHighway,ferry. A non-empty text
            // that matches nothing still adds the parameter, with no value after it.
            if (!string.IsNullOrEmpty(routingProfile.RoutingAvoids))
            {
                avoids = "&avoid[features]=";
                if (routingProfile.RoutingAvoids.Contains("highway"))
                {
                    avoids = AppendAvoid(avoids, "controlledAccessHighway");
                }
                if (routingProfile.RoutingAvoids.Contains("tollroad"))
                {
                    avoids = AppendAvoid(avoids, "tollroad");
                }
                if (routingProfile.RoutingAvoids.Contains("tunnel"))
                {
                    avoids = AppendAvoid(avoids, "tunnel");
                }
                if (routingProfile.RoutingAvoids.Contains("ferry"))
                {
                    avoids = AppendAvoid(avoids, "ferry");
                }
            }
            // Imperial units are asked for only when the distance unit equals the mile resource
            // string, and otherwise the service default applies.
            var units = routingProfile.RoutingDistanceUnit == Properties.Resources.RoutingDistanceUnitMile ? "&units=imperial" : string.Empty;
            // The itinerary flag adds actions and instructions to the returned fields, which
            // ProcessItineraryItems needs.
            var itinerary = routingProfile.IsCreateItineraryEnabled ? ",actions,instructions" : "";

            return new Uri($"https://router.hereapi.com/v8/routes?{transportMode}{avoids}{units}{sb}&lang={UiCulture.GetHERECulture()}&return=polyline,elevation{itinerary}&apikey={ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.HereMaps)}");
        }

        /// <summary>
        /// Builds the GET request for one batch, joining transport mode, routing mode, avoids,
        /// alternatives, units, waypoints, truck settings, language, return fields and API key in
        /// that order.
        /// </summary>
        private Uri BuildRoutingRequest(List<GpxRoutePoint> points, RoutingProfileViewModel routingProfile, DateTime? time, GpxTimeType timeType)
        {
            StringBuilder sb = new StringBuilder($"&origin={points.First().GetLocation().ToFormattedString()}" +
                    $"&destination={points.Last().GetLocation().ToFormattedString()}");
            foreach (var via in points.SkipFirst().SkipLast())
            {
                sb.Append($"&via={via.GetLocation().ToFormattedString()}");
            }
            var transportMode = $"transportMode={TravelModesHere.GetRoutingParameterName(routingProfile.RoutingTravelMode)}";
            string avoids = string.Empty;
            if (!string.IsNullOrEmpty(routingProfile.RoutingAvoids))
            {
                avoids = "&avoid[features]=";
                if (routingProfile.RoutingAvoids.Contains("highway"))
                {
                    avoids = AppendAvoid(avoids, "controlledAccessHighway");
                }
                if (routingProfile.RoutingAvoids.Contains("tollroad"))
                {
                    avoids = AppendAvoid(avoids, "tollroad");
                }
                if (routingProfile.RoutingAvoids.Contains("tunnel"))
                {
                    avoids = AppendAvoid(avoids, "tunnel");
                }
                if (routingProfile.RoutingAvoids.Contains("ferry"))
                {
                    avoids = AppendAvoid(avoids, "ferry");
                }
            }
            string alternatives = string.Empty;
            // Alternatives are asked for only between exactly two points. Preferences not listed
            // leave the parameter out.
            if (points.Count == 2)
            {
                switch (routingProfile.RoutingPreferenceEnum)
                {
                    case RoutingPreferenceEnum.Manually:
                        alternatives = "&alternatives=6";
                        break;
                    case RoutingPreferenceEnum.Time_01:
                        alternatives = "&alternatives=0";
                        break;
                    case RoutingPreferenceEnum.Balanced_03:
                        alternatives = "&alternatives=3";
                        break;
                    case RoutingPreferenceEnum.Curvy_04:
                        alternatives = "&alternatives=6";
                        break;
                }
            }
            var routingMode = string.Empty;
            // The routing mode is set only for car, small truck and truck. Distance maps to short,
            // while Time and Scenic both map to fast.
            if (routingProfile.RoutingTravelMode == TravelModeEnum.Car || routingProfile.RoutingTravelMode == TravelModeEnum.SmallTruck || routingProfile.RoutingTravelMode == TravelModeEnum.Truck)
            {
                switch (routingProfile.RoutingOptimizations)
                {
                    case RoutingOptimizationEnum.Distance:
                        routingMode = "&routingMode=short";
                        break;
                    case RoutingOptimizationEnum.Time:
                    case RoutingOptimizationEnum.Scenic:
                        routingMode = "&routingMode=fast";
                        break;
                }                
            }
            var units = routingProfile.RoutingDistanceUnit == Properties.Resources.RoutingDistanceUnitMile ? "&units=imperial" : string.Empty;
            var itinerary = routingProfile.IsCreateItineraryEnabled ? ",actions,instructions" : "";

            string truck = string.Empty;
            try
            {
                if (routingProfile.RoutingTravelMode == TravelModeEnum.Truck)
                {
                    // these parameters are required for Truck
                    var vehicle = MainViewModel.Current.RoutingOptionsViewModel.SelectedVehicle;
                    if (vehicle != null)
                    {
                        // as default - use vehicle profile values
                        if (vehicle.Width != null)
                        {
                            // Dimensions are multiplied by 100 and rounded up, so a width of 2.55
                            // is sent as 255 and the size sent is never below the stored value.
                            var width = Math.Ceiling(vehicle.Width.Value * 100);
                            truck = $"&vehicle[width]={width}";
                        }
                        if (vehicle.Height != null)
                        {
                            var height = Math.Ceiling(vehicle.Height.Value * 100);
                            truck += $"&vehicle[height]={height}";
                        }
                        if (vehicle.Length != null)
                        {
                            var length = Math.Ceiling(vehicle.Length.Value * 100);
                            truck += $"&vehicle[length]={length}";
                        }
                        if (vehicle.Weight != null)
                        {
                            // gross weight in kilograms
                            var weight = (double)vehicle.Weight.Value;
                            // A weight of 12 becomes 12000, while 15000 is sent as it is, with at
                            // most two decimals and a culture-independent point.
                            if (weight < 1000)
                            {
                                // assuming tons - converting to kilograms
                                weight = weight * 1000;
                            }
                            truck += $"&vehicle[grossWeight]=" + weight.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
                        }
                        if (vehicle.Axles != null)
                        {
                            truck += $"&vehicle[axleCount]={vehicle.Axles.Value}";                            
                            // The per-axle value divides the gross weight in kilograms, with values
                            // under 1000 read as tonnes. For example, 18 over 3 axles gives 6000.
                            // Zero axles or no weight gives 0, which is not sent.
                            decimal weightPerAxle = vehicle.Weight != null && vehicle.Axles.Value > 0 ? (vehicle.Weight.Value < 1000 ? vehicle.Weight.Value * 1000 : vehicle.Weight.Value) / vehicle.Axles.Value : 0;
                            if (weightPerAxle > 0)
                            {
                                truck += $"&vehicle[weightPerAxle]=" + weightPerAxle.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
                            }
                        }
                        // Only whether trailers are set matters here: any non-null value sends a
                        // count of one.
                        if (vehicle.Trailers != null)
                        {
                            truck += "&vehicle[trailerCount]=1";
                        }
                        else
                        {
                            truck += "&vehicle[trailerCount]=0";
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return new Uri($"https://router.hereapi.com/v8/routes?{transportMode}{routingMode}{avoids}{alternatives}{units}{sb}{truck}&lang={UiCulture.GetHERECulture()}&return=polyline,elevation{itinerary}&apikey={ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.HereMaps)}");
        }

        /// <summary>
        /// Adds one avoid feature to the list, with no comma right after the equals sign and a
        /// comma before each later feature, so tollroad then tunnel give =tollroad,tunnel.
        /// </summary>
        private string AppendAvoid(string avoids, string avoid)
        {
            if (avoids.EndsWith("="))
            {
                return avoids + avoid;
            }
            else
            {
                return avoids + "," + avoid;
            }
        }

        /// <summary>
        /// Reads the whole response body whatever the HTTP status and deserializes it into a
        /// RoutingResponse, so error bodies reach the caller through its status and cause fields.
        /// An empty body gives null.
        /// </summary>
        private async Task<RoutingResponse> GetRoutesAsync(Uri uri)
        {
            var httpClient = new System.Net.Http.HttpClient();
            using (var s = await (await httpClient.GetAsync(uri)).Content.ReadAsStreamAsync())
            {
                var contents = new System.IO.StreamReader(s).ReadToEnd();
                if (!string.IsNullOrEmpty(contents))
                {
                    return JsonConvert.DeserializeObject<RoutingResponse>(contents);
                }
                else
                {
                    return null;
                }
            }
        }
    }
}
