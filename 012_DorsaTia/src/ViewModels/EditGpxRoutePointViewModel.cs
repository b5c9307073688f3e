/*
 * Wraps one GpxRoutePoint for editing on a WPF map. Most coordinate, time, speed and flag
 * properties read and write straight through to the wrapped point. The view model adds a map
 * Pushpin, a list of calculated route alternatives with one current selection, warnings, a pause,
 * a number and a colour. The OnPropertyChanged override is the hub: changes to the point type
 * flags, the current calculated route, the pause, the number, the custom colour, the selection and
 * the coordinates become Messenger messages or side effects such as repainting the pin.
 * Owning-route and neighbour lookups go through MainViewModel.Current. RefreshCore copies times
 * from the current calculated route into Start, End and RoutePoint.Time.
 */
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Device.Location;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DorsaTia.Commands;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.Models;

namespace DorsaTia.ViewModels
{
    public class EditGpxRoutePointViewModel : ViewModelBase
    {
        private RoutingProfileSelectorViewModel routingProfileSelector;
        private VehicleViewModel vehicle;
        private RoutingProfileViewModel routingProfile;
        private RouteViewModel route;
        private List<WarningViewModel> persistedWarnings;
        private GpxRoutePoint routePoint;
        private Pushpin pushpin;
        private SnappedPoint snappedPoint;
        private string roadName;
        private string region;
        private bool setFocusToWayPointName;
        private int number;
        private string customColorHex;
        /// <summary>
        /// locationOld and locationNew hold the coordinates before and after the latest SetLocation
        /// or UpdateLocation. WasMoved compares them, and the pin's mouse-up handler and
        /// ResetLocationOldNew clear them again.
        /// </summary>
        private Location locationOld;
        private Location locationNew;
        private Color color;
        private string name;
        private ObservableCollection<CalculatedRouteViewModel> calculatedRoutes;
        private CalculatedRouteViewModel currentCalculatedRoute;
        /// <summary>
        /// Snapshot of the selected alternative. OnPropertyChanged does not clear it when the
        /// current route becomes null, so TryReselectCurrentCalculatedRoute can later find the
        /// matching alternative in a rebuilt list.
        /// </summary>
        private CalculatedRouteAbstract currentCalculatedRouteAbstract;
        private DateTime? start;
        private DateTime? end;
        private PauseViewModel pauseViewModel;
        private bool isSelected;
        private bool isPushPinVisible;
        private ICommand setPauseCommand;
        private ICommand setCustomColorCommand;
        private ICommand deleteCalculatedRoutes;
        private ICommand startLocationSearchCommand;
        #region Properties
        /// <summary>
        /// Created on first read with this point as its owner and kept for the lifetime of the view
        /// model.
        /// </summary>
        public RoutingProfileSelectorViewModel RoutingProfileSelector
        {
            get
            {
                if (this.routingProfileSelector == null)
                {
                    this.routingProfileSelector = new RoutingProfileSelectorViewModel(this);
                }

                return this.routingProfileSelector;
            }
        }

        public VehicleViewModel Vehicle
        {
            get
            {
                return this.vehicle;
            }
            // SetProperty runs first, so the property holds the new value even if serialization
            // later fails. Only the copy in RoutePoint.Vehicle is left unchanged in that case, and
            // the failure is traced. Clearing the vehicle also clears the stored string.
            set
            {
                this.SetProperty(ref this.vehicle, value);
                if (this.vehicle == null)
                {
                    this.RoutePoint.Vehicle = null;
                    return;
                }

                try
                {
                    this.RoutePoint.Vehicle = JsonConvert.SerializeObject(this.vehicle);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("EditGpxRoutePointViewModel.Vehicle.Set failed: {0}", ex), "Error");
                }
            }
        }

        public RoutingProfileViewModel RoutingProfile
        {
            get
            {
                return this.routingProfile;
            }
            // Mirrors the Vehicle setter. The wrapped point stores the whole profile as compact
            // JSON, while GetRoutingProfileJSON produces indented JSON for other uses.
            set
            {
                this.SetProperty(ref this.routingProfile, value);
                if (this.routingProfile == null)
                {
                    this.RoutePoint.RoutingProfile = null;
                    return;
                }

                try
                {
                    this.RoutePoint.RoutingProfile = JsonConvert.SerializeObject(this.routingProfile);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("EditGpxRoutePointViewModel.RoutingProfile.Set failed: {0}", ex), "Error");
                }
            }
        }

        /// <summary>
        /// Reads the field rather than RoutePoint, so no placeholder point is created. The getter
        /// returns null only when no point is wrapped; a null flag on an existing point reads as
        /// false.
        /// </summary>
        public bool? IsRefinedRoutePoint
        {
            get
            {
                return this.routePoint != null ? this.routePoint.IsRefinedRoutePoint.GetValueOrDefault() : null;
            }
            set
            {
                if (this.routePoint != null)
                {
                    if (this.routePoint.IsRefinedRoutePoint != value)
                    {
                        this.routePoint.IsRefinedRoutePoint = value;
                        this.OnPropertyChanged("IsRefinedRoutePoint");
                    }
                }
            }
        }

        /// <summary>
        /// Resolved on first read by scanning every non-header route in MainViewModel.Current for
        /// one whose RoutePoints contain this instance, and the first match is cached. A null
        /// MainViewModel or no match leaves the field null, so later reads scan again. The setter
        /// caches a route directly without raising a change.
        /// </summary>
        public RouteViewModel Route
        {
            get
            {
                if (this.route == null)
                {
                    MainViewModel mainViewModel = MainViewModel.Current;
                    if (mainViewModel == null)
                    {
                        return null;
                    }

                    List<RouteViewModel> result =
                        mainViewModel.Routes.Where(r => !r.IsHeaderOnly).
                        Where(r => r.RoutePoints.Contains(this)).ToList();

                    this.route = result.FirstOrDefault();
                }

                return this.route;
            }
            set
            {
                this.route = value;
            }
        }

        public bool HasRoute
        {
            // Reads the field, so it is true only after Route has been resolved or assigned. It
            // never triggers the lookup itself.
            get
            {
                return this.route != null;
            }
        }

        public List<WarningViewModel> PersistedWarnings 
        {
            get
            {
                if (this.persistedWarnings == null)
                {
                    this.persistedWarnings = new List<WarningViewModel>();
                }

                return this.persistedWarnings;
            }
        }

        public List<WarningViewModel> Warnings
        {
            get
            {
                // Live warnings from the current calculated route take priority. Persisted
                // warnings are used only when the route reports none. The result is null rather
                // than an empty list when neither source has warnings.
                if (this.CurrentCalculatedRoute?.HasWarnings ?? false)
                {
                    return this.CurrentCalculatedRoute.GetWarnings(this);
                }
                else if (!this.PersistedWarnings.IsNullOrEmpty())
                {
                    return this.PersistedWarnings;
                }

                return null;
            }
        }

        public bool HasWarnings
        {
            get
            {
                List<WarningViewModel> warnings = this.Warnings;
                if (warnings == null)
                {
                    return false;
                }

                return warnings.Any();
            }
        }

        /// <summary>
        /// Serializes whichever list Warnings selects, so a point with live route warnings writes
        /// those and not its persisted ones. Clone relies on this round trip, paired with
        /// SetWarningsJSON, to copy warnings.
        /// </summary>
        public string GetWarningsJSON()
        {
            if (!this.HasWarnings)
            {
                return null;
            }

            try
            {
                return JsonConvert.SerializeObject(this.Warnings);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("EditGpxRoutePointViewModel.GetWarningsJSON failed: {0}", ex), "Erroor");
            }

            return null;
        }

        public void SetWarningsJSON(string json)
        {
            // The list is cleared first, so a null or empty string removes all persisted warnings.
            // Deserialization exceptions reach the caller; the first constructor catches and
            // traces them.
            this.PersistedWarnings.Clear();
            if (!string.IsNullOrEmpty(json))
            {
                List<WarningViewModel> persistedWarnings = JsonConvert.DeserializeObject<List<WarningViewModel>>(json);
                if (persistedWarnings != null)
                {
                    foreach (WarningViewModel warning in persistedWarnings)
                    {
                        // Each restored warning is linked back to this instance before it is
                        // added.
                        warning.RoutePoint = this;
                        this.PersistedWarnings.Add(warning);
                    }
                }
            }
        }

        public void ClearWarnings()
        {
            // Clears the live warnings of the currently selected alternative and the persisted
            // ones. Warnings on other alternatives are not touched.
            this.CurrentCalculatedRoute?.Route?.Warnings?.Clear();
            this.PersistedWarnings.Clear();
        }

        public EditGpxRoutePointViewModel Previous
        {
            get
            {
                // Neighbours come from the owning route's point list; without a resolvable Route,
                // Previous and Next are null.
                return this.Route?.RoutePoints?.GetPrevious(this);
            }
        }

        public EditGpxRoutePointViewModel Next
        {
            get
            {
                return this.Route?.RoutePoints?.GetNext(this);
            }
        }

        public bool? IsFirst
        {
            get
            {
                return this.Route?.RoutePoints?.IsFirst(this);
            }
        }

        public bool? IsLast
        {
            get
            {
                return this.Route?.RoutePoints?.IsLast(this);
            }
        }

        public bool? IsEdge
        {
            get
            {
                // Null from IsFirst or IsLast counts as false, so this returns false rather than
                // null when the point belongs to no route.
                return this.IsFirst.GetValueOrDefault() || this.IsLast.GetValueOrDefault();
            }
        }
        
        public GpxRoutePoint RoutePoint
        {
            // A read on an unset point creates an empty GpxRoutePoint, so the many members that
            // dereference RoutePoint see an object. The setter replaces it without notification
            // and can store null; the next read then creates a fresh point.
            get
            {
                if (this.routePoint == null)
                {
                    this.routePoint = new GpxRoutePoint();
                }

                return this.routePoint;
            }
            set
            {
                this.routePoint = value;
            }
        }

        public Pushpin Pushpin
        {
            get
            {
                // A pin created here has no Location and no number content; AlignPushpin gives it
                // a location. The first constructor builds its own pin with location and number
                // instead.
                if (this.pushpin == null)
                {
                    this.pushpin = new Pushpin();
                    this.pushpin.Background = new SolidColorBrush(this.Color);
                    this.pushpin.DataContext = this;
                    this.pushpin.MouseUp += Pushpin_MouseUp;
                    this.pushpin.MouseDown += Pushpin_MouseDown;
                    this.pushpin.ToolTip = this.Name;
                }

                return this.pushpin;
            }
            set
            {
                this.pushpin = value;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Stored only here and raised through SetProperty; excluded from JSON along with RoadName,
        /// Region and HasRegion.
        /// </summary>
        [JsonIgnore]
        internal SnappedPoint SnappedPoint 
        {
            get
            {
                return this.snappedPoint;
            }
            set
            {
                this.SetProperty(ref snappedPoint, value);
            }
        }

        [JsonIgnore]
        internal string RoadName
        {
            get
            {
                return this.roadName;
            }
            set
            {
                this.SetProperty(ref this.roadName, value);
            }
        }

        /// <summary>
        /// Null when no road name is known; otherwise the highway test is delegated to the way
        /// point resolver.
        /// </summary>
        public bool? IsHighway
        {
            get
            {
                if (string.IsNullOrEmpty(this.RoadName))
                {
                    return null;
                }

                return Routing.WayPointResolver.IsRoadAHighway(this.RoadName);
            }
        }

        /// <summary>
        /// A new GUID string per instance. A Clone gets its own value because it is built through
        /// the constructor.
        /// </summary>
        public string GUID
        {
            get;
        } = System.Guid.NewGuid().ToString();
        
        [JsonIgnore]
        public string Region
        {
            get
            {
                return this.region;
            }
            set
            {
                this.SetProperty(ref this.region, value);
            }
        }

        [JsonIgnore]
        public bool HasRegion
        {
            get
            {
                return !string.IsNullOrEmpty(this.region);
            }
        }

        /// <summary>
        /// MouseToMarker is the vector from the mouse press to the pin's viewport position, set in
        /// Pushpin_MouseDown. DragPin stays true between mouse down and mouse up.
        /// </summary>
        public Vector MouseToMarker { get; set; }

        public bool DragPin { get; set; }

        #endregion

        #region Ctors
        /// <summary>
        /// Builds the view model from a stored point. First the routing profile and warnings stored
        /// on the point are restored. Then the custom colour is applied and a numbered pin is
        /// created. Number, Name and Color follow, then the point is wrapped, and finally the
        /// shaping flags and pause are applied. Any failure while restoring the profile or the
        /// warnings is traced, and construction continues.
        /// </summary>
        public EditGpxRoutePointViewModel(GpxRoutePoint routePoint, int number, string name, Color color) 
        {
            if (routePoint != null)
            {
                try
                {
                    if (routePoint.HasRoutingProfile)
                    {
                        // A GUID string is resolved against the existing profiles; a GUID that is
                        // not found yields a null profile.
                        if (routePoint.RoutingProfile.IsGuid())
                        {
                            this.RoutingProfile = MainViewModel.Current.RoutingOptionsViewModel.RoutingProfilesViewModel.RoutingProfiles.FirstOrDefault(p => p.GUID == routePoint.RoutingProfile);
                        }
                        else
                        {
                            RoutingProfileViewModel routingProfileFromJson = JsonConvert.DeserializeObject<RoutingProfileViewModel>(routePoint.RoutingProfile);
                            if (routingProfileFromJson != null)
                            {
                                IList<RoutingProfileViewModel> vorhandeneRoutingprofile = MainViewModel.Current.RoutingOptionsViewModel.RoutingProfilesViewModel.RoutingProfiles;

                                // The JSON form is handed to TdmImportHelper.WaehleProfil together
                                // with the existing profiles and their GUIDs. When that call
                                // reports neuHinzugefuegt, the chosen profile is added to the
                                // global profile list before it is assigned here.
                                RoutingProfileViewModel routingProfile = DorsaTia.Helpers.TdmImportHelper.WaehleProfil(
                                    routingProfileFromJson,
                                    vorhandeneRoutingprofile,
                                    p => p.GUID,
                                    DorsaTia.Helpers.TdmImportHelper.DarfDauerhaftUebernommenWerden,
                                    out bool neuHinzugefuegt);

                                if (neuHinzugefuegt)
                                {
                                    MainViewModel.Current.RoutingOptionsViewModel.RoutingProfilesViewModel.AddRoutingProfile(routingProfile);
                                }

                                this.RoutingProfile = routingProfile;
                            }
                        }
                    }

                    if (routePoint.HasWarnings)
                    {
                        SetWarningsJSON(routePoint.Warnings);
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("EditGpxRoutePointViewModel: Failed to deserialize the routing profile: {0}", ex), "Error");
                }

                // Assigned to the field, not through CustomColorHex, so the OnPropertyChanged
                // write-back to the point does not run for a value that came from the point.
                this.customColorHex = routePoint.CustomColorHex;

                // With custom colours enabled, a parsable hex replaces the colour argument for the
                // pin and for Color. An unparsable hex is traced, and the argument is kept.
                if (Properties.Settings.Default.IsCustomRoutePointColorsEnabled &&
                    !string.IsNullOrEmpty(this.customColorHex))
                {
                    try
                    {
                        color = ColorHelper.FromHexString(this.customColorHex);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(
                            $"EditGpxRoutePointViewModel: Ungueltige CustomColorHex '{this.customColorHex}': {ex}",
                            "Error");
                    }
                }

                this.pushpin = new Pushpin()
                {
                    Location = new Location(routePoint.Latitude, routePoint.Longitude),
                    Background = new SolidColorBrush(color),
                    DataContext = this,
                    Content = number,
                    ToolTip = this.Name
                };

                this.Pushpin.MouseDown += Pushpin_MouseDown;
                this.Pushpin.MouseUp += Pushpin_MouseUp;
            }

            // When the Number setter raises its change, OnPropertyChanged recolours the pin from
            // ErmittleAnzeigefarbe(number - 1). Color is assigned after Number, so the
            // constructor's colour is the final value of Color.
            this.Number = number;
            this.Name = name;
            this.Color = color;

            // Quick fix for calculated routepoints
            if (routePoint != null && routePoint.Source == "calc")
            {
                // This changes the caller's object as well, because the same instance is wrapped
                // next.
                routePoint.Source = null;
            }

            this.RoutePoint = routePoint;
            // Start is seeded from the stored time; it is null when no point was passed.
            this.Start = routePoint?.Time;

            if (routePoint != null)
            {
                // The refined flag is reset on every load, whatever was stored. SetViaPoint then
                // applies the shaping rules and may set a pause. A stored PauseInMinutes is
                // applied afterwards and so overrides that pause.
                this.IsRefinedRoutePoint = false;
                this.SetViaPoint(routePoint.IsViaPoint);

                if (routePoint.PauseInMinutes != null)
                {
                    this.PauseViewModel.DurationInMinutes = routePoint.PauseInMinutes.Value;
                }

                this.IsSnappedToRoad = routePoint.IsSnappedToRoad;
            }

            this.IsSelected = false;
        }

        /// <summary>
        /// Builds a bare point from a way point's coordinates, elevation and name, with the given
        /// route cached. No number, colour or pin is set, so the pin is created lazily on first
        /// use.
        /// </summary>
        public EditGpxRoutePointViewModel(RouteViewModel route, GpxWayPoint wayPoint)
        {
            this.Route = route;
            this.RoutePoint = new GpxRoutePoint(wayPoint.Latitude, wayPoint.Longitude);
            this.RoutePoint.Elevation = wayPoint.Elevation;
            this.RoutePoint.Name = wayPoint.Name;
        }

        public EditGpxRoutePointViewModel(Location location, int number = 1, int colorIndex = 0)
        {
            // The colour is computed before the point exists. CustomColorHex is still null here,
            // so with custom colours enabled the route colour is tried and then the palette entry
            // for colorIndex. For example, with the defaults, number 1 and colorIndex 0 both lead
            // to palette index 0.
            this.Color = this.ErmittleAnzeigefarbe(colorIndex);
            this.Number = number;

            // A null location yields an empty point, which HasLocation reports as having no
            // location.
            if (location != null)
            {
                this.RoutePoint = new GpxRoutePoint(location.Latitude, location.Longitude);
            }
            else
            {
                this.RoutePoint = new GpxRoutePoint();
            }
            // Creates the pin through the Pushpin getter and gives it the point's coordinates.
            this.AlignPushpin();
        }
        #endregion

        #region Methodes
        public override string ToString()
        {
            // Debug text of the form flags, then details. For example, a via point with a 15
            // minute pause that is neither shaping nor refined starts with "V+S-R-P15 Point 2:".
            // Reading PauseViewModel here creates it if needed.
            string v = (this.IsViaPoint.GetValueOrDefault()) ? "V+" : "V-";
            string p = (this.IsShapingPoint.GetValueOrDefault()) ? "S+" : "S-";
            string k = (this.IsRefinedRoutePoint.GetValueOrDefault()) ? "R+" : "R-";
            string w = (this.PauseViewModel.DurationInMinutes != null) ? $"P{this.PauseViewModel.DurationInMinutes}" : "P-";
            string d = (this.DistanceFromStart != null) ? this.DistanceFromStart.Value.ToString("0.0000") : "null";
            return $"{v}{p}{k}{w} Point {this.Number}: {this.Name}, {this.Latitude}, {this.Longitude} Start: {this.Start} End: {this.End} Duration: {this.Duration} Selected: {this.IsSelected} DistanceFromStart: {d}";
        }

        /// <summary>
        /// Records the old and new positions and writes the coordinates into the point. An existing
        /// pin Location is changed in place rather than replaced, and a pin without a Location is
        /// left as it is. No Latitude or Longitude change is raised, so no
        /// SelectedRoutePointChangedMessage is sent. A null location throws.
        /// </summary>
        public void UpdateLocation(Location location)
        {
            this.LocationOld = new Location() { Latitude = this.Latitude, Longitude = this.Longitude };
            this.LocationNew = new Location() { Latitude = location.Latitude, Longitude = location.Longitude };

            this.RoutePoint.Latitude = location.Latitude;
            this.RoutePoint.Longitude = location.Longitude;

            if (this.Pushpin != null && this.Pushpin.Location != null)
            {
                this.Pushpin.Location.Latitude = location.Latitude;
                this.Pushpin.Location.Longitude = location.Longitude;
            }

            // A moved point is no longer known to be on a road, so the flag returns to unknown.
            this.IsSnappedToRoad = null;
        }

        public void AddCalulatedRoute(GpxRouteEx route, string name, Color color)
        {
            // Adding to the list runs CalculatedRoutes_CollectionChanged, which copies the current
            // pause onto the new alternative.
            this.CalculatedRoutes.Add(new CalculatedRouteViewModel(route, name, color));
        }

        public void RefreshCalculatedRoutes()
        {
            if (this.CalculatedRoutes.Count > 0)
            {
                // Only alternatives with a duration are re-timed. Example: Start 10:00 and a
                // Duration of 1 h 30 min give End 11:30. With Start null, the route's start
                // becomes null and its end keeps its previous value.
                foreach (CalculatedRouteViewModel calcultedRoute in this.CalculatedRoutes.Where(r => r.Duration.HasValue))
                {
                    calcultedRoute.Route.Start = this.Start;

                    if (this.Start.HasValue)
                    {
                        calcultedRoute.Route.End = this.Start.Value.AddMilliseconds(calcultedRoute.Duration.Value.TotalMilliseconds);
                    }

                    calcultedRoute.Refresh();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the coordinates of the route point are valid
        /// </summary>
        public bool HasLocation
        {
            get
            {
                // A coordinate of exactly 0 on either axis counts as missing, so a
                // default-constructed point reports false.
                return this.RoutePoint != null &&
                       this.RoutePoint.Latitude.IsValid() &&
                       this.RoutePoint.Longitude.IsValid() &&
                       this.RoutePoint.Latitude != 0 &&
                       this.RoutePoint.Longitude != 0;
            }
        }

        public bool HasCalculatedRoutes
        {
            get
            {
                // Reading CalculatedRoutes creates the empty collection, so this never sees null.
                return this.CalculatedRoutes.Count > 0;
            }
        }

        public bool HasCalculatedRoute
        {
            get
            {
                return this.CurrentCalculatedRoute != null;
            }
        }

        public string InfoText
        {
            get
            {
                // Parts are joined with leading spaces and trimmed at the end, so a missing
                // location leaves no gap. Example: a snapped point with a 50 km/h limit gives
                // "<location> Speedlimit: 50 km/h SR".
                StringBuilder sb = new StringBuilder();

                if (this.Location != null)
                {
                    if (this.Location.IsValid())
                    {
                        sb.Append(this.Location.ToFormattedString() ?? "");
                    }
                }

                if (this.SpeedLimit != null)
                {
                    sb.Append(string.Format(" Speedlimit: {0} km/h", this.SpeedLimit.Value));
                }

                if (this.IsSnappedToRoad.GetValueOrDefault())
                {
                    sb.Append(" SR");
                }

                if (this.IsRefinedRoutePoint.GetValueOrDefault())
                {
                    sb.Append(" RF");
                }

                return sb.ToString().Trim();
            }
        }

        public void Refresh()
        {
            // RefreshCore syncs the times first. The "CurrentCalculatedRoute" notification below
            // then goes through the override, which runs RefreshCore again, calls
            // ProcessUserDefinedSpeed on the route and sends CurrentCalculatedRouteChangedMessage,
            // so every Refresh broadcasts the current selection.
            this.RefreshCore();
            this.OnPropertyChanged("Name");
            this.OnPropertyChanged("IsLast");
            this.OnPropertyChanged("IsFirst");
            this.OnPropertyChanged("IsEdge");
            this.OnPropertyChanged("HasPause");
            this.OnPropertyChanged("CurrentCalculatedRoute");
            this.OnPropertyChanged("InfoText");
            this.OnPropertyChanged("DistanceFromStartDisplayText");
            this.CurrentCalculatedRoute?.Refresh();
        }

        /// <summary>
        /// Needs a non-null name, because Equals is called on it; CallerMemberName supplies the
        /// name when the argument is omitted. Each recognised name triggers its own side effects,
        /// and the base notification is raised last in every case.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            if (propertyName.Equals("IsShapingPoint") || propertyName.Equals("IsViaPoint"))
            {
                // Shaping takes precedence when both flags are true. Setting the two flags one
                // after the other sends two messages, and the first reflects the intermediate
                // state.
                if (this.IsShapingPoint.GetValueOrDefault())
                {
                    Messenger.Default.Send(new RoutePointTypeChangedMessage(this, RoutePointTypeEnum.ShapingPoint));
                }
                else if (this.IsViaPoint.GetValueOrDefault())
                {
                    Messenger.Default.Send(new RoutePointTypeChangedMessage(this, RoutePointTypeEnum.ViaPoint));
                }
                else
                {
                    Messenger.Default.Send(new RoutePointTypeChangedMessage(this, RoutePointTypeEnum.Undefined));
                }
            }

            if (propertyName.Equals("CurrentCalculatedRoute"))
            {
                // The snapshot is updated only for a non-null route, so clearing the selection
                // keeps the previous snapshot for later reselection.
                if (this.CurrentCalculatedRoute != null)
                {
                    this.CurrentCalculatedRouteAbstract = this.CurrentCalculatedRoute?.RouteAbstract;
                }

                this.Route?.ProcessUserDefinedSpeed();

                this.RefreshCore();
                // The index is -1 when no alternative is selected or the selection is not in the
                // list.
                int currentCalculatedRouteIndex = this.CalculatedRoutes.IndexOf(this.CurrentCalculatedRoute);
                Messenger.Default.Send(new CurrentCalculatedRouteChangedMessage(this, this.CurrentCalculatedRoute, currentCalculatedRouteIndex));
            }

            if (propertyName.Equals("PauseViewModel"))
            {
                // Raised explicitly by ExecuteSetPauseCommand. The pause is copied into the stored
                // point and the current alternative, and listeners are told that the selected
                // route changed.
                this.RoutePoint.PauseInMinutes = this.PauseViewModel.DurationInMinutes;
                if (this.HasCalculatedRoute)
                {
                    this.CurrentCalculatedRoute.PauseInMinutes = this.PauseViewModel.DurationInMinutes;
                    int currentCalculatedRouteIndex = this.CalculatedRoutes.IndexOf(this.CurrentCalculatedRoute);
                    Messenger.Default.Send(new CurrentCalculatedRouteChangedMessage(this, this.CurrentCalculatedRoute, currentCalculatedRouteIndex));
                }
            }

            if (propertyName.Equals("Number"))
            {
                OnPropertyChanged("WaterMarkDisplayText");

                // The colour index is one less than the number; for example, point 1 uses index 0.
                // The pin shows the number as text.
                var color = this.ErmittleAnzeigefarbe(number - 1);

                if (this.Pushpin != null)
                {
                    this.Pushpin.Content = Number.ToString();
                    this.Pushpin.Background = new SolidColorBrush(color);
                }

                Color = color;
            }

            if (propertyName.Equals("CustomColorHex"))
            {
                if (this.RoutePoint != null)
                {
                    this.RoutePoint.CustomColorHex = this.CustomColorHex;
                }
            }

            if (propertyName.Equals("IsSelected"))
            {
                Messenger.Default.Send(new RoutePointSelectedChangedMessage(this));
            }

            // The coordinate setters raise these names, and the pin's existing Location is changed
            // in place to follow them.
            if (propertyName.Equals("Latitude") &&
                this.Pushpin != null && this.Pushpin.Location != null)
            {
                this.Pushpin.Location.Latitude = this.Latitude;
            }

            if (propertyName.Equals("Longitude") &&
                this.Pushpin != null && this.Pushpin.Location != null)
            {
                this.Pushpin.Location.Longitude = this.Longitude;
            }

            if (propertyName.Equals("Latitude") ||
                propertyName.Equals("Longitude") ||
                propertyName.Equals("Elevation") ||
                propertyName.Equals("Time"))
            {
                // Edits to coordinates, elevation or time are broadcast so views of the selected
                // point can update.
                Messenger.Default.Send(new SelectedRoutePointChangedMessage(this));
            }

            base.OnPropertyChanged(propertyName);
        }

        private void RefreshCore()
        {
            // Nothing happens without a selected alternative. Start follows the route's start. End
            // follows the route's end, or else is derived as Start plus Duration, but only while
            // End is still unset. Example: Start 08:00, no route end and a 45 min duration give
            // End 08:45.
            if (this.CurrentCalculatedRoute != null)
            {
                if (this.CurrentCalculatedRoute.Start != null)
                {
                    this.Start = this.CurrentCalculatedRoute.Start.Value;
                }

                if (this.CurrentCalculatedRoute.End != null)
                {
                    this.End = this.CurrentCalculatedRoute.End;
                }
                else if (this.Start.HasValue)
                {
                    if (!End.HasValue)
                    {
                        if (this.Duration.HasValue)
                        {
                            this.End = this.Start.Value.AddSeconds(this.Duration.Value.TotalSeconds);
                        }
                    }
                }

                // Written to the point directly, so no "Time" change or
                // SelectedRoutePointChangedMessage is raised.
                this.RoutePoint.Time = this.Start;
            }
        }

        public double GetBearing(EditGpxRoutePointViewModel other)
        {
            // Bearing from this point towards other; other must not be null.
            return BearingHelper.DegreeBearing(this.Latitude, this.Longitude, other.Latitude, other.Longitude);
        }
        #endregion

        #region DragRoutePoint
        private void Pushpin_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Marked handled so the map does not also treat the press as its own input.
                e.Handled = true;

                this.DragPin = true;

                if (Pushpin != null && Pushpin.Location != null)
                {
                    // The offset is the pin's viewport position minus the mouse position over the
                    // main window's map, so drag handling can keep the grab point at the same
                    // place relative to the pin.
                    this.MouseToMarker = Point.Subtract(
                        MainViewModel.Current.Map.LocationToViewportPoint(this.Pushpin.Location),
                        e.GetPosition(MainViewModel.GetMainWindow().customMap));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("EditGpxRoutePointViewModel.Pushpin_MouseDown failed: {0}", ex), "Error");
            }
        }

        private void Pushpin_MouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            this.DragPin = false;
            // A pin location that differs from the stored point means the pin was dragged. That
            // move is committed through SetLocation and announced as a move; otherwise the release
            // counts as a selection click. In both cases a MapClickedMessage follows.
            if (!this.RoutePoint.GetLocation().IsMatch(this.Pushpin.Location))
            {
                this.SetLocation(this.Pushpin.Location);
                Messenger.Default.Send(new RoutePointMovedMessage(this, true));
            }
            else
            {
                Messenger.Default.Send(new RoutePointSelectedMessage(this, e));
            }

            Messenger.Default.Send(new MapClickedMessage(this.Pushpin.Location, e));

            // Old and new positions are cleared once the messages are sent, so WasMoved is false
            // after this handler.
            LocationNew = null;
            locationOld = null;
        }
        #endregion

        #region Number and Color
        public bool SetFocusToWayPointName
        {
            get
            {
                return this.setFocusToWayPointName;
            }
            set
            {
                this.SetProperty(ref this.setFocusToWayPointName, value);
            }
        }

        public int Number
        {
            get
            {
                return this.number;
            }
            // Changes go through OnPropertyChanged, which recolours the pin and updates
            // WaterMarkDisplayText.
            set
            {
                this.SetProperty(ref this.number, value);
            }
        }

        public string CustomColorHex
        {
            get
            {
                return this.customColorHex;
            }
            // Changes go through OnPropertyChanged, which writes the value back to the stored
            // point.
            set
            {
                this.SetProperty(ref this.customColorHex, value);
            }
        }

        /// <summary>
        /// Resolves the display colour in priority order. With custom colours enabled, a parsable
        /// CustomColorHex wins. Then comes the route colour, preferring routenVorgabe over the own
        /// Route and ignoring the default Color value. Otherwise the palette entry for colorIndex
        /// is used. An unparsable hex is traced and falls through to the route colour. With the
        /// setting off, only the palette is used.
        /// </summary>
        public Color ErmittleAnzeigefarbe(
            int colorIndex,
            RouteViewModel routenVorgabe = null)
        {
            if (Properties.Settings.Default.IsCustomRoutePointColorsEnabled)
            {
                // a) Wegpunkt hat CustomColorHex
                if (!string.IsNullOrEmpty(this.CustomColorHex))
                {
                    try
                    {
                        return ColorHelper.FromHexString(this.CustomColorHex);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(
                            $"ErmittleAnzeigefarbe: Ungueltige CustomColorHex '{this.CustomColorHex}': {ex}",
                            "Error");
                    }
                }
                
                // b) Route hat Route.Color
                Color? colorFromRoute = routenVorgabe?.Color ?? this.Route?.Color;

                if (colorFromRoute != null && colorFromRoute != default(Color))
                {
                    return colorFromRoute.Value;
                }
            }

            // c) Wegpunkt hat keine Farbe
            return ColorHelper.GetColor(colorIndex);
        }
        #endregion

        public Location LocationOld
        {
            get
            {
                return this.locationOld;
            }
            set
            {
                this.SetProperty(ref locationOld, value);
            }
        }

        public Location LocationNew
        {
            get
            {
                return this.locationNew;
            }
            set
            {
                this.SetProperty(ref locationNew, value);
            }
        }
        
        public bool WasMoved
        {
            get
            {
                // True only when both positions are set and differ by more than 0.001 in the units
                // of DistanceFrom.
                return this.LocationOld != null && this.LocationNew != null && this.LocationOld.DistanceFrom(this.LocationNew) > 0.001;
            }
        }

        public bool IsAllanexPoint
        {
            get
            {
                // A missing point or a null flag reads as false.
                return this.RoutePoint?.IsAllanexRoutePoint.GetValueOrDefault() ?? false;
            }
        }

        public string POIGuid
        {
            get
            {
                return this.RoutePoint?.PoiGuid;
            }
        }

        public bool HasPOIGuid
        {
            get
            {
                return !string.IsNullOrEmpty(this.POIGuid);
            }
        }
        #region IsViaPoint
        public bool? IsViaPoint
        {
            get
            {
                return this.RoutePoint?.IsViaPoint;
            }
            set
            {
                // Writes through to the point and raises IsViaPoint, which sends the point-type
                // message, and RoutePointInfo. Nothing is raised when the value is unchanged.
                if (this.RoutePoint?.IsViaPoint != value)
                {
                    this.RoutePoint.IsViaPoint = value;
                    this.OnPropertyChanged("IsViaPoint");
                    this.OnPropertyChanged("RoutePointInfo");
                }
            }
        }
        #endregion
        #region IsShapingPoint
        public bool? IsShapingPoint
        {
            get
            {
                return this.RoutePoint?.IsShapingPoint;
            }
            set
            {
                // Same pattern as IsViaPoint. Callers set both flags in sequence, producing two
                // type messages.
                if (this.RoutePoint.IsShapingPoint != value)
                {
                    this.RoutePoint.IsShapingPoint = value;
                    this.OnPropertyChanged("IsShapingPoint");
                    this.OnPropertyChanged("RoutePointInfo");
                }
            }
        }
        #endregion
        #region Color
        public Color Color
        {
            get
            {
                return this.color;
            }
            set
            {
                this.SetProperty(ref this.color, value);
            }
        }
        #endregion
        #region WaterMarkDisplayText
        public string WaterMarkDisplayText
        {
            get
            {
                // Example: Number 4 gives "<Text_WayPoint>: 4"; the Number handler raises this
                // property again.
                return string.Format("{0}: {1}", Properties.Resources.Text_WayPoint, Number);
            }
        }
        #endregion
        #region Name
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                // The stored point gets the name before the view model's own field is updated.
                this.RoutePoint.Name = value;
                this.SetProperty(ref this.name, value);
            }
        }
        #endregion
        #region CalculatedRoutes
        public ObservableCollection<CalculatedRouteViewModel> CalculatedRoutes
        {
            get
            {
                // The change handler is attached once, when the collection is first created.
                if (this.calculatedRoutes == null)
                {
                    this.calculatedRoutes = new ObservableCollection<CalculatedRouteViewModel>();
                    this.calculatedRoutes.CollectionChanged += CalculatedRoutes_CollectionChanged;
                }

                return this.calculatedRoutes;
            }
        }

        private void CalculatedRoutes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // New alternatives take over the point's current pause. When no pause is set, they
            // keep their own. Events without NewItems, such as Clear, are ignored.
            if (this.PauseViewModel.DurationInMinutes != null && e.NewItems != null && e.NewItems.Count > 0)
            {
                List<CalculatedRouteViewModel> items = e.NewItems.OfType<CalculatedRouteViewModel>().ToList();

                if (items != null && items.Count > 0)
                {
                    foreach (CalculatedRouteViewModel item in items)
                    {
                        item.PauseInMinutes = this.PauseViewModel.DurationInMinutes;
                    }
                }
            }
        }

        public void TryReselectCurrentCalculatedRoute()
        {
            // Nothing happens when there are no alternatives.
            if (this.CalculatedRoutes != null && this.CalculatedRoutes.Count > 0)
            {
                if (this.CurrentCalculatedRouteAbstract == null)
                {
                    // Without a snapshot, the alternative is picked by the routing preference. An
                    // unsupported preference throws from TryGetPreferredCalculatedRoute, and this
                    // method does not catch it.
                    this.CurrentCalculatedRoute = this.TryGetPreferredCalculatedRoute();
                    this.CurrentCalculatedRouteAbstract = this.CurrentCalculatedRoute.RouteAbstract;
                }
                else
                {
                    // With a snapshot, the first alternative whose abstract matches it becomes
                    // current. Example: after a recalculation returns three alternatives and the
                    // second matches, the second is reselected.
                    foreach (CalculatedRouteViewModel calculatedRoute in this.CalculatedRoutes.Where(r => r.RouteAbstract != null))
                    {
                        if (calculatedRoute.RouteAbstract.Matches(this.CurrentCalculatedRouteAbstract))
                        {
                            this.CurrentCalculatedRoute = calculatedRoute;
                            this.CurrentCalculatedRouteAbstract = calculatedRoute.RouteAbstract;
                            return;
                        }
                    }

                    // When nothing matches, a missing selection falls back to the first
                    // alternative. An existing selection is cleared together with its snapshot.
                    if (this.CurrentCalculatedRoute == null && this.CalculatedRoutes != null && this.CalculatedRoutes.Count > 0)
                    {
                        this.CurrentCalculatedRoute = this.CalculatedRoutes.First();
                        this.CurrentCalculatedRouteAbstract = this.CurrentCalculatedRoute.RouteAbstract;
                    }
                    else
                    {
                        this.CurrentCalculatedRoute = null;
                        this.CurrentCalculatedRouteAbstract = null;
                    }
                }
            }
        }

        private CalculatedRouteViewModel TryGetPreferredCalculatedRoute()
        {
            // Maps the preference to a position in the list. Manually, Time_01 and every
            // Windingness value take the first alternative. Fast_02 takes the second when there
            // are at least two. Balanced_03 takes the first for one, the second for two and the
            // third for three or more. Curvy_04 takes the last. Example: with four alternatives,
            // Balanced_03 gives index 2 and Curvy_04 gives index 3.
            switch ((RoutingPreferenceEnum)Properties.Settings.Default.RoutingPreference)
            {
                case RoutingPreferenceEnum.Manually:
                case RoutingPreferenceEnum.Time_01:
                    {
                        return this.CalculatedRoutes.FirstOrDefault();
                    }

                case RoutingPreferenceEnum.Fast_02:
                {
                    if (this.CalculatedRoutes.Count > 1)
                    {
                        return this.CalculatedRoutes.ElementAt(1);
                    }

                    return this.CalculatedRoutes.FirstOrDefault();
                }

                case RoutingPreferenceEnum.Balanced_03:
                {
                    if (this.CalculatedRoutes.Count == 2)
                    {
                        return this.CalculatedRoutes.ElementAt(1);
                    }
                    else if (this.CalculatedRoutes.Count <= 2)
                    {
                        return this.CalculatedRoutes.FirstOrDefault();
                    }

                    return this.CalculatedRoutes.ElementAt(2);
                }

                case RoutingPreferenceEnum.Curvy_04:
                {
                    return this.CalculatedRoutes.LastOrDefault();
                }

                case RoutingPreferenceEnum.WindingnessLow:
                case RoutingPreferenceEnum.WindingnessNormal:
                case RoutingPreferenceEnum.WindingnessHigh:
                {
                    return this.CalculatedRoutes.FirstOrDefault();
                }

                default:
                    throw new NotImplementedException(string.Format("Routing preference not supported: {0}", Properties.Settings.Default.RoutingPreference));
            }
        }

        /// <summary>
        /// Gets the distance from the previous route point (along its calculated route, if any)
        /// </summary>
        public double GetDistanceFrom(EditGpxRoutePointViewModel prevPoint)
        {
            // Without a usable alternative on the previous point, the result is the straight-line
            // distance. Otherwise it is the length of that alternative's polyline, summed segment
            // by segment. Example: vertices A, B and C with AB = 2 and BC = 3 give 5.
            if (!prevPoint.HasCalculatedRoute || prevPoint.CurrentCalculatedRoute.RoutePoints.Count < 2)
            {
                return this.RoutePoint.GetDistanceFrom(prevPoint.RoutePoint);
            }

            double distance = 0;
            GpxRoutePoint otherPoint = prevPoint.CurrentCalculatedRoute.RoutePoints.First();
            foreach (GpxRoutePoint routePoint in prevPoint.CurrentCalculatedRoute.RoutePoints.Skip(1))
            {
                distance += routePoint.GetDistanceFrom(otherPoint);
                otherPoint = routePoint;
            }

            return distance;
        }

        /// <summary>
        /// Gets the distance to the next route point (prefer the next calculated one)
        /// </summary>
        /// <param name="point">The next route point</param>
        public double GetDistanceFrom(GpxPoint point)
        {
            // Without a selected alternative, this is the direct distance from this point.
            // Otherwise it is the distance from the point to the nearest vertex of the selected
            // alternative, not to its segments.
            if (!this.HasCalculatedRoute)
            {
                return this.RoutePoint.GetDistanceFrom(point);
            }

            return this.CurrentCalculatedRoute.RoutePoints.Select(p => p.GetDistanceFrom(point)).Min();
        }

        /// <summary>
        /// Gets the distance to the next route point (prefer the next calculated one)
        /// </summary>
        /// <param name="location">The next route point</param>
        public double GetDistanceFrom(Location location)
        {
            // Same as the GpxPoint overload after converting the location; a null location throws.
            GpxPoint point = new GpxPoint() { Latitude = location.Latitude, Longitude = location.Longitude };

            if (!this.HasCalculatedRoute)
            {
                return this.RoutePoint.GetDistanceFrom(point);
            }

            return this.CurrentCalculatedRoute.RoutePoints.Select(p => p.GetDistanceFrom(point)).Min();
        }

        public void ClearCalculatedRoutes()
        {
            // The selection is cleared first, so listeners receive a null selection with index -1
            // before the list empties. The snapshot stays for later reselection. Because the
            // selection is already null, ClearWarnings then clears only the persisted warnings.
            // The address and itinerary stored on the point are dropped too.
            this.CurrentCalculatedRoute = null;
            this.CalculatedRoutes.Clear();
            this.ClearWarnings();
            this.RoutePoint.Address = null;
            this.RoutePoint.ItineraryItems = null;
        }

        public CalculatedRouteViewModel CurrentCalculatedRoute
        {
            get
            {
                return this.currentCalculatedRoute;
            }
            set
            {
                // Changes go through OnPropertyChanged, which updates the snapshot, re-times the
                // point and broadcasts the selection.
                this.SetProperty(ref currentCalculatedRoute, value);
            }
        }

        public CalculatedRouteViewModel AlternativeRoute
        {
            get
            {
                // With no alternatives the result is null. While the route editor is visible, the
                // current selection is returned. Otherwise the route's AlternativeRouteIndex is
                // used when it is within range. Example: three alternatives and index 2 give the
                // third, and index 3 gives null.
                if (this.CalculatedRoutes.IsNullOrEmpty())
                {
                    return null;
                }

                if (MainViewModel.Current.RouteEditor.IsVisible)
                {
                    return this.CurrentCalculatedRoute;
                }

                if (this.Route.AlternativeRouteIndex != null && this.Route.AlternativeRouteIndex <= this.CalculatedRoutes.Count - 1)
                {
                    return this.CalculatedRoutes.ElementAtOrDefault(this.route.AlternativeRouteIndex.Value);
                }

                return null;
            }
        }

        public CalculatedRouteAbstract CurrentCalculatedRouteAbstract
        {
            get
            {
                return this.currentCalculatedRouteAbstract;
            }
            set
            {
                this.SetProperty(ref this.currentCalculatedRouteAbstract, value);
            }
        }

        public DateTime? Start
        {
            get
            {
                return this.start;
            }
            set
            {
                // Set by the constructor from the stored time and by RefreshCore from the selected
                // alternative.
                this.SetProperty(ref this.start, value);
            }
        }

        public DateTime? End
        {
            get
            {
                return this.end;
            }
            set
            {
                this.SetProperty(ref this.end, value);
            }
        }
        #endregion
        #region Duration
        public TimeSpan? Duration
        {
            get
            {
                // Every duration variant passes through from the selected alternative and is null
                // without one.
                return this.CurrentCalculatedRoute?.Duration;
            }
        }

        public TimeSpan? DurationWithPause
        {
            get
            {
                return this.CurrentCalculatedRoute?.DurationWithPause;
            }
        }

        public TimeSpan? DurationWithTraffic
        {
            get
            {
                return this.CurrentCalculatedRoute?.DurationWithTraffic;
            }
        }

        public TimeSpan? DurationWithTrafficWithPause
        {
            get
            {
                return this.CurrentCalculatedRoute?.DurationWithTrafficWithPause;
            }
        }    
        #endregion
        #region Pause
        public PauseViewModel PauseViewModel
        {
            get
            {
                // Created on first read with this point as its owner.
                if (this.pauseViewModel == null)
                {
                    this.pauseViewModel = new PauseViewModel(this);
                }

                return this.pauseViewModel;
            }
        }

        public bool HasPause
        {
            get
            {
                // Reads the field, so it reports false before the pause model exists and does not
                // create it. A null or zero pause also counts as no pause.
                return this.pauseViewModel != null && this.pauseViewModel.DurationInMinutes.GetValueOrDefault() > 0;
            }
        }
        #endregion
        #region Address
        public string Address
        {
            get
            {
                return this.RoutePoint.Address;
            }
            set
            {
                // Write-through with notification only on an actual change; the getter reads the
                // point directly.
                if (this.RoutePoint != null)
                {
                    if (this.RoutePoint.Address != value)
                    {
                        this.RoutePoint.Address = value;
                        this.OnPropertyChanged("Address");
                    }
                }
            }
        }

        public bool HasAddress
        {
            get
            {
                return this.RoutePoint?.HasAddress ?? false;
            }
        }
        #endregion
        #region RoutePointInfo
        public string RoutePointInfo
        {
            get
            {
                // Builds the label from the point's position and type. The first point shows the
                // start text and any pause, but no distance. The last point shows the end text,
                // any pause and the distance. Under auto shaping, a middle point counts as a via
                // point when it has a pause and as a shaping point otherwise. Example: a pause of
                // 10 minutes at 42.4 km gives "<via text> - 10 <minutes> - 42 km".
                string pause = this.HasPause ? $"{this.PauseViewModel.DurationInMinutes} {Properties.Resources.Text_Minutes}" : null;

                if (this.IsFirst.GetValueOrDefault())
                {
                    if (pause != null)
                    {
                        return Properties.Resources.Text_StartOfRoute + " - " + pause;
                    }

                    return Properties.Resources.Text_StartOfRoute;
                }
                else if (this.IsLast.GetValueOrDefault())
                {
                    if (pause != null)
                    {
                        return Properties.Resources.Text_EndOfRoute + " - " + pause + " - " + this.DistanceFromStartDisplayText;
                    }

                    return Properties.Resources.Text_EndOfRoute + " - " + this.DistanceFromStartDisplayText;
                }
                else if (MainViewModel.IsAutoShapingEnabled)
                {
                    string info = this.HasPause ? Properties.Resources.Text_ViaPoint : Properties.Resources.Text_ShapingPoint;
                    if (info != null && pause != null)
                    {
                        return info + " - " + pause + " - " + this.DistanceFromStartDisplayText;
                    }
                    else if (info != null && pause == null)
                    {
                        return info + " - " + this.DistanceFromStartDisplayText;
                    }
                }
                else if (MainViewModel.IsManualShapingEnabled)
                {
                    // Under manual shaping the stored flags decide, with shaping winning over via.
                    // A point with neither flag falls through to the distance alone.
                    string info = this.IsShapingPoint.GetValueOrDefault() ? Properties.Resources.Text_ShapingPoint : this.IsViaPoint.GetValueOrDefault() ? Properties.Resources.Text_ViaPoint : null;
                    if (info != null && pause != null)
                    {
                        return info + " - " + pause + " - " + this.DistanceFromStartDisplayText;
                    }
                    else if (info != null && pause == null)
                    {
                        return info + " - " + this.DistanceFromStartDisplayText;
                    }
                }

                return this.DistanceFromStartDisplayText;
            }
        }
        #endregion

        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                this.SetProperty(ref this.isSelected, value);
            }
        }

        public bool IsPushPinVisible
        {
            get
            {
                return this.isPushPinVisible;
            }
            set
            {
                // Only stored and raised here; nothing in this class reads it.
                this.SetProperty(ref isPushPinVisible, value);
            }
        }

        #region Location, Latitude, Longitude
        public void SetLocation(
            double latitude,
            double longitude)
        {
            // Records the old and new positions and writes the point. The pin gets a new Location
            // object and is repainted with the current Color. No Latitude or Longitude change is
            // raised. The snapped flag is reset in every case.
            if (this.RoutePoint != null)
            {
                this.LocationOld = new Location(this.Latitude, this.Longitude);
                this.LocationNew = new Location(latitude, longitude);

                this.RoutePoint.Latitude = latitude;
                this.RoutePoint.Longitude = longitude;
                if (this.Pushpin != null)
                {
                    this.Pushpin.Location = new Location(latitude, longitude);
                    this.Pushpin.Background = new SolidColorBrush(Color);
                }
            }
            else
            {
                this.LocationOld = null;
                this.LocationNew = null;
            }

            this.IsSnappedToRoad = null;
        }

        public void SetLocation(
            Location location)
        {
            // A null location is ignored entirely, including the snapped flag.
            if (location != null)
            {
                this.SetLocation(location.Latitude, location.Longitude);
            }
        }

        public Location GetLocation()
        {
            return this.RoutePoint.GetLocation();
        }

        public Location Location
        {
            get
            {
                // Null only when RoutePoint returns null; the value comes from the stored point's
                // GetLocation.
                if (this.RoutePoint != null)
                {
                    return this.RoutePoint.GetLocation();
                }

                return null;
            }
        }

        public double Latitude
        {
            get
            {
                return this.RoutePoint.Latitude;
            }
            set
            {
                // Unlike SetLocation, this setter records no old and new positions and leaves the
                // snapped flag alone. Its notification moves the pin and broadcasts
                // SelectedRoutePointChangedMessage through OnPropertyChanged.
                if (this.RoutePoint != null && this.RoutePoint.Latitude != value)
                {
                    this.RoutePoint.Latitude = value;
                    this.OnPropertyChanged("Latitude");
                }
            }
        }

        public double Longitude
        {
            get
            {
                return this.RoutePoint.Longitude;
            }
            set
            {
                if (this.RoutePoint != null && this.RoutePoint.Longitude != value)
                {
                    this.RoutePoint.Longitude = value;
                    this.OnPropertyChanged("Longitude");
                }
            }
        }

        public double? Elevation
        {
            get
            {
                return this.RoutePoint.Elevation;
            }
            set
            {
                if (this.RoutePoint.Elevation != value)
                {
                    this.RoutePoint.Elevation = value;
                    this.OnPropertyChanged("Elevation");
                }
            }
        }

        public DateTime? Time
        {
            get
            {
                return this.RoutePoint.Time;
            }
            set
            {
                if (this.RoutePoint.Time != value)
                {
                    this.RoutePoint.Time = value;
                    this.OnPropertyChanged("Time");
                }
            }
        }

        public double? Bearing
        {
            get
            {
                return this.RoutePoint.Bearing;
            }
            set
            {
                // Unlike the other setters, this raises the change even when the value is
                // unchanged.
                this.RoutePoint.Bearing = value;
                this.OnPropertyChanged("Bearing");
            }
        }

        public double? Speed
        {
            get
            {
                return this.RoutePoint.Speed;
            }
            set
            {
                if (this.RoutePoint.Speed != value)
                {
                    this.RoutePoint.Speed = value;
                    this.OnPropertyChanged("Speed");
                }
            }
        }

        public double? SpeedLimit
        {
            get
            {
                return this.RoutePoint.SpeedLimit;
            }
            set
            {
                // The value is truncated to a whole number on storage. Setting 49.7 over a stored
                // 49 compares as different, stores 49 again and still raises the change.
                if (this.RoutePoint.SpeedLimit != value)
                {
                    this.RoutePoint.SpeedLimit = (int?)value;
                    this.OnPropertyChanged("SpeedLimit");
                }
            }
        }

        public double? TruckSpeedLimit
        {
            get
            {
                return this.RoutePoint.TruckSpeedLimit;
            }
            set
            {
                if (this.RoutePoint.TruckSpeedLimit != value)
                {
                    // Same truncation as SpeedLimit, for the truck limit.
                    this.RoutePoint.TruckSpeedLimit = (int?)value;
                    this.OnPropertyChanged("TruckSpeedLimit");
                }
            }
        }

        public bool? IsSnappedToRoad
        {
            get
            {
                return this.RoutePoint.IsSnappedToRoad;
            }
            set
            {
                // Location changes reset this to null, meaning unknown.
                if (this.RoutePoint.IsSnappedToRoad != value)
                {
                    this.RoutePoint.IsSnappedToRoad = value;
                    this.OnPropertyChanged("IsSnappedToRoad");
                }
            }
        }

        public double? DistanceFromStart
        {
            get
            {
                return this.RoutePoint.DistanceFromStart;
            }
            set
            {
                // Also raises DistanceFromStartDisplayText, so the label follows the value.
                if (this.RoutePoint.DistanceFromStart != value)
                {
                    this.RoutePoint.DistanceFromStart = value;
                    this.OnPropertyChanged("DistanceFromStart");
                    this.OnPropertyChanged("DistanceFromStartDisplayText");
                }
            }
        }

        public string DistanceFromStartDisplayText
        {
            get
            {
                if (this.DistanceFromStart != null)
                {
                    // Unit setting 1 selects miles; any other value selects kilometres. Math.Round
                    // rounds midpoints to even, so 42.6 km shows "43 km" and 12.5 km shows "12
                    // km".
                    if (Properties.Settings.Default.CurrentDistanceUnit == 1)
                    {
                        return string.Format("{0} mi", Math.Round(this.DistanceFromStart.Value.KilometresToMiles(), 0));
                    }

                    return string.Format("{0} km", Math.Round(this.DistanceFromStart.Value, 0));
                }

                return null;
            }
        }
        #endregion

        public ICommand SetPauseCommand
        {
            get
            {
                if (this.setPauseCommand == null)
                {
                    // An empty parameter steps to the next pause from PauseViewModel.GetNextPause;
                    // a numeric string sets that many minutes.
                    this.setPauseCommand = new CommandHandler((param) => ExecuteSetPauseCommand((string)param), () => true);
                }

                return this.setPauseCommand;
            }
        }

        private void ExecuteSetPauseCommand(string param)
        {
            try
            {
                // SetPause only lengthens a pause or clears it. A parameter of "15" over a current
                // 30 minutes keeps 30, and "0" clears the pause. A non-numeric parameter throws a
                // FormatException, which is traced, and the remaining steps are skipped.
                if (string.IsNullOrEmpty(param))
                {
                    var pause = PauseViewModel.GetNextPause(this.PauseViewModel.DurationInMinutes);

                    if (pause != null)
                    {
                        this.SetPause(pause.DurationInMinutes);
                        this.IsRefinedRoutePoint = false;
                    }
                }
                else
                {
                    this.SetPause(int.Parse(param));
                    this.IsRefinedRoutePoint = false;
                }

                // In shaping modes, a middle point becomes a via point when it has a non-zero
                // pause and a shaping point otherwise. First and last points are always via
                // points. A shaping point loses its POI link.
                if (MainViewModel.IsAutoShapingEnabled || MainViewModel.IsManualShapingEnabled)
                {
                    if (!(this.IsFirst.GetValueOrDefault()) && !(this.IsLast.GetValueOrDefault()))
                    {
                        this.IsShapingPoint = !(this.PauseViewModel.DurationInMinutes != null && this.PauseViewModel.DurationInMinutes.Value != 0);
                        this.IsViaPoint = !this.IsShapingPoint;
                    }
                    else
                    {
                        this.IsShapingPoint = false;
                        this.IsViaPoint = true;
                    }

                    if (this.IsShapingPoint.GetValueOrDefault() && this.HasPOIGuid)
                    {
                        this.RoutePoint.PoiGuid = null;
                    }
                }

                // Raising this name copies the pause into the point and the current alternative
                // and broadcasts the selection.
                OnPropertyChanged("PauseViewModel");
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("ExecuteSetPauseCommand failed: {0}", ex), "Error");
            }
        }

        public ICommand SetCustomColorCommand
        {
            get
            {
                if (this.setCustomColorCommand == null)
                {
                    this.setCustomColorCommand = new CommandHandler(
                        param => ExecuteSetCustomColorCommand((string)param),
                        () => true);
                }

                return this.setCustomColorCommand;
            }
        }

        private void ExecuteSetCustomColorCommand(string param)
        {
            try
            {
                // An empty parameter removes the custom colour. The setter writes the value back
                // to the point before the route recolours and renumbers its points.
                this.CustomColorHex = string.IsNullOrEmpty(param) ? null : param;
                this.Route?.UpdateRoutePointColorsAndNumbers();
                // The own colour is then recomputed from Number - 1 and applied to Color and the
                // pin.
                var color = this.ErmittleAnzeigefarbe(this.Number - 1);
                this.Color = color;
                if (this.Pushpin != null)
                {
                    this.Pushpin.Background = new SolidColorBrush(color);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("ExecuteSetCustomColorCommand failed: {0}", ex), "Error");
            }
        }

        public ICommand DeleteCalculatedRoutes
        {
            get
            {
                if (this.deleteCalculatedRoutes == null)
                {
                    this.deleteCalculatedRoutes = new CommandHandler(() => ExecuteDeleteCalculatedRoutes(), () => true);
                }

                return this.deleteCalculatedRoutes;
            }
        }

        private void ExecuteDeleteCalculatedRoutes()
        {
            // Unlike ClearCalculatedRoutes, this leaves the current selection, warnings, address
            // and itinerary in place. It clears the list and snapshot and announces changed route
            // metrics.
            this.CalculatedRoutes.Clear();
            this.CurrentCalculatedRouteAbstract = null;

            Messenger.Default.Send(new RouteMetricsChangedMessage(this));
        }

        public ICommand StartLocationSearchCommand
        {
            get
            {
                if (this.startLocationSearchCommand == null)
                {
                    // Can run only while offline mode is off; the search text is forwarded as a
                    // request message.
                    this.startLocationSearchCommand = new CommandHandler(searchParams => ExecuteStartLocationSearchCommand((string)searchParams), () => !MainViewModel.Current.IsOfflineModeActive);
                }

                return this.startLocationSearchCommand;
            }
        }

        private void ExecuteStartLocationSearchCommand(string searchParams)
        {
            Messenger.Default.Send(new LocationSearchRequestMessage(this, searchParams));
        }

        public void RefreshCalculatedRoutes(GpxTimeType timeType)
        {
            if (!this.HasCalculatedRoutes)
            {
                return;
            }

            try
            {
                // Re-times alternatives that have a start and a duration, or a traffic duration.
                // The end uses the traffic duration when present, else the plain duration.
                // Example: Start 09:00, 1 h 10 min with traffic and 1 h without give End 10:10.
                // Failures are shown in a message box rather than traced.
                foreach (CalculatedRouteViewModel calcultedRoute in this.CalculatedRoutes.Where(r => (r.Start != null && r.Duration != null) || r.DurationWithTraffic != null))
                {
                    calcultedRoute.Route.Start = this.Start;
                    double seconds = 0;

                    if (calcultedRoute.Route.DurationWithTraffic != null)
                    {
                        seconds = calcultedRoute.Route.DurationWithTraffic.Value.TotalSeconds;
                    }
                    else if (calcultedRoute.Route.Duration != null)
                    {
                        seconds = calcultedRoute.Route.Duration.Value.TotalSeconds;
                    }
                    else
                    {
                        continue;
                    }

                    if (Start != null)
                    {
                        calcultedRoute.Route.End = this.Start.Value.AddSeconds(seconds);
                    }
                }

                this.CurrentCalculatedRoute?.Refresh();
                this.OnPropertyChanged("DistanceFromStartDisplayText");
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public bool IsMatch(EditGpxRoutePointViewModel other)
        {
            // Location comparisons of the two stored points; tolerances are those of the location
            // extension methods.
            return this.RoutePoint.GetLocation().IsMatch(other.RoutePoint.GetLocation());
        }

        public bool IsMatch(EditGpxRoutePointViewModel other, double maxDistance)
        {
            return this.RoutePoint.GetLocation().IsMatch(other.RoutePoint.GetLocation(), maxDistance);
        }

        public bool IsInRange(EditGpxRoutePointViewModel other, double range)
        {
            return this.RoutePoint.GetLocation().IsInRange(other.RoutePoint.GetLocation(), range);
        }

        public bool IsInRange(Location location, double range)
        {
            return this.RoutePoint.GetLocation().IsInRange(location, range);
        }

        public EditGpxRoutePointViewModel Clone()
        {
            try
            {
                // The clone is built through the first constructor from a cloned point, so it goes
                // through the same profile, colour and shaping logic and gets a new GUID and pin.
                // A failure anywhere is traced and returns null.
                var clone =  new EditGpxRoutePointViewModel(this.RoutePoint.Clone(), this.Number, this.Name, this.Color);
                // Whichever warnings Warnings selects, including live route warnings, become
                // persisted warnings on the clone.
                clone.SetWarningsJSON(this.GetWarningsJSON());

                if (this.HasCalculatedRoutes)
                {
                    foreach (CalculatedRouteViewModel calculatedRoute in this.CalculatedRoutes)
                    {
                        clone.CalculatedRoutes.Add(calculatedRoute.Clone());
                    }

                    if (this.CurrentCalculatedRoute != null)
                    {
                        // Alternatives are cloned in order, so the selection is restored by index.
                        // Each add also copies the clone's pause onto the alternative.
                        var index = this.CalculatedRoutes.IndexOf(this.CurrentCalculatedRoute);
                        if (index >= 0)
                        {
                            clone.CurrentCalculatedRoute = clone.CalculatedRoutes.ElementAt(index);
                        }
                    }
                }

                return clone;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("EditGpxRoutePointViewModel.Clone failed: {0}", ex), "Error");
            }

            return null;
        }

        public void AlignPushpin()
        {
            // Uses the routePoint field, so nothing happens before a point is wrapped. An existing
            // pin Location is changed in place; a missing one is created.
            if (this.Pushpin != null && this.Pushpin.Location != null && this.routePoint != null)
            {
                this.pushpin.Location.Latitude = this.RoutePoint.Latitude;
                this.pushpin.Location.Longitude = this.RoutePoint.Longitude;
            }
            else if (this.Pushpin != null && this.routePoint != null && this.Pushpin.Location == null)
            {
                this.pushpin.Location = new Location(this.RoutePoint.Latitude, this.RoutePoint.Longitude);
            }
        }

        public void SetPause(int? durationInMinutes = 5)
        {
            // Never shortens a pause. With a current pause of 10, SetPause(5) keeps 10,
            // SetPause(20) sets 20, and SetPause(0) or SetPause(null) clears it.
            if (durationInMinutes != null && durationInMinutes > 0)
            {
                if (this.PauseViewModel.DurationInMinutes == null || this.PauseViewModel.DurationInMinutes == null || this.PauseViewModel.DurationInMinutes < durationInMinutes.Value)
                {
                    this.PauseViewModel.DurationInMinutes = durationInMinutes;
                }
            }
            else
            {
                this.PauseViewModel.DurationInMinutes = null;
            }
        }

        /// <summary>
        /// Returns indented JSON of the routing profile, or null when none is set or serialization
        /// fails.
        /// </summary>
        public string GetRoutingProfileJSON()
        {
            try
            {
                if (this.RoutingProfile != null)
                {
                    return JsonConvert.SerializeObject(this.RoutingProfile, Newtonsoft.Json.Formatting.Indented);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("EditGpxRoutePointViewModel.GetRoutingProfileJSON failed: {0}", ex), "Error");
            }

            return null;
        }

        public void SetViaPoint(bool? isViaPoint = null)
        {
            // Shaping disabled clears both flags and removes an empty pause. Under auto shaping, a
            // point linked to a POI becomes a via point with at least 5 minutes of pause.
            // Otherwise, first and last points become via points without a pause.
            if (MainViewModel.IsShapingPointsEnabled)
            {
                if (MainViewModel.IsAutoShapingEnabled && this.HasPOIGuid)
                {
                    // Poi's sind immer ViaPoints
                    this.IsViaPoint = true;
                    this.IsShapingPoint = false;

                    if (this.HasPause == false)
                    {
                        SetPause(5);
                    }
                }
                else
                {
                    // Startpunkt und Endpunkt sind immer ViaPoints
                    if (this.IsEdge.GetValueOrDefault())
                    {
                        this.IsViaPoint = true;
                        this.IsShapingPoint = false;
                        this.SetPause(null);
                        return;
                    }

                    // For a middle point, a null request means shaping under auto shaping. The
                    // lifted ! leaves the shaping flag null when isViaPoint stays null under
                    // manual shaping.
                    if (isViaPoint == null && MainViewModel.IsAutoShapingEnabled)
                    {
                        isViaPoint = false;
                    }

                    this.IsViaPoint = isViaPoint;
                    this.IsShapingPoint = !isViaPoint;

                    // A via point keeps its stored pause when it is positive and otherwise gets 5
                    // minutes; SetPause(0) clears the pause of a non-via point. Example: manual
                    // mode, isViaPoint true and a stored pause of 0 give a 5 minute pause.
                    int? pause = this.RoutePoint.PauseInMinutes > 0 ? this.RoutePoint.PauseInMinutes : 5;

                    // Pause setzen, ViaPoints muessen Pause haben
                    this.SetPause(this.IsViaPoint.GetValueOrDefault() ? pause : 0);
                }
            }
            else
            {
                this.IsViaPoint = null;
                this.IsShapingPoint = null;

                if (!this.PauseViewModel.HasPause)
                {
                    this.SetPause(null);
                }
            }
        }

        public void SetViaPoint(PoiViewModel poi)
        {
            // A null POI or one without a GUID is ignored. In shaping modes, the point becomes a
            // via point with at least 5 minutes of pause and stores the POI GUID. Otherwise flags
            // and pause are cleared and no GUID is stored.
            if (poi != null &&
                !string.IsNullOrEmpty(poi.GUID))
            {
                if (MainViewModel.IsAutoShapingEnabled ||
                    MainViewModel.IsManualShapingEnabled)
                {
                    this.IsViaPoint = true;
                    this.IsShapingPoint = false;
                    this.SetPause(5);

                    if (this.RoutePoint != null)
                    {
                        this.RoutePoint.PoiGuid = poi.GUID;
                    }
                }
                else
                {
                    this.IsViaPoint = null;
                    this.IsShapingPoint = null;
                    this.SetPause(null);
                }
            }
        }

        public void ResetLocationOldNew()
        {
            // Clears the positions recorded by SetLocation and UpdateLocation, so WasMoved becomes
            // false.
            this.LocationNew = null;
            this.locationOld = null;
        }

        public bool HasItineraryItems
        {
            get
            {
                // True when either the stored point or the selected alternative carries itinerary
                // data.
                if (RoutePoint?.HasItineraryItems ?? false)
                {
                    return true;
                }

                return !string.IsNullOrEmpty(this.CurrentCalculatedRoute?.Route?.ItineraryItemsBase64);
            }
        }

        public List<ItineraryItem> GetItineraryItems()
        {
            // The selected alternative's itinerary takes priority over the stored point's. Both
            // are Base64-encoded JSON decoded before parsing, and the result is null when neither
            // exists.
            if (!string.IsNullOrEmpty(this.CurrentCalculatedRoute?.Route?.ItineraryItemsBase64))
            {
                return GetItineraryItemsFromJson(this.CurrentCalculatedRoute.Route.ItineraryItemsBase64.FromBase64String());
            }
            else if (RoutePoint?.HasItineraryItems ?? false)
            {
                return GetItineraryItemsFromJson(this.RoutePoint.ItineraryItems.FromBase64String());
            }

            return null;
        }

        public static List<ItineraryItem> GetItineraryItemsFromJson(string json)
        {
            // Returns an empty list, not null, for empty input or a JSON null; malformed JSON
            // throws.
            var result = new List<ItineraryItem>();

            if (!string.IsNullOrEmpty(json))
            {
                List<ItineraryItem> persistedMarchItineraryItems = JsonConvert.DeserializeObject<List<ItineraryItem>>(json);
                if (persistedMarchItineraryItems != null && persistedMarchItineraryItems.Any())
                {
                    result.AddRange(persistedMarchItineraryItems);
                }
            }

            return result;
        }

        public void RenumberCalculatedRoutes()
        {
            try
            {
                if (this.HasCalculatedRoutes)
                {
                    // Names the alternatives by position and total, for example "1/3", "2/3" and
                    // "3/3".
                    int number = 1;
                    int count = this.CalculatedRoutes.Count();

                    foreach (CalculatedRouteViewModel calculatedRoute in this.CalculatedRoutes)
                    {
                        calculatedRoute.SetName($"{number++}/{count}");
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("RouteViewModel.RenumberCalculatedRoutes failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Hint = null
        /// </summary>
        public void AddWarning(string error)
        {
            // Delegates with no hint.
            this.AddWarning(error, null);
        }

        public void AddWarning(
            string error,
            string hint)
        {
            // Duplicates are detected by warning text against the persisted list only. The warning
            // runs from this point to the next, with To null on the last point.
            if (!this.PersistedWarnings.Any(w => w.Text == error))
            {
                this.PersistedWarnings.Add(new WarningViewModel()
                {
                    RoutePoint = this,
                    Text = error,
                    WarningType = DorsaTia.Core.Gpx.GpxWarningType.RoutingError,
                    Severity = Properties.Resources.Text_Warning,
                    Origin = this.RoutePoint,
                    To = this.Next?.RoutePoint,
                    Hint = hint
                });
            }
        }

        public void AddWarning(DorsaTia.Exceptions.RoutingErrorException ex)
        {
            // The exception is tied to this point first, so the warning's origin and target come
            // from this point and its successor. Duplicates are skipped by routing error text.
            ex.RoutePoint = this;

            if (!this.PersistedWarnings.Any(w => w.Text == ex.RoutingError))
            {
                this.PersistedWarnings.Add(new WarningViewModel()
                {
                    RoutePoint = ex.RoutePoint,
                    Text = ex.RoutingError,
                    WarningType = DorsaTia.Core.Gpx.GpxWarningType.RoutingError,
                    Severity = Properties.Resources.Text_Warning,
                    Origin = ex?.RoutePoint?.RoutePoint,
                    To = ex?.RoutePoint.Next?.RoutePoint,
                    Hint = ex?.Hint
                });
            }
        }
    }
}
