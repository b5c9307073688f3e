/*
 * Builds the main window's map context-menu and side-view commands as a part of MainViewModel.
 * Each command property creates its CommandHandler on first read and keeps it in a backing field,
 * pairing an execute method with a can-execute predicate. Most predicates block the command while
 * track animation, video rendering, info sites, quick routing or initialization is active, and
 * many also require an Advanced or Expert user profile. The view flags set here (database, cache
 * explorer, inspector, smart folders) also appear in each other's predicates, so an open view can
 * keep another from being hidden. Several commands act on the last clicked map location or on the
 * track or route whose GUID arrives as the command parameter.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {
        /// <summary>
        /// Shown state of the smart folders panel; its setter goes through the base class's
        /// SetProperty, and the open and hide commands below read and write it.
        /// </summary>
        public bool IsSmartFoldersViewActive
        {
            get => isSmartFoldersViewActive;
            set => SetProperty(ref isSmartFoldersViewActive, value);
        }

        /// <summary>
        /// Shown state of the inspector panel; the inspector commands read and write it, and the
        /// open command seeds the inspector with data on first use.
        /// </summary>
        public bool IsInspectorViewActive
        {
            get => isInspectorViewActive;
            set => SetProperty(ref isInspectorViewActive, value);
        }

        #region Commands

        /// <summary>
        /// The predicate only blocks busy modes; the execute method itself does nothing when no map
        /// location has been clicked.
        /// </summary>
        public ICommand SetHomeAtLocationCommand => setHomeAtLocationCommand ?? (setHomeAtLocationCommand = new CommandHandler(async () => await ExecuteSetHomeAtLocationCommand(),
            () => !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing));

        /// <summary>
        /// Sets home from the last clicked map point: resolves an address, stores both address and
        /// formatted coordinates in settings, then broadcasts the change.
        /// </summary>
        private async Task ExecuteSetHomeAtLocationCommand()
        {
            try
            {
                // No recorded click means the command returns silently, leaving settings
                // unchanged.
                if (LastClickedMapLocation != null)
                {
                    var lat = LastClickedMapLocation.Latitude;
                    var lon = LastClickedMapLocation.Longitude;

                    // If address lookup throws, the catch shows the message and neither home
                    // setting is changed, because the assignment never completes.
                    SettingsViewModel.HomeAddress = await WayPointResolver.TryFindLocationAddressAsync(lat, lon);
                    // The "0,0.0000000" format gives at least two integer digits and seven
                    // decimals with invariant separators, so 5.5 and -3.25 become "05.5000000,
                    // -03.2500000".
                    SettingsViewModel.HomeLocation = lat.ToString("0,0.0000000", CultureInfo.InvariantCulture) + ", " + lon.ToString("0,0.0000000", CultureInfo.InvariantCulture);

                    // The message is sent only after both settings are assigned, so receivers get
                    // the same values now held by SettingsViewModel.
                    Messenger.Default.Send(new UpdateHomeLocationMessage(SettingsViewModel.HomeAddress, SettingsViewModel.HomeLocation, new Location(lat, lon)));
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(Parent, ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Expert-only and requires a valid MyLocation and a hidden range marker, so it and the
        /// hide command below are never enabled together.
        /// </summary>
        public ICommand DisplayRangeMarkerCommand => displayRangeMarkerCommand ?? (displayRangeMarkerCommand = new CommandHandler(() => ExecuteDisplayRangeMarkerCommand(),
            () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert) && !IsRangeMarkerEnabled && MyLocation != null && MyLocation.IsValid() && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing));

        private void ExecuteDisplayRangeMarkerCommand()
        {
            // The flag is set before drawing, which also flips the command predicates so Hide
            // becomes available.
            IsRangeMarkerEnabled = true;

            DisplayRangeMarker();
        }

        public ICommand HideRangeMarkerCommand => hideRangeMarkerCommand ?? (hideRangeMarkerCommand = new CommandHandler(() => ExecuteHideRangeMarkerCommand(),
            () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert) && IsRangeMarkerEnabled && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing));

        private void ExecuteHideRangeMarkerCommand()
        {
            // Clearing the flag first mirrors the display path; ResetRangeMarker then removes what
            // DisplayRangeMarker drew.
            IsRangeMarkerEnabled = false;

            ResetRangeMarker();
        }

        /// <summary>
        /// Available only while the database view is open, since the search result is handed to
        /// DatabaseViewModel.
        /// </summary>
        public ICommand SearchLocationInDatabaseCommand => searchLocationInDatabaseCommand ?? (searchLocationInDatabaseCommand = new CommandHandler(() => ExecuteSearchLocationInDatabaseCommand(),
            () => IsDatabaseViewActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing));

        private void ExecuteSearchLocationInDatabaseCommand()
        {
            try
            {
                if (LastClickedMapLocation != null)
                {
                    // Passes the clicked location object to the database view model; nothing
                    // happens when no location is recorded.
                    DatabaseViewModel.StartLocationSearch(LastClickedMapLocation);
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(Parent, ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Unlike most commands this also requires IsInitialized and that the database view model
        /// is not already visible.
        /// </summary>
        public ICommand OpenDatabaseViewCommand => openDatabaseViewCommand ?? (openDatabaseViewCommand = new CommandHandler(() => ExecuteOpenDatabaseViewCommand(),
            () => !IsInitializing && IsInitialized && !DatabaseViewModel.IsVisible && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive));

        private void ExecuteOpenDatabaseViewCommand()
        {
            try
            {
                // Street view and the hotel map are switched off before the database view is
                // switched on, so the database view does not open alongside them.
                if (IsStreetViewActive)
                {
                    IsStreetViewActive = false;
                }

                if (IsHotelMapActive)
                {
                    IsHotelMapActive = false;
                }

                // Each flag is only written when it differs, so an already open view gets no
                // redundant set.
                if (!IsDatabaseViewActive)
                {
                    IsDatabaseViewActive = true;
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(Parent, ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Enabled only while the database view is open; the smart folder, cache explorer and
        /// inspector hide commands are disabled during that time.
        /// </summary>
        public ICommand HideDatabaseViewCommand => hideDatabaseViewCommand ?? (hideDatabaseViewCommand = new CommandHandler(() => ExecuteHideDatabaseViewCommand(),
            () => IsDatabaseViewActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing));

        private void ExecuteHideDatabaseViewCommand()
        {
            try
            {
                IsDatabaseViewActive = false;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(Parent, ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Advanced profile required; disabled while the panel is already shown.
        /// </summary>
        public ICommand OpenSmartFolderViewCommand => openSmartFolderViewCommand ?? (openSmartFolderViewCommand = new CommandHandler(() => ExecuteOpenSmartFolderViewCommand(),
            () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced) && !IsSmartFoldersViewActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing));

        private void ExecuteOpenSmartFolderViewCommand()
        {
            try
            {
                IsSmartFoldersViewActive = true;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(Parent, ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Smart folders cannot be hidden while the cache explorer or database view is open,
        /// because both conditions appear in this predicate.
        /// </summary>
        public ICommand HideSmartFolderViewCommand => hideSmartFolderViewCommand ?? (hideSmartFolderViewCommand = new CommandHandler(() => ExecuteHideSmartFolderViewCommand(),
            () => IsSmartFoldersViewActive && !IsCacheExplorerViewActive && !IsDatabaseViewActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing));

        private void ExecuteHideSmartFolderViewCommand()
        {
            try
            {
                IsSmartFoldersViewActive = false;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(Parent, ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Advanced profile required; the cache explorer may be opened even when the database view
        /// is open.
        /// </summary>
        public ICommand OpenCacheExplorerViewCommand => openCacheExplorerViewCommand ?? (openCacheExplorerViewCommand = new CommandHandler(() => ExecuteOpenCacheExplorerViewCommand(),
            () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced) && !IsCacheExplorerViewActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing));

        private void ExecuteOpenCacheExplorerViewCommand()
        {
            try
            {
                IsCacheExplorerViewActive = true;

                // The cache list is loaded only when it is empty and the refresh command allows
                // it, so reopening the view keeps the items already loaded.
                if (CacheExplorerViewModel.CacheItems.IsNullOrEmpty() && CacheExplorerViewModel.RefreshCommand.CanExecute(null))
                {
                    CacheExplorerViewModel.RefreshCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(Parent, ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Blocked while the database view is open, so the database view must be hidden before the
        /// cache explorer.
        /// </summary>
        public ICommand HideCacheExplorerViewCommand => hideCacheExplorerViewCommand ?? (hideCacheExplorerViewCommand = new CommandHandler(() => ExecuteHideCacheExplorerViewCommand(),
            () => IsCacheExplorerViewActive && !IsDatabaseViewActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing));

        private void ExecuteHideCacheExplorerViewCommand()
        {
            try
            {
                IsCacheExplorerViewActive = false;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(Parent, ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// The inspector cannot be opened while the cache explorer is open.
        /// </summary>
        public ICommand OpenInspectorViewCommand => openInspectorViewCommand ?? (openInspectorViewCommand = new CommandHandler(() => ExecuteOpenInspectorViewCommand(),
            () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced) && !IsInspectorViewActive && !IsCacheExplorerViewActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing));

        private void ExecuteOpenInspectorViewCommand()
        {
            try
            {
                IsInspectorViewActive = true;

                // The inspector is only seeded when its elevation profile has no points; an
                // already filled profile is kept across hide and reopen.
                if (InspectorViewModel.ElevationProfile.Points.IsNullOrEmpty())
                {
                    // A valid current track takes precedence; the current route is used only when
                    // no track is valid, and with neither the inspector stays empty.
                    if (IsCurrentTrackValid)
                    {
                        InspectorViewModel.Track = CurrentTrack;
                    }
                    else if (IsCurrentRouteValid)
                    {
                        InspectorViewModel.Route = CurrentRoute;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(Parent, ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Hiding the inspector requires both the database view and the cache explorer to be
        /// closed.
        /// </summary>
        public ICommand HideInspectorViewCommand => hideInspectorViewCommand ?? (hideInspectorViewCommand = new CommandHandler(() => ExecuteHideInspectorViewCommand(),
            () => IsInspectorViewActive && !IsDatabaseViewActive && !IsCacheExplorerViewActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing));

        private void ExecuteHideInspectorViewCommand()
        {
            try
            {
                IsInspectorViewActive = false;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(Parent, ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Expert-only and needs more than one route, no valid current track, and a hidden route
        /// editor, database view, hotel map and street view.
        /// </summary>
        public ICommand ShowRouteOverviewCommand => showRouteOverviewCommand ?? (showRouteOverviewCommand = new CommandHandler(() => ExecuteShowRouteOverviewCommand(),
            () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert) && Routes.Count > 1 && !IsCurrentTrackValid && !RouteEditor.IsVisible && !IsDatabaseViewActive && !IsHotelMapActive && !IsStreetViewActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing));

        private void ExecuteShowRouteOverviewCommand()
        {
            // Draws every route in Routes rather than only CurrentRoute.
            DisplayAllRoutesOnMap();
        }

        /// <summary>
        /// The command parameter is cast to string and used as the track GUID; a non-string
        /// parameter throws an InvalidCastException inside the handler lambda, outside the try.
        /// </summary>
        public ICommand AddTrackToLocalDatabase => addTrackToLocalDatabase ?? (addTrackToLocalDatabase = new CommandHandler((guid) => ExecuteAddTrackToLocalDatabase((string)guid),
            () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert) && IsCurrentTrackValid && !IsCurrentRouteValid && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsInitializing));

        /// <summary>
        /// Adds the track with the given GUID to the local database, with a free-edition gate and a
        /// wait cursor around the work.
        /// </summary>
        private void ExecuteAddTrackToLocalDatabase(string guid)
        {
            try
            {
                // In the free edition the add proceeds only when ShowGoPro returns true; a false
                // result returns before the cursor is changed.
                if (LicenseManager.Current.IsFreeEdition)
                {
                    var isGoProDisplayed = EditionHelper.ShowGoPro(GetMainWindow());
                    if (!isGoProDisplayed)
                    {
                        return;
                    }
                }

                // The wait cursor covers AddTrackToDatabaseCore; the finally block sets it to
                // Arrow even when the add throws.
                Mouse.OverrideCursor = Cursors.Wait;

                AddTrackToDatabaseCore(guid, null);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Enabled only for tracks: a valid current track and no valid current route.
        /// </summary>
        public ICommand ChangeTrackColorCommand => changeTrackColorCommand ?? (changeTrackColorCommand = new CommandHandler((guid) => ExecuteChangeTrackColorCommand((string)guid),
            () => IsCurrentTrackValid && !IsCurrentRouteValid && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsInitializing));

        private void ExecuteChangeTrackColorCommand(string guid)
        {
            try
            {
                // With a multiple-track selection the GUID is ignored and every selected track
                // goes to the color picker; otherwise only the track matching the GUID does.
                if (CurrentTrack != null && CurrentTrack.IsValid && CurrentTrack.IsMultipleTrack)
                {
                    ColorPickerViewModel.Tracks = Tracks.Where(t => t.IsSelected).ToList();
                    ColorPickerViewModel.IsOpen = true;
                }
                else
                {
                    var track = Tracks.FirstOrDefault(t => t.GUID == guid);
                    // An unknown GUID leaves the picker closed without an error.
                    if (track != null)
                    {
                        ColorPickerViewModel.Track = track;
                        ColorPickerViewModel.IsOpen = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        public ICommand ResetTrackColorCommand => resetTrackColorCommand ?? (resetTrackColorCommand = new CommandHandler((guid) => ExecuteResetTrackColorCommand((string)guid),
            () => IsCurrentTrackValid && !IsCurrentRouteValid && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsInitializing));

        /// <summary>
        /// Restores default colors by list position and redraws the current track.
        /// </summary>
        private void ExecuteResetTrackColorCommand(string guid)
        {
            try
            {
                if (CurrentTrack != null && CurrentTrack.IsValid && CurrentTrack.IsMultipleTrack)
                {
                    foreach (var track in Tracks.Where(t => t.IsSelected))
                    {
                        // The color comes from the track's index in Tracks, so a track at index 3
                        // always gets ColorHelper.GetColor(3) regardless of its GUID.
                        track.Color = ColorHelper.GetColor(Tracks.IndexOf(track));
                    }

                    // CurrentTrack is rebuilt from the selected tracks so the redraw below uses
                    // the recolored track objects.
                    CurrentTrack = new CurrentTrackViewModel(Tracks.Where(t => t.IsSelected).ToList());
                }
                else
                {
                    var track = Tracks.FirstOrDefault(t => t.GUID == guid);
                    if (track != null)
                    {
                        track.Color = ColorHelper.GetColor(Tracks.IndexOf(track));
                        CurrentTrack = new CurrentTrackViewModel(track);
                    }
                }

                // The redraw runs even when no track matched the GUID, repainting the unchanged
                // CurrentTrack.
                DisplayTrackOnMap(CurrentTrack, true, false);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Route counterpart of the track reset; requires a valid current route and no valid
        /// current track.
        /// </summary>
        public ICommand ResetRouteColorCommand => resetRouteColorCommand ?? (resetRouteColorCommand = new CommandHandler((guid) => ExecuteResetRouteColorCommand((string)guid),
            () => !IsCurrentTrackValid && IsCurrentRouteValid && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsInitializing));

        private void ExecuteResetRouteColorCommand(string guid)
        {
            try
            {
                // Unlike the track reset, CurrentRoute is not rebuilt; only the matching route's
                // Color is changed before the redraw.
                if (CurrentRoute != null && CurrentRoute.IsValid)
                {
                    var route = Routes.FirstOrDefault(t => t.GUID == guid);
                    if (route != null)
                    {
                        // Color index follows the route's position in Routes, as for tracks.
                        route.Color = ColorHelper.GetColor(Routes.IndexOf(route));
                    }
                }

                // Runs even when no route matched, redrawing CurrentRoute as it is.
                DisplayRouteOnMap(CurrentRoute, true, false);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Available for either a valid track or a valid route; a valid track decides which branch
        /// runs below.
        /// </summary>
        public ICommand ShowGpxPreviewCommand => showGpxPreviewCommand ?? (showGpxPreviewCommand = new CommandHandler((guid) => ExecuteShowGpxPreviewCommand((string)guid),
            () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert) && (IsCurrentTrackValid || IsCurrentRouteValid) && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsInitializing));

        private void ExecuteShowGpxPreviewCommand(string guid)
        {
            try
            {
                if (CurrentTrack != null && CurrentTrack.IsValid)
                {
                    var track = Tracks.FirstOrDefault(t => t.GUID == guid);
                    // A track needs at least two points to be previewed; shorter or invalid tracks
                    // are silently skipped.
                    if (track != null && track.IsValid && track.TrackPoints.Count >= 2)
                    {
                        // The preview file has a fixed name in the cache folder and is deleted
                        // first, so a failed export cannot leave an older preview to be read.
                        var filename = Path.Combine(CachedFileHelper.GetCachePath(), "Track-Preview.gpx");
                        if (File.Exists(filename))
                        {
                            File.Delete(filename);
                        }

                        // The export returns the path it wrote, and that returned path is the one
                        // checked and read.
                        filename = GpxHelper.ExportTrack(track, filename);
                        if (File.Exists(filename))
                        {
                            // The exported text is kept in GpxTrackPreviewText and passed to the
                            // dialog's view model; ShowDialog blocks until the dialog closes.
                            GpxTrackPreviewText = File.ReadAllText(filename);

                            var dialog = new GpxPreviewDialog();

                            var viewmodel = new GpxPreviewDialogViewModel(GpxTrackPreviewText);
                            dialog.DataContext = viewmodel;
                            dialog.ShowDialog();
                        }
                    }
                }
                else if (CurrentRoute != null && CurrentRoute.IsValid)
                {
                    var routeViewModel = Routes.FirstOrDefault(t => t.GUID == guid);
                    // Routes also need at least two route points before a preview is built.
                    if (routeViewModel != null && routeViewModel.IsValid && routeViewModel.RoutePoints.Count >= 2)
                    {
                        // Routes are exported through ExportRouteToCacheEx, which picks the file
                        // path itself, so no file is deleted beforehand.
                        var filename = GpxHelper.ExportRouteToCacheEx(routeViewModel);
                        if (File.Exists(filename))
                        {
                            // Stored separately in GpxRoutePreviewText, so track and route preview
                            // texts do not overwrite each other.
                            GpxRoutePreviewText = File.ReadAllText(filename);

                            var dialog = new GpxPreviewDialog();

                            var viewmodel = new GpxPreviewDialogViewModel(GpxRoutePreviewText);
                            dialog.DataContext = viewmodel;
                            dialog.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        public ICommand OpenTrackInGoogleMapsCommand => openTrackInGoogleMapsCommand ?? (openTrackInGoogleMapsCommand = new CommandHandler((guid) => ExecuteOpenTrackInGoogleMapsCommand((string)guid),
            () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert) && IsCurrentTrackValid && !IsCurrentRouteValid && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsInitializing));

        private void ExecuteOpenTrackInGoogleMapsCommand(string guid)
        {
            try
            {
                var trackViewModel = Tracks.FirstOrDefault(t => t.GUID == guid);
                // Tracks with fewer than two points are ignored, since a directions link needs a
                // start and an end.
                if (trackViewModel != null && trackViewModel.TrackPoints.Count > 1)
                {
                    // The track is converted to a route, and that route's points become the
                    // waypoints of the link.
                    var route = RoutingHelper.ConvertTrackToRoute(trackViewModel, 0, 16);
                    if (route.IsValid && route.RoutePoints.Count > 1)
                    {
                        var routePoints = route.RoutePoints.ToList();

                        var url = new StringBuilder();
                        // Each waypoint is written as its formatted location followed by "/",
                        // giving the path segments of the directions URL.
                        foreach (var routePoint in routePoints)
                        {
                            url.Append(routePoint.GetLocation().ToFormattedString());
                            url.Append("/");
                        }
                        // The map view is appended as "@center,zoomz"; zoom is rounded to two
                        // decimals with invariant culture, so 12.3456 becomes "12.35z".
                        url.Append("@" + Map.Center.ToFormattedString() + "," + Math.Round(Map.ZoomLevel, 2).ToString("0.00", CultureInfo.InvariantCulture) + "z");

                        // Building a Uri and taking AbsoluteUri escapes characters in the
                        // formatted locations before the link opens in the modal browser view.
                        ModalBrowserView2.NavigateTo(new Uri(string.Format("https://www.google.com/maps/dir/{0}", url)).AbsoluteUri, false, false, false, null);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Besides the Expert profile and a valid current route, this command is disabled in
        /// offline mode, as it depends on an online map service.
        /// </summary>
        public ICommand OpenRouteInGoogleMapsCommand => openRouteInGoogleMapsCommand ?? (openRouteInGoogleMapsCommand = new CommandHandler((guid) => ExecuteOpenRouteInGoogleMapsCommand((string)guid),
            () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert) && !IsOfflineModeActive && !IsCurrentTrackValid && IsCurrentRouteValid && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsInitializing));

        #endregion
    }
}
