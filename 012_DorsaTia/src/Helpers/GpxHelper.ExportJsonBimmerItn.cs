/*
 * Export routines for tracks and routes. They write GPX, JSON, BMW Bimmer XML and TomTom ITN files
 * and pass a route on to a device export. Most methods follow the same path: make sure a stored
 * export folder exists, show a save-file or folder-picker dialog, store the chosen folder in
 * Settings.Default, then call a writer inside a progress window with short fixed pauses. The
 * shared state is Settings.Default (LastExportFolder for GPX, JSON and ITN;
 * LastBMWBimmerExportFolder for Bimmer) and ProgressInfoManager.Current. Each progress window is
 * opened and closed under an instance name, and the same name is passed to every Open,
 * ReportProgress and Close call for that window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DorsaTia.Core.Gpx;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using DorsaTia.Common;
using DorsaTia.CustomControls;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.HttpServer;
using DorsaTia.Properties;
using DorsaTia.ViewModels;
using DorsaTia.Views;

namespace DorsaTia.Helpers
{
    public partial class GpxHelper
    {
        /// <summary>
        /// Exports one track to a GPX file the user picks. Returns false if the dialog is
        /// cancelled, the writer refuses the track, the worker throws, or the settings or dialog
        /// code throws. Returns true only after a confirmed dialog and a write with no recorded
        /// failure.
        /// </summary>
        public static async Task<bool> ExportTrackAsync(MainWindow parent, CurrentTrackViewModel trackViewModel)
        {
            try
            {
                // An empty or missing stored folder falls back to the app data folder so the
                // dialog has a real start directory. The fallback is only saved to disk once a
                // dialog is confirmed.
                if (String.IsNullOrEmpty(Settings.Default.LastExportFolder) || !Directory.Exists(Settings.Default.LastExportFolder))
                {
                    Settings.Default.LastExportFolder = PathHelper.GetAppDataFolder();
                }

                var saveFileDialog = new SaveFileDialog
                {
                    Title = Resources.Text_ExportTrackToGpxFile,
                    Filter = Resources.Text_FilterGPXFilesGpxAllFiles,
                    DefaultExt = "gpx",
                    FileName = trackViewModel.FilenameGPX,
                    CheckPathExists = true,
                    InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.LastExportFolder)
                };
                // CommonDialogHelper.ShowDialog returns a nullable bool here. Only an explicit
                // true counts as confirmation, so both false and null take the cancel branch.
                if (CommonDialogHelper.ShowDialog(saveFileDialog) == true)
                {
                    // Only the folder part of the chosen file is remembered. For example,
                    // D:\Exports\tour.gpx stores D:\Exports as the next initial directory.
                    Settings.Default.LastExportFolder = Path.GetDirectoryName(saveFileDialog.FileName);
                    Settings.Default.Save();

                    // A null value means success. The worker lambda sets it to the track name when
                    // ExportTrackCore returns false, or to the target file path when an exception
                    // is caught.
                    string fehlgeschlagenBei = null;
                    // The export runs in a task created by Task.Factory.StartNew, and the await
                    // resumes this method only after the lambda, including its finally block, has
                    // finished.
                    await Task.Factory.StartNew(
                        () =>
                        {
                            // This tag is the progress instance name and the trace category, so
                            // Open, both ReportProgress calls and Close all address the same
                            // progress window.
                            const string c0Tagging = "ExportHelper.ExportTrackAsync";
                            try
                            {
                                ProgressInfoManager.Current.Open(
                                   parent, 0, 1, 0, Resources.Text_GpxExportStarted, true, c0Tagging);
                                ProgressInfoManager.Current.ReportProgress(
                                   "Exporting " + Path.GetFileName(saveFileDialog.FileName), c0Tagging);

                                // The track is written by ExportTrackCore (the GPX writer of the other
                                // track exports); a track it refuses is reported by name below.
                                if (!ExportTrackCore(trackViewModel, saveFileDialog.FileName))
                                    fehlgeschlagenBei = trackViewModel.Name;

                            }
                            catch (Exception ex)
                            {
                                // Exceptions inside the worker are traced and recorded as the
                                // failure name, so the outer catch and its message box only see
                                // errors from the settings and the dialog.
                                Trace.WriteLine(ex.Message, c0Tagging);
                                // The file path is recorded here rather than the track name, so
                                // the failure report tells a thrown exception (path) apart from a
                                // refused track (name).
                                fehlgeschlagenBei = saveFileDialog.FileName;
                            }
                            finally
                            {
                                ProgressInfoManager.Current.ReportProgress(
                                   "Export finished", c0Tagging);
                                // forceClose is true here, unlike the route exports, which pass
                                // false for the same parameter.
                                ProgressInfoManager.Current.Close(forceClose: true, instanceName: c0Tagging);
                            }
                        });

                    // The captured variable is read after the await, so it reflects whatever the
                    // worker lambda set before it finished.
                    if (fehlgeschlagenBei != null)
                    {
                        // If MainViewModel.Current is null, the report is skipped but the method
                        // still returns false.
                        MainViewModel.Current?.ReportFailedHydration(fehlgeschlagenBei);
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception err)
            {
                MessageBoxEx.Show(err.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            // Reached only when the dialog was confirmed and no failure was recorded.
            return true;
        }

        /// <summary>
        /// Exports routes to JSON either as one file per route into a picked folder, or as the
        /// single selected route to a picked file. It then shows one summary message based on how
        /// many writes finished.
        /// </summary>
        [Obsolete]
        public static async Task ExportRoutesToJsonAsync(
         Window parent, List<RouteViewModel> routeViewModels, bool isExportAllRequested)
        {
            try
            {
                // Counts the calls to ExportRouteToJsonAsync that returned without throwing. A
                // rethrown exception leaves the loop for the outer catch, so the summary below is
                // skipped in that case.
                int count = 0;

                if (String.IsNullOrEmpty(Settings.Default.LastExportFolder) || !Directory.Exists(Settings.Default.LastExportFolder))
                {
                    Settings.Default.LastExportFolder = PathHelper.GetAppDataFolder();
                }

                if (isExportAllRequested)  // DATEINAME IST DIE ROUTE, NEUEN ORDNER AUSWÄHLEN
                {
                    var dlg = new CommonOpenFileDialog
                    {
                        Title = Resources.Title_ExportRouteInJSONFormat,
                        IsFolderPicker = true,
                        InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.LastExportFolder)
                    };

                    // A folder is confirmed only on CommonFileDialogResult.Ok. Any other result
                    // leaves count at 0.
                    if (CommonDialogHelper.ShowDialog(dlg) == CommonFileDialogResult.Ok)
                    {
                        Settings.Default.LastExportFolder = dlg.FileName;
                        Settings.Default.Save();

                        // Every route in the list is written, selected or not; count rises once
                        // per route that was written without an error.
                        foreach (var routeViewModel in routeViewModels)
                        {
                            // Each file is named by the route's FilenameJSON inside the chosen
                            // folder. Two routes with the same FilenameJSON would target the same
                            // path in turn.
                            string filePath = Path.Combine(Settings.Default.LastExportFolder, routeViewModel.FilenameJSON);
                            await ExportRouteToJsonAsync(parent, filePath, routeViewModel);
                            count++;
                        }
                    }
                }
                else
                {
                    // jetzt die einzige ausgewählte
                    var route = routeViewModels.FirstOrDefault(r => r.IsSelected);
                    if (route != null)
                    {
                        var saveFileDialog = new SaveFileDialog
                        {
                            Title = Resources.Title_ExportRouteInJSONFormat,
                            Filter = "JSON files|*.json|All files|*.*",
                            DefaultExt = "json",
                            FileName = route.FilenameJSON,
                            CheckPathExists = true,
                            InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.LastExportFolder)
                        };
                        if (CommonDialogHelper.ShowDialog(saveFileDialog) == true)
                        {
                            Settings.Default.LastExportFolder = Path.GetDirectoryName(saveFileDialog.FileName);
                            Settings.Default.Save();

                            // RememberExportTarget is called only on the single-route path, with
                            // the chosen file path, before the file is written.
                            RememberExportTarget(route, saveFileDialog.FileName);

                            await ExportRouteToJsonAsync(parent, saveFileDialog.FileName, route);
                            count++;
                        }
                    }
                }

                // For example, three routes all written give count 3 and the message "3 " followed
                // by Text_RoutesExported. One route gives the singular message.
                if (count == 1)
                {
                    MessageDialog.Show(parent, Resources.Text_RouteExported);
                }
                else if (count > 1)
                {
                    MessageDialog.Show(parent, $"{count} {Resources.Text_RoutesExported}");
                }
                else // count == 0
                {
                    // Cancelling either dialog, or having no selected route on the single path,
                    // also leaves count at 0 and so shows this warning.
                    MessageDialog.Show(parent, Resources.Warning_ExportRoutesEndedWithErrors);
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes one route as JSON to the given file while showing a progress window. Progress is
        /// shown on the window's dispatcher thread, and any failure is traced and rethrown to the
        /// caller.
        /// </summary>
        [Obsolete]
        public static async Task ExportRouteToJsonAsync(Window parent, string filename, RouteViewModel routeViewModel)
        {
            try
            {
                // StartNew returns a Task<Task>. The first await unwraps the outer task and the
                // second awaits the task returned from the dispatcher, which ends when the write
                // ends.
                await await Task.Factory.StartNew(
                  () =>
                  {
                      // Dispatcher.Invoke is given an async lambda typed as Func<Task>, so the
                      // task it returns is awaited and the outer wait ends only after the JSON
                      // file is written or the write throws.
                      return parent.Dispatcher.Invoke<Task>(
                  async () =>
                  {
                     try
                     {
                        ProgressInfoManager.Current.Open(
                           parent as MainWindow, 0, 1, 0, Resources.Text_GpxExportStarted, true, "ExportRouteToJsonAsync");
                        ProgressInfoManager.Current.ReportProgress(
                           Resources.Text_Exporting + " " + Path.GetFileName(filename), "ExportRouteToJsonAsync");
                        // These pauses run on the dispatcher thread, so the UI is held for 500 ms
                        // before the write and 500 ms again before the window closes.
                        Thread.Sleep(500);
                        // The two POI options are read from MainViewModel at call time, not passed
                        // in by the caller.
                        await ExportRouteJSONCoreAsync(routeViewModel, filename, MainViewModel.IsEmbedPOIsIntoRouteEnabled, MainViewModel.IsAppendPOINameToRoutePointsEnabled, true);
                        ProgressInfoManager.Current.ReportProgress(Resources.Text_ExportFinished, "ExportRouteToJsonAsync");
                     }
                     finally
                     {
                        Thread.Sleep(500);
                        // Runs even when the write throws, so the progress window is closed before
                        // the exception reaches the catch below.
                        ProgressInfoManager.Current.Close(false, "ExportRouteToJsonAsync");
                     }
                  });
                  });
            }
            catch (Exception ex)
            {
                // Failures here are traced and then passed on, so callers can tell a failed JSON
                // export from a successful one.
                Trace.WriteLine($"ExportRouteToJsonAsync failed: {ex}", "Error");
                throw;
            }
        }


        #region BMW Bimmer

        /// <summary>
        /// Exports one route to a BMW Bimmer XML file the user picks. Returns false on cancel, on
        /// an empty result from the writer, or on an exception, and shows a warning or error
        /// message for the last two.
        /// </summary>
        public static async Task<bool> ExportRouteBMWBimmerXmlAsync(Window parent, RouteViewModel routeViewModel)
        {
            try
            {
                // Bimmer exports keep their own remembered folder, separate from LastExportFolder.
                if (String.IsNullOrEmpty(Settings.Default.LastBMWBimmerExportFolder) ||
                    !Directory.Exists(Settings.Default.LastBMWBimmerExportFolder))
                {
                    Settings.Default.LastBMWBimmerExportFolder = PathHelper.GetAppDataFolder();
                }

                // The prefix is applied to the bare file name. The folder comes from
                // InitialDirectory, not from this value.
                string defaultFilename = ExportRouteManager.Current.GetPathnameWithPrefix(routeViewModel.FilenameXML);

                var saveFileDialog = new SaveFileDialog
                {
                    Title = Resources.Title_BMWBimmerRouteExport,
                    Filter = "XML files|*.xml|All files|*.*",
                    DefaultExt = "xml",
                    FileName = defaultFilename,
                    CheckPathExists = true,
                    InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.LastBMWBimmerExportFolder)
                };
                if (CommonDialogHelper.ShowDialog(saveFileDialog) == true)
                {
                    Settings.Default.LastBMWBimmerExportFolder = Path.GetDirectoryName(saveFileDialog.FileName);
                    Settings.Default.Save();
                    // Holds the writer's result. A null or empty string is treated as a failed
                    // export.
                    string exportiert = null;
                    {
                        try
                        {
                            ProgressInfoManager.Current.Open(
                             parent as MainWindow, 0, 1, 0, Resources.Text_GpxExportStarted, true, "ExportRouteBMWBimmerXmlAsync");
                            ProgressInfoManager.Current.ReportProgress(
                                Resources.Text_Exporting + " " + Path.GetFileName(saveFileDialog.FileName), "ExportRouteBMWBimmerXmlAsync");
                            await Task.Delay(500);
                            // Runs on the calling context with awaited delays around it, instead
                            // of on a separate task as in the ITN and JSON methods.
                            exportiert = await BimmerHelper.ExportRouteBMWBimmerXmlCoreAsync(routeViewModel, saveFileDialog.FileName);
                            // The finished text is only reported when the writer returned a
                            // non-empty result.
                            if (!String.IsNullOrEmpty(exportiert))
                            {
                                ProgressInfoManager.Current.ReportProgress(Resources.Text_ExportFinished, "ExportRouteBMWBimmerXmlAsync");
                            }
                        }
                        finally
                        {
                            // The window stays open for another 500 ms and is then closed, whether
                            // the write succeeded, returned empty or threw.
                            await Task.Delay(500);
                            ProgressInfoManager.Current.Close(false, "ExportRouteBMWBimmerXmlAsync");
                        }
                        // Checked after the progress window is closed, so the warning dialog does
                        // not appear over it.
                        if (String.IsNullOrEmpty(exportiert))
                        {
                            Trace.WriteLine("GpxHelper.ExportRouteBMWBimmerXmlAsync: '" + routeViewModel?.Name + "' wurde NICHT exportiert: " + saveFileDialog.FileName, "Error");
                            MessageDialog.Show(parent, Resources.Warning_ExportRoutesEndedWithErrors);
                            return false;
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Exports several routes to Bimmer XML files in one picked folder. It returns true only if
        /// every route's writer call returned a non-empty result.
        /// </summary>
        public static async Task<bool> ExportRoutesBMWBimmerXmlAsync(
         Window parent, List<RouteViewModel> routeViewModels)
        {
            try
            {
                // Only an empty list returns false here. A null list gives null from ?.Any(),
                // which is not equal to false, so it continues to the dialog.
                if (routeViewModels?.Any() == false)
                {
                    return false;
                }


                if (String.IsNullOrEmpty(Settings.Default.LastBMWBimmerExportFolder) ||
                    !Directory.Exists(Settings.Default.LastBMWBimmerExportFolder))
                {
                    Settings.Default.LastBMWBimmerExportFolder = PathHelper.GetAppDataFolder();
                }

                var folderPickerDialog = new CommonOpenFileDialog
                {
                    Title = Resources.Title_BMWBimmerRouteExport,
                    IsFolderPicker = true,
                    InitialDirectory = Settings.Default.LastBMWBimmerExportFolder,
                };

                if (CommonDialogHelper.ShowDialog(folderPickerDialog) == CommonFileDialogResult.Ok)
                {
                    Settings.Default.LastBMWBimmerExportFolder = folderPickerDialog.FileName;
                    Settings.Default.Save();

                    int geschrieben = 0;
                    foreach (var routeViewModel in routeViewModels)
                    {
                        // The prefix is applied to the full path built from the chosen folder and
                        // FilenameXML, unlike the single-route export, which prefixes only the
                        // name.
                        string filename = ExportRouteManager.Current.GetPathnameWithPrefix(Path.Combine(folderPickerDialog.FileName, routeViewModel.FilenameXML));
                        try
                        {
                            ProgressInfoManager.Current.Open(
                         parent as MainWindow, 0, 1, 0, Resources.Text_GpxExportStarted, true, "ExportRoutesBMWBimmerXmlAsync");
                            ProgressInfoManager.Current.ReportProgress(
                               Resources.Text_Exporting + " " + Path.GetFileName(filename), "ExportRoutesBMWBimmerXmlAsync");
                            // Each route opens and closes its own progress window with 500 ms
                            // before and after, so three routes add at least 3 seconds of pauses.
                            await Task.Delay(500);

                            // A non-empty result counts the route as written. An empty result is
                            // only traced, and the loop moves on to the next route.
                            if (!String.IsNullOrEmpty(await BimmerHelper.ExportRouteBMWBimmerXmlCoreAsync(routeViewModel, filename)))
                            {
                                geschrieben++;
                                ProgressInfoManager.Current.ReportProgress(Resources.Text_ExportFinished, "ExportRoutesBMWBimmerXmlAsync");
                            }
                            else
                            {
                                Trace.WriteLine("GpxHelper.ExportRoutesBMWBimmerXmlAsync: '" + routeViewModel?.Name + "' wurde NICHT exportiert: " + filename, "Error");
                            }
                        }
                        finally
                        {
                            await Task.Delay(500);
                            ProgressInfoManager.Current.Close(false, "ExportRoutesBMWBimmerXmlAsync");
                        }
                    }

                    // For example, 3 routes with 2 non-empty results give 2 != 3, so the warning
                    // is shown and false is returned. An exception from the writer skips this
                    // check and goes to the outer catch.
                    if (geschrieben != routeViewModels.Count)
                    {
                        MessageDialog.Show(parent, Resources.Warning_ExportRoutesEndedWithErrors);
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
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }

        #endregion BMW Bimmer



        #region ITN TomTom

        /// <summary>
        /// Exports one route to a TomTom ITN file the user picks. Returns true once ExportITN
        /// returns, and false on cancel or on an exception, which is shown in a message box.
        /// </summary>
        public static async Task<bool> ExportRouteITNAsync(Window parent, RouteViewModel routeViewModel, bool isAppendPOINameToRoutePointsEnabled)
        {
            try
            {
                if (String.IsNullOrEmpty(Settings.Default.LastExportFolder) || !Directory.Exists(Settings.Default.LastExportFolder))
                {
                    Settings.Default.LastExportFolder = PathHelper.GetAppDataFolder();
                }

                string defaultFilename = ExportRouteManager.Current.GetPathnameWithPrefix(routeViewModel.FilenameITN);

                var saveFileDialog = new SaveFileDialog
                {
                    Title = Resources.Title_ExportRouteToItnFile,
                    Filter = "TomTom *.itn|*.itn|All files *.*|*.*",
                    DefaultExt = "itn",
                    FileName = defaultFilename,
                    CheckPathExists = true,
                    InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.LastExportFolder)
                };
                if (CommonDialogHelper.ShowDialog(saveFileDialog) == true)
                {
                    Settings.Default.LastExportFolder = Path.GetDirectoryName(saveFileDialog.FileName);
                    Settings.Default.Save();
                    // The StartNew lambda only marshals to the dispatcher, so the write itself
                    // runs on the UI thread. The awaited task ends when Dispatcher.Invoke returns.
                    await Task.Factory.StartNew(
                 () =>
                 {
                     // Dispatcher.Invoke with an Action runs synchronously. An exception from
                     // ExportITN passes through it into the task and is rethrown by the await into
                     // the outer catch.
                     parent.Dispatcher.Invoke(
               new Action(() =>
               {
                   try
                   {
                       ProgressInfoManager.Current.Open(
         parent as MainWindow, 0, 1, 0, "", true, "ExportRouteITNAsync");
                       ProgressInfoManager.Current.ReportProgress(
                          Resources.Text_Exporting + " " + Path.GetFileName(saveFileDialog.FileName), "ExportRouteITNAsync");
                       Thread.Sleep(500);
                       ExportITN(routeViewModel, saveFileDialog.FileName, isAppendPOINameToRoutePointsEnabled);
                       ProgressInfoManager.Current.ReportProgress(Resources.Text_ExportFinished, "ExportRouteITNAsync");
                   }
                   finally
                   {
                       Thread.Sleep(500);
                       ProgressInfoManager.Current.Close(false, "ExportRouteITNAsync");
                   }
               }));
                 });
                    // There is no return value from ExportITN to check, so success means the write
                    // did not throw.
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Exports a list of routes as ITN files into one picked folder, one dispatcher round trip
        /// per route. It shows a count message at the end.
        /// </summary>
        public static async Task<bool> ExportRoutesITNAsync(Window parent, List<RouteViewModel> routes, bool isAppendPOINameToRoutePointsEnabled)
        {
            try
            {
                // As in the Bimmer list export, only an empty list returns false here. A null list
                // continues to the dialog.
                if (routes?.Any() == false)
                {
                    return false;
                }

                if (String.IsNullOrEmpty(Settings.Default.LastExportFolder) || !Directory.Exists(Settings.Default.LastExportFolder))
                {
                    Settings.Default.LastExportFolder = PathHelper.GetAppDataFolder();
                }

                var folderPickerDialog = new CommonOpenFileDialog
                {
                    Title = Resources.Title_ExportRouteToItnFile,
                    IsFolderPicker = true,
                    InitialDirectory = PathHelper.GetDirectoryOrDefault(Settings.Default.LastExportFolder)
                };

                if (CommonDialogHelper.ShowDialog(folderPickerDialog) == CommonFileDialogResult.Ok)
                {
                    Settings.Default.LastExportFolder = folderPickerDialog.FileName;
                    Settings.Default.Save();

                    int count = 0;
                    foreach (var routeViewModel in routes)
                    {
                        // This prefixed name is computed per route and combined with the chosen
                        // folder for the write below.
                        string filenameITN = ExportRouteManager.Current.GetPathnameWithPrefix(routeViewModel.FilenameITN);

                        // Inside the loop, the stored folder is set to the directory that contains
                        // the picked folder and saved once per route. This replaces the value
                        // stored just before the loop.
                        Settings.Default.LastExportFolder = Path.GetDirectoryName(folderPickerDialog.FileName);
                        Settings.Default.Save();
                        // Routes are written one after another. Each await waits for the
                        // dispatcher call for that route to finish before the next route starts.
                        await Task.Factory.StartNew(
                     () =>
                     {
                         parent.Dispatcher.Invoke(
                    new Action(() =>
                    {
                        try
                        {
                            ProgressInfoManager.Current.Open(
          parent as MainWindow, 0, 1, 0, "", true, "ExportRoutesITNAsync");
                            ProgressInfoManager.Current.ReportProgress(
                               Resources.Text_Exporting + " " + Path.GetFileName(folderPickerDialog.FileName), "ExportRoutesITNAsync");
                            Thread.Sleep(500);
                            ExportITN(routeViewModel, Path.Combine(folderPickerDialog.FileName, filenameITN), isAppendPOINameToRoutePointsEnabled);
                            ProgressInfoManager.Current.ReportProgress(Resources.Text_ExportFinished, "ExportRoutesITNAsync");
                            // Counted only after ExportITN and the finished report return without
                            // throwing. A throw ends the whole loop through the outer catch.
                            count++;
                        }
                        finally
                        {
                            Thread.Sleep(500);
                            ProgressInfoManager.Current.Close(false, "ExportRoutesITNAsync");
                        }
                    }));
                     });
                    }

                    // Both branches return true. False is returned only for an empty list, a
                    // cancelled dialog or an exception.
                    if (count > 0)
                    {
                        MessageDialog.Show(parent, $"{count} {Resources.Text_RoutesExported}.");
                        return true;
                    }
                    else
                    {
                        MessageDialog.Show(parent, Resources.Text_ExportingTheRoutesFailed);
                        return true;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        #endregion ITN TomTom

        /// <summary>
        /// Passes a route to ExportToDeviceAsync with a wait cursor shown. GPX is the default
        /// format. Empty routes are refused before any work starts.
        /// </summary>
        public static async Task<bool> ExportRouteToDevice(
            Window parent, RouteViewModel routeViewModel, bool isEmbedPOIsIntoRouteEnabled, bool isAppendPOINameToRoutePointsEnabled, RouteExportFileFormatEnum routeFormatEnum = RouteExportFileFormatEnum.GPX)
        {
            bool isSucceeded = false;

            // check ob leer, dann fehler
            if (routeViewModel == null || routeViewModel.RoutePoints == null || routeViewModel.RoutePoints.Count == 0)
            {
                // A null route, null RoutePoints or zero points all end here with an error box and
                // false, before the cursor is changed.
                MessageBoxEx.Show(Resources.Text_EmptyRoutesCannotBeExported, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                return isSucceeded;
            }

            try
            {
                // The wait cursor covers the whole awaited device export. The finally block below
                // resets it on every path.
                Mouse.OverrideCursor = Cursors.Wait;

                isSucceeded = await ExportToDeviceAsync(parent, routeViewModel, isEmbedPOIsIntoRouteEnabled, isAppendPOINameToRoutePointsEnabled, routeFormatEnum);
            }
            catch (Exception ex)
            {
                // The cursor is reset before the message box is shown, so the box is not displayed
                // under the wait cursor.
                Mouse.OverrideCursor = Cursors.Arrow;
                MessageBoxEx.Show(ex.Message, Resources.Error_AnErrorOccured, MessageBoxButton.OK, MessageBoxImage.Error);
                isSucceeded = false;
            }
            finally
            {
                // Runs after both success and failure, so a returned result never leaves the wait
                // cursor set.
                Mouse.OverrideCursor = Cursors.Arrow;
            }

            return isSucceeded;
        }
    }
}
