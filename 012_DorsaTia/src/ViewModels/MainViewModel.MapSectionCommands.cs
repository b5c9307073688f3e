/*
 * Finds tracks, routes and points of interest whose positions fall inside the map's visible area
 * and loads them into the open collections, and drives the map commands for POI pins, surface
 * tiles and traffic incidents. Each command property builds its CommandHandler on first read and
 * then returns that same cached instance. Most can-execute lambdas block the command while
 * animation, video rendering, the info sites view, quick routing or initialization is active. The
 * track and route searches share one path: snapshot the database, keep the GUIDs whose start point
 * lies in Map.BoundingRectangle, ask for confirmation above ten hits, then read each GPX
 * attachment under a progress dialog and add only items whose Identifier is not already open.
 */
using DorsaTia.Models;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using System.Xml.XPath;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.MapRendering;
using DorsaTia.Managers;
using DorsaTia.Properties;
using DorsaTia.Views;

using Microsoft.Win32;
using Xabe.FFmpeg;
using DorsaTia.AzureMaps.Api;
using System.Net.Http;
using LocationEx = Microsoft.Maps.MapControl.WPF.Location;
using HtmlAgilityPack;
using System.Xml.Serialization;
using DorsaTia.Controls;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using static Azure.Core.HttpHeader;
using Control = System.Windows.Controls.Control;
using Point = System.Windows.Point;
using MessageBox = System.Windows.MessageBox;
using Cursors = System.Windows.Input.Cursors;
using LicenseManager = DorsaTia.Managers.LicenseManager;
using DorsaTia.TdmFormat;
using System.IO.Compression;
using System.Device.Location;
using DorsaTia.Offline;
using DorsaTia.GraphHopper;
using Track = DorsaTia.DataModel.Track;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// Main view model 
    /// </summary>
    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {

        #region FindTracksInMapSectionCommand

        /// <summary>
        /// The getter stores the handler in its field through ??, so the CommandHandler is built
        /// once and reused. The second lambda turns the command off while any of the listed modes
        /// is active.
        /// </summary>
        public System.Windows.Input.ICommand FindTracksInMapSectionCommand
        {
            get
            {
                return findTracksInMapSectionCommand =
                    findTracksInMapSectionCommand
                    ?? new CommandHandler(() => ExecuteFindTracksInMapSectionCommand(),
                    () => !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing);
            }
        }

        /// <summary>
        /// Find tracks in visible map section
        /// </summary>
        private void ExecuteFindTracksInMapSectionCommand()
        {
            // Any exception is only written to Trace under the "Error" category. The user gets no
            // message.
            try
            {
                List<string> guids = new List<string>();
                // The bounds are read once before the loop, so every track is tested against the
                // same view even if the map moves during the scan.
                LocationRect mapBounds = Map.BoundingRectangle;

                // ToList takes a snapshot, so the loop walks a copy rather than the live database
                // collection.
                foreach (Track track in DB.Tracks.ToList())
                {
                    // A track counts as inside the view only by its start point, so this builds a
                    // zero-size rectangle there. A track that crosses the view but starts outside
                    // it is not found. A track without a start coordinate is skipped.
                    if (!track.StartLatitude.HasValue || !track.StartLongitude.HasValue)
                    {
                        continue;
                    }

                    // The arguments are north, west, south and east, so equal values give a
                    // point-sized rectangle. For example, a start at 48.1, 11.5 yields north =
                    // south = 48.1 and west = east = 11.5, and Intersects reports whether that
                    // point lies in the view.
                    LocationRect rect = new LocationRect(track.StartLatitude.Value, track.StartLongitude.Value, track.StartLatitude.Value, track.StartLongitude.Value);

                    if (mapBounds.Intersects(rect))
                    {
                        guids.Add(track.GUID);
                    }
                }

                // The list is never null here, so this branch covers only the case of no matching
                // track, which raises a notification instead of opening anything.
                if (guids.IsNullOrEmpty())
                {
                    ShowInteractionNotification(Resources.Text_DatabaseSearch, Resources.Text_SearchFinished, Resources.Text_NoTracksFound);
                }
                else
                {
                    // Above ten hits the user must confirm first. Eleven GUIDs show the OK/Cancel
                    // warning, and Cancel opens nothing. Exactly ten open straight away.
                    if (guids.Count > 10)
                    {
                        if (MessageBoxEx.Show(Parent, Resources.Hint_MoreThan10TracksFound, new object[] { Resources.Text_LargeSearchResult, MessageBoxButton.OKCancel, MessageBoxImage.Warning }) == MessageBoxResult.OK)
                        {
                            // OpenTracksFromDatabase is async void, so this call returns at its
                            // first await and the loading continues afterwards. Its failures are
                            // caught inside it, not by the try around this call.
                            OpenTracksFromDatabase(guids);
                        }
                    }
                    else
                    {
                        OpenTracksFromDatabase(guids);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ExecuteFindTracksInMapSectionCommand failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Open all tracks from database with given guids.
        /// </summary>
        /// <param name="trackGUIDs"></param>
        private async void OpenTracksFromDatabase(List<string> trackGUIDs)
        {
            try
            {
                // The progress maximum is twice the GUID count. Progress moves one step for each
                // track view model read from a file, not for each GUID.
                ProgressInfoManager.Current.Open(Parent, 0, trackGUIDs.Count * 2, 0, DorsaTia.Properties.Resources.Progress_ReadingTracks, instanceName: "OpenTracksFromDatabase");

                foreach (string guid in trackGUIDs)
                {
                    // Each GUID is looked up again in the live database. A GUID that no longer
                    // matches a track is skipped without a progress step.
                    Track track = DB.Tracks.FirstOrDefault(t => t.GUID == guid);
                    if (track == null)
                    {
                        continue;
                    }

                    // The attachment is resolved to a file path, and one GPX file can yield
                    // several track view models.
                    var viewModels = await GpxHelper.ReadTracksFromGpxFileAsync(DatabaseFileHelper.ResolveTrackFile(track.Attachment));

                    // A null or empty read result skips the GUID, so an unreadable attachment does
                    // not stop the rest.
                    if (viewModels?.Any() != true)
                    {
                        continue;
                    }

                    // Identifiers of the already open tracks are refreshed before each file's
                    // duplicate check, so the comparison below uses current values, including
                    // tracks added by earlier GUIDs in this loop.
                    foreach (TrackViewModel t in Tracks.ToList()) { await t.UpdateIdentifier(); }
                    foreach (TrackViewModel track2 in viewModels)
                    {
                        ProgressInfoManager.Current.IncrementProgress("OpenTracksFromDatabase");
                        // Cancelling returns at once. Tracks added so far stay open, and the
                        // finally block still closes the progress dialog.
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            return;
                        }

                        await track2.UpdateIdentifier();
                        // A track is added only if no open track has the same Identifier, so
                        // repeating a search does not open duplicates.
                        if (!Tracks.Any(t => t.Identifier == track2.Identifier))
                        {
                            // The selection is cleared before each add and the new track is then
                            // selected, so after the loop only the last added track is selected.
                            // Its colour is chosen from the collection as it stands before the
                            // add.
                            TrackViewModel.ClearSelection(Tracks);
                            track2.Color = ColorHelper.GetNewTrackColor(Tracks);
                            Tracks.Add(track2);
                            track2.IsSelected = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OpenTracksFromDatabase failed: {ex}", "Error");
            }
            finally
            {
                // This runs after success, error or cancellation, so the named progress instance
                // is always closed.
                ProgressInfoManager.Current.Close(false, "OpenTracksFromDatabase");
            }
        }

        #endregion

        #region FindRoutesInMapSectionCommand

        public System.Windows.Input.ICommand FindRoutesInMapSectionCommand
        {
            get
            {
                // Same caching and same blocking modes as the track search command.
                return findRoutesInMapSectionCommand =
                    findRoutesInMapSectionCommand
                    ?? new CommandHandler(() => ExecuteFindRoutesInMapSectionCommand(),
                    () => !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing);
            }
        }

        /// <summary>
        /// Find routes in visible map section
        /// </summary>
        private async void ExecuteFindRoutesInMapSectionCommand()
        {
            // Unlike the track search, this method awaits the loader, so the search finishes only
            // after all routes have been read or loading stops.
            try
            {
                List<string> guids = new List<string>();
                // Read once before the loop so all routes are judged against one view. The
                // database collection is snapshotted below for the same reason as in the track
                // search.
                LocationRect mapBounds = Map.BoundingRectangle;

                foreach (Route route in DB.Routes.ToList())
                {
                    // Like the track search, a route matches only by its start point, and a
                    // route without a start coordinate is skipped.
                    if (!route.StartLatitude.HasValue || !route.StartLongitude.HasValue)
                    {
                        continue;
                    }

                    // A point-sized rectangle at the route start, with north equal to south and
                    // west equal to east.
                    LocationRect rect = new LocationRect(route.StartLatitude.Value, route.StartLongitude.Value, route.StartLatitude.Value, route.StartLongitude.Value);
                    if (mapBounds.Intersects(rect))
                    {
                        guids.Add(route.GUID);
                    }
                }

                if (guids.IsNullOrEmpty())
                {
                    ShowInteractionNotification(Resources.Text_DatabaseSearch, Resources.Text_SearchFinished, Resources.Text_NoRoutesFound);
                }
                else
                {
                    // The same threshold as for tracks: more than ten hits need the user's OK, and
                    // exactly ten open directly.
                    if (guids.Count > 10)
                    {
                        if (MessageBoxEx.Show(Parent, Resources.Hint_MoreThan10RoutesFound, new object[] { Resources.Text_LargeSearchResult, MessageBoxButton.OKCancel, MessageBoxImage.Warning }) == MessageBoxResult.OK)
                        {
                            await OpenRoutesFromDatabaseAsync(guids);
                        }
                    }
                    else
                    {
                        await OpenRoutesFromDatabaseAsync(guids);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ExecuteFindRoutesInMapSectionCommand failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Open all routes from database with given guids
        /// </summary>
        /// <param name="routeGUIDs"></param>
        private async Task OpenRoutesFromDatabaseAsync(List<string> routeGUIDs)
        {
            try
            {
                // The maximum is twice the GUID count, and progress steps once per route view
                // model read, as in the track loader.
                ProgressInfoManager.Current.Open(Parent, 0, routeGUIDs.Count * 2, 0, DorsaTia.Properties.Resources.Progress_ReadingRoutes, instanceName: "OpenRoutesFromDatabaseAsync");

                foreach (string guid in routeGUIDs)
                {
                    // A GUID with no matching route left in the database is skipped.
                    Route route = DB.Routes.FirstOrDefault(t => t.GUID == guid);
                    if (route == null)
                    {
                        continue;
                    }

                    // One GPX file can hold several routes. A null or empty result skips the GUID.
                    var viewModels = await GpxHelper.ReadRoutesFromGpxFileAsync(DatabaseFileHelper.ResolveRouteFile(route.Attachment));
                    if (viewModels?.Any() != true)
                    {
                        continue;
                    }

                    // Identifiers of the open routes are refreshed over a snapshot before the
                    // duplicate check on each file's routes.
                    Routes.ToList().ForEach(t => t.UpdateIdentifier());
                    foreach (RouteViewModel route2 in viewModels)
                    {
                        ProgressInfoManager.Current.IncrementProgress("OpenRoutesFromDatabaseAsync");
                        // On cancellation the method returns. Routes already added remain, and the
                        // finally block closes the dialog.
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            return;
                        }

                        route2.UpdateIdentifier();
                        // Only a route with an Identifier not yet open is added. Unlike tracks,
                        // the selection is left unchanged and the colour is taken from the
                        // collection before the add.
                        if (!Routes.Any(t => t.Identifier == route2.Identifier))
                        {
                            route2.Color = ColorHelper.GetNewRouteColor(Routes);
                            Routes.Add(route2);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"OpenRoutesFromDatabase failed: {ex}", "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, "OpenRoutesFromDatabaseAsync");
            }
        }



        #endregion

        #region FindPOIsInMapSectionCommand

        public System.Windows.Input.ICommand FindPOIsInMapSectionCommand
        {
            get
            {
                return findPOIsInMapSectionCommand =
                    findPOIsInMapSectionCommand
                    ?? new CommandHandler(() => ExecuteFindPOIsInMapSectionCommand(),
                    () => !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing);
            }
        }

        /// <summary>
        /// Find POIs in map section command
        /// </summary>
        private void ExecuteFindPOIsInMapSectionCommand()
        {
            try
            {
                // The dialog's view model gets its map-section flag before ShowDialog, so the
                // dialog opens with that mode already set.
                var window = new FindPOIsAlongRouteView { Owner = Parent };
                var viewModel = new FindPOIsAlongRouteViewModel();
                window.DataContext = viewModel;

                viewModel.IsFindPOIsInMapSectionEnabled = true;

                // Only an explicit false result stops here. The finally block still resets the
                // cursor to the arrow, even though the wait cursor was never set.
                if (window.ShowDialog() == false)
                {
                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;

                // If the user asked for a clean map, earlier POIs are removed first, so the
                // results below replace them instead of adding to them.
                if (viewModel.IsCleanMapEnabled)
                {
                    RemovePOIsFromMap();
                }

                // Type-and-category mode uses the distance from application settings and the
                // checked types and categories as CSV strings. Hashtag mode below uses the
                // distance from the dialog's view model.
                if (viewModel.SearchType == FindPOIsAlongRouteViewModel.SearchTypeEnum.TypeAnCategory)
                {
                    var selectedTypes = viewModel.POITypesViewModel.GetCheckedTypesAsCSV();
                    var selectedCategories = viewModel.POICategoriesViewModel.GetCheckedCategoriesAsCSV();
                    var pois = GpxHelper.FindPOIsInMapSection(this, Settings.Default.POISearchDistance, selectedTypes, selectedCategories);

                    if (pois?.Any() == true)
                    {
                        foreach (POI poi in pois)
                        {
                            // POIs are matched by GUID against those already loaded, so a repeated
                            // search adds no second pin for the same POI. Each pin is created
                            // before it is handed to the map.
                            if (!POIs.Any(p => p.GUID == poi.GUID))
                            {
                                PoiViewModel viewpoi = new PoiViewModel(poi);
                                POIs.Add(viewpoi);
                                viewpoi.CreatePushPin(Parent);
                                Map.TryAddPOI(viewpoi);
                            }
                        }
                    }
                }
                else if (viewModel.SearchType == FindPOIsAlongRouteViewModel.SearchTypeEnum.HashTag)
                {
                    var pois = GpxHelper.FindPOIsInMapSectionByHashtagList(this, viewModel.POISearchDistance, viewModel.FindPOIsHashTagList);

                    if (pois?.Any() == true)
                    {
                        foreach (POI poi in pois)
                        {
                            if (!POIs.Any(p => p.GUID == poi.GUID))
                            {
                                PoiViewModel viewpoi = new PoiViewModel(poi);
                                POIs.Add(viewpoi);
                                viewpoi.CreatePushPin(Parent);
                                Map.TryAddPOI(viewpoi);
                            }
                        }
                    }
                }

                // This checks the whole POIs collection, so POIs loaded before this search also
                // trigger the show command when the search found nothing.
                if (POIs.Count > 0)
                {
                    ExecuteShowPOIsCommand();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ExecuteFindPOIsAlongTheRouteCommand failed: {ex}", "Error");
            }
            finally
            {
                // The arrow cursor is restored on success, on error and on the early return after
                // a cancelled dialog.
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        #endregion

        #region HidePOIsCommand

        public System.Windows.Input.ICommand HidePOIsCommand
        {
            get
            {
                // Enabled only in the advanced user profile and only while POIs exist and are
                // visible, on top of the usual blocking modes.
                return hidePOIsCommand =
                    hidePOIsCommand
                    ?? new CommandHandler(() => ExecuteHidePOIsCommand(),
                    () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced) && HasPOIs && IsPOIsVisible && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing);
            }
        }

        /// <summary>
        /// UI command to hide Points of interest on Map from within ribbon bar.
        /// </summary>
        private void ExecuteHidePOIsCommand()
        {
            try
            {
                // After the visibility flags are cleared, the map is redrawn through the current
                // track if it is valid, otherwise the current route if it is valid, otherwise the
                // POI-only display with null. An invalid track falls through to the route check.
                IsPOIsVisible = false;
                foreach (PoiViewModel poi in POIs)
                {
                    poi.IsVisible = false;
                }

                if (CurrentTrack != null && CurrentTrack.IsValid)
                {
                    DisplayTrackOnMap(CurrentTrack);
                }
                else if (CurrentRoute != null && CurrentRoute.IsValid)
                {
                    DisplayRouteOnMap(CurrentRoute);
                }
                else
                {
                    DisplayPOIsOnMap(null);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ExecuteHidePOIsCommand failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Hide POIs from map
        /// </summary>
        internal void HidePOIs()
        {
            try
            {
                // Unlike the ribbon command, this method does not redraw a track or route. It
                // takes each POI pushpin straight out of the map's children.
                IsPOIsVisible = false;
                foreach (var poi in POIs)
                {
                    poi.IsVisible = false;
                }

                foreach (PoiViewModel poi in POIs)
                {
                    if (!POILiveViewModel.IsVisible)
                    {
                        poi.IsVisible = false;
                    }

                    // The Contains check skips pins that are not on the map, so calling this twice
                    // is harmless.
                    if (Map.Children.Contains(poi.Pushpin))
                    {
                        Map.Children.Remove(poi.Pushpin);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ExecuteHidePOIsCommand failed: {ex}", "Error");
            }
        }

        #endregion

        #region ShowNamedPOIsCommand

        public System.Windows.Input.ICommand ShowNamedPOIsCommand
        {
            get
            {
                // The command is off when the named flag style is already active, so it only
                // switches from the standard style, and only while POIs are visible.
                return showNamedPOIsCommand =
                    showNamedPOIsCommand
                    ?? new CommandHandler(() => ExecuteShowNamedPOIsCommand(),
                    () => IsPOIsVisible && POIDisplayType != POIDisplayTypeEnum.NamedFlag && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing);
            }
        }

        /// <summary>
        /// Set Map pin icons to pin with name.
        /// </summary>
        private void ExecuteShowNamedPOIsCommand()
        {
            UpdatePOIIconType(POIDisplayTypeEnum.NamedFlag);
        }

        #endregion

        #region ShowStandardPOIsCommand

        public System.Windows.Input.ICommand ShowStandardPOIsCommand
        {
            get
            {
                // The command is off when the standard style is already active, so the two style
                // commands each switch only to the other style.
                return showStandardPOIsCommand =
                    showStandardPOIsCommand
                    ?? new CommandHandler(() => ExecuteShowStandardPOIsCommand(),
                    () => IsPOIsVisible && POIDisplayType != POIDisplayTypeEnum.Standard && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing);
            }
        }

        /// <summary>
        /// Set Map pin icons to standard pin display.
        /// </summary>
        private void ExecuteShowStandardPOIsCommand()
        {
            UpdatePOIIconType(POIDisplayTypeEnum.Standard);
        }

        /// <summary>
        /// Stores the new display type, then rebuilds every loaded POI's pushpin and adds it to the
        /// map or replaces the pin already there.
        /// </summary>
        private void UpdatePOIIconType(POIDisplayTypeEnum poiDisplayType)
        {
            POIDisplayType = poiDisplayType;

            // Refresh POI pins on map.
            if (POIs.Any())
            {
                // The loop runs over a snapshot of POIs.
                foreach (PoiViewModel poi in POIs.ToList())
                {
                    poi.CreatePushPin(Parent);
                    Map.TryAddOrReplacePOI(poi);
                }
            }
        }

        #endregion

        #region ShowSurfaceTilesCommand

        public System.Windows.Input.ICommand ShowSurfaceTilesCommand
        {
            get
            {
                // Showing is allowed only when tiles are neither shown nor still loading. The
                // abort and hide commands below cover the other two states, so each viewer state
                // enables one of the three.
                return showSurfaceTilesCommand =
                    showSurfaceTilesCommand
                    ?? new CommandHandler(async () => await ExecuteShowSurfaceTilesCommand(),
                    () => !SurfaceTileViewer.Instance.IsShown && !SurfaceTileViewer.Instance.IsRunning);
            }
        }

        /// <summary>
        /// Execute show surface tiles command
        /// </summary>
        private async Task ExecuteShowSurfaceTilesCommand()
        {
            try
            {
                // Errors from the tile viewer are shown to the user in a message box instead of
                // being traced.
                await SurfaceTileViewer.Instance.ShowTilesAsync(Map).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, new object[] { Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
        }

        #endregion

        #region AbortShowSurfaceTilesCommand

        public System.Windows.Input.ICommand AbortShowSurfaceTilesCommand
        {
            get
            {
                // Aborting is possible only while the viewer is still running.
                return abortShowSurfaceTilesCommand =
                    abortShowSurfaceTilesCommand
                    ?? new CommandHandler(() => ExecuteAbortShowSurfaceTilesCommand(),
                    () => SurfaceTileViewer.Instance.IsRunning);
            }
        }

        /// <summary>
        /// Abort show surface tiles command
        /// </summary>
        private void ExecuteAbortShowSurfaceTilesCommand()
        {
            try
            {
                SurfaceTileViewer.Instance.Cancel();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, new object[] { Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
        }

        #endregion

        #region HideSurfaceTilesCommand

        public System.Windows.Input.ICommand HideSurfaceTilesCommand
        {
            get
            {
                // Hiding is possible only when tiles are shown and loading has finished.
                return hideSurfaceTilesCommand =
                    hideSurfaceTilesCommand
                    ?? new CommandHandler(async () => await ExecuteHideSurfaceTilesCommand(),
                    () => SurfaceTileViewer.Instance.IsShown && !SurfaceTileViewer.Instance.IsRunning);
            }
        }

        /// <summary>
        /// Execute hide surface tiles command
        /// </summary>
        private async Task ExecuteHideSurfaceTilesCommand()
        {
            try
            {
                // Any running tile work is cancelled before the tiles are cleared, so clearing
                // does not race with work still adding tiles.
                SurfaceTileViewer.Instance.Cancel();
                await SurfaceTileViewer.Instance.ClearAsync();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, new object[] { Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
        }

        #endregion

        #region OpenJumpstartCommand

        public System.Windows.Input.ICommand OpenJumpstartCommand
        {
            get
            {
                // The can-execute lambda always returns true, so this command is never disabled.
                return openJumpstartCommand =
                    openJumpstartCommand
                    ?? new CommandHandler(() => ExecuteOpenJumpstartCommand(),
                    () => true);
            }
        }

        /// <summary>
        /// Open Jumpstart window command.
        /// </summary>
        private void ExecuteOpenJumpstartCommand()
        {
            try
            {
                // The Jumpstart view is shown with the main window as its owner.
                JumpStartViewModel.Show(GetMainWindow(), true);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.ExecuteOpenJumpstartCommand failed: {ex}", "Error");
            }
        }

        #endregion

        #region SelectedTracksChangedCommand

        public System.Windows.Input.ICommand SelectedTracksChangedCommand
        {
            get
            {
                // This handler passes the command parameter on to SelectedTracksChanged. It is
                // disabled while sharing is active or the settings view is open, as well as during
                // animation, rendering and initialization.
                return selectedTracksChangedCommand =
                    selectedTracksChangedCommand
                    ?? new CommandHandler(args => SelectedTracksChanged(args),
                    () => !IsAnimateTrackActive && !IsSharingActive && !IsRenderVideoActive && !SettingsViewModel.IsSettingsViewActive && !IsInitializing);
            }
        }

        #endregion

        #region SelectedRoutesChangedCommand

        public System.Windows.Input.ICommand SelectedRoutesChangedCommand
        {
            get
            {
                // Routes use the same parameter passing and blocking conditions as the track
                // selection command.
                return selectedRoutesChangedCommand =
                    selectedRoutesChangedCommand
                    ?? new CommandHandler(args => SelectedRoutesChanged(args),
                    () => !IsAnimateTrackActive && !IsSharingActive && !IsRenderVideoActive && !SettingsViewModel.IsSettingsViewActive && !IsInitializing);
            }
        }

        #endregion

        #region ImportTracksViaUSB

        public System.Windows.Input.ICommand ImportTracksViaUSB
        {
            get
            {
                // Requires a connected device. The settings view and active sharing also block it.
                return importTracksViaUSB =
                    importTracksViaUSB
                    ?? new CommandHandler(() => ExecuteImportTracksViaUSB(),
                    () => IsDeviceConnected && !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !SettingsViewModel.IsSettingsViewActive);
            }
        }
        #endregion

        #region InstantSharingExport

        public System.Windows.Input.ICommand InstantSharingExportCommand
        {
            get
            {
                return instantSharingExportCommand =
                    instantSharingExportCommand
                    ?? new CommandHandler(async () => await ExecuteInstantSharingExportCommand(),
                    () =>
                     {
                         // The command needs at least one of the three cloud instant-sharing flags
                         // or the synchronize-all flag. Only then does the busy check below
                         // decide.
                         if (!SettingsViewModel.IsInstantSharingEnabledOneDrive && !SettingsViewModel.IsInstantSharingEnabledGoogleDrive && !SettingsViewModel.IsInstantSharingEnabledICloudDrive && !SettingsViewModel.IsSynchronizeAllEnabled)
                         {
                             return false;
                         }

                         return !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !SettingsViewModel.IsSettingsViewActive;
                     });
            }
        }

        #endregion

        #region InstantSharingImport

        public System.Windows.Input.ICommand InstantSharingImportCommand
        {
            get
            {
                return instantSharingImportCommand =
                    instantSharingImportCommand
                    ?? new CommandHandler(() => ExecuteInstantSharingImportCommand(),
                    () =>
                    {
                        // The same rule as export: one cloud sharing flag or synchronize-all must
                        // be on before the busy conditions are checked.
                        if (!SettingsViewModel.IsInstantSharingEnabledOneDrive && !SettingsViewModel.IsInstantSharingEnabledICloudDrive && !SettingsViewModel.IsInstantSharingEnabledGoogleDrive && !SettingsViewModel.IsSynchronizeAllEnabled)
                        {
                            return false;
                        }

                        return !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !SettingsViewModel.IsSettingsViewActive;
                    });
            }
        }

        #endregion

        #region InstantSharingCleanup

        public System.Windows.Input.ICommand InstantSharingCleanupCommand
        {
            get
            {
                // Cleanup calls the import method with the parameter cast to string. A null
                // parameter passes, but a non-string one throws InvalidCastException. It needs one
                // of the three cloud flags, since synchronize-all alone is not enough, and the
                // import command must also be able to run.
                return instantSharingCleanupCommand =
                    instantSharingCleanupCommand
                    ?? new CommandHandler(param => ExecuteInstantSharingImportCommand((string)param),
                    () => (SettingsViewModel.IsInstantSharingEnabledOneDrive || SettingsViewModel.IsInstantSharingEnabledICloudDrive || SettingsViewModel.IsInstantSharingEnabledGoogleDrive) && InstantSharingImportCommand.CanExecute(null));
            }
        }

        #endregion

        #region ReadGpxFilesCommand

        public System.Windows.Input.ICommand ReadGpxFilesCommand
        {
            get
            {
                // The reading is awaited inside the handler's lambda. The command is blocked
                // during sharing, animation, rendering, the info sites view and the settings view.
                return readGpxFilesCommand =
                    readGpxFilesCommand
                    ?? new CommandHandler(async () => await ReadGpxFilesAsync(),
                    () => !IsAnimateTrackActive && !IsSharingActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !SettingsViewModel.IsSettingsViewActive);
            }
        }

        #endregion

        #region RefreshTrackCommand

        public System.Windows.Input.ICommand RefreshTrack
        {
            get
            {
                // The command parameter is cast to string and used as the track id. Besides the
                // usual modes, this command is also blocked while analysis is active.
                return refreshTrack =
                    refreshTrack
                    ?? new CommandHandler(trackId => ExecuteRefreshTrack((string)trackId),
                    () => !IsAnimateTrackActive && !IsSharingActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive);
            }
        }

        #endregion

        #region ShowTrafficIncidents

        public System.Windows.Input.ICommand ShowTrafficIncidents
        {
            get
            {
                // Showing is enabled only while the incident manager is closed. The hide command
                // below is enabled only while it is open.
                return showTrafficIncidents =
                    showTrafficIncidents
                    ?? new CommandHandler(() => ExecuteShowTrafficIncidents(),
                    () => !TrafficIncidentManager.Current.IsOpen && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing);
            }
        }

        #endregion

        #region ExecuteShowTrafficIncidents

        /// <summary>
        /// ExecuteShowTrafficIncidents
        /// The end user wants to show current traffic incidents on the main map.
        /// </summary>
        private void ExecuteShowTrafficIncidents()
        {
            try
            {
                // In the free edition the upgrade prompt is shown first. The incident view opens
                // only if ShowGoPro returns true.
                if (LicenseManager.Current.IsFreeEdition && !EditionHelper.ShowGoPro(GetMainWindow()))
                {
                    return;
                }

                TrafficIncidentManager.Current.Open(this, Map);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ExecuteShowTrafficIncidents failed: {ex}", "Error");
            }
        }

        #endregion

        #region HideTrafficIncidents

        public System.Windows.Input.ICommand HideTrafficIncidents
        {
            get
            {
                return hideTrafficIncidents =
                    hideTrafficIncidents
                    ?? new CommandHandler(() => ExecuteHideTrafficIncidents(),
                    () => TrafficIncidentManager.Current.IsOpen && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing);
            }
        }

        #endregion

        #region ExecuteHideTrafficIncidents

        /// <summary>
        /// ExecuteHideTrafficIncidents.
        /// The end user want to hide the traffic incidents again.
        /// </summary>
        private void ExecuteHideTrafficIncidents()
        {
            try
            {
                // Closing the manager makes the show command's condition true again.
                TrafficIncidentManager.Current.Close();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ExecuteHideTrafficIncidents failed: {ex}", "Error");
            }
        }

        #endregion


    }
}
