/*
 * Implements the track and route editing commands of the main view model: removing dead ends,
 * converting between tracks and routes, showing routing warnings, reversing, renaming, refining,
 * duplicating, and adding or deleting elevation data. Each command property builds its
 * CommandHandler on first access and keeps it in a backing field, and a can-execute lambda gates
 * it on the current selection, the user profile level and the busy flags for animation, video
 * rendering, info sites, quick routing and initialization. The execute methods read and replace
 * the shared CurrentTrack, CurrentRoute, Tracks and Routes state, then redraw the result through
 * DisplayTrackOnMap or DisplayRouteOnMap. Longer operations report through ProgressInfoManager and
 * always close that progress in a finally block. Most failures are caught and either traced or
 * shown in a message box.
 */
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Routing;
using Resources = DorsaTia.Properties.Resources;

namespace DorsaTia.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {
        #region remove dead ends
        /// <summary>
        /// Runs on a worker thread through Task.Run, so every step that touches the progress
        /// window, CurrentTrack or the map is marshalled back through Parent.Dispatcher.Invoke.
        /// </summary>
        private async void RemoveDeadEnds()
        {
            await Task.Run(() =>
            {
                try
                {
                    // Works only when exactly one track is selected, so zero or several selected
                    // tracks end the method here with no change.
                    if (Tracks.Count(t => t.IsSelected == true) != 1)
                        return;
                    
                    var selectedTrack = Tracks.FirstOrDefault(t => t.IsSelected == true);
                    // Copies the points into a list so the dead-end search works on a snapshot
                    // rather than on the live collection.
                    var trackpoints = selectedTrack.TrackPoints.ToList();
                    Parent.Dispatcher.Invoke(() => ProgressInfoManager.Current.Open(this.Parent, 0, 0, 0, Resources.Progress_DetectingDeadEnds, true, nameof(RemoveDeadEnds)));

                    TrackHelper th = new TrackHelper();
                    // The helper decides which points form dead ends; a null or empty result
                    // leaves the track untouched.
                    var deadEnds = th.GetDeadEndTrackPoints(Parent, trackpoints);
                    if (deadEnds != null && deadEnds.Count > 0)
                    {
                        Parent.Dispatcher.Invoke(() => ProgressInfoManager.Current.ReportProgress($"{deadEnds.Count} Waypoints found...", nameof(RemoveDeadEnds)));
                        // Points are removed from the selected track itself, and the current track
                        // view model is then rebuilt from it so the display picks up the shortened
                        // point list.
                        selectedTrack.RemoveTrackPoints(deadEnds);
                        Parent.Dispatcher.Invoke(() => CurrentTrack = new CurrentTrackViewModel(selectedTrack));
                        Parent.Dispatcher.Invoke(() => DisplayTrackOnMap(CurrentTrack));
                    }
                }
                catch (Exception ex)
                {
                    // Errors are shown to the user instead of being traced, and the progress
                    // window is still closed by the finally block.
                    MessageBoxEx.Show(this.Parent, ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    // Closes the progress window on every exit path, including the early return
                    // when the selection count is not one.
                    Parent.Dispatcher.Invoke(() => ProgressInfoManager.Current.Close(false, nameof(RemoveDeadEnds)));
                }
            });
        }
        #endregion

        #region convert track to route
        /// <summary>
        /// The command parameter is a track GUID string; an empty or null parameter means the
        /// current track is converted instead.
        /// </summary>
        public ICommand ConvertTrackToRouteCommand
        {
            get
            {
                if (convertTrackToRouteCommand == null)
                    convertTrackToRouteCommand = new CommandHandler(guid => ExecuteConvertTrackToRouteCommand((string)guid), () =>
                    {
                        // Conversion needs a single valid current track with at least two points
                        // and is blocked while any animation, video, info sites view or
                        // initialization is running.
                        return IsCurrentTrackValid 
                                && CurrentTrack != null
                                && CurrentTrack.TrackPoints != null
                                && CurrentTrack.TrackPoints.Count > 1
                                && !CurrentTrack.IsMultipleTrack
                                && !IsAnimateTrackActive
                                && !IsRenderVideoActive
                                && !IsInfoSitesViewActive
                                && !IsInitializing;
                    });
                return convertTrackToRouteCommand;
            }
        }
        /// <summary>
        /// Converts one track into a new route, makes that route the only selection and shows it on
        /// the map.
        /// </summary>
        private void ExecuteConvertTrackToRouteCommand(string guid)
        {
            try
            {
                CurrentTrackViewModel track = null;
                if (String.IsNullOrEmpty(guid))
                {
                    track = CurrentTrack;
                }
                else
                {
                    // Looks up the track by GUID and wraps it in a fresh CurrentTrackViewModel,
                    // leaving the existing CurrentTrack untouched.
                    track = new CurrentTrackViewModel(Tracks.FirstOrDefault(t => t.GUID == guid));
                }
                if(track != null)
                {
                    // Routes.Count is passed so the helper knows how many routes exist already;
                    // the setting supplies the waypoint count used for the conversion.
                    var route = RoutingHelper.ConvertTrackToRoute(track, Routes.Count, Settings.Default.TrackConversionWayPointNumber);
                    if(route != null)
                    {
                        AddRouteToRoutes(route);
                        // Clears the track selection and CurrentTrack before selecting the route,
                        // so only the new route is selected afterwards.
                        TrackViewModel.ClearSelection(Tracks);
                        CurrentTrack = null;
                        if(CurrentRoute != null)
                            CurrentRoute.IsSelected = false;
                        CurrentRoute = route;
                        CurrentRoute.IsSelected = true;
                        DisplayRouteOnMap(CurrentRoute, true);
                        // The track editor belongs to tracks and is hidden once a route becomes
                        // current.
                        if (IsTrackEditorVisible)
                            IsTrackEditorVisible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only traced, so the user sees no message if the conversion throws.
                Trace.WriteLine($"MainViewModel.ExecuteConvertTrackToRouteCommand failed: {ex}", "Error");
            }
        }
        #endregion

        #region convert all tracks to routes
        /// <summary>
        /// Converts every convertible track in one pass; only offered in the advanced user profile.
        /// </summary>
        public ICommand ConvertAllTracksToRoutesCommand
        {
            get
            {
                if (convertAllTracksToRoutesCommand == null)
                    convertAllTracksToRoutesCommand = new CommandHandler(() => ExecuteConvertAllTracksToRoutesCommand(), () =>
                    {
                        // Outside the advanced profile the command stays disabled, whatever the
                        // track state.
                        if (UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced) == false)
                            return false;

                        // At least one valid track must exist; tracks that later fail
                        // IsConvertibleToRoute are skipped during execution.
                        return Tracks.Count(t => t.IsValid == true) > 0 &&
                               !IsAnimateTrackActive &&
                               !IsRenderVideoActive &&
                               !IsInfoSitesViewActive &&
                               !IsInitializing;
                    });
                return convertAllTracksToRoutesCommand;
            }
        }

        /// <summary>
        /// Ein Track kann nur dann in eine Route konvertiert werden, wenn er gueltig ist und 
        /// mindestens zwei Trackpoints hat. Andernfalls wird er bei der Umwandlung uebersprungen.
        /// </summary>
        internal static bool IsConvertibleToRoute(TrackViewModel track)
        {
            // A null or invalid track is rejected without a trace entry; only a valid track with
            // fewer than two points is logged.
            if (track == null || track.IsValid == false)
                return false;

            var trackPoints = track.TrackPoints;
            if (trackPoints == null || trackPoints.Count < 2)
            {
                Trace.WriteLine($"MainViewModel.IsConvertibleToRoute: '{track.Name}' wird uebersprungen - die Quelldatei liess sich nicht nachladen: {track.GpxSourceFilePath}", "Error");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Converts each convertible track to a route and then selects and shows the first route
        /// that was created.
        /// </summary>
        private void ExecuteConvertAllTracksToRoutesCommand()
        {
            try
            {
                var numConverted = 0;
                // The progress total counts all tracks, not just the convertible ones; with 5
                // tracks of which 3 convert, the progress text runs 1/5, 2/5, 3/5.
                var numAll = this.Tracks.Count;
                ProgressInfoManager.Current.Open(this.Parent, 0, numAll, 0, "", null, nameof(ExecuteConvertAllTracksToRoutesCommand));
                RouteViewModel firstRoute = null;
                // The filter skips invalid tracks and tracks with fewer than two points before the
                // counter is raised.
                foreach (var track in Tracks.Where(t => IsConvertibleToRoute(t)))
                {
                    numConverted++;
                    ProgressInfoManager.Current.ReportProgress($"{Resources.Progresss_ConvertingTracksToRoutes}... {numConverted}/{numAll}", numConverted, nameof(ExecuteConvertAllTracksToRoutesCommand));
                    if (track != null)
                    {
                        var route = RoutingHelper.ConvertTrackToRoute(track, Routes.Count, Settings.Default.TrackConversionWayPointNumber);
                        // A track whose conversion returns null adds no route, and the loop moves
                        // to the next track without reaching the selection step below.
                        if (route == null)
                            continue;
                        // Remembers the first created route so it can be the one selected and
                        // displayed.
                        if (firstRoute == null)
                            firstRoute = route;
                        AddRouteToRoutes(route);
                    }
                    // These selection steps run inside the loop, so after each successful
                    // conversion CurrentTrack is cleared and the first created route is selected
                    // and redrawn again.
                    CurrentTrack = null;
                    if (firstRoute != null)
                    {
                        firstRoute.IsSelected = true;
                        CurrentRoute = firstRoute;
                        this.DisplayRouteOnMap(CurrentRoute, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.ExecuteConvertAllTracksToRoutesCommand failed: {ex}", "Error");
            }
            finally
            {
                // Closes the progress window even if a conversion throws partway through, leaving
                // the routes added so far in place.
                ProgressInfoManager.Current.Close(false, nameof(ExecuteConvertAllTracksToRoutesCommand));
            }
        }
        #endregion

        #region convert route to track
        /// <summary>
        /// The parameter is a route GUID string; the command needs the advanced profile and a valid
        /// current route with at least two points.
        /// </summary>
        public ICommand ConvertRouteToTrackCommand
        {
            get
            {
                if (convertRouteToTrackCommand == null)
                    convertRouteToTrackCommand = new CommandHandler(guid => ExecuteConvertRouteToTrackCommand((string)guid), () =>
                    {
                        return UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced) &&
                                IsCurrentRouteValid
                                && CurrentRoute != null
                                && CurrentRoute.RoutePoints != null
                                && CurrentRoute.RoutePoints.Count > 1
                                && !IsAnimateTrackActive
                                && !IsRenderVideoActive
                                && !IsInfoSitesViewActive
                                && !IsInitializing;
                    });
                return convertRouteToTrackCommand;
            }
        }
        /// <summary>
        /// Converts one route into a new track, adds elevation data when it is missing, and makes
        /// the new track the only selection.
        /// </summary>
        private async void ExecuteConvertRouteToTrackCommand(string guid)
        {
            // An unknown GUID, null included, returns before any progress window is opened.
            if (Routes.Any(t => t.GUID == guid) == false)
                return;

            try
            {
                // Works on a clone, so the calculation and conversion leave the route in the list
                // unchanged.
                var route = this.Routes.First(t => t.GUID == guid).GetClone(0);
                if (route != null)
                {
                    // The progress runs over three steps and starts at step 1; steps 2 and 3 are
                    // reported below.
                    ProgressInfoManager.Current.Open(this.Parent, 0, 3, 1, Resources.Progress_ConvertingRouteToTrack, true, nameof(ExecuteConvertRouteToTrackCommand));
                    
                    // With conversion option 1, a route that has any point without a calculated
                    // segment is queued for calculation before it is converted.
                    if (Settings.Default.RouteConversionOption == 1)
                    {
                        //check if any point has no calculated routing point, so let's calculate the route before
                        if(route.RoutePoints.Any(p => p.CurrentCalculatedRoute == null))
                        {
                            RoutingManager.Current.CalculateRouteQueued(route, false);
                        }
                    }

                    ProgressInfoManager.Current.ReportProgress(2, nameof(ExecuteConvertRouteToTrackCommand));
                    var track = await RoutingHelper.ConvertRouteToTrackAsync(route);

                    // Elevation failures are caught here on their own so the track is still added
                    // without elevation data.
                    try
                    {
                        if (track.HasMissingElevationData)
                        {
                            await ElevationHelper.CalculateElevationData(track);
                        }
                    }
                    catch(Exception ex)
                    {
                        Trace.WriteLine($"await ElevationHelper.CalculateElevationData(track) failed: {ex}", "Error");
                    }
                    
                    ProgressInfoManager.Current.ReportProgress(3, nameof(ExecuteConvertRouteToTrackCommand));
                    // The new track is added first and the list is re-sorted with the current sort
                    // settings before the selection changes.
                    await AddTrackToTracks(track);
                    UpdateTrackSorting(SelectedTrackSorting, this.isTrackSortOrderAscending);

                    // The source route is looked up again by GUID to deselect it, since only the
                    // clone was used above.
                    Routes.First(t => t.GUID == guid).IsSelected = false;
                    TrackViewModel.ClearSelection(Tracks);
                    track.IsSelected = true;
                    // Tracks.Count minus one gives a color index; with 4 tracks after the add,
                    // index 3 is used.
                    track.Color = ColorHelper.GetColor(Tracks.Count - 1);
                    CurrentTrack = new CurrentTrackViewModel(track);
                    this.DisplayTrackOnMap(CurrentTrack, true);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.ExecuteConvertRouteToTrackCommand failed: {ex}", "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(ExecuteConvertRouteToTrackCommand));
            }
        }
        #endregion

        #region convert all routes to tracks
        /// <summary>
        /// Enabled only in the advanced profile and only when the current route has at least two
        /// points, although execution processes all eligible routes.
        /// </summary>
        public ICommand ConvertAllRoutesToTracksCommand
        {
            get
            {
                if (convertAllRoutesToTracksCommand == null)
                    convertAllRoutesToTracksCommand = new CommandHandler(() => ExecuteConvertAllRoutesToTracksCommand(), () =>
                    {
                        return UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced) &&
                                CurrentRoute != null
                                && CurrentRoute.RoutePoints != null
                                && CurrentRoute.RoutePoints.Count > 1
                                && !IsAnimateTrackActive
                                && !IsRenderVideoActive
                                && !IsInfoSitesViewActive
                                && !IsInitializing;
                    });
                return convertAllRoutesToTracksCommand;
            }
        }
        private void ExecuteConvertAllRoutesToTracksCommand()
        {
            // The GUIDs are collected into a list first, so the set of routes to convert is fixed
            // before any conversion starts.
            var guidList = this.Routes.Where(r => r.IsValid == true && r.RoutePoints.Count > 1).Select(r => r.GUID).ToList();
            foreach (var guid in guidList)
            {
                // The called method is async void, so this loop does not wait for one conversion
                // to finish before starting the next.
                ExecuteConvertRouteToTrackCommand(guid);
            }
        }
        #endregion

        #region show / hide routing results
        /// <summary>
        /// Offered only while the results view is hidden and the current route has routing
        /// warnings.
        /// </summary>
        public ICommand ShowRoutingResultsCommand
        {
            get
            {
                if (showRoutingResultsCommand == null)
                    showRoutingResultsCommand = new CommandHandler(() => ExecuteShowRoutingResultsCommand(), () =>
                    {
                        return RoutingResultsViewModel.IsVisible == false && CurrentRoute != null && CurrentRoute.HasWarnings;
                    });
                return showRoutingResultsCommand;
            }
        }
        private void ExecuteShowRoutingResultsCommand()
        {
            try
            {
                // Checks the route again at execution time because CurrentRoute can change between
                // the can-execute test and the call.
                if (CurrentRoute != null && CurrentRoute.HasWarnings)
                {
                    this.RoutingResultsViewModel.ShowWarnings(CurrentRoute);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.ExecuteShowRoutingResultsCommand failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Enabled whenever the routing results view is visible.
        /// </summary>
        public ICommand HideRoutingResultsCommand
        {
            get
            {
                if (hideRoutingResultsCommand == null)
                    hideRoutingResultsCommand = new CommandHandler(() => ExecuteHideRoutingResultsCommand(), () => RoutingResultsViewModel.IsVisible);
                return hideRoutingResultsCommand;
            }
        }
        private void ExecuteHideRoutingResultsCommand()
        {
            try
            {
                this.RoutingResultsViewModel.CloseView();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.ExecuteShowRoutingResultsCommand failed: {ex}", "Error");
            }
        }
        #endregion

        #region reverse track
        /// <summary>
        /// Needs the advanced profile, a valid current track with at least two points, and no
        /// running quick routing or other busy mode.
        /// </summary>
        public ICommand ReverseTrackCommand
        {
            get
            {
                if (reverseTrackCommand == null)
                    reverseTrackCommand = new CommandHandler(() => ExecuteReverseTrackCommand(), () => {
                        return UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced) &&
                                IsCurrentTrackValid 
                                && CurrentTrack != null
                                && CurrentTrack.TrackPoints != null
                                && CurrentTrack.TrackPoints.Count > 1
                                && !IsAnimateTrackActive
                                && !IsRenderVideoActive
                                && !IsInfoSitesViewActive
                                && !IsQuickRoutingActive
                                && !IsInitializing;
                    });
                return reverseTrackCommand;
            }
        }
        /// <summary>
        /// Reverses the current track, tells listeners to recompute track metrics, redraws it, and
        /// then stores the reversed state in the track version history.
        /// </summary>
        private void ExecuteReverseTrackCommand()
        {
            CurrentTrack.Reverse();
            Messenger.Default.Send<RefreshTrackMetricsMessage>(new RefreshTrackMetricsMessage(CurrentTrack));
            DisplayTrackOnMap(CurrentTrack, true);
            TrackVersioningManager.Current.Add(CurrentTrack, "Reverse");
        }
        #endregion

        #region rename track
        /// <summary>
        /// Renaming only needs a valid current track; there is no profile or point-count condition.
        /// </summary>
        public ICommand RenameTrackCommand
        {
            get
            {
                if (renameTrackCommand == null)
                    renameTrackCommand = new CommandHandler(() => ExecuteRenameTrackCommand(), () =>
                    {
                        return CurrentTrack != null
                               && IsCurrentTrackValid
                               && !IsAnimateTrackActive
                               && !IsRenderVideoActive
                               && !IsInfoSitesViewActive
                               && !IsInitializing;
                    });
                return renameTrackCommand;
            }
        }
        /// <summary>
        /// Opens a modal rename dialog owned by the main window; a cancelled dialog changes
        /// nothing.
        /// </summary>
        private void ExecuteRenameTrackCommand()
        {
            try
            {
                var dialog = new Views.RenameTrackDialog();
                dialog.Owner = Parent;
                dialog.CurrentName = CurrentTrack.Name;
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    CurrentTrack.Name = dialog.NewName;
                    // Also renames the first underlying track view model so it carries the same
                    // name as the current track.
                    CurrentTrack.TrackViewModels.First().Name = CurrentTrack.Name;
                    // Sends a selected-track-changed message so other views pick up the new name.
                    Messenger.Default.Send<SelectedTrackChangedMessage>(new SelectedTrackChangedMessage(CurrentTrack));
                    TrackVersioningManager.Current.Add(CurrentTrack, "Rename");
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ExecuteRenameRouteCommand failed: {ex}", "Error");
            }
        }
        #endregion

        #region rename route
        /// <summary>
        /// Needs a valid current route with at least two points; RoutePoints is used without a null
        /// check here.
        /// </summary>
        public ICommand RenameRouteCommand
        {
            get
            {
                if (renameRouteCommand == null)
                    renameRouteCommand = new CommandHandler(() => ExecuteRenameRouteCommand(), () =>
                    {
                        return IsCurrentRouteValid
                               && CurrentRoute != null
                               && CurrentRoute.RoutePoints.Count() > 1
                               && !IsAnimateTrackActive
                               && !IsRenderVideoActive
                               && !IsInfoSitesViewActive
                               && !IsInitializing;
                    });
                return renameRouteCommand;
            }
        }
        /// <summary>
        /// Opens a modal rename dialog and applies the new name to the current route when the
        /// dialog is confirmed.
        /// </summary>
        private void ExecuteRenameRouteCommand()
        {
            try
            {
                var dialog = new Views.RenameRouteDialog();
                dialog.Owner = Parent;
                dialog.CurrentName = CurrentRoute.Name;
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    // A version entry is stored both before and after the name change.
                    RouteVersioningManager.Current.Add(CurrentRoute, "Rename");
                    CurrentRoute.Name = dialog.NewName;
                    RouteVersioningManager.Current.Add(CurrentRoute, "Rename");
                    // Sends a route-changed message so other views pick up the new name.
                    Messenger.Default.Send<RouteChangedMessage>(new RouteChangedMessage(CurrentRoute));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ExecuteRenameRouteCommand failed: {ex}", "Error");
            }
        }
        #endregion

        #region reverse route
        /// <summary>
        /// Needs the advanced profile, a valid current route with at least two points, and no quick
        /// routing in progress.
        /// </summary>
        public ICommand ReverseRouteCommand
        {
            get
            {
                if (reverseRouteCommand == null)
                    reverseRouteCommand = new CommandHandler(() => ExecuteReverseRouteCommand(), () => {
                        return UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced) &&
                                IsCurrentRouteValid
                                && CurrentRoute != null
                                && CurrentRoute.RoutePoints.Count() > 1
                                && !IsAnimateTrackActive
                                && !IsRenderVideoActive
                                && !IsInfoSitesViewActive
                                && !IsQuickRoutingActive
                                && !IsInitializing;
                    });
                return reverseRouteCommand;
            }
        }
        /// <summary>
        /// Reverses the current route and redraws it; unlike reversing a track, no version entry or
        /// message is produced here.
        /// </summary>
        private void ExecuteReverseRouteCommand()
        {
            CurrentRoute.Reverse();
            DisplayRouteOnMap(CurrentRoute, true);
        }
        #endregion

        #region refine route
        /// <summary>
        /// Only offered in the expert profile; the handler awaits the refinement inside an async
        /// lambda.
        /// </summary>
        public ICommand RefineRouteCommand
        {
            get
            {
                if (refineRouteCommand == null)
                    refineRouteCommand = new CommandHandler(async () => await ExecuteRefineRouteCommand(), () => {
                        return UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert) &&
                                IsCurrentRouteValid
                                && CurrentRoute != null
                                && CurrentRoute.RoutePoints.Count() > 1
                                && !IsAnimateTrackActive
                                && !IsRenderVideoActive
                                && !IsInfoSitesViewActive
                                && !IsQuickRoutingActive
                                && !IsInitializing;
                    });
                return refineRouteCommand;
            }
        }
        private async Task ExecuteRefineRouteCommand()
        {
            if(CurrentRoute != null)
                await DoRefineRoute(CurrentRoute);
        }

        /// <summary>
        /// Shows the refine dialog for a fully calculated route and adds either a refined route or
        /// a reset route as a new entry, leaving the input route in the list.
        /// </summary>
        private async Task DoRefineRoute(RouteViewModel route)
        {
            try
            {
                // Voraussetzung: eine vollstaendig berechnete Route (jeder Punkt hat seine
                // berechnete Teilstrecke).
                if (route == null || route.RoutePoints.Count < 2 || route.HasCalculatedPoints == false
                    || route.RoutePoints.TakeAllExceptLast().Any(p => p.HasCalculatedRoute == false))
                {
                    // An incomplete route only produces a notification that asks the user to
                    // calculate the route first.
                    ShowInteractionNotification(Resources.Settings_Routing, Resources.Text_InvalidRoute, Resources.Hint_PleaseCalculateThisRoute);
                    return;
                }

                // A result of false means the dialog was not confirmed; it may still ask for the
                // refinement to be reset.
                var dialogResult = RefineRouteViewModel.ShowDialog(this);
                if (dialogResult == false)
                {
                    if (RefineRouteViewModel.IsResetRequested)
                    {
                        // The reset result is added as a new route and selected in place of the
                        // input route, but only if it is non-null and valid.
                        var resetRoute = await RouteHelper.ResetRefinedRouteAsync(route);
                        if (resetRoute != null && resetRoute.IsValid)
                        {
                            AddRouteToRoutes(resetRoute);
                            route.IsSelected = false;
                            resetRoute.IsSelected = true;
                            CurrentRoute = resetRoute;
                            DisplayRouteOnMap(resetRoute, true);
                        }
                    }
                    return;
                }

                // A positive maximum setting takes priority over the individual number: with 0 and
                // 50 the count is 50, with 20 and 50 it is 20.
                var numberOfPoints = Settings.Default.RefineRouteMaxNumber > 0 ? Settings.Default.RefineRouteMaxNumber : Settings.Default.RefinementIndividualNumber;

                var refinedRoute = await RouteHelper.RefineRouteCore(route, numberOfPoints);
                // Only a non-null, valid refined route replaces the selection; otherwise the
                // current route stays selected.
                if (refinedRoute != null && refinedRoute.IsValid)
                {
                    AddRouteToRoutes(refinedRoute);
                    route.IsSelected = false;
                    refinedRoute.IsSelected = true;
                    CurrentRoute = refinedRoute;
                    DisplayRouteOnMap(refinedRoute, true);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"RouteViewModel.Refine failed: {ex}", "Error");
                // Unlike most commands here, a refinement failure is both traced and shown to the
                // user.
                MessageBoxEx.Show($"Refining the route failed: {ex.Message}", Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion

        #region duplicate selected route or track
        /// <summary>
        /// Needs the advanced profile and either a valid current track or a valid current route.
        /// </summary>
        public ICommand DuplicateSelectedRouteOrTrackCommand
        {
            get
            {
                if (duplicateSelectedRouteOrTrackCommand == null)
                    duplicateSelectedRouteOrTrackCommand = new CommandHandler(() => ExecuteDuplicateSelectedRouteOrTrackCommand(), () => {
                        return UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced) &&
                                (IsCurrentTrackValid || IsCurrentRouteValid) &&
                                !IsAnimateTrackActive
                                && !IsRenderVideoActive
                                && !IsInfoSitesViewActive
                                && !IsQuickRoutingActive
                                && !IsInitializing;
                    });
                return duplicateSelectedRouteOrTrackCommand;
            }
        }
        /// <summary>
        /// A valid current track takes priority, so when both a track and a route are valid, only
        /// the track is duplicated.
        /// </summary>
        private async void ExecuteDuplicateSelectedRouteOrTrackCommand()
        {
            try
            {
                if (IsCurrentTrackValid)
                {
                    // Stops without duplicating when EnsureCompleteTrackSelection returns false.
                    if (EnsureCompleteTrackSelection() == false)
                        return;
                    // The current count of tracks is passed to the clone, and routes use
                    // Routes.Count the same way.
                    await AddTrackToTracks(CurrentTrack.GetClone(Tracks.Count));
                }
                else if (IsCurrentRouteValid)
                {
                    AddRouteToRoutes(CurrentRoute.GetClone(Routes.Count));
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(this.Parent, ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion

        #region calculate elevation data
        /// <summary>
        /// Needs the expert profile and is disabled in offline mode, which the delete command below
        /// does not check.
        /// </summary>
        public ICommand CalculateElevationDataCommand
        {
            get
            {
                if (calculateElevationDataCommand == null)
                    calculateElevationDataCommand = new CommandHandler(async () => await ExecuteCalculateElevationDataCommand(), () => {
                        return UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert) &&
                                !IsOfflineModeActive &&
                                (IsCurrentTrackValid || IsCurrentRouteValid) &&
                                !IsAnimateTrackActive
                                && !IsRenderVideoActive
                                && !IsInfoSitesViewActive
                                && !IsQuickRoutingActive
                                && !IsInitializing;
                    });
                return calculateElevationDataCommand;
            }
        }
        private async Task ExecuteCalculateElevationDataCommand()
        {
            try
            {
                // The free edition gets the upgrade notice and no elevation data is calculated.
                if (LicenseManager.Current.IsFreeEdition)
                {
                    EditionHelper.ShowGoPro(this.Parent);
                    return;
                }
                if (IsCurrentTrackValid)
                {
                    // The track branch processes every selected track, while the route branch only
                    // handles the current route.
                    await ElevationHelper.CalculateElevationData(Parent, Tracks.Where(t => t.IsSelected == true).ToList());
                    DisplayTrackOnMap(CurrentTrack, true);
                    // An open track editor is reloaded so it shows the new elevation values.
                    if (TrackEditor.IsVisible)
                        TrackEditor.ReloadTrack();
                }
                else if (IsCurrentRouteValid)
                {
                    await ElevationHelper.CalculateElevationData(CurrentRoute);
                    DisplayRouteOnMap(CurrentRoute, true);
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(this.Parent, ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion

        #region elevation
        /// <summary>
        /// Needs the expert profile and a valid current track or route; unlike calculation, it has
        /// no edition check and is also available offline.
        /// </summary>
        public ICommand DeleteElevationDataCommand
        {
            get
            {
                if (deleteElevationDataCommand == null)
                    deleteElevationDataCommand = new CommandHandler(() => ExecuteDeleteElevationDataCommand(), () => {
                        return UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert) &&
                                (IsCurrentTrackValid || IsCurrentRouteValid) &&
                                !IsAnimateTrackActive
                                && !IsRenderVideoActive
                                && !IsInfoSitesViewActive
                                && !IsInitializing;
                    });
                return deleteElevationDataCommand;
            }
        }
        /// <summary>
        /// Removes elevation data synchronously from all selected tracks, or else from the current
        /// route, then redraws the result.
        /// </summary>
        private void ExecuteDeleteElevationDataCommand()
        {
            try
            {
                if (IsCurrentTrackValid)
                {
                    ElevationHelper.RemoveElevationData(Tracks.Where(t => t.IsSelected == true).ToList());
                    DisplayTrackOnMap(CurrentTrack, true);
                    // An open track editor is reloaded so it no longer shows the removed elevation
                    // values.
                    if (TrackEditor.IsVisible)
                        TrackEditor.ReloadTrack();
                }
                else if (IsCurrentRouteValid)
                {
                    ElevationHelper.RemoveElevationData(CurrentRoute);
                    DisplayRouteOnMap(CurrentRoute, true);
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(this.Parent, ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion
    }
}
