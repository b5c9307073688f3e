/*
 * Holds the startup state of the main view model and runs its start sequence. The constructor
 * stores the window and map and subscribes to offline tile progress. Initialize then does these
 * steps in order: it checks connectivity and lets the user choose offline mode, copies default
 * files and upgrades settings, restores arguments or last settings, centres the map on home,
 * initializes the map, starts background work and opens the managers. It ends by requesting a tile
 * auth token. Any exception during this sequence closes the splash screen, reports the error and
 * terminates the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Diagnostics;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Routing;
using DorsaTia.Views;
using static DorsaTia.Properties.Settings;

namespace DorsaTia.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {
        /// <summary>
        /// Starts as true and is set again in Initialize once the connectivity check has a result.
        /// </summary>
        private bool isOfflineModeActive = true;

        internal CancellationTokenSource AnimationCancellationTokenSource { get; set; } = new CancellationTokenSource();
        internal CancellationTokenSource RenderAnimatedVideoCancellationTokenSource { get; set; } = new CancellationTokenSource();

        private int FreeEditionCheckCount { get; set; } = 100;

        private bool IsCrossFadeMapLayerFadeOut { get; set; } = true;

        private GridLength editorGridSplitterWidth = new GridLength(0, GridUnitType.Star);

        private double actionButtonFontSize = 18;

        private double myLocationZoomLevel = 7;
        private List<GpxTrackPoint> UpdateStreetViewQueue = new List<GpxTrackPoint>();
        private bool isInitializing = true;

        public StrokeThicknessEnum StrokeThickness { get; private set; } = StrokeThicknessEnum.Thin;
        private StrokeOpacityEnum StrokeOpacity { get; set; } = StrokeOpacityEnum.Solid;

        private bool isMapControlsEnabled = true;
        private bool isSideMenuVisible = true;
        private bool isShowRoutingResultsEnabled = true;
        private bool isMapControlsVisible = true;
        private List<RefreshTrackQueueItem> RefreshTrackQueue = new List<RefreshTrackQueueItem>();
        private List<RefreshRouteQueueItem> RefreshRouteQueue = new List<RefreshRouteQueueItem>();
        private int poiIndexListCount = -1;

        public MainViewModel(MainWindow parent, CustomMap map)
        {
            Parent = parent;
            mainWindow = parent;
            Map = map;

            // This is a static event, so it keeps a reference to this view model for as long as
            // the subscription lasts.
            DorsaTia.MapTileSystem.OfflineTileProgress.Changed += OnOfflineTileProgressChanged;
        }

        public async Task Initialize()
        {
            try
            {
                // Init default values
                ColorHelper.CreateColorPalette();
                IsOfflineModeActive = true;

                // The connectivity check runs on a thread-pool thread, so the awaiting UI thread
                // is not blocked while it waits.
                bool isInternetAvailable = await Task.Run(() => NetworkHelper.IsInternetAvailable());
                StartupTiming.Mark($"Internetpruefung: {(isInternetAvailable ? "verbunden" : "KEINE Verbindung")}");
                if (!isInternetAvailable)
                {
                    // Moves the splash screen behind other windows before the modal message box
                    // below is shown.
                    SplashScreenHelper.Current.SendToBack();
                    var res = MessageBoxEx.Show(Parent,
                        Resources.Error_NoInternetConnection,
                        Resources.Text_Error,
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Hand);

                    // Only a Yes answer turns offline mode on. Any other answer sets it to false,
                    // and startup continues either way.
                    IsOfflineModeActive = res == MessageBoxResult.Yes;
                }
                else
                {
                    IsOfflineModeActive = false;
                }
                   
                
                IsFullScreen = false;



                CreditsManager.Current.Open();
                RouteEditor.IsAutoZoomEnabled = false;

                // Default files are copied and settings files upgraded before any settings are
                // restored or managers opened, so those later steps can find the files in place.
                TryCopyExamples();
                ExportRouteManager.TryCopyDefaultSettings();
                TryCopyPoiIcons();
                TryCopyWarningSounds();
                TryCopyRoutingProfileTemplates();
                TryCopyGarageTemplates();
                TryCopyMapModeDefaults();
                AzureRenderMigration.UpgradeSettingsFiles(PathHelper.GetMapCache());
                KnownOutdatedTileServers.UpgradeSettingsFiles(PathHelper.GetMapCache());
                TryCopyPoiCategories();
                TryCopyAiPrompts();

                HashTagCacheManager.Current.Open(this);

                // Restore / Open last files
                if (!TryOpenStartupArguments())
                {
                    TryRestoreLastSettings();
                }

                // Runs before InitMap(true), so the map centre and zoom chosen here are already
                // set when the map initializes.
                ShowHomeLocation();
                await InitMap(true);
                TryRestorePasses();
                TryRestoreStreetViewCoverage();

                BackgroundWorkTimer.Start();
                RegisterEvents();
                
                // Called without await, so initialization goes on while the device refresh runs.
                DeviceRefreshAsync();
                OnPropertyChanged(nameof(IsProgressInfoVisible));
                OnPropertyChanged(nameof(IsCommonDialogActive));
                CheckGarageAndRoutingProfiles(true);

                IsClipboardMonitorEnabled = Default.IsClipboardMonitorEnabled;

                // The flag is copied to a local so the background task uses its value at this
                // moment, not a later value of the property.
                bool offlineModeForOffers = IsOfflineModeActive;
                // Failures are logged in two places: the inner catch handles exceptions from Open,
                // and FireAndForgetSafe handles any fault the task itself reports.
                Task.Run(() =>
                {
                    try
                    {
                        RegionalOffersManager.Current.Open(offlineModeForOffers);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"RegionalOffersManager.Open failed: {ex}", "Error");
                    }
                }).FireAndForgetSafe(ex => Trace.WriteLine($"RegionalOffersManager background load failed: {ex}", "Error"));

                RoutingManager.Current.Open(this);

                // The editor starts at its minimum width of 470 pixels and can widen to at most
                // 700.
                EditorWidth = new GridLength(470, GridUnitType.Pixel);
                EditorMaxWidth = 700;
                EditorMinWidth = 470;

                // Forced to true on every start, before ExportRouteManager opens.
                Default.IsExportRouteSettingsFilterEnabled = true;
                ExportRouteManager.Current.Open();

                RefreshUserProfile();
                await LicenseManager.Current.GetTileServiceAuthTokenAsync(false);
            }
            catch (Exception ex)
            {
                SplashScreenHelper.Current.CloseSplashScreen();
                System.Diagnostics.Trace.Write($"Initializing the MainViewModel failed: {ex}", "Error");
                MessageDialog.Show(Resources.Error_ApplicationCannotBeStarted + "." + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + Resources.Hint_ReInstallSqlServer + Environment.NewLine + Resources.Hint_SeeAlso);
                Environment.Exit(-1);
            }
        }

        
        /// <summary>
        /// When profile selection is disabled, picks the profile whose Mode, cast to int, equals
        /// the stored setting. For example, a stored value of 2 matches the profile whose Mode
        /// casts to 2. If none matches, the first expert profile is used, and UserProfile can stay
        /// null if there is none. When selection is enabled, the current profile is left as it is,
        /// but both change notifications are still raised.
        /// </summary>
        private void RefreshUserProfile()
        {
            if (!Default.IsSelectUserProfileEnabled)
            {
                UserProfile = UserProfiles.FirstOrDefault(p => (int)p.Mode == Default.SelectedUserProfile);
                if (UserProfile == null)
                {
                    UserProfile = UserProfiles.FirstOrDefault(p => p.IsExpert);
                }
            }

            OnPropertyChanged(nameof(UserProfiles));
            OnPropertyChanged(nameof(UserProfile));
        }


        /// <summary>
        /// Continues only when ValidateMyLocationAsync(false) returns null and MyLocation is valid,
        /// then centres the map there. Any exception is only traced, so startup goes on.
        /// </summary>
        private void ShowHomeLocation()
        {
            try
            {
                if (ValidateMyLocationAsync(false) == null)
                {
                    if (MyLocation != null && MyLocation.IsValid())
                    {
                        Map.Center = MyLocation;

                        // The home pushpin is added only when the location differs from the
                        // culture's default. The Contains check keeps the pushpin from being added
                        // twice, and zoom level 12 is applied in this case only.
                        if (MyLocation != UiCulture.DefaultLocation)
                        {
                            if (!Map.Children.OfType<Pushpin>().Contains(HomePushpin))
                            {
                                Map.Children.Add(HomePushpin);
                            }
                            
                            Map.ZoomLevel = 12;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.ShowHomeLocation failed: {ex}", "Error");
            }
        }
    }
}
