/*
 * Backs the settings screen of a WPF map and track application. Nearly every property reads and
 * writes Settings.Default directly: most setters then call SettingsSaver.RequestSave and raise a
 * change notification, and lazily built dictionaries supply value-to-label pairs for the combo
 * boxes. The OnPropertyChanged override is where one setting's change sets off follow-up work,
 * such as suggesting folders, asking about a restart, refreshing license text or broadcasting a
 * message through the MvvmLight Messenger. Commands are created on first read and cached in
 * private fields, each pairing an Execute method with a can-execute lambda that often checks
 * MainViewModel.IsOfflineModeActive. Work that reaches past this screen, such as backups, database
 * cleanup, device detection and the home location, is handed to MainViewModel, manager singletons
 * and helper classes, and its outcome is reported in message boxes.
 */
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Commands;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Diagnostics;
using DorsaTia.Elevation;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using MessageBox = DorsaTia.CustomControls.MessageBoxEx;


namespace DorsaTia.ViewModels
{
    /// <summary>
    /// The only context comes through the constructor's MainViewModel. The setting values
    /// themselves live in the static Settings.Default, so two instances of this class would read
    /// and write the same values while each keeps its own cached option lists, commands and private
    /// fields such as the license info and the settings-view flag.
    /// </summary>
    public class SettingsViewModel : ViewModelBase
    {
        #region --- Members ---

        /// <summary>
        /// Stays null until the OfflineMaps getter first runs; from then on that getter returns
        /// this one instance for the lifetime of this view model.
        /// </summary>
        private OfflineMapsViewModel offlineMaps;

        /// <summary>
        /// Backing fields for the command properties. Each stays null until its getter first runs
        /// and then holds the single CommandHandler that every later read returns, so all bindings
        /// to one command share one instance and one can-execute lambda.
        /// </summary>
        private ICommand showHelpCommand;
        private ICommand showAllanexOptionsCommand;
        private ICommand closeWindowCommand;
        private ICommand browseFolderCommand;
        private ICommand showLocalCacheCommand;
        private ICommand localCacheCleanupCommand;
        private ICommand openCacheExplorerCommand;
        private ICommand downloadFFMPEGCommand;
        private ICommand openApplicationFolderCommand;
        private ICommand autoDetectionCommand;
        private ICommand browseGpxFolderCommand;
        private ICommand downloadTestToolCommand;
        private ICommand openSettingsFolderCommand;
        private ICommand openWindowsStoreCommand;
        private ICommand openHyerlink;
        private ICommand downloadRoutingOverlaysCommand;
        private ICommand openShopCommand;
        private ICommand getBingMapsApiKeyCommand;
        private ICommand getHEREMapsApiKeyCommand;
        private ICommand getGraphHopperMapsApiKeyCommand;
        private ICommand getGoogleMapsApiKeyCommand;
        private ICommand getAzureMapsApiKeyCommand;
        private ICommand getCesiumAccessTokenCommand;
        private ICommand getStickyNotesCommand;
        private ICommand openGpsBabelCommand;
        private ICommand openPOILoaderCommand;
        private ICommand refreshHomeLocationCommand;
        private ICommand searchHomeLocationCommand;
        private ICommand clearHomeLocationCommand;
        private ICommand browseInstantSharingLocationOneDriveCommand;
        private ICommand exploreInstantSharingLocationOneDriveCommand;
        private ICommand browseInstantSharingLocationGoogleDriveCommand;
        private ICommand exploreInstantSharingLocationGoogleDriveCommand;
        private ICommand browseInstantSharingLocationICloudDriveCommand;
        private ICommand exploreInstantSharingLocationICloudDriveCommand;
        private ICommand browseSynchronizeAllDirectoryCommand;
        private ICommand browseElevationDataDirectoryCommand;
        private ICommand browseSurfaceDataDirectoryCommand;
        private ICommand resetOneDriveFolderCommand;
        private ICommand resetGoogleDriveFolderCommand;
        private ICommand resetICloudDriveFolderCommand;
        private ICommand resetSynchronizeAllDirectiryCommand;
        private ICommand manageLicenseCommand;
        private ICommand browseDatabaseCommand;
        private ICommand exportAllDatabaseItemsCommand;
        private ICommand importDatabaseItemsCommand;
        private ICommand cleanupHashTagsCommand;
        private ICommand cleanupDatabaseCommand;
        private ICommand createBackupCommand;
        private ICommand restoreBackupCommand;
        /// <summary>
        /// Holds the non-modal database viewer while it is open. The window's Closed handler sets
        /// this back to null, which is how ExecuteOpenDatabaseViewerCommand tells an open window,
        /// to be activated, from a closed one, to be replaced.
        /// </summary>
        private DatabaseViewerView databaseViewerView;
        private ICommand openDatabaseViewerCommand;
        private ICommand importParkingPitchesCommand;
        private ICommand clearConnectionStringCommand;
        private ICommand reloadTraceCommand;
        private ICommand openTraceCommand;
        private ICommand clearTraceCommand;
        private ICommand toggleAutomaticRouting;
        private ICommand toggleCustomRoutePointColors;
        private ICommand showHomePageCommand;
        private ICommand openAuthorProfileCommand;
        private ICommand buyMeACoffeeCommand;
        private ICommand donateWithPayPalCommand;
        private ICommand showTermsOfUseCommand;
        private ICommand exportSettingsCommand;
        private ICommand importSettingsCommand;
        private ICommand removeKnownDeviceCommand;
        private ICommand clearDeviceSettingsCommand;
        private ICommand addKnownDeviceCommand;
        private ICommand resetWindowPositionsCommand;
        private ICommand manageRegionalOffersCommand;

        /// <summary>
        /// Built on the first read of DeviceDescriptions. Its first entry is an empty description,
        /// followed by the fixed device entries.
        /// </summary>
        private List<USBDeviceDescription> deviceDescriptions;
        /// <summary>
        /// Written through the CurrentDeviceDescription property, whose setter also copies the
        /// description's name and folders into the SupportedDevice settings. Assigning the field
        /// directly would skip that copy.
        /// </summary>
        private USBDeviceDescription currentDeviceDescription;
        private USBDeviceDescription knownDevice;
        /// <summary>
        /// Kept in a field rather than in Settings.Default, so it is not stored between runs.
        /// TraceOutput returns text only while it is true, and the OneDrive, Google Drive and
        /// iCloud Drive availability checks in OnPropertyChanged only act while it is true.
        /// </summary>
        private bool isSettingsViewActive;
        private bool isUserProfileExpanded;
        /// <summary>
        /// Cache for ElevationDataFilename. It is filled once the configured elevation file exists;
        /// once it is set, the getter stops looking at the disk, so the path keeps being returned
        /// even if the file is removed later.
        /// </summary>
        private string elevationDataFilename;
        /// <summary>
        /// Filled only by GenerateLicenseInfoText, which replaces an empty text from
        /// LicenseManager, or any exception, with the resource text for no valid key.
        /// </summary>
        private string licenseKeyInfo;                                                  // Info-Text zum jetzigen Lizenzschlüssel
        /// <summary>
        /// Nullable on purpose. GenerateLicenseInfoText sets it to 0 when no valid license info
        /// exists, which turns LicenseExpirationColor red; while it is still null, the lifted
        /// comparison in that getter is false and the color is green.
        /// </summary>
        private int? daysRemaining;                                                     // Anzahl der verbleibenden Tage
        private int? licenseMaxDuration;                                                // maximale Anzahl der Tage für den Lizenzzeitraum
        /// <summary>
        /// Option lists below are built on first access of their property and then reused. Their
        /// labels are read from Resources at that moment, so the texts keep the culture that was
        /// active when each list was first built.
        /// </summary>
        private Dictionary<int, string> comboBoxYesNoItems;
        private Dictionary<WayPointImportOptionEnum, string> wayPointImportOptions;
        private List<Tuple<Color, string>> trackColoringItems;
        private Dictionary<int, string> skipFactors;
        private Dictionary<bool, string> automaticRoutingOptions;
        private Dictionary<double, string> routingMinimumDistanceList;
        private Dictionary<int, string> routingPointsMaximums;
        private Dictionary<Color, string> routingOverlayColorList;
        private Dictionary<double, string> routingOverlayOpacityList;
        private Dictionary<double, string> routingOverlayThicknessList;
        private Dictionary<int, string> homeLocationOptions;
        private Dictionary<int, string> trackDisplayOptions;
        private Dictionary<int, string> routeDisplayOptions;
        private Dictionary<int, string> routingTimeoutList;
        private Dictionary<UserProfileModeEnum, string> userProfiles;
        private Dictionary<int, string> trackConversionWayPointNumbers;
        private Dictionary<RouteConversionEnum, string> routeConversionOptions;
        private Dictionary<RoundTripTargetEnum, string> roundTripTargets;
        private Dictionary<double, string> poiSearchDistanceList;
        /// <summary>
        /// Written by the TravelTimeOption setter. The getter ignores this field and reads the
        /// stored index from Settings.Default instead.
        /// </summary>
        private TravelDayOption travelTimeOption;
        /// <summary>
        /// Cached copy of Settings.Default.AverageDrivingSpeed. A value of 0 or less means not
        /// loaded yet; the getter uses that as its signal to read the setting, and to default it if
        /// needed, before caching.
        /// </summary>
        private int averageDrivingSpeed;
        private Dictionary<string, string> animationSymbols;
        private Dictionary<GpxDistanceUnit, string> distanceUnits;
        private Dictionary<GridLength, string> actionButtonSizes;
        private Dictionary<int, string> stillImageSeconds;
        private Dictionary<int, string> renderSkipFactors;
        private Dictionary<int, string> frameRates;
        private Dictionary<int, string> bitRates;
        private Dictionary<int, string> bitRatesMax;
        private Dictionary<int, string> bufferSizes;

        #endregion

        #region --- Constructors ---

        /// <summary>
        /// Helper-Klasse für die Datenbindung der App-Einstellungen.
        /// </summary>
        /// <param name="parent">Referenz zum ViewModel von <see cref="MainWindow"/>-Ansicht.</param>
        public SettingsViewModel(MainViewModel parent)
        {
            // Kontext dieser Ansicht
            MainViewModel = parent;

            // Assigned to the field rather than through the property so that no OnPropertyChanged
            // runs during construction; the property would start the IsSettingsViewActive refresh
            // branch before the object is fully set up.
            isSettingsViewActive = false;
            // Assigns the setting to itself through the property. Because that setter has no
            // equality check, this writes the same value back, requests a save and raises a change
            // notification while the object is still being constructed.
            IsDeviceAutoDetectEnabled = Settings.Default.IsDeviceAutoDetectEnabled;

            // Home-Location setzen
            Messenger.Default.Register<SetHomeLocationRequestedMessage>(this, OnSetHomeLocationRequested);
        }

        #endregion

        #region --- Properties ---


        /// <summary>
        /// Fixed to false, so anything bound to it never sees true.
        /// </summary>
        public bool IsProEdition => false;


        /// <summary>
        /// Gets a reference to the <see cref="DorsaTia.ViewModels.MainViewModel"/> for this view.
        /// </summary>
        public MainViewModel MainViewModel { get; }

        /// <summary>
        /// Created lazily with the same MainViewModel that this view model holds, so the offline
        /// maps part shares its parent context.
        /// </summary>
        public OfflineMapsViewModel OfflineMaps
        {
            get
            {
                if (offlineMaps == null)
                {
                    offlineMaps = new OfflineMapsViewModel(MainViewModel);
                }
                return offlineMaps;
            }
        }

        #endregion



        #region --- Property changes ---

        /// <summary>
        /// Reagiert auf geänderte Eigenschaften und leitet abhängige Aktualisierungen ein.
        /// </summary>
        public override async void OnPropertyChanged(string propertyName)
        {
            // Standardordner für die Synchronisierung vorschlagen
            if (propertyName == nameof(IsSynchronizeAllEnabled) && IsSynchronizeAllEnabled && string.IsNullOrEmpty(SynchronizeAllDirectory))
            {
                // The default folder is suggested only when synchronisation is switched on and no
                // directory is stored yet. The assignment re-enters this method under the
                // SynchronizeAllDirectory name, for which no branch here does more than the base
                // notification at the end.
                SynchronizeAllDirectory = PathHelper.SynchronizeAllDefaultFolderOneDrive();
            }

            // Versioning flags are forwarded to MainViewModel under the same property names, so
            // bindings there that use these names are refreshed as well as those on this view
            // model.
            if (propertyName == nameof(IsTrackVersioningEnabled))
            {
                MainViewModel.OnPropertyChanged(nameof(IsTrackVersioningEnabled));
            }

            if (propertyName == nameof(IsRouteVersioningEnabled))
            {
                MainViewModel.OnPropertyChanged(nameof(IsRouteVersioningEnabled));
            }

            // Standort ermitteln
            if (propertyName == nameof(IsLocationServicesEnabled) && IsLocationServicesEnabled)
            {
                // The await postpones every step after it, including base.OnPropertyChanged at the
                // end, until the location lookup is done. Because this override is async void, an
                // exception from RefreshHomeLocation propagates to the dispatcher rather than back
                // to the setter that raised the change.
                await RefreshHomeLocation();
            }

            if (propertyName == nameof(IsAutomaticRoutingEnabled))
            {
                // The IsAutomaticRoutingEnabled setter compares before it notifies, so assignments
                // made through the property only reach this broadcast when the value really
                // changes.
                Messenger.Default.Send(new AutomaticRoutingChangedMessage(IsAutomaticRoutingEnabled));
            }

            // Opening or closing the settings view re-reads values that may have changed
            // meanwhile: the overlay color (which repairs itself on read), the trace text (null
            // while the view is inactive), and MainViewModel's copies of the three sharing flags
            // and the sync flag.
            if (propertyName == nameof(IsSettingsViewActive))
            {
                OnPropertyChanged(nameof(RoutingOverlayColor));
                OnPropertyChanged(nameof(TraceOutput));
                MainViewModel.OnPropertyChanged(nameof(IsInstantSharingEnabledOneDrive));
                MainViewModel.OnPropertyChanged(nameof(IsInstantSharingEnabledGoogleDrive));
                MainViewModel.OnPropertyChanged(nameof(IsInstantSharingEnabledICloudDrive));
                MainViewModel.OnPropertyChanged(nameof(IsSynchronizeAllEnabled));
            }

            // Farbe prüfen
            if (propertyName == nameof(RoutingOverlayColor))
            {
                // Reading the getter is the whole point: it replaces a stored color that is not in
                // RoutingOverlayColorList with the list's first entry. That repair writes
                // Settings.Default without a save request and without another notification.
                _ = RoutingOverlayColor;
            }

            if (propertyName == nameof(CurrentUiCulture) && CurrentUiCulture != null && CurrentUiCulture.ISOCode != Settings.Default.CurrentUICulture)
            {
                ExecuteChangeLanguage();
            }

            if (propertyName == nameof(CurrentActionButtonSize))
            {
                // The chosen height goes to MainViewModel immediately, so the action button row
                // resizes while the settings are still open.
                MainViewModel.ActionButtonGridHeight = CurrentActionButtonSize;
            }

            if (propertyName == nameof(DaysRemaining))
            {
                // LicenseExpirationColor depends only on DaysRemaining, so each change of the day
                // count also refreshes the color binding.
                OnPropertyChanged(nameof(LicenseExpirationColor));
            }

            if (propertyName == nameof(LicenseKey))
            {
                // Recomputes DaysRemaining and LicenseKeyInfo from LicenseManager before the two
                // notifications that follow, so bindings on validity and days read fresh values.
                // RefreshLicenseKey and RefreshLicenseData both lead into this branch.
                GenerateLicenseInfoText();
                OnPropertyChanged(nameof(IsLicenseKeyValid));
                OnPropertyChanged(nameof(DaysRemaining));
            }

            if (propertyName == nameof(IsInstantSharingEnabledOneDrive))
            {
                // While the settings view is open, switching OneDrive sharing on without a
                // detectable OneDrive folder writes false straight to Settings.Default, bypassing
                // the property setter and its save request, shows a message and returns before
                // base.OnPropertyChanged, so no change notification goes out for this call.
                if (IsSettingsViewActive && IsInstantSharingEnabledOneDrive && string.IsNullOrEmpty(PathHelper.InstantSharingFolderOneDrive()))
                {
                    Settings.Default.IsInstantSharingEnabledOneDrive = false;
                    MessageDialog.Show(Resources.Message_OneDriveNotAvailable);
                    return;
                }

                // When sharing is on, a location already stored in settings wins over detection;
                // it is assigned back through the setter, which requests a save and re-enters this
                // method under the location's property name.
                if (IsInstantSharingEnabledOneDrive)
                {
                    if (string.IsNullOrEmpty(Settings.Default.InstantSharingLocationOneDrive))
                    {
                        InstantSharingLocationOneDrive = PathHelper.InstantSharingFolderOneDrive();
                    }
                    else
                    {
                        InstantSharingLocationOneDrive = Settings.Default.InstantSharingLocationOneDrive;
                    }
                }
            }

            if (propertyName == nameof(IsInstantSharingEnabledGoogleDrive))
            {
                // Google Drive is handled differently from OneDrive and iCloud Drive: a location
                // that is not an existing directory is first replaced by the detected folder, even
                // while the settings view is closed, and only then is the result tested for
                // emptiness.
                if (IsInstantSharingEnabledGoogleDrive && !Directory.Exists(InstantSharingLocationGoogleDrive))
                {
                    InstantSharingLocationGoogleDrive = PathHelper.InstantSharingFolderGoogleDrive();
                }

                // If detection also left the location empty while the view is open, sharing is
                // switched off directly in Settings.Default and a message is shown. This branch
                // returns before base.OnPropertyChanged, so no notification is raised for this
                // call.
                if (IsSettingsViewActive && IsInstantSharingEnabledGoogleDrive && string.IsNullOrEmpty(InstantSharingLocationGoogleDrive))
                {
                    if (string.IsNullOrEmpty(Settings.Default.InstantSharingLocationGoogleDrive))
                    {
                        Settings.Default.IsInstantSharingEnabledGoogleDrive = false;
                        MessageDialog.Show(Resources.Message_GoogleDriveNotAvailable);
                    }
                    else
                    {
                        InstantSharingLocationGoogleDrive = Settings.Default.InstantSharingLocationGoogleDrive;
                    }
                    return;
                }
            }

            if (propertyName == nameof(IsInstantSharingEnabledICloudDrive))
            {
                // Same sequence as the OneDrive branch above, using iCloud Drive folder detection:
                // an unavailable folder while the view is open turns the flag off and returns,
                // otherwise a stored location is preferred over the detected one.
                if (IsSettingsViewActive && IsInstantSharingEnabledICloudDrive && string.IsNullOrEmpty(PathHelper.InstantSharingFolderICloudDrive()))
                {
                    Settings.Default.IsInstantSharingEnabledICloudDrive = false;
                    MessageDialog.Show(Resources.Message_ICloudDriveNotAvailable);
                    return;
                }

                if (IsInstantSharingEnabledICloudDrive)
                {
                    if (string.IsNullOrEmpty(Settings.Default.InstantSharingLocationICloudDrive))
                    {
                        InstantSharingLocationICloudDrive = PathHelper.InstantSharingFolderICloudDrive();
                    }
                    else
                    {
                        InstantSharingLocationICloudDrive = Settings.Default.InstantSharingLocationICloudDrive;
                    }
                }
            }

            if (propertyName == nameof(IsAllanexEnabled))
            {
                // The new state is broadcast so other view models can react without holding a
                // reference to this one.
                Messenger.Default.Send(new EnableAllanexMessage(IsAllanexEnabled));
            }

            // Raised last, after all follow-up work above, so bindings see the values that the
            // branches may already have adjusted. The early returns in the sharing branches skip
            // this line.
            base.OnPropertyChanged(propertyName);
        }




        /// <summary>
        /// Ermittelt den aktuellen Standort und sendet ihn als Home-Location.
        /// </summary>
        private async Task RefreshHomeLocation()
        {
            // Both values are cleared before the lookup, each through its setter with save request
            // and notification, so a failed or empty lookup leaves no stale home address behind.
            HomeAddress = null;
            HomeLocation = null;

            // MainViewModel performs the actual lookup. A null result ends the method here with
            // address and location left cleared and no message sent.
            var location = await MainViewModel.ValidateMyLocationAsync(true);
            if (location != null)
            {
                // HomeAddress and HomeLocation are read after the await, so the message carries
                // whatever they hold by then together with the location just found.
                Messenger.Default.Send(new UpdateHomeLocationMessage(HomeAddress, HomeLocation, location));
            }
        }




        /// <summary>
        /// Erzeugt den Info-Text zum aktuellen Lizenzschlüssel.
        /// </summary>
        private void GenerateLicenseInfoText()
        {
            try
            {
                // The day count is fetched before the info text. If the text then comes back
                // empty, the count is overwritten with 0, which turns LicenseExpirationColor red.
                DaysRemaining = LicenseManager.Current.GetDaysRemaining();
                LicenseKeyInfo = LicenseManager.Current.GetLicenseInfoText();
                if (string.IsNullOrEmpty(LicenseKeyInfo))
                {
                    LicenseKeyInfo = Resources.Text_NoValidLicenseKeyFound;
                    DaysRemaining = 0;
                }
            }
            catch (Exception ex)
            {
                // Any exception from LicenseManager ends in the same state as an empty info text;
                // the error is only written to the trace, not shown to the user.
                LicenseKeyInfo = Resources.Text_NoValidLicenseKeyFound;
                DaysRemaining = 0;
                Trace.WriteLine("SettingsViewModel.GenerateLicenseInfoText failed: Error retrieving license info text: " + ex.Message, "Error");
            }
            finally
            {
                // Runs in finally so the color binding is refreshed on success, on empty info and
                // on failure alike.
                OnPropertyChanged(nameof(LicenseExpirationColor));
            }
        }




        /// <summary>
        /// Fragt nach einem Neustart, damit die neue Sprache wirksam wird.
        /// </summary>
        private void ExecuteChangeLanguage()
        {
            // Yes requests a save, starts a new process from the application's own executable and
            // shuts this instance down. No leaves the new ISO code in Settings.Default and keeps
            // running without a restart.
            if (MessageBox.Show(Resources.Settings_ChangeLanguageTitle, Resources.Settings_ChangeLanguageMessage, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // The save is requested before the new process is started and the current one is
                // shut down.
                SettingsSaver.RequestSave();
                Process.Start(Application.ResourceAssembly.Location);
                Application.Current.Shutdown();
            }
        }




        /// <summary>
        /// Öffnet die Einstellungen, wenn die Home-Location gesetzt werden soll.
        /// </summary>
        private void OnSetHomeLocationRequested(SetHomeLocationRequestedMessage message)
        {
            // Reacts to the message registered in the constructor by activating the settings view.
            // That assignment runs the IsSettingsViewActive branch of OnPropertyChanged, which
            // refreshes the overlay color, trace text and sharing flags.
            IsSettingsViewActive = true;
        }

        #endregion




        #region --- ICommand Implementations ---

        /// <summary>
        /// Gets the ShowHelpCommand.
        /// </summary>
        public ICommand ShowHelpCommand
        {
            get
            {
                // The command parameter is cast to string, so the binding must pass a help topic
                // string or nothing; any other parameter type throws InvalidCastException when the
                // command executes. The can-execute lambda returns true.
                return showHelpCommand ?? (showHelpCommand = new CommandHandler(helpTopic => ExecuteShowHelpCommand((string)helpTopic), () => { return true; }));
            }
        }

        /// <summary>
        /// The <see cref="ShowHelpCommand" /> command destination.
        /// </summary>
        private void ExecuteShowHelpCommand(string helpTopic)
        {
            HelpManager.DisplayHelpTopic(helpTopic);
        }




        /// <summary>
        /// Gets the ShowAllanexOptionsCommand.
        /// </summary>
        public ICommand ShowAllanexOptionsCommand
        {
            get
            {
                // Only sends a message; the options themselves are shown by whichever recipient
                // handles ShowAllanexOptionsMessage.
                return showAllanexOptionsCommand ?? (showAllanexOptionsCommand = new CommandHandler(() => ExecuteShowAllanexOptionsCommand(), () => { return true; }));
            }
        }

        /// <summary>
        /// The <see cref="ShowAllanexOptionsCommand" /> command destination.
        /// </summary>
        private void ExecuteShowAllanexOptionsCommand()
        {
            Messenger.Default.Send(new ShowAllanexOptionsMessage());
        }




        // --- CloseWindow ---------------------------

        /// <summary>
        /// Gets the CloseWindowCommand.
        /// </summary>
        public ICommand CloseWindowCommand
        {
            get
            {
                // Closing deactivates the view first, which runs the refresh branch in
                // OnPropertyChanged, then refreshes the POI export, and only after that broadcasts
                // SettingsChangedMessage, when every setting edited on the screen is already in
                // Settings.Default.
                return closeWindowCommand ?? (closeWindowCommand = new CommandHandler(() => ExecuteCloseWindowCommand(), () => { return true; }));
            }
        }

        /// <summary>
        /// The <see cref="CloseWindowCommand" /> command destination.
        /// </summary>
        private void ExecuteCloseWindowCommand()
        {
            // Settings-View deaktivieren
            IsSettingsViewActive = false;

            // POI-Export aktualisieren
            POIExportProcedure.Refresh();

            // Änderungen nach MainView senden
            Messenger.Default.Send(new SettingsChangedMessage());
        }




        // --- BrowseFolder ----------------------------

        /// <summary>
        /// Gets the BrowseFolderCommand.
        /// </summary>
        public ICommand BrowseFolderCommand
        {
            get
            {
                // The parameter names the target property; the switch below compares it with
                // nameof values, so a renamed property needs a matching change in the binding's
                // parameter or it falls to the error branch.
                return browseFolderCommand ?? (browseFolderCommand = new CommandHandler((foldername) => ExecuteBrowseFolderCommand((string)foldername), () => { return true; }));
            }
        }




        /// <summary>
        /// The <see cref="BrowseFolderCommand" /> command destination.
        /// </summary>
        private void ExecuteBrowseFolderCommand(string foldername)
        {
            // Parameter foldername entscheidet, welches Folder-Field abhängig von dem aufrufenden Control
            // festgelegt wird
            string folder = null;
            // Each case copies the current value, lets BrowseFolder replace it, and writes back
            // only when a valid folder was chosen, so cancelling or choosing an invalid folder
            // leaves the setting as it was.
            switch (foldername)
            {
                case nameof(LastGpxDataFolder):

                    folder = LastGpxDataFolder;
                    if (BrowseFolder(ref folder))
                    {
                        LastGpxDataFolder = folder;
                    }

                    break;

                case nameof(LastJpgFolder):

                    folder = LastJpgFolder;
                    if (BrowseFolder(ref folder))
                    {
                        LastJpgFolder = folder;
                    }

                    break;

                case nameof(LastExportFolder):

                    folder = LastExportFolder;
                    if (BrowseFolder(ref folder))
                    {
                        LastExportFolder = folder;
                    }

                    break;

                case nameof(LastVideoFolder):

                    folder = LastVideoFolder;
                    if (BrowseFolder(ref folder))
                    {
                        LastVideoFolder = folder;
                    }

                    break;

                case nameof(SupportedScreenShotFolder):

                    folder = SupportedScreenShotFolder;
                    if (BrowseFolder(ref folder))
                    {
                        SupportedScreenShotFolder = folder;
                    }

                    break;

                case nameof(ScreenshotImportTargetFolder):

                    folder = ScreenshotImportTargetFolder;
                    if (BrowseFolder(ref folder))
                    {
                        ScreenshotImportTargetFolder = folder;
                    }

                    break;

                case nameof(GPSBabelFolder):

                    folder = GPSBabelFolder;
                    // With no folder stored yet, the setting itself is first set to a guess: the
                    // subfolder under the ProgramFiles environment variable if it exists,
                    // otherwise ProgramFiles itself. The setter saves that guess, so it stays
                    // stored even if the dialog is then cancelled.
                    if (string.IsNullOrEmpty(GPSBabelFolder))
                    {
                        string gpsbabelfolder = Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles"), "GPSBabel");
                        if (Directory.Exists(gpsbabelfolder))
                        {
                            GPSBabelFolder = gpsbabelfolder;
                        }
                        else
                        {
                            GPSBabelFolder = Environment.GetEnvironmentVariable("ProgramFiles");
                        }
                        folder = GPSBabelFolder;
                    }

                    if (BrowseFolder(ref folder))
                    {
                        GPSBabelFolder = folder;
                    }

                    break;

                case nameof(POILoaderFolder):

                    folder = POILoaderFolder;
                    // Same guess-then-browse sequence as the GPSBabelFolder case, built on the
                    // ProgramFiles(x86) environment variable and its subfolder.
                    if (string.IsNullOrEmpty(POILoaderFolder))
                    {
                        string poiLoaderFolder = Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles(x86)"), "Garmin\\POILoader");
                        if (Directory.Exists(poiLoaderFolder))
                        {
                            POILoaderFolder = poiLoaderFolder;
                        }
                        else
                        {
                            POILoaderFolder = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                        }
                        folder = POILoaderFolder;
                    }

                    if (BrowseFolder(ref folder))
                    {
                        POILoaderFolder = folder;
                    }

                    break;

                default:

                    // Reached for any parameter that matches no case, including null, since a
                    // switch on a null string selects no case label.
                    MessageBox.Show(Resources.Error_FolderNameNotSupported, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
            }
        }




        /// <summary>
        /// Zeigt einen Ordner-Auswahldialog und liefert den gewählten Ordner.
        /// </summary>
        /// <param name="folder">Startordner; enthält nach erfolgreicher Auswahl den gewählten Ordner.</param>
        /// <returns><c>true</c>, wenn ein gültiger Ordner ausgewählt wurde.</returns>
        private bool BrowseFolder(ref string folder)
        {
            // PathHelper.GetDirectoryOrDefault turns the passed value into a usable start folder.
            // The ref parameter lets the caller keep its old value whenever the method returns
            // false.
            CommonOpenFileDialog dlg = new CommonOpenFileDialog { Title = Resources.Text_SelectFolder, IsFolderPicker = true, InitialDirectory = PathHelper.GetDirectoryOrDefault(folder) };
            if (CommonDialogHelper.ShowDialog(dlg) == CommonFileDialogResult.Ok)
            {
                // The selection is checked again with Directory.Exists; anything that is not an
                // existing directory is rejected with an error message and reported as false.
                if (!Directory.Exists(dlg.FileName))
                {
                    MessageBox.Show(Resources.Text_InvalidFolder, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

                folder = dlg.FileName;
                return true;
            }
            // Cancelling or closing the dialog also returns false with the folder argument
            // unchanged.
            return false;
        }




        // --- Folders -----------------------------------------

        /// <summary>
        /// Gets the ShowLocalCacheCommand.
        /// </summary>
        public ICommand ShowLocalCacheCommand
        {
            get
            {
                // The can-execute lambda returns true, so the cache folder can be opened even in
                // offline mode.
                return showLocalCacheCommand ?? (showLocalCacheCommand = new CommandHandler(() => ExecuteShowLocalCacheCommand(), () => { return true; }));
            }
        }

        /// <summary>
        /// The <see cref="ShowLocalCacheCommand" /> command destination.
        /// </summary>
        private void ExecuteShowLocalCacheCommand()
        {
            // Opens Explorer on the same path that LocalCacheFolder returns.
            Process.Start("explorer.exe", CachedFileHelper.GetCachePath());
        }




        /// <summary>
        /// Gets the LocalCacheCleanupCommand.
        /// </summary>
        public ICommand LocalCacheCleanupCommand
        {
            get
            {
                return localCacheCleanupCommand ?? (localCacheCleanupCommand = new CommandHandler(() => ExecuteLocalCacheCleanupCommand(), () => { return true; }));
            }
        }




        /// <summary>
        /// The <see cref="LocalCacheCleanupCommand" /> command destination.
        /// </summary>
        private void ExecuteLocalCacheCleanupCommand()
        {
            try
            {
                // EnumerateFiles is lazy: Count() walks the folder once for the message and the
                // foreach walks it again. Only .gpx files directly in the cache folder match,
                // since no subfolder search is requested. The count is taken before the user
                // confirms.
                var files = Directory.EnumerateFiles(LocalCacheFolder, "*.gpx");
                int numberOfFiles = files.Count();

                // The question is owned by MainViewModel.Parent; any answer other than Yes leaves
                // all files in place.
                var result = MessageBox.Show(MainViewModel.Parent, Resources.Hint_CacheCleanup, Resources.Text_Caution, MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    foreach (var f in files)
                    {
                        // A delete that fails, for example on a locked file, jumps to the catch:
                        // files deleted before it stay deleted, files after it remain, and the
                        // success message with the count is not shown.
                        File.Delete(f);
                    }

                    MessageBox.Show(string.Format(Resources.Settings_LocalCacheCleanupFinished, numberOfFiles), Resources.Text_Success, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(Resources.Error_CleanupFailed, ex.Message), Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }




        /// <summary>
        /// Gets the OpenCacheExplorerCommand.
        /// </summary>
        public ICommand OpenCacheExplorerCommand
        {
            get
            {
                return openCacheExplorerCommand ?? (openCacheExplorerCommand = new CommandHandler(() => ExecuteOpenCacheExplorerCommand(), () => { return true; }));
            }
        }

        /// <summary>
        /// The <see cref="OpenCacheExplorerCommand" /> command destination.
        /// </summary>
        private void ExecuteOpenCacheExplorerCommand()
        {
            try
            {
                // The settings view is deactivated first, with the same refresh as any
                // deactivation, and then the cache explorer is opened with true.
                IsSettingsViewActive = false;
                MainViewModel.OpenCacheExplorer(true);
            }
            catch (Exception ex)
            {
                // A failure here is shown with the same cleanup-failed text that LocalCacheCleanup
                // uses.
                MessageBox.Show(string.Format(Resources.Error_CleanupFailed, ex.Message), Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }




        /// <summary>
        /// Gets the DownloadFFMPEGCommand.
        /// </summary>
        public ICommand DownloadFFMPEGCommand
        {
            get
            {
                // The can-execute lambda returns true; the edition check happens inside the
                // handler rather than in can-execute, so the button stays enabled in the free
                // edition.
                return downloadFFMPEGCommand ?? (downloadFFMPEGCommand = new CommandHandler(() => ExecuteDownloadFFMPEGCommand(), () => { return true; }));
            }
        }

        /// <summary>
        /// The <see cref="DownloadFFMPEGCommand" /> command destination.
        /// </summary>
        private void ExecuteDownloadFFMPEGCommand()
        {
            // In the free edition, EditionHelper.ShowGoPro decides whether to continue; a false
            // result ends the command before the download question is asked.
            if (LicenseManager.Current.IsFreeEdition)
            {
                if (!EditionHelper.ShowGoPro(MainViewModel.GetMainWindow()))
                {
                    return;
                }
            }

            var result = MessageBox.Show(Resources.Settings_DownloadFFMPEG, Resources.Settings_Question, MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.OK)
            {
                // Installing, including any download, is left to FFMPEGInstaller, with
                // MainViewModel.Parent passed as owner.
                FFMPEGInstaller.TryInstallFFMPEG(MainViewModel.Parent);
            }
        }




        /// <summary>
        /// Gets the OpenApplicationFolderCommand.
        /// </summary>
        public ICommand OpenApplicationFolderCommand
        {
            get
            {
                return openApplicationFolderCommand ?? (openApplicationFolderCommand = new CommandHandler(() => ExecuteOpenApplicationFolderCommand(), () => { return true; }));
            }
        }

        /// <summary>
        /// The <see cref="OpenApplicationFolderCommand" /> command destination.
        /// </summary>
        private void ExecuteOpenApplicationFolderCommand()
        {
            try
            {
                // Opens the folder that PathHelper.GetFFMPEGFolder returns; a failure to start
                // Explorer is shown with the exception text.
                Process.Start("explorer.exe", PathHelper.GetFFMPEGFolder());
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(Resources.Error_ErrorOccured, ex.Message), Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }




        /// <summary>
        /// Muss ausgeführt werden, wenn der Import-Pfad ermittelt werden soll.
        /// </summary>
        public ICommand AutoDetectionCommand
        {
            get
            {
                // The handler is async void, so the command returns at its first await and the
                // detection continues in the background on the UI context.
                return autoDetectionCommand ?? (autoDetectionCommand = new CommandHandler(() => ExecuteAutoDetectionCommand(), () => { return true; }));
            }
        }

        /// <summary>
        /// The <see cref="AutoDetectionCommand" /> command destination.
        /// </summary>
        private async void ExecuteAutoDetectionCommand()
        {
            try
            {
                // Zu Beginn Progressbar einblenden
                CurrentDeviceDescription = new USBDeviceDescription();

                // The progress display runs from 0 to 100 and is told 25 after the
                // internal-storage check and 50 then 75 after the memory-card check.
                // CurrentDeviceDescription is replaced by the detected device only when both
                // checks report success; otherwise it stays the empty description assigned just
                // before.
                ProgressInfoManager.Current.Open(MainViewModel?.Parent, 0, 100, 0, Resources.Text_DetectingDevice, true);

                // Internen Speicher ermitteln
                if (await DeviceHelper.TryAutodetectDevice(false))
                {
                    // update progressbar
                    ProgressInfoManager.Current.ReportProgress(25);

                    // Cancel
                    if (ProgressInfoManager.Current.IsCancellationRequested)
                    {
                        // Returning here still runs the finally block, so the progress display
                        // closes and the refresh message is sent on cancel as well.
                        return;
                    }

                    // Memory-Card ermitteln
                    if (await DeviceHelper.TryAutodetectDevice(true))
                    {
                        // update progressbar
                        ProgressInfoManager.Current.ReportProgress(50);

                        // erkanntes Gerät merken
                        CurrentDeviceDescription = DeviceHelper.DeviceDescription;

                        // kurz anhalten
                        await Task.Run(() => Thread.Sleep(1000));

                        // update progressbar
                        ProgressInfoManager.Current.ReportProgress(75);
                    }
                }
            }
            catch (Exception ex)
            {
                // Detection failures are shown to the user; the finally block still closes the
                // progress display and announces the device refresh.
                MessageBox.Show(string.Format(Resources.Error_ErrorOccured, ex.Message), Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // am Ende Progressbar schliessen
                await Task.Run(() => Thread.Sleep(1000));
                // The one-second pauses before and after Close run on the thread pool, so the UI
                // thread keeps responding. The refresh message after them is sent in every
                // outcome: success, no device found, cancel and failure.
                ProgressInfoManager.Current.Close();
                await Task.Run(() => Thread.Sleep(1000));

                // Device übergeben
                Messenger.Default.Send(new USBDevicesChangedMessage(UsbDevicesAction.Refresh));
            }
        }




        /// <summary>
        /// Muss ausgeführt werden, wenn der Gpx-Import-Pfad ermittelt werden soll.
        /// </summary>
        public ICommand BrowseGpxFolderCommand
        {
            get
            {
                // Can execute at any time; the device selection dialog itself decides what is
                // offered.
                return browseGpxFolderCommand ?? (browseGpxFolderCommand = new CommandHandler(() => ExecuteBrowseGpxFolderCommand(), () => { return true; }));
            }
        }

        /// <summary>
        /// The <see cref="BrowseGpxFolderCommand" /> command destination.
        /// </summary>
        public void ExecuteBrowseGpxFolderCommand()
        {
            // Public, unlike most handlers here, so other code can open the same device selection.
            // Errors are only written to the trace, with no message to the user.
            try
            {
                // bekannte Geräte von den MTP-Geräten unterscheiden
                var dlgViewModel = new USBSelectDeviceViewModel(MainViewModel);
                // Modal dialog owned by the main window. Its view model reports an unknown device
                // description, a known one, or both, and each that is set is handled below.
                var dlg = new USBSelectDeviceView { Owner = MainViewModel.GetMainWindow(), DataContext = dlgViewModel };
                if (dlg.ShowDialog().GetValueOrDefault())
                {
                    // The wait cursor is set only after the dialog returns true, but the finally
                    // block sets the arrow cursor in every case, including cancel and failure.
                    Mouse.OverrideCursor = Cursors.Wait;

                    if (dlgViewModel.UnknownDeviceDescription != null)
                    {
                        // For an unknown device its name and GPX folder are copied into the
                        // SupportedDevice settings; these setters notify but do not request a
                        // save.
                        SupportedDevice = dlgViewModel.UnknownDeviceDescription.FriendlyName;
                        SupportedDeviceGPXFolder = dlgViewModel.UnknownDeviceDescription.GpxFolder;

                        // check for Tomtom
                        if (SupportedDevice != "TomTom")
                        {
                            // For any device name other than the one string singled out above, the
                            // screenshot and POI folders are taken over too, and the memory-card
                            // folder only when the description says it has one.
                            SupportedScreenShotFolder = dlgViewModel.UnknownDeviceDescription.ScreenShotFolder;
                            SupportedDevicePOIFolder = dlgViewModel.UnknownDeviceDescription.POIFolder;

                            // assign memory card if available
                            SupportedDeviceGPXFolderMemoryCard = dlgViewModel.UnknownDeviceDescription.HasGpxFolderMemoryCard ? dlgViewModel.UnknownDeviceDescription.GpxFolderMemoryCard : null;

                        }
                        else
                        {
                            // For the singled-out name, POI, screenshot and memory-card folders
                            // are cleared, so only the name and GPX folder remain set for that
                            // device.
                            SupportedDevicePOIFolder = null;
                            SupportedScreenShotFolder = null;
                            SupportedDeviceGPXFolderMemoryCard = null;
                        }

                        // Device-Id merken
                        DeviceManager.Current.CurrentDeviceId = dlgViewModel.UnknownDeviceDescription.DeviceId;

                        // update
                        Messenger.Default.Send(new USBDevicesChangedMessage(UsbDevicesAction.Selected, dlgViewModel.UnknownDeviceDescription));
                    }

                    // A known device is only announced; its folders are not copied into settings
                    // here.
                    if (dlgViewModel.KnownDeviceDescription != null)
                    {
                        // update
                        Messenger.Default.Send(new USBDevicesChangedMessage(UsbDevicesAction.Selected, dlgViewModel.KnownDeviceDescription));
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("SettingsViewModel.ExecuteBrowseGpxFolderCommand failed: {0}", ex), "Error");
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }




        /// <summary>
        /// Gets the DownloadTestToolCommand.
        /// </summary>
        public ICommand DownloadTestToolCommand
        {
            get
            {
                // Can execute only while MainViewModel is not in offline mode, since the handler
                // may need to download the tool.
                return downloadTestToolCommand ?? (downloadTestToolCommand = new CommandHandler(() => ExecuteDownloadTestToolCommand(), () => { return !MainViewModel.IsOfflineModeActive; }));
            }
        }

        /// <summary>
        /// The <see cref="DownloadTestToolCommand" /> command destination.
        /// </summary>
        private void ExecuteDownloadTestToolCommand()
        {
            // Only Cancel stops the command; any other answer goes on to the download and start.
            var result = MessageBox.Show(Resources.Settings_DownloadTestTool, Resources.Settings_Question, MessageBoxButton.OKCancel, MessageBoxImage.Question);
            if (result == MessageBoxResult.Cancel)
            {
                return;
            }

            try
            {
                // The executable is looked for first. Download and extraction happen only when it
                // is missing; once it exists, it is started either way.
                string testtoolFilename = Path.Combine(PathHelper.GetTestToolFolder(), "MediaDevicesAppFramework48.exe");
                if (!File.Exists(testtoolFilename))
                {
                    Mouse.OverrideCursor = Cursors.Wait;

                    // Testtool herunterladen und im Testtool-Ordner entpacken
                    var webClient = new WebClient();
                    // The archive is downloaded into a new temp file, extracted into the test tool
                    // folder and the temp file deleted. ExtractToDirectory throws when a file it
                    // would write already exists there, which ends in the catch below.
                    string tmpFile = Path.GetTempFileName();
                    webClient.DownloadFile("https://www.downloads-site.example/downloads/MediaDevicesTestTool.zip", tmpFile);
                    ZipFile.ExtractToDirectory(tmpFile, PathHelper.GetTestToolFolder());
                    File.Delete(tmpFile);

                    // The arrow cursor is restored here on success and again in the catch on
                    // failure.
                    Mouse.OverrideCursor = Cursors.Arrow;
                }

                // starten
                if (File.Exists(testtoolFilename))
                {
                    // Checked again because the archive may not contain the expected file name; in
                    // that case nothing starts and no message is shown.
                    Process.Start(testtoolFilename);
                }
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                MessageBox.Show(string.Format(Resources.Error_DownloadFailed, ex.Message), Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }




        /// <summary>
        /// Gets the OpenSettingsFolderCommand.
        /// </summary>
        public ICommand OpenSettingsFolderCommand
        {
            get
            {
                // Disabled while offline, like the web links below.
                return openSettingsFolderCommand ?? (openSettingsFolderCommand = new CommandHandler(() => ExecuteOpenSettingsFolderCommand(), () => { return !MainViewModel.IsOfflineModeActive; }));
            }
        }

        /// <summary>
        /// The <see cref="OpenSettingsFolderCommand" /> command destination.
        /// </summary>
        private void ExecuteOpenSettingsFolderCommand()
        {
            try
            {
                // Opens the folder from PathHelper.GetSettingsFolder in Explorer; a start failure
                // is shown with its message.
                Process.Start("explorer.exe", PathHelper.GetSettingsFolder());
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(Resources.Error_ErrorOccured, ex.Message), Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }




        /// <summary>
        /// Gets the OpenWindowsStoreCommand.
        /// </summary>
        public ICommand OpenWindowsStoreCommand
        {
            get
            {
                return openWindowsStoreCommand ?? (openWindowsStoreCommand = new CommandHandler(() => ExecuteOpenWindowsStoreCommand(), () => { return !MainViewModel.IsOfflineModeActive; }));
            }
        }

        /// <summary>
        /// The <see cref="OpenWindowsStoreCommand" /> command destination.
        /// </summary>
        private void ExecuteOpenWindowsStoreCommand()
        {
            // Opens the product page through a store protocol link, then ends the process
            // immediately with exit code 0 instead of going through Application.Current.Shutdown,
            // as the restart paths elsewhere in this class do.
            Process.Start("ms-windows-store://pdp/?ProductId=9n65n4tlw7zz");
            Environment.Exit(0);
        }




        /// <summary>
        /// Gets the OpenHyerlink.
        /// </summary>
        public ICommand OpenHyerlink
        {
            get
            {
                // The command parameter is cast to string and handed unchanged to Process.Start; a
                // failure shows the exception text in an error box.
                return openHyerlink ?? (openHyerlink = new CommandHandler(url => ExecuteOpenHyerlink((string)url), () => { return !MainViewModel.IsOfflineModeActive; }));
            }
        }

        /// <summary>
        /// The <see cref="OpenHyerlink" /> command destination.
        /// </summary>
        private void ExecuteOpenHyerlink(string url)
        {
            try
            {
                // show homepage
                Process.Start(url);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }




        /// <summary>
        /// Gets the DownloadRoutingOverlaysCommand.
        /// </summary>
        public ICommand DownloadRoutingOverlaysCommand
        {
            get
            {
                // Disabled while offline; the handler opens a page through HelpManager instead of
                // downloading anything itself.
                return downloadRoutingOverlaysCommand ?? (downloadRoutingOverlaysCommand = new CommandHandler(() => ExecuteDownloadRoutingOverlaysCommand(), () => { return !MainViewModel.IsOfflineModeActive; }));
            }
        }

        /// <summary>
        /// The <see cref="DownloadRoutingOverlaysCommand" /> command destination.
        /// </summary>
        private void ExecuteDownloadRoutingOverlaysCommand()
        {
            HelpManager.DisplayHelpTopic("https://www.tour-planner.example/routing-overlays");
        }




        /// <summary>
        /// Gets the OpenShopCommand.
        /// </summary>
        public ICommand OpenShopCommand
        {
            get
            {
                // Disabled while offline, since it only shows a web page.
                return openShopCommand ?? (openShopCommand = new CommandHandler(() => ExecuteOpenShopCommand(), () => { return !MainViewModel.IsOfflineModeActive; }));
            }
        }

        /// <summary>
        /// The <see cref="OpenShopCommand" /> command destination.
        /// </summary>
        private void ExecuteOpenShopCommand()
        {
            // show shop
            if (Settings.Default.CurrentUICulture == @"de-DE")
            {
                // Only the exact culture code de-DE gets the German page; every other stored
                // culture, including other German variants, gets the English one.
                HelpManager.DisplayHelpTopic(@"https://www.tour-planner.example/produkt/pro-edition");
            }
            else
            {
                HelpManager.DisplayHelpTopic(@"https://www.tour-planner.example/en/produkt/pro-edition-en");
            }
        }




        /// <summary>
        /// Gets the GetBingMapsApiKeyCommand.
        /// </summary>
        public ICommand GetBingMapsApiKeyCommand
        {
            get
            {
                // This and the other key and token links below share one shape: a fixed web page
                // opened with Process.Start, disabled while MainViewModel is in offline mode.
                return getBingMapsApiKeyCommand ?? (getBingMapsApiKeyCommand = new CommandHandler(() => ExecuteGetBingMapsApiKeyCommand(), () => { return !MainViewModel.IsOfflineModeActive; }));
            }
        }

        /// <summary>
        /// The <see cref="GetBingMapsApiKeyCommand" /> command destination.
        /// </summary>
        private void ExecuteGetBingMapsApiKeyCommand()
        {
            // show homepage
            Process.Start("https://www.bingmapsportal.com");
        }




        /// <summary>
        /// Gets the GetHEREMapsApiKeyCommand.
        /// </summary>
        public ICommand GetHEREMapsApiKeyCommand
        {
            get
            {
                // Same offline guard as the other provider links; the handler opens the provider's
                // pricing page.
                return getHEREMapsApiKeyCommand ?? (getHEREMapsApiKeyCommand = new CommandHandler(() => ExecuteGetHEREMapsApiKeyCommand(), () => { return !MainViewModel.IsOfflineModeActive; }));
            }
        }

        /// <summary>
        /// The <see cref="GetHEREMapsApiKeyCommand" /> command destination.
        /// </summary>
        private void ExecuteGetHEREMapsApiKeyCommand()
        {
            // show homepage
            Process.Start("https://www.here.com/get-started/pricing");
        }




        /// <summary>
        /// Gets the GetGraphHopperMapsApiKeyCommand.
        /// </summary>
        public ICommand GetGraphHopperMapsApiKeyCommand
        {
            get
            {
                // Same offline guard as the other provider links.
                return getGraphHopperMapsApiKeyCommand ?? (getGraphHopperMapsApiKeyCommand = new CommandHandler(() => ExecuteGetGraphHopperMapsApiKeyCommand(), () => { return !MainViewModel.IsOfflineModeActive; }));
            }
        }

        /// <summary>
        /// The <see cref="GetGraphHopperMapsApiKeyCommand" /> command destination.
        /// </summary>
        private void ExecuteGetGraphHopperMapsApiKeyCommand()
        {
            // show homepage
            Process.Start("https://www.graphhopper.com/pricing");
        }




        /// <summary>
        /// Gets the GetGoogleMapsApiKeyCommand.
        /// </summary>
        public ICommand GetGoogleMapsApiKeyCommand
        {
            get
            {
                // Same offline guard as the other provider links.
                return getGoogleMapsApiKeyCommand ?? (getGoogleMapsApiKeyCommand = new CommandHandler(() => ExecuteGetGoogleMapsApiKeyCommand(), () => { return !MainViewModel.IsOfflineModeActive; }));
            }
        }

        /// <summary>
        /// The <see cref="GetGoogleMapsApiKeyCommand" /> command destination.
        /// </summary>
        private void ExecuteGetGoogleMapsApiKeyCommand()
        {
            // navigate to api key page
            Process.Start("https://mapsplatform.google.com/pricing");
        }




        /// <summary>
        /// Gets the GetAzureMapsApiKeyCommand.
        /// </summary>
        public ICommand GetAzureMapsApiKeyCommand
        {
            get
            {
                // Same offline guard as the other provider links.
                return getAzureMapsApiKeyCommand ?? (getAzureMapsApiKeyCommand = new CommandHandler(() => ExecuteGetAzureMapsApiKeyCommand(), () => { return !MainViewModel.IsOfflineModeActive; }));
            }
        }

        /// <summary>
        /// The <see cref="GetAzureMapsApiKeyCommand" /> command destination.
        /// </summary>
        private void ExecuteGetAzureMapsApiKeyCommand()
        {
            // navigate to api key page
            Process.Start("https://azure.microsoft.com/en-us/pricing/details/azure-maps");
        }





        /// <summary>
        /// Gets the GetCesiumAccessTokenCommand.
        /// </summary>
        public ICommand GetCesiumAccessTokenCommand
        {
            get
            {
                // Same offline guard as the other provider links; the token entered afterwards is
                // stored through PersonalCesiumAccessToken.
                return getCesiumAccessTokenCommand ?? (getCesiumAccessTokenCommand = new CommandHandler(() => ExecuteGetCesiumAccessTokenCommand(), () => { return !MainViewModel.IsOfflineModeActive; }));
            }
        }

        /// <summary>
        /// The <see cref="GetCesiumAccessTokenCommand" /> command destination.
        /// </summary>
        private void ExecuteGetCesiumAccessTokenCommand()
        {
            // navigate to api key page
            Process.Start("https://www.cesium.com");
        }





        /// <summary>
        /// Gets the GetStickyNotesCommand.
        /// </summary>
        public ICommand GetStickyNotesCommand
        {
            get
            {
                // Disabled while offline; the handler opens a store page for a note-taking app.
                return getStickyNotesCommand ?? (getStickyNotesCommand = new CommandHandler(() => ExecuteGetStickyNotesCommand(), () => { return !MainViewModel.IsOfflineModeActive; }));
            }
        }

        /// <summary>
        /// The <see cref="GetStickyNotesCommand" /> command destination.
        /// </summary>
        private void ExecuteGetStickyNotesCommand()
        {
            // navigate to store page
            Process.Start("https://apps.microsoft.com/store/detail/microsoft-sticky-notes/9NBLGGH4QGHW");
        }




        /// <summary>
        /// Gets the OpenGpsBabelCommand.
        /// </summary>
        public ICommand OpenGpsBabelCommand
        {
            get
            {
                // Disabled while offline; the handler only opens a web site.
                return openGpsBabelCommand ?? (openGpsBabelCommand = new CommandHandler(() => ExecuteOpenGpsBabelCommand(), () => { return !MainViewModel.IsOfflineModeActive; }));
            }
        }

        /// <summary>
        /// The <see cref="OpenGpsBabelCommand" /> command destination.
        /// </summary>
        private void ExecuteOpenGpsBabelCommand()
        {
            // navigate to Website
            Process.Start("https://www.gpsbabel.org");
        }




        /// <summary>
        /// Gets the OpenPOILoaderCommand.
        /// </summary>
        public ICommand OpenPOILoaderCommand
        {
            get
            {
                // Disabled while offline; the handler only opens a download page.
                return openPOILoaderCommand ?? (openPOILoaderCommand = new CommandHandler(() => ExecuteOpenPOILoaderCommand(), () => { return !MainViewModel.IsOfflineModeActive; }));
            }
        }

        /// <summary>
        /// The <see cref="OpenPOILoaderCommand" /> command destination.
        /// </summary>
        private void ExecuteOpenPOILoaderCommand()
        {
            // navigate to Website
            Process.Start("https://www8.garmin.com/support/download_details.jsp?id=927");
        }

        #endregion



        #region --- Home ---

        /// <summary>
        /// Gets the RefreshHomeLocationCommand.
        /// </summary>
        public ICommand RefreshHomeLocationCommand
        {
            get
            {
                // Enabled only while online and with location services on, the opposite of Search
                // and Clear below, which need services off. The async lambda awaits the Task, so
                // exceptions from the refresh reach the catch inside the handler.
                return refreshHomeLocationCommand ?? (refreshHomeLocationCommand = new CommandHandler(async () => await ExecuteRefreshHomeLocationCommand(), () => { return (!MainViewModel.IsOfflineModeActive && IsLocationServicesEnabled); }));
            }
        }

        /// <summary>
        /// The <see cref="RefreshHomeLocationCommand" /> command destination.
        /// </summary>
        private async Task ExecuteRefreshHomeLocationCommand()
        {
            try
            {
                // An error during the lookup shows its message; the address and location that
                // RefreshHomeLocation cleared beforehand stay cleared.
                await RefreshHomeLocation();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }




        /// <summary>
        /// Gets the SearchHomeLocationCommand.
        /// </summary>
        public ICommand SearchHomeLocationCommand
        {
            get
            {
                // Enabled only while online and with location services off, so the home location
                // is either found automatically or searched by hand, never both.
                return searchHomeLocationCommand ?? (searchHomeLocationCommand = new CommandHandler(() => ExecuteSearchHomeLocationCommand(), () => { return (!MainViewModel.IsOfflineModeActive && !IsLocationServicesEnabled); }));
            }
        }

        /// <summary>
        /// The <see cref="SearchHomeLocationCommand" /> command destination.
        /// </summary>
        private void ExecuteSearchHomeLocationCommand()
        {
            try
            {
                // A temporary route point gives EditGpxRoutePointViewModel something to work on;
                // only the dialog's selected location is used afterwards, and the point itself is
                // discarded.
                GpxRoutePoint tmpGpxRoutePoint = new GpxRoutePoint();

                // The current HomeLocation string is passed to both the route point view model and
                // the search view model, along with index 1 and pure red.
                EditGpxRoutePointViewModel viewModel = new EditGpxRoutePointViewModel(tmpGpxRoutePoint, 1, HomeLocation, Color.FromRgb(255, 0, 0));
                LocationSearchView view = new LocationSearchView();
                view.Owner = MainViewModel.Parent;
                view.DataContext = new LocationSearchViewModel(view.locationSearchMap, viewModel, null, HomeLocation);
                // Needs a true dialog result and a selected location; when either is missing the
                // old home address and location are kept.
                if (view.ShowDialog().GetValueOrDefault() && view.DataContext.SelectedLocation is not null)
                {
                    // Home nur löschen, wenn eine neue Adresse gewählt wurde
                    HomeAddress = null;
                    HomeLocation = null;
                    if (view.DataContext.SelectedLocation is not null)
                    {
                        // Neue Adresse übernehmen
                        HomeAddress = view.DataContext.SelectedLocation.Name;
                        // Coordinates[0] is used as latitude and Coordinates[1] as longitude.
                        double tmpLatitude = view.DataContext.SelectedLocation.Point.Coordinates[0];
                        double tmpLongitude = view.DataContext.SelectedLocation.Point.Coordinates[1];
                        // The format "0,0.0000000" with the invariant culture gives at least two
                        // integer digits and exactly seven decimals: 48.1234567 stays
                        // "48.1234567", 8.5 becomes "08.5000000". The group comma would only
                        // appear from 1000 upward, which valid coordinates never reach; the two
                        // parts are joined by ", ".
                        HomeLocation = $"{tmpLatitude.ToString("0,0.0000000", CultureInfo.InvariantCulture)}, {tmpLongitude.ToString("0,0.0000000", CultureInfo.InvariantCulture)}";

                        // An ViewModels senden
                        Messenger.Default.Send(new UpdateHomeLocationMessage(HomeAddress, HomeLocation, new Microsoft.Maps.MapControl.WPF.Location(tmpLatitude, tmpLongitude)));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the dialog or in building the location shows its message and
                // leaves whatever state was reached.
                MessageBox.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }




        /// <summary>
        /// Gets the ClearHomeLocationCommand.
        /// </summary>
        public ICommand ClearHomeLocationCommand
        {
            get
            {
                // Same condition as Search: online with location services off.
                return clearHomeLocationCommand ?? (clearHomeLocationCommand = new CommandHandler(() => ExecuteClearHomeLocationCommand(), () => { return (!MainViewModel.IsOfflineModeActive && !IsLocationServicesEnabled); }));
            }
        }

        /// <summary>
        /// The <see cref="ClearHomeLocationCommand" /> command destination.
        /// </summary>
        private void ExecuteClearHomeLocationCommand()
        {
            // Clears with empty strings rather than null, unlike RefreshHomeLocation, and then
            // sends a message without arguments so receivers drop their home location too.
            HomeAddress = string.Empty;
            HomeLocation = string.Empty;
            Messenger.Default.Send(new UpdateHomeLocationMessage());
        }

        #endregion



        #region --- Internet ---

        /// <summary>
        /// Gets the BrowseInstantSharingLocationOneDriveCommand.
        /// </summary>
        public ICommand BrowseInstantSharingLocationOneDriveCommand
        {
            get
            {
                // Enabled only while OneDrive sharing is on; the handler still guards against an
                // empty location, which can remain when sharing was switched on while the settings
                // view was closed.
                return browseInstantSharingLocationOneDriveCommand ?? (browseInstantSharingLocationOneDriveCommand = new CommandHandler(() => ExecuteBrowseInstantSharingLocationOneDriveCommand(), () => { return IsInstantSharingEnabledOneDrive; }));
            }
        }

        /// <summary>
        /// The <see cref="BrowseInstantSharingLocationOneDriveCommand" /> command destination.
        /// </summary>
        private void ExecuteBrowseInstantSharingLocationOneDriveCommand()
        {
            // what to do if OneDrive not available
            if (string.IsNullOrEmpty(InstantSharingLocationOneDrive))
            {
                MessageDialog.Show(Resources.Message_OneDriveNotAvailable);
                return;
            }

            // The dialog title carries the service name. A result that is not an existing
            // directory is ignored without a message, unlike BrowseFolder, which shows an error.
            CommonOpenFileDialog dlg = new CommonOpenFileDialog { Title ="OneDrive - " + Resources.Text_SelectFolder, IsFolderPicker = true, InitialDirectory = PathHelper.GetDirectoryOrDefault(InstantSharingLocationOneDrive) };
            if (CommonDialogHelper.ShowDialog(dlg) == CommonFileDialogResult.Ok)
            {
                // update
                if (Directory.Exists(dlg.FileName))
                {
                    InstantSharingLocationOneDrive = dlg.FileName;
                }
            }
        }




        /// <summary>
        /// Gets the ExploreInstantSharingLocationOneDriveCommand.
        /// </summary>
        public ICommand ExploreInstantSharingLocationOneDriveCommand
        {
            get
            {
                // Enabled only while OneDrive sharing is on.
                return exploreInstantSharingLocationOneDriveCommand ?? (exploreInstantSharingLocationOneDriveCommand = new CommandHandler(() => ExecuteExploreInstantSharingLocationOneDriveCommand(), () => { return IsInstantSharingEnabledOneDrive; }));
            }
        }

        /// <summary>
        /// The <see cref="ExploreInstantSharingLocationOneDriveCommand" /> command destination.
        /// </summary>
        private void ExecuteExploreInstantSharingLocationOneDriveCommand()
        {
            // what to do if OneDrive not available
            if (string.IsNullOrEmpty(InstantSharingLocationOneDrive))
            {
                MessageDialog.Show(Resources.Message_OneDriveNotAvailable);
                return;
            }

            // Reached only with a non-empty location; the path is handed to the shell through
            // Process.Start.
            Process.Start(InstantSharingLocationOneDrive);
        }




        /// <summary>
        /// Gets the BrowseInstantSharingLocationGoogleDriveCommand.
        /// </summary>
        public ICommand BrowseInstantSharingLocationGoogleDriveCommand
        {
            get
            {
                // Enabled only while Google Drive sharing is on.
                return browseInstantSharingLocationGoogleDriveCommand ?? (browseInstantSharingLocationGoogleDriveCommand = new CommandHandler(() => ExecuteBrowseInstantSharingLocationGoogleDriveCommand(), () => { return IsInstantSharingEnabledGoogleDrive; }));
            }
        }

        /// <summary>
        /// The <see cref="BrowseInstantSharingLocationGoogleDriveCommand" /> command destination.
        /// </summary>
        private void ExecuteBrowseInstantSharingLocationGoogleDriveCommand()
        {
            // what to do if GoogleDrive not available
            if (string.IsNullOrEmpty(InstantSharingLocationGoogleDrive))
            {
                MessageDialog.Show(Resources.Message_GoogleDriveNotAvailable);
                return;
            }

            // Same pattern as the OneDrive browse: service name in the title, and only an existing
            // directory is taken over.
            CommonOpenFileDialog dlg = new CommonOpenFileDialog { Title ="GoogleDrive - " + Resources.Text_SelectFolder, IsFolderPicker = true, InitialDirectory = PathHelper.GetDirectoryOrDefault(InstantSharingLocationGoogleDrive) };
            if (CommonDialogHelper.ShowDialog(dlg) == CommonFileDialogResult.Ok)
            {
                // update
                if (Directory.Exists(dlg.FileName))
                {
                    InstantSharingLocationGoogleDrive = dlg.FileName;
                }
            }
        }




        /// <summary>
        /// Gets the ExploreInstantSharingLocationGoogleDriveCommand.
        /// </summary>
        public ICommand ExploreInstantSharingLocationGoogleDriveCommand
        {
            get
            {
                // Enabled only while Google Drive sharing is on.
                return exploreInstantSharingLocationGoogleDriveCommand ?? (exploreInstantSharingLocationGoogleDriveCommand = new CommandHandler(() => ExecuteExploreInstantSharingLocationGoogleDriveCommand(), () => { return IsInstantSharingEnabledGoogleDrive; }));
            }
        }

        /// <summary>
        /// The <see cref="ExploreInstantSharingLocationGoogleDriveCommand" /> command destination.
        /// </summary>
        private void ExecuteExploreInstantSharingLocationGoogleDriveCommand()
        {
            // what to do if GoogleDrive not available
            if (string.IsNullOrEmpty(InstantSharingLocationGoogleDrive))
            {
                MessageDialog.Show(Resources.Message_GoogleDriveNotAvailable);
                return;
            }

            Process.Start(InstantSharingLocationGoogleDrive);
        }




        /// <summary>
        /// Gets the BrowseInstantSharingLocationICloudDriveCommand.
        /// </summary>
        public ICommand BrowseInstantSharingLocationICloudDriveCommand
        {
            get
            {
                // Enabled only while iCloud Drive sharing is on.
                return browseInstantSharingLocationICloudDriveCommand ?? (browseInstantSharingLocationICloudDriveCommand = new CommandHandler(() => ExecuteBrowseInstantSharingLocationICloudDriveCommand(), () => { return IsInstantSharingEnabledICloudDrive; }));
            }
        }

        /// <summary>
        /// The <see cref="BrowseInstantSharingLocationICloudDriveCommand" /> command destination.
        /// </summary>
        private void ExecuteBrowseInstantSharingLocationICloudDriveCommand()
        {
            // what to do if ICloudDrive not available
            if (string.IsNullOrEmpty(InstantSharingLocationICloudDrive))
            {
                MessageDialog.Show(Resources.Message_ICloudDriveNotAvailable);
                return;
            }

            // Same pattern as the OneDrive browse: service name in the title, and only an existing
            // directory is taken over.
            CommonOpenFileDialog dlg = new CommonOpenFileDialog { Title ="iCloud Drive - " + Resources.Text_SelectFolder, IsFolderPicker = true, InitialDirectory = PathHelper.GetDirectoryOrDefault(InstantSharingLocationICloudDrive) };
            if (CommonDialogHelper.ShowDialog(dlg) == CommonFileDialogResult.Ok)
            {
                // update
                if (Directory.Exists(dlg.FileName))
                {
                    InstantSharingLocationICloudDrive = dlg.FileName;
                }
            }
        }




        /// <summary>
        /// Gets the ExploreInstantSharingLocationICloudDriveCommand.
        /// </summary>
        public ICommand ExploreInstantSharingLocationICloudDriveCommand
        {
            get
            {
                // Enabled only while iCloud Drive sharing is on.
                return exploreInstantSharingLocationICloudDriveCommand ?? (exploreInstantSharingLocationICloudDriveCommand = new CommandHandler(() => ExecuteExploreInstantSharingLocationICloudDriveCommand(), () => { return IsInstantSharingEnabledICloudDrive; }));
            }
        }

        /// <summary>
        /// The <see cref="ExploreInstantSharingLocationICloudDriveCommand" /> command destination.
        /// </summary>
        private void ExecuteExploreInstantSharingLocationICloudDriveCommand()
        {
            // what to do if ICloudDrive not available
            if (string.IsNullOrEmpty(InstantSharingLocationICloudDrive))
            {
                MessageDialog.Show(Resources.Message_ICloudDriveNotAvailable);
                return;
            }

            Process.Start(InstantSharingLocationICloudDrive);
        }




        /// <summary>
        /// Gets the BrowseSynchronizeAllDirectoryCommand.
        /// </summary>
        public ICommand BrowseSynchronizeAllDirectoryCommand
        {
            get
            {
                // Enabled only while synchronisation is on. Unlike the cloud variants there is no
                // message for an empty directory; PathHelper.GetDirectoryOrDefault receives
                // SynchronizeAllDirectory as it is.
                return browseSynchronizeAllDirectoryCommand ?? (browseSynchronizeAllDirectoryCommand = new CommandHandler(() => ExecuteBrowseSynchronizeAllDirectoryCommand(), () => { return IsSynchronizeAllEnabled; }));
            }
        }

        /// <summary>
        /// The <see cref="BrowseSynchronizeAllDirectoryCommand" /> command destination.
        /// </summary>
        private void ExecuteBrowseSynchronizeAllDirectoryCommand()
        {
            // Only an existing directory replaces the stored one; cancelling or choosing anything
            // else keeps it.
            CommonOpenFileDialog dlg = new CommonOpenFileDialog { Title = Resources.Text_SelectFolder, IsFolderPicker = true, InitialDirectory = PathHelper.GetDirectoryOrDefault(SynchronizeAllDirectory) };
            if (CommonDialogHelper.ShowDialog(dlg) == CommonFileDialogResult.Ok)
            {
                // update
                if (Directory.Exists(dlg.FileName))
                {
                    SynchronizeAllDirectory = dlg.FileName;
                }
            }
        }




        /// <summary>
        /// Gets the BrowseElevationDataDirectoryCommand.
        /// </summary>
        public ICommand BrowseElevationDataDirectoryCommand
        {
            get
            {
                // Can execute at any time; the handler opens the data folder when the file exists
                // and offers the download otherwise.
                return browseElevationDataDirectoryCommand ?? (browseElevationDataDirectoryCommand = new CommandHandler(() => ExecuteBrowseElevationDataDirectoryCommand(), () => { return true; }));
            }
        }

        /// <summary>
        /// The <see cref="BrowseElevationDataDirectoryCommand" /> command destination.
        /// </summary>
        private void ExecuteBrowseElevationDataDirectoryCommand()
        {
            // Existiert dort eine Datei?
            if (File.Exists(ElevationDataConfiguration.ElevationDataFilePath))
            {
                // When the file exists, the folder that contains it is opened.
                Process.Start(Path.GetDirectoryName(ElevationDataConfiguration.ElevationDataFilePath));
            }
            else
            {
                // The returned Task is not awaited, so this handler returns at once;
                // DownloadElevationDataAsync catches and reports its own errors.
                DownloadElevationDataAsync();
            }
        }

        /// <summary>
        /// if detailled heights are not available yet, this will run the download
        /// </summary>
        /// <returns></returns>
        public async Task DownloadElevationDataAsync()
        {
            // Returns without asking when ElevationDataConfiguration.IsElevationDataValid is true,
            // so calling it again after a successful download does nothing.
            try
            {
                // check for presence of local heightdata
                if (!ElevationDataConfiguration.IsElevationDataValid)
                {
                    // Wait for the opening progressbar - otherwise the progressbar might bestuck
                    if (ProgressInfoManager.Current.IsOpen)
                    {
                        // If a progress display is already open, the method waits for it to close
                        // before asking, with a 30-second limit passed to
                        // TaskHelper.WaitUntilAsync.
                        await TaskHelper.WaitUntilAsync(() =>
                        {
                            return (!ProgressInfoManager.Current.IsOpen);
                        }, TimeSpan.FromSeconds(30));
                    }

                    // ask the user for the download
                    string message = Resources.Text_DownloadTheElevationDataFileNow;
                    // Only OK starts the download; Cancel leaves the data missing, and the
                    // question comes back the next time this runs while the data is still invalid.
                    var result = MessageBox.Show(MainViewModel.Parent, message, Resources.Text_DownloadMissingData, MessageBoxButton.OKCancel);
                    if (result == MessageBoxResult.OK)
                    {
                        // download the required heightdata from azure-Blockblob-Storage
                        AzureStorageHelper.DownloadElevationDataFromAzureStorage(MainViewModel.Parent, ElevationDataConfiguration.DownloadURL);

                        // update
                        OnPropertyChanged(nameof(ElevationDataFilename));
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are shown with the download error text in front of the message and
                // written to the trace with the full exception.
                MessageBoxEx.Show(MainViewModel.Parent, Resources.Error_FailedToDownloadElevationData + ": " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                Trace.WriteLine(string.Format("DownloadElevationData failed: {0}", ex), "Error");
            }
        }




        /// <summary>
        /// Gets the BrowseSurfaceDataDirectoryCommand.
        /// </summary>
        public ICommand BrowseSurfaceDataDirectoryCommand
        {
            get
            {
                // Can execute at any time.
                return browseSurfaceDataDirectoryCommand ?? (browseSurfaceDataDirectoryCommand = new CommandHandler(() => ExecuteBrowseSurfaceDataDirectoryCommand(), () => { return true; }));
            }
        }

        /// <summary>
        /// The <see cref="BrowseSurfaceDataDirectoryCommand" /> command destination.
        /// </summary>
        private void ExecuteBrowseSurfaceDataDirectoryCommand()
        {
            // Ordner öffnen
            Process.Start(PathHelper.GetSurfaceDataFolder());
        }




        /// <summary>
        /// Gets the ResetOneDriveFolderCommand.
        /// </summary>
        public ICommand ResetOneDriveFolderCommand
        {
            get
            {
                // Can execute at any time, even while OneDrive sharing is off.
                return resetOneDriveFolderCommand ?? (resetOneDriveFolderCommand = new CommandHandler(() => ExecuteResetOneDriveFolderCommand(), () => { return true; }));
            }
        }

        /// <summary>
        /// The <see cref="ResetOneDriveFolderCommand" /> command destination.
        /// </summary>
        private void ExecuteResetOneDriveFolderCommand()
        {
            // The location is cleared before the flag, so when the flag change reaches
            // OnPropertyChanged the OneDrive branch does no folder detection, since sharing is now
            // off.
            InstantSharingLocationOneDrive = null;
            IsInstantSharingEnabledOneDrive = false;

            // Also clears the stored OneDrive root directory, which the Google Drive and iCloud
            // Drive resets have no counterpart for.
            Settings.Default.OneDriveRootDirectory = null;
        }




        /// <summary>
        /// Gets the ResetGoogleDriveFolderCommand.
        /// </summary>
        public ICommand ResetGoogleDriveFolderCommand
        {
            get
            {
                return resetGoogleDriveFolderCommand ?? (resetGoogleDriveFolderCommand = new CommandHandler(() => ExecuteResetGoogleDriveFolderCommand(), () => { return true; }));
            }
        }

        /// <summary>
        /// The <see cref="ResetGoogleDriveFolderCommand" /> command destination.
        /// </summary>
        private void ExecuteResetGoogleDriveFolderCommand()
        {
            // With the location already null and sharing then switched off, the Google Drive
            // branch in OnPropertyChanged does not detect a new folder.
            InstantSharingLocationGoogleDrive = null;
            IsInstantSharingEnabledGoogleDrive = false;
        }




        /// <summary>
        /// Gets the ResetICloudDriveFolderCommand.
        /// </summary>
        public ICommand ResetICloudDriveFolderCommand
        {
            get
            {
                return resetICloudDriveFolderCommand ?? (resetICloudDriveFolderCommand = new CommandHandler(() => ExecuteResetICloudDriveFolderCommand(), () => { return true; }));
            }
        }

        /// <summary>
        /// The <see cref="ResetICloudDriveFolderCommand" /> command destination.
        /// </summary>
        private void ExecuteResetICloudDriveFolderCommand()
        {
            // With sharing switched off after the location is cleared, the iCloud Drive branch in
            // OnPropertyChanged leaves the location empty.
            InstantSharingLocationICloudDrive = null;
            IsInstantSharingEnabledICloudDrive = false;
        }




        /// <summary>
        /// Gets the ResetSynchronizeAllDirectoryCommand.
        /// </summary>
        public ICommand ResetSynchronizeAllDirectoryCommand
        {
            get
            {
                return resetSynchronizeAllDirectiryCommand ?? (resetSynchronizeAllDirectiryCommand = new CommandHandler(() => ExecuteResetSynchronizeAllDirectoryCommand(), () => { return true; }));
            }
        }

        /// <summary>
        /// The <see cref="ResetSynchronizeAllDirectoryCommand" /> command destination.
        /// </summary>
        private void ExecuteResetSynchronizeAllDirectoryCommand()
        {
            // Order matters: once sync is off, OnPropertyChanged does not suggest the default
            // folder again, so the cleared directory stays empty.
            SynchronizeAllDirectory = null;
            IsSynchronizeAllEnabled = false;
        }

        #endregion



        #region --- License ---

        /// <summary>
        /// Gets the ManageLicenseCommand.
        /// </summary>
        public ICommand ManageLicenseCommand
        {
            get
            {
                return manageLicenseCommand ?? (manageLicenseCommand = new CommandHandler(() => ExecuteManageLicenseCommand(), () => { return true; }));
            }
        }

        /// <summary>
        /// The <see cref="ManageLicenseCommand" /> command destination.
        /// </summary>
        private void ExecuteManageLicenseCommand()
        {
            // Forwards to the internal method so other code in the assembly can start license
            // management without going through the command.
            ExecuteManageLicenseInternal();
        }

        /// <summary>
        /// Async void: the caller gets control back at the first await. The current key from
        /// LicenseKey is passed along with View.
        /// </summary>
        internal async void ExecuteManageLicenseInternal()
        {
            await LicenseManager.Current.ManageLicenseCore(View, LicenseKey);
        }
        #endregion




        #region --- Database ---

        /// <summary>
        /// Gets the BrowseDatabaseCommand.
        /// </summary>
        public ICommand BrowseDatabaseCommand
        {
            get
            {
                // Can execute at any time; under SQLite the handler itself returns early.
                return browseDatabaseCommand ?? (browseDatabaseCommand = new CommandHandler(() => ExecuteBrowseDatabaseCommand(), () => { return true; }));
            }
        }

        /// <summary>
        /// The <see cref="BrowseDatabaseCommand" /> command destination.
        /// Verbindung zu einer anderen SQL-Server-Datenbank aufbauen.
        /// </summary>
        private void ExecuteBrowseDatabaseCommand()
        {
            try
            {
                // Under SQLite the command only writes a trace line and returns; the rest of the
                // method deals with a LocalDB database file attached through Entity Framework.
                if (SqliteDatabaseHelper.UseSqlite)
                {
                    Trace.WriteLine("ExecuteBrowseDatabaseCommand: unter SQLite ohne Funktion - uebersprungen.", "Info");
                    return;
                }

                // Standard-Pfad ermitteln
                string initFolder = Path.Combine(KnownFolders.GetPath(KnownFolder.Documents), "Dorsatia");
                // With a stored connection string, the start folder is taken from its
                // AttachDbFilename part; without one, the folder under Documents set just above is
                // used.
                if (!string.IsNullOrEmpty(Settings.Default.DatabaseConnectionString))
                {
                    // Pfad aus dem ConnectionString ablesen
                    var initAttachDbFilename = Settings.Default.DatabaseConnectionString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault(p => p.ToLowerInvariant().StartsWith("attachdbfilename="));
                    if (!string.IsNullOrEmpty(initAttachDbFilename))
                    {
                        // The key and the quotes are removed, so
                        // AttachDbFilename='C:\Data\Tracks.mdf' becomes C:\Data\Tracks.mdf and the
                        // dialog starts in C:\Data.
                        initAttachDbFilename = initAttachDbFilename.Replace("AttachDbFilename=", "").Replace("'", "");
                        initFolder = Path.GetDirectoryName(initAttachDbFilename);
                    }
                }

                // Datei auswählen
                var dlg = new CommonOpenFileDialog { Title = Resources.Title_OpenGpxDatabase, Multiselect = false, IsFolderPicker = false, InitialDirectory = PathHelper.GetDirectoryOrDefault(initFolder) };
                if (CommonDialogHelper.ShowDialog(dlg) == CommonFileDialogResult.Ok)
                {
                    // Den Connectionstring muss ich selber zusammenbauen, weil Settings.Default.DatabaseConnectionString dafür ungeeignet ist
                    string errorMessage = string.Empty;
                    bool isDatabaseValid = false;
                    // A new LocalDB connection string attaches the chosen file, with its name
                    // placed between single quotes; it is tried first and stored only in the cases
                    // below.
                    string connectionString = "data source=(LocalDb)\\MSSQLLocalDB;AttachDbFilename='" + dlg.FileName + "';Database=DorsaTia.GpxDataModel;integrated security=True;MultipleActiveResultSets=True;App=EntityFramework";
                    try
                    {
                        using (var db = new GpxDataModel(connectionString))
                        {
                            // A false result or an exception both leave isDatabaseValid false and
                            // lead to the failure branch after the try.
                            isDatabaseValid = db.Database.Exists();
                            if (isDatabaseValid)
                            {
                                // On Yes the string is stored, the settings are saved at once with
                                // Settings.Default.Save, and the application restarts through
                                // Windows Forms' Application.Restart before WPF shuts down this
                                // instance.
                                if (MessageBox.Show(Resources.Message_DatabaseConnectionValid, Resources.Text_Information, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                {
                                    DatabaseConnectionString = connectionString;
                                    Settings.Default.Save();
                                    System.Windows.Forms.Application.Restart();
                                    Application.Current.Shutdown();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception text is kept for the user message, and both the attempted
                        // connection string and the full exception are traced.
                        errorMessage = ex.Message;
                        Trace.WriteLine("Failed to open database: ConnectionString: " + connectionString, "Error");
                        Trace.WriteLine(string.Format("Failed to open database: Error: {0}", ex), "Error");
                    }

                    // Irgendwo gab es ein Problem
                    if (!isDatabaseValid)
                    {
                        // Any failure resets the stored connection string to null; the message
                        // gets the exception text appended when there was one, otherwise nothing
                        // after the base text.
                        DatabaseConnectionString = null;
                        MessageDialog.Show(Resources.Error_FailedToOpenDatabase + " " + errorMessage);
                    }
                    else
                    {
                        // Reached when the database exists but the restart was declined; the
                        // string is still stored, to be used from the next start on.
                        DatabaseConnectionString = connectionString;
                        Trace.WriteLine("Database connected successfully: " + connectionString, "Info");
                    }
                }
            }
            catch (Exception ex)
            {
                // Outer failures, such as one in the file dialog, also reset the stored connection
                // string to null.
                DatabaseConnectionString = null;
                MessageDialog.Show(ex.Message);
                Trace.WriteLine(string.Format("ExecuteBrowseDatabaseCommand failed: {0}", ex), "Error");
            }
        }




        /// <summary>
        /// Gets the ExportAllDatabaseItemsCommand.
        /// </summary>
        public ICommand ExportAllDatabaseItemsCommand
        {
            get
            {
                // Export and import only send request messages; the work is done by whichever view
                // model handles them.
                return exportAllDatabaseItemsCommand ?? (exportAllDatabaseItemsCommand = new CommandHandler(() => ExecuteExportAllDatabaseItemsCommand(), () => { return true; }));
            }
        }

        /// <summary>
        /// The <see cref="ExportAllDatabaseItemsCommand" /> command destination.
        /// </summary>
        private void ExecuteExportAllDatabaseItemsCommand()
        {
            // Send to modelview
            Messenger.Default.Send(new ExportAllDatabaseItemsRequestMessage());
        }




        /// <summary>
        /// Gets the ImportDatabaseItemsCommand.
        /// </summary>
        public ICommand ImportDatabaseItemsCommand
        {
            get
            {
                return importDatabaseItemsCommand ?? (importDatabaseItemsCommand = new CommandHandler(() => ExecuteImportDatabaseItemsCommand(), () => { return true; }));
            }
        }

        /// <summary>
        /// The <see cref="ImportDatabaseItemsCommand" /> command destination.
        /// </summary>
        private void ExecuteImportDatabaseItemsCommand()
        {
            // Send to modelview
            Messenger.Default.Send(new ImportDatabaseItemsRequestMessage());
        }




        /// <summary>
        /// Gets the CleanupHashTagsCommand.
        /// </summary>
        public ICommand CleanupHashTagsCommand
        {
            get
            {
                // Can execute at any time; the handler asks before changing anything.
                return cleanupHashTagsCommand ?? (cleanupHashTagsCommand = new CommandHandler(() => ExecuteCleanupHashTagsCommand(), () => { return true; }));
            }
        }

        /// <summary>
        /// The <see cref="CleanupHashTagsCommand" /> command destination.
        /// </summary>
        private void ExecuteCleanupHashTagsCommand()
        {
            try
            {
                // Sicherheitsabfrage
                var result = MessageBox.Show(Resources.Question_DeleteHashTagsProceed, Resources.Text_Question, MessageBoxButton.YesNo, MessageBoxImage.Question);
                // Any answer other than Yes cancels before any data is touched.
                if (result != MessageBoxResult.Yes)
                {
                    return;
                }

                // HashTag aus allen Tracks löschen
                MainViewModel.Tracks.ToList().ForEach(t => t.HashTags = null);

                // HashTag aus allen Routen löschen
                MainViewModel.Routes.ToList().ForEach(t => t.HashTags = null);

                // Filterlist löschen
                MainViewModel.HashTagFilterItems.Clear();
                // The filter list and the active filter are cleared in memory, and HasHashTags is
                // announced on MainViewModel so its bindings update.
                MainViewModel.HashTagFilter = null;
                MainViewModel.OnPropertyChanged(nameof(MainViewModel.HasHashTags));


                // HashTag aus allen POI löschen
                MainViewModel.POIs.ToList().ForEach(t => t.HashTags = null);

                // HashTag aus allen Pushpins
                var tmpPins = MainViewModel.Map.Children.OfType<Pushpin>().ToList();
                // Pushpins on the map carry their own PoiViewModel instances, so their tags are
                // cleared separately from MainViewModel.POIs.
                if (tmpPins.Any())
                {
                    foreach (var tmpPin in tmpPins)
                    {
                        if (tmpPin.DataContext is PoiViewModel viewmodel)
                        {
                            viewmodel.HashTags = null;
                        }
                    }
                }


                // Änderungen in DB sichern - Tracks
                foreach (var item in MainViewModel.DB.Tracks.ToList())
                {
                    // Database rows are changed after the in-memory objects. Each of the three
                    // tables is saved on its own, so a failure in a later save leaves the earlier
                    // saves committed.
                    item.HashTags = null;
                }
                MainViewModel.DB.SaveChanges();

                // Änderungen in DB sichern - Routen
                foreach (var item in MainViewModel.DB.Routes.ToList())
                {
                    item.HashTags = null;
                }
                MainViewModel.DB.SaveChanges();

                // Änderungen in DB sichern - POI
                foreach (var item in MainViewModel.DB.POIs.ToList())
                {
                    item.HashTags = null;
                }
                MainViewModel.DB.SaveChanges();

                // Update DatabaseView
                Messenger.Default.Send(new RefreshDatabaseViewMessage());

                // Info
                MessageDialog.Show(MainViewModel.Parent, Resources.Text_CleaningUpHashtagsFinished);
            }
            catch (Exception ex)
            {
                // Fehlermeldung - danach programm schliessen
                MessageDialog.Show(MainViewModel.Parent, "Cleaning up the #hashtags failed. The appplication must be reopened.");
                // On any failure the user is told to reopen the application, the error is traced,
                // and a new instance is started before this one shuts down.
                Trace.WriteLine(string.Format("ExecuteCleanupHashTagsCommand failed: {0}", ex), "Error");

                // App neu starten
                Process.Start(Application.ResourceAssembly.Location);
                Application.Current.Shutdown();
            }
        }




        /// <summary>
        /// Gets the CleanupDatabaseCommand.
        /// </summary>
        public ICommand CleanupDatabaseCommand
        {
            get
            {
                // Can execute at any time; the handler asks before changing anything.
                return cleanupDatabaseCommand ?? (cleanupDatabaseCommand = new CommandHandler(() => ExecuteCleanupDatabaseCommand(), () => { return true; }));
            }
        }

        /// <summary>
        /// The <see cref="CleanupDatabaseCommand" /> command destination.
        /// </summary>
        private void ExecuteCleanupDatabaseCommand()
        {
            try
            {
                // Sicherheitsabfrage
                var result = MessageBox.Show(Resources.Warning_CreateDatabaseDataWillGetLost, Resources.Text_Question, MessageBoxButton.YesNo, MessageBoxImage.Question);
                // Requires an explicit Yes to a warning that data will be lost.
                if (result != MessageBoxResult.Yes)
                {
                    return;
                }

                // GpxDataModel.CleanupDatabase works on MainViewModel.DB; afterwards the database
                // view is told to refresh and success is reported.
                GpxDataModel.CleanupDatabase(MainViewModel.DB);
                Messenger.Default.Send(new RefreshDatabaseViewMessage());
                MessageDialog.Show(MainViewModel.Parent, Resources.Text_NewDatabaseCreatedSuccessfully);
            }
            catch (Exception ex)
            {
                // Fehlermeldung - danach programm schliessen
                MessageDialog.Show(MainViewModel.Parent, "Cleaning up the database failed. The appplication must be reopened.");
                // Uses the same restart-on-failure path as the hashtag cleanup.
                Trace.WriteLine(string.Format("ExecuteBrowseDatabaseCommand failed: {0}", ex), "Error");

                // App neu starten
                Process.Start(Application.ResourceAssembly.Location);
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Gets the CreateBackupCommand.
        /// </summary>
        public ICommand CreateBackupCommand
        {
            get
            {
                // Backup, restore and the database viewer can execute only while SQLite is in use.
                // The async lambda awaits the Task, so errors reach the handler's catch.
                return createBackupCommand ?? (createBackupCommand = new CommandHandler(async () => await ExecuteCreateBackupCommandAsync(), () => { return SqliteDatabaseHelper.UseSqlite; }));
            }
        }

        /// <summary>
        /// Eine Sicherung der ausgewählten Bestandteile in eine Datei schreiben.
        /// </summary>
        private async Task ExecuteCreateBackupCommandAsync()
        {
            try
            {
                // Without an initialized database there is nothing to back up, so a hint is shown
                // instead.
                if (!SqliteDatabaseHelper.IsDatabaseInitialized)
                {
                    MessageBox.Show(Resources.Message_BackupNoDatabase, Resources.Text_Hint, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // Aktuellen Zustand noch einmal sichern, damit die Sicherung vollstaendig ist
                SettingsSaver.Flush();
                // Together with the flush above, these writes put the current session's settings
                // and last loaded tracks and routes on disk before TdbBackupWriter.Inspect reads
                // them, so the backup includes them.
                MainViewModel.TrySaveLastSettings();
                Settings.Default.Save();
                LastLoadedManager.SaveLastLoadedTracksAndRoutes(MainViewModel);

                // Auswahl der Bestandteile
                var model = BackupOptionsDialogViewModel.ForBackup(TdbBackupWriter.Inspect());
                // The options dialog is filled from Inspect's result; anything other than a true
                // dialog result ends the command without writing a file.
                var dialog = new BackupOptionsDialog { Owner = MainViewModel.Parent, DataContext = model };
                if (dialog.ShowDialog() != true)
                {
                    return;
                }

                // Speicherort waehlen
                var dlg = new SaveFileDialog
                {
                    Title = Resources.Title_CreateBackup,
                    Filter = Resources.Filter_BackupTdb,
                    DefaultExt = "tdb",
                    FileName = $"DorsaTia-{DateTime.Now:yyyy-MM-dd}.tdb",
                    CheckPathExists = true,
                    OverwritePrompt = true,
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                };
                // The suggested name follows DorsaTia-yyyy-MM-dd.tdb with the current date,
                // starting in the personal documents folder; an existing file needs the overwrite
                // confirmation.
                if (CommonDialogHelper.ShowDialog(dlg) != true)
                {
                    return;
                }

                // Database components are filtered out, so only the optional components chosen in
                // the dialog go into the set passed to TdbBackupWriter.Create.
                var optional = new HashSet<TdbComponent>(model.SelectedComponents.Where(c => !TdbRestoreRunner.IsDatabaseComponent(c)));
                // Create runs inside ProgressDialogHelper.RunAsync with a progress callback; the
                // manifest it returns lists what was written.
                var manifest = await ProgressDialogHelper.RunAsync(MainViewModel.Parent, Resources.Title_BackupInProgress, Resources.Text_BackupPleaseWait, progress => TdbBackupWriter.Create(dlg.FileName, optional, progress));

                // The size is read from the finished file and formatted by TdbFormat.Bytes; each
                // manifest component becomes one "title: detail" line in the success message.
                string size = TdbFormat.Bytes(new FileInfo(dlg.FileName).Length);
                string parts = string.Join(Environment.NewLine, manifest.Components.Select(c => TdbTexts.ComponentTitle(c.Component) + ": " + TdbTexts.ComponentDetail(c)));
                MessageBox.Show(string.Format(Resources.Message_BackupCreated, dlg.FileName, size, parts), Resources.Text_Success, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Any failure, including one while writing, is traced with the full exception and
                // shown with its message.
                Trace.WriteLine(string.Format("ExecuteCreateBackupCommand failed: {0}", ex), "Error");
                MessageBox.Show(string.Format(Resources.Message_BackupFailed, ex.Message), Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Gets the RestoreBackupCommand.
        /// </summary>
        public ICommand RestoreBackupCommand
        {
            get
            {
                // Enabled only while SQLite is in use, like the backup command.
                return restoreBackupCommand ?? (restoreBackupCommand = new CommandHandler(() => ExecuteRestoreBackupCommand(), () => { return SqliteDatabaseHelper.UseSqlite; }));
            }
        }

        /// <summary>
        /// Eine Sicherung einspielen.
        /// </summary>
        private void ExecuteRestoreBackupCommand()
        {
            try
            {
                var dlg = new Microsoft.Win32.OpenFileDialog
                {
                    Title = Resources.Title_RestoreBackup,
                    Filter = Resources.Filter_BackupTdb,
                    DefaultExt = "tdb",
                    CheckFileExists = true,
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                };
                // Cancelling the file dialog ends the command quietly.
                if (CommonDialogHelper.ShowDialog(dlg) != true)
                {
                    return;
                }

                // Vorab die Datei lesen, damit nur belegte Bestandteile angeboten werden
                TdbManifest manifest;
                try
                {
                    // The manifest is read first so the options dialog can offer only what the
                    // file contains; an unreadable file is traced, reported and ends the command.
                    manifest = TdbRestoreRunner.ReadManifest(dlg.FileName);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("ExecuteRestoreBackupCommand: Sicherung unlesbar: {0}", ex), "Error");
                    MessageBox.Show(string.Format(Resources.Message_BackupFileInvalid, ex.Message), Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // The dialog is built for restoring from this manifest and file name; anything
                // other than a true result cancels.
                var model = BackupOptionsDialogViewModel.ForRestore(manifest, dlg.FileName);
                var dialog = new BackupOptionsDialog { Owner = MainViewModel.Parent, DataContext = model };
                if (dialog.ShowDialog() != true)
                {
                    return;
                }

                // An empty selection ends without asking or restoring anything.
                var components = model.SelectedComponents.ToList();
                if (!components.Any())
                {
                    return;
                }

                // The confirmation lists the titles of the chosen components separated by commas
                // and uses a warning icon.
                string parts = string.Join(", ", components.Select(TdbTexts.ComponentTitle));
                if (MessageBox.Show(string.Format(Resources.Question_RestoreConfirm, parts), Resources.Text_Question, MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                {
                    return;
                }

                // TdbRestoreRunner schedules the restore and restarts the application; this method
                // does not copy any data itself.
                TdbRestoreRunner.ScheduleAndRestart(dlg.FileName, components);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("ExecuteRestoreBackupCommand failed: {0}", ex), "Error");
                MessageBox.Show(string.Format(Resources.Message_RestoreFailed, ex.Message, "-"), Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Gets the OpenDatabaseViewerCommand.
        /// </summary>
        public ICommand OpenDatabaseViewerCommand
        {
            get
            {
                // Enabled only while SQLite is in use.
                return openDatabaseViewerCommand ?? (openDatabaseViewerCommand = new CommandHandler(() => ExecuteOpenDatabaseViewerCommand(), () => { return SqliteDatabaseHelper.UseSqlite; }));
            }
        }

        /// <summary>
        /// The <see cref="OpenDatabaseViewerCommand" /> command destination.
        /// </summary>
        private void ExecuteOpenDatabaseViewerCommand()
        {
            try
            {
                // Only one viewer exists at a time: an open, loaded window is brought to the front
                // instead of opening another.
                if (databaseViewerView is { IsLoaded: true })
                {
                    databaseViewerView.Activate();
                    return;
                }

                databaseViewerView = new DatabaseViewerView { Owner = MainViewModel.Parent };
                databaseViewerView.DataContext = new DatabaseViewerViewModel { View = databaseViewerView };
                // Clearing the field on Closed lets the next run create a new window instead of
                // activating a closed one.
                databaseViewerView.Closed += (s, e) => databaseViewerView = null;
                databaseViewerView.Show();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("ExecuteOpenDatabaseViewerCommand failed: {0}", ex), "Error");
                MessageBox.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Gets the ImportParkingPitchesCommand.
        /// </summary>
        public ICommand ImportParkingPitchesCommand
        {
            get
            {
                // Can execute only while MainViewModel.IsWomoEdition is true.
                return importParkingPitchesCommand ?? (importParkingPitchesCommand = new CommandHandler(() => ExecuteImportParkingPitchesCommand(), () => { return MainViewModel.IsWomoEdition; }));
            }
        }

        /// <summary>
        /// The <see cref="ImportParkingPitchesCommand" /> command destination.
        /// </summary>
        private void ExecuteImportParkingPitchesCommand()
        {
            // The import is carried out by Migrations.Configuration with MainViewModel passed in.
            Migrations.Configuration.ImportRVParkingPitches(MainViewModel);
        }




        /// <summary>
        /// Gets the ClearConnectionStringCommand.
        /// </summary>
        public ICommand ClearConnectionStringCommand
        {
            get
            {
                // Can execute at any time.
                return clearConnectionStringCommand ?? (clearConnectionStringCommand = new CommandHandler(() => ExecuteClearConnectionStringCommand(), () => { return true; }));
            }
        }

        /// <summary>
        /// The <see cref="ClearConnectionStringCommand" /> command destination.
        /// </summary>
        private void ExecuteClearConnectionStringCommand()
        {
            try
            {
                // Aktuelle Datenbank schließen
                MainViewModel.CloseDatabase();

                // Standard-ConnectionString schreiben
                DatabaseConnectionString = null;

                // Datenbank prüfen
                GpxDataModel.CheckSupportedVersions();

                // Traces the connection string that MainViewModel.DB reports after the version
                // check, so the log shows which database is connected after the reset.
                Trace.WriteLine("Reset to database standard connection: " + MainViewModel.DB.Database.Connection.ConnectionString, "Info");
            }
            catch (Exception ex)
            {
                // Any failure in closing, resetting or checking is shown with the exception text.
                MessageBoxEx.Show(Resources.Error_AnErrorOccured + " " + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion



        #region --- Trace ---

        /// <summary>
        /// Gets the ReloadTraceCommand.
        /// </summary>
        public ICommand ReloadTraceCommand
        {
            get
            {
                // Can execute at any time.
                return reloadTraceCommand ?? (reloadTraceCommand = new CommandHandler(() => ExecuteReloadTraceCommand(), () => { return true; }));
            }
        }

        /// <summary>
        /// The <see cref="ReloadTraceCommand" /> command destination.
        /// </summary>
        private void ExecuteReloadTraceCommand()
        {
            // Raising the change makes the binding read TraceOutput again, which fetches the
            // listener's current content.
            OnPropertyChanged(nameof(TraceOutput));
        }




        /// <summary>
        /// Gets the OpenTraceCommand.
        /// </summary>
        public ICommand OpenTraceCommand
        {
            get
            {
                return openTraceCommand ?? (openTraceCommand = new CommandHandler(() => ExecuteOpenTraceCommand(), () => { return true; }));
            }
        }

        /// <summary>
        /// The <see cref="OpenTraceCommand" /> command destination.
        /// </summary>
        private void ExecuteOpenTraceCommand()
        {
            try
            {
                // Tracing is paused while Notepad is started and the output re-read, and resumed
                // in finally even after a failure. Process.Start returns once Notepad is launched,
                // so the pause covers only the launch and the refresh.
                CustomTraceListener.Pause();
                Process.Start("notepad.exe", CustomTraceListener.TraceFilename);
                OnPropertyChanged(nameof(TraceOutput));
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(string.Format(Resources.Error_OpenLogfileFailed, ex.Message), Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                CustomTraceListener.Resume();
            }
        }




        /// <summary>
        /// Gets the ClearTraceCommand.
        /// </summary>
        public ICommand ClearTraceCommand
        {
            get
            {
                return clearTraceCommand ?? (clearTraceCommand = new CommandHandler(() => ExecuteClearTraceCommand(), () => { return true; }));
            }
        }

        /// <summary>
        /// The <see cref="ClearTraceCommand" /> command destination.
        /// </summary>
        private void ExecuteClearTraceCommand()
        {
            // Clears the log file and refreshes the shown text; while the view is inactive or
            // tracing is off the refreshed value is null.
            CustomTraceListener.ClearLogfile();
            OnPropertyChanged(nameof(TraceOutput));
        }

        #endregion



        #region --- Routing ---

        /// <summary>
        /// Gets the ToggleAutomaticRouting command.
        /// </summary>
        public ICommand ToggleAutomaticRouting
        {
            get
            {
                // Enabled online, or offline only while routing is on; offline it can therefore
                // switch routing off but not on.
                return toggleAutomaticRouting ?? (toggleAutomaticRouting = new CommandHandler(() => ExecuteToggleAutomaticRouting(), () => { return (!MainViewModel.IsOfflineModeActive || IsAutomaticRoutingEnabled); }));
            }
        }

        /// <summary>
        /// The <see cref="ToggleAutomaticRouting" /> command destination.
        /// </summary>
        private void ExecuteToggleAutomaticRouting()
        {
            // Flipping through the property stores the value and, through OnPropertyChanged,
            // broadcasts AutomaticRoutingChangedMessage; this setter does not request a save.
            IsAutomaticRoutingEnabled = !IsAutomaticRoutingEnabled;
        }




        /// <summary>
        /// Gets the ToggleCustomRoutePointColors command.
        /// </summary>
        public ICommand ToggleCustomRoutePointColors
        {
            get
            {
                return toggleCustomRoutePointColors ?? (toggleCustomRoutePointColors = new CommandHandler(() => ExecuteToggleCustomRoutePointColors(), () => { return true; }));
            }
        }

        /// <summary>
        /// The <see cref="ToggleCustomRoutePointColors" /> command destination.
        /// </summary>
        private void ExecuteToggleCustomRoutePointColors()
        {
            try
            {
                // After the flag flips, every route recomputes its point colors and numbers and
                // the map elements are redrawn; failures are only traced.
                IsCustomRoutePointColorsEnabled = !IsCustomRoutePointColorsEnabled;

                // Farben und Nummern aller Routen aktualisieren
                MainViewModel.Routes.ToList().ForEach(r => r.UpdateRoutePointColorsAndNumbers());
                MainViewModel.RefreshMapElements(true);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("SettingsViewModel.ExecuteToggleCustomRoutePointColors failed: {0}", ex), "Error");
            }
        }

        #endregion



        #region --- Main ---


        /// <summary>
        /// Gets the ShowHomePageCommand.
        /// </summary>
        public ICommand ShowHomePageCommand
        {
            get
            {
                // Disabled while offline, like the other web links in this region.
                return showHomePageCommand ?? (showHomePageCommand = new CommandHandler(() => ExecuteShowHomePageCommand(), () => { return !MainViewModel.IsOfflineModeActive; }));
            }
        }

        /// <summary>
        /// The <see cref="ShowHomePageCommand" /> command destination.
        /// </summary>
        private void ExecuteShowHomePageCommand()
        {
            // show homepage
            Process.Start("http://www.consulting-firm.example");
        }




        /// <summary>
        /// Gets the OpenAuthorProfileCommand.
        /// </summary>
        public ICommand OpenAuthorProfileCommand
        {
            get
            {
                // Disabled while offline.
                return openAuthorProfileCommand ?? (openAuthorProfileCommand = new CommandHandler(() => ExecuteOpenAuthorProfileCommand(), () => { return !MainViewModel.IsOfflineModeActive; }));
            }
        }

        /// <summary>
        /// The <see cref="OpenAuthorProfileCommand" /> command destination.
        /// </summary>
        private void ExecuteOpenAuthorProfileCommand()
        {
            // show homepage
            Process.Start("https://www.author-profile.example");
        }


        /// <summary>
        /// Gets the BuyMeACoffeeCommand.
        /// </summary>
        public ICommand BuyMeACoffeeCommand
        {
            get
            {
                // Disabled while offline; the handler only opens a payment page in the browser.
                return buyMeACoffeeCommand ?? (buyMeACoffeeCommand = new CommandHandler(() => ExecuteBuyMeACoffeeCommand(), () => { return !MainViewModel.IsOfflineModeActive; }));
            }
        }

        /// <summary>
        /// The <see cref="BuyMeACoffeeCommand" /> command destination.
        /// </summary>
        private void ExecuteBuyMeACoffeeCommand()
        {
            // Aufruf einer Bezahl-Seite im Browser
            Process.Start("https://www.buymeacoffee.com/example-author");
        }




        /// <summary>
        /// Gets the DonateWithPayPalCommand.
        /// </summary>
        public ICommand DonateWithPayPalCommand
        {
            get
            {
                // Disabled while offline; the handler only opens a donation page in the browser.
                return donateWithPayPalCommand ?? (donateWithPayPalCommand = new CommandHandler(() => ExecuteDonateWithPayPalCommand(), () => { return !MainViewModel.IsOfflineModeActive; }));
            }
        }

        /// <summary>
        /// The <see cref="DonateWithPayPalCommand" /> command destination.
        /// </summary>
        private void ExecuteDonateWithPayPalCommand()
        {
            // Aufruf einer Bezahl-Seite im Browser
            Process.Start("https://www.paypal.com/donate/?cmd=_s-xclick&hosted_button_id=PAYPAL_BUTTON_ID");
        }




        /// <summary>
        /// Gets the ShowTermsOfUseCommand.
        /// </summary>
        public ICommand ShowTermsOfUseCommand
        {
            get
            {
                // Disabled while offline; the page is shown through HelpManager.
                return showTermsOfUseCommand ?? (showTermsOfUseCommand = new CommandHandler(() => ExecuteShowTermsOfUseCommand(), () => { return !MainViewModel.IsOfflineModeActive; }));
            }
        }

        /// <summary>
        /// The <see cref="ShowTermsOfUseCommand" /> command destination.
        /// </summary>
        private void ExecuteShowTermsOfUseCommand()
        {
            HelpManager.DisplayHelpTopic(@"https://www.tour-planner.example/terms-of-use");
        }




        /// <summary>
        /// Gets the ExportSettingsCommand.
        /// </summary>
        public ICommand ExportSettingsCommand
        {
            get
            {
                // Can execute at any time.
                return exportSettingsCommand ?? (exportSettingsCommand = new CommandHandler(() => ExecuteExportSettingsCommand(), () => { return true; }));
            }
        }

        /// <summary>
        /// The <see cref="ExportSettingsCommand" /> command destination.
        /// </summary>
        private void ExecuteExportSettingsCommand()
        {
            // Export and import of settings are carried out entirely by SettingsHelper with
            // MainViewModel as context.
            SettingsHelper.ExportSetttings(MainViewModel);
        }




        /// <summary>
        /// Gets the ImportSettingsCommand.
        /// </summary>
        public ICommand ImportSettingsCommand
        {
            get
            {
                return importSettingsCommand ?? (importSettingsCommand = new CommandHandler(() => ExecuteImportSettingsCommand(), () => { return true; }));
            }
        }

        /// <summary>
        /// The <see cref="ImportSettingsCommand" /> command destination.
        /// </summary>
        private void ExecuteImportSettingsCommand()
        {
            SettingsHelper.ImportSetttings(MainViewModel);
        }

        #endregion



        #region --- Device commands ---

        /// <summary>
        /// Gets the RemoveKnownDeviceCommand.
        /// </summary>
        public ICommand RemoveKnownDeviceCommand
        {
            get
            {
                // The parameter is cast to USBDeviceDescription; a null parameter passes the cast
                // and reaches RemoveDeviceDescription as null, while any other type throws
                // InvalidCastException.
                return removeKnownDeviceCommand ?? (removeKnownDeviceCommand = new CommandHandler((d) => ExecuteRemoveKnownDeviceCommand((USBDeviceDescription)d), () => { return true; }));
            }
        }

        /// <summary>
        /// The <see cref="RemoveKnownDeviceCommand" /> command destination.
        /// </summary>
        private void ExecuteRemoveKnownDeviceCommand(USBDeviceDescription deviceDescription)
        {
            // Removal from the known devices is done by DeviceManager; the KnownDevices collection
            // shows the change without a notification from here.
            DeviceManager.Current.RemoveDeviceDescription(deviceDescription);
        }




        /// <summary>
        /// Gets the ClearDeviceSettingsCommand.
        /// </summary>
        public ICommand ClearDeviceSettingsCommand
        {
            get
            {
                // Enabled only while automatic device detection is off, read straight from
                // Settings.Default.
                return clearDeviceSettingsCommand ?? (clearDeviceSettingsCommand = new CommandHandler(() => ExecuteClearDeviceSettingsCommand(), () => { return Settings.Default.IsDeviceAutoDetectEnabled == false; }));
            }
        }

        /// <summary>
        /// The <see cref="ClearDeviceSettingsCommand" /> command destination.
        /// </summary>
        private void ExecuteClearDeviceSettingsCommand()
        {
            // Clear current device settings
            SupportedDevice = null;
            // The five device settings are cleared one by one; these setters notify but do not
            // request a save.
            SupportedDeviceGPXFolder = null;
            SupportedDeviceGPXFolderMemoryCard = null;
            SupportedDevicePOIFolder = null;
            SupportedScreenShotFolder = null;

            // remove current device
            CurrentDeviceDescription = null;
        }




        /// <summary>
        /// Gets the AddKnownDeviceCommand.
        /// </summary>
        public ICommand AddKnownDeviceCommand
        {
            get
            {
                // Enabled only while DeviceManager holds a current device id, which
                // ExecuteBrowseGpxFolderCommand sets for an unknown device.
                return addKnownDeviceCommand ?? (addKnownDeviceCommand = new CommandHandler(() => ExecuteAddKnownDeviceCommand(), () => { return DeviceManager.Current.HasCurrentDeviceId; }));
            }
        }

        /// <summary>
        /// The <see cref="AddKnownDeviceCommand" /> command destination.
        /// </summary>
        private async void ExecuteAddKnownDeviceCommand()
        {
            // Declared outside the try so the finally block can hand the device to
            // TryDisconnectDevice; that call receives null when the lookup failed or never ran.
            USBDeviceViewModel device = null;
            try
            {
                if (DeviceManager.Current.HasCurrentDeviceId)
                {
                    // add device manually
                    device = await DeviceManager.Current.GetDeviceByDeviceIdAsync(DeviceManager.Current.CurrentDeviceId, true);
                    // Only a connected device is stored. Its identity data comes from the device,
                    // its folders from the current SupportedDevice settings, with null in the slot
                    // between the GPX and POI folders.
                    if (device is not null && device.IsConnected)
                    {
                        // add manually selected device
                        USBDeviceDescription deviceDescription = new USBDeviceDescription(device.DeviceId, device.SerialNumber, device.Model, device.Manufacturer, device.Description, device.FriendlyName, SupportedDeviceGPXFolder, null, SupportedDevicePOIFolder, SupportedScreenShotFolder);
                        DeviceManager.Current.AddDeviceDescription(deviceDescription);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only traced; the finally block still attempts the disconnect.
                Trace.WriteLine(string.Format("SettingsViewModel.ExecuteAddKnownDeviceCommand failed: {0}", ex), "Error");
            }
            finally
            {
                // safely cleanup
                DeviceManager.Current.TryDisconnectDevice(device);
            }
        }

        #endregion




        #region --- Reset WindowPosition ---

        /// <summary>
        /// Gets the ResetWindowPositionsCommand.
        /// </summary>
        public ICommand ResetWindowPositionsCommand
        {
            get
            {
                // Can execute at any time; the handler asks before clearing.
                return resetWindowPositionsCommand ?? (resetWindowPositionsCommand = new CommandHandler(() => ExecuteResetWindowPositionsCommand(), () => { return true; }));
            }
        }




        /// <summary>
        /// The <see cref="ResetWindowPositionsCommand" /> command destination.
        /// </summary>
        private void ExecuteResetWindowPositionsCommand()
        {
            try
            {
                // Benutzer um Bestätigung bitten
                if (MessageBoxEx.Show(MainViewModel.Parent, Resources.Text_ResetWindowsPositions, Resources.Settings_Question, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                {
                    // OK is required; only the in-memory list of saved window positions is cleared
                    // here.
                    WindowPositionManager.Current.WindowPositions.Clear();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("SettingsViewModel.ResetWindowPositionsCommand failed: {0}", ex), "Error");
            }
        }

        #endregion




        #region --- Regional offers ---

        /// <summary>
        /// Gets the ManageRegionalOffersCommand.
        /// </summary>
        public ICommand ManageRegionalOffersCommand
        {
            get
            {
                // Can execute at any time; the edition check is done inside the handler.
                return manageRegionalOffersCommand ?? (manageRegionalOffersCommand = new CommandHandler(() => ExecuteManageRegionalOffersCommand(), () => { return true; }));
            }
        }




        /// <summary>
        /// The <see cref="ManageRegionalOffersCommand" /> command destination.
        /// </summary>
        private void ExecuteManageRegionalOffersCommand()
        {
            try
            {
                // show GoPro in FreeEdition
                if (LicenseManager.Current.IsFreeEdition && !EditionHelper.ShowGoPro(MainViewModel.GetMainWindow()))
                {
                    return;
                }

                // The free edition must pass EditionHelper.ShowGoPro first. The dialog is modal,
                // owned by the main window, and gets its own view model built on MainViewModel;
                // failures are only traced.
                var dlg = new RegionalOffersView { Owner = MainViewModel.GetMainWindow() };
                var vm = new RegionalOffersViewModel(MainViewModel);
                dlg.DataContext = vm;
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("SettingsViewModel.ExecuteManageRegionalOffersCommand failed: {0}", ex), "Error");
            }
        }

        #endregion




        #region --- License refresh ---

        /// <summary>
        /// Meldet einen geänderten Lizenzschlüssel.
        /// </summary>
        internal void RefreshLicenseKey()
        {
            // Goes through the LicenseKey branch of OnPropertyChanged, which regenerates the info
            // text and day count and re-announces validity.
            OnPropertyChanged(nameof(LicenseKey));
        }




        /// <summary>
        /// Meldet geänderte Lizenzdaten.
        /// </summary>
        internal void RefreshLicenseData()
        {
            // The LicenseKey notification already regenerates the info and refreshes the color, so
            // the two extra notifications re-announce values that were just set.
            OnPropertyChanged(nameof(LicenseKey));
            OnPropertyChanged(nameof(LicenseKeyInfo));
            OnPropertyChanged(nameof(LicenseExpirationColor));
        }

        #endregion

        #region --- Public Methods ---

        /// <summary>
        /// Gets the CurrentVersion
        /// </summary>
        public string CurrentVersion
        {
            get
            {
                // Read from AppVersionHelper on every access; nothing is cached.
                return AppVersionHelper.GetAssemblyVersion();
            }
        }




        /// <summary>
        /// Get/Set the IsSettingsViewActive flag for the ViewModel to create a 
        /// graphical activation flag for the UI.
        /// </summary>
        public bool IsSettingsViewActive
        {
            get { return isSettingsViewActive; }
            // Kept in a field, so it starts false for each new instance. TraceOutput returns text
            // only while this is true, and the cloud sharing checks in OnPropertyChanged depend on
            // it.
            set { SetProperty(ref isSettingsViewActive, value); }
        }




        /// <summary>
        /// Get/Set the IsUserProfileExpanded flag for the ViewModel.
        /// </summary>
        public bool IsUserProfileExpanded
        {
            get { return isUserProfileExpanded; }
            // Kept in a field only, so it is not stored between runs.
            set { SetProperty(ref isUserProfileExpanded, value); }
        }





        /// <summary>
        /// Gets the <see cref="LicenseKey" />.
        /// </summary>
        public string LicenseKey
        {
            get
            {
                // Not stored here: every read asks LicenseManager, so a key changed there shows
                // only after a notification such as RefreshLicenseKey.
                return LicenseManager.Current.GetLicenseKey();
            }
        }




        /// <summary>
        /// Gets the <see cref="IsLicenseKeyValid" />.
        /// </summary>
        public bool IsLicenseKeyValid
        {
            get
            {
                // Validates on every read the key that LicenseManager currently returns.
                return LicenseManager.Current.IsLicenseKeyValid(LicenseManager.Current.GetLicenseKey());
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="Settings.Default.PersonalAzureMapsApiKey" />.
        /// </summary>
        public string PersonalAzureMapsApiKey
        {
            get
            {
                return Settings.Default.PersonalAzureMapsApiKey;
            }
            set
            {
                // Notifies only when the value changes. This key, like the HERE, Google and
                // GraphHopper keys below, is written without a save request, unlike the Cesium
                // token.
                if (Settings.Default.PersonalAzureMapsApiKey != value)
                {
                    Settings.Default.PersonalAzureMapsApiKey = value;
                    OnPropertyChanged(nameof(PersonalAzureMapsApiKey));
                }
            }
        }




        /// <summary>
        /// Gets the <see cref="ElevationDataFilename" />.
        /// </summary>
        public string ElevationDataFilename
        {
            get
            {
                // While the cache is empty, each read checks the disk again; once a path is
                // cached, it is returned without checking whether the file still exists.
                if (string.IsNullOrEmpty(elevationDataFilename) && File.Exists(ElevationDataConfiguration.ElevationDataFilePath))
                {
                    elevationDataFilename = ElevationDataConfiguration.ElevationDataFilePath;
                }
                return elevationDataFilename;
            }
            set
            {
                OnPropertyChanged(nameof(elevationDataFilename));
            }
        }




        /// <summary>
        /// Gets the <see cref="SurfaceDataFolder" />.
        /// </summary>
        public string SurfaceDataFolder
        {
            get
            {
                // Read from PathHelper on every access.
                return PathHelper.GetSurfaceDataFolder();
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="Settings.Default.PersonalHereMapsApiKey" />.
        /// </summary>
        public string PersonalHereMapsApiKey
        {
            get
            {
                return Settings.Default.PersonalHereMapsApiKey;
            }
            set
            {
                if (Settings.Default.PersonalHereMapsApiKey != value)
                {
                    Settings.Default.PersonalHereMapsApiKey = value;
                    OnPropertyChanged(nameof(PersonalHereMapsApiKey));
                }
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="Settings.Default.PersonalGoogleMapsApiKey" />.
        /// </summary>
        public string PersonalGoogleMapsApiKey
        {
            get
            {
                return Settings.Default.PersonalGoogleMapsApiKey;
            }
            set
            {
                if (Settings.Default.PersonalGoogleMapsApiKey != value)
                {
                    Settings.Default.PersonalGoogleMapsApiKey = value;
                    OnPropertyChanged(nameof(PersonalGoogleMapsApiKey));
                }
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="Settings.Default.PersonalGraphHopperMapsApiKey" />.
        /// </summary>
        public string PersonalGraphHopperMapsApiKey
        {
            get
            {
                return Settings.Default.PersonalGraphHopperMapsApiKey;
            }
            set
            {
                if (Settings.Default.PersonalGraphHopperMapsApiKey != value)
                {
                    Settings.Default.PersonalGraphHopperMapsApiKey = value;
                    OnPropertyChanged(nameof(PersonalGraphHopperMapsApiKey));
                }
            }
        }





        /// <summary>
        /// Gets or sets the <see cref="Settings.Default.PersonalCesiumAccessToken" />.
        /// </summary>
        public string PersonalCesiumAccessToken
        {
            get
            {
                return Settings.Default.PersonalCesiumAccessToken;
            }
            set
            {
                if (Settings.Default.PersonalCesiumAccessToken != value)
                {
                    Settings.Default.PersonalCesiumAccessToken = value;
                    // The only personal key or token setter here that also requests a save.
                    SettingsSaver.RequestSave();
                    OnPropertyChanged(nameof(PersonalCesiumAccessToken));
                }
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="LicenseKeyInfo" />.
        /// </summary>
        public string LicenseKeyInfo
        {
            get { return licenseKeyInfo; }
            set { SetProperty(ref licenseKeyInfo, value); }
        }




        /// <summary>
        /// Gets or sets the <see cref="DaysRemaining" />.
        /// </summary>
        public int? DaysRemaining
        {
            get { return daysRemaining; }
            set { SetProperty(ref daysRemaining, value); }
        }




        /// <summary>
        /// Gets or sets the <see cref="LicenseMaxDuration" />.
        /// </summary>
        public int? LicenseMaxDuration
        {
            get { return licenseMaxDuration; }
            set { SetProperty(ref licenseMaxDuration, value); }
        }




        /// <summary>
        /// Gets the <see cref="LicenseExpirationColor" />.
        /// </summary>
        public SolidColorBrush LicenseExpirationColor
        {
            get
            {
                // A lifted comparison: a null DaysRemaining gives false and thus green, 14 gives
                // red and 15 gives green. Each read creates a new brush.
                if (DaysRemaining <= 14)
                {
                    return new SolidColorBrush(Color.FromRgb(200, 0, 0));
                }
                else
                {
                    return new SolidColorBrush(Color.FromRgb(0, 128, 0));
                }
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="IsDeviceAutoDetectEnabled" />.
        /// </summary>
        public bool IsDeviceAutoDetectEnabled
        {
            get
            {
                return Settings.Default.IsDeviceAutoDetectEnabled;
            }
            set
            {
                // No equality check, so every assignment saves and notifies, including the
                // self-assignment in the constructor.
                Settings.Default.IsDeviceAutoDetectEnabled = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(IsDeviceAutoDetectEnabled));
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="InstantSharingLocationOneDrive" />.
        /// </summary>
        public string InstantSharingLocationOneDrive
        {
            get { return Settings.Default.InstantSharingLocationOneDrive; }
            set
            {
                // The path is stored as given; only the browse commands check that a folder
                // exists.
                Settings.Default.InstantSharingLocationOneDrive = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(InstantSharingLocationOneDrive));
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="SynchronizeAllDirectory" />.
        /// </summary>
        public string SynchronizeAllDirectory
        {
            get { return Settings.Default.SynchronizeAllDirectory; }
            set
            {
                // Null is accepted and stored, as ExecuteResetSynchronizeAllDirectoryCommand does.
                Settings.Default.SynchronizeAllDirectory = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(SynchronizeAllDirectory));
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="InstantSharingLocationGoogleDrive" />.
        /// </summary>
        public string InstantSharingLocationGoogleDrive
        {
            get { return Settings.Default.InstantSharingLocationGoogleDrive; }
            set
            {
                Settings.Default.InstantSharingLocationGoogleDrive = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(InstantSharingLocationGoogleDrive));
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="InstantSharingLocationICloudDrive" />.
        /// </summary>
        public string InstantSharingLocationICloudDrive
        {
            get { return Settings.Default.InstantSharingLocationICloudDrive; }
            set
            {
                Settings.Default.InstantSharingLocationICloudDrive = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(InstantSharingLocationICloudDrive));
            }
        }





        /// <summary>
        /// Gets or sets the <see cref="IsInstantSharingEnabledOneDrive" />.
        /// </summary>
        public bool IsInstantSharingEnabledOneDrive
        {
            get
            {
                return Settings.Default.IsInstantSharingEnabledOneDrive;
            }
            set
            {
                // No equality check: assigning the current value again still saves and runs the
                // OneDrive branch of OnPropertyChanged, including folder detection.
                Settings.Default.IsInstantSharingEnabledOneDrive = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(IsInstantSharingEnabledOneDrive));
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="IsInstantSharingEnabledGoogleDrive" />.
        /// </summary>
        public bool IsInstantSharingEnabledGoogleDrive
        {
            get
            {
                return Settings.Default.IsInstantSharingEnabledGoogleDrive;
            }
            set
            {
                // No equality check: each assignment saves and runs the Google Drive branch of
                // OnPropertyChanged, which may replace a missing location.
                Settings.Default.IsInstantSharingEnabledGoogleDrive = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(IsInstantSharingEnabledGoogleDrive));
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="IsInstantSharingEnabledICloudDrive" />.
        /// </summary>
        public bool IsInstantSharingEnabledICloudDrive
        {
            get
            {
                return Settings.Default.IsInstantSharingEnabledICloudDrive;
            }
            set
            {
                // No equality check: each assignment saves and runs the iCloud Drive branch of
                // OnPropertyChanged.
                Settings.Default.IsInstantSharingEnabledICloudDrive = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(IsInstantSharingEnabledICloudDrive));
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="IsSynchronizeAllEnabled" />.
        /// </summary>
        public bool IsSynchronizeAllEnabled
        {
            get
            {
                return Settings.Default.IsSynchronizeAllEnabled;
            }
            set
            {
                // Switching this on with no directory stored makes OnPropertyChanged suggest the
                // default folder.
                Settings.Default.IsSynchronizeAllEnabled = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(IsSynchronizeAllEnabled));
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="LastGpxDataFolder" />.
        /// </summary>
        public string LastGpxDataFolder
        {
            get
            {
                return Settings.Default.LastGpxDataFolder;
            }
            set
            {
                // The folder setters from here down to POILoaderFolder share one pattern: store,
                // request a save, notify, with no equality check. BrowseFolder only hands them a
                // folder that exists.
                Settings.Default.LastGpxDataFolder = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(LastGpxDataFolder));
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="LastJpgFolder" />.
        /// </summary>
        public string LastJpgFolder
        {
            get
            {
                return Settings.Default.LastJpgFolder;
            }
            set
            {
                Settings.Default.LastJpgFolder = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(LastJpgFolder));
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="LastExportFolder" />.
        /// </summary>
        public string LastExportFolder
        {
            get
            {
                return Settings.Default.LastExportFolder;
            }
            set
            {
                Settings.Default.LastExportFolder = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(LastExportFolder));
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="LastVideoFolder" />.
        /// </summary>
        public string LastVideoFolder
        {
            get
            {
                return Settings.Default.LastVideoFolder;
            }
            set
            {
                Settings.Default.LastVideoFolder = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(LastVideoFolder));
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="ScreenshotImportTargetFolder" />.
        /// </summary>
        public string ScreenshotImportTargetFolder
        {
            get
            {
                return Settings.Default.ScreenshotImportTargetFolder;
            }
            set
            {
                Settings.Default.ScreenshotImportTargetFolder = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(ScreenshotImportTargetFolder));
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="GPSBabelFolder" />.
        /// </summary>
        public string GPSBabelFolder
        {
            get
            {
                return Settings.Default.GPSBabelFolder;
            }
            set
            {
                Settings.Default.GPSBabelFolder = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(GPSBabelFolder));
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="POILoaderFolder" />.
        /// </summary>
        public string POILoaderFolder
        {
            get
            {
                return Settings.Default.POILoaderFolder;
            }
            set
            {
                Settings.Default.POILoaderFolder = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(POILoaderFolder));
            }
        }




        /// <summary>
        /// Gets the <see cref="LocalCacheFolder" />.
        /// </summary>
        public string LocalCacheFolder
        {
            get
            {
                // Read from CachedFileHelper on every access; the same path is opened by
                // ShowLocalCacheCommand and searched by the cleanup.
                return CachedFileHelper.GetCachePath();
            }
        }




        /// <summary>
        /// Gets the <see cref="ComboBoxYesNoItems" />.
        /// </summary>
        public Dictionary<int, string> ComboBoxYesNoItems
        {
            get
            {
                if (comboBoxYesNoItems == null)
                {
                    // Keys 0 and 1 fit the int IsTrackColoringEnabled, whose setter treats 1 as
                    // on.
                    comboBoxYesNoItems = new Dictionary<int, string>
                    {
                        { 0, Resources.Text_NoTrackAutoColoring },
                        { 1, Resources.Text_YesTrackAutoColoring }
                    };
                }
                return comboBoxYesNoItems;
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="IsTrackColoringEnabled" />.
        /// </summary>
        public int IsTrackColoringEnabled
        {
            get
            {
                return Settings.Default.IsTrackColoringEnabled;
            }
            set
            {
                // Stored without a save request. The message carries true only for the value 1, so
                // any other int counts as off.
                Settings.Default.IsTrackColoringEnabled = value;

                // shown in ComboBox with Yes/No
                OnPropertyChanged(nameof(IsTrackColoringEnabled));

                // selection on GpxViewer changed
                Messenger.Default.Send(new TrackColoringChangedMessage(value == 1));
            }
        }




        /// <summary>
        /// Get the <see cref="WayPointImportOptions" />.
        /// </summary>
        public Dictionary<WayPointImportOptionEnum, string> WayPointImportOptions
        {
            get
            {
                if (wayPointImportOptions == null)
                {
                    // Five choices keyed by WayPointImportOptionEnum; WayPointImportOption stores
                    // the selected key as its int value.
                    wayPointImportOptions = new Dictionary<WayPointImportOptionEnum, string>
                    {
                        { WayPointImportOptionEnum.AskUser, Resources.Text_LetMeDecideHowToHandleWaypoints },
                        { WayPointImportOptionEnum.Ignore, Resources.Text_IgnoreAllWaypoints },
                        { WayPointImportOptionEnum.TreatAsPOIs, Resources.Text_TreatWaypointsAsPOIs },
                        { WayPointImportOptionEnum.TreatAsTracks, Resources.Text_TreatManyWaypointsAsATrack },
                        { WayPointImportOptionEnum.TreatAsRoutes, Resources.Text_TreatWaypointsAsRoutes },
                    };
                }
                return wayPointImportOptions;
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="WayPointImportOption" />.
        /// </summary>
        public WayPointImportOptionEnum WayPointImportOption
        {
            get
            {
                // Cast from the stored int without a range check; an int that matches no enum
                // member comes back as that raw value.
                return (WayPointImportOptionEnum)Settings.Default.WayPointImportOption;
            }
            set
            {
                Settings.Default.WayPointImportOption = (int)value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(WayPointImportOption));
            }
        }




        /// <summary>
        /// Gets the <see cref="TrackColoringItems"/>.
        /// </summary>
        public List<Tuple<Color, string>> TrackColoringItems
        {
            get
            {
                if (trackColoringItems == null)
                {
                    // One entry per palette color, in palette order, all with the same label text.
                    trackColoringItems = new List<Tuple<Color, string>>();
                    foreach (var color in ColorHelper.ColorPalette)
                    {
                        trackColoringItems.Add(new Tuple<Color, string>(color, Resources.TrackColoring_ExportFixedColor));
                    }
                }
                return trackColoringItems;
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="CurrentTrackColorIndex" />.
        /// </summary>
        public int CurrentTrackColorIndex
        {
            get
            {
                return Settings.Default.CurrentTrackColorIndex;
            }
            set
            {
                // Stored as an index; the setting is not checked against the length of
                // TrackColoringItems.
                Settings.Default.CurrentTrackColorIndex = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(CurrentTrackColorIndex));
            }
        }




        /// <summary>
        /// Gets the <see cref="SkipFactors"/>.
        /// </summary>
        public Dictionary<int, string> SkipFactors
        {
            get
            {
                if (skipFactors == null)
                {
                    // Seven keys from 1 to 30; CurrentSkipFactor accepts only these and repairs
                    // anything else.
                    skipFactors = new Dictionary<int, string>
                    {
                        { 1, Resources.ComboBoxItem_Slowest },
                        { 2, Resources.ComboBoxItem_VerySlow },
                        { 3, Resources.ComboBoxItem_Slower },
                        { 5, Resources.ComboBoxItem_Slow },
                        { 10, Resources.ComboBoxItem_Medium },
                        { 20, Resources.ComboBoxItem_Fast },
                        { 30, Resources.ComboBoxItem_SuperFast },
                    };
                }
                return skipFactors;
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="CurrentSkipFactor"/>.
        /// </summary>
        public int CurrentSkipFactor
        {
            get
            {
                // A stored value that is not a key, such as 4, is replaced by 5 and saved on read,
                // without a notification.
                if (SkipFactors.Any(f => f.Key == Settings.Default.AnimationSkipFactor) == false)
                {
                    Settings.Default.AnimationSkipFactor = 5;
                    SettingsSaver.RequestSave();
                }
                return Settings.Default.AnimationSkipFactor;
            }
            set
            {
                Settings.Default.AnimationSkipFactor = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(CurrentSkipFactor));
            }
        }




        /// <summary>
        /// Gets the <see cref="CockpitOptions" />.
        /// </summary>
        public List<CockpitWidthOption> CockpitOptions
        {
            get
            {
                return CockpitWidthOption.WidthOptions;
            }
        }




        /// <summary>
        /// Gets or sets the selected <see cref="CockpitWidthOption" />.
        /// </summary>
        public CockpitWidthOption CockpitOption
        {
            get
            {
                // Returns null when the stored int matches no option's enum value.
                return CockpitOptions.FirstOrDefault(o => (int)o.OptionEnum == Settings.Default.CockpitWidthEnum);
            }
            set
            {
                // A null assignment throws NullReferenceException at value.OptionEnum before
                // anything is stored.
                Settings.Default.CockpitWidthEnum = (int)value.OptionEnum;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(CockpitOption));
            }
        }




        /// <summary>
        /// Gets the <see cref="AutomaticRoutingOptions" />.
        /// </summary>
        public Dictionary<bool, string> AutomaticRoutingOptions
        {
            get
            {
                if (automaticRoutingOptions == null)
                {
                    // Bool keys let a combo box bind straight to IsAutomaticRoutingEnabled.
                    automaticRoutingOptions = new Dictionary<bool, string>
                    {
                        { false, Resources.Routing_AutomaticRoutingOff },
                        { true, Resources.Routing_AutomaticRoutingOn },
                    };
                }
                return automaticRoutingOptions;
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="IsAutomaticRoutingEnabled" />.
        /// </summary>
        public bool IsAutomaticRoutingEnabled
        {
            get
            {
                return Settings.Default.IsAutomaticRoutingEnabled;
            }
            set
            {
                // Notifies only on a real change and does not request a save; OnPropertyChanged
                // then broadcasts the routing change.
                if (Settings.Default.IsAutomaticRoutingEnabled != value)
                {
                    Settings.Default.IsAutomaticRoutingEnabled = value;

                    // shown in ComboBox with Yes/No
                    OnPropertyChanged(nameof(IsAutomaticRoutingEnabled));
                }
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="IsSkipDuplicatePOIsEnabled" />.
        /// </summary>
        public bool IsSkipDuplicatePOIsEnabled
        {
            get
            {
                return Settings.Default.IsSkipDuplicatePOIsEnabled;
            }
            set
            {
                // No equality check; each assignment saves and notifies.
                Settings.Default.IsSkipDuplicatePOIsEnabled = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(IsSkipDuplicatePOIsEnabled));
            }
        }




        /// <summary>
        /// Gets the <see cref="RoutingMinimumDistanceList" />.
        /// </summary>
        public Dictionary<double, string> RoutingMinimumDistanceList
        {
            get
            {
                if (routingMinimumDistanceList == null)
                {
                    // Seven distances from 0.05 to 2.0, each mapped to its own resource label.
                    routingMinimumDistanceList = new Dictionary<double, string>
                    {
                        { 0.05, Resources.Routing_MinimumDistance_005 },
                        { 0.1, Resources.Routing_MinimumDistance_01 },
                        { 0.25, Resources.Routing_MinimumDistance_025 },
                        { 0.5, Resources.Routing_MinimumDistance_05 },
                        { 0.75, Resources.Routing_MinimumDistance_075 },
                        { 1.0, Resources.Routing_MinimumDistance_1 },
                        { 2.0, Resources.Routing_MinimumDistance_2 },
                    };
                }
                return routingMinimumDistanceList;
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="RoutingMinimumDistance" />.
        /// </summary>
        public double RoutingMinimumDistance
        {
            get
            {
                return Settings.Default.RoutingMinimumDistance;
            }
            set
            {
                // Stored as given, even if it is not one of the listed distances.
                Settings.Default.RoutingMinimumDistance = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(RoutingMinimumDistance));
            }
        }




        /// <summary>
        /// Gets the <see cref="RoutingPointsMaximums" />.
        /// </summary>
        public Dictionary<int, string> RoutingPointsMaximums
        {
            get
            {
                if (routingPointsMaximums == null)
                {
                    // int.MaxValue is the entry labelled as no limit; the other keys run from 2 to
                    // 512.
                    routingPointsMaximums = new Dictionary<int, string>
                    {
                        { 2, Resources.Routing_MaxPoints_02 },
                        { 29, Resources.Routing_MaxPoints_29 },
                        { 50, Resources.Routing_MaxPoints_50 },
                        { 100, Resources.Routing_MaxPoints_100 },
                        { 256, Resources.Routing_MaxPoints_256 },
                        { 512, Resources.Routing_MaxPoints_512 },
                        { int.MaxValue, Resources.Routing_MaxPoints_NoLimit }
                    };
                }
                return routingPointsMaximums;
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="RoutingPointsMaximum" />.
        /// </summary>
        public int RoutingPointsMaximum
        {
            get
            {
                return Settings.Default.RoutingPointsMaximum;
            }
            set
            {
                // Stored as given, even if it is not one of the listed maximums.
                Settings.Default.RoutingPointsMaximum = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(RoutingPointsMaximum));
            }
        }




        /// <summary>
        /// Gets the <see cref="Dictionary" /> for possible routing overlay colors.
        /// </summary>
        public Dictionary<Color, string> RoutingOverlayColorList
        {
            get
            {
                if (routingOverlayColorList == null)
                {
                    // Nine colors. The entry that First() yields from this dictionary is the
                    // fallback RoutingOverlayColor uses for a stored color that matches no key.
                    routingOverlayColorList = new Dictionary<Color, string>
                    {
                        { Color.FromRgb(255, 0, 255), Resources.Text_ColorPink },
                        { Color.FromRgb(255, 0, 0), Resources.Text_ColorRed },
                        { Color.FromRgb(0, 255, 0), Resources.Text_ColorGreen },
                        { Color.FromRgb(0, 0, 255), Resources.Text_ColorBlue },
                        { Color.FromRgb(255, 255, 0), Resources.Text_ColorYellow },
                        { Color.FromRgb(255, 165, 0), Resources.Text_ColorOrange },
                        { Color.FromRgb(64, 224, 208), Resources.Text_ColorTurquoise },

                        { Color.FromRgb(0, 0, 0), Resources.Text_ColorBlack },
                        { Color.FromRgb(255, 255, 255), Resources.Text_ColorWhite }
                    };
                }
                return routingOverlayColorList;
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="RoutingOverlayColor" />.
        /// </summary>
        public Color RoutingOverlayColor
        {
            get
            {
                // Color equality includes the alpha channel, and every key here has alpha 255, so
                // a stored color with the same RGB but another alpha is replaced too.
                if (RoutingOverlayColorList.Any(c => c.Key == Settings.Default.RoutingOverlayColor) == false)
                {
                    Settings.Default.RoutingOverlayColor = RoutingOverlayColorList.First().Key;
                }
                return Settings.Default.RoutingOverlayColor;
            }
            set
            {
                // The setter does not check membership in the list; an outside color is stored and
                // repaired on the next read.
                Settings.Default.RoutingOverlayColor = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(RoutingOverlayColor));
            }
        }




        /// <summary>
        /// Gets the <see cref="RoutingOverlayOpacityList" />.
        /// </summary>
        public Dictionary<double, string> RoutingOverlayOpacityList
        {
            get
            {
                if (routingOverlayOpacityList == null)
                {
                    // Keys 0.1 to 1.0. Each label is the percentage followed by the opacity text,
                    // so 0.3 shows as "30% " plus Text_Opacity.
                    routingOverlayOpacityList = new Dictionary<double, string>
                    {
                        { 0.1, "10% " + Resources.Text_Opacity },
                        { 0.2, "20% " + Resources.Text_Opacity },
                        { 0.3, "30% " + Resources.Text_Opacity },
                        { 0.4, "40% " + Resources.Text_Opacity },
                        { 0.5, "50% " + Resources.Text_Opacity },
                        { 0.6, "60% " + Resources.Text_Opacity },
                        { 0.7, "70% " + Resources.Text_Opacity },
                        { 0.8, "80% " + Resources.Text_Opacity },
                        { 0.9, "90% " + Resources.Text_Opacity },
                        { 1.0, "100% " + Resources.Text_Opacity }

                    };
                }
                return routingOverlayOpacityList;
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="RoutingOverlayOpacity" />.
        /// </summary>
        public double RoutingOverlayOpacity
        {
            get
            {
                return Settings.Default.RoutingOverlayOpacity;
            }
            set
            {
                // Stored as given, even if it is not one of the listed opacities.
                Settings.Default.RoutingOverlayOpacity = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(RoutingOverlayOpacity));
            }
        }




        /// <summary>
        /// Gets the <see cref="RoutingOverlayThicknessList" />.
        /// </summary>
        public Dictionary<double, string> RoutingOverlayThicknessList
        {
            get
            {
                if (routingOverlayThicknessList == null)
                {
                    // Widths in pixels: 1 to 5, then 7, 9 and 11.
                    routingOverlayThicknessList = new Dictionary<double, string>
                    {
                        { 1.0, Resources.Text_ThicknessPixels_1 },
                        { 2.0, Resources.Text_ThicknessPixels_2 },
                        { 3.0, Resources.Text_ThicknessPixels_3 },
                        { 4.0, Resources.Text_ThicknessPixels_4 },
                        { 5.0, Resources.Text_ThicknessPixels_5 },
                        { 7.0, Resources.Text_ThicknessPixels_7 },
                        { 9.0, Resources.Text_ThicknessPixels_9 },
                        { 11.0, Resources.Text_ThicknessPixels_11 },

                    };
                }
                return routingOverlayThicknessList;
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="RoutingOverlayThickness" />.
        /// </summary>
        public double RoutingOverlayThickness
        {
            get
            {
                return Settings.Default.RoutingOverlayThickness;
            }
            set
            {
                Settings.Default.RoutingOverlayThickness = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(RoutingOverlayThickness));
            }
        }




        /// <summary>
        /// Gets the <see cref="HomeLocationOptions" />.
        /// </summary>
        public Dictionary<int, string> HomeLocationOptions
        {
            get
            {
                if (homeLocationOptions == null)
                {
                    // Keys 0 and 1 for CurrentHomeLocationOption.
                    homeLocationOptions = new Dictionary<int, string>
                    {
                        { 0, Resources.Settings_LocationServicesNo },
                        { 1, Resources.Settings_LocationServicesYes }
                    };
                }
                return homeLocationOptions;
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="CurrentHomeLocationOption" />.
        /// Umwandlung IsLocationServicesEnabled in switch-case
        /// </summary>
        public int CurrentHomeLocationOption
        {
            get
            {
                // Maps the bool to the combo box's int keys: true is 1, false is 0.
                return IsLocationServicesEnabled ? 1 : 0;
            }
            set
            {
                // Any value other than 1 turns services off. Because IsLocationServicesEnabled has
                // no equality check, choosing 1 again still triggers RefreshHomeLocation through
                // OnPropertyChanged.
                IsLocationServicesEnabled = (value == 1);
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="IsLocationServicesEnabled" />.
        /// </summary>
        public bool IsLocationServicesEnabled
        {
            get
            {
                return Settings.Default.IsLocationServicesEnabled;
            }
            set
            {
                // Switching this on makes OnPropertyChanged clear the home values and look the
                // location up again.
                Settings.Default.IsLocationServicesEnabled = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(IsLocationServicesEnabled));
            }
        }




        /// <summary>
        /// Gets the <see cref="TrackDisplayOptions" />.
        /// </summary>
        public Dictionary<int, string> TrackDisplayOptions
        {
            get
            {
                if (trackDisplayOptions == null)
                {
                    // Caps from 1000 to 100000; CurrentTrackDisplayOption shows 20000 when the
                    // stored value is 0 or less.
                    trackDisplayOptions = new Dictionary<int, string>
                    {
                        { 1000, Resources.TrackDisplayOption_Max1000 },
                        { 2000, Resources.TrackDisplayOption_Max2000 },
                        { 5000, Resources.TrackDisplayOption_Max5000 },
                        { 10000, Resources.TrackDisplayOption_Max10000 },
                        { 20000, Resources.TrackDisplayOption_Max20000 },
                        { 30000, Resources.TrackDisplayOption_Max30000 },
                        { 50000, Resources.TrackDisplayOption_Max50000 },
                        { 100000, Resources.TrackDisplayOption_Max100000 },
                    };
                }
                return trackDisplayOptions;
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="CurrentTrackDisplayOption" />.
        /// </summary>
        public int CurrentTrackDisplayOption
        {
            get
            {
                // The 20000 fallback is only returned, not written back, so a stored 0 stays 0.
                if (Settings.Default.CurrentTrackDisplayOption <= 0)
                {
                    return 20000;
                }
                return Settings.Default.CurrentTrackDisplayOption;
            }
            set
            {
                // Notifies only on a real change and does not request a save.
                if (Settings.Default.CurrentTrackDisplayOption != value)
                {
                    Settings.Default.CurrentTrackDisplayOption = value;
                    OnPropertyChanged(nameof(CurrentTrackDisplayOption));
                }
            }
        }




        /// <summary>
        /// Gets the <see cref="RouteDisplayOptions" />.
        /// </summary>
        public Dictionary<int, string> RouteDisplayOptions
        {
            get
            {
                if (routeDisplayOptions == null)
                {
                    // Same caps as the track list, with their own resource labels.
                    routeDisplayOptions = new Dictionary<int, string>
                    {
                        { 1000, Resources.RouteDisplayOption_Max1000 },
                        { 2000, Resources.RouteDisplayOption_Max2000 },
                        { 5000, Resources.RouteDisplayOption_Max5000 },
                        { 10000, Resources.RouteDisplayOption_Max10000 },
                        { 20000, Resources.RouteDisplayOption_Max20000 },
                        { 30000, Resources.RouteDisplayOption_Max30000 },
                        { 50000, Resources.RouteDisplayOption_Max50000 },
                        { 100000, Resources.RouteDisplayOption_Max100000 },
                    };
                }
                return routeDisplayOptions;
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="CurrentRouteDisplayOption" />.
        /// </summary>
        public int CurrentRouteDisplayOption
        {
            get
            {
                // Same fallback as CurrentTrackDisplayOption: 20000 is returned for a stored value
                // of 0 or less and not written back.
                if (Settings.Default.CurrentRouteDisplayOption <= 0)
                {
                    return 20000;
                }
                return Settings.Default.CurrentRouteDisplayOption;
            }
            set
            {
                // Notifies only on a real change and does not request a save.
                if (Settings.Default.CurrentRouteDisplayOption != value)
                {
                    Settings.Default.CurrentRouteDisplayOption = value;
                    OnPropertyChanged(nameof(CurrentRouteDisplayOption));
                }
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="IsAllanexEnabled" />.
        /// </summary>
        public bool IsAllanexEnabled
        {
            get
            {
                return Settings.Default.IsAllanexEnabled;
            }
            set
            {
                // Each assignment saves and, through OnPropertyChanged, sends EnableAllanexMessage
                // with the new value.
                Settings.Default.IsAllanexEnabled = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(IsAllanexEnabled));
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="IsTrackVersioningEnabled" />.
        /// </summary>
        public bool IsTrackVersioningEnabled
        {
            get
            {
                return Settings.Default.IsTrackVersioningEnabled;
            }
            set
            {
                // OnPropertyChanged forwards this change to MainViewModel under the same name.
                Settings.Default.IsTrackVersioningEnabled = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(IsTrackVersioningEnabled));
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="IsRouteVersioningEnabled" />.
        /// </summary>
        public bool IsRouteVersioningEnabled
        {
            get
            {
                return Settings.Default.IsRouteVersioningEnabled;
            }
            set
            {
                // OnPropertyChanged forwards this change to MainViewModel under the same name.
                Settings.Default.IsRouteVersioningEnabled = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(IsRouteVersioningEnabled));
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="IsStickyNotesEnabled" />.
        /// </summary>
        public bool IsStickyNotesEnabled
        {
            get
            {
                return Settings.Default.IsStickyNotesEnabled;
            }
            set
            {
                // Saves and notifies only on a real change.
                if (Settings.Default.IsStickyNotesEnabled != value)
                {
                    Settings.Default.IsStickyNotesEnabled = value;
                    SettingsSaver.RequestSave();
                    OnPropertyChanged(nameof(IsStickyNotesEnabled));
                }
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="IsClipboardMonitorAvailable" />.
        /// </summary>
        public bool IsClipboardMonitorAvailable
        {
            get
            {
                return Settings.Default.IsClipboardMonitorAvailable;
            }
            set
            {
                // Saves and notifies only on a real change.
                if (Settings.Default.IsClipboardMonitorAvailable != value)
                {
                    Settings.Default.IsClipboardMonitorAvailable = value;
                    SettingsSaver.RequestSave();
                    OnPropertyChanged(nameof(IsClipboardMonitorAvailable));
                }
            }
        }




        /// <summary>
        /// Gets the <see cref="RoutingTimeoutList" />.
        /// </summary>
        public Dictionary<int, string> RoutingTimeoutList
        {
            get
            {
                if (routingTimeoutList == null)
                {
                    // Keys are milliseconds: 5000 shows as "5 " plus Text_Seconds, up to 30000 for
                    // 30 seconds.
                    routingTimeoutList = new Dictionary<int, string>
                    {
                        { 5000, "5 " + Resources.Text_Seconds },
                        { 10000, "10 " + Resources.Text_Seconds },
                        { 15000, "15 " + Resources.Text_Seconds },
                        { 20000, "20 " + Resources.Text_Seconds },
                        { 25000, "25 " + Resources.Text_Seconds },
                        { 30000, "30 " + Resources.Text_Seconds },
                    };
                }
                return routingTimeoutList;
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="IsHighliteWarningsEnabled" />.
        /// </summary>
        public bool IsHighliteWarningsEnabled
        {
            get
            {
                return Settings.Default.IsHighliteWarningsEnabled;
            }
            set
            {
                // Notifies only on a real change and does not request a save.
                if (Settings.Default.IsHighliteWarningsEnabled != value)
                {
                    Settings.Default.IsHighliteWarningsEnabled = value;
                    OnPropertyChanged(nameof(IsHighliteWarningsEnabled));
                }
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="RoutingTimeout" />.
        /// </summary>
        public int RoutingTimeout
        {
            get
            {
                return Settings.Default.RoutingTimeout;
            }
            set
            {
                // Notifies only on a real change and does not request a save.
                if (Settings.Default.RoutingTimeout != value)
                {
                    Settings.Default.RoutingTimeout = value;
                    OnPropertyChanged(nameof(RoutingTimeout));
                }
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="IsRenameRoutePointsAutomaticallyEnabled" />.
        /// </summary>
        public bool IsRenameRoutePointsAutomaticallyEnabled
        {
            get
            {
                return Settings.Default.IsRenameRoutePointsAutomaticallyEnabled;
            }
            set
            {
                // Notifies only on a real change and does not request a save.
                if (Settings.Default.IsRenameRoutePointsAutomaticallyEnabled != value)
                {
                    Settings.Default.IsRenameRoutePointsAutomaticallyEnabled = value;
                    OnPropertyChanged(nameof(IsRenameRoutePointsAutomaticallyEnabled));
                }
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="IsCustomRoutePointColorsEnabled" />.
        /// </summary>
        public bool IsCustomRoutePointColorsEnabled
        {
            get
            {
                return Settings.Default.IsCustomRoutePointColorsEnabled;
            }
            set
            {
                // Notifies only on a real change and does not request a save;
                // ExecuteToggleCustomRoutePointColors recolors the routes after flipping it.
                if (Settings.Default.IsCustomRoutePointColorsEnabled != value)
                {
                    Settings.Default.IsCustomRoutePointColorsEnabled = value;
                    OnPropertyChanged(nameof(IsCustomRoutePointColorsEnabled));
                }
            }
        }




        /// <summary>
        /// Liefert die Liste der Benutzerprofile für die Auswahl in der MainView
        /// </summary>
        public Dictionary<UserProfileModeEnum, string> UserProfiles
        {
            get
            {
                if (userProfiles == null)
                {
                    // Undefined is shown with the prompt text for choosing a profile;
                    // SelectedUserProfile treats its value 0 as no profile chosen.
                    userProfiles = new Dictionary<UserProfileModeEnum, string>
                    {
                        {UserProfileModeEnum.Undefined, Resources.TextUserProfiles_SWITCH },
                        {UserProfileModeEnum.Beginner, Resources.TextUserProfile_BEGINNER },
                        {UserProfileModeEnum.Advanced, Resources.TextUserProfiles_ADVANCED },
                        {UserProfileModeEnum.Expert, Resources.TextUserProfiles_EXPERT }
                    };
                }
                return userProfiles;
            }
        }




        /// <summary>
        /// gets or sets the selected <see cref="SelectedUserProfile" />.
        /// </summary>
        public UserProfileModeEnum SelectedUserProfile
        {
            get
            {
                return (UserProfileModeEnum)Settings.Default.SelectedUserProfile;
            }
            set
            {
                if (Settings.Default.SelectedUserProfile != (int)value)
                {
                    // Only a real change is stored. Choosing Undefined (0) stores it without a
                    // message; any other profile sends ChangeUserProfileRequestedMessage before
                    // the notification.
                    Settings.Default.SelectedUserProfile = (int)value;

                    if ((int)value != 0)
                    {
                        Messenger.Default.Send(new ChangeUserProfileRequestedMessage(value));
                    }

                    OnPropertyChanged(nameof(SelectedUserProfile));
                }

                // Runs on every assignment, changed or not: profile selection stays enabled only
                // while the stored profile is 0.
                Settings.Default.IsSelectUserProfileEnabled = (Settings.Default.SelectedUserProfile == 0);
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="IsSyncAdditionalDataEnabled" />.
        /// </summary>
        public bool IsSyncAdditionalDataEnabled
        {
            get
            {
                return Settings.Default.IsSyncAdditionalDataEnabled;
            }
            set
            {
                if (Settings.Default.IsSyncAdditionalDataEnabled != value)
                {
                    // Saves and notifies only on a real change.
                    Settings.Default.IsSyncAdditionalDataEnabled = value;
                    SettingsSaver.RequestSave();
                    OnPropertyChanged(nameof(IsSyncAdditionalDataEnabled));
                }
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="HomeAddress" />.
        /// </summary>
        public string HomeAddress
        {
            get { return Settings.Default.HomeAddress; }
            set
            {
                // No equality check; RefreshHomeLocation, the search and the clear command all
                // assign through here, so each change is saved.
                Settings.Default.HomeAddress = value;
                SettingsSaver.RequestSave();

                // Property-Change senden
                OnPropertyChanged(nameof(HomeAddress));
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="HomeLocation" />.
        /// </summary>
        public string HomeLocation
        {
            get { return Settings.Default.HomeLocation; }
            set
            {
                // Holds the text "latitude, longitude" built by ExecuteSearchHomeLocationCommand,
                // null after RefreshHomeLocation starts, or empty after clearing.
                Settings.Default.HomeLocation = value;
                SettingsSaver.RequestSave();

                // Property-Change senden
                OnPropertyChanged(nameof(HomeLocation));
            }
        }




        /// <summary>
        /// Gets the <see cref="TrackConversionWayPointNumbers" />.
        /// </summary>
        public Dictionary<int, string> TrackConversionWayPointNumbers
        {
            get
            {
                if (trackConversionWayPointNumbers == null)
                {
                    // Seven choices from 10 to 100, including both 49 and 50.
                    trackConversionWayPointNumbers = new Dictionary<int, string>
                    {
                        { 10, Resources.Settings_RoutingTrackConversion_10 },
                        { 16, Resources.Settings_RoutingTrackConversion_16 },
                        { 22, Resources.Settings_RoutingTrackConversion_22 },
                        { 29, Resources.Settings_RoutingTrackConversion_29 },
                        { 49, Resources.Settings_RoutingTrackConversion_49 },
                        { 50, Resources.Settings_RoutingTrackConversion_50 },
                        { 100, Resources.Settings_RoutingTrackConversion_100 },
                    };
                }
                return trackConversionWayPointNumbers;
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="TrackConversionWayPointNumber" />.
        /// </summary>
        public int TrackConversionWayPointNumber
        {
            get
            {
                return Settings.Default.TrackConversionWayPointNumber;
            }
            set
            {
                // Stored as given, even if it is not one of the listed numbers.
                Settings.Default.TrackConversionWayPointNumber = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(TrackConversionWayPointNumber));
            }
        }




        /// <summary>
        /// Get the <see cref="RouteConversionOptions" />.
        /// </summary>
        public Dictionary<RouteConversionEnum, string> RouteConversionOptions
        {
            get
            {
                if (routeConversionOptions == null)
                {
                    // Two choices keyed by RouteConversionEnum; RouteConversionOption stores the
                    // key as its int value.
                    routeConversionOptions = new Dictionary<RouteConversionEnum, string>
                    {
                        { RouteConversionEnum.DoNotCalculateBeforeConversion, Resources.RouteConversion_NoCalculations },
                        { RouteConversionEnum.CalculateBeforeConversion, Resources.RouteConversion_DoCalculations },
                    };
                }
                return routeConversionOptions;
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="RouteConversionOption" />.
        /// </summary>
        public RouteConversionEnum RouteConversionOption
        {
            get
            {
                // Stored as int and cast back; a number outside the enum is returned unchanged as
                // its raw value.
                return (RouteConversionEnum)Settings.Default.RouteConversionOption;
            }
            set
            {
                Settings.Default.RouteConversionOption = (int)value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(RouteConversionOption));
            }
        }




        /// <summary>
        /// Get the <see cref="RoundTripTargets" />.
        /// </summary>
        public Dictionary<RoundTripTargetEnum, string> RoundTripTargets
        {
            get
            {
                if (roundTripTargets == null)
                {
                    // Three choices keyed by RoundTripTargetEnum.
                    roundTripTargets = new Dictionary<RoundTripTargetEnum, string>
                    {
                        { RoundTripTargetEnum.Route, Resources.Settings_Route },
                        { RoundTripTargetEnum.Track, Resources.Settings_Track },
                        { RoundTripTargetEnum.RouteAndTrack, Resources.Settings_RouteTrack }
                    };
                }
                return roundTripTargets;
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="RoundTripTarget" />.
        /// </summary>
        public RoundTripTargetEnum RoundTripTarget
        {
            get
            {
                // The setting is a uint, so the enum goes through int to uint and back; in the
                // default unchecked context a value of -1 would be stored as 4294967295 and read
                // back as -1.
                return (RoundTripTargetEnum)(int)Settings.Default.RoundTripTarget;
            }
            set
            {
                Settings.Default.RoundTripTarget = (uint)(int)value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(RoundTripTarget));
            }
        }




        /// <summary>
        /// Gets the <see cref="POISearchDistanceList" />.
        /// </summary>
        public Dictionary<double, string> POISearchDistanceList
        {
            get
            {
                if (poiSearchDistanceList == null)
                {
                    // Keys are kilometres and labels metres: 0.025 shows as 25 metres, 1 as 1000
                    // and 10.0 as 10000.
                    poiSearchDistanceList = new Dictionary<double, string>
                    {
                        { 0.025, "25 " + Resources.Text_Metre },
                        { 0.05, "50 " + Resources.Text_Metre },
                        { 0.1, "100 " + Resources.Text_Metre },
                        { 0.2, "200 " + Resources.Text_Metre },
                        { 0.5, "500 " + Resources.Text_Metre },
                        { 1, "1000 " + Resources.Text_Metre },
                        { 2.0, "2000 " + Resources.Text_Metre },
                        { 5.0, "5000 " + Resources.Text_Metre },
                        { 10.0, "10000 " + Resources.Text_Metre }
                    };

                }
                return poiSearchDistanceList;
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="POISearchDistance" />.
        /// </summary>
        public double POISearchDistance
        {
            get
            {
                return Settings.Default.POISearchDistance;
            }
            set
            {
                // Stored as given, even if it is not one of the listed distances.
                Settings.Default.POISearchDistance = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(POISearchDistance));
            }
        }




        /// <summary>
        /// Get the <see cref="TravelTimeOptions" />.
        /// </summary>
        public List<TravelDayOption> TravelTimeOptions
        {
            get
            {
                // Returns the shared TravelDayOption.Values list; the selected option is kept as
                // an index into it.
                return TravelDayOption.Values;
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="TravelTimeOption" />.
        /// </summary>
        public TravelDayOption TravelTimeOption
        {
            get
            {
                try
                {
                    // A stored index out of range throws into the catch, is traced, and the first
                    // option is returned instead, or null for an empty list; the bad index stays
                    // stored.
                    return TravelDayOption.Values[Settings.Default.TravelTimeOptionIndex];
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("SettingsViewModel.TravelTimeOption.Get failed: {0}", ex), "Error");
                }
                return TravelTimeOptions.FirstOrDefault();
            }
            set
            {
                try
                {
                    travelTimeOption = value;
                    // IndexOf gives -1 for an option not in Values, and that -1 is stored, so the
                    // next read falls back to the first option. This setter neither requests a
                    // save nor notifies.
                    Settings.Default.TravelTimeOptionIndex = TravelDayOption.Values.IndexOf(travelTimeOption);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("SettingsViewModel.TravelTimeOption.Set failed: {0}", ex), "Error");
                }
            }
        }




        /// <summary>
        /// Gets the <see cref="AverageSpeedList" />.
        /// </summary>
        public ObservableDictionary<int, string> AverageSpeedList
        {
            // Passed through from AverageSpeed.ItemsKilometres.
            get { return AverageSpeed.ItemsKilometres; }
        }




        /// <summary>
        /// Gets or sets the <see cref="AverageDrivingSpeed" />.
        /// </summary>
        public int AverageDrivingSpeed
        {
            get
            {
                try
                {
                    // merken für die Performance
                    if (averageDrivingSpeed <= 0)
                    {
                        // A stored value of 0 or less is replaced by 50 and saved, so stored 0
                        // gives 50 and stored 80 gives 80; the explicit int cast drops any
                        // fraction of the stored value.
                        if (Settings.Default.AverageDrivingSpeed <= 0)
                        {
                            Settings.Default.AverageDrivingSpeed = 50;
                            SettingsSaver.RequestSave();
                        }
                        averageDrivingSpeed = (int)Settings.Default.AverageDrivingSpeed;
                    }
                    return averageDrivingSpeed;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("SettingsViewModel.AverageDrivingSpeed.Get failed: {0}", ex), "Error");
                }
                // Reached only after an exception; 50 is the same default used above.
                return 50;
            }
            set
            {
                try
                {
                    // merken für die Performance
                    SetProperty(ref averageDrivingSpeed, value);
                    Settings.Default.AverageDrivingSpeed = averageDrivingSpeed;
                    SettingsSaver.RequestSave();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("SettingsViewModel.AverageDrivingSpeed.Set failed: {0}", ex), "Error");
                }
            }
        }




        /// <summary>
        /// Get the <see cref="AnimationSymbols" />.
        /// </summary>
        public Dictionary<string, string> AnimationSymbols
        {
            get
            {
                if (animationSymbols == null)
                {
                    // Built once from the PNG files in the application's Icons folder, then those
                    // in the user icon folder, each sorted by full path. Keys are full paths and
                    // values are file names without extension.
                    animationSymbols = new Dictionary<string, string>();

                    // Standardsymbole
                    var standardIcons = Directory.EnumerateFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Icons"))
                        .Where(f => f.EndsWith(".png", StringComparison.InvariantCultureIgnoreCase))
                        .OrderBy(f => f);
                    foreach (var f in standardIcons)
                    {
                        // Full paths as keys keep same-named icons from both folders apart:
                        // Icons\Car.png and a custom Car.png both appear, each labelled Car.
                        animationSymbols.Add(f, Path.GetFileNameWithoutExtension(f));
                    }

                    // individuelle Symbole
                    var customIcons = Directory.EnumerateFiles(PathHelper.GetIconFolder())
                        .Where(f => f.EndsWith(".png", StringComparison.InvariantCultureIgnoreCase))
                        .OrderBy(f => f);
                    foreach (var f in customIcons)
                    {
                        animationSymbols.Add(f, Path.GetFileNameWithoutExtension(f));
                    }
                }

                return animationSymbols;
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="CurrentAnimationSymbol" />.
        /// </summary>
        public string CurrentAnimationSymbol
        {
            get
            {
                // An unknown stored path is replaced on read by the icon whose name equals one
                // fixed value, and that choice is saved without a notification.
                if (AnimationSymbols.Any(s => s.Key == Settings.Default.CurrentAnimationSymbol) == false)
                {
                    var tmpIcon = AnimationSymbols.FirstOrDefault(s => s.Value == "BMW");
                    // When no icon has that name, FirstOrDefault yields a default pair with a null
                    // key, so the stored value is left as it is and returned.
                    if (string.IsNullOrEmpty(tmpIcon.Key) == false)
                    {
                        Settings.Default.CurrentAnimationSymbol = tmpIcon.Key;
                        SettingsSaver.RequestSave();
                    }
                }
                return Settings.Default.CurrentAnimationSymbol;
            }
            set
            {
                // Stored without a save request.
                Settings.Default.CurrentAnimationSymbol = value;
                OnPropertyChanged(nameof(CurrentAnimationSymbol));
            }
        }





        /// <summary>
        /// Get the available <see cref="UiCultures" />.
        /// </summary>
        public List<UiCulture> UiCultures
        {
            get
            {
                // Returns the shared UiCulture.SupportedCultures list.
                return UiCulture.SupportedCultures;
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="CurrentUiCulture" />.
        /// </summary>
        public UiCulture CurrentUiCulture
        {
            get
            {
                // Falls back to the first supported culture when the stored code matches none; the
                // fallback is not written back.
                var culture = UiCultures.FirstOrDefault(c => c.ISOCode == Settings.Default.CurrentUICulture);
                if (culture != null)
                {
                    return culture;
                }
                return UiCultures.First();
            }
            set
            {
                // Stores, saves and notifies only when the ISO code differs from the stored one.
                if (Settings.Default.CurrentUICulture != value.ISOCode)
                {
                    Settings.Default.CurrentUICulture = value.ISOCode;
                    SettingsSaver.RequestSave();
                    OnPropertyChanged(nameof(CurrentUiCulture));
                }
            }
        }




        /// <summary>
        /// Get the <see cref="DistanceUnits" />.
        /// </summary>
        public Dictionary<GpxDistanceUnit, string> DistanceUnits
        {
            get
            {
                if (distanceUnits == null)
                {
                    // Two units keyed by GpxDistanceUnit.
                    distanceUnits = new Dictionary<GpxDistanceUnit, string>
                    {
                        { GpxDistanceUnit.Kilometres, Resources.Settings_DistanceUnitKM },
                        { GpxDistanceUnit.Miles, Resources.Settings_DistanceUnitMI }
                    };
                }
                return distanceUnits;
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="CurrentDistanceUnit" />.
        /// </summary>
        public GpxDistanceUnit CurrentDistanceUnit
        {
            get
            {
                return (GpxDistanceUnit)Settings.Default.CurrentDistanceUnit;
            }
            set
            {
                // Stored as the enum's int value; saves and notifies only on a real change.
                if (Settings.Default.CurrentDistanceUnit != (int)value)
                {
                    Settings.Default.CurrentDistanceUnit = (int)value;
                    SettingsSaver.RequestSave();
                    OnPropertyChanged(nameof(CurrentDistanceUnit));
                }
            }
        }




        /// <summary>
        /// Gets the <see cref="ActionButtonSizes" />.
        /// Die Button haben immer ein Verhältnis von 2.53/2 -> ergibt sich aus der Kombination 150/75
        /// </summary>
        public Dictionary<GridLength, string> ActionButtonSizes
        {
            get
            {
                if (actionButtonSizes == null)
                {
                    // GridLength compares by value and unit type, so a stored height of 120 pixels
                    // matches the Standard entry.
                    actionButtonSizes = new Dictionary<GridLength, string>
                    {
                        { new GridLength(70, GridUnitType.Pixel), Resources.Settings_ActionButtonCompact },
                        { new GridLength(120, GridUnitType.Pixel), Resources.Settings_ActionButtonStandard },
                        { new GridLength(150, GridUnitType.Pixel), Resources.Settings_ActionButtonLarger },
                        { new GridLength(240, GridUnitType.Pixel), Resources.Settings_ActionButtonLarge },
                    };
                }
                return actionButtonSizes;
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="CurrentActionButtonSize" />.
        /// Die Button haben immer ein Verhältnis von 2.53/2 -> ergibt sich aus der Kombination 150/75
        /// </summary>
        public GridLength CurrentActionButtonSize
        {
            get
            {
                return Settings.Default.ActionButtonGridHeight;
            }
            set
            {
                // Compared with GridLength's inequality operator. A change is saved and, through
                // OnPropertyChanged, pushed to MainViewModel.ActionButtonGridHeight.
                if (Settings.Default.ActionButtonGridHeight != value)
                {
                    Settings.Default.ActionButtonGridHeight = value;
                    SettingsSaver.RequestSave();
                    OnPropertyChanged(nameof(CurrentActionButtonSize));
                }
            }
        }


        #region Settings for Video-Export


        /// <summary>
        /// Get the <see cref="StillImageSeconds" />.
        /// </summary>
        public Dictionary<int, string> StillImageSeconds
        {
            get
            {
                if (stillImageSeconds == null)
                {
                    // 0 means no still image; 1 to 10 are seconds.
                    stillImageSeconds = new Dictionary<int, string>
                    {
                        {0, Resources.Text_StillImageNone},

                        {1, Resources.Text_Seconds1},
                        {2, Resources.Text_Seconds2},
                        {3, Resources.Text_Seconds3},
                        {4, Resources.Text_Seconds4},
                        {5, Resources.Text_Seconds5},
                        {6, Resources.Text_Seconds6},
                        {7, Resources.Text_Seconds7},
                        {8, Resources.Text_Seconds8},
                        {9, Resources.Text_Seconds9},
                        {10, Resources.Text_Seconds10}
                    };
                }
                return stillImageSeconds;
            }
        }




        /// <summary>
        /// Gets or sets the number of leading <see cref="StillImageSecondsStart" />.
        /// </summary>
        public int StillImageSecondsStart
        {
            get
            {
                return Settings.Default.StillImageSecondsStart;
            }
            set
            {
                // Stored as given, even if it is not one of the listed values.
                Settings.Default.StillImageSecondsStart = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(StillImageSecondsStart));
            }
        }




        /// <summary>
        /// Gets or sets the number of trailing <see cref="StillImageSecondsEnd" />.
        /// </summary>
        public int StillImageSecondsEnd
        {
            get
            {
                return Settings.Default.StillimageSecondsEnd;
            }
            set
            {
                // Same pattern as StillImageSecondsStart, for the trailing seconds.
                Settings.Default.StillimageSecondsEnd = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(StillImageSecondsEnd));
            }
        }




        /// <summary>
        /// Get the <see cref="RenderSkipFactors" />.
        /// </summary>
        public Dictionary<int, string> RenderSkipFactors
        {
            get
            {
                if (renderSkipFactors == null)
                {
                    // Same keys and labels as SkipFactors but a separate instance;
                    // CurrentRenderSkipFactor does not repair values outside it.
                    renderSkipFactors = new Dictionary<int, string>
                    {
                        { 1, Resources.ComboBoxItem_Slowest },
                        { 2, Resources.ComboBoxItem_VerySlow },
                        { 3, Resources.ComboBoxItem_Slower },
                        { 5, Resources.ComboBoxItem_Slow },
                        { 10, Resources.ComboBoxItem_Medium },
                        { 20, Resources.ComboBoxItem_Fast },
                        { 30, Resources.ComboBoxItem_SuperFast }
                    };
                }
                return renderSkipFactors;
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="CurrentRenderSkipFactor" />.
        /// </summary>
        public int CurrentRenderSkipFactor
        {
            get
            {
                return Settings.Default.VideoAnimationSkipFactor;
            }
            set
            {
                // Stored as given, unlike CurrentSkipFactor, which repairs unlisted values.
                Settings.Default.VideoAnimationSkipFactor = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(CurrentRenderSkipFactor));
            }
        }




        /// <summary>
        /// Get the <see cref="FrameRates" />.
        /// </summary>
        public Dictionary<int, string> FrameRates
        {
            get
            {
                if (frameRates == null)
                {
                    // Labels are fixed strings, not resources, so 25 shows as "25 fps" in every
                    // culture.
                    frameRates = new Dictionary<int, string>
                    {
                        { 5, "5 fps" },
                        { 6, "6 fps" },
                        { 10, "10 fps" },
                        { 12, "12 fps" },
                        { 15, "15 fps" },
                        { 24, "24 fps" },
                        { 25, "25 fps" },
                        { 30, "30 fps" },
                        { 50, "50 fps" },
                        { 60, "60 fps" }
                    };
                }
                return frameRates;
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="CurrentFrameRate" />.
        /// </summary>
        public int CurrentFrameRate
        {
            get
            {
                return Settings.Default.VideoFrameRate;
            }
            set
            {
                // Stored as given, even if it is not one of the listed rates.
                Settings.Default.VideoFrameRate = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(CurrentFrameRate));
            }
        }




        /// <summary>
        /// Get the <see cref="BitRates" />.
        /// </summary>
        public Dictionary<int, string> BitRates
        {

            get
            {
                if (bitRates == null)
                {
                    // A null resource text becomes an empty label, so the dictionary never holds
                    // null values.
                    bitRates = new Dictionary<int, string>
                    {
                        { 1, Resources.BitRate_Lowest ?? "" },
                        { 5, Resources.BitRate_Low ?? "" },
                        { 10, Resources.BitRate_Medium ?? "" },
                        { 20, Resources.BitRate_High ?? "" },
                        { 50, Resources.BitRate_Best ?? "" }
                    };
                }
                return bitRates;
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="CurrentBitRate" />.
        /// </summary>
        public int CurrentBitRate
        {
            get
            {
                return Settings.Default.VideoBitrate;
            }
            set
            {
                // Stored as given, even if it is not one of the listed keys.
                Settings.Default.VideoBitrate = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(CurrentBitRate));
            }
        }




        /// <summary>
        /// Get the <see cref="BitRatesMax" />.
        /// </summary>
        public Dictionary<int, string> BitRatesMax
        {
            get
            {
                if (bitRatesMax == null)
                {
                    // Two maximums, 20 and 50, with the same null-to-empty label handling as
                    // BitRates.
                    bitRatesMax = new Dictionary<int, string>
                    {
                        { 20, Resources.BitRateMax_Standard ?? "" },
                        { 50, Resources.BitRateMax_Highest ?? "" }
                    };
                }
                return bitRatesMax;
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="CurrentBitRateMax" />.
        /// </summary>
        public int CurrentBitRateMax
        {
            get
            {
                return Settings.Default.VideoBitrateMax;
            }
            set
            {
                // Stored as given, with no comparison to CurrentBitRate.
                Settings.Default.VideoBitrateMax = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(CurrentBitRateMax));
            }
        }




        /// <summary>
        /// Get the <see cref="BufferSizes" />.
        /// </summary>
        public Dictionary<int, string> BufferSizes
        {
            get
            {
                if (bufferSizes == null)
                {
                    // Two sizes, 10 and 20, with the same null-to-empty label handling.
                    bufferSizes = new Dictionary<int, string>
                    {
                        { 10, Resources.BufferSize_Standard ?? "" },
                        { 20, Resources.BufferSize_Double ?? "" }
                    };
                }
                return bufferSizes;
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="CurrentBufferSize" />.
        /// </summary>
        public int CurrentBufferSize
        {
            get
            {
                return Settings.Default.VideoBufferSize;
            }
            set
            {
                // Stored as given, even if it is not one of the listed sizes.
                Settings.Default.VideoBufferSize = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(CurrentBufferSize));
            }
        }

        #endregion Settings for Video-Export




        #region --- Settings for Device ---

        /// <summary>
        /// Gets the <see cref="DeviceDescriptions" />.
        /// </summary>
        public List<USBDeviceDescription> DeviceDescriptions
        {
            get
            {
                // The first entry is an empty description and the others are fixed entries. All
                // paths start with a backslash; the entries in the last group repeat one folder
                // for every slot.
                if (deviceDescriptions == null)
                {
                    // Liste der Gerätebeschreibungen

                    deviceDescriptions = new List<USBDeviceDescription>
                        {
                            new USBDeviceDescription(),

                            // Generic
                            new USBDeviceDescription("CRN1", "BMW ConnectedRide Navigator (2023)", "ConnectedRide Navigator", "\\Interner gemeinsamer Speicher\\Routes", "", "", ""),
                            new USBDeviceDescription("BMW Motorrad Navigator VI", "BMW Motorrad Navigator VI", "BMW Motorrad Navigator VI", "\\Internal Storage\\GPX", "\\Memory Card\\Garmin\\GPX", "\\Internal Storage\\POI", "\\Internal Storage\\Screenshot"),
                            new USBDeviceDescription("BMW Motorrad Navigator V", "BMW Motorrad Navigator V", "BMW Motorrad Navigator V", "\\Internal Storage\\GPX", "\\Memory Card\\Garmin\\GPX", "\\Internal Storage\\POI", "\\Internal Storage\\Screenshot"),
                            new USBDeviceDescription("BMW Motorrad Navigator IV", "BMW Motorrad Navigator IV", "BMW Motorrad Navigator IV", "\\Internal Storage\\GPX", "\\Memory Card\\Garmin\\GPX", "\\Internal Storage\\POI", "\\Internal Storage\\Screenshot"),
                            new USBDeviceDescription("Garmin zūmo XT", "Garmin zūmo XT", "zūmo XT", "\\Internal Storage\\GPX", "\\Memory Card\\Garmin\\GPX", "\\Internal Storage\\POI", "\\Internal Storage\\Screenshot"),
                            new USBDeviceDescription("Garmin zūmo XT2", "Garmin zūmo XT2", "zūmo XT2", "\\Internal Storage\\GPX", "\\Memory Card\\Garmin\\GPX", "\\Internal Storage\\POI", "\\Internal Storage\\Screenshot"),
                            new USBDeviceDescription("Garmin zūmo 595", "Garmin zūmo 595", "zūmo 595", "\\Internal Storage\\GPX", "\\Memory Card\\Garmin\\GPX", "\\Internal Storage\\POI", "\\Internal Storage\\Screenshot"),
                            new USBDeviceDescription("Colorado Flash", "Garmin Colorado Flash", "GARMIN", "\\D:\\Garmin\\GPX", "\\E:\\Garmin\\GPX", "\\D:\\Garmin\\GPX", "\\D:\\Garmin\\scrn"),
                            new USBDeviceDescription("Garmin - Generic", "Garmin - Generic", "Garmin", "\\Internal Storage\\GPX", "\\Memory Card\\Garmin\\GPX", "\\Internal Storage\\POI", "\\Internal Storage\\Screenshot"),

                            // TomTom
                            new USBDeviceDescription("TomTom RIDER 400", "TomTom RIDER 400", "TomTom RIDER 400", "\\SD-Karte\\TomTom", "\\SD-Karte\\TomTom", "\\SD-Karte\\TomTom", "\\SD-Karte\\TomTom"),
                            new USBDeviceDescription("TomTom RIDER 450", "TomTom RIDER 450", "TomTom RIDER 450", "\\SD-Karte\\TomTom", "\\SD-Karte\\TomTom", "\\SD-Karte\\TomTom", "\\SD-Karte\\TomTom"),
                            new USBDeviceDescription("TomTom RIDER 500", "TomTom RIDER 500", "TomTom RIDER 500", "\\SD-Karte\\TomTom", "\\SD-Karte\\TomTom", "\\SD-Karte\\TomTom", "\\SD-Karte\\TomTom"),
                            new USBDeviceDescription("TomTom RIDER 550", "TomTom RIDER 550", "TomTom RIDER 550", "\\SD-Karte\\TomTom", "\\SD-Karte\\TomTom", "\\SD-Karte\\TomTom", "\\SD-Karte\\TomTom"),
                        };
                }
                return deviceDescriptions;
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="CurrentDeviceDescription" />.
        /// </summary>
        public USBDeviceDescription CurrentDeviceDescription
        {
            get { return currentDeviceDescription; }
            set
            {
                // SetProperty stores the new description, then its name and four folders go
                // through GetTrimmedString into the SupportedDevice settings; a null description
                // writes null to all five.
                SetProperty(ref currentDeviceDescription, value);
                SupportedDevice = currentDeviceDescription?.FriendlyName.GetTrimmedString();
                SupportedDeviceGPXFolder = currentDeviceDescription?.GpxFolder.GetTrimmedString();
                SupportedDeviceGPXFolderMemoryCard = currentDeviceDescription?.GpxFolderMemoryCard.GetTrimmedString();
                SupportedScreenShotFolder = currentDeviceDescription?.ScreenShotFolder.GetTrimmedString();
                SupportedDevicePOIFolder = currentDeviceDescription?.POIFolder.GetTrimmedString();
            }
        }




        /// <summary>
        /// Gets the <see cref="KnownDevices" />.
        /// </summary>
        public ObservableCollection<USBDeviceDescription> KnownDevices
        {
            // The live collection owned by DeviceManager.Current, so additions and removals there
            // show in the UI without a notification from here.
            get { return DeviceManager.Current.KnownDeviceDescriptions; }
        }




        /// <summary>
        /// Gets or sets the <see cref="KnownDevice" />.
        /// </summary>
        public USBDeviceDescription KnownDevice
        {
            get { return knownDevice; }
            // Kept in a field only, so it is not stored between runs.
            set { SetProperty(ref knownDevice, value); }
        }




        /// <summary>
        /// Gets or sets the <see cref="Settings.Default.SupportedDevice" />.
        /// </summary>
        public string SupportedDevice
        {
            get
            {
                return Settings.Default.SupportedDevice;
            }
            set
            {
                // This and the following device setters notify but have no equality check and do
                // not request a save.
                Settings.Default.SupportedDevice = value;
                OnPropertyChanged(nameof(SupportedDevice));
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="Settings.Default.SupportedDeviceGPXFolder" />.
        /// </summary>
        public string SupportedDeviceGPXFolder
        {
            get
            {
                return Settings.Default.SupportedDeviceGPXFolder;
            }
            set
            {
                Settings.Default.SupportedDeviceGPXFolder = value;
                OnPropertyChanged(nameof(SupportedDeviceGPXFolder));
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="Settings.Default.SupportedDeviceGPXFolderMemoryCard" />.
        /// </summary>
        public string SupportedDeviceGPXFolderMemoryCard
        {
            get
            {
                return Settings.Default.SupportedDeviceGPXFolderMemoryCard;
            }
            set
            {
                Settings.Default.SupportedDeviceGPXFolderMemoryCard = value;
                OnPropertyChanged(nameof(SupportedDeviceGPXFolderMemoryCard));
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="Settings.Default.SupportedDevicePOIFolder" />.
        /// </summary>
        public string SupportedDevicePOIFolder
        {
            get
            {
                return Settings.Default.SupportedDevicePOIFolder;
            }
            set
            {
                Settings.Default.SupportedDevicePOIFolder = value;
                OnPropertyChanged(nameof(SupportedDevicePOIFolder));
            }
        }




        /// <summary>
        /// Gets or sets the <see cref="Settings.Default.SupportedScreenShotFolder" />.
        /// </summary>
        public string SupportedScreenShotFolder
        {
            get
            {
                return Settings.Default.SupportedScreenShotFolder;
            }
            set
            {
                Settings.Default.SupportedScreenShotFolder = value;
                OnPropertyChanged(nameof(SupportedScreenShotFolder));
            }
        }


        #endregion Settings for Device




        #region --- Settings for Database ---

        /// <summary>
        /// Gets the <see cref="Settings.Default.DatabaseConnectionString" />.
        /// </summary>
        public string DatabaseConnectionString
        {
            get { return Settings.Default.DatabaseConnectionString; }
            set
            {
                // Null is a valid value: BrowseDatabase and ClearConnectionString set it when no
                // custom connection is to be used.
                Settings.Default.DatabaseConnectionString = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(DatabaseConnectionString));
            }
        }

        #endregion --- Settings for Database ---



        #region --- Diagnostics ---

        /// <summary>
        /// Gets or sets the <see cref="IsTracingEnabled" />.
        /// </summary>
        public bool IsTracingEnabled
        {
            get
            {
                return Settings.Default.IsTracingEnabled;
            }
            set
            {
                // No equality check; each assignment saves and notifies.
                Settings.Default.IsTracingEnabled = value;
                SettingsSaver.RequestSave();
                OnPropertyChanged(nameof(IsTracingEnabled));
            }
        }





        /// <summary>
        /// Gets the <see cref="TraceOutput" />.
        /// </summary>
        public string TraceOutput
        {
            get
            {
                // The listener's content is read only while tracing is on and the settings view is
                // open, so the log is not loaded in the background; otherwise the result is null.
                if (IsTracingEnabled && IsSettingsViewActive)
                {
                    return CustomTraceListener.GetCurrentContent();
                }
                return null;
            }
        }

        #endregion --- Diagnostics ---

        #endregion
    }
}
