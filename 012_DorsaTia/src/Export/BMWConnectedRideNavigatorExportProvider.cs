/*
 * Exports a route as GPX for one export provider. It first publishes the formats, targets and
 * track auto-split choices that a settings screen can offer, then adjusts and checks an
 * ExportRouteSettings object. RunExportAsync picks the path by target: a save dialog, every
 * instant-sharing folder, or a connected device via a temporary file. RunCloudExportAsync writes a
 * temporary GPX file and uploads it instead. Every export path writes through
 * GpxHelper.ExportRouteCoreV6Async and wraps its work in ProgressInfoManager Open and Close calls,
 * using the calling method's name as the key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Export
{
    /// <summary>
    /// Only GPX output is produced here; the format, target and feature flags below tell the shared
    /// export UI which options to show for this provider.
    /// </summary>
    internal class BMWConnectedRideNavigatorExportProvider : ExportProviderBase
    {
        /// <summary>
        /// Each of these three dictionaries starts null and is filled once by its property getter,
        /// so later reads return the same cached instance.
        /// </summary>
        private Dictionary<ExportRouteFormatEnum, string> supportedExportFormats;
        private Dictionary<ExportRouteTargetEnum, string> supportedExportTargets;
        private Dictionary<TrackAutoSplitOptionEnum, string> trackAutoSplitOptions;
        /// <summary>
        /// Backing field for the auto-split checkbox state, written only through SetProperty.
        /// </summary>
        private bool isCheckBoxTrackAutoSplitEnabled;

        public override ExportRouteProviderTypeEnum ProviderType => ExportRouteProviderTypeEnum.BMWConnectedRideNavigator;

        public BMWConnectedRideNavigatorExportProvider()
        {
        }

        public override Dictionary<ExportRouteFormatEnum, string> SupportedExportFormats
        {
            get
            {
                // The dictionary is built only on first access. Because it is built just once, the
                // distinct Add calls cannot collide on a key.
                if (supportedExportFormats == null)
                {
                    supportedExportFormats = new Dictionary<ExportRouteFormatEnum, string>();
                    supportedExportFormats.Add(ExportRouteFormatEnum.BMWConnectedRide, Resources.ComboBoxItem_RouteExportBMWConnectedRideApp);
                    supportedExportFormats.Add(ExportRouteFormatEnum.BMWConnectedRideAutoRefine, Resources.ComboBoxItem_RouteExportBMWConnectedRideAppAutoRefine);
                    supportedExportFormats.Add(ExportRouteFormatEnum.BMWWptList, Resources.ComboBoxItem_RouteExportBMWConnectedRideAppWPandTrack);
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
                    // The three targets listed here are exactly the cases RunExportAsync handles;
                    // any other target reaching that switch throws.
                    supportedExportTargets = new Dictionary<ExportRouteTargetEnum, string>();
                    supportedExportTargets.Add(ExportRouteTargetEnum.FileSystem, Resources.Text_ExportBehaviorFileSystem);
                    supportedExportTargets.Add(ExportRouteTargetEnum.Device, Resources.Text_ExportBehaviorUsbDevice);
                    supportedExportTargets.Add(ExportRouteTargetEnum.InstantSharing, Resources.Text_ExportBehaviorInstantSharing);
                }
                return supportedExportTargets;
            }
        }

        public override Dictionary<TrackAutoSplitOptionEnum, string> TrackAutoSplitOptions
        {
            get
            {
                // Display texts come from TrackAutoSplitOptionHelper rather than from resources.
                // The Undefined option is left out, so it is never offered as a choice.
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

        public override bool IsEmbedPOIsSupported => false;

        public override bool IsEmbedTrackSupported => true;

        public override bool IsAppendPOINameSupported => true;
        
        public override bool IsMaxViaPointsSupported => false;

        public override bool IsGarminMemoryCardSupported => false;

        public override bool IsShapingPointsSupported => false;

        public override bool IsRefineIgnoreHighwaysSupported => true;

        public override bool IsARSupported => true;

        public override bool IsCloudExportSupported => true;

        public override bool IsTrackAutoSplitSupported => true;

        /// <summary>
        /// Unlike the flags above, the two properties below are mutable and are set by
        /// ValidateSettings each time it runs.
        /// </summary>
        public bool IsCheckBoxTrackAutoSplitEnabled
        {
            get => isCheckBoxTrackAutoSplitEnabled;
            set => SetProperty(ref isCheckBoxTrackAutoSplitEnabled, value);
        }

        private bool isOfflineSupported;
        /// <summary>
        /// Offline export is offered only while auto-refine is off; ValidateSettings recomputes
        /// this from settings.IsAREnabled.
        /// </summary>
        public override bool IsOfflineSupported
        {
            get => isOfflineSupported;
            set => SetProperty(ref isOfflineSupported, value);
        }

        public override void RefreshUI(ExportRouteSettings settings)
        {
            // Changes the settings object in place: the via-point limit is switched off and the
            // known-devices list is switched on for every format.
            settings.IsMaxViaPointsEnabled = false;
            settings.IsKnownDevicesListEnabled = true;
            // Auto-refine is switched on only for an auto-refine format. Of the formats this
            // provider lists, only BMWConnectedRideAutoRefine gives true; BMWConnectedRide and
            // BMWWptList give false.
            settings.IsAREnabled = settings.ExportRouteFormat == ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine || settings.ExportRouteFormat == ExportRouteFormatEnum.BMWConnectedRideAutoRefine;
            IsRefineIgnoreHighwaysSupported = settings.ExportRouteFormat == ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine;

            // The null-conditional call skips the refresh when no ExportSettings object is
            // attached.
            ExportSettings?.RefreshUI();
        }

        public override bool ValidateSettings(ExportRouteSettings settings)
        {
            // A null settings object is rejected before any property is touched.
            if (settings == null)
                return false;

            // These two assignments update the provider's own bindable state before the settings
            // are validated.
            IsOfflineSupported = !settings.IsAREnabled;
            IsCheckBoxTrackAutoSplitEnabled = IsEmbedTrackSupported;
            // When auto-split is off and no option has been chosen yet, ViaPoints is preset, so
            // switching auto-split on later starts with a defined option.
            if (settings.IsTrackAutoSplitEnabled == false && settings.TrackAutoSplitOption == TrackAutoSplitOptionEnum.Undefined)
                settings.TrackAutoSplitOption = TrackAutoSplitOptionEnum.ViaPoints;
            // If the checkbox is disabled, auto-split is forced off so that no hidden option stays
            // active.
            if (!IsCheckBoxTrackAutoSplitEnabled)
                settings.IsTrackAutoSplitEnabled = false;

            // The auto-refine count has two modes. Without an individual number, an ARMaxNumber of
            // 0 is rejected. With an individual number, any value of 0 or below is rejected. For
            // example, individual mode with ARIndividualNumber = 0 returns false.
            if (settings.IsAREnabled)
            {
                if (!settings.IsARIndividualNumberEnabled && settings.ARMaxNumber == 0)
                    return false;
                if (settings.IsARIndividualNumberEnabled && settings.ARIndividualNumber <= 0)
                    return false;
            }

            // Provider-specific checks run first; the shared base checks decide the final result.
            return ValidateCommonSettings(settings);
        }

        public override async Task<bool> RunExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            switch (settings.ExportRouteTarget)
            {
                case ExportRouteTargetEnum.Device:
                    // With no current device ID, the method returns false without showing a
                    // message, unlike the disconnected-device case inside ExportToDeviceAsync.
                    if (!DeviceManager.Current.HasCurrentDeviceId)
                        return false;
                    // Only the device path is wrapped in a 30-second TimeoutAfter; file-system and
                    // instant-sharing exports run without a time limit.
                    return await ExportToDeviceAsync(parent, route, settings).TimeoutAfter(TimeSpan.FromSeconds(30));
                case ExportRouteTargetEnum.FileSystem:
                    return await ExportToFilesystem(parent, route, settings);
                case ExportRouteTargetEnum.InstantSharing:
                    return await ExportToInstantSharing(parent, route, settings);
                default:
                    // Cloud export does not come through this switch; it uses RunCloudExportAsync.
                    throw new NotSupportedException(string.Format("Export target not supported: {0}", settings.ExportRouteTarget));
            }
        }

        public override Task<bool> RunCloudExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            // Thin wrapper so that the override can return the private async implementation
            // directly.
            return CloudExportCore(parent, route, settings);
        }

        private async Task<bool> CloudExportCore(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            // Stays false unless the upload runs and reports success; an exception or a missing
            // export file leaves it false.
            bool result = false;
            try
            {
                // Resets a remembered export folder that is empty or no longer exists to the app
                // data folder, the same way ExportToFilesystem does.
                if (string.IsNullOrEmpty(Settings.Default.LastExportFolder) || !Directory.Exists(Settings.Default.LastExportFolder))
                {
                    Settings.Default.LastExportFolder = PathHelper.GetAppDataFolder();
                }

                ProgressInfoManager.Current.Open(parent, 0, 3, 1, Resources.Text_Exporting + " " + route.Name, 500, nameof(CloudExportCore));

                string filenameWithPrefix = FilenameHelper.AddPrefix(route.FilenameGPX, settings.ExportFilenamePrefix);
                string tempFileGPX = Path.Combine(PathHelper.GetTempFolder(), filenameWithPrefix);
                // A leftover file with the same name is deleted first, so the File.Exists check
                // below can only see output from this export.
                if (File.Exists(tempFileGPX))
                {
                    File.Delete(tempFileGPX);
                }
                // The exporter returns the path it actually wrote. That path is the one tested and
                // uploaded, while tempFileGPX is the one deleted afterwards.
                string result2 = await GpxHelper.ExportRouteCoreV6Async(route, tempFileGPX, settings);

                ProgressInfoManager.Current.IncrementProgress(nameof(CloudExportCore));

                if (File.Exists(result2))
                {
                    // The upload is tagged with ProviderShortName and limited to 60 seconds with
                    // TimeoutAfter.
                    result = await CloudManager.Current.UploadRouteFromFileAsync(route, result2, ProviderShortName, settings).TimeoutAfter(TimeSpan.FromSeconds(60));
                }

                File.Delete(tempFileGPX);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("BMWConnectedRideAppExportProvider.ExportToFilesystem failed: {0}", ex), "Error");
            }
            finally
            {
                // Runs on success and on failure, and closes the progress window with the same key
                // that Open used.
                ProgressInfoManager.Current.Close(forceClose: false, nameof(CloudExportCore));
            }

            return result;
        }

        private static async Task<bool> ExportToFilesystem(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            try
            {
                if (string.IsNullOrEmpty(Settings.Default.LastExportFolder) || !Directory.Exists(Settings.Default.LastExportFolder))
                {
                    Settings.Default.LastExportFolder = PathHelper.GetAppDataFolder();
                }

                string filenameWithPrefix = FilenameHelper.AddPrefix(routeViewModel.FilenameGPX, settings.ExportFilenamePrefix);
                // The suggested file name carries the settings prefix and the dialog opens in the
                // last used folder; CheckPathExists makes the dialog check that the chosen folder
                // exists.
                var dialog = new Microsoft.Win32.SaveFileDialog
                {
                    Title = settings.DisplayName,
                    FileName = filenameWithPrefix,
                    InitialDirectory = Settings.Default.LastExportFolder,
                    CheckPathExists = true,
                    DefaultExt = "gpx",
                    Filter = Resources.Text_FilterGPXFilesGpxAllFiles
                };

                bool? dialogResult = CommonDialogHelper.ShowDialog(dialog);
                // Only an explicit OK exports. A cancelled dialog writes nothing, yet the method
                // still returns true.
                if (dialogResult == true)
                {
                    // The chosen folder is saved at once, so the next dialog opens there even if
                    // the export that follows fails.
                    Settings.Default.LastExportFolder = Path.GetDirectoryName(dialog.FileName);
                    Settings.Default.Save();

                    // Progress is opened only after the user confirms, but Close in finally runs
                    // on every path.
                    ProgressInfoManager.Current.Open(parent, 0, 50, 20, Resources.Text_Exporting + " " + routeViewModel.Name, 500, nameof(ExportToFilesystem));

                    await GpxHelper.ExportRouteCoreV6Async(routeViewModel, dialog.FileName, settings);
                }

                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("BMWConnectedRideAppExportProvider.ExportToFilesystem failed: {0}", e), "Error");
                return false;
            }
            finally
            {
                ProgressInfoManager.Current.Close(forceClose: false, nameof(ExportToFilesystem));
            }
        }

        private static async Task<bool> ExportToInstantSharing(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            try
            {
                // Checked first, so a disabled feature shows an error and never opens the progress
                // window.
                if (!MainViewModel.Current.IsInstantSharingEnabled)
                {
                    MessageBoxEx.Show(parent, Resources.Hint_InstantSharingNotEnabled, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }

                // The progress maximum is the folder count, and each loop pass increments it once.
                // For example, three folders give three increments.
                ProgressInfoManager.Current.Open(parent, 0, InstantSharingManager.Folders.Count, 0, Resources.Text_Exporting + " " + routeViewModel.Name, 500, nameof(ExportToInstantSharing));

                foreach (var folder in InstantSharingManager.Folders)
                {
                    ProgressInfoManager.Current.IncrementProgress(nameof(ExportToInstantSharing));

                    string filenameWithPrefix = FilenameHelper.AddPrefix(routeViewModel.FilenameGPX, settings.ExportFilenamePrefix);
                    // Invalid path characters are removed here because this name is joined
                    // directly with each sharing folder path.
                    filenameWithPrefix = FilenameHelper.RemoveInvalidCharactersFromPath(filenameWithPrefix);

                    string path = Path.Combine(folder, filenameWithPrefix);
                    // An existing file is never overwritten; FileHelper.GetUniqueFilename supplies
                    // a different name in that folder.
                    if (File.Exists(path))
                    {
                        path = FileHelper.GetUniqueFilename(path);
                    }

                    await GpxHelper.ExportRouteCoreV6Async(routeViewModel, path, settings);
                }

                // True means every folder received a copy. An exception in any folder stops the
                // loop, returns false, and leaves the copies already written in place.
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("BMWConnectedRideAppExportProvider.ExportToInstantSharing failed: {0}", e), "Error");
                return false;
            }
            finally
            {
                ProgressInfoManager.Current.Close(forceClose: false, nameof(ExportToInstantSharing));
            }
        }

        private static async Task<bool> ExportToDeviceAsync(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            USBDeviceViewModel device = await DeviceManager.Current.TryGetCurrentDeviceAsync();
            // Covers both a null device and a device that is not connected. This check runs before
            // the try block, so no progress window is open yet.
            if (device?.IsConnected != true)
            {
                MessageBoxEx.Show(Resources.Text_NoDeviceConnected, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            try
            {
                // The device folder comes from user settings: the memory-card folder when that
                // option is on, otherwise the internal GPX folder.
                var targetFolderPath = settings.IsExportToMemoryCardEnabled ? Settings.Default.SupportedDeviceGPXFolderMemoryCard : Settings.Default.SupportedDeviceGPXFolder;
                if (!device.DirectoryExists(targetFolderPath))
                {
                    // Resets the mouse cursor to an arrow before the error box, so that a cursor
                    // override set elsewhere does not stay on screen behind the dialog.
                    System.Windows.Input.Mouse.OverrideCursor = Cursors.Arrow;
                    MessageBoxEx.Show(Resources.Error_FolderNotFoundOnTargetDevice + ": " + targetFolderPath, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }

                ProgressInfoManager.Current.Open(parent, 0, 3, 1, Resources.Text_Exporting + " " + routeViewModel.FilenameGPX, 500, nameof(ExportToDeviceAsync));

                MediaDevices.MediaDirectoryInfo targetFolder = device.GetDirectoryInfo(targetFolderPath);
                string tempFileGPX = Path.Combine(PathHelper.GetTempFolder(), routeViewModel.FilenameGPX);
                // The temporary file name gets the prefix from ExportRouteManager, while the name
                // on the device below uses the plain FilenameGPX.
                tempFileGPX = ExportRouteManager.Current.GetPathnameWithPrefix(tempFileGPX);

                await GpxHelper.ExportRouteCoreV6Async(routeViewModel, tempFileGPX, settings);
                ProgressInfoManager.Current.IncrementProgress(nameof(ExportToDeviceAsync));

                string deviceFullFilename = Path.Combine(targetFolder.FullName, routeViewModel.FilenameGPX);
                // As with instant sharing, an existing device file is kept, and the device picks a
                // unique name for the new one.
                if (device.FileExists(deviceFullFilename))
                {
                    deviceFullFilename = device.GetUniqueFilename(deviceFullFilename);
                }

                // The whole temporary file is read into memory and sent as a stream. The method's
                // result is whatever UploadFile reports.
                bool result = device.UploadFile(new MemoryStream(File.ReadAllBytes(tempFileGPX)), deviceFullFilename);

                // The temporary file is removed after the upload. If an exception occurs earlier,
                // this step is skipped and the file stays in the temp folder.
                if (File.Exists(tempFileGPX))
                {
                    File.Delete(tempFileGPX);
                }

                return result;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("GarminXTExportProvider.ExportToDeviceAsync failed: {0}", e), "Error");
                return false;
            }
            finally
            {
                ProgressInfoManager.Current.Close(forceClose: false, nameof(ExportToDeviceAsync));
            }
        }
    }
}
