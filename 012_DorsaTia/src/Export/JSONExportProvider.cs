/*
 * Exports a route as an indented JSON file built from a GPX export of the same route, written
 * either to a path the user picks or into each instant-sharing folder. RunExportAsync dispatches
 * on the target. Both target methods open a progress window keyed by their own method name, call
 * ExportRouteJSONCore for each output file, and close the window in finally. ExportRouteJSONCore
 * writes the GPX to a temporary file through GpxHelper, reads its waypoints, routes and tracks
 * back, serializes them to the destination and deletes the temporary files. It returns null when
 * no GPX was produced, and the callers turn that into false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.TextFormatting;
using Microsoft.Win32;
using Newtonsoft.Json;
using DorsaTia.CustomControls;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.ViewModels;

namespace DorsaTia.Export
{
    /// <summary>
    /// Offers only the JSON format with the file system and instant-sharing targets; since AR is
    /// reported unsupported, RefreshUI has no flags to derive.
    /// </summary>
    public class JSONExportProvider : ExportProviderBase
    {
        private Dictionary<ExportRouteFormatEnum, string> supportedExportFormats;
        private Dictionary<ExportRouteTargetEnum, string> supportedExportTargets;

        #region Public Properties

        public override ExportRouteProviderTypeEnum ProviderType => ExportRouteProviderTypeEnum.JSON;

        #endregion

        #region Constructor

        public JSONExportProvider()
        {
        }

        #endregion

        #region Public Methods
        public override Dictionary<ExportRouteFormatEnum, string> SupportedExportFormats
        {
            get
            {
                if (this.supportedExportFormats == null)
                {
                    this.supportedExportFormats = new Dictionary<ExportRouteFormatEnum, string>();
                    this.supportedExportFormats.Add(ExportRouteFormatEnum.JSON, Properties.Resources.ComboBoxItem_RouteExportOptionJSON);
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
        /// All capability flags here are constants and do not depend on the chosen settings.
        /// </summary>
        public override bool IsAppendPOINameSupported => true;

        public override bool IsEmbedTrackSupported => true;

        public override bool IsShapingPointsSupported => true;

        public override bool IsEmbedPOIsSupported => true;

        public override bool IsARSupported => false;

        public override bool IsOfflineSupported => true;

        /// <summary>
        /// No provider flags depend on the settings, so refreshing only forwards to ExportSettings
        /// when one is attached.
        /// </summary>
        public override void RefreshUI(ExportRouteSettings settings)
        {
            this.ExportSettings?.RefreshUI();
        }

        public override bool ValidateSettings(ExportRouteSettings settings)
        {
            // Only the shared base checks apply; there is no separate null check before them.
            return ValidateCommonSettings(settings);
        }

        public override async Task<bool> RunExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            // Any other target, for example Device, throws NotSupportedException instead of
            // returning false.
            switch (settings.ExportRouteTarget)
            {
                case ExportRouteTargetEnum.FileSystem:
                    return await ExportToFilesystemAsync(parent, route, settings);
                case ExportRouteTargetEnum.InstantSharing:
                    return await ExportToInstantSharing(parent, route, settings); ;
                default:
                    throw new NotSupportedException($"Export target not supported: {settings.ExportRouteTarget}");
            }
        }

        /// <summary>
        /// Asks for a destination through a save dialog seeded with the prefixed JSON filename and
        /// the last export folder. Returns false on an exception or when the core export yields no
        /// file; a cancelled dialog skips the export and returns true.
        /// </summary>
        public async Task<bool> ExportToFilesystemAsync(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            try
            {
                string name = FilenameHelper.AddPrefix(routeViewModel.FilenameJSON, settings.ExportFilenamePrefix);
                SaveFileDialog dlg = new SaveFileDialog()
                {
                    Title = Properties.Resources.Title_ExportRouteInJSONFormat,
                    Filter = Properties.Resources.Filter_JSONFilesAllFiles,
                    DefaultExt = "json",
                    FileName = name,
                    CheckPathExists = true,
                    InitialDirectory = PathHelper.GetDirectoryOrDefault(Properties.Settings.Default.LastExportFolder)
                };

                if (CommonDialogHelper.ShowDialog(dlg) == true)
                {
                    // The folder is remembered and saved before exporting, so it persists even if
                    // the export then fails.
                    Properties.Settings.Default.LastExportFolder = Path.GetDirectoryName(dlg.FileName);
                    Properties.Settings.Default.Save();

                    // The progress window is opened under this method's name, and the finally
                    // block closes it under the same key.
                    ProgressInfoManager.Current.Open(parent, 0, 50, 20, Properties.Resources.Text_Exporting + " " + routeViewModel.Name, 500, nameof(ExportToFilesystemAsync));
                    // Sub-points are always exported on this path, whatever the settings say.
                    var exportFileName = await ExportRouteJSONCore(routeViewModel, dlg.FileName,
                        settings.IsEmbedPOIsIntoRouteEnabled,
                        settings.IsAppendPOINameToRoutePointsEnabled,
                        exportSubPoints: true);


                    // A null or empty result means the core export stopped without writing
                    // anything.
                    if (string.IsNullOrEmpty(exportFileName))
                    {
                        return false;
                    }
                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine($"TDNativeExportProvider.RunExport failed: {ex}", "Error");
                return false;
            }
            finally
            {
                ProgressInfoManager.Current.Close(forceClose: false, nameof(ExportToFilesystemAsync));
            }

            return true;
        }

        /// <summary>
        /// Writes one JSON file per instant-sharing folder and stops at the first folder whose
        /// export yields no file; files already written to earlier folders are left in place.
        /// </summary>
        public async Task<bool> ExportToInstantSharing(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            try
            {
                // This check runs before the progress window opens; the user sees an error box and
                // the method returns false.
                if (!MainViewModel.Current.IsInstantSharingEnabled)
                {
                    MessageBoxEx.Show(parent, Properties.Resources.Hint_InstantSharingNotEnabled, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
                }

                // The progress maximum equals the folder count, and each pass increments before
                // exporting, so the bar counts folders started rather than folders finished.
                ProgressInfoManager.Current.Open(parent, 0, InstantSharingManager.Folders.Count, 0, Properties.Resources.Text_Exporting + " " + routeViewModel.Name, 500, nameof(ExportToInstantSharing));

                foreach (var folder in InstantSharingManager.Folders)
                {
                    ProgressInfoManager.Current.IncrementProgress(nameof(ExportToInstantSharing));

                    var name = FilenameHelper.AddPrefix(routeViewModel.FilenameJSON, settings.ExportFilenamePrefix);
                    // Because no dialog checked this name, invalid path characters are removed
                    // before it is combined with the folder.
                    name = FilenameHelper.RemoveInvalidCharactersFromPath(name);
                    var pathFileName = Path.Combine(folder, name);

                    // An existing file is never overwritten; GetUniqueFilename supplies a
                    // different name instead.
                    if (File.Exists(pathFileName))
                    {
                        pathFileName = FileHelper.GetUniqueFilename(pathFileName);
                    }


                    var exportFileName = await ExportRouteJSONCore(routeViewModel, pathFileName,
                        settings.IsEmbedPOIsIntoRouteEnabled,
                        settings.IsAppendPOINameToRoutePointsEnabled,
                        exportSubPoints: true);

                    if (string.IsNullOrEmpty(exportFileName))
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"JSONExportProvider.ExportToInstantSharing failed: {ex}", "Error");
                return false;
            }
            finally
            {
                ProgressInfoManager.Current.Close(forceClose: false, nameof(ExportToInstantSharing));
            }

            return true;
        }

        /// <summary>
        /// Returns the path it targeted, or null when the GPX step produced no file. Exceptions are
        /// logged and rethrown, so the callers' catch blocks turn them into false.
        /// </summary>
        private async Task<string> ExportRouteJSONCore(RouteViewModel routeViewModel, string filename, bool isEmbedPOIsIntoRouteEnabled, bool isAppendPOINameToRoutePointsEnabled, bool exportSubPoints = true)
        {
            try
            {
                // When the manager holds a filename prefix, the path is rewritten through
                // GetPathnameWithPrefix before anything is written.
                if (ExportRouteManager.Current.HasExportFilenamePrefix)
                {
                    filename = ExportRouteManager.Current.GetPathnameWithPrefix(filename);
                }

                // GetTempFileName creates an empty file, which is passed as the GPX target; the
                // GPX export returns its own path, so both paths are cleaned up separately below.
                var tempFilename = Path.GetTempFileName();

                // The intermediate GPX always uses the ViaPoints format, whatever format the user
                // chose.
                var pathFileGpx = await GpxHelper.ExportRouteCoreAsync(routeViewModel, tempFilename, isEmbedPOIsIntoRouteEnabled, isAppendPOINameToRoutePointsEnabled, ExportRouteFormatEnum.ViaPoints, exportSubPoints);

                // Wenn ExportRouteCoreAsync Null zurückgibt, wurde der Export nicht ausgeführt
                // (z.B. weil die Quelldatei nicht geladen werden konnte). Dann darf KEINE neue
                // JSON-Datei mit leerem Inhalt erstellt werden, da sonst eine vorhandene / 
                // gut gefüllte JSON verloren gehen kann. Wir brechen ohne Schreibvorgang ab.
                if (string.IsNullOrEmpty(pathFileGpx) || !File.Exists(pathFileGpx))
                {
                    Trace.WriteLine($"JSONExportProvider: '{routeViewModel?.Name}' wurde NICHT exportiert - die Quelldatei liess sich nicht nachladen. Die vorhandene Zieldatei bleibt unangetastet.", "Error");
                    MainViewModel.Current?.ReportFailedHydration(routeViewModel?.Name);

                    if (File.Exists(tempFilename))
                    {
                        File.Delete(tempFilename);
                    }

                    return null;
                }

                if (File.Exists(pathFileGpx))
                {
                    // The waypoints, routes and tracks are all read from the intermediate GPX into
                    // one object, so HasData can decide whether anything is worth writing.
                    var gpxToJsonExport = new GpxToJsonExport()
                    {
                        WayPoints = GpxHelper.ReadGpxWayPointsFromGpxFile(pathFileGpx),
                        Routes = GpxHelper.ReadGpxRoutesFromGpxFile(pathFileGpx),
                        Tracks = GpxHelper.ReadGpxTracksFromGpxFile(pathFileGpx),
                    };

                    // When HasData is false nothing is written and any existing destination stays
                    // as it was, yet the method still returns filename and the callers report
                    // success.
                    if (gpxToJsonExport != null && gpxToJsonExport.HasData)
                    {
                        File.WriteAllText(filename, JsonConvert.SerializeObject(gpxToJsonExport, Formatting.Indented));
                    }

                    // The intermediate GPX is deleted whether or not the JSON was written.
                    File.Delete(pathFileGpx);
                }

                // If the GPX was written to the temp file itself, that file is already gone, so
                // the existence check avoids a second delete.
                if (File.Exists(tempFilename))
                {
                    File.Delete(tempFilename);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"JSONExportProvider.ExportRouteJSONCore failed: {ex}", "Error");
                throw ex;
            }

            return filename;
        }
        #endregion
    }
}
