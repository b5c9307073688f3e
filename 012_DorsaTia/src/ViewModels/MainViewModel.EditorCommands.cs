/*
 * Binds the main window's editing, selection, merge, hashtag and sharing actions to lazily built
 * ICommand properties. Each property creates its CommandHandler once on first read and stores it
 * in a backing field. The handler pairs an Execute method with a CanExecute predicate built from
 * the view model's flags. Almost every predicate also requires that sharing, track animation,
 * video rendering, the info sites view, analysis and settings are all inactive, so these modes
 * block editing. Route merging goes through a popup, a hydration check on both partners, and then
 * the creation of a new merged route.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;

namespace DorsaTia.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {
        /// <summary>
        /// Declared async void, so the try block handles every failure itself. Only the first route
        /// with IsSelected set is uploaded. With no selected route nothing is sent, but the finally
        /// block still calls Close.
        /// </summary>
        public async void ExecuteShareRouteCommand()
        {
            try
            {
                var route = Routes.FirstOrDefault(t => t.IsSelected);
                if (route != null)
                {
                    // Opens the progress display with the values 0, 100 and 25. The name string
                    // passed here matches the one passed to every Close call below.
                    ProgressInfoManager.Current.Open(View, 0, 100, 25, Properties.Resources.Progress_UploadingRoute, null, "ExecuteShareRouteCommand");

                    await CloudManager.Current.UploadRouteAsync(route, "", true);

                    // Sent only after the upload completes without throwing, so listeners for
                    // route items are told to refresh only on success.
                    Messenger.Default.Send(new GpxItemsChangedMessage(GpxItemType.Route));
                }
            }
            catch (Exceptions.CloudAccessException cex)
            {
                // Cloud access failures are passed to CloudManager for handling instead of being
                // shown in the generic error box below.
                ProgressInfoManager.Current.Close(false,"ExecuteShareRouteCommand");

                CloudManager.Current.HandleException(Parent, cex);
            }
            catch (Exception ex)
            {
                ProgressInfoManager.Current.Close(false, "ExecuteShareRouteCommand");

                // Prefixes the localized error text to the exception message and shows it with the
                // localized error title, an OK button and the Hand icon.
                MessageBoxEx.Show(Parent, Properties.Resources.Error_AnErrorOccured + " " + ex.Message, new object[]
                {
                    Properties.Resources.Text_Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand
                });
            }
            finally
            {
                // Runs on success, on failure and when no route is selected.
                ProgressInfoManager.Current.Close(false, "ExecuteShareRouteCommand");
            }
        }

        public ICommand OpenTrackVersionsCommand
        {
            get
            {
                // Enabled when there is no current track, or when the current track is valid and
                // exactly one TrackViewModel is selected. For example, two selected track views
                // disable it. An active valid route also disables it.
                return openTrackVersionsCommand ?? (openTrackVersionsCommand = new CommandHandler(
                    () => ExecuteOpenTrackVersionsCommand(),
                    () => IsTrackVersioningEnabled
                        && ((CurrentTrack != null && CurrentTrack.IsValid && CurrentTrack.TrackViewModels.Count(r => r.IsSelected) == 1) || CurrentTrack == null)
                        && !IsCurrentRouteValid && !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive
                        && !IsInfoSitesViewActive && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive
                    ));
            }
        }

        public void ExecuteOpenTrackVersionsCommand()
        {
            ShowTrackVersions();
        }

        public ICommand UndoRouteChangesCommand
        {
            get
            {
                // Requires route versioning, a valid current route and no valid current track.
                // Redo below uses the same predicate, so undo and redo are always enabled
                // together.
                return undoRouteChangesCommand ?? (undoRouteChangesCommand = new CommandHandler(
                    () => ExecuteUndoRouteChangesCommand(),
                    () => IsRouteVersioningEnabled && CurrentRoute != null && CurrentRoute.IsValid && !IsCurrentTrackValid
                        && !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive
                        && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive
                    ));
            }
        }

        public void ExecuteUndoRouteChangesCommand()
        {
            // Undo is not applied here. An UndoMessage is broadcast through the default Messenger,
            // and its receivers handle it.
            Messenger.Default.Send(new UndoMessage());
        }

        public ICommand RedoRouteChangesCommand
        {
            get
            {
                return redoRouteChangesCommand ?? (redoRouteChangesCommand = new CommandHandler(
                    () => ExecuteRedoRouteChangesCommand(),
                    () => IsRouteVersioningEnabled && CurrentRoute != null && CurrentRoute.IsValid && !IsCurrentTrackValid
                        && !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive
                        && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive
                    ));
            }
        }

        public void ExecuteRedoRouteChangesCommand()
        {
            Messenger.Default.Send(new RedoMessage());
        }

        public ICommand OpenRouteVersionsCommand
        {
            get
            {
                // Unlike track versions, this predicate does not check a versioning flag. It only
                // requires that no valid track is current.
                return openRouteVersionsCommand ?? (openRouteVersionsCommand = new CommandHandler(
                    () => ExecuteOpenRouteVersionsCommand(),
                    () => !IsCurrentTrackValid && !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive
                        && !IsInfoSitesViewActive && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive
                    ));
            }
        }

        public void ExecuteOpenRouteVersionsCommand()
        {
            ShowRouteVersions();
        }

        public ICommand EditTrackCommand
        {
            get
            {
                // Needs the Advanced profile, a current track and exactly one selected track view.
                return editTrackCommand ?? (editTrackCommand = new CommandHandler(
                    () => ExecuteEditTrackCommand(),
                    () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced) && CurrentTrack != null
                        && CurrentTrack.TrackViewModels.Count(t => t.IsSelected) == 1
                        && !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive
                        && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive
                    ));
            }
        }

        public void ExecuteEditTrackCommand()
        {
            // If the current track is not valid, the command does nothing.
            if (CurrentTrack.IsValid)
            {
                // Sets both the view model flag and the editor's own IsVisible so the two stay in
                // step.
                IsTrackEditorVisible = true;
                TrackEditor.IsVisible = true;

                // Only one editor is shown at a time, so opening the track editor closes the route
                // editor.
                if (IsRouteEditorVisible == true)
                {
                    RouteEditor.IsVisible = IsRouteEditorVisible = false;
                }
            }
        }

        public ICommand CloseTrackEditorCommand
        {
            get
            {
                // Only enabled while the track editor is shown and a valid track is current.
                return closeTrackEditorCommand ?? (closeTrackEditorCommand = new CommandHandler(
                    () => ExecuteCloseTrackEditorCommand(),
                    () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced) && IsCurrentTrackValid && IsTrackEditorVisible
                        && !IsCurrentRouteValid && !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive
                        && !IsInfoSitesViewActive && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive
                    ));
            }
        }

        private void ExecuteCloseTrackEditorCommand()
        {
            IsTrackEditorVisible = false;
            TrackEditor.IsVisible = false;
        }

        public ICommand ManageHashTagsTrackCommand
        {
            get
            {
                // The track variant needs the Advanced profile. The route variant below needs
                // Expert.
                return manageHashTagsTrackCommand ?? (manageHashTagsTrackCommand = new CommandHandler(
                    () => ExecuteManageHashTagsTrackCommand(),
                    () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced) && IsCurrentTrackValid && !IsCurrentRouteValid
                        && !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive
                        && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive
                    ));
            }
        }

        private void ExecuteManageHashTagsTrackCommand()
        {
            try
            {
                // The dialog is owned by the main window. Its view model receives this instance
                // and a list of the tracks selected at the moment the dialog opens.
                var hashTagsManageView = new Views.HashTagsManageView()
                {
                    Owner = GetMainWindow(),
                    DataContext = new HashTagsManageViewModel(this, Tracks.Where(t => t.IsSelected == true).ToList())
                };

                // The re-broadcast and the filter refresh happen only when the dialog returns
                // true. Cancelling changes nothing.
                if (hashTagsManageView.ShowDialog() == true)
                {
                    // Re-announces the current track so listeners pick up the edited hashtags.
                    Messenger.Default.Send(new SelectedTrackChangedMessage(CurrentTrack));
                    // This path passes true to RefreshHashTagFilter, while RefreshHashTagsCommand
                    // passes false.
                    RefreshHashTagFilter(true);
                }
            }
            catch (Exception ex)
            {
                // Failures are written to the trace under the "Error" category and are not shown
                // to the user.
                System.Diagnostics.Trace.WriteLine($"MainViewModel.ExecuteManageHashTagsTrackCommand failed: {ex}", "Error");
            }
        }

        public ICommand ManageHashTagsRouteCommand
        {
            get
            {
                return manageHashTagsRouteCommand ?? (manageHashTagsRouteCommand = new CommandHandler(
                    () => ExecuteManageHashTagsRouteCommand(),
                    () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert) && !IsCurrentTrackValid && IsCurrentRouteValid
                        && !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive
                        && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive
                    ));
            }
        }

        private void ExecuteManageHashTagsRouteCommand()
        {
            try
            {
                // Same flow as the track variant, but the dialog receives the selected routes and
                // the current route is re-announced afterwards.
                var hashTagsManageView = new Views.HashTagsManageView()
                {
                    Owner = GetMainWindow(),
                    DataContext = new HashTagsManageViewModel(this, Routes.Where(t => t.IsSelected == true).ToList())
                };

                if (hashTagsManageView.ShowDialog() == true)
                {
                    Messenger.Default.Send(new SelectedRouteChangedMessage(CurrentRoute));
                    RefreshHashTagFilter(true);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"MainViewModel.ExecuteManageHashTagsRouteCommand failed: {ex}", "Error");
            }
        }

        public ICommand RefreshHashTagsCommand
        {
            get
            {
                // CanExecute always returns true, so this command is never disabled by the editing
                // modes.
                return refreshHashTagsCommand ?? (refreshHashTagsCommand = new CommandHandler(
                    () => ExecuteRefreshHashTagsCommand(),
                    () => true
                    ));
            }
        }

        private void ExecuteRefreshHashTagsCommand()
        {
            try
            {
                RefreshHashTagFilter(false);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"MainViewModel.ExecuteRefreshHashTagsCommand failed: {ex}", "Error");
            }
        }

        public ICommand SelectAllTracksCommand
        {
            get
            {
                // Enabled only while at least one track is still unselected. With every track
                // selected it is disabled.
                return selectAllTracksCommand ?? (selectAllTracksCommand = new CommandHandler(
                    () => ExecuteSelectAllTracksCommand(),
                    () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced) && Tracks.Any()
                        && Tracks.Count(r => !r.IsSelected) > 0
                        && !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive
                        && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive
                    ));
            }
        }

        private void ExecuteSelectAllTracksCommand()
        {
            // Passes a snapshot list of all tracks with true to TrackViewModel.SelectTracks.
            TrackViewModel.SelectTracks(Tracks.ToList(), true);
        }

        public ICommand UnselectAllTracksCommand
        {
            get
            {
                // Requires more than one selected track. With exactly one selected it stays
                // disabled, and it is also blocked while a valid route is current.
                return unselectAllTracksCommand ?? (unselectAllTracksCommand = new CommandHandler(
                    () => ExecuteUnselectAllTracksCommand(),
                    () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced) && Tracks.Any()
                        && Tracks.Count(r => r.IsSelected) > 1 && !IsCurrentRouteValid
                        && !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive
                        && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive
                    ));
            }
        }

        private void ExecuteUnselectAllTracksCommand()
        {
            // After the selection is cleared, CurrentTrack is nulled and the map is cleared with a
            // null track, so no stale track stays displayed.
            TrackViewModel.ClearSelection(Tracks);

            CurrentTrack = null;

            DisplayTrackOnMap(null, false, false);
        }

        public ICommand RemoveAllTracksExceptThisCommand
        {
            get
            {
                // Requires at least two tracks and a current track, so there is always something
                // to remove.
                return removeAllTracksExceptThisCommand ?? (removeAllTracksExceptThisCommand = new CommandHandler(
                    () => ExecuteRemoveAllTracksExceptThisCommand(),
                    () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced) && Tracks.Any() && Tracks.Count() > 1
                        && CurrentTrack != null && !IsCurrentRouteValid
                        && !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive
                        && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive
                    ));
            }
        }

        private void ExecuteRemoveAllTracksExceptThisCommand()
        {
            // The CanExecute check is repeated here and the track must also be valid, because the
            // method is public and can be called directly.
            if (Tracks.Any() && CurrentTrack != null && CurrentTrack.IsValid == true)
            {
                // Removes every track that is not selected, so with several selected tracks all of
                // them are kept. The list is materialized first so the collection is not modified
                // while it is being enumerated.
                foreach (var track in Tracks.Where(r => r.IsSelected == false).ToList())
                {
                    Tracks.Remove(track);
                }
            }
        }

        public ICommand RemoveAllRoutesExceptThisCommand
        {
            get
            {
                return removeAllRoutesExceptThisCommand ?? (removeAllRoutesExceptThisCommand = new CommandHandler(
                    () => ExecuteRemoveAllRoutesExceptThisCommand(),
                    () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced) && Routes.Any() && Routes.Count() > 1
                        && CurrentRoute != null
                        && !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive
                        && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive
                    ));
            }
        }

        private void ExecuteRemoveAllRoutesExceptThisCommand()
        {
            if (Routes.Any() && CurrentRoute != null && CurrentRoute.IsValid == true)
            {
                // Same snapshot-then-remove pattern as for tracks. Every unselected route is
                // dropped from Routes.
                foreach (var route in Routes.Where(r => r.IsSelected == false).ToList())
                {
                    Routes.Remove(route);
                }
            }
        }

        public ICommand EditRouteCommand
        {
            get
            {
                // Disabled while the route editor is already shown. This prevents re-running the
                // setup below, which would clear CurrentRoutePoint again.
                return editRouteCommand ?? (editRouteCommand = new CommandHandler(
                    () => ExecuteEditRouteCommand(),
                    () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced) && !IsCurrentTrackValid && IsCurrentRouteValid
                        && !IsRouteEditorVisible
                        && !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive
                        && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive
                    ));
            }
        }

        public void ExecuteEditRouteCommand()
        {
            // Clears any previously picked route point before the editor opens.
            CurrentRoutePoint = null;
            IsRouteEditorVisible = true;
            RouteEditor.IsVisible = true;

            // Keeps the editors mutually exclusive, mirroring ExecuteEditTrackCommand.
            if (IsTrackEditorVisible == true)
            {
                TrackEditor.IsVisible = IsTrackEditorVisible = false;
            }

            // Redraws the current route once the editor state has been set.
            DisplayRouteOnMap(CurrentRoute, false, false);
        }

        public ICommand CloseRouteEditorCommand
        {
            get
            {
                return closeRouteEditorCommand ?? (closeRouteEditorCommand = new CommandHandler(
                    () => ExecuteCloseRouteEditorCommand(),
                    () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced) && !IsCurrentTrackValid && IsCurrentRouteValid
                        && IsRouteEditorVisible
                        && !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive
                        && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive
                    ));
            }
        }

        private void ExecuteCloseRouteEditorCommand()
        {
            IsRouteEditorVisible = false;
            RouteEditor.IsVisible = false;
        }

        public ICommand EnableConnectedRoutesCommand
        {
            get
            {
                // Needs the Expert profile. It is blocked during quick routing and while a valid
                // track is current.
                return enableConnectedRoutesCommand ?? (enableConnectedRoutesCommand = new CommandHandler(
                    () => ExecuteEnableConnectedRoutesCommand(),
                    () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert) && !IsQuickRoutingActive && !IsConnectedRoutesEnabled
                        && !IsCurrentTrackValid
                        && !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive
                        && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive
                    ));
            }
        }

        private void ExecuteEnableConnectedRoutesCommand()
        {
            // The flag is set before the redraw so DisplayRouteOnMap sees the new mode.
            IsConnectedRoutesEnabled = true;

            DisplayRouteOnMap(CurrentRoute, true, false);
        }

        public ICommand EnableClipboardMonitorCommand
        {
            get
            {
                // Quick routing blocks enabling the monitor, but DisableClipboardMonitorCommand
                // stays available during quick routing.
                return enableClipboardMonitorCommand ?? (enableClipboardMonitorCommand = new CommandHandler(
                    () => ExecuteEnableClipboardMonitorCommand(),
                    () => !IsClipboardMonitorEnabled && !IsQuickRoutingActive
                        && !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive
                        && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive
                    ));
            }
        }

        private void ExecuteEnableClipboardMonitorCommand()
        {
            IsClipboardMonitorEnabled = true;
        }

        public ICommand DisableClipboardMonitorCommand
        {
            get
            {
                return disableClipboardMonitorCommand ?? (disableClipboardMonitorCommand = new CommandHandler(
                    () => ExecuteDisableClipboardMonitorCommand(),
                    () => IsClipboardMonitorEnabled
                        && !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive
                        && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive
                    ));
            }
        }

        private void ExecuteDisableClipboardMonitorCommand()
        {
            IsClipboardMonitorEnabled = false;
        }

        public ICommand ShowStickyNotesCommand
        {
            get
            {
                // Hidden in offline mode and when the feature is switched off.
                return showStickyNotesCommand ?? (showStickyNotesCommand = new CommandHandler(
                    () => ExecuteShowStickyNotesCommand(),
                    () => !IsOfflineModeActive && IsStickyNotesEnabled
                        && !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive
                        && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive
                    ));
            }
        }

        private void ExecuteShowStickyNotesCommand()
        {
            // Starts a packaged app through the shell apps folder moniker using Process.Start.
            // Failures here are not caught.
            Process.Start("shell:appsFolder\\Microsoft.MicrosoftStickyNotes_8wekyb3d8bbwe!App");
        }

        public ICommand DisableConnectedRoutesCommand
        {
            get
            {
                // Disabling uses the same guards as enabling, minus the profile check.
                return disableConnectedRoutesCommand ?? (disableConnectedRoutesCommand = new CommandHandler(
                    () => ExecuteDisableConnectedRoutesCommand(),
                    () => IsConnectedRoutesEnabled && !IsQuickRoutingActive && !IsCurrentTrackValid
                        && !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive
                        && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive
                    ));
            }
        }

        private void ExecuteDisableConnectedRoutesCommand()
        {
            IsConnectedRoutesEnabled = false;

            // Redraws with the same arguments as when enabling, so the map reflects the cleared
            // flag.
            DisplayRouteOnMap(CurrentRoute, true, false);
        }

        public ICommand MergeRouteCommand
        {
            get
            {
                // Needs the Expert profile, a valid current route, no valid track and at least two
                // routes, because a merge needs a partner.
                return mergeRouteCommand ?? (mergeRouteCommand = new CommandHandler(
                    () => ExecuteMergeRouteCommand(),
                    () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert) && !IsCurrentTrackValid && IsCurrentRouteValid
                        && Routes.Count > 1
                        && !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive
                        && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive
                    ));
            }
        }

        private void ExecuteMergeRouteCommand()
        {
            // Nothing is merged here. The popup is given the current route and opened, and the
            // actual merge runs later through MergeRoutesInsert or MergeRoutesAppend.
            SelectRoutePopupViewModel.Route = CurrentRoute;
            SelectRoutePopupViewModel.IsOpen = true;
        }

        /// <summary>
        /// Produces a new route with routeB's points followed by routeA's, named "B+A". For
        /// example, A "North" (a1, a2) and B "South" (b1, b2) give "South+North" with b1, b2, a1,
        /// a2. Unlike the append variant, no hashtag merge is done.
        /// </summary>
        internal void MergeRoutesInsert(RouteViewModel routeA, RouteViewModel routeB)
        {
            // A missing partner shows the select-two-routes message instead of throwing.
            if (routeA == null || routeB == null)
            {
                Views.MessageDialog.Show(Parent, Properties.Resources.Message_SelectTwoRoutes);
                return;
            }

            // Both routes must be fully loaded before cloning. On failure the user has already
            // been informed, so the method just returns.
            if (!EnsureMergePartnersLoaded(routeA, routeB))
            {
                return;
            }

            try
            {
                // Both clones get the same Routes.Count argument, which is read before the merged
                // route is added.
                var routeClone1 = routeA.GetClone(Routes.Count);
                var routeClone2 = routeB.GetClone(Routes.Count);

                foreach (var routePoint in routeClone1.RoutePoints)
                {
                    routeClone2.RoutePoints.Add(routePoint);
                }

                routeClone2.Name = routeB.Name + '+' + routeA.Name;
                // The points are validated before the routing calculation is queued, so the queued
                // calculation works on the checked point list.
                routeClone2.ValidateRoutePoints();
                Routing.RoutingManager.Current.CalculateRouteQueued(routeClone2,true);

                // The merged route is added as a new entry, and the source routes stay in Routes.
                AddRouteToRoutes(routeClone2);

                // Makes the merged route current before drawing it.
                CurrentRoute = routeClone2;

                DisplayRouteOnMap(CurrentRoute, true, false);
            }
            catch (Exception ex)
            {
                // Any failure during cloning, validation, queueing or adding ends up in this error
                // box.
                MessageBoxEx.Show(Parent, "Merging the routes failed: " + ex.Message, new object[]
                {
                    Properties.Resources.Text_Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand
                });
            }
        }

        private bool EnsureMergePartnersLoaded(RouteViewModel routeA, RouteViewModel routeB)
        {
            // Returns true straight away when both partners load. Otherwise the failing route's
            // name is passed to ReportFailedHydration.
            if (AreMergePartnersLoadable(routeA, routeB, out string nichtLadbarerName))
            {
                return true;
            }

            ReportFailedHydration(nichtLadbarerName);
            return false;
        }

        /// <summary>
        /// Stellt sicher, dass beide Routen vor dem Mergen vollstaendig nachgeladen sind.
        /// Liefert im Fehlerfall den Namen der nicht ladbaren Route, sonst null.
        /// </summary>
        internal static bool AreMergePartnersLoadable(RouteViewModel routeA, RouteViewModel routeB, out string nichtLadbarerName)
        {
            // Cleared first so that a successful return leaves the out value null.
            nichtLadbarerName = null;

            // Checks routeA before routeB and stops at the first failure, so if routeA fails,
            // routeB is never hydrated.
            foreach (var candidate in new[] { routeA, routeB })
            {
                if (candidate == null || !candidate.EnsureHydrated())
                {
                    // A null candidate yields an empty string as the name, while a route that
                    // fails to hydrate yields its own Name.
                    nichtLadbarerName = candidate != null ? candidate.Name : string.Empty;
                    // The trace entry records the failing name and the route's source file path.
                    // The null-conditional access keeps this line working for a null candidate.
                    System.Diagnostics.Trace.WriteLine(
                        $"MainViewModel.AreMergePartnersLoadable: '{nichtLadbarerName}' liess sich nicht nachladen: {candidate?.GpxSourceFilePath}",
                        "Error");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Mirror of MergeRoutesInsert: routeA's points come first, then routeB's, and the result
        /// is named "A+B". With "North" and "South" that gives "North+South" with a1, a2, b1, b2.
        /// </summary>
        internal void MergeRoutesAppend(RouteViewModel routeA, RouteViewModel routeB)
        {
            if (routeA == null || routeB == null)
            {
                Views.MessageDialog.Show(Parent, Properties.Resources.Message_SelectTwoRoutes);
                return;
            }

            if (!EnsureMergePartnersLoaded(routeA, routeB))
            {
                return;
            }

            try
            {
                var routeClone1 = routeA.GetClone(Routes.Count);
                var routeClone2 = routeB.GetClone(Routes.Count);

                // The loop reads routeClone2's points and adds them to routeClone1's collection.
                foreach (var routePoint in routeClone2.RoutePoints)
                {
                    routeClone1.RoutePoints.Add(routePoint);
                }

                routeClone1.Name = routeA.Name + '+' + routeB.Name;
                routeClone1.ValidateRoutePoints();
                Routing.RoutingManager.Current.CalculateRouteQueued(routeClone1,true);

                // Joins both hashtag strings with a space and parses the result into a single set.
                var hashTags = StringExtensions.ParseHashTags(routeClone1.HashTags + " " + routeClone2.HashTags);

                // The combined set is written back only when the parsed set is non-null and the
                // first clone already has hashtags. If routeA had none, routeB's tags are not
                // carried over.
                if (hashTags != null && routeClone1.HasHashTags)
                {
                    routeClone1.HashTags = hashTags.GetHashTagsString();
                }

                // As with insert, the new route is added and made current, and the source routes
                // are left in Routes.
                AddRouteToRoutes(routeClone1);

                CurrentRoute = routeClone1;
               
                DisplayRouteOnMap(CurrentRoute, true, false);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(Parent, "Merging the routes failed: " + ex.Message, new object[]
                {
                    Properties.Resources.Text_Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand
                });
            }
        }

        public ICommand ClipPointsCommand
        {
            get
            {
                // Enabled only while a valid track is current and no valid route is.
                return clipPointsCommand ?? (clipPointsCommand = new CommandHandler(
                    () => ExecuteClipPointsCommand(),
                    () => IsCurrentTrackValid && !IsCurrentRouteValid
                        && !IsSharingActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive
                        && !AnalysisViewModel.IsAnalysisActive && !SettingsViewModel.IsSettingsViewActive
                    ));
            }
        }
    }

}
