/*
 * Converts between routes and Kurviger web links. OpenRouteInKurviger serializes a route's points,
 * shaping flags, names and the selected routing profile into a kurviger.de query string and opens
 * it in ModalBrowserView2. GetRoutePointsFromUrl works the other way: it splits a Kurviger URL
 * into parameters, groups each point with the shaping and name parameters after it, and builds
 * GpxRoutePoints from those groups.
 */
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using DorsaTia.Extensions;
using DorsaTia.Models;
using DorsaTia.ViewModels;
using DorsaTia.Views;

namespace DorsaTia.Helpers
{
    public static class KurvigerHelper
    {
        public static void OpenRouteInKurviger(MainViewModel mainViewModel, string guid)
        {
            try
            {
                var routeViewModel = mainViewModel.Routes.FirstOrDefault(t => t.GUID == guid);
                // An unknown GUID or a route with fewer than two points does nothing.
                if (routeViewModel != null && routeViewModel.RoutePoints.Count > 1)
                {
                    List<EditGpxRoutePointViewModel> routePoints = routeViewModel.RoutePoints.ToList();

                    var sb = new StringBuilder();
                    foreach (var routePoint in routePoints)
                    {
                        // Invariant culture with format 0,0.00000 gives at least two integer
                        // digits and five decimals, so 8.123456 is written 08.12346; no group
                        // separator appears for values within ±180. %2C is the URL-encoded comma
                        // between latitude and longitude.
                        sb.Append("point=" + routePoint.Latitude.ToString("0,0.00000", CultureInfo.InvariantCulture) + "%2C" + routePoint.Longitude.ToString("0,0.00000", CultureInfo.InvariantCulture));
                        if (routePoint.IsShapingPoint == true)
                        {
                            // The parameter index is the point's position in the list, so a
                            // shaping third point adds &shaping.2=true.
                            int ind = routePoints.IndexOf(routePoint);
                            sb.Append(string.Format("&shaping.{0}=true", ind));
                        }

                        if (!string.IsNullOrEmpty(routePoint.Name))
                        {
                            int ind = routePoints.IndexOf(routePoint);
                            // The name is URL encoded before it is appended.
                            sb.Append(string.Format("&pname.{0}={1}", ind, Uri.EscapeDataString(routePoint.Name)));
                        }

                        // Points are joined by &, with none after the last point.
                        if (!routePoints.IsLast(routePoint))
                            sb.Append("&");
                    }

                    // A null profile, or a preference not listed here, adds no weighting
                    // parameter.
                    switch (mainViewModel.RoutingOptionsViewModel.SelectedRoutingProfile?.RoutingPreferenceEnum)
                    {
                        case RoutingPreferenceEnum.Manually:
                        case RoutingPreferenceEnum.Time_01:
                        case RoutingPreferenceEnum.WindingnessLow:
                            sb.Append("&weighting=fastest");
                            break;
                        case RoutingPreferenceEnum.Balanced_03:
                        case RoutingPreferenceEnum.WindingnessNormal:
                            sb.Append("&weighting=curvaturefastest");
                            break;
                        case RoutingPreferenceEnum.Curvy_04:
                        case RoutingPreferenceEnum.WindingnessHigh:
                            sb.Append("&weighting=curvaturebooster");
                            break;
                    }

                    var url = new Uri(String.Format("https://kurviger.de/?{0}", sb));
                    ModalBrowserView2.NavigateTo(url.AbsoluteUri);
                }                
            }
            catch (Exception ex)
            {
                MainViewModel.ShowException(ex);
            }
        }

        internal static List<GpxRoutePoint> GetRoutePointsFromUrl(string url)
        {
            var gpxRoutePoints = new List<GpxRoutePoint>();

            // https://kurviger.de/de?point=51.00148%2C13.2193&pname.0=nice&point=51.06842%2C13.85936
            var split = url.Split(new[] { '?', '&' }, StringSplitOptions.RemoveEmptyEntries);

            var locations = new List<string>();

            for (int i = 0; i < split.Length; i++)
            {
                // First get all the locations
                var item = split[i];
                // Each point= entry starts a new location string, and later shaping. and pname.
                // entries are appended to it with &. The commented URL therefore yields two
                // locations, the first being point=51.00148%2C13.2193&pname.0=nice.
                if (item.StartsWith("point="))
                {
                    locations.Add(item);
                }
                else if (item.StartsWith("shaping."))
                {
                    // Shaping or name parameters that come before any point have nothing to attach
                    // to and are dropped. They are attached by their order in the URL, not by the
                    // index in the parameter name.
                    if (locations?.Any() ?? false)
                    {
                        // The shapings belong to last added point
                        var last = locations.LastOrDefault();
                        if (!string.IsNullOrEmpty(last))
                            locations.Replace(last, last + "&" + item);
                    }
                }
                else if (item.StartsWith("pname."))
                {
                    if (locations?.Any() ?? false)
                    {
                        var last = locations.LastOrDefault();
                        if (!string.IsNullOrEmpty(last))
                            locations.Replace(last, last + "&" + item);
                    }
                }
            }

            foreach (var item in locations)
            {
                // Groups whose coordinates cannot be parsed are skipped, so the result can hold
                // fewer points than the URL.
                var location = item.TryGetLocationFromKurviger();
                if (location == null)
                    continue;

                // With shaping available, each point is either a shaping point or a via point,
                // never both; otherwise only name and coordinates are set.
                if (MainViewModel.Current.IsShapingAvailable)
                {
                    var isShapingPoint = item.TryGetShapingPointFromKurvigerRoutePoint();
                    var isViaPoint = !isShapingPoint;

                    gpxRoutePoints.Add(new GpxRoutePoint()
                    {
                        Name = item.TryGetNameFromKurvigerRoutePoint(),
                        Latitude = location.Latitude,
                        Longitude = location.Longitude,
                        IsShapingPoint = isShapingPoint,
                        IsViaPoint = isViaPoint,
                    });
                }
                else
                {
                    gpxRoutePoints.Add(new GpxRoutePoint()
                    {
                        Name = item.TryGetNameFromKurvigerRoutePoint(),
                        Latitude = location.Latitude,
                        Longitude = location.Longitude,
                    });
                }
            }

            return gpxRoutePoints;
        }
    }
}
