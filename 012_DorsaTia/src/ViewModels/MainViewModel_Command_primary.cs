/*
 * Adds to MainViewModel the commands for round trips, the inspector, distance measuring, route
 * export, the hotel map, and showing or searching POIs. Each command is built on first read as a
 * CommandHandler from an execute action and a CanExecute predicate. Most predicates combine a user
 * profile level with flags that block the command during track animation, video rendering, the
 * info sites view, quick routing or initialization. The execute methods open modal dialogs and
 * then hand the user's choices to ExportRouteManager, the GraphHopper routing provider or
 * GpxHelper. The results go into the shared Routes, Tracks, POIs and Map collections. Failures are
 * written to Trace under the "Error" category, and some are also shown to the user in a dialog.
 */
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Routing;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    public partial class MainViewModel
    {
        #region GenerateRoundTrip and GenerateRoundTripAtLocation

        /// <summary>
        /// Round trip generation is offered only in Expert profile mode while online. It is blocked
        /// while track animation, video rendering, the info sites view, quick routing or
        /// initialization is active.
        /// </summary>
        public ICommand GenerateRoundTripCommand
        {
            get
            {
                // The handler is created on first read and cached in the field, so bindings and
                // later reads share one instance and one CanExecute predicate.
                if (generateRoundTripCommand == null)
                {
                    generateRoundTripCommand = new CommandHandler(
                        () => ExecuteGenerateRoundTripCommand(),
                        () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert) && !IsOfflineModeActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing
                    );
                }
                return generateRoundTripCommand;
            }
        }
        void ExecuteGenerateRoundTripCommand()
        {
            try
            {
                // Passing null leaves the start location to the parameters dialog. The at-location
                // command passes the last clicked map point instead.
                GenerateRoundTrip(null);
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("MainViewModel.ExecuteGenerateRoundTripCommand failed: {0}", exc), "Error");
            }
        }

        /// <summary>
        /// Uses the same gate as GenerateRoundTripCommand; the two commands differ only in the
        /// start location handed to GenerateRoundTrip.
        /// </summary>
        public ICommand GenerateRoundTripAtLocationCommand
        {
            get
            {
                if (generateRoundTripAtLocationCommand == null)
                {
                    generateRoundTripAtLocationCommand = new CommandHandler(
                        () => ExecuteGenerateRoundTripAtLocationCommand(),
                        () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert) && !IsOfflineModeActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing
                    );
                }
                return generateRoundTripAtLocationCommand;
            }
        }
        void ExecuteGenerateRoundTripAtLocationCommand()
        {
            try
            {
                // LastClickedMapLocation is read when the command runs, so the round trip starts
                // from wherever the map was last clicked at that moment.
                GenerateRoundTrip(LastClickedMapLocation);
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("MainViewModel.ExecuteGenerateRoundTripAtLocationCommand failed: {0}", exc), "Error");
            }
        }
        #endregion
        #region DisplayInspectorCommand

        public ICommand DisplayInspectorCommand
        {
            get
            {
                if (displayInspectorCommand == null)
                {
                    // The inspector needs a current track or a current route. Otherwise it is
                    // gated like the round trip commands.
                    displayInspectorCommand = new CommandHandler(
                        () => ExecuteDisplayInspectorCommand(),
                        () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert) && 
                        (CurrentTrack != null || CurrentRoute != null) && !IsOfflineModeActive && 
                        !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive &&
                        !IsQuickRoutingActive && !IsInitializing
                    );
                }
                return displayInspectorCommand;
            }
        }
        void ExecuteDisplayInspectorCommand()
        {
            ToggleInspector();
        }
        #endregion

        #region MeasureDistancesCommand
        public ICommand MeasureDistancesCommand
        {
            get
            {
                if (measureDistancesCommand == null)
                {
                    // Disabled while the distance measuring view is already visible, so that view
                    // cannot be opened twice. Unlike the round trip commands, it stays usable in
                    // offline mode.
                    measureDistancesCommand = new CommandHandler(
                        () => ExecuteMeasureDistancesCommand(),
                        () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert) && !MeasureDistancesViewModel.IsVisible && 
                        !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing
                    );
                }
                return measureDistancesCommand;
            }
        }
        void ExecuteMeasureDistancesCommand()
        {
            // Execute can be called without a prior CanExecute check, so the inner show command's
            // own condition is checked again before it runs.
            if (MeasureDistancesViewModel.ShowCommand.CanExecute(null))
                MeasureDistancesViewModel.ShowCommand.Execute(null);
        }
        #endregion

        #region SetRoundtripStartCommand
        public ICommand SetRoundtripStartCommand
        {
            get
            {
                if (setRoundtripStartCommand == null)
                {
                    // Needs a current route flagged as a round trip and no current track.
                    // IsRoundtrip is compared with true, so a null value counts as not a round
                    // trip.
                    setRoundtripStartCommand = new CommandHandler(
                        () => ExecuteSetRoundtripStartCommand(),
                        () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert) && CurrentTrack == null && CurrentRoute != null && CurrentRoute.IsRoundtrip == true && !IsOfflineModeActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing
                    );
                }
                return setRoundtripStartCommand;
            }
        }
        /// <summary>
        /// This is async void, so the try/catch here is where exceptions from
        /// SetRoundtripStartAsync are handled. An exception escaping an async void method would be
        /// raised on the synchronization context instead.
        /// </summary>
        async void ExecuteSetRoundtripStartCommand()
        {
            try
            {
                await SetRoundtripStartAsync(CurrentRoute, LastClickedMapLocation);
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("MainViewModel.ExecuteExportRouteCommand failed: {0}", exc), "Error");
                MessageDialog.Show(Parent, Properties.Resources.Text_ExportingTheRoutesFailed);
            }
        }
        #endregion

        #region ICommand ExportRouteCommand

        public ICommand ExportRouteCommand
        {
            get
            {
                if (exportRouteCommand == null)
                {
                    // Single route export needs Advanced mode, a valid current route and no valid
                    // current track. Unlike the commands above, offline mode and quick routing do
                    // not block it.
                    exportRouteCommand = new CommandHandler(
                        async () => await ExecuteExportRouteCommand(),
                        () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced) && IsCurrentRouteValid && CurrentRoute != null && !IsCurrentTrackValid && 
                        !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsInitializing
                    );
                }
                return exportRouteCommand;
            }
        }
        async Task ExecuteExportRouteCommand()
        {
            await ExportRouteCoreAsync();
        }
        /// <summary>
        /// Shared by the export command and other internal callers. Failures end in a trace entry
        /// and a message box rather than an exception to the caller.
        /// </summary>
        internal async Task ExportRouteCoreAsync()
        {
            try
            {
                // A null or empty settings list is reset to factory settings before the enabled
                // check below.
                if (ExportRouteManager.Current.SettingsList.IsNullOrEmpty())
                {
                    ExportRouteManager.RestoreFactorySettings();
                }

                // Ensure that at least one export option is enabled.
                if (!ExportRouteManager.Current.SettingsList.Any(s => s.IsEnabled))
                {
                    // The device selector lets the user enable an export option. Its result is not
                    // read here; the settings list is checked again instead.
                    DeviceSelectorViewModel.ShowDialog(Parent, this, true);
                }

                // Checked again after the selector closes. If the user still enabled nothing, the
                // method ends without exporting and without a message.
                if (ExportRouteManager.Current.SettingsList.Any(s => s.IsEnabled))
                {
                    // The options dialog yields the export target. It is passed to RunExportAsync
                    // with false here, while the all-routes export passes true.
                    var target = ShowExportSingleRouteOptionsDialog(CurrentRoute, IsDeviceConnected);
                    await ExportRouteManager.Current.RunExportAsync(Parent, this, target, false);
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("MainViewModel.ExecuteExportRouteCommand failed: {0}", exc), "Error");
                MessageDialog.Show(Parent, Properties.Resources.Text_ExportingTheRoutesFailed);
            }
        }


        // Show the ExportRouteOptionsDialog to select options for exporting a single route.
        public ExportRouteTargetEnum ShowExportSingleRouteOptionsDialog(RouteViewModel route, bool? isExportToDeviceEnabled = false)
        {
            // A null route yields Undefined without opening any dialog.
            if (route == null)
            {
                return ExportRouteTargetEnum.Undefined;
            }

            ExportRouteTargetEnum target = ExportRouteTargetEnum.Undefined;
            try
            {
                // The parameter defaults to false, not null, so this fallback to IsDeviceConnected
                // applies only when a caller passes null explicitly.
                isExportToDeviceEnabled ??= IsDeviceConnected;
                // The single route is wrapped in a one-item list so the same dialog serves both
                // one route and all routes.
                target = ShowExportRouteOptionsDialog(new List<RouteViewModel>() { route }, isExportToDeviceEnabled);
            }
            catch (Exception exc)
            {
                // Dialog errors are only traced, and the caller then receives Undefined, because
                // target was never assigned.
                Trace.WriteLine(string.Format("MainViewModel.ShowExportSingleRouteOptionsDialog failed: {0}", exc), "Error");
            }
            return target;
        }

        // Show the ExportRouteOptionsDialog to select options for exporting one route or all routes.
        public ExportRouteTargetEnum ShowExportRouteOptionsDialog(List<RouteViewModel> routes, bool? isExportToDeviceEnabled = null)
        {
            ExportRouteTargetEnum target = ExportRouteTargetEnum.Undefined;
            try
            {
                // A null flag falls back to the live connection state. An explicit true or false
                // is passed to the dialog view model unchanged.
                isExportToDeviceEnabled ??= IsDeviceConnected;

                ExportRouteOptionsViewModel dialogviewmodel = new ExportRouteOptionsViewModel(this, routes, isExportToDeviceEnabled);
                // Owning the dialog by the main window keeps it modal to that window. ShowDialog
                // blocks until the user closes it.
                ExportRouteOptionsView dlg = new ExportRouteOptionsView
                {
                    Owner = GetMainWindow(),
                    DataContext = dialogviewmodel
                };
                dlg.ShowDialog();
                dialogviewmodel = null;
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("MainViewModel.ShowExportRouteOptionsDialog failed: {0}", exc), "Error");
            }
            return target;
        }
        #endregion

        #region ExportAllRoutesCommand

        public ICommand ExportAllRoutesCommand
        {
            get
            {
                if (exportAllRoutesCommand == null)
                {
                    // All-routes export needs more than one route, so with exactly one route only
                    // the single-route export is offered. It also requires a valid current route
                    // and no valid current track.
                    exportAllRoutesCommand = new CommandHandler(
                        async () => await ExecuteExportAllRoutesCommand(),
                        () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced) && !IsCurrentTrackValid && IsCurrentRouteValid && Routes.Count > 1 && 
                        !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsInitializing
                    );
                }
                return exportAllRoutesCommand;
            }
        }
        async Task ExecuteExportAllRoutesCommand()
        {
            try
            {
                // In the free edition the upgrade prompt appears first, and a false result from it
                // stops the export before any dialog.
                if (LicenseManager.Current.IsFreeEdition)
                {
                    if (!EditionHelper.ShowGoPro(GetMainWindow()))
                    {
                        return;
                    }
                }

                // At least one valid route must exist. The dialog still receives every route in
                // the list, valid or not.
                if (!Routes.Any(r => r.IsValid))
                {
                    return;
                }
                // A copy of Routes is passed, so later changes to Routes do not alter the list the
                // dialog works on.
                var target = ShowExportRouteOptionsDialog(Routes.ToList(), IsDeviceConnected);
                // true here marks the all-routes run, while ExportRouteCoreAsync passes false.
                await ExportRouteManager.Current.RunExportAsync(Parent, this, target, true);
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("MainViewModel.ExecuteExportAllRoutesToDeviceCommand failed: {0}", exc), "Error");
                MessageDialog.Show(Parent, Properties.Resources.Text_ExportingTheRoutesFailed);
            }
        }
        #endregion

        #region GenerateRoundTrip and GenerateRoundTripAtLocation

        /// <summary>
        /// This is async void and both round trip commands call it without awaiting. It therefore
        /// handles its own errors and does its cleanup in the finally block.
        /// </summary>
        async void GenerateRoundTrip(Location startLocation)
        {
            try
            {
                // Load and initialize the dialog. If the user cancels the dialog, then exit.
                RoundTripParametersView dlg = new RoundTripParametersView();
                dlg.Owner = Parent;

                // The view model receives the start location, which is null from
                // GenerateRoundTripCommand. It later supplies the parameters and the
                // StartLocationName used below.
                RoundTripParametersViewModel dialogviewmodel = new RoundTripParametersViewModel(this, startLocation);

                dlg.DataContext = dialogviewmodel;
                // ShowDialog returns a nullable bool, and only an explicit false cancels. The
                // finally block still runs on this early return.
                if (dlg.ShowDialog() == false)
                {
                    return;
                }

                // Generate the round trip.
                IsShowRoutingResultsEnabled = false;
                // The GraphHopper provider is looked up among the registered routing providers and
                // cast. If none is registered, the call on the null result below throws into the
                // catch block.
                var graphhopper = (RoutingProviderGraphHopper)RoutingManager.Current.RoutingProviders.FirstOrDefault(r => r.RoutingType == RoutingTypeEnum.GraphHopper);
                RouteViewModel route = await graphhopper.GenerateRoundTripAsync(Parent, dialogviewmodel);

                // A null or invalid route leaves the map and the route list untouched.
                if (route?.IsValid == true)
                {
                    // Recalculate the round trip if it was requested and there are a lot of deadends.
                    if (dialogviewmodel.RemoveDeadEnds && route.NumberOfDeadEndPoints > 20)
                    {
                        // With RemoveDeadEnds set, a route with 21 dead-end points is
                        // recalculated, while one with 20 is kept as generated. Each route point's
                        // calculated routes are cleared before the recalculation.
                        route.RoutePoints.ToList().ForEach(p => p.ClearCalculatedRoutes());
                        route = await graphhopper.ReCalculateRoundtripGraphHopperAsync(route, dialogviewmodel);
                    }

                    // Deselect all other tracks and routes.
                    Tracks.ToList().ForEach(r => r.IsSelected = false);
                    // All tracks and routes are deselected and both current selections are nulled,
                    // so the new route ends up as the only selected item.
                    CurrentTrack = null;
                    Routes.ToList().ForEach(r => r.IsSelected = false);
                    CurrentRoute = null;

                    // Setup the new route.
                    route.Name = dialogviewmodel.StartLocationName;
                    // The color is chosen against the existing routes. SortingId takes the count
                    // before the add, so with three routes listed the new one gets SortingId 3.
                    route.Color = ColorHelper.GetNewRouteColor(Routes);
                    route.SortingId = Routes.Count;

                    // Add the route to the list.
                    Routes.Add(route);
                    // Selection is set only after the route is in the list.
                    route.IsSelected = true;
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("MainViewModel.GenerateRoundTrip failed: {0}", exc), "Error");
                MessageDialog.Show(Parent, Properties.Resources.Text_ExportingTheRoutesFailed);
            }
            finally
            {
                // Runs on success, cancellation and failure alike. Property change notifications
                // resume, the progress entry keyed by this method's name is closed, and routing
                // results are shown again.
                IsPropertyChangedSuspended = false;
                ProgressInfoManager.Current.Close(false, nameof(GenerateRoundTrip));
                IsShowRoutingResultsEnabled = true;
            }
        }
        #endregion

        /// <summary>
        /// Inserts a point at the given location into a round trip route and makes it the starting
        /// point. Errors are shown in an error message box instead of being rethrown.
        /// </summary>
        private async Task SetRoundtripStartAsync(RouteViewModel route, Location location)
        {
            try
            {
                // Nothing happens unless the current route exists and is flagged as a round trip.
                if (currentRoute == null || currentRoute.IsRoundtrip != true)
                {
                    return;
                }

                // A null result means no point was inserted at the location, so the starting point
                // stays as it was.
                var point = route.InsertRoutePoint(this, location, IsShapingAvailable, false);
                if (point == null)
                {
                    return;
                }

                // The new point is selected before the editor call, which takes no point argument.
                route.SelectedRoutePoint = point;
                await RouteEditor.SetStartingPointAsync();
            }
            catch (Exception exc)
            {
                MessageBoxEx.Show(Parent, exc.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #region HotelMap Command

        public ICommand ShowHotelMapCommand
        {
            get
            {
                if (showHotelMapCommand == null)
                {
                    // Gated on Advanced mode, online mode and the hotel map not being active yet,
                    // plus the usual activity flags.
                    showHotelMapCommand = new CommandHandler(
                        () => ExecuteShowHotelMapCommand(),
                        () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced) && !IsOfflineModeActive && !IsHotelMapActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing
                    );
                }
                return showHotelMapCommand;
            }
        }
        void ExecuteShowHotelMapCommand()
        {
            // The database view and street view are switched off before the hotel map is switched
            // on, so this path leaves only the hotel map active among the three.
            if (IsDatabaseViewActive)
            {
                IsDatabaseViewActive = false;
            }

            if (IsStreetViewActive)
            {
                IsStreetViewActive = false;
            }

            IsHotelMapActive = true;
        }

        public ICommand HideHotelMapCommand
        {
            get
            {
                if (hideHotelMapCommand == null)
                {
                    // Hiding is allowed only while the hotel map is active and street view is not.
                    hideHotelMapCommand = new CommandHandler(
                        () => ExecuteHideHotelMapCommand(),
                        () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced) && IsHotelMapActive && !IsStreetViewActive && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing
                    );
                }
                return hideHotelMapCommand;
            }
        }
        void ExecuteHideHotelMapCommand()
        {
            // The guard skips setting the property when it is already false.
            if (IsHotelMapActive)
            {
                IsHotelMapActive = false;
            }
        }
        #endregion
        #region ShowPOIsCommand

        public ICommand ShowPOIsCommand
        {
            get
            {
                if (showPOIsCommand == null)
                {
                    // Requires POIs that are loaded but not yet shown.
                    showPOIsCommand = new CommandHandler(
                        () => ExecuteShowPOIsCommand(),
                        () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Advanced) && POIs.Count > 0 && !IsPOIsVisible && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing
                    );
                }
                return showPOIsCommand;
            }
        }
        void ExecuteShowPOIsCommand()
        {
            ShowPOIs();
        }

        public void ShowPOIs()
        {
            try
            {
                // The flag is set before drawing. The current track takes precedence over the
                // current route, and either way every POI is marked visible before that item is
                // redrawn. With neither valid, only DisplayPOIsOnMap(null) runs, and each POI's
                // own flag is left unchanged.
                IsPOIsVisible = true;
                if (CurrentTrack != null && CurrentTrack.IsValid)
                {
                    foreach (PoiViewModel poi in POIs)
                    {
                        poi.IsVisible = true;
                    }
                    DisplayTrackOnMap(CurrentTrack, false, false);
                }
                else if (CurrentRoute != null && CurrentRoute.IsValid)
                {
                    foreach (PoiViewModel poi in POIs)
                    {
                        poi.IsVisible = true;
                    }
                    DisplayRouteOnMap(CurrentRoute, false, false);
                }
                else
                {
                    DisplayPOIsOnMap(null);
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("ExecuteShowPOIsCommand failed: {0}", exc), "Error");
            }
        }
        #endregion
        #region RemovePOIsCommand

        public ICommand RemovePOIsCommand
        {
            get
            {
                if (removePOIsCommand == null)
                {
                    // Unlike ShowPOIsCommand there is no profile check. It needs POIs that are
                    // currently shown.
                    removePOIsCommand = new CommandHandler(
                        () => ExecuteRemovePOIsCommand(),
                        () => POIs.Count > 0 && IsPOIsVisible && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing
                    );
                }
                return removePOIsCommand;
            }
        }
        void ExecuteRemovePOIsCommand()
        {
            RemovePOIsFromMap();
        }
        #endregion
        #region ShowSmallPOIIconsCommand

        public ICommand ShowSmallPOIIconsCommand
        {
            get
            {
                if (showSmallPOIIconsCommand == null)
                {
                    // Disabled while small icons are already in use, so only the other icon size
                    // can be picked.
                    showSmallPOIIconsCommand = new CommandHandler(
                        () => ExecuteShowSmallPOIIconsCommand(),
                        () => POIDisplayType != POIDisplayTypeEnum.Small
                    );
                }
                return showSmallPOIIconsCommand;
            }
        }
        void ExecuteShowSmallPOIIconsCommand()
        {
            UpdatePOIIconType(POIDisplayTypeEnum.Small);
        }
        #endregion
        #region ShowStandardPOIIconsCommand

        public ICommand ShowStandardPOIIconsCommand
        {
            get
            {
                if (showStandardPOIIconsCommand == null)
                {
                    // Mirrors the small icons command: disabled while standard icons are in use.
                    showStandardPOIIconsCommand = new CommandHandler(
                        () => ExecuteShowStandardPOIIconsCommand(),
                        () => POIDisplayType != POIDisplayTypeEnum.Standard
                    );
                }
                return showStandardPOIIconsCommand;
            }
        }
        void ExecuteShowStandardPOIIconsCommand()
        {
            UpdatePOIIconType(POIDisplayTypeEnum.Standard);
        }
        #endregion

        /// <summary>
        /// Removes only pushpins whose DataContext is a PoiViewModel, leaving other map children in
        /// place, and then empties the POIs collection.
        /// </summary>
        internal void RemovePOIsFromMap()
        {
            // Delete all POI pushpins.
            try
            {
                // ToList takes a snapshot, so pushpins can be removed from Map.Children during the
                // loop without breaking the enumeration.
                foreach (Pushpin pushpin in Map.Children.OfType<Pushpin>().ToList())
                {
                    if (pushpin.DataContext is PoiViewModel)
                    {
                        Map.Children.Remove(pushpin);
                    }
                }
                POIs.Clear();
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("ExecuteRemovePOIsCommand failed: {0}", exc), "Error");
            }
        }

        #region FindPOIsAlongTheTrackCommand

        public ICommand FindPOIsAlongTheTrackCommand
        {
            get
            {
                if (findPOIsAlongTheTrackCommand == null)
                {
                    // The track search is Expert-only and needs a valid track with no valid route,
                    // the reverse of the route search condition.
                    findPOIsAlongTheTrackCommand = new CommandHandler(
                        () => ExecuteFindPOIsAlongTheTrackCommand(),
                        () => UserProfileManager.Current.IsEnabled(UserProfileModeEnum.Expert) && IsCurrentTrackValid && !IsCurrentRouteValid && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing
                    );
                }
                return findPOIsAlongTheTrackCommand;
            }
        }

        void ExecuteFindPOIsAlongTheTrackCommand()
        {
            try
            {
                // The search distance setting is validated before the dialog opens.
                ValidatePOISearchDistance();

                FindPOIsAlongRouteView dlg = new FindPOIsAlongRouteView
                {
                    Owner = Parent
                };

                FindPOIsAlongRouteViewModel dialogviewmodel = new FindPOIsAlongRouteViewModel();
                dlg.DataContext = dialogviewmodel;
                if (dlg.ShowDialog() == false)
                {
                    return;
                }

                // With the clean option set, existing POIs and their pushpins are removed before
                // new results are added.
                if (dialogviewmodel.IsCleanMapEnabled)
                {
                    RemovePOIsFromMap();
                }

                // Type-and-category search sends the checked type and category ids as
                // comma-separated strings and uses the distance from the saved settings.
                if (dialogviewmodel.SearchType == FindPOIsAlongRouteViewModel.SearchTypeEnum.TypeAnCategory)
                {
                    string typeIds = dialogviewmodel.POITypesViewModel.GetCheckedTypesAsCSV();
                    string categoryIds = dialogviewmodel.POICategoriesViewModel.GetCheckedCategoriesAsCSV();
                    var pois = GpxHelper.FindPOIsAlongTrack(this, CurrentTrack, Settings.Default.POISearchDistance, typeIds, categoryIds);
                    if (pois != null && pois.Count > 0)
                    {
                        foreach (DataModel.POI poi in pois)
                        {
                            // POIs are matched by GUID, so results already in the list are
                            // skipped. Repeated searches without cleaning therefore add no
                            // duplicates.
                            if (!POIs.Any(p => p.GUID == poi.GUID))
                            {
                                // Each new POI gets a view model, joins the POIs list, and has its
                                // pushpin created and added to the map.
                                PoiViewModel poivm = new PoiViewModel(poi);
                                POIs.Add(poivm);
                                poivm.CreatePushPin(Parent);
                                Map.TryAddPOI(poivm);
                            }
                        }
                    }
                }
                else if (dialogviewmodel.SearchType == FindPOIsAlongRouteViewModel.SearchTypeEnum.HashTag && !string.IsNullOrEmpty(dialogviewmodel.FindPOIsHashTagList))
                {
                    // Hashtag search runs only with a non-empty hashtag list and uses the distance
                    // held by the dialog view model, not the saved setting.
                    var pois = GpxHelper.FindPOIsAlongTrackByHashtagList(this, CurrentTrack, dialogviewmodel.POISearchDistance, dialogviewmodel.FindPOIsHashTagList);
                    if (pois != null && pois.Count > 0)
                    {
                        foreach (DataModel.POI poi in pois)
                        {
                            if (!POIs.Any(p => p.GUID == poi.GUID))
                            {
                                PoiViewModel poivm = new PoiViewModel(poi);
                                POIs.Add(poivm);
                                poivm.CreatePushPin(Parent);
                                Map.TryAddPOI(poivm);
                            }
                        }
                    }
                }
                // The flag turns true whenever any POI exists, including ones kept from earlier
                // searches. An empty result leaves it unchanged.
                if (POIs.Count > 0)
                {
                    IsPOIsVisible = true;
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("ExecuteFindPOIsAlongTheTrackCommand failed: {0}", exc), "Error");
            }
        }
        #endregion
        #region FindPOIsAlongTheRouteCommand

        public ICommand FindPOIsAlongTheRouteCommand
        {
            get
            {
                if (findPOIsAlongTheRouteCommand == null)
                {
                    // The route search has no profile check and needs a valid route with no valid
                    // track.
                    findPOIsAlongTheRouteCommand = new CommandHandler(
                        () => ExecuteFindPOIsAlongTheRouteCommand(),
                        () => IsCurrentRouteValid && !IsCurrentTrackValid && !IsAnimateTrackActive && !IsRenderVideoActive && !IsInfoSitesViewActive && !IsQuickRoutingActive && !IsInitializing
                    );
                }
                return findPOIsAlongTheRouteCommand;
            }
        }
        /// <summary>
        /// Follows the same steps as the track search, applied to CurrentRoute.
        /// </summary>
        void ExecuteFindPOIsAlongTheRouteCommand()
        {
            try
            {
                ValidatePOISearchDistance();

                FindPOIsAlongRouteView dlg = new FindPOIsAlongRouteView
                {
                    Owner = Parent
                };

                FindPOIsAlongRouteViewModel dialogviewmodel = new FindPOIsAlongRouteViewModel();
                dlg.DataContext = dialogviewmodel;
                if (dlg.ShowDialog() == false)
                {
                    return;
                }

                if (dialogviewmodel.IsCleanMapEnabled)
                {
                    RemovePOIsFromMap();
                }

                if (dialogviewmodel.SearchType == FindPOIsAlongRouteViewModel.SearchTypeEnum.TypeAnCategory)
                {
                    // The checked ids are sent as comma-separated strings, with the distance taken
                    // from the saved settings.
                    string typeIds = dialogviewmodel.POITypesViewModel.GetCheckedTypesAsCSV();
                    string categoryIds = dialogviewmodel.POICategoriesViewModel.GetCheckedCategoriesAsCSV();
                    var pois = GpxHelper.FindPOIsAlongRoute(this, CurrentRoute, Settings.Default.POISearchDistance, typeIds, categoryIds);
                    if (pois != null && pois.Count > 0)
                    {
                        foreach (DataModel.POI poi in pois)
                        {
                            // As in the track search, GUID matching keeps POIs already in the list
                            // from being added twice.
                            if (!POIs.Any(p => p.GUID == poi.GUID))
                            {
                                PoiViewModel poivm = new PoiViewModel(poi);
                                POIs.Add(poivm);
                                poivm.CreatePushPin(Parent);
                                Map.TryAddPOI(poivm);
                            }
                        }
                    }
                }
                else if (dialogviewmodel.SearchType == FindPOIsAlongRouteViewModel.SearchTypeEnum.HashTag)
                {
                    // Hashtag search here uses the distance held by the dialog view model.
                    var pois = GpxHelper.FindPOIsAlongRouteByHashtagList(this, CurrentRoute, dialogviewmodel.POISearchDistance, dialogviewmodel.FindPOIsHashTagList);
                    if (pois != null && pois.Count > 0)
                    {
                        foreach (DataModel.POI poi in pois)
                        {
                            if (!POIs.Any(p => p.GUID == poi.GUID))
                            {
                                PoiViewModel poivm = new PoiViewModel(poi);
                                POIs.Add(poivm);
                                poivm.CreatePushPin(Parent);
                                Map.TryAddPOI(poivm);
                            }
                        }
                    }
                }
                // POIs are marked visible as soon as the list holds any entry, whether new or kept
                // from before.
                if (POIs.Count > 0)
                {
                    IsPOIsVisible = true;
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(string.Format("ExecuteFindPOIsAlongTheRouteCommand failed: {0}", exc), "Error");
            }
        }
        #endregion
    }
}
