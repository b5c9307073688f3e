/*
 * Exports a route for Bosch Flow as a GPX track, either to a file the user picks, to each
 * instant-sharing folder, or to the cloud. RunExportAsync switches on the target and calls a
 * private writer that uses GpxHelper.ExportRouteAsTrackAsync. RunCloudExportAsync instead exports
 * a renamed clone through GpxHelper.ExportRouteCoreV6Async and uploads it as a route. Each writer
 * shows a named progress window that its finally block closes, and logs exceptions through Trace.
 * Shaping-point and highway-refinement support are settable flags that RefreshUI resets to false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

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
    /// Reports the BoschFlow provider type, a single BoschFlow format, and file-system and
    /// instant-sharing targets, with embedding, Garmin memory cards and AR switched off and cloud
    /// export switched on.
    /// </summary>
    public class BoschFlowExportProvider : ExportProviderBase
    {
        #region Private Fields

        /// <summary>
        /// Caches behind the format and target properties; each stays null until its property is
        /// first read.
        /// </summary>
        private Dictionary<ExportRouteFormatEnum, string> supportedExportFormats;
        private Dictionary<ExportRouteTargetEnum, string> supportedExportTargets;

        /// <summary>
        /// Backing fields for the two settable support flags; both start false, and RefreshUI sets
        /// them back to false.
        /// </summary>
        private bool isShapingPointsSupported;
        private bool usRefineIgnoreHighwaysSupported;

        #endregion Private Fields

        #region Public Properties

        public override ExportRouteProviderTypeEnum ProviderType => ExportRouteProviderTypeEnum.BoschFlow;

        #endregion Public Properties

        #region Public Constructors

        public BoschFlowExportProvider() { }

        #endregion Public Constructors

        #region Public Properties

        public override Dictionary<ExportRouteFormatEnum, string> SupportedExportFormats
        {
            get
            {
                if (this.supportedExportFormats == null)
                {
                    this.supportedExportFormats = new Dictionary<ExportRouteFormatEnum, string>();
                    // Built on first access only, so BoschFlow stays the only format this provider
                    // reports.
                    this.supportedExportFormats.Add(ExportRouteFormatEnum.BoschFlow, Resources.ComboBoxItem_ExportGPXTrackForBoschFlowApp);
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
                    // These two targets are the only ones RunExportAsync handles.
                    this.supportedExportTargets.Add(ExportRouteTargetEnum.FileSystem, Resources.Text_ExportBehaviorFileSystem);
                    this.supportedExportTargets.Add(ExportRouteTargetEnum.InstantSharing, Resources.Text_ExportBehaviorInstantSharing);
                }

                return this.supportedExportTargets;
            }
        }

        /// <summary>
        /// Unlike the fixed flags below, this one and the next can be changed, and their setters go
        /// through SetProperty.
        /// </summary>
        public override bool IsShapingPointsSupported
        {
            get => this.isShapingPointsSupported;
            set => SetProperty(ref this.isShapingPointsSupported, value);
        }

        public override bool IsRefineIgnoreHighwaysSupported
        {
            get => this.usRefineIgnoreHighwaysSupported;
            set => SetProperty(ref this.usRefineIgnoreHighwaysSupported, value);
        }

        public override bool IsEmbedPOIsSupported => false;

        public override bool IsEmbedTrackSupported => false;

        public override bool IsAppendPOINameSupported => false;

        public override bool IsGarminMemoryCardSupported => false;

        public override bool IsARSupported => false;

        public override bool IsCloudExportSupported => true;

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Adjusts the shared settings object and this provider's flags, then asks the attached
        /// settings view, if there is one, to refresh.
        /// </summary>
        public override void RefreshUI(ExportRouteSettings settings)
        {
            // Max via points, the known-devices list and AR are switched off at every refresh.
            settings.IsMaxViaPointsEnabled = false;
            settings.IsKnownDevicesListEnabled = false;
            settings.IsAREnabled = false;

            // Both settable flags are reset to false at every refresh, so any value set in between
            // does not survive a refresh.
            this.IsShapingPointsSupported = false;
            this.IsRefineIgnoreHighwaysSupported = false;

            this.ExportSettings?.RefreshUI();
        }

        public override bool ValidateSettings(ExportRouteSettings settings)
        {
            // A null settings object fails validation before any state is touched.
            if (settings == null) return false;

            // Offline support is true only while AR is disabled. It is updated before the checks
            // below, so it changes even when validation then fails.
            this.IsOfflineSupported = settings.IsAREnabled == false;

            // The MaxViaPoints format needs a positive maximum; zero or a negative value fails.
            if (settings.ExportRouteFormat == ExportRouteFormatEnum.MaxViaPoints && settings.RoutingPointsMaximum <= 0) return false;

            // With AR on and the individual number off, ARMaxNumber must be nonzero; with the
            // individual number on, ARIndividualNumber must be above 0. For example, AR on,
            // individual off and ARMaxNumber 0 gives false.
            if (settings.IsAREnabled)
            {
                if (settings.IsARIndividualNumberEnabled == false && settings.ARMaxNumber == 0) return false;
                if (settings.IsARIndividualNumberEnabled == true && settings.ARIndividualNumber <= 0) return false;
            }

            // Once the provider-specific checks pass, the shared base-class checks decide the
            // result.
            return this.ValidateCommonSettings(settings);
        }

        public override async Task<bool> RunExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            // Any target other than the two listed throws NotSupportedException instead of
            // returning false.
            switch (settings.ExportRouteTarget)
            {
                case ExportRouteTargetEnum.FileSystem:
                    return await ExportToFilesystem(parent, route, settings);

                case ExportRouteTargetEnum.InstantSharing:
                    return await ExportToInstantSharing(parent, route, settings);

                default:
                    throw new NotSupportedException(string.Format("Export target not supported: {0}",settings.ExportRouteTarget));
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
        /// Exports a renamed clone of the route to a temp GPX file, then uploads that file with the
        /// original route, the provider short name and the settings. The result is the upload's own
        /// return value; it stays false when no file was produced or an exception is thrown before
        /// the upload.
        /// </summary>
        private async Task<bool> CloudExportCore(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            bool retVal = false;

            try
            {
                // Falls back to the app data folder when the remembered export folder is empty or
                // missing, without saving the setting.
                if (string.IsNullOrEmpty(Properties.Settings.Default.LastExportFolder) || !Directory.Exists(Properties.Settings.Default.LastExportFolder)) Properties.Settings.Default.LastExportFolder = PathHelper.GetAppDataFolder();
                // The bar runs from 0 to 3 and starts at 1; it is advanced once, after the GPX
                // file is written.
                ProgressInfoManager.Current.Open(parent, minimum: 0, maximum: 3, value: 1, text: Resources.Text_Exporting + " " + route.Name, waitInMilliseconds: 500, instanceName: nameof(CloudExportCore));

                //Determine file name for GPX file that we want to share
                string filenameGPX = FilenameHelper.AddPrefix(route.FilenameGPX, settings.ExportFilenamePrefix);
                var tempFileGPX = Path.Combine(PathHelper.GetTempFolder(), filenameGPX);

                // Any older file at the temp path is removed first, so the export starts fresh.
                if (File.Exists(tempFileGPX))
                {
                    File.Delete(tempFileGPX);
                }

                // Export to route to GPX file
                var clonedRoute = route.Clone(Guid.NewGuid().ToString());
                // The clone gets a new GUID and the name prefix plus the route name; for example,
                // prefix "FLOW_" and route "Alps" give "FLOW_Alps". The upload call below still
                // receives the unrenamed route.
                clonedRoute.Name = settings.ExportFilenamePrefix + route.Name;
                var exportFileName = await GpxHelper.ExportRouteCoreV6Async(clonedRoute,
                                                                            tempFileGPX,
                                                                            settings);

                ProgressInfoManager.Current.IncrementProgress(nameof(CloudExportCore));

                // Upload created GPX file
                if (File.Exists(exportFileName))
                {
                    // Wrapped in a 60-second TimeoutAfter; true comes only from the upload call's
                    // own result.
                    retVal = await CloudManager.Current.UploadRouteFromFileAsync(route, exportFileName, this.ProviderShortName, settings).TimeoutAfter(TimeSpan.FromSeconds(60));
                }

                // Both paths are deleted; File.Delete does not throw for a missing file, so this
                // also works when the two paths are the same.
                File.Delete(tempFileGPX);
                File.Delete(exportFileName);
            }
            catch (Exception ex)
            {
                // The exception is only logged; retVal keeps the value it had when the exception
                // was thrown.
                Trace.WriteLine(string.Format("BoschFlowExportProvider.ExportToFilesystem failed: {0}", ex), "Error");
            }
            finally
            {
                // Closes the progress window by instance name on every path.
                ProgressInfoManager.Current.Close(instanceName: nameof(CloudExportCore));
            }

            return retVal;
        }

        /// <summary>
        /// Asks for a target path with a save dialog and writes the route there as a GPX track. It
        /// returns false only when an exception is caught, so cancelling the dialog also returns
        /// true.
        /// </summary>
        private static async Task<bool> ExportToFilesystem(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            try
            {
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

                var dialogResult = CommonDialogHelper.ShowDialog(dialog);
                // Only an explicit true result goes on to export; a false or null result skips it.
                if (dialogResult == true)
                {
                    // The chosen folder is saved before the export runs, so it persists even if
                    // the export fails.
                    Settings.Default.LastExportFolder = Path.GetDirectoryName(dialog.FileName);
                    Settings.Default.Save();

                    // The bar opens only after the user confirms and is set to 20 of 50; nothing
                    // in this method advances it.
                    ProgressInfoManager.Current.Open(parent, minimum: 0, maximum: 50, value: 20, text: Resources.Text_Exporting + " " + routeViewModel.Name, waitInMilliseconds: 500, instanceName: nameof(ExportToFilesystem));

                    // Uses the track export, not the V6 route export that the cloud path uses.
                    await GpxHelper.ExportRouteAsTrackAsync(routeViewModel, dialog.FileName, settings);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("BoschFlowExportProvider.ExportToFilesystem failed: {0}", ex), "Error");
                return false;
            }
            finally
            {
                ProgressInfoManager.Current.Close(instanceName: nameof(ExportToFilesystem));
            }

            return true;
        }

        /// <summary>
        /// Writes one GPX track copy into each instant-sharing folder; the first exception stops
        /// the loop and returns false.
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

                // The maximum equals the folder count and the bar starts at 0, advancing once
                // before each folder's export.
                ProgressInfoManager.Current.Open(parent, minimum: 0, maximum: InstantSharingManager.Folders.Count, value: 0, text: Resources.Text_Exporting + " " + routeViewModel.Name, waitInMilliseconds: 500, instanceName: nameof(ExportToInstantSharing));

                foreach (var folder in InstantSharingManager.Folders)
                {
                    ProgressInfoManager.Current.IncrementProgress(nameof(ExportToInstantSharing));

                    string filename = FilenameHelper.AddPrefix(routeViewModel.FilenameGPX, settings.ExportFilenamePrefix);
                    filename = FilenameHelper.RemoveInvalidCharactersFromPath(filename);
                    var filepath = Path.Combine(folder, filename);
                    // An existing file is never overwritten; FileHelper.GetUniqueFilename supplies
                    // another path instead.
                    if (File.Exists(filepath))
                    {
                        filepath = FileHelper.GetUniqueFilename(filepath);
                    }

                    // An exception here ends the loop, so later folders receive no copy.
                    await GpxHelper.ExportRouteAsTrackAsync(routeViewModel, filepath, settings);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("BoschFlowExportProvider.ExportToInstantSharing failed: {0}", ex), "Error");
                return false;
            }
            finally
            {
                ProgressInfoManager.Current.Close(instanceName: nameof(ExportToInstantSharing));
            }

            return true;
        }

        #endregion Private Methods
    }
}
