/*
 * Handles messenger notifications for the main view model and drives the animated video export.
 * The message handlers save dirty cached tracks and routes when the current selection changes.
 * They also react to dropped files, clipboard coordinates, hashtags, photo POI navigation and
 * settings requests, and mostly trace failures rather than rethrow them.
 * ExecuteRenderVideoCommandCore checks readiness and ffmpeg, shows the options dialog, then awaits
 * RenderAnimatedTrackWorker on a pool thread, which draws the track step by step and captures
 * frames through the dispatcher into a VideoHelper. Only after the worker finishes is the helper
 * asked to encode, and a finally block restores the layout and redraws the track or route.
 */
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Properties;
using Location = Microsoft.Maps.MapControl.WPF.Location;

namespace DorsaTia.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {
        #region Messages
        /// <summary>
        /// Runs before the current track is replaced and does its work only while auto-save is
        /// enabled. Cached flags are refreshed on both tracks first, because the export test below
        /// relies on IsCachedTrack being current. A failure is traced instead of reaching the
        /// sender.
        /// </summary>
        private void OnCurrentTrackChanging(CurrentTrackChangingMessage message)
        {
            try
            {
                if (this.IsAutoSaveChangesEnabled)
                {
                    if (message.OldTrack != null && message.OldTrack.TrackViewModels?.Any() == true)
                    {
                        message.OldTrack.TrackViewModels.ToList().ForEach(_ => _.UpdateIsCachedTrack());
                    }
                    if (message.NewTrack != null && message.NewTrack.TrackViewModels?.Any() == true)
                    {
                        message.NewTrack.TrackViewModels.ToList().ForEach(_ => _.UpdateIsCachedTrack());
                    }

                    // Track changed, has cachedTrack as one of the tracks and is dirty => export.
                    if (message.OldTrack?.TrackViewModels?.Any(_ => _.IsCachedTrack) == true && message.OldTrack?.TrackViewModels?.Any(_ => _.IsDirty) == true)
                    {
                        // The outer test only asks whether some view model is cached and some is
                        // dirty. This filter narrows to those that are both, so a cached clean one
                        // plus a dirty uncached one export nothing.
                        foreach (var track in message.OldTrack.TrackViewModels.Where(_ => _.IsCachedTrack == true && _.IsDirty == true).ToList())
                        {
                            // A cached track without a file path gets a fresh cache path first, so
                            // ExportTrackToCache has a target to write.
                            if (string.IsNullOrEmpty(track.GpxSourceFilePath))
                            {
                                track.GpxSourceFilePath = CachedFileHelper.GetCachedTrackFilePath();
                            }

                            GpxHelper.ExportTrackToCache(track);
                        }
                    }

                    if (message.NewTrack != null && message.NewTrack.TrackViewModels?.Any() == true)
                    {
                        // The incoming track starts clean, so its dirty state reflects only edits
                        // made after it became current.
                        message.NewTrack.TrackViewModels.ToList().ForEach(_ => _.IsDirty = false);
                    }

                    // The last-loaded list is saved on every switch, including when nothing was
                    // exported.
                    LastLoadedManager.SaveLastLoadedTracksAndRoutes(this);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("MainViewModel.OnCurrentTrackChanging failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Route counterpart of OnCurrentTrackChanging. It is not gated by IsAutoSaveChangesEnabled
        /// and handles one route object instead of a list of view models.
        /// </summary>
        private void OnCurrentRouteChanging(CurrentRouteChangingMessage message)
        {
            try
            {
                // Update cached/cache entry/route property.
                message.OldRoute?.UpdateIsCachedRoute();
                message.NewRoute?.UpdateIsCachedRoute();

                // Write current route into cache, if it is dirty.
                if (message.OldRoute != null && message.OldRoute.IsCachedRoute && message.OldRoute.IsDirty)
                {
                    // A cached route without a path gets a new cache route path before export.
                    if (string.IsNullOrEmpty(message.OldRoute.GpxSourceFilePath))
                    {
                        message.OldRoute.GpxSourceFilePath = CachedFileHelper.GetCachedRouteFilePath();
                    }
                    GpxHelper.ExportRouteToCache(message.OldRoute);
                }

                if (message.NewRoute != null)
                {
                    // The new route starts clean, so later edits mark it dirty for the next
                    // switch.
                    message.NewRoute.IsDirty = false;
                }

                LastLoadedManager.SaveLastLoadedTracksAndRoutes(this);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("MainViewModel.OnCurrentRouteChanging failed: {0}", ex), "Error");
            }
        }

        private void OnCalculateSegmentComplete(CalculateSegmentCompleteMessage message)
        {
            // Only a route with warnings triggers a notification, and it is raised through the
            // Parent's dispatcher so the notification is built on that thread.
            if (message.Route.HasWarnings)
            {
                this.Parent.Dispatcher.Invoke(() =>
                {
                    this.ShowInteractionNotification(Properties.Resources.Text_Caution, Properties.Resources.Text_CalculateRouteCompleted, Properties.Resources.Text_CheckWarnings);
                });
            }
        }

        private void OnDisplayItineraryItems(DisplayItineraryItemsMessage message)
        {
            // A message with IsVisible false is ignored; nothing is closed here.
            if (message.IsVisible)
            {
                // Display Manager.
                ItineraryItemsManager.Current.Open(this, message.Route);
            }
        }

        private void OnToggleRangeMarker(ToggleRangeMarkerMessage message)
        {
            // Each message flips the flag, so two messages in a row restore the earlier state.
            this.IsRangeMarkerEnabled = !this.IsRangeMarkerEnabled;
        }

        private void OnDroppedFilesMessage(DroppedFilesMessage message)
        {
            // Dropped Files should get imported on drop.
            try
            {
                // Dropped .Msg Files.
                var msgFiles = message.Filenames;
                if (msgFiles != null && msgFiles.Any())
                {
                        // Only dropped names ending in .msg, compared case-insensitively, are
                        // passed on; other files are ignored, and if none match an empty array is
                        // passed.
                        ImportMsgFilesAsync(msgFiles.Where(f => f.ToLowerInvariant().EndsWith(".msg")).ToArray());
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("MainViewModel.OnDroppedFilesMessage failed: {0}", ex), "Error");
            }
        }

        private void OnManageHashTagsToRouteOrTrack(ManageHashTagsToRouteOrTrackMessage message)
        {
            // Manage HashTags to visible track or route.
            try
            {
                // The track command wins when both could run; the route command is tried only if
                // the track one cannot execute, and when neither can, nothing happens.
                if (this.ManageHashTagsTrackCommand.CanExecute(null))
                {
                    this.ManageHashTagsTrackCommand.Execute(null);
                }
                else if (this.ManageHashTagsRouteCommand.CanExecute(null))
                {
                    this.ManageHashTagsRouteCommand.Execute(null);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("MainViewModel.OnManageHashTagsToRouteOrTrack failed: {0}", ex), "Error");
            }
        }

        private void OnHashTagClicked(HashTagClickedMessage message)
        {
            // Clicks with other action types, or while HasHashTags is false, leave HashTagFilter
            // unchanged.
            if (this.HasHashTags && message.ActionType == Views.HashTagLinkView.ActionTypeEnum.FilterTracksAndRoutes)
            {
                this.HashTagFilter = message.HashTag;
            }
        }

        private void OnStartSharing(StartSharingMessage message)
        {
            this.ExecuteShareSelectedTrackOrRoute();
        }

        /// <summary>
        /// Last clipboard location that was turned into a POI; it stops the same coordinates from
        /// creating a second POI when matching text is copied again.
        /// </summary>
        private Location LastClipboadLocation { get; set; }

        /// <summary>
        /// Being async void, this handler is not awaited by the sender; the outer catch traces
        /// exceptions from any awaited step instead of letting them escape.
        /// </summary>
        public async void OnClipboardChanged(ClipboardChangedMessage message)
        {
            try
            {
                // Only text payloads are considered; the cast relies on the Text format carrying a
                // string.
                if (message.Data != null && message.Format == ClipboardFormat.Text)
                {
                    string text = (string)message.Data;

                    if (text.IsLocation())
                    {
                        // Zuerst Dezimale Werte prüfen.
                        if (text.IsLocationDecimal())
                        {
                            // Decimal text is parsed directly, without any lookup.
                            Location location = text.GetLocation();

                            // IsMatch against the previous location is the duplicate guard.
                            // LastClipboadLocation is set only after the POI was created, so if
                            // creation throws, copying the same text again retries.
                            if (this.LastClipboadLocation == null || !this.LastClipboadLocation.IsMatch(location))
                            {
                                await this.CreatePOIFromClipBoardLocation(location);
                                this.LastClipboadLocation = location;
                            }
                        }
                        else if (text.IsLocationRadian())
                        {
                            // Text recognised by IsLocationRadian is resolved asynchronously
                            // through TryFindLocation, then goes through the same duplicate check.
                            Location location = await text.TryFindLocation();

                            if (this.LastClipboadLocation == null || !this.LastClipboadLocation.IsMatch(location))
                            {
                                await this.CreatePOIFromClipBoardLocation(location);
                                this.LastClipboadLocation = location;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("MainViewModel.OnClipboardChanged failed: {0}", ex), "Error");
            }
        }

        public void OnOpenSettings(OpenSettingsMessage message)
        {
            // Without a message or section the settings view is shown. With a section it is shown
            // only if the settings view is not already active, so a request while it is open does
            // nothing.
            if (message == null || message.ActiveSection == null)
            {
                this.ShowSettings();
            }
            else if (!this.SettingsViewModel.IsSettingsViewActive)
            {
                this.ShowSettings();
            }
        }

        public void OnShowPhotoPOI(ShowPhotoPOIMessage message)
        {
            // Navigation steps through the POIs that have an attachment, starting from the POI
            // whose GUID the message carries; an unknown GUID ends the call with no change.
            PoiViewModel selectedPOI = this.POIs.FirstOrDefault(p => p.GUID == message.GUID);
            if (selectedPOI == null) { return; }

            if (message.Navigation == ShowPhotoPOIMessage.NavigationEnum.Previous)
            {
                // When GetPrevious returns null the last photo POI is used, so backward navigation
                // wraps around.
                PoiViewModel prevPOI = this.POIs.Where(p => !string.IsNullOrEmpty(p.Attachment)).GetPrevious(selectedPOI);
                if (prevPOI == null)
                {
                    prevPOI = this.POIs.Where(p => !string.IsNullOrEmpty(p.Attachment)).LastOrDefault();
                }

                if (prevPOI != null)
                {
                    // Small sends the POI to the info popup and Large to the photo popup; any
                    // other size updates neither, yet the map is still centered on it.
                    if (message.Size == ShowPhotoPOIMessage.SizeEnum.Small)
                    {
                        this.InfoPopupViewModel.DisplayInfos(prevPOI);
                    }
                    else if (message.Size == ShowPhotoPOIMessage.SizeEnum.Large)
                    {
                        this.PhotoPopupViewModel.DisplayInfos(prevPOI);
                    }
                    this.Map.Center = prevPOI.Location;
                }
            }
            else if (message.Navigation == ShowPhotoPOIMessage.NavigationEnum.Next)
            {
                // Forward counterpart: a null from GetNext falls back to the first photo POI. With
                // photo POIs A, B, C and C selected, Next shows A.
                PoiViewModel nextPOI = this.POIs.Where(p => !string.IsNullOrEmpty(p.Attachment)).GetNext(selectedPOI);
                if (nextPOI == null)
                {
                    nextPOI = this.POIs.Where(p => !string.IsNullOrEmpty(p.Attachment)).FirstOrDefault();
                }

                if (nextPOI != null)
                {
                    if (message.Size == ShowPhotoPOIMessage.SizeEnum.Small)
                    {
                        this.InfoPopupViewModel.DisplayInfos(nextPOI);
                    }
                    else if (message.Size == ShowPhotoPOIMessage.SizeEnum.Large)
                    {
                        this.PhotoPopupViewModel.DisplayInfos(nextPOI);
                    }
                    this.Map.Center = nextPOI.Location;
                }
            }
        }

        private void OnModifyStreetSideImage(ModifyPOIImageMessage message)
        {
            try
            {
                // Looks up the stored POI in the database rather than the view-model list, wraps
                // it in a new PoiViewModel to apply the image change, and redraws it; an unknown
                // GUID does nothing.
                POI pDataModel = this.DB.POIs.FirstOrDefault(p => p.GUID == message.GUID);
                if (pDataModel != null)
                {
                    PoiViewModel pViewModel = new PoiViewModel(pDataModel);
                    pViewModel.UpdatePOIImage(pDataModel, message);
                    this.Map.RefreshPOI(pViewModel);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("MainViewModel.OnModifyStreetSideImage failed: {0}", ex), "Error");
            }
        }

        #endregion // Messages

        #region ExecuteRenderVideoCommandCore
        /// <summary>
        /// Returns false when no render starts: no usable track or route, ffmpeg missing and not
        /// installed, the dialog not confirmed, or the call stopped a render already running. Early
        /// returns inside the outer try still pass through its finally block, which re-enables map
        /// controls and redraws the map. The final true is also reached after an exception was
        /// shown in a message box.
        /// </summary>
        private async Task<bool> ExecuteRenderVideoCommandCore()
        {
            try
            {
                // ReadyCheck.
                if (this.CurrentTrack == null || !this.CurrentTrack.IsValid)
                {
                    // A track is used when present and valid; otherwise a route is acceptable only
                    // if it has calculated points.
                    if (this.CurrentRoute == null || !this.CurrentRoute.HasCalculatedPoints)
                    {
                        return false;
                    }
                }

                // The map is locked and the elevation mapping, speed mapping and clicked point
                // info are cleared before capture; the finally block sets back only
                // IsMapControlsEnabled and IsRenderVideoActive here.
                this.IsMapControlsEnabled = false;
                this.IsMultiTrackInfoVisible = this.IsTrackColoringEnabled;
                this.IsElevationMappingActive = false;
                this.IsSpeedMappingActive = false;
                this.RouteInfo.ClickedRoutePointInfo = null;

                // Check for FFMPEG.exe existence
                if (!PathHelper.ExistsOnPath("ffmpeg.exe") && !System.IO.File.Exists(Path.Combine(PathHelper.GetFFMPEGFolder(), "ffmpeg.exe")))
                {
                    // ffmpeg is accepted from PATH or from the application's ffmpeg folder.
                    // Otherwise the user is offered an install, and declining or a failed install
                    // returns false.
                    if (MessageBoxEx.Show(Properties.Resources.Message_FFMPEGNotFoundInstall, Properties.Resources.Message_ComponentMissing, MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
                    {
                        if (!FFMPEGInstaller.TryInstallFFMPEG(this.Parent))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                // Already rendering?
                if (this.RenderAnimatedVideoTask != null && this.RenderAnimatedVideoTask.Status == TaskStatus.Running)
                {
                    // A second call while the worker runs acts as a stop: it cancels, waits for
                    // the worker to end, disposes the token source and returns false without
                    // starting a new render.
                    RenderAnimatedVideoCancellationTokenSource.Cancel();
                    try
                    {
                        await Task.WhenAll(this.RenderAnimatedVideoTask);
                    }
                    catch (OperationCanceledException e)
                    {
                        Trace.WriteLine("ExecuteRenderVideoCommand: OperationCanceledException catched.");
                    }
                    finally
                    {
                        RenderAnimatedVideoCancellationTokenSource.Dispose();
                    }
                    return false;
                }

                // Show VideoOptionsViewModel Dialog.
                if (this.CurrentTrack != null)
                {
                    bool? result = VideoOptionsViewModel.ShowDialog(this, CurrentTrack);
                    // The dialog must return true; null or false aborts the render.
                    if (!result.GetValueOrDefault())
                    {
                        return false;
                    }
                }
                else if (this.CurrentRoute != null)
                {
                    // A route lacking metrics or elevation data gets them computed before its
                    // options dialog opens.
                    if (!CurrentRoute.HasRouteMetrics || !CurrentRoute.HasElevationData)
                    {
                        await RouteHelper.CalculateRouteMetricsAsync(this.CurrentRoute, true);
                    }

                    bool? result = VideoOptionsViewModel.ShowDialog(this, CurrentRoute);
                    if (!result.GetValueOrDefault())
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }

                // Set IsRenderVideoActive flag;
                this.IsRenderVideoActive = true;

                // SetMapBoundsManually
                if (!Settings.Default.SetMapBoundsManually)
                {
                    // Unless bounds are set manually, the map is fitted to all points of the track
                    // or route. With manual bounds the worker instead skips points outside the
                    // visible area.
                    if (this.CurrentTrack != null)
                    {
                        this.SetMapBoundsToTrackOrRoute(this.CurrentTrack.TrackPoints, true);
                    }
                    else if (this.CurrentRoute != null)
                    {
                        this.SetMapBoundsToTrackOrRoute(this.CurrentRoute.CalculatedPoints.ToList(), true);
                    }
                    else
                    {
                        return false;
                    }
                }

                // A fresh token source is made for each render; the worker checks it after each
                // new distinct point.
                RenderAnimatedVideoCancellationTokenSource = new CancellationTokenSource();
                VideoHelper videoHelper = null;

                try
                {
                    videoHelper = new VideoHelper();

                    // Create Animated Images as long as it takes the video helper to create video.
                    if (this.CurrentTrack != null)
                    {
                        // The task is stored in RenderAnimatedVideoTask before being awaited, so a
                        // second call can find and cancel it. The await ends only after the worker
                        // has appended all frames, so encoding below starts after capture is
                        // complete.
                        await (this.RenderAnimatedVideoTask = Task.Run(() => { this.RenderAnimatedTrackWorker(videoHelper); }, this.RenderAnimatedVideoCancellationTokenSource.Token));
                    }
                    else if (this.currentRoute != null)
                    {
                        await (this.RenderAnimatedVideoTask = Task.Run(() => { this.RenderAnimatedRouteWorker(videoHelper); }, this.RenderAnimatedVideoCancellationTokenSource.Token));
                    }

                    // Sleep for 0.1 seconds to ensure that all tasks are started.
                    Thread.Sleep(100);

                    // Start Video creator.
                    videoHelper.RenderVideoAsync(this.Parent);

                    // Sleep for 0.1 seconds to ensure that video process would not be closed on restore
                    Thread.Sleep(100);
                }
                catch (OperationCanceledException e)
                {
                    // Cancellation rethrown by the worker lands here; it is logged as info and the
                    // method goes on to cleanup.
                    Trace.WriteLine("ExecuteRenderVideoCommand cancelled: " + e.Message, "Info");
                }
                finally
                {
                    // Close Progress info.
                    ProgressInfoManager.Current.Close(false, "ExecuteRenderVideoCommandCore");

                    this.RenderAnimatedVideoCancellationTokenSource.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Any other failure during setup or rendering is shown to the user in an error
                // box.
                MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Close Progress info.
                ProgressInfoManager.Current.Close(false, "ExecuteRenderVideoCommandCore");

                // Restore Layout.
                VideoOptionsViewModel.RestoreLayout(this);

                this.IsMapControlsEnabled = true;
                this.IsRenderVideoActive = false;
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new TaskFinishedMessage()); // Force Layout Refresh
                this.Cockpit.IsVisible = false;

                // The track or route is drawn again on the map after the animated lines and
                // pushpin were added during capture.
                if (CurrentTrack != null)
                {
                    this.DisplayTrackOnMap(this.CurrentTrack, false, false);
                }
                else if (this.CurrentRoute != null)
                {
                    this.DisplayRouteOnMap(this.CurrentRoute, false, false);
                }
            }
            return true;
        }

        private void ShowVideoPlayer()
        {
            // Opens the temporary video file named by VideoHelper in a modal player owned by
            // Parent.
            ModalVideoViewModel.ShowDialog(this.Parent, VideoHelper.VideoFilenameTemp);
        }

        /// <summary>
        /// Runs on a pool thread, so every touch of the map, cockpit or visual tree goes through a
        /// dispatcher Invoke, which blocks until the UI thread has run it. Each segment with more
        /// than one point is animated as its own polyline, frames of the map's parent grid go into
        /// videoHelper, and a still image is held at the end. Cancellation is rethrown; other
        /// failures are only traced, leaving already appended frames in the helper.
        /// </summary>
        private void RenderAnimatedTrackWorker(VideoHelper videoHelper)
        {
            try
            {
                this.Map.Dispatcher.Invoke(() =>
                {
                    // Every frame uses aerial imagery without labels.
                    this.Map.Mode = new AerialMode(false);
                });

                Pushpin currentPushPin = null;
                // The moving marker exists only when pushpins are enabled; otherwise null is
                // passed to UpdateAnimatedMap.
                if (this.IsPushpinsEnabled)
                {
                    this.Map.Dispatcher.Invoke(() =>
                    {
                        currentPushPin = new Pushpin();
                        currentPushPin.Template = this.Parent.FindResource("CurrentLocationPushpin") as ControlTemplate;
                        this.Map.Children.Add(currentPushPin);
                    });
                }

                this.Map.Dispatcher.Invoke(() =>
                {
                    this.Map.InvalidateRenderModeByText();
                });

                // Draw track on Map and create video screenshots.
                GpxTrackPoint lastTrackPoint = null;
                // totalDistance keeps growing across segments, so the cockpit shows the distance
                // for the whole track, not for one segment.
                double totalDistance = 0;
                int videoAnimationSkipFactor = Settings.Default.VideoAnimationSkipFactor;
                int videoAnimationSkipCount = 0;
                var trackPoints = new List<GpxTrackPoint>();

                // The captured width runs from the grid's left edge to the map's right side, the
                // grid width plus its horizontal offset, with the map's height. These sizes open
                // the helper and are measured again for every frame.
                Grid control = (Grid)this.Map.Parent;
                Vector controlOffset = VisualTreeHelper.GetOffset(control);
                int width = (int)(control.ActualWidth + controlOffset.X);
                int height = (int)(this.Map.ActualHeight);

                videoHelper.Open(this.Parent, this.CurrentTrack.DefaultName, width, height);

                // Mark last map image in order to append it at the end for a couple of seconds.
                System.Windows.Media.Imaging.BitmapSource mapImage = null;
                bool isFirstMapImage = true;

                this.Parent.Dispatcher.Invoke(() =>
                {
                    this.CreateAndShowCockpit(this.index);
                });

                // Segments with zero or one point are skipped, as they cannot form a line.
                IEnumerable<GpxTrackSegment> segments = this.CurrentTrack.Track.Segments.Where(s => s.TrackPoints.Count() > 1);
                foreach (var segment in segments)
                {
                    // The line color is read from the settings index for each segment.
                    Color lineColor = ColorHelper.GetColor(Settings.Default.VideoOptionsLineColorIndex);

                    // Clear track and reset last trackPoint.
                    lastTrackPoint = null;
                    trackPoints.Clear();
                    MapPolyline polyline = null;
                    this.Parent.Dispatcher.Invoke(() =>
                    {
                        polyline = this.NewTrackLine();
                        polyline.Stroke = new SolidColorBrush(lineColor);
                        polyline.StrokeThickness = Settings.Default.VideoOptionsLineThicknessValue;
                        this.Map.Children.Add(polyline);
                    });

                    GpxTrackPoint firstTrackPoint = segment.TrackPoints.First();
                    GpxTrackPoint lastSegmentTrackPoint = segment.TrackPoints.Last();

                    foreach (var trackPoint in segment.TrackPoints)
                    {
                        // With automatic bounds every point passes; with manual bounds only points
                        // whose location lies inside the current map rectangle are drawn.
                        if (!Settings.Default.SetMapBoundsManually || this.Map.BoundingRectangle.Intersects(trackPoint.GetLocation().GetLocationRect()))
                        {
                            //Remove existing POIs on change.
                            this.Parent.Dispatcher.Invoke(() =>
                            {
                                // POI items are removed from the map again before each processed
                                // point.
                                this.Map.RemoveItemsOfType<PoiViewModel>();
                            });

                            // Add Trackpoint if not previous Trackpoint.
                            if (lastTrackPoint == null || lastTrackPoint.Latitude != trackPoint.Latitude || lastTrackPoint.Longitude != trackPoint.Longitude)
                            {
                                // Add Trackpoint to segment.
                                if (lastTrackPoint != null)
                                {
                                    // Distance is added only between distinct consecutive points.
                                    // Repeated coordinates skip this whole block, so they neither
                                    // add distance nor count towards the skip factor.
                                    totalDistance += trackPoint.GetDistanceFrom(lastTrackPoint);
                                    this.Parent.Dispatcher.Invoke(() =>
                                    {
                                        this.Cockpit.UpdateValues(totalDistance, trackPoint.Speed, trackPoint.Elevation);
                                    });
                                }

                                trackPoints.Add(trackPoint);
                                videoAnimationSkipCount++;
                                // A frame is captured when the counter reaches
                                // VideoAnimationSkipFactor and always at a segment's first and
                                // last point. With factor 3: point 1 renders as first, points 2
                                // and 3 do not, and point 4 brings the count to 3 and renders. The
                                // counter carries over between segments, but each segment's first
                                // point forces a frame anyway.
                                if (videoAnimationSkipCount >= videoAnimationSkipFactor || trackPoint == firstTrackPoint || trackPoint == lastSegmentTrackPoint)
                                {
                                    // Reset VideoAnimationSkipCount.
                                    videoAnimationSkipCount = 0;
                                    this.Map.Dispatcher.Invoke(() =>
                                    {
                                        this.UpdateAnimatedMap(trackPoints, currentPushPin, totalDistance, lineColor, polyline);
                                    });
                                    // After drawing, the batch restarts with the current point, so
                                    // the next piece of line joins the one just drawn.
                                    trackPoints.Clear();
                                    trackPoints.Add(trackPoint);

                                    // Add Pause between animations.
                                    Thread.Sleep(35);
                                    // Sizes are read again on the UI thread right before capture,
                                    // and the area starts at the grid's vertical offset. A failed
                                    // capture is traced and skipped, so that frame is missing
                                    // while rendering goes on.
                                    control.Dispatcher.Invoke(() =>
                                    {
                                        try
                                        {
                                            control = (Grid)this.Map.Parent;
                                            width = (int)(control.ActualWidth + controlOffset.X);
                                            height = (int)(this.Map.ActualHeight);
                                            var area = new Int32Rect(0, (int)controlOffset.Y, width, height);
                                            mapImage = control.TakeScreenshot(area);
                                            videoHelper.AppendFrame(mapImage);
                                        }
                                        catch (Exception ex)
                                        {
                                            Trace.WriteLine("RenderAnimatedTrackWorker.DrawLocation failed: " + ex.GetAllMessages(), "Error");
                                        }
                                    });
                                }

                                // Return if Task is cancelled.
                                if (this.RenderAnimatedVideoCancellationTokenSource.IsCancellationRequested)
                                {
                                    // Cancellation is checked after every new distinct point,
                                    // whether or not a frame was captured, and the lines drawn so
                                    // far are removed before the exception is thrown.
                                    Trace.WriteLine("RenderAnimatedTrackTask cancellation requested.");

                                    // Remove created Lines.
                                    this.Map.Dispatcher.Invoke(() =>
                                    {
                                        this.ClearCurrentTrackLines();
                                    });

                                    // Cancel (and delete) tmp-files.
                                    this.RenderAnimatedVideoCancellationTokenSource.Token.ThrowIfCancellationRequested();
                                }

                                // Important to set the last point in the end in order to not get paused small time distances or distances when crossing two segments.
                                lastTrackPoint = trackPoint;
                            }
                        }
                    }

                }

                // The cockpit is destroyed once after all segments, as it is created only
                // once before the loop.
                this.Parent.Dispatcher.Invoke(() =>
                {
                    this.DestroyCockpit(this.index);
                });

                // Append the same map image several times to video
                if (mapImage != null && Settings.Default.StillimageSecondsEnd > 0)
                {
                    // The last frame is repeated VideoFrameRate times StillimageSecondsEnd, so 25
                    // fps and 3 seconds give 75 extra frames holding the finished map. Nothing is
                    // appended if no frame was ever captured.
                    for (int frame = 0; frame < (Settings.Default.VideoFrameRate * Settings.Default.StillimageSecondsEnd); frame++)
                    {
                        videoHelper.AppendFrame(mapImage);
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                Trace.WriteLine("RenderAnimatedTrackWorker cancelled", "Info");
                // The cancellation is rethrown so that awaiting Task.Run in
                // ExecuteRenderVideoCommandCore receives it.
                throw ex;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("RenderAnimatedTrackWorker failed: {0}", ex), "Error");
            }
        }
        #endregion ExecuteRenderVideoCommandCore
    }
}
