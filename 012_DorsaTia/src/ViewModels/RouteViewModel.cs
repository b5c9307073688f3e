/*
 * Holds one route as a bindable view model. Its waypoints live in a collection that is created on
 * first access, and each access to `RoutePoints` first calls `EnsureHydrated`. When `IsHeaderOnly`
 * is true, `header` answers the calculated-point and elevation questions so the waypoints are
 * never touched. Any change to the collection refreshes every point and the arrival and
 * alternatives bindings, unless `RunBulkUpdate` is running, which delays that refresh to a single
 * pass at the end. The insert, sort and renumber methods place points by distance and reassign
 * numbers, names and colours.
 */
#pragma warning disable CS0109, CS0114, CS0108

using DorsaTia.Core.Gpx;
using DorsaTia.Contracts;
using DorsaTia.Managers;
using DorsaTia.Properties;
using DorsaTia.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using DorsaTia.Helpers;
using DorsaTia.Extensions;
using System.Windows;

namespace DorsaTia.ViewModels
{
    public partial class RouteViewModel : ViewModelBase, IInfoProvider
    {
        public static System.Action<int> PunktAufbauProbe;

        /// <summary>
        /// Used only while `IsHeaderOnly` is true, so the `Has…` properties can answer from stored
        /// summary flags instead of reading `RoutePoints`.
        /// </summary>
        private LastLoadedGpxFile header;
        private GpxHydrationState hydration;

        #region IInfoProvider members

        private string identifier;

        private bool isSelected;

        private bool isDirty;

        private int sortingId;

        private Color color;

        string IInfoProvider.GUID => GUID;

        string IInfoProvider.Category => string.Empty;

        string IInfoProvider.Type => "Route";

        string name;
        string IInfoProvider.Name => Name;

        string description;
        string IInfoProvider.Description => Description;

        string IInfoProvider.Comment => "";

        string IInfoProvider.Address => "";

        string IInfoProvider.Phone => "";

        string IInfoProvider.WebSite => "";

        /// <summary>
        /// Reading `RoutePoints` here creates the collection and calls `EnsureHydrated`. With no
        /// waypoints this yields null, and the same holds for `Longitude` and `Elevation`.
        /// </summary>
        double? IInfoProvider.Latitude => RoutePoints?.FirstOrDefault()?.Latitude;

        double? IInfoProvider.Longitude => RoutePoints?.FirstOrDefault()?.Longitude;

        double? IInfoProvider.Elevation => RoutePoints?.FirstOrDefault()?.Elevation;

        string IInfoProvider.Attachment => null;

        string IInfoProvider.ExifInfo => null;

        private string hashTags;
        string IInfoProvider.HashTags => HashTags;

        #endregion

        private GpxTimeType? timeType;
        private RouteMetricsViewModel routeMetrics;
        private int? alternativeRouteIndex;
        private int numberOfDeadEndPoints;

        #region Vehicles

        private string vehicleId;
        public string VehicleId { get => vehicleId; set => SetProperty(ref vehicleId, value, "VehicleId"); }
        public bool HasVehicle => !string.IsNullOrEmpty(vehicleId);
        /// <summary>
        /// Looked up again on every read by matching `VehicleId` against the garage vehicles. It is
        /// null when no id is set or no vehicle matches.
        /// </summary>
        public VehicleViewModel Vehicle
        {
            get
            {
                if (HasVehicle)
                    return MainViewModel.Current.RoutingOptionsViewModel.GarageViewModel.Vehicles.FirstOrDefault(v => v.GUID == VehicleId);
                return null;
            }
        }
        #endregion

        #region RoutingProfiles

        private string routingProfileId;
        public string RoutingProfileId { get => routingProfileId; set => SetProperty(ref routingProfileId, value, "RoutingProfileId"); }
        /// <summary>
        /// The getter trims, but `HasHashTags` tests the raw field. A value of only spaces
        /// therefore makes `HasHashTags` true while `HashTags` returns an empty string.
        /// </summary>
        public string HashTags { get => hashTags?.Trim(); set { SetProperty(ref hashTags, value, "HashTags"); OnPropertyChanged("HasHashTags"); } }
        public bool HasHashTags => !string.IsNullOrEmpty(hashTags);
        public bool HasRoutingProfile => !string.IsNullOrEmpty(routingProfileId);
        /// <summary>
        /// Resolved on each read by GUID from the current routing profiles. It is null when no id
        /// is set or the id is not found.
        /// </summary>
        public RoutingProfileViewModel RoutingProfile
        {
            get
            {
                if (HasRoutingProfile)
                    return MainViewModel.Current.RoutingOptionsViewModel.RoutingProfilesViewModel.RoutingProfiles.FirstOrDefault(p => p.GUID == RoutingProfileId);
                return null;
            }
        }

        #endregion

        private string gpxSourceFilePath;
        public string GpxSourceFilePath { get => gpxSourceFilePath; set => SetProperty(ref gpxSourceFilePath, value, "GpxSourceFilePath"); }

        public GpxMetadata Metadata { get; }

        private int versionNumber;
        public int VersionNumber { get => versionNumber; set => SetProperty(ref versionNumber, value, "VersionNumber"); }

        public string GUID { get; }

        private ObservableCollection<EditGpxRoutePointViewModel> routePoints;
        public ObservableCollection<EditGpxRoutePointViewModel> RoutePoints
        {
            get
            {
                // The handler is subscribed only when the collection is created, so it is attached
                // exactly once per instance.
                if (routePoints == null)
                {
                    routePoints = new ObservableCollection<EditGpxRoutePointViewModel>();
                    routePoints.CollectionChanged += RoutePoints_CollectionChanged;
                }
                EnsureHydrated();
                return routePoints;
            }
        }

        private bool isBulkUpdating;

        /// <summary>
        /// Saves the previous flag so calls can be nested. For example, an inner call restores true
        /// and skips the refresh, and only the outermost call restores false and refreshes once.
        /// The `finally` block makes this refresh and restore happen even if the action throws.
        /// </summary>
        internal void RunBulkUpdate(Action aktion)
        {
            bool vorhin = isBulkUpdating;
            isBulkUpdating = true;
            try
            {
                aktion();
            }
            finally
            {
                isBulkUpdating = vorhin;
                if (!isBulkUpdating)
                    RefreshRoutePointsAndArrival();
            }
        }

        /// <summary>
        /// Refreshes each point from a copy of the list, then raises change notifications for the
        /// arrival and alternatives properties that depend on the points.
        /// </summary>
        private void RefreshRoutePointsAndArrival()
        {
            if (routePoints != null && routePoints.Count > 0)
                routePoints.ToList().ForEach(p => p.Refresh());
            OnPropertyChanged("Arrival");
            OnPropertyChanged("ArrivalDisplayText");
            OnPropertyChanged("HasAlternatives");
            OnPropertyChanged("AlternativeRoutesCount");
        }

        /// <summary>
        /// Skips the refresh during a bulk update, because `RunBulkUpdate` performs it once when
        /// the outermost call ends.
        /// </summary>
        private void RoutePoints_CollectionChanged(
            object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (isBulkUpdating)
                return;
            RefreshRoutePointsAndArrival();
        }

        private EditGpxRoutePointViewModel selectedRoutePoint;
        public EditGpxRoutePointViewModel SelectedRoutePoint
        {
            get => selectedRoutePoint;
            set
            {
                SetProperty(ref selectedRoutePoint, value, "SelectedRoutePoint");
                OnPropertyChanged("HasSelectedRoutePoint");
            }
        }

        public bool HasSelectedRoutePoint => SelectedRoutePoint != null;

        /// <summary>
        /// Returns null when no waypoint has a calculated route, or when every calculated route is
        /// empty. Otherwise it returns the calculated points of all segments concatenated in
        /// waypoint order, as a materialised list.
        /// </summary>
        public IEnumerable<GpxRoutePoint> CalculatedPoints
        {
            get
            {
                if (!RoutePoints.Any(p => p.HasCalculatedRoute))
                    return null;
                var calculatedRoutes = RoutePoints.Where(p => p.HasCalculatedRoute).Select(r => r.CurrentCalculatedRoute);
                if (!calculatedRoutes.Any(r => r.RoutePoints.Any()))
                    return null;
                return RoutePoints.Where(p => p.HasCalculatedRoute)
                    .Select(r => r.CurrentCalculatedRoute)
                    .SelectMany(r => r.RoutePoints)
                    .ToList();
            }
        }

        public bool HasCalculatedPoints
        {
            get
            {
                if (IsHeaderOnly)
                    return header != null && header.HasCalculatedPoints;
                // A waypoint counts only if its calculated route has a non-null, non-empty point
                // list, which is stricter than checking `HasCalculatedRoute` alone.
                return RoutePoints.Any(p => p.HasCalculatedRoute
                    && p.CurrentCalculatedRoute.RoutePoints != null
                    && p.CurrentCalculatedRoute.RoutePoints.Any());
            }
        }

        public bool HasElevationData
        {
            get
            {
                if (IsHeaderOnly)
                    return header != null && header.HasElevationData;
                // Elevation counts only if it has a value, passes `IsValid()` and is above zero,
                // so an elevation of exactly 0 is treated as no data.
                if (HasCalculatedPoints)
                    return CalculatedPoints.Any(p => p.Elevation.HasValue && p.Elevation.Value.IsValid() && p.Elevation.Value > 0d);
                return false;
            }
        }

        public bool HasMissingElevationData
        {
            get
            {
                if (IsHeaderOnly)
                    return header != null && header.HasCalculatedPoints && !header.HasElevationData;
                // True as soon as any calculated point has no elevation value. Zero or invalid
                // values do not count as missing here.
                if (HasCalculatedPoints)
                    return CalculatedPoints.Any(p => !p.Elevation.HasValue);
                return false;
            }
        }

        public static void ClearSelection(ObservableCollection<RouteViewModel> routes)
        {
            foreach (var route in routes.Where(r => r.IsSelected))
                route.IsSelected = false;
        }

        public static void SelectRoutes(List<RouteViewModel> routes, bool isSelected = true)
        {
            foreach (var route in routes)
                route.IsSelected = isSelected;
        }

        public static void UpdateIdentifiers(List<RouteViewModel> routes)
        {
            foreach (var route in routes)
                route.UpdateIdentifier();
        }

        /// <summary>
        /// Gives one more than the largest existing id, or 0 for null or empty input. For example,
        /// ids 0, 3 and 1 give 4.
        /// </summary>
        public static int GetNextSortingId(IEnumerable<RouteViewModel> routes)
        {
            if (routes == null || !routes.Any())
                return 0;
            return routes.Max(r => r.SortingId) + 1;
        }

        public MainViewModel MainViewModel => MainViewModel.Current;

        /// <summary>
        /// The route colour always follows `SortingId`. A header-only route returns before reading
        /// `RoutePoints`, so it is not hydrated just to recolour it.
        /// </summary>
        public void RefreshColors()
        {
            Color = ColorHelper.GetColor(SortingId);
            if (IsHeaderOnly) return;
            if (RoutePoints != null && RoutePoints.Any())
            {
                int index = 0;
                foreach (var routepoint in RoutePoints)
                {
                    // Each point's colour depends on its position in the route, and an existing
                    // pushpin gets a new brush so the map shows the new colour.
                    routepoint.Color = routepoint.ErmittleAnzeigefarbe(index++, this);
                    if (routepoint.Pushpin != null)
                        routepoint.Pushpin.Background = new SolidColorBrush(routepoint.Color);
                }
            }
        }

        public void ClearSelection()
        {
            foreach (var point in RoutePoints.Where(p => p.IsSelected))
                point.IsSelected = false;
        }

        /// <summary>
        /// Always puts the point at the front. When renumbering is requested, it only reassigns
        /// numbers starting at 1 and does not rename points the way `RenumberRoutepoints` does.
        /// </summary>
        public void InsertRoutePoint(EditGpxRoutePointViewModel routePoint, bool isSelected, bool isReNumberRoutePoints)
        {
            if (RoutePoints.Count == 0)
                RoutePoints.Add(routePoint);
            else
                RoutePoints.Insert(0, routePoint);

            if (isSelected)
            {
                ClearSelection();
                routePoint.IsSelected = true;
            }

            if (isReNumberRoutePoints)
            {
                int number = 1;
                foreach (var point in RoutePoints)
                {
                    point.Number = number;
                    number++;
                }
            }
        }

        public void InsertPoint(EditGpxRoutePointViewModel routePoint, bool isSelected, bool isReNumberRoutePoints)
        {
            // With zero or one point the new one is appended, and with two points it goes between
            // start and end. Larger routes choose a position by distance.
            if (RoutePoints.Count <= 1)
            {
                RoutePoints.Add(routePoint);
            }
            else if (RoutePoints.Count == 2)
            {
                RoutePoints.Insert(1, routePoint);
            }
            else
            {
                GpxRoutePoint nearestPoint = null;
                // The calculated geometry is used only when every non-last waypoint has a
                // calculated route. Otherwise the code falls back to straight distances between
                // waypoints.
                if (!RoutePoints.Any(p => p.IsLast == false && p.CurrentCalculatedRoute == null))
                {
                    nearestPoint = GpxPointHelper.TryGetNearestRoutePoint(routePoint.RoutePoint, CalculatedPoints?.ToList());
                    if (nearestPoint != null)
                    {
                        // The new point follows the waypoint whose segment contains the nearest
                        // calculated point. If no point is found, it goes before the end.
                        var segmentStart = RoutePoints.FirstOrDefault(p => p.HasCalculatedRoute && p.CurrentCalculatedRoute.RoutePoints.Contains(nearestPoint));
                        // If no segment contains the nearest point, `IndexOf` returns -1 and the
                        // insert goes to index 0.
                        int segmentIndex = RoutePoints.IndexOf(segmentStart);
                        RoutePoints.Insert(segmentIndex + 1, routePoint);
                    }
                    else
                    {
                        RoutePoints.Insert(RoutePoints.Count - 1, routePoint);
                    }
                }
                else
                {
                    // Maps each waypoint's index to its distance from the new point.
                    var distances = new Dictionary<int, double>();
                    var points = RoutePoints.ToList();
                    foreach (var point in points)
                        distances.Add(points.IndexOf(point), Math.Abs(point.GetDistanceFrom(routePoint)));

                    // `OrderBy` is stable, so when distances tie the earliest index wins.
                    int nearestIndex = distances.OrderBy(d => d.Value).First().Key;
                    // Nearest to the start means the point goes right after the start. Nearest to
                    // the end means it goes right before the end, so neither endpoint moves.
                    if (nearestIndex == 0)
                    {
                        RoutePoints.Insert(1, routePoint);
                    }
                    else if (nearestIndex == distances.Count - 1)
                    {
                        RoutePoints.Insert(nearestIndex, routePoint);
                    }
                    else
                    {
                        var nearest = points.ElementAt(nearestIndex);
                        var previous = points.GetPrevious(nearest);
                        double distanceToNearest = previous.GetDistanceFrom(nearest);
                        double distanceToNew = previous.GetDistanceFrom(routePoint);
                        // If the new point is closer to the previous waypoint than the nearest
                        // waypoint is, it goes before the nearest waypoint, otherwise after it.
                        // For example, previous at 0 km, nearest at 5 km and new at 3 km means it
                        // is inserted at `nearestIndex`.
                        if (distanceToNearest > distanceToNew)
                            RoutePoints.Insert(nearestIndex, routePoint);
                        else
                            RoutePoints.Insert(nearestIndex + 1, routePoint);
                    }
                }
            }

            if (isSelected)
            {
                ClearSelection();
                routePoint.IsSelected = true;
            }

            if (isReNumberRoutePoints)
                RenumberRoutepoints();

            // The new point takes the routing profile of the point before it, if that point has
            // one.
            var previousPoint = RoutePoints.GetPrevious(routePoint);
            if (previousPoint != null && previousPoint.RoutingProfile != null)
                routePoint.RoutingProfile = previousPoint.RoutingProfile;
        }

        public void RemoveZeroDistancePoints()
        {
            // Removes waypoints whose calculated segment is shorter than 0.001 in the units of
            // `TotalDistance`. Points without a calculated route are kept.
            var zeroDistancePoints = RoutePoints.Where(p => p.HasCalculatedRoute && p.CurrentCalculatedRoute.TotalDistance < 0.001).ToList();
            if (zeroDistancePoints != null && zeroDistancePoints.Count > 0)
            {
                foreach (var point in zeroDistancePoints)
                    RoutePoints.Remove(point);
            }
        }

        public void SortRoutePointsByDistanceFromStart()
        {
            // `First()` throws on an empty route. The start is fixed, and the rest are ordered by
            // straight distance from it, not along the route.
            var start = RoutePoints.First();
            var sorted = RoutePoints.Skip(1).OrderBy(p => p.RoutePoint.GetDistanceFrom(start.RoutePoint)).ToList();
            // `Clear` and each `Add` raise collection events, so outside `RunBulkUpdate` every
            // step triggers a full refresh.
            RoutePoints.Clear();
            RoutePoints.Add(start);
            foreach (var point in sorted)
                RoutePoints.Add(point);
            RenumberRoutepoints();
        }

        public void RenumberRoutepoints()
        {
            int number = 1;
            foreach (var point in RoutePoints)
            {
                point.Number = number;
                // Only unnamed points, or points whose names carry the automatic waypoint prefix,
                // are renamed, and only when the setting allows it. For example, the third point
                // named "<waypoint text>: 7" becomes "<waypoint text>: 3".
                if (string.IsNullOrEmpty(point.Name) || point.Name.StartsWith(Resources.Text_WayPoint + ": "))
                {
                    if (Settings.Default.IsRenameRoutePointsAutomaticallyEnabled)
                        point.Name = string.Format("{0}: {1}", Resources.Text_WayPoint, number);
                }
                point.Color = point.ErmittleAnzeigefarbe(number - 1, this);
                number++;
            }
        }

        /// <summary>
        /// Creates a fresh GUID and reads `MainViewModel.Current` without a null check, unlike the
        /// GUID overload below, which tolerates a missing main view model.
        /// </summary>
        public RouteViewModel()
        {
            GUID = System.Guid.NewGuid().ToString();
            HashTags = MainViewModel.Current.HashTagFilter;
        }

        public RouteViewModel(string guid)
        {
            GUID = guid;
            HashTags = MainViewModel.Current?.HashTagFilter;
        }

        /// <summary>
        /// Chains to the full constructor with sorting id 0 and no file name, creator or colour.
        /// </summary>
        public RouteViewModel(GpxRoute route)
            : this(0, route, null, null)
        {
        }

        public RouteViewModel(int sortingId, GpxRoute gpxRoute, string filename = null, string creator = null, Color? color = null)
        {
            GUID = System.Guid.NewGuid().ToString();
            SortingId = sortingId;
            // An explicit colour wins. Otherwise the colour is derived from the sorting id,
            // matching what `RefreshColors` assigns later.
            if (color != null)
                Color = color.Value;
            else
                Color = ColorHelper.GetColor(sortingId);
            GpxSourceFilePath = filename;
            // Runs last, after the GUID, sorting id, colour and source path are set.
            InitializeFromGpxRoute(gpxRoute, creator);
        }
    }
}
