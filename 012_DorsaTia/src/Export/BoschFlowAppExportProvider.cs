/*
 * Exports a route as GPX in a single auto-split track format, either to a file the user picks, to
 * every instant-sharing folder, or to the cloud. RunExportAsync switches on the chosen target and
 * calls one private writer, while RunCloudExportAsync goes straight to the cloud path. Each writer
 * opens a progress window under its own instance name, writes GPX through
 * GpxHelper.ExportRouteCoreV6Async, and closes that window in a finally block. The file and
 * sharing writers log any exception through Trace and return false. The three option dictionaries
 * are built on first read and cached in fields, and ValidateSettings fills in defaults on the
 * settings object before the shared base-class checks run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using DorsaTia.Core.Gpx;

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
    /// Reports itself as a Track provider, with embedding, via-point limits, Garmin memory cards,
    /// shaping points, highway refinement and AR turned off, and cloud, offline and auto-split
    /// support turned on.
    /// </summary>
    class BoschFlowAppExportProvider : ExportProviderBase
    {
        #region Private Fields

        /// <summary>
        /// Caches behind the matching override properties; each stays null until its property is
        /// first read.
        /// </summary>
        private Dictionary<ExportRouteFormatEnum, string> supportedExportFormats;
        private Dictionary<ExportRouteTargetEnum, string> supportedExportTargets;

        /// <summary>
        /// Cache for TrackAutoSplitOptions, filled on first read and returned unchanged afterwards.
        /// </summary>
        private Dictionary<TrackAutoSplitOptionEnum, string> trackAutoSplitOptions;

        #endregion Private Fields

        #region Public Properties

        public override ExportRouteProviderTypeEnum ProviderType => ExportRouteProviderTypeEnum.Track;

        #endregion Public Properties

        #region Public Constructors

        public BoschFlowAppExportProvider() { }

        #endregion Public Constructors

        #region Public Properties

        public override Dictionary<ExportRouteFormatEnum, string> SupportedExportFormats
        {
            get
            {
                // The dictionary is built only on first access, so TrackAutoSplit stays the only
                // format this provider ever reports.
                if (this.supportedExportFormats == null)
                {
                    this.supportedExportFormats = new Dictionary<ExportRouteFormatEnum, string>();
                    this.supportedExportFormats.Add(ExportRouteFormatEnum.TrackAutoSplit, Resources.ExportRouteFormat_TrackAutoSplit);
                }

                return this.supportedExportFormats;
            }
        }

        public override Dictionary<ExportRouteTargetEnum, string> SupportedExportTargets
        {
            get
            {
                // Only FileSystem and InstantSharing are listed, which are the same two targets
                // RunExportAsync handles; any other target throws there.
                if (this.supportedExportTargets == null)
                {
                    this.supportedExportTargets = new Dictionary<ExportRouteTargetEnum, string>();
                    this.supportedExportTargets.Add(ExportRouteTargetEnum.FileSystem, Resources.Text_ExportBehaviorFileSystem);
                    this.supportedExportTargets.Add(ExportRouteTargetEnum.InstantSharing, Resources.Text_ExportBehaviorInstantSharing);
                }

                return this.supportedExportTargets;
            }
        }

        public override Dictionary<TrackAutoSplitOptionEnum, string> TrackAutoSplitOptions
        {
            get
            {
                // Eleven entries are added in this order: AllRoutePoints, ViaPoints, POIs, then
                // eight minimum-distance steps from 25 to 200 in steps of 25. Each one is labelled
                // with the text from TrackAutoSplitOptionHelper.
                if (this.trackAutoSplitOptions == null)
                {
                    this.trackAutoSplitOptions = new Dictionary<TrackAutoSplitOptionEnum, string>();
                    this.trackAutoSplitOptions.Add(TrackAutoSplitOptionEnum.AllRoutePoints, TrackAutoSplitOptionHelper.GetDisplayText(TrackAutoSplitOptionEnum.AllRoutePoints));
                    this.trackAutoSplitOptions.Add(TrackAutoSplitOptionEnum.ViaPoints, TrackAutoSplitOptionHelper.GetDisplayText(TrackAutoSplitOptionEnum.ViaPoints));
                    this.trackAutoSplitOptions.Add(TrackAutoSplitOptionEnum.POIs, TrackAutoSplitOptionHelper.GetDisplayText(TrackAutoSplitOptionEnum.POIs));
                    this.trackAutoSplitOptions.Add(TrackAutoSplitOptionEnum.MinDistance25, TrackAutoSplitOptionHelper.GetDisplayText(TrackAutoSplitOptionEnum.MinDistance25));
                    this.trackAutoSplitOptions.Add(TrackAutoSplitOptionEnum.MinDistance50, TrackAutoSplitOptionHelper.GetDisplayText(TrackAutoSplitOptionEnum.MinDistance50));
                    this.trackAutoSplitOptions.Add(TrackAutoSplitOptionEnum.MinDistance75, TrackAutoSplitOptionHelper.GetDisplayText(TrackAutoSplitOptionEnum.MinDistance75));
                    this.trackAutoSplitOptions.Add(TrackAutoSplitOptionEnum.MinDistance100, TrackAutoSplitOptionHelper.GetDisplayText(TrackAutoSplitOptionEnum.MinDistance100));
                    this.trackAutoSplitOptions.Add(TrackAutoSplitOptionEnum.MinDistance125, TrackAutoSplitOptionHelper.GetDisplayText(TrackAutoSplitOptionEnum.MinDistance125));
                    this.trackAutoSplitOptions.Add(TrackAutoSplitOptionEnum.MinDistance150, TrackAutoSplitOptionHelper.GetDisplayText(TrackAutoSplitOptionEnum.MinDistance150));
                    this.trackAutoSplitOptions.Add(TrackAutoSplitOptionEnum.MinDistance175, TrackAutoSplitOptionHelper.GetDisplayText(TrackAutoSplitOptionEnum.MinDistance175));
                    this.trackAutoSplitOptions.Add(TrackAutoSplitOptionEnum.MinDistance200, TrackAutoSplitOptionHelper.GetDisplayText(TrackAutoSplitOptionEnum.MinDistance200));
                }

                return this.trackAutoSplitOptions;
            }
        }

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

        /// <summary>
        /// Not an override, so it is visible only through this concrete type; it always returns
        /// true.
        /// </summary>
        public bool IsCheckBoxTrackAutoSplitEnabled => true;


        public override bool IsOfflineSupported => true;

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Adjusts the shared settings object for this provider, then asks the attached settings
        /// view, if there is one, to refresh.
        /// </summary>
        public override void RefreshUI(ExportRouteSettings settings)
        {
            // Max via points and AR are switched off and the known-devices list switched on at
            // every refresh, whatever the settings held before.
            settings.IsMaxViaPointsEnabled = false;
            settings.IsKnownDevicesListEnabled = true;
            settings.IsAREnabled = false;

            this.ExportSettings?.RefreshUI();
        }

        public override bool ValidateSettings(ExportRouteSettings settings)
        {
            // A null settings object fails validation before any state is touched.
            if (settings == null) return false;

            // Embedding the track into the route is forced on at every validation pass, even if
            // validation later fails.
            settings.IsEmbedTrackIntoRouteEnabled = true;

            // The cloud export flag is assigned from the offline mode state, so it is set true
            // only while offline mode is not active.
            this.IsCloudExportSupported = MainViewModel.Current.IsOfflineModeActive == false;

            // When auto-split is off and no option has been chosen yet, ViaPoints is filled in as
            // the default. An option that is already set is kept, and so is any value while
            // auto-split is enabled.
            if (settings.IsTrackAutoSplitEnabled == false && settings.TrackAutoSplitOption == TrackAutoSplitOptionEnum.Undefined)
            {
                settings.TrackAutoSplitOption = TrackAutoSplitOptionEnum.ViaPoints;
            }

            // After the defaults above are applied, the shared base-class checks decide the
            // result.
            return this.ValidateCommonSettings(settings);
        }

        public override async Task<bool> RunExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            // Only the two targets from SupportedExportTargets are handled; any other value throws
            // NotSupportedException instead of returning false.
            switch (settings.ExportRouteTarget)
            {
                case ExportRouteTargetEnum.FileSystem:
                    return await ExportToFilesystem(parent, route, settings);

                case ExportRouteTargetEnum.InstantSharing:
                    return await ExportToInstantSharing(parent, route, settings);

                default:
                    throw new NotSupportedException(string.Format("Export target not supported: {0}", settings.ExportRouteTarget));
            }
        }

        public override Task<bool> RunCloudExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            // Cloud export skips the target switch and always goes through CloudExportCore.
            return CloudExportCore(parent, route, settings);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Writes the route to a temporary GPX file and builds a track view model with metrics from
        /// the same route. It then uploads the file as a multi-segment track. It returns true only
        /// when the exported file exists and the upload awaits without throwing.
        /// </summary>
        private async Task<bool> CloudExportCore(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            bool retVal = false;

            try
            {
                // Falls back to the app data folder when the remembered export folder is empty or
                // no longer exists. This path does not save the setting.
                if (string.IsNullOrEmpty(Properties.Settings.Default.LastExportFolder) || !Directory.Exists(Properties.Settings.Default.LastExportFolder)) Properties.Settings.Default.LastExportFolder = PathHelper.GetAppDataFolder();
                // The bar runs from 0 to 3 and starts at 1; it is advanced once, after the GPX
                // file is written.
                ProgressInfoManager.Current.Open(parent, minimum: 0, maximum: 3, value: 1, text: Resources.Text_Exporting + " " + route.Name, waitInMilliseconds: 500, instanceName: nameof(CloudExportCore));

                //Determine file name for GPX file that we want to share
                string filenameGPX = FilenameHelper.AddPrefix(route.FilenameGPX, settings.ExportFilenamePrefix);
                // The temp path uses the prefixed filename. Any older file at that path is deleted
                // first, so the export never appends to or collides with a previous run.
                var tempFileGPX = Path.Combine(PathHelper.GetTempFolder(), filenameGPX);

                if (File.Exists(tempFileGPX))
                {
                    File.Delete(tempFileGPX);
                }

                // Convert route to GPX track
                var gpxTrack = RoutingHelper.ConvertRouteToGpxTrackAsync(route);
                // The converted track takes the route's name and hash tags, so the uploaded track
                // carries the same metadata as the route.
                gpxTrack.Name = route.Name;
                gpxTrack.HashTags = route.HashTags;

                // Metrics are calculated on the unsplit track before the upload, because the
                // upload call receives this view model along with the file.
                var unsplittedTrack = new TrackViewModel(gpxTrack);
                await unsplittedTrack.CalculateMetrics();

                // Export to route to GPX file
                var exportFileName = await GpxHelper.ExportRouteCoreV6Async(route, tempFileGPX, settings);

                // Moves the bar from 1 to 2 once the GPX file has been written.
                ProgressInfoManager.Current.IncrementProgress(nameof(CloudExportCore));

                // Upload created GPX file
                if (File.Exists(exportFileName))
                {
                    // The upload gets the path returned by the export, not tempFileGPX, and is
                    // wrapped in a 60-second TimeoutAfter. If the awaited call throws, the catch
                    // block turns that into false.
                    await CloudManager.Current.UploadMultiSegmentTrackFromFileCoreAsync(unsplittedTrack, exportFileName, true).TimeoutAfter(TimeSpan.FromSeconds(60));
                    retVal = true;
                }
                else
                {
                    // When the export produced no file, no upload is tried and the result is
                    // false.
                    retVal = false;
                }
                // Only the requested temp path is deleted here; if an exception is thrown earlier,
                // the temp file is left in place.
                File.Delete(tempFileGPX);
            }
            catch (Exception ex)
            {
                // Exceptions are logged under the "Error" category and reported to the caller as
                // false rather than rethrown.
                retVal = false;
                Trace.WriteLine(string.Format("BoschFlowAppExportProvider.CloudExportCore failed: {0}", ex), "Error");
            }
            finally
            {
                // Closes the progress window by instance name on every path, including failures.
                ProgressInfoManager.Current.Close(instanceName: nameof(CloudExportCore));
            }

            return retVal;
        }
        /// <summary>
        /// Asks for a target path with a save dialog and writes the GPX file there. It returns
        /// false only when an exception is caught, so cancelling the dialog also returns true.
        /// </summary>
        private static async Task<bool> ExportToFilesystem(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            try
            {
                // Same folder fallback as the cloud path, used here as the dialog's starting
                // directory.
                if (string.IsNullOrEmpty(Properties.Settings.Default.LastExportFolder) || !Directory.Exists(Properties.Settings.Default.LastExportFolder)) Settings.Default.LastExportFolder = PathHelper.GetAppDataFolder();

                string filename = FilenameHelper.AddPrefix(routeViewModel.FilenameGPX, settings.ExportFilenamePrefix);
                var dialog = new Microsoft.Win32.SaveFileDialog
                {
                    Title = settings.DisplayName,
                    FileName = filename,
                    InitialDirectory = Properties.Settings.Default.LastExportFolder,
                    CheckPathExists = true,
                    DefaultExt = "gpx",
                    Filter = Resources.Text_FilterGPXFilesGpxAllFiles,
                };

                // Only an explicit true result goes on to export; a false or null result skips it.
                var dialogResult = CommonDialogHelper.ShowDialog(dialog);
                if (dialogResult == true)
                {
                    // The chosen folder is remembered and saved before the export runs, so it
                    // persists even if the export then fails.
                    Settings.Default.LastExportFolder = Path.GetDirectoryName(dialog.FileName);
                    Settings.Default.Save();

                    // The bar opens only after the user confirms and is set to 20 of 50; nothing
                    // in this method advances it.
                    ProgressInfoManager.Current.Open(parent, minimum: 0, maximum: 50, value: 20, text: Resources.Text_Exporting + " " + routeViewModel.Name, waitInMilliseconds: 500, instanceName: nameof(ExportToFilesystem));

                    await GpxHelper.ExportRouteCoreV6Async(routeViewModel, dialog.FileName, settings);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("BoschFlowAppExportProvider.ExportToFilesystem failed: {0}", ex), "Error");
                return false;
            }
            finally
            {
                // Close runs even when the dialog was cancelled and no progress window was opened.
                ProgressInfoManager.Current.Close(instanceName: nameof(ExportToFilesystem));
            }

            return true;
        }

        /// <summary>
        /// Writes one GPX copy into each configured instant-sharing folder, returning true when all
        /// of them succeed and false at the first exception.
        /// </summary>
        private static async Task<bool> ExportToInstantSharing(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            try
            {
                // When instant sharing is off, the user sees an error and false is returned; the
                // finally block still calls Close.
                if (MainViewModel.Current.IsInstantSharingEnabled == false)
                {
                    MessageBoxEx.Show(parent, Resources.Hint_InstantSharingNotEnabled, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }

                // The maximum equals the folder count and the bar starts at 0. For example, with
                // two folders it steps to 1 and then 2, each step taken just before that folder's
                // export.
                ProgressInfoManager.Current.Open(parent, minimum: 0, maximum: InstantSharingManager.Folders.Count, value: 0, text: Resources.Text_Exporting + " " + routeViewModel.Name, waitInMilliseconds: 500, instanceName: nameof(ExportToInstantSharing));

                foreach (var folder in InstantSharingManager.Folders)
                {
                    ProgressInfoManager.Current.IncrementProgress(nameof(ExportToInstantSharing));

                    // The prefixed name has invalid path characters stripped before it is joined
                    // with the folder.
                    string filename = FilenameHelper.AddPrefix(routeViewModel.FilenameGPX, settings.ExportFilenamePrefix);
                    filename = FilenameHelper.RemoveInvalidCharactersFromPath(filename);
                    var filepath = Path.Combine(folder, filename);
                    // An existing file is never overwritten; FileHelper.GetUniqueFilename supplies
                    // another path instead.
                    if (File.Exists(filepath))
                    {
                        filepath = FileHelper.GetUniqueFilename(filepath);
                    }

                    // An exception here ends the loop, so folders after the failing one receive no
                    // copy.
                    await GpxHelper.ExportRouteCoreV6Async(routeViewModel, filepath, settings);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("BoschFlowAppExportProvider.ExportToInstantSharing failed: {0}", ex), "Error");
                return false;
            }
            finally
            {
                ProgressInfoManager.Current.Close(instanceName: nameof(ExportToInstantSharing));
            }

            return true;
        }

        /// <summary>
        /// Writes the route to a temporary GPX file and copies it to the connected device's route
        /// folder, returning the device upload result.
        /// </summary>
        private static async Task<bool> ExportToDeviceAsync(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            var device = await DeviceManager.Current.TryGetCurrentDeviceAsync();
            // A null device and a disconnected device are treated the same. This check runs before
            // the try, so on this path no progress window is opened or closed.
            if (device?.IsConnected != true)
            {
                MessageBoxEx.Show(Resources.Text_NoDeviceConnected, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            try
            {
                // The memory-card folder or the internal folder is chosen according to
                // IsExportToMemoryCardEnabled.
                var supportedDeviceRouteFolder = settings.IsExportToMemoryCardEnabled ? Settings.Default.SupportedDeviceGPXFolderMemoryCard : Settings.Default.SupportedDeviceGPXFolder;

                if (!device.DirectoryExists(supportedDeviceRouteFolder))
                {
                    // The cursor override is reset to the arrow before the error message is shown.
                    Mouse.OverrideCursor = Cursors.Arrow;
                    MessageBoxEx.Show(Resources.Error_FolderNotFoundOnTargetDevice + ": " + supportedDeviceRouteFolder, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }

                ProgressInfoManager.Current.Open(parent, minimum: 0, maximum: 3, value: 1, text: Resources.Text_Exporting + " " + routeViewModel.FilenameGPX, waitInMilliseconds: 500, instanceName: nameof(ExportToDeviceAsync));

                // Step 1: Get target device folder
                var targetFolder = device.GetDirectoryInfo(supportedDeviceRouteFolder);

                // Step 2: Export the route into a GPX file inb temp folder
                var tempFileGPX = Path.Combine(PathHelper.GetTempFolder(), routeViewModel.FilenameGPX);
                // The temp file gets the export prefix from ExportRouteManager, while the file
                // name on the device uses the unprefixed FilenameGPX.
                tempFileGPX = Managers.ExportRouteManager.Current.GetPathnameWithPrefix(tempFileGPX);
                await GpxHelper.ExportRouteCoreV6Async(routeViewModel, tempFileGPX, settings);

                ProgressInfoManager.Current.IncrementProgress(nameof(ExportToDeviceAsync));

                // Step 3: Create a GPX target path from  device + filename of GPX file
                string targetFileGPX = Path.Combine(targetFolder.FullName, routeViewModel.FilenameGPX);
                // An existing file on the device is not overwritten; the device supplies a unique
                // name instead.
                if (device.FileExists(targetFileGPX))
                {
                    targetFileGPX = device.GetUniqueFilename(targetFileGPX);
                }

                // Step 4: Copy GPX file to device
                var retVal = device.UploadFile(new MemoryStream(File.ReadAllBytes(tempFileGPX)), targetFileGPX);
                // The temp file is deleted whatever the upload returned; an exception thrown
                // earlier leaves it behind.
                if (File.Exists(tempFileGPX)) File.Delete(tempFileGPX);

                return retVal;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("GarminXTExportProvider.ExportToDeviceAsync failed: {0}", ex), "Error");
                return false;
            }
            finally
            {
                ProgressInfoManager.Current.Close(instanceName: nameof(ExportToDeviceAsync));
            }
        }

        #endregion Private Methods
    }
}
