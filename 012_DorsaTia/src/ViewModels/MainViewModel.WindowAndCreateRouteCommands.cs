/*
 * Sorts the route list, drives the window chrome and UI zoom, and creates, extends or splits
 * routes and tracks from a map location, search result or POI. Each command is a CommandHandler
 * built on first read and cached in its backing field. Their can-execute lambdas check the user
 * profile mode and whether an editor, animation, video render, info-sites view, quick routing or
 * initialization is active. Map-driven actions share LastClickedMapLocation: the route and
 * via-point core methods overwrite it, and the commands read it. Route changes end by queuing a
 * recalculation with RoutingManager or by redrawing the route on the map.
 */
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Diagnostics;
using System.Linq;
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
using DorsaTia.Routing;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
  public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
  {
    #region Methods

    #region Routing

    /// <summary>
    /// Gives each route a SortingId equal to its rank under the chosen criterion and direction,
    /// then sorts Routes in place by that id. For example, routes named C, A and B sorted ascending
    /// by Name get A=0, B=1 and C=2. An unhandled criterion leaves orderedRoutes null, so nothing
    /// is reordered, but the filter is still reassigned.
    /// </summary>
    private void UpdateRouteSorting(RouteSortingCriteriaEnum selectedRouteSorting, bool isAscending)
    {
      try
      {
        // Captured here and assigned back once sorting is done, so the HashTagFilter setter runs
        // again with the same value after the reordering.
        string hashTagFilter = HashTagFilter;

        // Remembered so the same route can be found again by GUID if CurrentRoute is null after
        // the sort.
        string selectedRouteGuid = CurrentRoute?.GUID;

        IOrderedEnumerable<RouteViewModel> orderedRoutes = null;
        switch (selectedRouteSorting)
        {
          case RouteSortingCriteriaEnum.Name:
            orderedRoutes = isAscending ? Routes.OrderBy(t => t.Name) : Routes.OrderByDescending(t => t.Name); break;
          case RouteSortingCriteriaEnum.DateTime:
            orderedRoutes = isAscending ? Routes.OrderBy(t => t.Start) : Routes.OrderByDescending(t => t.Start); break;
          case RouteSortingCriteriaEnum.Duration:
            orderedRoutes = isAscending ? Routes.OrderBy(t => t.Duration) : Routes.OrderByDescending(t => t.Duration); break;
          case RouteSortingCriteriaEnum.Distance:
            orderedRoutes = isAscending ? Routes.OrderBy(t => t.Distance) : Routes.OrderByDescending(t => t.Distance); break;
        }
        if (orderedRoutes != null)
        {
          int count = 0;

          // OrderBy buffers the routes when this loop starts, and the loop ends before Routes.Sort
          // runs, so the in-place sort does not disturb this enumeration.
          foreach (var track in orderedRoutes)
          {
            track.SortingId = count++;
          }

          Routes.Sort(r => r.SortingId, new CompareHelperInt());

          // Restores the selection by the saved GUID only when the sort has left CurrentRoute
          // null.
          if (CurrentRoute == null) { CurrentRoute = Routes.FirstOrDefault(r => r.GUID == selectedRouteGuid); }
        }

        HashTagFilter = hashTagFilter;
      }
      catch (Exception ex)
      {
        // Failures are only traced under the Error category, and the list may be left partly
        // renumbered.
        Trace.Write(string.Format("MainViewModel.UpdateRouteSorting failed: {0}", ex), "Error");
      }
    }

    #endregion

    #region ICommand Properties

    /// <summary>
    /// Gets the ICommand that is used to toggle the side menu. 
    /// </summary>
    public ICommand ToggleSideMenuCommand
    {
      get
      {
        // Created on first read and cached, so every binding gets the same command instance, and
        // it can always execute.
        return toggleSideMenuCommand ?? (toggleSideMenuCommand = new CommandHandler(() => ExecuteToggleSideMenuCommand(), () => { return true; }));
      }
    }
    private void ExecuteToggleSideMenuCommand()
    {
      IsSideMenuVisible = !IsSideMenuVisible;
    }

    /// <summary>
    /// Gets the ICommand that is used to disiable/enable the main menu. 
    /// </summary>
    public ICommand ToggleMainMenuCommand
    {
      get
      {
        return toggleMainMenuCommand ?? (toggleMainMenuCommand = new CommandHandler(() => ExecuteToggleMainMenuCommand(), () => { return true; }));
      }
    }
    private void ExecuteToggleMainMenuCommand()
    {
      IsMainMenuEnabled = !IsMainMenuEnabled;
    }

    /// <summary>
    /// Gets the ICommand that is used to reset the zoom factor of the UI. 
    /// </summary>
    public ICommand ResetZoomCommand
    {
      get
      {
        return resetZoomCommand ?? (resetZoomCommand = new CommandHandler(() => ExecuteResetZoomCommand(), () => { return true; }));
      }
    }
    private void ExecuteResetZoomCommand()
    {
      // 1 is the unscaled size; ZoomIn and ZoomOut move away from it in steps of 0.1.
      UIZoomFactor = 1d;
    }

    /// <summary>
    /// Gets the ICommand that is used to decrease the zoom factor of the UI. 
    /// </summary>
    public ICommand ZoomOutCommand
    {
      get
      {
        return zoomOutCommand ?? (zoomOutCommand = new CommandHandler(() => ExecuteZoomOutCommand(), () => { return true; }));
      }
    }
    private void ExecuteZoomOutCommand()
    {
      // Steps down by 0.1 and clamps at 0.5. For example, 0.55 becomes 0.45 and is then set to
      // 0.5. The clamp also absorbs floating point drift from repeated tenths.
      UIZoomFactor = UIZoomFactor - 0.1d;
      if (UIZoomFactor < 0.5d) { UIZoomFactor = 0.5d; }
    }

    /// <summary>
    /// Gets the ICommand that is used to increase the zoom factor of the UI. 
    /// </summary>
    public ICommand ZoomInCommand
    {
      get
      {
        return zoomInCommand ?? (zoomInCommand = new CommandHandler(() => ExecuteZoomInCommand(), () => { return true; }));
      }
    }
    private void ExecuteZoomInCommand()
    {
      // Steps up by 0.1 and clamps at 2.0. For example, 1.95 becomes 2.05 and is then set to 2.0.
      UIZoomFactor = UIZoomFactor + 0.1d;
      if (UIZoomFactor > 2.0d) { UIZoomFactor = 2.0d; }
    }

    public ICommand MinimizeCommand
    {
      get
      {
        return minimizeCommand ?? (minimizeCommand = new CommandHandler(() => ExecuteMinimizeCommand(), () => true));
      }
    }
    private void ExecuteMinimizeCommand()
    {
      // Parent is the hosting window, and the minimize, maximize and restore commands only set its
      // WindowState.
      Parent.WindowState = WindowState.Minimized;
    }

    public ICommand MaximizeCommand
    {
      get
      {
        return maximizeCommand ?? (maximizeCommand = new CommandHandler(() => ExecuteMaximizeCommand(), () => true));
      }
    }
    private void ExecuteMaximizeCommand()
    {
      Parent.WindowState = WindowState.Maximized;
    }

    public ICommand RestoreCommand
    {
      get
      {
        return restoreCommand ?? (restoreCommand = new CommandHandler(() => ExecuteRestoreCommand(), () => true));
      }
    }
    private void ExecuteRestoreCommand()
    {
      Parent.WindowState = WindowState.Normal;
    }

    public ICommand CloseCommand
    {
      get
      {
        return closeCommand ?? (closeCommand = new CommandHandler(() => ExecuteCloseCommand(), () => true));
      }
    }
    /// <summary>
    /// Declared async void, so every failure has to be caught here. The steps run in order: report
    /// usage, broadcast the shutdown request, close the window position manager, then close the
    /// window. If any step throws, the later ones are skipped and the window stays open.
    /// </summary>
    private async void ExecuteCloseCommand()
    {
      try
      {
        await LicenseManager.Current.ReportUsage(UsageRequest.ActionEnum.ApplicationStop);

        Messenger.Default.Send(new ApplicationShutdownRequestMessage());

        WindowPositionManager.Current.Close();

        Parent.Close();
      }
      catch (Exception ex)
      {
        Trace.WriteLine(string.Format("MainViewModel.ExecuteCloseCommand failed: {0}", ex), "Error");
        // Flushed so the error reaches the trace listeners even if the process exits soon after.
        Trace.Flush();
      }
    }

    /// <summary>
    /// Gets the ICommand that creates a new preceding route from the current location. 
    /// </summary>
    public ICommand CreatePrecedingRouteFromLocationCommand
    {
      get
      {
        return createPrecedingRouteFromLocationCommand ?? (createPrecedingRouteFromLocationCommand = new CommandHandler(async () => await ExecuteCreatePrecedingRouteFromLocationCommand(), () =>
        {
          // Prepending needs expert mode, online mode and a valid current route with at least two
          // points, and none of the exclusive views or modes may be active.
          return
            UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert) &&
            !IsOfflineModeActive &&
            IsCurrentRouteValid &&
            CurrentRoute.RoutePoints.Count() >= 2 &&
            !IsTrackEditorVisible &&
            !IsAnimateTrackActive && !IsRenderVideoActive &&
            !IsInfoSitesViewActive &&
            !IsQuickRoutingActive &&
            !IsInitializing;
        }));
      }
    }
    private async Task ExecuteCreatePrecedingRouteFromLocationCommand()
    {
      // The helper receives the current route and the last clicked location and builds the route
      // that leads into it.
      await RoutingHelper.CreatePrecedingRoute(this, CurrentRoute, LastClickedMapLocation);
    }

    /// <summary>
    /// Gets the ICommand that creates a new subsequent route up to the current location.   
    /// </summary>
    public ICommand CreateSubsequentRouteToLocationCommand
    {
      get
      {
        return createSubsequentRouteToLocationCommand ?? (createSubsequentRouteToLocationCommand = new CommandHandler(async () => await ExecuteCreateSubsequentRouteToLocationCommand(), () =>
        {
          // Uses the same gate as the preceding-route command, because both extend the current
          // route through the routing service.
          return
          UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert) &&
          !IsOfflineModeActive &&
          IsCurrentRouteValid &&
          CurrentRoute.RoutePoints.Count() >= 2 &&
          !IsTrackEditorVisible &&
          !IsAnimateTrackActive && !IsRenderVideoActive &&
          !IsInfoSitesViewActive &&
          !IsQuickRoutingActive &&
          !IsInitializing;
        }));
      }
    }
    private async Task ExecuteCreateSubsequentRouteToLocationCommand()
    {
      // Routes from the current route up to the last clicked location.
      await RoutingHelper.CreateSubsequentRoute(this, CurrentRoute, LastClickedMapLocation);
    }

    /// <summary>
    /// Gets the ICommand that creates a route from the last clicked location on the map
    /// </summary> 
    public ICommand CreateRouteFromClickedLocationCommand
    {
      get
      {
        return createRouteFromClickedLocationCommand ?? (createRouteFromClickedLocationCommand = new CommandHandler(async () => await ExecuteCreateRouteFromClickedLocationCommand(), () =>
        {
          // Unlike the other route commands, this needs neither expert mode, online mode nor an
          // existing route. Only the exclusive modes block it.
          return
            !IsTrackEditorVisible &&
            !IsAnimateTrackActive && !IsRenderVideoActive &&
            !IsInfoSitesViewActive &&
            !IsQuickRoutingActive &&
            !IsInitializing;
        }));
      }
    }
    private async Task ExecuteCreateRouteFromClickedLocationCommand()
    {
      // With automatic renaming on, the location name is looked up and awaited before the point is
      // created. Otherwise the point gets a null name.
      if (Settings.Default.IsRenameRoutePointsAutomaticallyEnabled)
      {
        string displayName = await WayPointResolver.TryGetLocationName(LastClickedMapLocation);
        await CreateRouteFromLocationCore(LastClickedMapLocation, displayName);
      }
      else
      {
        await CreateRouteFromLocationCore(LastClickedMapLocation, null);
      }
    }

    /// <summary>
    /// Creates a route point at the given location.
    /// </summary>
    public void CreateViaPointFromLocation(SearchResultItem searchResultItem)
    {
      // The search result's name becomes the point name. Any failure is reported inside the core
      // method.
      CreateViaPointFromLocationCore(searchResultItem.Location, searchResultItem.Name);
    }

    /// <summary>
    /// Creates a routepoint at the given location.
    /// </summary>
    public void CreateRouteFromLocation(SearchResultItem searchResultItem)
    {
      // The task is not awaited. FireAndForgetSafe gets a handler that traces the error, but the
      // core method already catches its own exceptions and shows them in a message box.
      CreateRouteFromLocationCore(searchResultItem.Location, searchResultItem.Name).FireAndForgetSafe(ex => { Trace.WriteLine(string.Format("CreateRouteFromLocationCore failed: {0}", ex), "Error"); });
    }

    /// <summary>
    /// Creates a routepoint at the given location.
    /// </summary>
    public void CreateRouteFromPOI(PoiViewModel poi)
    {
      // Passing the POI lets the new point be marked as a via point for it.
      CreateRouteFromLocationCore(poi.Location, poi.Name, poi).FireAndForgetSafe(ex => { Trace.WriteLine(string.Format("CreateRouteFromLocationCore failed: {0}", ex), "Error"); });
    }

    /// <summary>
    /// Creates a new route at the given location.
    /// </summary>
    private async Task CreateRouteFromLocationCore(Location location, string routePointName, PoiViewModel poi = null)
    {
      try
      {
        // Stored even when null, so later commands that read LastClickedMapLocation see this
        // call's location.
        LastClickedMapLocation = location;

        if (LastClickedMapLocation != null)
        {
          // Numbered 1 and given color 0 because it becomes the first point, both when prepended
          // and when it starts a new route.
          var clickedRoutePoint = new EditGpxRoutePointViewModel(new GpxRoutePoint { Latitude = location.Latitude, Longitude = location.Longitude }, 1, routePointName, ColorHelper.GetColor(0));
          if (poi != null) { clickedRoutePoint.SetViaPoint(poi); }

          if (IsCurrentRouteValid)
          {
            // Captured before the insert so the preceding route can later be updated relative to
            // the former first point.
            var oldFirstPoint = CurrentRoute.RoutePoints.FirstOrDefault();
            if (CurrentRoute.RoutePoints.Count == 0)
            {
              // A route with no points just receives this one, with no routing, since there is
              // nothing to route between.
              CurrentRoute.RoutePoints.Add(clickedRoutePoint);
            }
            else
            {
              CurrentRoute.InsertRoutePoint(clickedRoutePoint, true, true);
              var nextPoint = CurrentRoute.RoutePoints.GetNext(clickedRoutePoint);
              // After prepending, the point that now follows the new one has its via-point flag
              // cleared. The recalculation is then queued rather than run inline.
              if(nextPoint != null) { nextPoint.SetViaPoint(false); }
              RoutingManager.Current.CalculateRouteQueued(CurrentRoute, true);
            }
            // The insert shifted every position, so numbers and colors are reassigned across the
            // whole route.
            CurrentRoute.UpdateRoutePointColorsAndNumbers();
            clickedRoutePoint.IsSelected = true;

            DisplayRouteOnMap(CurrentRoute, false, false);

            // Only a route that already had points can have a preceding route to update. This is
            // the only awaited step, so the route is already shown on the map before it runs.
            if (oldFirstPoint != null)
            {
              await RoutingHelper.UpdatePrecedingRouteAsync(this, CurrentRoute, oldFirstPoint);
            }
          }
          else
          {
            // The new route is created with Routes.Count as its first argument and an empty
            // GpxRoute.
            var route = new RouteViewModel(Routes.Count, new GpxRoute(), null, null, null);

            // The route takes the point's name only when one was resolved or supplied.
            if (!string.IsNullOrEmpty(routePointName)) { route.Name = routePointName; }

            clickedRoutePoint.IsSelected = true;
            clickedRoutePoint.IsPushPinVisible = true;
            if (poi != null) { clickedRoutePoint.SetViaPoint(poi); }
            route.RoutePoints.Add(clickedRoutePoint);

            AddRouteToRoutes(route);
            route.IsSelected = true;

            // Zooms only when the point has a location and lies outside the visible map bounds.
            // Otherwise the view is left unchanged.
            bool zoomToShow = clickedRoutePoint.HasLocation && !Map.BoundingRectangle.Intersects(clickedRoutePoint.GetLocation().GetLocationRect());
            DisplayRouteOnMap(route, zoomToShow, false);
          }
        }
      }
      catch (Exception ex)
      {
        // Errors are shown to the user and not rethrown, so callers never see them.
        MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
      }
    }

    /// <summary>
    /// Creates a route point at the given location.
    /// </summary>
    public void CreateViaPointFromLocation(Location location)
    {
      CreateViaPointFromLocationCore(location, null);
    }

    /// <summary>
    /// Creates a new route point at the given location.
    /// </summary>
    private void CreateViaPointFromLocationCore(Location location, string routePointName = null)
    {
      try
      {
        LastClickedMapLocation = location;

        // A via point is added only to a current route with at least two points. With fewer, only
        // LastClickedMapLocation changes. The inner check repeats these tests and also requires a
        // valid location.
        if (LastClickedMapLocation != null && CurrentRoute != null && CurrentRoute.RoutePoints.Count >= 2)
        {
          if (location != null && location.IsValid() && CurrentRoute != null && CurrentRoute.RoutePoints.Count > 0)
          {
            int count = CurrentRoute.RoutePoints.Count;

            var gpxRoutePoint = new GpxRoutePoint { Latitude = location.Latitude, Longitude = location.Longitude };
            // Numbered count + 1 and colored with index count as if appended. For example, a
            // three-point route gives number 4 and color index 3. InsertPoint decides where it
            // actually goes.
            var editGpxRoutePoint = new EditGpxRoutePointViewModel(gpxRoutePoint, count + 1, "", ColorHelper.GetColor(count));

            CurrentRoute.InsertPoint(editGpxRoutePoint, true, true);

            // The preceding point's calculated segments are cleared before the queued
            // recalculation, which then recomputes the path up to the new point.
            var prevEditGpxRoutePoint = CurrentRoute.RoutePoints.GetPrevious(editGpxRoutePoint);
            prevEditGpxRoutePoint?.ClearCalculatedRoutes();

            RoutingManager.Current.CalculateRouteQueued(CurrentRoute, true);
          }
        }
      }
      catch (Exception ex)
      {
        MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
      }
    }

    public ICommand SplitTrackAtClickedLocationCommand
    {
      get
      {
        return splitTrackAtClickedLocationCommand ?? (splitTrackAtClickedLocationCommand = new CommandHandler(() => ExecuteSplitTrackAtClickedLocationCommand(), () =>
        {
          // Splitting a track needs expert mode and a valid current track, with no multi-track
          // info, no current route and no exclusive mode active.
          return
            UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert) &&
            IsCurrentTrackValid &&
            !IsMultiTrackInfoVisible &&
            !IsCurrentRouteValid &&
            !IsTrackEditorVisible &&
            !IsAnimateTrackActive && !IsRenderVideoActive &&
            !IsInfoSitesViewActive &&
            !IsQuickRoutingActive &&
            !IsInitializing;
        }));
      }
    }
    /// <summary>
    /// Declared async void, so errors are caught here. If the location does not validate, the
    /// command stops without any message.
    /// </summary>
    private async void ExecuteSplitTrackAtClickedLocationCommand()
    {
      try
      {
        var validatedLocation = await WayPointResolver.ValidateLocationAsync(LastClickedMapLocation);
        if (validatedLocation == null) { return; }

        SplitTrackAtLocationCore(LastClickedMapLocation, validatedLocation.Name);
      }
      catch (Exception ex)
      {
        MessageBoxEx.Show(Parent, "Splitting the current track faild: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
      }
    }

    public ICommand SplitRouteAtClickedLocationCommand
    {
      get
      {
        return splitRouteAtClickedLocationCommand ?? (splitRouteAtClickedLocationCommand = new CommandHandler(() => ExecuteSplitRouteAtClickedLocationCommand(), () =>
        {
          // Splitting a route needs a valid current route with more than one point and no current
          // track, which mirrors the track split gate.
          return
            UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert) &&
            !IsOfflineModeActive &&
            !IsCurrentTrackValid &&
            IsCurrentRouteValid &&
            CurrentRoute.RoutePoints != null &&
            CurrentRoute.RoutePoints.Count > 1 &&
            !IsTrackEditorVisible &&
            !IsAnimateTrackActive && !IsRenderVideoActive &&
            !IsInfoSitesViewActive &&
            !IsQuickRoutingActive &&
            !IsInitializing;
        }));
      }
    }
    private async void ExecuteSplitRouteAtClickedLocationCommand()
    {
      try
      {
        // If the location does not validate, the command stops silently. Otherwise the resolved
        // name goes to the route split.
        var validatedLocation = await WayPointResolver.ValidateLocationAsync(LastClickedMapLocation);
        if (validatedLocation == null) { return; }

        SplitRouteAtLocationCore(LastClickedMapLocation, validatedLocation.Name);
      }
      catch (Exception ex)
      {
        MessageBoxEx.Show(Parent, "Splitting the current route faild: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
      }
    }

    /// <summary>
    /// Finds the first track point matching the location within the 0.5 tolerance passed to the
    /// helper, then splits the track there into two clones added as new tracks. Progress runs from
    /// 0 to 5 and the dialog is always closed in the finally block.
    /// </summary>
    private async void SplitTrackAtLocationCore(Location location, string name)
    {
      try
      {
        if (IsCurrentTrackValid && CurrentTrack.TrackPoints.Count > 1)
        {
          ProgressInfoManager.Current.Open(Parent, 0, 5, 1, Properties.Resources.Progress_SplittingTrack);

          var lastSelectedTrackPoint = GpxPointHelper.TryGetFirstMatchingTrackPoint(location, CurrentTrack.TrackPoints, 0.5);
          if (lastSelectedTrackPoint != null)
          {
            var index = CurrentTrack.TrackPoints.IndexOf(lastSelectedTrackPoint);
            // A split at the first or last point would leave one part with a single point, so the
            // user is asked to pick another point.
            if (CurrentTrack.TrackPoints.IsFirst(lastSelectedTrackPoint) || CurrentTrack.TrackPoints.IsLast(lastSelectedTrackPoint))
            {
              ProgressInfoManager.Current.Close(false);
              MessageDialog.Show(Parent, Properties.Resources.Message_SelectValidPointToSplitTrack);
              return;
            }

            var count = Tracks.Count;

            // For example, with 10 points split at index 4, cloneA gets GetPartialClone(0, 5),
            // which covers points 0 to 4, and cloneB gets GetPartialClone(4, 6), which covers
            // points 4 to 9. The split point appears in both parts.
            var countA = index;
            var countB = CurrentTrack.TrackPoints.Count - index;

            ProgressInfoManager.Current.ReportProgress(1);
            // The pre-increments give the clones the ids Tracks.Count + 1 and Tracks.Count + 2.
            var cloneA = CurrentTrack.GetPartialClone(0, countA + 1, ++count);
            ProgressInfoManager.Current.ReportProgress(2);
            var cloneB = CurrentTrack.GetPartialClone(index, countB, ++count);

            cloneA.Name = cloneA.Name + ":A";
            cloneB.Name = cloneB.Name + ":B";

            // The selection is cleared first so that cloneB ends up as the only selected track.
            TrackViewModel.ClearSelection(Tracks);

            ProgressInfoManager.Current.ReportProgress(3);
            cloneA.Color = ColorHelper.GetNewTrackColor(Tracks);
            await AddTrackToTracks(cloneA);
            ProgressInfoManager.Current.ReportProgress(4);
            // This color is picked after cloneA was added, so the choice sees cloneA in Tracks.
            cloneB.Color = ColorHelper.GetNewTrackColor(Tracks);
            cloneB.IsSelected = true;
            await AddTrackToTracks(cloneB);
          }
          else
          {
            // No track point matched within the tolerance, so the user is told to pick a valid
            // point.
            ProgressInfoManager.Current.Close(false);
            MessageDialog.Show(Parent, Properties.Resources.Message_SelectValidPointToSplitTrack);
          }
        }
      }
      catch (Exception ex)
      {
        MessageBoxEx.Show(Parent, "Splitting the current route faild: " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
      }
      finally
      {
        // Runs on every path, including the early returns, which have already closed the dialog
        // once.
        ProgressInfoManager.Current.Close(false);
      }
    }

    #endregion

    #endregion
  }
}
