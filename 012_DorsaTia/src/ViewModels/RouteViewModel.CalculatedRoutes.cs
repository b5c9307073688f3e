/*
 * Keeps the route's calculated legs up to date. Each route point in RoutePoints can hold a current
 * calculated route to the next point, plus alternatives in CalculatedRoutes, and the methods here
 * combine, rescale, time-shift, number or clear those per-point legs. Durations come from distance
 * and speed, and the existing traffic-to-normal ratio is kept. Address, region and country lookups
 * go through a WayPointResolver one point at a time, each awaited in turn. Where a progress dialog
 * is opened before a loop, it is closed in finally. Many methods catch exceptions and return
 * empty, partial or null results instead of rethrowing.
 */
using BingMapsRESTToolkit;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Routing;

namespace DorsaTia.ViewModels
{
    public partial class RouteViewModel : ViewModelBase, Contracts.IInfoProvider
    {
        /// <summary>
        /// For each point that has a calculated route, takes the distance from its nearest
        /// calculated route point, then returns the smallest of those values. Returns null when no
        /// point has a calculated route. Units are whatever GetDistanceFrom returns.
        /// </summary>
        public double? GetMinDistanceToCalculatedRoute(double latitude, double longitude)
        {
            var referencePoint = new GpxPoint { Latitude = latitude, Longitude = longitude };
            // Keyed by point view model, so Add throws if the same view model appears twice in
            // RoutePoints.
            var distances = new Dictionary<EditGpxRoutePointViewModel, double>();

            foreach (var pvm in RoutePoints)
            {
                if (pvm.HasCalculatedRoute)
                {
                    // Enumerable.Min throws on an empty sequence, so a calculated route must hold
                    // at least one route point here.
                    var distance = pvm.CurrentCalculatedRoute.RoutePoints.Select(p => p.GetDistanceFrom(referencePoint)).Min();
                    distances.Add(pvm, distance);
                }
            }

            if (distances.Any())
            {
                return distances.Select(c => c.Value).Min();
            }

            return null;
        }

        /// <summary>
        /// Rescales every calculated leg to the other route's average speed and traffic ratio.
        /// Example: the other route covers 120 in 2 h, so the speed is 60, and with 2.5 h in
        /// traffic the ratio is 1.25. A leg of 30 then becomes 30/60 h = 30 min, or 37.5 min with
        /// traffic. Exceptions are dropped without a trace, so legs updated before a failure keep
        /// their new values.
        /// </summary>
        public void ReCalculateDuration(RouteViewModel otherRoute)
        {
            try
            {
                // Needs at least two points and both durations on the other route, because the
                // traffic ratio and the speed are both derived from them.
                if ((RoutePoints.Count >= 2) && (otherRoute.Duration != null && otherRoute.DurationWithTraffic != null))
                {
                    var otherDuration = otherRoute.Duration.Value.TotalMilliseconds;
                    var otherTrafficRatio = otherRoute.DurationWithTraffic.Value.TotalMilliseconds / otherDuration;

                    // average speed of other route
                    var otherSpeed = otherRoute.Distance / otherRoute.Duration.Value.TotalHours;

                    // get duration of points with route
                    foreach (var p in RoutePoints.Where(p => p.HasCalculatedRoute))
                    {
                        // Distance divided by speed gives hours, and multiplying by 3600 * 1000
                        // turns that into milliseconds.
                        var totalTimeInMilliseconds = p.CurrentCalculatedRoute.TotalDistance / otherSpeed * 3600 * 1000;
                        var newDuration = TimeSpan.FromMilliseconds(totalTimeInMilliseconds);
                        var newDurationWithTraffic = TimeSpan.FromMilliseconds(totalTimeInMilliseconds * otherTrafficRatio);

                        // update duration
                        p.CurrentCalculatedRoute.Route.Duration = newDuration;
                        p.CurrentCalculatedRoute.Route.DurationWithTraffic = newDurationWithTraffic;
                    }
                }
            }
            catch (Exception)
            { }
        }

        public async Task CalculateMetricsAsync()
        {
            // Durations and speeds are updated only when MainViewModel exists and offline mode is
            // explicitly off; a null MainViewModel yields null == false, which is false.
            var updateDurationAndAverageSpeed = MainViewModel?.IsOfflineModeActive == false;
            await RouteHelper.CalculateRouteMetricsAsync(this, updateDurationAndAverageSpeed);
        }

        /// <summary>
        /// Returns the bounding box of the route points' own locations, not of the calculated route
        /// geometry. Returns null, with a trace, when there are no points.
        /// </summary>
        public GpxBounds GetBounds()
        {
            if (RoutePoints == null || RoutePoints.Count == 0)
            {
                Trace.WriteLine($"RouteViewModel.GetBounds: '{Name}' hat keine Punkte ({GpxSourceFilePath})", "Error");
                return null;
            }

            // The polyline only serves as a LocationCollection to collect the coordinates for the
            // min/max queries.
            var mapPolyLine = new MapPolyline();
            mapPolyLine.Locations = new LocationCollection();

            foreach (var p in RoutePoints)
            {
                mapPolyLine.Locations.Add(p.GetLocation());
            }

            return new GpxBounds
            {
                MinLatitude = mapPolyLine.Locations.Min(l => l.Latitude),
                MinLongitude = mapPolyLine.Locations.Min(l => l.Longitude),
                MaxLatitude = mapPolyLine.Locations.Max(l => l.Latitude),
                MaxLongitude = mapPolyLine.Locations.Max(l => l.Longitude),
            };
        }

        /// <summary>
        /// Recomputes each leg's duration from its own refreshed total distance and average speed,
        /// while keeping the leg's previous traffic ratio. Example: a distance of 100 with no
        /// average speed uses the fallback 50, giving 2 h. An earlier 60 min / 72 min pair gives a
        /// ratio of 1.2, so the traffic duration becomes 144 min.
        /// </summary>
        public void UpdateDuration()
        {
            foreach (var p in RoutePoints.Where(p => p.HasCalculatedRoute))
            {
                var cr = p.CurrentCalculatedRoute;
                // TotalDistance is read below, so it must be refreshed first.
                cr.UpdateTotalDistance();
                var averageSpeed = cr.AverageSpeed.HasValue ? cr.AverageSpeed.Value : 50;
                var ratio = 1d;

                // Guards the division against a missing or zero duration. When the guard fails,
                // the ratio stays 1 and the traffic duration equals the plain duration.
                if (cr.DurationWithTraffic.HasValue && cr.Duration.HasValue && cr.Duration.Value.TotalMilliseconds > 0)
                {
                    // The ratio is taken before the new durations are written below.
                    ratio = cr.DurationWithTraffic.Value.TotalMilliseconds / cr.Duration.Value.TotalMilliseconds;
                }

                cr.Route.Duration = TimeSpan.FromHours(cr.TotalDistance / averageSpeed);
                cr.Route.DurationWithTraffic = TimeSpan.FromMilliseconds(cr.Route.Duration.Value.TotalMilliseconds * ratio);
            }
        }

        /// <summary>
        /// Looks up the address of every point not marked as a shaping point; a null IsShapingPoint
        /// counts as not shaping. Collects distinct countries by name and ISO code, in order of
        /// first appearance. On an exception, the countries found so far are returned.
        /// </summary>
        public async Task<List<Models.Country>> GetCountries()
        {
            var countries = new List<Models.Country>();

            try
            {
                var wayPointResolver = new Routing.WayPointResolver();

                foreach (var p in RoutePoints.Where(p => p.IsShapingPoint != true))
                {
                    var address = await wayPointResolver.TryFindAddressAsync(p.Location);

                    if (address != null && string.IsNullOrEmpty(address.CountryRegion) == false)
                    {
                        var country = new Models.Country { Name = address.CountryRegion, ISOCode = address.CountryRegionIso2 };

                        if (countries.Any(c => c.Name == country.Name && c.ISOCode == country.ISOCode) == false)
                        {
                            countries.Add(country);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"RouteViewModel.GetCountries failed: {ex}", "Error");
            }

            return countries;
        }

        /// <summary>
        /// True only when the user profile is in expert mode and the route has calculated points.
        /// </summary>
        public bool CanCreateRoutingOverlay => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert) && HasCalculatedPoints;
        /// <summary>
        /// True when any point's current route carries encoded itinerary data; a null RoutePoints
        /// gives false.
        /// </summary>
        public bool HasItineraryItems => RoutePoints?.Any(p => p.CurrentCalculatedRoute?.Route?.ItineraryItemsBase64 != null) == true;

        /// <summary>
        /// Joins the itinerary items of each point in route order. Returns null rather than an
        /// empty list when HasItineraryItems is false.
        /// </summary>
        public List<ItineraryItem> GetItineraryItems()
        {
            if (HasItineraryItems)
            {
                var result = new List<ItineraryItem>();

                foreach (var p in RoutePoints.Where(p => p.HasItineraryItems).ToList())
                {
                    var resultPart = p.GetItineraryItems();
                    result.AddRange(resultPart);
                }
                return result;
            }

            return null;
        }

        /// <summary>
        /// Appends a new point after the last one. Returns null and changes nothing when the
        /// location is null or the route has no points yet, so it only extends an existing route.
        /// Example: with 3 points, the new point gets number 4 and color index 3.
        /// </summary>
        public EditGpxRoutePointViewModel InsertRoutePoint(MainViewModel mainViewModel, Microsoft.Maps.MapControl.WPF.Location location, bool isViaPoint, bool calculateRoute)
        {
            EditGpxRoutePointViewModel newViewModel = null;

            if (location != null)
            {
                var newPoint = new GpxRoutePoint();
                // Serves only as a carrier of the coordinates copied into newPoint.
                var gpxPoint = new GpxRoutePoint { Latitude = location.Latitude, Longitude = location.Longitude };

                if (RoutePoints.Count > 0)
                {
                    // create new point
                    newPoint.Latitude = gpxPoint.Latitude;
                    newPoint.Longitude = gpxPoint.Longitude;

                    // add new viewmodel after last point
                    var routeIndex = RoutePoints.Count;
                    newViewModel = new EditGpxRoutePointViewModel(newPoint, routeIndex + 1, "", Helpers.ColorHelper.GetColor(routeIndex));
                    newViewModel.SetViaPoint(isViaPoint);
                    InsertPoint(newViewModel, true, true);

                    // hide calculated route
                    var prior = RoutePoints.GetPrevious(newViewModel);

                    if (prior != null)
                    {
                        prior.ClearCalculatedRoutes();
                    }

                    if (calculateRoute)
                    {
                        // Recalculation is queued through RoutingManager, so it does not finish
                        // before this method returns.
                        RoutingManager.Current.CalculateRouteQueued(this, true);
                    }

                    // Renumbering runs after the insert and clear steps so the numbers reflect the
                    // final order.
                    RenumberRoutepoints();
                }
            }

            return newViewModel;
        }

        /// <summary>
        /// Fills Address only for points that have none, formatted as "AddressLine, PostalCode
        /// Locality". Cancellation is checked before each lookup, and breaking out keeps the
        /// addresses already set. The progress dialog closes in finally even after an exception.
        /// </summary>
        public async Task RequestAddressData()
        {
            try
            {
                ProgressInfoManager.Current.Open(null, 0, RoutePoints.Count, 0, Resources.Progress_ProcessingAddressData);
                var waypointResolver = new WayPointResolver();

                foreach (var routePoint in RoutePoints.Where(r => r.HasAddress == false))
                {
                    ProgressInfoManager.Current.IncrementProgress();

                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        break;
                    }

                    var location = await waypointResolver.TryFindLocationAzureMapsAsync(routePoint.Latitude, routePoint.Longitude);

                    if (location != null)
                    {
                        routePoint.Address = $"{location.Address.AddressLine}, {location.Address.PostalCode} {location.Address.Locality}";
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"RouteViewModel.RequestAddressData failed: {ex}", "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close();
            }
        }

        /// <summary>
        /// Collects distinct "Locality, AdminDistrict, CountryRegion" strings in order of first
        /// appearance. Cancellation returns null, while an exception returns the names gathered so
        /// far. In both cases the progress dialog still closes in finally.
        /// </summary>
        public async Task<List<string>> RequestRegionNamesAsync()
        {
            var result = new List<string>();

            try
            {
                ProgressInfoManager.Current.Open(null, 0, RoutePoints.Count, 0, Resources.Progress_ProcessingAddressData);
                var waypointResolver = new WayPointResolver();

                // ToList takes a snapshot, so changes to RoutePoints during the awaited lookups do
                // not break the enumeration.
                foreach (var routePoint in RoutePoints.ToList())
                {
                    ProgressInfoManager.Current.IncrementProgress();

                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        return null;
                    }

                    var location = await waypointResolver.TryFindLocationAzureMapsAsync(routePoint.Latitude, routePoint.Longitude);

                    if (location?.Address != null)
                    {
                        var regionInfo = StringHelper.GetCSVString(", ", location.Address.Locality, location.Address.AdminDistrict, location.Address.CountryRegion);

                        if (result.Any(r => r == regionInfo) == false)
                        {
                            result.Add(regionInfo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"RouteViewModel.RequestRegionNames failed: {ex}", "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close();
            }

            return result;
        }

        public void ClearCalculatedRoutes()
        {
            // Works on a snapshot and skips null entries.
            RoutePoints.ToList().ForEach(p => { p?.ClearCalculatedRoutes(); });
        }

        public void RenumberCalculatedRoutes()
        {
            try
            {
                // The final point is left out, as HasMissingLegs also does when checking legs.
                foreach (var p in RoutePoints.SkipLast())
                {
                    p.RenumberCalculatedRoutes();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"RouteViewModel.RenumberCalculatedRoutes failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// The largest number of calculated routes held by any point, used as the denominator in
        /// AlternativeRouteIndexDisplayText. Returns 0 when no point has a calculated route.
        /// </summary>
        public int AlternativeRoutesCount
        {
            get
            {
                if (RoutePoints?.Any(p => p.HasCalculatedRoute) != true)
                {
                    return 0;
                }

                return RoutePoints?.Where(p => p.HasCalculatedRoutes)?.Select(p => p.CalculatedRoutes.Count()).Max() ?? 0;
            }
        }

        /// <summary>
        /// Sets Region only for points without one, using " - " as the separator rather than the ",
        /// " used by RequestRegionNamesAsync. No progress dialog is shown, and lookups made before
        /// an exception keep their results.
        /// </summary>
        public async Task ReadRegionsAsync()
        {
            try
            {
                var wayPointResolver = new WayPointResolver();

                foreach (var routePoint in RoutePoints.Where(r => r.HasRegion == false).ToList())
                {
                    var address = await wayPointResolver.TryFindAddressAsync(routePoint.Latitude, routePoint.Longitude);

                    if (address != null)
                    {
                        routePoint.Region = StringHelper.GetCSVString(" - ", address.Locality, address.AdminDistrict, address.CountryRegion);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"RouteViewModel.ReadRegions failed: {ex}", "Error");
            }
        }

        internal void ResetSnapToRoad()
        {
            try
            {
                if (RoutePoints.IsNullOrEmpty() == false)
                {
                    // Sets the flag to null, not false, on every point.
                    RoutePoints.ToList().ForEach(p => { p.IsSnappedToRoad = null; });
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"RouteViewModel.ResetSnapToRoad failed: {ex}", "Error");
            }
        }

        public bool IsAdressDataComplete
        {
            // Also true for an empty route, because no point lacks an address.
            get { return RoutePoints.Any(p => p.HasAddress == false) == false; }
        }

        public bool HasAdressData
        {
            // False for an empty route.
            get { return RoutePoints.Any(p => p.HasAddress == true) == true; }
        }

        public bool HasAlternatives
        {
            get
            {
                // True only when some point holds more than one calculated route.
                return RoutePoints?.Any(p => p.CalculatedRoutes != null && p.CalculatedRoutes.Count() > 1) == true;
            }
        }

        public int? AlternativeRouteIndex
        {
            get { return alternativeRouteIndex; }
            set
            {
                SetProperty(ref alternativeRouteIndex, value);
                // The display text is derived from this index, so bindings to it are notified too.
                OnPropertyChanged(nameof(AlternativeRouteIndexDisplayText));
            }
        }

        /// <summary>
        /// Shows "M" when no index is set, otherwise a 1-based "index/count". Example: index 1 with
        /// 3 alternatives gives "2/3".
        /// </summary>
        public string AlternativeRouteIndexDisplayText
        {
            get
            {
                if (AlternativeRouteIndex == null)
                {
                    return "M";
                }

                if (AlternativeRouteIndex == -1)
                {
                    // A value of -1 is normalized through the setter, which raises property change
                    // notifications from inside this getter.
                    AlternativeRouteIndex = 0;
                }

                return $"{AlternativeRouteIndex + 1}/{AlternativeRoutesCount}";
            }
        }

        public int NumberOfDeadEndPoints
        {
            get { return numberOfDeadEndPoints; }
            set { SetProperty(ref numberOfDeadEndPoints, value); }
        }

        /// <summary>
        /// True when any point except the last lacks a calculated route. A null RoutePoints gives
        /// false.
        /// </summary>
        public bool HasMissingLegs => RoutePoints?.SkipLast()?.Any(p => !p.HasCalculatedRoute) == true;

        /// <summary>
        /// Finds the point that owns the given calculated route and sums the pause minutes of all
        /// points before it, excluding that point, converted to seconds. Returns 0 when no owner is
        /// found or the owner is the first point. Example: pauses of 10 and 5 minutes earlier on
        /// the route give 900.
        /// </summary>
        public int GetTotalPauseTimeInSeconds(CalculatedRouteViewModel calculatedRouteViewModel)
        {
            var result = 0;
            var routePointViewModel = RoutePoints.FirstOrDefault(p => p.CalculatedRoutes.IsNullOrEmpty() == false && p.CalculatedRoutes.Contains(calculatedRouteViewModel));

            if (routePointViewModel != null && RoutePoints.IsFirst(routePointViewModel) == false)
            {
                // sum pause time in seconds
                foreach (var p in RoutePoints)
                {
                    if (p == routePointViewModel)
                    {
                        break;
                    }

                    if (p.HasPause)
                    {
                        // Assumes HasPause implies a PauseViewModel with a DurationInMinutes
                        // value, since .Value throws otherwise.
                        result += p.PauseViewModel.DurationInMinutes.Value * 60;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// For routes planned by arrival time, moves every time back by the route's total duration
        /// so the planned end becomes the arrival. Example: a Duration of 2 h shifts each point and
        /// calculated time 7200 s earlier. Points with a current route must have Time, Start and
        /// End set, because .Value is read on them.
        /// </summary>
        public void ProcessDepartureArrival()
        {
            try
            {
                // Only routes planned by arrival time are shifted; all other time types are
                // left unchanged.
                if (TimeType != DorsaTia.Core.Gpx.GpxTimeType.Arrival)
                {
                    return;
                }

                if (Duration.HasValue && Start.HasValue && End.HasValue)
                {
                    var seconds = Duration.Value.TotalSeconds;

                    foreach (var p in RoutePoints.ToList().Where(p => p.CurrentCalculatedRoute != null))
                    {
                        foreach (var r in p.CurrentCalculatedRoute.RoutePoints.ToList().Where(rp => rp.Time.HasValue))
                        {
                            r.Time = r.Time.Value.AddSeconds(seconds * -1);
                        }

                        p.Time = p.Time.Value.AddSeconds(seconds * -1);
                        p.Start = p.Start.Value.AddSeconds(seconds * -1);
                        p.End = p.End.Value.AddSeconds(seconds * -1);
                    }

                    // The last point has no calculated leg of its own, so it takes the time of the
                    // last timed calculated point, and Start and End are set to match it.
                    RoutePoints.Last().Time = CalculatedPoints.Where(p => p.Time.HasValue).Last().Time;
                    RoutePoints.Last().Start = RoutePoints.Last().Time;
                    RoutePoints.Last().End = RoutePoints.Last().Time;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"RouteViewModel.ProcessDepartureArrival failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Pairs each point with its successor, so 4 points give 3 legs. Returns null when there
        /// are fewer than 2 points. A null RoutePoints skips that check, and the resulting
        /// exception is caught, so an empty list is returned.
        /// </summary>
        internal List<Models.RouteLeg> GetRouteLegsAll()
        {
            var result = new List<Models.RouteLeg>();

            try
            {
                if (RoutePoints?.Count() < 2)
                {
                    return null;
                }

                var list = RoutePoints.ToList();

                foreach (var p in list)
                {
                    // GetNext returns null for the last point, which therefore starts no leg.
                    var next = list.GetNext(p);

                    if (next != null)
                    {
                        result.Add(new Models.RouteLeg(p, next));
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"RouteViewModel.GetAllRouteLegs failed: {ex}", "Error");

            }

            return result;
        }
    }
}
