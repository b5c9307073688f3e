/*
 * Exposes MainViewModel's bindable properties, message handlers and commands. Child view models
 * are created on first read of their property and get this instance as their owner. Several
 * properties hold no state of their own: they read and write Settings.Default or
 * UserProfileManager.Current, and raise PropertyChanged only when the value really changes. Most
 * message handlers run inside try/catch and write failures to Trace under the "Error" category
 * instead of throwing. Commands are cached in fields and built on first access from an execute
 * delegate and a can-execute delegate.
 */
using GeoJSON.Net;
using GeoJSON.Net.Geometry;
using DorsaTia.Core.Gpx;
using HtmlAgilityPack;
using Microsoft.Maps.MapControl.WPF;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using DorsaTia.Commands;
using DorsaTia.Common.Messages;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using LicenseManager = DorsaTia.Managers.LicenseManager;

namespace DorsaTia.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {
        #region Properties

        /// <summary>
        /// The value lives in Settings.Default, not in a field, so every reader of that setting
        /// sees it. The guard raises PropertyChanged only on a real change.
        /// </summary>
        public bool IsAutomaticRoutingEnabled
        {
            get => Settings.Default.IsAutomaticRoutingEnabled;
            set
            {
                if (Settings.Default.IsAutomaticRoutingEnabled != value)
                {
                    Settings.Default.IsAutomaticRoutingEnabled = value;
                    OnPropertyChanged(nameof(this.IsAutomaticRoutingEnabled));
                }
            }
        }

        /// <summary>
        /// Read-only and backed by settings, so bindings pick up a new value only when
        /// PropertyChanged is raised for this name.
        /// </summary>
        public bool IsStickyNotesEnabled
        {
            get => Settings.Default.IsStickyNotesEnabled;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Created on first read and then reused. The enum argument tells this browser instance
        /// apart from the hotel and info-site browsers that are built the same way. The check and
        /// the assignment are not locked.
        /// </summary>
        public BrowserViewModel2 StreetViewBrowserViewModel
        {
            get
            {
                if (this.streetViewBrowserViewModel == null)
                {
                    this.streetViewBrowserViewModel = new BrowserViewModel2(this, Messages.BrowserInstanceEnum.StreetView);
                }

                return this.streetViewBrowserViewModel;
            }
        }

        /// <summary>
        /// Favorites and CurrentFavorite are copied in once, on creation. HotelMapsFavorites builds
        /// a new list on every read, so this instance keeps the list for the UI culture that was
        /// current at first access.
        /// </summary>
        public BrowserViewModel2 HotelSearchBrowserViewModel
        {
            get
            {
                if (this.hotelSearchBrowserViewModel == null)
                {
                    this.hotelSearchBrowserViewModel = new BrowserViewModel2(this, Messages.BrowserInstanceEnum.HotelSearch)
                    {
                        Favorites = this.HotelMapsFavorites,
                        CurrentFavorite = this.HotelMapsFavorite
                    };
                }

                return this.hotelSearchBrowserViewModel;
            }
        }

        /// <summary>
        /// Same pattern as the hotel browser, with the info-site list and the cached
        /// InfoSitesFavorite as its starting favorite.
        /// </summary>
        public BrowserViewModel2 InfoSitesBrowserViewModel
        {
            get
            {
                if (this.infoSitesBrowserViewModel == null)
                {
                    this.infoSitesBrowserViewModel = new BrowserViewModel2(this, Messages.BrowserInstanceEnum.InfoSites)
                    {
                        Favorites = this.InfoSitesFavorites,
                        CurrentFavorite = this.InfoSitesFavorite
                    };
                }

                return this.infoSitesBrowserViewModel;
            }
        }

        public Map3DViewModel Map3DViewModel
        {
            get
            {
                if (this.map3DViewModel == null)
                {
                    this.map3DViewModel = new Map3DViewModel(this);
                }

                return this.map3DViewModel;
            }
        }

        /// <summary>
        /// SetProperty stores the value and notifies bindings.
        /// </summary>
        public bool IsMap3DViewActive
        {
            get => this.isMap3DViewActive;
            set => this.SetProperty(ref this.isMap3DViewActive, value);
        }

        public SettingsViewModel SettingsViewModel
        {
            get
            {
                if (this.settingsViewModel == null)
                {
                    this.settingsViewModel = new SettingsViewModel(this);
                }

                return this.settingsViewModel;
            }
        }

        public RoutingOverlaysViewModel RoutingOverlaysViewModel
        {
            get
            {
                if (this.routingOverlaysViewModel == null)
                {
                    this.routingOverlaysViewModel = new RoutingOverlaysViewModel(this);
                }

                return this.routingOverlaysViewModel;
            }
        }

        public RoutingOptionsViewModel RoutingOptionsViewModel
        {
            get
            {
                if (this.routingOptionsViewModel == null)
                {
                    this.routingOptionsViewModel = new RoutingOptionsViewModel(this);
                }

                return this.routingOptionsViewModel;
            }
        }

        public MapModesViewModel MapModesViewModel
        {
            get
            {
                if (this.mapModesViewModel == null)
                {
                    this.mapModesViewModel = new MapModesViewModel(this);
                }

                return this.mapModesViewModel;
            }
        }

        public RegionalOfferViewModel RegionalOfferViewModel
        {
            get
            {
                if (this.regionalOfferViewModel == null)
                {
                    this.regionalOfferViewModel = new RegionalOfferViewModel(this);
                }

                return this.regionalOfferViewModel;
            }
        }

        public TrackOrRouteDescriptionDialogViewModel TrackOrRouteDescriptionDialogViewModel
        {
            get
            {
                if (this.trackOrRouteDescriptionDialogViewModel == null)
                {
                    this.trackOrRouteDescriptionDialogViewModel = new TrackOrRouteDescriptionDialogViewModel(this);
                }

                return this.trackOrRouteDescriptionDialogViewModel;
            }
        }

        /// <summary>
        /// Returns the manager's own collection, so changes the manager makes to it show directly
        /// in bound lists.
        /// </summary>
        public ObservableCollection<UserProfileViewModel> UserProfiles
        {
            get => UserProfileManager.Current.UserProfiles;
        }

        /// <summary>
        /// Writes go through to the shared manager, so the selected profile is the same for every
        /// reader of UserProfileManager.Current.
        /// </summary>
        public UserProfileViewModel UserProfile
        {
            get => UserProfileManager.Current.UserProfile;
            set
            {
                if (UserProfileManager.Current.UserProfile != value)
                {
                    UserProfileManager.Current.UserProfile = value;
                    OnPropertyChanged(nameof(this.UserProfile));
                }
            }
        }

        /// <summary>
        /// With a mode, First throws if no profile has that mode, and this handler has no catch.
        /// Without a mode it steps to the next profile and wraps: if GetNext yields null, the first
        /// profile is used. For example, with profiles A, B, C, C current and no next, A is chosen.
        /// First also throws on an empty list.
        /// </summary>
        private void OnChangeUserProfileRequested(Messages.ChangeUserProfileRequestedMessage message)
        {
            if (message.HasMode)
            {
                this.UserProfile = UserProfileManager.Current.UserProfiles.First(p => p.Mode == message.Mode);
            }
            else
            {
                var next = this.UserProfiles.GetNext(this.UserProfile);
                if (next == null)
                {
                    next = this.UserProfiles.First();
                }

                this.UserProfile = next;
            }
        }

        /// <summary>
        /// Reloads the color settings for tracks and routes, so a palette change shows without restarting the application
        /// </summary>
        /// <param name="message"></param>
        private void OnColorPaletteChanged(Messages.ColorPaletteChangedMessage message)
        {
            try
            {
                // A null message, or one with IsRefreshRequired false, leaves everything
                // unchanged.
                if (message != null &&
                    message.IsRefreshRequired)
                {
                    //refresh tracks
                    this.Tracks.ToList().ForEach(t =>
                    {
                        // Each track refreshes its own colors. The ToList snapshot supplies
                        // List.ForEach.
                        t.RefreshColors();
                    });

                    if (this.CurrentTrack != null)
                    {
                        // The current track is replaced rather than refreshed in place. The new
                        // CurrentTrackViewModel is built from a snapshot of every track in Tracks.
                        this.CurrentTrack = new CurrentTrackViewModel(Tracks.ToList());
                    }

                    //refresh routes
                    int sortingId = 0;
                    // Routes are numbered 0, 1, 2, … in collection order before RefreshColors
                    // runs, because the numbering feeds the coloring. For example, three routes
                    // get 0, 1 and 2 whatever their earlier SortingId was. Swapping the two loops
                    // would color from the old numbers.
                    this.Routes.ToList().ForEach(r =>
                    {
                        r.SortingId = sortingId++; //used for coloring
                    });

                    this.Routes.ToList().ForEach(r =>
                    {
                        r.RefreshColors();
                    });

                    // The map is redrawn once, after all tracks and routes have their new colors.
                    this.RefreshMapElements(true);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so a failed palette refresh leaves the
                // previous colors in place.
                Trace.WriteLine($"MainViewModel.OnColorPaletteChanged failed: {ex}", "Error");
            }
        }

        #endregion

        #region Handling of messages

        public bool IsMapControlsVisible
        {
            get { return isMapControlsVisible; }
            set
            {
                // SetProperty stores the flag and raises the change notification.
                this.SetProperty(ref isMapControlsVisible, value);
            }
        }

        private void OnToggleMapControls(Messages.ToggleMapControlsMessage message)
        {
            try
            {
                // Flips the visibility flag.
                this.IsMapControlsVisible =! this.IsMapControlsVisible;
                // Raised by hand after the toggle, so bindings to that property read it again.
                this.OnPropertyChanged(nameof(this.IsRoutingOptionsInfoViewEnabled));
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.OnToggleMapControls failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Re-notifies the edition-dependent properties so bindings read the new license state.
        /// Reading MapModesViewModel creates it if needed. When the edition is not free, every mode
        /// is marked available. Nothing here sets those flags back to false. This handler has no
        /// try/catch.
        /// </summary>
        private void OnLicenseKeyChanged(Messages.LicenseKeyChangedMessage message)
        {
            this.OnPropertyChanged(nameof(IsFreeEdition));

            this.OnPropertyChanged(nameof(this.IsOnlineManagementEnabled));

            if (!LicenseManager.Current.IsFreeEdition)
            {
                foreach (var mode in this.MapModesViewModel.Modes)
                {
                    mode.IsAvailableInFreeEdition = true;
                }
            }
        }

        /// <summary>
        /// Called from RouteListView and from DescriptionView (markers)
        /// </summary>
        /// <param name="message"></param>
        private async void OnExportRouteRequest(Messages.ExportRouteRequestMessage message)
        {
            try
            {
                // The message supplies only the settings GUID. The route exported is whatever
                // CurrentRoute is at this moment. An unknown GUID yields null and is only logged.
                ExportRouteSettings settings = ExportRouteManager.Current.SettingsList.FirstOrDefault(s => s.GUID == message.GUID);
                if (settings != null)
                {
                    var viewModel = new ExportRouteOptionsViewModel(this.Parent, this.CurrentRoute)
                    {
                        CurrentSettings = settings
                    };

                    // The await sits inside the try, so exceptions from the export reach the catch
                    // below instead of escaping this async void handler.
                    await viewModel.RunExport(false);
                }
                else
                {
                    Trace.WriteLine($"MainViewModel.OnExportRouteRequest failed: Settings not found", "Error");
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.OnExportRouteRequest failed: {ex}", "Error");
            }
        }

        private void OnElevationProfileCurrentIndexChanged(ElevationProfileCurrentIndexChangedMessage message)
        {
            try
            {
                // Elevation-profile moves are ignored while quick routing is active.
                if (this.IsQuickRoutingActive)
                {
                    return;
                }

                if (this.CurrentTrack != null)
                {
                    // GetRelativeIndex turns the message index into a position within the track's
                    // point count. ElementAt throws if that position is outside the list, and the
                    // catch below logs it.
                    this.CurrentTrackPoint = this.CurrentTrack.TrackPoints.ElementAt(message.GetRelativeIndex(this.CurrentTrack.TrackPoints.Count()));

                    // With street view open, the view itself moves to the point. Otherwise only
                    // its pushpin is moved.
                    if (this.IsStreetViewActive)
                    {
                        this.UpdateStreetView(this.CurrentTrackPoint);
                    }
                    else
                    {
                        this.UpdateStreetViewPushpin(this.CurrentTrackPoint);
                    }

                    // The map is recentered only when the point falls outside the visible bounding
                    // rectangle, so it does not jump while the point is already on screen.
                    if (!this.Map.BoundingRectangle.Intersects(this.CurrentTrackPoint.GetLocation().GetLocationRect()))
                    {
                        this.Map.Center = this.CurrentTrackPoint.GetLocation();
                    }
                }
                else if (this.CurrentRoute != null)
                {
                    // For routes, a position past the end or below zero gives null. In that case
                    // the message index is set to the last position and the position is computed
                    // again. For example, with 50 calculated points Index becomes 49. With no
                    // points Index becomes -1, and the following ElementAt throws into the catch.
                    if (this.CurrentRoute.CalculatedPoints.ElementAtOrDefault(message.GetRelativeIndex(this.CurrentRoute.CalculatedPoints.Count())) == null)
                    {
                        message.Index = this.CurrentRoute.CalculatedPoints.Count() - 1;
                    }

                    GpxRoutePoint point = this.CurrentRoute.CalculatedPoints.ElementAt(message.GetRelativeIndex(this.CurrentRoute.CalculatedPoints.Count()));

                    if (this.IsStreetViewActive)
                    {
                        // The route overload returns a task that is not awaited. FireAndForgetSafe
                        // logs its failure, so the handler does not wait for street view to load.
                        this.UpdateStreetView(point, this.CurrentRoute).FireAndForgetSafe(ex =>
                        {
                            Trace.WriteLine($"UpdateStreetView failed: {ex}", "Error");
                        });
                    }
                    else
                    {
                        this.UpdateStreetViewPushpinCore(point);
                    }

                    // Same recenter rule as for tracks.
                    if (!this.Map.BoundingRectangle.Intersects(point.GetLocation().GetLocationRect()))
                    {
                        this.Map.Center = point.GetLocation();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.OnElevationProfileCurrentIndexChanged failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Tracks and routes are treated as one ring. Previous from the first track goes to the
        /// last route, and Next from the last track goes to the first route. Routes wrap back to
        /// tracks the same way. Both blocks run if the message carries both a track and a route. If
        /// there is no neighbor and the other list is empty, the selection is left as it was.
        /// </summary>
        private void OnSelectTrackOrRoute(Messages.SelectTrackOrRouteMessage message)
        {
            try
            {
                if (message.SelectedTrack != null)
                {
                    // A selection with no TrackViewModels is ignored.
                    if (message.SelectedTrack?.TrackViewModels?.Any() ?? false)
                    {
                        if (message.Direction == Messages.SelectTrackOrRouteMessage.DirectionEnum.Previous)
                        {
                            // Stepping back starts from the first selected track, so a
                            // multi-selection moves to the track just before the whole block.
                            var prev = this.Tracks.GetPrevious(message.SelectedTrack.TrackViewModels.FirstOrDefault());
                            if (prev != null)
                            {
                                // Only the track selection is cleared before the new item is
                                // selected. Route selection is left untouched here.
                                TrackViewModel.ClearSelection(this.Tracks);

                                prev.IsSelected = true;
                            }
                            else
                            {
                                if (this.Routes.Any())
                                {
                                    TrackViewModel.ClearSelection(this.Tracks);

                                    this.Routes.Last().IsSelected = true;
                                }
                            }
                        }
                        else if (message.Direction == Messages.SelectTrackOrRouteMessage.DirectionEnum.Next)
                        {
                            // Stepping forward starts from the last selected track, so the whole
                            // selected block is skipped.
                            var next = this.Tracks.GetNext(message.SelectedTrack.TrackViewModels.LastOrDefault());
                            if (next != null)
                            {
                                TrackViewModel.ClearSelection(this.Tracks);

                                next.IsSelected = true;
                            }
                            else
                            {
                                if (this.Routes.Any())
                                {
                                    TrackViewModel.ClearSelection(this.Tracks);

                                    this.Routes.First().IsSelected = true;
                                }
                            }
                        }
                    }
                }

                if (message.SelectedRoute != null)
                {
                    if (message.Direction == Messages.SelectTrackOrRouteMessage.DirectionEnum.Previous)
                    {
                        var prev = this.Routes.GetPrevious(message.SelectedRoute);
                        if (prev != null)
                        {
                            // Before a route is selected, only the route selection is cleared.
                            RouteViewModel.ClearSelection(this.Routes);

                            prev.IsSelected = true;
                        }
                        else
                        {
                            if (this.Tracks.Any())
                            {
                                RouteViewModel.ClearSelection(this.Routes);

                                this.Tracks.Last().IsSelected = true;
                            }
                        }
                    }
                    else if (message.Direction == Messages.SelectTrackOrRouteMessage.DirectionEnum.Next)
                    {
                        var next = this.Routes.GetNext(message.SelectedRoute);
                        if (next != null)
                        {
                            RouteViewModel.ClearSelection(this.Routes);

                            next.IsSelected = true;
                        }
                        else
                        {
                            if (this.Tracks.Any())
                            {
                                RouteViewModel.ClearSelection(this.Routes);

                                this.Tracks.First().IsSelected = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.OnSelectTrackOrRoute failed: {ex}", "Error");
            }
        }

        #endregion

        #region Methods

        public SharingViewModel SharingViewModel
        {
            get
            {
                if (this.sharingViewModel == null)
                {
                    this.sharingViewModel = new SharingViewModel(this);
                }

                return this.sharingViewModel;
            }
        }

        public AnalysisViewModel AnalysisViewModel
        {
            get
            {
                if (this.analysisViewModel == null)
                {
                    this.analysisViewModel = new AnalysisViewModel(this);
                }

                return this.analysisViewModel;
            }
        }

        /// <summary>
        /// Acts as a toggle. If an inspector window is already open it is closed and nothing else
        /// happens, so at most one is open from here. Otherwise a new modeless window owned by
        /// Parent is shown. Its content is chosen in this order: current track, then current route,
        /// then a route built from the quick-routing polylines. If none of these exist, the window
        /// opens with nothing assigned.
        /// </summary>
        public void ToggleInspector()
        {
            try
            {
                var existingDialog = Application.Current.Windows.OfType<Views.InspectorDialogView>().FirstOrDefault();
                if (existingDialog != null)
                {
                    existingDialog.Close();
                    return;
                }

                var dialog = new Views.InspectorDialogView()
                {
                    Owner = this.Parent,
                };

                var viewModel = new InspectorDialogViewModel(this);
                dialog.DataContext = viewModel;

                if (this.CurrentTrack != null)
                {
                    viewModel.Track = this.CurrentTrack;
                }
                else if (this.CurrentRoute != null)
                {
                    viewModel.Route = this.CurrentRoute;
                }
                else if (this.IsQuickRoutingActive)
                {
                    viewModel.Route = new RouteViewModel(QuickRoutingManager.Current.PolyLines.ToList());
                }

                dialog.Show();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.OpenElevationProfilePopup failed: {ex}", "Error");
            }
        }

        public void OpenCacheExplorer(bool? forceOpenCacheExplorer = null)
        {
            try
            {
                // Only true forces the view open. Null and false both toggle, so passing false to
                // an open view closes it. Afterwards the child view model's IsVisible is set to
                // match the flag.
                if (forceOpenCacheExplorer != null && forceOpenCacheExplorer == true)
                {
                    this.IsCacheExplorerViewActive = true;
                }
                else
                {
                    this.IsCacheExplorerViewActive = !this.IsCacheExplorerViewActive;
                }

                this.CacheExplorerViewModel.IsVisible = this.IsCacheExplorerViewActive;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.OpenCacheExplorer failed: {ex}", "Error");
            }
        }

        public void OpenSmartFolderView(bool? forceOpenSmartFolderView = null)
        {
            try
            {
                // Same rule as the cache explorer: only true forces the view open, while null and
                // false toggle.
                if (forceOpenSmartFolderView != null && forceOpenSmartFolderView == true)
                {
                    this.IsSmartFoldersViewActive = true;
                }
                else
                {
                    this.IsSmartFoldersViewActive = !this.IsSmartFoldersViewActive;
                }

                this.SmartFoldersViewModel.IsVisible = this.IsSmartFoldersViewActive;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.OpenSmartFolderView failed: {ex}", "Error");
            }
        }

        public bool IsPushpinsEnabled
        {
            get => this.isPushpinsEnabled;
            set => this.SetProperty(ref this.isPushpinsEnabled, value);
        }

        public string StreetViewUrl
        {
            get => this.streetViewUrl;
            set => this.SetProperty(ref this.streetViewUrl, value);
        }

        public MouseActionsViewModel RouteMouseActions
        {
            get
            {
                if (this.routeMouseActions == null)
                {
                    this.routeMouseActions = new MouseActionsViewModel(this);
                }

                return this.routeMouseActions;
            }
        }

        /// <summary>
        /// The getter never returns null. If the field is null, including after null is assigned, a
        /// default Location is created and stored without raising PropertyChanged.
        /// </summary>
        public Location CurrentLocation
        {
            get
            {
                if (this.currentLocation == null)
                {
                    this.currentLocation = new Location();
                }

                return this.currentLocation;
            }
            set => this.SetProperty(ref this.currentLocation, value);
        }

        public string HotelMapUrl
        {
            get => this.hotelMapUrl;
            set => this.SetProperty(ref this.hotelMapUrl, value);
        }

        /// <summary>
        /// Builds a new list on every read, filtered by the current UI culture.
        /// </summary>
        public List<BrowserFavorite> HotelMapsFavorites { get => BrowserFavorites.GetHotelMapsByUiCulture(Settings.Default.CurrentUICulture).ToList(); }

        public BrowserFavorite HotelMapsFavorite
        {
            // Returns the favorite whose URL and culture both match the settings, ignoring case,
            // or null if none does.
            get => this.HotelMapsFavorites.FirstOrDefault(f => f.Url.Equals(Settings.Default.HotelSearchUrl, StringComparison.InvariantCultureIgnoreCase) &&
                                                               f.UiCulture.Equals(Settings.Default.CurrentUICulture, StringComparison.InvariantCultureIgnoreCase));
            set
            {
                // The value must be non-null because its Url is read. The URL is saved to settings
                // right away, and no PropertyChanged is raised.
                Settings.Default.HotelSearchUrl = value.Url;
                Settings.Default.Save();
            }
        }

        public List<BrowserFavorite> InfoSitesFavorites { get => BrowserFavorites.GetInfoSitesByUiCulture(Settings.Default.CurrentUICulture).ToList(); }

        public BrowserFavorite InfoSitesFavorite
        {
            get
            {
                if (this.infoSitesFavorite == null)
                {
                    // The lookup result is cached. While no favorite matches, the field stays null
                    // and the search runs again on every read.
                    this.infoSitesFavorite = this.InfoSitesFavorites.FirstOrDefault(f => f.Url.Equals(Settings.Default.InfoSitesFavoriteUrl, StringComparison.InvariantCultureIgnoreCase) &&
                                                                                         f.UiCulture.Equals(Settings.Default.CurrentUICulture, StringComparison.InvariantCultureIgnoreCase));
                }

                return this.infoSitesFavorite;
            }
            // Unlike the hotel favorite, setting this value only updates the cached field and
            // notifies bindings. Nothing is written to settings.
            set => this.SetProperty(ref this.infoSitesFavorite, value);
        }
        #endregion
        #region Commands

        public ICommand ActivateOfflineModeCommand
        {
            // Built once and then reused. It can run only while offline mode is not already
            // active.
            get => this.activateOfflineModeCommand ??
                   (this.activateOfflineModeCommand = new CommandHandler(
               () => this.ExecuteActivateOfflineModeCommand(),
               () => !this.IsOfflineModeActive));
        }

        private void ExecuteActivateOfflineModeCommand()
        {
            // The online mode is read before SetMapMode switches to the offline map, so the
            // remembered value is the mode that was in use before.
            this.LastSelectedOnlineMapMode = MapModesViewModel.SelectedMapMode.MapModeEnum;
            this.SetMapMode(MapModeEnum.OfflineMap, true);

            this.IsOfflineModeActive = true;
        }

        /// <summary>
        /// Holds the enum's default value until offline mode has been activated at least once.
        /// </summary>
        private MapModeEnum LastSelectedOnlineMapMode { get; set; }

        public ICommand ToggleAutoShapingCommand
        {
            // Always executable.
            get => this.toggleAutoShapingCommand ??
                   (this.toggleAutoShapingCommand = new CommandHandler(
               () => this.ExecuteToggleAutoShapingCommand(),
               () => true));

        }

        private void ExecuteDeactivateOfflineModeCommand()
        {
            // The cached network state is dropped, so the availability check below tests the
            // connection again.
            NetworkHelper.InvalidateCache();

            if (!NetworkHelper.IsInternetAvailable())
            {
                // With no connection the user is asked to confirm. Any answer other than Yes keeps
                // offline mode on.
                if (MessageBoxEx.Show(this.Parent, Resources.Text_NoInternetLeaveOfflineMode,
                                            new object[] { Resources.Text_LeaveOfflineMode, MessageBoxButton.YesNo, MessageBoxImage.Hand }) != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            // Restores the online mode remembered when offline mode was activated, then clears the
            // flag and redraws the map elements.
            this.MapModesViewModel.ActivateMapMode(this.Map, this.LastSelectedOnlineMapMode);

            this.IsOfflineModeActive = false;

            this.RefreshMapElements(true);
        }

        public ICommand ExportAllCommand
        {
            // Enabled only when synchronize-all is on and no sharing, settings view, video
            // rendering, track animation or analysis is active. Reading these properties creates
            // the settings and analysis child view models if they do not yet exist.
            get => this.exportAllCommand ??
                   (this.exportAllCommand = new CommandHandler(
               async () => await this.ExecuteExportAllCommand(),
               () => this.SettingsViewModel.IsSynchronizeAllEnabled && !this.IsSharingActive && !this.SettingsViewModel.IsSettingsViewActive && !this.IsRenderVideoActive && !this.IsAnimateTrackActive && !this.AnalysisViewModel.IsAnalysisActive));
        }

        private async Task ExecuteExportAllCommand()
        {
            // Delegates to the shared export routine with false as its argument.
            await ExportAllCoreAsync(false);
        }
        #endregion
    }
}
