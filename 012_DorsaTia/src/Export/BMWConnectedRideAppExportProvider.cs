/*
 * Exports a route for the BMW Connected Ride app as a GPX file in one of three ways: to a file the
 * user picks, to every instant-sharing folder, or through a temporary file that CloudManager
 * uploads. RunExportAsync dispatches on settings.ExportRouteTarget, while RunCloudExportAsync is a
 * separate entry point. All three paths write through GpxHelper.ExportRouteCoreV6Async with the
 * same settings. RefreshUI and ValidateSettings change state as well as reading it, setting flags
 * both on the settings object and on this provider. Each export path opens a ProgressInfoManager
 * window under its own key and closes it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.ViewModels;

namespace DorsaTia.Export
{
    internal class BMWConnectedRideAppExportProvider : ExportProviderBase
    {
        #region Fields

        /// <summary>
        /// The properties below build these option tables on first read and reuse them afterward.
        /// </summary>
        private Dictionary<ExportRouteFormatEnum, string> supportedExportFormats;
        private Dictionary<ExportRouteTargetEnum, string> supportedExportTargets;
        private Dictionary<TrackAutoSplitOptionEnum, string> trackAutoSplitOptions;
        /// <summary>
        /// Backing fields for the two flags that are assigned through SetProperty.
        /// </summary>
        private bool isCheckBoxTrackAutoSplitEnabled;
        private bool isOfflineSupported;

        #endregion Fields

        #region Constructors

        public BMWConnectedRideAppExportProvider() : base()
        {
        }

        #endregion Constructors

        #region Properties

        public override ExportRouteProviderTypeEnum ProviderType { get => ExportRouteProviderTypeEnum.BMWConnectedRideApp; }

        public override Dictionary<ExportRouteFormatEnum, string> SupportedExportFormats
        {
            get
            {
                if (supportedExportFormats == null)
                {
                    supportedExportFormats = new Dictionary<ExportRouteFormatEnum, string>();
                    // There are two formats, plain and auto-refine. RefreshUI turns AR on for the
                    // auto-refine one, and also for the BaseCamp auto-refine format.
                    supportedExportFormats.Add(ExportRouteFormatEnum.BMWConnectedRide, Properties.Resources.ComboBoxItem_RouteExportBMWConnectedRideApp);
                    supportedExportFormats.Add(ExportRouteFormatEnum.BMWConnectedRideAutoRefine, Properties.Resources.ComboBoxItem_RouteExportBMWConnectedRideAppAutoRefine);
                }

                return supportedExportFormats;
            }
        }

        public override Dictionary<ExportRouteTargetEnum, string> SupportedExportTargets
        {
            get
            {
                if (supportedExportTargets == null)
                {
                    supportedExportTargets = new Dictionary<ExportRouteTargetEnum, string>();
                    supportedExportTargets.Add(ExportRouteTargetEnum.FileSystem, Properties.Resources.Text_ExportBehaviorFileSystem);
                    supportedExportTargets.Add(ExportRouteTargetEnum.InstantSharing, Properties.Resources.Text_ExportBehaviorInstantSharing);
                }

                return supportedExportTargets;
            }
        }

        /// <summary>
        /// Lists every split option in a fixed order, from the point-based choices to the
        /// minimum-distance steps, each with display text from TrackAutoSplitOptionHelper.
        /// </summary>
        public override Dictionary<TrackAutoSplitOptionEnum, string> TrackAutoSplitOptions
        {
            get
            {
                if (trackAutoSplitOptions == null)
                {
                    trackAutoSplitOptions = new Dictionary<TrackAutoSplitOptionEnum, string>();
                    trackAutoSplitOptions.Add(TrackAutoSplitOptionEnum.AllRoutePoints, TrackAutoSplitOptionHelper.GetDisplayText(TrackAutoSplitOptionEnum.AllRoutePoints));
                    trackAutoSplitOptions.Add(TrackAutoSplitOptionEnum.ViaPoints, TrackAutoSplitOptionHelper.GetDisplayText(TrackAutoSplitOptionEnum.ViaPoints));
                    trackAutoSplitOptions.Add(TrackAutoSplitOptionEnum.POIs, TrackAutoSplitOptionHelper.GetDisplayText(TrackAutoSplitOptionEnum.POIs));
                    trackAutoSplitOptions.Add(TrackAutoSplitOptionEnum.MinDistance25, TrackAutoSplitOptionHelper.GetDisplayText(TrackAutoSplitOptionEnum.MinDistance25));
                    trackAutoSplitOptions.Add(TrackAutoSplitOptionEnum.MinDistance50, TrackAutoSplitOptionHelper.GetDisplayText(TrackAutoSplitOptionEnum.MinDistance50));
                    trackAutoSplitOptions.Add(TrackAutoSplitOptionEnum.MinDistance75, TrackAutoSplitOptionHelper.GetDisplayText(TrackAutoSplitOptionEnum.MinDistance75));
                    trackAutoSplitOptions.Add(TrackAutoSplitOptionEnum.MinDistance100, TrackAutoSplitOptionHelper.GetDisplayText(TrackAutoSplitOptionEnum.MinDistance100));
                    trackAutoSplitOptions.Add(TrackAutoSplitOptionEnum.MinDistance125, TrackAutoSplitOptionHelper.GetDisplayText(TrackAutoSplitOptionEnum.MinDistance125));
                    trackAutoSplitOptions.Add(TrackAutoSplitOptionEnum.MinDistance150, TrackAutoSplitOptionHelper.GetDisplayText(TrackAutoSplitOptionEnum.MinDistance150));
                    trackAutoSplitOptions.Add(TrackAutoSplitOptionEnum.MinDistance175, TrackAutoSplitOptionHelper.GetDisplayText(TrackAutoSplitOptionEnum.MinDistance175));
                    trackAutoSplitOptions.Add(TrackAutoSplitOptionEnum.MinDistance200, TrackAutoSplitOptionHelper.GetDisplayText(TrackAutoSplitOptionEnum.MinDistance200));
                }

                return trackAutoSplitOptions;
            }
        }

        /// <summary>
        /// These are fixed answers for this provider; the two settable flags below are recomputed
        /// by ValidateSettings.
        /// </summary>
        public override bool IsEmbedPOIsSupported { get => false; }

        public override bool IsEmbedTrackSupported { get => true; }

        public override bool IsAppendPOINameSupported { get => true; }

        public override bool IsMaxViaPointsSupported { get => false; }

        public override bool IsGarminMemoryCardSupported { get => false; }

        public override bool IsShapingPointsSupported { get => false; }

        public override bool IsRefineIgnoreHighwaysSupported { get => true; }

        public override bool IsARSupported { get => true; }

        public override bool IsTrackAutoSplitSupported { get => true; }

        public override bool IsCloudExportSupported { get => true; }

        public bool IsCheckBoxTrackAutoSplitEnabled { get => isCheckBoxTrackAutoSplitEnabled; set => SetProperty(ref isCheckBoxTrackAutoSplitEnabled, value); }

        public override bool IsOfflineSupported { get => isOfflineSupported; set => SetProperty(ref isOfflineSupported, value); }

        #endregion Properties

        #region Methods

        public override void RefreshUI(ExportRouteSettings settings)
        {
            // These two options are switched off in settings on every refresh for this provider.
            settings.IsMaxViaPointsEnabled = false;
            settings.IsKnownDevicesListEnabled = false;
            // AR is enabled only for the two auto-refine formats. For example, BMWConnectedRide
            // gives false and BMWConnectedRideAutoRefine gives true.
            settings.IsAREnabled = settings.ExportRouteFormat == ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine ||
                settings.ExportRouteFormat == ExportRouteFormatEnum.BMWConnectedRideAutoRefine;
            IsRefineIgnoreHighwaysSupported = settings.ExportRouteFormat == ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine;
            ExportSettings?.RefreshUI();
        }

        /// <summary>
        /// Returns false for null settings. Otherwise it updates provider flags and fills defaults,
        /// then checks the AR numbers and finally the shared rules.
        /// </summary>
        public override bool ValidateSettings(ExportRouteSettings settings)
        {
            if (settings == null)
            {
                return false;
            }

            // Both flags are recomputed on every validation, so they follow the current settings
            // rather than keeping an older value.
            IsOfflineSupported = !settings.IsAREnabled; // AR ist in OfflineView und -Map nicht verfügbar
            IsCheckBoxTrackAutoSplitEnabled = IsEmbedTrackSupported;
            // While splitting is off and no option was picked, the option is filled with
            // ViaPoints. An option that was already chosen, or splitting that is turned on, is
            // left alone.
            if (settings.IsTrackAutoSplitEnabled == false &&
                settings.TrackAutoSplitOption == TrackAutoSplitOptionEnum.Undefined)
            {
                settings.TrackAutoSplitOption = TrackAutoSplitOptionEnum.ViaPoints;
            }

            // With AR on, one count must be usable. When the individual number is off, ARMaxNumber
            // must not be 0; when it is on, ARIndividualNumber must be positive. Example:
            // individual off with ARMaxNumber 0 returns false before common validation runs.
            if (settings.IsAREnabled == true)
            {
                if (settings.IsARIndividualNumberEnabled == false &&
                    settings.ARMaxNumber == 0)
                {
                    return false;
                }

                if (settings.IsARIndividualNumberEnabled == true &&
                    settings.ARIndividualNumber <= 0)
                {
                    return false;
                }
            }

            // all other
            return ValidateCommonSettings(settings);
        }

        public override async Task<bool> RunExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            // Only the file system and instant sharing are dispatched here. Cloud export comes
            // through RunCloudExportAsync, and any other target throws NotSupportedException.
            return settings.ExportRouteTarget switch
            {
                ExportRouteTargetEnum.FileSystem => await ExportToFilesystemAsync(parent, route, settings),
                ExportRouteTargetEnum.InstantSharing => await ExportToInstantSharing(parent, route, settings),
                _ => throw new NotSupportedException(string.Format("Export target not supported: {0}", settings.ExportRouteTarget)),
            };
        }

        public override Task<bool> RunCloudExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            return CloudExportCore(parent, route, settings);
        }

        /// <summary>
        /// Creates the GPX in the temp folder, uploads it and deletes it. Returns the upload
        /// result, or false when no file was created or something threw.
        /// </summary>
        private async Task<bool> CloudExportCore(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            bool result = false;
            try
            {
                // init
                if (string.IsNullOrEmpty(Properties.Settings.Default.LastExportFolder) ||
                    !Directory.Exists(Properties.Settings.Default.LastExportFolder)) // wird immer gesetzt, außer beim ersten Mal
                {
                    Properties.Settings.Default.LastExportFolder = PathHelper.GetAppDataFolder();
                }

                // The key "CloudExportCore" ties this Open to the IncrementProgress and Close
                // calls below.
                ProgressInfoManager.Current.Open(parent, 0, 3, 1, Properties.Resources.Text_Exporting + " " + route.Name, 500, "CloudExportCore");

                // create GPX file
                string filename = FilenameHelper.AddPrefix(route.FilenameGPX, settings.ExportFilenamePrefix);
                // Any file already at this temp path is deleted first, so the export starts with
                // no file there.
                string tempFileGPX = Path.Combine(PathHelper.GetTempFolder(), filename);
                if (File.Exists(tempFileGPX))
                {
                    File.Delete(tempFileGPX);
                }
                string tempFileGPXCreated = await GpxHelper.ExportRouteCoreV6Async(route, tempFileGPX, settings);
                ProgressInfoManager.Current.IncrementProgress("CloudExportCore");
                // Uploads only when the path returned by the GPX export exists. The upload is
                // wrapped in TimeoutAfter with 60 seconds, and the bool it returns becomes the
                // result.
                if (File.Exists(tempFileGPXCreated))
                {
                    result = await CloudManager.Current.UploadRouteFromFileAsync(route, tempFileGPXCreated, ProviderShortName, settings).TimeoutAfter(TimeSpan.FromSeconds(60));
                }

                // delete file
                File.Delete(tempFileGPX);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed. result keeps whatever value it had, which is
                // false unless the upload already finished.
                Trace.WriteLine(string.Format("BMWConnectedRideAppExportProvider.ExportToFilesystem failed: {0}", ex), "Error");
            }
            finally
            {
                // Runs on every path and closes the progress window opened above.
                ProgressInfoManager.Current.Close(false, "CloudExportCore");
            }

            return result;
        }

        /// <summary>
        /// Asks for a target through a save dialog seeded with the prefixed GPX name and the last
        /// export folder, then writes the GPX there.
        /// </summary>
        private static async Task<bool> ExportToFilesystemAsync(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            try
            {
                // init
                if (string.IsNullOrEmpty(Properties.Settings.Default.LastExportFolder) ||
                    !Directory.Exists(Properties.Settings.Default.LastExportFolder)) // wird immer gesetzt, außer beim ersten Mal
                {
                    // An empty or missing stored folder is replaced by the app-data folder before
                    // it seeds the dialog.
                    Properties.Settings.Default.LastExportFolder = PathHelper.GetAppDataFolder();
                }

                // define file
                string filename = FilenameHelper.AddPrefix(routeViewModel.FilenameGPX, settings.ExportFilenamePrefix);
                SaveFileDialog dlg = new SaveFileDialog()
                {
                    Title = settings.DisplayName,
                    FileName = filename,
                    InitialDirectory = Properties.Settings.Default.LastExportFolder,
                    CheckPathExists = true,
                    DefaultExt = "gpx",
                    Filter = Properties.Resources.Text_FilterGPXFilesGpxAllFiles,
                };

                // save file
                if (CommonDialogHelper.ShowDialog(dlg) == true)
                {
                    // update last export folder
                    Properties.Settings.Default.LastExportFolder = Path.GetDirectoryName(dlg.FileName);
                    // The chosen folder is persisted before writing, so it is kept even when the
                    // export fails.
                    Properties.Settings.Default.Save();

                    // The progress window opens only after the dialog is confirmed; the finally
                    // block calls Close in either case.
                    ProgressInfoManager.Current.Open(parent, 0, 50, 20, Properties.Resources.Text_Exporting + " " + routeViewModel.Name, 500, "ExportToFilesystemAsync");

                    // The returned path is not checked, so success here just means the export did
                    // not throw.
                    await GpxHelper.ExportRouteCoreV6Async(routeViewModel, dlg.FileName, settings);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and turned into false instead of being rethrown.
                Trace.WriteLine(string.Format("BMWConnectedRideAppExportProvider.ExportToFilesystem failed: {0}", ex), "Error");
                return false;
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, "ExportToFilesystemAsync");
            }

            return true;
        }

        /// <summary>
        /// Writes one GPX file into each instant-sharing folder. Unlike the Bimmer provider, it
        /// ignores the returned path, so it returns true whenever no exception occurs, even with no
        /// folders.
        /// </summary>
        private static async Task<bool> ExportToInstantSharing(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            try
            {
                // verify if enabled
                if (!MainViewModel.Current.IsInstantSharingEnabled)
                {
                    // When instant sharing is off, the user gets an error box and nothing is
                    // written.
                    MessageBoxEx.Show(parent, Properties.Resources.Hint_InstantSharingNotEnabled, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
                ProgressInfoManager.Current.Open(parent, 0, 3, 1, Properties.Resources.Text_Exporting + " " + routeViewModel.Name, 500, "ExportToInstantSharing");

                // define file
                foreach (var folder in InstantSharingManager.Folders)
                {
                    ProgressInfoManager.Current.IncrementProgress("ExportToInstantSharing");
                    // The name is rebuilt for each folder from the prefix, with invalid characters
                    // stripped from the whole prefixed name.
                    string filename = FilenameHelper.AddPrefix(routeViewModel.FilenameGPX, settings.ExportFilenamePrefix);
                    filename = FilenameHelper.RemoveInvalidCharactersFromPath(filename); // remove prefix if it contains invalid characters
                    string pathname = Path.Combine(folder, filename);
                    // An existing file is kept, and GetUniqueFilename derives a new pathname
                    // instead of overwriting it.
                    if (File.Exists(pathname))
                    {
                        pathname = FileHelper.GetUniqueFilename(pathname);
                    }

                    await GpxHelper.ExportRouteCoreV6Async(routeViewModel, pathname, settings);
                }
            }
            catch (Exception ex)
            {
                // Any exception stops the loop, and files already written to earlier folders
                // remain.
                Trace.WriteLine(string.Format("BMWConnectedRideAppExportProvider.ExportToInstantSharing failed: {0}", ex), "Error");
                return false;
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, "ExportToInstantSharing");
            }

            return true;
        }

        #endregion Methods
    }
}
