/*
 * Exports a route as a TomTom ITN text file, built from the lines that RouteViewModel.GetITNs
 * returns, to a connected device, a file chosen in a save dialog, or every instant-sharing folder.
 * RunExportAsync reads the target and calls one private method per target. Each method writes the
 * lines as UTF-8 with File.WriteAllLines. Each treats a null or empty line list as a failure: it
 * writes a Trace entry, passes the route name to MainViewModel.ReportFailedHydration and returns
 * false. Other failures are caught, logged to Trace and also return false; only the device export
 * is asynchronous.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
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
    public class TomTomITNExportProvider : ExportProviderBase
    {
        /// <summary>
        /// Cached format-to-label map; null until SupportedExportFormats is first read.
        /// </summary>
        private Dictionary<ExportRouteFormatEnum, string> supportedExportFormats;
        /// <summary>
        /// Cached target-to-label map, filled on the first read of SupportedExportTargets.
        /// </summary>
        private Dictionary<ExportRouteTargetEnum, string> supportedExportTargets;

        public override ExportRouteProviderTypeEnum ProviderType => ExportRouteProviderTypeEnum.TomTomITN;

        public TomTomITNExportProvider()
        {
        }

        public override Dictionary<ExportRouteFormatEnum, string> SupportedExportFormats
        {
            get
            {
                // Built once and reused; ITN is the only format offered, so there is no via-point
                // setting to toggle here.
                if (this.supportedExportFormats == null)
                {
                    this.supportedExportFormats = new Dictionary<ExportRouteFormatEnum, string>();
                    this.supportedExportFormats.Add(ExportRouteFormatEnum.ITN, Resources.ComboboxItem_ExportTomTomITN);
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
                    // Only three targets are offered; TomTomPlan is absent, and choosing it
                    // reaches the NotSupportedException in RunExportAsync.
                    this.supportedExportTargets = new Dictionary<ExportRouteTargetEnum, string>();
                    this.supportedExportTargets.Add(ExportRouteTargetEnum.FileSystem, Resources.Text_ExportBehaviorFileSystem);
                    this.supportedExportTargets.Add(ExportRouteTargetEnum.Device, Resources.Text_ExportBehaviorUsbDevice);
                    this.supportedExportTargets.Add(ExportRouteTargetEnum.InstantSharing, Resources.Text_ExportBehaviorInstantSharing);
                }

                return this.supportedExportTargets;
            }
        }

        public override bool IsCloudExportSupported => false;

        public override bool IsARSupported => false;

        public override bool IsOfflineSupported => true;

        /// <summary>
        /// Refreshes the provider's own ExportSettings rather than the argument; when
        /// ExportSettings is null, nothing happens.
        /// </summary>
        public override void RefreshUI(ExportRouteSettings settings)
        {
            this.ExportSettings?.RefreshUI();
        }

        /// <summary>
        /// Only null is rejected here; everything else is left to the base class's common checks.
        /// </summary>
        public override bool ValidateSettings(ExportRouteSettings settings)
        {
            if (settings == null)
            {
                return false;
            }

            return this.ValidateCommonSettings(settings);
        }

        /// <summary>
        /// A device export runs only when DeviceManager already has a current device id, and its
        /// task goes through TimeoutAfter with 30 seconds. The file-system and instant-sharing
        /// exports are synchronous and finish before the returned task completes.
        /// </summary>
        public override async Task<bool> RunExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            switch (settings.ExportRouteTarget)
            {
                case ExportRouteTargetEnum.Device:
                    return DeviceManager.Current.HasCurrentDeviceId && await this.ExportToDeviceAsync(parent, route, settings).TimeoutAfter(TimeSpan.FromSeconds(30));
                case ExportRouteTargetEnum.FileSystem:
                    return this.ExportToFilesystem(parent, route, settings);
                case ExportRouteTargetEnum.InstantSharing:
                    return this.ExportToInstantSharing(parent, route, settings);
            }

            throw new NotSupportedException($"Export target not supported: {settings.ExportRouteTarget}");
        }

        /// <summary>
        /// Writes the ITN lines to a temp file, uploads its bytes into the device's GPX folder and
        /// deletes the temp file. With no connected device or no GPX folder in its description, a
        /// message box is shown and false is returned before the try block, so no progress dialog
        /// is opened or closed.
        /// </summary>
        private async Task<bool> ExportToDeviceAsync(Window parent, RouteViewModel routeViewModel, ExportRouteSettings exportSettings)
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
                // Close in finally to this dialog.
                ProgressInfoManager.Current.Open(parent, 0, 3, 1, Resources.Text_Exporting + " " + routeViewModel.FilenameITN, 500, nameof(ExportToDeviceAsync));

                var tempFile = Path.Combine(PathHelper.GetTempFolder(), routeViewModel.FilenameITN);
                tempFile = ExportRouteManager.Current.GetPathnameWithPrefix(tempFile);

                // The settings decide whether POI names are appended to route points in the
                // generated lines. An empty result ends the export here, before any file is
                // written, and the finally block still closes the progress dialog.
                var itnLines = routeViewModel.GetITNs(exportSettings.IsAppendPOINameToRoutePointsEnabled);
                if (itnLines == null || itnLines.Count == 0)
                {
                    System.Diagnostics.Trace.WriteLine(
                        $"TomTomITNExportProvider.ExportToDeviceAsync: '{routeViewModel.Name}' ergab keine einzige Zeile - es wird nichts geschrieben.",
                        "Error");
                    MainViewModel.Current?.ReportFailedHydration(routeViewModel.Name);
                    return false;
                }

                // An earlier temp file with the same name is removed before the new lines are
                // written.
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }

                File.WriteAllLines(tempFile, itnLines, Encoding.UTF8);

                // The device file is named from FilenameITN, not from the prefixed temp path, and
                // gets a unique name from the device if that name already exists.
                var targetFilename = Path.Combine(targetFolder.FullName, routeViewModel.FilenameITN);
                if (device.FileExists(targetFilename))
                {
                    targetFilename = device.GetUniqueFilename(targetFilename);
                }

                ProgressInfoManager.Current.IncrementProgress(nameof(ExportToDeviceAsync));

                // Uploads from an in-memory copy of the temp file, which is then deleted.
                device.UploadFile(new MemoryStream(File.ReadAllBytes(tempFile)), targetFilename);
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }

                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"TomTomITNExportProvider.ExportToDeviceAsync failed: {ex}", "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(ExportToDeviceAsync));
            }

            return false;
        }

        /// <summary>
        /// Opens a save dialog that starts in the last-used folder, or in the app data folder when
        /// that folder is unset or gone. Cancelling returns true without writing anything; an empty
        /// ITN result or an exception returns false.
        /// </summary>
        private bool ExportToFilesystem(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            try
            {
                if (string.IsNullOrEmpty(Settings.Default.LastExportFolder) || !Directory.Exists(Settings.Default.LastExportFolder))
                {
                    Settings.Default.LastExportFolder = PathHelper.GetAppDataFolder();
                }

                var saveFileDialog = new SaveFileDialog
                {
                    Title = settings.DisplayName,
                    FileName = routeViewModel.FilenameITN,
                    InitialDirectory = Settings.Default.LastExportFolder,
                    CheckPathExists = true,
                    DefaultExt = "itn",
                    Filter = "TomTom *.itn|*.itn|All files *.*|*.*",
                };

                if (CommonDialogHelper.ShowDialog(saveFileDialog) == true)
                {
                    // The folder is saved before the lines are generated, so it is remembered even
                    // when the export then fails.
                    Settings.Default.LastExportFolder = Path.GetDirectoryName(saveFileDialog.FileName);
                    Settings.Default.Save();

                    ProgressInfoManager.Current.Open(parent, 0, 50, 20, Resources.Text_Exporting + " " + routeViewModel.Name, 500, nameof(ExportToFilesystem));
                    // The settings' filename prefix is added to the chosen path, so the file
                    // written can differ from the name in the dialog.
                    var filename = FilenameHelper.AddPrefix(saveFileDialog.FileName, settings.ExportFilenamePrefix);

                    var itnLines = routeViewModel.GetITNs(settings.IsAppendPOINameToRoutePointsEnabled);
                    if (itnLines == null || itnLines.Count == 0)
                    {
                        System.Diagnostics.Trace.WriteLine(
                            $"TomTomITNExportProvider.ExportToFilesystem: '{routeViewModel.Name}' ergab keine einzige Zeile - es wird nichts geschrieben.",
                            "Error");
                        MainViewModel.Current?.ReportFailedHydration(routeViewModel.Name);
                        return false;
                    }

                    // An existing file at the prefixed path is deleted and replaced without any
                    // further prompt.
                    if (File.Exists(filename))
                    {
                        File.Delete(filename);
                    }

                    File.WriteAllLines(filename, itnLines, Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"TomTomITNExportProvider.ExportToFilesystem failed: {ex}", "Error");
                return false;
            }
            finally
            {
                // Close runs on every path, including a cancelled dialog where no progress dialog
                // was opened.
                ProgressInfoManager.Current.Close(false, nameof(ExportToFilesystem));
            }

            return true;
        }

        /// <summary>
        /// Writes the same ITN content into each instant-sharing folder, or shows a message box and
        /// returns false when instant sharing is disabled. An exception or an empty line list ends
        /// the loop, keeps files already written in earlier folders, and returns false.
        /// </summary>
        private bool ExportToInstantSharing(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            try
            {
                if (!MainViewModel.Current.IsInstantSharingEnabled)
                {
                    MessageBoxEx.Show(parent, Resources.Hint_InstantSharingNotEnabled, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }

                // Progress runs from 0 to the number of folders and advances at the start of each
                // pass.
                ProgressInfoManager.Current.Open(parent, 0, InstantSharingManager.Folders.Count, 0, Resources.Text_Exporting + " " + routeViewModel.Name, 500, nameof(ExportToInstantSharing));
                foreach (var folder in InstantSharingManager.Folders)
                {
                    ProgressInfoManager.Current.IncrementProgress(nameof(ExportToInstantSharing));
                    var filename = FilenameHelper.AddPrefix(routeViewModel.FilenameITN, settings.ExportFilenamePrefix);
                    // Invalid characters are removed after the prefix is added, so the prefix is
                    // cleaned as well.
                    filename = FilenameHelper.RemoveInvalidCharactersFromPath(filename);
                    var pathname = Path.Combine(folder, filename);
                    // An existing file is kept, and a unique name is chosen for the new one.
                    if (File.Exists(pathname))
                    {
                        pathname = FileHelper.GetUniqueFilename(pathname);
                    }

                    // The lines are generated again for every folder rather than once before the
                    // loop, so an empty result can stop the export part-way through.
                    var itnLines = routeViewModel.GetITNs(settings.IsAppendPOINameToRoutePointsEnabled);
                    if (itnLines == null || itnLines.Count == 0)
                    {
                        System.Diagnostics.Trace.WriteLine(
                            $"TomTomITNExportProvider.ExportToInstantSharing: '{routeViewModel.Name}' ergab keine einzige Zeile - es wird nichts geschrieben.",
                            "Error");
                        MainViewModel.Current?.ReportFailedHydration(routeViewModel.Name);
                        return false;
                    }

                    if (File.Exists(pathname))
                    {
                        File.Delete(pathname);
                    }

                    File.WriteAllLines(pathname, itnLines, Encoding.UTF8);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"TomTomITNExportProvider.ExportToInstantSharing failed: {ex}", "Error");
                return false;
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(ExportToInstantSharing));
            }

            return true;
        }
    }
}
