/*
 * Exports a route as GPX to one of three targets: a file chosen in a save dialog, the connected
 * USB device, or every instant-sharing folder. A separate cloud path writes a temporary GPX file
 * and uploads it. Each target path sets settings.IsExportSubPointsEnabled to true before calling
 * GpxHelper.ExportRouteCoreV6Async. Each one opens a progress window under its own tag and closes
 * it in a finally block, so the window is released on success, on early return and on error.
 * RefreshUI and ValidateSettings tie the max-via-points count and the known-devices list to the
 * chosen format and target.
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
    public class GenericGPXExportProvider : GarminOtherExportProvider
    {
    #region Fields

        private Dictionary<ExportRouteFormatEnum, string> supportedExportFormats;
        private Dictionary<ExportRouteTargetEnum, string> supportedExportTargets;

    #endregion

    #region Properties

        public override ExportRouteProviderTypeEnum ProviderType => ExportRouteProviderTypeEnum.GenericGPX;

    #endregion

    #region Constructors

        public GenericGPXExportProvider()
        {
        }

    #endregion

    #region Methods

        /// <summary>
        /// Built once and cached. MaxViaPoints is the only format that needs an extra number,
        /// RoutingPointsMaximum.
        /// </summary>
        public override Dictionary<ExportRouteFormatEnum, string> SupportedExportFormats
        {
            get
            {
                if (supportedExportFormats == null)
                {
                    supportedExportFormats = new Dictionary<ExportRouteFormatEnum, string>();
                    supportedExportFormats.Add(ExportRouteFormatEnum.AllPoints, Resources.ComboBoxItem_RouteExportOptionsALL);
                    supportedExportFormats.Add(ExportRouteFormatEnum.ViaPoints, Resources.ComboBoxItem_RouteExportOptionsViaPoints);
                    supportedExportFormats.Add(ExportRouteFormatEnum.MaxViaPoints, Resources.ComboBoxItem_RouteExportOptionsMaxViaPoints);
                    supportedExportFormats.Add(ExportRouteFormatEnum.WayPointList, Resources.ComboBoxItem_RouteExportOptionWaypoints);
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
                    supportedExportTargets.Add(ExportRouteTargetEnum.FileSystem, Resources.Text_ExportBehaviorFileSystem);
                    supportedExportTargets.Add(ExportRouteTargetEnum.Device, Resources.Text_ExportBehaviorUsbDevice);
                    supportedExportTargets.Add(ExportRouteTargetEnum.InstantSharing, Resources.Text_ExportBehaviorInstantSharing);
                }

                return supportedExportTargets;
            }
        }

        public override void RefreshUI(ExportRouteSettings settings)
        {
            // The via-point limit field is enabled only for MaxViaPoints, and the device list only
            // when the target is a USB device.
            settings.IsMaxViaPointsEnabled = settings.ExportRouteFormat == ExportRouteFormatEnum.MaxViaPoints;
            settings.IsKnownDevicesListEnabled = settings.ExportRouteTarget == ExportRouteTargetEnum.Device;
            this.ExportSettings?.RefreshUI();
        }

        public override bool ValidateSettings(ExportRouteSettings settings)
        {
            if (settings == null)
            {
                return false;
            }

            if (settings.ExportRouteFormat == ExportRouteFormatEnum.MaxViaPoints)
            {
                // Stricter than the shared check, which only rejects zero. Here a maximum of -1 is
                // also rejected.
                if (settings.RoutingPointsMaximum <= 0)
                    return false;
            }

            return this.ValidateCommonSettings(settings);
        }

        public override async Task<bool> RunExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            switch (settings.ExportRouteTarget)
            {
                case ExportRouteTargetEnum.Device:
                    // Short-circuits to false when no device id is known, so no device export
                    // starts. Otherwise the export is wrapped in TimeoutAfter with 30 seconds.
                    return 
                        DeviceManager.Current.HasCurrentDeviceId &&
                        await ExportToDeviceAsync(parent, route, settings).TimeoutAfter(TimeSpan.FromSeconds(30));
                case ExportRouteTargetEnum.FileSystem:
                    return 
                        await ExportToFilesystemAsync(parent, route, settings);
                case ExportRouteTargetEnum.InstantSharing:
                    return 
                        await GenericGPXExportProvider.ExportToInstantSharing(parent, route, settings);
                default:
                    // Every target offered in SupportedExportTargets has a case, so this is
                    // reached only with a target from outside that list.
                    throw new NotSupportedException($"Export target not supported: {settings.ExportRouteTarget}");
            }
        }

        /// <summary>
        /// Exports the route to the cloud.
        /// </summary>
        /// <param name="parent">The modal parent window.</param>
        /// <param name="route">The route.</param>
        /// <param name="settings">The settings.</param>
        /// <returns><c>true</c> on success, <c>false</c> otherwise.</returns>
        public override Task<bool> RunCloudExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            // Overrides the base method, which throws NotSupportedException.
            return this.CloudExportCore(parent, route, settings);
        }

        private async Task<bool> CloudExportCore(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            bool result = false;

            try
            {
                // An empty or missing last-export folder is reset to the application data folder.
                if (string.IsNullOrEmpty(Settings.Default.LastExportFolder) || !Directory.Exists(Settings.Default.LastExportFolder))
                {
                    Settings.Default.LastExportFolder = PathHelper.GetAppDataFolder();
                }

                // The progress range is 0 to 3 in steps of 1. The tag must match the
                // IncrementProgress and Close calls below.
                ProgressInfoManager.Current.Open(parent, 0, 3, 1, $"{Resources.Text_Exporting} {route.Name}", 500, "CloudExportCore");

                // The file name carries the export prefix and sits in the temp folder. A leftover
                // file from an earlier run is deleted first.
                string gpxFile = FilenameHelper.AddPrefix(route.FilenameGPX, settings.ExportFilenamePrefix);
                string tempFileGPX = Path.Combine(PathHelper.GetTempFolder(), gpxFile);
                if (File.Exists(tempFileGPX))
                {
                    File.Delete(tempFileGPX);
                }

                // Renaming happens on a clone with a new GUID so the prefix does not change the
                // user's route. Its name becomes prefix plus original name, for example prefix
                // "A_" and name "Tour" give "A_Tour".
                RouteViewModel cloned = route.Clone(Guid.NewGuid().ToString());
                cloned.Name = $"{settings.ExportFilenamePrefix}{route.Name}";

                // This writes to the caller's settings object, so the flag stays set after the
                // export.
                settings.IsExportSubPointsEnabled = true;

                // The helper returns the path it actually wrote. Only an existing file is
                // uploaded, and the upload is passed the original route, not the clone.
                string exportFileName = await GpxHelper.ExportRouteCoreV6Async(cloned, tempFileGPX, settings);
                ProgressInfoManager.Current.IncrementProgress("CloudExportCore");

                if (File.Exists(exportFileName))
                {
                    // The upload is wrapped in TimeoutAfter with 60 seconds. If this line is
                    // skipped, result stays false.
                    result = await
                        CloudManager.Current.UploadRouteFromFileAsync(route, exportFileName, this.ProviderShortName, settings).TimeoutAfter(TimeSpan.FromSeconds(60));
                }

                // Both the intended temp path and the returned path are removed after the upload
                // attempt.
                File.Delete(tempFileGPX);
                File.Delete(exportFileName);
            }
            catch (Exception e)
            {
                // Errors are only logged; the method then returns the result reached so far, false
                // unless the upload had already returned true.
                Trace.WriteLine($"GenericGPXExportProvider.ExportToFilesystem failed: {e}", "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, "CloudExportCore");
            }

            return result;
        }

        private static async Task<bool> ExportToDeviceAsync(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            // Get a device representative
            USBDeviceViewModel device = await DeviceManager.Current.TryGetCurrentDeviceAsync();
            // Covers both a null device and a device that reports it is not connected. The user
            // gets a message box and no progress window is opened.
            if (device?.IsConnected != true)
            {
                string hint = Resources.Text_NoDeviceConnected;
                CustomControls.MessageBoxEx.Show(hint, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            try
            {
                // Find target folder location on device
                string targetFolderPath = settings.IsExportToMemoryCardEnabled ? Settings.Default.SupportedDeviceGPXFolderMemoryCard : Settings.Default.SupportedDeviceGPXFolder;
                // The GPX folder on the device comes from settings. The memory-card folder is used
                // when memory-card export is enabled, otherwise the internal one.
                if (!device.DirectoryExists(targetFolderPath))
                {
                    // Sets the cursor back to the arrow so it is not left as a wait cursor while
                    // the modal error box is shown.
                    Mouse.OverrideCursor = Cursors.Arrow;
                    CustomControls.MessageBoxEx.Show($"{Resources.Error_FolderNotFoundOnTargetDevice}: {targetFolderPath}", Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }

                ProgressInfoManager.Current.Open(parent, 0, 3, 1, $"{Resources.Text_Exporting} {routeViewModel.FilenameGPX}", 500, "ExportToDeviceAsync");

                MediaDevices.MediaDirectoryInfo targetFolder = device.GetDirectoryInfo(targetFolderPath);

                // The temp file name gets the export prefix from ExportRouteManager, but the name
                // used on the device below is the plain FilenameGPX.
                string tempFileGPX = Path.Combine(PathHelper.GetTempFolder(), routeViewModel.FilenameGPX);
                tempFileGPX = ExportRouteManager.Current.GetPathnameWithPrefix(tempFileGPX);

                settings.IsExportSubPointsEnabled = true;

                await GpxHelper.ExportRouteCoreV6Async(routeViewModel, tempFileGPX, settings);
                ProgressInfoManager.Current.IncrementProgress("ExportToDeviceAsync");

                string uploadFilename = System.IO.Path.Combine(targetFolder.FullName, routeViewModel.FilenameGPX);
                // An existing file on the device is never overwritten; a unique name is chosen
                // instead.
                if (device.FileExists(uploadFilename))
                {
                    uploadFilename = device.GetUniqueFilename(uploadFilename);
                }
                // The whole temp file is read into memory and sent to the device as a stream.
                device.UploadFile(new System.IO.MemoryStream(File.ReadAllBytes(tempFileGPX)), uploadFilename);

                // The temp copy is deleted after upload. If an earlier step throws, it stays in
                // the temp folder.
                if (File.Exists(tempFileGPX))
                {
                    File.Delete(tempFileGPX);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GenericGPXExportProvider.ExportToDeviceAsync failed: {ex}", "Error");
                return false;
            }
            finally
            {
                // Runs on every exit from the try block, including the early return for a missing
                // folder.
                ProgressInfoManager.Current.Close(false, "ExportToDeviceAsync");
            }

            return true;
        }

        private static async Task<bool> ExportToFilesystemAsync(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            try
            {
                if (string.IsNullOrEmpty(Settings.Default.LastExportFolder) || !Directory.Exists(Settings.Default.LastExportFolder))
                {
                    Settings.Default.LastExportFolder = PathHelper.GetAppDataFolder();
                }

                // The suggested file name in the dialog carries the export prefix. The user can
                // still change the name and folder.
                string gpxFile = FilenameHelper.AddPrefix(routeViewModel.FilenameGPX, settings.ExportFilenamePrefix);

                Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog
                {
                    Title = settings.DisplayName,
                    FileName = gpxFile,
                    InitialDirectory = Settings.Default.LastExportFolder,
                    CheckPathExists = true,
                    DefaultExt = "gpx",
                    Filter = Resources.Text_FilterGPXFilesGpxAllFiles
                };

                // A confirmed dialog stores the chosen folder and saves it at once, so the next
                // export opens there.
                if (CommonDialogHelper.ShowDialog(dialog) == true)
                {
                    Settings.Default.LastExportFolder = Path.GetDirectoryName(dialog.FileName);
                    Settings.Default.Save();

                    // The progress range is 0 to 50 in steps of 20, and the window closes in the
                    // finally block.
                    ProgressInfoManager.Current.Open(parent, 0, 50, 20, $"{Resources.Text_Exporting} {routeViewModel.Name}", 500, "ExportToFilesystemAsync");

                    settings.IsExportSubPointsEnabled = true;

                    await GpxHelper.ExportRouteCoreV6Async(routeViewModel, dialog.FileName, settings);
                }

                // Also returns true when the user cancels the dialog, since nothing failed.
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GenericGPXExportProvider.ExportToFilesystem failed: {ex}", "Error");
                return false;
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, "ExportToFilesystemAsync");
            }
        }

        private static async Task<bool> ExportToInstantSharing(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            try
            {
                // Stops before any work when instant sharing is switched off, showing the hint
                // over the parent window.
                if (!MainViewModel.Current.IsInstantSharingEnabled)
                {
                    string hint = Resources.Hint_InstantSharingNotEnabled;
                    CustomControls.MessageBoxEx.Show(parent, hint, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }

                // The progress maximum is the number of sharing folders, and each folder moves it
                // forward once in the loop.
                ProgressInfoManager.Current.Open(
                    parent,
                    0, InstantSharingManager.Folders.Count, 0,
                    $"{Resources.Text_Exporting} {routeViewModel.Name}",
                    500,
                    "ExportToInstantSharing");

                // Reduce number of via points if wanted, once and on a copy of the route
                RouteViewModel exportRoute = routeViewModel;
                // Only MaxViaPoints reduces the route. The reduction runs once on a clone, so the
                // same reduced route is written to every folder and the original keeps all its
                // points.
                if (settings.ExportRouteFormat == ExportRouteFormatEnum.MaxViaPoints)
                {
                    exportRoute = routeViewModel.Clone(Guid.NewGuid().ToString());
                    GpxHelper.ReduceWayPoints(exportRoute, settings.RoutingPointsMaximum);
                }

                List<string> instantSharingFolders = InstantSharingManager.Folders;
                foreach (string folder in instantSharingFolders)
                {
                    ProgressInfoManager.Current.IncrementProgress("ExportToInstantSharing");

                    // Get destination filename
                    string gpxFile = FilenameHelper.AddPrefix(routeViewModel.FilenameGPX, settings.ExportFilenamePrefix);
                    // The prefixed name is cleaned of characters not allowed in a path before it
                    // is joined to each folder.
                    gpxFile = FilenameHelper.RemoveInvalidCharactersFromPath(gpxFile);
                    string targetPath = Path.Combine(folder, gpxFile);

                    // Existing files in a sharing folder are kept; the new export gets a unique
                    // name beside them.
                    if (File.Exists(targetPath))
                    {
                        targetPath = FileHelper.GetUniqueFilename(targetPath);
                    }

                    settings.IsExportSubPointsEnabled = true;

                    // Export
                    await GpxHelper.ExportRouteCoreV6Async(exportRoute, targetPath, settings);
                }

                // Reached only after every folder has been written. A failure in any folder logs
                // the error and returns false, and folders already written keep their files.
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"GenericGPXExportProvider.ExportToInstantSharing failed: {ex}", "Error");
                return false;
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, "ExportToInstantSharing");
            }
        }

    #endregion
    }
}
