/*
 * Backs the search box and the row of map tools around it. It holds the typed text and runs a
 * combined search over geocoding and the local POI table. The results go into a shared dialog, or
 * the search falls back to a Google Maps search in the embedded browser. Each command is built the
 * first time its property is read and is then cached in its field. Most commands are enabled only
 * while offline mode is off, and several also need a track or route or a feature flag on
 * MainViewModel. The result dialog view model and view are created once and reused, so every
 * search clears and refills the same item list before showing it.
 */
using BingMapsRESTToolkit;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Routing;
using DorsaTia.Views;
using what3words.dotnet.wrapper;
using what3words.dotnet.wrapper.request;
using what3words.dotnet.wrapper.response;
using Location = Microsoft.Maps.MapControl.WPF.Location;
using LicenseManager = DorsaTia.Managers.LicenseManager;

namespace DorsaTia.ViewModels
{
    [Localizable(true)]
    public class SearchTextBoxViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing field for Text. The start, clear and combined search all read it, and
        /// ExecuteSearch matches it against geocoding results and POI fields.
        /// </summary>
        private string text;

        /// <summary>
        /// Filled on the first read of SearchResultDialogViewModel and kept from then on, so
        /// results from successive searches share one instance.
        /// </summary>
        private SearchResultDialogViewModel searchResultDialogViewModel;

        private SearchResultDialogView searchResultDialogView;

        /// <summary>
        /// Each ICommand field below caches the handler that its property getter builds on first
        /// read. The ?? assignment makes every later read return that same object rather than a new
        /// one.
        /// </summary>
        private ICommand startSearchCommand;

        private ICommand womoCampsiteSearchCommand;

        private ICommand womoParkingSearchCommand;

        private ICommand gasStationAlongTrackOrRouteCommand;

        private ICommand evStationAlongTrackOrRouteCommand;

        private ICommand findSpeedCamerasCommand;

        private ICommand runPowerSearchCommand;

        private ICommand showOnlineManagementCommand;

        private ICommand showAidenCommand;

        private ICommand showTrafficCommand;

        private ICommand show3DTerrainCommand;

        private ICommand showGoogleEarthCommand;

        private ICommand showGoogleMapsCommand;

        private ICommand openGeoCachingMapCommand;

        private ICommand openShopCommand;

        private ICommand changeUserProfileCommand;

        private ICommand clearSearchCommand;

        private ICommand resetWindowPositionCommand;

        private ICommand exportRouteCommand;

        /// <summary>
        /// The main view model supplies what the commands here use: the map, the owner window, the
        /// current track and route, offline state, feature flags and the database context.
        /// </summary>
        public SearchTextBoxViewModel(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;
        }

        public MainViewModel MainViewModel { get; }

        /// <summary>
        /// ExecuteClearSearchCommand sets this to an empty string, which also disables
        /// ClearSearchCommand, since its CanExecute requires non-empty text.
        /// </summary>
        public string Text
        {
            get => text;
            set => SetProperty(ref text, value);
        }

        public SearchResultDialogViewModel SearchResultDialogViewModel
        {
            get
            {
                // Passes this instance to the dialog view model so the dialog can reach back to
                // the search box. The same object is returned on every later read.
                if (searchResultDialogViewModel == null)
                {
                    searchResultDialogViewModel = new SearchResultDialogViewModel(MainViewModel, this);
                }

                return searchResultDialogViewModel;
            }
        }

        public SearchResultDialogView SearchResultDialogView
        {
            get
            {
                // Built once, owned by MainViewModel.Parent and bound to the shared dialog view
                // model. It is then reused by every search that produces results.
                if (searchResultDialogView == null)
                {
                    searchResultDialogView = new SearchResultDialogView
                    {
                        Owner = MainViewModel.Parent,
                        DataContext = SearchResultDialogViewModel
                    };
                }

                return searchResultDialogView;
            }
        }

        /// <summary>
        /// Always executable. The handler is async void, so callers cannot await the search, and
        /// all errors are caught and traced inside it.
        /// </summary>
        public ICommand StartSearchCommand => startSearchCommand ??
                                              (startSearchCommand = new CommandHandler(() => ExecuteStartSearchCommand(), () => true));

        private async void ExecuteStartSearchCommand()
        {
            try
            {
                // Any active quick routing is ended before either kind of search starts.
                if (MainViewModel.IsQuickRoutingActive)
                {
                    MainViewModel.IsQuickRoutingActive = false;
                }

                // With an empty box, Google Maps opens at the current map center and zoom with no
                // query, and the local search is not run.
                if (string.IsNullOrEmpty(Text))
                {
                    RunGoogleSearch();
                }
                else
                {
                    await ExecuteSearch();
                    // ExecuteSearch catches its own errors, so this check also runs after a failed
                    // search. When neither geocoding nor the POI table returned anything, the same
                    // text is handed to Google Maps as a query.
                    if (SearchResultDialogViewModel.Items == null || SearchResultDialogViewModel.Items.Count == 0)
                    {
                        RunGoogleSearch(Text);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ExecuteStartSearchCommand failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Resolves a three-word address through the what3words API, using the key from
        /// ApiKeyManager, and puts at most one result into the shared dialog. It opens the dialog
        /// only on success. Null or unsuccessful responses leave the list empty, and exceptions are
        /// only traced.
        /// </summary>
        private async Task RunWhatThreeWordsSearch(string searchParameters)
        {
            try
            {
                SearchResultDialogViewModel.SearchParameter = Text;
                SearchResultDialogViewModel.Items.Clear();

                What3WordsV3 api =
                    new What3WordsV3(
                        ApiKeyManager.Current.GetApiKeyByType(ApiKeyType.WhatThreeWords));
                APIResponse<what3words.dotnet.wrapper.models.Address> result = await api.ConvertToCoordinates(searchParameters).RequestAsync();
                if (result != null && result.IsSuccessful)
                {
                    // The response's Map value becomes the item name and NearestPlace its address,
                    // with no type set. The coordinates become a WPF map Location.
                    var si = new SearchResultItem
                    {
                        Name = result.Data.Map,
                        Type = null,
                        Address = result.Data.NearestPlace,
                        Location = new Location(result.Data.Coordinates.Lat, result.Data.Coordinates.Lng)
                    };
                    SearchResultDialogViewModel.Items.Add(si);

                    if (SearchResultDialogViewModel.Items.Any())
                    {
                        SearchResultDialogView.Show();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"RunWhatThreeWordsSearch failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Builds a Google Maps address from the UI culture setting, the current map view and an
        /// optional query, then opens it in the modal browser under the GooglePoiSearch instance
        /// name.
        /// </summary>
        public void RunGoogleSearch(string searchParameters = null)
        {
            string link = @"https://www.google.com/maps/@";
            // Only the listed cultures change the domain. Any other value keeps the google.com
            // base set above.
            switch (Settings.Default.CurrentUICulture)
            {
                case "de-DE":
                    link = @"https://www.google.de/maps/@";
                    break;
                case "fr-FR":
                    link = @"https://www.google.fr/maps/@";
                    break;
                case "es-ES":
                    link = @"https://www.google.es/maps/@";
                    break;
                case "it-IT":
                    link = @"https://www.google.it/maps/@";
                    break;
                case "en-EN":
                    link = @"https://www.google.com/maps/@";
                    break;
            }

            Location c = MainViewModel.Map.BoundingRectangle.Center;
            double z = MainViewModel.Map.ZoomLevel;
            // Appends the map center and then the zoom as ",<zoom>z". Invariant culture keeps a
            // point as the decimal mark whatever the UI culture is; for example, a zoom of 12.4
            // adds ",12.4z" after the formatted center.
            link += c.ToFormattedString() + "," + z.ToString("0,0.0", System.Globalization.CultureInfo.InvariantCulture) + "z";

            if (!string.IsNullOrEmpty(searchParameters))
            {
                // Spaces in the query become plus signs, so "coffee shop" adds
                // /search?q=coffee+shop after the view part.
                link += "/search?q=" + searchParameters.Replace(" ", "+").Replace(" ", "");
            }

            ModalBrowserView2.NavigateTo(Resources.Title_POISearch, link,
                false, true, false,
                $"{BrowserInstanceEnum.GooglePoiSearch}");
        }

        /// <summary>
        /// Enabled only when offline mode is off, the same condition most commands here use.
        /// </summary>
        public ICommand WomoCampsiteSearchCommand => womoCampsiteSearchCommand ??
                                                     (womoCampsiteSearchCommand = new CommandHandler(() => ExecuteWomoCampsiteSearchCommand(), () => MainViewModel.IsOfflineModeActive == false));

        /// <summary>
        /// Opens a browser window on a campsite site whose language path follows the current UI
        /// culture. Any exception while creating or showing it is reported to the user in an error
        /// box.
        /// </summary>
        private void ExecuteWomoCampsiteSearchCommand()
        {
            try
            {
                var browserWindow = new ModalBrowserView2("WomoCampsiteView")
                {
                    Owner = MainViewModel.GetMainWindow(),
                    Title = Resources.Tooltip_FindACampsite
                };
                // Only German, Italian, French and Spanish get their own path, and every other
                // culture falls to the English page. This switch reads
                // UiCulture.CurrentCulture.ISOCode, while RunGoogleSearch reads
                // Settings.Default.CurrentUICulture.
                switch (UiCulture.CurrentCulture.ISOCode)
                {
                    case "de-DE":
                        browserWindow.Url = "https://camping.info/de";
                        break;

                    case "it-IT":
                        browserWindow.Url = "https://camping.info/it";
                        break;

                    case "fr-FR":
                        browserWindow.Url = "https://camping.info/fr";
                        break;

                    case "es-ES":
                        browserWindow.Url = "https://camping.info/es";
                        break;

                    default:
                        browserWindow.Url = "https://camping.info/en";
                        break;
                }

                // Copy-and-exit is turned off and POI creation turned on. The window is its own
                // DataContext, so its bindings resolve against its own properties.
                browserWindow.IsCopyUrlAndExitEnabled = false;
                browserWindow.IsCreatePOIEnabled = true;
                browserWindow.DataContext = browserWindow;
                browserWindow.Show();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK,
                    MessageBoxImage.Stop);
            }
        }

        public ICommand WomoParkingSearchCommand => womoParkingSearchCommand ??
                                                    (womoParkingSearchCommand = new CommandHandler(() => ExecuteWomoParkingSearchCommand(), () => MainViewModel.IsOfflineModeActive == false));

        /// <summary>
        /// Same pattern as the campsite search, but with a fixed URL and no culture switch.
        /// </summary>
        private void ExecuteWomoParkingSearchCommand()
        {
            try
            {
                var browserWindow = new ModalBrowserView2("WomoParkingSearchView")
                {
                    Owner = MainViewModel.GetMainWindow(),
                    Title = Resources.Tooltip_FindAPitchForYourMobileHome,
                    Url = "https://stellplatz.info",
                    IsCopyUrlAndExitEnabled = false,
                    IsCreatePOIEnabled = true
                };
                browserWindow.DataContext = browserWindow;
                browserWindow.Show();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK,
                    MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// Needs online mode, the gas station finder flag and a current track or route. With no
        /// vehicle or no fuel type selected, the null-conditional chain yields null, which is not
        /// Electric, so this command is enabled and the EV command is not. With an electric vehicle
        /// selected, the two swap.
        /// </summary>
        public ICommand GasStationAlongTrackOrRouteCommand => gasStationAlongTrackOrRouteCommand ??
                                                              (gasStationAlongTrackOrRouteCommand = new CommandHandler(() => ExecuteGasStationAlongTrackOrRouteCommand(), () => !MainViewModel.IsOfflineModeActive && MainViewModel.IsGasStationFinderEnabled && (MainViewModel.CurrentTrack != null || MainViewModel.CurrentRoute != null) && MainViewModel.RoutingOptionsViewModel.SelectedVehicle?.FuelType?.Type != FuelTypeEnum.Electric));

        private async void ExecuteGasStationAlongTrackOrRouteCommand()
        {
            // Free editions go through ShowGoPro first, and when it returns false the finder is
            // not run.
            if (LicenseManager.Current.IsFreeEdition)
            {
                if (!EditionHelper.ShowGoPro(MainViewModel.GetMainWindow()))
                {
                    return;
                }
            }

            await GasStationHelper.FindGasStations(MainViewModel);
        }

        /// <summary>
        /// Mirrors the gas station command with the same conditions, except that the selected
        /// vehicle's fuel type must be Electric.
        /// </summary>
        public ICommand EVStationAlongTrackOrRouteCommand => evStationAlongTrackOrRouteCommand ??
                                                             (evStationAlongTrackOrRouteCommand =
                                                                 new CommandHandler(() => ExecuteEVStationAlongTrackOrRouteCommand(),
                                                                     () => !MainViewModel.IsOfflineModeActive && MainViewModel.IsGasStationFinderEnabled && (MainViewModel.CurrentTrack != null || MainViewModel.CurrentRoute != null) && MainViewModel.RoutingOptionsViewModel.SelectedVehicle?.FuelType?.Type == FuelTypeEnum.Electric));

        private async void ExecuteEVStationAlongTrackOrRouteCommand()
        {
            // Same free-edition check as the gas station finder before EVStationHelper runs.
            if (LicenseManager.Current.IsFreeEdition)
            {
                if (!EditionHelper.ShowGoPro(MainViewModel.GetMainWindow()))
                {
                    return;
                }
            }

            await EVStationHelper.FindEVStations(MainViewModel);
        }


        /// <summary>
        /// Unlike the fuel finders, this has no vehicle condition and no free-edition check. It
        /// needs online mode, the speed camera flag and a track or route.
        /// </summary>
        public ICommand FindSpeedCamerasCommand => findSpeedCamerasCommand ??
                                                   (findSpeedCamerasCommand = new CommandHandler(() => ExecuteFindSpeedCamerasCommand(), () => !MainViewModel.IsOfflineModeActive && MainViewModel.IsSpeedCameraFinderEnabled && (MainViewModel.CurrentTrack != null || MainViewModel.CurrentRoute != null)));

        private void ExecuteFindSpeedCamerasCommand()
        {
            SpeedCameraHelper.FindSpeedCameras(MainViewModel);
        }

        public ICommand RunPowerSearchCommand => runPowerSearchCommand ??
                                                 (runPowerSearchCommand = new CommandHandler(() => ExecuteRunPowerSearchCommand(), () => MainViewModel.IsOfflineModeActive == false));

        private void ExecuteRunPowerSearchCommand()
        {
            try
            {
                // Each run creates a new power search window and view model owned by the main
                // window, and shows it without blocking.
                POIPowerSearchView v = new() { Owner = MainViewModel.Parent };
                POIPowerSearchViewModel vm = new(MainViewModel);
                v.DataContext = vm;
                v.Show();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK,
                    MessageBoxImage.Stop);
            }
        }

        public ICommand ShowOnlineManagementCommand => showOnlineManagementCommand ??
                                                       (showOnlineManagementCommand =
                                                           new CommandHandler(() => ExecuteShowOnlineManagementCommand(),
                                                               () => MainViewModel.IsOfflineModeActive == false));

        private void ExecuteShowOnlineManagementCommand()
        {
            // Opening is delegated to a static method of OnlineManagementViewModel, so this object
            // holds no reference to that window.
            OnlineManagementViewModel.Show();
        }

        public ICommand ShowAidenCommand => showAidenCommand ??
                                            (showAidenCommand = new CommandHandler(() => ExecuteShowAidenCommand(), () => MainViewModel.IsOfflineModeActive == false));

        private void ExecuteShowAidenCommand()
        {
            MainViewModel.ShowAiden();
        }

        public ICommand ShowTrafficCommand => showTrafficCommand ??
                                              (showTrafficCommand =
                                                  new CommandHandler(() => ExecuteShowTrafficCommand(),
                                                      () => MainViewModel.IsOfflineModeActive == false));

        private void ExecuteShowTrafficCommand()
        {
            try
            {
                // Free editions go through ShowGoPro first and stop when it returns false.
                if (LicenseManager.Current.IsFreeEdition)
                {
                    if (!EditionHelper.ShowGoPro(MainViewModel.GetMainWindow()))
                    {
                        return;
                    }
                }

                // The map mode is switched to HereTraffic only when it is not already in that
                // mode, so a repeated click changes nothing.
                if (this.MainViewModel.MapMode != MapModeEnum.HereTraffic)
                {
                    this.MainViewModel.SetMapMode(MapModeEnum.HereTraffic, true);
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK,
                                               MessageBoxImage.Stop);
            }
        }

        public ICommand Show3DTerrainCommand => show3DTerrainCommand ??
                                                (show3DTerrainCommand = new CommandHandler(() => ExecuteShow3DTerrainCommand(), () => MainViewModel.IsOfflineModeActive == false));

        private void ExecuteShow3DTerrainCommand()
        {
            Terrain3DViewModel.Open3DTerrainViewer();
        }

        public ICommand ShowGoogleEarthCommand => showGoogleEarthCommand ??
                                                  (showGoogleEarthCommand = new CommandHandler(() => ExecuteShowGoogleEarthCommand(), () => MainViewModel.IsOfflineModeActive == false));

        private void ExecuteShowGoogleEarthCommand()
        {
            GoogleEarthHelper.OpenGoogleEarth();
        }

        public ICommand ShowGoogleMapsCommand => showGoogleMapsCommand ??
                                                 (showGoogleMapsCommand = new CommandHandler(() => ExecuteShowGoogleMapsCommand(), () => MainViewModel.IsOfflineModeActive == false));

        private void ExecuteShowGoogleMapsCommand()
        {
            GoogleMapsHelper.OpenGoogleMaps();
        }


        /// <summary>
        /// Besides online mode, this also requires the geocaching feature flag on MainViewModel.
        /// </summary>
        public ICommand OpenGeoCachingMapCommand => openGeoCachingMapCommand ??
                                                    (openGeoCachingMapCommand = new CommandHandler(() => ExecuteOpenGeoCachingMapCommand(), () => MainViewModel.IsOfflineModeActive == false && MainViewModel.IsGeoCachingEnabled));

        private void ExecuteOpenGeoCachingMapCommand()
        {
            GeoCachingHelper.OpenGeoCaching();
        }

        public ICommand OpenShopCommand => openShopCommand ??
                                           (openShopCommand = new CommandHandler(() => ExecuteOpenShopCommand(), () => MainViewModel.IsOfflineModeActive == false));

        private void ExecuteOpenShopCommand()
        {
            try
            {
                ShopView sv = new() { Owner = MainViewModel.Parent };
                // The shop page's title and address come from application settings, not from this
                // class.
                ShopViewModel vm = new(MainViewModel, Settings.Default.ShopTitle, Settings.Default.ShopUrl);
                sv.DataContext = vm;
                sv.Show();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK,
                    MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// Enabled by a user setting rather than by offline mode, so it stays available offline.
        /// </summary>
        public ICommand ChangeUserProfileCommand => changeUserProfileCommand ??
                                                    (changeUserProfileCommand = new CommandHandler(() => ExecuteChangeUserProfileCommand(), () => Settings.Default.IsSelectUserProfileEnabled));

        private void ExecuteChangeUserProfileCommand()
        {
            try
            {
                // Only broadcasts a request through the MvvmLight messenger. Whatever registered
                // for ChangeUserProfileRequestedMessage performs the profile change.
                Messenger.Default.Send(new ChangeUserProfileRequestedMessage());
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK,
                    MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// Executable only while the box holds text.
        /// </summary>
        public ICommand ClearSearchCommand => clearSearchCommand ??
                                              (clearSearchCommand = new CommandHandler(() => ExecuteClearSearchCommand(), () => !string.IsNullOrEmpty(Text)));

        private void ExecuteClearSearchCommand()
        {
            Text = string.Empty;
        }

        /// <summary>
        /// The command parameter carries the name of the window to reset, and the command is always
        /// executable.
        /// </summary>
        public ICommand ResetWindowPositionCommand => resetWindowPositionCommand ??
                                                      (resetWindowPositionCommand = new CommandHandler((object windowName) => ExecuteResetWindowPositiondCommand((string)windowName), () => true));

        /// <summary>
        /// Centers the matching open windows, then removes the stored position for windowName
        /// through WindowPositionManager. The removal runs after whichever branch was taken,
        /// including ResetAll and the case where no window matched.
        /// </summary>
        private void ExecuteResetWindowPositiondCommand(string windowName)
        {
            try
            {
                // ResetAll hands all child windows of the main window to WindowPositionManager
                // instead of centering one, and the later removal is then called with the key
                // "ResetAll".
                if (windowName == "ResetAll")
                {
                    WindowPositionManager.Current.CollectChildWindows(this.MainViewModel.Parent);
                }

                else if (windowName == "AIInfoView")
                {
                    // The AI info view is centered only while AIManager reports it open; otherwise
                    // only its stored position is removed.
                    if (AIManager.Current.IsOpen)
                    {
                        AIManager.Current.AIView.CenterOwner();
                    }
                }
                else if (this.MainViewModel.Parent.OwnedWindows.OfType<IWindowPersistance>().Any(w => w.PersistanceName.Contains(windowName)))  // for all new ModalBrowserView2  
                {
                    // Matching is by substring of PersistanceName, so a name such as "Shop"
                    // matches every persistence name that contains it. Only matches that are
                    // ModalBrowserView2 instances are centered. When this branch is taken, the
                    // DataContext branch below is skipped even if it would also match.
                    var modalViews = this.MainViewModel.Parent.OwnedWindows.OfType<IWindowPersistance>().Where(w => w.PersistanceName.Contains(windowName)).ToList();
                    if (modalViews.Any() == true)
                    {
                        foreach (ModalBrowserView2 window in modalViews.OfType<ModalBrowserView2>())
                        {
                            window.CenterOwner();
                        }
                    }
                }
                else if (this.MainViewModel.Parent.OwnedWindows.OfType<Window>().Any(w => w.DataContext is IWindowPersistance))  // for all non modal view
                {
                    // Windows whose DataContext implements IWindowPersistance are filtered again
                    // by the window's type name containing windowName. For example, a window of
                    // type ShopView is centered for either "Shop" or "ShopView".
                    var views = this.MainViewModel.Parent.OwnedWindows.OfType<Window>().Where(w => w.DataContext is IWindowPersistance).ToList();
                    if (views.Any())
                    {
                        foreach (Window window in views)
                        {
                            if (window.GetType().Name.Contains(windowName))
                            {
                                window.CenterOwner();
                            }
                        }
                    }
                }

                WindowPositionManager.Current.RemoveWindowPosition(windowName);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"SearchTextBoxViewModel.ExecuteResetWindowPositiond faield: {ex} ", "Error");
            }
        }

        /// <summary>
        /// Always enabled. When no route is loaded, the export does nothing and gives no feedback.
        /// </summary>
        public ICommand ExportRouteCommand => exportRouteCommand ??
                                              (exportRouteCommand =
                                                  new CommandHandler(async () => await ExecuteExportRouteCommand(), () => true));

        private async Task ExecuteExportRouteCommand()
        {
            try
            {
                if (this.MainViewModel.CurrentRoute != null)
                {
                    await this.MainViewModel.ExportRouteCoreAsync();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"SearchTextBoxViewModel.ExecuteExportRouteCommand failed: {ex} ", "Error");
            }
        }

        /// <summary>
        /// Runs the combined search. It geocodes the text, scans the POI table of the database
        /// context for it, adds both kinds of hits to the shared dialog in that order, and shows
        /// the dialog only when something was found. The progress display is closed in finally,
        /// whichever way the method exits, including an exception.
        /// </summary>
        private async Task ExecuteSearch()
        {
            try
            {
                // The parameter is stored before the empty check, so the dialog holds the current
                // text even when no search runs.
                this.SearchResultDialogViewModel.SearchParameter = Text;
                if (string.IsNullOrEmpty(Text))
                {
                    return;
                }
                // 3 jobs
                // Geocode 1
                // Search POIs in App.DB 1
                // Show Results 1

                ProgressInfoManager.Current.Open(this.MainViewModel.Parent, 0, 3, 1, Resources.Progress_PerformingSearch, instanceName: nameof(ExecuteSearch));
                // Results of the previous search are removed before the new ones are added.
                SearchResultDialogViewModel.Clear();
                if (!string.IsNullOrEmpty(this.Text))
                {
                    if (this.Text.Length > 0)
                    {
                        WayPointResolver resolver = new();
                        // Geocoded locations are added before local POIs, so they come first in
                        // the item list.
                        List<BingMapsRESTToolkit.Location> locations =
                            await resolver.TryFindLocationAsync(this.Text, 10);
                        if (locations != null && locations.Count > 0)
                        {
                            foreach (BingMapsRESTToolkit.Location location in locations)
                            {
                                this.SearchResultDialogViewModel.Add(location);
                            }
                        }

                        // A POI matches when any of name, address, description, phone or comment
                        // contains the text, and null fields are skipped by the explicit checks.
                        // ToList materializes the matches before they are added to the dialog.
                        var pois = MainViewModel.GetDatabaseContext().POIs.Where(
                            p =>
                                p.Name != null && p.Name.Contains(this.Text) ||
                                p.Address != null && p.Address.Contains(this.Text) ||
                                p.Description != null && p.Description.Contains(this.Text) ||
                                p.Phone != null && p.Phone.Contains(this.Text) ||
                                p.Comment != null && p.Comment.Contains(this.Text)).ToList();
                        if (pois != null && pois.Count > 0)
                        {
                            foreach (POI poi in pois)
                            {
                                this.SearchResultDialogViewModel.Add(poi);
                            }
                        }
                    }
                }

                // With no items nothing is shown here, which lets ExecuteStartSearchCommand fall
                // back to Google Maps with the same text.
                if (SearchResultDialogViewModel.Items.Any())
                {
                    SearchResultDialogView.Show();
                }
                return;
            }
            catch (Exception msg)
            {
                // Errors from geocoding or the database are only traced, so the caller sees this
                // the same as an empty result.
                Trace.WriteLine($"Search failed: {msg}", "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(instanceName: nameof(ExecuteSearch));
            }
        }
    }
}
