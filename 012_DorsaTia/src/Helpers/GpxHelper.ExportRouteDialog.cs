using DorsaTia.Core.Gpx;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DorsaTia.DataModel;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.ViewModels;
using DorsaTia.Views;

namespace DorsaTia.Helpers
{
    public partial class GpxHelper
    {
        #region Export

#if GPXHELPER_EXPORTTRACKASYNC_WIEDERHOLUNG // Repeat of ExportTrackAsync in GpxHelper.ExportJsonBimmerItn.cs (Task<bool>, the form the callers need); stays out of the build.
        public static async Task ExportTrackAsync(MainWindow parent, CurrentTrackViewModel trackViewModel)
        {
            try
            {

                String defaultFolder = PathHelper.GetAppDataFolder();

            
            // A missing or deleted last export folder falls back to the app data folder, so the
            // dialog always opens in a folder that exists.
            if (string.IsNullOrEmpty(Settings.Default.LastExportFolder) || !(Directory.Exists(Settings.Default.LastExportFolder)))
            {
                Settings.Default.LastExportFolder = defaultFolder;
            }

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Title           = Resources.Title_ExportSelectedTrack,
                FileName        = trackViewModel.GetDefaultExportName("gpx"),
                InitialDirectory = Settings.Default.LastExportFolder,
                DefaultExt      = "gpx",
                Filter          = Resources.Text_FilterGPXFilesGpxAllFiles,
                FilterIndex     = 0
            };

            bool? ergebnis = CommonDialogHelper.ShowDialog(saveFileDialog);

            // A null result from the dialog is treated like cancel, and nothing is exported.
            if (ergebnis == true)
            {
                String fehlgeschlagenBei = null;

                await Task.Run(() =>
                {
                    // The export runs through the dispatcher because it opens the progress window
                    // and changes the track list and current track, which belong to the UI thread.
                    return parent.Dispatcher.InvokeAsync(async () =>
                    {
                        try
                        {
                            ProgressInfoManager.Current.Open(parent, 0, 1, 0, Resources.Text_GpxExportStarted );
                            ProgressInfoManager.Current.ReportProgress( Resources.Text_Exporting + " " + Path.GetFileName(saveFileDialog.FileName));                    
                            Thread.Sleep(500);

                            if (ExportTrackCore(trackViewModel, saveFileDialog.FileName))
                            {
                                // Replacing the list entry only happens when exactly one track was
                                // exported and the saved file yields exactly one track;
                                // multi-track exports leave the list unchanged.
                                if (trackViewModel.TrackGuids != null && trackViewModel.TrackGuids.Count() == 1)
                                {
                                    List<TrackViewModel> list = await ReadTracksFromGpxFileAsync(saveFileDialog.FileName);
                                    if (list != null && list.Count == 1)
                                    {
                                        if (MainViewModel.Current.Tracks.Any(t => t.GUID == trackViewModel.TrackGuids.First()))
                                        {
                                           TrackViewModel current = MainViewModel.Current.Tracks.FirstOrDefault(t => t.GUID == trackViewModel.TrackGuids.First());
                                            if (current != null)
                                            {
                                                int index = MainViewModel.Current.Tracks.IndexOf(current);
                                                // The re-read track is inserted at the old one's
                                                // index before the old one is removed, so it takes
                                                // over the same position in the list.
                                                MainViewModel.Current.Tracks.Insert(index, list.FirstOrDefault());
                                                MainViewModel.Current.Tracks.Remove(current);
                                                TrackViewModel.ClearSelection(MainViewModel.Current.Tracks);

                                                var _newCurrentTrackViewModel = new CurrentTrackViewModel(list.First());
                                                // The new view model keeps the previous source file
                                                // path rather than the export target, so later
                                                // operations still refer to the file the track came
                                                // from.
                                                _newCurrentTrackViewModel.UpdateGpxSourceFilePath(trackViewModel.GpxSourceFilePath);
                                                MainViewModel.Current.CurrentTrack = _newCurrentTrackViewModel;
                                            }
                                        }
                                    }
                                }

                                ProgressInfoManager.Current.ReportProgress(Resources.Text_ExportFinished);
                            }
                            else
                            {
                                // On failure the name shown is taken from the first track that is
                                // null or failed hydration, falling back to the combined track
                                // name.
                                String trackName = trackViewModel.TrackViewModels?.FirstOrDefault((t) => t == null || t.HasHydrationFailed)?.Name ?? trackViewModel.Name;

                                // This value is captured by the lambda and is reported once the
                                // export has finished.
                                fehlgeschlagenBei = trackName;
                            }


                        }
                        finally
                        {
                            Thread.Sleep(500);
                            ProgressInfoManager.Current.Close(false);
                        }
                    }).Task.Unwrap();
                });

                if (fehlgeschlagenBei != null)
                {
                    MainViewModel.Current?.ReportFailedHydration(fehlgeschlagenBei);
                }
            }

        }
            catch (Exception ex)
        {
            Trace.WriteLine("GpxHelper.ExportTrackAsync failed: " + ex.ToString(), "Error");
            MessageDialog.Show(parent, Resources.Warning_ExportSelectedTrackEndedWithErrors);
        }
        }
#endif

        public static async Task ExportRouteAsync(RouteViewModel route, Window parent)
        {
            try
            {

                if (string.IsNullOrEmpty(Settings.Default.LastExportFolder) || !(Directory.Exists(Settings.Default.LastExportFolder)))
                {
                    Settings.Default.LastExportFolder = PathHelper.GetAppDataFolder();
                }

                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    Title            = Resources.Title_ExportRoute,
                    FileName         = route.FilenameGPX,
                    InitialDirectory = Settings.Default.LastExportFolder,
                    CheckPathExists  = true,
                    DefaultExt       = "gpx",
                    Filter           = Resources.Text_FilterGPXFilesGpxAllFiles
                };

                bool? ergebnis = CommonDialogHelper.ShowDialog(saveFileDialog);

                if (ergebnis == true)
                {

                    // An empty or null path from the core export signals failure and is reported
                    // as a failed hydration by route name.
                    string pathName = await ExportRouteCoreAsync(route, saveFileDialog.FileName, false, false, (ExportRouteFormatEnum)Settings.Default.ExportRouteFormat, true, null);

                    if (!String.IsNullOrEmpty(pathName))
                    {
                        MessageDialog.Show(parent, Resources.Text_RouteExported);
                    }
                    else
                    {
                        Trace.WriteLine("GpxHelper: '" + route.Name + "' wurde NICHT exportiert: " + route.GpxSourceFilePath, "Error");

                        MainViewModel.Current?.ReportFailedHydration(route.Name);
                    }

                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("GpxHelper.ExportRoutesToFileSystem failed: {0}", ex), "Error");
                MessageDialog.Show(parent, Resources.Warning_ExportRoutesEndedWithErrors);
            }
        }

        #endregion Export
    }
}
