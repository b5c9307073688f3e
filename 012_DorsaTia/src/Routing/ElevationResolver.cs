/*
 * Looks up elevations for points of interest, single coordinates, tracks and routes. Each entry
 * point first checks whether local elevation data is configured as valid. If it is, the points go
 * to the local elevation service and no request is made. Otherwise the code builds a Google
 * Elevation API query, with each coordinate written as "lat%2Clng" and coordinates joined by
 * "%7C", and sends it through GetResponseAsync, which deserializes the JSON reply. The track and
 * route overloads sample their points so one request covers the whole line, clear every height,
 * then write the returned heights onto the sampled points by position. Most failures are written
 * to Trace and swallowed rather than passed to the caller.
 */
using System;
using System.Runtime.Serialization.Json;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net.Http;
using System.Diagnostics;
using System.Text;
using DorsaTia.DataModel;
using DorsaTia.ViewModels;
using DorsaTia.Extensions;
using DorsaTia.GoogleMaps.Api;
using DorsaTia.Managers;
using DorsaTia.Core.Gpx;

namespace DorsaTia.Routing
{
    /// <summary>
    /// Holt die Hoehen entweder ueber die Google-API oder (falls eine Hoehendatei vorhanden ist)
    /// direkt aus <see cref="DorsaTia.Elevation"/> - ohne ein einziges Online-Zugriff.
    /// </summary>
    public class ElevationResolver
    {
        /// <summary>
        /// Resolves heights for a list of POIs and skips any POI that lacks a latitude or a
        /// longitude.
        /// </summary>
        public static async Task GetElevationDataAsync(List<POI> pois)
        {
            if (pois.IsNullOrEmpty())
                return;

            try
            {
                if (Elevation.ElevationDataConfiguration.IsElevationDataValid)
                {
                    var gpxPoints = pois
                        .Where(p => p.Latitude.HasValue && p.Longitude.HasValue)
                        .Select(p => new GpxPoint { Latitude = p.Latitude!.Value, Longitude = p.Longitude!.Value });
                    Elevation.ElevationService.Instance.FillElevations(gpxPoints);
                    return;
                }

                // Without local data, one request is sent per POI through the coordinate overload,
                // awaited one after another. That overload returns 0.0 when offline or on failure,
                // so such a POI ends up with 0.0 rather than keeping its old value.
                foreach (POI poi in pois.Where(p => p.Latitude.HasValue && p.Longitude.HasValue))
                {
                    double elevation = await GetElevationDataAsync(poi.Latitude!.Value, poi.Longitude!.Value);
                    poi.Elevation = elevation;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged under the "Error" category and swallowed. POIs updated
                // before the failure keep their new heights.
                System.Diagnostics.Trace.WriteLine($"ElevationResolver.GetElevationData failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Returns the height of one coordinate. The value 0.0 stands both for "no data" and for a
        /// real height of zero, so callers cannot tell the two apart.
        /// </summary>
        public static async Task<double> GetElevationDataAsync(double latitude, double longitude)
        {
            if (Elevation.ElevationDataConfiguration.IsElevationDataValid)
            {
                // A null from the local lookup becomes 0.0.
                double? elevation = Elevation.ElevationService.Instance.TryGetElevationSmart(latitude, longitude);
                return elevation ?? 0.0;
            }

            // Offline mode is checked only after the local-data branch, so local heights are still
            // used while offline.
            if (MainViewModel.Current?.IsOfflineModeActive == true)
                return 0.0;

            try
            {
                // InvariantCulture keeps the decimal point a period whatever the device culture.
                // The comma in the pattern is a group separator that only appears from 1000
                // upward, which latitudes and longitudes never reach, so 47.1234567 becomes
                // "47.12346".
                string latitudeString = latitude.ToString("0,0.00000", CultureInfo.InvariantCulture);
                string longitudeString = longitude.ToString("0,0.00000", CultureInfo.InvariantCulture);
                // %2C is the URL-encoded comma that separates latitude and longitude in the
                // "locations" parameter.
                string coordinateString = latitudeString + "%2C" + longitudeString;
                var key = ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.GoogleMaps);

                var response = await GetResponseAsync(new Uri("https://maps.googleapis.com/maps/api/elevation/json?locations=" + coordinateString + "&key=" + key));
                // Only the first result is read because exactly one location was requested. A null
                // reply throws here and ends in the catch below, which leads to the 0.0 return.
                return response.results[0].elevation;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ElevationResolver.GetElevationData failed: {ex}", "Error");
            }

            return 0.0;
        }

        /// <summary>
        /// Fills heights on a track's points from one sampled request. Nothing happens when
        /// offline, when the track has no points, or when HasMissingElevationData is false.
        /// </summary>
        public static async Task GetElevationDataAsync(TrackViewModel? trackViewModel)
        {
            if (MainViewModel.Current?.IsOfflineModeActive == true)
                return;

            if (trackViewModel == null || trackViewModel.TrackPoints == null || trackViewModel.TrackPoints.Count == 0)
                return;

            if (trackViewModel.HasMissingElevationData == false)
                return;

            try
            {
                if (Elevation.ElevationDataConfiguration.IsElevationDataValid)
                {
                    // With local data every track point is filled, not only a sample.
                    Elevation.ElevationService.Instance.FillElevations(trackViewModel.TrackPoints);
                    return;
                }

                StringBuilder coordinateStringBuilder = new StringBuilder();
                // Tracks of 100 points or fewer keep step 1. For example, 250 points give ceil(250
                // / 99.0) = ceil(2.525…) = 3, and GetNth uses that step to thin the points for a
                // single request.
                int step = 1;
                if (trackViewModel.TrackPoints.Count() > 100)
                {
                    step = (int)Math.Ceiling(trackViewModel.TrackPoints.Count() / 99.0);
                }
                var calculatedPoints = new List<GpxTrackPoint>();

                // The order of calculatedPoints is the order of coordinates in the request, and so
                // the order in which results are mapped back.
                foreach (var p in trackViewModel.TrackPoints.GetNth(step))
                {
                    calculatedPoints.Add(p);
                }

                // The last point is appended only when the sampling has not already yielded it.
                if (calculatedPoints.Contains(trackViewModel.TrackPoints.Last()) == false)
                {
                    calculatedPoints.Add(trackViewModel.TrackPoints.Last());
                }

                foreach (GpxPoint p in calculatedPoints)
                {
                    string latitudeString = p.Latitude.ToString("0,0.00000", CultureInfo.InvariantCulture);
                    string longitudeString = p.Longitude.ToString("0,0.00000", CultureInfo.InvariantCulture);
                    // The %7C separator is placed between coordinates only.
                    if (calculatedPoints.IsLast(p) == false)
                    {
                        coordinateStringBuilder.Append(latitudeString + "%2C" + longitudeString + "%7C");
                    }
                    else
                    {
                        coordinateStringBuilder.Append(latitudeString + "%2C" + longitudeString);
                    }
                }

                if (coordinateStringBuilder.Length == 0)
                    return;

                string coordinateString = coordinateStringBuilder.ToString();
                var key = ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.GoogleMaps);
                var response = await GetResponseAsync(new Uri("https://maps.googleapis.com/maps/api/elevation/json?locations=" + coordinateString + "&key=" + key));

                // A failed request has thrown by now, and a reply without results (for example a
                // denied key) returns here, so either way the heights stay as they were.
                if (response.results.Count == 0)
                    return;

                // Every height is cleared before the sampled ones are written. Points that are not
                // sampled therefore end up null instead of keeping a stale value.
                trackViewModel.TrackPoints.ToList().ForEach(p => p.Elevation = null);

                // Result i is written to calculatedPoints[i], which relies on the reply listing
                // heights in the same order the coordinates were appended.
                for (int i = 0; i < response.results.Count; i++)
                {
                    calculatedPoints[i].Elevation = response.results[i].elevation;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one rethrown by GetResponseAsync, is logged and
                // swallowed. If it happens after the clearing step, the track is left with some or
                // all heights null.
                System.Diagnostics.Trace.WriteLine($"ElevationResolver.GetElevationData failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Follows the same flow as the track overload, but for a route's calculated points. It
        /// returns early unless HasCalculatedPoints is true.
        /// </summary>
        public static async Task GetElevationData(RouteViewModel routeViewModel)
        {
            if (routeViewModel == null || routeViewModel.HasCalculatedPoints == false)
                return;

            try
            {
                if (Elevation.ElevationDataConfiguration.IsElevationDataValid)
                {
                    Elevation.ElevationService.Instance.FillElevations(routeViewModel.CalculatedPoints);
                    return;
                }

                StringBuilder coordinateStringBuilder = new StringBuilder();

                int maxPoints = 100;
                // The count is divided by 100 and rounded to five decimals before the ceiling,
                // which absorbs floating-point residue so an exact multiple does not round up. So
                // 100 points give step 1, 101 give ceil(1.01) = 2, and 250 give ceil(2.5) = 3.
                int step = (int)(Math.Ceiling(Math.Round(routeViewModel.CalculatedPoints.Count() / (double)maxPoints, 5, MidpointRounding.AwayFromZero)));
                var calculatedPoints = new List<GpxRoutePoint>();
                foreach (var p in routeViewModel.CalculatedPoints.GetNth(step))
                {
                    calculatedPoints.Add(p);
                }
                if (calculatedPoints.Contains(routeViewModel.CalculatedPoints.Last()) == false)
                {
                    calculatedPoints.Add(routeViewModel.CalculatedPoints.Last());
                }

                foreach (GpxPoint p in calculatedPoints)
                {
                    string latitudeString = p.Latitude.ToString("0,0.00000", CultureInfo.InvariantCulture);
                    string longitudeString = p.Longitude.ToString("0,0.00000", CultureInfo.InvariantCulture);
                    if (calculatedPoints.IsLast(p) == false)
                    {
                        coordinateStringBuilder.Append(latitudeString + "%2C" + longitudeString + "%7C");
                    }
                    else
                    {
                        coordinateStringBuilder.Append(latitudeString + "%2C" + longitudeString);
                    }
                }

                if (coordinateStringBuilder.Length == 0)
                    return;

                string coordinateString = coordinateStringBuilder.ToString();

                var key = ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.GoogleMaps);
                var response = await GetResponseAsync(new Uri("https://maps.googleapis.com/maps/api/elevation/json?locations=" + coordinateString + "&key=" + key));

                // A failed request has thrown by now, and a reply without results (for example a
                // denied key) returns here, so either way the heights stay as they were.
                if (response.results.Count == 0)
                    return;

                // As for tracks, all heights are cleared first, so only sampled points carry a
                // height afterwards.
                routeViewModel.CalculatedPoints.ToList().ForEach(p => p.Elevation = null);

                for (int i = 0; i < response.results.Count; i++)
                {
                    calculatedPoints[i].Elevation = response.results[i].elevation;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"ElevationResolver.GetElevationData failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Works on a GpxRoute's own RoutePoints and uses the same sampling rule as the route
        /// view-model overload.
        /// </summary>
        public static async Task GetElevationData(GpxRoute route)
        {
            if (route == null || route.RoutePoints == null || route.RoutePoints.Count == 0)
                return;

            try
            {
                if (Elevation.ElevationDataConfiguration.IsElevationDataValid)
                {
                    Elevation.ElevationService.Instance.FillElevations(route.RoutePoints);
                    return;
                }

                int maxPoints = 100;
                int step = (int)(Math.Ceiling(Math.Round(route.RoutePoints.Count / (double)maxPoints, 5, MidpointRounding.AwayFromZero)));
                var sampledPoints = new List<GpxRoutePoint>();
                foreach (var p in route.RoutePoints.GetNth(step))
                {
                    sampledPoints.Add(p);
                }
                var lastPoint = route.RoutePoints.Last();
                if (!sampledPoints.Contains(lastPoint))
                {
                    sampledPoints.Add(lastPoint);
                }

                var coordinateStringBuilder = new StringBuilder();
                for (int i = 0; i < sampledPoints.Count; i++)
                {
                    var p = (GpxPoint)sampledPoints[i];
                    // The pattern "0.00000" has no group separator, yet for coordinate values it
                    // gives the same text as "0,0.00000" in the other overloads.
                    string latitudeString = p.Latitude.ToString("0.00000", CultureInfo.InvariantCulture);
                    string longitudeString = p.Longitude.ToString("0.00000", CultureInfo.InvariantCulture);
                    coordinateStringBuilder.Append(latitudeString + "%2C" + longitudeString);
                    // The separator is added after every entry except the last, and this is
                    // decided by index rather than by IsLast.
                    if (i < sampledPoints.Count - 1)
                    {
                        coordinateStringBuilder.Append("%7C");
                    }
                }

                if (coordinateStringBuilder.Length == 0)
                    return;

                var key = ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.GoogleMaps);
                // Interpolating the StringBuilder into the string calls its ToString.
                var response = await GetResponseAsync(new Uri($"https://maps.googleapis.com/maps/api/elevation/json?locations={coordinateStringBuilder}&key={key}"));

                // A failed request has thrown by now, and a reply without results (for example a
                // denied key) returns here, so either way the heights stay as they were.
                if (response.results.Count == 0)
                    return;

                foreach (var p in route.RoutePoints)
                {
                    p.Elevation = null;
                }

                for (int i = 0; i < response.results.Count; i++)
                {
                    sampledPoints[i].Elevation = response.results[i].elevation;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"ElevationResolver.GetElevationData failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Sends a GET request to the given URI and deserializes the JSON body into a
        /// ServiceResponse with DataContractJsonSerializer.
        /// </summary>
        private static async Task<ElevationResponse.ServiceResponse> GetResponseAsync(Uri uri)
        {
            try
            {
                var client = new HttpClient();
                // With ResponseHeadersRead the call completes once the headers arrive, so the body
                // is read as a stream by the deserializer rather than buffered first.
                var response = client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                using Stream streamResponse = await (await response).Content.ReadAsStreamAsync();
                var ser = new DataContractJsonSerializer(typeof(ElevationResponse.ServiceResponse));
                // The "as" cast yields null if the deserialized object is not a ServiceResponse.
                return ser.ReadObject(streamResponse) as ElevationResponse.ServiceResponse;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GetResponseAsync failed: {ex}", "Error");
                // The exception is rethrown after logging, so the calling method's catch decides
                // the outcome, and each public caller logs it a second time.
                throw;
            }
        }
    }
}
