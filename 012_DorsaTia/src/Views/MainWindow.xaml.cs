/*
 * Code-behind for the application's main window. It attaches keyboard gestures to static routed
 * commands, builds and initializes the main view model on load, and turns most command executions
 * into messages sent through the MVVM Light default messenger. A Win32 hook watches device-change
 * notifications, waits three seconds, compares the current media-device IDs with a cached list,
 * and broadcasts attach or remove messages only when that set has really changed. Startup in
 * OnLoaded runs in a fixed order: database check, gestures, view model, tutorials and device
 * snapshot, then license, login and elevation steps that offline mode skips and whose failures are
 * only traced. Closing flushes and exports settings and closes several manager singletons;
 * OnClosed then shuts the application down.
 */
using MediaDevices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using DorsaTia.DataModel;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.ViewModels;
using DorsaTia.Elevation;
using GalaSoft.MvvmLight.Messaging;
using System.Diagnostics;
using System.Threading.Tasks;
using DorsaTia.CustomControls;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        #region ================  USB  ================
        /// <summary>
        /// Snapshot of the media-device IDs seen last. DeviceIds creates it lazily, InitDeviceIds
        /// seeds it once on load, and HasDeviceChanges rebuilds it whenever the current set
        /// differs.
        /// </summary>
        private List<string> deviceIds;

        /// <summary>
        /// Runs once the window has a Win32 handle. The hook added here is the only path by which
        /// device-change window messages reach HwndHandler, and the same handle is registered for
        /// USB notifications.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            // FromHwnd returns null when no HwndSource is attached to the handle, so both the hook
            // and the registration happen only inside this check.
            if (source != null)
            {
                IntPtr windowHandle = source.Handle;
                source.AddHook(new HwndSourceHook(HwndHandler));
                UsbNotification.RegisterUsbDeviceNotification(windowHandle);
            }
        }

        /// <summary>
        /// Window-procedure hook. Only device-change messages are inspected, and within them only
        /// the remove-complete and arrival codes carried in wparam; every other message and code
        /// falls through untouched.
        /// </summary>
        private IntPtr HwndHandler(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
        {
            switch (msg)
            {
                case UsbNotification.WmDevicechange:
                    switch ((int)wparam)
                    {
                        case UsbNotification.DbtDeviceremovecomplete:
                            Usb_DeviceRemoved();
                            break;
                        case UsbNotification.DbtDevicearrival:
                            Usb_DeviceAdded();
                            break;
                    }
                    break;
            }

            // handled stays false and zero is returned, so WPF and the default window procedure
            // still process every message, including the device-change ones seen here.
            handled = false;
            return IntPtr.Zero;
        }

        /// <summary>
        /// async void because it is started from the window hook and has no awaiting caller; every
        /// exception is therefore caught and traced here instead of escaping.
        /// </summary>
        private async void Usb_DeviceAdded()
        {
            try
            {
                // Sleeps three seconds on a pool thread so the device query runs well after the
                // notification; awaiting it keeps the UI thread responsive, and the code after the
                // await continues on the UI context.
                await Task.Factory.StartNew(() =>
                {
                    System.Threading.Thread.Sleep(3000);
                });

                // The message goes out only if at least one media device exists and the ID set
                // differs from the snapshot. Because && short-circuits, an empty device list skips
                // HasDeviceChanges, so the snapshot is not refreshed on this path.
                if (MediaDevice.GetDevices().Any() && this.HasDeviceChanges())
                {
                    Messenger.Default.Send(new USBDeviceAttachedToComputerMessage());
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("MainWindow.Usb_DeviceAdded failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Same delay-then-compare flow as Usb_DeviceAdded but without the any-devices test, so
        /// removing the last device still sends a message when the snapshot held IDs, e.g. cached
        /// {A} and current {} gives a removal.
        /// </summary>
        private async void Usb_DeviceRemoved()
        {
            try
            {
                await Task.Factory.StartNew(() =>
                {
                    System.Threading.Thread.Sleep(3000);
                });

                if (this.HasDeviceChanges())
                {
                    Messenger.Default.Send(new USBDeviceRemovedFromComputerMessage());
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("MainWindow.Usb_DeviceRemoved failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Lazily creates the list so callers never see null, even when a device notification
        /// reaches HasDeviceChanges before OnLoaded has called InitDeviceIds.
        /// </summary>
        private List<string> DeviceIds
        {
            get
            {
                if (deviceIds == null)
                {
                    deviceIds = new List<string>();
                }

                return deviceIds;
            }
        }

        /// <summary>
        /// Appends the current IDs rather than replacing them; OnLoaded calls it once after the
        /// view model is initialized, giving the first device notification a baseline to compare
        /// with.
        /// </summary>
        private void InitDeviceIds()
        {
            DeviceIds.AddRange(MediaDevice.GetDevices().Select(d => d.DeviceId));
        }

        /// <summary>
        /// Compares by set difference in both directions. Example: cached {A, B} and current {B, C}
        /// gives removed = true (A) and added = true (C). Order and duplicate IDs do not change the
        /// result, because Except yields distinct elements only.
        /// </summary>
        private bool HasDeviceChanges()
        {
            List<string> currentIds = MediaDevice.GetDevices().Select(d => d.DeviceId).ToList();

            bool removed = DeviceIds.Except(currentIds).Any();
            bool added = currentIds.Except(DeviceIds).Any();

            if (removed || added)
            {
                // On any difference the snapshot is cleared and filled from a fresh device query,
                // so the next notification compares against the new state rather than the old one.
                DeviceIds.Clear();
                DeviceIds.AddRange(MediaDevice.GetDevices().Select(d => d.DeviceId));
            }

            return removed || added;
        }
        #endregion

        #region Public Accessors
        /// <summary>
        /// Hides FrameworkElement.DataContext with a typed property. The getter casts, so a null
        /// context reads as null, while a value of another type set through the base property would
        /// throw InvalidCastException when read here.
        /// </summary>
        public new MainViewModel DataContext
        {
            get => (MainViewModel)base.DataContext;
            set => base.DataContext = value;
        }
        #endregion

        #region Private Properties
        /// <summary>
        /// Column width remembered when the main-menu splitter hides and restored when it shows
        /// again; the default 230 equals the minimum width applied in
        /// MainGridSplitter_IsVisibleChanged.
        /// </summary>
        private double LastMainMenuWidth { get; set; } = 230;
        #endregion Private Properties

        #region Private Properties
        /// <summary>
        /// Stays true until the first activation that shows the EULA and start-page dialogs, so
        /// OnActivated shows them only once per window.
        /// </summary>
        private bool IsInitialActivate { get; set; } = true;
        #endregion Private Properties

        #region Constructor

        /// <summary>
        /// A failing USB registration is only traced, but a failure in InitializeComponent, the
        /// messenger registration or the language setup shows a message box and ends the process
        /// with exit code -1.
        /// </summary>
        public MainWindow()
        {
            try
            {
                UsbNotification.RegisterUsbDeviceNotification(new WindowInteropHelper(this).Handle);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"UsbNotification.RegisterUsbDeviceNotification failed: {ex}", "Error");
            }

            try
            {
                // Must run before the registration below so named elements such as mainMenuGrid
                // exist when a restore-complete message arrives.
                this.InitializeComponent();

                Messenger.Default.Register<RestoreSettingsCompleteMessage>(this, this.OnRestoreSettingsComplete);

                // set the language of the application
                Language = XmlLanguage.GetLanguage(UiCulture.CurrentCulture.ISOCode);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainWindow:Initializing the MainWindow failed: {ex}", "Error");
                System.Windows.MessageBox.Show($"Initializing the Application failed: {ex}", Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                System.Environment.Exit(-1);
            }
        }
        #endregion

        #region Event Processing
        /// <summary>
        /// A stored width of 0 counts as unset and leaves the XAML width of the menu grid in place.
        /// </summary>
        private void OnRestoreSettingsComplete(RestoreSettingsCompleteMessage obj)
        {
            if (Settings.Default.MainMenuWidth != 0)
            {
                mainMenuGrid.Width = Settings.Default.MainMenuWidth;
            }
        }

        /// <summary>
        /// async void Loaded handler that drives startup. Exceptions outside the inner try blocks
        /// reach the outer catch, which shows the error and exits with -1, while the license, login
        /// and elevation blocks swallow and trace their own failures so startup continues.
        /// </summary>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // activate this window
                System.Windows.Application.Current.MainWindow = this;

                // check for supported db versions
                if (!GpxDataModel.CheckSupportedVersions())
                {
                    // Thrown into the outer catch, which shows the error text and ends the process
                    // before any gesture or view model is set up.
                    throw new Exception("Failed to create or login to the sql database.");
                }

                // setup key gestures
                SaveSettingsCommand.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Alt));
                // Several keys are reused with different modifiers: F with Alt is full screen,
                // with Ctrl+Alt (or F11) the extended full screen, and with Ctrl the location
                // search; Q with Ctrl shows quick routing and with Ctrl+Shift hides it.
                FullScreenCommand.InputGestures.Add(new KeyGesture(Key.F, ModifierKeys.Alt));
                FullScreenExCommand.InputGestures.Add(new KeyGesture(Key.F, ModifierKeys.Alt | ModifierKeys.Control));
                // A command can carry more than one gesture; ToggleMap3DViewCommand below likewise
                // gets Alt with both the main-row 3 and the numpad 3.
                FullScreenExCommand.InputGestures.Add(new KeyGesture(Key.F11));
                ToggleMapControlsCommand.InputGestures.Add(new KeyGesture(Key.F12));
                ShowHelpCommand.InputGestures.Add(new KeyGesture(Key.F1, ModifierKeys.None));
                AddRoutePointCommand.InputGestures.Add(new KeyGesture(Key.P, ModifierKeys.Control));
                SearchLocationCommand.InputGestures.Add(new KeyGesture(Key.F, ModifierKeys.Control));
                ToggleStreetViewCommand.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Control));
                ToggleDatabaseViewCommand.InputGestures.Add(new KeyGesture(Key.D, ModifierKeys.Control));
                ToHomeLocationCommand.InputGestures.Add(new KeyGesture(Key.H, ModifierKeys.Control));
                HeadingNorthCommand.InputGestures.Add(new KeyGesture(Key.N, ModifierKeys.Control));
                ZoomInCommand.InputGestures.Add(new KeyGesture(Key.I, ModifierKeys.Control));
                ZoomOutCommand.InputGestures.Add(new KeyGesture(Key.O, ModifierKeys.Control));
                UndoCommand.InputGestures.Add(new KeyGesture(Key.Z, ModifierKeys.Control));
                RedoCommand.InputGestures.Add(new KeyGesture(Key.Y, ModifierKeys.Control));
                QuickRoutingCommand.InputGestures.Add(new KeyGesture(Key.Q, ModifierKeys.Control));
                HideQuickRoutingCommand.InputGestures.Add(new KeyGesture(Key.Q, ModifierKeys.Control | ModifierKeys.Shift));
                ToggleMenuCommand.InputGestures.Add(new KeyGesture(Key.M, ModifierKeys.Control));
                EditCurrentTrackOrRouteCommand.InputGestures.Add(new KeyGesture(Key.E, ModifierKeys.Control));
                ToggleAutoRoutingCommand.InputGestures.Add(new KeyGesture(Key.R, ModifierKeys.Control));
                RenderVideoCommand.InputGestures.Add(new KeyGesture(Key.F5, ModifierKeys.None));
                ScaleUIMinusCommand.InputGestures.Add(new KeyGesture(Key.OemMinus, ModifierKeys.Control));
                ScaleUIPlusCommand.InputGestures.Add(new KeyGesture(Key.OemPlus, ModifierKeys.Control));
                RunAllanexCommand.InputGestures.Add(new KeyGesture(Key.K, ModifierKeys.Control));
                UnSelectCommand.InputGestures.Add(new KeyGesture(Key.U, ModifierKeys.Control));
                RouteVersionsCommand.InputGestures.Add(new KeyGesture(Key.V, ModifierKeys.Control));
                DeleteRoutePointCommand.InputGestures.Add(new KeyGesture(Key.Delete, ModifierKeys.Control));
                RenameRouteOrTrackCommand.InputGestures.Add(new KeyGesture(Key.F2, ModifierKeys.None));
                // Delete alone deletes a route or track, while Ctrl+Delete deletes a route point;
                // only the modifier separates the two.
                DeleteRouteOrTrackCommand.InputGestures.Add(new KeyGesture(Key.Delete, ModifierKeys.None));
                ManageHashTagsToRouteOrTrackCommand.InputGestures.Add(new KeyGesture(Key.F3, ModifierKeys.None));
                OpenRouteInGoogleMapsCommand.InputGestures.Add(new KeyGesture(Key.G, ModifierKeys.Control));
                OpenRouteInTomTomPlanCommand.InputGestures.Add(new KeyGesture(Key.T, ModifierKeys.Control));
                OpenGarageCommand.InputGestures.Add(new KeyGesture(Key.G, ModifierKeys.Alt));
                OpenProfilesCommand.InputGestures.Add(new KeyGesture(Key.P, ModifierKeys.Alt));
                OpenMapModesDialogCommand.InputGestures.Add(new KeyGesture(Key.M, ModifierKeys.Alt));
                EditMapModeCommand.InputGestures.Add(new KeyGesture(Key.M, ModifierKeys.Alt | ModifierKeys.Control));
                StartSharingCommand.InputGestures.Add(new KeyGesture(Key.F6));
                OpenSettingsCommand.InputGestures.Add(new KeyGesture(Key.F7));
                InstantSharingExportCommand.InputGestures.Add(new KeyGesture(Key.F9));
                InstantSharingImportCommand.InputGestures.Add(new KeyGesture(Key.F10));
                ActivateInfoPagesCommand.InputGestures.Add(new KeyGesture(Key.I, ModifierKeys.Alt));
                CollectChildWindowsCommand.InputGestures.Add(new KeyGesture(Key.W, ModifierKeys.Alt));
                ManageLicenseCommand.InputGestures.Add(new KeyGesture(Key.L, ModifierKeys.Alt));
                OpenInspectorCommand.InputGestures.Add(new KeyGesture(Key.I, ModifierKeys.Control | ModifierKeys.Shift));
                OpenCacheExplorerCommand.InputGestures.Add(new KeyGesture(Key.C, ModifierKeys.Alt));
                OpenSmartFolderViewCommand.InputGestures.Add(new KeyGesture(Key.X, ModifierKeys.Alt));
                OpenAidenCommand.InputGestures.Add(new KeyGesture(Key.A, ModifierKeys.Alt));
                CenterTrackOrRouteCommand.InputGestures.Add(new KeyGesture(Key.F4, ModifierKeys.None));
                ToggleRangeMarkerCommand.InputGestures.Add(new KeyGesture(Key.R, ModifierKeys.Alt));
                OpenInKurvigerCommand.InputGestures.Add(new KeyGesture(Key.K, ModifierKeys.Alt));
                ToggleMap3DViewCommand.InputGestures.Add(new KeyGesture(Key.D3, ModifierKeys.Alt));
                ToggleMap3DViewCommand.InputGestures.Add(new KeyGesture(Key.NumPad3, ModifierKeys.Alt));
                // Escape is bound without modifiers; CanExecuteCloseMap3DViewCommand reports this
                // command executable only while the 3D map view is active.
                CloseMap3DViewCommand.InputGestures.Add(new KeyGesture(Key.Escape, ModifierKeys.None));

                // create main view model
                DataContext = new MainViewModel(this, this.customMap);
                // The view model receives this window and the map control and must finish
                // Initialize before the later steps, which read its state such as MainWindowState
                // and IsOfflineModeActive.
                await DataContext.Initialize();

                // make sure, this users profile is set-up with the tutorials.
                MainViewModel.Current.TryCopyTutorials();

                // apply the saved state of the window
                WindowState = DataContext.MainWindowState;

                // link view with view model
                DataContext.View = this;

                // if the microsoft security center is installed, show the notification
                if (AntiVirusHelper.IsMicrosoftSecurityCenterInstalled())
                {
                    SecurityCenterNotificationView.Show(this);
                }

                // Taken after initialization, so any device notification handled before this point
                // compares against an empty list.
                this.InitDeviceIds();

                // Each remote call is bounded by TimeoutAfter (60 seconds for the availability
                // check, 30 seconds for opening license data) and sits in its own catch, so a slow
                // or failing service is traced and startup carries on.
                try
                {
                    // Im Offline-Modus keine Cloud-Anfragen
                    if (!DataContext.IsOfflineModeActive)
                    {
                        DorsaTia.Diagnostics.StartupTiming.Mark("Cloud-Verfuegbarkeit: Beginn");
                        bool cloudServicesAvailable = await DorsaTia.Managers.LicenseManager.Current.EnsureCloudSericesAreAvailable().TimeoutAfter(TimeSpan.FromSeconds(60));
                        DorsaTia.Diagnostics.StartupTiming.Mark("Cloud-Verfuegbarkeit: " + (cloudServicesAvailable ? "erreichbar" : "NICHT erreichbar"));
                        // License data is opened only when the availability check returned true; a
                        // false result only records the timing mark.
                        if (cloudServicesAvailable)
                        {
                            await DorsaTia.Managers.LicenseManager.Current.Open().TimeoutAfter(TimeSpan.FromSeconds(30));
                            DorsaTia.Diagnostics.StartupTiming.Mark("Lizenzdaten geladen");
                        }
                    }
                    else
                    {
                        DorsaTia.Diagnostics.StartupTiming.Mark("Offline-Modus aktiv - Lizenzpruefung uebersprungen");
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Checking the license data failed: " + ex.Message, "Error");
                    // no license file, no subscription - so no valid license.
                    // no block required
                }

                // Login runs whatever the license block's outcome was, except in offline mode, and
                // is bounded by a 30-second TimeoutAfter.
                try
                {
                    // Im Offline-Modus keinen Login starten
                    if (!DataContext.IsOfflineModeActive)
                    {
                        bool loggedIn = await DorsaTia.Managers.LicenseManager.Current.Login().TimeoutAfter(TimeSpan.FromSeconds(30));
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Login failed: " + ex.Message, "Error");
                    // no subscription, so no valid login possible.
                    // no block required
                }

                // All three conditions must hold for the download; a failure is traced and startup
                // still reaches the finally block.
                try
                {
                    // Im Offline-Modus kein Download des Elevation-Datensatzes
                    if (!DataContext.IsOfflineModeActive && !Elevation.ElevationDataConfiguration.IsElevationDataValid && !DorsaTia.Properties.Settings.Default.IsInitialApplicationStartup)
                    {
                        // if elevation configuration is NOT valid and is NOT initial application startup, download the elevation data file.
                        await DataContext.SettingsViewModel.DownloadElevationDataAsync();
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Downloading the elevation data failed: " + ex.Message, "Error");
                }
            }
            catch (Exception ex)
            {
                // Reached by the database check or any other failure outside the inner try blocks,
                // including view-model initialization; the process ends with exit code -1.
                System.Windows.MessageBox.Show(Properties.Resources.Error_AnErrorOccured + " " + ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                System.Environment.Exit(-1);
            }
            finally
            {
                // The store-update check is started without awaiting, after the splash screen is
                // closed, so the window is usable while it runs and its errors go only to the
                // warning trace.
                SplashScreenHelper.Current.CloseSplashScreen();

                // Store-Aktualisierung erst NACH dem Startvorgang pruefen (Splash weg) - Fehler
                // werden nur protokolliert.
                DorsaTia.Extensions.TaskExtensions.FireAndForgetSafe(this.PruefeStoreAktualisierungAsync(),
                    ex => Trace.WriteLine("StoreUpdateCheck failed: " + ex.Message, "Warning"));
            }
        }

        /// <summary>
        /// Fuehrt (einmal taeglich, nicht blockierend) die Store-Update-Pruefung aus und bietet bei
        /// vorhandenem Update das In-App-Update an.
        /// </summary>
        private async System.Threading.Tasks.Task PruefeStoreAktualisierungAsync()
        {
            // A null result or one without a newer version ends the check silently; an exception
            // here propagates to the error callback passed to FireAndForgetSafe in OnLoaded.
            var befund = await StoreUpdateCheck.PruefeEinmalTaeglichAsync();
            if (befund == null || !befund.NeuereVorhanden)
            {
                return;
            }

            // der Dialog laeuft im UI-Thread, mit diesem Hauptfenster als Elternfenster.
            await this.Dispatcher.InvokeAsync(async () =>
            {
                // The handle is read inside the dispatcher callback on the UI thread; Unwrap makes
                // the outer await wait for the async offer to complete rather than only for the
                // lambda to start.
                System.IntPtr eltern = new WindowInteropHelper(this).Handle;
                await StoreSelfUpdate.BieteAnUndFuehreAusAsync(befund.ImStore, befund.Eigene, eltern);
            }).Task.Unwrap();
        }

        /// <summary>
        /// Popup placement callback that always offers one position, 20 units right of and below
        /// the target origin with vertical as the primary axis; the sizes and offset passed in are
        /// not used.
        /// </summary>
        public CustomPopupPlacement[] SelectedPhotoPreviewPlacement(Size popupSize, Size targetSize, Point offset)
        {
            // relative placement to control, as specified by offset, horizontally
            CustomPopupPlacement placement1 = new CustomPopupPlacement(
                new Point(20, 20),
                PopupPrimaryAxis.Vertical);

            return new[] { placement1 };
        }

        /// <summary>
        /// Order matters: pending settings are flushed before the menu width is stored and the full
        /// settings are exported, then browser references are dropped and the manager singletons
        /// and clipboard monitor are stopped. Any failure is traced and shown, and closing is never
        /// cancelled.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            try
            {
                // write pending settings
                DorsaTia.Helpers.SettingsSaver.Flush();

                // The menu width and the full export need the view model; the flush above and the
                // shutdown steps below run whether or not it exists.
                if (DataContext != null)
                {
                    // save the width of the main menu grid in the settings
                    Settings.Default.MainMenuWidth = mainMenuGrid.Width;

                    // store the current settings in the application settings
                    SettingsHelper.ExportSettingsCore(DataContext, PathHelper.GetAutoSettingsFilename());
                }

                // webview2 might not be disposed yet.
                streetViewBrowser = null;
                hotelBrowser = null;
                infoSitesBrowser = null;

                // handle pending hash tags in the cache
                HashTagCacheManager.Current.Close();
                // The managers are closed one after another in a single try block, so if one
                // throws, the ones after it are skipped and the catch reports the error.
                ExportRouteManager.Current.Close();
                DeviceManager.Current.Close();
                RegionalOffersManager.Current.Close();
                ClipboardMonitor.Stop();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("Closing the application faild: {0}", ex), "Error");
                System.Windows.MessageBox.Show($"Closing the application faild: {ex.Message}", Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void OnClosed(object sender, EventArgs e)
        {
            // as previously closed windows might be reopened, make sure all is closed.
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// Handles two drop formats: plain file paths, and a file-group descriptor whose contents
        /// arrive as in-memory streams. In both cases the files go through StartupHelper and then
        /// the view model, and errors are shown in a message box.
        /// </summary>
        private void OnDrop(object sender, DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    // Without a view model the drop is left unhandled, so other handlers may still
                    // process it.
                    if (DataContext != null)
                    {
                        e.Handled = true;

                        // open first
                        StartupHelper.Open((string[])e.Data.GetData(DataFormats.FileDrop));

                        // open after loading content and checking the pending operations...
                        DataContext.TryOpenStartupArgumentsAsync(StartupHelper.StartupArguments.ToArray());
                    }
                }
                else if (e.Data.GetDataPresent("FileGroupDescriptor"))
                {
                    // we have outlook files, release them from outlook!
                    // save the outlook files to cache!
                    if (DataContext != null)
                    {
                        e.Handled = true;

                        // Descriptor names and content streams are read separately and matched by
                        // index, so filenames[i] is written from filestreams[i].
                        OutlookDataObject dataObject = new OutlookDataObject(e.Data);
                        string[] filenames = (string[])dataObject.GetData("FileGroupDescriptor");
                        MemoryStream[] filestreams = (MemoryStream[])dataObject.GetData("FileContents");

                        // save the files to the local gpx cache.
                        List<string> cachedFiles = new List<string>();
                        for (int fileIndex = 0; fileIndex < filenames.Length; fileIndex++)
                        {
                            string filename = filenames[fileIndex];
                            // Only the file-name part of each descriptor entry is kept and made
                            // unique inside the cache folder, so two dropped files with the same
                            // name do not overwrite each other.
                            string destFilename = FileHelper.GetUniqueFilename(System.IO.Path.Combine(PathHelper.GetGpxCache(), System.IO.Path.GetFileName(filename)));
                            MemoryStream ms = filestreams[fileIndex];
                            FileStream fs = System.IO.File.Create(destFilename);
                            ms.WriteTo(fs);
                            fs.Close();

                            cachedFiles.Add(destFilename);
                        }

                        // If any cached file has the cloud-route extension, the whole batch is
                        // sent as DroppedFilesMessage instead of being opened; paths are
                        // lowercased before the extension test, e.g. a name ending in an
                        // upper-case extension still matches.
                        if (cachedFiles.Any(f => f.ToLowerInvariant().EndsWith(FileHelper.GetCloudRouteExtension())))
                        {
                            // handle file after paynow confirmation, send message
                            Messenger.Default.Send(new DroppedFilesMessage(cachedFiles));
                        }
                        else
                        {
                            // open
                            StartupHelper.Open(cachedFiles.ToArray());

                            // open after loading content and checking the pending operations...
                            DataContext.TryOpenStartupArgumentsAsync(StartupHelper.StartupArguments.ToArray());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from either format end here and are shown with MessageBoxEx; unlike the
                // other handlers, nothing is traced.
                MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Drags the window only when the press originates from the grid named titleBar; presses on
        /// its child controls have another source and are ignored.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // move full screen instead!
            Grid grid = e.Source as Grid;

            if (grid?.Name == "titleBar")
            {
                DragMove();
            }
        }

        /// <summary>
        /// A left double-click toggles between maximized and normal; a minimized window is left as
        /// it is.
        /// </summary>
        private void OnTitleBarMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                if (e.ClickCount == 2)
                {
                    if (WindowState == WindowState.Maximized)
                    {
                        WindowState = WindowState.Normal;
                    }
                    else if (WindowState == WindowState.Normal)
                    {
                        WindowState = WindowState.Maximized;
                    }
                }
            }
        }

        /// <summary>
        /// Marks the double-click handled so it does not bubble to parent handlers, and announces
        /// it by message; single clicks pass through untouched.
        /// </summary>
        private void OnRouteName_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                e.Handled = true;

                Messenger.Default.Send(new RouteDoubleClickedMessage());
            }
        }

        /// <summary>
        /// The four focus handlers tell listeners by name string, Tracks or Routes, which list
        /// gained or lost keyboard focus.
        /// </summary>
        private void listViewTracks_LostFocus(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new ListViewFocusChangedMessage("Tracks", false));
        }

        private void listViewTracks_GotFocus(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new ListViewFocusChangedMessage("Tracks", true));
        }

        private void listViewRoutes_LostFocus(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new ListViewFocusChangedMessage("Routes", false));
        }

        private void listViewRoutes_GotFocus(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new ListViewFocusChangedMessage("Routes", true));
        }

        /// <summary>
        /// Splitter cursor handlers set Mouse.OverrideCursor, which applies to the whole
        /// application, on enter and reset it to Arrow on leave.
        /// </summary>
        private void tracksRoutesGridSplitter_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.SizeNS;
        }

        private void tracksRoutesGridSplitter_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        private void gridSplitter_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.SizeNS;
        }

        private void gridSplitter_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Zooms the UI only when Control alone is held; Ctrl+Shift does not qualify. One wheel
        /// notch of 120 adds 0.12, e.g. 1.0 becomes 1.12, and the result is clamped to 0.5 through
        /// 2.0, so 1.95 plus 0.12 gives 2.0. The event is not marked handled, so scrolling
        /// continues as well.
        /// </summary>
        private void OnPreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            var modifiers = System.Windows.Input.Keyboard.Modifiers;

            if (modifiers != ModifierKeys.Control)
            {
                return;
            }

            double delta = e.Delta;

            if (DataContext != null)
            {
                var newZoomFactor = DataContext.UIZoomFactor + (((double)delta / 1000));

                if (newZoomFactor <= 0.5)
                {
                    DataContext.UIZoomFactor = 0.5;
                }
                else if (newZoomFactor >= 2.0)
                {
                    DataContext.UIZoomFactor = 2.0;
                }
                else if (newZoomFactor > 0.5 && newZoomFactor < 2)
                {
                    DataContext.UIZoomFactor = newZoomFactor;
                }
            }
        }

        #endregion

        #region Command Implementation
        /// <summary>
        /// Static, so every window and control shares the same command instances; OnLoaded attaches
        /// their key gestures.
        /// </summary>
        public static RoutedCommand SaveSettingsCommand = new RoutedCommand();
        public static RoutedCommand FullScreenCommand = new RoutedCommand();
        public static RoutedCommand FullScreenExCommand = new RoutedCommand();
        public static RoutedCommand ToggleMapControlsCommand = new RoutedCommand();
        public static RoutedCommand ShowHelpCommand = new RoutedCommand();
        public static RoutedCommand AddRoutePointCommand = new RoutedCommand();
        public static RoutedCommand SearchLocationCommand = new RoutedCommand();
        public static RoutedCommand ToggleStreetViewCommand = new RoutedCommand();
        public static RoutedCommand ToggleDatabaseViewCommand = new RoutedCommand();
        public static RoutedCommand ToHomeLocationCommand = new RoutedCommand();
        public static RoutedCommand HeadingNorthCommand = new RoutedCommand();
        public static RoutedCommand ZoomInCommand = new RoutedCommand();
        public static RoutedCommand ZoomOutCommand = new RoutedCommand();
        public static RoutedCommand UndoCommand = new RoutedCommand();
        public static RoutedCommand RedoCommand = new RoutedCommand();
        public static RoutedCommand QuickRoutingCommand = new RoutedCommand();
        public static RoutedCommand HideQuickRoutingCommand = new RoutedCommand();
        public static RoutedCommand ToggleMenuCommand = new RoutedCommand();
        public static RoutedCommand EditCurrentTrackOrRouteCommand = new RoutedCommand();
        public static RoutedCommand ToggleAutoRoutingCommand = new RoutedCommand();
        public static RoutedCommand RenderVideoCommand = new RoutedCommand();
        public static RoutedCommand ScaleUIMinusCommand = new RoutedCommand();
        public static RoutedCommand ScaleUIPlusCommand = new RoutedCommand();
        public static RoutedCommand RunAllanexCommand = new RoutedCommand();
        public static RoutedCommand UnSelectCommand = new RoutedCommand();
        public static RoutedCommand RouteVersionsCommand = new RoutedCommand();
        public static RoutedCommand DeleteRoutePointCommand = new RoutedCommand();
        public static RoutedCommand RenameRouteOrTrackCommand = new RoutedCommand();
        public static RoutedCommand DeleteRouteOrTrackCommand = new RoutedCommand();
        public static RoutedCommand ManageHashTagsToRouteOrTrackCommand = new RoutedCommand();
        public static RoutedCommand OpenRouteInTomTomPlanCommand = new RoutedCommand();
        public static RoutedCommand OpenRouteInGoogleMapsCommand = new RoutedCommand();
        public static RoutedCommand OpenGarageCommand = new RoutedCommand();
        public static RoutedCommand OpenProfilesCommand = new RoutedCommand();
        public static RoutedCommand OpenMapModesDialogCommand = new RoutedCommand();
        public static RoutedCommand EditMapModeCommand = new RoutedCommand();
        public static RoutedCommand StartSharingCommand = new RoutedCommand();
        public static RoutedCommand OpenSettingsCommand = new RoutedCommand();
        public static RoutedCommand InstantSharingExportCommand = new RoutedCommand();
        public static RoutedCommand InstantSharingImportCommand = new RoutedCommand();
        public static RoutedCommand ActivateInfoPagesCommand = new RoutedCommand();
        public static RoutedCommand CollectChildWindowsCommand = new RoutedCommand();
        public static RoutedCommand ManageLicenseCommand = new RoutedCommand();
        public static RoutedCommand OpenInspectorCommand = new RoutedCommand();
        public static RoutedCommand OpenCacheExplorerCommand = new RoutedCommand();
        public static RoutedCommand OpenSmartFolderViewCommand = new RoutedCommand();
        public static RoutedCommand OpenAidenCommand = new RoutedCommand();
        public static RoutedCommand CenterTrackOrRouteCommand = new RoutedCommand();
        public static RoutedCommand ToggleRangeMarkerCommand = new RoutedCommand();
        public static RoutedCommand OpenInKurvigerCommand = new RoutedCommand();
        public static RoutedCommand ToggleMap3DViewCommand = new RoutedCommand();
        public static RoutedCommand CloseMap3DViewCommand = new RoutedCommand();

        /// <summary>
        /// Exports the settings on demand to the same auto-settings file that OnClosing writes.
        /// </summary>
        private void ExecuteSaveSettingsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (DataContext != null)
            {
                // store the current settings in the application settings
                SettingsHelper.ExportSettingsCore(DataContext, PathHelper.GetAutoSettingsFilename());
            }
        }

        /// <summary>
        /// Flips full screen directly on the view model, while the extended variant below only
        /// requests the opposite state by message.
        /// </summary>
        private void ExecuteFullScreenCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (DataContext != null)
            {
                DataContext.IsFullScreen = !DataContext.IsFullScreen;
            }
        }

        private void ExecuteFullScreenExCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (DataContext != null)
            {
                Messenger.Default.Send(new FullScreenRequestMessage(!DataContext.IsFullScreen));
            }
        }

        private void ExecuteToggleMapControlsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (DataContext != null)
            {
                Messenger.Default.Send(new ToggleMapControlsMessage());
            }
        }

        /// <summary>
        /// Most handlers from here on only post a message and, unlike the full-screen handlers
        /// above, do not check DataContext first; what happens is up to the message receivers.
        /// </summary>
        private void ExecuteShowHelpCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new ShowHelpMessage());
        }

        private void ExecuteAddRoutePointCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new AddRoutePointMessage());
        }

        private void ExecuteSearchLocationCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new StartSearchMessage());
        }

        private void ExecuteToggleStreetViewCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new ToggleStreetViewMessage());
        }

        private void ExecuteToggleDatabaseViewCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new ToggleDatabaseViewMessage());
        }

        /// <summary>
        /// Map navigation commands carry the name of the customMap control as the target of the map
        /// action.
        /// </summary>
        private void ExecuteToHomeLocationCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new MapControlsMessage(customMap.Name, MapControlsAction.Home));
        }

        private void ExecuteHeadingNorthCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new MapControlsMessage(customMap.Name, MapControlsAction.HeadingNorth));
        }

        private void ExecuteZoomInCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new MapControlsMessage(customMap.Name, MapControlsAction.In));
        }

        private void ExecuteZoomOutCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new MapControlsMessage(customMap.Name, MapControlsAction.Out));
        }

        private void ExecuteUndoCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new UndoMessage());
        }

        private void ExecuteRedoCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new RedoMessage());
        }

        /// <summary>
        /// Showing and hiding quick routing use one message type with a flag: true to show, false
        /// to hide.
        /// </summary>
        private void ExecuteQuickRoutingCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new QuickRoutingVisibilityChangedMessage(true));
        }

        private void ExecuteHideQuickRoutingCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new QuickRoutingVisibilityChangedMessage(false));
        }

        private void ExecuteToggleMenuCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new ToggleMenuMessage());
        }

        private void ExecuteEditCurrentTrackOrRouteCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new EditCurrentTrackOrRouteMessage());
        }

        private void ExecuteToggleAutoRoutingCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new ToggleAutoRoutingMessage());
        }

        private void ExecuteRenderVideoCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new RenderVideoMessage());
        }

        /// <summary>
        /// UI scaling by shortcut sends an enlarge or reduce request, while the Ctrl+wheel path in
        /// OnPreviewMouseWheel sets UIZoomFactor directly.
        /// </summary>
        private void ExecuteScaleUIMinusCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new ScaleUIMessage(UIScaleType.Reduce));
        }

        private void ExecuteScaleUIPlusCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new ScaleUIMessage(UIScaleType.Enlarge));
        }

        private void ExecuteRunAllanexCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new RunAllanexMessage());
        }

        private void ExecuteUnSelectCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new UnSelectMessage());
        }

        private void ExecuteRouteVersionCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new DisplayRouteVersionsMessage());
        }

        private void ExecuteDeleteRoutePointCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new DeleteRoutePointMessage());
        }

        private void ExecuteRenameRouteOrTrackCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new RenameRouteOrTrackMessage());
        }

        private void ExecuteDeleteRouteOrTrackCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new DeleteRouteOrTrackMessage());
        }

        private void ExecuteManageHashTagsToRouteOrTrackCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new ManageHashTagsToRouteOrTrackMessage());
        }

        /// <summary>
        /// Sends the selected item only when exactly one track is selected; otherwise it falls back
        /// to routes, again needing exactly one. Example: two tracks and one route selected sends
        /// the route; nothing is sent when neither count is one.
        /// </summary>
        private void ExecuteOpenRouteInTomTomPlan(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.DataContext.Tracks.Count(t => t.IsSelected) == 1)
            {
                Messenger.Default.Send(new OpenTrackOrRouteInTomTomPlanMessage(this.DataContext.Tracks.FirstOrDefault(t => t.IsSelected)));
            }
            else if (this.DataContext.Routes.Count(r => r.IsSelected) == 1)
            {
                Messenger.Default.Send(new OpenTrackOrRouteInTomTomPlanMessage(this.DataContext.Routes.FirstOrDefault(t => t.IsSelected)));
            }
        }

        private void ExecuteOpenRouteInGoogleMaps(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new OpenRouteInGoogleMapsMessage());
        }

        private void ExecuteOpenGarageCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new OpenGaragePopupMessage());
        }

        private void ExecuteOpenProfilesCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new OpenRoutingProfilesPopupMessage());
        }

        private void ExecuteOpenMapModesDialogCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new OpenMapModesDialogMessage());
        }

        private void ExecuteEditMapModeCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new EditMapModeMessage());
        }

        private void ExecuteStartSharingCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new StartSharingMessage());
        }

        private void ExecuteOpenSettingsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new OpenSettingsMessage());
        }

        /// <summary>
        /// Goes through the view model command's CanExecute, so the shortcut obeys the same
        /// conditions as that command and does nothing when it is disabled.
        /// </summary>
        private void ExecuteInstantSharingExportCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (DataContext.InstantSharingExportCommand.CanExecute(null))
            {
                DataContext.InstantSharingExportCommand.Execute(null);
            }
        }

        private void ExecuteInstantSharingImportCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (DataContext.InstantSharingImportCommand.CanExecute(null))
            {
                DataContext.InstantSharingImportCommand.Execute(null);
            }
        }

        private void ExecuteActivateInfoPagesCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (DataContext.OpenBrowserCommand.CanExecute(null))
            {
                DataContext.OpenBrowserCommand.Execute(null);
            }
        }

        private void ExecuteCollectChildWindowsCommand(object sender, ExecutedRoutedEventArgs e)
        {
            WindowPositionManager.Current.CollectChildWindows(this);
        }

        private void ExecuteManageLicenseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Both the view model and its settings view model must exist; otherwise the shortcut
            // does nothing.
            if (DataContext != null && DataContext.SettingsViewModel != null)
            {
                DataContext.SettingsViewModel.ExecuteManageLicenseInternal();
            }
        }

        /// <summary>
        /// These handlers call view-model methods directly and rely on DataContext being set.
        /// </summary>
        private void ExecuteOpenInspectorCommand(object sender, ExecutedRoutedEventArgs e)
        {
            DataContext.ToggleInspector();
        }

        private void ExecuteOpenCacheExplorerCommand(object sender, ExecutedRoutedEventArgs e)
        {
            DataContext.OpenCacheExplorer();
        }

        private void ExecuteOpenSmartFolderViewCommand(object sender, ExecutedRoutedEventArgs e)
        {
            DataContext.OpenSmartFolderView();
        }

        private void ExecuteOpenAidenCommand(object sender, ExecutedRoutedEventArgs e)
        {
            DataContext.ShowAiden();
        }

        private void ExecuteCenterTrackOrRouteCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new MapControlsMessage(customMap.Name, MapControlsAction.CenterTrackOrRoute));
        }

        private void ExecuteToggleRangeMarkerCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new ToggleRangeMarkerMessage());
        }

        private void ExecuteOpenInKurvigerCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // Runs only when a current route exists and is valid; a null route counts as invalid
            // through the ?? false.
            if ((DataContext.CurrentRoute?.IsValid ?? false))
            {
                KurvigerHelper.OpenRouteInKurviger(DataContext, DataContext.CurrentRoute.GUID);
            }
        }

        private void ExecuteToggleMap3DViewCommand(object sender, ExecutedRoutedEventArgs e)
        {
            Trace.WriteLine("MainWindow: ALT+3 ueber das Fensterkuerzel", "Info");
            // With no view model or no command nothing happens, and Execute runs only when
            // CanExecute allows it.
            var toggleCommand = DataContext?.ToggleMap3DCommand;
            if (toggleCommand != null && toggleCommand.CanExecute(null))
            {
                toggleCommand.Execute(null);
            }
        }

        private void CanExecuteCloseMap3DViewCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // Keeps Escape inactive unless the 3D view is on, so the key is free for other uses
            // the rest of the time.
            e.CanExecute = (DataContext != null) && DataContext.IsMap3DViewActive;
        }

        private void ExecuteCloseMap3DViewCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // The state is checked again, so calling Execute while the 3D view is inactive does
            // nothing.
            if (DataContext != null && DataContext.IsMap3DViewActive)
            {
                Trace.WriteLine("MainWindow: ESC ueber das Fensterkuerzel", "Info");
                DataContext.IsMap3DViewActive = false;
            }
        }

        /// <summary>
        /// Two candidates in order: first 10 units in from the left, bottom-aligned 10 units above
        /// the target's bottom edge (target height 500 with popup height 200 gives y = 290); second
        /// the target's top-left on the horizontal axis, which WPF falls back to when the first
        /// does not fit on screen.
        /// </summary>
        public CustomPopupPlacement[] RoutingOptionsPopupPlacement(Size popupSize, Size targetSize, Point offset)
        {
            // relative placement to control, as specified by offset, horizontally
            CustomPopupPlacement placement1 = new CustomPopupPlacement(
                new Point(10, targetSize.Height - popupSize.Height - 10),
                PopupPrimaryAxis.Vertical);

            // relative placement to control, as specified by offset, horizontally
            CustomPopupPlacement placement2 = new CustomPopupPlacement(
                new Point(0, 0),
                PopupPrimaryAxis.Horizontal);

            return new[] { placement1, placement2 };
        }
        #endregion

        #region Overrides
        /// <summary>
        /// async void override: the base call runs first, then WebView2 is prepared after the
        /// content is shown; failures are only traced.
        /// </summary>
        protected override async void OnContentRendered(EventArgs e)
        {
            try
            {
                base.OnContentRendered(e);

                // vorbereiten WebView2
                await WebView2Extensions.IntitialCreateAsync();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainWindow.OnContentRendered failed: {ex}", "Error");
            }
        }
        #endregion

        /// <summary>
        /// When the splitter hides, the current column width is saved and the column collapses to 0
        /// with its minimum lifted; when it shows again, the column gets a minimum of 230 and Auto
        /// width and the grid gets the saved width back. Example: hiding at 310 and then showing
        /// restores 310.
        /// </summary>
        private void MainGridSplitter_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue)
            {
                this.LastMainMenuWidth = this.layoutRoot.ColumnDefinitions[0].ActualWidth;

                this.layoutRoot.ColumnDefinitions[0].MinWidth = 0;
                this.layoutRoot.ColumnDefinitions[0].MaxWidth = 600;
                this.layoutRoot.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Pixel);

                mainMenuGrid.Width = 0;
            }
            else
            {
                this.layoutRoot.ColumnDefinitions[0].MinWidth = 230;
                this.layoutRoot.ColumnDefinitions[0].MaxWidth = 600;
                this.layoutRoot.ColumnDefinitions[0].Width = GridLength.Auto;

                mainMenuGrid.Width = this.LastMainMenuWidth;
            }
        }

        /// <summary>
        /// Both drag handlers copy the column's actual width into the grid so the grid follows the
        /// splitter, during and after the drag, and OnClosing later saves that width.
        /// </summary>
        private void MainGridSplitter_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            mainMenuGrid.Width = this.layoutRoot.ColumnDefinitions[0].ActualWidth;
        }

        private void MainGridSplitter_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            mainMenuGrid.Width = this.layoutRoot.ColumnDefinitions[0].ActualWidth;
        }

        /// <summary>
        /// Same global cursor override as the other splitters, but with the horizontal resize
        /// cursor for these vertical splitters.
        /// </summary>
        private void mainGridSplitter_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.SizeWE;
        }

        private void mainGridSplitter_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        private void EditorGridSplitter_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.SizeWE;
        }

        private void EditorGridSplitter_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// On maximize, Height and Width are set to the screen size minus 20 each, e.g. a 1920 by
        /// 1080 screen gives 1900 by 1060; other states and a null screen are left unchanged.
        /// </summary>
        private void OnWindowStateChanged(object sender, EventArgs e)
        {
            if (sender is MainWindow window && window.WindowState == WindowState.Maximized)
            {
                var screen = WpfScreen.GetScreenFrom(this);
                if (screen != null)
                {
                    // Aufmassen
                    window.Height = screen.Height - 20;
                    window.Width = screen.Width - 20;
                }
            }
        }

        /// <summary>
        /// Set once the saved window position has been restored, so the restore happens only on the
        /// first activation that has a view model.
        /// </summary>
        private bool IsRestoreComplete { get; set; }
        /// <summary>
        /// Activation can happen before OnLoaded assigns the view model, so both steps wait for a
        /// non-null DataContext. The dialogs also need the window visible and active, and the flag
        /// is cleared before showing them, so reactivation while a dialog is open does not show
        /// them again.
        /// </summary>
        private void OnActivated(object sender, EventArgs e)
        {
            if (DataContext != null && !IsRestoreComplete)
            {
                IsRestoreComplete = true;
                DataContext.RestoreMainWindowPosition();
            }
            if (DataContext != null && this.IsVisible && this.IsActive && this.IsInitialActivate)
            {
                this.IsInitialActivate = false;

                // show the eula dialog, if not found on file
                EulaViewModel.ShowDialog(this, DataContext);

                // show the start page dialog after the eula
                StartPageDialogViewModel.ShowDialog(this);
            }
        }

        /// <summary>
        /// Requests leaving full screen by message rather than setting IsFullScreen on the view
        /// model directly.
        /// </summary>
        private void OnLeaveFullScreenNode(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new FullScreenRequestMessage(false));
        }
    }
}
