/*
 * Exports a route to a Scenic target in one of three ways. It can write a GPX file to a path
 * picked in a save dialog, write one copy into each instant-sharing folder, or write a temporary
 * file and upload it, opening a share afterwards. RunExportAsync first rejects the free edition,
 * then dispatches on settings.ExportRouteTarget to one private routine per target;
 * RunCloudExportAsync goes through CloudExportCore instead. Each routine opens progress under its
 * own method name and closes it under that same name in a finally block. Capability flags are
 * either constant or set by RefreshUI and ValidateSettings.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.ViewModels;

#endregion

namespace DorsaTia.Export
{
    /// <summary>
    /// Reports Scenic-specific capabilities to the shared export UI and carries out the export for
    /// whichever target the settings select.
    /// </summary>
    public class ScenicExportProvider : ExportProviderBase
    {
        #region Private fields

        /// <summary>
        /// Built on the first read of SupportedExportFormats and reused afterwards.
        /// </summary>
        private Dictionary<ExportRouteFormatEnum, string> supportedExportFormats;
        /// <summary>
        /// Built on the first read of SupportedExportTargets and reused afterwards.
        /// </summary>
        private Dictionary<ExportRouteTargetEnum, string> supportedExportTargets;
        /// <summary>
        /// Backing fields for the settable capability flags; they change only through SetProperty
        /// in the property setters.
        /// </summary>
        private bool isShapingPointsSupported;
        private bool usRefineIgnoreHighwaysSupported;
        private bool isOfflineSupported;

        #endregion

        #region Properties

        public override ExportRouteProviderTypeEnum ProviderType { get { return ExportRouteProviderTypeEnum.Scenic; } }

        #endregion

        #region Public methods

        /// <summary>
        /// Offers two formats, ViaPoints and Scenic. The dictionary and its resource labels are
        /// created once, and every later read returns that same instance.
        /// </summary>
        public override Dictionary<ExportRouteFormatEnum, string> SupportedExportFormats
        {
            get
            {
                //ViaPoints, Scenic
                if (supportedExportFormats == null)
                {
                    supportedExportFormats = new Dictionary<ExportRouteFormatEnum, string>();
                    supportedExportFormats.Add(ExportRouteFormatEnum.ViaPoints, Resources.ComboBoxItem_RouteExportOptionsViaPoints);
                    supportedExportFormats.Add(ExportRouteFormatEnum.Scenic, Resources.ComboBoxItem_RouteExportOptionsScenic);
                }
                return supportedExportFormats;
            }
        }

        /// <summary>
        /// Offers three targets, each of which has a matching case in RunExportAsync.
        /// </summary>
        public override Dictionary<ExportRouteTargetEnum, string> SupportedExportTargets
        {
            get
            {
                //ScenicWebApp, InstantSharing, FileSystem
                if (supportedExportTargets == null)
                {
                    supportedExportTargets = new Dictionary<ExportRouteTargetEnum, string>();
                    supportedExportTargets.Add(ExportRouteTargetEnum.ScenicWebApp, Resources.Text_ExportBehaviorScenicWebApp);
                    supportedExportTargets.Add(ExportRouteTargetEnum.InstantSharing, Resources.Text_ExportBehaviorInstantSharing);
                    supportedExportTargets.Add(ExportRouteTargetEnum.FileSystem, Resources.Text_ExportBehaviorFileSystem);
                }
                return supportedExportTargets;
            }
        }

        public override bool IsShapingPointsSupported
        {
            get { return isShapingPointsSupported; }
            set { SetProperty(ref isShapingPointsSupported, value); }
        }

        public override bool IsRefineIgnoreHighwaysSupported
        {
            get { return usRefineIgnoreHighwaysSupported; }
            set { SetProperty(ref usRefineIgnoreHighwaysSupported, value); }
        }

        /// <summary>
        /// Embedding POIs and tracks, appending POI names, Garmin memory cards and AR are never
        /// offered by this provider.
        /// </summary>
        public override bool IsEmbedPOIsSupported { get { return false; } }

        public override bool IsEmbedTrackSupported { get { return false; } }

        public override bool IsAppendPOINameSupported { get { return false; } }

        public override bool IsGarminMemoryCardSupported { get { return false; } }

        public override bool IsARSupported { get { return false; } }

        /// <summary>
        /// Cloud export is always offered and is served by RunCloudExportAsync.
        /// </summary>
        public override bool IsCloudExportSupported { get { return true; } }

        /// <summary>
        /// Only ValidateSettings assigns this flag.
        /// </summary>
        public override bool IsOfflineSupported
        {
            get { return isOfflineSupported; }
            set { SetProperty(ref isOfflineSupported, value); }
        }

        /// <summary>
        /// Turns off the max-via-points, known-devices and AR options in the settings and clears
        /// both optional capability flags. It then asks ExportSettings to refresh only when that
        /// object is set.
        /// </summary>
        public override void RefreshUI(ExportRouteSettings settings)
        {
            settings.IsMaxViaPointsEnabled = false;
            settings.IsKnownDevicesListEnabled = false;
            settings.IsAREnabled = false;

            IsShapingPointsSupported = false;
            IsRefineIgnoreHighwaysSupported = false;

            ExportSettings?.RefreshUI();
        }

        /// <summary>
        /// A null settings object returns false before IsOfflineSupported is touched, so the flag
        /// keeps its previous value.
        /// </summary>
        public override bool ValidateSettings(ExportRouteSettings settings)
        {
            if (settings == null)
                return false;

            // Offline is true for FileSystem and InstantSharing and false for ScenicWebApp, which
            // uploads the file.
            IsOfflineSupported = (settings.ExportRouteTarget == ExportRouteTargetEnum.FileSystem || settings.ExportRouteTarget == ExportRouteTargetEnum.InstantSharing);
            return ValidateCommonSettings(settings);
        }

        public override async Task<bool> RunExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            // The license is checked before any dialog, file or upload, so a free edition ends
            // here with a warning and false.
            if (LicenseManager.Current.IsFreeEdition)
            {
                MessageBoxEx.Show(parent, Resources.Hint_ProLicensRequired, Resources.Text_FreeEdition, MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            // settings is dereferenced without a null check, so callers must pass a non-null
            // object.
            switch (settings.ExportRouteTarget)
            {
                case ExportRouteTargetEnum.FileSystem:
                    return await ExportToFilesystem(parent, route, settings);
                case ExportRouteTargetEnum.InstantSharing:
                    return await ExportToInstantSharing(parent, route, settings);
                case ExportRouteTargetEnum.ScenicWebApp:
                    return await ExportToScenicWebApp(parent, route, settings);
                default:
                    // An unlisted target throws instead of returning false, so the caller has to
                    // handle the exception.
                    throw new NotSupportedException($"Export target not supported: {settings.ExportRouteTarget}");
            }
        }

        public override Task<bool> RunCloudExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            return CloudExportCore(parent, route, settings);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// result stays false unless the upload reports success. That covers a missing export file
        /// and any exception caught below.
        /// </summary>
        private async Task<bool> CloudExportCore(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            bool result = false;
            try
            {
                // If LastExportFolder is empty or points to a missing folder, it is reset to the
                // app data folder.
                if (string.IsNullOrEmpty(Settings.Default.LastExportFolder) || !Directory.Exists(Settings.Default.LastExportFolder))
                {
                    Settings.Default.LastExportFolder = PathHelper.GetAppDataFolder();
                }

                //Exporting
                ProgressInfoManager.Current.Open(parent, 0, 3, 1, Resources.Text_Exporting + " " + route.Name, 500, nameof(CloudExportCore));

                //Custom Filename
                string filename = FilenameHelper.AddPrefix(route.FilenameGPX, settings.ExportFilenamePrefix);
                // The file is written in the temp folder under the prefixed name. Any leftover
                // from an earlier run is deleted first so an old file cannot pass the existence
                // check below.
                string tempFileGPX = Path.Combine(PathHelper.GetTempFolder(), filename);
                if (File.Exists(tempFileGPX))
                {
                    File.Delete(tempFileGPX);
                }

                //Wichtig: nicht das Original bearbeiten, der Prefix gilt nur fuer den Export.
                var exportRoute = route.Clone(Guid.NewGuid().ToString());
                // With prefix "Trip_" and route name "Alps", the clone is named "Trip_Alps" while
                // the original keeps "Alps".
                exportRoute.Name = settings.ExportFilenamePrefix + route.Name;

                // The exporter returns the path it actually wrote, which is the path checked,
                // uploaded and deleted afterwards.
                string exportFileName = await GpxHelper.ExportRouteCoreV6Async(exportRoute, tempFileGPX, settings);

                // Advances the progress opened under this method's name; the key must match the
                // Open and Close calls.
                ProgressInfoManager.Current.IncrementProgress(nameof(CloudExportCore));

                //Cloud Upload
                if (File.Exists(exportFileName))
                {
                    // The upload receives the original route together with the clone's file,
                    // limited by TimeoutAfter to 60 seconds. If no file exists, the upload is
                    // skipped and result stays false.
                    result = await CloudManager.Current.UploadRouteFromFileAsync(route, exportFileName, ProviderShortName, settings).TimeoutAfter(TimeSpan.FromSeconds(60));
                }

                //Cleanup
                File.Delete(tempFileGPX);
                // Both paths are deleted, which covers the case where the exporter wrote somewhere
                // other than tempFileGPX.
                File.Delete(exportFileName);
            }
            catch (Exception exc)
            {
                // Exceptions are logged and not rethrown, so the caller only sees false.
                Trace.WriteLine($"{nameof(ScenicExportProvider)}.{nameof(ExportToFilesystem)} failed: {exc}", "Error");
            }
            finally
            {
                // Closing in finally releases the progress whether the upload succeeded or threw.
                ProgressInfoManager.Current.Close(true, nameof(CloudExportCore));
            }
            return result;
        }

        /// <summary>
        /// Exports to a temp file, refuses to upload unless a non-empty file was written, uploads
        /// it, and opens the share only when a link came back.
        /// </summary>
        private static async Task<bool> ExportToScenicWebApp(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            if (routeViewModel == null)
            {
                // This return comes before the try, so no progress is opened and no cleanup runs.
                Trace.WriteLine($"{nameof(ScenicExportProvider)}.{nameof(ExportToScenicWebApp)}: es wurde keine Route uebergeben.", "Error");
                return false;
            }

            // rohPfad is the requested path, while geschriebeneDatei is what the exporter reports.
            // The two may differ, and cleanup handles both.
            var rohPfad = Path.Combine(PathHelper.GetTempFolder(), routeViewModel.FilenameGPX);
            // Starts as null so that cleanup is skipped harmlessly if the export throws before
            // returning a path.
            string geschriebeneDatei = null;
            try
            {
                //Exporting
                ProgressInfoManager.Current.Open(parent, 0, 3, 1, Resources.Text_Exporting + " " + routeViewModel.Name, 500, nameof(ExportToScenicWebApp));

                //ExportRouteToScenicAppAsync liefert den tatsaechlich geschriebenen Dateipfad.
                geschriebeneDatei = await GpxHelper.ExportRouteToScenicAppAsync(routeViewModel, rohPfad, settings);

                ProgressInfoManager.Current.IncrementProgress(nameof(ExportToScenicWebApp));

                // Rejects an empty path, a missing file and a zero-byte file alike. The finally
                // block still closes progress and deletes any leftovers.
                if (string.IsNullOrEmpty(geschriebeneDatei) || !File.Exists(geschriebeneDatei) || new FileInfo(geschriebeneDatei).Length == 0)
                {
                    Trace.WriteLine($"{nameof(ScenicExportProvider)}.{nameof(ExportToScenicWebApp)}: '{routeViewModel?.Name}' wurde NICHT hochgeladen - es ist keine Datei mit Inhalt entstanden: {geschriebeneDatei ?? rohPfad}", "Error");
                    return false;
                }

                //Cloud Upload
                var routeInfo = await CloudManager.Current.UploadToScenicAsync(routeViewModel, geschriebeneDatei, settings).TimeoutAfter(TimeSpan.FromSeconds(60));

                // Sharing requires a non-null result with a SasUri. Without one nothing is opened,
                // yet the method still reaches return true, because only exceptions and the
                // empty-file check return false.
                if (routeInfo != null && !string.IsNullOrEmpty(routeInfo.SasUri))
                {
                    //Open in Browser - nur bei Erfolg
                    ProgressInfoManager.Current.IncrementProgress(100, nameof(ExportToScenicWebApp));
                    CloudManager.Current.ShareWithScenic(routeInfo);
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"{nameof(ScenicExportProvider)}.{nameof(ExportToFilesystem)} failed: {exc}", "Error");
                return false;
            }
            finally
            {
                // Progress is closed first, then the intermediate files are removed on every path
                // through the try.
                ProgressInfoManager.Current.Close(true, nameof(ExportToScenicWebApp));

                //Zwischendateien aufraeumen
                LoescheZwischendatei(geschriebeneDatei);
                // The case-insensitive comparison skips a second delete when both names refer to
                // the same file, for example the same path spelled "Route.gpx" and "route.gpx".
                if (!string.Equals(geschriebeneDatei, rohPfad, StringComparison.OrdinalIgnoreCase))
                {
                    LoescheZwischendatei(rohPfad);
                }
            }
            return true;
        }

        /// <summary>
        /// Does nothing for an empty path or a missing file. A failed delete is logged and
        /// swallowed, so cleanup inside finally never replaces the method's result or exception.
        /// </summary>
        private static void LoescheZwischendatei(string pfad)
        {
            if (string.IsNullOrEmpty(pfad) || !File.Exists(pfad))
                return;
            try
            {
                File.Delete(pfad);
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"{nameof(ScenicExportProvider)}.{nameof(LoescheZwischendatei)} failed: {pfad} - {exc}", "Error");
            }
        }

        /// <summary>
        /// Asks for a target path, remembers its folder, and writes the Scenic GPX there. A
        /// cancelled dialog skips the export and reaches return true.
        /// </summary>
        private static async Task<bool> ExportToFilesystem(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            try
            {
                // A missing or empty remembered folder falls back to the app data folder before it
                // seeds InitialDirectory.
                if (string.IsNullOrEmpty(Settings.Default.LastScenicExportFolder) || !Directory.Exists(Settings.Default.LastScenicExportFolder))
                {
                    Settings.Default.LastScenicExportFolder = PathHelper.GetAppDataFolder();
                }

                //Filename
                var filename = FilenameHelper.AddPrefix(routeViewModel.FilenameGPX, settings.ExportFilenamePrefix);
                SaveFileDialog dialog = new SaveFileDialog()
                {
                    Title = Resources.Title_ExportToScenicApp,
                    Filter = Resources.Filter_GPXFiles,
                    DefaultExt = "gpx",
                    FileName = filename,
                    CheckPathExists = true,
                    OverwritePrompt = true,
                    InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.LastScenicExportFolder)
                };

                bool? result = CommonDialogHelper.ShowDialog(dialog);
                // GetValueOrDefault treats a null dialog result like a cancel.
                if (result.GetValueOrDefault())
                {
                    // The chosen folder is saved before exporting, so it is remembered even if the
                    // export then fails.
                    Settings.Default.LastScenicExportFolder = Path.GetDirectoryName(dialog.FileName);
                    Settings.Default.Save();

                    //Exporting
                    ProgressInfoManager.Current.Open(parent, 0, 50, 20, Resources.Text_Exporting + " " + routeViewModel.Name, 500, nameof(ExportToFilesystem));

                    //Export
                    var fileName = await GpxHelper.ExportRouteToScenicAppAsync(routeViewModel, dialog.FileName, settings);
                    // Success means the exporter returned a path and a file exists there; the
                    // file's length is not checked on this path.
                    return (!string.IsNullOrEmpty(fileName) && File.Exists(fileName));
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"{nameof(ScenicExportProvider)}.{nameof(ExportToFilesystem)} failed: {exc}", "Error");
                return false;
            }
            finally
            {
                // Runs after both a successful export and a cancelled dialog.
                ProgressInfoManager.Current.Close(true, nameof(ExportToFilesystem));
            }
            return true;
        }

        /// <summary>
        /// Writes one GPX file into every instant-sharing folder and reports success only if each
        /// folder received one.
        /// </summary>
        private static async Task<bool> ExportToInstantSharing(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            var filesWritten = 0;
            try
            {
                // When instant sharing is disabled, an error box is shown and false is returned
                // before progress opens; the finally block still runs.
                if (!MainViewModel.Current.IsInstantSharingEnabled)
                {
                    MessageBoxEx.Show(parent, Resources.Hint_InstantSharingNotEnabled, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }

                //Exporting
                ProgressInfoManager.Current.Open(parent, 0, InstantSharingManager.Folders.Count, 0, Resources.Text_Exporting + " " + routeViewModel.Name, 500, nameof(ExportToInstantSharing));

                //Export every single folder
                foreach (var folder in InstantSharingManager.Folders)
                {
                    //Increment Progress Bar
                    ProgressInfoManager.Current.IncrementProgress(nameof(ExportToInstantSharing));

                    //Filename
                    var filename = FilenameHelper.AddPrefix(routeViewModel.FilenameGPX, settings.ExportFilenamePrefix);
                    // The prefixed name is cleaned of invalid path characters and is recomputed
                    // identically for every folder.
                    filename = FilenameHelper.RemoveInvalidCharactersFromPath(filename);
                    var fullPath = Path.Combine(folder, filename);
                    if (File.Exists(fullPath))
                    {
                        // An existing file is never overwritten; the helper supplies a different
                        // name in the same folder.
                        fullPath = FileHelper.GetUniqueFilename(fullPath);
                    }

                    //Reduce ViaPoints
                    if (settings.ExportRouteFormat == ExportRouteFormatEnum.MaxViaPoints)
                    {
                        // Reduces the waypoints on the route view model itself, and this runs
                        // again for each folder.
                        GpxHelper.ReduceWayPoints(routeViewModel, settings.RoutingPointsMaximum);
                    }

                    //Export Route
                    var fileName = await GpxHelper.ExportRouteToScenicAppAsync(routeViewModel, fullPath, settings);
                    if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                    {
                        // Counts only exports whose returned path exists, so a failed folder
                        // lowers the count without stopping the loop.
                        filesWritten++;
                    }
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine($"{nameof(ScenicExportProvider)}.{nameof(ExportToInstantSharing)} failed: {exc}", "Error");
                // An exception in any folder stops the loop, so later folders are not written and
                // false is returned.
                return false;
            }
            finally
            {
                ProgressInfoManager.Current.Close(true, nameof(ExportToInstantSharing));
            }
            // With 3 folders and 2 files written the result is false. With no folders,
            // filesWritten stays 0 and the result is also false.
            return (filesWritten > 0 && filesWritten == InstantSharingManager.Folders.Count);
        }

        #endregion
    }
}
