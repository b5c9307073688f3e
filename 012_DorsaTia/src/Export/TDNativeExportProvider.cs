/*
 * Exports a route in the program's own GPX form (all points) through
 * GpxHelper.ExportRouteCoreV6Async, to a user-chosen file, to every instant-sharing folder, or to
 * the cloud. RunExportAsync picks between the file system and instant-sharing paths.
 * CloudExportCore writes to a temporary file, uploads it through CloudManager with a 60 second
 * timeout, and deletes it afterwards. Each export path opens the shared progress window under its
 * own method name, closes it in finally, and returns false instead of throwing when an exception
 * occurs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.ViewModels;
using System.IO;

namespace DorsaTia.Export
{
    public class TDNativeExportProvider : ExportProviderBase
    {
        private Dictionary<ExportRouteFormatEnum, string> supportedExportFormats;
        private Dictionary<ExportRouteTargetEnum, string> supportedExportTargets;
        #region Public Properties
        public override bool IsSupportedInFreeEdition => true;
        public override ExportRouteProviderTypeEnum ProviderType => ExportRouteProviderTypeEnum.TDNative;

        #endregion

        #region Constructor

        public TDNativeExportProvider()
        {

        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Cached on first read; AllPoints is the only format offered.
        /// </summary>
        public override Dictionary<ExportRouteFormatEnum, string> SupportedExportFormats
        {
            get
            {
                if (this.supportedExportFormats == null)
                {
                    this.supportedExportFormats = new Dictionary<ExportRouteFormatEnum, string>();
                    this.supportedExportFormats.Add(ExportRouteFormatEnum.AllPoints, Properties.Resources.ComboBoxItem_RouteExportOptionsALL);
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
                    this.supportedExportTargets.Add(ExportRouteTargetEnum.FileSystem, Properties.Resources.Text_ExportBehaviorFileSystem);
                    this.supportedExportTargets.Add(ExportRouteTargetEnum.InstantSharing, Properties.Resources.Text_ExportBehaviorInstantSharing);
                }
                return this.supportedExportTargets;
            }
        }

        /// <summary>
        /// POI embedding, track embedding and appended POI names are all reported unsupported for
        /// this provider.
        /// </summary>
        public override bool IsEmbedPOIsSupported => false;

        public override bool IsEmbedTrackSupported => false;

        public override bool IsAppendPOINameSupported => false;

        public override bool IsARSupported => false;

        public override bool IsOfflineSupported => true;

        public override bool IsCloudExportSupported => true;

        /// <summary>
        /// No flags depend on the settings, so this only forwards to ExportSettings when one is
        /// attached.
        /// </summary>
        public override void RefreshUI(ExportRouteSettings settings)
        {
            this.ExportSettings?.RefreshUI();
        }

        /// <summary>
        /// Null is rejected here before the shared base checks run.
        /// </summary>
        public override bool ValidateSettings(ExportRouteSettings settings)
        {
            if (settings == null)
            {
                return false;
            }

            if (!this.ValidateCommonSettings(settings))
            {
                return false;
            }

            return true;
        }

        public override async Task<bool> RunExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            var succeeded = false;

            // Device and any other target throw NotSupportedException.
            switch (settings.ExportRouteTarget)
            {
                case ExportRouteTargetEnum.FileSystem:
                    succeeded = await ExportToFileSystem(parent, route, settings);
                    break;
                case ExportRouteTargetEnum.InstantSharing:
                    succeeded = await ExportToInstantSharing(parent, route, settings);
                    break;
                default:
                    throw new NotSupportedException();
            }

            return succeeded;
        }

        /// <summary>
        /// Returns true after a cancelled dialog and after any export that does not throw; the
        /// value returned by ExportRouteCoreV6Async is not examined.
        /// </summary>
        public async Task<bool> ExportToFileSystem(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            try
            {
                // A missing or deleted last-export folder falls back to the app data folder; the
                // settings are only saved once the user confirms the dialog.
                if (string.IsNullOrEmpty(Properties.Settings.Default.LastExportFolder) || !Directory.Exists(Properties.Settings.Default.LastExportFolder))
                {
                    Properties.Settings.Default.LastExportFolder = PathHelper.GetAppDataFolder();
                }

                var name = FilenameHelper.AddPrefix(route.FilenameGPX, settings.ExportFilenamePrefix);
                // Invalid path characters are removed so the dialog can accept the name as its
                // default.
                name = FilenameHelper.RemoveInvalidCharactersFromPath(name);

                SaveFileDialog dlg = new SaveFileDialog()
                {
                    Title = settings.DisplayName,
                    FileName = name,
                    InitialDirectory = Properties.Settings.Default.LastExportFolder,
                    CheckPathExists = true,
                    DefaultExt = "gpx",
                    Filter = Properties.Resources.Text_FilterGPXFilesGpxAllFiles
                };
                if (CommonDialogHelper.ShowDialog(dlg) == true)
                {
                    // The chosen folder is stored and saved before the export runs, so it is kept
                    // even if the export throws.
                    Properties.Settings.Default.LastExportFolder = Path.GetDirectoryName(dlg.FileName);
                    Properties.Settings.Default.Save();

                    ProgressInfoManager.Current.Open(parent, 0, 2, 5, Properties.Resources.Text_Exporting + " " + name, 500, nameof(ExportToFileSystem));
                    await GpxHelper.ExportRouteCoreV6Async(route, dlg.FileName, settings);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"TDNativeExportProvider.ExportToFileSystem failed: {ex}", "Error");
                return false;
            }
            finally
            {
                ProgressInfoManager.Current.Close(forceClose: false, nameof(ExportToFileSystem));
            }

            return true;
        }

        /// <summary>
        /// Exports to every instant-sharing folder in turn; an exception in any folder ends the
        /// loop and returns false, leaving files already written in earlier folders in place.
        /// </summary>
        public async Task<bool> ExportToInstantSharing(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            try
            {
                // The progress maximum equals the folder count, and each pass increments before
                // its export starts.
                ProgressInfoManager.Current.Open(parent, 0, InstantSharingManager.Folders.Count, 0, Properties.Resources.Text_Exporting + " " + route.Name, 500, nameof(ExportToInstantSharing));

                foreach (var folder in InstantSharingManager.Folders)
                {
                    ProgressInfoManager.Current.IncrementProgress(nameof(ExportToInstantSharing));

                    var name = FilenameHelper.AddPrefix(route.FilenameGPX, settings.ExportFilenamePrefix);
                    var pathFileName = Path.Combine(folder, name);

                    // An existing file is never overwritten; GetUniqueFilename supplies a
                    // different name instead.
                    if (File.Exists(pathFileName))
                    {
                        pathFileName = FileHelper.GetUniqueFilename(pathFileName);
                    }

                    await GpxHelper.ExportRouteCoreV6Async(route, pathFileName, settings);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"TDNativeExportProvider.ExportToInstantSharing failed: {ex}", "Error");
                return false;
            }
            finally
            {
                ProgressInfoManager.Current.Close(forceClose: false, nameof(ExportToInstantSharing));
            }

            return true;
        }

        /// <summary>
        /// The public cloud entry point returns the core task directly, without awaiting it.
        /// </summary>
        public override Task<bool> RunCloudExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            return this.CloudExportCore(parent, route, settings);
        }

        /// <summary>
        /// Returns true only when the upload call returns true; exceptions are logged and leave the
        /// result false.
        /// </summary>
        private async Task<bool> CloudExportCore(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            bool result = false;
            try
            {
                ProgressInfoManager.Current.Open(parent, 0, 3, 1, Properties.Resources.Text_Exporting + " " + route.Name, 500, nameof(CloudExportCore));

                var name = FilenameHelper.AddPrefix(route.FilenameGPX, settings.ExportFilenamePrefix);

                // The temporary target is removed first, so the export does not start from a
                // leftover file with the same name.
                var tempFileGPX = Path.Combine(PathHelper.GetTempFolder(), name);

                if (File.Exists(tempFileGPX))
                {
                    File.Delete(tempFileGPX);
                }

                // A clone with a new id receives the prefixed name, so the original route keeps
                // its name; the upload below is still passed the original route, while the clone
                // is what gets exported.
                var routeViewModel = route.Clone(Guid.NewGuid().ToString());
                routeViewModel.Name = settings.ExportFilenamePrefix + route.Name;
                // This assignment changes the caller's settings object and stays in effect after
                // the method returns.
                settings.IsExportSubPointsEnabled = true;
                var exportFileName = await GpxHelper.ExportRouteCoreV6Async(routeViewModel, tempFileGPX, settings);
                ProgressInfoManager.Current.IncrementProgress(nameof(CloudExportCore));

                // The upload runs only when the export actually produced a file; otherwise the
                // result stays false.
                if (System.IO.File.Exists(exportFileName))
                {
                    result = await CloudManager.Current.UploadRouteFromFileAsync(route, exportFileName, this.ProviderShortName, settings).TimeoutAfter(TimeSpan.FromSeconds(60));
                }

                // Both the temporary target and the path returned by the export are deleted after
                // the upload attempt.
                System.IO.File.Delete(tempFileGPX);
                System.IO.File.Delete(exportFileName);

            }
            catch (Exception ex)
            {
                Trace.WriteLine($"TDNativeExportProvider.ExportToFilesystem failed: {ex}", "Error");
            }
            finally
            {
                ProgressInfoManager.Current.Close(forceClose: false, nameof(CloudExportCore));
            }

            return result;
        }
        #endregion
    }
}
