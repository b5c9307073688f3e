/*
 * Implements the main view model's commands for map styling, track and route animation, break and
 * POI handling, street view, analysis, video rendering and the undocking of side panels. Styling
 * and mapping toggles change view-model state, in some cases write it to Settings.Default, and
 * then redraw the current track through DisplayTrackOnMap, or the route through DisplayRouteOnMap
 * when no valid track exists. The animation runs on a thread-pool task kept in AnimateTrackTask,
 * together with AnimationCancellationTokenSource. Invoking the animate command while that task
 * runs cancels it instead of starting another one. Map changes made by the task are marshalled
 * through dispatcher calls. The On… handlers react to video-rendering and panel-undock messages.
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
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Properties;
using DorsaTia.Routing;
using DorsaTia.Views;
using Location = Microsoft.Maps.MapControl.WPF.Location;

namespace DorsaTia.ViewModels;

public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
{
    /// <summary>
    /// Cycles the line width Thin → Medium → Bold → Thin, stores the new width and redraws so that
    /// it takes effect. A valid track is redrawn in preference to a route. With neither one
    /// present, only the setting changes. A value outside the three cases leaves StrokeThickness
    /// unchanged.
    /// </summary>
    private void ExecuteToggleStrokeThicknessCommand()
    {
        try
        {
            switch (StrokeThickness)
            {
                case StrokeThicknessEnum.Thin:
                    StrokeThickness = StrokeThicknessEnum.Medium;
                    break;
                case StrokeThicknessEnum.Medium:
                    StrokeThickness = StrokeThicknessEnum.Bold;
                    break;
                case StrokeThicknessEnum.Bold:
                    StrokeThickness = StrokeThicknessEnum.Thin;
                    break;
            }

            // The enum is cast to uint so that the setting holds its underlying number, which the
            // animation code passes unchanged to CreatePolyLine.
            Settings.Default.StrokeThickness = (uint)StrokeThickness;

            if (CurrentTrack?.IsValid == true)
            {
                DisplayTrackOnMap(CurrentTrack);
            }
            else if (CurrentRoute?.IsValid == true)
            {
                DisplayRouteOnMap(CurrentRoute);
            }
        }
        catch (Exception exc)
        {
            MessageBoxEx.Show(exc.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
    }

    /// <summary>
    /// Cycles the opacity downwards, Solid → Medium → Transparent, and then back to Solid, writing
    /// 100, 66 or 33 to Settings.Default.StrokeOpacity. The animation divides that number by 100,
    /// so Medium gives 66 / 100.0 = 0.66. The redraw follows the same track-before-route rule as
    /// the thickness toggle.
    /// </summary>
    private void ExecuteToggleStrokeOpacityCommand()
    {
        try
        {
            var strokeOpacity = StrokeOpacity;
            if (strokeOpacity == StrokeOpacityEnum.Transparent)
            {
                StrokeOpacity = StrokeOpacityEnum.Solid;
                Settings.Default.StrokeOpacity = 100;
            }
            else if (strokeOpacity == StrokeOpacityEnum.Medium)
            {
                StrokeOpacity = StrokeOpacityEnum.Transparent;
                Settings.Default.StrokeOpacity = 33;
            }
            else if (strokeOpacity == StrokeOpacityEnum.Solid)
            {
                StrokeOpacity = StrokeOpacityEnum.Medium;
                Settings.Default.StrokeOpacity = 66;
            }

            if (CurrentTrack?.IsValid == true)
            {
                DisplayTrackOnMap(CurrentTrack);
            }
            else if (CurrentRoute?.IsValid == true)
            {
                DisplayRouteOnMap(CurrentRoute);
            }
        }
        catch (Exception exc)
        {
            MessageBoxEx.Show(exc.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
    }

    /// <summary>
    /// Toggles speed colouring. Turning it on switches elevation colouring off, so at most one of
    /// the two mappings is active. Only a valid track is redrawn here; a current route is left as
    /// it is drawn.
    /// </summary>
    private void ExecuteDisplaySpeedMappingCommand()
    {
        try
        {
            IsSpeedMappingActive = !IsSpeedMappingActive;
            if (IsSpeedMappingActive)
            {
                IsElevationMappingActive = false;
            }

            if (CurrentTrack?.IsValid == true)
            {
                DisplayTrackOnMap(CurrentTrack);
            }
        }
        catch (Exception exc)
        {
            MessageBoxEx.Show(exc.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
    }

    /// <summary>
    /// Mirror of the speed toggle: enabling elevation colouring disables speed colouring, and only
    /// a valid track is redrawn.
    /// </summary>
    private void ExecuteDisplayElevationMappingCommand()
    {
        try
        {
            IsElevationMappingActive = !IsElevationMappingActive;
            if (IsElevationMappingActive)
            {
                IsSpeedMappingActive = false;
            }

            if (CurrentTrack?.IsValid == true)
            {
                DisplayTrackOnMap(CurrentTrack);
            }
        }
        catch (Exception exc)
        {
            MessageBoxEx.Show(exc.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
    }

    /// <summary>
    /// Chooses what to animate from the current context. In the 3D view it toggles the flight
    /// through Map3DViewModel, and any failure of that fire-and-forget call is only traced.
    /// Otherwise a valid track is animated, and a route is animated only when no valid track
    /// exists. The route must have more than two calculated points, so a route made of just a start
    /// and an end point is not animated.
    /// </summary>
    private void ExecuteAnimateTrackCommand()
    {
        if (IsMap3DViewActive)
        {
            Map3DViewModel.FlugUmschaltenAsync().FireAndForgetSafe(
                ex => Trace.WriteLine($"MainViewModel: Routenflug fehlgeschlagen: {ex}", "Error"));
        }
        else if (CurrentTrack?.IsValid == true)
        {
            // Not awaited: the Core methods are async void and catch their own errors, so control
            // returns here at their first incomplete await.
            ExecuteAnimateTrackCore();
        }
        else if (CurrentRoute != null && CurrentRoute.IsValid && CurrentRoute.CalculatedPoints != null && CurrentRoute.CalculatedPoints.Count() > 2)
        {
            ExecuteAnimateRouteCore();
        }
    }

    /// <summary>
    /// Starts the track animation, or, when an animation task is already running, cancels it and
    /// waits for it to stop, so a second invocation acts as a stop. IsAnimateTrackActive is true
    /// while the animation runs. The finally block clears the flag and sends TaskFinishedMessage on
    /// every exit, including the early return for a missing or invalid track.
    /// </summary>
    private async void ExecuteAnimateTrackCore()
    {
        try
        {
            // reset selecion
            if (CurrentTrack == null || !CurrentTrack.IsValid)
            {
                return;
            }

            ResetRangeMarker();

            // disable main window controls
            IsMultiTrackInfoVisible = IsTrackColoringEnabled;
            // Speed and elevation mapping are both switched off while animating. The animated
            // polylines use each segment's own colour.
            IsElevationMappingActive = false;
            IsSpeedMappingActive = false;
            IsAnimateTrackActive = true;

            // if animation thread is running, wait until finish
            if (AnimateTrackTask?.Status == TaskStatus.Running)
            {
                // Cancel only sets the flag. The worker sees it at its next distinct point,
                // removes the pushpin and throws, so awaiting the task ends in a
                // TaskCanceledException, which derives from OperationCanceledException and is
                // absorbed by the catch below.
                AnimationCancellationTokenSource.Cancel();

                try
                {
                    // wait for task has finished
                    await Task.WhenAll(AnimateTrackTask);
                    // Every outcome of this wait returns, so a call that finds a running task only
                    // stops it and never starts a new animation.
                    return;
                }
                catch (OperationCanceledException)
                {
                    Trace.WriteLine("ExecuteAnimateTrackCore: OperationCanceledException catched.", "Info");
                    return;
                }
                finally
                {
                    // The source is disposed only after the old task has ended. The field keeps
                    // the disposed instance until the next start assigns a new one.
                    AnimationCancellationTokenSource.Dispose();
                }
            }
            else
            {
                // center track points in the current bounds
                SetMapBoundsToTrackOrRoute(CurrentTrack.TrackPoints);
                // A fresh source is created for each run before Task.Run, so the token handed to
                // Task.Run and the flag polled in the loop belong to the same run.
                AnimationCancellationTokenSource = new();
                // The body runs on a thread-pool thread. Map changes are wrapped in
                // Dispatcher.Invoke, which blocks the worker until the UI thread has run the
                // delegate, so drawing and the pauses happen strictly one after the other.
                AnimateTrackTask = Task.Run(
                    () =>
                    {
                        // Existing pushpins and polylines are removed so that the animation builds
                        // up on an otherwise empty map.
                        Map.Dispatcher.Invoke(() =>
                        {
                            // clear map
                            Map.ClearChildren<Pushpin>();
                            Map.ClearChildren<MapPolyline>();
                        });

                        // create pushpin and add it to map
                        Pushpin currentPushPin = null;
                        // With pushpins disabled, currentPushPin stays null and is passed as null
                        // to UpdateAnimatedMap and to the removal on cancel.
                        if (IsPushpinsEnabled)
                        {
                            Map.Dispatcher.Invoke(() =>
                            {
                                // Make sure we have a motorcycle pushpin
                                if (string.IsNullOrEmpty(Settings.Default.CurrentAnimationSymbol))
                                {
                                    var controlTemplate = (ControlTemplate)Parent.FindResource(MotorcyclePushpinTemplate);
                                    currentPushPin = new Pushpin { Template = controlTemplate, ClipToBounds = true };
                                }
                                else
                                {
                                    var controlTemplate = (ControlTemplate)Parent.FindResource(MotorcyclePushpinTemplate);
                                    currentPushPin = new Pushpin { Template = controlTemplate, ClipToBounds = true };
                                }
                            });

                            Map.Dispatcher.Invoke(() =>
                            {
                                Map.TryAddPushPin(currentPushPin);
                            });
                        }

                        GpxTrackPoint previousTrackPoint = null;

                        // add polyline which describes track
                        var totalDistance = 0.0;
                        // skipCounter is the number of new distinct points gathered between two
                        // map updates. loopCounter is declared outside the segment loop, so it
                        // carries over between segments, but the first point of each segment
                        // forces an update and resets it.
                        var skipCounter = Settings.Default.AnimationSkipFactor;
                        var loopCounter = 0;
                        var trackPoints = new List<GpxTrackPoint>();
                        var grid = (Grid)Map.Parent;
                        var w = grid.ActualWidth;
                        var h = grid.ActualHeight;
                        MapPolyline polyline = null;
                        // Segments without points are skipped. Each remaining segment gets its own
                        // polyline in the colour from GetSegmentColor. Clearing trackPoints at the
                        // start of a segment makes the segment's first chunk begin at its own
                        // first point rather than at the last point of the previous segment.
                        foreach (var segment in CurrentTrack.Track.Segments.Where(s => s.TrackPoints.Any()))
                        {
                            var color = CurrentTrack.GetSegmentColor(segment);

                            previousTrackPoint = null;
                            trackPoints.Clear();

                            Parent.Dispatcher.Invoke(() =>
                            {
                                // The polyline is created on the UI thread through Parent's
                                // dispatcher. Its opacity is the stored percentage divided by 100,
                                // so 33 gives 0.33.
                                polyline = CreatePolyLine(color, Settings.Default.StrokeThickness, Settings.Default.StrokeOpacity / 100.0);
                            });

                            // get first and last track point of segment
                            var firstTrackPoint = segment.TrackPoints.First();
                            var lastTrackPoint = segment.TrackPoints.Last();

                            foreach (var trackPoint in segment.TrackPoints)
                            {
                                // Consecutive points with the same latitude and longitude are
                                // ignored completely: they add no distance, do not advance the
                                // counter and skip the cancellation check below.
                                if (previousTrackPoint == null || previousTrackPoint.Latitude != trackPoint.Latitude
                                                               || previousTrackPoint.Longitude != trackPoint.Longitude)
                                {
                                    if (previousTrackPoint != null)
                                    {
                                        // totalDistance is the running sum over consecutive
                                        // distinct points across all segments and is passed to
                                        // each update. The gap between two segments is not added,
                                        // because previousTrackPoint is reset to null for each
                                        // segment.
                                        totalDistance += trackPoint.GetDistanceFrom(previousTrackPoint);
                                    }

                                    trackPoints.Add(trackPoint);

                                    loopCounter++;

                                    // Example with AnimationSkipFactor 5 and a segment of 12
                                    // distinct points. Point 1 updates because it is the first.
                                    // Points 2–6 raise the counter to 5 and update at point 6.
                                    // Points 7–11 update at 11. Point 12 updates because it is the
                                    // last. The chunks drawn are 1, 1–6, 6–11 and 11–12. A skip
                                    // factor of 0 or 1 updates at every distinct point.
                                    if (loopCounter >= skipCounter || trackPoint == firstTrackPoint || trackPoint == lastTrackPoint)
                                    {
                                        // 1. Reset counter
                                        loopCounter = 0;

                                        // 2. Move pushpin
                                        Map.Dispatcher.Invoke(() =>
                                        {
                                            // Because Invoke waits for the UI thread, trackPoints
                                            // is cleared only after UpdateAnimatedMap has
                                            // returned.
                                            UpdateAnimatedMap(trackPoints, currentPushPin, totalDistance, color, polyline);
                                        });

                                        // 3. Prepare polyline for next round by resetting coordinate collection
                                        trackPoints.Clear();

                                        // start new polyline with last known track point to have a connection
                                        trackPoints.Add(trackPoint);

                                        // 4. Wait
                                        Thread.Sleep(35);
                                    }

                                    // The check runs once per distinct point, so a cancel takes
                                    // effect after the current update and its 35 ms pause. The
                                    // pushpin is removed first, and then
                                    // ThrowIfCancellationRequested ends the task as cancelled.
                                    // Polylines drawn up to that point stay on the map.
                                    if (AnimationCancellationTokenSource.IsCancellationRequested)
                                    {
                                        Trace.WriteLine("ExecuteAnimateTrackCore cancellation requested.", "Info");

                                        // remove pushpin from map
                                        Map.Dispatcher.Invoke(() =>
                                        {
                                            Map.Children.Remove(currentPushPin);
                                        });

                                        AnimationCancellationTokenSource.Token.ThrowIfCancellationRequested();
                                    }

                                    previousTrackPoint = trackPoint;
                                }
                            }
                        }
                    }, AnimationCancellationTokenSource.Token);

                // The await ends when the worker finishes or is cancelled. A cancellation surfaces
                // as an exception, which the catch below traces, and the finally then resets
                // IsAnimateTrackActive.
                await AnimateTrackTask;
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"ExecuteAnimateTrackCommand failed: {ex}", "Error");
        }
        finally
        {
            IsAnimateTrackActive = false;
            Messenger.Default.Send(new TaskFinishedMessage());
        }
    }

    /// <summary>
    /// Route counterpart of ExecuteAnimateTrackCore, with the same start-or-cancel behaviour,
    /// duplicate-point rule and finally handling. It walks CurrentRoute.CalculatedPoints as one
    /// sequence, draws it into a single polyline in CurrentRoute.Color and calls UpdateAnimatedMap
    /// without a colour argument. This guard accepts any non-empty point list, while the command
    /// calls it only for routes with more than two points.
    /// </summary>
    private async void ExecuteAnimateRouteCore()
    {
        try
        {
            // reset selecion
            if (CurrentRoute == null || !CurrentRoute.IsValid || CurrentRoute.CalculatedPoints == null || !CurrentRoute.CalculatedPoints.Any())
            {
                return;
            }

            ResetRangeMarker();

            // disable main window controls
            IsMultiTrackInfoVisible = IsTrackColoringEnabled;
            IsElevationMappingActive = false;
            IsSpeedMappingActive = false;
            IsAnimateTrackActive = true;

            // if animation thread is running, wait until finish
            if (AnimateTrackTask?.Status == TaskStatus.Running)
            {
                AnimationCancellationTokenSource.Cancel();

                try
                {
                    // wait for task has finished
                    await Task.WhenAll(AnimateTrackTask);
                    return;
                }
                catch (OperationCanceledException)
                {
                    Trace.WriteLine("ExecuteAnimateRouteCore: OperationCanceledException catched.", "Info");
                    return;
                }
                finally
                {
                    AnimationCancellationTokenSource.Dispose();
                }
            }
            else
            {
                // center track points in the current bounds
                SetMapBoundsToTrackOrRoute(CurrentRoute.CalculatedPoints.ToList());
                AnimationCancellationTokenSource = new();
                AnimateTrackTask = Task.Run(
                    () =>
                    {
                        Map.Dispatcher.Invoke(() =>
                        {
                            // clear map
                            Map.ClearChildren<Pushpin>();
                            Map.ClearChildren<MapPolyline>();
                        });

                        // create pushpin and add it to map
                        Pushpin currentPushPin = null;
                        if (IsPushpinsEnabled)
                        {
                            Map.Dispatcher.Invoke(() =>
                            {
                                // Make sure we have a motorcycle pushpin
                                if (string.IsNullOrEmpty(Settings.Default.CurrentAnimationSymbol))
                                {
                                    var controlTemplate = (ControlTemplate)Parent.FindResource(MotorcyclePushpinTemplate);
                                    currentPushPin = new Pushpin { Template = controlTemplate, ClipToBounds = true };
                                }
                                else
                                {
                                    var controlTemplate = (ControlTemplate)Parent.FindResource(MotorcyclePushpinTemplate);
                                    currentPushPin = new Pushpin { Template = controlTemplate, ClipToBounds = true };
                                }
                            });

                            Map.Dispatcher.Invoke(() =>
                            {
                                Map.TryAddPushPin(currentPushPin);
                            });
                        }

                        GpxRoutePoint previousRoutePoint = null;

                        // add polyline which describes route
                        var totalDistance = 0.0;
                        var skipCounter = Settings.Default.AnimationSkipFactor;
                        var loopCounter = 0;
                        var routePoints = new List<GpxRoutePoint>();
                        var grid = (Grid)Map.Parent;
                        var w = grid.ActualWidth;
                        var h = grid.ActualHeight;

                        // create map polyline
                        MapPolyline mapPolyline = null;
                        Parent.Dispatcher.Invoke(() =>
                        {
                            // The route has no segments here, so one polyline covers it all, with
                            // width and opacity taken from the same settings as for tracks.
                            mapPolyline = CreatePolyLine(CurrentRoute.Color, Settings.Default.StrokeThickness, Settings.Default.StrokeOpacity / 100.0);
                        });
                        previousRoutePoint = null;
                        routePoints.Clear();

                        // get first and last track point of segment
                        var firstRoutePoint = CurrentRoute.CalculatedPoints.First();
                        var lastRoutePoint = CurrentRoute.CalculatedPoints.Last();
                        foreach (var routingPoint in CurrentRoute.CalculatedPoints)
                        {
                            // Repeated coordinates are skipped exactly as for tracks: they add no
                            // distance, no counter step and no cancellation check.
                            if (previousRoutePoint == null || previousRoutePoint.Latitude != routingPoint.Latitude || previousRoutePoint.Longitude != routingPoint.Longitude)
                            {
                                if (previousRoutePoint != null)
                                {
                                    totalDistance += routingPoint.GetDistanceFrom(previousRoutePoint);
                                }

                                routePoints.Add(routingPoint);
                                loopCounter++;

                                // Updates follow the track rule: one after every
                                // AnimationSkipFactor distinct points, plus one at the first and
                                // one at the last calculated point.
                                if (loopCounter >= skipCounter || routingPoint == firstRoutePoint || routingPoint == lastRoutePoint)
                                {
                                    // 1. Reset counter
                                    loopCounter = 0;

                                    // 2. Move pushpin
                                    Map.Dispatcher.Invoke(() =>
                                    {
                                        UpdateAnimatedMap(routePoints, currentPushPin, totalDistance, mapPolyline);
                                    });

                                    // 3. Prepare polyline for next round by resetting point collection
                                    routePoints.Clear();

                                    // start new polyline with last known track point to have a connection
                                    routePoints.Add(routingPoint);

                                    // 4. Wait
                                    Thread.Sleep(35);
                                }

                                // On cancel the pushpin is removed on the UI thread and the task
                                // then ends as cancelled, as in the track animation.
                                if (AnimationCancellationTokenSource.IsCancellationRequested)
                                {
                                    Trace.WriteLine("Route preview cancellation requested.", "Info");

                                    // remove pushpin from map
                                    Map.Dispatcher.Invoke(() =>
                                    {
                                        Map.Children.Remove(currentPushPin);
                                    });

                                    AnimationCancellationTokenSource.Token.ThrowIfCancellationRequested();
                                }

                                previousRoutePoint = routingPoint;
                            }
                        }
                    }, AnimationCancellationTokenSource.Token);

                await AnimateTrackTask;
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"ExecuteAnimateRouteCore failed: {ex}", "Error");
        }
        finally
        {
            IsAnimateTrackActive = false;
            Messenger.Default.Send(new TaskFinishedMessage());
        }
    }

    /// <summary>
    /// Toggles the break markers, saves the choice at once with Settings.Default.Save, and redraws
    /// the current track through DisplayTrackOnMapCore.
    /// </summary>
    private void ExecuteToggleBreaksCommand()
    {
        try
        {
            IsBreaksVisible = !IsBreaksVisible;
            Settings.Default.IsBreaksVisible = IsBreaksVisible;
            Settings.Default.Save();
            DisplayTrackOnMapCore(CurrentTrack, false, false);
        }
        catch (Exception exc)
        {
            MessageBoxEx.Show(exc.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
    }

    /// <summary>
    /// Turns each break of the current track into a stored POI, using the type and category named
    /// by Resources.Text_Break and Resources.Text_Custom and creating them through the managers if
    /// they are missing. The breaks are processed one at a time under a progress window whose
    /// maximum is the break count. The address and elevation lookups are awaited for each break, so
    /// the run takes about as long as all of them together.
    /// </summary>
    private async Task ExecuteConvertBreaksToPOIsCommand()
    {
        try
        {
            if (CurrentTrack?.HasBreaks == true)
            {
                ProgressInfoManager.Current.Open(Parent, 0, CurrentTrack.Breaks.Count, 0, Resources.Progress_CreatingPOIs);

                var counter = 1;
                foreach (var point in CurrentTrack.Breaks)
                {
                    // Progress is incremented before the cancellation check. If the user cancels
                    // during the lookups for break 3, break 3 is still completed and the loop
                    // stops before break 4. POIs saved before that point remain in the database.
                    ProgressInfoManager.Current.IncrementProgress();
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        break;
                    }

                    var location = new Location(point.Latitude, point.Longitude);
                    var poi = DB.POIs.Create();
                    // The POI is added to the context before its properties are set. SaveChanges
                    // further down writes it with all of those values.
                    DB.POIs.Add(poi); // Add it first to be able to manipulate it
                    poi.GUID = Guid.NewGuid().ToString();
                    poi.Latitude = location.Latitude;
                    poi.Longitude = location.Longitude;
                    poi.POIType = POITypeManager.Current.GetItemAddIfNotExists(Resources.Text_Break);
                    poi.POICategory = POICategoryManager.Current.GetItemAddIfNotExists(Resources.Text_Custom);
                    // The name combines Text_Break with a counter that starts at 1. When
                    // CurrentTrack.Start has a value the StartedAt short date follows, as in
                    // "<Text_Break> 2 - <date>"; otherwise the track name follows.
                    poi.Name = CurrentTrack.Start.HasValue
                        ? $"{Resources.Text_Break} {counter} - {CurrentTrack.StartedAt.Value.ToShortDateString()}"
                        : $"{Resources.Text_Break} {counter} - {CurrentTrack.Name}";
                    poi.Address = await WayPointResolver.TryFindLocationAddressAsync(location.Latitude, location.Longitude);
                    poi.Elevation = await ElevationResolver.GetElevationDataAsync(location.Latitude, location.Longitude);
                    poi.HashTags = CurrentTrack.HashTags;
                    var photoPath = DatabaseFileHelper.GetPathForNewFile(DatabaseFileKind.POI, poi.GUID + ".jpg");
                    // TryFindStreetSideImage is given photoPath, which is named after the POI's
                    // GUID. The attachment, and the returned URL as WebSite, are set only if a
                    // file exists at that path afterwards; otherwise the POI is saved without a
                    // photo.
                    var streetSideImageUrl = StreetSideImageHelper.TryFindStreetSideImage(location, photoPath, 1, 0, 0);
                    if (File.Exists(photoPath))
                    {
                        poi.Attachment = DatabaseFileHelper.ToAttachmentValue(photoPath);
                        poi.WebSite = streetSideImageUrl;
                    }

                    // Saving each break separately persists every POI before the next lookup
                    // starts. The POI is then wrapped in a PoiViewModel and placed on the map at
                    // once.
                    DB.SaveChanges();
                    var viewModel = new PoiViewModel(poi);
                    Map.TryAddOrReplacePOI(viewModel);

                    counter++;
                }

                // Update view
                IsPOIsVisible = true;
                // Each break is now represented by a POI, so the POIs are shown and the break
                // markers hidden. The redraw applies both changes.
                IsBreaksVisible = false;
                DisplayTrackOnMapCore(CurrentTrack, false, false);
            }
        }
        catch (Exception exc)
        {
            MessageBoxEx.Show(exc.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
        finally
        {
            // Closes the progress window after success, an error or a cancellation.
            ProgressInfoManager.Current.Close();
        }
    }

    /// <summary>
    /// Toggles POI visibility, saves it to the settings at once, and then shows or hides the POIs
    /// to match the new value.
    /// </summary>
    private void ExecuteTogglePOIsCommand()
    {
        try
        {
            IsPOIsVisible = !IsPOIsVisible;
            Settings.Default.IsPOIsVisible = IsPOIsVisible;
            Settings.Default.Save();

            if (IsPOIsVisible)
            {
                ExecuteShowPOIsCommand();
            }
            else
            {
                ExecuteHidePOIsCommand();
            }
        }
        catch (Exception exc)
        {
            MessageBoxEx.Show(exc.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
    }

    /// <summary>
    /// Closes the database view and the hotel map, then toggles the street view. The street view
    /// can only open when offline mode is off, because the new value is the negation of
    /// IsOfflineModeActive. If it opens with no current track or route, it is updated to
    /// LastClipboadLocation when LastClickedMapLocation is valid and LastClipboadLocation is not
    /// the default. Otherwise the home location is shown and stored as LastClickedMapLocation.
    /// </summary>
    private void ExecuteStreetViewCommand()
    {
        if (IsDatabaseViewActive)
        {
            IsDatabaseViewActive = false;
        }

        if (IsHotelMapActive)
        {
            IsHotelMapActive = false;
        }

        if (IsStreetViewActive)
        {
            IsStreetViewActive = false;
        }
        else
        {
            IsStreetViewActive = !IsOfflineModeActive;
        }

        if (IsStreetViewActive)
        {
            // no active track or route
            if (CurrentTrack == null && CurrentRoute == null)
            {
                // there is a last known location from map
                if (LastClickedMapLocation.IsValid() && !LastClipboadLocation.IsDefault())
                {
                    UpdateStreetView(LastClipboadLocation)
                        .FireAndForgetSafe(ex => Trace.WriteLine($"UpdateStreetView failed: {ex}", "Error"));
                }
                else
                {
                    // show home location
                    ShowHomeLocation();

                    // store home location as last known location
                    LastClickedMapLocation = new Location(HomePushpin.Location.Latitude, HomePushpin.Location.Longitude);
                }
            }

            // Runs every time the panel opens, with or without a current track. It makes bindings
            // re-read StreetViewUrl and refreshes the street view pushpin at its current location.
            OnPropertyChanged(nameof(StreetViewUrl));
            UpdateStreetViewPushpin(StreetViewPushpin.Location);
        }
    }

    /// <summary>
    /// Opens or closes the analysis panel, but only when there is a valid track or a route with
    /// calculated points; with neither, the command does nothing. Street view is closed first, and
    /// the data is refreshed only when the panel is being opened.
    /// </summary>
    private async Task ExecuteAnalysisCommand()
    {
        try
        {
            if (CurrentTrack?.IsValid != true && CurrentRoute?.HasCalculatedPoints != true)
            {
                return;
            }

            if (IsStreetViewActive)
            {
                IsStreetViewActive = false;
            }

            AnalysisViewModel.IsAnalysisActive = !AnalysisViewModel.IsAnalysisActive;

            if (AnalysisViewModel.IsAnalysisActive)
            {
                // view must first be updated
                Thread.Sleep(100);
                await AnalysisViewModel.RefreshAsync();
            }
        }
        catch (Exception exc)
        {
            MessageBoxEx.Show(exc.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
    }

    /// <summary>
    /// async void entry point for video rendering. Exceptions from ExecuteRenderVideoCommandCore
    /// are traced rather than passed on. A full garbage collection that waits for pending
    /// finalizers follows on both success and failure.
    /// </summary>
    private async void ExecuteRenderVideoCommand()
    {
        try
        {
            await ExecuteRenderVideoCommandCore();
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"MainViewModel.ExecuteRenderVideoCommand failed: {ex}", "Error");
        }
        finally
        {
            // free any resources
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }

    /// <summary>
    /// Shows the video player after a successful render and a message dialog after an error. Any
    /// other status is ignored.
    /// </summary>
    private void OnVideoRendererMessage(VideoRendererMessage message)
    {
        if (message.Status == VideoRendererMessage.StatusEnum.Success)
        {
            ShowVideoPlayer();
        }
        else if (message.Status == VideoRendererMessage.StatusEnum.Error)
        {
            MessageDialog.Show(Resources.Error_RenderingTheVideoFailedDueToAnUnknownError);
        }
    }

    /// <summary>
    /// On an Undock action the docked database view is switched off and a non-modal
    /// DatabaseWindowView is opened. The window is owned by Parent and bound to the same
    /// DatabaseViewModel instance, so the view model's state carries over into it. Other actions
    /// are ignored.
    /// </summary>
    private void OnDatabaseViewMessage(DatabaseViewMessage message)
    {
        if (message.Action == DatabaseViewMessage.ActionEnum.Undock)
        {
            IsDatabaseViewActive = false;

            var window = new DatabaseWindowView();
            window.Owner = Parent;
            window.DataContext = DatabaseViewModel;
            DatabaseViewModel.IsUndocked = true;
            window.Show();
        }
    }

    /// <summary>
    /// Same undock pattern for the cache explorer: the docked panel is hidden, and a window owned
    /// by Parent reuses CacheExplorerViewModel, with IsVisible set before Show.
    /// </summary>
    private void OnCacheExplorerView(CacheExplorerViewMessage message)
    {
        if (message.Action == CacheExplorerViewMessage.ActionEnum.Undock)
        {
            IsCacheExplorerViewActive = false;

            var window = new CacheExplorerWindowView();
            window.Owner = Parent;
            window.DataContext = CacheExplorerViewModel;
            CacheExplorerViewModel.IsVisible = true;
            window.Show();
        }
    }

    /// <summary>
    /// Same undock pattern for smart folders, reusing SmartFoldersViewModel in a window owned by
    /// Parent.
    /// </summary>
    private void OnSmartFolderView(SmartFolderViewMessage message)
    {
        if (message.Action == SmartFolderViewMessage.ActionEnum.Undock)
        {
            IsSmartFoldersViewActive = false;

            var window = new SmartFoldersWindowView();
            window.Owner = Parent;
            window.DataContext = SmartFoldersViewModel;
            SmartFoldersViewModel.IsVisible = true;
            window.Show();
        }
    }

    /// <summary>
    /// The description dialog's visibility follows the flag carried by the message, for both
    /// showing and hiding.
    /// </summary>
    private void OnDisplayRouteDescription(DisplayTrackOrRouteDescriptionMessage message)
    {
        TrackOrRouteDescriptionDialogViewModel.IsVisible = message.IsVisible;
    }
}
