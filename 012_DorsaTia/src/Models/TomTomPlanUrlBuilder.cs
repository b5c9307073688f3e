/*
 * Builds a TomTom route-planning URL from a route view model and a culture code. The constructor
 * first derives a map-center segment from the bounding box of the route's valid points and the
 * current map zoom. It then encodes each visited route point as a named waypoint and joins them
 * inside fixed car routing parameters. Changing MapCenter or CultureIsoCode afterwards does not
 * alter the stored TomTomPlanRouteUrl.
 */
namespace DorsaTia.Models
{
    using Microsoft.Maps.MapControl.WPF;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Web;
    using DorsaTia.Extensions;
    using DorsaTia.Helpers;
    using DorsaTia.Properties;
    using DorsaTia.ViewModels;

    public class TomTomPlanUrlBuilder
    {
        public string TomTomPlanRouteUrl { get; set; }
        public string MapCenter { get; set; }
        public string CultureIsoCode { get; set; }

        public TomTomPlanUrlBuilder(RouteViewModel route, string cultureIsoCode)
        {
            this.CultureIsoCode = cultureIsoCode;
            // MapCenter has to be assigned here, before the loop, because the final URL string
            // reads it from the property.
            this.MapCenter = this.GetMapCenter(route);
            int i = 0;
            List<string> wayPoints = new List<string>();
            // The loop walks the list returned by RandomReduce(29) over a copy of the points. i
            // counts every visited point, the first included, so the first unnamed middle point
            // gets the stop text followed by _1.
            foreach (EditGpxRoutePointViewModel routePoint in route.RoutePoints.ToList().RandomReduce(29))
            {
                string latitude = "V";
                // Each coordinate is written after a leading marker with seven decimals in
                // invariant culture. Values that are not positive, zero included, take the else
                // branch and are written as their absolute value behind an extra marker, so -3.5
                // ends in 3.5000000.
                if (routePoint.Location.Latitude > 0)
                {
                    latitude += routePoint.Location.Latitude.ToString("0.0000000", CultureInfo.InvariantCulture);
                }
                else
                {
                    latitude += "~F" + Math.Abs(routePoint.Location.Latitude).ToString("0.0000000", CultureInfo.InvariantCulture);
                }

                string longitude = "J";
                if (routePoint.Location.Longitude > 0)
                {
                    longitude += routePoint.Location.Longitude.ToString("0.0000000", CultureInfo.InvariantCulture);
                }
                else
                {
                    longitude += "~F" + Math.Abs(routePoint.Location.Longitude).ToString("0.0000000", CultureInfo.InvariantCulture); ;
                }

                string wayPointName = string.Empty;

                // An unnamed point that is the route's first or last point gets the localized
                // start or finish text, and any other unnamed point the numbered stop text; named
                // points keep their own name.
                if (routePoint == route.RoutePoints.First())
                {
                    wayPointName = string.IsNullOrEmpty(routePoint.Name)
                                    ? Resources.Text_Start
                                    : routePoint.Name;
                }
                else if (routePoint == route.RoutePoints.Last())
                {
                    wayPointName = string.IsNullOrEmpty(routePoint.Name)
                                    ? Resources.Text_Finish
                                    : routePoint.Name;
                }
                else
                {
                    wayPointName = string.IsNullOrEmpty(routePoint.Name)
                                    ? $"{Resources.Text_Stop}_{i}"
                                    : routePoint.Name;
                }

                // The name is passed through CleanupTomTomWayPointName and then URL-encoded before
                // it goes into the waypoint entry.
                wayPointName = wayPointName.CleanupTomTomWayPointName();

                wayPoints.Add("h~" + latitude + "~" + longitude + "~Vaddr~J" + HttpUtility.UrlEncode(wayPointName));
                i++;
            }

            this.TomTomPlanRouteUrl = "https://plan.tomtom.com/" + this.CultureIsoCode + "/route/plan" + this.MapCenter + "&r=(costModel:FASTEST,routingProvider:GLOBAL,sorted:(" + string.Join(",", wayPoints.Select(p => p).ToArray()) + "),travelMode:CAR,vehicleParameters:(axleWeight:-+,height:-+,length:-+,maxSpeed:-+,vehicleModelId:-+,weight:-+,width:-+))";
        }

        private string GetMapCenter(RouteViewModel route)
        {
            // Min and Max run only over points whose Location passes IsValid; if none does, Min
            // throws InvalidOperationException on the empty sequence.
            double minLatitude = route.RoutePoints.Where(p => p.Location.IsValid()).Select(p => p.Location).Min(l => l.Latitude);
            double minLongitude = route.RoutePoints.Where(p => p.Location.IsValid()).Select(p => p.Location).Min(l => l.Longitude);

            double maxLatitude = route.RoutePoints.Where(p => p.Location.IsValid()).Select(p => p.Location).Max(l => l.Latitude);
            double maxLongitude = route.RoutePoints.Where(p => p.Location.IsValid()).Select(p => p.Location).Max(l => l.Longitude);

            Location minPointLocation = new Location(minLatitude, minLongitude);
            Location maxPointLocation = new Location(maxLatitude, maxLongitude);

            Location middleLocation = LocationHelper.GetMidPoint(minPointLocation, maxPointLocation);
            // The zoom is the current main map zoom reduced by 10 percent, so 12 becomes 10.80,
            // printed with two decimals and a trailing z after the center.
            double optimalMarginZoomLevel = (MainViewModel.Current.Map.ZoomLevel * (1 - 10 / 100d));

            return "?p=" + middleLocation.ToFormattedString() + "," + optimalMarginZoomLevel.ToString("0.00", CultureInfo.InvariantCulture) + "z";
        }

        public Uri Uri => new Uri(this.TomTomPlanRouteUrl);
    }
}
