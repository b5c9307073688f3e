/*
 * Reacts to messages sent through the MVVM Light messenger and applies them to the main view
 * model's map, track, route and POI state. Settings and coloring changes re-raise property
 * notifications and redraw the map, and focus and editor messages keep the track and route editors
 * from being open together. Save requests write GPX either back to the track's source file or into
 * the cache. Downloaded files are routed by MIME type into photo, contact, track, route or POI
 * imports, and POI messages create or reuse database records before pins go on the map. Much of
 * the work runs through Parent.Dispatcher.Invoke, which makes the handler wait until the delegate
 * has run or reached its first await.
 */
namespace DorsaTia.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Media;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Threading;
    using System.Xml.Linq;
    using DataModel;
    using GalaSoft.MvvmLight.CommandWpf;
    using GalaSoft.MvvmLight.Messaging;
    using DorsaTia.Core.Gpx;
    using MapRendering;
    using Microsoft.Maps.MapControl.WPF;
    using Microsoft.Maps.MapControl.WPF.Core;
    using Microsoft.Web.WebView2.Core;
    using DorsaTia.AzureMaps.Api;
    using DorsaTia.Contracts;
    using DorsaTia.Controls;
    using DorsaTia.CustomControls;
    using DorsaTia.Extensions;
    using DorsaTia.GoogleMaps.Api;
    using DorsaTia.GraphHopper.Api;
    using DorsaTia.HERE.Api;
    using DorsaTia.Helpers;
    using DorsaTia.Managers;
    using DorsaTia.Messages;
    using DorsaTia.Models;
    using DorsaTia.Properties;
    using DorsaTia.Valhalla;

    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {
        /// <summary>
        /// Opens the shared WindowPositionManager before the base class handles the new window.
        /// </summary>
        public override void OnViewChanged(Window view)
        {
            WindowPositionManager.Current.Open();
            base.OnViewChanged(view);
        }

        /// <summary>
        /// The message content is not used; raising "Color" on every track makes bindings read each
        /// track's color again under the new coloring.
        /// </summary>
        private void OnTrackColoringChanged(TrackColoringChangedMessage message)
        {
            foreach (TrackViewModel track in this.Tracks)
            {
                track.OnPropertyChanged("Color");
            }
        }

        private void OnSettingsChanged(SettingsChangedMessage message)
        {
            // Passing false lets the check show its warning box when the garage or the routing
            // profiles are empty, and lets it restore them from templates.
            this.CheckGarageAndRoutingProfiles(false);
            // Each feature flag is announced again so bindings re-read its current value after the
            // settings change.
            this.OnPropertyChanged(nameof(IsShapingPointsEnabled));
            this.OnPropertyChanged(nameof(ShapingPointOption));
            this.OnPropertyChanged(nameof(IsInstantSharingEnabled));
            this.OnPropertyChanged(nameof(IsTrackVersioningEnabled));
            this.OnPropertyChanged(nameof(IsRouteVersioningEnabled));
            this.OnPropertyChanged(nameof(IsStickyNotesEnabled));
            this.OnPropertyChanged(nameof(IsWindowPositionManagerEnabled));
            this.OnPropertyChanged(nameof(IsTrackVersioningEnabled));
            this.OnPropertyChanged(nameof(IsTrafficMapEnabled));
            this.OnPropertyChanged(nameof(IsWeatherMapEnabled));
            this.OnPropertyChanged(nameof(IsGasStationFinderEnabled));
            this.OnPropertyChanged(nameof(IsPOIPowerSearchEnabled));
            this.OnPropertyChanged(nameof(Is3DTerrainViewerEnabled));
            this.OnPropertyChanged(nameof(IsGoogleEarthViewerEnabled));
            this.OnPropertyChanged(nameof(IsGoogleMapsViewerEnabled));
            this.OnPropertyChanged(nameof(IsOnlineShopEnabled));
            this.OnPropertyChanged(nameof(IsAutoCollapseMainMenuEnabled));
            this.OnPropertyChanged(nameof(IsOnlineManagementEnabled));

            // This only turns the monitor off; when the setting reports it as available, the
            // current enabled state is kept.
            if (!Settings.Default.IsClipboardMonitorAvailable)
            {
                this.IsClipboardMonitorEnabled = false;
            }

            // The old range marker polyline is removed before the map refresh, so the refreshed
            // map no longer shows it.
            this.ResetRangeMarker();
            this.RefreshMap();
        }

        /// <summary>
        /// Removes the range marker from the map, resets the helper's marker state and notifies
        /// bindings of "RangeMarker"; only the first polyline with that name is removed.
        /// </summary>
        internal void ResetRangeMarker()
        {
            // The Any check guards the First call below, which would throw if no polyline had that
            // name.
            if (this.Map.Children.OfType<MapPolyline>().Any(l => l.Name == "RangeMarker"))
            {
                MapPolyline rangeMarker = this.Map.Children.OfType<MapPolyline>().First(l => l.Name == "RangeMarker");
                this.Map.Children.Remove(rangeMarker);
            }

            // The helper state is reset even when no marker polyline was on the map.
            RangeMarkerHelper.Reset();
            this.OnPropertyChanged("RangeMarker");
        }

        /// <summary>
        /// Repairs an empty garage or an empty profile list by copying templates and reloading,
        /// then re-selects a vehicle and a profile through messages. When both lists already have
        /// entries, it only fills in a missing selection. isSilentMode suppresses only the warning
        /// box; the repairs run either way.
        /// </summary>
        private void CheckGarageAndRoutingProfiles(bool isSilentMode)
        {
            // The repair branch runs if either list is empty. For example, with vehicles but no
            // profiles, only the profile templates are copied, yet the first vehicle is still sent
            // as selected below.
            if (!this.RoutingOptionsViewModel.GarageViewModel.HasVehicles || !this.RoutingOptionsViewModel.RoutingProfilesViewModel.HasRoutingProfiles)
            {
                if (!isSilentMode)
                {
                    MessageBoxEx.Show(this.Parent, Resources.Warning_GarageOrProfilesEmpty, Resources.Text_Caution, MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // if routingprofiles are empty, copy the templates
                if (!this.RoutingOptionsViewModel.RoutingProfilesViewModel.HasRoutingProfiles)
                {
                    // Reload runs after the copy attempt so that HasRoutingProfiles and
                    // RoutingProfiles reflect whatever the copy produced.
                    this.TryCopyRoutingProfileTemplates();
                    this.RoutingOptionsViewModel.RoutingProfilesViewModel.Reload();
                }

                // if garages are empty, copy the templates
                if (!this.RoutingOptionsViewModel.GarageViewModel.HasVehicles)
                {
                    this.TryCopyGarageTemplates();
                    this.RoutingOptionsViewModel.GarageViewModel.Reload();
                }

                // Sends the first vehicle, or null when the garage is still empty after copying,
                // whatever vehicle was selected before.
                Messenger.Default.Send(new SelectedVehicleChangedMessage(this.RoutingOptionsViewModel.GarageViewModel.Vehicles.FirstOrDefault()));

                if (this.RoutingOptionsViewModel.GarageViewModel.SelectedVehicle != null)
                {
                    // Looks up the selected vehicle's default profile by GUID.
                    RoutingProfileViewModel selectedProfile = this.RoutingOptionsViewModel.RoutingProfilesViewModel.RoutingProfiles.FirstOrDefault(p => p.GUID == this.RoutingOptionsViewModel.GarageViewModel.SelectedVehicle.DefaultRoutingProfileGUID);
                    if (selectedProfile == null)
                    {
                        // When the GUID matches no profile, the first profile is used and is also
                        // assigned as the vehicle's default.
                        selectedProfile = this.RoutingOptionsViewModel.RoutingProfilesViewModel.RoutingProfiles.FirstOrDefault();
                        if (selectedProfile != null)
                        {
                            this.RoutingOptionsViewModel.GarageViewModel.SelectedVehicle.DefaultRoutingProfile = selectedProfile;
                        }
                    }

                    if (selectedProfile != null)
                    {
                        // Sent only when some profile was found, so if no profiles exist no
                        // profile selection message goes out.
                        Messenger.Default.Send(new SelectedRoutingProfileChangedMessage(selectedProfile, SelectedRoutingProfileChangedMessage.ActionEnum.SelectionChanged));
                    }
                }
            }
            else
            {
                // ensure that a vehicle is selected
                if (this.RoutingOptionsViewModel.GarageViewModel.SelectedVehicle == null)
                {
                    // In this branch both lists have entries, so FirstOrDefault yields the first
                    // vehicle; an existing selection is left untouched.
                    this.RoutingOptionsViewModel.GarageViewModel.SelectedVehicle = this.RoutingOptionsViewModel.GarageViewModel.Vehicles.FirstOrDefault();
                }

                // ensure that a profile is selected
                if (this.RoutingOptionsViewModel.RoutingProfilesViewModel.SelectedRoutingProfile == null)
                {
                    // Likewise, the first profile is taken only when none is selected yet.
                    this.RoutingOptionsViewModel.RoutingProfilesViewModel.SelectedRoutingProfile = this.RoutingOptionsViewModel.RoutingProfilesViewModel.RoutingProfiles.FirstOrDefault();
                }
            }
        }

        private void OnCurrentCalculatedRouteChanged(CurrentCalculatedRouteChangedMessage message)
        {
            // Skipped while property changes are suspended or when there is no current route.
            if (!this.IsPropertyChangedSuspended && this.CurrentRoute != null)
            {
                // While a route point is being edited, the alternative index is cleared instead of
                // adopted. For example, a message carrying index 2 leaves AlternativeRouteIndex
                // null during point editing and sets it to 2 otherwise.
                if (this.RouteEditor.IsVisible && this.RouteEditor.ActiveRoutePoint != null)
                {
                    this.CurrentRoute.AlternativeRouteIndex = null;
                }
                else
                {
                    this.CurrentRoute.AlternativeRouteIndex = message.CalculatedRouteIndex;
                }

                // The route is redrawn so the map shows the chosen alternative, or none.
                this.DisplayRouteOnMap(this.CurrentRoute);
            }
        }

        private void OnTrackDoubleClicked(TrackDoubleClickedMessage message)
        {
            // Editing starts only for an existing, valid current track; the message itself is not
            // inspected.
            if (this.CurrentTrack != null && this.CurrentTrack.IsValid)
            {
                this.ExecuteEditOrRouteTrackCommand();
            }
        }

        private void OnRouteDoubleClicked(RouteDoubleClickedMessage message)
        {
            // Unlike the track handler, this does not check the current route before editing.
            this.ExecuteEditRoute();
        }

        /// <summary>
        /// Keeps the lists exclusive. Focusing the track list closes the route editor and deselects
        /// every route, and focusing the route list does the reverse. Losing focus changes nothing.
        /// </summary>
        private void OnListViewFocusChanged(ListViewFocusChangedMessage message)
        {
            switch (message.ListViewName)
            {
                case "Tracks":
                    {
                        if (message.HasFocus)
                        {
                            if (this.IsRouteEditorVisible)
                            {
                                // One chained assignment hides the editor control and clears the
                                // view model flag together.
                                this.RouteEditor.IsVisible = this.IsRouteEditorVisible = false;
                            }
                        }

                        if (message.HasFocus)
                        {
                            // ToList gives a List snapshot so ForEach can clear IsSelected on each
                            // route.
                            this.Routes.ToList().ForEach(r => r.IsSelected = false);
                        }
                    }

                    break;

                case "Routes":
                    {
                        if (message.HasFocus)
                        {
                            if (this.IsTrackEditorVisible)
                            {
                                this.TrackEditor.IsVisible = this.IsTrackEditorVisible = false;
                            }
                        }

                        if (message.HasFocus)
                        {
                            this.Tracks.ToList().ForEach(r => r.IsSelected = false);
                        }
                    }

                    break;
                default:
                    // Any other list name throws, and the exception reaches whoever sent the
                    // message.
                    throw new NotSupportedException($"Listview not known: {message.ListViewName}");
            }
        }

        private void OnTrackEditorClosed(TrackEditorClosedMessage message)
        {
            this.IsTrackEditorVisible = false;
        }

        private void OnRouteEditorClosed(RouteEditorClosedMessage message)
        {
            // Closing the route editor also redraws the current route once editing ends.
            this.IsRouteEditorVisible = false;
            this.DisplayRouteOnMap(this.CurrentRoute);
        }

        /// <summary>
        /// Saves the current track when the message carries a valid track and a current track
        /// exists. A track loaded from a normal file is written back to that file's path. A track
        /// loaded from the cache is saved only as a single track, by writing its selected view
        /// model into the cache. Any exception ends in an error box that shows the exception text.
        /// </summary>
        private void OnSaveTrackRequested(SaveTrackRequestedMessage message)
        {
            try
            {
                if (message.Track != null && message.Track.IsValid && this.CurrentTrack != null)
                {
                    // The decision is based on CurrentTrack's source path, not the message's
                    // track.
                    if (!CachedFileHelper.IsCachedFile(this.CurrentTrack.GpxSourceFilePath))
                    {
                        // Tracks with an empty path never count. For example, a file holding three
                        // tracks loaded as three view models gives a count of 3, so all three are
                        // written together and the success text reports 3.
                        if (this.Tracks.Count(t => !string.IsNullOrEmpty(t.GpxSourceFilePath) && t.GpxSourceFilePath == this.CurrentTrack.GpxSourceFilePath) > 1)
                        {
                            IEnumerable<TrackViewModel> tracksWithSameSourceFile = this.Tracks.Where(t => !string.IsNullOrEmpty(t.GpxSourceFilePath) && t.GpxSourceFilePath == this.CurrentTrack.GpxSourceFilePath);
                            // The tracks sharing the file are wrapped in one CurrentTrackViewModel
                            // so the file is written with all of them, not just the current one.
                            GpxHelper.ExportTrack(new CurrentTrackViewModel(tracksWithSameSourceFile.ToList()), this.CurrentTrack.GpxSourceFilePath);
                            MessageBoxEx.Show(string.Format(Resources.Text_NoOfTracksSaved, tracksWithSameSourceFile.Count()), Resources.Text_Success, MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            GpxHelper.ExportTrack(this.CurrentTrack, this.CurrentTrack.GpxSourceFilePath);
                            MessageBoxEx.Show(Resources.Text_TrackSaved, Resources.Text_Success, MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                    else if (message.Track != null && message.Track.IsMultipleTrack == false)
                    {
                        // Only the first selected track inside the current track is cached; if
                        // none is selected, nothing is saved and no notification appears.
                        TrackViewModel track = this.CurrentTrack.TrackViewModels.FirstOrDefault(t => t.IsSelected);
                        if (track != null)
                        {
                            GpxHelper.ExportTrackToCache(track);
                            // After the cache write, the current track is announced as selected
                            // again.
                            Messenger.Default.Send(new SelectedTrackChangedMessage(this.CurrentTrack));
                            this.ShowInteractionNotification(Resources.Text_Success, Resources.Notification_TrackSaved, message.Track?.Name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(Resources.Text_SaveTrackFailed + " " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void OnSaveRouteRequested(SaveRouteRequestedMessage message)
        {
            try
            {
                // Only a valid route is cached; an invalid one is ignored without any message.
                if (message.Route != null && message.Route.IsValid)
                {
                    GpxHelper.ExportRouteToCache(message.Route);
                    // The route written is message.Route, while the selection message re-announces
                    // CurrentRoute.
                    Messenger.Default.Send(new SelectedRouteChangedMessage(this.CurrentRoute));
                    this.ShowInteractionNotification(Resources.Text_Success, Resources.Notification_RouteSaved, message.Route?.Name);
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(Resources.Text_SaveRouteFailed + " " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void OnRouteExportedToDevice(RouteExportedToDeviceMessage message)
        {
            // Redraws the current route and centers the map on it.
            this.DisplayRouteOnMap(this.currentRoute, setMapCenter: true);
        }

        private void OnRouteChanged(RouteChangedMessage message)
        {
            // Same redraw and centering as after a device export.
            this.DisplayRouteOnMap(this.currentRoute, setMapCenter: true);
        }

        private void OnSelectedRoutePointChanged(SelectedRoutePointChangedMessage message)
        {
            this.CurrentRoutePoint = message.RoutePoint;
        }

        /// <summary>
        /// Routes a downloaded file by MIME type. JPEG files are read as photos and vCards as
        /// contacts; zip archives are unpacked for PNG results or photo folders; GPX-like files go
        /// to the track, route or POI import. Failures are written to the trace instead of being
        /// shown.
        /// </summary>
        private void OnFileDownloaded(FileDownloadedMessage message)
        {
            try
            {
                switch (message.MimeType)
                {
                    case "image/jpeg":
                        {
                            // A JPEG whose file no longer exists is ignored.
                            if (File.Exists(message.Filename))
                            {
                                // The async lambda makes Invoke return at its first await, so the
                                // delete runs inside the lambda once the photo read has finished
                                // with the file.
                                this.Parent.Dispatcher.Invoke(async () =>
                                    {
                                        await ImageHelper.ReadPhotoAsync(message.Filename, this.db);
                                        if (File.Exists(message.Filename))
                                        {
                                            File.Delete(message.Filename);
                                        }
                                    });
                            }
                        }

                        break;
                    case "application/zip":
                        {
                            if (File.Exists(message.Filename))
                            {
                                this.Parent.Dispatcher.Invoke(() =>
                                    {
                                        // A new GUID-named folder under the cache path keeps each
                                        // extraction apart from earlier ones.
                                        DirectoryInfo unzipLocation = new DirectoryInfo(Path.Combine(CachedFileHelper.GetCachePath(), Guid.NewGuid().ToString()));
                                        if (!Directory.Exists(unzipLocation.FullName))
                                        {
                                            Directory.CreateDirectory(unzipLocation.FullName);
                                        }

                                        try
                                        {
                                            // Extract zipfile to destinationPath
                                            ZipFile.ExtractToDirectory(message.Filename, unzipLocation.FullName);

                                            // check whether price level image file has been downloaded (PriceLevelImageDownloader.zip)
                                            if (unzipLocation != null && unzipLocation.EnumerateFiles().Any(fi => fi.Extension != null && fi.Extension.Equals(".png", StringComparison.InvariantCultureIgnoreCase)))
                                            {
                                                // The finally block below still runs after this
                                                // return, so the extraction folder is deleted once
                                                // Send has returned.
                                                Messenger.Default.Send(new DownloadResultMessage(unzipLocation.EnumerateFiles()));
                                                return;
                                            }

                                            // Otherwise only the files directly inside each
                                            // first-level subfolder are read as photos; loose
                                            // top-level files and deeper folders are not read.
                                            foreach (DirectoryInfo subfolder in unzipLocation.EnumerateDirectories())
                                            {
                                                var files = subfolder.EnumerateFiles().Select(i => i.FullName).ToArray();
                                                // An empty subfolder skips the photo read.
                                                if (files != null && files.Any())
                                                {
                                                    ImageHelper.ReadPhotosAsync(files, this.db).SyncResult();
                                                }

                                                // Each subfolder's files are deleted after its
                                                // photos have been handed to the reader.
                                                foreach (string filename in files)
                                                {
                                                    if (File.Exists(filename))
                                                    {
                                                        File.Delete(filename);
                                                    }
                                                }

                                                // The progress display is closed once per subfolder;
                                                // with no subfolders it is not closed here.
                                                ProgressInfoManager.Current.Close();
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Extraction and read errors are logged, not rethrown,
                                            // so the cleanup below still runs.
                                            Trace.WriteLine(string.Format("OnFileDownloaded failed: {0}", ex), "Error");
                                        }
                                        finally
                                        {
                                            try
                                            {
                                                // The recursive delete removes the folder and
                                                // everything still in it; a failure here is logged
                                                // separately so it cannot mask an earlier error.
                                                Directory.Delete(unzipLocation.FullName, true);
                                            }
                                            catch (Exception ex)
                                            {
                                                Trace.WriteLine(string.Format("MainViewModel.OnFileDownloaded failed: {0}", ex), "Error");
                                            }
                                        }
                                    });
                            }
                        }

                        break;
                    case "text/x-vcard":
                        {
                            if (File.Exists(message.Filename))
                            {
                                // The progress display is closed before the contact read starts.
                                ProgressInfoManager.Current.Close();

                                // As with JPEG, Invoke returns at the first await, so the vCard
                                // file is deleted inside the lambda after the read completes.
                                this.Parent.Dispatcher.Invoke(async () =>
                                    {
                                        try
                                        {
                                            // This view model is passed as the target of the
                                            // contact import.
                                            await ContactsHelper.ReadVCardAsync(message.Filename, this, true);
                                        }
                                        catch (Exception ex)
                                        {
                                            Trace.WriteLine(string.Format("MainViewModel.OnFileDownloaded - text/x-vcard: failed: {0}", ex), "Error");
                                        }

                                        // The catch above ensures the vCard file is deleted even
                                        // when the read fails.
                                        if (File.Exists(message.Filename))
                                        {
                                            File.Delete(message.Filename);
                                        }
                                    });

                                // Set as soon as Invoke returns, which can be before the vCard
                                // read has finished.
                                this.IsPOIsVisible = true;
                            }
                        }

                        break;
                    default:
                        // Accepted: a MIME type containing "gpx" in any case with an existing
                        // file; any non-empty MIME type with an existing file ending in ".gpx"
                        // (case-sensitive); or the generic octet-stream and XML types, for which
                        // IsGpxFileValid decides. For example, "application/gpx+xml" passes the
                        // first test, and "image/png" does nothing.
                        if ((!string.IsNullOrEmpty(message.MimeType) &&
                            message.MimeType.ToLowerInvariant().Contains("gpx") &&
                            File.Exists(message.Filename)) ||
                            (!string.IsNullOrEmpty(message.MimeType) &&
                             File.Exists(message.Filename) &&
                             message.Filename.EndsWith(".gpx")) ||
                            message.MimeType == "application/octet-stream" ||
                            message.MimeType == "application/xml" ||
                            message.MimeType == "text/xml")
                        {
                            // Invalid GPX is dropped silently.
                            if (GpxHelper.IsGpxFileValid(message.Filename))
                            {
                                // now we check for the types of GPX Objects
                                List<GpxObjectType> types = GpxHelper.GetObjectTypesFromGpxFile(message.Filename);
                                // Downloads whose source URL contains this host contribute only
                                // waypoints to the POI import; their tracks and routes are
                                // ignored.
                                if (message.DownloadSourceUrl.Contains("overpass-turbo.eu"))
                                {
                                    if (types.Contains(GpxObjectType.WayPoint))
                                    {
                                        this.Parent.Dispatcher.Invoke(() =>
                                        {
                                            // The import queue is changed on the dispatcher
                                            // thread.
                                            this.POIImportQueue.Add(message.Filename);
                                        });
                                    }
                                }
                                else
                                {
                                    // Each object type is handled on its own. A file with a track
                                    // and waypoints is read as a track and is also queued for POI
                                    // import, so the same file can be processed more than once.
                                    if (types.Contains(GpxObjectType.Track))
                                    {
                                        this.Parent.Dispatcher.Invoke(() =>
                                        {
                                            this.ReadAdditionalTrack(message.Filename);
                                        });
                                    }

                                    if (types.Contains(GpxObjectType.Route))
                                    {
                                        this.Parent.Dispatcher.Invoke(() =>
                                        {
                                            this.ReadAdditionalRoute(message.Filename);
                                        });
                                    }

                                    if (types.Contains(GpxObjectType.WayPoint))
                                    {
                                        this.Parent.Dispatcher.Invoke(() =>
                                        {
                                            this.POIImportQueue.Add(message.Filename);
                                        });
                                    }
                                }
                            }
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("MainViewModel.OnFileDownloaded failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// async void handler, so the try/catch keeps failures from escaping to the synchronization
        /// context. Tracks are processed one after another, and the first failure stops the
        /// remaining ones.
        /// </summary>
        private async void OnRefreshTrackMetrics(RefreshTrackMetricsMessage message)
        {
            try
            {
                var trackHelper = new TrackHelper();

                // Skips null tracks and tracks whose point list is null or empty.
                foreach (var track in message.Track.TrackViewModels.Where(t => t?.TrackPoints is { } && t.TrackPoints.Any()))
                {
                    // Elevations are cleared first so the metrics calculation does not start from
                    // the old values.
                    track.TrackPoints.ToList().ForEach(p => p.Elevation = null);
                    await trackHelper.CalculateTrackMetricsAsync(this.Parent, track);

                    // Listeners are notified per track, right after that track's metrics are done.
                    Messenger.Default.Send(new TrackMetricsChangedMessage(track));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("MainViewModel.OnRefreshTrackMetrics failed: {0}", ex), "Error");
            }
        }

        private void OnRefreshRouteMetrics(RefreshRouteMetricsMessage message)
        {
            try
            {
                // Non-free editions pass true for useMetricsInConsoleApp.
                var useMetricsInConsoleApp = !LicenseManager.Current.IsFreeEdition;
                // The calculation is not awaited; errors from it are logged by the
                // FireAndForgetSafe callback, not by the catch below.
                RouteHelper.CalculateRouteMetricsAsync(message.Route, useMetricsInConsoleApp).FireAndForgetSafe(ex => System.Diagnostics.Trace.WriteLine($"CalculateRouteMetricsAsync failed: {ex}", "Error"));
                // Sent immediately, so listeners may receive it before the metrics calculation has
                // finished.
                Messenger.Default.Send(new RouteMetricsChangedMessage(message.Route));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("MainViewModel.OnRefreshRouteMetrics failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Adds or shows a POI on the dispatcher thread in one of three ways, chosen by
        /// message.Action. Other action values do nothing. Exceptions thrown inside the delegate
        /// are logged, not shown.
        /// </summary>
        private void OnAddPOIToPOIs(AddPOIToPOIsMessage message)
        {
            try
            {
                this.Parent.Dispatcher.Invoke(() =>
                    {
                        if (message.Action == AddPOIAction.EditBeforeAdding)
                        {
                            // Matches an existing record on exact latitude, longitude, name and
                            // address, without rounding; a match is updated, and no match creates
                            // a new record.
                            POI newPoi = this.DB.POIs.FirstOrDefault(p => p.Latitude == message.POI.Location.Latitude && p.Longitude == message.POI.Location.Longitude && p.Name == message.POI.Name && p.Address == message.POI.Address);
                            if (newPoi == null)
                            {
                                newPoi = this.CreatePOI(message);
                            }
                            else
                            {
                                newPoi = this.UpdatePOI(message, newPoi);
                            }

                            // A null result from create or update stops here, before any pin is
                            // made.
                            if (newPoi == null)
                            {
                                return;
                            }

                            {
                                PoiViewModel poi = new PoiViewModel(newPoi);
                                poi.CreatePushPin();
                                this.Map.TryAddPOI(poi);
                                // Centers the map on the new pin.
                                this.Map.Center = poi.Location;
                                this.POIs.TryAddPOI(poi);
                                poi.HasParent = true; // to prevent deletion from map
                                this.IsPOIsVisible = true;
                            }
                        }
                        else if (message.Action == AddPOIAction.AddToCache)
                        {
                            // Duplicate rule: same name and coordinates equal after rounding to 5
                            // decimals. For example, 48.123456 and 48.123459 both round to
                            // 48.12346, so the second POI counts as a duplicate.
                            if (!this.DB.POIs.Any(p => p.Name == message.POI.Name &&
                                                 p.Latitude.HasValue &&
                                                 p.Longitude.HasValue &&
                                                 Math.Round(p.Latitude.Value, 5) == Math.Round(message.POI.Location.Latitude, 5) &&
                                                 Math.Round(p.Longitude.Value, 5) == Math.Round(message.POI.Location.Longitude, 5)))
                            {
                                // create the pois if it does not exist
                                POI poi = this.DB.POIs.Create();
                                poi.GUID = message.POI.GUID;
                                poi.Name = message.POI.Name;
                                poi.Address = message.POI.Address;
                                // Type and category are only looked up by name; an unknown name
                                // leaves them null, whereas the import branch below creates them.
                                poi.POIType = this.DB.POITypes.FirstOrDefault(t => t.Name == message.POI.Type);
                                poi.POICategory = this.DB.POICategories.FirstOrDefault(c => c.Name == message.POI.Category);
                                poi.Description = message.POI.Description;
                                poi.Comment = message.POI.Comment;
                                poi.Phone = message.POI.Phone;
                                poi.WebSite = message.POI.WebSite;
                                poi.Latitude = message.POI.Location?.Latitude;
                                poi.Longitude = message.POI.Location?.Longitude;
                                poi.Elevation = message.POI.Elevation;

                                this.DB.POIs.Add(poi);
                                this.DB.SaveChanges();
                            }

                            // The POI is displayed whether or not a new record was stored.
                            this.DisplayPOIOnMap(message, message.POI);
                        }
                        else if (message.Action == AddPOIAction.ImportPOI)
                        {
                            // Uses the same name and 5-decimal rounding rule as the cache branch.
                            if (!this.DB.POIs.Any(p => p.Name == message.POI.Name &&
                                                 p.Latitude.HasValue &&
                                                 p.Longitude.HasValue &&
                                                 Math.Round(p.Latitude.Value, 5) == Math.Round(message.POI.Location.Latitude, 5) &&
                                                 Math.Round(p.Longitude.Value, 5) == Math.Round(message.POI.Location.Longitude, 5)))
                            {
                                // create the pois if it does not exist
                                // save it in db
                                POI poi = this.DB.POIs.Create();
                                // The entity is added before its fields are set; they are stored
                                // together by SaveChanges below.
                                this.DB.POIs.Add(poi);
                                poi.GUID = message.POI.GUID;
                                poi.Name = message.POI.Name;
                                poi.Phone = message.POI.Phone;
                                poi.Address = message.POI.Address;
                                poi.Latitude = message.POI.Location.Latitude;
                                poi.Longitude = message.POI.Location.Longitude;
                                poi.Elevation = message.POI.Elevation;
                                if (!string.IsNullOrEmpty(message.POI.Type))
                                {
                                    // Unlike the cache branch, a missing type or category is
                                    // created on demand by the managers.
                                    poi.POIType = POITypeManager.Current.GetItemAddIfNotExists(message.POI.Type);
                                }
                                else
                                {
                                    // default set to category "Import from Azure Maps"
                                    poi.POIType = POITypeManager.Current.GetItemAddIfNotExists(DorsaTia.Models.MapFamily.GetDisplayText(this.MapMode, "Azure Maps"));
                                }

                                if (!string.IsNullOrEmpty(message.POI.Category))
                                {
                                    poi.POICategory = POICategoryManager.Current.GetItemAddIfNotExists(message.POI.Category);
                                }
                                else
                                {
                                    // default set category to "User defined"
                                    poi.POICategory = POICategoryManager.Current.GetItemAddIfNotExists(Resources.POICategories_Items_User_defined);
                                }

                                // The record is saved before the street-side image lookup.
                                this.DB.SaveChanges();

                                // try to find street view image
                                if (message.TryFindStreetviewImage)
                                {
                                    StreetSideImageHelper.TryFindStreetSideImage(poi);
                                    // The found attachment and website are copied onto the
                                    // message's POI, so the displayed pin carries them.
                                    message.POI.Attachment = poi.Attachment;
                                    message.POI.WebSite = poi.WebSite;
                                }

                                this.DisplayPOIOnMap(message, message.POI);
                            }
                            else
                            {
                                // The existing record is queried again with the same rule and
                                // displayed from the database, not from the message.
                                POI alreadyImportedPOI = this.DB.POIs.FirstOrDefault(p => p.Name == message.POI.Name &&
                                                 p.Latitude.HasValue &&
                                                 p.Longitude.HasValue &&
                                                 Math.Round(p.Latitude.Value, 5) == Math.Round(message.POI.Location.Latitude, 5) &&
                                                 Math.Round(p.Longitude.Value, 5) == Math.Round(message.POI.Location.Longitude, 5));
                                if (alreadyImportedPOI != null)
                                {
                                    this.DisplayPOIOnMap(message, new PoiViewModel(alreadyImportedPOI));
                                }
                            }
                        }
                    });
            }
            catch (Exception ex)
            {
                // Failures inside the Invoke delegate surface here and are only traced.
                Trace.WriteLine(string.Format("MainViewModel.OnAddPOIToPOIs failed: {0}", ex), "Error");
            }
        }
    }
}
