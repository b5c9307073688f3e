/*
 * Exports a route view model as GPX to one of four targets: a connected device, a file chosen in a
 * save dialog, every instant-sharing folder, or TomTom Plan through TomTomHelper. RunExportAsync
 * reads the target from the settings and calls one private method per target. The device,
 * file-system and instant-sharing methods show a progress dialog keyed by their own method name.
 * All four catch exceptions, log them to Trace and return false. The format and target
 * dictionaries are built on first read and then reused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using Newtonsoft.Json;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

namespace DorsaTia.Export
{
    public class TomTomGPXExportProvider : ExportProviderBase
    {
        /// <summary>
        /// Cached format-to-label map; null until SupportedExportFormats is first read.
        /// </summary>
        private Dictionary<ExportRouteFormatEnum, string> supportedExportFormats;
        /// <summary>
        /// Cached target-to-label map, filled on the first read of SupportedExportTargets.
        /// </summary>
        private Dictionary<ExportRouteTargetEnum, string> supportedExportTargets;

        public override ExportRouteProviderTypeEnum ProviderType => ExportRouteProviderTypeEnum.TomTomGPX;

        public TomTomGPXExportProvider()
        {
        }

        public override Dictionary<ExportRouteFormatEnum, string> SupportedExportFormats
        {
            get
            {
                // Built only once, so later reads return the same instance and any change a caller
                // makes to it persists; the labels come from localized resources.
                if (this.supportedExportFormats == null)
                {
                    this.supportedExportFormats = new Dictionary<ExportRouteFormatEnum, string>();
                    this.supportedExportFormats.Add(ExportRouteFormatEnum.ViaPoints, Resources.ComboBoxItem_RouteExportOptionsViaPoints);
                    this.supportedExportFormats.Add(ExportRouteFormatEnum.MaxViaPoints, Resources.ComboBoxItem_RouteExportOptionsMaxViaPoints);
                    this.supportedExportFormats.Add(ExportRouteFormatEnum.Track, Resources.ComboBoxItem_ExportComplexRoutesAsTracksAutomatically);
                }

                return this.supportedExportFormats;
            }
        }

        public override Dictionary<ExportRouteTargetEnum, string> SupportedExportTargets
        {
            get
            {
                if (this.supportedExportTargets == null)
                {
                    this.supportedExportTargets = new Dictionary<ExportRouteTargetEnum, string>();
                    this.supportedExportTargets.Add(ExportRouteTargetEnum.FileSystem, Resources.Text_ExportBehaviorFileSystem);
                    this.supportedExportTargets.Add(ExportRouteTargetEnum.Device, Resources.Text_ExportBehaviorUsbDevice);
                    this.supportedExportTargets.Add(ExportRouteTargetEnum.InstantSharing, Resources.Text_ExportBehaviorInstantSharing);
                    // TomTomPlan has a fixed, unlocalized label, and RunExportAsync hands it to
                    // TomTomHelper instead of writing a file here.
                    this.supportedExportTargets.Add(ExportRouteTargetEnum.TomTomPlan, "TomTom Plan (Rider 500/550)");
                }

                return this.supportedExportTargets;
            }
        }

        public override bool IsCloudExportSupported => false;

        public override bool IsARSupported => false;

        public override bool IsOfflineSupported => true;

        /// <summary>
        /// Enables the maximum-via-points input only for the MaxViaPoints format (ViaPoints or
        /// Track disable it), then asks the settings to refresh its UI.
        /// </summary>
        public override void RefreshUI(ExportRouteSettings settings)
        {
            settings.IsMaxViaPointsEnabled = settings.ExportRouteFormat == ExportRouteFormatEnum.MaxViaPoints;
            settings.RefreshUI();
        }

        /// <summary>
        /// Returns false for null settings, or for MaxViaPoints with a maximum of zero or less (for
        /// example 0); otherwise the base class's common checks decide.
        /// </summary>
        public override bool ValidateSettings(ExportRouteSettings settings)
        {
            if (settings == null)
            {
                return false;
            }

            this.IsOfflineSupported = (settings.ExportRouteTarget != ExportRouteTargetEnum.Device) || (settings.ExportRouteTarget != ExportRouteTargetEnum.FileSystem) || (settings.ExportRouteTarget != ExportRouteTargetEnum.InstantSharing);
            if (settings.ExportRouteFormat == ExportRouteFormatEnum.MaxViaPoints && settings.RoutingPointsMaximum <= 0)
            {
                return false;
            }

            return this.ValidateCommonSettings(settings);
        }

        /// <summary>
        /// A device export is attempted only when DeviceManager already has a current device id;
        /// the &amp;&amp; short-circuits, so no device is touched otherwise, and the export task
        /// goes through TimeoutAfter with 30 seconds. Targets not handled here reach the
        /// NotSupportedException.
        /// </summary>
        public override async Task<bool> RunExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            switch (settings.ExportRouteTarget)
            {
                case ExportRouteTargetEnum.Device:
                    return DeviceManager.Current.HasCurrentDeviceId && await this.ExportToDeviceAsync(parent, route, settings).TimeoutAfter(TimeSpan.FromSeconds(30));
                case ExportRouteTargetEnum.FileSystem:
                    return await ExportToFilesystem(parent, route, settings);
                case ExportRouteTargetEnum.InstantSharing:
                    return await ExportToInstantSharing(parent, route, settings);
                case ExportRouteTargetEnum.TomTomPlan:
                    return ExportToTomTomMyPlan(parent, route, settings);
            }

            throw new NotSupportedException($"Export target not supported: {settings.ExportRouteTarget}");
        }

        /// <summary>
        /// Writes the GPX to a temp file, uploads its bytes into the device's GPX folder and
        /// deletes the temp file. With no connected device or no GPX folder in its description, a
        /// message box is shown and false is returned before the try block, so no progress dialog
        /// is opened or closed.
        /// </summary>
        private async Task<bool> ExportToDeviceAsync(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            var device = await DeviceManager.Current.TryGetCurrentDeviceAsync();
            if (device?.IsConnected != true || string.IsNullOrEmpty(DeviceManager.Current?.CurrentDeviceDescription?.GpxFolder))
            {
                MessageBoxEx.Show(Resources.Text_NoDeviceConnected, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            try
            {
                var targetFolder = device.GetDirectoryInfo(DeviceManager.Current.CurrentDeviceDescription.GpxFolder);
                // The progress key nameof(ExportToDeviceAsync) ties IncrementProgress and the
                // Close in finally to this same dialog.
                ProgressInfoManager.Current.Open(parent, 0, 3, 1, Resources.Text_Exporting + " " + routeViewModel.FilenameGPX, 500, nameof(ExportToDeviceAsync));

                var tempFile = Path.Combine(PathHelper.GetTempFolder(), routeViewModel.FilenameGPX);
                // The temp path is passed through ExportRouteManager.GetPathnameWithPrefix, and
                // that result is the file that is written, read and deleted below.
                tempFile = ExportRouteManager.Current.GetPathnameWithPrefix(tempFile);
                await GpxHelper.ExportRouteCoreV6Async(routeViewModel, tempFile, settings);
                // Upload happens only if the GPX writer created the temp file; if it did not,
                // nothing is uploaded and the method still returns true.
                if (File.Exists(tempFile))
                {
                    var targetFilename = Path.Combine(targetFolder.FullName, routeViewModel.FilenameGPX);
                    // The device file is named from FilenameGPX, not from the temp path; if that
                    // name already exists on the device, the device supplies a unique one instead
                    // of overwriting.
                    if (device.FileExists(targetFilename))
                    {
                        targetFilename = device.GetUniqueFilename(targetFilename);
                    }

                    ProgressInfoManager.Current.IncrementProgress(nameof(ExportToDeviceAsync));

                    // The whole temp file is read into memory and handed to the device as a
                    // MemoryStream.
                    device.UploadFile(new MemoryStream(File.ReadAllBytes(tempFile)), targetFilename);
                    if (File.Exists(tempFile))
                    {
                        File.Delete(tempFile);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"TomTomGPXExportProvider.ExportToDeviceAsync failed: {ex}", "Error");
            }
            finally
            {
                // Runs both on success and after a caught exception, closing the progress dialog
                // opened above.
                ProgressInfoManager.Current.Close(false, nameof(ExportToDeviceAsync));
            }

            return false;
        }

        /// <summary>
        /// Cancelling the save dialog writes nothing but still returns true; only an exception
        /// yields false.
        /// </summary>
        private static async Task<bool> ExportToFilesystem(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            try
            {
                // Falls back to the app data folder when the remembered folder is unset or no
                // longer exists, so the dialog starts in a folder that exists.
                if (string.IsNullOrEmpty(Settings.Default.LastExportFolder) || !Directory.Exists(Settings.Default.LastExportFolder))
                {
                    Settings.Default.LastExportFolder = PathHelper.GetAppDataFolder();
                }

                var saveFileDialog = new SaveFileDialog
                {
                    Title = settings.DisplayName,
                    FileName = routeViewModel.FilenameGPX,
                    InitialDirectory = Settings.Default.LastExportFolder,
                    CheckPathExists = true,
                    DefaultExt = "gpx",
                    Filter = Resources.Filter_GPXFiles,
                };

                if (CommonDialogHelper.ShowDialog(saveFileDialog) == true)
                {
                    // The chosen folder is remembered and saved before the export runs, so it
                    // persists even if the export then fails.
                    Settings.Default.LastExportFolder = Path.GetDirectoryName(saveFileDialog.FileName);
                    Settings.Default.Save();

                    ProgressInfoManager.Current.Open(parent, 0, 50, 20, Resources.Text_Exporting + " " + routeViewModel.Name, 500, nameof(ExportToFilesystem));
                    // The settings' filename prefix is added to the chosen name, so the file
                    // written can differ from the name the dialog showed.
                    var filename = FilenameHelper.AddPrefix(saveFileDialog.FileName, settings.ExportFilenamePrefix);
                    await GpxHelper.ExportRouteCoreV6Async(routeViewModel, filename, settings);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"TomTomGPXExportProvider.ExportToFilesystem failed: {ex}", "Error");
                return false;
            }
            finally
            {
                // Close runs on every path, including a cancelled dialog where Open was never
                // called.
                ProgressInfoManager.Current.Close(false, nameof(ExportToFilesystem));
            }

            return true;
        }

        /// <summary>
        /// Writes one GPX file into each instant-sharing folder, or shows a message box and returns
        /// false when instant sharing is disabled. Any exception ends the loop, so later folders
        /// are skipped, files already written stay, and the result is false.
        /// </summary>
        private static async Task<bool> ExportToInstantSharing(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            try
            {
                if (!MainViewModel.Current.IsInstantSharingEnabled)
                {
                    MessageBoxEx.Show(parent, Resources.Hint_InstantSharingNotEnabled, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }

                // Progress runs from 0 to the folder count and advances at the start of each
                // folder; with two folders it reaches 1, then 2.
                ProgressInfoManager.Current.Open(parent, 0, InstantSharingManager.Folders.Count, 0, Resources.Text_Exporting + " " + routeViewModel.Name, 500, nameof(ExportToInstantSharing));
                foreach (var folder in InstantSharingManager.Folders)
                {
                    ProgressInfoManager.Current.IncrementProgress(nameof(ExportToInstantSharing));
                    // The prefix is added before invalid characters are removed, so characters
                    // that come from the prefix are stripped as well.
                    var filename = FilenameHelper.AddPrefix(routeViewModel.FilenameGPX, settings.ExportFilenamePrefix);
                    filename = FilenameHelper.RemoveInvalidCharactersFromPath(filename);
                    var pathname = Path.Combine(folder, filename);
                    // An existing file in the folder is kept, and FileHelper supplies another name
                    // for the new one.
                    if (File.Exists(pathname))
                    {
                        pathname = FileHelper.GetUniqueFilename(pathname);
                    }

                    var exportRoute = routeViewModel;
                    if (settings.ExportRouteFormat == ExportRouteFormatEnum.MaxViaPoints)
                    {
                        // A copy of the route view model is reduced on each pass, so the user's
                        // route keeps all its points.
                        exportRoute = routeViewModel.Clone(Guid.NewGuid().ToString());
                        GpxHelper.ReduceWayPoints(exportRoute, settings.RoutingPointsMaximum);
                    }

                    await GpxHelper.ExportRouteCoreV6Async(exportRoute, pathname, settings);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"TomTomGPXExportProvider.ExportToInstantSharing failed: {ex}", "Error");
                return false;
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(ExportToInstantSharing));
            }

            return true;
        }

        /// <summary>
        /// Hands the route to TomTomHelper; any exception is logged and reported as false.
        /// </summary>
        private static bool ExportToTomTomMyPlan(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            try
            {
                TomTomHelper.ExportRouteToTomTomPlan(routeViewModel);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"TomTomGPXExportProvider.ExportToTomTomMyPlan failed: {ex}", "Error");
                return false;
            }

            return true;
        }
    }
}
