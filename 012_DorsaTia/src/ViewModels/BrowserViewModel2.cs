/*
 * Drives one embedded WebView2 browser pane and links what it shows to the map, POI and route
 * features. Navigation flows through two properties. Setting Url records it in UrlHistory, sets
 * CurrentUrl and navigates. Each CurrentUrl change, whether it comes from navigation, a favorite
 * or a load-end message, re-derives the POI flag, the Google Maps route flag and the location from
 * the address. Messenger messages, filtered by BrowserInstance or by Sender, keep several open
 * panes apart, and location-found messages turn hotel, pitch and camping pages into POIs. Commands
 * act on the browser, broadcast the same action for MainViewModel, or pass the current location to
 * route building.
 */
using BingMapsRESTToolkit;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using DorsaTia.Commands;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Routing;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// Each browser pane gets its own instance, identified by BrowserInstance. Shared message types
    /// carry that value, so each instance can react only to its own traffic. Most of the behaviour
    /// runs in the OnPropertyChanged override, keyed on the property name, rather than inside the
    /// property setters, which only store the value through SetProperty.
    /// </summary>
    public class BrowserViewModel2 : ViewModelBase
    {
        #region Private members

        bool _isVisible;

        Microsoft.Web.WebView2.Wpf.WebView2 _browser;

        /// <summary>
        /// Location parsed from CurrentUrl, or set by the location-found handlers and by the route
        /// context commands. It may be null, for example after a URL without coordinates has been
        /// parsed.
        /// </summary>
        Microsoft.Maps.MapControl.WPF.Location _currentLocation;

        /// <summary>
        /// Re-derived from CurrentUrl on every change and forced to true by each location-found
        /// handler. It is read by the CanExecute of CreatePOICommand.
        /// </summary>
        bool _canCreatePOI;

        bool _isOpenInExternalBrowserEnabled;

        /// <summary>
        /// Re-derived from CurrentUrl on every change. It gates three commands: route creation,
        /// opening the route externally and instant sharing.
        /// </summary>
        bool _canCreateRouteFromGoogleMaps;

        /// <summary>
        /// Navigation target behind Url. The CurrentUrl branch of OnPropertyChanged writes this
        /// field directly, so it can change without raising a Url notification and without
        /// navigating.
        /// </summary>
        string _url;

        /// <summary>
        /// Visited URLs in first-seen order, with no duplicates. The list is created on first read
        /// of UrlHistory. Its first entry is the page that HomeCommand returns to.
        /// </summary>
        List<string> _urlHistory;

        string _currentUrl;

        /// <summary>
        /// Preview POI built from a booking.com hotel page. OnUrlChanged hides it on the map and
        /// drops it whenever Url changes on an initialized browser.
        /// </summary>
        PoiViewModel _poiHotel;

        /// <summary>
        /// POI built from a stellplatz or camping page. Unlike the hotel POI, it is never shown as
        /// a map preview and OnUrlChanged does not clear it.
        /// </summary>
        PoiViewModel _poiStellplatz;

        bool _isLoading;

        bool _isFocused;

        /// <summary>
        /// Identity of this pane. The load-end and view-message handlers compare it against
        /// incoming messages, and the route context commands require the Map value.
        /// </summary>
        BrowserInstanceEnum _browserInstance;

        List<BrowserFavorite> _favorites;

        BrowserFavorite _currentFavorite;

        /// <summary>
        /// One-shot script that TakePendingScript hands out and clears.
        /// </summary>
        string _pendingScript;

        bool _hasFavorites;

        /// <summary>
        /// Sets/gets the parent MvvmViewModel
        /// </summary>
        public MainViewModel MainViewModel { get; }
        #endregion

        #region Events

        /// <summary>
        /// implement change notification
        /// </summary>
        public event EventHandler VisibleChanged;

        /// <summary>
        /// On Visible Changed
        /// </summary>
        private void OnVisibleChanged()
        {
            // Raised with empty arguments from OnPropertyChanged whenever an IsVisible
            // notification passes through it.
            VisibleChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region Public Properties

        #region IsVisible

        /// <summary>
        /// Sets/gets the IsVisible property
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                SetProperty(ref _isVisible, value);
            }
        }
        #endregion

        #region Browser

        /// <summary>
        /// Sets/gets the Browser view
        /// </summary>
        public Microsoft.Web.WebView2.Wpf.WebView2 Browser
        {
            get => _browser;
            set
            {
                SetProperty(ref _browser, value);
            }
        }
        #endregion

        #region CurrentLocation

        /// <summary>
        /// Sets/gets the current location if present in URL
        /// </summary>
        public Microsoft.Maps.MapControl.WPF.Location CurrentLocation
        {
            get => _currentLocation;
            set
            {
                SetProperty(ref _currentLocation, value);
            }
        }
        #endregion

        #region CanCreatePOI

        /// <summary>
        /// Sets/gets wether a POI can be created fro mthe URL
        /// </summary>
        public bool CanCreatePOI
        {
            get => _canCreatePOI;
            set
            {
                SetProperty(ref _canCreatePOI, value);
            }
        }
        #endregion

        #region IsOpenInExternalBrowserEnabled

        /// <summary>
        /// Sets/gets wether the "Open in external browser" toolbar menu option is enabled
        /// </summary>
        public bool IsOpenInExternalBrowserEnabled
        {
            get => _isOpenInExternalBrowserEnabled;
            set
            {
                SetProperty(ref _isOpenInExternalBrowserEnabled, value);
            }
        }
        #endregion

        #region CanCreateRouteFromGoogleMaps

        /// <summary>
        /// Sets/gets wether a route can be created from a Google Maps Route URL
        /// </summary>
        public bool CanCreateRouteFromGoogleMaps
        {
            get => _canCreateRouteFromGoogleMaps;
            set
            {
                SetProperty(ref _canCreateRouteFromGoogleMaps, value);
            }
        }
        #endregion

        #region Url

        /// <summary>
        /// Gets/sets the URL to navigate to
        /// </summary>
        public string Url
        {
            get => _url;
            set
            {
                SetProperty(ref _url, value);
            }
        }
        #endregion

        #region UrlHistory

        /// <summary>
        /// Gets/sets the collection of all viewed URLs
        /// </summary>
        public List<string> UrlHistory
        {
            get
            {
                // Creating the list on first access means callers never see null, even before the
                // first navigation.
                if (_urlHistory == null)
                {
                    _urlHistory = new List<string>();
                }
                return _urlHistory;
            }
        }
        #endregion

        #region CurrentUrl

        /// <summary>
        /// Gets/sets the current complete URL
        /// </summary>
        public string CurrentUrl
        {
            get => _currentUrl;
            set
            {
                SetProperty(ref _currentUrl, value);
            }
        }
        #endregion

        #region PoiHotel

        /// <summary>
        /// Gets/sets a POI for a hotel which might be displayed in the POI layer
        /// </summary>
        public PoiViewModel POIHotel
        {
            get => _poiHotel;
            set
            {
                SetProperty(ref _poiHotel, value);
            }
        }
        #endregion

        #region PoiStellplatz

        /// <summary>
        /// Gets/sets a POI for a Stellplatz which might be displayed in the POI layer
        /// </summary>
        public PoiViewModel POIStellplatz
        {
            get => _poiStellplatz;
            set
            {
                SetProperty(ref _poiStellplatz, value);
            }
        }
        #endregion

        #region IsLoading

        /// <summary>
        /// Gets/sets wether the map is being loaded
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                SetProperty(ref _isLoading, value);
            }
        }
        #endregion

        #region IsFocused

        /// <summary>
        /// Gets/sets wether the browser has the input focus
        /// </summary>
        public bool IsFocused
        {
            get => _isFocused;
            set
            {
                SetProperty(ref _isFocused, value);
            }
        }
        #endregion

        #region BrowserInstance

        /// <summary>
        /// Gets/sets the browser instance
        /// </summary>
        public BrowserInstanceEnum BrowserInstance
        {
            get => _browserInstance;
            set
            {
                SetProperty(ref _browserInstance, value);
            }
        }
        #endregion

        #region Favorites

        /// <summary>
        /// Gets/sets the list of browser favorites
        /// </summary>
        public List<BrowserFavorite> Favorites
        {
            get => _favorites;
            set
            {
                SetProperty(ref _favorites, value);
            }
        }
        #endregion

        #region CurrentFavorite

        /// <summary>
        /// Gets/sets the currently selected browser favorite
        /// </summary>
        public BrowserFavorite CurrentFavorite
        {
            get => _currentFavorite;
            set
            {
                SetProperty(ref _currentFavorite, value);
                // IsFavoritesListEnabled has no setter of its own, so its dependents are notified
                // here and in the HasFavorites setter.
                OnPropertyChanged(nameof(IsFavoritesListEnabled));

            }
        }
        #endregion

        #region HasFavorites

        /// <summary>
        /// Gets/sets wether there are any favorites in the list
        /// </summary>
        public bool HasFavorites
        {
            get => _hasFavorites;
            set
            {
                SetProperty(ref _hasFavorites, value);
                OnPropertyChanged(nameof(IsFavoritesListEnabled));
            }
        }
        #endregion

        #region IsFavoritesListEnabled

        /// <summary>
        /// Sets/gets wether the favorites list shall be enabled
        /// </summary>
        public bool IsFavoritesListEnabled
        {
            // Mirrors HasFavorites only. CurrentFavorite has no influence on the value, even
            // though its setter also raises this notification.
            get => HasFavorites;
        }
        #endregion

        /// <summary>
        /// Indicates whether the browser has been initialized.
        /// </summary>
        public bool IsBrowserInitialized => Browser != null && Browser.IsInitialized;

        #endregion

        #region Public Methods
        /// <summary>
        /// Cstor
        /// </summary>
        public BrowserViewModel2(MainViewModel mainViewModel, BrowserInstanceEnum browserInstance)
        {
            // MainViewModel is used by the location handlers to centre the map and to parent POI
            // dialogs. BrowserInstance is the key that the load-end and view handlers compare
            // against.
            MainViewModel = mainViewModel;
            BrowserInstance = browserInstance;

            //Register for notifications
            Messenger.Default.Register<BrowserFrameLoadStartMessage>(this, OnBrowserFrameLoadStart);
            Messenger.Default.Register<BrowserFrameLoadEndMessage>(this, OnBrowserFrameLoadEnd);
            Messenger.Default.Register<BrowserViewMessage>(this, OnBrowserViewNotification);

            // The three location-found messages are filtered by Sender rather than by instance. An
            // instance therefore acts only on messages that name it as their sender.
            Messenger.Default.Register<BookingComHotelLocationFoundMessage>(this, OnBookingComHotelLocationFound);
            Messenger.Default.Register<StellplatzInfoLocationFoundMessage>(this, OnStellplatzInfoLocationFound);
            Messenger.Default.Register<CampingInfoLocationFoundMessage>(this, OnCampingInfoLocationFound);
        }

        /// <summary>
        /// On Property Changed
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Every property change on this view model passes through here. Each branch reacts to
            // one property name, and then the base notification is raised. The whole body sits in
            // one try block, so an exception in a branch is only traced, and the base notification
            // for that property is then not raised.
            try
            {
                if (propertyName == "IsVisible")
                {
                    OnVisibleChanged();
                }

                // When the WebView2 control is attached after a favorite was chosen, this replays
                // navigation to that favorite. OnUrlChanged does not navigate while
                // IsBrowserInitialized is false. The pane must also be visible for this replay.
                if (propertyName == "Browser")
                {
                    if (Browser != null && IsVisible && CurrentFavorite != null)
                    {
                        Browser.Navigate(CurrentFavorite.Url);
                    }
                }

                // Setting Url runs the navigation path. Setting CurrentUrl below does not, which
                // keeps the two branches from calling each other in a loop: OnUrlChanged sets
                // CurrentUrl, and the CurrentUrl branch writes only the _url field.
                if (propertyName == "Url")
                {
                    OnUrlChanged();
                }
                if (propertyName == "CurrentUrl")
                {
                    // Every change of the shown address re-derives the toolbar flags and the
                    // location from it. For a selected favorite, CurrentUrl holds DisplayText, so
                    // the flags are computed from that text.
                    CanCreatePOI = UrlHelper.CanCreatePOI(CurrentUrl);
                    CanCreateRouteFromGoogleMaps = UrlHelper.CanCreateRouteFromGoogleMaps(CurrentUrl);
                    CurrentLocation = UrlHelper.TryGetLocationFromUrl(CurrentUrl);
                    UrlHelper.TryGetLocationFromStreetViewUrl(this, CurrentUrl);
                    // Writes the field, not the Url property. The shown address becomes the
                    // navigation target without raising a Url change and navigating a second time.
                    _url = CurrentUrl;

                    // CreatePOICommand and the Google Maps route commands read the flags just set
                    // in their CanExecute, so WPF is asked to re-query command availability.
                    CommandManager.InvalidateRequerySuggested();
                }

                // Favorites
                if (propertyName == "Favorites")
                {
                    // A null list and an empty list both give false. For example, three favorites
                    // give true.
                    HasFavorites = (Favorites != null) ? (Favorites.Count > 0) : false;
                }
                if (propertyName == "CurrentFavorite")
                {
                    if (CurrentFavorite == null)
                    {
                        // Clearing the selection clears both addresses. With the browser
                        // initialized, the null Url also empties UrlHistory in OnUrlChanged.
                        Url = null;
                        CurrentUrl = null;
                    }
                    else
                    {
                        // Order matters here. Setting Url first triggers navigation and the
                        // history update, then CurrentUrl replaces the shown address with the
                        // favorite's display text.
                        Url = CurrentFavorite.Url;
                        CurrentUrl = CurrentFavorite.DisplayText;

                        // Pending TD Portal auto-login script for portal favorites
                        if (BrowserFavorites.IsPortalUrl(CurrentFavorite.Url))
                        {
                            // Only favorites that BrowserFavorites.IsPortalUrl recognizes set a
                            // script. For any other favorite, an earlier PendingScript stays as it
                            // was until TakePendingScript clears it.
                            PendingScript = TdPortalService.TryBuildAutoLoginScript("/Community/Gallery");
                        }
                    }

                    // Send message
                    Messenger.Default.Send(new FavoritesSelectionChangedMessage(this.CurrentFavorite));
                }

                base.OnPropertyChanged(propertyName);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"BrowserViewModel2.OnPropertyChanged failed: {ex}", "Error");
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// On URL changed
        /// </summary>
        private void OnUrlChanged()
        {
            try
            {
                // Runs for every Url change. Before the browser is initialized, it only traces and
                // returns, leaving history, CurrentUrl and the hotel POI untouched; the Browser
                // branch of OnPropertyChanged covers favorites later.
                Trace.WriteLine($"BrowserViewModel.OnUrlChanged: {this.Url}", "Info");

                if (!IsBrowserInitialized)
                {
                    return;
                }

                // Hide POI on map
                Messenger.Default.Send(new HotelPreviewPOIChangedMessage(POIHotel, false));
                // The hide message carries the old POIHotel, so it is sent before the reference is
                // cleared. A later booking.com location message builds a new one.
                POIHotel = null;


                // Update url history
                if (string.IsNullOrEmpty(Url))
                {
                    // A null or empty Url resets the pane. CurrentUrl becomes empty and the whole
                    // history is dropped, which HomeCommand relies on to restart history.
                    CurrentUrl = string.Empty;
                    UrlHistory.Clear();
                }
                else
                {
                    // History stays free of duplicates. For example, visiting A, then B, then A
                    // again leaves [A, B], while CurrentUrl is still set to A.
                    if (!UrlHistory.Contains(Url))
                    {
                        UrlHistory.Add(Url);
                    }
                    CurrentUrl = Url;
                }

                Browser.Navigate(Url);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"BrowserViewModel.OnUrlChanged failed: {ex}", "Error");
            }
        }
        #endregion

        #region Notification handlers
        /// <summary>
        /// Invoked when a browser's document starts to load
        /// </summary>
        private void OnBrowserFrameLoadStart(BrowserFrameLoadStartMessage message)
        {
            try
            {
                // This handler does not check the message's instance. A load starting in any pane
                // therefore sets the wait cursor and IsLoading on this instance.
                IsLoading = true;

                Mouse.OverrideCursor = Cursors.Wait;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"BrowserViewModel2.OnBrowserFrameLoadStart failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Invoked when a browser's document was loaded
        /// </summary>
        private void OnBrowserFrameLoadEnd(BrowserFrameLoadEndMessage message)
        {
            try
            {
                // A message without an instance is ignored. Otherwise only the pane it names
                // clears IsLoading, restores the arrow cursor and takes the loaded address.
                if (message.InstanceNameEnum != null)
                {
                    if (message.InstanceNameEnum == BrowserInstance)
                    {
                        IsLoading = false;
                        // Uses the address reported by the load-end message. The POI and route
                        // flags then follow the page actually loaded, not only the one requested
                        // through Url.
                        CurrentUrl = message.Url;


                        Mouse.OverrideCursor = Cursors.Arrow;

                        CommandManager.InvalidateRequerySuggested();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"BrowserViewModel2.OnBrowserFrameLoadEnd failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Invoked when a notification message for Browser View was received
        /// </summary>
        private void OnBrowserViewNotification(BrowserViewMessage message)
        {
            try
            {
                // Only Navigate actions for this pane are handled. The Prev, Next, Home, Refresh,
                // Undock and Close messages this class broadcasts reach this handler too, because
                // it is registered for the same type, and are ignored here.
                if (message.BrowserInstance == BrowserInstance)
                {
                    if (message != null && message.Action == BrowserViewMessage.ActionEnum.Navigate)
                    {
                        // CurrentUrl changes only for an address not yet in history. Navigating to
                        // a known address leaves both CurrentUrl and the history as they were.
                        if (!UrlHistory.Contains(message.Url))
                        {
                            UrlHistory.Add(message.Url);
                            CurrentUrl = message.Url;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"BrowserViewModel2.OnBrowserViewNotification failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Invoked when a POI location was found in a URL e.g. https://www.booking.com/hotel/de/ketterersLanden.de.html
        /// </summary>
        private void OnBookingComHotelLocationFound(BookingComHotelLocationFoundMessage message)
        {
            try
            {
                // Messages whose Sender is another instance are ignored, so two open panes do not
                // both react to the same lookup.
                if (message.Sender != this)
                {
                    return;
                }

                if (message.Location != null)
                {
                    // Copies the coordinates into a map control Location and centres the shared
                    // map on it. It then builds a hotel preview POI, which is shown on the map at
                    // once and later offered by CreatePOICommand.
                    CurrentLocation = new Microsoft.Maps.MapControl.WPF.Location
                    {
                        Latitude = message.Location.Latitude,
                        Longitude = message.Location.Longitude
                    };

                    MainViewModel.Current.Map.Center = CurrentLocation;

                    CanCreatePOI = true;
                    // The category is the literal "Hotel", while the other handlers use a resource
                    // string. The message's own URL becomes the POI's website.
                    POIHotel = new PoiViewModel(MainViewModel.GetMainWindow(), CurrentLocation, message.Name, message.Address, "Hotel", message.Url);


                    // Show POI on map
                    Messenger.Default.Send(new HotelPreviewPOIChangedMessage(POIHotel, true));

                    CommandManager.InvalidateRequerySuggested();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"BrowserViewModel2.OnBookingComHotelLocationFound failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Invoked when a POI location was found in a URL e.g. https://www.stellplatz.info/stellplatz/london
        /// </summary>
        private void OnStellplatzInfoLocationFound(StellplatzInfoLocationFoundMessage message)
        {
            try
            {
                if (message.Sender != this)
                {
                    return;
                }

                // Same flow as the hotel handler, with three differences. The result goes to
                // POIStellplatz, it is not shown as a preview, and its address comes from reverse
                // geocoding rather than from the message.
                if (message.Location != null)
                {
                    CurrentLocation = new Microsoft.Maps.MapControl.WPF.Location
                    {
                        Latitude = message.Location.Latitude,
                        Longitude = message.Location.Longitude
                    };

                    MainViewModel.Current.Map.Center = CurrentLocation;

                    CanCreatePOI = true;

                    var wayPointResolver = new WayPointResolver();
                    // Waits on Result for the reverse lookup, wrapped in TimeoutAfter with 5000
                    // ms. A null result still creates the POI, with a null address.
                    Address address = wayPointResolver.TryFindAddressAsync(CurrentLocation.Latitude, CurrentLocation.Longitude).TimeoutAfter(TimeSpan.FromMilliseconds(5000)).Result;

                    POIStellplatz = new PoiViewModel(MainViewModel.GetMainWindow(), CurrentLocation, message.Name, address?.FormattedAddress, Properties.Resources.POICategories_Items_ParkingPitch, message.Url);

                    CanCreatePOI = true;

                    CommandManager.InvalidateRequerySuggested();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"BrowserViewModel2.OnStellplatzInfoLocationFound failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Invoked when a POI location was found in a URL e.g. https://www.camping.info/
        /// </summary>
        private void OnCampingInfoLocationFound(CampingInfoLocationFoundMessage message)
        {
            try
            {
                if (message.Sender != this)
                {
                    return;
                }

                if (message.Location != null)
                {
                    CurrentLocation = new Microsoft.Maps.MapControl.WPF.Location
                    {
                        Latitude = message.Location.Latitude,
                        Longitude = message.Location.Longitude
                    };

                    MainViewModel.Current.Map.Center = CurrentLocation;

                    CanCreatePOI = true;

                    // Reverse geocoding runs only when the page supplied no address. A found
                    // address is written back into the message so the POI below picks it up; a
                    // null result leaves Address empty.
                    if (string.IsNullOrEmpty(message.Address))
                    {
                        var wayPointResolver = new WayPointResolver();
                        Address address = wayPointResolver.TryFindAddressAsync(CurrentLocation.Latitude, CurrentLocation.Longitude).TimeoutAfter(TimeSpan.FromMilliseconds(5000)).Result;
                        if (address != null)
                        {
                            message.Address = address.FormattedAddress;
                        }
                    }

                    // Camping pages also land in POIStellplatz with the parking pitch category, so
                    // ExecuteCreatePOICommand treats both sites alike.
                    POIStellplatz = new PoiViewModel(MainViewModel.GetMainWindow(), CurrentLocation, message.Name, message.Address, Properties.Resources.POICategories_Items_ParkingPitch, message.Url);

                    CanCreatePOI = true;

                    CommandManager.InvalidateRequerySuggested();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"BrowserViewModel2.OnCampingInfoLocationFound failed: {ex}", "Error");
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Each command field is created on the first read of its property and reused after that,
        /// so every binding sees the same instance.
        /// </summary>
        ICommand prevCommand;

        /// <summary>
        /// Gets the PrevCommand
        /// </summary>
        public ICommand PrevCommand
        {
            get
            {
                return prevCommand ?? (prevCommand = new CommandHandler(() =>
                {
                    ExecutePrevCommand();
                }, () => { return true; }));
            }
        }

        /// <summary>
        /// Method to invoke when the PrevCommand command is executed.
        /// </summary>
        private void ExecutePrevCommand()
        {
            try
            {
                // Moves this pane back when WebView2 has history. Prev is then broadcast even when
                // there was nothing to go back to.
                if (Browser.CanGoBack)
                {
                    Browser.GoBack();
                }

                // Inform MainViewModel to do the same
                Messenger.Default.Send(new BrowserViewMessage(BrowserInstance, BrowserViewMessage.ActionEnum.Prev, null));
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"BrowserViewModel2.ExecutePrevCommand failed: {ex}", "Error");
            }
        }

        ICommand nextCommand;

        /// <summary>
        /// Gets the NextCommand
        /// </summary>
        public ICommand NextCommand
        {
            get
            {
                return nextCommand ?? (nextCommand = new CommandHandler(() =>
                {
                    ExecuteNextCommand();
                }, () => { return true; }));
            }
        }

        /// <summary>
        /// Method to invoke when the NextCommand command is executed.
        /// </summary>
        private void ExecuteNextCommand()
        {
            try
            {
                // Same pattern as Prev: the browser moves forward only when it can, and Next is
                // broadcast either way.
                if (Browser.CanGoForward)
                {
                    Browser.GoForward();
                }

                // Inform MainViewModel to do the same
                Messenger.Default.Send(new BrowserViewMessage(BrowserInstance, BrowserViewMessage.ActionEnum.Next, null));
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"BrowserViewModel2.ExecuteNextCommand failed: {ex}", "Error");
            }
        }

        ICommand homeCommand;

        /// <summary>
        /// Gets the HomeCommand
        /// </summary>
        public ICommand HomeCommand
        {
            get
            {
                return homeCommand ?? (homeCommand = new CommandHandler(() =>
                {
                    ExecuteHomeCommand();
                }, () => { return true; }));
            }
        }

        /// <summary>
        /// Method to invoke when the HomeCommand command is executed.
        /// </summary>
        private void ExecuteHomeCommand()
        {
            try
            {
                // Home is the first recorded URL. On an initialized browser, setting Url to null
                // first runs OnUrlChanged with an empty value, which clears UrlHistory, so the
                // second assignment starts history afresh. For example, history [A, B, C] becomes
                // [A] and the pane navigates to A. With an empty history nothing is navigated, but
                // Home is still broadcast.
                var url = this.UrlHistory.FirstOrDefault();
                if (url != null)
                {
                    Url = null;
                    Url = url;
                }

                Messenger.Default.Send(new BrowserViewMessage(BrowserInstance, BrowserViewMessage.ActionEnum.Home, null));
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"BrowserViewModel2.ExecuteHomeCommand failed: {ex}", "Error");
            }
        }

        ICommand createRouteFromGoogleMapsRouteCommand;

        /// <summary>
        /// Gets the CreateRouteFromGoogleMapsRouteCommand
        /// </summary>
        public ICommand CreateRouteFromGoogleMapsRouteCommand
        {
            get
            {
                return createRouteFromGoogleMapsRouteCommand ?? (createRouteFromGoogleMapsRouteCommand = new CommandHandler(async () =>
                {
                    await ExecuteCreateRouteFromGoogleMapsRouteCommand();
                }, () => { return CanCreateRouteFromGoogleMaps; }));
            }
        }

        /// <summary>
        /// Method to invoke when the CreateRouteFromGoogleMapsRouteCommand command is executed.
        /// </summary>
        private async Task ExecuteCreateRouteFromGoogleMapsRouteCommand()
        {
            try
            {
                // The address is checked again at run time rather than relying on CanExecute
                // alone.
                if (UrlHelper.CanCreateRouteFromGoogleMaps(CurrentUrl))
                {
                    // the new Google api v7 URL first
                    var routePointImports = await UrlHelper.GetRoutePointsFromGoogleMapsDirectionUrlAsyncV7(CurrentUrl);
                    // The v7 parser is tried first. A null result falls through to the legacy
                    // parser, whose result is sent as it is, even when null.
                    if (routePointImports != null)
                    {
                        Messenger.Default.Send(new CreateRouteFromRoutePointsMessage(routePointImports));
                        return;
                    }

                    // then legacy URL
                    routePointImports = await UrlHelper.GetRoutePointsFromGoogleMapsDirectionUrlAsync(CurrentUrl);
                    Messenger.Default.Send(new CreateRouteFromRoutePointsMessage(routePointImports));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"BrowserViewModel2.ExecuteCreateRouteFromGoogleMapsRouteCommand failed: {ex}", "Error");
                // Parsing failures, and exceptions thrown by receivers of the message during the
                // send, end up here and are shown with the exception text.
                MessageBoxEx.Show(DorsaTia.Properties.Resources.Error_ImportingTheGoogleMapsRouteFailed + ": " + ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        ICommand openRouteInExternalBrowserCommand;

        /// <summary>
        /// Gets the OpenRouteInExternalBrowserCommand
        /// </summary>
        public ICommand OpenRouteInExternalBrowserCommand
        {
            get
            {
                return openRouteInExternalBrowserCommand ?? (openRouteInExternalBrowserCommand = new CommandHandler(() =>
                {
                    ExecuteOpenRouteInExternalBrowserCommand();
                }, () => { return CanCreateRouteFromGoogleMaps; }));
            }
        }

        /// <summary>
        /// Method to invoke when the OpenRouteInExternalBrowserCommand command is executed.
        /// </summary>
        private void ExecuteOpenRouteInExternalBrowserCommand()
        {
            try
            {
                // Check wether to continue with this feature based on the active license
                if (LicenseManager.Current.IsFreeEdition && !EditionHelper.ShowGoPro(MainViewModel.GetMainWindow()))
                {
                    return;
                }

                // Process.Start hands the URL to the system, so the route opens outside the app.
                // It runs only for addresses that UrlHelper accepts as Google Maps routes.
                if (UrlHelper.CanCreateRouteFromGoogleMaps(CurrentUrl))
                {
                    // Open in Browser
                    Process.Start(CurrentUrl);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"BrowserViewModel2.ExecuteOpenRouteInExternalBrowserCommand failed: {ex}", "Error");
                MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        ICommand shareRouteWithInstantSharingCommand;

        /// <summary>
        /// Gets the ShareRouteWithInstantSharingCommand
        /// </summary>
        public ICommand ShareRouteWithInstantSharingCommand
        {
            get
            {
                return shareRouteWithInstantSharingCommand ?? (shareRouteWithInstantSharingCommand = new CommandHandler(() =>
                {
                    // Available only for a Google Maps route URL with at least one instant sharing
                    // target switched on in settings.
                    ExecuteShareRouteWithInstantSharingCommand();
                }, () => { return CanCreateRouteFromGoogleMaps && (Settings.Default.IsInstantSharingEnabledOneDrive || Settings.Default.IsInstantSharingEnabledGoogleDrive || Settings.Default.IsInstantSharingEnabledICloudDrive); }));
            }
        }

        /// <summary>
        /// Method to invoke when the ShareRouteWithInstantSharingCommand command is executed.
        /// </summary>
        private void ExecuteShareRouteWithInstantSharingCommand()
        {
            try
            {
                // Check wether to continue with this feature based on the active license
                if (LicenseManager.Current.IsFreeEdition && !EditionHelper.ShowGoPro(MainViewModel.GetMainWindow()))
                {
                    return;
                }

                if (UrlHelper.CanCreateRouteFromGoogleMaps(CurrentUrl))
                {
                    GoogleMapsHelper.ExportRouteToInstantSharing(this.View, MainViewModel.CurrentRoute, CurrentUrl, true);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"BrowserViewModel2.ExecuteShareRouteWithInstantSharingCommand failed: {ex}", "Error");
                MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        ICommand createPOICommand;

        /// <summary>
        /// Gets the CreatePOICommand
        /// </summary>
        public ICommand CreatePOICommand
        {
            get
            {
                return createPOICommand ?? (createPOICommand = new CommandHandler(async () =>
                {
                    await ExecuteCreatePOICommand();
                }, () => { return CanCreatePOI; }));
            }
        }

        /// <summary>
        /// Method to invoke when the CreatePOICommand command is executed.
        /// </summary>
        private async Task ExecuteCreatePOICommand()
        {
            try
            {
                // if no URL for a POI exists then try to get the location from the current URL.
                // Finally, the user might has selected a location on the map via "Centre map at this location" context menu on the map.
                // Then, the messaging sets the CurrentLocation of this view.
                if (CurrentLocation == null || CurrentLocation.IsValid() == false)
                {
                    // Falls back on Url, the navigation target, rather than on CurrentUrl. If this
                    // parse also fails, no POI is offered and the command ends silently.
                    CurrentLocation = UrlHelper.TryGetLocationFromUrl(this.Url);

                    if (CurrentLocation == null || CurrentLocation.IsValid() == false)
                    {
                        return;
                    }
                }

                // The screenshot is taken before the POI is chosen. A null screenshot ends the
                // command without any message.
                BitmapSource screenShot = await Browser.TakeWebScreenshot(true);
                if (screenShot != null)
                {
                    var parent = MainViewModel.GetMainWindow();
                    // Priority order: a hotel preview first, then a pitch from a stellplatz or
                    // camping page, otherwise a scenic point named and addressed by reverse
                    // geocoding at CurrentLocation. The hotel POI's WebSite is overwritten with
                    // CurrentUrl before sending.
                    if (this.POIHotel != null)
                    {
                        this.POIHotel.WebSite = this.CurrentUrl;

                        Messenger.Default.Send(new AddPOIToPOIsMessage(parent, this.POIHotel, screenShot, AddPOIAction.EditBeforeAdding));
                    }
                    else if (this.POIStellplatz != null)
                    {
                        Messenger.Default.Send(new AddPOIToPOIsMessage(parent, this.POIStellplatz, screenShot,  AddPOIAction.EditBeforeAdding));
                    }
                    else
                    {
                        var wayPointResolver = new WayPointResolver();
                        var locationName = await wayPointResolver.TryFindLocationNameAsync(CurrentLocation.Latitude, CurrentLocation.Longitude);
                        if (string.IsNullOrEmpty(locationName))
                        {
                            // A null or empty lookup result falls back to a fixed name, so the
                            // scenic POI always has a name.
                            locationName = "Streetview Image";
                        }
                        var locationAddress = await wayPointResolver.TryFindLocationAddressAsync(CurrentLocation.Latitude, CurrentLocation.Longitude);
                        var poi = new PoiViewModel(parent, CurrentLocation, locationName, locationAddress, Properties.Resources.POICategories_Items_Scenic_Point, CurrentUrl);

                        Messenger.Default.Send(new AddPOIToPOIsMessage(parent, poi, screenShot, AddPOIAction.EditBeforeAdding));
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"BrowserViewModel2.ExecuteCreatePOICommand failed: {ex}", "Error");
                MessageBoxEx.Show($"ExecuteCreatePOICommand failed: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        ICommand openInModalWindowCommand;

        /// <summary>
        /// Gets the OpenInModalWindowCommand
        /// </summary>
        public ICommand OpenInModalWindowCommand
        {
            get
            {
                return openInModalWindowCommand ?? (openInModalWindowCommand = new CommandHandler(() =>
                {
                    ExecuteOpenInModalWindowCommand();
                }, () => { return true; }));
            }
        }

        /// <summary>
        /// Method to invoke when the OpenInModalWindowCommand command is executed.
        /// </summary>
        private void ExecuteOpenInModalWindowCommand()
        {
            try
            {
                // In case the popup window was created with window.open() or target="_blank" and the window URL was navigated already
                // then navigate it in the modal window instead of navigating "Url" which wouldn't work in most cases.
                if (!string.IsNullOrEmpty(CurrentUrl) && CurrentUrl != "about:blank")
                {
                    ModalBrowserView2.NavigateTo(CurrentUrl, false, true, false, null);
                }
                else
                {
                    // Url may be null here, for example after the favorite selection was cleared.
                    ModalBrowserView2.NavigateTo(Url, false, true, false, null);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"BrowserViewModel2.ExecuteOpenInModalWindowCommand failed: {ex}", "Error");
                MessageBoxEx.Show($"ExecuteOpenInModalWindowCommand failed: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        ICommand refreshCommand;

        /// <summary>
        /// Gets the RefreshCommand
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                return refreshCommand ?? (refreshCommand = new CommandHandler(() =>
                {
                    ExecuteRefreshCommand();
                }, () => { return true;  }));
            }
        }

        /// <summary>
        /// Method to invoke when the RefreshCommand command is executed.
        /// </summary>
        private void ExecuteRefreshCommand()
        {
            try
            {
                // Reload needs a loaded Source. A pane that has a Url but never navigated, such as
                // one whose Url was set before initialization, gets a fresh Navigate instead. An
                // empty Url does nothing locally, but Refresh is still broadcast.
                if (!string.IsNullOrEmpty(Url))
                {
                    // Refresh current URL
                    if (Browser.Source != null)
                    {
                        Browser.Reload();
                    }
                    else
                    {
                        Browser.Navigate(Url);
                    }
                }

                // Inform MainViewModel
                Messenger.Default.Send(new BrowserViewMessage(BrowserInstance, BrowserViewMessage.ActionEnum.Refresh, null));
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"BrowserViewModel2.ExecuteRefreshCommand failed: {ex}", "Error");
            }
        }

        ICommand undockCommand;

        /// <summary>
        /// Gets the UndockCommand
        /// </summary>
        public ICommand UndockCommand
        {
            get
            {
                return undockCommand ?? (undockCommand = new CommandHandler(() =>
                {
                    ExecuteUndockCommand();
                }, () => { return true; }));
            }
        }

        /// <summary>
        /// Method to invoke when the UndockCommand command is executed.
        /// </summary>
        private void ExecuteUndockCommand()
        {
            // Undock is the only broadcast that carries an address. It passes CurrentUrl, so the
            // receiver gets the page shown in this pane.
            try
            {
                // Inform MainViewModel
                Messenger.Default.Send(new BrowserViewMessage(BrowserInstance, BrowserViewMessage.ActionEnum.Undock, CurrentUrl));
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"BrowserViewModel2.ExecuteUndockCommand failed: {ex}", "Error");
            }
        }

        ICommand closeCommand;

        /// <summary>
        /// Gets the CloseCommand
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                return closeCommand ?? (closeCommand = new CommandHandler(() =>
                {
                    ExecuteCloseCommand();
                }, () => { return true; }));
            }
        }

        /// <summary>
        /// Method to invoke when the CloseCommand command is executed.
        /// </summary>
        private void ExecuteCloseCommand()
        {
            // The pane does not close anything itself. It only broadcasts Close with its own
            // instance for the receiver to act on.
            try
            {
                // Inform MainViewModel
                Messenger.Default.Send(new BrowserViewMessage(BrowserInstance, BrowserViewMessage.ActionEnum.Close, null));
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"BrowserViewModel2.ExecuteCloseCommand failed: {ex}", "Error");
            }
        }

        #region Map Context Menu Commands

        ICommand startRouteHereCommand;

        /// <summary>
        /// Gets the StartRouteHereCommand
        /// </summary>
        public ICommand StartRouteHereCommand
        {
            get
            {
                // The route context commands are offered only on the map pane with a valid
                // CurrentLocation. On execution they re-parse CurrentUrl and use that location
                // instead.
                return startRouteHereCommand ?? (startRouteHereCommand = new CommandHandler(async () =>
                {
                    await ExecuteStartRouteHereCommand();
                }, () => { return BrowserInstance == BrowserInstanceEnum.Map && CurrentLocation.IsValid(); }));
            }
        }

        /// <summary>
        /// Method to invoke when the StartRouteHereCommand command is executed.
        /// </summary>
        private async Task ExecuteStartRouteHereCommand()
        {
            try
            {
                // try to get location from url
                CurrentLocation = UrlHelper.TryGetLocationFromUrl(this.CurrentUrl);
                // TryGetLocationFromUrl replaces CurrentLocation, including a location that a
                // message set earlier. A null or invalid result leaves the route untouched.
                if (CurrentLocation != null)
                {
                    if (CurrentLocation.IsValid())
                    {
                        // The route must be started before DisplayRouteOnMap runs, so that call
                        // draws MainViewModel's updated CurrentRoute.
                        await MainViewModel.Current.StartRouteAtLocationAsync(CurrentLocation);
                        // Try to calculate route and display on map
                        MainViewModel.Current.DisplayRouteOnMap(MainViewModel.Current.CurrentRoute, false, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"BrowserViewModel2,ExecuteStartRouteHereCommand failed: {ex.ToString()}", "Error");
                MessageDialog.Show(Properties.Resources.Error_FailedToStartARoutePleaseSelectToAValidLocation);
            }
        }

        ICommand createViaPointHereCommand;

        /// <summary>
        /// Gets the CreateViaPointHereCommand
        /// </summary>
        public ICommand CreateViaPointHereCommand
        {
            get
            {
                return createViaPointHereCommand ?? (createViaPointHereCommand = new CommandHandler(() =>
                {
                    ExecuteCreateViaPointHereCommand();
                }, () =>
                {
                    // A via point needs a route that already has a start and an end, meaning at
                    // least two points, and no current track. For example, a route holding only a
                    // start point disables the command.
                    if (BrowserInstance == BrowserInstanceEnum.Map && CurrentLocation.IsValid() &&
                        MainViewModel.Current.CurrentTrack == null &&
                        MainViewModel.Current.CurrentRoute != null && MainViewModel.Current.CurrentRoute.RoutePoints != null &&
                        MainViewModel.Current.CurrentRoute.RoutePoints.Count >= 2)
                    {
                        return true;
                    }
                    return false;
                }));
            }
        }

        /// <summary>
        /// Method to invoke when the CreateViaPointHereCommand command is executed.
        /// </summary>
        private void ExecuteCreateViaPointHereCommand()
        {
            try
            {
                // try to get location from url
                CurrentLocation = UrlHelper.TryGetLocationFromUrl(this.CurrentUrl);
                // Same location handling as StartRouteHere. A null or invalid parse result quietly
                // does nothing, while exceptions show a dialog.
                if (CurrentLocation != null)
                {
                    if (CurrentLocation.IsValid())
                    {
                        // Create a via point from this location
                        MainViewModel.Current.CreateViaPointFromLocation(CurrentLocation);

                        // Try to calculate route and display on map
                        MainViewModel.Current.DisplayRouteOnMap(MainViewModel.Current.CurrentRoute, false, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"BrowserViewModel2,ExecuteCreateViaPointHereCommand failed: {ex.ToString()}", "Error");
                MessageDialog.Show(Properties.Resources.Error_FailedToCreateARouteToThisLocationPleaseSelectAValidLocation);
            }
        }

        ICommand endRouteHereCommand;

        /// <summary>
        /// Gets the EndRouteHereCommand
        /// </summary>
        public ICommand EndRouteHereCommand
        {
            get
            {
                return endRouteHereCommand ?? (endRouteHereCommand = new CommandHandler(() =>
                {
                    ExecuteEndRouteHereCommand();
                }, () => { return BrowserInstance == BrowserInstanceEnum.Map && CurrentLocation.IsValid(); }));
            }
        }

        /// <summary>
        /// Method to invoke when the EndRouteHereCommand command is executed.
        /// </summary>
        private void ExecuteEndRouteHereCommand()
        {
            try
            {
                // try to get location from url
                CurrentLocation = UrlHelper.TryGetLocationFromUrl(this.CurrentUrl);
                // A null or invalid location leaves the route as it was. Only a valid one becomes
                // the destination before the route is redrawn.
                if (CurrentLocation != null)
                {
                    if (CurrentLocation.IsValid())
                    {
                        // Create a destination from this location
                        MainViewModel.Current.CreateRouteToLocation(CurrentLocation);

                        // Try to calculate route and display on map
                        MainViewModel.Current.DisplayRouteOnMap(MainViewModel.Current.CurrentRoute, false, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"BrowserViewModel2.ExecuteEndRouteHereCommand failed: {ex.ToString()}", "Error");
                MessageDialog.Show(Properties.Resources.Error_FailedToCreateARouteToThisLocationPleaseSelectAValidLocation);
            }
        }

        ICommand centerMapAtKnownLocationCommand;

        /// <summary>
        /// Gets the CenterMapAtKnownLocationCommand
        /// </summary>
        public ICommand CenterMapAtKnownLocationCommand
        {
            get
            {
                return centerMapAtKnownLocationCommand ?? (centerMapAtKnownLocationCommand = new CommandHandler(() =>
                {
                    ExecuteCenterMapAtKnownLocationCommand();
                }, () => { return BrowserInstance == BrowserInstanceEnum.Map && CurrentLocation.IsValid(); }));
            }
        }

        /// <summary>
        /// Method to invoke when the CenterMapAtKnownLocationCommand command is executed.
        /// </summary>
        private void ExecuteCenterMapAtKnownLocationCommand()
        {
            try
            {
                // With a Url present, the location comes from MainViewModel.StreetViewUrl rather
                // than from this pane. Only without a Url is the pane's own CurrentLocation used.
                // Either way, the map moves only for a location that is valid and not flagged by
                // IsDefault.
                if (!string.IsNullOrEmpty(Url))
                {
                    var url = this.MainViewModel.StreetViewUrl;
                    Microsoft.Maps.MapControl.WPF.Location location = UrlHelper.TryGetLocationFromStreetViewUrl(url);
                    if (location.IsValid() && !location.IsDefault())
                    {
                        MainViewModel.Current.Map.Center = location;
                    }
                }
                else if (CurrentLocation.IsValid() && !CurrentLocation.IsDefault())
                {
                    MainViewModel.Current.Map.Center = CurrentLocation;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"BrowserViewModel2.ExecuteCenterMapAtKnownLocationCommand failed: {ex}", "Error");
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Sets/gets a one-shot JS snippet, cleared when taken.
        /// Used by TD Portal auto-login after navigating to community pages.
        /// </summary>
        public string PendingScript
        {
            get => _pendingScript;
            // Assigning raises no change notification. The value stays until TakePendingScript or
            // another assignment replaces it.
            set { _pendingScript = value; }
        }

        /// <summary>
        /// Returns the current pending script and clears it.
        /// </summary>
        public string TakePendingScript()
        {
            // Reading and clearing in one call means each script is handed out at most once. A
            // second call returns null until PendingScript is assigned again.
            var s = _pendingScript;
            _pendingScript = null;
            return s;
        }
    }
}
