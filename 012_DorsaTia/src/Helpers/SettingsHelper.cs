/*
 * Exports and imports the application's user settings as an XML file with the .tds extension.
 * Export writes the current values to the per-user configuration file first. It then reads that
 * file back and copies only its DorsaTia.Properties.Settings element into the file the user chose.
 * Import loads such a file and looks up each known setting by name. Each value's text is parsed
 * into the property's type by the TryGetValue overload that matches it, and the property's current
 * value is kept when the element is missing or cannot be parsed. All of this goes through the
 * shared Properties.Settings.Default instance; after an import the settings view model is
 * notified, and the user can choose to save and restart.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using Microsoft.Maps.MapControl.WPF;
using System.Windows.Media;
using DorsaTia.Core.Gpx;
using System.Globalization;
using System.Xml.Linq;
using DorsaTia.CustomControls;
using DorsaTia.Views;
using System.Configuration;
using DorsaTia.ViewModels;
using DorsaTia.Managers;
using DorsaTia.Models;
using System.Linq;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Holds no fields, and every member is static. The two public methods show a file dialog and
    /// hand the chosen path to the internal Core method, which does the work. The private overloads
    /// do the per-type parsing during import.
    /// </summary>
    public class SettingsHelper
    {
        /// <summary>
        /// Lets the user pick a target file and then exports to it. Cancelling the dialog writes
        /// nothing. Failures in ExportSettingsCore do not reach this method's catch, because that
        /// method handles its own exceptions.
        /// </summary>
        public static void ExportSetttings(MainViewModel mainViewModel)
        {
            // Catches failures from building or showing the dialog and reports them to the user in
            // a message dialog. Errors during the export itself are only traced inside
            // ExportSettingsCore.
            try
            {
                // Points the dialog at the folder from PathHelper.GetUserSettingsFolder and
                // proposes MySettings.tds. The default extension is tds, so a name typed without
                // an extension gets .tds added. CheckPathExists keeps the user from confirming a
                // path whose folder does not exist.
                SaveFileDialog dlg = new SaveFileDialog
                {
                    Title = Properties.Resources.Text_ExportSettings,
                    Filter = Properties.Resources.Filter_SettingsTds,
                    DefaultExt = "tds",
                    FileName = "MySettings.tds",
                    CheckPathExists = true,
                    InitialDirectory = PathHelper.GetUserSettingsFolder()
                };

                // Show save file dialog box
                bool? result = CommonDialogHelper.ShowDialog(dlg);

                // Process save file dialog box results
                if (result == true)
                {
                    // Runs only when ShowDialog returns true. A result of false or null, which the
                    // dialog gives when it is cancelled or closed, skips the export completely.
                    ExportSettingsCore(mainViewModel, dlg.FileName);
                }
            }
            catch (Exception ex)
            {
                // Prefixes the localized failure text to the exception message, so the user sees
                // both.
                MessageDialog.Show(Properties.Resources.Error_ExportSettingsFailed + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Produces the export file from the settings the application has already written to disk.
        /// The order is fixed: first push the in-memory values to user.config, then read that file
        /// back. Reading before saving would export stale values. Any exception is caught and
        /// written to the trace log, so the caller cannot tell success from failure; only the
        /// notification at the end tells the user it worked.
        /// </summary>
        internal static void ExportSettingsCore(MainViewModel mainViewModel, string filename)
        {
            // Every failure in the steps below ends in the trace call at the end. Once any step
            // throws, the steps after it do not run, including the success notification.
            try
            {
                // Remove file when it exists
                if (File.Exists(filename))
                {
                    // Removes an existing file at the target path up front, so the Save call below
                    // always creates a new file rather than relying on the overwrite behaviour.
                    File.Delete(filename);
                }

                // Save current settings
                mainViewModel.TrySaveLastSettings();
                // Writes Properties.Settings.Default to the per-user config file. The load below
                // reads that file from disk, so without this save any changes made in this session
                // would be missing from the export.
                Properties.Settings.Default.Save();

                // Asks for the config path at the PerUserRoamingAndLocal level, which is the local
                // per-user user.config that Settings.Default.Save writes to.
                var exeConfigFilename = GetDefaultExeConfigPath(ConfigurationUserLevel.PerUserRoamingAndLocal);
                if (!File.Exists(exeConfigFilename))
                {
                    // The path can point to a file that does not exist yet, for example when no
                    // user-scoped setting has ever been saved. Throwing here sends control
                    // straight to the trace log, and no export file is written.
                    throw new FileNotFoundException("File not found: " + exeConfigFilename);
                }

                // Loads the config into a new XDocument. Malformed XML throws here and is traced
                // like any other failure.
                XDocument userSettings = new XDocument(XDocument.Load(exeConfigFilename));
                // Only the DorsaTia.Properties.Settings element under userSettings is carried
                // over. Other sections of the config file, such as applicationSettings or
                // configSections, are not part of the exported file.
                var dorsaTiaElement = userSettings.Root.Elements("userSettings").Elements("DorsaTia.Properties.Settings");
                // The query walks from the config root into its userSettings child and on to the
                // DorsaTia.Properties.Settings element. That element becomes the root of the
                // exported document, so the .tds file has this element as its root and the setting
                // children below it, in the same setting and value layout that user.config uses.
                var xDocument = new XDocument(dorsaTiaElement);
                // Writes the file. The earlier delete means this always creates a new file.
                xDocument.Save(filename);

                // Runs only after the settings file is written, so an export that failed earlier
                // does not reach this step.
                LastLoadedManager.SaveLastLoadedTracksAndRoutes(mainViewModel);

                // The success message is the last step. Reaching it means every step above
                // finished without an exception.
                mainViewModel.ShowInteractionNotification(
                    Properties.Resources.Text_Success,
                    Properties.Resources.Tooltip_SaveChanges,
                    Properties.Resources.Text_Success);
            }
            catch (Exception ex)
            {
                // Writes the full exception text, including its stack trace, to the trace log
                // under the Error category. The user gets no dialog for these failures.
                Trace.WriteLine(string.Format("SettingsHelper.ExportSettingsCore failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Returns the path of the .NET configuration file for the given user level. Callers get a
        /// path even when that file cannot be parsed, because the ConfigurationException branch
        /// still reports which file failed.
        /// </summary>
        public static string GetDefaultExeConfigPath(ConfigurationUserLevel userLevel)
        {
            try
            {
                // OpenExeConfiguration resolves the file for the running executable and user
                // level. It reads the file as part of opening it, which is why a corrupt file
                // turns up as a ConfigurationException here.
                Configuration configuration = ConfigurationManager.OpenExeConfiguration(userLevel);
                return configuration.FilePath;
            }
            catch (ConfigurationException ex)
            {
                // The exception's Filename is the file that failed to load, so a caller still
                // learns where the config lives. If that value is null, File.Exists in
                // ExportSettingsCore returns false and the export stops with a
                // FileNotFoundException.
                return ex.Filename;
            }
        }


        /// <summary>
        /// Lets the user pick a .tds file, applies its values to the in-memory settings, and then
        /// asks whether to save and restart. Exceptions from loading or parsing the file reach this
        /// method's catch and are shown to the user.
        /// </summary>
        public static void ImportSetttings(MainViewModel mainViewModel)
        {
            try
            {
                // Uses the same filter, default name and starting folder as the export dialog, so
                // a file written by ExportSetttings can be opened here directly.
                OpenFileDialog dlg = new OpenFileDialog
                {
                    Title = Properties.Resources.Title_ImportSettings,
                    Filter = Properties.Resources.Filter_SettingsTds,
                    DefaultExt = "tds",
                    FileName = "MySettings.tds",
                    CheckPathExists = true,
                    InitialDirectory = PathHelper.GetUserSettingsFolder()
                };

                // Show open file dialog box
                bool? result = CommonDialogHelper.ShowDialog(dlg);

                // Process open file dialog box results
                if (result == true)
                {
                    // Has no catch of its own. A file that cannot be read or parsed as XML, or a
                    // char setting that fails to parse, throws out of it into the catch below. Any
                    // settings already assigned before the throw stay changed in memory.
                    ImportSettingsCore(mainViewModel, dlg.FileName);

                    // By this point the imported values are already in
                    // Properties.Settings.Default, whatever the user answers. Only Yes writes them
                    // to disk and restarts. After No, they stay in memory for the running session,
                    // and this method does not save them.
                    if (MessageBoxEx.Show(Properties.Resources.Text_SettingsLoadedSuccessfully, Properties.Resources.Text_Question, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // Persists the imported values before the restart, so the new process
                        // reads them from user.config when it starts.
                        Properties.Settings.Default.Save();

                        // Restart application
                        System.Diagnostics.Process.Start(Application.ResourceAssembly.Location);
                        // The new instance is started from the assembly's own location before this
                        // one shuts down, so the two instances briefly run side by side.
                        Application.Current.Shutdown();
                    }
                }
            }
            catch (Exception ex)
            {
                // Reuses the export error text as the prefix for the exception message.
                MessageDialog.Show(Properties.Resources.Error_ExportSettingsFailed + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Copies the values from an exported file, or a full user.config, into
        /// Properties.Settings.Default. For every property, the current value is passed in as the
        /// fallback, so any setting missing from the file, or one that fails to parse, keeps its
        /// value. Each overload catches its own parse failures except the char overload, whose
        /// exception ends the import at that line.
        /// </summary>
        internal static void ImportSettingsCore(MainViewModel mainViewModel, string filename)
        {
            if (!File.Exists(filename))
            {
                // A missing file returns without changing anything and without telling the caller,
                // so ImportSetttings still goes on to ask its restart question.
                return;
            }

            // Loads the whole file into memory once. Every TryGetValue call below searches this
            // same document.
            XDocument doc = new XDocument(XDocument.Load(filename));
            // Shortcut to the settings view model, used for the change notifications at the end.
            var settings = mainViewModel.SettingsViewModel;

            // Every assignment in this block follows the same pattern: the value the property
            // holds now, plus its name from nameof. The compiler picks the TryGetValue overload
            // from the property's declared type, so adding a setting of a type with no matching
            // overload needs a new overload. Each line looks up its name on its own, so the order
            // of the lines doesn't change the result.
            Properties.Settings.Default.LastExportFolder = TryGetValue(doc, Properties.Settings.Default.LastExportFolder, nameof(Properties.Settings.Default.LastExportFolder));
            Properties.Settings.Default.SupportedDevice = TryGetValue(doc, Properties.Settings.Default.SupportedDevice, nameof(Properties.Settings.Default.SupportedDevice));
            Properties.Settings.Default.SupportedDeviceGPXFolder = TryGetValue(doc, Properties.Settings.Default.SupportedDeviceGPXFolder, nameof(Properties.Settings.Default.SupportedDeviceGPXFolder));
            Properties.Settings.Default.LastJpgFolder = TryGetValue(doc, Properties.Settings.Default.LastJpgFolder, nameof(Properties.Settings.Default.LastJpgFolder));
            Properties.Settings.Default.LastSelectedGpxTracks = TryGetValue(doc, Properties.Settings.Default.LastSelectedGpxTracks, nameof(Properties.Settings.Default.LastSelectedGpxTracks));
            Properties.Settings.Default.IsTrackInfoVisible = TryGetValue(doc, Properties.Settings.Default.IsTrackInfoVisible, nameof(Properties.Settings.Default.IsTrackInfoVisible));
            Properties.Settings.Default.IsRoadModeVisible = TryGetValue(doc, Properties.Settings.Default.IsRoadModeVisible, nameof(Properties.Settings.Default.IsRoadModeVisible));
            Properties.Settings.Default.IsElevationMappingActive = TryGetValue(doc, Properties.Settings.Default.IsElevationMappingActive, nameof(Properties.Settings.Default.IsElevationMappingActive));
            Properties.Settings.Default.IsSpeedMappingActive = TryGetValue(doc, Properties.Settings.Default.IsSpeedMappingActive, nameof(Properties.Settings.Default.IsSpeedMappingActive));
            Properties.Settings.Default.StrokeOpacity = TryGetValue(doc, Properties.Settings.Default.StrokeOpacity, nameof(Properties.Settings.Default.StrokeOpacity));
            Properties.Settings.Default.StrokeThickness = TryGetValue(doc, Properties.Settings.Default.StrokeThickness, nameof(Properties.Settings.Default.StrokeThickness));
            Properties.Settings.Default.SupportedScreenShotFolder = TryGetValue(doc, Properties.Settings.Default.SupportedScreenShotFolder, nameof(Properties.Settings.Default.SupportedScreenShotFolder));
            Properties.Settings.Default.VideoFrameRate = TryGetValue(doc, Properties.Settings.Default.VideoFrameRate, nameof(Properties.Settings.Default.VideoFrameRate));
            Properties.Settings.Default.VideoBitrate = TryGetValue(doc, Properties.Settings.Default.VideoBitrate, nameof(Properties.Settings.Default.VideoBitrate));
            Properties.Settings.Default.VideoBufferSize = TryGetValue(doc, Properties.Settings.Default.VideoBufferSize, nameof(Properties.Settings.Default.VideoBufferSize));
            Properties.Settings.Default.VideoBitrateMax = TryGetValue(doc, Properties.Settings.Default.VideoBitrateMax, nameof(Properties.Settings.Default.VideoBitrateMax));
            Properties.Settings.Default.LastVideoFolder = TryGetValue(doc, Properties.Settings.Default.LastVideoFolder, nameof(Properties.Settings.Default.LastVideoFolder));
            Properties.Settings.Default.MainWindowHeight = TryGetValue(doc, Properties.Settings.Default.MainWindowHeight, nameof(Properties.Settings.Default.MainWindowHeight));
            Properties.Settings.Default.MainWindowWidth = TryGetValue(doc, Properties.Settings.Default.MainWindowWidth, nameof(Properties.Settings.Default.MainWindowWidth));
            Properties.Settings.Default.MainWindowTop = TryGetValue(doc, Properties.Settings.Default.MainWindowTop, nameof(Properties.Settings.Default.MainWindowTop));
            Properties.Settings.Default.MainWindowLeft = TryGetValue(doc, Properties.Settings.Default.MainWindowLeft, nameof(Properties.Settings.Default.MainWindowLeft));
            // If this property is declared as WindowState, the enum overload handles it, so a
            // stored name such as Maximized is parsed back into the enum.
            Properties.Settings.Default.MainWindowState = TryGetValue(doc, Properties.Settings.Default.MainWindowState, nameof(Properties.Settings.Default.MainWindowState));
            Properties.Settings.Default.MapHeight = TryGetValue(doc, Properties.Settings.Default.MapHeight, nameof(Properties.Settings.Default.MapHeight));
            Properties.Settings.Default.WebBrowserHeight = TryGetValue(doc, Properties.Settings.Default.WebBrowserHeight, nameof(Properties.Settings.Default.WebBrowserHeight));
            Properties.Settings.Default.GridSplitterHeight = TryGetValue(doc, Properties.Settings.Default.GridSplitterHeight, nameof(Properties.Settings.Default.GridSplitterHeight));
            Properties.Settings.Default.IsStreetViewActive = TryGetValue(doc, Properties.Settings.Default.IsStreetViewActive, nameof(Properties.Settings.Default.IsStreetViewActive));
            Properties.Settings.Default.IsStreetViewCoverageActive = TryGetValue(doc, Properties.Settings.Default.IsStreetViewCoverageActive, nameof(Properties.Settings.Default.IsStreetViewCoverageActive));
            Properties.Settings.Default.StreetViewUrl = TryGetValue(doc, Properties.Settings.Default.StreetViewUrl, nameof(Properties.Settings.Default.StreetViewUrl));
            Properties.Settings.Default.StreetViewLocation = TryGetValue(doc, Properties.Settings.Default.StreetViewLocation, nameof(Properties.Settings.Default.StreetViewLocation));
            Properties.Settings.Default.WellKnownLocation = TryGetValue(doc, Properties.Settings.Default.WellKnownLocation, nameof(Properties.Settings.Default.WellKnownLocation));
            Properties.Settings.Default.WellKnownLocationText = TryGetValue(doc, Properties.Settings.Default.WellKnownLocationText, nameof(Properties.Settings.Default.WellKnownLocationText));
            Properties.Settings.Default.AnimationSkipFactor = TryGetValue(doc, Properties.Settings.Default.AnimationSkipFactor, nameof(Properties.Settings.Default.AnimationSkipFactor));
            Properties.Settings.Default.VideoAnimationSkipFactor = TryGetValue(doc, Properties.Settings.Default.VideoAnimationSkipFactor, nameof(Properties.Settings.Default.VideoAnimationSkipFactor));
            Properties.Settings.Default.CurrentAnimationSymbol = TryGetValue(doc, Properties.Settings.Default.CurrentAnimationSymbol, nameof(Properties.Settings.Default.CurrentAnimationSymbol));
            Properties.Settings.Default.StillImageSecondsStart = TryGetValue(doc, Properties.Settings.Default.StillImageSecondsStart, nameof(Properties.Settings.Default.StillImageSecondsStart));
            Properties.Settings.Default.StillimageSecondsEnd = TryGetValue(doc, Properties.Settings.Default.StillimageSecondsEnd, nameof(Properties.Settings.Default.StillimageSecondsEnd));
            Properties.Settings.Default.CurrentTrackColorIndex = TryGetValue(doc, Properties.Settings.Default.CurrentTrackColorIndex, nameof(Properties.Settings.Default.CurrentTrackColorIndex));
            Properties.Settings.Default.IsTrackColoringEnabled = TryGetValue(doc, Properties.Settings.Default.IsTrackColoringEnabled, nameof(Properties.Settings.Default.IsTrackColoringEnabled));
            Properties.Settings.Default.MapMode = TryGetValue(doc, Properties.Settings.Default.MapMode, nameof(Properties.Settings.Default.MapMode));
            Properties.Settings.Default.AdditionalGpxFiles = TryGetValue(doc, Properties.Settings.Default.AdditionalGpxFiles, nameof(Properties.Settings.Default.AdditionalGpxFiles));
            Properties.Settings.Default.IsDeviceAutoDetectEnabled = TryGetValue(doc, Properties.Settings.Default.IsDeviceAutoDetectEnabled, nameof(Properties.Settings.Default.IsDeviceAutoDetectEnabled));
            Properties.Settings.Default.AverageDrivingSpeed = TryGetValue(doc, Properties.Settings.Default.AverageDrivingSpeed, nameof(Properties.Settings.Default.AverageDrivingSpeed));
            Properties.Settings.Default.ScreenshotImportTargetFolder = TryGetValue(doc, Properties.Settings.Default.ScreenshotImportTargetFolder, nameof(Properties.Settings.Default.ScreenshotImportTargetFolder));
            Properties.Settings.Default.ActionButtonGridHeight = TryGetValue(doc, Properties.Settings.Default.ActionButtonGridHeight, nameof(Properties.Settings.Default.ActionButtonGridHeight));
            Properties.Settings.Default.RoutingAvoids = TryGetValue(doc, Properties.Settings.Default.RoutingAvoids, nameof(Properties.Settings.Default.RoutingAvoids));
            Properties.Settings.Default.RoutingOptimizations = TryGetValue(doc, Properties.Settings.Default.RoutingOptimizations, nameof(Properties.Settings.Default.RoutingOptimizations));
            Properties.Settings.Default.LastGpxDataFolder = TryGetValue(doc, Properties.Settings.Default.LastGpxDataFolder, nameof(Properties.Settings.Default.LastGpxDataFolder));
            Properties.Settings.Default.LastSelectedGpxRoute = TryGetValue(doc, Properties.Settings.Default.LastSelectedGpxRoute, nameof(Properties.Settings.Default.LastSelectedGpxRoute));
            Properties.Settings.Default.RoutingPointsMaximum = TryGetValue(doc, Properties.Settings.Default.RoutingPointsMaximum, nameof(Properties.Settings.Default.RoutingPointsMaximum));
            Properties.Settings.Default.RoutingMinimumDistance = TryGetValue(doc, Properties.Settings.Default.RoutingMinimumDistance, nameof(Properties.Settings.Default.RoutingMinimumDistance));
            Properties.Settings.Default.TrackConversionWayPointNumber = TryGetValue(doc, Properties.Settings.Default.TrackConversionWayPointNumber, nameof(Properties.Settings.Default.TrackConversionWayPointNumber));
            Properties.Settings.Default.WindowsStoreReviewRequested = TryGetValue(doc, Properties.Settings.Default.WindowsStoreReviewRequested, nameof(Properties.Settings.Default.WindowsStoreReviewRequested));
            Properties.Settings.Default.WellKnownRouteLocationText = TryGetValue(doc, Properties.Settings.Default.WellKnownRouteLocationText, nameof(Properties.Settings.Default.WellKnownRouteLocationText));
            Properties.Settings.Default.RoutingOverlays = TryGetValue(doc, Properties.Settings.Default.RoutingOverlays, nameof(Properties.Settings.Default.RoutingOverlays));
            Properties.Settings.Default.IsRoutingOverlayActive = TryGetValue(doc, Properties.Settings.Default.IsRoutingOverlayActive, nameof(Properties.Settings.Default.IsRoutingOverlayActive));
            Properties.Settings.Default.RoutingOverlayColor = TryGetValue(doc, Properties.Settings.Default.RoutingOverlayColor, nameof(Properties.Settings.Default.RoutingOverlayColor));
            Properties.Settings.Default.RoutingOverlayOpacity = TryGetValue(doc, Properties.Settings.Default.RoutingOverlayOpacity, nameof(Properties.Settings.Default.RoutingOverlayOpacity));
            Properties.Settings.Default.RoutingOverlayThickness = TryGetValue(doc, Properties.Settings.Default.RoutingOverlayThickness, nameof(Properties.Settings.Default.RoutingOverlayThickness));
            Properties.Settings.Default.HomeAddress = TryGetValue(doc, Properties.Settings.Default.HomeAddress, nameof(Properties.Settings.Default.HomeAddress));
            Properties.Settings.Default.HomeLocation = TryGetValue(doc, Properties.Settings.Default.HomeLocation, nameof(Properties.Settings.Default.HomeLocation));
            Properties.Settings.Default.IsLocationServicesEnabled = TryGetValue(doc, Properties.Settings.Default.IsLocationServicesEnabled, nameof(Properties.Settings.Default.IsLocationServicesEnabled));
            Properties.Settings.Default.RoundTripTarget = TryGetValue(doc, Properties.Settings.Default.RoundTripTarget, nameof(Properties.Settings.Default.RoundTripTarget));
            // If this property is declared as GpxDistanceUnit, the dedicated overload reads a
            // number: 0 becomes Kilometres and any other integer becomes Miles.
            Properties.Settings.Default.CurrentDistanceUnit = TryGetValue(doc, Properties.Settings.Default.CurrentDistanceUnit, nameof(Properties.Settings.Default.CurrentDistanceUnit));
            Properties.Settings.Default.IsPOIsVisible = TryGetValue(doc, Properties.Settings.Default.IsPOIsVisible, nameof(Properties.Settings.Default.IsPOIsVisible));
            Properties.Settings.Default.MapCenterLatitude = TryGetValue(doc, Properties.Settings.Default.MapCenterLatitude, nameof(Properties.Settings.Default.MapCenterLatitude));
            Properties.Settings.Default.MapCenterLongitude = TryGetValue(doc, Properties.Settings.Default.MapCenterLongitude, nameof(Properties.Settings.Default.MapCenterLongitude));
            Properties.Settings.Default.MapZoomLevel = TryGetValue(doc, Properties.Settings.Default.MapZoomLevel, nameof(Properties.Settings.Default.MapZoomLevel));
            Properties.Settings.Default.IsHotelMapActive = TryGetValue(doc, Properties.Settings.Default.IsHotelMapActive, nameof(Properties.Settings.Default.IsHotelMapActive));
            Properties.Settings.Default.HotelMapUrl = TryGetValue(doc, Properties.Settings.Default.HotelMapUrl, nameof(Properties.Settings.Default.HotelMapUrl));
            Properties.Settings.Default.HotelSearchUrl = TryGetValue(doc, Properties.Settings.Default.HotelSearchUrl, nameof(Properties.Settings.Default.HotelSearchUrl));
            Properties.Settings.Default.InfoSitesFavoriteUrl = TryGetValue(doc, Properties.Settings.Default.InfoSitesFavoriteUrl, nameof(Properties.Settings.Default.InfoSitesFavoriteUrl));
            Properties.Settings.Default.IsDatabaseViewActive = TryGetValue(doc, Properties.Settings.Default.IsDatabaseViewActive, nameof(Properties.Settings.Default.IsDatabaseViewActive));
            Properties.Settings.Default.DatabaseViewHeight = TryGetValue(doc, Properties.Settings.Default.DatabaseViewHeight, nameof(Properties.Settings.Default.DatabaseViewHeight));
            Properties.Settings.Default.DatabaseConnectionString = TryGetValue(doc, Properties.Settings.Default.DatabaseConnectionString, nameof(Properties.Settings.Default.DatabaseConnectionString));
            Properties.Settings.Default.LastSelectedDatabaseCategory = TryGetValue(doc, Properties.Settings.Default.LastSelectedDatabaseCategory, nameof(Properties.Settings.Default.LastSelectedDatabaseCategory));
            Properties.Settings.Default.SupportedDevicePOIFolder = TryGetValue(doc, Properties.Settings.Default.SupportedDevicePOIFolder, nameof(Properties.Settings.Default.SupportedDevicePOIFolder));
            Properties.Settings.Default.GPSBabelFolder = TryGetValue(doc, Properties.Settings.Default.GPSBabelFolder, nameof(Properties.Settings.Default.GPSBabelFolder));
            Properties.Settings.Default.IsTracingEnabled = TryGetValue(doc, Properties.Settings.Default.IsTracingEnabled, nameof(Properties.Settings.Default.IsTracingEnabled));
            Properties.Settings.Default.IsDatabaseAvailable = TryGetValue(doc, Properties.Settings.Default.IsDatabaseAvailable, nameof(Properties.Settings.Default.IsDatabaseAvailable));
            Properties.Settings.Default.RouteConversionOption = TryGetValue(doc, Properties.Settings.Default.RouteConversionOption, nameof(Properties.Settings.Default.RouteConversionOption));
            Properties.Settings.Default.RoutingPreference = TryGetValue(doc, Properties.Settings.Default.RoutingPreference, nameof(Properties.Settings.Default.RoutingPreference));
            Properties.Settings.Default.IsInstantSharingEnabledOneDrive = TryGetValue(doc, Properties.Settings.Default.IsInstantSharingEnabledOneDrive, nameof(Properties.Settings.Default.IsInstantSharingEnabledOneDrive));
            Properties.Settings.Default.InstantSharingLocationOneDrive = TryGetValue(doc, Properties.Settings.Default.InstantSharingLocationOneDrive, nameof(Properties.Settings.Default.InstantSharingLocationOneDrive));
            Properties.Settings.Default.UIZoomFactor = TryGetValue(doc, Properties.Settings.Default.UIZoomFactor, nameof(Properties.Settings.Default.UIZoomFactor));
            Properties.Settings.Default.ShapingPointOption = TryGetValue(doc, Properties.Settings.Default.ShapingPointOption, nameof(Properties.Settings.Default.ShapingPointOption));
            Properties.Settings.Default.IsPushpinsEnabled = TryGetValue(doc, Properties.Settings.Default.IsPushpinsEnabled, nameof(Properties.Settings.Default.IsPushpinsEnabled));
            Properties.Settings.Default.POISearchDistance = TryGetValue(doc, Properties.Settings.Default.POISearchDistance, nameof(Properties.Settings.Default.POISearchDistance));
            Properties.Settings.Default.IsLocationAutoSearchEnabled = TryGetValue(doc, Properties.Settings.Default.IsLocationAutoSearchEnabled, nameof(Properties.Settings.Default.IsLocationAutoSearchEnabled));
            Properties.Settings.Default.InstantSharingLocationGoogleDrive = TryGetValue(doc, Properties.Settings.Default.InstantSharingLocationGoogleDrive, nameof(Properties.Settings.Default.InstantSharingLocationGoogleDrive));
            Properties.Settings.Default.InstantSharingLocationICloudDrive = TryGetValue(doc, Properties.Settings.Default.InstantSharingLocationICloudDrive, nameof(Properties.Settings.Default.InstantSharingLocationICloudDrive));
            Properties.Settings.Default.IsInstantSharingEnabledGoogleDrive = TryGetValue(doc, Properties.Settings.Default.IsInstantSharingEnabledGoogleDrive, nameof(Properties.Settings.Default.IsInstantSharingEnabledGoogleDrive));
            Properties.Settings.Default.IsInstantSharingEnabledICloudDrive = TryGetValue(doc, Properties.Settings.Default.IsInstantSharingEnabledICloudDrive, nameof(Properties.Settings.Default.IsInstantSharingEnabledICloudDrive));
            Properties.Settings.Default.DisplayStartPage = TryGetValue(doc, Properties.Settings.Default.DisplayStartPage, nameof(Properties.Settings.Default.DisplayStartPage));
            Properties.Settings.Default.TravelTimeOptionIndex = TryGetValue(doc, Properties.Settings.Default.TravelTimeOptionIndex, nameof(Properties.Settings.Default.TravelTimeOptionIndex));
            Properties.Settings.Default.LastPOIType = TryGetValue(doc, Properties.Settings.Default.LastPOIType, nameof(Properties.Settings.Default.LastPOIType));
            Properties.Settings.Default.LastPOICategory = TryGetValue(doc, Properties.Settings.Default.LastPOICategory, nameof(Properties.Settings.Default.LastPOICategory));
            Properties.Settings.Default.POIRoutingType = TryGetValue(doc, Properties.Settings.Default.POIRoutingType, nameof(Properties.Settings.Default.POIRoutingType));
            Properties.Settings.Default.KakimeterLevel = TryGetValue(doc, Properties.Settings.Default.KakimeterLevel, nameof(Properties.Settings.Default.KakimeterLevel));
            Properties.Settings.Default.IsAllanexEnabled = TryGetValue(doc, Properties.Settings.Default.IsAllanexEnabled, nameof(Properties.Settings.Default.IsAllanexEnabled));
            Properties.Settings.Default.CockpitWidthEnum = TryGetValue(doc, Properties.Settings.Default.CockpitWidthEnum, nameof(Properties.Settings.Default.CockpitWidthEnum));
            Properties.Settings.Default.VideoOptionsSlideList = TryGetValue(doc, Properties.Settings.Default.VideoOptionsSlideList, nameof(Properties.Settings.Default.VideoOptionsSlideList));
            Properties.Settings.Default.VideoOptionsPOILIst = TryGetValue(doc, Properties.Settings.Default.VideoOptionsPOILIst, nameof(Properties.Settings.Default.VideoOptionsPOILIst));
            Properties.Settings.Default.VideoOptionsTrackGUID = TryGetValue(doc, Properties.Settings.Default.VideoOptionsTrackGUID, nameof(Properties.Settings.Default.VideoOptionsTrackGUID));
            Properties.Settings.Default.VideoOptionsIsFullScreen = TryGetValue(doc, Properties.Settings.Default.VideoOptionsIsFullScreen, nameof(Properties.Settings.Default.VideoOptionsIsFullScreen));
            Properties.Settings.Default.VideoOptionsMapMode = TryGetValue(doc, Properties.Settings.Default.VideoOptionsMapMode, nameof(Properties.Settings.Default.VideoOptionsMapMode));
            Properties.Settings.Default.VideoOptionsLineColorIndex = TryGetValue(doc, Properties.Settings.Default.VideoOptionsLineColorIndex, nameof(Properties.Settings.Default.VideoOptionsLineColorIndex));
            Properties.Settings.Default.VideoOptionsRouteGUID = TryGetValue(doc, Properties.Settings.Default.VideoOptionsRouteGUID, nameof(Properties.Settings.Default.VideoOptionsRouteGUID));
            Properties.Settings.Default.ExportRouteFormat = TryGetValue(doc, Properties.Settings.Default.ExportRouteFormat, nameof(Properties.Settings.Default.ExportRouteFormat));
            Properties.Settings.Default.IsExportShapingPointsEnabled = TryGetValue(doc, Properties.Settings.Default.IsExportShapingPointsEnabled, nameof(Properties.Settings.Default.IsExportShapingPointsEnabled));
            Properties.Settings.Default.IsConnectedRoutesEnabled = TryGetValue(doc, Properties.Settings.Default.IsConnectedRoutesEnabled, nameof(Properties.Settings.Default.IsConnectedRoutesEnabled));
            Properties.Settings.Default.IsRouteVersioningEnabled = TryGetValue(doc, Properties.Settings.Default.IsRouteVersioningEnabled, nameof(Properties.Settings.Default.IsRouteVersioningEnabled));
            Properties.Settings.Default.RefineRouteMaxNumber = TryGetValue(doc, Properties.Settings.Default.RefineRouteMaxNumber, nameof(Properties.Settings.Default.RefineRouteMaxNumber));
            Properties.Settings.Default.WellKnownRouteLocation = TryGetValue(doc, Properties.Settings.Default.WellKnownRouteLocation, nameof(Properties.Settings.Default.WellKnownRouteLocation));
            Properties.Settings.Default.PersonalCesiumAccessToken = TryGetValue(doc, Properties.Settings.Default.PersonalCesiumAccessToken, nameof(Properties.Settings.Default.PersonalCesiumAccessToken));
            Properties.Settings.Default.SelectedRouteSortingCriteria = TryGetValue(doc, Properties.Settings.Default.SelectedRouteSortingCriteria, nameof(Properties.Settings.Default.SelectedRouteSortingCriteria));
            Properties.Settings.Default.IsShapingPointsEnabled = TryGetValue(doc, Properties.Settings.Default.IsShapingPointsEnabled, nameof(Properties.Settings.Default.IsShapingPointsEnabled));
            Properties.Settings.Default.ShapingPointOption = TryGetValue(doc, Properties.Settings.Default.ShapingPointOption, nameof(Properties.Settings.Default.ShapingPointOption));
            Properties.Settings.Default.LocationSearchMapMode = TryGetValue(doc, Properties.Settings.Default.LocationSearchMapMode, nameof(Properties.Settings.Default.LocationSearchMapMode));
            Properties.Settings.Default.LastDocXFolder = TryGetValue(doc, Properties.Settings.Default.LastDocXFolder, nameof(Properties.Settings.Default.LastDocXFolder));
            Properties.Settings.Default.AllanexPOIType = TryGetValue(doc, Properties.Settings.Default.AllanexPOIType, nameof(Properties.Settings.Default.AllanexPOIType));
            Properties.Settings.Default.SlideShowDirectory = TryGetValue(doc, Properties.Settings.Default.SlideShowDirectory, nameof(Properties.Settings.Default.SlideShowDirectory));
            Properties.Settings.Default.SetMapBoundsManually = TryGetValue(doc, Properties.Settings.Default.SetMapBoundsManually, nameof(Properties.Settings.Default.SetMapBoundsManually));
            Properties.Settings.Default.VideoOptionsLineWidth = TryGetValue(doc, Properties.Settings.Default.VideoOptionsLineWidth, nameof(Properties.Settings.Default.VideoOptionsLineWidth));
            Properties.Settings.Default.VideoOptionsLineOpacity = TryGetValue(doc, Properties.Settings.Default.VideoOptionsLineOpacity, nameof(Properties.Settings.Default.VideoOptionsLineOpacity));
            Properties.Settings.Default.VideoOptionsShowTrackOrRouteInfo = TryGetValue(doc, Properties.Settings.Default.VideoOptionsShowTrackOrRouteInfo, nameof(Properties.Settings.Default.VideoOptionsShowTrackOrRouteInfo));
            Properties.Settings.Default.DatabaseSortOrder = TryGetValue(doc, Properties.Settings.Default.DatabaseSortOrder, nameof(Properties.Settings.Default.DatabaseSortOrder));
            Properties.Settings.Default.DatabaseDefaultSortOrder = TryGetValue(doc, Properties.Settings.Default.DatabaseDefaultSortOrder, nameof(Properties.Settings.Default.DatabaseDefaultSortOrder));
            Properties.Settings.Default.PoiCsvColumnFormat01 = TryGetValue(doc, Properties.Settings.Default.PoiCsvColumnFormat01, nameof(Properties.Settings.Default.PoiCsvColumnFormat01));
            Properties.Settings.Default.PoiCsvColumnFormat02 = TryGetValue(doc, Properties.Settings.Default.PoiCsvColumnFormat02, nameof(Properties.Settings.Default.PoiCsvColumnFormat02));
            Properties.Settings.Default.PoiCsvColumnFormat03 = TryGetValue(doc, Properties.Settings.Default.PoiCsvColumnFormat03, nameof(Properties.Settings.Default.PoiCsvColumnFormat03));
            Properties.Settings.Default.PoiCsvColumnFormat04 = TryGetValue(doc, Properties.Settings.Default.PoiCsvColumnFormat04, nameof(Properties.Settings.Default.PoiCsvColumnFormat04));
            Properties.Settings.Default.PoiCsvColumnFormat05 = TryGetValue(doc, Properties.Settings.Default.PoiCsvColumnFormat05, nameof(Properties.Settings.Default.PoiCsvColumnFormat05));
            Properties.Settings.Default.PoiCsvColumnFormat06 = TryGetValue(doc, Properties.Settings.Default.PoiCsvColumnFormat06, nameof(Properties.Settings.Default.PoiCsvColumnFormat06));
            Properties.Settings.Default.PoiCsvColumnFormat07 = TryGetValue(doc, Properties.Settings.Default.PoiCsvColumnFormat07, nameof(Properties.Settings.Default.PoiCsvColumnFormat07));
            Properties.Settings.Default.PoiCsvFormatDelimiter = TryGetValue(doc, Properties.Settings.Default.PoiCsvFormatDelimiter, nameof(Properties.Settings.Default.PoiCsvFormatDelimiter));
            Properties.Settings.Default.PoiCsvColumnFormat08 = TryGetValue(doc, Properties.Settings.Default.PoiCsvColumnFormat08, nameof(Properties.Settings.Default.PoiCsvColumnFormat08));
            Properties.Settings.Default.PoiCsvColumnFormat09 = TryGetValue(doc, Properties.Settings.Default.PoiCsvColumnFormat09, nameof(Properties.Settings.Default.PoiCsvColumnFormat09));
            Properties.Settings.Default.PoiCsvColumnFormat10 = TryGetValue(doc, Properties.Settings.Default.PoiCsvColumnFormat10, nameof(Properties.Settings.Default.PoiCsvColumnFormat10));
            Properties.Settings.Default.PoiCsvColumnFormat11 = TryGetValue(doc, Properties.Settings.Default.PoiCsvColumnFormat11, nameof(Properties.Settings.Default.PoiCsvColumnFormat11));
            Properties.Settings.Default.PoiCsvColumnFormat12 = TryGetValue(doc, Properties.Settings.Default.PoiCsvColumnFormat12, nameof(Properties.Settings.Default.PoiCsvColumnFormat12));
            Properties.Settings.Default.CurrentVehicleGuid = TryGetValue(doc, Properties.Settings.Default.CurrentVehicleGuid, nameof(Properties.Settings.Default.CurrentVehicleGuid));
            Properties.Settings.Default.CurrentRoutingProfileGuid = TryGetValue(doc, Properties.Settings.Default.CurrentRoutingProfileGuid, nameof(Properties.Settings.Default.CurrentRoutingProfileGuid));
            Properties.Settings.Default.LastEntityType = TryGetValue(doc, Properties.Settings.Default.LastEntityType, nameof(Properties.Settings.Default.LastEntityType));
            Properties.Settings.Default.MaxNumberOfSearchResults = TryGetValue(doc, Properties.Settings.Default.MaxNumberOfSearchResults, nameof(Properties.Settings.Default.MaxNumberOfSearchResults));
            Properties.Settings.Default.PowerSearchMapMode = TryGetValue(doc, Properties.Settings.Default.PowerSearchMapMode, nameof(Properties.Settings.Default.PowerSearchMapMode));
            Properties.Settings.Default.POIFinderTypesCSV = TryGetValue(doc, Properties.Settings.Default.POIFinderTypesCSV, nameof(Properties.Settings.Default.POIFinderTypesCSV));
            Properties.Settings.Default.POIFinderCategoriesCSV = TryGetValue(doc, Properties.Settings.Default.POIFinderCategoriesCSV, nameof(Properties.Settings.Default.POIFinderCategoriesCSV));
            Properties.Settings.Default.POIFinderIsCleanMapEnabled = TryGetValue(doc, Properties.Settings.Default.POIFinderIsCleanMapEnabled, nameof(Properties.Settings.Default.POIFinderIsCleanMapEnabled));
            Properties.Settings.Default.Terrain3DIsSyncEnabled = TryGetValue(doc, Properties.Settings.Default.Terrain3DIsSyncEnabled, nameof(Properties.Settings.Default.Terrain3DIsSyncEnabled));
            Properties.Settings.Default.Terrain3DIsShowFogEnabled = TryGetValue(doc, Properties.Settings.Default.Terrain3DIsShowFogEnabled, nameof(Properties.Settings.Default.Terrain3DIsShowFogEnabled));
            Properties.Settings.Default.Terrain3DIsShowBuildingsEnabled = TryGetValue(doc, Properties.Settings.Default.Terrain3DIsShowBuildingsEnabled, nameof(Properties.Settings.Default.Terrain3DIsShowBuildingsEnabled));
            Properties.Settings.Default.Terrain3DIsShowLabelsEnabled = TryGetValue(doc, Properties.Settings.Default.Terrain3DIsShowLabelsEnabled, nameof(Properties.Settings.Default.Terrain3DIsShowLabelsEnabled));
            Properties.Settings.Default.Terrain3DIsShowWaterEnabled = TryGetValue(doc, Properties.Settings.Default.Terrain3DIsShowWaterEnabled, nameof(Properties.Settings.Default.Terrain3DIsShowWaterEnabled));
            Properties.Settings.Default.Terrain3DIsLightningEnabled = TryGetValue(doc, Properties.Settings.Default.Terrain3DIsLightningEnabled, nameof(Properties.Settings.Default.Terrain3DIsLightningEnabled));
            Properties.Settings.Default.RefinementIndividualNumber = TryGetValue(doc, Properties.Settings.Default.RefinementIndividualNumber, nameof(Properties.Settings.Default.RefinementIndividualNumber));
            Properties.Settings.Default.RoutingResultsViewSideBar = TryGetValue(doc, Properties.Settings.Default.RoutingResultsViewSideBar, nameof(Properties.Settings.Default.RoutingResultsViewSideBar));
            Properties.Settings.Default.RoutingResultsViewIsPinned = TryGetValue(doc, Properties.Settings.Default.RoutingResultsViewIsPinned, nameof(Properties.Settings.Default.RoutingResultsViewIsPinned));
            Properties.Settings.Default.POILoaderFolder = TryGetValue(doc, Properties.Settings.Default.POILoaderFolder, nameof(Properties.Settings.Default.POILoaderFolder));
            Properties.Settings.Default.POIExportAlarmDistance = TryGetValue(doc, Properties.Settings.Default.POIExportAlarmDistance, nameof(Properties.Settings.Default.POIExportAlarmDistance));
            Properties.Settings.Default.POIExportWarningSound = TryGetValue(doc, Properties.Settings.Default.POIExportWarningSound, nameof(Properties.Settings.Default.POIExportWarningSound));
            Properties.Settings.Default.POIExportProcedure = TryGetValue(doc, Properties.Settings.Default.POIExportProcedure, nameof(Properties.Settings.Default.POIExportProcedure));
            Properties.Settings.Default.POIImportProcedure = TryGetValue(doc, Properties.Settings.Default.POIImportProcedure, nameof(Properties.Settings.Default.POIImportProcedure));
            Properties.Settings.Default.POIExportDirectory = TryGetValue(doc, Properties.Settings.Default.POIExportDirectory, nameof(Properties.Settings.Default.POIExportDirectory));
            Properties.Settings.Default.POIExportSimpleFilenames = TryGetValue(doc, Properties.Settings.Default.POIExportSimpleFilenames, nameof(Properties.Settings.Default.POIExportSimpleFilenames));
            Properties.Settings.Default.POIExportIsValidateAddressEnabled = TryGetValue(doc, Properties.Settings.Default.POIExportIsValidateAddressEnabled, nameof(Properties.Settings.Default.POIExportIsValidateAddressEnabled));
            Properties.Settings.Default.IsHeadingLocked = TryGetValue(doc, Properties.Settings.Default.IsHeadingLocked, nameof(Properties.Settings.Default.IsHeadingLocked));
            Properties.Settings.Default.IsZoomLocked = TryGetValue(doc, Properties.Settings.Default.IsZoomLocked, nameof(Properties.Settings.Default.IsZoomLocked));
            Properties.Settings.Default.WarningsFilterValues = TryGetValue(doc, Properties.Settings.Default.WarningsFilterValues, nameof(Properties.Settings.Default.WarningsFilterValues));
            Properties.Settings.Default.ShopTitle = TryGetValue(doc, Properties.Settings.Default.ShopTitle, nameof(Properties.Settings.Default.ShopTitle));
            Properties.Settings.Default.ShopUrl = TryGetValue(doc, Properties.Settings.Default.ShopUrl, nameof(Properties.Settings.Default.ShopUrl));
            Properties.Settings.Default.CustomShopTitle = TryGetValue(doc, Properties.Settings.Default.CustomShopTitle, nameof(Properties.Settings.Default.CustomShopTitle));
            Properties.Settings.Default.CustomShopUrl = TryGetValue(doc, Properties.Settings.Default.CustomShopUrl, nameof(Properties.Settings.Default.CustomShopUrl));
            Properties.Settings.Default.WayPointImportOption = TryGetValue(doc, Properties.Settings.Default.WayPointImportOption, nameof(Properties.Settings.Default.WayPointImportOption));
            Properties.Settings.Default.IsSkipDuplicatePOIsEnabled = TryGetValue(doc, Properties.Settings.Default.IsSkipDuplicatePOIsEnabled, nameof(Properties.Settings.Default.IsSkipDuplicatePOIsEnabled));
            Properties.Settings.Default.LastXlsXFolder = TryGetValue(doc, Properties.Settings.Default.LastXlsXFolder, nameof(Properties.Settings.Default.LastXlsXFolder));
            Properties.Settings.Default.IsStickyNotesEnabled = TryGetValue(doc, Properties.Settings.Default.IsStickyNotesEnabled, nameof(Properties.Settings.Default.IsStickyNotesEnabled));
            Properties.Settings.Default.IsSynchronizeAllEnabled = TryGetValue(doc, Properties.Settings.Default.IsSynchronizeAllEnabled, nameof(Properties.Settings.Default.IsSynchronizeAllEnabled));
            Properties.Settings.Default.SynchronizeAllDirectory = TryGetValue(doc, Properties.Settings.Default.SynchronizeAllDirectory, nameof(Properties.Settings.Default.SynchronizeAllDirectory));
            Properties.Settings.Default.IsImportActiveTracksEnabled = TryGetValue(doc, Properties.Settings.Default.IsImportActiveTracksEnabled, nameof(Properties.Settings.Default.IsImportActiveTracksEnabled));
            Properties.Settings.Default.IsImportActiveRoutesEnabled = TryGetValue(doc, Properties.Settings.Default.IsImportActiveRoutesEnabled, nameof(Properties.Settings.Default.IsImportActiveRoutesEnabled));
            Properties.Settings.Default.IsImportActivePOIsEnabled = TryGetValue(doc, Properties.Settings.Default.IsImportActivePOIsEnabled, nameof(Properties.Settings.Default.IsImportActivePOIsEnabled));
            Properties.Settings.Default.IsImportDatabaseTracksEnabled = TryGetValue(doc, Properties.Settings.Default.IsImportDatabaseTracksEnabled, nameof(Properties.Settings.Default.IsImportDatabaseTracksEnabled));
            Properties.Settings.Default.IsImportDatabaseRoutesEnabled = TryGetValue(doc, Properties.Settings.Default.IsImportDatabaseRoutesEnabled, nameof(Properties.Settings.Default.IsImportDatabaseRoutesEnabled));
            Properties.Settings.Default.IsImportDatabasePOIsEnabled = TryGetValue(doc, Properties.Settings.Default.IsImportDatabasePOIsEnabled, nameof(Properties.Settings.Default.IsImportDatabasePOIsEnabled));
            Properties.Settings.Default.IsClipboardMonitorAvailable = TryGetValue(doc, Properties.Settings.Default.IsClipboardMonitorAvailable, nameof(Properties.Settings.Default.IsClipboardMonitorAvailable));
            Properties.Settings.Default.IsClipboardMonitorEnabled = TryGetValue(doc, Properties.Settings.Default.IsClipboardMonitorEnabled, nameof(Properties.Settings.Default.IsClipboardMonitorEnabled));
            Properties.Settings.Default.SelectedUserProfile = TryGetValue(doc, Properties.Settings.Default.SelectedUserProfile, nameof(Properties.Settings.Default.SelectedUserProfile));
            Properties.Settings.Default.IsSelectUserProfileEnabled = TryGetValue(doc, Properties.Settings.Default.IsSelectUserProfileEnabled, nameof(Properties.Settings.Default.IsSelectUserProfileEnabled));
            Properties.Settings.Default.IsCampSiteFinderAvailable = TryGetValue(doc, Properties.Settings.Default.IsCampSiteFinderAvailable, nameof(Properties.Settings.Default.IsCampSiteFinderAvailable));
            Properties.Settings.Default.IsRVParkingPitchFinderAvailable = TryGetValue(doc, Properties.Settings.Default.IsRVParkingPitchFinderAvailable, nameof(Properties.Settings.Default.IsRVParkingPitchFinderAvailable));
            Properties.Settings.Default.LastSelectedExportRouteFavorite = TryGetValue(doc, Properties.Settings.Default.LastSelectedExportRouteFavorite, nameof(Properties.Settings.Default.LastSelectedExportRouteFavorite));
            Properties.Settings.Default.IsImportUSBTracksEnabled = TryGetValue(doc, Properties.Settings.Default.IsImportUSBTracksEnabled, nameof(Properties.Settings.Default.IsImportUSBTracksEnabled));
            Properties.Settings.Default.IsImportUSBRoutesEnabled = TryGetValue(doc, Properties.Settings.Default.IsImportUSBRoutesEnabled, nameof(Properties.Settings.Default.IsImportUSBRoutesEnabled));
            Properties.Settings.Default.IsImportUSBPOIsEnabled = TryGetValue(doc, Properties.Settings.Default.IsImportUSBPOIsEnabled, nameof(Properties.Settings.Default.IsImportUSBPOIsEnabled));
            Properties.Settings.Default.IsImportUSBScreenshotsEnabled = TryGetValue(doc, Properties.Settings.Default.IsImportUSBScreenshotsEnabled, nameof(Properties.Settings.Default.IsImportUSBScreenshotsEnabled));
            Properties.Settings.Default.OneDriveRootDirectory = TryGetValue(doc, Properties.Settings.Default.OneDriveRootDirectory, nameof(Properties.Settings.Default.OneDriveRootDirectory));
            Properties.Settings.Default.IsWindowPositionManagerEnabled = TryGetValue(doc, Properties.Settings.Default.IsWindowPositionManagerEnabled, nameof(Properties.Settings.Default.IsWindowPositionManagerEnabled));
            Properties.Settings.Default.IsTrackVersioningEnabled = TryGetValue(doc, Properties.Settings.Default.IsTrackVersioningEnabled, nameof(Properties.Settings.Default.IsTrackVersioningEnabled));
            Properties.Settings.Default.IsGeoCachingEnabled = TryGetValue(doc, Properties.Settings.Default.IsGeoCachingEnabled, nameof(Properties.Settings.Default.IsGeoCachingEnabled));
            Properties.Settings.Default.IsOnlineManagementEnabled = TryGetValue(doc, Properties.Settings.Default.IsOnlineManagementEnabled, nameof(Properties.Settings.Default.IsOnlineManagementEnabled));
            Properties.Settings.Default.IsAidenEnabled = TryGetValue(doc, Properties.Settings.Default.IsAidenEnabled, nameof(Properties.Settings.Default.IsAidenEnabled));
            Properties.Settings.Default.LastAidenFolder = TryGetValue(doc, Properties.Settings.Default.LastAidenFolder, nameof(Properties.Settings.Default.LastAidenFolder));
            Properties.Settings.Default.LastBMWBimmerExportFolder = TryGetValue(doc, Properties.Settings.Default.LastBMWBimmerExportFolder, nameof(Properties.Settings.Default.LastBMWBimmerExportFolder));
            Properties.Settings.Default.LastExportRoutePictureFolder = TryGetValue(doc, Properties.Settings.Default.LastExportRoutePictureFolder, nameof(Properties.Settings.Default.LastExportRoutePictureFolder));
            Properties.Settings.Default.IsTrafficMapEnabled = TryGetValue(doc, Properties.Settings.Default.IsTrafficMapEnabled, nameof(Properties.Settings.Default.IsTrafficMapEnabled));
            Properties.Settings.Default.IsWeatherMapEnabled = TryGetValue(doc, Properties.Settings.Default.IsWeatherMapEnabled, nameof(Properties.Settings.Default.IsWeatherMapEnabled));
            Properties.Settings.Default.IsGasStationFinderEnabled = TryGetValue(doc, Properties.Settings.Default.IsGasStationFinderEnabled, nameof(Properties.Settings.Default.IsGasStationFinderEnabled));
            Properties.Settings.Default.IsPOIPowerSearchEnabled = TryGetValue(doc, Properties.Settings.Default.IsPOIPowerSearchEnabled, nameof(Properties.Settings.Default.IsPOIPowerSearchEnabled));
            Properties.Settings.Default.Is3DTerrainViewerEnabled = TryGetValue(doc, Properties.Settings.Default.Is3DTerrainViewerEnabled, nameof(Properties.Settings.Default.Is3DTerrainViewerEnabled));
            Properties.Settings.Default.IsGoogleEarthViewerEnabled = TryGetValue(doc, Properties.Settings.Default.IsGoogleEarthViewerEnabled, nameof(Properties.Settings.Default.IsGoogleEarthViewerEnabled));
            Properties.Settings.Default.IsGoogleMapsViewerEnabled = TryGetValue(doc, Properties.Settings.Default.IsGoogleMapsViewerEnabled, nameof(Properties.Settings.Default.IsGoogleMapsViewerEnabled));
            Properties.Settings.Default.IsAutoCollapseMainMenuEnabled = TryGetValue(doc, Properties.Settings.Default.IsAutoCollapseMainMenuEnabled, nameof(Properties.Settings.Default.IsAutoCollapseMainMenuEnabled));
            Properties.Settings.Default.RoutingTimeout = TryGetValue(doc, Properties.Settings.Default.RoutingTimeout, nameof(Properties.Settings.Default.RoutingTimeout));
            Properties.Settings.Default.SelectedExportBehavior = TryGetValue(doc, Properties.Settings.Default.SelectedExportBehavior, nameof(Properties.Settings.Default.SelectedExportBehavior));
            Properties.Settings.Default.SelectedImportPeriod = TryGetValue(doc, Properties.Settings.Default.SelectedImportPeriod, nameof(Properties.Settings.Default.SelectedImportPeriod));
            Properties.Settings.Default.IsMultipleModelessWindowsEnabled = TryGetValue(doc, Properties.Settings.Default.IsMultipleModelessWindowsEnabled, nameof(Properties.Settings.Default.IsMultipleModelessWindowsEnabled));
            Properties.Settings.Default.AIViewFontSize = TryGetValue(doc, Properties.Settings.Default.AIViewFontSize, nameof(Properties.Settings.Default.AIViewFontSize));
            Properties.Settings.Default.UserName = TryGetValue(doc, Properties.Settings.Default.UserName, nameof(Properties.Settings.Default.UserName));
            Properties.Settings.Default.Email = TryGetValue(doc, Properties.Settings.Default.Email, nameof(Properties.Settings.Default.Email));
            Properties.Settings.Default.Password = TryGetValue(doc, Properties.Settings.Default.Password, nameof(Properties.Settings.Default.Password));
            Properties.Settings.Default.IsOnlineSearchActive = TryGetValue(doc, Properties.Settings.Default.IsOnlineSearchActive, nameof(Properties.Settings.Default.IsOnlineSearchActive));
            Properties.Settings.Default.IsAutomaticRoutingEnabled = TryGetValue(doc, Properties.Settings.Default.IsAutomaticRoutingEnabled, nameof(Properties.Settings.Default.IsAutomaticRoutingEnabled));
            Properties.Settings.Default.IsExportRouteSettingsFilterEnabled = TryGetValue(doc, Properties.Settings.Default.IsExportRouteSettingsFilterEnabled, nameof(Properties.Settings.Default.IsExportRouteSettingsFilterEnabled));
            Properties.Settings.Default.IsBreaksVisible = TryGetValue(doc, Properties.Settings.Default.IsBreaksVisible, nameof(Properties.Settings.Default.IsBreaksVisible));
            Properties.Settings.Default.IsAutoSaveChangesEnabled = TryGetValue(doc, Properties.Settings.Default.IsAutoSaveChangesEnabled, nameof(Properties.Settings.Default.IsAutoSaveChangesEnabled));
            Properties.Settings.Default.RangeMarkerDistance = TryGetValue(doc, Properties.Settings.Default.RangeMarkerDistance, nameof(Properties.Settings.Default.RangeMarkerDistance));
            Properties.Settings.Default.RangeMarkerColorHex = TryGetValue(doc, Properties.Settings.Default.RangeMarkerColorHex, nameof(Properties.Settings.Default.RangeMarkerColorHex));
            Properties.Settings.Default.RangeMarkerWidth = TryGetValue(doc, Properties.Settings.Default.RangeMarkerWidth, nameof(Properties.Settings.Default.RangeMarkerWidth));
            Properties.Settings.Default.RangeMarkerOpacity = TryGetValue(doc, Properties.Settings.Default.RangeMarkerOpacity, nameof(Properties.Settings.Default.RangeMarkerOpacity));
            Properties.Settings.Default.IsQuickRouteAutoNamingEnabled = TryGetValue(doc, Properties.Settings.Default.IsQuickRouteAutoNamingEnabled, nameof(Properties.Settings.Default.IsQuickRouteAutoNamingEnabled));
            Properties.Settings.Default.IsImportExportSettingsEnabled = TryGetValue(doc, Properties.Settings.Default.IsImportExportSettingsEnabled, nameof(Properties.Settings.Default.IsImportExportSettingsEnabled));
            Properties.Settings.Default.CurrentTrackDisplayOption = TryGetValue(doc, Properties.Settings.Default.CurrentTrackDisplayOption, nameof(Properties.Settings.Default.CurrentTrackDisplayOption));
            Properties.Settings.Default.CurrentRouteDisplayOption = TryGetValue(doc, Properties.Settings.Default.CurrentRouteDisplayOption, nameof(Properties.Settings.Default.CurrentRouteDisplayOption));
            Properties.Settings.Default.IsMainMenuEnabled = TryGetValue(doc, Properties.Settings.Default.IsMainMenuEnabled, nameof(Properties.Settings.Default.IsMainMenuEnabled));
            Properties.Settings.Default.IsHEREMapsEnabled = TryGetValue(doc, Properties.Settings.Default.IsHEREMapsEnabled, nameof(Properties.Settings.Default.IsHEREMapsEnabled));
            Properties.Settings.Default.IsAzureMapsEnabled = TryGetValue(doc, Properties.Settings.Default.IsAzureMapsEnabled, nameof(Properties.Settings.Default.IsAzureMapsEnabled));
            Properties.Settings.Default.IsGoogleMapsEnabled = TryGetValue(doc, Properties.Settings.Default.IsGoogleMapsEnabled, nameof(Properties.Settings.Default.IsGoogleMapsEnabled));
            Properties.Settings.Default.IsSpeedCameraFinderEnabled = TryGetValue(doc, Properties.Settings.Default.IsSpeedCameraFinderEnabled, nameof(Properties.Settings.Default.IsSpeedCameraFinderEnabled));
            Properties.Settings.Default.PersonalAzureMapsApiKey = TryGetValue(doc, Properties.Settings.Default.PersonalAzureMapsApiKey, nameof(Properties.Settings.Default.PersonalAzureMapsApiKey));
            Properties.Settings.Default.PersonalHereMapsApiKey = TryGetValue(doc, Properties.Settings.Default.PersonalHereMapsApiKey, nameof(Properties.Settings.Default.PersonalHereMapsApiKey));
            Properties.Settings.Default.PersonalGoogleMapsApiKey = TryGetValue(doc, Properties.Settings.Default.PersonalGoogleMapsApiKey, nameof(Properties.Settings.Default.PersonalGoogleMapsApiKey));
            Properties.Settings.Default.PersonalGraphHopperMapsApiKey = TryGetValue(doc, Properties.Settings.Default.PersonalGraphHopperMapsApiKey, nameof(Properties.Settings.Default.PersonalGraphHopperMapsApiKey));
            Properties.Settings.Default.RoundtripAverageDistance = TryGetValue(doc, Properties.Settings.Default.RoundtripAverageDistance, nameof(Properties.Settings.Default.RoundtripAverageDistance));
            Properties.Settings.Default.RoundtripHeading = TryGetValue(doc, Properties.Settings.Default.RoundtripHeading, nameof(Properties.Settings.Default.RoundtripHeading));
            Properties.Settings.Default.RoundtripTransportationMode = TryGetValue(doc, Properties.Settings.Default.RoundtripTransportationMode, nameof(Properties.Settings.Default.RoundtripTransportationMode));
            Properties.Settings.Default.RoundtripRemoveDeadEnds = TryGetValue(doc, Properties.Settings.Default.RoundtripRemoveDeadEnds, nameof(Properties.Settings.Default.RoundtripRemoveDeadEnds));
            Properties.Settings.Default.RoundtripStartLocation = TryGetValue(doc, Properties.Settings.Default.RoundtripStartLocation, nameof(Properties.Settings.Default.RoundtripStartLocation));
            Properties.Settings.Default.RoundtripStartLocationName = TryGetValue(doc, Properties.Settings.Default.RoundtripStartLocationName, nameof(Properties.Settings.Default.RoundtripStartLocationName));
            Properties.Settings.Default.WeatherForecastNumberOfDays = TryGetValue(doc, Properties.Settings.Default.WeatherForecastNumberOfDays, nameof(Properties.Settings.Default.WeatherForecastNumberOfDays));
            Properties.Settings.Default.IsWeatherForecasUpdateAutomaticallyEnabled = TryGetValue(doc, Properties.Settings.Default.IsWeatherForecasUpdateAutomaticallyEnabled, nameof(Properties.Settings.Default.IsWeatherForecasUpdateAutomaticallyEnabled));
            Properties.Settings.Default.IsRenameRoutePointsAutomaticallyEnabled = TryGetValue(doc, Properties.Settings.Default.IsRenameRoutePointsAutomaticallyEnabled, nameof(Properties.Settings.Default.IsRenameRoutePointsAutomaticallyEnabled));
            Properties.Settings.Default.AllanexWaypointType = TryGetValue(doc, Properties.Settings.Default.AllanexWaypointType, nameof(Properties.Settings.Default.AllanexWaypointType));
            Properties.Settings.Default.AllanexDisplayMap = TryGetValue(doc, Properties.Settings.Default.AllanexDisplayMap, nameof(Properties.Settings.Default.AllanexDisplayMap));
            Properties.Settings.Default.AllanexWindingnessLevel = TryGetValue(doc, Properties.Settings.Default.AllanexWindingnessLevel, nameof(Properties.Settings.Default.AllanexWindingnessLevel));
            Properties.Settings.Default.AllanexTryAvoidUTurns = TryGetValue(doc, Properties.Settings.Default.AllanexTryAvoidUTurns, nameof(Properties.Settings.Default.AllanexTryAvoidUTurns));
            Properties.Settings.Default.IsAbsoluteElevationMappingEnabled = TryGetValue(doc, Properties.Settings.Default.IsAbsoluteElevationMappingEnabled, nameof(Properties.Settings.Default.IsAbsoluteElevationMappingEnabled));
            Properties.Settings.Default.IsPowerSearchCategoryFilterActive = TryGetValue(doc, Properties.Settings.Default.IsPowerSearchCategoryFilterActive, nameof(Properties.Settings.Default.IsPowerSearchCategoryFilterActive));
            Properties.Settings.Default.IsCustomSplittingEnabled = TryGetValue(doc, Properties.Settings.Default.IsCustomSplittingEnabled, nameof(Properties.Settings.Default.IsCustomSplittingEnabled));
            Properties.Settings.Default.CustomSplittingValues = TryGetValue(doc, Properties.Settings.Default.CustomSplittingValues, nameof(Properties.Settings.Default.CustomSplittingValues));
            Properties.Settings.Default.AIRoutingBrowserZoomFactor = TryGetValue(doc, Properties.Settings.Default.AIRoutingBrowserZoomFactor, nameof(Properties.Settings.Default.AIRoutingBrowserZoomFactor));
            Properties.Settings.Default.AIRoutingSelectedPromptFilename = TryGetValue(doc, Properties.Settings.Default.AIRoutingSelectedPromptFilename, nameof(Properties.Settings.Default.AIRoutingSelectedPromptFilename));
            Properties.Settings.Default.IsSurfaceProfileUsageEnabled = TryGetValue(doc, Properties.Settings.Default.IsSurfaceProfileUsageEnabled, nameof(Properties.Settings.Default.IsSurfaceProfileUsageEnabled));
            Properties.Settings.Default.AiRoutingStart = TryGetValue(doc, Properties.Settings.Default.AiRoutingStart, nameof(Properties.Settings.Default.AiRoutingStart));
            Properties.Settings.Default.AiRoutingVias = TryGetValue(doc, Properties.Settings.Default.AiRoutingVias, nameof(Properties.Settings.Default.AiRoutingVias));
            Properties.Settings.Default.AiRoutingEnd = TryGetValue(doc, Properties.Settings.Default.AiRoutingEnd, nameof(Properties.Settings.Default.AiRoutingEnd));
            // The last value read from the file; the lines after it do not take values from the
            // document.
            Properties.Settings.Default.CurrentLicenseKey = TryGetValue(doc, Properties.Settings.Default.CurrentLicenseKey, nameof(Properties.Settings.Default.CurrentLicenseKey));

            // Set to true unconditionally on every import, whether or not the file contains this
            // setting.
            Properties.Settings.Default.IsShowAllPushpinsActive = true;

            // Copies the four personal API keys from the freshly imported settings into the
            // matching view model properties. Whatever those setters do then runs with the
            // imported values.
            mainViewModel.SettingsViewModel.PersonalAzureMapsApiKey = Properties.Settings.Default.PersonalAzureMapsApiKey;
            mainViewModel.SettingsViewModel.PersonalHereMapsApiKey = Properties.Settings.Default.PersonalHereMapsApiKey;
            mainViewModel.SettingsViewModel.PersonalGoogleMapsApiKey = Properties.Settings.Default.PersonalGoogleMapsApiKey;
            mainViewModel.SettingsViewModel.PersonalGraphHopperMapsApiKey = Properties.Settings.Default.PersonalGraphHopperMapsApiKey;

            // Raises the view model's change notification with no argument first, then with the
            // explicit names below, so bindings to these properties re-read the values now held in
            // the settings.
            settings.OnPropertyChanged();
            // Each name is built with nameof against SettingsViewModel, so renaming one of these
            // properties updates these calls too.
            settings.OnPropertyChanged(nameof(SettingsViewModel.CurrentDistanceUnit));
            settings.OnPropertyChanged(nameof(SettingsViewModel.CurrentActionButtonSize));
            settings.OnPropertyChanged(nameof(SettingsViewModel.IsSynchronizeAllEnabled));
            settings.OnPropertyChanged(nameof(SettingsViewModel.IsInstantSharingEnabledOneDrive));
            settings.OnPropertyChanged(nameof(SettingsViewModel.IsInstantSharingEnabledGoogleDrive));
            settings.OnPropertyChanged(nameof(SettingsViewModel.IsInstantSharingEnabledICloudDrive));
            settings.OnPropertyChanged(nameof(SettingsViewModel.IsClipboardMonitorAvailable));
            settings.OnPropertyChanged(nameof(SettingsViewModel.IsAutomaticRoutingEnabled));
        }

        /// <summary>
        /// Finds the setting element whose first attribute equals elementName, at any depth below a
        /// DorsaTia.Properties.Settings element. It returns the first match, or null when nothing
        /// matches. Any exception during the search is traced and also gives null, so callers
        /// cannot tell a missing setting from a malformed one.
        /// </summary>
        private static XElement GetXElement(XDocument document, string elementName)
        {
            try
            {
                // On an XDocument, Descendants includes the root element. That is why this finds
                // the section whether it is the root, as in an exported .tds file, or nested
                // inside configuration and userSettings, as in a full user.config.
                var dorsaTiaProperties = document.Descendants("DorsaTia.Properties.Settings");
                // Collects the setting elements under the section in document order. The search is
                // linear, and each import call repeats it for every property.
                var propSets = dorsaTiaProperties.Descendants("setting");
                foreach (var prop in propSets)
                {
                    // Matches on the first attribute, whatever it is called. In the user.config
                    // layout that is the name attribute, for example <setting name="MapZoomLevel"
                    // serializeAs="String">. A setting element with no attributes makes
                    // FirstAttribute null, and the resulting exception ends the whole search with
                    // null.
                    if (prop.FirstAttribute.Value == elementName)
                    {
                        // The first match wins. Any later element with the same name is never
                        // read.
                        return prop;
                    }
                }
            }
            catch (Exception ex)
            {
                // Traces only the message, under the Error category, and falls through to return
                // null.
                Trace.WriteLine("SettingsHelper.TryGetValue failed: " + ex.Message, "Error");
            }
            // Null tells every caller to keep its default value.
            return null;
        }

        /// <summary>
        /// String overload. It returns the setting element's text content unchanged. An empty value
        /// element gives an empty string, not the default. Only a missing element, or an exception
        /// during the search, falls back to defaultValue.
        /// </summary>
        static string TryGetValue(XDocument userSettings, string defaultValue, string propertyName)
        {
            try
            {
                var setting = GetXElement(userSettings, propertyName);
                if (setting != null)
                {
                    // Value is the concatenated text of every text node inside the setting
                    // element. With the usual <value>text</value> layout, that is exactly the
                    // stored text.
                    return setting.Value;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("SettingsHelper.TryGetValue failed: " + ex.Message, "Error");
            }
            // Reached when the element is missing or the lookup throws, so the property keeps what
            // it held before.
            return defaultValue;
        }

        /// <summary>
        /// Parses the stored text as a WindowState. Missing elements and unparsable text both give
        /// defaultValue.
        /// </summary>
        static WindowState TryGetValue(XDocument userSettings, WindowState defaultValue, string propertyName)
        {
            try
            {
                var setting = GetXElement(userSettings, propertyName);
                if (setting != null)
                {
                    // Enum.Parse here is case-sensitive. It accepts member names such as Normal or
                    // Maximized, and also numeric strings such as "2", which gives the member
                    // whose value is 2.
                    return (WindowState)Enum.Parse(typeof(WindowState), setting.Value);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("SettingsHelper.TryGetValue failed: " + ex.Message, "Error");
            }
            return defaultValue;
        }

        /// <summary>
        /// Parses a location stored as "latitude,longitude" with a dot as the decimal separator.
        /// For example, "47.5,8.25" gives latitude 47.5 and longitude 8.25. Text with fewer than
        /// two parts, or a part that is not a number, keeps defaultValue.
        /// </summary>
        static Location TryGetValue(XDocument userSettings, Location defaultValue, string propertyName)
        {
            try
            {
                var setting = GetXElement(userSettings, propertyName);
                if (setting != null)
                {
                    // RemoveEmptyEntries drops empty pieces, so "47.5,,8.25" still gives two
                    // values. ",8.25" gives only one, which fails the length check below.
                    string[] values = setting.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    // Parts after the second are ignored, so "47.5,8.25,400" reads the same as
                    // "47.5,8.25".
                    if (values.Length >= 2)
                    {
                        // The invariant culture is required because the comma already separates
                        // the two numbers. Parsing under a culture that writes decimals with a
                        // comma would misread the text.
                        var latitude = double.Parse(values[0], CultureInfo.InvariantCulture);
                        var longitude = double.Parse(values[1], CultureInfo.InvariantCulture);
                        return new Location(latitude, longitude);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("SettingsHelper.TryGetValue failed: " + ex.Message, "Error");
            }
            return defaultValue;
        }

        /// <summary>
        /// Finds the supported culture whose ISOCode equals the stored text exactly, so the
        /// comparison is case-sensitive. defaultValue is used only when the element is missing or
        /// the lookup throws. Text that matches no supported culture gives FirstOrDefault's result
        /// for no match, not defaultValue.
        /// </summary>
        static UiCulture TryGetValue(XDocument userSettings, UiCulture defaultValue, string propertyName)
        {
            try
            {
                var setting = GetXElement(userSettings, propertyName);
                if (setting != null)
                {
                    // The lambda uses setting from the enclosing block. FirstOrDefault stops at
                    // the first culture whose code matches.
                    return UiCulture.SupportedCultures.FirstOrDefault(c => c.ISOCode == setting.Value);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("SettingsHelper.TryGetValue failed: " + ex.Message, "Error");
            }
            return defaultValue;
        }

        /// <summary>
        /// Converts the stored hex text to a Color through ColorHelper.FromHexString. Anything that
        /// method throws is caught, and the old colour is kept.
        /// </summary>
        static Color TryGetValue(XDocument userSettings, Color defaultValue, string propertyName)
        {
            try
            {
                var setting = GetXElement(userSettings, propertyName);
                if (setting != null)
                {
                    // The colour format accepted here is whatever FromHexString accepts. The
                    // stored text is passed through unchanged.
                    return ColorHelper.FromHexString(setting.Value);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("SettingsHelper.TryGetValue failed: " + ex.Message, "Error");
            }
            return defaultValue;
        }

        /// <summary>
        /// Parses the text as an int. Non-numeric text, or a number outside the Int32 range,
        /// throws; the exception is caught and the property keeps its value.
        /// </summary>
        static int TryGetValue(XDocument userSettings, int defaultValue, string propertyName)
        {
            try
            {
                var setting = GetXElement(userSettings, propertyName);
                if (setting != null)
                {
                    // int.Parse uses the current culture without extra options. "42" gives 42,
                    // while "42.0" or an empty value falls back to defaultValue.
                    return int.Parse(setting.Value);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("SettingsHelper.TryGetValue failed: " + ex.Message, "Error");
            }
            return defaultValue;
        }

        /// <summary>
        /// Unlike the other overloads, this one has no try block. Exceptions from the lookup are
        /// still handled inside GetXElement, but a failure in char.Parse below propagates to
        /// ImportSettingsCore and then to the caller.
        /// </summary>
        static char TryGetValue(XDocument userSettings, char defaultValue, string propertyName)
        {
            var setting = GetXElement(userSettings, propertyName);
            if (setting != null)
            {
                // char.Parse requires the text to be exactly one character. ";" gives ';'. An
                // empty value, or something like "ab", throws a FormatException, which ends the
                // import at this property.
                return char.Parse(setting.Value);
            }
            return defaultValue;
        }

        /// <summary>
        /// Parses the text as an unsigned int. A negative value such as "-1" throws an
        /// OverflowException, which is caught, and the property keeps its value.
        /// </summary>
        static uint TryGetValue(XDocument userSettings, uint defaultValue, string propertyName)
        {
            try
            {
                var setting = GetXElement(userSettings, propertyName);
                if (setting != null)
                {
                    // uint.Parse uses the current culture, as int.Parse does above. Values from 0
                    // to 4294967295 are accepted.
                    return uint.Parse(setting.Value);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("SettingsHelper.TryGetValue failed: " + ex.Message, "Error");
            }
            return defaultValue;
        }

        /// <summary>
        /// Parses the text as a double using the invariant culture, so the decimal separator is a
        /// dot no matter which culture the machine runs under.
        /// </summary>
        static double TryGetValue(XDocument userSettings, double defaultValue, string propertyName)
        {
            try
            {
                var setting = GetXElement(userSettings, propertyName);
                if (setting != null)
                {
                    // For example, "0.75" gives 0.75. Text that is not a number throws, and the
                    // catch keeps defaultValue.
                    return double.Parse(setting.Value, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("SettingsHelper.TryGetValue failed: " + ex.Message, "Error");
            }
            return defaultValue;
        }

        /// <summary>
        /// Parses "True" or "False", which is the form the settings file uses for booleans. Any
        /// other text keeps the current value.
        /// </summary>
        static bool TryGetValue(XDocument userSettings, bool defaultValue, string propertyName)
        {
            try
            {
                var setting = GetXElement(userSettings, propertyName);
                if (setting != null)
                {
                    // bool.Parse ignores case and surrounding whitespace, so "true" and " False "
                    // are accepted. "1" or "yes" throws and falls back to defaultValue.
                    return bool.Parse(setting.Value);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("SettingsHelper.TryGetValue failed: " + ex.Message, "Error");
            }
            return defaultValue;
        }

        /// <summary>
        /// Rebuilds a WPF GridLength from its stored text. A trailing star means a proportional
        /// size. Plain numbers become pixel sizes. Empty, missing or unparsable text keeps
        /// defaultValue.
        /// </summary>
        static GridLength TryGetValue(XDocument userSettings, GridLength defaultValue, string propertyName)
        {
            try
            {
                var setting = GetXElement(userSettings, propertyName);
                // An empty value is checked here, before any parsing, so it skips both branches
                // and falls back to the default.
                if (setting != null && !string.IsNullOrEmpty(setting.Value))
                {
                    // Star values: "2*" gives GridLength(2, Star) and "1.5*" gives GridLength(1.5,
                    // Star). A bare "*" is left with an empty string after Replace, and parsing
                    // that throws, so it ends up at the default too.
                    if (setting.Value.EndsWith("*"))
                    {
                        var value = double.Parse(setting.Value.Replace("*", ""), CultureInfo.InvariantCulture);
                        return new System.Windows.GridLength(value, GridUnitType.Star);
                    }

                    // Non-star text that parses as a number gives a pixel length. For example,
                    // "150" gives GridLength(150, Pixel).
                    if (double.TryParse(setting.Value, out double pixelHeight))
                    {
                        // The star removal has no effect on this path, because text ending in a
                        // star has already returned in the branch above.
                        var value = double.Parse(setting.Value.Replace("*", ""), CultureInfo.InvariantCulture);
                        return new System.Windows.GridLength(value, GridUnitType.Pixel);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("SettingsHelper.TryGetValue failed: " + ex.Message, "Error");
            }

            // Also reached for text that is neither a star value nor a number, such as "Auto".
            // That text is not converted, so the property keeps its current value.
            return defaultValue;
        }

        /// <summary>
        /// Return values:
        ///  0: MetricSystem
        ///  1: UsCustomarySystem
        /// </summary>
        private static GpxDistanceUnit TryGetValue(XDocument userSettings, GpxDistanceUnit defaultValue, string propertyName)
        {
            // Parses the stored number and maps it to a distance unit. A missing element, or text
            // that is not an integer, keeps defaultValue.
            try
            {
                var setting = GetXElement(userSettings, propertyName);
                if (setting != null)
                {
                    // Only 0 maps to Kilometres. Every other integer maps to Miles, including
                    // values other than 1, such as 2 or -1.
                    return int.Parse(setting.Value) == 0 ? GpxDistanceUnit.Kilometres : GpxDistanceUnit.Miles;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("SettingsHelper.TryGetValue failed: " + ex.Message, "Error");
            }
            // Returned for a missing element or a failed parse. A parsed integer never reaches
            // this line.
            return defaultValue;
        }
    }
}
