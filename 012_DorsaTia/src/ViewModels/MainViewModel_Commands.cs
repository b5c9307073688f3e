/*
 * Implements the main view model's commands for opening routes in outside map services, changing
 * route colours, POI snapshots and searches, and saving tracks and routes to the local database.
 * Each public ICommand property creates its CommandHandler on first access and caches it in a
 * backing field. Each handler pairs an Execute method with a CanExecute predicate built from the
 * view model's mode flags and from whether a current track or route is valid. Most Execute methods
 * find their target by the GUID passed as the command parameter, hand it to a helper, dialog or
 * browser view, and report failures through ShowException. The database commands save items one by
 * one under a progress dialog. AddTrackToDatabaseCoreAsync copies a track's metrics into a
 * database record, writes its GPX file and then saves.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using DorsaTia.Core.Gpx;
using DorsaTia.Commands;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    #region Commands

    public partial class MainViewModel
    {
        /// <summary>
        /// Builds a Google Maps directions URL from a route's points and the current map view, then
        /// opens it in the modal browser. The guid is the command parameter that selects the route.
        /// </summary>
        private void ExecuteOpenRouteInGoogleMapsCommand(string guid)
        {
            try
            {
                //Collect the route points
                var route = Routes.FirstOrDefault(t => t.GUID == guid);
                // A route without a GUID match, or with fewer than two points, cannot form a
                // directions request, so nothing is opened and no error is shown.
                if (route != null && route.RoutePoints.Count > 1)
                {
                    var points = new List<EditGpxRoutePointViewModel>();
                    // Routes with more than 16 points are thinned so the URL does not carry every
                    // point. Routes with 16 or fewer points are sent unchanged.
                    if (route.RoutePoints.Count > 16)
                    {
                        // The first and last points are removed before RandomReduce(16) thins the
                        // inner points. They are added back on the next two lines so the
                        // directions still start and end where the route does. If RandomReduce
                        // returns at most 16 points, the URL holds at most 18.
                        points = route.RoutePoints.SkipFirst().SkipLast().ToList().RandomReduce(16);
                        points.Insert(0, route.RoutePoints.First());
                        points.Add(route.RoutePoints.Last());
                    }
                    else
                    {
                        points = route.RoutePoints.ToList();
                    }

                    //Build the url
                    var points_text = new StringBuilder();
                    // Each point becomes one path segment followed by "/". For example, points A,
                    // B and C give "A/B/C/" before the map-view part is appended.
                    foreach (var point in points)
                    {
                        points_text.Append(point.GetLocation().ToFormattedString());
                        points_text.Append("/");
                    }
                    // Appends the map centre and the zoom, rounded to two decimals with the
                    // invariant culture so the decimal separator is always a dot. A zoom of
                    // 12.3456 gives "12.35z".
                    points_text.Append("@" + Map.Center.ToFormattedString() + "," + Math.Round(Map.ZoomLevel, 2).ToString("0.00", CultureInfo.InvariantCulture) + "z");

                    //Navigate to url
                    ModalBrowserView2.NavigateTo(new Uri($"https://www.google.com/maps/dir/{points_text}").AbsoluteUri);
                }
            }
            catch (Exception ex)
            {
                // Errors from the lookup, the URL building or the navigation are shown to the user
                // and are not rethrown.
                ShowException(ex);
            }
        }

        /// <summary>
        /// This command is enabled only in the Expert profile, when online, and when a route is
        /// current and no track is. It is also disabled during animation, video rendering, the
        /// info-sites view and initialization.
        /// </summary>
        public ICommand OpenRouteInKurvigerCommand
        {
            get
            {
                return openRouteInKurvigerCommand ?? (openRouteInKurvigerCommand = new CommandHandler(
                           guid =>
                           {
                               // The command parameter is cast to string, so the binding must pass
                               // the route GUID.
                               ExecuteOpenRouteInKurvigerCommand((string) guid);
                           }, () =>
                           {
                               return
                                   UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert)
                                   && !IsOfflineModeActive
                                   && !IsCurrentTrackValid
                                   && IsCurrentRouteValid
                                   && !IsAnimateTrackActive
                                   && !IsRenderVideoActive
                                   && !IsInfoSitesViewActive
                                   && !IsInitializing;
                           }
                       ));
            }
        }

        /// <summary>
        /// Delegates entirely to KurvigerHelper, passing this view model so the helper can resolve
        /// the route by guid.
        /// </summary>
        private void ExecuteOpenRouteInKurvigerCommand(string guid)
        {
            KurvigerHelper.OpenRouteInKurviger(this, guid);
        }

        /// <summary>
        /// This is the track-side counterpart of the route TomTom command. It needs a valid current
        /// track and no valid current route, plus the same Expert, online and idle conditions.
        /// </summary>
        public ICommand OpenTrackInTomTomPlanCommand
        {
            get
            {
                return openTrackInTomTomPlanCommand ?? (openTrackInTomTomPlanCommand = new CommandHandler(
                           guid =>
                           {
                               ExecuteOpenTrackInTomTomPlanCommand((string) guid);
                           }, () =>
                           {
                               return
                                   UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert)
                                   && !IsOfflineModeActive
                                   && IsCurrentTrackValid
                                   && !IsCurrentRouteValid
                                   && !IsAnimateTrackActive
                                   && !IsRenderVideoActive
                                   && !IsInfoSitesViewActive
                                   && !IsInitializing;
                           }
                       ));
            }
        }

        /// <summary>
        /// Free editions first see the upgrade prompt. The export runs only if ShowGoPro returns
        /// true.
        /// </summary>
        private void ExecuteOpenTrackInTomTomPlanCommand(string guid)
        {
            if (LicenseManager.Current.IsFreeEdition)
            {
                if (!EditionHelper.ShowGoPro(GetMainWindow()))
                    return;
            }

            try
            {
                // First throws when no track has this GUID. That exception is caught below and
                // shown to the user.
                var track = Tracks.First(r => r.GUID == guid);
                if (track != null)
                {
                    // The export takes a route, so the track is converted to a route first.
                    TomTomHelper.ExportRouteToTomTomPlan(RoutingHelper.ConvertTrackToRoute(track, 0, 29));
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        public ICommand OpenRouteInTomTomPlanCommand
        {
            get
            {
                return openRouteInTomTomPlanCommand ?? (openRouteInTomTomPlanCommand = new CommandHandler(
                           guid =>
                           {
                               ExecuteOpenRouteInTomTomPlanCommand((string) guid);
                           }, () =>
                           {
                               return
                                   UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert)
                                   && !IsOfflineModeActive
                                   && !IsCurrentTrackValid
                                   && IsCurrentRouteValid
                                   && !IsAnimateTrackActive
                                   && !IsRenderVideoActive
                                   && !IsInfoSitesViewActive
                                   && !IsInitializing;
                           }
                       ));
            }
        }

        /// <summary>
        /// Works like the track variant, except that the route is exported directly without
        /// conversion.
        /// </summary>
        private void ExecuteOpenRouteInTomTomPlanCommand(string guid)
        {
            if (LicenseManager.Current.IsFreeEdition)
            {
                if (!EditionHelper.ShowGoPro(GetMainWindow()))
                    return;
            }

            try
            {
                // First throws when no route has this GUID. The exception is shown through
                // ShowException.
                var route = Routes.First(r => r.GUID == guid);
                if (route != null)
                {
                    TomTomHelper.ExportRouteToTomTomPlan(route);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Unlike the other route-export commands, this one does not require the Expert profile and
        /// is not blocked by the info-sites view.
        /// </summary>
        public ICommand OpenRouteInMapChannelsCommand
        {
            get
            {
                return openRouteInMapChannelsCommand ?? (openRouteInMapChannelsCommand = new CommandHandler(
                           guid =>
                           {
                               ExecuteOpenRouteInMapChannelsCommand((string) guid);
                           }, () =>
                           {
                               return
                                   !IsOfflineModeActive
                                   && !IsCurrentTrackValid
                                   && IsCurrentRouteValid
                                   && !IsAnimateTrackActive
                                   && !IsRenderVideoActive
                                   && !IsInitializing;
                           }
                       ));
            }
        }

        /// <summary>
        /// Passes the whole view model together with the route to MapChannelsHelper.
        /// </summary>
        private void ExecuteOpenRouteInMapChannelsCommand(string guid)
        {
            try
            {
                var route = Routes.First(r => r.GUID == guid);
                if (route != null)
                {
                    MapChannelsHelper.ShowRoute(this, route);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Available in any profile and while offline, but only when a route, and not a track, is
        /// current.
        /// </summary>
        public ICommand ChangeRouteColorCommand
        {
            get
            {
                return changeRouteColorCommand ?? (changeRouteColorCommand = new CommandHandler(
                           guid =>
                           {
                               ExecuteChangeRouteColorCommand((string) guid);
                           }, () =>
                           {
                               return
                                   !IsCurrentTrackValid
                                   && IsCurrentRouteValid
                                   && !IsAnimateTrackActive
                                   && !IsRenderVideoActive
                                   && !IsInfoSitesViewActive
                                   && !IsInitializing;
                           }
                       ));
            }
        }

        /// <summary>
        /// Opens the colour picker for the route with this GUID. An unknown GUID is ignored
        /// silently.
        /// </summary>
        private void ExecuteChangeRouteColorCommand(string guid)
        {
            try
            {
                var route = Routes.FirstOrDefault(t => t.GUID == guid);
                if (route != null)
                {
                    // The route is assigned first, so the picker already holds its target at the
                    // moment IsOpen turns true.
                    ColorPickerViewModel.Route = route;
                    ColorPickerViewModel.IsOpen = true;
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Enabled only when POIs are loaded and shown on the map. The route and track state are
        /// not checked.
        /// </summary>
        public ICommand CreatePOISnapshotCommand
        {
            get
            {
                return createPOISnapshotCommand ?? (createPOISnapshotCommand = new CommandHandler(
                    guid =>
                    {
                        ExecuteCreatePOISnapshotCommand((string)guid);
                    }, () =>
                    {
                        return
                            POIs.Any()
                            && IsPOIsVisible;
                    }
                ));
            }
        }

        /// <summary>
        /// Stores the current POIs as a snapshot for the route with this GUID and reports the
        /// result in a message dialog.
        /// </summary>
        private void ExecuteCreatePOISnapshotCommand(string guid)
        {
            try
            {
                var route = Routes.FirstOrDefault(t => t.GUID == guid);
                if (route != null)
                {
                    // CreatePOISnapshot returns a success flag. The failure case gets its own
                    // message rather than an exception.
                    if (POIHelper.CreatePOISnapshot(this, route, POIs))
                    {
                        MessageDialog.Show(Parent,
                            string.Format(Resources.Progress_POISnapshotWith0PoisCreated, pois.Count));
                    }
                    else
                    {
                        MessageDialog.Show(Parent, Resources.Error_CreatingThePoiSnapshotFailed);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Always executable. ExecuteReadPOISnapshotCommand ignores a GUID that matches no route.
        /// </summary>
        public ICommand ReadPOISnapshotCommand
        {
            get
            {
                return readPOISnapshotCommand ?? (readPOISnapshotCommand = new CommandHandler(
                           guid =>
                           {
                               ExecuteReadPOISnapshotCommand((string) guid);
                           }, () =>
                           {
                               return true;
                           }
                       ));
            }
        }

        /// <summary>
        /// Loads a previously stored POI snapshot for the route. The helper receives the view model
        /// so it can apply the result.
        /// </summary>
        private void ExecuteReadPOISnapshotCommand(string guid)
        {
            try
            {
                var route = Routes.FirstOrDefault(t => t.GUID == guid);
                if (route != null)
                {
                    POIHelper.ReadPOISnapshot(this, route);
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// The power search depends only on being online. No profile or mode checks apply.
        /// </summary>
        public ICommand RunPowerSearchCommand
        {
            get
            {
                return runPowerSearchCommand ?? (runPowerSearchCommand = new CommandHandler(
                           () =>
                           {
                               ExecuteRunPowerSearchCommand();
                           }, () =>
                           {
                               return
                                   !IsOfflineModeActive;
                           }
                       ));
            }
        }

        /// <summary>
        /// Opens the POI power-search window without blocking, after the free-edition upgrade
        /// check.
        /// </summary>
        private void ExecuteRunPowerSearchCommand()
        {
            try
            {
                if (LicenseManager.Current.IsFreeEdition)
                {
                    if (!EditionHelper.ShowGoPro(GetMainWindow()))
                        return;
                }

                // A new view and view model are created on every run, so repeated runs open
                // separate windows.
                var view = new POIPowerSearchView();
                var data = new POIPowerSearchViewModel(this);

                // Setting Owner to the main window keeps the search window tied to it in WPF, for
                // example above it and minimised with it.
                view.Owner = Parent;
                view.DataContext = data;
                view.Show();
            }
            catch (Exception ex)
            {
                // Errors here are shown in a plain error message box instead of going through
                // ShowException.
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Requires the Advanced profile and an idle map. It is also disabled while quick routing
        /// is active.
        /// </summary>
        public ICommand StartPOISearchCommand
        {
            get
            {
                return startPOISearchCommand ?? (startPOISearchCommand = new CommandHandler(
                           () =>
                           {
                               ExecuteStartPOISearchCommand();
                           }, () =>
                           {
                               return
                                   UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced)
                                   && !IsAnimateTrackActive
                                   && !IsRenderVideoActive
                                   && !IsInfoSitesViewActive
                                   && !IsQuickRoutingActive
                                   && !IsInitializing;
                           }
                       ));
            }
        }

        /// <summary>
        /// Quick routing is switched off before the search starts, so the two modes are not active
        /// together.
        /// </summary>
        private void ExecuteStartPOISearchCommand()
        {
            if (IsQuickRoutingActive)
                IsQuickRoutingActive = false;

            StartPOISearch();
        }

        /// <summary>
        /// Public so other code can open the Google Maps POI search at the current map position.
        /// </summary>
        public void StartPOISearch()
        {
            try
            {
                var url = "";
                // Chooses the Google Maps domain from the UI culture. For example, "de-DE" gives
                // google.de, and any culture not listed falls back to google.com.
                switch (Settings.Default.CurrentUICulture)
                {
                    case "de-DE":
                        url = $"https://www.google.de/maps/@";
                        break;
                    case "fr-FR":
                        url = $"https://www.google.fr/maps/@";
                        break;
                    case "es-ES":
                        url = $"https://www.google.es/maps/@";
                        break;
                    case "it-IT":
                        url = $"https://www.google.it/maps/@";
                        break;
                    case "en-US":
                        url = $"https://www.google.com/maps/@";
                        break;
                    case "en-EN":
                        url = $"https://www.google.com/maps/@";
                        break;
                    default:
                        url = $"https://www.google.com/maps/@";
                        break;
                }

                // Builds a url with the format:
                // https://www.google.nl/maps/@52.33398,4.89188,14z
                var center = Map.Center;
                // The zoom is formatted with the invariant culture, so the decimal separator is a
                // dot, as the Google Maps "@lat,lon,zoomz" form expects.
                var zoom = Map.ZoomLevel;
                url = url + center.ToFormattedString() + "," +
                      zoom.ToString("0,0.0", CultureInfo.InvariantCulture) + "z";

                // Opens the URL in the modal browser under the title "POI Search".
                ModalBrowserView2.NavigateTo("POI Search", url, false, true, isModalWindow: true);
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        /// <summary>
        /// Enabled in the Advanced profile when more than one loaded track is valid and no
        /// animation, rendering, info-sites view or initialization is running.
        /// </summary>
        public ICommand AddAllTracksToLocalDatabase
        {
            get
            {
                return addAllTracksToLocalDatabase ?? (addAllTracksToLocalDatabase = new CommandHandler(
                           () =>
                           {
                               ExecuteAddAllTracksToLocalDatabase();
                           }, () =>
                           {
                               if (UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced))
                               {
                                   if (Tracks.Count(t => t.IsValid) > 1
                                                        && !IsAnimateTrackActive
                                                        && !IsRenderVideoActive
                                                        && !IsInfoSitesViewActive
                                                        && !IsInitializing)
                                   {
                                       return true;
                                   }
                               }

                               return false;
                           }
                       ));
            }
        }

        /// <summary>
        /// Saves every loaded track to the local database behind a cancellable progress dialog. It
        /// is async void because it runs as a command, so all errors must be caught here.
        /// </summary>
        private async void ExecuteAddAllTracksToLocalDatabase()
        {
            try
            {
                // Every loaded track is processed, including invalid tracks.
                // AddTrackToDatabaseCore skips any track that has no points.
                var tracks = Tracks.ToList();
                if (tracks.Count > 0)
                {
                    // The track count is used as both the progress maximum and the denominator in
                    // the "i/n" text. For 5 tracks the text runs from "1/5" to "5/5".
                    var maximum = tracks.Count;
                    // The key "ExecuteAddAllTracksToLocalDatabase" names this operation in Open,
                    // ReportProgress and Close, so the three calls must use the same string.
                    ProgressInfoManager.Current.Open(Parent, 0, tracks.Count, 0,
                        Resources.Progress_AddingTrackToDatabase, true, "ExecuteAddAllTracksToLocalDatabase");

                    var index = 1;
                    foreach (var track in tracks)
                    {
                        // index++ inside the interpolation both prints the current position and
                        // advances it for the next track.
                        ProgressInfoManager.Current.ReportProgress(
                            $"{Resources.Progress_AddingTrackToDatabase} {index++}/{maximum}",
                            "ExecuteAddAllTracksToLocalDatabase");

                        // Cancellation is checked after the progress update and before the save.
                        // Tracks already written stay in the database, and the current one is
                        // skipped.
                        if (ProgressInfoManager.Current.IsCancellationRequested) break;

                        // Each track save is awaited, so tracks are written one at a time and
                        // exceptions reach this catch block. The tracks are taken before the first
                        // save, so all are written even if the list is cleared meanwhile.
                        await AddTrackToDatabaseCoreAsync(track.GUID, track);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
            finally
            {
                // The progress dialog is closed on completion, cancellation and error alike.
                ProgressInfoManager.Current.Close(false, "ExecuteAddAllTracksToLocalDatabase");
            }
        }

        /// <summary>
        /// Enabled in the Advanced profile when a route, and not a track, is current and the map is
        /// idle.
        /// </summary>
        public ICommand AddRouteToLocalDatabase
        {
            get
            {
                return addRouteToLocalDatabase ?? (addRouteToLocalDatabase = new CommandHandler(
                           async guid =>
                           {
                               // The handler is an async lambda, so the command returns before the
                               // save finishes. Errors are handled inside
                               // ExecuteAddRouteToLocalDatabase.
                               await ExecuteAddRouteToLocalDatabase((string) guid);
                           }, () =>
                           {
                               return
                                   UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced)
                                   && IsCurrentRouteValid
                                   && !IsCurrentTrackValid
                                   && !IsAnimateTrackActive
                                   && !IsRenderVideoActive
                                   && !IsInfoSitesViewActive
                                   && !IsInitializing;
                           }
                       ));
            }
        }

        /// <summary>
        /// Saves one route after the free-edition check, showing a wait cursor while the save runs.
        /// </summary>
        private async Task ExecuteAddRouteToLocalDatabase(string guid)
        {
            try
            {
                if (LicenseManager.Current.IsFreeEdition)
                {
                    if (!EditionHelper.ShowGoPro(GetMainWindow()))
                        return;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                await AddRouteToDatabaseCoreAsync(guid);
            }
            catch (Exception ex)
            {
                // The cursor is reset before the error dialog appears, so the dialog is not shown
                // under the wait cursor. The finally block resets it again on every path.
                Mouse.OverrideCursor = Cursors.Arrow;
                ShowException(ex);
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Requires more than one route and at least one valid route, besides the Advanced profile
        /// and an idle map.
        /// </summary>
        public ICommand AddAllRoutesToLocalDatabase
        {
            get
            {
                return addAllRoutesToLocalDatabase ?? (addAllRoutesToLocalDatabase = new CommandHandler(
                               async () => { await ExecuteAddAllRoutesToLocalDatabase(); }, () =>
                               {
                                   if (UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced))
                                   {
                                       if (Routes.Count() > 1)
                                       {
                                           if (Routes.Any(r => r.IsValid)
                                               && !IsAnimateTrackActive
                                               && !IsRenderVideoActive
                                               && !IsInfoSitesViewActive
                                               && !IsInitializing)
                                           {
                                               return true;
                                           }
                                       }
                                   }

                                   return false;
                               }
                           )
                       );
            }
        }

        /// <summary>
        /// Saves every loaded route behind a cancellable progress dialog, one route at a time.
        /// </summary>
        private async Task ExecuteAddAllRoutesToLocalDatabase()
        {
            try
            {
                // The GUIDs are copied into a list first, so the loop does not enumerate Routes
                // while saves may change it.
                var guids = Routes.Select(t => t.GUID).ToList();
                if (guids != null && guids.Count > 0)
                {
                    // The add action is obtained once for the whole route list, so the same choice
                    // is passed to every save in the loop below.
                    var replaceAction = GetAddRoutesToDatabaseAction(Routes);

                    var maximum = guids.Count;
                    ProgressInfoManager.Current.Open(Parent, 0, guids.Count, 0,
                        Resources.Progress_AddingRouteToDatabase, true, "ExecuteAddAllRoutesToLocalDatabase");

                    var index = 1;
                    foreach (var guid in guids)
                    {
                        ProgressInfoManager.Current.ReportProgress(
                            $"{Resources.Progress_AddingRouteToDatabase} {index++}/{maximum}",
                            "ExecuteAddAllRoutesToLocalDatabase");

                        // As with tracks, cancelling stops before the next save. Routes already
                        // saved remain.
                        if (ProgressInfoManager.Current.IsCancellationRequested) break;

                        // As in the track loop, each route save is awaited, so routes are written
                        // one at a time.
                        await AddRouteToDatabaseCoreAsync(guid, null, replaceAction);
                    }
                }
            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, "ExecuteAddAllRoutesToLocalDatabase");
            }
        }
        
        /// <summary>
        /// A fire-and-forget wrapper for callers that cannot await. Callers that need completion or
        /// errors should use AddTrackToDatabaseCoreAsync.
        /// </summary>
        internal async void AddTrackToDatabaseCore(string guid, TrackViewModel trackViewModel = null)
        {
            await AddTrackToDatabaseCoreAsync(guid, trackViewModel);
        }

        /// <summary>
        /// Inserts or updates the database record for a track, writes the track's GPX file and
        /// saves. The track is the given view model, or else the loaded track with this GUID. A
        /// track with no points is skipped.
        /// </summary>
        private async Task AddTrackToDatabaseCoreAsync(string guid, TrackViewModel trackViewModel = null)
        {
            var vm = trackViewModel ?? Tracks.FirstOrDefault(t => t.GUID == guid);
            var trackPoints = vm?.TrackPoints;
            if (vm != null && trackPoints != null && trackPoints.Count > 0)
            {
                // The identifier is refreshed first, because it is the key used to decide between
                // insert and update.
                await vm.UpdateIdentifier();

                DataModel.Track dm;
                // No record with this identifier yet means a new record with a fresh GUID.
                // Otherwise the existing record, with its GUID and file name, is reused.
                if (!DB.Tracks.Any(t => t.Identifier == vm.Identifier)) // Insert
                {
                    dm = DB.Tracks.Create<DataModel.Track>();
                    dm.GUID = Guid.NewGuid().ToString();
                    DB.Tracks.Add(dm);
                }
                else // Update
                {
                    dm = DB.Tracks.First(t => t.Identifier == vm.Identifier);
                }

                // Metrics are calculated on demand, so the distance, speed, elevation and curve
                // values copied below are filled.
                if (!vm.HasTrackMetrics)
                {
                    await vm.CalculateMetrics();
                }

                dm.Identifier = vm.Identifier;
                dm.Name = vm.Name;
                dm.Description = vm.Description;
                // Start and end times come from the first and last track point and stay null when
                // those points carry no time.
                dm.Start = trackPoints.FirstOrDefault()?.Time;
                dm.End = trackPoints.LastOrDefault()?.Time;
                // A duration from the view model wins. When it is null, an existing record keeps
                // its stored duration, and the next line computes one only if there is still none.
                if (vm.Duration != null)
                    dm.Duration = vm.Duration;
                if (!dm.Duration.HasValue && dm.Start.HasValue && dm.End.HasValue)
                    dm.Duration = dm.End - dm.Start;
                dm.Distance = vm.Distance.Round(2);
                dm.TopSpeed = vm.TopSpeed.Round(2);
                dm.AverageSpeed = vm.AverageSpeed.Round(2, dm.TopSpeed);
                dm.ElevationMax = vm.MaxElevation.Round(2);
                dm.Curves = vm.CurvesTotal.Round(0);
                dm.Curviness = vm.Curviness.Round(2);
                // A missing difficulty is stored as 0.
                dm.Difficulty = vm.Difficulty.HasValue ? (int) vm.Difficulty : 0;
                dm.DifficultyDisplayText = vm.DifficultyDisplayText;
                dm.ElevationDeltaUp = vm.ElevationDeltaUp.Round(2);
                dm.ElevationDeltaDown = vm.ElevationDeltaDown.Round(2);
                dm.ElevationDeltaTotal = vm.ElevationDeltaTotal.Round(2);
                // Start and end coordinates are rounded to 6 decimals. The list was checked above
                // to be non-empty, so FirstOrDefault and LastOrDefault return points here.
                dm.StartLatitude = trackPoints.FirstOrDefault().Latitude.Round(6);
                dm.StartLongitude = trackPoints.FirstOrDefault().Longitude.Round(6);
                dm.EndLatitude = trackPoints.LastOrDefault().Latitude.Round(6);
                dm.EndLongitude = trackPoints.LastOrDefault().Longitude.Round(6);
                dm.PointCount = trackPoints.Count;
                // Source and WebSite are cleared on every save, so any earlier values on an
                // updated record are overwritten.
                dm.Source = null;
                dm.WebSite = null;
                dm.HashTags = vm.HashTags;

                // The GPX file is named after the record GUID. An update therefore rewrites the
                // same file, which is deleted first and then exported again.
                var filename = DatabaseFileHelper.GetPathForNewFile(DatabaseFileKind.Track, $"{dm.GUID}.gpx");
                dm.Attachment = DatabaseFileHelper.ToAttachmentValue(filename);
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }

                GpxHelper.ExportTrackCore(vm, filename);

                // Changes are saved only after the GPX export, so a failed export leaves no new
                // save in the database.
                DB.SaveChanges();

                //Update UI
                DatabaseViewModel.OnPropertyChanged(nameof(DatabaseViewModel.Tracks));
                // Raises a change for the database Tracks list and switches the database view to
                // tracks, so the saved track is visible there.
                DatabaseViewModel.SelectedCategory = DatabaseCategoryEnum.Tracks;
            }
        }

        /// <summary>
        /// Returns how a route with this name should be added. If the database already holds a
        /// route with the same name, the user is asked through AddRouteToDatabaseView. With no
        /// duplicate, or on any error, the result is an Insert with no target.
        /// </summary>
        public AddRouteToDatabaseAction GetAddRouteToDatabaseAction(string routeName)
        {
            //Check if there is already a route with the same name.
            try
            {
                if (DB.Routes.Any(r => r.Name == routeName))
                {
                    return AddRouteToDatabaseView.Show(Parent, routeName);
                }
            }
            catch (Exception ex)
            {
                // Lookup errors are only traced. They do not stop the caller, which then receives
                // the Insert default.
                Trace.WriteLine($"MainViewModelDatabase.GetOverwriteExistingRouteInDatabase failed: {ex}",
                        "Error");
		    }
			//Default to Insert when something goes wrong
			return new AddRouteToDatabaseAction(AddItemToDatabaseActionEnum.Insert, null);
        }
    }

    #endregion
}
