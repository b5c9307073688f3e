/*
 * Implements the MainViewModel commands for importing files, closing and editing tracks and
 * routes, stepping through their points and switching map modes. Most handlers read the shared
 * CurrentTrack and CurrentRoute, giving a valid track precedence over the route, and then redraw
 * the map through DisplayTrackOnMap or DisplayRouteOnMap. All four jump commands go through
 * NavigateThroughTrackOrRoute. That method moves CurrentTrackPoint or CurrentRoutePoint, recentres
 * the map and keeps the editors and street view in step. SetMapMode clears the tile layers, may
 * pick an offline region, activates and persists the mode, and then redraws whatever is loaded.
 */
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Maps.MapControl.WPF;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.GoogleMaps;
using DorsaTia.GPIWriterReader;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.TdmFormat;
using DorsaTia.ViewModels;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {
        /// <summary>
        /// Quick routing is switched off before the POI list editor opens. The editor receives this
        /// view model and the POIs returned by GetVisiblePOIs. It is opened with Show, not
        /// ShowDialog, so the main window stays usable. Because it is owned by Parent, WPF keeps it
        /// above that window.
        /// </summary>
        private void ExecuteManagePOIsCommand()
        {
            try
            {
                if (IsQuickRoutingActive)
                {
                    IsQuickRoutingActive = false;
                }
                POIListEditorViewModel contextMenuViewModel = new POIListEditorViewModel(this, GetVisiblePOIs());
                POIListEditorView view = new POIListEditorView
                {
                    Owner = Parent,
                    DataContext = contextMenuViewModel
                };
                view.Show();
            }
            catch (Exception ex)
            {
                // The full exception goes to the trace log, while the user sees only the localized
                // prefix and the exception message.
                Trace.WriteLine(string.Format("MainViewModel.ExecuteManagePOIsCommand failed: {0}", ex), "Error");
                MessageBoxEx.Show(Resources.Error_AnErrorOccured + " " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// The AI routing manager is opened with this view model only when it is not open yet, and
        /// Show is called in both cases. Open must therefore come before Show on first use.
        /// Failures here are only traced and never shown in a message box.
        /// </summary>
        private void ExecuteCreateAiRouteCommand()
        {
            try
            {
                if (!AIRoutingManager.Current.IsOpen)
                {
                    AIRoutingManager.Current.Open(this);
                }
                AIRoutingManager.Current.Show();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("MainViewModel.ExecuteCreateAiRouteCommand failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Both info panels follow one shared flag. Turning the flag on only enables the panels and
        /// leaves their IsVisible as it was. Turning it off also forces IsVisible to false on both,
        /// so neither stays on screen while disabled.
        /// </summary>
        private void ExecuteShowInfosCommand()
        {
            try
            {
                IsTrackOrRouteInfoVisible = !IsTrackOrRouteInfoVisible;
                TrackInfo.IsEnabled = IsTrackOrRouteInfoVisible;
                RouteInfo.IsEnabled = IsTrackOrRouteInfoVisible;
                if (!IsTrackOrRouteInfoVisible)
                {
                    TrackInfo.IsVisible = false;
                    RouteInfo.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// For a valid track, pushpins are a plain on/off toggle. For a valid route, the shaping
        /// point size advances to its next step, and pushpins count as enabled for every size
        /// except Off. Each branch redraws the map so the change shows at once. With neither a
        /// valid track nor a valid route, the method does nothing.
        /// </summary>
        private void ExecuteTogglePushpinsCommand()
        {
            try
            {
                if (CurrentTrack?.IsValid ?? false)
                {
                    IsPushpinsEnabled = !IsPushpinsEnabled;
                    DisplayTrackOnMap(CurrentTrack, true, false);
                    return;
                }
                else if (CurrentRoute?.IsValid ?? false)
                {
                    ShapingPointSize = ShapingPointSizeHelper.Next(ShapingPointSize);
                    IsPushpinsEnabled = ShapingPointSize != ShapingPointSizeEnum.Off;
                    DisplayRouteOnMap(CurrentRoute, true, false);
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Street view and quick routing are switched off on every call, whether the settings view
        /// is being opened or closed.
        /// </summary>
        public void ExecuteShowSettingsCommand()
        {
            if (IsStreetViewActive)
            {
                IsStreetViewActive = false;
            }

            if (IsQuickRoutingActive)
            {
                IsQuickRoutingActive = false;
            }

            // The license key is refreshed before the toggle, so the settings view shows the
            // current key when it opens.
            SettingsViewModel.RefreshLicenseKey();

            SettingsViewModel.IsSettingsViewActive = !SettingsViewModel.IsSettingsViewActive;
            // SettingsChangedMessage is broadcast only when the settings view closes, so listeners
            // react once to the finished edits and not when settings are merely opened.
            if (!SettingsViewModel.IsSettingsViewActive)
            {
                Messenger.Default.Send(new SettingsChangedMessage());
            }

            // After the settings view closes, the map is redrawn with a valid track first, else a
            // valid route, else a plain refresh when neither is loaded.
            if (!SettingsViewModel.IsSettingsViewActive)
            {
                if (IsCurrentTrackValid)
                {
                    DisplayTrackOnMap(CurrentTrack, true, false);
                }
                else if (IsCurrentRouteValid)
                {
                    DisplayRouteOnMap(CurrentRoute, true, false);
                }
                else
                {
                    RefreshMap();
                }
            }
        }

        /// <summary>
        /// Public wrapper that behaves exactly like the command, so calling it while settings are
        /// open closes them and sends the change message.
        /// </summary>
        public void ShowSettings()
        {
            ExecuteShowSettingsCommand();
        }

        /// <summary>
        /// Yes saves every track and route to the local database and then closes them. No closes
        /// them without saving. Cancel, or dismissing the dialog, leaves everything open.
        /// </summary>
        public void ExecuteCloseAllTracksAndRoutesCommand()
        {
            try
            {
                var result = MessageBoxEx.Show(Parent, Resources.Warning_CloseAllTracksAndRoutes,
                    Resources.Text_Warning, MessageBoxButton.YesNoCancel, MessageBoxImage.Hand);

                if (result == MessageBoxResult.Yes)
                {
                    ExecuteAddAllTracksToLocalDatabase();
                    // The route save is started without await, so CloseAllTracksAndRoutes runs
                    // right after it begins. Any failure of the save reaches only the trace log.
                    ExecuteAddAllRoutesToLocalDatabase().FireAndForgetSafe(ex => Trace.WriteLine(string.Format("ExecuteAddAllRoutesToLocalDatabase failed: {0}", ex), "Error"));
                    CloseAllTracksAndRoutes();
                }
                else if (result == MessageBoxResult.No)
                {
                    CloseAllTracksAndRoutes();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("MainViewModelExecuteCloseAllTracksAndRoutesCommand failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Clears both collections and the current track on every call. The editor, street view and
        /// analysis reset, together with the map reinitialisation, is skipped while the info sites
        /// view is active.
        /// </summary>
        public void CloseAllTracksAndRoutes()
        {
            Tracks.Clear();
            Routes.Clear();
            CurrentTrack = null;
            if (!IsInfoSitesViewActive)
            {
                IsRouteEditorVisible = false;
                IsTrackEditorVisible = false;
                IsStreetViewActive = false;
                AnalysisViewModel.IsAnalysisActive = false;
                // InitMap(true) is started without await, and its exceptions are only traced.
                InitMap(true).FireAndForgetSafe(ex => Trace.WriteLine(string.Format("InitMap failed: {0}", ex), "Error"));
            }

            // The now empty state is persisted in both lists on every call, so the next start
            // reopens nothing.
            PersistListOfAdditionalTracks();

            LastLoadedManager.SaveLastLoadedTracksAndRoutes(this);
        }

        /// <summary>
        /// One dialog serves all import types. The importer is chosen only from the extension of
        /// the first selected file, and every selected file is handed to that importer. As an async
        /// void handler, it still catches exceptions raised after an await through the surrounding
        /// try.
        /// </summary>
        private async void ExecuteAddTracksCommand()
        {
            try
            {
                // https://stackoverflow.com/questions/3771015/add-multiple-file-filter-types-to-openfiledialog
                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    Title = Resources.Text_SelectGpxFilesToOpen,
                    Filter = "GPX-Files|*.gpx"
                             + "|Routing-Overlay|*.rov" // RoutingOverlay
                             + "|ALLANEX-POIs|*.kak" // POIs (KAK)
                             + "|Garmin POIs|*.csv" // POIs (CSV)
                             + "|Garmin POIs|*.gpi" // POIs (GPI)
                             + "|Google Maps POIs|*.json" // POIs (JSON)
                             + "|Photos|*.jpg;*.jpeg;*.heic" // POIs (JPEG)
                             + "|KML|*.kml" // POIs
                             + "|KMZ|*.kmz" // POIs
                             + "|BMW-Bimmer Route|*.gz"
                             + "|Apple vCard|*.vcf"
                             + "|Outlook Contact|*.msg",

                    DefaultExt = "gpx",
                    CheckFileExists = true,
                    CheckPathExists = true,
                    ShowReadOnly = true,
                    Multiselect = true,
                    InitialDirectory = PathHelper.GetDirectoryOrDefault(LastGpxDataFolder)
                };

                // GetValueOrDefault turns a null dialog result into false, so cancelling imports
                // nothing and leaves LastGpxDataFolder unchanged.
                if (CommonDialogHelper.ShowDialog(openFileDialog).GetValueOrDefault())
                {
                    // FileName is the first selected file, and its folder becomes the start folder
                    // of the next dialog.
                    LastGpxDataFolder = Path.GetDirectoryName(openFileDialog.FileName);

                    if (openFileDialog.FileNames.First().EndsWith(".gpx", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // GPX files are read as additional data with GpxDataTypeEnum.Undefined
                        // instead of a fixed track or route type.
                        await ReadAdditionalGpxFilesCoreAsync(openFileDialog.FileNames, GpxDataTypeEnum.Undefined);
                    }
                    else if (openFileDialog.FileNames.First().EndsWith(".rov", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Each routing overlay file is added separately. Overlays are then
                        // switched on, and the map elements are refreshed once after the loop
                        // rather than once per file.
                        foreach (var routingOverlayFile in openFileDialog.FileNames)
                        {
                            RoutingOverlaysViewModel.AddRoutingOverlay(routingOverlayFile);
                        }

                        RoutingOverlaysViewModel.IsRoutingOverlayActive = true;
                        RefreshMapElements(true);
                    }
                    else if (openFileDialog.FileNames.First().EndsWith(".csv", StringComparison.InvariantCultureIgnoreCase))
                    {
                        ImportPOIFiles(openFileDialog.FileNames, POIImportFileTypeEnum.CSV);
                    }
                    else if (openFileDialog.FileNames.First().EndsWith(".gpi", StringComparison.InvariantCultureIgnoreCase))
                    {
                        ImportPOIFiles(openFileDialog.FileNames, POIImportFileTypeEnum.GPI);
                    }
                    else if (openFileDialog.FileNames.First().EndsWith(".json", StringComparison.InvariantCultureIgnoreCase))
                    {
                        ImportPOIFiles(openFileDialog.FileNames, POIImportFileTypeEnum.GeoJSON);
                    }
                    else if (openFileDialog.FileNames.First().EndsWith(".kml", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // KML files go through two importers. First they are passed to the KML
                        // importer, and then, if ContainsPlacemark reports placemarks, the same
                        // files are also imported as POIs.
                        await KMLHelper.TryImportKMLFiles(this, openFileDialog.FileNames);
                        if (KMLHelper.ContainsPlacemark(openFileDialog.FileNames))
                        {
                            ImportPOIFiles(openFileDialog.FileNames, POIImportFileTypeEnum.KML);
                        }
                    }
                    else if (openFileDialog.FileNames.First().EndsWith(".kmz", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // KMZ files skip the KML importer and are imported only as POIs, and only
                        // when placemarks are found.
                        if (KMLHelper.ContainsPlacemark(openFileDialog.FileNames))
                        {
                            ImportPOIFiles(openFileDialog.FileNames, POIImportFileTypeEnum.KMZ);
                        }
                    }
                    else if (openFileDialog.FileNames.First().EndsWith("tar.gz", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Matched on the ending "tar.gz" without a leading dot, so for example
                        // "trip.tar.gz" takes this branch.
                        ImportRouteBMWBimmer(openFileDialog.FileNames);
                    }
                    else if (openFileDialog.FileNames.First().EndsWith(".vcf", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // ImportVCardsAsync and ImportMsgFilesAsync are called without await, so
                        // this handler can return while those imports are still running.
                        ImportVCardsAsync(openFileDialog.FileNames);
                    }
                    else if (openFileDialog.FileNames.First().EndsWith(".kak", StringComparison.InvariantCultureIgnoreCase))
                    {
                        ImportPOIFiles(openFileDialog.FileNames, POIImportFileTypeEnum.KAK);
                    }
                    else if (openFileDialog.FileNames.First().EndsWith(".msg", StringComparison.InvariantCultureIgnoreCase))
                    {
                        ImportMsgFilesAsync(openFileDialog.FileNames);
                    }
                    else if (openFileDialog.FileNames.First().EndsWith(".jpg", StringComparison.InvariantCultureIgnoreCase)
                             || openFileDialog.FileNames.First().EndsWith(".jpeg", StringComparison.InvariantCultureIgnoreCase)
                             || openFileDialog.FileNames.First().EndsWith(".heic", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // JPEG, JPEG with the long extension and HEIC photos all take this branch.
                        // OnPOIImportFinishedMessage is sent only after the SyncResult call on the
                        // photo reader has returned.
                        ImageHelper.ReadPhotosAsync(openFileDialog.FileNames, DB).SyncResult();
                        Messenger.Default.Send(new OnPOIImportFinishedMessage());
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Track editing wins when the current track is valid and some selected track in Tracks is
        /// valid. Otherwise the route editor is toggled if a current route exists and any route is
        /// selected. With no such selection, nothing happens.
        /// </summary>
        public void ExecuteEditOrRouteTrackCommand()
        {
            if (CurrentTrack != null && CurrentTrack.IsValid)
            {
                if (Tracks.Any(t => t.IsSelected && t.IsValid))
                {
                    ExecuteEditTrack();
                    return;
                }
            }

            if (CurrentRoute != null)
            {
                if (Routes.Any(r => r.IsSelected))
                {
                    ExecuteEditRoute();
                }
            }
        }

        /// <summary>
        /// CurrentTrack must be non-null here, because IsValid is read without a null check. The
        /// track and route editors are mutually exclusive: opening or closing the track editor also
        /// closes the route editor if it is open. Each flag is set together with its editor's
        /// IsVisible so the two stay in step.
        /// </summary>
        public void ExecuteEditTrack()
        {
            if (CurrentTrack.IsValid)
            {
                IsTrackEditorVisible = !IsTrackEditorVisible;
                TrackEditor.IsVisible = IsTrackEditorVisible;
                if (IsRouteEditorVisible)
                {
                    RouteEditor.IsVisible = IsRouteEditorVisible = false;
                }
            }
        }

        public void ExecuteEditRoute()
        {
            // Clearing CurrentRoutePoint means the next route navigation starts again from an end
            // of the route, as chosen in UpdateCurrentRoutePointLocation.
            CurrentRoutePoint = null;
            IsRouteEditorVisible = !IsRouteEditorVisible;
            RouteEditor.IsVisible = IsRouteEditorVisible;
            // Mirrors ExecuteEditTrack: the track editor is closed whenever the route editor is
            // toggled, and the route is redrawn after the editor state has changed.
            if (IsTrackEditorVisible)
            {
                TrackEditor.IsVisible = IsTrackEditorVisible = false;
            }
            DisplayRouteOnMap(CurrentRoute, false, false);
        }

        /// <summary>
        /// Unlike the other handlers, this one clips a valid track and a valid route when both
        /// exist. The track method returns a new track, which replaces CurrentTrack. The route
        /// method is called on the route itself, and no result is used. Each branch redraws and
        /// then sends a reload message so listeners pick up the reduced points.
        /// </summary>
        public void ExecuteClipPointsCommand()
        {
            try
            {
                if (CurrentTrack?.IsValid ?? false)
                {
                    CurrentTrack = CurrentTrack.ClipTrackPointsTo50Percent();
                    DisplayTrackOnMap(CurrentTrack, true, false);
                    Messenger.Default.Send(new ReloadTrackMessage());
                }
                if (CurrentRoute?.IsValid ?? false)
                {
                    CurrentRoute.ClipRoutePoints();
                    DisplayRouteOnMap(CurrentRoute, true, false);
                    Messenger.Default.Send(new ReloadRouteMessage());
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void ExecuteCenterRouteOrTrackOnMapCommand()
        {
            try
            {
                // When zoom is locked, it is lifted only around the draw call so the centering can
                // apply, and the lock is restored straight after. The track branch needs a valid
                // track, while the route branch only needs some selected route.
                if (CurrentTrack?.IsValid ?? false)
                {
                    if (!IsZoomLocked)
                    {
                        DisplayTrackOnMapCore(CurrentTrack, true, true);
                    }
                    else
                    {
                        IsZoomLocked = false; // unlock so that we can center
                        DisplayTrackOnMapCore(CurrentTrack, true, true);
                        IsZoomLocked = true; // reset locked-value
                    }
                }
                else if (Routes.Any(r => r.IsSelected))
                {
                    if (!IsZoomLocked)
                    {
                        DisplayRouteOnMap(CurrentRoute, true, true);
                    }
                    else
                    {
                        IsZoomLocked = false; // unlock so that we can center
                        DisplayRouteOnMapCore(CurrentRoute, true, true);
                        IsZoomLocked = true; // reset locked-value
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// The four jump commands differ only in the direction they pass to
        /// NavigateThroughTrackOrRoute.
        /// </summary>
        private void ExecuteJumpToStartCommand()
        {
            NavigateThroughTrackOrRoute(NavigateTrackOrRouteEnum.Start);
        }

        private void ExecuteJumpToEndCommand()
        {
            NavigateThroughTrackOrRoute(NavigateTrackOrRouteEnum.End);
        }

        private void ExecuteJumpToPrevCommand()
        {
            NavigateThroughTrackOrRoute(NavigateTrackOrRouteEnum.Prev);
        }

        private void ExecuteJumpToNextCommand()
        {
            NavigateThroughTrackOrRoute(NavigateTrackOrRouteEnum.Next);
        }

        public int StreetViewAngle
        {
            // SetProperty stores the angle in streetViewAngle and notifies bindings when the value
            // changes.
            get => streetViewAngle;
            set => SetProperty(ref streetViewAngle, value);
        }

        /// <summary>
        /// A valid current track takes priority over the route, matching the other commands here.
        /// With neither valid, the call does nothing.
        /// </summary>
        private void NavigateThroughTrackOrRoute(NavigateTrackOrRouteEnum navigateTrackOrRouteEnum)
        {
            if (CurrentTrack != null && IsCurrentTrackValid)
            {
                NavigateThroughTrack(navigateTrackOrRouteEnum);
            }
            else if (CurrentRoute != null && IsCurrentRouteValid)
            {
                NavigateThroughRoute(navigateTrackOrRouteEnum);
            }
        }

        private void NavigateThroughTrack(NavigateTrackOrRouteEnum navigateTrackEnum)
        {
            try
            {
                // Guards against empty data, so the First() call below never runs on an empty
                // list.
                if (CurrentTrack == null || CurrentTrack.TrackPoints == null || CurrentTrack.TrackPoints.Count == 0)
                {
                    return;
                }

                // Find the track point based on whether street view is activated or not.
                if (CurrentTrackPoint == null)
                {
                    if (IsStreetViewActive && StreetViewTrackPointPushpin.HasLocation()) // strret-view active: get start position from pushpin
                    {
                        CurrentTrackPoint = CurrentTrack.TryFindMatchingTrackPoint(StreetViewTrackPointPushpin.Location);
                    }
                }

                // Without a point to start from, neither a previous one nor a match near the
                // street view pushpin, navigation starts at the first track point, with the map
                // centred there at zoom level 15. The direction step below is still applied to
                // that point.
                if (CurrentTrackPoint == null)
                {
                    CurrentTrackPoint = CurrentTrack.TrackPoints.First();
                    Map.Center = CurrentTrackPoint.GetLocation();
                    Map.ZoomLevel = 15;
                }

                // GetNextTrackPoint also receives IsPOIsVisible, and its result may be null. Each
                // later use checks for null before touching it.
                CurrentTrackPoint = CurrentTrack.GetNextTrackPoint(CurrentTrackPoint, navigateTrackEnum, null, IsPOIsVisible);

                if (CurrentTrackPoint != null)
                {
                    Map.Center = CurrentTrackPoint.GetLocation(); // always center new TrackPoint - otherwise user will search the traceable waypoint for minutes
                }

                // When the track editor is open, it follows the new point. When neither the editor
                // nor street view is open, only the street view pushpin moves, or both pushpins
                // are removed for a null point, and the method returns. In every other case,
                // including an open editor, execution falls through to UpdateStreetView.
                if (CurrentTrackPoint != null && TrackEditor.IsVisible)
                {
                    TrackEditor.SetCurrentTrackPoint(CurrentTrackPoint);
                }
                else if (!TrackEditor.IsVisible && !IsStreetViewActive)
                {
                    if (CurrentTrackPoint != null)
                    {
                        UpdateStreetViewPushpin(CurrentTrackPoint);
                    }
                    else
                    {
                        Map.TryRemovePushpin(StreetViewPushpin);
                        Map.TryRemovePushpin(StreetViewTrackPointPushpin);
                    }

                    return;
                }

                // The street view refresh is started without await, and its failures only reach
                // the trace log.
                UpdateStreetView().FireAndForgetSafe(ex => Trace.WriteLine(string.Format("UpdateStreetView failed: {0}", ex), "Error"));
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void NavigateThroughRoute(NavigateTrackOrRouteEnum navigateTrackEnum)
        {
            try
            {
                // An empty route returns early, so the First() and Last() calls in
                // UpdateCurrentRoutePointLocation always have a point to return.
                if (CurrentRoute == null || CurrentRoute.RoutePoints.Count == 0)
                {
                    return;
                }

                // A remembered point that is no longer part of CurrentRoute, for example after
                // switching routes, is dropped. Navigation then restarts from an end instead of
                // stepping from a point outside the list.
                if (CurrentRoutePoint != null && !CurrentRoute.RoutePoints.Contains(CurrentRoutePoint))
                {
                    CurrentRoutePoint = null;
                }

                UpdateCurrentRoutePointLocation(navigateTrackEnum);

                Map.Center = CurrentRoutePoint.RoutePoint.GetLocation(); // always center new RoutePoint - otherwise user will search the traceable waypoint forever...

                // The route editor, when visible, is told the underlying RoutePoint rather than
                // the wrapper held in CurrentRoutePoint.
                if (CurrentRoutePoint != null && RouteEditor.IsVisible)
                {
                    RouteEditor.SetCurrentRoutePoint(CurrentRoutePoint.RoutePoint);
                }

                // Street view, whether internal or external, follows the new point. Otherwise the
                // street view pushpins are cleared so none stay at an earlier position.
                if (CurrentRoutePoint != null && (IsStreetViewActive || IsExternalStreetViewActive))
                {
                    UpdateStreetView(CurrentRoutePoint);
                }
                else
                {
                    ClearStreetViewPushPins();
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void UpdateCurrentRoutePointLocation(NavigateTrackOrRouteEnum navigateTrackEnum)
        {
            // With no current point, every direction except End starts at the first point, and End
            // starts at the last point. For example, Prev on a freshly selected five-point route
            // lands on point 1, not point 5.
            if (CurrentRoutePoint == null)
            {
                switch (navigateTrackEnum)
                {
                    case NavigateTrackOrRouteEnum.Start:
                    case NavigateTrackOrRouteEnum.Next:
                    case NavigateTrackOrRouteEnum.Prev:
                        {
                            CurrentRoutePoint = CurrentRoute.RoutePoints.First();
                            return;
                        }
                    case NavigateTrackOrRouteEnum.End:
                        {
                            CurrentRoutePoint = CurrentRoute.RoutePoints.Last();
                            return;
                        }
                }
                // Reached only for an enum value that none of the cases names, and
                // CurrentRoutePoint then stays null.
                return;
            }

            // Start and End jump to the route ends. Next at the last point and Prev at the first
            // point stay put instead of wrapping.
            switch (navigateTrackEnum)
            {
                case NavigateTrackOrRouteEnum.Start:
                    {
                        CurrentRoutePoint = CurrentRoute.RoutePoints.First();
                        break;
                    }
                case NavigateTrackOrRouteEnum.End:
                    {
                        CurrentRoutePoint = CurrentRoute.RoutePoints.Last();
                        break;
                    }
                case NavigateTrackOrRouteEnum.Next:
                    {
                        // IsLast and IsFirst are checked before GetNext and GetPrevious, so these
                        // are never asked to step past either end of RoutePoints.
                        if (CurrentRoute.RoutePoints.IsLast(CurrentRoutePoint))
                        {
                            break;
                        }
                        CurrentRoutePoint = CurrentRoute.RoutePoints.GetNext(CurrentRoutePoint);
                        break;
                    }
                case NavigateTrackOrRouteEnum.Prev:
                    {
                        if (CurrentRoute.RoutePoints.IsFirst(CurrentRoutePoint))
                        {
                            break;
                        }
                        CurrentRoutePoint = CurrentRoute.RoutePoints.GetPrevious(CurrentRoutePoint);
                        break;
                    }
            }
        }

        private void ExecuteToggleMapModeCommand()
        {
            try
            {
                // GetNextMapModeEnum yields the mode that follows the current one. SetMapMode is
                // called with its default force=true, so the tile layers are always rebuilt.
                this.MapMode = this.MapModesViewModel.GetNextMapModeEnum(this.MapMode);
                this.SetMapMode(this.MapMode);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Beim Aktivieren des Offline-Modus die am besten passende installierte
        /// Region für den aktuellen Kartenausschnitt wählen. Best effort:
        /// nichts zu tun, wenn kein Ausschnitt oder keine andere passende Region vorliegt.
        /// </summary>
        private void AutoSelectOfflineRegionForView()
        {
            try
            {
                OfflineMapsViewModel offlineMaps = this.SettingsViewModel?.OfflineMaps;
                // Returns quietly when there is no offline maps view model or no map, since
                // choosing a region is best effort.
                if (offlineMaps == null || this.Map == null)
                {
                    return;
                }

                LocationRect bounds = this.Map.BoundingRectangle;
                if (bounds == null)
                {
                    return;
                }

                // Zeigt die Karte die ganze Welt, passt keine Region - dann kein Umschalten.
                double worldPixels = 256.0 * Math.Pow(2.0, this.Map.ZoomLevel);
                // At a given zoom level the world is 256 * 2^zoom pixels wide, in the usual
                // 256-pixel tiling. The control width divided by that, times 360, gives the
                // longitude span shown. For example, at zoom 1 the world is 512 pixels wide, so a
                // 600-pixel map shows about 422 degrees and the method returns. A zero width skips
                // this test.
                if (worldPixels > 0 && this.Map.ActualWidth > 0
                    && (this.Map.ActualWidth / worldPixels) * 360.0 >= 360.0)
                {
                    return;
                }

                // Passes the view bounds as west, south, east and north, followed by the map
                // centre as longitude and latitude.
                IReadOnlyList<string> covering = offlineMaps.InstalledRegionsCovering(
                    bounds.West, bounds.South, bounds.East, bounds.North,
                    this.Map.Center.Longitude, this.Map.Center.Latitude);
                if (covering == null || covering.Count == 0)
                {
                    return;
                }

                string current = offlineMaps.ActiveRegionId;
                // The active region is kept if it is still among the covering regions, compared
                // case-insensitively, so panning within a region never triggers a switch.
                if (!string.IsNullOrEmpty(current)
                    && covering.Any(id => string.Equals(id, current, StringComparison.OrdinalIgnoreCase)))
                {
                    return; // die letzte bleibt: passt noch komplett
                }

                // Takes the first covering entry, so the order returned by
                // InstalledRegionsCovering decides which region wins.
                string best = covering[0];
                Trace.WriteLine("MainViewModel.AutoSelectOfflineRegionForView: Ausschnitt passt nicht zu "
                    + "„" + (current ?? "(keine)") + "\" - "
                    + string.Format("aktiviere „{0}\" (von {1} passenden installierten Regionen).", best, covering.Count),
                    "Information");
                offlineMaps.ActivateRegion(best, false);
            }
            catch (Exception ex)
            {
                // Errors are only traced, so a failed region choice never prevents SetMapMode from
                // activating the mode.
                Trace.WriteLine(string.Format("MainViewModel.AutoSelectOfflineRegionForView failed: {0}", ex), "Error");
            }
        }

        public void SetMapMode(MapModeEnum mapMode, bool force = true)
        {
            try
            {
                // With force false, the call is skipped only when the mode is unchanged and tile
                // layers are already present. Otherwise everything is rebuilt.
                if (!force && mapMode == this.MapMode && this.Map.Children.OfType<MapTileLayer>().Any())
                {
                    return;
                }

                // remove all existing map-layers
                this.Map.ClearChildren<MapTileLayer>();

                // The region is chosen after the old tile layers are removed and before
                // ActivateMapMode builds the new ones.
                if (mapMode == MapModeEnum.OfflineMap)
                {
                    // passende installierte Region für den aktuellen Ausschnitt wählen
                    AutoSelectOfflineRegionForView();
                }

                // Lizenzzustand vor dem Aktivieren merken
                bool wasFreeEditionBeforeActivation = IsFreeEdition;

                // activate the new map-mode
                this.MapMode = this.MapModesViewModel.ActivateMapMode(this.Map, mapMode);

                // Wunsch des Nutzers merken, wenn ein Pro-Modus von der freien Fassung abgewiesen wurde.
                if (DorsaTia.Models.ProMapModeWish.MustBeRemembered(mapMode, this.MapMode, wasFreeEditionBeforeActivation))
                {
                    Trace.WriteLine(string.Format("MainViewModel.SetMapMode: '{0}' wurde von der freien Fassung abgewiesen - ", mapMode)
                        + "der Wunsch wird nach der Lizenzpruefung nachgezogen.", "Information");
                    // The requested mode is stored by name in LastActiveProMapMode and saved
                    // straight away.
                    Settings.Default.LastActiveProMapMode = mapMode.ToString();
                    Settings.Default.Save();
                }

                this.UpdateQuickOfflineToggle();

                // persist the selected map-mode
                MapModeEnum persistMapMode = Models.ProMapModeWish.ModeToPersist(mapMode, this.MapMode);
                if (Settings.Default.MapMode != (int)persistMapMode)
                {
                    Settings.Default.MapMode = (int)persistMapMode;
                    Settings.Default.Save();
                }

                // The mode and settings are already saved at this point, and only the redraw is
                // skipped.
                if (this.IsRenderVideoActive)
                {
                    return; // no map-elements do refresh during video-rendering.
                }

                // The track is redrawn first, then the route, then the routing overlays, each only
                // when the earlier one is absent. POIs and the quick route are drawn on top,
                // independently of that choice.
                if (this.CurrentTrack != null)
                {
                    this.DisplayTrackOnMap(this.CurrentTrack, false, false);
                }
                else if (this.CurrentRoute != null)
                {
                    this.DisplayRouteOnMap(this.CurrentRoute, false, false);
                }
                else if (this.RoutingOverlaysViewModel.RoutingOverlays.Any())
                {
                    this.DisplayRoutingOverlaysOnMap(this.RoutingOverlaysViewModel.RoutingOverlays.ToList());
                }

                if (this.POIs.Any() && this.IsPOIsVisible)
                {
                    this.DisplayPOIsOnMap(this.POIs.ToList(), false);
                }

                if (this.IsQuickRoutingActive)
                {
                    QuickRoutingManager.Current.DisplayQuickRouteOnMap();
                }
            }
            catch (Exception ex)
            {
                // Failures are only traced, so a failed mode switch can leave the map without tile
                // layers because they were cleared earlier.
                Trace.WriteLine(string.Format("MainViewModel.SetMapMode failed: {0}", ex), "Error");
            }
        }
    }
}
