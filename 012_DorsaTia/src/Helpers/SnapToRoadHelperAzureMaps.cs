/*
 * Snaps map coordinates onto roads through the Azure Maps snap-to-roads service, either for
 * route-editing view models or for raw GPX points and locations. Every entry point funnels into
 * SnapLocationsToRoadsCoreAsync, which builds one request with one feature per location, picks a
 * travel mode from the routing profile and posts it through PostSnapToRoadRequestAsync. Callers
 * choose between one request for all points and one request per point, depending on the largest
 * distance between the input points. Offline mode, read from MainViewModel.Current, makes both the
 * core method and the HTTP call return null before any request is built.
 */
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using DorsaTia.AzureMaps.Api.SnapToRoadReponse;
using DorsaTia.AzureMaps.Api.SnapToRoadRequest;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.ViewModels;

namespace DorsaTia.Helpers
{
    public static class SnapToRoadHelperAzureMaps
    {
        /// <summary>
        /// Updates each route point's Latitude, Longitude and IsSnappedToRoad in place; a null flag
        /// means not yet processed, true means snapped and false means tried without a usable
        /// result.
        /// </summary>
        public static async Task SnapPointsToRoadsAsync(
            List<EditGpxRoutePointViewModel> routePoints,
            RoutingProfileViewModel routingProfile,
            bool forceSnapToRoad = false)
        {
            if (routePoints.IsNullOrEmpty())
                return;

            // Clearing every flag makes all points count as unprocessed, so the early return below
            // is skipped.
            if (forceSnapToRoad)
                routePoints.ForEach(p => p.IsSnappedToRoad = null);

            // Returns when every point already has a result from an earlier run; a single null
            // flag is enough to reprocess the whole list.
            if (!routePoints.Any(p => (p.IsSnappedToRoad.HasValue == false)))
                return;

            // Above 2.49 each point is sent in its own request, including points already flagged;
            // otherwise all locations go out in a single request.
            if (RoutePointHelper.GetMaximumDistance(routePoints) > 2.49)
            {
                foreach (EditGpxRoutePointViewModel routePoint in routePoints)
                {
                    var snapedPoints = await SnapLocationToRoadCoreAsync(routePoint.Location, routingProfile);
                    // A point counts as snapped only when exactly one result comes back; null
                    // (offline or no features) and an empty list (a caught request failure) both
                    // mark it false.
                    if (snapedPoints != null && snapedPoints.Count() == 1)
                    {
                        routePoint.IsSnappedToRoad = true;
                        routePoint.Latitude = snapedPoints.First().Latitude;
                        routePoint.Longitude = snapedPoints.First().Longitude;
                        routePoint.AlignPushpin();
                    }
                    else
                        routePoint.IsSnappedToRoad = false;
                }
            }
            else
            {
                var snapedPoints = await SnapLocationsToRoadsCoreAsync(routePoints.Select(p => p.Location).ToList(), routingProfile);
                // Results are matched to points by position, so they are applied only when the
                // counts agree; for 3 points and 2 returned features nothing changes and the flags
                // keep their previous values, null included.
                if (!snapedPoints.IsNullOrEmpty() && snapedPoints.Count == routePoints.Count())
                {
                    int i = 0;
                    foreach (EditGpxRoutePointViewModel routePoint in routePoints)
                    {
                        routePoint.IsSnappedToRoad = true;
                        routePoint.Latitude = snapedPoints.ElementAt(i).Latitude;
                        routePoint.Longitude = snapedPoints.ElementAt(i).Longitude;
                        routePoint.AlignPushpin();
                        i++;
                    }
                }
            }
        }

        internal static async Task<List<SnappedPoint>> SnapGpxPointToRoadCoreAsync(GpxPoint point, RoutingProfileViewModel routingProfile)
        {
            return await SnapLocationToRoadCoreAsync(point.GetLocation(), routingProfile);
        }

        internal static async Task<List<SnappedPoint>> SnapLocationToRoadCoreAsync(Location location, RoutingProfileViewModel routingProfile)
        {
            return await SnapLocationsToRoadsCoreAsync(new List<Location> { location }, routingProfile);
        }

        internal static async Task<List<SnappedPoint>> SnapGpxPointsToRoadsCoreAsync(List<GpxPoint> points, RoutingProfileViewModel routingProfile)
        {
            if (points.IsNullOrEmpty())
                return null;

            // Below 2.5 all points go out in one request and that result is returned as is.
            if (GpxPointHelper.GetMaxDistance(points) < 2.5)
                return await SnapLocationsToRoadsCoreAsync(points.Select(p => p.GetLocation()).ToList(), routingProfile);

            // A null result for a point is skipped and an empty one adds a null entry, so this
            // list can be shorter than the input or hold nulls.
            List<SnappedPoint> snappdPoints = new List<SnappedPoint>();
            foreach (GpxPoint point in points)
            {
                var snapedPoints = await SnapLocationsToRoadsCoreAsync(new List<Location> { point.GetLocation() }, routingProfile);
                if (snapedPoints != null)
                    snappdPoints.Add(snapedPoints.FirstOrDefault());
            }
            return snappdPoints;
        }
        /// <summary>
        /// Returns null when offline or when the response has no features, an empty list when the
        /// request throws, and otherwise one SnappedPoint per returned feature in response order.
        /// </summary>
        internal static async Task<List<SnappedPoint>> SnapLocationsToRoadsCoreAsync(List<Location> locations, RoutingProfileViewModel routingProfile)
        {
            if (MainViewModel.Current.IsOfflineModeActive)
                return null;

            List<SnappedPoint> validatedPoints = new List<SnappedPoint>();

            if (MainViewModel.Current?.IsOfflineModeActive ?? false)
                return validatedPoints;

            try
            {

                // Fill in the Request object
                List<DorsaTia.AzureMaps.Api.SnapToRoadRequest.Feature> Coordinates = new List<DorsaTia.AzureMaps.Api.SnapToRoadRequest.Feature>();
                // Each location becomes one feature whose coordinates hold latitude first, then
                // longitude.
                foreach (Location location in locations)
                {
                    DorsaTia.AzureMaps.Api.SnapToRoadRequest.Feature feature = new DorsaTia.AzureMaps.Api.SnapToRoadRequest.Feature()
                    {
                        Geometry = new DorsaTia.AzureMaps.Api.SnapToRoadRequest.Geometry() { Coordinates = new List<double> { location.Latitude, location.Longitude } },
                        Properties = new DorsaTia.AzureMaps.Api.SnapToRoadRequest.Properties()
                    };
                    Coordinates.Add(feature);
                }

                // Start out with driving then change it to accommidate walking, cycling etc.
                string mode = "driving";
                if (routingProfile != null)
                {
                    // Only the listed modes switch to walking; a null profile or any mode not
                    // listed keeps driving.
                    switch (routingProfile.RoutingTravelMode)
                    {
                        case TravelModeEnum.None:
                        case TravelModeEnum.Bicycle:
                        case TravelModeEnum.Walking:
                        case TravelModeEnum.Hiking:
                        case TravelModeEnum.MountainBike:
                        case TravelModeEnum.RacingBike:
                        case TravelModeEnum.AsTheCrowFlies:
                        case TravelModeEnum.Pedestrian:
                            mode = "walking";
                            break;
                    }
                }

                Request request = new Request()
                {
                    TravelMode = mode,
                    IncludeSpeedLimit = true,
                    Features = Coordinates
                };
                var key = ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.AzureMaps);
                // The key from ApiKeyManager is sent as a query parameter of the request URI.
                ServiceResponse response = await PostSnapToRoadRequestAsync(new Uri($"https://atlas.microsoft.com/route/snapToRoads?api-version=2024-07-01-preview&subscription-key={key}"), request);
                if (response != null && !response.Features.IsNullOrEmpty())
                {
                    foreach (var validatedPoint in response.Features)
                    {
                        var wayPoint = new SnappedPoint();
                        // Coordinates are read back in the same latitude-then-longitude order used
                        // in the request; speed limits are requested but only the coordinates are
                        // read.
                        wayPoint.Latitude = validatedPoint.Geometry.Coordinates[0];
                        wayPoint.Longitude = validatedPoint.Geometry.Coordinates[1];

                        validatedPoints.Add(wayPoint);
                    }
                    return  validatedPoints;
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                // Failures are only traced; falling through returns the still-empty list, which
                // callers can tell apart from the null of a featureless response.
                System.Diagnostics.Trace.WriteLine($"WayPointResolver.SnapPointsToRoads failed: {ex}");
            }
            return validatedPoints;
        }

        /// <summary>
        /// Serializes the request as JSON, posts it and deserializes the response body into a
        /// ServiceResponse without looking at the HTTP status code.
        /// </summary>
        private static async Task<ServiceResponse> PostSnapToRoadRequestAsync(Uri uri, Request request)
        {
            if (MainViewModel.Current.IsOfflineModeActive)
                return null;

            try
            {
                HttpClient httpClient = new HttpClient();
                StringContent content = new StringContent(JsonConvert.SerializeObject(request, Formatting.Indented), Encoding.UTF8, "application/json");
                var response = await httpClient.PostAsync(uri, content);
                using (Stream responseStream = await response.Content.ReadAsStreamAsync())
                {
                    return JsonConvert.DeserializeObject<ServiceResponse>(new StreamReader(responseStream).ReadToEnd());
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"SnapToRoadHelperAzureMaps.GetResponseAsync failed: {ex}", "Error");
                // Rethrowing hands recovery to SnapLocationsToRoadsCoreAsync, which turns the
                // exception into an empty result.
                throw;
            }
        }
    }
}
