/*
 * Exports a route as a BMW Bimmer XML file, either through a save dialog to a path the user picks
 * or to every configured instant-sharing folder. RunExportAsync chooses between the two from
 * settings.ExportRouteTarget. Both paths hand the writing to
 * BimmerHelper.ExportRouteBMWBimmerXmlCoreAsync and treat a null or empty returned string as a
 * failed write. The file-system path keeps the chosen folder in
 * Properties.Settings.Default.LastBMWBimmerExportFolder for the next run. Both paths open a
 * ProgressInfoManager window keyed by the method name and close it with the same key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using DorsaTia.CustomControls;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.ViewModels;

namespace DorsaTia.Export
{
    public class BMWBimmerExportProvider : ExportProviderBase
    {
        #region Fields

        /// <summary>
        /// Display-name tables that the matching properties build on first read and then reuse;
        /// null means a table is not built yet.
        /// </summary>
        private Dictionary<ExportRouteFormatEnum, string> supportedExportFormats;
        private Dictionary<ExportRouteTargetEnum, string> supportedExportTargets;

        #endregion Fields

        #region Constructors

        public BMWBimmerExportProvider() : base()
        {
        }

        #endregion Constructors

        #region Properties

        public override ExportRouteProviderTypeEnum ProviderType { get => ExportRouteProviderTypeEnum.BMWBimmer; }

        public override Dictionary<ExportRouteFormatEnum, string> SupportedExportFormats
        {
            get
            {
                // The first read fills the table with its single format, and later reads return
                // that same instance.
                if (supportedExportFormats == null)
                {
                    supportedExportFormats = [];
                    supportedExportFormats.Add(ExportRouteFormatEnum.BMWBimmerXML, Properties.Resources.ComboBoxItem_RouteExportOptionBMWBimmer);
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
                    // Only these two targets are listed, matching the two cases RunExportAsync
                    // handles.
                    supportedExportTargets = [];
                    supportedExportTargets.Add(ExportRouteTargetEnum.FileSystem, Properties.Resources.Text_ExportBehaviorFileSystem);
                    supportedExportTargets.Add(ExportRouteTargetEnum.InstantSharing, Properties.Resources.Text_ExportBehaviorInstantSharing);
                }

                return supportedExportTargets;
            }
        }

        public override bool IsARSupported { get => false; }

        #endregion Properties

        #region Methods

        public override void RefreshUI(ExportRouteSettings settings)
        {
            // Forwards to ExportSettings when one is attached and does nothing when there is none.
            ExportSettings?.RefreshUI();
        }

        public override bool ValidateSettings(ExportRouteSettings settings)
        {
            // There are no Bimmer-specific rules, so validity is exactly the shared check from the
            // base class.
            return ValidateCommonSettings(settings);
        }

        public override async Task<bool> RunExportAsync(Window parent, RouteViewModel route, ExportRouteSettings settings)
        {
            // Any target other than FileSystem or InstantSharing throws NotSupportedException
            // instead of returning false.
            return settings.ExportRouteTarget switch
            {
                ExportRouteTargetEnum.FileSystem => await ExportRouteBMWBimmerXmlAsync(parent, route, settings),
                ExportRouteTargetEnum.InstantSharing => await ExportToInstantSharing(parent, route, settings),
                _ => throw new NotSupportedException(string.Format("Export target not supported: {0}", settings.ExportRouteTarget)),
            };
        }

        public static async Task<bool> ExportRouteBMWBimmerXmlAsync(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            try
            {
                // When no folder is stored yet, or the stored one no longer exists, the app-data
                // folder replaces it before the dialog is set up.
                if (string.IsNullOrEmpty(Properties.Settings.Default.LastBMWBimmerExportFolder) || !Directory.Exists(Properties.Settings.Default.LastBMWBimmerExportFolder))
                {
                    Properties.Settings.Default.LastBMWBimmerExportFolder = PathHelper.GetAppDataFolder();
                }

                string filenameSuggestion = ExportRouteManager.Current.GetPathnameWithPrefix(routeViewModel.FilenameXML);

                SaveFileDialog dlg = new SaveFileDialog()
                {
                    Title = Properties.Resources.Title_BMWBimmerRouteExport,
                    Filter = "BMW Bimmer|*.xml|All files|*.*",
                    DefaultExt = "xml",
                    FileName = filenameSuggestion,
                    CheckPathExists = true,
                    InitialDirectory = PathHelper.GetDirectoryOrDefault(Properties.Settings.Default.LastBMWBimmerExportFolder),
                };

                // Only a confirmed dialog goes on to export. The chosen folder is stored and saved
                // before writing, so it is remembered even if the write then fails.
                if (CommonDialogHelper.ShowDialog(dlg) == true)
                {
                    // update last export folder
                    Properties.Settings.Default.LastBMWBimmerExportFolder = Path.GetDirectoryName(dlg.FileName);
                    Properties.Settings.Default.Save();

                    string exportiert = null;
                    try
                    {
                        // Open, ReportProgress and Close all pass the method name as key, which
                        // ties them to this one progress window.
                        ProgressInfoManager.Current.Open(parent, 0, 3, 1, Properties.Resources.Text_GpxExportStarted, 500, "ExportRouteBMWBimmerXmlAsync");
                        ProgressInfoManager.Current.ReportProgress(Properties.Resources.Text_Exporting + " " + Path.GetFileName(dlg.FileName), "ExportRouteBMWBimmerXmlAsync");
                        await Task.Delay(500);

                        // The helper's returned string is the success signal: null or empty means
                        // nothing was written.
                        exportiert = await BimmerHelper.ExportRouteBMWBimmerXmlCoreAsync(routeViewModel, dlg.FileName);

                        if (!string.IsNullOrEmpty(exportiert))
                        {
                            ProgressInfoManager.Current.ReportProgress(Properties.Resources.Text_ExportFinished, "ExportRouteBMWBimmerXmlAsync");
                        }
                    }
                    finally
                    {
                        // This block runs even when the helper throws. The window is closed after
                        // a 500 ms pause, and only then does the exception reach the outer catch.
                        await Task.Delay(500);
                        ProgressInfoManager.Current.Close(false, "ExportRouteBMWBimmerXmlAsync");
                    }

                    // A failed write is logged with the route name and target path and reported as
                    // false. A non-empty result falls through to return true.
                    if (string.IsNullOrEmpty(exportiert))
                    {
                        Trace.WriteLine("BMWBimmerExportProvider.ExportRouteBMWBimmerXmlAsync: '" + routeViewModel?.Name + "' wurde NICHT exportiert: " + dlg.FileName, "Error");
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("BMWBimmerExportProvider.ExportRouteBMWBimmerXmlAsync failed: {0}", ex), "Error");
                // Errors here are logged and rethrown to the caller, unlike the instant-sharing
                // path, which turns them into false.
                throw;
            }

            return true;
        }

        /// <summary>
        /// Writes one Bimmer file into each instant-sharing folder and counts the successful writes
        /// in geschrieben.
        /// </summary>
        private async Task<bool> ExportToInstantSharing(Window parent, RouteViewModel routeViewModel, ExportRouteSettings settings)
        {
            int geschrieben = 0;
            try
            {
                // verify if enabled
                if (!MainViewModel.Current.IsInstantSharingEnabled)
                {
                    MessageBoxEx.Show(parent, Properties.Resources.Hint_InstantSharingNotEnabled, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

                // The progress range equals the folder count, and each loop pass increments it
                // once before writing.
                ProgressInfoManager.Current.Open(parent, 0, InstantSharingManager.Folders.Count, 0,
                    Properties.Resources.Text_Exporting + " " + routeViewModel.Name, 500, "ExportToInstantSharing");

                foreach (var folder in InstantSharingManager.Folders)
                {
                    ProgressInfoManager.Current.IncrementProgress("ExportToInstantSharing");
                    // Invalid characters are stripped after the prefix is added, so they are
                    // removed from the whole name, prefix included.
                    string filename = FilenameHelper.AddPrefix(routeViewModel.FilenameXML, settings.ExportFilenamePrefix);
                    filename = FilenameHelper.RemoveInvalidCharactersFromPath(filename); // remove prefix if it contains invalid characters
                    string pathname = Path.Combine(folder, filename);
                    // An existing file is not overwritten; GetUniqueFilename derives another
                    // pathname instead.
                    if (File.Exists(pathname))
                    {
                        pathname = FileHelper.GetUniqueFilename(pathname);
                    }

                    if (!string.IsNullOrEmpty(await BimmerHelper.ExportRouteBMWBimmerXmlCoreAsync(routeViewModel, pathname)))
                    {
                        geschrieben++;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("BMWBimmerExportProvider.ExportToInstantSharing failed: {0}", ex), "Error");
                // Any exception ends the loop early and yields false. Files already written stay
                // on disk.
                return false;
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, "ExportToInstantSharing");
            }

            // Succeeds only when there is at least one folder and every folder got a file.
            // Example: 3 folders with 2 writes gives false, and zero folders also gives false.
            return geschrieben > 0 && geschrieben == InstantSharingManager.Folders.Count;
        }

        #endregion Methods
    }
}
