/*
 * Provides a route export for a device family. It lists the formats and targets it offers, sets
 * dependent flags on the settings as the user changes format or target, and validates those
 * settings. It then writes the route as GPX to a chosen file, a connected device, each
 * instant-sharing folder, or the cloud. ValidateSettings reads IsAREnabled, which RefreshUI sets
 * from the format, so the validation result depends on RefreshUI having run for the current
 * format. RunExportAsync dispatches on the target to one of three private static writers, while
 * RunCloudExportAsync exports to a temp file and uploads it. Each writer opens and closes
 * ProgressInfoManager under its own method name as key, and each produces its files through
 * GpxHelper.ExportRouteCoreV6Async.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.ViewModels;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using Resources = DorsaTia.Properties.Resources;

namespace DorsaTia.Export
{
    /// <summary>
    /// This class implements the export for other Garmin devices
    /// </summary>
    public class GarminOtherExportProvider : ExportProviderBase
    {
        #region Private Fields
        /// <summary>
        /// Caches for the two lists built lazily below; each stays null until its property is first
        /// read.
        /// </summary>
        private Dictionary<ExportRouteFormatEnum, string> supportedExportFormats;
        private Dictionary<ExportRouteTargetEnum, string> supportedExportTargets;
        /// <summary>
        /// Backing fields for the two flags that RefreshUI recomputes from the chosen format; in
        /// this class they are written only through SetProperty in the setters.
        /// </summary>
        private bool isShapingPointsSupported;
        private bool usRefineIgnoreHighwaysSupported;
        #endregion Private Fields

        #region Overrides

        public override ExportRouteProviderTypeEnum ProviderType => ExportRouteProviderTypeEnum.GarminOther;

        /// <summary>
        /// Built on the first read and cached, so later reads return the same dictionary instance.
        /// Each key maps a format to its display text, and five formats are offered.
        /// </summary>
        public override Dictionary<ExportRouteFormatEnum, string> SupportedExportFormats =>
            supportedExportFormats ?? (supportedExportFormats = new Dictionary<ExportRouteFormatEnum, string>
            {
                // Format: Routes
                {ExportRouteFormatEnum.ViaPoints, Resources.ComboBoxItem_RouteExportOptionsViaPoints },
                {ExportRouteFormatEnum.MaxViaPoints, Resources.ComboBoxItem_RouteExportOptionsMaxViaPoints },
                // Format: Tracks
                {ExportRouteFormatEnum.Track, Resources.ComboBoxItem_ExportComplexRoutesAsTracksAutomatically },
                // Format: Basecamp optimized route
                {ExportRouteFormatEnum.BaseCampOptimizedRoute, Resources.ComboBoxItem_RouteExportOptionsOptimize },
                {ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine, Resources.ComboBoxItem_RouteExportOptionsOptimizeAutoRefine },
            });

        /// <summary>
        /// Three targets, each handled by one case in RunExportAsync; built once and cached like
        /// the format list.
        /// </summary>
        public override Dictionary<ExportRouteTargetEnum, string> SupportedExportTargets =>
            supportedExportTargets ?? (supportedExportTargets = new Dictionary<ExportRouteTargetEnum, string>
            {
                {ExportRouteTargetEnum.FileSystem, Resources.Text_ExportBehaviorFileSystem },
                {ExportRouteTargetEnum.Device, Resources.Text_ExportBehaviorUsbDevice },
                {ExportRouteTargetEnum.InstantSharing, Resources.Text_ExportBehaviorInstantSharing },
            });

        /// <summary>
        /// Recomputed by RefreshUI: true only for the optimized-route format and its auto-refine
        /// variant.
        /// </summary>
        public override bool IsShapingPointsSupported
        {
            get => isShapingPointsSupported;
            set => SetProperty(ref isShapingPointsSupported, value);
        }

        /// <summary>
        /// Recomputed by RefreshUI: true only for the optimized auto-refine format.
        /// </summary>
        public override bool IsRefineIgnoreHighwaysSupported
        {
            get => usRefineIgnoreHighwaysSupported;
            set => SetProperty(ref usRefineIgnoreHighwaysSupported, value);
        }

        public override bool IsEmbedPOIsSupported => true;

        public override bool IsEmbedTrackSupported => true;

        public override bool IsAppendPOINameSupported => true;

        /// <summary>
        /// Fixed capability flags: memory card and AR are off for this provider, and the two
        /// subclasses in this document override both.
        /// </summary>
        public override bool IsGarminMemoryCardSupported => false;

        public override bool IsARSupported => false;

        public override bool IsCloudExportSupported => true;

        /// <summary>
        /// Derives the dependent flags from the selected format and target. Example: format
        /// MaxViaPoints with target Device gives IsMaxViaPointsEnabled and
        /// IsKnownDevicesListEnabled true, and IsAREnabled, shaping points and ignore-highways all
        /// false.
        /// </summary>
        public override void RefreshUI(ExportRouteSettings settings)
        {
            settings.IsMaxViaPointsEnabled = settings.ExportRouteFormat == ExportRouteFormatEnum.MaxViaPoints;
            settings.IsKnownDevicesListEnabled = settings.ExportRouteTarget == ExportRouteTargetEnum.Device;
            // AR is on for either auto-refine format, and ValidateSettings then checks the AR
            // count.
            settings.IsAREnabled = settings.ExportRouteFormat == ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine || settings.ExportRouteFormat == ExportRouteFormatEnum.BMWConnectedRideAutoRefine;
            IsShapingPointsSupported = settings.ExportRouteFormat == ExportRouteFormatEnum.BaseCampOptimizedRoute || settings.ExportRouteFormat == ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine;
            IsRefineIgnoreHighwaysSupported = settings.ExportRouteFormat == ExportRouteFormatEnum.BaseCampOptimizedRouteAutoRefine;
            // Lets the attached settings view model re-evaluate after the flags above have
            // changed; this step is skipped when no ExportSettings is attached.
            ExportSettings?.RefreshUI();
        }

        /// <summary>
        /// Returns false on the first failing rule and otherwise defers to ValidateCommonSettings.
        /// A null settings object counts as invalid rather than raising an error.
        /// </summary>
        public override bool ValidateSettings(ExportRouteSettings settings)
        {
            if (settings == null)
            {
                return false;
            }

            // Set before any rule can fail, so offline support tracks the AR flag even when
            // validation returns false. With AR on, offline is reported as unsupported.
            IsOfflineSupported = !settings.IsAREnabled;

            // A zero or negative cap on routing points is rejected: RoutingPointsMaximum 0 with
            // MaxViaPoints fails, while other formats ignore the cap.
            if (settings.ExportRouteFormat == ExportRouteFormatEnum.MaxViaPoints && settings.RoutingPointsMaximum <= 0)
            {
                return false;
            }

            // AR has two modes. The shared-maximum mode rejects only an ARMaxNumber of zero. The
            // individual mode needs a positive number, so ARIndividualNumber 0 fails.
            if (settings.IsAREnabled)
            {
                if (!settings.IsARIndividualNumberEnabled && settings.ARMaxNumber == 0)
                {
                    return false;
                }

                if (settings.IsARIndividualNumberEnabled && settings.ARIndividualNumber <= 0)
                {
                    return false;
                }
            }

            return ValidateCommonSettings(settings);
        }

        /// <summary>
        /// Dispatches on the target; any target outside the three handled cases throws
        /// NotSupportedException.
        /// </summary>
        public override async Task<bool> RunExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {          
            switch (settings.ExportRouteTarget)
            {
                case ExportRouteTargetEnum.Device:
                    // Returns false without touching the device when no current device id is set.
                    // Otherwise the device write is wrapped by TimeoutAfter with a 30 second
                    // limit.
                    return DeviceManager.Current.HasCurrentDeviceId && await ExportToDeviceAsync(parent, route, settings).TimeoutAfter(TimeSpan.FromSeconds(30));
                
                case ExportRouteTargetEnum.FileSystem:
                    // This path also returns true when the user cancels the save dialog.
                    return await ExportToFilesystem(parent, route, settings);

                case ExportRouteTargetEnum.InstantSharing:
                    return await ExportToInstantSharing(parent, route, settings);

                default:
                    throw new NotSupportedException(string.Format("Export target not supported: {0}", settings.ExportRouteTarget));
            }
        }

        public override Task<bool> RunCloudExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            return CloudExportCore(parent, route, settings);
        }

        /// <summary>
        /// Exports a renamed clone of the route to a temp GPX file and uploads that file. Any
        /// exception is logged and leaves the result false, and the progress window is closed in
        /// every case.
        /// </summary>
        private async Task<bool> CloudExportCore(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            bool result = false;
            try
            {
                // A missing or empty last export folder is reset to the app data folder, as the
                // file-system path also does.
                if (string.IsNullOrEmpty(Settings.Default.LastExportFolder) || !Directory.Exists(Settings.Default.LastExportFolder))
                {
                    Settings.Default.LastExportFolder = PathHelper.GetAppDataFolder();
                }
 
                ProgressInfoManager.Current.Open(parent, 0, 3, 1, Resources.Text_Exporting + " " + route.Name, 500, "CloudExportCore");

                // The temp file uses the prefixed name, and any file already at that path is
                // deleted first.
                var fileNameWithPrefix = FilenameHelper.AddPrefix(route.FilenameGPX, settings.ExportFilenamePrefix);

                var tempFileGPX = Path.Combine(PathHelper.GetTempFolder(), fileNameWithPrefix);
                if (File.Exists(tempFileGPX))
                {
                    File.Delete(tempFileGPX);
                }

                // The clone gets a fresh GUID and the prefixed name, so the caller's route keeps
                // its name; the upload below is handed the original route together with the
                // exported file.
                var clonedRouteViewModel = route.Clone(Guid.NewGuid().ToString());
                clonedRouteViewModel.Name = settings.ExportFilenamePrefix + route.Name;
                var exportFileName = await GpxHelper.ExportRouteCoreV6Async(clonedRouteViewModel, tempFileGPX, settings);
                ProgressInfoManager.Current.IncrementProgress("CloudExportCore");
                // The upload runs only if the exporter produced a file at the returned path;
                // otherwise the result stays false. TimeoutAfter limits the upload to 60 seconds.
                if (File.Exists(exportFileName))
                {
                    result = await CloudManager.Current.UploadRouteFromFileAsync(route, exportFileName, ProviderShortName, settings).TimeoutAfter(TimeSpan.FromSeconds(60));
                }

                // These deletions are reached only when no earlier step threw.
                File.Delete(tempFileGPX);
                File.Delete(exportFileName);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("GarminXTExportProvider.ExportToFilesystem failed: {0}", ex), "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, "CloudExportCore");
            }

            return result;
        }

        /// <summary>
        /// Writes the route to the current device. It checks the connection, picks the GPX folder
        /// on internal storage or the memory card, exports to a temp file, and uploads it under a
        /// name that does not collide. It returns false with a message box when no device is
        /// connected or the folder is missing, and false on any exception.
        /// </summary>
        private static async Task<bool> ExportToDeviceAsync(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            var device = await DeviceManager.Current.TryGetCurrentDeviceAsync();
            // Covers both a null device and a disconnected one, because a null result also
            // compares unequal to true.
            if (device?.IsConnected != true)
            {
                MessageBoxEx.Show(Resources.Text_NoDeviceConnected, Resources.Text_Error,
                    MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            try
            {
                var exportFolder = settings.IsExportToMemoryCardEnabled ?
                    Settings.Default.SupportedDeviceGPXFolderMemoryCard :
                    Settings.Default.SupportedDeviceGPXFolder;

                if (!device.DirectoryExists(exportFolder))
                {
                    // Restores the normal cursor before the modal message box. This return comes
                    // before Open, yet the finally block still calls Close.
                    Mouse.OverrideCursor = Cursors.Arrow;
                    MessageBoxEx.Show(Resources.Error_FolderNotFoundOnTargetDevice + ": " + exportFolder, Resources.Text_Error,
                        MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }

                ProgressInfoManager.Current.Open(parent, 0, 3, 1, Resources.Text_Exporting + " " + routeViewModel.FilenameGPX, 500, "ExportToDeviceAsync");
                var targetFolder = device.GetDirectoryInfo(exportFolder);
                var tempFileGPX = Path.Combine(PathHelper.GetTempFolder(), routeViewModel.FilenameGPX);
                // The temp file name gets the export prefix, while the name on the device below
                // uses the unprefixed FilenameGPX.
                tempFileGPX = ExportRouteManager.Current.GetPathnameWithPrefix(tempFileGPX);

                await GpxHelper.ExportRouteCoreV6Async(routeViewModel, tempFileGPX, settings);
                ProgressInfoManager.Current.IncrementProgress("ExportToDeviceAsync");

                var targetFilename = Path.Combine(targetFolder.FullName, routeViewModel.FilenameGPX);
                // On a name clash the device supplies a unique variant instead of overwriting the
                // existing file.
                if (device.FileExists(targetFilename))
                {
                    targetFilename = device.GetUniqueFilename(targetFilename);
                }

                // The temp file is read fully into memory and uploaded from that stream.
                device.UploadFile(new MemoryStream(File.ReadAllBytes(tempFileGPX)), targetFilename);

                if (File.Exists(tempFileGPX))
                {
                    File.Delete(tempFileGPX);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("GarminXTExportProvider.ExportToDeviceAsync failed: {0}", ex), "Error");
                return false;
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, "ExportToDeviceAsync");
            }

            return true;
        }

        /// <summary>
        /// Asks for a destination with a save dialog preset to the last folder and the prefixed
        /// file name, remembers the chosen folder, then exports there. Cancelling writes nothing
        /// but still returns true, and exceptions are logged and return false.
        /// </summary>
        private static async Task<bool> ExportToFilesystem(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            try
            {
                if (string.IsNullOrEmpty(Settings.Default.LastExportFolder) || 
                    !Directory.Exists(Settings.Default.LastExportFolder))
                {
                    Settings.Default.LastExportFolder = PathHelper.GetAppDataFolder();
                }

                var fileNameWithPrefix = FilenameHelper.AddPrefix(routeViewModel.FilenameGPX, settings.ExportFilenamePrefix);

                var dlg = new SaveFileDialog
                {
                    Title = settings.DisplayName,
                    FileName = fileNameWithPrefix,
                    InitialDirectory = Settings.Default.LastExportFolder,
                    CheckPathExists = true,
                    DefaultExt = "gpx",
                    Filter = Resources.Text_FilterGPXFilesGpxAllFiles
                };

                if (CommonDialogHelper.ShowDialog(dlg) == true)
                {
                    // The chosen folder is saved before the export, so it is kept even if the
                    // export below throws.
                    Settings.Default.LastExportFolder = Path.GetDirectoryName(dlg.FileName);
                    Settings.Default.Save();

                    ProgressInfoManager.Current.Open(parent, 0, 50, 20, Resources.Text_Exporting + " " + routeViewModel.Name, 500, "ExportToFilesystem");
                    await GpxHelper.ExportRouteCoreV6Async(routeViewModel, dlg.FileName, settings);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("GarminXTExportProvider.ExportToFilesystem failed: {0}", ex), "Error");

                return false;
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, "ExportToFilesystem");
            }

            return true;
        }

        /// <summary>
        /// Writes one GPX copy into each instant-sharing folder, and shows a message box and
        /// returns false when instant sharing is off.
        /// </summary>
        private static async Task<bool> ExportToInstantSharing(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            try
            {
                if (!MainViewModel.Current.IsInstantSharingEnabled)
                {
                    MessageBoxEx.Show(parent, Resources.Hint_InstantSharingNotEnabled, Resources.Text_Error,
                        MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }

                // Progress runs from 0 up to the folder count with one step per folder, so three
                // folders give three increments.
                ProgressInfoManager.Current.Open(parent, 0, InstantSharingManager.Folders.Count, 0, Resources.Text_Exporting + " " + routeViewModel.Name, 500, "ExportToInstantSharing");

                // ReduceWayPoints runs once on a copy, so the caller's route keeps all its points
                // and every folder gets the same reduced route.
                var exportRouteViewModel = routeViewModel;
                if (settings.ExportRouteFormat == ExportRouteFormatEnum.MaxViaPoints)
                {
                    exportRouteViewModel = routeViewModel.Clone(Guid.NewGuid().ToString());
                    exportRouteViewModel.Name = routeViewModel.Name;
                    GpxHelper.ReduceWayPoints(exportRouteViewModel, settings.RoutingPointsMaximum);
                }

                foreach (var folder in InstantSharingManager.Folders)
                {
                    ProgressInfoManager.Current.IncrementProgress("ExportToInstantSharing");

                    // The file name comes from the original route, not the reduced copy, and is
                    // prefixed and cleared of invalid path characters. A file that already exists
                    // in a folder gets a unique name rather than being overwritten.
                    var fileNameWithPrefix = FilenameHelper.AddPrefix(routeViewModel.FilenameGPX, settings.ExportFilenamePrefix);
                    fileNameWithPrefix = FilenameHelper.RemoveInvalidCharactersFromPath(fileNameWithPrefix);

                    var exportPath = Path.Combine(folder, fileNameWithPrefix);
                    if (File.Exists(exportPath))
                    {
                        exportPath = FileHelper.GetUniqueFilename(exportPath);
                    }

                    // If any folder fails, the loop stops and the method returns false, while
                    // folders written before it keep their files.
                    await GpxHelper.ExportRouteCoreV6Async(exportRouteViewModel, exportPath, settings);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("GarminXTExportProvider.ExportToInstantSharing failed: {0}", ex), "Error");

                return false;
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, "ExportToInstantSharing");
            }

            return true;
        }

        #endregion Overrides
    }
}
