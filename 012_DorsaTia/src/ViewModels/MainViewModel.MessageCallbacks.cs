/*
 * Callbacks of the main view model that take message objects and turn them into actions on the
 * shared state: the current track and route, the Tracks, Routes and POIs collections, the map and
 * the panel visibility flags. Map mouse actions are sent to commands or to async helpers started
 * without awaiting. Other handlers export the current track or route as GPX files, toggle panels
 * and full screen, insert a photo as a POI, and restore stored track or route versions for undo
 * and redo. Undo and redo build a clone before removing anything, so a failed restore leaves the
 * current item in place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;
using Microsoft.Win32;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Routing;
using DorsaTia.Views;
using DorsaTia.Contracts;

namespace DorsaTia.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {
        #region Message Callbacks from Button events
        /// <summary>
        /// Returns at once if the message is already handled, so an action consumed elsewhere is
        /// not run twice. Each listed action sets IsHandled to true. Actions with no case, and the
        /// three cases at the end, leave it false because there is no default branch.
        /// </summary>
        private void OnRouteMouseAction(RouteMouseActionMessage message)
        {
            if (message.IsHandled)
            {
                return;
            }

            switch (message.Action)
            {
                case RouteMouseAction.StreetViewPopup:
                    OpenSteetviewPopup(message.Location);
                    message.IsHandled = true;
                    break;
                case RouteMouseAction.AddPOI:
                    // The async helpers are started but not awaited. IsHandled is set right away,
                    // before the work finishes, and any exception is only written to Trace under
                    // the Error category.
                    Extensions.TaskExtensions.FireAndForgetSafe(MouseActionAddPOIAsync(message), ex => Trace.WriteLine($"MouseActionAddPOIAsync failed: {ex}", "Error"));
                    message.IsHandled = true;
                    break;
                case RouteMouseAction.CreatePOIFromRoutePoint:
                    Extensions.TaskExtensions.FireAndForgetSafe(MouseActionAddPOIFromRoutePointAsync(message), ex => Trace.WriteLine($"MouseActionAddPOIFromRoutePointAsync failed: {ex}", "Error"));
                    message.IsHandled = true;
                    break;
                case RouteMouseAction.CreateRoute:
                    Extensions.TaskExtensions.FireAndForgetSafe(MouseActionCreateRouteAsync(message), ex => Trace.WriteLine($"MouseActionCreateRouteAsync failed: {ex}", "Error"));
                    message.IsHandled = true;
                    break;
                case RouteMouseAction.Edit:
                    ExecuteEditRouteCommand();
                    message.IsHandled = true;
                    break;
                case RouteMouseAction.Reverse:
                    ExecuteReverseRouteCommand();
                    message.IsHandled = true;
                    break;
                case RouteMouseAction.Calculate:
                    // Queues calculation of CurrentRoute rather than running it here.
                    RoutingManager.Current.CalculateRouteQueued(CurrentRoute, true);
                    message.IsHandled = true;
                    break;
                case RouteMouseAction.DeleteCalculatedRoutes:
                    MouseActionClearCalculatedRoutes();
                    message.IsHandled = true;
                    break;
                case RouteMouseAction.Search:
                    OpenLocationSearchDialog();
                    message.IsHandled = true;
                    break;
                case RouteMouseAction.ZoomIn:
                    MouseActionZoomIn(message);
                    message.IsHandled = true;
                    break;
                case RouteMouseAction.ZoomOut:
                    MouseActionZoomOut(message);
                    message.IsHandled = true;
                    break;
                case RouteMouseAction.UnSelect:
                    OnUnSelect();
                    message.IsHandled = true;
                    break;
                case RouteMouseAction.InsertPicture:
                    Extensions.TaskExtensions.FireAndForgetSafe(OnInsertPicture(message.Location), ex => Trace.WriteLine($"OnInsertPicture failed: {ex}", "Error"));
                    message.IsHandled = true;
                    break;

                // Sends CancelCurrentOperationMessage with this as sender;
                // OnCancelCurrentOperation accepts MainViewModel senders. The message counts as
                // handled even when no render is active and nothing is sent.
                case RouteMouseAction.StopRenderVideo:
                    if (IsRenderVideoActive)
                    {
                        Messenger.Default.Send(new CancelCurrentOperationMessage(this));
                    }

                    message.IsHandled = true;
                    break;
                // not handled here
                case RouteMouseAction.ViaPoint:
                case RouteMouseAction.SetViaPoint:
                case RouteMouseAction.SetShapingPoint:
                    break;
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Runs only when a valid current track exists. One GPX file is written per enabled target,
        /// named from the track GUID, so a GUID "abc" gives "Track-abc.gpx" and sharing again
        /// overwrites that file. Targets are written in order; an exception skips the remaining
        /// targets and shows its text in a dialog.
        /// </summary>
        public void OnInstantShareTrack(InstantShareTrackMessage message)
        {
            try
            {
                if (CurrentTrack != null && IsCurrentTrackValid)
                {
                    if (Settings.Default.IsInstantSharingEnabledOneDrive)
                    {
                        var path = Path.Combine(SettingsViewModel.InstantSharingLocationOneDrive, $"Track-{CurrentTrack.GUID}.gpx");
                        GpxHelper.ExportTrack(CurrentTrack, path);
                    }
                    if (Settings.Default.IsInstantSharingEnabledGoogleDrive)
                    {
                        var path = Path.Combine(SettingsViewModel.InstantSharingLocationGoogleDrive, $"Track-{CurrentTrack.GUID}.gpx");
                        GpxHelper.ExportTrack(CurrentTrack, path);
                    }
                    if (Settings.Default.IsInstantSharingEnabledICloudDrive)
                    {
                        var path = Path.Combine(SettingsViewModel.InstantSharingLocationICloudDrive, $"Track-{CurrentTrack.GUID}.gpx");
                        GpxHelper.ExportTrack(CurrentTrack, path);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Show(Parent, $"Instant sharing failed: {ex.Message}");
            }
        }

        /// <summary>
        /// async void, so the sender cannot await it or see its errors; every exception is caught
        /// here and shown in a dialog. The export runs only when the options dialog returns
        /// FileSystem; any other choice does nothing in this method.
        /// </summary>
        public async void OnInstantShareRoute(InstantShareRouteMessage message)
        {
            try
            {
                if (CurrentRoute != null && IsCurrentRouteValid)
                {
                    // The dialog receives a snapshot list of all routes, not only the current one.
                    if (ShowExportRouteOptionsDialog(Routes.ToList()) == ExportRouteTargetEnum.FileSystem)
                    {
                        if (Settings.Default.IsInstantSharingEnabledOneDrive)
                        {
                            var path = Path.Combine(SettingsViewModel.InstantSharingLocationOneDrive, $"Route-{CurrentRoute.GUID}.gpx");
                            // Each enabled target is awaited in turn, so the next file starts only
                            // after the previous one is written. The two flags control whether
                            // POIs are embedded and whether POI names are appended to route
                            // points.
                            await GpxHelper.ExportRouteAsync(CurrentRoute, path, IsEmbedPOIsIntoRouteEnabled, IsAppendPOINameToRoutePointsEnabled);
                        }
                        if (Settings.Default.IsInstantSharingEnabledGoogleDrive)
                        {
                            var path = Path.Combine(SettingsViewModel.InstantSharingLocationGoogleDrive, $"Route-{CurrentRoute.GUID}.gpx");
                            await GpxHelper.ExportRouteAsync(CurrentRoute, path, IsEmbedPOIsIntoRouteEnabled, IsAppendPOINameToRoutePointsEnabled);
                        }
                        if (Settings.Default.IsInstantSharingEnabledICloudDrive)
                        {
                            var path = Path.Combine(SettingsViewModel.InstantSharingLocationICloudDrive, $"Route-{CurrentRoute.GUID}.gpx");
                            await GpxHelper.ExportRouteAsync(CurrentRoute, path, IsEmbedPOIsIntoRouteEnabled, IsAppendPOINameToRoutePointsEnabled);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageDialog.Show(Parent, $"Instant sharing failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Only raises the change notification so bindings read IsAutomaticRoutingEnabled again.
        /// </summary>
        public void OnAutomaticRoutingChanged(AutomaticRoutingChangedMessage message)
        {
            OnPropertyChanged(nameof(IsAutomaticRoutingEnabled));
        }

        public void OnPOIChanged(POIChangedMessage message)
        {
            Map.TryUpdatePOI(message.POI);
        }

        /// <summary>
        /// Quick routing is forced off while street view, the hotel map or the database view is
        /// active, whatever the message says.
        /// </summary>
        public void OnQuickRoutingVisibiltyChanged(QuickRoutingVisibilityChangedMessage message)
        {
            if (IsStreetViewActive || IsHotelMapActive || IsDatabaseViewActive)
            {
                IsQuickRoutingActive = false;
                return;
            }

            if (message.IsVisible)
            {
                // A visible message toggles the state rather than setting it, so two visible
                // messages in a row turn quick routing on and then off again. UpdateQuickRouting
                // runs only on this branch.
                IsQuickRoutingActive = !IsQuickRoutingActive;
                UpdateQuickRouting();
            }
            else
            {
                IsQuickRoutingActive = false;
            }
        }

        public void OnToggleMenu(ToggleMenuMessage message)
        {
            IsSideMenuVisible = !IsSideMenuVisible;
        }

        public void OnEditCurrentTrackOrRoute(EditCurrentTrackOrRouteMessage message)
        {
            if (EditTrackOrRouteCommand.CanExecute(null))
            {
                EditTrackOrRouteCommand.Execute(null);
            }
        }

        public void OnToggleAutoRouting(ToggleAutoRoutingMessage message)
        {
            // Flips the flag on RouteEditor and then notifies for this view model's
            // IsAutomaticRoutingEnabled, so bindings here refresh as well.
            RouteEditor.IsAutomaticRoutingEnabled = !RouteEditor.IsAutomaticRoutingEnabled;
            OnPropertyChanged(nameof(IsAutomaticRoutingEnabled));
        }

        public void OnRenderVideo(RenderVideoMessage message)
        {
            if (RenderVideoCommand.CanExecute(null))
            {
                RenderVideoCommand.Execute(null);
            }
        }

        /// <summary>
        /// Shrink runs ZoomOutCommand and Enlarge runs ZoomInCommand, each only when it can
        /// execute. Any other scale type throws before the map refresh.
        /// </summary>
        public void OnScaleUI(ScaleUIMessage message)
        {
            switch (message.ScaleType)
            {
                case UIScaleType.Shrink:
                    if (ZoomOutCommand.CanExecute(null))
                    {
                        ZoomOutCommand.Execute(null);
                    }
                    break;
                case UIScaleType.Enlarge:
                    if (ZoomInCommand.CanExecute(null))
                    {
                        ZoomInCommand.Execute(null);
                    }
                    break;
                default:
                    throw new NotImplementedException("UIScaleType");
            }

            // Tracks and routes are refreshed after either scale type, even when the command could
            // not execute.
            Map.RefreshTracksOrRoutes();
        }

        #endregion

        #region Message Callbacks
        private void OnShowHelp(ShowHelpMessage message)
        {
            HelpManager.DisplayLocalHelp("index");
        }

        /// <summary>
        /// The message parameter is optional so OnRouteMouseAction can call this without one. The
        /// method closes both editors and connected routes, then clears the selection.
        /// </summary>
        private void OnUnSelect(UnSelectMessage message = null)
        {
            if (IsTrackEditorVisible)
            {
                IsTrackEditorVisible = false;
            }

            if (IsRouteEditorVisible)
            {
                IsRouteEditorVisible = false;
            }

            if (IsConnectedRoutesEnabled)
            {
                IsConnectedRoutesEnabled = false;
            }

            if (CurrentTrack != null)
            {
                // The list selection is cleared before CurrentTrack is nulled, so no item in
                // Tracks stays marked as selected; routes are handled the same way below.
                TrackViewModel.ClearSelection(Tracks);
                CurrentTrack = null;
            }

            if (CurrentRoute != null)
            {
                RouteViewModel.ClearSelection(Routes);
                CurrentRoute = null;
            }
        }

        /// <summary>
        /// A null location returns without opening a dialog. Otherwise the user picks one picture,
        /// a POI is created at the location and saved, the photo is attached, and an edit dialog is
        /// requested. Any exception is only traced.
        /// </summary>
        private async Task OnInsertPicture(Location location)
        {
            if (location == null)
            {
                return;
            }

            try
            {
                var openFileDialog = new OpenFileDialog
                {
                    Title = Properties.Resources.Title_ImportPictureAsPOI,
                    Filter = @"Pictures |*.jpg;*.jpeg;*.bmp;*.png|All files|*.*",
                    DefaultExt = "jpg",
                    CheckFileExists = true,
                    CheckPathExists = true,
                    ShowReadOnly = true,
                    Multiselect = false,
                    InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.LastJpgFolder)
                };

                if (CommonDialogHelper.ShowDialog(openFileDialog) == true 
                    && File.Exists(openFileDialog.FileName))
                {
                    // Stores the full file path, not the folder. On the next call it passes
                    // through PathHelper.GetDirectoryOrDefault before it becomes InitialDirectory.
                    Settings.Default.LastJpgFolder = openFileDialog.FileName;

                    POI poi = DB.POIs.Create();
                    poi.GUID = Guid.NewGuid().ToString();
                    poi.Latitude = location.Latitude;
                    poi.Longitude = location.Longitude;
                    // Name, address and elevation are looked up one after another, each awaited
                    // before the next starts.
                    poi.Name = await WayPointResolver.TryFindLocationNameAsync(location.Latitude, location.Longitude);
                    poi.Address = await WayPointResolver.TryFindLocationAddressAsync(location.Latitude, location.Longitude);
                    poi.Elevation = await ElevationResolver.GetElevationDataAsync(location.Latitude, location.Longitude);

                    DB.POIs.Add(poi);
                    // The POI is added and saved before AttachPhoto receives it together with DB,
                    // so the record is written before the user sees the edit dialog.
                    DB.SaveChanges();

                    ImageHelper.AttachPhoto(openFileDialog.FileName, poi, DB);

                    EditPOIMessage editPOIMessage = new EditPOIMessage(poi.GUID);
                    // MVVM Light's Send calls the recipients synchronously, so DialogResult has
                    // been set by the time it is read below. Only a true result adds a view model
                    // to POIs and a pushpin to the map.
                    Messenger.Default.Send(editPOIMessage);
                    if (editPOIMessage.DialogResult == true)
                    {
                        var poiViewModel = new PoiViewModel(poi);
                        POIs.Add(poiViewModel);
                        Map.TryAddPushPin(poiViewModel.Pushpin);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.OnInsertPicture failed: {ex}", "Error");
            }
        }

        #region Version Management ViewModels (Lazy Initialization)

        /// <summary>
        /// On first access this creates the view model and a view bound to it, with Parent as
        /// owner. Later accesses return the cached instance. OnUndo and OnRedo read Versions
        /// through this getter, so undo can trigger the creation.
        /// </summary>
        public TrackVersionsViewModel TrackVersions
        {
            get
            {
                if (trackVersions == null)
                {
                    trackVersions = new TrackVersionsViewModel(this);
                    TrackVersionsView view = new TrackVersionsView
                    {
                        Owner = Parent,
                        DataContext = trackVersions
                    };
                }
                return trackVersions;
            }
        }

        /// <summary>
        /// Same lazy pattern as TrackVersions: created once on first access and cached.
        /// </summary>
        public RouteVersionsViewModel RouteVersions
        {
            get
            {
                if (routeVersions == null)
                {
                    routeVersions = new RouteVersionsViewModel(this);
                    RouteVersionsView view = new RouteVersionsView
                    {
                        Owner = Parent,
                        DataContext = routeVersions
                    };
                }
                return routeVersions;
            }
        }

        /// <summary>
        /// Same lazy pattern as TrackVersions: created once on first access and cached.
        /// </summary>
        public WeatherForecastViewModel WeatherForecast
        {
            get
            {
                if (weatherForecast == null)
                {
                    weatherForecast = new WeatherForecastViewModel(this);
                    WeatherForecastView view = new WeatherForecastView
                    {
                        Owner = Parent,
                        DataContext = weatherForecast
                    };
                }
                return weatherForecast;
            }
        }

        #endregion

        public void OnDisplayRouteVersions(DisplayRouteVersionsMessage message)
        {
            // Route versions are shown only while the info sites view is not active.
            if (!IsInfoSitesViewActive)
            {
                ShowRouteVersions();
            }
        }

        /// <summary>
        /// These three flags hold the panel visibility from before full screen, so it can be
        /// restored on leaving.
        /// </summary>
        private bool FullScreenExCommandIsSideMenuVisible { get; set; }

        private bool FullScreenExCommandIsTrackEditorVisible { get; set; }

        private bool FullScreenExCommandIsRouteEditorVisible { get; set; }

        /// <summary>
        /// Entering full screen saves the three panel flags and hides the panels; leaving restores
        /// them. Two enter requests in a row overwrite the saved flags with the already-hidden
        /// false values, so leaving afterwards keeps the panels hidden.
        /// </summary>
        public void OnFullScreenRequest(FullScreenRequestMessage message)
        {
            IsFullScreen = message.IsFullScreen;

            if (IsFullScreen)
            {
                FullScreenExCommandIsSideMenuVisible = IsSideMenuVisible;
                FullScreenExCommandIsTrackEditorVisible = IsTrackEditorVisible;
                FullScreenExCommandIsRouteEditorVisible = IsRouteEditorVisible;
                IsSideMenuVisible = false;
                IsTrackEditorVisible = false;
                IsRouteEditorVisible = false;
            }
            else
            {
                IsSideMenuVisible = FullScreenExCommandIsSideMenuVisible;
                IsTrackEditorVisible = FullScreenExCommandIsTrackEditorVisible;
                IsRouteEditorVisible = FullScreenExCommandIsRouteEditorVisible;
            }
        }

        public void OnRouteVersionsViewClosed(RouteVersionsViewClosedMessage message)
        {
            IsRouteVersionsViewVisible = false;
            if (CurrentRoute == null)
            {
                // The map is set up again without awaiting, only when no route is selected;
                // failures are traced.
                Extensions.TaskExtensions.FireAndForgetSafe(InitMap(), ex => Trace.WriteLine($"InitMap failed: {ex}", "Error"));
            }
        }

        /// <summary>
        /// async void; recalculation errors are caught and traced. Returns without changes unless
        /// the source point has a valid location and there is at least one dependent point, all
        /// with valid locations.
        /// </summary>
        public async void OnUpdateDependedRoutes(UpdateDependedRoutesMessage message)
        {
            // ## check in
            if (message.RoutePoint == null 
                || message.RoutePoint.Location == null 
                || !message.RoutePoint.Location.IsValid() 
                || message.DependentRoutePoints == null 
                || !message.DependentRoutePoints.Any() 
                || message.DependentRoutePoints.Any(p => !p.Location.IsValid()))
            {
                return;
            }

            foreach (EditGpxRoutePointViewModel routePoint in message.DependentRoutePoints)
            {
                // A first point clears its own calculated routes. A last point clears those of its
                // Previous point, the segment that ends at it.
                if (routePoint.IsFirst == true)
                {
                    routePoint.ClearCalculatedRoutes();
                }
                if (routePoint.IsLast == true)
                {
                    routePoint.Previous.ClearCalculatedRoutes();
                }

                // Each dependent point gets the source coordinates and, where it has one, the same
                // pushpin location. It also gets the name, but only when the name is non-empty and
                // differs from the watermark display text.
                routePoint.Latitude = message.RoutePoint.Latitude;
                routePoint.Longitude = message.RoutePoint.Longitude;

                if (!string.IsNullOrEmpty(message.RoutePoint.Name)
                    && message.RoutePoint.Name != message.RoutePoint.WaterMarkDisplayText)
                {
                    routePoint.Name = message.RoutePoint.Name;
                }

                if (routePoint.Pushpin != null && routePoint.Pushpin.Location != null)
                {
                    routePoint.Pushpin.Location.Latitude = message.RoutePoint.Latitude;
                    routePoint.Pushpin.Location.Longitude = message.RoutePoint.Longitude;
                }
            }

            // Distinct makes each affected route recalculate once, however many of its points
            // moved. For example, points from routes A, A and B give two calculations, run in
            // sequence. The first failure stops the remaining routes.
            var routes = message.DependentRoutePoints.Select(p => p.Route).Distinct().ToList();
            try
            {
                foreach (var route in routes)
                {
                    await RoutingManager.Current.CalculateRoute(route);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.OnUpdateDependedRoutes failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Only cancels for senders of type CockpitViewModel or MainViewModel. Cancel is called
        /// only when the render task reports Running; any other status leaves the token source
        /// untouched.
        /// </summary>
        private void OnCancelCurrentOperation(CancelCurrentOperationMessage message)
        {
            if (message.Sender is CockpitViewModel || message.Sender is MainViewModel)
            {
                if (RenderAnimatedVideoTask != null)
                {
                    if (RenderAnimatedVideoTask.Status == TaskStatus.Running)
                    {
                        RenderAnimatedVideoCancellationTokenSource.Cancel();
                    }
                }
            }
        }

        private void OnRoutePointSelected(RoutePointSelectedMessage message)
        {
            // Both locations change only when the selected point's location does not match
            // CurrentLocation, so choosing the same point again changes nothing.
            if (!LocationExtensions.IsMatch(message.RoutePoint.Location, CurrentLocation))
            {
                CurrentLocation = message.RoutePoint.Location;
                LastClickedMapLocation = CurrentLocation; 
            }
        }

        /// <summary>
        /// Undo for a track needs exactly one selected track and track versioning on. It then picks
        /// the highest stored version below the current number: with versions 1, 2 and 4 and
        /// current 3, version 2 is restored. When the track conditions hold, the method returns
        /// even if no older version exists, so route undo is not tried. Otherwise the route branch
        /// runs.
        /// </summary>
        private void OnUndo(UndoMessage undoMessage)
        {
            // Track-Version im Peek-Fenster ist eine bessere Alternative zum Undo-Button
            if (CurrentTrack != null)
            {
                if (CurrentTrack.TrackViewModels.Count(t => t.IsSelected) == 1 && Settings.Default.IsTrackVersioningEnabled)
                {
                    TrackViewModel currentTrack = CurrentTrack.TrackViewModels.First(t => t.IsSelected);
                    TrackVersionViewModel undoTrackVersion = TrackVersions.Versions
                        .Where(v => v.Track.GUID == currentTrack.GUID)
                        .OrderBy(v => v.VersionNumber)
                        .ToList()
                        .LastOrDefault(v => v.VersionNumber < currentTrack.VersionNumber);

                    if (undoTrackVersion != null)
                    {
                        // The clone is built before anything is removed. A failed clone is
                        // reported and the current track stays as it is.
                        TrackViewModel clone = TryCloneVersionForRestore(undoTrackVersion.Track);
                        if (clone == null)
                        {
                            ReportFailedHydration(undoTrackVersion.Track?.Name);
                            return;
                        }

                        // CurrentTrack is cleared before the clone is added and selected, then set
                        // to a new wrapper around the clone.
                        Tracks.Remove(currentTrack);
                        CurrentTrack = null;
                        Tracks.Add(clone);
                        clone.IsSelected = true;
                        CurrentTrack = new CurrentTrackViewModel(clone);
                    }

                    return;
                }
            }

            // Route-Version im Peek-Fenster ist eine bessere Alternative zum Undo-Button
            if (CurrentRoute != null)
            {
                if (Settings.Default.IsRouteVersioningEnabled)
                {
                    // Route undo needs only route versioning and a current route. It picks the
                    // highest version below CurrentRoute.VersionNumber.
                    RouteVersionViewModel undoRouteVersion = RouteVersions.Versions
                        .Where(v => v.Route.GUID == CurrentRoute.GUID)
                        .OrderBy(v => v.VersionNumber)
                        .ToList()
                        .LastOrDefault(v => v.VersionNumber < CurrentRoute.VersionNumber);

                    if (undoRouteVersion != null)
                    {
                        RouteViewModel clone = TryCloneVersionForRestore(undoRouteVersion.Route);
                        if (clone == null)
                        {
                            ReportFailedHydration(undoRouteVersion.Route?.Name);
                            return;
                        }

                        // Here CurrentRoute is the route view model itself, so it is removed
                        // directly and replaced by the selected clone.
                        Routes.Remove(CurrentRoute);
                        CurrentRoute = null;
                        Routes.Add(clone);
                        clone.IsSelected = true;
                        CurrentRoute = clone;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors OnUndo but picks the lowest stored version above the current number: with
        /// versions 1, 2 and 4 and current 2, version 4 is restored. The same track-first
        /// precedence and early return apply.
        /// </summary>
        private void OnRedo(RedoMessage redoMessage)
        {
            // Track-version in peek window is a better alternative to undo button.
            if (CurrentTrack != null)
            {
                if (CurrentTrack.TrackViewModels.Count(t => t.IsSelected) == 1 && Settings.Default.IsTrackVersioningEnabled)
                {
                    TrackViewModel currentTrack = CurrentTrack.TrackViewModels.First(t => t.IsSelected);
                    TrackVersionViewModel undoTrackVersion = TrackVersions.Versions
                        .Where(v => v.Track.GUID == currentTrack.GUID)
                        .OrderBy(v => v.VersionNumber)
                        .ToList()
                        .FirstOrDefault(v => v.VersionNumber > currentTrack.VersionNumber);

                    if (undoTrackVersion != null)
                    {
                        // As in undo, the clone must hydrate before the current track is removed.
                        TrackViewModel clone = TryCloneVersionForRestore(undoTrackVersion.Track);
                        if (clone == null)
                        {
                            ReportFailedHydration(undoTrackVersion.Track?.Name);
                            return;
                        }

                        Tracks.Remove(currentTrack);
                        CurrentTrack = null;
                        Tracks.Add(clone);
                        clone.IsSelected = true;
                        CurrentTrack = new CurrentTrackViewModel(clone);
                    }

                    return;
                }
            }

            // Route-Version im Peek-Fenster ist eine bessere Alternative zum Undo-Button
            if (CurrentRoute != null)
            {
                if (Settings.Default.IsRouteVersioningEnabled)
                {
                    // Route redo picks the first version above CurrentRoute.VersionNumber in
                    // ascending order.
                    RouteVersionViewModel undoRouteVersion = RouteVersions.Versions
                        .Where(v => v.Route.GUID == CurrentRoute.GUID)
                        .OrderBy(v => v.VersionNumber)
                        .ToList()
                        .FirstOrDefault(v => v.VersionNumber > CurrentRoute.VersionNumber);

                    if (undoRouteVersion != null)
                    {
                        RouteViewModel clone = TryCloneVersionForRestore(undoRouteVersion.Route);
                        if (clone == null)
                        {
                            ReportFailedHydration(undoRouteVersion.Route?.Name);
                            return;
                        }

                        Routes.Remove(CurrentRoute);
                        CurrentRoute = null;
                        Routes.Add(clone);
                        clone.IsSelected = true;
                        CurrentRoute = clone;
                    }
                }
            }
        }

        /// <summary>
        /// Tries to produce a hydrated <see cref="TrackViewModel"/> clone of a stored version for the undo/redo history.
        /// <para>
        /// Returns <c>null</c> if the clone fails to hydrate — in that case
        /// the caller keeps the current track/route untouched instead of replacing it with an empty one.
        /// </para>
        /// </summary>
        internal static TrackViewModel TryCloneVersionForRestore(TrackViewModel version)
        {
            if (version == null)
            {
                return null;
            }

            TrackViewModel clone = version.Clone();
            // A null clone and an unhydrated clone are handled alike. Both are logged with the
            // version's source file path and return null, which the undo and redo callers pass on
            // to ReportFailedHydration.
            if (clone == null || !clone.IsHydrated)
            {
                Trace.WriteLine($"MainViewModel.TryCloneVersionForRestore: '{version.Name}' wurde NICHT wiederhergestellt - die Quelldatei liess sich nicht nachladen: {version.GpxSourceFilePath}", "Error");
                return null;
            }

            return clone;
        }

        /// <inheritdoc cref="TryCloneVersionForRestore(TrackViewModel)"/>
        internal static RouteViewModel TryCloneVersionForRestore(RouteViewModel version)
        {
            if (version == null)
            {
                return null;
            }

            RouteViewModel clone = version.Clone(null);
            // Same check as for tracks: a null or unhydrated route clone is logged and null is
            // returned.
            if (clone == null || !clone.IsHydrated)
            {
                Trace.WriteLine($"MainViewModel.TryCloneVersionForRestore: '{version.Name}' wurde NICHT wiederhergestellt - die Quelldatei liess sich nicht nachladen: {version.GpxSourceFilePath}", "Error");
                return null;
            }

            return clone;
        }

        /// <summary>
        /// Centers the map on a given location. If zoom value is valid it will be set.
        /// </summary>
        /// <param name="message">Message containing the target location. Zoom level will be updated if valid</param>
        private void OnCenterMap(CenterMapMessage message)
        {
            // A null message or location is ignored. An invalid location leaves both center and
            // zoom unchanged.
            if (message?.MapLocation != null)
            {
                if (message.MapLocation.Location.IsValid())
                {
                    Map.Center = message.MapLocation.Location;
                    // Zoom must be strictly between 1.0 and 19.0. A zoom of 19.0 is rejected while
                    // the center still moves; a zoom of 12.5 is applied.
                    if (message.MapLocation.Zoom.IsValid()
                        && message.MapLocation.Zoom > 1.0
                        && message.MapLocation.Zoom < 19.0)
                    {
                        Map.ZoomLevel = message.MapLocation.Zoom;
                    }
                }
            }
        }

        /// <summary>
        /// Tracks take precedence. If exactly one track is selected, the track rename path returns
        /// even when its command cannot execute. Routes are renamed only when no single track is
        /// selected and exactly one route is.
        /// </summary>
        private void OnRenameRouteOrTrack(RenameRouteOrTrackMessage message)
        {
            if (Tracks.Any())
            {
                if (Tracks.Count(t => t.IsSelected) == 1)
                {
                    if (RenameTrackCommand.CanExecute(null))
                    {
                        RenameTrackCommand.Execute(null);
                    }

                    return;
                }
            }

            if (Routes.Any())
            {
                if (Routes.Count(r => r.IsSelected) == 1)
                {
                    if (RenameRouteCommand.CanExecute(null))
                    {
                        RenameRouteCommand.Execute(null);
                        return;
                    }
                }
            }
        }
        #endregion
    }
}
