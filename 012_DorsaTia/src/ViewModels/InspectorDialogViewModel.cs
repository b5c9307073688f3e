/*
 * Drives an inspector dialog that plots an elevation profile (cumulative distance against
 * elevation) for a selected track, a selected route or the open quick route, and resolves surface
 * points for it when surface profiles are enabled. Selection, edit and quick-route messages arrive
 * through the default MvvmLight messenger, and each handler either clears the chart or feeds one
 * of three calculation paths. Those paths share a single debouncer; each clears the chart,
 * rebuilds its points, sets MaxIndex and then starts a cancellable surface resolve. While a
 * calculation runs, IsMessagingSuspended is true, so incoming messages are dropped and property
 * changes only raise notifications. One CancellationTokenSource, guarded by a lock, tracks the
 * running surface resolve, so a newer resolve, a selection change or closing the dialog cancels
 * it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using LineChartControl.ViewModels;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Commands;
using DorsaTia.Common.Messages;
using DorsaTia.Contracts;
using DorsaTia.Controls.Models;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;

namespace DorsaTia.ViewModels;

/// <summary>
/// Registers for messages in its constructor and depends on BeforeClose being called to unregister
/// them; the IWindowPersistance member returns a fixed name that does not vary per instance.
/// </summary>
public class InspectorDialogViewModel : ViewModelBase, IWindowPersistance
{
    #region IWindowPersistance

    string IWindowPersistance.PersistanceName => "InspectorDialogViewModel";

    #endregion IWindowPersistance

    #region Variables

    /// <summary>
    /// Source for the surface resolve currently in flight, or null when none is running. It is read
    /// and replaced only under surfaceResolveLock, and the resolve methods dispose it only while it
    /// is still the current one.
    /// </summary>
    CancellationTokenSource surfaceResolveCts;

    /// <summary>
    /// True while a calculation path is rebuilding the chart; IsMessagingSuspended exposes it and
    /// every handler checks it first.
    /// </summary>
    bool isMessagingSuspended;

    CurrentTrackViewModel track;
    RouteViewModel route;
    /// <summary>
    /// Highest point index of the source geometry (point count minus one), or 0 after the chart has
    /// been cleared.
    /// </summary>
    int maxIndex;
    int currentIndex;

    /// <summary>
    /// CurrentIndex is announced to other components only when this flips back to false, or from
    /// the Street View command, and not on each index change.
    /// </summary>
    bool isDragActionActive;

    LineChartViewModel elevationProfile;
    IList<SurfacePoint> surfacePoints;

    #endregion Variables

    #region Constructor

    /// <summary>
    /// Registrations hold this instance as recipient until BeforeClose unregisters the same seven
    /// message types; any registration added here needs a matching Unregister there.
    /// </summary>
    public InspectorDialogViewModel(MainViewModel mainViewModel)
    {
        MainViewModel = mainViewModel;

        Messenger.Default.Register<SelectedTrackChangedMessage>(this, OnSelectedTrackChanged);
        Messenger.Default.Register<SelectedRouteChangedMessage>(this, OnSelectedRouteChanged);
        Messenger.Default.Register<ElevationProfileUpdatedMessage>(this, OnElevationProfileUpdated);
        Messenger.Default.Register<RoutePointDeletedMessage>(this, OnRoutePointDeleted);

        Messenger.Default.Register<TrackPointItemsChangedMessage>(this, OnTrackPointItemsChanged);

        // Quick‑Route life‑cycle
        Messenger.Default.Register<QuickRouteChangedMessage>(this, OnQuickRouteChanged);
        Messenger.Default.Register<CurrentCalculatedRouteChangedMessage>(this, OnCurrentCalculatedRouteChanged);
    }

    #endregion Constructor

    #region IDisposable Support

    /// <summary>
    /// Cancels the surface resolve first, so a resolve that finishes later sees its token cancelled
    /// and does not assign SurfacePoints. It then unregisters every message type that the
    /// constructor registered.
    /// </summary>
    public override void BeforeClose(object parameter = null)
    {
        CancelSurfaceResolve();

        Messenger.Default.Unregister<SelectedTrackChangedMessage>(this);
        Messenger.Default.Unregister<SelectedRouteChangedMessage>(this);
        Messenger.Default.Unregister<ElevationProfileUpdatedMessage>(this);
        Messenger.Default.Unregister<RoutePointDeletedMessage>(this);

        Messenger.Default.Unregister<TrackPointItemsChangedMessage>(this);

        // Quick‑Route life‑cycle
        Messenger.Default.Unregister<QuickRouteChangedMessage>(this);
        Messenger.Default.Unregister<CurrentCalculatedRouteChangedMessage>(this);

        base.BeforeClose(parameter);
    }

    /// <summary>
    /// Cancels a running surface resolve operation.
    /// </summary>
    void CancelSurfaceResolve()
    {
        // Uses the same lock as the resolve methods, so cancelling here cannot interleave with one
        // of them installing or disposing its source. Cancel and Dispose exceptions are swallowed
        // and the field is nulled either way, so a second call does nothing.
        lock (surfaceResolveLock)
        {
            if (surfaceResolveCts != null)
            {
                try
                {
                    if (!surfaceResolveCts.IsCancellationRequested)
                    {
                        surfaceResolveCts.Cancel();
                    }
                }
                catch { }
                try
                {
                    surfaceResolveCts.Dispose();
                }
                catch { }

                surfaceResolveCts = null;
            }
        }
    }

    #endregion IDisposable Support

    #region Window Interaction

    /// <summary>
    /// Runs when the view attaches. If the chart is still empty, it builds the profile from the
    /// first available source in the order Track, Route, open quick route; a chart that already has
    /// points is kept.
    /// </summary>
    public override async void OnViewChanged(Window view)
    {
        if (!ElevationProfile.HasPoints)
        {
            if (Track != null)
            {
                CalculateElevationProfile(Track);
            }
            else if (Route != null)
            {
                await CalculateElevationProfileAsync(Route);
            }
            else if (QuickRoutingManager.Current.IsOpen)
            {
                // ToList copies the quick-route polylines into a new list, so later changes to the
                // manager's collection do not alter this calculation's input.
                await CalculateElevationProfileAsync(QuickRoutingManager.Current.PolyLines.ToList());
            }
        }

        // Base handling runs only after any awaited route or quick-route calculation has finished.
        base.OnViewChanged(view);
    }

    #endregion Window Interaction

    #region Handle Property Changes

    /// <summary>
    /// All reactions, including the drag-end index message, are skipped while a calculation is in
    /// progress; base notification still takes place in that case.
    /// </summary>
    public override async void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        // Checked first so that property sets made while a calculation runs neither start another
        // calculation nor send messages.
        if (IsMessagingSuspended)
        {
            base.OnPropertyChanged(propertyName);
            return;
        }

        if (propertyName == nameof(Track))
        {
            // Any resolve for the previous track is cancelled before the new profile is requested.
            // The track calculation is not awaited, so RefreshInspectorMessage can go out before
            // the new points are in.
            CancelSurfaceResolve();
            CalculateElevationProfile(Track);
            Messenger.Default.Send(new RefreshInspectorMessage());
        }
        if (propertyName == nameof(Route))
        {
            CancelSurfaceResolve();
            // Unlike the track branch, this is awaited, so RefreshInspectorMessage and the base
            // notification wait for the task that DebounceAsync returns.
            await CalculateElevationProfileAsync(Route);
            Messenger.Default.Send(new RefreshInspectorMessage());
        }

        // Reports CurrentIndex only when a drag ends; setting IsDragActionActive to true sends
        // nothing.
        if (propertyName == nameof(IsDragActionActive) && IsDragActionActive == false)
        {
            // Send the index change message
            Messenger.Default.Send(new ElevationProfileCurrentIndexChangedMessage(CurrentIndex));
        }

        // Base notification always runs, and runs last, after any reaction above.
        base.OnPropertyChanged(propertyName);
    }

    #endregion Handle Property Changes

    #region Handle Incoming Messages

    /// <summary>
    /// Handles the SelectedTrackChangedMessage.
    /// </summary>
    /// <param name="message">The message.</param>
    void OnSelectedTrackChanged(SelectedTrackChangedMessage message)
    {
        if (IsMessagingSuspended)
        {
            return;
        }

        CancelSurfaceResolve();

        // The selection handler clears Route and then sets Track; each setter triggers its own
        // recalculation through OnPropertyChanged.
        // Reset the other panel
        Route = null;

        // A null message or a message with no track leaves both properties null, so the route
        // request from the line above is left with a null route and ends in a cleared chart.
        Track = message?.CurrentTrack;
    }

    /// <summary>
    /// Handles the SelectedRouteChangedMessage.
    /// </summary>
    /// <param name="message">The message.</param>
    void OnSelectedRouteChanged(SelectedRouteChangedMessage message)
    {
        if (IsMessagingSuspended)
        {
            return;
        }

        CancelSurfaceResolve();

        // Reset the other panel
        Track = null;

        // Mirror of the track handler: clearing Track first sends a null-track request through the
        // shared debouncer before the route request.
        Route = message?.Route;
    }

    /// <summary>
    /// Handles the ElevationProfileUpdatedMessage message.
    /// </summary>
    /// <param name="message">The message.</param>
    async void OnElevationProfileUpdated(ElevationProfileUpdatedMessage message)
    {
        if (IsMessagingSuspended)
        {
            return;
        }

        CancelSurfaceResolve();

        // Rebuilds from the Route property only; the current Track is not consulted here.
        await CalculateElevationProfileAsync(Route);
    }

    /// <summary>
    /// Handles the RoutePointDeletedMessage message.
    /// </summary>
    /// <param name="message">The message.</param>
    async void OnRoutePointDeleted(RoutePointDeletedMessage message)
    {
        if (IsMessagingSuspended)
        {
            return;
        }

        try
        {
            // With zero or one route point left, the chart is cleared instead of recalculated.
            // IsNullOrEmpty covers a null RoutePoints before Count is read.
            if (Route == null || Route.RoutePoints.IsNullOrEmpty() || Route.RoutePoints.Count < 2)
            {
                ClearElevationProfile();
                return;
            }

            await CalculateElevationProfileAsync(Route);
        }
        catch(Exception ex)
        {
            Trace.WriteLine($"{nameof(InspectorDialogViewModel)}.{nameof(OnRoutePointDeleted)} failed:",
                category: "Error");
        }
    }

    /// <summary>
    /// Handles the TrackPointItemsChangedMessage message.
    /// </summary>
    /// <param name="message">The message.</param>
    void OnTrackPointItemsChanged(TrackPointItemsChangedMessage message)
    {
        if (IsMessagingSuspended)
        {
            return;
        }

        try
        {
            // Uses the same two-point threshold as for route points. The track calculation is
            // started without awaiting, so this catch covers only what happens before
            // CalculateElevationProfile returns.
            if (Track == null || Track.TrackPoints.IsNullOrEmpty() || Track.TrackPoints.Count < 2)
            {
                ClearElevationProfile();
            }
            else
            {
                CalculateElevationProfile(Track);
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"{nameof(InspectorDialogViewModel)}.{nameof(OnTrackPointItemsChanged)} failed:",
                category: "Error");
        }
    }

    /// <summary>
    /// Handles the QuickRouteChangedMessage message.
    /// </summary>
    /// <param name="message">The message.</param>
    async void OnQuickRouteChanged(QuickRouteChangedMessage message)
    {
        if (IsMessagingSuspended)
        {
            return;
        }

        try
        {
            // Start, Cancel and UndoAll empty the chart. Edits that change the geometry rebuild it
            // from a fresh copy of the manager's polylines.
            switch (message.Action)
            {
                case QuickRouteChangedMessage.ActionEnum.Start:
                case QuickRouteChangedMessage.ActionEnum.Cancel:
                case QuickRouteChangedMessage.ActionEnum.UndoAll:
                    ClearElevationProfile();
                    break;
                case QuickRouteChangedMessage.ActionEnum.PointAdded:
                case QuickRouteChangedMessage.ActionEnum.WaypointDeleted:
                case QuickRouteChangedMessage.ActionEnum.Undo:
                    // Trigger a refresh of the elevation profile
                    await CalculateElevationProfileAsync(QuickRoutingManager.Current.PolyLines.ToList());
                    break;
                // Finish, Saved and any other action leave the last computed profile on the chart
                // unchanged.
                case QuickRouteChangedMessage.ActionEnum.Finish:
                case QuickRouteChangedMessage.ActionEnum.Saved:
                default:
                    break;
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"{nameof(InspectorDialogViewModel)}.OnQuickRoutingInfo failed:",
                category: "Error");
        }
    }

    /// <summary>
    /// Handles the CurrentCalculatedRouteChangedMessage message.
    /// </summary>
    /// <param name="message">The message.</param>
    async void OnCurrentCalculatedRouteChanged(CurrentCalculatedRouteChangedMessage message)
    {
        try
        {
            if (IsMessagingSuspended)
            {
                return;
            }

            // Recalculates from the Route property; the message contents are not read.
            await CalculateElevationProfileAsync(Route);
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"{nameof(InspectorDialogViewModel)}.{nameof(OnCurrentCalculatedRouteChanged)} failed:",
                category: "Error");
        }
    }

    /// <summary>
    /// Clears the elevation profile.
    /// </summary>
    void ClearElevationProfile()
    {
        // Resets everything a calculation produces: the points, the surface points (set to null
        // rather than empty) and both indices, then redraws. Each calculation path calls this
        // first, so a path that returns early leaves an empty chart.
        ElevationProfile.Points.Clear();

        SurfacePoints = null;

        MaxIndex = 0;
        CurrentIndex = 0;

        ElevationProfile.RefreshView();
    }

    #endregion Handle Incoming Messages

    #region Public properties

    /// <summary>
    /// Gets or sets the action that closes the view.
    /// </summary>
    public Action CloseAction { get; set; }

    /// <summary>
    /// Gets the main view model.
    /// </summary>
    public MainViewModel MainViewModel { get; }

    /// <summary>
    /// Gets or sets a value indicating whether message handling is suspended.
    /// </summary>
    internal bool IsMessagingSuspended
    {
        get
        {
            // Both accessors write a trace line, so every suspension check in the handlers and
            // calculations is logged.
            Trace.WriteLine($"{nameof(InspectorDialogViewModel)}.{nameof(IsMessagingSuspended)}.Get: {isMessagingSuspended}");
            return isMessagingSuspended;
        }
        set
        {
            SetProperty(ref isMessagingSuspended, value);
            Trace.WriteLine($"{nameof(InspectorDialogViewModel)}.{nameof(IsMessagingSuspended)}.Set: {IsMessagingSuspended}");
        }
    }

    /// <summary>
    /// Gets or sets the Track.
    /// </summary>
    public CurrentTrackViewModel Track
    {
        get => track;
        set => SetProperty(ref track, value);
    }

    /// <summary>
    /// Gets or sets the Route.
    /// </summary>
    public RouteViewModel Route
    {
        get => route;
        set => SetProperty(ref route, value);
    }

    /// <summary>
    /// Gets or sets the maximum index.
    /// </summary>
    public int MaxIndex
    {
        get => maxIndex;
        set => SetProperty(ref maxIndex, value);
    }

    /// <summary>
    /// Gets or sets the current index.
    /// </summary>
    public int CurrentIndex
    {
        get => currentIndex;
        set => SetProperty(ref currentIndex, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="InspectorDialogViewModel"/> is dragging.
    /// </summary>
    public bool IsDragActionActive
    {
        get => isDragActionActive;
        set => SetProperty(ref isDragActionActive, value);
    }

    /// <summary>
    /// Gets the elevation profile.
    /// </summary>
    public LineChartViewModel ElevationProfile => elevationProfile ??= new LineChartViewModel
    {
        Title = DorsaTia.Properties.Resources.TrackAnalysis_ElevationProfile,
        TitleX = DorsaTia.Properties.Resources.TrackAnalysis_DistanceKilometres,
        TitleY = DorsaTia.Properties.Resources.Trackanalysis_ElevationMetres,
        UnitX = "km",
        UnitY = "m"
    };

    /// <summary>
    /// Gets or sets the surface points.
    /// </summary>
    public IList<SurfacePoint> SurfacePoints
    {
        get => surfacePoints;
        set => SetProperty(ref surfacePoints, value);
    }

    #endregion Public properties

    #region Calculate elevation data

    /// <summary>
    /// One debouncer shared by the track, route and quick-route paths, so requests from all three
    /// sources go through the same instance; each call passes 200 as its delay argument.
    /// </summary>
    readonly DebounceHelper elevationDebounce = new DebounceHelper();
    /// <summary>
    /// Guards surfaceResolveCts in CancelSurfaceResolve and in both ResolveSurfacePoints overloads.
    /// </summary>
    readonly object surfaceResolveLock = new();

    void CalculateElevationProfile(CurrentTrackViewModel track)
    {
        // The task from DebounceAsync is discarded: callers of this track variant return at once
        // and cannot await or observe the calculation.
        elevationDebounce.DebounceAsync(async () =>
        {
            await CalculateElevationProfileInternalAsync(track);
        }, 200);
    }

    /// <summary>
    /// Calculates the elevation profile asynchronously.
    /// </summary>
    async Task CalculateElevationProfileInternalAsync(CurrentTrackViewModel track)
    {
        // A calculation requested while another one runs is dropped, not queued; the chart keeps
        // the result of the running one.
        if (IsMessagingSuspended)
        {
            return;
        }

        try
        {
            ClearElevationProfile();

            // Suspension starts here. It is lifted in finally, or earlier by ResolveSurfacePoints
            // once it assigns SurfacePoints.
            IsMessagingSuspended = true;

            // Needs a valid track with at least one point; otherwise only the redraw below runs,
            // on the chart that was already cleared.
            if ((track?.IsValid ?? false) && track.TrackPoints?.Count > 0)
            {
                // Make sure there is Elevation Data
                if (track.HasMissingElevationData)
                {
                    // Called synchronously on this path, whereas the route and quick-route paths
                    // await CalculateMetricsAsync.
                    track.CalculateTrackMetrics(forceCalculateMetrics: false);
                }

                ElevationProfile.DefaultFilename = track.DefaultName;

                // Transform into analysis points
                var trackPoints = GpxTrackPointAnalysis
                    .GetList(track.TrackPoints.Cast<GpxPoint>().ToList());

                // Returning here still runs finally, so suspension is lifted, but RefreshView is
                // skipped; ClearElevationProfile has already redrawn the empty chart.
                if (trackPoints.Count == 0)
                {
                    return;
                }

                // Add all the points
                var distance = 0.0;

                // X is the running sum of CalculatedDistanceFromPrevious over the kept points
                // only, so a point without elevation or with zero distance is skipped together
                // with its distance. Example: segments 0 (elevation 100), 0.5 (no elevation) and
                // 0.3 (elevation 120) give the single point (0.3, 120).
                foreach (var t in trackPoints.Where(p => p.Elevation.HasValue && p.CalculatedDistanceFromPrevious > 0))
                {
                    distance += t.CalculatedDistanceFromPrevious;
                    ElevationProfile.Points.Add(new Point(distance, t.Elevation.Value));
                }

                // Taken from the raw point count, not from the number of chart points: 150 track
                // points give 149 even if fewer points were plotted. A null track or point list
                // falls back to 0.
                MaxIndex = track?.TrackPoints?.Count - 1 ?? 0;

                // Compute surface-points
                await ResolveSurfacePoints(trackPoints);
            }

            ElevationProfile.RefreshView();
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"{nameof(InspectorDialogViewModel)}.{nameof(CalculateElevationProfile)} failed: {ex}",
                category: "Error");
        }
        finally
        {
            // Always lifted, including after an exception or an early return.
            IsMessagingSuspended = false;
        }
    }

    /// <summary>
    /// Resolve surface points
    /// </summary>
    /// <param name="trackPoints"></param>
    async Task ResolveSurfacePoints(List<GpxTrackPointAnalysis> trackPoints)
    {
        // With surface profiles disabled, nothing is resolved and SurfacePoints stays null from
        // the preceding clear.
        if (!MainViewModel.IsSurfaceProfileUsageEnabled)
        {
            return;
        }

        CancellationTokenSource cts;
        // Replaces any earlier resolve in one locked step: the old source is cancelled and
        // disposed and the new one installed, so at most one source is current at a time.
        lock (surfaceResolveLock)
        {
            if (surfaceResolveCts != null)
            {
                try
                {
                    if (!surfaceResolveCts.IsCancellationRequested)
                    {
                        surfaceResolveCts.Cancel();
                    }
                }
                catch { }
                try
                {
                    surfaceResolveCts.Dispose();
                }
                catch { }
            }

            surfaceResolveCts = new CancellationTokenSource();
            cts = surfaceResolveCts;
        }

        try
        {
            // Awaited outside the lock. From here on only the local cts is used, because the field
            // may already belong to a newer call.
            var points = await DorsaTia.Controls.Helpers.SurfaceResolver.ResolveAsync(trackPoints, cts.Token);

            // A cancelled resolve discards its result. Otherwise messaging is unsuspended before
            // the assignment, ahead of the calling path's finally, and a null result becomes an
            // empty list.
            if (!cts.IsCancellationRequested)
            {
                IsMessagingSuspended = false;
                SurfacePoints = points ?? new List<SurfacePoint>();
            }
        }
        catch (OperationCanceledException)
        {
            // ignore
        }
        catch (Exception ex)
        {
            // A failed resolve leaves an empty list, while ClearElevationProfile leaves null, so a
            // failure and a cleared chart differ as empty versus null.
            SurfacePoints = new List<SurfacePoint>();
            Trace.WriteLine($"{nameof(InspectorViewModel)}.ResolveAsync(track) failed: {ex}", "Error");
        }
        finally
        {
            lock (surfaceResolveLock)
            {
                // Disposes and nulls the field only if it still holds this call's source. A newer
                // call's source is left for that call, and a source that was replaced earlier was
                // already disposed by the call that replaced it.
                if (ReferenceEquals(surfaceResolveCts, cts))
                {
                    try { surfaceResolveCts.Dispose(); } catch { }
                    surfaceResolveCts = null;
                }
            }
        }
    }

    #endregion Calculate elevation data

    #region Calculate elevation profile

    async Task CalculateElevationProfileAsync(RouteViewModel route)
    {
        // Unlike the track variant, this returns the task from DebounceAsync and passes the route
        // through DebounceAsync's state argument instead of capturing it.
        await elevationDebounce.DebounceAsync(async (r) =>
        {
            await CalculateElevationProfileInternalAsync(r);
        }, route, 200);
    }

    /// <summary>
    /// Calculates the elevation profile.
    /// </summary>
    async Task CalculateElevationProfileInternalAsync(RouteViewModel route)
    {
        if (IsMessagingSuspended)
        {
            return;
        }

        try
        {
            ClearElevationProfile();

            IsMessagingSuspended = true;

            // CalculatedPoints is counted with Count(), so a null or empty sequence skips straight
            // to the redraw.
            if ((route?.IsValid ?? false) && route.CalculatedPoints?.Count() > 0)
            {
                // Make sure there is elevation data to calculate the distribution (via second thread)
                if (route.HasMissingElevationData)
                {
                    // Awaited while messaging is still suspended, so messages that arrive during
                    // the metric calculation are dropped.
                    await route.CalculateMetricsAsync();
                }

                ElevationProfile.DefaultFilename = route.FilenameJPG;

                // The analysis list is built from the TakeMax(2000) result, while MaxIndex below
                // uses the full CalculatedPoints count.
                var trackPoints = GpxTrackPointAnalysis
                    .GetList(route.CalculatedPoints.Cast<GpxPoint>().ToList().TakeMax(2000));

                if (trackPoints.Count == 0)
                {
                    return;
                }

                // Add all the points
                try
                {
                    var distance = 0.0;

                    // Notifications are suspended for the bulk add. Finally resumes them even if
                    // adding fails, and the path then continues with whatever points were added.
                    ElevationProfile.Points.SuspendNotifications();

                    foreach (var t in trackPoints.Where(p => p.Elevation.HasValue && p.CalculatedDistanceFromPrevious > 0))
                    {
                        distance += t.CalculatedDistanceFromPrevious;
                        ElevationProfile.Points.Add(new Point(distance, t.Elevation.Value));
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"{nameof(InspectorDialogViewModel)}: Adding points to elevation profile failed: {ex}", "Error");
                }
                finally
                {
                    ElevationProfile.Points.ResumeNotifications();
                }

                // Counts all calculated points, not the TakeMax result: a route with 5000
                // calculated points gives 4999.
                MaxIndex = route?.CalculatedPoints?.Count() - 1 ?? 0;

                // Compute surface-points
                await ResolveSurfacePoints(route);
            }

            ElevationProfile.RefreshView();
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"{nameof(InspectorDialogViewModel)}.{nameof(CalculateElevationProfile)} failed: {ex}",
                category: "Error");
        }
        finally
        {
            IsMessagingSuspended = false;
        }
    }

    /// <summary>
    /// Resolve surface points
    /// </summary>
    /// <param name="route"></param>
    async Task ResolveSurfacePoints(RouteViewModel route)
    {
        if (!MainViewModel.IsSurfaceProfileUsageEnabled)
        {
            return;
        }

        CancellationTokenSource cts;
        lock (surfaceResolveLock)
        {
            if (surfaceResolveCts != null)
            {
                try
                {
                    if (!surfaceResolveCts.IsCancellationRequested)
                    {
                        surfaceResolveCts.Cancel();
                    }
                }
                catch { }
                try
                {
                    surfaceResolveCts.Dispose();
                }
                catch { }
            }

            surfaceResolveCts = new CancellationTokenSource();
            cts = surfaceResolveCts;
        }

        try
        {
            // This overload resolves from the route's CalculatedPoints directly, not from the
            // analysis list used for the chart. Otherwise it follows the same cancel, replace and
            // dispose steps as the track overload.
            var points = await DorsaTia.Controls.Helpers.SurfaceResolver.ResolveAsync(route?.CalculatedPoints, cts.Token);

            if (!cts.IsCancellationRequested)
            {
                IsMessagingSuspended = false;
                SurfacePoints = points ?? new List<SurfacePoint>();
            }
        }
        catch (OperationCanceledException)
        {
            // ignore
        }
        catch (Exception ex)
        {
            SurfacePoints = new List<SurfacePoint>();
            Trace.WriteLine($"{nameof(InspectorViewModel)}.ResolveAsync(route) failed: {ex}", "Error");
        }
        finally
        {
            lock (surfaceResolveLock)
            {
                if (ReferenceEquals(surfaceResolveCts, cts))
                {
                    try { surfaceResolveCts.Dispose(); } catch { }
                    surfaceResolveCts = null;
                }
            }
        }
    }

    #endregion Calculate elevation profile

    #region Calculate elevation profile (Quick Route)

    async Task CalculateElevationProfileAsync(List<MapPolyline> polylines)
    {
        await elevationDebounce.DebounceAsync(async () =>
        {
            await CalculateElevationProfileInternalAsync(polylines);
        }, 200);
    }

    async Task CalculateElevationProfileInternalAsync(List<MapPolyline> polylines)
    {
        if (IsMessagingSuspended)
        {
            return;
        }

        try
        {
            ClearElevationProfile();

            IsMessagingSuspended = true;

            // Proceeds only if at least one polyline has a location; a null list counts as empty.
            if (polylines?.Any(l => l.Locations.Any()) ?? false)
            {
                // A temporary RouteViewModel built from the polylines; it is used only for this
                // calculation and is never stored in Route.
                var route = new RouteViewModel(polylines);

                // Without calculated points nothing is plotted, and only the redraw below runs.
                if (route.HasCalculatedPoints)
                {
                    // Make sure there is elevation data to calculate the distribution (via second thread)
                    if (route.HasMissingElevationData)
                    {
                        await route.CalculateMetricsAsync();
                    }

                    ElevationProfile.DefaultFilename = route.FilenameJPG;

                    // Transform into analysis points
                    var trackPoints = GpxTrackPointAnalysis.GetList(route.CalculatedPoints.Cast<GpxPoint>().ToList());

                    if (trackPoints.Count == 0)
                    {
                        return;
                    }

                    // Add all the points
                    var distance = 0.0;

                    foreach (var t in trackPoints.Where(p => p.Elevation.HasValue && p.CalculatedDistanceFromPrevious > 0))
                    {
                        distance += t.CalculatedDistanceFromPrevious;
                        ElevationProfile.Points.Add(new Point(distance, t.Elevation.Value));
                    }

                    // This reads the local quick route, so MaxIndex follows its calculated points.
                    MaxIndex = route.CalculatedPoints?.Count() - 1 ?? 0;

                    // Compute surface-points
                    await ResolveSurfacePoints(trackPoints);
                }
            }

            ElevationProfile.RefreshView();
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"{nameof(InspectorDialogViewModel)}.{nameof(CalculateElevationProfile)} failed: {ex}", category: "Error");
        }
        finally
        {
            IsMessagingSuspended = false;
        }
    }

    #endregion Calculate elevation profile (Quick Route)

    #region RefreshElevationProfileCommand

    /// <summary>
    /// Can always execute. The handler does nothing when neither Track nor Route is set, and that
    /// includes an open quick route.
    /// </summary>
    public ICommand RefreshElevationProfileCommand => refreshElevationProfileCommand ??= new CommandHandler(async () => await ExecuteRefreshElevationProfileCommand(), () => true);
    ICommand refreshElevationProfileCommand;

    /// <summary>
    /// Executes the refresh elevation profile command.
    /// </summary>
    async Task ExecuteRefreshElevationProfileCommand()
    {
        try
        {
            if (Track != null)
            {
                // Existing elevations are removed first, so the recalculation starts from none. If
                // none come back, the chart is cleared rather than plotted.
                ElevationHelper.RemoveElevationData(Track.TrackViewModels);
                await ElevationHelper.CalculateElevationData(MainViewModel.Parent, Track.TrackViewModels);
                if (Track.HasElevationData)
                {
                    // The track rebuild is not awaited, so the command finishes before its chart
                    // does.
                    CalculateElevationProfile(Track);
                }
                else
                {
                    ClearElevationProfile();
                }
            }
            else if (Route != null)
            {
                ElevationHelper.RemoveElevationData(Route);
                await ElevationHelper.CalculateElevationData(Route);
                if (Route.HasElevationData)
                {
                    await CalculateElevationProfileAsync(Route);
                }
                else
                {
                    ClearElevationProfile();
                }
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"{nameof(InspectorDialogViewModel)}.{nameof(ExecuteRefreshElevationProfileCommand)} failed: {ex}", "Error");
        }
    }

    #endregion RefreshElevationProfileCommand

    #region Additional functionality

    #region CloseCommand

    public ICommand CloseCommand => closeCommand ??= new CommandHandler(() => ExecuteCloseCommand(), () => true);
    ICommand closeCommand;

    /// <summary>
    /// Executes the  close command.
    /// </summary>
    void ExecuteCloseCommand()
    {
        // CloseAction is invoked without a null check, so the view must assign it before this
        // command can run.
        CloseAction();
    }

    #endregion CloseCommand

    #region EnterFullScreenCommand

    /// <summary>
    /// Can execute only outside full screen; the request goes out as a message and does not change
    /// MainViewModel directly.
    /// </summary>
    public ICommand EnterFullScreenCommand => enterFullScreenCommand ??= new CommandHandler(() => ExecuteEnterFullScreenCommand(), () => !MainViewModel.IsFullScreen);
    ICommand enterFullScreenCommand;

    /// <summary>
    /// Executes the enter full screen command.
    /// </summary>
    void ExecuteEnterFullScreenCommand()
    {
        Messenger.Default.Send(new FullScreenRequestMessage(true));
    }

    #endregion

    #region LeaveFullScreenCommand

    /// <summary>
    /// Leaving full screen is blocked while quick routing is active.
    /// </summary>
    public ICommand LeaveFullScreenCommand => leaveFullScreenCommand ??= new CommandHandler(() => ExecuteLeaveFullScreenCommand(), () => MainViewModel.IsFullScreen && !MainViewModel.IsQuickRoutingActive);
    ICommand leaveFullScreenCommand;

    /// <summary>
    /// Executes the leave full screen command.
    /// </summary>
    void ExecuteLeaveFullScreenCommand()
    {
        Messenger.Default.Send(new FullScreenRequestMessage(false));
    }

    #endregion

    #region ToggleMapControlsCommand

    /// <summary>
    /// Like the Street View command, unavailable while quick routing is active.
    /// </summary>
    public ICommand ToggleMapControlsCommand => toggleMapControlsCommand ??= new CommandHandler(() => ExecuteToggleMapControlsCommand(), () => !MainViewModel.IsQuickRoutingActive);
    ICommand toggleMapControlsCommand;

    /// <summary>
    /// Executes the toggle map controls command.
    /// </summary>
    void ExecuteToggleMapControlsCommand()
    {
        Messenger.Default.Send(new ToggleMapControlsMessage());
    }

    #endregion ToggleMapControlsCommand

    #endregion Additional functionality

    #region PreviousTrackOrRouteCommand

    public ICommand PreviousTrackOrRouteCommand => previousTrackOrRouteCommand ??= new CommandHandler(() => ExecutePreviousTrackOrRouteCommand(), () => true);
    ICommand previousTrackOrRouteCommand;

    /// <summary>
    /// Executes the previous track or route command.
    /// </summary>
    void ExecutePreviousTrackOrRouteCommand()
    {
        // Sends both current selections; the receiver decides which one to step from.
        Messenger.Default.Send(new SelectTrackOrRouteMessage(SelectTrackOrRouteMessage.DirectionEnum.Previous, Track, Route));
    }

    #endregion PreviousTrackOrRouteCommand

    #region NextTrackOrRouteCommand

    public ICommand NextTrackOrRouteCommand => nextTrackOrRouteCommand ??= new CommandHandler(() => ExecuteNextTrackOrRouteCommand(), () => true);
    ICommand nextTrackOrRouteCommand;

    /// <summary>
    /// Executes the next track or route command.
    /// </summary>
    void ExecuteNextTrackOrRouteCommand()
    {
        Messenger.Default.Send(new SelectTrackOrRouteMessage(SelectTrackOrRouteMessage.DirectionEnum.Next, Track, Route));
    }

    #endregion NextTrackOrRouteCommand

    #region ShowStreetViewCommand

    public ICommand ShowStreetViewCommand => showStreetViewCommand ??= new CommandHandler(() => ExecuteShowStreetViewCommand(), () => !MainViewModel.IsQuickRoutingActive);
    ICommand showStreetViewCommand;

    /// <summary>
    /// Executes the show StreetView command.
    /// </summary>
    void ExecuteShowStreetViewCommand()
    {
        // Toggle StreetView
        if (MainViewModel.ShowStreetViewCommand.CanExecute(null))
        {
            // MainViewModel's command runs only if it allows it. The state is checked afterwards,
            // so the index message goes out whenever either Street View mode ends up active,
            // including when one already was and the command could not run.
            MainViewModel.ShowStreetViewCommand.Execute(null);
        }

        // See if it was activated
        if (MainViewModel.IsStreetViewActive || MainViewModel.IsExternalStreetViewActive)
        {
            // Navigate to the current street view point 
            Messenger.Default.Send(new ElevationProfileCurrentIndexChangedMessage(CurrentIndex));
        }
    }

    #endregion ShowStreetViewCommand

    #region ShowSurfaceBarCommand

    /// <summary>
    /// Offered only while surface profiles are off. HideSurfaceBarCommand has the opposite
    /// condition, so exactly one of the two can execute at any moment.
    /// </summary>
    public ICommand ShowSurfaceBarCommand => showSurfaceBarCommand ?? (showSurfaceBarCommand = new CommandHandler(() => ExecuteShowSurfaceBarCommand(), () => !MainViewModel.IsSurfaceProfileUsageEnabled));
    ICommand showSurfaceBarCommand;

    /// <summary>
    /// Executes the show surface bar command.
    /// </summary>
    void ExecuteShowSurfaceBarCommand()
    {
        MainViewModel.IsSurfaceProfileUsageEnabled = true;

        try
        {
            // Load points again
            if (SurfacePoints.IsNullOrEmpty())
            {
                // Surface points are produced only by a full calculation, so an empty
                // SurfacePoints triggers a complete profile rebuild for the current track or
                // route; an open quick route is not reloaded here.
                if (Track != null)
                {
                    CalculateElevationProfile(Track);
                }
                else if (Route != null)
                {
                    // The returned task is discarded, so this try sees only what happens before
                    // the call returns.
                    _ = CalculateElevationProfileAsync(Route);
                }
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"{nameof(InspectorDialogViewModel)}.{nameof(ExecuteShowSurfaceBarCommand)} failed: {ex}", category: "Error");
        }
    }

    #endregion ShowSurfaceBarCommand

    #region HideSurfaceBarCommand

    public ICommand HideSurfaceBarCommand => hideSurfaceBarCommand ?? (hideSurfaceBarCommand = new CommandHandler(() => ExecuteHideSurfaceBarCommand(), () => MainViewModel.IsSurfaceProfileUsageEnabled));
    ICommand hideSurfaceBarCommand;

    /// <summary>
    /// Executes the hide surface bar command.
    /// </summary>
    void ExecuteHideSurfaceBarCommand()
    {
        // Only the flag is cleared; SurfacePoints and any running resolve are left as they are.
        MainViewModel.IsSurfaceProfileUsageEnabled = false;
    }

    #endregion HideSurfaceBarCommand
}
