/*
 * Handles the database-related messages of the main view model: opening, editing and previewing
 * tracks, routes and points of interest (POIs), converting tracks to routes and routes to tracks,
 * and choosing how routes are inserted when their names already exist. Each handler turns a
 * database record's attachment into a file path with DatabaseFileHelper and skips records whose
 * file is missing. It then reads the GPX file through GpxHelper, and either adds the result to the
 * shared Tracks, Routes or POIs collections or builds a separate preview list for the map.
 * Handlers share CurrentTrack, the two editor visibility flags, the selection state and the Map,
 * and most of them hide the editors first. Failures are caught and shown through MessageBoxEx, or
 * only traced, so a failed message never propagates to the sender.
 */
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Routing;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    public partial class MainViewModel
    {
        #region AddRoutesToDatabase

        /// <summary>
        /// Returns a plain Insert action with no extra data unless at least one incoming route name
        /// already exists in DB.Routes. In that case the AddRoutesToDatabaseView dialog decides the
        /// action. Example: routes named "A" and "B" against a database holding "B" shows the
        /// dialog, while null, empty or non-colliding input inserts directly.
        /// </summary>
        public AddRouteToDatabaseAction GetAddRoutesToDatabaseAction(IEnumerable<RouteViewModel> routes)
        {
            try
            {
                if (routes != null && routes.Any())
                {
                    var routeNames = routes.Select(r => r.Name).ToList();
                    // Matching is by name only, with the list's default string equality, so names
                    // differing only in case do not count as a collision.
                    if (DB.Routes.Any(r => routeNames.Contains(r.Name)))
                    {
                        return AddRoutesToDatabaseView.Show(Parent);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed lookup is only traced, and execution falls through to the default
                // Insert result below.
                Trace.WriteLine($"{nameof(MainViewModel)}Database.{nameof(GetAddRoutesToDatabaseAction)} failed: {ex}", "Error");
            }

            // Default result for null or empty input, no name collision, or an exception during
            // the check.
            return new AddRouteToDatabaseAction(AddItemToDatabaseActionEnum.Insert, null);
        }

        #endregion AddRoutesToDatabase

        #region OpenTracksFromDatabase

        /// <summary>
        /// Hides the route editor, loads the track into Tracks if needed, then rebuilds
        /// CurrentTrack. The load catches its own exceptions, so this async void handler does not
        /// surface them.
        /// </summary>
        private async void OnOpenTrackFromDatabase(OpenTrackFromDatabaseMessage message)
        {
            if (IsRouteEditorVisible)
            {
                IsRouteEditorVisible = false;
            }

            await OpenTrackFromDatabaseCore(message.Track);
            // Replaces the single-track CurrentTrack set inside OpenTrackFromDatabaseCore with one
            // built from every track that is currently selected.
            CurrentTrack = new CurrentTrackViewModel(Tracks.Where(t => t.IsSelected).ToList());
            if (IsTrackEditorVisible)
            {
                IsTrackEditorVisible = true;
            }
        }


        /// <summary>
        /// Edit variant of opening a track: the route editor is hidden before loading, and the
        /// track editor is shown afterwards if it is not already visible.
        /// </summary>
        private async void OnEditTrackFromDatabase(EditTrackFromDatabaseMessage message)
        {
            if (IsRouteEditorVisible)
            {
                IsRouteEditorVisible = false;
            }

            await OpenTrackFromDatabaseCore(message.Track);
            CurrentTrack = new CurrentTrackViewModel(Tracks.Where(t => t.IsSelected).ToList());
            if (!IsTrackEditorVisible)
            {
                IsTrackEditorVisible = true;
            }
        }

        /// <summary>
        /// async void entry point for the message; all error handling lives in the awaited core
        /// method.
        /// </summary>
        private async void OnPreViewTrackFromDatabase(PreViewTracksFromDatabaseMessage message)
        {
            await OnPreViewTracksFromDatabaseCoreAsync(message.Tracks);
        }

        /// <summary>
        /// Shows database tracks as a temporary preview without adding them to Tracks. Each track's
        /// GPX file is read into a local list, and the whole list is drawn once at the end.
        /// </summary>
        private async Task OnPreViewTracksFromDatabaseCoreAsync(List<Track> tracks)
        {
            try
            {
                // The wait cursor is restored in the finally block, even when reading throws.
                Mouse.OverrideCursor = Cursors.Wait;
                if (IsRouteEditorVisible)
                {
                    IsRouteEditorVisible = false;
                }

                if (IsTrackEditorVisible)
                {
                    IsTrackEditorVisible = false;
                }

                // The map is initialised and awaited before any file is read, so the preview is
                // drawn on a prepared map.
                await InitMap(false);
                var previewList = new List<TrackViewModel>();
                foreach (var track in tracks)
                {
                    // Honours a cancellation request on the current progress manager by stopping
                    // the loop; tracks collected so far are still displayed.
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        break;
                    }

                    // Records whose resolved file does not exist are skipped silently, with no
                    // warning.
                    var trackFile = DatabaseFileHelper.ResolveTrackFile(track.Attachment);
                    if (File.Exists(trackFile))
                    {
                        // Selection and CurrentTrack are cleared for every existing file, before
                        // its read, so nothing stays selected during a preview.
                        CurrentTrack = null;
                        TrackViewModel.ClearSelection(Tracks);
                        RouteViewModel.ClearSelection(Routes);
                        var trackViewModels = await GpxHelper.ReadTracksFromGpxFileAsync(trackFile);
                        if (trackViewModels != null && trackViewModels.Any())
                        {
                            previewList.AddRange(trackViewModels);
                            // Skips the warning below; the warning is reached only when the file
                            // exists but yields no tracks.
                            continue; // Continue with the current track loading!
                        }

                        Trace.WriteLine($"{nameof(MainViewModel)}Database.OnPreViewTracksFromDatabaseCore: Track is not valid: {track?.GUID}-{track?.Name}", "Warning");
                    }
                }

                if (previewList.Any())
                {
                    // Drawing happens only when at least one track was read, so an all-missing
                    // batch leaves the freshly initialised map empty.
                    DisplayTracksPreviewOnMap(previewList, 100, true);
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show($"Loading the track failed: {ex.Message}", new object[] { Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Previews already-built track view models, so no file access is involved. Editors are
        /// hidden and selections cleared first.
        /// </summary>
        internal void PreviewTracks(List<TrackViewModel> trackViewModels)
        {
            try
            {
                if (IsRouteEditorVisible)
                {
                    IsRouteEditorVisible = false;
                }

                if (IsTrackEditorVisible)
                {
                    IsTrackEditorVisible = false;
                }

                TrackViewModel.ClearSelection(Tracks);
                RouteViewModel.ClearSelection(Routes);
                // InitMap is started without awaiting it, so drawing below may run while
                // initialisation is still in progress. Its failure is only traced, not shown to
                // the user.
                InitMap(false).FireAndForgetSafe(ex => { Trace.WriteLine($"{nameof(InitMap)} failed: {ex}", "Error"); });
                DisplayTracksPreviewOnMap(trackViewModels, 100, true);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show($"{Properties.Resources.Error_AnErrorOccured} {ex.Message}", new object[] { Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
        }

        /// <summary>
        /// Single-route counterpart of PreviewTracks, with the same fire-and-forget map
        /// initialisation and error display.
        /// </summary>
        internal void PreviewRoutes(RouteViewModel routeViewModel)
        {
            try
            {
                if (IsRouteEditorVisible)
                {
                    IsRouteEditorVisible = false;
                }

                if (IsTrackEditorVisible)
                {
                    IsTrackEditorVisible = false;
                }

                TrackViewModel.ClearSelection(Tracks);
                RouteViewModel.ClearSelection(Routes);
                InitMap(false).FireAndForgetSafe(ex => { Trace.WriteLine($"{nameof(InitMap)} failed: {ex}", "Error"); });
                DisplayRoutePreviewOnMap(routeViewModel, 100, true);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show($"{Properties.Resources.Error_AnErrorOccured} {ex.Message}", new object[] { Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
        }

        /// <summary>
        /// Ensures the database track is loaded into Tracks, finds its view model, and makes it the
        /// CurrentTrack, copying its hash tags and reconciling the hash tag filter.
        /// </summary>
        private async Task OpenTrackFromDatabaseCore(Track track)
        {
            try
            {
                // Snapshot taken before any read; comparing it with the GUIDs after the read is
                // what identifies the track that this read added.
                List<string> trackGUIDsBeforeRead = Tracks.Select(r => r.GUID).ToList();
                // A track already present with the same Identifier is not read again; it is only
                // located and selected below.
                if (!Tracks.Any(t => t.Identifier == track.Identifier))
                {
                    // The first attempt uses the file named after the GUID, ignoring the stored
                    // attachment value.
                    var trackFile = DatabaseFileHelper.ResolveTrackFile($"{track.GUID}.gpx");
                    if (!File.Exists(trackFile)) // Fallback: Use GUID to find the track!
                    {
                        // Fallback: takes the first enumerated track file whose path contains the
                        // GUID, and rewrites the record's Attachment to point at that file.
                        var trackFiles = DatabaseFileHelper.EnumerateFiles(DatabaseFileKind.Track, true);
                        if (trackFiles.Any(f => f.Contains(track.GUID)))
                        {
                            trackFile = trackFiles.FirstOrDefault(f => f.Contains(track.GUID));
                            track.Attachment = DatabaseFileHelper.ToAttachmentValue(trackFile);
                        }
                    }

                    // If neither lookup found a file, nothing is read and the Identifier lookup
                    // below decides whether a track is selected.
                    if (File.Exists(trackFile))
                    {
                        // Copy the file to the cache path!
                        var cachedFilePath = Path.Combine(CachedFileHelper.GetCachePath(), $"{track.GUID}.gpx");
                        // A copy named after the GUID is written to the cache folder, overwriting
                        // any earlier copy, before the original file is read.
                        File.Copy(trackFile, cachedFilePath, true);

                        await Task.WhenAll(new Task[] { ReadAdditionalGpxFilesCoreAsync(new[] { trackFile }, GpxDataTypeEnum.Track) });
                    }
                }

                // Identifiers are refreshed on all tracks before the Identifier fallback lookup
                // relies on them.
                TrackViewModel.UpdateIdentifiers(Tracks.ToList());
                var trackGUIDsAfterRead = Tracks.Select(r => r.GUID).ToList();
                TrackViewModel trackViewModel = null;
                // Example: before {a,b} and after {a,b,c} gives {c}, which is picked. If exactly
                // one track exists afterwards, it is picked even if it was already loaded. Two new
                // tracks, or none, fall through to the Identifier match.
                IEnumerable<string> newRouteGUIDs = trackGUIDsAfterRead.Count == 1 ? trackGUIDsAfterRead : trackGUIDsAfterRead.Except(trackGUIDsBeforeRead).ToList();
                if (newRouteGUIDs != null && newRouteGUIDs.Count() == 1)
                {
                    // First cannot fail here, because the GUID was taken from Tracks itself.
                    trackViewModel = Tracks.First(r => r.GUID == newRouteGUIDs.First());
                }
                else
                {
                    // May yield null, in which case no selection, colour or filter change happens.
                    trackViewModel = Tracks.FirstOrDefault(t => t.Identifier == track.Identifier);
                }

                if (trackViewModel != null)
                {
                    // Update selection!
                    trackViewModel.Color = ColorHelper.GetColor(trackViewModel.SortingId);
                    // Hash tags come from the database record, so the filter check below works on
                    // the stored tags.
                    trackViewModel.HashTags = track.HashTags;
                    TrackViewModel.ClearSelection(Tracks);
                    CurrentTrack = new CurrentTrackViewModel(trackViewModel);
                    // A null match result counts as a mismatch as well, because of the != true
                    // comparison. Either way the filter is cleared.
                    if (IsHashTagFilterActive && HashTagFilter.IsHashTagMatch(CurrentTrack.HashTags) != true)
                    {
                        // Active filter doesn't match. We need to disable it, otherwise we cannot display the route!
                        HashTagFilter = null;
                    }
                    else
                    {
                        OnPropertyChanged(nameof(HashTagFilter)); // Also update the hash tags in the filter box!
                    }

                    OnPropertyChanged(nameof(SelectedTrackSorting)); // Update the sorting id fied in the UI!
                }
            }
            catch (Exception ex)
            {
                // Load failures, including file copy errors, end here as a message box; the
                // callers then continue rebuilding CurrentTrack.
                MessageBoxEx.Show($"Loading the track failed: {ex.Message}", new object[] { Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
        }

        #endregion OpenTracksFromDatabase

        #region OpenRoutesFromDatabase

        /// <summary>
        /// Loads the route synchronously, then hides the route editor, so the route is shown on the
        /// map rather than in the editor.
        /// </summary>
        private void OnOpenRouteFromDatabase(OpenRouteFromDatabaseMessage message)
        {
            OpenRouteFromDatabaseCore(message.Route);
            if (IsRouteEditorVisible)
            {
                IsRouteEditorVisible = false;
            }

            if (IsTrackEditorVisible)
            {
                IsTrackEditorVisible = true;
            }
        }

        /// <summary>
        /// Adds the POI to POIs and to the map only if no POI with the same GUID is loaded yet. The
        /// POI layer is made visible in every case where no exception is thrown.
        /// </summary>
        private void OnOpenPOIFromDatabase(OpenPOIFromDatabaseMessage message)
        {
            try
            {
                if (!POIs.Any(p => p.GUID == message.POI.GUID))
                {
                    if (!IsPOIsVisible)
                    {
                        IsPOIsVisible = true;
                    }

                    var poiViewModel = new PoiViewModel(message.POI);
                    POIs.Add(poiViewModel);

                    // A leftover pushpin for this GUID whose data context is a PushpinViewModel is
                    // removed, so a fresh pushpin is added below instead of a stale one remaining.
                    if (Map.Children.OfType<Microsoft.Maps.MapControl.WPF.Pushpin>().Any(p => p.DataContext is PushpinViewModel && ((PushpinViewModel)p.DataContext).GUID == message.POI.GUID))
                    {
                        // HACK: The center map will be delayed using a huge timeout. Therefore, we need to update an existing POI and not just hide it and re-add it!
                        var poiPushpin = Map.Children.OfType<Microsoft.Maps.MapControl.WPF.Pushpin>().FirstOrDefault(p => p.DataContext is PushpinViewModel && ((PushpinViewModel)p.DataContext).GUID == message.POI.GUID);
                        if (poiPushpin != null)
                        {
                            Map.Children.Remove(poiPushpin);
                        }
                    }

                    // This check is broader, matching any IInfoProvider data context, so a pushpin
                    // of another kind with this GUID prevents adding and centring.
                    if (!Map.Children.OfType<Microsoft.Maps.MapControl.WPF.Pushpin>().Any(p => p.DataContext is DorsaTia.Contracts.IInfoProvider && ((DorsaTia.Contracts.IInfoProvider)p.DataContext).GUID == message.POI.GUID))
                    {
                        Map.TryAddPushPin(poiViewModel.Pushpin);
                        if (message.CenterMap)
                        {
                            Map.Center = poiViewModel.Location;
                        }
                    }
                }

                // Also runs when the POI was already loaded, so reopening it brings a hidden POI
                // layer back.
                IsPOIsVisible = true; // Display the POI on the map!
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show($"Loading the POI failed: {ex.Message}", new object[] { Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
        }

        /// <summary>
        /// The track editor is hidden before the route loads, and the route editor is shown
        /// afterwards.
        /// </summary>
        private void OnEditRouteFromDatabase(EditRouteFromDatabaseMessage message)
        {
            if (IsTrackEditorVisible)
            {
                IsTrackEditorVisible = false;
            }

            OpenRouteFromDatabaseCore(message.Route);
            if (!IsRouteEditorVisible)
            {
                IsRouteEditorVisible = true;
            }
        }

        private void OnPreViewRoutesFromDatabase(PreViewRoutesFromDatabaseMessage message)
        {
            OnPreViewRoutesFromDatabaseCore(message.Routes);
        }

        /// <summary>
        /// async void: errors inside are reported here by message box, because the caller cannot
        /// observe them.
        /// </summary>
        private async void OnPreViewRoutesFromDatabaseCore(List<Route> routes)
        {
            try
            {
                // Null or empty input returns before touching editors or selection.
                if (routes == null || !routes.Any())
                {
                    return;
                }

                if (IsRouteEditorVisible)
                {
                    IsRouteEditorVisible = false;
                }

                if (IsTrackEditorVisible)
                {
                    IsTrackEditorVisible = false;
                }

                var previewRoutes = new List<RouteViewModel>();
                foreach (var route in routes)
                {
                    var routeFile = DatabaseFileHelper.ResolveRouteFile(route.Attachment);
                    if (File.Exists(routeFile))
                    {
                        CurrentTrack = null;
                        TrackViewModel.ClearSelection(Tracks);
                        RouteViewModel.ClearSelection(Routes);

                        // The previous suspension flag is saved and restored in finally, so an
                        // outer suspension that is already active is kept rather than cleared.
                        var isPropertyChangedSuspended = IsPropertyChangedSuspended;
                        try
                        {
                            Mouse.OverrideCursor = Cursors.Wait;
                            // Property change notifications are suspended while the GPX file is
                            // parsed.
                            IsPropertyChangedSuspended = true;
                            var routeViewModels = await GpxHelper.ReadRoutesFromGpxFileAsync(routeFile);
                            if (routeViewModels != null && routeViewModels.Any())
                            {
                                previewRoutes.AddRange(routeViewModels);
                                // continue still runs the finally block, so the flag and cursor
                                // are restored for every route.
                                continue; // Continue with the current route loading!
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine($"{nameof(GpxHelper)}.ReadRoutesFromGpxFile failed: {ex}", "Error");
                            // Rethrowing abandons the remaining routes; the outer catch shows the
                            // error and nothing is previewed.
                            throw;
                        }
                        finally
                        {
                            IsPropertyChangedSuspended = isPropertyChangedSuspended;
                            Mouse.OverrideCursor = Cursors.Arrow;
                        }
                    }
                }

                if (previewRoutes.Any())
                {
                    // Preview routes are passed to the map only; they are not added to Routes.
                    PreviewRoutesOnMap(previewRoutes);
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show($"Loading the route failed: {ex.Message}", new object[] { Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
        }

        /// <summary>
        /// Builds preview POIs for the map without adding them to POIs. Each POI is read from its
        /// archive when possible, otherwise built from the bare database record.
        /// </summary>
        private void OnViewPOIFromDatabase(ViewPOIsFromDatabaseMessage message)
        {
            try
            {
                var previewList = new List<PoiViewModel>();
                foreach (var poi in message.POIs)
                {
                    var poiViewModel = PoiViewModel.ReadPoiFromArchive(poi);
                    if (poiViewModel != null)
                    {
                        // Both branches flag the item as a preview, so the map can tell it apart
                        // from loaded POIs.
                        poiViewModel.IsPreviewItem = true;
                        previewList.Add(poiViewModel);
                    }
                    else
                    {
                        poiViewModel = new PoiViewModel(poi);
                        poiViewModel.IsPreviewItem = true;
                        previewList.Add(poiViewModel);
                    }
                }

                DisplayPOIsOnMap(previewList, true);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show($"Loading the POIs failed: {ex.Message}", new object[] { Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
        }

        #endregion OpenRoutesFromDatabase

        #region TrackAndRouteConverter

        /// <summary>
        /// Converts each database track's GPX content into routes added to Routes, reports progress
        /// per track, and then selects and displays only the first route produced.
        /// </summary>
        private async void OnConvertTrackFromDatabase(ConvertTrackFromDatabaseMessage message)
        {
            try
            {
                if (message.Tracks == null || message.Tracks.Count == 0)
                {
                    return;
                }

                // The progress range is the number of tracks, and the method name is used as the
                // key for reporting and closing.
                ProgressInfoManager.Current.Open(Parent, 0, message.Tracks.Count, 0, Properties.Resources.Progress_ExportTrackAndRoutesStarted, true, nameof(OnConvertTrackFromDatabase));
                RouteViewModel firstConvertedRoute = null;
                var index = 1;
                foreach (var track in message.Tracks)
                {
                    // The counter advances for every track, including those whose file is missing.
                    // Example: with five tracks the second report reads "name 2/5".
                    ProgressInfoManager.Current.ReportProgress($"{track.Name} {index++}/{message.Tracks.Count}", nameof(OnConvertTrackFromDatabase));
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        // Returning here still runs the finally block, which closes the progress.
                        // Routes converted before cancellation stay in Routes but are not
                        // selected.
                        return;
                    }

                    var trackFile = DatabaseFileHelper.ResolveTrackFile(track.Attachment);
                    if (File.Exists(trackFile))
                    {
                        CurrentTrack = null;
                        var trackViewModels = await GpxHelper.ReadTracksFromGpxFileAsync(trackFile);
                        if (trackViewModels != null && trackViewModels.Count > 0)
                        {
                            foreach (var trackViewModel in trackViewModels)
                            {
                                // Sync the HashTags between Track and Route, otherwise the hash tag filter would not work as expected!
                                trackViewModel.HashTags = track.HashTags;

                                // From here, we have the original format of the track!
                                var route = RoutingHelper.ConvertTrackToRoute(trackViewModel, Routes.Count, Properties.Settings.Default.TrackConversionWayPointNumber);
                                // Only the first route produced across all tracks is remembered
                                // for selection.
                                if (firstConvertedRoute == null)
                                {
                                    firstConvertedRoute = route;
                                }

                                Routes.Add(route);
                            }
                        }
                    }
                }

                // Selection is cleared and just this one route is selected and drawn; other
                // converted routes remain unselected.
                if (firstConvertedRoute != null)
                {
                    RouteViewModel.ClearSelection(Routes);
                    firstConvertedRoute.IsSelected = true;
                    DisplayRouteOnMap(firstConvertedRoute, true, false);
                }

                // Both editors are hidden once conversion finishes, so the map shows the drawn
                // result.
                if (IsRouteEditorVisible)
                {
                    IsRouteEditorVisible = false;
                }

                if (IsTrackEditorVisible)
                {
                    IsTrackEditorVisible = false;
                }
            }
            catch (Exception ex)
            {
                ProgressInfoManager.Current.Close(false, nameof(OnConvertTrackFromDatabase));
                MessageBoxEx.Show($"Converting the track failed: {ex.Message}", new object[] { Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(OnConvertTrackFromDatabase));
            }
        }

        /// <summary>
        /// Converts each database route into tracks added to Tracks, calculating route segments
        /// first when points lack them, and then selects and displays the first track produced.
        /// </summary>
        private async void OnConvertRouteFromDatabase(ConvertRouteFromDatabaseMessage message)
        {
            try
            {
                if (message.Routes == null || message.Routes.Count == 0)
                {
                    return;
                }

                // The wait cursor is restored in the finally block on every exit path.
                Mouse.OverrideCursor = Cursors.Wait;
                ProgressInfoManager.Current.Open(Parent, 0, message.Routes.Count, 0, Properties.Resources.Progress_ExportTrackAndRoutesStarted, true, nameof(OnConvertRouteFromDatabase));
                TrackViewModel firstConvertedTrack = null;
                var index = 1;
                foreach (var route in message.Routes)
                {
                    var routeFile = DatabaseFileHelper.ResolveRouteFile(route.Attachment);
                    if (File.Exists(routeFile))
                    {
                        // Progress is reported only for routes whose file exists, so missing files
                        // leave gaps. Example: three routes with the second missing report "A 1/3"
                        // and "C 2/3".
                        ProgressInfoManager.Current.ReportProgress($"{route.Name} {index++}/{message.Routes.Count}", nameof(OnConvertRouteFromDatabase));
                        if (ProgressInfoManager.Current.IsCancellationRequested)
                        {
                            return;
                        }

                        CurrentTrack = null;
                        var routeViewModels = await GpxHelper.ReadRoutesFromGpxFileAsync(routeFile);
                        if (routeViewModels != null && routeViewModels.Count > 0)
                        {
                            foreach (var routeViewModel in routeViewModels)
                            {
                                // Sync the HashTags between Track and Route, otherwise the hash tag filter would not work as expected!
                                routeViewModel.HashTags = route.HashTags;

                                // From here, we need to have the extended format of the route, therefore the route need to be calculated ...
                                if (routeViewModel.RoutePoints.Any(p => p.CalculatedRoutes == null || p.CalculatedRoutes.Count == 0))
                                {
                                    RoutingManager.Current.CalculateRouteQueued(routeViewModel, false);
                                }

                                var track = await RoutingHelper.ConvertRouteToTrackAsync(routeViewModel);
                                // The colour index is the track count before this track is added,
                                // so each added track gets the next index.
                                track.Color = ColorHelper.GetColor(Tracks.Count);
                                if (firstConvertedTrack == null)
                                {
                                    firstConvertedTrack = track;
                                }

                                // Selection is cleared and the new track is added unselected; the
                                // single selection is applied after each route.
                                TrackViewModel.ClearSelection(Tracks);
                                track.IsSelected = false;
                                Tracks.Add(track);
                            }
                        }
                    }

                    // This block runs once per route inside the loop, so the first converted track
                    // is reselected and redrawn after every later route as well.
                    if (firstConvertedTrack != null)
                    {
                        firstConvertedTrack.IsSelected = true;
                        CurrentTrack = new CurrentTrackViewModel(firstConvertedTrack);
                        DisplayTrackOnMap(CurrentTrack, true, false);
                    }

                    if (IsRouteEditorVisible)
                    {
                        IsRouteEditorVisible = false;
                    }

                    if (IsTrackEditorVisible)
                    {
                        IsTrackEditorVisible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ProgressInfoManager.Current.Close(false, nameof(OnConvertRouteFromDatabase));
                MessageBoxEx.Show($"Converting the route failed: {ex.Message}", new object[] { Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand });
            }
            finally
            {
                // Progress is closed and the cursor restored on normal completion, on cancellation
                // and after an error.
                ProgressInfoManager.Current.Close(false, nameof(OnConvertRouteFromDatabase));
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        #endregion TrackAndRouteConverter
    }
}
