/*
 * Turns one step of turn-by-turn directions from the Google, Azure Maps or HERE routing services
 * into a common itinerary item. Each item holds text, position, distances and a Bing Maps maneuver
 * type. Each constructor maps one service's shape and leaves the fields that service lacks null or
 * zero. The read-only properties format those values for display, and DirectionsIcon turns the
 * maneuver type into an icon path through DirectionsManager.
 */
using BingMapsRESTToolkit;
using DorsaTia.Core.Gpx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using DorsaTia.AzureMaps.Api;
using DorsaTia.Extensions;
using DorsaTia.GoogleMaps.Api;
using DorsaTia.Helpers;
using DorsaTia.Managers;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// Copies a Bing Maps route detail's compass heading and maneuver, keeping both the enum and
    /// the text form.
    /// </summary>
    public class ItineraryItemDetail
    {
        public int CompassDegrees { get; set; }
        public ManeuverType ManeuverTypeEnum { get; set; }
        public string ManeuverType { get; set; }

        public ItineraryItemDetail(Detail detail)
        {
            CompassDegrees = detail.CompassDegrees;
            ManeuverTypeEnum = detail.ManeuverTypeEnum;
            ManeuverType = detail.ManeuverType;
        }
    }

    /// <summary>
    /// Copies a Bing Maps hint's type and text.
    /// </summary>
    public class ItineraryItemHint
    {
        public string HintType { get; set; }
        public string Text { get; set; }

        public ItineraryItemHint(Hint hint)
        {
            HintType = hint.HintType;
            Text = hint.Text;
        }
    }

    public class ItineraryItem
    {
        /// <summary>
        /// Distance of this step and distance from the route start, in kilometres wherever the
        /// constructors derive them from metres.
        /// </summary>
        public double TravelDistance { get; set; }
        public double TotalDistance { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string CompassDirection { get; set; }
        public int? CompassDegrees { get; set; }
        public ManeuverType ManeuverType { get; set; }
        public string TowardsRoadName { get; set; }
        public string Text { get; set; }
        public string SideOfStreet { get; set; }
        public string Time { get; set; }
        public DateTime? TimeUtc { get; set; }
        
        /// <summary>
        /// The list is created once with the item, so items added to it are kept.
        /// </summary>
        public List<ItineraryItemDetail> Details { get; } = new List<ItineraryItemDetail>();
        /// <summary>
        /// Like Details, Hints and Signs are created once per item and cannot be replaced, only
        /// filled.
        /// </summary>
        public List<ItineraryItemHint> Hints { get; } = new List<ItineraryItemHint>();
        public List<string> Signs { get; } = new List<string>();
        public ItineraryItem() { }

        /// <summary>
        /// A null step leaves every field at its default. Example: distanceMeters 2350 gives
        /// TravelDistance 2.35, totalDistance is stored as passed, and a missing start location
        /// gives 0,0.
        /// </summary>
        public ItineraryItem(Step step, double totalDistance)
        {
            if (step != null)
            {
                Text = step.navigationInstruction?.instructions;
                TravelDistance = (double)step.distanceMeters / 1000;
                TotalDistance = totalDistance;
                Latitude = step.startLocation?.latLng?.latitude ?? 0;
                Longitude = step.startLocation?.latLng?.longitude ?? 0;
                CompassDirection = null;
                CompassDegrees = null;
                ManeuverType = ManeuverTypeHelper.BingMapsManeuverTypeFromGoogle(step.navigationInstruction?.maneuver);
                TowardsRoadName = null;
                SideOfStreet = null;
                Time = null;
                TimeUtc = null;
            }
        }

        /// <summary>
        /// Azure instructions carry only the offset from the route start, so TotalDistance comes
        /// from routeOffsetInMeters (12500 becomes 12.5) and TravelDistance stays 0.
        /// combinedMessage is preferred over message when present.
        /// </summary>
        public ItineraryItem(AzureMaps.Api.CalculateRouteResponse.Instruction instruction)
        {
            if (instruction != null)
            {
                Text = instruction.combinedMessage != null ? instruction.combinedMessage : instruction.message;
                TotalDistance = (double)instruction.routeOffsetInMeters / 1000;
                Latitude = instruction.point.latitude;
                Longitude = instruction.point.longitude;
                CompassDirection = null;
                CompassDegrees = instruction.turnAngleInDecimalDegrees;
                ManeuverType = ManeuverTypeHelper.BingMapsManeuverTypeFromAzureMaps(instruction.maneuver);
                TowardsRoadName = instruction.street;
                SideOfStreet = instruction.drivingSide;
                Time = null;
                TimeUtc = null;
            }
        }

        /// <summary>
        /// totalDistance arrives in metres and is divided by 1000 here. The position comes from the
        /// route points, not from the action.
        /// </summary>
        public ItineraryItem(DorsaTia.HERE.Api.Action action, double totalDistance, List<GpxRoutePoint> routePoints)
        {
            if (action != null)
            {
                Text = action.instruction;
                TravelDistance = (double)action.length / 1000;
                TotalDistance = totalDistance / 1000;

                // Picks the first route point at or just short of the action's distance. The
                // 0.9992 factor allows a small shortfall; for example, 5000 m gives a threshold of
                // 4.996 against DistanceFromStart.
                var routePoint = routePoints.FirstOrDefault(p => p.DistanceFromStart >= (totalDistance / 1000 * 0.9992));
                if (routePoint == null)
                    routePoint = routePoints.LastOrDefault();

                Latitude = routePoint?.Latitude ?? 0;
                Longitude = routePoint?.Longitude ?? 0;

                if (routePoint != null)
                {
                    // A missing bearing is computed toward the next point, or from the previous
                    // point at the end of the list. It is stored on the route point, so later
                    // items landing on the same point reuse it.
                    if (routePoint.Bearing == null)
                    {
                        double bearing = 0;
                        var nextRoutePoint = routePoints.GetNext(routePoint);
                        if (nextRoutePoint != null)
                            bearing = routePoint.GetBearing(nextRoutePoint);
                        else
                            bearing = routePoints.GetPrevious(routePoint).GetBearing(routePoint);

                        routePoint.Bearing = bearing;
                    }
                }

                // Fixed text, regardless of the bearing.
                CompassDirection = "Nord";
                // If routePoints is empty, routePoint is null and CompassDegrees stays null.
                CompassDegrees = (int?)routePoint?.Bearing;
                ManeuverType = ManeuverTypeHelper.BingMapsManeuverTypeHereAction(action);
                TowardsRoadName = null;
                SideOfStreet = null;
                Time = null;
                TimeUtc = null;
            }
        }

        [JsonIgnore]
        public string FormattedText
        {
            get
            {
                // Invariant culture keeps a dot as the decimal separator and six decimals, so 48.1
                // prints as 48.100000 whatever the user's locale.
                string lat = Latitude.ToString("0.000000", System.Globalization.CultureInfo.InvariantCulture);
                string lon = Longitude.ToString("0.000000", System.Globalization.CultureInfo.InvariantCulture);

                return string.Format("{0} - ({1},{2}) - {3} - {4}", ManeuverType, lat, lon, CompassDirection, Text);
            }
        }

        [JsonIgnore]
        public string FormattedLocation
        {
            get
            {
                string lat = Latitude.ToString("0.000000", System.Globalization.CultureInfo.InvariantCulture);
                string lon = Longitude.ToString("0.000000", System.Globalization.CultureInfo.InvariantCulture);

                return "(" + lat + "," + lon + ")";
            }
        }

        [JsonIgnore]
        public string TravelDistanceDisplayText
        {
            get
            {
                // Rounded to two decimals and formatted with the current culture, so 3.14159 shows
                // as 3.14 km.
                return string.Format("{0} km", Math.Round(TravelDistance, 2));
            }
        }

        [JsonIgnore]
        public string TotalDistanceDisplayText
        {
            get
            {
                return string.Format("{0} km", Math.Round(TotalDistance, 2));
            }
        }

        public string DirectionsIcon
        {
            get
            {
              // The maneuver type selects an icon name through DirectionsManager, giving a path
              // under /Assets/Directions/.
              return "/Assets/Directions/" + DirectionsManager.GetIconNameFromManeuverType(ManeuverType);
            }
        }

        public ItineraryItem Clone()
        {
            // Builds a new item from this one's field values; the copy gets its own fresh lists.
            return new ItineraryItem()
            {
                Text = this.Text,
                TravelDistance = this.TravelDistance,
                Latitude = this.Latitude,
                Longitude = this.Longitude,
                CompassDirection = this.CompassDirection,
                CompassDegrees = this.CompassDegrees,
                ManeuverType = this.ManeuverType,
                TowardsRoadName = this.TowardsRoadName,
                SideOfStreet = this.SideOfStreet,
                Time = this.Time,
                TimeUtc = this.TimeUtc
            };
        }

        public override string ToString()
        {
            // Joins the text with both distance labels, for example "Turn left-0.5 km-3.2 km".
            return Text + "-" + TravelDistanceDisplayText + "-" + TotalDistanceDisplayText;
        }

        public class Action
        {
            public string action { get; set; }
            public int duration { get; set; }
            public int length { get; set; }
            public string instruction { get; set; }
            public int offset { get; set; }
            public string direction { get; set; }
            public string severity { get; set; }
            public int? exit { get; set; }
        }
    }
}
