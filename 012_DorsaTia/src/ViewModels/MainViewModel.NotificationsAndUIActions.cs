/*
 * Handles incoming message objects and command actions for the main view model: notifications,
 * video sharing, version checks, route hand-off, screenshots, map clicks and the hashtag filter
 * list. Most handlers forward to a command or child view model and trace exceptions instead of
 * letting them escape. Notifications go through ShowInteractionNotification, which drops an
 * identical repeat within five seconds before handing it to the lazily created dialog service.
 * Opening the sharing panel renders the map's parent grid into a PNG that LoadImage turns into a
 * frozen bitmap for SharingViewModel. RefreshHashTagFilter rebuilds HashTagFilterItems from every
 * track and route and keeps one empty entry that stands for no filter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using GalaSoft.MvvmLight.Messaging;

using Microsoft.Win32;

using DorsaTia.CustomControls;
using DorsaTia.Contracts;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Notifications.Core.Configuration;
using DorsaTia.Notifications.Model;
using DorsaTia.Notifications.Services;
using DorsaTia.Routing;
using DorsaTia.Views;
using DorsaTia.VideoPlayer.Messages;

namespace DorsaTia.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {
        /// <summary>
        /// Created on first access, so callers never see null. RefreshHashTagFilter fills it with
        /// an empty entry followed by the hashtags found on tracks and routes.
        /// </summary>
        public ObservableCollection<string> HashTagFilterItems
        {
            get
            {
                if(this.hashTagFilterItems == null)
                {
                    this.hashTagFilterItems = new ObservableCollection<string>();
                }
                return this.hashTagFilterItems;
            }
        }

        /// <summary>
        /// The count must exceed one because RefreshHashTagFilter always adds an empty no-filter
        /// entry. For example, the items "" and "#alps" give a count of 2, so this is true; the
        /// empty entry alone gives false. Only RefreshHashTagFilter raises a change notification
        /// for this property.
        /// </summary>
        public bool HasHashTags => this.HashTagFilterItems.Count() > 1;

        public string HashTagFilter
        {
            get
            {
                return this.hashTagFilter;
            }
            set
            {
                // SetProperty stores the value and raises the change notification for
                // HashTagFilter.
                this.SetProperty(ref this.hashTagFilter, value, nameof(this.HashTagFilter));
            }
        }

        /// <summary>
        /// A null or empty filter, which is what the empty first entry of HashTagFilterItems
        /// selects, counts as no filter.
        /// </summary>
        public bool IsHashTagFilterActive => !string.IsNullOrEmpty(this.HashTagFilter);

        #region Notification
        /// <summary>
        /// Created on first use and reused for every notification window after that.
        /// </summary>
        public NotificationDialogService InteractionNotification
        {
            get
            {
                if (interactionNotification == null)
                {
                    interactionNotification = new NotificationDialogService();
                }
                return interactionNotification;
            }
        }

        /// <summary>
        /// Built once with fixed arguments: a three-second TimeSpan, two numeric sizes, the
        /// template key "notificationTemplate" and right-bottom flow. Every call to
        /// ShowInteractionNotificationCore reuses this instance.
        /// </summary>
        public NotificationConfiguration InteractionNotificationConfiguration
        {
            get
            {
                if (interactionNotificationConfiguration == null)
                {
                    interactionNotificationConfiguration = new NotificationConfiguration(
                        TimeSpan.FromSeconds(3d),
                        350,
                        150,
                        "notificationTemplate",
                        NotificationFlowDirection.RightBottom);
                }
                return interactionNotificationConfiguration;
            }
        }

        /// <summary>
        /// Holds the most recently shown notification. ShowInteractionNotification uses it to
        /// suppress identical repeats.
        /// </summary>
        private RoutingNotification LastNotification { get; set; }

        /// <summary>
        /// Message and description are passed through MaxFirstChars with a limit of 32 before
        /// display and before the duplicate check.
        /// </summary>
        internal void ShowInteractionNotification(string title, string message, string description)
        {
            RoutingNotification notification = new RoutingNotification
            {
                Title = title,
                Message = message?.MaxFirstChars(32),
                Details = description?.MaxFirstChars(32),
            };

            // Any remembered notification older than five seconds is dropped first, so it can no
            // longer suppress anything. Math.Abs makes the age count the same whether Created lies
            // before or after the current time.
            if (this.LastNotification != null && Math.Abs((this.LastNotification.Created - DateTime.Now).TotalSeconds) > 5d)
            {
                this.LastNotification = null;
            }

            // Returns without showing anything when Equals reports a match within five seconds.
            // LastNotification is not replaced here, so the window counts from the first shown
            // copy. Example: shown at T, the same one at T+3s is skipped, and at T+6s it is shown
            // again.
            if (this.LastNotification != null && this.LastNotification.Equals(notification) && Math.Abs((this.LastNotification.Created - DateTime.Now).TotalSeconds) <= 5d)
            {
                return;
            }

            // The notification is remembered before it is displayed, so a display that fails in
            // the core method still suppresses identical repeats for five seconds.
            this.LastNotification = notification;
            this.ShowInteractionNotificationCore(notification);
        }

        /// <summary>
        /// Shows the window with the shared configuration and traces any exception, so a
        /// notification failure never reaches the caller.
        /// </summary>
        internal void ShowInteractionNotificationCore(RoutingNotification notification)
        {
            try
            {
                this.InteractionNotification.ShowNotificationWindow(notification, this.InteractionNotificationConfiguration);
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"MainViewModel.ShowInteractionNotification failed: {exc} ", "Error");
            }
        }
        #endregion Notification

        private void OnOpenRouteInGoogleMaps(OpenRouteInGoogleMapsMessage message)
        {
            // The request is ignored while the info-sites view, the sharing panel or video
            // rendering is active. It also needs a current route, whose GUID is passed on to the
            // command.
            if (!IsInfoSitesViewActive && !IsSharingActive && !IsRenderVideoActive)
            {
                if (CurrentRoute != null)
                {
                    ExecuteOpenRouteInGoogleMapsCommand(CurrentRoute.GUID);
                }
            }
        }

        private void OnShareVideo(ShareVideoMessage message)
        {
            try
            {
                // Falls back to the user's Videos known folder when the remembered folder no
                // longer exists. This fallback is only saved if the user confirms the dialog.
                if(!Directory.Exists(Properties.Settings.Default.LastVideoFolder))
                {
                    Properties.Settings.Default.LastVideoFolder = KnownFolders.GetPath(KnownFolder.Videos);
                }

                // Proposes the source file's own name. GetDirectoryOrDefault supplies the starting
                // folder from the remembered setting.
                SaveFileDialog dialog = new SaveFileDialog
                {
                    Title = Properties.Resources.Text_ShareVideo,
                    Filter = Properties.Resources.Text_FilterVideoFilesMp4AllFiles,
                    DefaultExt = "mp4",
                    FileName = Path.GetFileName(message.Filename),
                    CheckPathExists = true,
                    InitialDirectory = PathHelper.GetDirectoryOrDefault(Properties.Settings.Default.LastVideoFolder),
                };

                // A null dialog result is treated like Cancel, and nothing is saved or copied in
                // that case.
                if(CommonDialogHelper.ShowDialog(dialog).GetValueOrDefault())
                {
                    // The chosen folder is saved before the copy starts, so it is remembered even
                    // when the copy fails. The copy overwrites an existing target, which the save
                    // dialog has already let the user choose.
                    Properties.Settings.Default.LastVideoFolder = Path.GetDirectoryName(dialog.FileName);
                    Properties.Settings.Default.Save();
                    File.Copy(message.Filename, dialog.FileName, true);
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"MainViewModel.OnShareVideo failed: {exc}", "Error");
                string error = $"{Properties.Resources.Error_SharingTheVideoFailed}: {exc.Message}";
                // Both dialog and copy errors end up here and are shown to the user with the
                // exception message, owned by Parent.
                MessageDialog.Show(this.Parent, error);
            }
        }

        #region UI Actions Messages
        private void OnOpenGaragePopup(OpenGaragePopupMessage message)
        {
            // Going through CanExecute makes the message obey the same enablement rules as the
            // popup command.
            if (this.OpenGaragePopupCommand.CanExecute(null))
            {
                this.OpenGaragePopupCommand.Execute(null);
            }
        }

        private void OnOpenRoutingProfilesPopup(OpenRoutingProfilesPopupMessage message)
        {
            if (this.OpenRoutingProfilesPopupCommand.CanExecute(null))
            {
                this.OpenRoutingProfilesPopupCommand.Execute(null);
            }
        }

        private void OnOpenMapModesDialog(OpenMapModesDialogMessage message)
        {
            try
            {
                // Opens map-mode management on the child view model. Failures are only traced.
                this.MapModesViewModel.ManageMaps();
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"MapControls.OnOpenMapModesDialog failed: {exc}", "Error");
            }
        }

        private void OnEditMapMode(EditMapModeMessage message)
        {
            try
            {
                this.MapModesViewModel.EditCurrentMapMode();
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"MapControls.OnEditMapMode failed: {exc}", "Error");
            }
        }

        private void OnTileDownloader(TileDownloaderMessage message)
        {
            try
            {
                // Each tile-downloader progress message stops the pending map refresh timer.
                if (this.RefreshMapTimer.IsEnabled == true)
                {
                    this.RefreshMapTimer.Stop();
                }
                // A refresh is marked as required only when the message reports all downloads as
                // complete.
                this.IsRefreshMapRequired = message.IsDownloadsComplete;
                // The counts go to the selected map mode's cache status. A null selected mode
                // throws here, and the catch block below traces it.
                this.MapModesViewModel.SelectedMapMode.TileCacheStatus.PendingDownloads = message.PendingDownloads;
                this.MapModesViewModel.SelectedMapMode.TileCacheStatus.ActiveDownloads = message.ActiveDownloads;
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"MapControls.OnTileDownloader failed: {exc}", "Error");
            }
        }

        public void OnClearWarnings(ClearWarningsMessage messsage)
        {
            try
            {
                // Redraws only when the current route actually had warnings, so repeated clear
                // messages cause no redraw.
                if (this.CurrentRoute != null && this.CurrentRoute.HasWarnings)
                {
                    this.CurrentRoute.ClearWarnings();
                    this.DisplayRouteOnMap(this.CurrentRoute, false, false);
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"MapControls.OnClearWarnings failed: {exc}", "Error");
            }
        }

        public void OnCollapse(CollapseMessage message)
        {
            try
            {
                // Names are matched exactly and case-sensitively, and any other name is ignored.
                // Collapsing the main menu hides the side menu, which is why the flag is inverted.
                // Collapsing the title bar switches to full screen.
                if (message.Name == "CollapseMainMenu")
                {
                    this.IsSideMenuVisible = !message.IsCollapse;
                }
                else if (message.Name == "CollapseTitleBar")
                {
                    this.IsFullScreen = message.IsCollapse;
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"MapControls.OnCollapse failed: {exc}", "Error");
            }
        }

        #endregion UI Actions Messages

        private void ExecuteOpenBrowserCommand()
        {
            try
            {
                // Street view and the hotel map are switched off whether the info-sites view ends
                // up opening or closing.
                if (this.IsStreetViewActive) this.IsStreetViewActive = false;
                if (this.IsHotelMapActive) this.IsHotelMapActive = false;

                // Acts as a toggle: an open view closes. A closed view opens only when offline
                // mode is off, and otherwise it stays closed.
                if (!this.IsInfoSitesViewActive && !this.IsOfflineModeActive)
                {
                    this.IsInfoSitesViewActive = true;
                }
                else
                {
                    this.IsInfoSitesViewActive = false;
                }

                // When the view has just opened with no URL and no favorite, the first favorite is
                // selected. With an empty favorites list this stays null.
                if (this.IsInfoSitesViewActive && string.IsNullOrEmpty(this.InfoSiteUrl) && this.InfoSitesFavorite == null)
                {
                    this.InfoSitesFavorite = this.InfoSitesFavorites.FirstOrDefault();
                }
            }
            catch (Exception exc)
            {
                MessageBoxEx.Show("Opening the browser failed: " + exc.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void ExecuteOpenTdPortalCommand()
        {
            try
            {
                // Unlike the browser command, this one never toggles and always leaves the
                // info-sites view open on the portal.
                if (this.IsStreetViewActive) this.IsStreetViewActive = false;
                if (this.IsHotelMapActive) this.IsHotelMapActive = false;

                string portalUrl = BrowserFavorites.GetPortalUrl(Properties.Settings.Default.CurrentUICulture);
                // Prefers the favorite already in the browser's list whose Url equals the
                // culture's portal URL, ignoring case, so the selection refers to an item of that
                // list. Falls back to a favorite built from the culture when the list is null or
                // has no match.
                BrowserFavorite portalFavorite = this.InfoSitesBrowserViewModel.Favorites?.FirstOrDefault(f => string.Equals(f.Url, portalUrl, StringComparison.InvariantCultureIgnoreCase)) ?? BrowserFavorites.GetPortalFavorite(Properties.Settings.Default.CurrentUICulture);

                this.IsInfoSitesViewActive = true;
                this.InfoSitesBrowserViewModel.CurrentFavorite = portalFavorite;
                // Broadcasts the new selection so that other listeners follow the favorite just
                // set.
                Messenger.Default.Send(new FavoritesSelectionChangedMessage(portalFavorite));
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"MainViewModel.ExecuteOpenTdPortalCommand failed: {exc}", "Error");
                MessageBoxEx.Show("Opening the TD portal failed: " + exc.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        // Sucht jetzt über StoreUpdateCheck nach einer neueren Fassung im Store.
        // Ist eine vorhanden, übernimmt StoreSelfUpdate das Anbieten und die Installation.
        private async void ExecuteCheckVersionCommand()
        {
            try
            {
                // The wait cursor covers only the two lookups. The inner finally clears it even if
                // the store request throws, and the outer catch then reports that exception.
                Mouse.OverrideCursor = Cursors.Wait;
                Version eigene;
                Version store;
                try
                {
                    eigene = StoreUpdateCheck.EigenePaketversion();
                    store = await StoreUpdateCheck.HoleStoreVersionAsync(StoreUpdateCheck.ProduktId);
                }
                finally
                {
                    Mouse.OverrideCursor = null;
                }

                // A null store version is reported as a failed check, whatever the package version
                // is.
                if (store == null)
                {
                    MessageBoxEx.Show(
                        Properties.Resources.Message_VersionCheckFailed,
                        Properties.Resources.MenuItem_CheckVersion,
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    return;
                }

                if (eigene == null)
                {
                    // Keine eigene Paketversion: nur die Store-Version anzeigen
                    MessageBoxEx.Show(
                        string.Format(Properties.Resources.Message_VersionStoreOnly, store),
                        Properties.Resources.MenuItem_CheckVersion,
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    return;
                }

                // An equal or lower store version counts as up to date, and the message shows both
                // versions. Only a strictly newer store version goes on to the update offer.
                if (store <= eigene)
                {
                    MessageBoxEx.Show(
                        string.Format(Properties.Resources.Message_VersionUpToDate, eigene, store),
                        Properties.Resources.MenuItem_CheckVersion,
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    return;
                }

                // Neuere Fassung im Store: Update anbieten und ausführen.
                IntPtr handle = new WindowInteropHelper(GetMainWindow()).Handle;
                await StoreSelfUpdate.BieteAnUndFuehreAusAsync(store, eigene, handle);
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"MainViewModel.ExecuteCheckVersionCommand failed: {exc}", "Error");
                MessageBoxEx.Show(
                    Properties.Resources.Message_VersionCheckFailed,
                    Properties.Resources.Text_Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
        }

        private void ExecuteOpenRouteInTdmCommand()
        {
            try
            {
                // When IstTdmBereit fails, IstTdmInstalliert separates two cases: not installed
                // opens the store page directly, while installed asks the user first. In both
                // cases the method returns without opening the route.
                if (!TdmHandoffService.IstTdmBereit())
                {
                    if (!TdmHandoffService.IstTdmInstalliert())
                    {
                        // Nicht installiert: Store-Seite öffnen.
                        if (!TdmHandoffService.OeffneStoreSeite())
                        {
                            MessageBoxEx.Show(
                                Properties.Resources.Message_StoreNotAvailable,
                                Properties.Resources.Text_Error,
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                        }
                        return;
                    }

                    // Installiert, aber zu alt: Update im Store anbieten.
                    if (MessageBoxEx.Show(
                        Properties.Resources.Message_TdmTooOld,
                        Properties.Resources.MenuItem_OpenRouteInTdm,
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Information) == MessageBoxResult.Yes)
                    {
                        // OeffneStoreSeite reports failure by returning false, and the user then
                        // gets a store-unavailable warning.
                        if (!TdmHandoffService.OeffneStoreSeite())
                        {
                            MessageBoxEx.Show(
                                Properties.Resources.Message_StoreNotAvailable,
                                Properties.Resources.Text_Error,
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                        }
                    }
                    return;
                }

                // A non-empty return value is error text, which is appended below the generic
                // failure message. An empty or null result means success and shows nothing.
                string fehler = TdmHandoffService.OeffneRouteInTdm(CurrentRoute);
                if (!string.IsNullOrEmpty(fehler))
                {
                    MessageBoxEx.Show(
                        Properties.Resources.Message_OpenRouteInTdmFailed + Environment.NewLine + Environment.NewLine + fehler,
                        Properties.Resources.Text_Error,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"MainViewModel.ExecuteOpenRouteInTdmCommand failed: {exc}", "Error");
                MessageBoxEx.Show(
                    Properties.Resources.Message_OpenRouteInTdmFailed + Environment.NewLine + Environment.NewLine + exc.Message,
                    Properties.Resources.Text_Error,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void ExecuteShareSelectedTrackOrRoute()
        {
            try
            {
                // An open sharing panel is simply closed, with none of the checks below.
                if (this.IsSharingActive == true)
                {
                    this.IsSharingActive = false;
                    return;
                }

                // The selection and connection flags are pushed to SharingViewModel before the
                // eligibility check, so they are updated even when the panel then stays closed.
                this.SharingViewModel.IsTrackSelected = this.IsCurrentTrackValid;
                this.SharingViewModel.IsRouteSelected = this.IsCurrentRouteValid;
                this.SharingViewModel.IsDeviceConnected = this.IsDeviceConnected;

                // A supported-device setting containing that device name, in any case, lets POIs
                // be sent whenever some exist. Every other device also needs an active connection.
                if(!string.IsNullOrEmpty(Properties.Settings.Default.SupportedDevice) && Properties.Settings.Default.SupportedDevice.ToLowerInvariant().Contains("tomtom"))
                {
                    this.SharingViewModel.IsSendPOIsToDeviceEnabled = this.POIs.Count > 0;
                }
                else
                {
                    this.SharingViewModel.IsSendPOIsToDeviceEnabled = this.IsDeviceConnected && this.POIs.Count > 0;
                }

                // The panel does not open when there is no valid track, no valid route and no
                // POIs, or while the track editor, the route editor or analysis is active.
                if ((!this.IsCurrentTrackValid && !this.IsCurrentRouteValid && !this.HasPOIs) || this.IsTrackEditorVisible || this.IsRouteEditorVisible || this.AnalysisViewModel.IsAnalysisActive)
                {
                    return;
                }

                // IsSharingActive is false at this point, so the toggle always opens the panel and
                // a screenshot is always taken.
                this.IsSharingActive = !this.IsSharingActive;
                if (this.IsSharingActive)
                {
                    this.CreateScreenShot();
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"MainViewModel.ExecuteShareTracks failed: {exc}", "Error");
            }
        }

        private void ExecuteSaveAllCommand()
        {
            // Has no try/catch, so export failures propagate to whoever executes the command.
            string targetPath = PathHelper.GetAutoSettingsFilename();
            SettingsHelper.ExportSettingsCore(this, targetPath);
        }

        private void CreateScreenShot()
        {
            try
            {
                // Map controls are disabled during rendering and re-enabled in finally, even when
                // the capture fails.
                this.IsMapControlsEnabled = false;
                // The capture is taken of the map's parent, which must be a Grid; any other parent
                // throws an InvalidCastException that is only traced. The width adds the grid's
                // horizontal offset within its own parent. For example, an 800-wide grid offset by
                // 200 gives a 1000-pixel bitmap, and the height is the map's ActualHeight.
                Grid parent = (Grid)this.Map.Parent;
                Vector offset = VisualTreeHelper.GetOffset(parent);
                Int32 surfaceWidth = (Int32)(parent.ActualWidth + offset.X);
                Int32 surfaceHeight = (Int32)this.Map.ActualHeight;

                // At 96 DPI one device-independent unit maps to one pixel, so the sizes above are
                // used unscaled.
                RenderTargetBitmap renderBitmap = new RenderTargetBitmap(surfaceWidth, surfaceHeight, 96d, 96d, PixelFormats.Pbgra32);
                renderBitmap.Render(parent);
                PngBitmapEncoder pngEncoder = new PngBitmapEncoder();
                pngEncoder.Frames.Add(BitmapFrame.Create(renderBitmap));

                using (MemoryStream targetStream = new MemoryStream())
                {
                    pngEncoder.Save(targetStream);
                    // The PNG bytes in memory are decoded again into a BitmapImage that can be
                    // handed to SharingViewModel.
                    this.SharingViewModel.ScreenShot = MainViewModel.LoadImage(targetStream.GetBuffer());
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"MainViewModel.CreateScreenShot failed: {exc}", "Error");
            }
            finally
            {
                this.IsMapControlsEnabled = true;
            }
        }

        /// <summary>
        /// Returns null for null or empty data and for any decoding error, so callers must accept a
        /// null image.
        /// </summary>
        private static BitmapImage LoadImage(byte[] imageData)
        {
            try
            {
                if (imageData == null || imageData.Length == 0)
                {
                    return null;
                }
                BitmapImage image = new BitmapImage();
                using (MemoryStream mem = new MemoryStream(imageData))
                {
                    mem.Position = 0;
                    image.BeginInit();
                    image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                    // OnLoad reads the whole image during EndInit, which is what allows the stream
                    // to be disposed right after.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.UriSource = null;
                    image.StreamSource = mem;
                    image.EndInit();
                }
                // Freezing makes the bitmap immutable and usable from threads other than the one
                // that created it.
                image.Freeze();
                return image;
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"MainViewModel.LoadImage failed: {exc}", "Error");
            }
            return null;
        }

        public async Task ProcessCtrlLeftMouseButtonClick(Microsoft.Maps.MapControl.WPF.Location location)
        {
            try
            {
                // Snapping happens only when a routing profile is selected and that profile has
                // snap-to-road enabled. If no snapped point comes back, the raw click location is
                // used.
                if(this.RoutingOptionsViewModel.RoutingProfilesViewModel.HasSelectedRoutingProfile)
                {
                    if(this.RoutingOptionsViewModel.RoutingProfilesViewModel.SelectedRoutingProfile.IsSnapToRoadEnabled)
                    {
                        SnappedPoint snappedPoint = await WayPointResolver.SnapPointToRoadAsync(location);
                        if (snappedPoint != null)
                        {
                            location = snappedPoint.GetLocation();
                        }
                    }
                }

                // Without a current route, the click starts a new route at the location. Otherwise
                // an Add action is broadcast for the route to pick up.
                if (this.CurrentRoute == null)
                {
                    await this.CreateRouteFromLocationAsync(location);
                    return;
                }

                Messenger.Default.Send(new RouteMouseActionMessage(RouteMouseAction.Add, location));
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"RouteEditorViewModel.SnapToRoad failed: {exc}", "Error");
            }
        }

        /// <summary>
        /// Does nothing when no route is loaded. Unlike the plain Ctrl click, snapping needs only a
        /// selected routing profile, whatever that profile's snap-to-road setting is.
        /// </summary>
        public async Task ProcessShiftCtrlLeftMouseButtonClick(Microsoft.Maps.MapControl.WPF.Location location)
        {
            try
            {
                if (this.CurrentRoute != null)
                {
                    if (this.RoutingOptionsViewModel.RoutingProfilesViewModel.HasSelectedRoutingProfile)
                    {
                        SnappedPoint snappedPoint = await WayPointResolver.SnapPointToRoadAsync(location);
                        if (snappedPoint != null)
                        {
                            location = snappedPoint.GetLocation();
                        }
                    }

                    // The point is added as a manual shaping point only when shaping points and
                    // manual shaping are both enabled.
                    bool isManualShaping = IsShapingPointsEnabled && IsManualShapingEnabled;
                    AddPointAtClickedLocation(location, isManualShaping);
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"RouteEditorViewModel.SnapToRoad failed: {exc}", "Error");
            }
        }

        private void RefreshHashTagFilter(bool resetFilter = false)
        {
            try
            {
                // Without a reset, existing entries stay until the pruning step below removes
                // those that no longer match anything.
                if(resetFilter)
                {
                    this.HashTagFilterItems.Clear();
                }

                // Makes sure exactly one empty no-filter entry exists before any tags are added.
                if(!this.HashTagFilterItems.Any(h => string.IsNullOrEmpty(h)))
                {
                    this.HashTagFilterItems.Add(string.Empty);
                }

                if (this.Tracks.Any())
                {
                    // Null tracks are skipped, and identical HashTags strings are parsed only
                    // once. Each parsed tag must pass IsValidHashTag and not already be present;
                    // AddSorted then places it in the list.
                    List<string> collection = this.Tracks.Where(t => (t != null)).Select(t => t.HashTags).Distinct().OrderBy(t => t).ToList();
                    if (collection.Any())
                    {
                        foreach (string item in collection)
                        {
                            List<string> list = item.ParseHashTags();
                            if ((list != null) && list.Any())
                            {
                                foreach (string hashTag in list)
                                {
                                    if (hashTag.IsValidHashTag() && !HashTagFilterItems.Contains(hashTag))
                                    {
                                        this.HashTagFilterItems.AddSorted(hashTag);
                                    }
                                }
                            }
                        }
                    }
                }

                if (this.Routes.Any())
                {
                    // Route tags are merged into the same list under the same rules, so a tag
                    // shared by tracks and routes appears once.
                    List<string> routeCollection = this.Routes.Where(r => (r != null)).Select(t => t.HashTags).Distinct().OrderBy(t => t).ToList();
                    if (routeCollection.Any())
                    {
                        foreach (string item in routeCollection)
                        {
                            List<string> list = item.ParseHashTags();
                            if ((list != null) && list.Any())
                            {
                                foreach (string hashTag in list)
                                {
                                    if (hashTag.IsValidHashTag() && !HashTagFilterItems.Contains(hashTag))
                                    {
                                        this.HashTagFilterItems.AddSorted(hashTag);
                                    }
                                }
                            }
                        }
                    }
                }

                // Pruning runs only when some tag exists besides the empty entry.
                if(this.HashTagFilterItems.Count() > 1)
                {
                    // The loop runs over a ToList copy, because removing from the
                    // ObservableCollection while enumerating it would throw.
                    foreach (string hashTag in this.HashTagFilterItems.ToList())
                    {
                        // The match is a substring test on each HashTags string. The empty entry
                        // survives whenever any track or route has hashtags, because every string
                        // contains the empty string.
                        int noTracks = this.Tracks.Where(t => t.HasHashTags && t.HashTags.Contains(hashTag)).Count();
                        int noRoutes = this.Routes.Where(r => r.HasHashTags && r.HashTags.Contains(hashTag)).Count();
                        if (noTracks + noRoutes == 0)
                        {
                            this.HashTagFilterItems.Remove(hashTag);
                        }
                    }
                }

                // HasHashTags depends on the item count, so bindings are told to re-read it after
                // the rebuild.
                this.OnPropertyChanged(nameof(this.HasHashTags));
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"MainViewModel.RefreshHashTagFilter failed: {exc}", "Error");
            }
        }

        private void OnRestoreFactorySettings(RestoreFactorySettingsMessage message)
        {
            try
            {
                // Routing defaults are restored first and the garage second.
                // CheckGarageAndRoutingProfiles then runs against the restored state of both.
                RestoreRoutingFactoryDefaults();
                RestoreGarageFactoryDefaults();
                CheckGarageAndRoutingProfiles(false);
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"MainViewModel.OnRestoreFactorySettings failed: {exc}", "Error");
            }
        }

        private void RestoreGarageFactoryDefaults()
        {
            try
            {
                // The in-memory vehicle list is emptied before the files are removed. Reload at
                // the end then fills it from the copied templates.
                this.RoutingOptionsViewModel.GarageViewModel.Vehicles.Clear();
                // Only files directly inside the garage folder are deleted; subfolders are left
                // alone. If the folder cannot be listed, the outer catch traces the error and no
                // templates are copied.
                List<string> garageFiles = Directory.GetFiles(PathHelper.GetGarageFolder()).ToList();
                if (garageFiles.Any())
                {
                    foreach (string garageFile in garageFiles)
                    {
                        // Each deletion is wrapped on its own, so one locked file does not stop
                        // the remaining files from being deleted.
                        try
                        {
                            File.Delete(garageFile);
                        }
                        catch
                        {
                            // silently ignore errors when deleting the garage default files....
                        }
                    }
                }

                // The icons folder is emptied the same way, with the same per-file tolerance.
                List<string> iconFiles = Directory.GetFiles(PathHelper.GetGarageIconsFolder()).ToList();
                if (iconFiles.Any())
                {
                    foreach (string iconFile in iconFiles)
                    {
                        try
                        {
                            File.Delete(iconFile);
                        }
                        catch
                        {
                            // silently ignore errors when deleting the garage icon files....
                        }
                    }
                }

                // Template copying and the reload run only after both folders have been processed,
                // so the reload sees the copied templates and none of the deleted files.
                MainViewModel.Current.TryCopyGarageTemplates();
                this.RoutingOptionsViewModel.GarageViewModel.Reload();
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"MainViewModel.RestoreFactoryDefaults failed: {exc}", "Error");
            }
        }
    }
}
