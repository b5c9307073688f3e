/*
 * Backs a location search dialog over a WPF map. Typed text or "latitude, longitude" input is
 * resolved into a list of candidate places, one of which is shown as a single pushpin and can be
 * written back into a route point. Three constructors cover editing a point of a route, searching
 * by name from a given spot, and opening at a fixed coordinate. Map clicks or taps, previous/next
 * navigation and the search commands all feed CurrentLocation and the Locations list, and
 * UpdateMap redraws the pin from them. Changed route points are collected once each in
 * ModifiedRoutePoints; accepting raises OnRequestClose and cancelling raises OnRequestCancel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Device.Location;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Maps.MapControl.WPF;
using Microsoft.Win32;
using DorsaTia.Core.Gpx;
using Settings = DorsaTia.Properties.Settings;
using DorsaTia.Commands;
using DorsaTia.Models;
using DorsaTia.Routing;
using DorsaTia.Extensions;
using DorsaTia.MapTileSystem;
using DorsaTia.CustomControls;
using static DorsaTia.Core.Maps.MapModeEnum;

namespace DorsaTia.ViewModels
{
    public class LocationSearchViewModel : ViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Any of these characters anywhere in SearchParameters makes Validate return an error,
        /// which stops the search; e.g. "Main St #5" is rejected because of '#'.
        /// </summary>
        private static string ReservedCharacters { get; } = "!*;:@&=+$/?%#";

        public Action CloseAction { get; set; }
        private ObservableCollection<BingMapsRESTToolkit.Location> locations;
        private bool isCreateNewRoute;
        private bool hasSearchResults;
        private List<EditGpxRoutePointViewModel> modifiedRoutePoints;
        private BingMapsRESTToolkit.Location selectedLocation;
        private bool isAutoSearchEnabled;
        private string waterMarkText;
        private Microsoft.Maps.MapControl.WPF.Location currentLocation;
        private string searchParameters;
        private string routePointDisplayText;
        private string routePointLocationDisplayText;
        private EditGpxRoutePointViewModel routePoint;
        private ICommand onMapMouseLeftButtonDownCommand;
        private ICommand onMapMouseLeftButtonCommand;
        private ICommand onMapTouchDownCommand;
        private ICommand onMapTouchUpCommand;
        private ICommand previousRoutePointCommand;
        private ICommand nextRoutePointCommand;
        private ICommand closeDialogCommand;
        private ICommand cancelDialogCommand;
        private ICommand acceptSearchResultCommand;
        private ICommand startLocationSearchExCommand;
        private ICommand clearSearchCommand;
        private ICommand startLocationSearchCommand;
        private ICommand refreshCenterCommand;
        private ICommand updateWayPointCommand;
        private ICommand confirmWayPointCommand;

        // Validation related properties.
        private bool HasValidationErrors => Validate(nameof(SearchParameters)) != null;

        /// <summary>
        /// IDataErrorInfo object-level error is always null, so only the per-property errors from
        /// the indexer below reach the bindings.
        /// </summary>
        public string Error { get { return null; } }

        /// <summary>
        /// Binding validation calls this per property name. Only SearchParameters is checked, and
        /// every other name yields null, meaning no error.
        /// </summary>
        public string this[string columnName] { get { return Validate(columnName); } }

        /// <summary>
        /// Returns null for valid input. Null or empty search text also counts as valid here; the
        /// search command guards that case separately.
        /// </summary>
        private string Validate(string propertyName)
        {
            string error = null;

            if (propertyName == "SearchParameters")
            {
                if (!string.IsNullOrEmpty(SearchParameters))
                {
                    // A single forbidden character is enough, tested as plain membership in
                    // ReservedCharacters.
                    if (SearchParameters.ToList().Any(c => ReservedCharacters.Contains(c)))
                    {
                        error = "Search parameters not valid";
                    }
                }
            }

            return error;
        }

        private CustomMap MapControl { get; }

        /// <summary>
        /// One watcher per instance, with default accuracy. Only SetInitialRoutePoint starts it,
        /// and SetCurrentLocation(null) reads its position only when it reports Ready with
        /// permission granted.
        /// </summary>
        private GeoCoordinateWatcher GeoCoordinateWatcher { get; } = new GeoCoordinateWatcher(GeoPositionAccuracy.Default);

        /// <summary>
        /// Created lazily with the change handler attached, so HasSearchResults follows the count
        /// from the first access on. Clear raises a reset and drops it back to false.
        /// </summary>
        public ObservableCollection<BingMapsRESTToolkit.Location> Locations
        {
            get
            {
                if (locations == null)
                {
                    locations = new ObservableCollection<BingMapsRESTToolkit.Location>();
                    locations.CollectionChanged += Locations_CollectionChanged;
                }

                return locations;
            }
        }

        /// <summary>
        /// Runs after every add, remove or clear, keeping HasSearchResults equal to Count &gt; 0.
        /// </summary>
        private void Locations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            HasSearchResults = Locations.Count > 0;
        }

        public bool IsCreateNewRoute
        {
            get => isCreateNewRoute;
            set => SetProperty(ref isCreateNewRoute, value, nameof(IsCreateNewRoute));
        }

        public bool HasSearchResults
        {
            get => hasSearchResults;
            set => SetProperty(ref hasSearchResults, value, nameof(HasSearchResults));
        }

        /// <summary>
        /// Collects the route points this dialog changed. Each entry appears once, because every
        /// add is guarded by Contains.
        /// </summary>
        public List<EditGpxRoutePointViewModel> ModifiedRoutePoints
        {
            get
            {
                if (modifiedRoutePoints == null)
                {
                    modifiedRoutePoints = new();
                }

                return modifiedRoutePoints;
            }
        }

        /// <summary>
        /// Moves the point to a picked map position and records it. A null point is ignored, so the
        /// menu-driven dialogs without a route point record nothing.
        /// </summary>
        private void UpdateModifiedRoutePoints(EditGpxRoutePointViewModel routePoint, Microsoft.Maps.MapControl.WPF.Location location)
        {
            if (routePoint != null)
            {
                routePoint.UpdateLocation(location);
                if (!ModifiedRoutePoints.Contains(routePoint))
                {
                    ModifiedRoutePoints.Add(routePoint);
                }
            }
        }

        /// <summary>
        /// Changing it moves CurrentLocation and the pin through OnPropertyChanged.
        /// </summary>
        public BingMapsRESTToolkit.Location SelectedLocation
        {
            get => selectedLocation;
            set => SetProperty(ref selectedLocation, value, nameof(SelectedLocation));
        }

        public bool IsAutoSearchEnabled
        {
            get
            {
                return isAutoSearchEnabled;
            }
            set
            {
                SetProperty(ref isAutoSearchEnabled, value, nameof(IsAutoSearchEnabled));
            }
        }

        public string WaterMarkText
        {
            get => waterMarkText;
            set => SetProperty(ref waterMarkText, value, nameof(WaterMarkText));
        }

        /// <summary>
        /// Setting it does not redraw by itself; callers follow with UpdateMap or go through
        /// SetCurrentLocation.
        /// </summary>
        public Microsoft.Maps.MapControl.WPF.Location CurrentLocation
        {
            get => currentLocation;
            set => SetProperty(ref currentLocation, value, nameof(CurrentLocation));
        }

        /// <summary>
        /// Bound to the search box and validated through the indexer; OnPropertyChanged reacts when
        /// it becomes empty.
        /// </summary>
        public string SearchParameters
        {
            get => searchParameters;
            set => SetProperty(ref searchParameters, value, nameof(SearchParameters));
        }

        public string RoutePointDisplayText
        {
            get => routePointDisplayText;
            set => SetProperty(ref routePointDisplayText, value, nameof(RoutePointDisplayText));
        }

        public string RoutePointLocationDisplayText
        {
            get => routePointLocationDisplayText;
            set => SetProperty(ref routePointLocationDisplayText, value, nameof(RoutePointLocationDisplayText));
        }

        public EditGpxRoutePointViewModel RoutePoint
        {
            get => routePoint;
            set => SetProperty(ref routePoint, value, nameof(RoutePoint));
        }

        /// <summary>
        /// Unanchored, and the letter class allows zero letters, so it matches any name containing
        /// ": ", e.g. "Waypoint: 3" or "Stop: Berlin". Such names count as placeholders and are
        /// never copied into SearchParameters, where the reserved ':' would fail validation.
        /// </summary>
        private Regex DefaultWayPointNameRegEx = new(@"[a-zA-Z]*: ");// match "Waypoint: "

        private RouteViewModel Route { get; }

        /// <summary>
        /// Starts as HereStandard. SetMapMode overwrites it, and in the free edition it stays
        /// OpenStreetMap whatever mode is requested.
        /// </summary>
        private MapModeEnum MapMode { get; set; } = HereStandard;

        public event EventHandler OnRequestClose;
        public event EventHandler OnRequestCancel;

        /// <summary>
        /// Entry point for editing a route point. An exception in any step is only traced, leaving
        /// the instance partly set up.
        /// </summary>
        public LocationSearchViewModel(CustomMap mapControl, EditGpxRoutePointViewModel routePoint, RouteViewModel route, string searchParameters)
        {
            MapControl = mapControl;
            Route = route;

            try
            {
                // Set Location of routePoint to empty, because it shall always be the result of this search dialog
                routePoint.LocationOld = null;
                routePoint.LocationNew = null;

                // The map mode comes from the stored setting; SetMapMode writes it back only when
                // it differs.
                var mapMode = (MapModeEnum)Settings.Default.LocationSearchMapMode;
                SetMapMode(mapMode);

                // When the change is reported, OnPropertyChanged saves this same value back to
                // settings.
                IsAutoSearchEnabled = Settings.Default.IsLocationAutoSearchEnabled;

                // Must come before the next two calls. SetInitialRoutePoint reads the routePoint
                // field for its name check, and ProcessRoutePoint and UpdateMap use RoutePoint.
                RoutePoint = routePoint;
                SetInitialRoutePoint();
                ProcessRoutePoint(RoutePoint, searchParameters);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"Construction of LocationSearchViewModel failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Entry point for a named search from a menu. No route or route point is attached, so
        /// results only fill Locations and place the pin.
        /// </summary>
        public LocationSearchViewModel(CustomMap mapControl, string locationName, Microsoft.Maps.MapControl.WPF.Location location)
        {
            MapControl = mapControl;

            try
            {
                var mapMode = (MapModeEnum)Settings.Default.LocationSearchMapMode;
                SetMapMode(mapMode);

                // Forced on here, whatever the stored preference is.
                IsAutoSearchEnabled = true;

                // Centers at zoom 10 only for a usable, non-default coordinate; otherwise the map
                // keeps its view.
                if (location.IsValid() && !location.IsDefault())
                {
                    MapControl.Center = location;
                    MapControl.ZoomLevel = 10;
                }

                if (!string.IsNullOrEmpty(locationName))
                {
                    SearchParameters = locationName;
                    // The search is async void, so the constructor returns before results arrive
                    // and Locations fills in later.
                    ExecuteStartLocationSearchCommand();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"Construction of LocationSearchViewModel failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Opens at a fixed coordinate without searching. CurrentLocation is set but UpdateMap is
        /// not called, so no pushpin appears until a later click, search or selection.
        /// </summary>
        public LocationSearchViewModel(CustomMap mapControl, Microsoft.Maps.MapControl.WPF.Location location)
        {
            MapControl = mapControl;

            try
            {
                var mapMode = (MapModeEnum)Settings.Default.LocationSearchMapMode;
                SetMapMode(mapMode);

                IsAutoSearchEnabled = Settings.Default.IsLocationAutoSearchEnabled;
                SearchParameters = location.ToFormattedString();
                CurrentLocation = location;
                mapControl.Center = location;
                // Closer zoom (15) than the named search (10) or the default-location fallback
                // (4).
                mapControl.ZoomLevel = 15;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"Construction of LocationSearchViewModel failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Picks the starting map view before the route point is processed, and changes nothing
        /// without a route. With location services off, it only centers when the route has exactly
        /// one point and that point has no name. With them on, it waits for a position and falls
        /// back to MyLocation, or to the culture default at zoom 4, when none is usable.
        /// </summary>
        private void SetInitialRoutePoint()
        {
            if (Route == null)
            {
                return;
            }

            if (!Settings.Default.IsLocationServicesEnabled)
            {
                if (Route.RoutePoints.Count == 1 && string.IsNullOrEmpty(routePoint.Name))
                {
                    // Uses MyLocation unless it is missing or equal to the culture default; in
                    // that case the default is shown, zoomed out to 4.
                    if (MainViewModel.Current.MyLocation != null && MainViewModel.Current.MyLocation != Models.UiCulture.DefaultLocation)
                    {
                        MapControl.Center = MainViewModel.Current.MyLocation;
                    }
                    else
                    {
                        MapControl.Center = Models.UiCulture.DefaultLocation;
                        MapControl.ZoomLevel = 4;
                    }
                }
            }
            else
            {
                // Blocks the calling thread. TryStart waits up to 3 s, then the loop polls every
                // 100 ms. retryCount is tested after post-decrement, so the values 20 down to 0
                // give 21 sleeps, about 2.1 s more, before giving up.
                if (GeoCoordinateWatcher.Status == GeoPositionStatus.NoData)
                {
                    var retryCount = 20;
                    GeoCoordinateWatcher.TryStart(false, TimeSpan.FromSeconds(3));
                    while (GeoCoordinateWatcher.Status != GeoPositionStatus.Ready)
                    {
                        Thread.Sleep(100);
                        if (retryCount-- <= 0)
                        {
                            break;
                        }
                    }
                }

                // With a ready, permitted position nothing is centered here. ProcessRoutePoint
                // later uses that position through SetCurrentLocation(null) when the point has no
                // valid location.
                if (GeoCoordinateWatcher.Status != GeoPositionStatus.Ready || !GeoCoordinateWatcher.Permission.Equals(GeoPositionPermission.Granted))
                {
                    if (MainViewModel.GetMainWindow()?.DataContext?.MyLocation != null)
                    {
                        MapControl.Center = MainViewModel.Current.MyLocation;
                    }
                    else
                    {
                        MapControl.Center = Models.UiCulture.DefaultLocation;
                        MapControl.ZoomLevel = 4;
                    }
                }
            }
        }

        /// <summary>
        /// Fills the display texts, the current location and the search text from a route point.
        /// SearchParameters is chosen in priority order: explicit text, then a real
        /// (non-placeholder) name, then the point's coordinates. For a route with none of these,
        /// the text stays as it was and the view centers on the previous point at zoom 12. Every
        /// '/' is stripped, because it is a reserved character.
        /// </summary>
        private void ProcessRoutePoint(EditGpxRoutePointViewModel routePoint, string searchParameters = null)
        {
            RoutePointLocationDisplayText = routePoint.Location?.GetDisplayText();

            // A missing or placeholder name shows only the watermark text, while "Hotel Adler"
            // gives "<watermark> - Hotel Adler".
            if (string.IsNullOrEmpty(routePoint.Name) || DefaultWayPointNameRegEx.IsMatch(routePoint.Name))
            {
                RoutePointDisplayText = routePoint.WaterMarkDisplayText;
            }
            else
            {
                RoutePointDisplayText = routePoint.WaterMarkDisplayText + " - " + routePoint.Name;
            }

            if (!string.IsNullOrEmpty(RoutePointDisplayText) && RoutePointDisplayText.Contains("/"))
            {
                RoutePointDisplayText = RoutePointDisplayText.Replace("/", "");
            }

            // A valid point location becomes CurrentLocation; otherwise SetCurrentLocation(null)
            // tries the device position.
            if (routePoint != null && routePoint.Location.IsValid(1e-07, 1e-07))
            {
                CurrentLocation = routePoint.Location;
            }
            else
            {
                SetCurrentLocation(null);
            }

            if (!string.IsNullOrEmpty(searchParameters))
            {
                SearchParameters = searchParameters;
            }
            else if (!string.IsNullOrEmpty(routePoint.Name) && !DefaultWayPointNameRegEx.IsMatch(routePoint.Name))
            {
                SearchParameters = routePoint.Name;
            }
            else if (routePoint != null && routePoint.Location != null && routePoint.Location.IsValid(1e-07, 1e-07))
            {
                // "0,0.000000" keeps six decimals and at least two integer digits. Its group
                // separator cannot appear, because coordinates stay at or below 180. For example,
                // 8.5 and -3.25 give "08.500000, -03.250000", which the search command parses back
                // by splitting on ','.
                SearchParameters = routePoint.Location.Latitude.ToString("0,0.000000", CultureInfo.InvariantCulture) + ", " + routePoint.Location.Longitude.ToString("0,0.000000", CultureInfo.InvariantCulture);

            }
            else if (Route != null && Route.RoutePoints.Count > 0)
            {
                // When GetPrevious returns a point, the view centers on it; SearchParameters keeps
                // its earlier value.
                var wayPointBefore = Route.RoutePoints.GetPrevious(routePoint);
                if (wayPointBefore != null)
                {
                    MapControl.Center = wayPointBefore.Location;
                    MapControl.ZoomLevel = 12;
                }
            }

            else
            {
                // Reached only without a route or with an empty one, and assigns the null or empty
                // argument, which clears the search text.
                SearchParameters = searchParameters;
            }

            if (!string.IsNullOrEmpty(SearchParameters) && SearchParameters.Contains("/"))
            {
                SearchParameters = SearchParameters.Replace("/", "");
            }
        }

        /// <summary>
        /// Adds side effects to property changes. Emptying the search text shows the watermark and
        /// drops all results, a new SelectedLocation moves the pin and map, and toggling
        /// auto-search saves the choice at once. The base call still raises the notification for
        /// every name.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(SearchParameters))
            {
                if (string.IsNullOrEmpty(SearchParameters))
                {
                    WaterMarkText = $" {Properties.Resources.Text_EnterLocationHere}";
                    Locations.Clear();
                }
                else
                {
                    WaterMarkText = null;
                }
            }

            if (propertyName == nameof(SelectedLocation))
            {
                SetCurrentLocation(SelectedLocation);
            }

            if (propertyName == nameof(IsAutoSearchEnabled))
            {
                Settings.Default.IsLocationAutoSearchEnabled = IsAutoSearchEnabled;
                Settings.Default.Save();
            }

            base.OnPropertyChanged(propertyName);
        }

        public ICommand OnMapMouseLeftButtonDownCommand
        {
            get
            {
                return onMapMouseLeftButtonDownCommand ?? (onMapMouseLeftButtonDownCommand = new CommandHandler(args => OnMapMouseLeftButtonDown((MouseButtonEventArgs)args),
                           () => true));
            }
        }

        /// <summary>
        /// Shared by the mouse and touch handlers: set on press, compared and cleared on release.
        /// Null means no press is pending.
        /// </summary>
        private Point? MousePosition { get; set; }

        /// <summary>
        /// Only stores the press position; the release handler decides whether it was a click.
        /// </summary>
        private void OnMapMouseLeftButtonDown(MouseButtonEventArgs args)
        {
            MousePosition = args.GetPosition(MapControl);
        }

        public ICommand OnMapMouseLeftButtonCommand
        {
            get
            {
                return onMapMouseLeftButtonCommand ?? (onMapMouseLeftButtonCommand = new CommandHandler(args => OnMapMouseLeftButton((MouseButtonEventArgs)args),
                           () => true));
            }
        }

        /// <summary>
        /// Exact equality is required, so moving by even one pixel, or releasing without a recorded
        /// press (null), cancels. Only clicks whose original source is the map itself count, not
        /// clicks on pushpins or other children. The clicked point becomes CurrentLocation and the
        /// search text. With auto-search on, a coordinate search runs; otherwise the route point is
        /// moved there at once.
        /// </summary>
        public void OnMapMouseLeftButton(MouseButtonEventArgs args)
        {
            if (MousePosition != args.GetPosition(MapControl))
            {
                MousePosition = null;
                return;
            }

            MousePosition = null;

            if (args.OriginalSource.GetType().Equals(typeof(CustomMap)))
            {
                var location = MapControl.ViewportPointToLocation(args.GetPosition(MapControl));
                if (location != null)
                {
                    // Old results are cleared first, so they cannot be accepted for the new spot.
                    Locations.Clear();
                    CurrentLocation = location;
                    UpdateMap();
                    // Same coordinate format as ProcessRoutePoint, so the search command can parse
                    // it back.
                    SearchParameters = location.Latitude.ToString("0,0.000000", CultureInfo.InvariantCulture) + ", " + location.Longitude.ToString("0,0.000000", CultureInfo.InvariantCulture);
                    if (IsAutoSearchEnabled)
                    {
                        ExecuteStartLocationSearchCommand();
                    }
                    else
                    {
                        UpdateModifiedRoutePoints(RoutePoint, CurrentLocation);
                    }
                }
            }
        }

        public ICommand OnMapTouchDownCommand
        {
            get
            {
                return onMapTouchDownCommand ?? (onMapTouchDownCommand = new CommandHandler(args => OnMapTouchDown((TouchEventArgs)args),
                           () => true));
            }
        }

        /// <summary>
        /// Touch counterpart of the mouse press. If GetTouchPoint throws, the failure is traced and
        /// no press is recorded.
        /// </summary>
        private void OnMapTouchDown(TouchEventArgs args)
        {
            try
            {
                MousePosition = args.GetTouchPoint(MapControl).Position;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OnMapTouchDown failed: {ex}", "Error");
            }
        }

        public ICommand OnMapTouchUpCommand
        {
            get
            {
                return onMapTouchUpCommand ?? (onMapTouchUpCommand = new CommandHandler(args => OnMapTouchUp((TouchEventArgs)args),
                           () => true));
            }
        }

        /// <summary>
        /// Mirrors OnMapMouseLeftButton for touch, with the same position check, source check and
        /// updates of location, search text and route point.
        /// </summary>
        private void OnMapTouchUp(TouchEventArgs args)
        {
            try
            {
                if (MousePosition != args.GetTouchPoint(MapControl).Position)
                {
                    MousePosition = null;
                    return;
                }

                MousePosition = null;

                if (args.OriginalSource.GetType().Equals(typeof(CustomMap)))
                {
                    var location = MapControl.ViewportPointToLocation(args.GetTouchPoint(MapControl).Position);
                    if (location != null)
                    {
                        Locations.Clear();
                        CurrentLocation = location;
                        UpdateMap();

                        SearchParameters = location.Latitude.ToString("0,0.000000", CultureInfo.InvariantCulture) + ", " + location.Longitude.ToString("0,0.000000", CultureInfo.InvariantCulture);

                        if (IsAutoSearchEnabled)
                        {
                            ExecuteStartLocationSearchCommand();
                        }
                        else
                        {
                            UpdateModifiedRoutePoints(RoutePoint, CurrentLocation);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OnMapTouchLeave failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Enabled only for a route with at least two points.
        /// </summary>
        public ICommand PreviousRoutePointCommand => previousRoutePointCommand ?? (previousRoutePointCommand = new CommandHandler(() => ExecutePreviousRoutePointCommand(), () => Route != null && Route.RoutePoints != null && Route.RoutePoints.Count > 1));

        /// <summary>
        /// Switches editing to the previous route point and does nothing when GetPrevious returns
        /// null. Results are cleared before ProcessRoutePoint sets the new text. Auto-search then
        /// starts without being awaited, so UpdateMap first draws the pin with the new point's
        /// number and color, and the arriving results redraw it again.
        /// </summary>
        private void ExecutePreviousRoutePointCommand()
        {
            try
            {
                var previousRoutePoint = Route.RoutePoints.GetPrevious(RoutePoint);
                if (previousRoutePoint != null)
                {
                    Locations.Clear();
                    RoutePoint = previousRoutePoint;
                    ProcessRoutePoint(RoutePoint);

                    if (IsAutoSearchEnabled)
                    {
                        ExecuteStartLocationSearchCommand();
                    }

                    UpdateMap();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(LocationSearchViewModel)}.{nameof(ExecutePreviousRoutePointCommand)} failed: {ex}", "Error");
            }
        }

        public ICommand NextRoutePointCommand => nextRoutePointCommand ?? (nextRoutePointCommand = new CommandHandler(() => ExecuteNextRoutePointCommand(), () => Route != null && Route.RoutePoints != null && Route.RoutePoints.Count > 1));

        /// <summary>
        /// Same flow as ExecutePreviousRoutePointCommand, moving forward with GetNext.
        /// </summary>
        private void ExecuteNextRoutePointCommand()
        {
            try
            {
                var nextRoutePoint = Route.RoutePoints.GetNext(RoutePoint);
                if (nextRoutePoint != null)
                {
                    Locations.Clear();
                    RoutePoint = nextRoutePoint;
                    ProcessRoutePoint(RoutePoint);

                    if (IsAutoSearchEnabled)
                    {
                        ExecuteStartLocationSearchCommand();
                    }

                    UpdateMap();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(LocationSearchViewModel)}.{nameof(ExecuteNextRoutePointCommand)} failed: {ex}", "Error");
            }
        }

        public ICommand CloseDialogCommand => closeDialogCommand ?? (closeDialogCommand = new CommandHandler(() => ExecuteCloseDialogCommand(), () => true));

        /// <summary>
        /// Writes the outcome into the route point before asking to close. With a route and no
        /// prior changes, the point takes the selected or else the first result (name and
        /// location). With no results it takes only SelectedLocation's location, and it is recorded
        /// as modified even if nothing was applied. After earlier changes, the point takes only
        /// CurrentLocation. Without route points, the first result becomes SelectedLocation and is
        /// applied when a route point exists. If any step throws, the failure is traced and
        /// OnRequestClose is not raised.
        /// </summary>
        private void ExecuteCloseDialogCommand()
        {
            try
            {
                if (Route != null && Route.RoutePoints != null && Route.RoutePoints.Any())
                {
                    if (RoutePoint != null && ModifiedRoutePoints.Count == 0)
                    {
                        if (Locations.Count > 0)
                        {
                            var location = SelectedLocation ?? Locations.First();
                            RoutePoint.Name = location.Name;
                            RoutePoint.SetLocation(location.GetLocation());
                        }
                        else if (SelectedLocation != null)
                        {
                            RoutePoint.SetLocation(SelectedLocation.GetLocation());
                        }

                        if (!ModifiedRoutePoints.Contains(RoutePoint))
                        {
                            ModifiedRoutePoints.Add(RoutePoint);
                        }
                    }
                    else if (RoutePoint != null && CurrentLocation != null)
                    {
                        RoutePoint.SetLocation(CurrentLocation);
                    }
                }
                else // case calling dialog from menu
                {
                    SelectedLocation = Locations.FirstOrDefault();
                    if (RoutePoint != null)
                    {
                        RoutePoint.Name = SelectedLocation.Name;
                        RoutePoint.SetLocation(SelectedLocation.GetLocation());
                        if (!ModifiedRoutePoints.Contains(RoutePoint))
                        {
                            ModifiedRoutePoints.Add(RoutePoint);
                        }
                    }
                }

                OnRequestClose(this, new EventArgs());
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(LocationSearchViewModel)}.{nameof(ExecuteCloseDialogCommand)} failed: {ex}", "Error");
            }
        }

        public ICommand CancelDialogCommand => cancelDialogCommand ?? (cancelDialogCommand = new CommandHandler(() => ExecuteCancelDialogCommand(), () => true));

        /// <summary>
        /// Only raises OnRequestCancel. Route points already moved by clicks, and
        /// ModifiedRoutePoints, are left as they are.
        /// </summary>
        private void ExecuteCancelDialogCommand()
        {
            try
            {
                OnRequestCancel(this, new EventArgs());
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(LocationSearchViewModel)}.{nameof(ExecuteCancelDialogCommand)} failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Installs the map's tile layer and records the mode. The free edition always uses
        /// OpenStreetMap; otherwise MapMode takes the argument, but the layer added is the Here
        /// standard one. A layer is added only when the Children check finds none of its kind. The
        /// requested mode, not the applied one, is saved when it differs from the setting.
        /// </summary>
        private void SetMapMode(MapModeEnum mapMode)
        {
            try
            {
                if (MainViewModel.IsFreeEdition)
                {
                    MapMode = OpenStreetMap;
                    MapControl.Mode = new MercatorMode();
                    if (!MapControl.Children.OfType<MapLayerOpenStreetMap>().Any())
                    {
                        MapControl.Children.Add(new MapLayerOpenStreetMap());
                    }
                }
                else
                {
                    MapMode = mapMode;
                    MapControl.Mode = new MercatorMode();

                    if (!MapControl.Children.OfType<MapTileLayer>().Any(l => l is HereStandardTileLayer))
                    {
                        MapControl.Children.Add(new MapLayerHereStandard());
                    }
                }

                // Forces layout and a redraw so a newly added layer shows at once.
                MapControl.UpdateLayout();
                MapControl.InvalidateVisual();

                if (Settings.Default.LocationSearchMapMode != (int)mapMode)
                {
                    Settings.Default.LocationSearchMapMode = (int)mapMode;
                    Settings.Default.Save();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"{nameof(LocationSearchViewModel)}.{nameof(SetMapMode)} failed: {ex}", "Error");
            }
        }

        public ICommand AcceptSearchResultCommand => acceptSearchResultCommand ?? (acceptSearchResultCommand = new CommandHandler(() => ExecuteAcceptSearchResultCommand(), () => true));

        /// <summary>
        /// Does nothing without results. Otherwise the selected result, or the first one when none
        /// is selected, names and places the route point, which is recorded once, and closing is
        /// requested. Assigning SelectedLocation here also moves the pin through OnPropertyChanged.
        /// </summary>
        public void ExecuteAcceptSearchResultCommand()
        {
            if (Locations.Count > 0)
            {
                if (SelectedLocation == null)
                {
                    SelectedLocation = Locations.First();
                }

                RoutePoint.Name = SelectedLocation.Name;
                RoutePoint.SetLocation(SelectedLocation.GetLocation());

                if (!ModifiedRoutePoints.Contains(RoutePoint))
                {
                    ModifiedRoutePoints.Add(RoutePoint);
                }

                OnRequestClose(this, new EventArgs());
            }
        }

        public ICommand StartLocationSearchExCommand => startLocationSearchExCommand ?? (startLocationSearchExCommand = new CommandHandler(searchParameters => ExecuteStartLocationSearchExCommand((string)searchParameters), () => true));

        /// <summary>
        /// Takes the text from the command parameter and searches at once; the search stops early
        /// if the text fails validation.
        /// </summary>
        public void ExecuteStartLocationSearchExCommand(string searchParameters)
        {
            SearchParameters = searchParameters;
            ExecuteStartLocationSearchCommand();
        }

        public ICommand ClearSearchCommand => clearSearchCommand ?? (clearSearchCommand = new CommandHandler(() => ExecuteClearSearchCommand(), () => true));

        /// <summary>
        /// Setting null through the property shows the watermark and clears results.
        /// CurrentLocation is kept, so UpdateMap redraws the pin at the same spot.
        /// </summary>
        public void ExecuteClearSearchCommand()
        {
            SearchParameters = null;
            Locations.Clear();
            UpdateMap();
        }

        /// <summary>
        /// Can run only with non-empty search text.
        /// </summary>
        public ICommand StartLocationSearchCommand => startLocationSearchCommand ?? (startLocationSearchCommand = new CommandHandler(() => ExecuteStartLocationSearchCommand(), () => !string.IsNullOrEmpty(SearchParameters)));

        /// <summary>
        /// Async void, so callers never wait for it and every failure is caught and traced here. It
        /// first switches to HereStandard. In the free edition MapMode stays OpenStreetMap, so this
        /// switch repeats on every search. Invalid or empty text ends the method before the results
        /// are cleared.
        /// </summary>
        private async void ExecuteStartLocationSearchCommand()
        {
            try
            {
                if (MapMode != HereStandard)
                {
                    SetMapMode(HereStandard);
                }

                if (HasValidationErrors || string.IsNullOrEmpty(SearchParameters))
                {
                    return;
                }

                // Clearing here sets HasSearchResults to false until new results arrive.
                Locations.Clear();

                var latitude = 0.0;
                var longitude = 0.0;
                var wayPointResolver = new WayPointResolver();
                List<BingMapsRESTToolkit.Location> locations = null;

                // Text without letters is treated as coordinates. Exactly two comma-separated
                // parts are parsed with the invariant culture, e.g. "48.137154, 11.575490" gives
                // 48.137154 and 11.57549, since double.Parse accepts the leading space. Any other
                // part count leaves locations null. A part that does not parse throws into the
                // outer catch, with Locations already cleared.
                if (!string.IsNullOrEmpty(SearchParameters) && !SearchParameters.Any(c => char.IsLetter(c)))
                {
                    var parameters = SearchParameters.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parameters != null && parameters.Length == 2)
                    {
                        latitude = double.Parse(parameters[0], NumberFormatInfo.InvariantInfo);
                        longitude = double.Parse(parameters[1], NumberFormatInfo.InvariantInfo);

                        locations = await wayPointResolver.TryFindLocationsAzureMaps(latitude, longitude);
                    }
                }
                else if (!string.IsNullOrEmpty(searchParameters))
                {
                    try
                    {
                        // The searchParameters field holds the same text as SearchParameters. Up
                        // to 10 matches are requested, and a thrown error is traced and treated as
                        // no result.
                        locations = await wayPointResolver.GetWayPointsAsync(searchParameters, 10);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"{nameof(wayPointResolver)}.{nameof(wayPointResolver.GetWayPointsAsync)} failed: {ex} Searchparameters: {searchParameters}", "Error");
                    }

                    // With no match, falls back to up to 10 places near the route point's own
                    // coordinates, if it has a location.
                    if (locations == null || locations.Count == 0)
                    {
                        if (RoutePoint != null && RoutePoint.HasLocation)
                        {
                            locations = await wayPointResolver.GetWayPointsAsync(RoutePoint.Latitude, RoutePoint.Longitude, 10);
                        }
                    }
                }

                if (locations != null && locations.Count > 0)
                {
                    // Each add raises CollectionChanged, so HasSearchResults turns true with the
                    // first result.
                    foreach (var location in locations)
                    {
                        Locations.Add(location);
                    }
                }
                else
                {
                    // Without any result, a single unknown-address entry is added. It carries
                    // CurrentLocation's coordinates so the pin stays put, or has no Point at all,
                    // in which case SetCurrentLocation clears CurrentLocation and the pin.
                    if (CurrentLocation != null)
                    {
                        Locations.Add(new BingMapsRESTToolkit.Location()
                        {
                            Name = Properties.Resources.Text_UnknownAddress,
                            Point = new BingMapsRESTToolkit.Point
                            {
                                Coordinates = new double[]
                                {
                                    CurrentLocation.Latitude,
                                    CurrentLocation.Longitude
                                }
                            }
                        });
                    }
                    else
                    {
                        Locations.Add(new BingMapsRESTToolkit.Location()
                        {
                            Name = Properties.Resources.Text_UnknownAddress,
                        });
                    }
                }

                // Locations holds at least one entry here, so the map and pin move to the first
                // one.
                SetCurrentLocation(Locations.FirstOrDefault());
            }
            catch (Exception ex)
            {
                Trace.Write($"{nameof(LocationSearchViewModel)}.{nameof(ExecuteStartLocationSearchCommand)} failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Enabled only while CurrentLocation is set; the parameter is a result row.
        /// </summary>
        public ICommand RefreshCenterCommand => refreshCenterCommand ?? (refreshCenterCommand = new CommandHandler(location => ExecuteRefreshCenterCommand((BingMapsRESTToolkit.Location)location), () => CurrentLocation != null));

        /// <summary>
        /// Moves the pin and map to the given result without touching the route point or
        /// SelectedLocation.
        /// </summary>
        private void ExecuteRefreshCenterCommand(BingMapsRESTToolkit.Location location)
        {
            SetCurrentLocation(location);
        }

        public ICommand UpdateWayPointCommand => updateWayPointCommand ?? (updateWayPointCommand = new CommandHandler(location => ExecuteUpdateWayPointCommand((BingMapsRESTToolkit.Location)location), () => CurrentLocation != null));

        /// <summary>
        /// Applies a result to the route point without closing. SelectedLocation is set, which
        /// moves the pin. The name and coordinates go into both the editing view model and its
        /// underlying RoutePoint, the route's own pushpin is moved, and ProcessRoutePoint refreshes
        /// the labels and search text from the new name. A result without a Point is only selected.
        /// </summary>
        private void ExecuteUpdateWayPointCommand(BingMapsRESTToolkit.Location location)
        {
            SelectedLocation = location;

            if (RoutePoint != null && SelectedLocation != null && SelectedLocation.Point != null)
            {
                RoutePoint.Name = SelectedLocation.Name;
                RoutePoint.RoutePoint.Name = SelectedLocation.Name;
                RoutePoint.RoutePoint.Latitude = SelectedLocation.Point.GetCoordinate().Latitude;
                RoutePoint.RoutePoint.Longitude = SelectedLocation.Point.GetCoordinate().Longitude;
                RoutePoint.Pushpin.Location = RoutePoint.RoutePoint.GetLocation();

                if (RoutePoint != null && !ModifiedRoutePoints.Contains(RoutePoint))
                {
                    ModifiedRoutePoints.Add(RoutePoint);
                }

                ProcessRoutePoint(RoutePoint);
            }
        }

        public ICommand ConfirmWayPointCommand => confirmWayPointCommand ?? (confirmWayPointCommand = new CommandHandler(location => ExecuteConfirmWayPointCommand((BingMapsRESTToolkit.Location)location), () => CurrentLocation != null));

        /// <summary>
        /// Like accepting, but it applies the passed result even when that result is not the
        /// current selection. It requests closing even without a route point.
        /// </summary>
        private void ExecuteConfirmWayPointCommand(BingMapsRESTToolkit.Location location)
        {
            SelectedLocation = location;
            if (RoutePoint != null)
            {
                RoutePoint.Name = location.Name;
                RoutePoint.SetLocation(location.GetLocation());

                if (!ModifiedRoutePoints.Contains(RoutePoint))
                {
                    ModifiedRoutePoints.Add(RoutePoint);
                }
            }

            OnRequestClose(this, new EventArgs());
        }

        /// <summary>
        /// Turns a result into CurrentLocation and redraws. Null means use the device: the position
        /// is taken only when the watcher is Ready and permission is granted. Otherwise, or if
        /// reading the status throws, nothing changes. A result without a Point clears
        /// CurrentLocation, which removes the pin.
        /// </summary>
        private void SetCurrentLocation(BingMapsRESTToolkit.Location location)
        {
            if (location == null)
            {
                try
                {
                    if ((GeoCoordinateWatcher.Status != GeoPositionStatus.Ready) || (!GeoCoordinateWatcher.Permission.Equals(GeoPositionPermission.Granted)))
                    {
                        return;
                    }
                }
                catch (Exception)
                {
                    return;
                }

                CurrentLocation = new Microsoft.Maps.MapControl.WPF.Location(GeoCoordinateWatcher.Position.Location.Latitude, GeoCoordinateWatcher.Position.Location.Longitude);
                UpdateMap();
                return;
            }

            if (location.Point != null)
            {
                // Coordinates hold latitude first, then longitude.
                var latitude = location.Point.Coordinates[0];
                var longitude = location.Point.Coordinates[1];
                CurrentLocation = new Microsoft.Maps.MapControl.WPF.Location(latitude, longitude);
            }
            else
            {
                CurrentLocation = null;
            }

            UpdateMap();
        }

        /// <summary>
        /// Removes every pushpin on the map first, so this code shows at most one pin. It then
        /// centers on CurrentLocation and draws the pin there. The pin shows the route point's
        /// number in its color, or is red (200, 0, 0) with no label when no route point is
        /// attached.
        /// </summary>
        private void UpdateMap()
        {
            MapControl.RemoveChildren<Pushpin>();

            if (CurrentLocation != null)
            {
                MapControl.Center = CurrentLocation;

                var pushpin = new Pushpin();
                pushpin.Location = MapControl.Center;

                if (RoutePoint != null)
                {
                    pushpin.Content = RoutePoint.Number;
                    pushpin.Background = new SolidColorBrush(RoutePoint.Color);
                }
                else
                {
                    pushpin.Content = null;
                    pushpin.Background = new SolidColorBrush(Color.FromRgb(200, 0, 0));
                }

                MapControl.Children.Add(pushpin);
            }
        }
    }
}
