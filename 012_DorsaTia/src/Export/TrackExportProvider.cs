/*
 * Exports a route as a GPX track to the local file system, a connected USB media device, every
 * instant-sharing folder, or the cloud. RunExportAsync picks the target from the settings, and
 * RunCloudExportAsync handles the cloud path separately. Every path writes the GPX through
 * GpxHelper.ExportRouteCoreV6Async. Each export also opens a progress window under its own string
 * tag and closes it under the same tag in a finally block. The file-system and cloud paths share
 * Settings.Default.LastExportFolder, which they reset to the app data folder when it is empty or
 * no longer exists. The cloud path also builds a track view model so that metrics exist before the
 * upload.
 */
namespace DorsaTia.Export
{
    using DorsaTia.Core.Gpx;
    using DorsaTia.CustomControls;
    using DorsaTia.Extensions;
    using DorsaTia.Helpers;
    using DorsaTia.Managers;
    using DorsaTia.Models;
    using DorsaTia.Properties;
    using DorsaTia.ViewModels;
    using MediaDevices;
    using Microsoft.Win32;
    using System.Collections.Generic;
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;

    internal class TrackExportProvider : ExportProviderBase
    {
        #region Fields
        /// <summary>
        /// Lazily built lookup tables mapping enum values to display text; each is filled on the
        /// first read of its property and the same instance is returned afterwards.
        /// </summary>
        private Dictionary<ExportRouteFormatEnum, string> supportedExportFormats;
        private Dictionary<ExportRouteTargetEnum, string> supportedExportTargets;
        private Dictionary<TrackAutoSplitOptionEnum, string> trackAutoSplitOptions;
        #endregion

        public override ExportRouteProviderTypeEnum ProviderType => ExportRouteProviderTypeEnum.Track;

        public TrackExportProvider()
        {

        }

        #region Properties
        /// <summary>
        /// Track export offers a single format, auto-split, so this table always holds exactly one
        /// entry.
        /// </summary>
        public override Dictionary<ExportRouteFormatEnum, string> SupportedExportFormats
        {
            get
            {
                if (supportedExportFormats == null)
                {
                    supportedExportFormats = [];

                    supportedExportFormats.Add(ExportRouteFormatEnum.TrackAutoSplit, Resources.ExportRouteFormat_TrackAutoSplit);
                }

                return supportedExportFormats;
            }
        }

        /// <summary>
        /// Three targets are listed, matching the three cases RunExportAsync handles; a target
        /// added here without a matching case would reach the NotSupportedException branch.
        /// </summary>
        public override Dictionary<ExportRouteTargetEnum, string> SupportedExportTargets
        {
            get
            {
                if (supportedExportTargets == null)
                {
                    supportedExportTargets = [];

                    supportedExportTargets.Add(ExportRouteTargetEnum.FileSystem, Resources.Text_ExportBehaviorFileSystem);
                    supportedExportTargets.Add(ExportRouteTargetEnum.Device, Resources.Text_ExportBehaviorUsbDevice);
                    supportedExportTargets.Add(ExportRouteTargetEnum.InstantSharing, Resources.Text_ExportBehaviorInstantSharing);
                }

                return supportedExportTargets;
            }
        }

        /// <summary>
        /// The table holds the three point-based split options plus eight minimum-distance steps
        /// from 25 to 200. The text for each entry comes from TrackAutoSplitOptionHelper, so labels
        /// stay consistent with other users of that helper.
        /// </summary>
        public override Dictionary<TrackAutoSplitOptionEnum, string> TrackAutoSplitOptions
        {
            get
            {
                if (trackAutoSplitOptions == null)
                {
                    trackAutoSplitOptions = [];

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

                return this.trackAutoSplitOptions;
            }
        }

        /// <summary>
        /// These capability overrides switch off the route-specific features (embedded POIs or
        /// track, POI names, via-point limits, memory card, shaping points, highway refinement,
        /// AR). Cloud export, auto-split and offline use are switched on.
        /// </summary>
        public override bool IsEmbedPOIsSupported => false;

        public override bool IsEmbedTrackSupported => false;

        public override bool IsAppendPOINameSupported => false;

        public override bool IsMaxViaPointsSupported => false;

        public override bool IsGarminMemoryCardSupported => false;

        public override bool IsShapingPointsSupported => false;

        public override bool IsRefineIgnoreHighwaysSupported => false;

        public override bool IsARSupported => false;

        public override bool IsCloudExportSupported => true;

        public override bool IsTrackAutoSplitSupported => true;

        public bool IsCheckBoxTrackAutoSplitEnabled => true;

        public override bool IsOfflineSupported => true;
        #endregion

        public override void RefreshUI(ExportRouteSettings settings)
        {
            // The max-via-points and AR controls are forced off to match the capability flags
            // above, while the known-devices list stays enabled because Device is a supported
            // target.
            settings.IsMaxViaPointsEnabled = false;
            settings.IsKnownDevicesListEnabled = true;
            settings.IsAREnabled = false;

            // ExportSettings may be null, in which case only the flags on the passed settings are
            // updated.
            ExportSettings?.RefreshUI();
        }

        public override bool ValidateSettings(ExportRouteSettings settings)
        {
            // A null settings object fails validation immediately, before any defaults are
            // written.
            if (settings == null)
            {
                return false;
            }

            // Validation also mutates the settings: track embedding is always turned on for this
            // provider regardless of what the caller set.
            settings.IsEmbedTrackIntoRouteEnabled = true;

            this.IsCloudExportSupported = !MainViewModel.Current.IsOfflineModeActive;

            // When auto-split is off and no option was ever chosen, ViaPoints becomes the default
            // option. An explicitly chosen option is left alone even while auto-split is disabled.
            if (!settings.IsTrackAutoSplitEnabled && TrackAutoSplitOptionEnum.Undefined == settings.TrackAutoSplitOption)
            {
                settings.TrackAutoSplitOption = TrackAutoSplitOptionEnum.ViaPoints;
            }

            // The final result comes from the shared base-class checks; the lines above only
            // prepare defaults.
            return this.ValidateCommonSettings(settings);
        }

        public override async Task<bool> RunExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            switch (settings.ExportRouteTarget)
            {
                case ExportRouteTargetEnum.Device:
                    // The && short-circuits, so without a current device id no device lookup or
                    // upload is attempted and false is returned. Otherwise the device export runs
                    // under a 30-second TimeoutAfter wrapper.
                    return DeviceManager.Current.HasCurrentDeviceId && await ExportToDeviceAsync(parent, route, settings).TimeoutAfter(System.TimeSpan.FromSeconds(30));
                case ExportRouteTargetEnum.FileSystem:
                    return await ExportToFilesystem(parent, route, settings);
                case ExportRouteTargetEnum.InstantSharing:
                    return await ExportToInstantSharing(parent, route, settings);
                default:
                    // Unlisted targets throw instead of returning false, so callers must handle
                    // the exception.
                    throw new System.NotSupportedException($"Export target not supported: {settings.ExportRouteTarget}");
            }
        }

        /// <summary>
        /// The cloud export does not go through RunExportAsync; callers invoke it directly.
        /// </summary>
        public override Task<bool> RunCloudExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            return this.CloudExportCore(parent, route, settings);
        }

        private async Task<bool> CloudExportCore(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            bool result = false;

            try
            {
                // The export folder setting is repaired here so later file dialogs start from an
                // existing directory.
                if (string.IsNullOrEmpty(Settings.Default.LastExportFolder) || !Directory.Exists(Settings.Default.LastExportFolder))
                {
                    Settings.Default.LastExportFolder = PathHelper.GetAppDataFolder();
                }

                // The progress range is 0 to 3 starting at 1, and it is advanced once after the
                // GPX file is written.
                ProgressInfoManager.Current.Open(parent, 0, 3, 1, Resources.Text_Exporting + " " + route.Name, 500, "CloudExportCore");

                // Create a temp filename to use to export the route
                string tempFilenameGPX = FilenameHelper.AddPrefix(route.FilenameGPX, settings.ExportFilenamePrefix);
                // The prefixed file name goes into the temp folder, so the upload source never
                // overwrites a user file.
                string tempFileGPX = Path.Combine(PathHelper.GetTempFolder(), tempFilenameGPX);

                // Any leftover file from an earlier run is removed so that the existence check
                // after export reflects this run only.
                if (File.Exists(tempFileGPX))
                {
                    File.Delete(tempFileGPX);
                }

                // The route is converted into a GpxTrack carrying the route's name and hash tags.
                // Metrics are calculated on the wrapping TrackViewModel before the upload, which
                // receives that view model.
                GpxTrack track = RoutingHelper.ConvertRouteToGpxTrackAsync(route);
                track.Name = route.Name;
                track.HashTags = route.HashTags;
                TrackViewModel unsplittedTrack = new TrackViewModel(track);
                await unsplittedTrack.CalculateMetrics();

                // We first export the route to a GPX file locally (located in the Temp folder)
                string downloadedGPXFile = await GpxHelper.ExportRouteCoreV6Async(route, tempFileGPX, settings);

                // The progress step comes after the local GPX write and before the upload.
                ProgressInfoManager.Current.IncrementProgress("CloudExportCore");

                // The upload uses the path returned by the export call, and success is only
                // reported when that file exists. The upload itself is limited to 60 seconds by
                // TimeoutAfter.
                if (File.Exists(downloadedGPXFile))
                {
                    // We upload the route as a track from a file
                    await CloudManager.Current.UploadMultiSegmentTrackFromFileCoreAsync(unsplittedTrack, downloadedGPXFile, true).TimeoutAfter(System.TimeSpan.FromSeconds(60));

                    result = true;
                }
                else
                {
                    result = false;
                }

                // Cleanup deletes the temp path that was built above, not the returned path.
                File.Delete(tempFileGPX);
            }
            catch (System.Exception ex)
            {
                // Any failure, including from the upload or the timeout wrapper, is logged to
                // Trace and reported as false rather than rethrown.
                result = false;
                System.Diagnostics.Trace.WriteLine($"TrackExportProvider.CloudExportCore failed: {ex}", "Error");
            }
            finally
            {
                // The progress window is closed on every path, including failures that happen
                // before it was opened.
                ProgressInfoManager.Current.Close(false, "CloudExportCore");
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

                // The dialog proposes the route's GPX file name with the configured prefix,
                // starting in the last export folder.
                string proposedFilename = FilenameHelper.AddPrefix(routeViewModel.FilenameGPX, settings.ExportFilenamePrefix);

                SaveFileDialog saveFileDialog = new SaveFileDialog()
                {
                    Title = settings.DisplayName,
                    FileName = proposedFilename,
                    InitialDirectory = Settings.Default.LastExportFolder,
                    CheckPathExists = true,
                    DefaultExt = "gpx",
                    Filter = Resources.Text_FilterGPXFilesGpxAllFiles
                };

                // Only a confirmed dialog saves the chosen directory as the new last export folder
                // and writes the GPX. A cancelled dialog skips both and still falls through to
                // return true.
                if (CommonDialogHelper.ShowDialog(saveFileDialog) == true)
                {
                    Settings.Default.LastExportFolder = Path.GetDirectoryName(saveFileDialog.FileName);
                    Settings.Default.Save();

                    // The progress window is opened only after the user picks a file, but the
                    // finally block closes its tag in either case.
                    ProgressInfoManager.Current.Open(parent, 0, 50, 20, Resources.Text_Exporting + " " + routeViewModel.Name, 500, "ExportToFilesystem");

                    await GpxHelper.ExportRouteCoreV6Async(routeViewModel, saveFileDialog.FileName, settings);
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"TrackExportProvider.ExportToFilesystem failed: {ex}", "Error");
                return false;
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, "ExportToFilesystem");
            }

            return true;
        }

        private static async Task<bool> ExportToInstantSharing(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            try
            {
                // When instant sharing is disabled, the user sees an error box and false is
                // returned. The finally block still runs Close.
                if (!MainViewModel.Current.IsInstantSharingEnabled)
                {
                    MessageBoxEx.Show(parent, Resources.Hint_InstantSharingNotEnabled, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }

                // The progress maximum equals the folder count and is advanced before each
                // folder's export. With two folders, for example, the bar goes 1 then 2.
                ProgressInfoManager.Current.Open(parent, 0, InstantSharingManager.Folders.Count, 0, Resources.Text_Exporting + " " + routeViewModel.Name, 500, "ExportToInstantSharing");

                foreach (string folder in InstantSharingManager.Folders)
                {
                    ProgressInfoManager.Current.IncrementProgress("ExportToInstantSharing");

                    // The prefixed name is cleaned of invalid path characters before being joined
                    // to each folder.
                    string proposedFilename = FilenameHelper.AddPrefix(routeViewModel.FilenameGPX, settings.ExportFilenamePrefix);
                    proposedFilename = FilenameHelper.RemoveInvalidCharactersFromPath(proposedFilename);
                    string fullpath = Path.Combine(folder, proposedFilename);

                    // An existing file is never overwritten; FileHelper.GetUniqueFilename supplies
                    // an alternative name in that folder.
                    if (File.Exists(fullpath))
                    {
                        fullpath = FileHelper.GetUniqueFilename(fullpath);
                    }

                    // Exports run one folder at a time, and an exception in any folder stops the
                    // remaining folders and returns false.
                    await GpxHelper.ExportRouteCoreV6Async(routeViewModel, fullpath, settings);
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"TrackExportProvider.ExportToInstantSharing failed: {ex}", "Error");
                return false;
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, "ExportToInstantSharing");
            }

            return true;
        }

        private static async Task<bool> ExportToDeviceAsync(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            USBDeviceViewModel device = await DeviceManager.Current.TryGetCurrentDeviceAsync();

            // A missing or disconnected device shows an error and returns false before the try
            // block, so no progress window is opened or closed.
            if (device?.IsConnected != true)
            {
                MessageBoxEx.Show(Resources.Text_NoDeviceConnected, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            try
            {
                // Check if target supports my route folder
                string folder = settings.IsExportToMemoryCardEnabled ? Settings.Default.SupportedDeviceGPXFolderMemoryCard : Settings.Default.SupportedDeviceGPXFolder;
                if (!device.DirectoryExists(folder))
                {
                    // The cursor is reset to an arrow before the message box.
                    Mouse.OverrideCursor = Cursors.Arrow;

                    MessageBoxEx.Show(Resources.Error_FolderNotFoundOnTargetDevice + ": " + folder, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }

                // The progress range is 0 to 3 starting at 1, advanced once after the local temp
                // file is written.
                ProgressInfoManager.Current.Open(parent, 0, 3, 1, Resources.Text_Exporting + " " + routeViewModel.FilenameGPX, 500, "ExportToDeviceAsync");

                MediaDirectoryInfo targetFolder = device.GetDirectoryInfo(folder);
                // Create a temp filename to use to export the route
                string tempFileGPX = Path.Combine(PathHelper.GetTempFolder(), routeViewModel.FilenameGPX);

                // The temp file name gets its prefix from ExportRouteManager rather than from the
                // settings prefix, while the file name on the device below uses the plain route
                // file name.
                tempFileGPX = ExportRouteManager.Current.GetPathnameWithPrefix(tempFileGPX);

                await GpxHelper.ExportRouteCoreV6Async(routeViewModel, tempFileGPX, settings);

                ProgressInfoManager.Current.IncrementProgress("ExportToDeviceAsync");

                string targetGPXFile = Path.Combine(targetFolder.FullName, routeViewModel.FilenameGPX);

                // If the name is already taken on the device, the device supplies a unique name
                // instead of overwriting.
                if (device.FileExists(targetGPXFile))
                {
                    targetGPXFile = device.GetUniqueFilename(targetGPXFile);
                }

                // The whole temp file is read into memory and uploaded, and the upload's own
                // boolean becomes the method result.
                bool result = device.UploadFile(new MemoryStream(File.ReadAllBytes(tempFileGPX)), targetGPXFile);

                // The temp file is removed after the upload returns; an exception before this
                // point skips the deletion and goes to the catch block.
                if (File.Exists(tempFileGPX))
                {
                    File.Delete(tempFileGPX);
                }

                return result;
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine($"GarminXTExportProvider.ExportToDeviceAsync failed: {ex}", "Error");
                return false;
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, "ExportToDeviceAsync");
            }
        }
    }
}
