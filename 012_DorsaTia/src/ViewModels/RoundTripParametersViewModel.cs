/*
 * Backs the round-trip parameters dialog. The constructor picks a start point from the passed
 * location, then from the saved round-trip settings, then from the saved home settings, and
 * reverse-geocodes a name when none is stored. It then loads heading, distance, transport mode and
 * dead-end flag from settings. Bound lists supply the selectable headings, distances and modes.
 * Commands let the user refine the start point in a search dialog, take it from the home address
 * or current position, or open a street-level browser view. Commit writes the chosen values back
 * to Settings.Default and calls CommitAction, cancel only calls CancelAction, and TravelMode maps
 * the stored mode string to TravelModeEnum.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Commands;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Models;
using DorsaTia.Routing;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    public class RoundTripParametersViewModel : ViewModelBase
    {
        private string startLocationName;
        private Location startLocation;
        private Dictionary<int, string> headingList;
        private int heading;
        private Dictionary<int, string> distanceList;
        private int averageDistance;
        private Dictionary<string, string> transportationModes;
        private string transportationMode;
        private bool removeDeadEnds;
        /// <summary>
        /// Callbacks set by whoever opens the dialog; both are invoked directly, so each must be
        /// assigned before the commit or cancel command runs.
        /// </summary>
        public Action CommitAction { get; set; }
        public Action CancelAction { get; set; }
        /// <summary>
        /// Supplies the current position, owner window and the offline and edition flags that the
        /// commands below read.
        /// </summary>
        public MainViewModel MainViewModel { get; set; }

        public RoundTripParametersViewModel(MainViewModel mainViewModel, Location startLocation)
        {
            var wayPointResolver = new WayPointResolver();
            this.MainViewModel = mainViewModel;
            if (startLocation != null && startLocation.IsValid())
            {
                this.StartLocation = startLocation;
                // Reverse lookup of the coordinates; the task is wrapped by TimeoutAfter with five
                // seconds and its Result is read synchronously, so the constructor blocks until it
                // completes, and a null result keeps the location but leaves the name unset.
                var azureLocation = wayPointResolver.TryFindLocationAzureMapsAsync(this.StartLocation.Latitude, this.StartLocation.Longitude).TimeoutAfter(TimeSpan.FromSeconds(5)).Result;
                if (azureLocation != null)
                {
                    this.StartLocationName = azureLocation.Name;
                }
            }
            else if (Properties.Settings.Default.RoundtripStartLocation?.IsValid() == true)
            {
                // A valid saved location is still skipped when IsDefault reports true, so control
                // falls through to the home-settings step below.
                if (Properties.Settings.Default.RoundtripStartLocation?.IsDefault() == false)
                {
                    this.StartLocation = Properties.Settings.Default.RoundtripStartLocation;
                    // A stored name is reused as is with no network lookup; only a missing name
                    // triggers the reverse lookup in the else branch.
                    if (!string.IsNullOrEmpty(Properties.Settings.Default.RoundtripStartLocationName))
                    {
                        this.StartLocationName = Properties.Settings.Default.RoundtripStartLocationName;
                    }
                    else
                    {
                        var azureLocation = wayPointResolver.TryFindLocationAzureMapsAsync(this.StartLocation.Latitude, this.StartLocation.Longitude).TimeoutAfter(TimeSpan.FromSeconds(5)).Result;
                        if (azureLocation != null)
                        {
                            this.StartLocationName = azureLocation.Name;
                        }
                    }
                }
            }
            // Runs after both branches, so it also catches a passed location that failed IsValid
            // and a saved one that was default.
            if (this.StartLocation == null || !this.StartLocation.IsValid())
            {
                // This fallback runs only when MainViewModel.MyLocation is non-null, and it then
                // reads the saved home address and home location rather than MyLocation itself.
                if (this.MainViewModel.MyLocation != null)
                {
                    if (!string.IsNullOrEmpty(Properties.Settings.Default.HomeAddress))
                    {
                        // Address and location are applied independently, so either may be set
                        // without the other.
                        this.StartLocationName = Properties.Settings.Default.HomeAddress;
                    }
                    if (!string.IsNullOrEmpty(Properties.Settings.Default.HomeLocation))
                    {
                        // HomeLocation is kept as a string in settings and is turned into a
                        // Location by FromFormattedString on a new instance.
                        this.StartLocation = new Location().FromFormattedString(Properties.Settings.Default.HomeLocation);
                    }
                }
            }
            // The remaining parameters come straight from settings with no check against the lists
            // below, so a stored heading or distance that is not one of their keys is kept as is.
            this.Heading = Properties.Settings.Default.RoundtripHeading;
            this.AverageDistance = Properties.Settings.Default.RoundtripAverageDistance;
            this.TransportationMode = Properties.Settings.Default.RoundtripTransportationMode;
            this.RemoveDeadEnds = Properties.Settings.Default.RoundtripRemoveDeadEnds;
        }
        /// <summary>
        /// Clearing the name also clears the coordinates: when a notification for StartLocationName
        /// passes through here with a null or empty value, StartLocation is set to null before the
        /// base notification runs, so an emptied name field does not keep the old point.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(StartLocationName) && string.IsNullOrEmpty(StartLocationName))
            {
                this.StartLocation = null;
            }
            base.OnPropertyChanged(propertyName);
        }
        public string StartLocationName
        {
            get { return this.startLocationName; }
            set
            {
                this.SetProperty(ref this.startLocationName, value);
            }
        }
        public Location StartLocation
        {
            get { return this.startLocation; }
            set
            {
                this.SetProperty(ref this.startLocation, value);
                // StartLocationDisplayText has no setter of its own, so its change notification is
                // raised here whenever the location is assigned.
                this.OnPropertyChanged(nameof(this.StartLocationDisplayText));
            }
        }
        /// <summary>
        /// Text form of StartLocation from the ToFormattedString extension, recomputed on each
        /// read.
        /// </summary>
        public string StartLocationDisplayText
        {
            get
            {
                return this.StartLocation.ToFormattedString();
            }
        }
        /// <summary>
        /// Built on first read and then cached; keys are compass bearings in degrees clockwise from
        /// north in 45-degree steps, for example 90 is east and 225 south-west, each paired with a
        /// localized name.
        /// </summary>
        public Dictionary<int, string> HeadingList
        {
            get 
            {
                if (this.headingList == null)
                {
                    this.headingList = new Dictionary<int, string>();
                    this.headingList.Add(0, Properties.Resources.Bearing_North);
                    this.headingList.Add(45, Properties.Resources.Bearing_NorthEast);
                    this.headingList.Add(90, Properties.Resources.Bearing_East);
                    this.headingList.Add(135, Properties.Resources.Bearing_SouthEast);
                    this.headingList.Add(180, Properties.Resources.Bearing_South);
                    this.headingList.Add(225, Properties.Resources.Bearing_SouthWest);
                    this.headingList.Add(270, Properties.Resources.Bearing_West);
                    this.headingList.Add(315, Properties.Resources.Bearing_NorthWest);
                }
                return this.headingList;
            }
        }
        public int Heading
        {
            get { return this.heading; }
            set
            {
                this.SetProperty(ref this.heading, value);
            }
        }
        /// <summary>
        /// Built on first read and then cached; keys are distances in kilometres and each value is
        /// the same number followed by the localized unit, for example key 25 maps to 25 plus a
        /// space and Text_Kilometres.
        /// </summary>
        public Dictionary<int, string> DistanceList
        {
            get
            {
                if (this.distanceList == null)
                {
                    this.distanceList = new Dictionary<int, string>();
                    this.distanceList.Add(10, "10 " + Properties.Resources.Text_Kilometres);
                    this.distanceList.Add(15, "15 " + Properties.Resources.Text_Kilometres);
                    this.distanceList.Add(20, "20 " + Properties.Resources.Text_Kilometres);
                    this.distanceList.Add(25, "25 " + Properties.Resources.Text_Kilometres);
                    this.distanceList.Add(50, "50 " + Properties.Resources.Text_Kilometres);
                    this.distanceList.Add(75, "75 " + Properties.Resources.Text_Kilometres);
                    this.distanceList.Add(100, "100 " + Properties.Resources.Text_Kilometres);
                    this.distanceList.Add(150, "150 " + Properties.Resources.Text_Kilometres);
                    this.distanceList.Add(200, "200 " + Properties.Resources.Text_Kilometres);
                    this.distanceList.Add(250, "250 " + Properties.Resources.Text_Kilometres);
                    this.distanceList.Add(300, "300 " + Properties.Resources.Text_Kilometres);
                    this.distanceList.Add(350, "350 " + Properties.Resources.Text_Kilometres);
                    this.distanceList.Add(400, "400 " + Properties.Resources.Text_Kilometres);
                    this.distanceList.Add(450, "450 " + Properties.Resources.Text_Kilometres);
                    this.distanceList.Add(500, "500 " + Properties.Resources.Text_Kilometres);
                }
                return this.distanceList;
            }
        }
        public int AverageDistance
        {
            get { return this.averageDistance; }
            set
            {
                this.SetProperty(ref this.averageDistance, value);
            }
        }
        /// <summary>
        /// Built on first read and then cached; keys are the mode identifiers held in
        /// TransportationMode and in settings, values are localized labels, and the three car_avoid
        /// variants share the car travel mode in TravelMode below.
        /// </summary>
        public Dictionary<string, string> TransportationModes
        {
            get
            {
                if (this.transportationModes == null)
                {
                    this.transportationModes = new Dictionary<string, string>();
                    this.transportationModes.Add("car", Properties.Resources.GraphHopperTransportMode_CarOrMotorcycle);
                    this.transportationModes.Add("car_avoid_motorway", Properties.Resources.GraphHopperTransportMode_CarOrMotorcycleAvoidHighways);
                    this.transportationModes.Add("car_avoid_ferry", Properties.Resources.GraphHopperTransportMode_CarOrMotorcycleAvoidFerries);
                    this.transportationModes.Add("car_avoid_toll", Properties.Resources.GraphHopperTransportMode_CarOrMotorcycleAvoidTolls);
                    this.transportationModes.Add("small_truck", Properties.Resources.GraphHopperTransportMode_SmallTruckOrCruiser);
                    this.transportationModes.Add("truck", Properties.Resources.GraphHopperTransportMode_TruckOrCruiser);
                    this.transportationModes.Add("scooter", Properties.Resources.GraphHopperTransportMode_ScooterOrMotorcycle);
                    this.transportationModes.Add("foot", Properties.Resources.GraphHopperTransportMode_Walking);
                    this.transportationModes.Add("hike", Properties.Resources.GraphHopperTransportMode_Hiking);
                    this.transportationModes.Add("bike", Properties.Resources.GraphHopperTransportMode_Bicycle);
                    this.transportationModes.Add("mtb", Properties.Resources.GraphHopperTransportMode_MountainBicycle);
                    this.transportationModes.Add("racingbike", Properties.Resources.GraphHopperTransportMode_RacingBicycle);
                }
                return transportationModes;
            }
        }
        public string TransportationMode
        {
            get { return this.transportationMode; }
            set
            {
                this.SetProperty(ref this.transportationMode, value);
            }
        }
        public bool RemoveDeadEnds
        {
            get { return this.removeDeadEnds; }
            set
            {
                this.SetProperty(ref this.removeDeadEnds, value);
            }
        }
        private ICommand verifyLocationCommand;
        /// <summary>
        /// Enabled only while a start name is entered, since the search dialog is seeded with that
        /// text.
        /// </summary>
        public ICommand VerifyLocationCommand
        {
            get
            {
                if (verifyLocationCommand == null)
                {
                    verifyLocationCommand = new CommandHandler(() => ExecuteVerifyLocationCommand(), () => !string.IsNullOrEmpty(this.StartLocationName));
                }

                return verifyLocationCommand;
            }
        }
        /// <summary>
        /// Opens LocationSearchView modally over MainViewModel.Parent, seeded with the current name
        /// and location; only a true dialog result copies back the chosen point and the name of the
        /// selected entry, and any exception goes to the trace under the Error category instead of
        /// reaching the caller.
        /// </summary>
        private void ExecuteVerifyLocationCommand()
        {
            try
            {
                var view = new LocationSearchView();
                view.Owner = this.MainViewModel.Parent;
                var viewModel = new LocationSearchViewModel(view.locationSearchMap, this.StartLocationName, this.StartLocation);
                view.DataContext = viewModel;


                var res = view.ShowDialog();
                if (res == true)
                {
                    var currentLocation = viewModel.CurrentLocation;
                    // Order matters here: the location is assigned before the name, and if
                    // SelectedLocation is null the name becomes null, which clears the location
                    // just set if that notification reaches OnPropertyChanged above.
                    this.StartLocation = currentLocation;
                    this.StartLocationName = viewModel.SelectedLocation?.Name;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"RoundTripParametersViewModel.ExecuteVerifyLocationCommand failed: {ex}", "Error");
            }
        }

        private ICommand useMyLocationCommand;
        /// <summary>
        /// Enabled only when the main view model has a valid, non-default current position, even
        /// though execution may use the saved home address instead.
        /// </summary>
        public ICommand UseMyLocationCommand
        {
            get
            {
                return useMyLocationCommand ?? (useMyLocationCommand = new CommandHandler(async () => await ExecuteUseMyLocationCommand(), () => this.MainViewModel.MyLocation.IsValid() && !this.MainViewModel.MyLocation.IsDefault()));
            }
        }
        /// <summary>
        /// A saved home address takes precedence: it becomes the name, is forward-geocoded, and the
        /// first hit supplies the coordinates, while no hits keep the previous StartLocation.
        /// Without a home address the current position is used and a reverse lookup fills in the
        /// name, leaving it unchanged on a null result. Unlike the constructor, these lookups are
        /// awaited with no timeout.
        /// </summary>
        private async Task ExecuteUseMyLocationCommand()
        {
            try
            {
                if (!string.IsNullOrEmpty(Properties.Settings.Default.HomeAddress))
                {
                    this.StartLocationName = Properties.Settings.Default.HomeAddress;
                    var addressResult = await new WayPointResolver().TryFindLocationAzureMapsAsync(this.StartLocationName);
                    // A null list makes this expression null, which is not equal to false, so that
                    // case also skips First.
                    if (addressResult?.IsNullOrEmpty() == false)
                    {
                        this.StartLocation = addressResult.First().GetLocation();
                    }
                }
                else if (this.MainViewModel.MyLocation.IsValid() && !this.MainViewModel.MyLocation.IsDefault())
                {
                    this.StartLocation = this.MainViewModel.MyLocation;
                    var azureLocation = await new WayPointResolver().TryFindLocationAzureMapsAsync(this.StartLocation.Latitude, this.StartLocation.Longitude);
                    if (azureLocation != null)
                    {
                        this.StartLocationName = azureLocation.Name;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"RoundTripParametersViewModel.ExecuteUseMyLocationCommand failed: {ex}", "Error");
            }
        }
        private ICommand showStreetViewCommand;
        public ICommand ShowStreetViewCommand
        {
            get
            {
                if (showStreetViewCommand == null)
                {
                    // Always enabled; the execute method checks the location itself and does
                    // nothing for an invalid or default point.
                    showStreetViewCommand = new CommandHandler(() => ExecuteShowStreetViewCommand(), () => true);
                }

                return showStreetViewCommand;
            }
        }
        private void ExecuteShowStreetViewCommand()
        {
            try
            {
                if (StartLocation.IsValid() && !this.StartLocation.IsDefault())
                {
                    // Invariant culture keeps the decimal mark a dot, and the format gives six
                    // decimals with at least two integer digits: latitude 8.5 becomes 08.500000
                    // and -33.8688 becomes -33.868800.
                    string formattedLocation = this.StartLocation.Latitude.ToString("0,0.000000", CultureInfo.InvariantCulture) + "," + this.StartLocation.Longitude.ToString("0,0.000000", CultureInfo.InvariantCulture);
                    // The coordinates go into the cbll parameter of a Google Maps address whose
                    // other parameters are fixed.
                    string url = "https://maps.google.com?cbll=" + formattedLocation + "&cbp=11,0,0,0,0&layer=c";
                    // The window title joins the localized round-trip label with the current start
                    // name.
                    DorsaTia.Views.ModalBrowserView2.NavigateTo(DorsaTia.Properties.Resources.Text_Roundtrip + ": " + this.StartLocationName, url, false, false, false, "RoundtripStartLocation");
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"RoundTripParametersViewModel.ExecuteShowStreetViewCommand failed: {ex}", "Error");
            }
        }
        private ICommand commitCommand;
        public ICommand CommitCommand
        {
            get
            {
                if (commitCommand == null)
                {
                    // Disabled while offline mode is active or in the free edition, so neither can
                    // commit the parameters.
                    commitCommand = new CommandHandler(() => ExecuteCommitCommand(), () => !this.MainViewModel.IsOfflineModeActive && !MainViewModel.IsFreeEdition);
                }

                return commitCommand;
            }
        }
        /// <summary>
        /// Copies every edited value into Settings.Default before calling CommitAction, so the
        /// callback already sees the new values there.
        /// </summary>
        private void ExecuteCommitCommand()
        {
            Properties.Settings.Default.RoundtripHeading = this.Heading;
            Properties.Settings.Default.RoundtripAverageDistance = this.AverageDistance;
            Properties.Settings.Default.RoundtripTransportationMode = this.TransportationMode;
            // Storing the start point and, on the next line, its name lets the constructor's
            // saved-settings branch reuse both without a lookup the next time the dialog opens.
            Properties.Settings.Default.RoundtripStartLocation = this.StartLocation;
            Properties.Settings.Default.RoundtripStartLocationName = this.StartLocationName;
            Properties.Settings.Default.RoundtripRemoveDeadEnds = this.RemoveDeadEnds;
            this.CommitAction.Invoke();
        }
        private ICommand cancelCommand;
        public ICommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                {
                    cancelCommand = new CommandHandler(() => ExecuteCancelCommand(), () => true);
                }

                return cancelCommand;
            }
        }
        /// <summary>
        /// Settings.Default is left untouched, so edits made in the dialog are not carried over.
        /// </summary>
        private void ExecuteCancelCommand()
        {
            this.CancelAction.Invoke();
        }

        /// <summary>
        /// Maps the stored mode string to the routing enum: the four car identifiers all give Car,
        /// and a null or unknown string falls through the switch to the same Car default, so
        /// car_avoid_toll and an empty string both return Car.
        /// </summary>
        public TravelModeEnum TravelMode
        {
            get
            {
                switch (this.TransportationMode)
                {
                    case "car":
                    case "car_avoid_motorway":
                    case "car_avoid_ferry":
                    case "car_avoid_toll":
                        return TravelModeEnum.Car;
                    case "small_truck":
                        return TravelModeEnum.SmallTruck;
                    case "truck":
                        return TravelModeEnum.Truck;
                    case "scooter":
                        return TravelModeEnum.Scooter;
                    case "foot":
                        return TravelModeEnum.Walking;
                    case "hike":
                        return TravelModeEnum.Hiking;
                    case "bike":
                        return TravelModeEnum.Bicycle;
                    case "mtb":
                        return TravelModeEnum.MountainBike;
                    case "racingbike":
                        return TravelModeEnum.RacingBike;
                }
                return TravelModeEnum.Car;
            }
        }
    }
}
