/*
 * Moves route points onto nearby roads through the Google Roads API. Edit-route points go through
 * SnapPointsToRoadsGoogleMaps, plain GPX points through SnapGpxPointsToRoadsGoogleMaps, and both
 * snap one location per request via SnapSinglePointToRoadsGoogleMapsAsync. That request funnels
 * into SnapPointsToRoadsGoogleMapsAsync, which builds the snapToRoads query, and
 * GetResponseAsyncGoogleMaps, which fetches and deserializes the reply. When offline mode is
 * active the network methods return null without a request. Failures are logged and become null,
 * empty or false results, except in GetResponseAsyncGoogleMaps, which rethrows.
 */
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using DorsaTia.Extensions;
using DorsaTia.GoogleMaps.Api.SnapToRoadResponse;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Common;
using DorsaTia.Exceptions;
using DorsaTia.ViewModels;
using DorsaTia.Views;
using SnappedPoint = DorsaTia.Models.SnappedPoint;

namespace DorsaTia.Helpers
{
  public static class SnapToRoadHelperGoogleMaps
  {
    public static async Task SnapPointsToRoadsGoogleMaps(List<EditGpxRoutePointViewModel> routePoints)
    {
      if (routePoints.IsNullOrEmpty())
        return;
      else
      {
        // Above a maximum spread of 2.49, as measured by RoutePointHelper.GetMaximumDistance,
        // every point is snapped with its own request and its pushpin realigned. Otherwise the
        // underlying GPX points are handed to SnapGpxPointsToRoadsGoogleMaps, which moves
        // coordinates without touching pushpins.
        if (RoutePointHelper.GetMaximumDistance(routePoints) > 2.49)
        {
          foreach (var routePoint in routePoints)
          {
            var validatedPoints = await SnapSinglePointToRoadsGoogleMapsAsync(routePoint.Location);

            // Only a reply with exactly one snapped point is accepted; zero or several points
            // count as failure and set the flag to false.
            if (validatedPoints != null && validatedPoints.Count() == 1)
            {
              routePoint.IsSnappedToRoad = true;
              routePoint.Latitude = validatedPoints.First().Latitude;
              routePoint.Longitude = validatedPoints.First().Longitude;
              routePoint.AlignPushpin();
            }
            else
              routePoint.IsSnappedToRoad = false;
          }
        }
        else
        {
          var points = routePoints.Select(p => p.RoutePoint).Cast<GpxPoint>().ToList();
          await SnapGpxPointsToRoadsGoogleMaps(points);
        }
      }
    }

    public static async Task SnapGpxPointsToRoadsGoogleMaps(List<GpxPoint> points)
    {
      if (points.IsNullOrEmpty())
        return;
      else
      {
        // Points whose flag is already true or false are skipped. A failed snap leaves the flag
        // null here, so a later call tries that point again.
        foreach (var point in points.Where(p => p.IsSnappedToRoad == null))
        {
          var validatedPoints = await SnapSinglePointToRoadsGoogleMapsAsync(point.GetLocation());

          if (validatedPoints != null && validatedPoints.Count() == 1)
          {
            point.IsSnappedToRoad = true;
            point.Latitude = validatedPoints.First().Latitude;
            point.Longitude = validatedPoints.First().Longitude;
          }
        }
      }
    }

    public static async Task<bool> TryFindNearestRoadGoogleMaps(EditGpxRoutePointViewModel routePoint)
    {
      try
      {
        if (routePoint == null)
          return false;

        // Create candidates at 45° increments around the point.
        var candidates = new List<GpxPoint>();
        // Builds eight candidates at bearings 0, 45, …, 315 degrees, each at distance 1 from the
        // point. The angle is raised after GetDestination, so 360 itself is never used.
        double angle = 0.0;
        while (angle < 360.0)
        {
          var destinationLocation = RoutingHelper.GetDestination(routePoint.Location, angle, 1);
          angle = angle + 45.0;
          candidates.Add(new GpxPoint() { Latitude = destinationLocation.Latitude, Longitude = destinationLocation.Longitude });
        }

        // Each candidate is a separate request, so a full search costs eight round trips.
        foreach (var candidate in candidates)
        {
          var validatedPoints = await SnapSinglePointToRoadsGoogleMapsAsync(candidate.GetLocation());

          if (validatedPoints != null && validatedPoints.Count() == 1)
          {
            candidate.IsSnappedToRoad = true;
            candidate.Latitude = validatedPoints.First().Latitude;
            candidate.Longitude = validatedPoints.First().Longitude;
          }
          else
            candidate.IsSnappedToRoad = null;
        }

        // Among candidates that snapped, the one closest to the original point wins. Only the
        // route point's coordinates change; its IsSnappedToRoad flag is not set here.
        var snappedPoint = candidates.Where(p => p.IsSnappedToRoad.GetValueOrDefault()).OrderBy(p => p.GetDistanceFrom(routePoint.RoutePoint)).FirstOrDefault();
        if (snappedPoint != null)
        {
          routePoint.RoutePoint.Latitude = snappedPoint.Latitude;
          routePoint.RoutePoint.Longitude = snappedPoint.Longitude;
          routePoint.AlignPushpin();

          return true;
        }
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.WriteLine($"WayPointResolver.TryFindNearestRoad failed: {ex}");
      }

      return false;
    }

    public static async Task<List<SnappedPoint>> SnapSinglePointToRoadsGoogleMapsAsync(GpxPoint point)
    {
      if (point == null)
        return null;

      // Returns null for a null point, while a failed request yields an empty list, so callers
      // checking Count() == 1 treat both as failure.
      return await SnapPointsToRoadsGoogleMapsAsync(new List<Location> { point.GetLocation() });
    }

    public static async Task<List<SnappedPoint>> SnapSinglePointToRoadsGoogleMapsAsync(Location location)
    {
      if (location == null)
        return null;

      return await SnapPointsToRoadsGoogleMapsAsync(new List<Location> { location });
    }

    public static async Task<List<SnappedPoint>> SnapPointsToRoadsGoogleMapsAsync(List<GpxPoint> points)
    {
      if (points.IsNullOrEmpty())
        return null;

      return await SnapPointsToRoadsGoogleMapsAsync(points?.Select(p => p.GetLocation()).ToList());
    }

    public static async Task<List<SnappedPoint>> SnapPointsToRoadsGoogleMapsAsync(List<Location> locations)
    {
      // Null here means no request was made, as opposed to the empty list returned when a request
      // fails or finds nothing.
      if (MainViewModel.Current.IsOfflineModeActive)
        return null;

      var validatedPoints = new List<SnappedPoint>();

      try
      {
        // "https://roads.googleapis.com/v1/snapToRoads?path=-35.27801,149.12958|-35.28032,149.12907|-35.28099,149.12929|-35.28144,149.12984|-35.28194,149.13003|-35.28282,149.12956|-35.28302,149.12881|-35.28473,149.12836|-35.28541,149.12826|-35.28657,149.12872|-35.28597,149.13036|-35.28576,149.13126|-35.28536,149.13239|-35.28508,149.13334|-35.28384,149.13249|-35.28301,149.13235&interpolate=true&key=YOUR_API_KEY"

        var stringBuilder = new StringBuilder();
        // Latitude and longitude are joined with an encoded comma and locations with an encoded
        // pipe, which is the path format snapToRoads expects.
        var Separator = "%2C";
        foreach (var location in locations)
        {
          var concatenated = location.ToFormattedString(Separator);
          stringBuilder.Append(concatenated);

          if (!locations.IsLast(location))
            stringBuilder.Append("%7C");
        }

        var key = ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.GoogleMaps);
        var uri = new Uri($"https://roads.googleapis.com/v1/snapToRoads?interpolate=true&path={stringBuilder}&key={key}");
        // Any exception, including the NotAuthorizedException rethrown by
        // GetResponseAsyncGoogleMaps, is caught below and leaves the list empty.
        var response = await GetResponseAsyncGoogleMaps(uri).TimeoutAfter(TimeSpan.FromSeconds(5));

        if (response != null && !response.snappedPoints.IsNullOrEmpty())
        {
          // Snapped points keep the order of the reply; with interpolate=true that reply may hold
          // more points than were sent.
          foreach (var point in response.snappedPoints)
          {
            var validatedPoint = new SnappedPoint();
            validatedPoint.Latitude = point.location.Latitude;
            validatedPoint.Longitude = point.location.Longitude;
            validatedPoints.Add(validatedPoint);
          }
        }
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.WriteLine($"WayPointResolver.SnapPointsToRoads failed: {ex}");
      }

      return validatedPoints;
    }

    public static async Task<SnappedPoint> TrySnapPointToRoadGoogleMaps(Location location)
    {
      if (MainViewModel.Current.IsOfflineModeActive)
        return null;

      try
      {
        // https://roads.googleapis.com/v1/nearestRoads?points=60.170880,24.942795|60.170879,24.942796|60.170877,24.942796&key=YOUR_API_KEY
        var Separator = "%2C";
        var key = ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.GoogleMaps);
        // The nearestRoads endpoint is queried with a single point. Only the first returned match
        // is used, together with its place id.
        var uri = new Uri($"https://roads.googleapis.com/v1/nearestRoads?&points={location.ToFormattedString(Separator)}&key={key}");
        var response = await GetResponseAsyncGoogleMaps(uri).TimeoutAfter(TimeSpan.FromSeconds(5));

        if (response != null && !response.snappedPoints.IsNullOrEmpty())
        {
          var validatedPoint = new SnappedPoint();
          validatedPoint.Latitude = response.snappedPoints.First().location.Latitude;
          validatedPoint.Longitude = response.snappedPoints.First().location.Longitude;
          validatedPoint.PlaceId = response.snappedPoints.First().placeId;

          return validatedPoint;
        }
      }
      catch (Exception ex)
      {
        Trace.WriteLine($"WayPointResolver.SnapPointsToRoads failed: {ex}");
      }

      return null;
    }

    /// <summary>
    /// Returns the parsed body on 200 and null on 404 or offline. On 401 it shows a dialog and then
    /// throws NotAuthorizedException; other status codes are logged and return null.
    /// </summary>
    public static async Task<ServiceResponse> GetResponseAsyncGoogleMaps(Uri uri)
    {
      if (MainViewModel.Current.IsOfflineModeActive)
        return null;

      try
      {
        using (var client = new System.Net.Http.HttpClient())
        {
          var responseTask = client.GetAsync(uri);
          // Waits asynchronously for up to 5 s. If the task has not finished, awaiting it still
          // waits until it completes, without blocking the calling thread.
          await Task.WhenAny(responseTask, Task.Delay(TimeSpan.FromSeconds(5)));

          using (var response = await responseTask)
          {
            if (response.StatusCode == HttpStatusCode.OK)
            {
              using (var stream = await response.Content.ReadAsStreamAsync())
              {
                // The reply is read with DataContractJsonSerializer into ServiceResponse; the cast
                // yields null if the object is not of that type.
                var serializer = new DataContractJsonSerializer(typeof(ServiceResponse));
                return serializer.ReadObject(stream) as ServiceResponse;
              }
            }
            else if (response.StatusCode == HttpStatusCode.NotFound)
              return null;
            else
            {
              Trace.WriteLine($"GetResponse failed: {response.StatusCode} - {response.ReasonPhrase}");

              if (response.StatusCode == HttpStatusCode.Unauthorized)
              {
                // Dispatcher.Invoke runs the dialog on the main window's thread and blocks this
                // call until it closes, so the exception is thrown only afterwards.
                MainViewModel.GetMainWindow().Dispatcher.Invoke(() =>
                {
                  MessageDialog.Show(Resources.RoutingResult_NoAutorized);
                });

                throw new NotAuthorizedException();
              }
              else if (response.StatusCode == HttpStatusCode.BadRequest)
                Trace.WriteLine($"WayPointResolver.GetResponseAsync returned status code 'BadRequest'. Request-Message: {uri.GetLeftPart(UriPartial.Path)}", "Warning");

              return null;
            }
          }

        }
      }
      catch (Exception ex)
      {
        Trace.WriteLine($"GetResponseAsyncGoogleMaps failed: {ex}", "Error");
        // The exception is rethrown after logging so callers can tell a failure from a null reply.
        // Every caller in this class catches it.
        throw;
      }
    }
  }
}
