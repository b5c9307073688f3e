/*
 * Measures the straight-line distance between two map locations, looks up place names for them,
 * and builds a two-point route so the measurement can be drawn. Setting From or To runs the work
 * inside the OnPropertyChanged override: the distance is recalculated, addresses are fetched
 * asynchronously, and Distance and its display text are announced. CalculateDistance owns the
 * state changes. It clears To and Route when the two points coincide and rebuilds Route otherwise.
 * FitsPolyLine lets a caller match a drawn two-point line back to this measurement.
 */
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Routing;

namespace DorsaTia.ViewModels
{
    public class MeasureDistanceViewModel : ViewModelBase
    {
        private Location from;
        private string addressFrom;
        private Location to;
        private string addressTo;
        private double? distance;
        private Color color;
        private RouteViewModel route;

        public MeasureDistanceViewModel(Location from, Color color)
        {
            From = from;
            Color = color;
        }

        /// <summary>
        /// Setting From while To is still null clears Distance. Setting To afterwards calculates
        /// the distance and builds the route.
        /// </summary>
        public MeasureDistanceViewModel(Location from, Location to, Color color)
        {
            From = from;
            To = to;
            Color = color;
        }

        /// <summary>
        /// Because this is async void, the base notification for From or To is raised only after
        /// any awaited address lookup finishes. Listeners therefore hear of the new location after
        /// Distance has been recalculated.
        /// </summary>
        public async override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == "From")
            {
                if (From.IsValid())
                    AddressFrom = await WayPointResolver.TryGetLocationName(From);

                CalculateDistance(From, To);

                OnPropertyChanged("Distance");
                OnPropertyChanged("DistanceDisplayText");
            }

            if (propertyName == "To")
            {
                // The address of To is looked up only when the points are apart. A zero result
                // means To was invalid or has just been cleared.
                if (CalculateDistance(From, To) > 0)
                {
                    if (To.IsValid())
                        AddressTo = await WayPointResolver.TryGetLocationName(To);
                }

                OnPropertyChanged("Distance");
                OnPropertyChanged("DistanceDisplayText");
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Returns the distance, or 0 when none is set. Example: a To that rounds to 0.00 from From
        /// sets Distance, To and Route to null. Clearing To re-enters OnPropertyChanged, which
        /// finds To null and leaves Distance null.
        /// </summary>
        private double CalculateDistance(Location from, Location to)
        {
            if (from is null
                || from.IsValid() == false
                || to is null
                || to.IsValid() == false)
            {
                Distance = null;
            }
            else
            {
                if (from.IsValid() && to.IsValid())
                {
                    Distance = to.DistanceFrom(from);

                    // Rounding to two decimals treats anything under 0.005 as the same point.
                    if (Math.Round(Distance.Value, 2) == 0)
                    {
                        Distance = null;
                        To = null;
                        Route = null;
                    }
                    else
                    {
                        // Each measurable distance replaces Route with a new two-point route.
                        CreateRoute();
                    }
                }
            }

            return Distance ?? 0;
        }

        public Location From
        {
            get
            {
                return from;
            }
            set
            {
                SetProperty(ref from, value, "From");
            }
        }

        public string AddressFrom
        {
            get
            {
                return addressFrom;
            }
            set
            {
                SetProperty(ref addressFrom, value, "AddressFrom");
            }
        }

        public Location To
        {
            get
            {
                return to;
            }
            set
            {
                SetProperty(ref to, value, "To");
            }
        }

        public string AddressTo
        {
            get
            {
                return addressTo;
            }
            set
            {
                SetProperty(ref addressTo, value, "AddressTo");
            }
        }

        public double? Distance
        {
            get
            {
                return distance;
            }
            set
            {
                SetProperty(ref distance, value, "Distance");
            }
        }

        public Color Color
        {
            get
            {
                return color;
            }
            set
            {
                SetProperty(ref color, value, "Color");
            }
        }

        public RouteViewModel Route
        {
            get
            {
                return route;
            }
            set
            {
                SetProperty(ref route, value, "Route");
            }
        }

        public string DistanceDisplayText
        {
            get
            {
                if (distance == null)
                    return string.Empty;

                // Distance is taken as kilometres and, under 1, shown in metres. For example, 0.35
                // becomes 350 Meter, while 2.4 becomes 2 Kilometer after rounding.
                if (Properties.Settings.Default.CurrentDistanceUnit == (int)DistanceUnitEnum.Kilometres) //km
                {
                    string units = Distance < 1 ? "Meter" : "Kilometer";
                    double distanceInMeters = Distance < 1 ? Distance.Value * 1000 : Distance.Value;

                    return string.Format("{0}: {1} {2}", Properties.Resources.Label_Distance, Math.Round(distanceInMeters), units);
                }
                else //miles
                {
                    // The value is converted with the TrackPunktInfo factor. Under one mile it is
                    // multiplied by 5280, so 0.5 miles shows as 2640 Feet.
                    double? distanceInMiles = Distance * DorsaTia.Core.Helpers.TrackPunktInfo.KmInMeilen;
                    string units = (distanceInMiles < 1) ? "Feet" : "Miles";
                    if (distanceInMiles < 1)
                        distanceInMiles = distanceInMiles * 5280;

                    return string.Format("{0}: {1} {2}", Properties.Resources.Label_Distance, Math.Round(distanceInMiles.Value), units);
                }
            }
        }

        /// <summary>
        /// The route is named after the From address and coloured like the measurement. Its start
        /// and stop pushpin templates are looked up by key in the main window's resources, and
        /// FindResource throws if a key is missing.
        /// </summary>
        private void CreateRoute()
        {
            Route = new RouteViewModel();
            Route.Color = Color;
            Route.Name = this.AddressFrom;

            var from = new EditGpxRoutePointViewModel(From, 1, 0);
            var to = new EditGpxRoutePointViewModel(To, 2, 1);

            from.Pushpin.Template = (ControlTemplate)MainViewModel.GetMainWindow().FindResource("StartPushpinTemplate");
            to.Pushpin.Template = (ControlTemplate)MainViewModel.GetMainWindow().FindResource("StopPushpinTemplate");

            Route.RoutePoints.Add(from);
            Route.RoutePoints.Add(to);
        }

        /// <summary>
        /// True only for a line of exactly two locations whose first location matches From and last
        /// matches To within 0.000001, so a reversed line does not match.
        /// </summary>
        public bool FitsPolyLine(MapPolyline polyLine)
        {
            if (polyLine == null || polyLine.Locations?.Count != 2)
                return false;

            if (Route == null)
                return false;

            if (From.IsValid() == false
                || To.IsValid() == false)
            {
                return false;
            }

            var firstLocation = polyLine.Locations.First();
            var lastLocation = polyLine.Locations.Last();

            double distanceFromFirst = firstLocation.DistanceFrom(From);
            double distanceFromLast = lastLocation.DistanceFrom(To);

            if (distanceFromFirst < 0.000001
                && distanceFromLast < 0.000001)
            {
                return true;
            }

            return false;
        }
    }
}
