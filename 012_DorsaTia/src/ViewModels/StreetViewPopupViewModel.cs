/*
 * Backs a popup that shows a Street View page in a WebView2 browser and turns the place shown into
 * route or POI actions. Route commands parse a location from StreetViewUrl, close the popup by
 * clearing IsOpen, pass the location to the main view model and redraw the current route. View
 * commands pass the URL to a modal browser window or to the main street view panel.
 * CreateSnapShotCommand runs only in snapshot mode, and every other command except close runs only
 * outside it. Browser, StreetViewUrl and RefreshAction are set from outside after construction.
 */
using Microsoft.Maps.MapControl.WPF;
using Microsoft.Web.WebView2.Wpf;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.Properties;
using DorsaTia.Routing;
using DorsaTia.Views;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Application;
using DorsaTia.CustomControls;
using System.Windows;

namespace DorsaTia.ViewModels
{
    public class StreetViewPopupViewModel : ViewModelBase, IPopupProvider, IPopupCommandProvider
    {
        /// <summary>
        /// The modal-window, POI and snapshot commands use this without a null check. If it is
        /// unset, their catch blocks report or trace the resulting exception.
        /// </summary>
        private WebView2 browser;
        /// <summary>
        /// This is the URL that the route commands parse. Inside this class it is refreshed from
        /// the browser only when the modal window is opened, so later navigation in the popup is
        /// not seen by the route commands, the main street view panel or the snapshot.
        /// </summary>
        private string streetViewUrl;
        /// <summary>
        /// Overwritten by each route command and by the POI command. The POI command reads it back
        /// when the current URL yields no location.
        /// </summary>
        private Location currentLocation;
        private bool isOpen;
        private bool isSnapshotMode;
        private ICommand openInModalWindowCommand;
        private ICommand openInStreetViewCommand;
        private ICommand closeCommand;
        private ICommand startRouteHereCommand;
        private ICommand createViaPointHereCommand;
        private ICommand endRouteHereCommand;
        private ICommand createPOICommand;
        private ICommand createSnapShotCommand;

        /// <summary>
        /// Invoked after a snapshot is added to the POI. It has no null check, so an unset action
        /// throws inside the snapshot command's try block and is shown as an error.
        /// </summary>
        public Action RefreshAction { get; set; }
        /// <summary>
        /// There is nothing to release, so cleanup does nothing.
        /// </summary>
        void IPopupProvider.CleanUp() { }
        bool IPopupProvider.RemainOpen { get; set; }
        /// <summary>
        /// This is the instance passed to the constructor; the route commands call the static
        /// MainViewModel.Current instead.
        /// </summary>
        private MainViewModel MainViewModel { get; }
        public PoiViewModel POI { get; set; }

        /// <summary>
        /// With no POI, the snapshot command takes no image and only closes the popup.
        /// </summary>
        public StreetViewPopupViewModel(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;
        }

        /// <summary>
        /// The POI given here is the one the snapshot command attaches its image to.
        /// </summary>
        public StreetViewPopupViewModel(MainViewModel mainViewModel, PoiViewModel poi)
        {
            MainViewModel = mainViewModel;
            POI = poi;
        }

        #region Properties

        public WebView2 Browser
        {
            get => browser;
            set => SetProperty(ref browser, value);
        }

        public string StreetViewUrl
        {
            get => streetViewUrl;
            set => SetProperty(ref streetViewUrl, value);
        }

        public Location CurrentLocation
        {
            get => currentLocation;
            set => SetProperty(ref currentLocation, value);
        }

        public bool IsOpen
        {
            get => isOpen;
            set => SetProperty(ref isOpen, value);
        }

        public bool IsSnapshotMode
        {
            get => isSnapshotMode;
            set => SetProperty(ref isSnapshotMode, value);
        }

        /// <summary>
        /// Gets the command to open the StreetView in a modal window
        /// </summary>
        public ICommand OpenInModalWindowCommand => openInModalWindowCommand ?? (openInModalWindowCommand = new CommandHandler(() => ExecuteOpenInModalWindowCommand(), () => !IsSnapshotMode));

        /// <summary>
        /// Runs only outside snapshot mode. The popup is hidden before the new window is opened.
        /// </summary>
        private void ExecuteOpenInModalWindowCommand()
        {
            try
            {
                //Update URL
                IsOpen = false;
                // If the user has browsed away inside the popup, the browser's current address
                // replaces the stored URL, so the modal window opens the page now shown. A null
                // Browser or Source throws and lands in the catch.
                if (Browser.Source.AbsoluteUri != StreetViewUrl)
                {
                    StreetViewUrl = Browser.Source.AbsoluteUri;
                }

                //Create new streetview window
                ModalBrowserView2.NavigateTo(StreetViewUrl, false, true, false, Guid.NewGuid().ToString());
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show($"ExecuteOpenInModalWindowCommand failed: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Gets the command to open the streetview in the maps port window
        /// </summary>
        public ICommand OpenInStreetViewCommand => openInStreetViewCommand ?? (openInStreetViewCommand = new CommandHandler(() => ExecuteOpenInStreetViewCommand(), () => !IsSnapshotMode));

        private void ExecuteOpenInStreetViewCommand()
        {
            try
            {
                // The flag is set before the hotel map and database views are switched off. The
                // check below sets it again if, after those changes, neither the street view flag
                // nor the external street view flag is true.
                IsOpen = false;
                MainViewModel.IsStreetViewActive = true;
                if (MainViewModel.IsHotelMapActive) MainViewModel.IsHotelMapActive = false;
                if (MainViewModel.IsDatabaseViewActive) MainViewModel.IsDatabaseViewActive = false;
                if (!MainViewModel.IsStreetViewActive && !MainViewModel.IsExternalStreetViewActive)
                {
                    MainViewModel.IsStreetViewActive = true;
                }

                // Hands over the stored URL, not the browser's current address, so pages reached
                // by navigating inside the popup are not carried across.
                MainViewModel.StreetViewUrl = StreetViewUrl;
                MainViewModel.IsStreetViewUrlValid = true;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show($"ExecuteOpenInModalWindowCommand failed: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Gets the command to close the popup window
        /// </summary>
        public ICommand CloseCommand => closeCommand ?? (closeCommand = new CommandHandler(() => ExecuteCloseCommand(), () => true));

        private void ExecuteCloseCommand()
        {
            IsOpen = false;
        }

        /// <summary>
        /// Gets the command to start a new route here at the given url in the popup browser view
        /// </summary>
        public ICommand StartRouteHereCommand => startRouteHereCommand ?? (startRouteHereCommand = new CommandHandler(async () => await ExecuteStartRouteHereCommand(), () => !IsSnapshotMode));

        /// <summary>
        /// Runs only outside snapshot mode. If the URL gives no location or an invalid one, nothing
        /// happens and the popup stays open. Otherwise the popup closes, the route start is awaited
        /// and the current route is redrawn.
        /// </summary>
        private async Task ExecuteStartRouteHereCommand()
        {
            try
            {
                CurrentLocation = UrlHelper.TryGetLocationFromUrl(StreetViewUrl);
                if (CurrentLocation != null)
                {
                    if (CurrentLocation.IsValid())
                    {
                        IsOpen = false;
                        // Awaited, so the redraw on the next line runs only after the start has
                        // completed.
                        await MainViewModel.Current.StartRouteAtLocationAsync(CurrentLocation);
                        MainViewModel.Current.DisplayRouteOnMap(MainViewModel.Current.CurrentRoute, false, false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are traced with the full exception and reported to the user through a
                // localized dialog rather than the exception text.
                Trace.WriteLine($"StreetviewPopupViewModel.ExecuteStartRouteHereCommand failed: {ex}", "Error");
                MessageDialog.Show(Properties.Resources.Error_FailedToStartARoutePleaseSelectToAValidLocation);
            }
        }

        /// <summary>
        /// Gets the command to add this location to the current route
        /// </summary>
        public ICommand CreateViaPointHereCommand => createViaPointHereCommand ?? (createViaPointHereCommand = new CommandHandler(() => ExecuteCreateViaPointHereCommand(), 
            () => !IsSnapshotMode && MainViewModel.CurrentRoute != null && MainViewModel.CurrentRoute.RoutePoints != null && MainViewModel.CurrentRoute.RoutePoints.Count >= 2));

        /// <summary>
        /// Enabled only outside snapshot mode and only when the injected main view model has a
        /// route with at least two route points; a route holding one point leaves the command
        /// disabled. The via point itself is added through MainViewModel.Current. A missing or
        /// invalid location does nothing, as in the start command.
        /// </summary>
        private void ExecuteCreateViaPointHereCommand()
        {
            try
            {
                CurrentLocation = UrlHelper.TryGetLocationFromUrl(StreetViewUrl);
                if (CurrentLocation != null)
                {
                    if (CurrentLocation.IsValid())
                    {
                        IsOpen = false;
                        MainViewModel.Current.CreateViaPointFromLocation(CurrentLocation);
                        MainViewModel.Current.DisplayRouteOnMap(MainViewModel.Current.CurrentRoute, false, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"StreetviewPopupViewModel.ExecuteCreateViaPointHereCommand failed: {ex}", "Error");
                MessageDialog.Show(Properties.Resources.Error_FailedToCreateARouteToThisLocationPleaseSelectAValidLocation);
            }
        }

        /// <summary>
        /// Gets the command to end a route here at the given url in the popup browser view
        /// </summary>
        public ICommand EndRouteHereCommand => endRouteHereCommand ?? (endRouteHereCommand = new CommandHandler(() => ExecuteEndRouteHereCommand(), () => !IsSnapshotMode));

        /// <summary>
        /// Enabled only outside snapshot mode, so unlike the via point command it needs no existing
        /// route. An unparsable or invalid location leaves the popup open with no message.
        /// </summary>
        private void ExecuteEndRouteHereCommand()
        {
            try
            {
                CurrentLocation = UrlHelper.TryGetLocationFromUrl(StreetViewUrl);
                if (CurrentLocation != null)
                {
                    if (CurrentLocation.IsValid())
                    {
                        IsOpen = false;
                        MainViewModel.Current.CreateRouteToLocation(CurrentLocation);
                        MainViewModel.Current.DisplayRouteOnMap(MainViewModel.Current.CurrentRoute, false, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"StreetviewPopupViewModel.ExecuteEndRouteHereCommand failed: {ex}", "Error");
                MessageDialog.Show(Properties.Resources.Error_FailedToCreateARouteToThisLocationPleaseSelectAValidLocation);
            }
        }

        /// <summary>
        /// Creates a POI and adds a snapshot image - Switches to POI section
        /// </summary>
        public ICommand CreatePOICommand => createPOICommand ?? (createPOICommand = new CommandHandler(async () => await ExecuteCreatePOICommand(),
            () => !IsSnapshotMode));

        private async Task ExecuteCreatePOICommand()
        {
            try
            {
                // Uses the browser's current address rather than StreetViewUrl, so this command
                // follows navigation inside the popup. A null Source gives a null URL.
                var url = Browser.Source?.AbsoluteUri;
                if (UrlHelper.CanCreatePOI(url))
                {
                    // When CanCreatePOI rejects the URL, CurrentLocation keeps its previous value,
                    // for example the location parsed by an earlier route command, and the POI is
                    // placed there.
                    CurrentLocation = UrlHelper.TryGetLocationFromUrl(url);
                }

                // With no usable location the command returns silently: no screenshot, no message,
                // and the popup stays open.
                if (CurrentLocation == null || !CurrentLocation.IsValid())
                {
                    return;
                }

                //Create an image
                var screenShot = await Browser.TakeWebScreenshot();
                // The screenshot is taken before IsOpen is cleared. A null result ends the command
                // with the popup still open.
                if (screenShot != null)
                {
                    //Create a POI from the given location
                    IsOpen = false;
                    // Name and address are looked up one after the other for the same coordinates.
                    // An empty or null name falls back to a fixed label, while the address is
                    // passed on as returned.
                    var parent = MainViewModel.GetMainWindow();
                    var wayPointResolver = new WayPointResolver();
                    var poiName = await wayPointResolver.TryFindLocationNameAsync(CurrentLocation.Latitude, CurrentLocation.Longitude);
                    if (string.IsNullOrEmpty(poiName))
                    {
                        poiName = "Streetview Image";
                    }

                    var poiAddress = await wayPointResolver.TryFindLocationAddressAsync(CurrentLocation.Latitude, CurrentLocation.Longitude);
                    // Every POI made here gets the scenic point category and keeps the page URL.
                    // It is not stored here; it is sent as a message asking for editing before it
                    // is added.
                    var poi = new PoiViewModel(parent, CurrentLocation, poiName, poiAddress, Resources.POICategories_Items_Scenic_Point, url);

                    //Add image to POI
                    Messenger.Default.Send(new AddPOIToPOIsMessage(parent, poi, screenShot, AddPOIAction.EditBeforeAdding));
                }
            }
            catch (Exception ex)
            {
                // Errors are only traced; unlike the route commands, the user sees no message.
                Trace.WriteLine($"StreetviewPopupViewModel.ExecuteCreatePOICommand failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Creates a snapshot image from the streetview image and switches back to POI section view
        /// </summary>
        public ICommand CreateSnapShotCommand => createSnapShotCommand ?? (createSnapShotCommand = new CommandHandler(() => ExecuteCreateSnapShotCommand(),
            () => IsSnapshotMode));

        /// <summary>
        /// Runs only in snapshot mode. It is declared async void and bound through a non-async
        /// lambda, so the command does not await it. Exceptions thrown after the await are still
        /// caught by this try block.
        /// </summary>
        private async void ExecuteCreateSnapShotCommand()
        {
            try
            {
                if (POI != null)
                {
                    //Create an image
                    var screenShot = await Browser.TakeWebScreenshot();
                    // With no screenshot, nothing is added, but the popup still closes below.
                    if (screenShot != null)
                    {
                        //Add image to POI
                        StreetViewImageHelper.AddImageToPOI(POI, screenShot, StreetViewUrl);
                        // The image is stored with StreetViewUrl rather than the browser's current
                        // address, and RefreshAction is called only after the image is added.
                        RefreshAction.Invoke();
                    }
                }

                // Reached whether or not a POI or image exists, so the popup closes unless an
                // exception is thrown first.
                IsOpen = false;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show($"CreateSnapShotCommand failed: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion
    }
}
