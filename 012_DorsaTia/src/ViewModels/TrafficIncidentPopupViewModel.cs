/*
 * Drives the details popup for one traffic incident. Assigning IncidentData triggers Refresh,
 * which turns its short fields into localized display strings, a Location and a coordinate text.
 * The commands act on that state: close hides the popup, and delete removes every map pushpin with
 * the same incident id. Create-POI imports the incident as a point of interest and then deletes
 * its pushpin, and open-location shows a Google Maps Street View URL in another popup. Each
 * command first clears RemainOpen and IsOpen, and each catches its own exceptions, logging them or
 * showing them in a message box.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using Microsoft.Maps.MapControl.WPF;

using DorsaTia.AzureMaps.Api;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Routing;
using Messaging = GalaSoft.MvvmLight.Messaging;
using CategoryEnum = DorsaTia.Api.AzureMaps.CategoryEnum;
using DelayMagnitudeEnum = DorsaTia.Api.AzureMaps.DelayMagnitudeEnum;

namespace DorsaTia.ViewModels
{
    public class TrafficIncidentPopupViewModel : ViewModelBase, IPopupProvider, IPopupCommandProvider
    {
        #region Public properties

        #region IPopupConmmandProvider

        /// <summary>
        /// Part of the popup command contract; every command here resets it to false before
        /// closing.
        /// </summary>
        public bool RemainOpen { get; set; }

        #endregion

        public void CleanUp()
        {
        }

        /// <summary>
        /// Used for the map's children; the other calls in this class go through
        /// MainViewModel.Current instead.
        /// </summary>
        public MainViewModel MainViewModel { get; set; }

        private string incidentId = null;
        /// <summary>
        /// Copied from IncidentData.id by Refresh; the delete command matches pushpins against it.
        /// </summary>
        public string IncidentId { get { return incidentId; } set { SetProperty(ref incidentId, value); } }

        private Poi incidentData = null;
        public Poi IncidentData { get { return incidentData; } set { SetProperty(ref incidentData, value); } }

        private bool isOpen = false;
        /// <summary>
        /// Set to true by TrafficIncidentViewModel's details command after IncidentData is
        /// assigned; every command here sets it to false.
        /// </summary>
        public bool IsOpen { get { return isOpen; } set { SetProperty(ref isOpen, value); } }

        private string cause = null;
        public string Cause { get { return cause; } set { SetProperty(ref cause, value); } }

        private string details = null;
        public string Details { get { return details; } set { SetProperty(ref details, value); } }

        private string length = null;
        public string Length { get { return length; } set { SetProperty(ref length, value); } }

        private string category = null;
        public string Category { get { return category; } set { SetProperty(ref category, value); } }

        private string delay = null;
        public string Delay { get { return delay; } set { SetProperty(ref delay, value); } }

        private string delayMagnitude = null;
        public string DelayMagnitude { get { return delayMagnitude; } set { SetProperty(ref delayMagnitude, value); } }

        private string roadNumber = null;
        public string RoadNumber { get { return roadNumber; } set { SetProperty(ref roadNumber, value); } }

        private string roadFrom = null;
        public string RoadFrom { get { return roadFrom; } set { SetProperty(ref roadFrom, value); } }

        private string roadTo = null;
        public string RoadTo { get { return roadTo; } set { SetProperty(ref roadTo, value); } }

        // Start at
        private string startDate = null;
        public string StartDate { get { return startDate; } set { SetProperty(ref startDate, value); } }

        // End at
        private string endDate = null;
        public string EndDate { get { return endDate; } set { SetProperty(ref endDate, value); } }

        private Location location = null;
        public Location Location { get { return location; } set { SetProperty(ref location, value); } }

        private string locationDisplayText = null;
        public string LocationDisplayText { get { return locationDisplayText; } set { SetProperty(ref locationDisplayText, value); } }

        #endregion

        #region Construction

        public TrafficIncidentPopupViewModel(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;
        }

        #endregion

        #region Update

        public override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // Each IncidentData change notification recomputes all display properties before the
            // notification is passed on.
            if (propertyName == nameof(IncidentData))
            {
                Refresh();
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Rebuilds each display property from IncidentData, and a missing or non-positive value
        /// becomes null. For example, dl = 600 gives "&lt;Delay&gt;: 10 &lt;Minutes&gt;" and l =
        /// 250 gives "&lt;Length&gt;: 250 m".
        /// </summary>
        private void Refresh()
        {
            IncidentId = IncidentData?.id;
            // A present ic is cast straight to CategoryEnum; a value with no case in
            // GetCategoryDisplayText yields an empty string rather than null.
            Category = IncidentData?.ic != null ? GetCategoryDisplayText((CategoryEnum)IncidentData.ic) : null;

            // Only a positive ty is translated; a zero, negative or missing value leaves
            // DelayMagnitude null.
            if (IncidentData?.ty > 0)
            {
                DelayMagnitude = GetDelayMagnitudeDisplayText((DelayMagnitudeEnum)IncidentData.ty);
            }
            else
            {
                DelayMagnitude = null;
            }

            Cause = IncidentData?.d;
            Details = IncidentData?.c;
            // Road, from and to lines carry their localized labels, so r = "B12" gives "<Road>:
            // B12".
            RoadNumber = IncidentData?.r != null ? string.Format("{0}: {1}", Properties.Resources.Text_Road, IncidentData.r) : null;
            RoadFrom = IncidentData?.f != null ? string.Format("{0}: {1}", Properties.Resources.Text_From, IncidentData.f) : null;
            RoadTo = IncidentData?.t != null ? string.Format("{0}: {1}", Properties.Resources.Text_To, IncidentData.t) : null;
            Length = IncidentData?.l > 0 ? string.Format("{0}: {1} m", Properties.Resources.Text_Length, (IncidentData.l)) : null;
            // dl is divided by 60 for display in minutes, so 900 becomes 15.
            Delay = IncidentData?.dl > 0 ? string.Format("{0}: {1} {2}", Properties.Resources.Text_Delay, (IncidentData.dl / 60), Properties.Resources.Text_Minutes) : null;
            // TryParse uses the current culture and returns false for null, so a missing or
            // unparseable date leaves StartDate null. EndDate below follows the same rule.
            if (DateTime.TryParse(IncidentData?.sd, out DateTime startDateTime))
            {
                StartDate = startDateTime.ToShortDateString();
            }
            else
            {
                StartDate = null;
            }
            if (DateTime.TryParse(IncidentData?.ed, out DateTime endDateTime))
            {
                EndDate = endDateTime.ToShortDateString();
            }
            else
            {
                EndDate = null;
            }
            // p.y becomes the latitude and p.x the longitude.
            Location = IncidentData != null ? new Location() { Latitude = IncidentData.p.y, Longitude = IncidentData.p.x } : null;
            if (Location != null)
            {
                // Uses the invariant culture, a grouping comma and five decimals, so 48.137 gives
                // "48.13700". The two values are then joined with ", ".
                var latitude = Location.Latitude.ToString("0,0.00000", CultureInfo.InvariantCulture);
                var longitude = Location.Longitude.ToString("0,0.00000", CultureInfo.InvariantCulture);
                LocationDisplayText = latitude + ", " + longitude;
            }
            else
            {
                LocationDisplayText = null;
            }
        }

        /// <summary>
        /// Maps each named magnitude to its localized resource text; any other value gives an empty
        /// string.
        /// </summary>
        public static string GetDelayMagnitudeDisplayText(DelayMagnitudeEnum delayMagnitude)
        {
            switch (delayMagnitude)
            {
                case DelayMagnitudeEnum.Unknown:
                    return Properties.Resources.Text_Unknown;
                case DelayMagnitudeEnum.Minor:
                    return Properties.Resources.Text_Minor;
                case DelayMagnitudeEnum.Major:
                    return Properties.Resources.Text_Major;
                case DelayMagnitudeEnum.Moderate:
                    return Properties.Resources.Text_Moderate;
                case DelayMagnitudeEnum.Indefinite:
                    return Properties.Resources.Text_Indefinite;
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Same scheme for incident categories. Jam maps to Text_TrafficJam and RoadWorks to
        /// Text_Roadwork, and unlisted values give an empty string.
        /// </summary>
        public static string GetCategoryDisplayText(CategoryEnum category)
        {
            switch (category)
            {
                case CategoryEnum.Unknown:
                    return Properties.Resources.Text_Unknown;
                case CategoryEnum.Accident:
                    return Properties.Resources.Text_Accident;
                case CategoryEnum.Fog:
                    return Properties.Resources.Text_Fog;
                case CategoryEnum.DangerousConditions:
                    return Properties.Resources.Text_DangerousConditions;
                case CategoryEnum.Rain:
                    return Properties.Resources.Text_Rain;
                case CategoryEnum.Ice:
                    return Properties.Resources.Text_Ice;
                case CategoryEnum.Jam:
                    return Properties.Resources.Text_TrafficJam;
                case CategoryEnum.LaneClosed:
                    return Properties.Resources.Text_LaneClosed;
                case CategoryEnum.RoadClosed:
                    return Properties.Resources.Text_RoadClosed;
                case CategoryEnum.RoadWorks:
                    return Properties.Resources.Text_Roadwork;
                case CategoryEnum.Wind:
                    return Properties.Resources.Text_Wind;
                case CategoryEnum.Flooding:
                    return Properties.Resources.Text_Flooding;
                case CategoryEnum.Detour:
                    return Properties.Resources.Text_Detour;
                case CategoryEnum.Cluster:
                    return Properties.Resources.Text_Cluster;
                case CategoryEnum.BrokenDownVehicle:
                    return Properties.Resources.Text_BrokenDownVehicle;
                default:
                    return String.Empty;
            }
        }

        #endregion

        #region Close

        private System.Windows.Input.ICommand closeCommand;
        public System.Windows.Input.ICommand CloseCommand { get { return closeCommand ?? (closeCommand = new CommandHandler(() => ExecuteCloseCommand(), () => { return true; })); } }
        /// <summary>
        /// Only hides the popup; the incident's pushpin stays on the map.
        /// </summary>
        private void ExecuteCloseCommand()
        {
            try
            {
                // close always
                RemainOpen = false;
                IsOpen = false;
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("TrafficIncidentPopupViewModel.ExecuteCloseCommand failed: {0}", exc), "Error");
            }
        }

        #endregion

        #region Delete

        private System.Windows.Input.ICommand deleteCommand;
        public System.Windows.Input.ICommand DeleteCommand { get { return deleteCommand ?? (deleteCommand = new CommandHandler(() => ExecuteDeleteCommand(), () => { return true; })); } }
        /// <summary>
        /// Hides the popup, then removes from the map's children every Pushpin whose DataContext is
        /// a TrafficIncidentViewModel with the same incident id. If none match, nothing is removed.
        /// </summary>
        private void ExecuteDeleteCommand()
        {
            try
            {
                // close always
                RemainOpen = false;
                IsOpen = false;

                // remove from map
                var pushpins = MainViewModel.Map.Children.OfType<Pushpin>().Where(p => p != null && p.DataContext is TrafficIncidentViewModel incident && incident.IncidentData.id == IncidentId).ToList();
                if (pushpins != null && !pushpins.IsNullOrEmpty())
                {
                    foreach (var pushpin in pushpins)
                    {
                        MainViewModel.Map.Children.Remove(pushpin);
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("TrafficIncidentPopupViewModel.ExecuteDeleteCommand failed: {0}", exc), "Error");
            }
        }

        #endregion

        #region CreatePOI

        private System.Windows.Input.ICommand createPOICommand;
        public System.Windows.Input.ICommand CreatePOICommand { get { return createPOICommand ?? (createPOICommand = new CommandHandler(async () => await ExecuteCreatePOICommand(), () => { return true; })); } }
        /// <summary>
        /// The popup closes before the address lookup is awaited. If ImportPOIAsync returns null,
        /// because the location is invalid or a step failed, nothing else happens and the pushpin
        /// stays.
        /// </summary>
        private async Task ExecuteCreatePOICommand()
        {
            try
            {
                // close always
                RemainOpen = false;
                IsOpen = false;

                // create poi
                var poi = await ImportPOIAsync();
                if (poi != null)
                {
                    poi.IsVisible = true;
                    // Announces the POI, turns IsPOIsVisible on and calls DisplayPOIsOnMap with a
                    // null argument, all before the incident pushpin is removed.
                    Messaging.Messenger.Default.Send(new POIChangedMessage(poi));
                    ViewModels.MainViewModel.Current.IsPOIsVisible = true;
                    ViewModels.MainViewModel.Current.DisplayPOIsOnMap(null);

                    // remove from map
                    ExecuteDeleteCommand();
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("TrafficIncidentPopupViewModel.ExecuteCreatePOICommand failed: {0}", exc), "Error");
            }
        }
        /// <summary>
        /// Builds a PoiViewModel from the popup state and sends it for import with
        /// AddPOIToPOIsMessage. It returns null when Location fails IsValid, and it shows an error
        /// box and returns null if any step throws.
        /// </summary>
        private async Task<PoiViewModel> ImportPOIAsync()
        {
            try
            {
                // make sure
                if (Location.IsValid())
                {
                    PoiViewModel poi = new PoiViewModel();

                    // set default values
                    poi.GUID = Guid.NewGuid().ToString();
                    // The incident's Details text, taken from its c field, becomes the POI name.
                    poi.Name = Details;

                    // copy coords
                    poi.Location = new Location() { Latitude = Location.Latitude, Longitude = Location.Longitude };

                    // find the address
                    WayPointResolver resolver = new WayPointResolver();
                    // Reverse address lookup; when it finds nothing, Address is left unset.
                    var address = await resolver.TryFindAddressAsync(Location);
                    if (address != null)
                    {
                        poi.Address = address.FormattedAddress;
                    }

                    // set the type
                    poi.POIType = POITypeManager.Current.GetItemAddIfNotExists(Properties.Resources.Text_TrafficIncident);
                    // Type and category are looked up by display text and created when missing.
                    // The category text is the one Refresh produced, which is null when the
                    // incident has no ic.
                    poi.POICategory = POICategoryManager.Current.GetItemAddIfNotExists(Category);

                    // import
                    Messaging.Messenger.Default.Send(new AddPOIToPOIsMessage(poi, AddPOIAction.ImportPOI));

                    // The import message is sent before returning, so the import is requested
                    // before the caller marks the POI visible.
                    return poi;
                }
            }
            catch (Exception exc)
            {
                MessageBoxEx.Show(exc.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return null;
        }

        #endregion

        #region OpenLocation

        private System.Windows.Input.ICommand openLocationCommand;
        public System.Windows.Input.ICommand OpenLocationCommand { get { return openLocationCommand ?? (openLocationCommand = new CommandHandler(() => ExecuteOpenLocationCommand(), () => { return true; })); } }
        /// <summary>
        /// Builds a Street View link from six-decimal invariant coordinates and heading 0, then
        /// opens it in the shared street-view popup. For example, 48.137, 11.575 gives
        /// cbll=48.137000,11.575000 and cbp=11,0,0,0,0. Both the inner and the outer handler only
        /// log.
        /// </summary>
        private void ExecuteOpenLocationCommand()
        {
            try
            {
                try
                {
                    // close always
                    RemainOpen = false;
                    IsOpen = false;

                    // open external streetview popup
                    var lat = Location.Latitude.ToString("0,0.000000", CultureInfo.InvariantCulture);
                    var lon = Location.Longitude.ToString("0,0.000000", CultureInfo.InvariantCulture);
                    var location = lat + "," + lon;
                    var heading = 0;
                    var url = "https://maps.google.com/?cbll=" + location + string.Format("&cbp=11,{0},0,0,0&layer=c", heading);
                    MainViewModel.Current.StreetviewSnapshotPopupViewModel.StreetViewUrl = url;
                    MainViewModel.Current.StreetviewSnapshotPopupViewModel.IsOpen = true;
                }
                catch (Exception exc)
                {
                    Trace.WriteLine(string.Format("InfoPopupViewModel.OpenStreetviewPopup failed: {0}", exc), "Error");
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("TrafficIncidentPopupViewModel.ExecuteOpenLocationCommand failed: {0}", exc), "Error");
            }
        }

        #endregion
    }
}
