/*
 * Exports routes and tracks as GPX or ITN files, either to a chosen folder on disk or to a
 * connected media device. Device export finds or connects a device, picks a target folder from the
 * settings, trims the route's waypoints, writes a temporary file and uploads it. Track export
 * always goes through an ExportTrackCore overload, which reloads the track data first and writes
 * nothing if that fails. Those failures go to the trace log and, through the ExportTrack wrappers,
 * to MainViewModel.ReportFailedHydration. Export folders, device names and the waypoint limit come
 * from Properties.Settings.Default, and each progress window is opened, updated and closed under
 * one shared instance name.
 */
using DorsaTia.Core.Gpx;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DorsaTia.CustomControls;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.ViewModels;
using DorsaTia.Views;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Provide methods for reading and manipulating GPX files.
    /// </summary>
    public partial class GpxHelper
    {
        /// <summary>
        /// Returns true only when the route file reached the device. It returns false when no
        /// supported device can be connected, the target folder is missing, the GPX temp file was
        /// not created, or any exception is thrown, because the catch swallows exceptions.
        /// </summary>
        [Obsolete]
        private static async Task<bool> ExportToDeviceAsync(Window parent, RouteViewModel routeViewModel, bool isEmbedPOIsIntoRouteEnabled, bool isAppendPOINameToRoutePointsEnabled, RouteExportFileFormatEnum routeFormatEnum = RouteExportFileFormatEnum.GPX)
        {
            /* claim access to MTP device */
            USBDeviceViewModel device = await DeviceManager.Current.TryGetCurrentDeviceAsync();
            // With no current device, each known device is connected in turn. The first one whose
            // trimmed Model, Description or Manufacturer equals the SupportedDevice setting,
            // ignoring case, is kept, and the loop stops there.
            if (device == null)
            {
                var devices = DeviceManager.Current.Devices;
                if (devices != null)
                {
                    // Iterates a new list copied from the device collection at this point, not the
                    // collection itself.
                    var knownDevices = devices.ToList<USBDeviceViewModel>();
                    foreach (var dev in knownDevices)
                    {
                        if (await DeviceManager.Current.ConnectDeviceAsync(dev))
                        {
                            if (   dev.Model.Trim().Equals(DorsaTia.Properties.Settings.Default.SupportedDevice, StringComparison.InvariantCultureIgnoreCase)
                                || dev.Description.Trim().Equals(DorsaTia.Properties.Settings.Default.SupportedDevice, StringComparison.InvariantCultureIgnoreCase)
                                || dev.Manufacturer.Trim().Equals(DorsaTia.Properties.Settings.Default.SupportedDevice, StringComparison.InvariantCultureIgnoreCase))
                            {
                                device = dev;
                                break;
                            }
                        }
                    }
                    // Reached when no connected device matched. The cursor override is reset
                    // before the modal error so the user can click it.
                    if ((device == null) || (!device.IsConnected))
                    {
                        Mouse.OverrideCursor = Cursors.Arrow;
                        MessageBoxEx.Show(DorsaTia.Properties.Resources.Text_NoDeviceConnected,
                                             DorsaTia.Properties.Resources.Text_Error,
                                             MessageBoxButton.OK,
                                             MessageBoxImage.Error);
                        return false;
                    }
                }
                else
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    MessageBoxEx.Show(DorsaTia.Properties.Resources.Text_NoDeviceConnected,
                                         DorsaTia.Properties.Resources.Text_Error,
                                         MessageBoxButton.OK,
                                         MessageBoxImage.Error);
                    return false;
                }
            }

            try
            {
                // check for memory card first if its present and if export to memory card is enabled.
                // ignore when we are in ITN mode, as memory card is never checked for ITNs

                string targetFolderLocation = (DorsaTia.Properties.Settings.Default.IsExportToMemoryCardEnabled && !string.IsNullOrEmpty(DorsaTia.Properties.Settings.Default.SupportedDeviceGPXFolderMemoryCard) && routeFormatEnum == RouteExportFileFormatEnum.GPX) ? DorsaTia.Properties.Settings.Default.SupportedDeviceGPXFolderMemoryCard : DorsaTia.Properties.Settings.Default.SupportedDeviceGPXFolder;

                // For ITN, a directory the device reports for "itn" replaces the target. If none
                // is found, the main GPX folder from the settings is kept. The memory card is
                // never used for ITN because the condition above requires the GPX format.
                if (routeFormatEnum == RouteExportFileFormatEnum.ITN)
                {
                    var folderLocation = device.TryFindDirectory("itn");

                    if (!string.IsNullOrEmpty(folderLocation))
                    {
                        targetFolderLocation = folderLocation;
                    }                   
                }               

                // The folder is checked before anything is written. This early return is inside
                // the try, so the finally block still sleeps and closes the progress instance even
                // though it was never opened.
                if (!device.DirectoryExists(targetFolderLocation))
                {
                    Mouse.OverrideCursor = Cursors.Arrow;
                    MessageBoxEx.Show(DorsaTia.Properties.Resources.Error_FolderNotFoundOnTargetDevice + ": " + targetFolderLocation,
                                         DorsaTia.Properties.Resources.Text_Error,
                                         MessageBoxButton.OK,
                                         MessageBoxImage.Error);
                    return false;
                }

                MediaDevices.MediaDirectoryInfo targetFolder = device.GetDirectoryInfo(targetFolderLocation);

                // Changes the route model itself before export, for both formats, according to the
                // configured export route format.
                ReduceWayPoints(routeViewModel);

                // progress
                if (routeFormatEnum == RouteExportFileFormatEnum.ITN)
                {
                    // The instance name "ExportToDeviceAsync" must match the ReportProgress and
                    // Close calls, or those calls address a different progress window.
                    ProgressInfoManager.Current.Open(parent as MainWindow, minimum: 0, maximum: 1, value: 0, text: DorsaTia.Properties.Resources.Text_ITNExportToDevice, disableMainWindow: true, instanceName: "ExportToDeviceAsync");
                    ProgressInfoManager.Current.ReportProgress(DorsaTia.Properties.Resources.Text_Exporting + " " + routeViewModel.FilenameITN, instanceName: "ExportToDeviceAsync");
                }
                else
                {
                    ProgressInfoManager.Current.Open(parent as MainWindow, minimum: 0, maximum: 1, value: 0, text: DorsaTia.Properties.Resources.Text_GpxExportToDevice, disableMainWindow: true, instanceName: "ExportToDeviceAsync");
                    ProgressInfoManager.Current.ReportProgress(DorsaTia.Properties.Resources.Text_Exporting + " " + routeViewModel.FilenameGPX, instanceName: "ExportToDeviceAsync");
                }

                Thread.Sleep(500);
                Mouse.OverrideCursor = Cursors.Arrow;

                if (routeFormatEnum == RouteExportFileFormatEnum.ITN)
                {
                    // The ITN is written to the temp folder under a prefixed name. Any stale temp
                    // file with that name is deleted first so the written lines replace it
                    // entirely.
                    string tempFileITN = System.IO.Path.Combine(PathHelper.GetTempFolder(), routeViewModel.FilenameITN);
                    tempFileITN = ExportRouteManager.Current.GetPathnameWithPrefix(tempFileITN);

                    var itnList = routeViewModel.GetITNs(isAppendPOINameToRoutePointsEnabled);

                    if (File.Exists(tempFileITN))
                    {
                        File.Delete(tempFileITN);
                    }
                    // Encoding.UTF8 makes File.WriteAllLines start the file with a UTF-8 byte
                    // order mark.
                    File.WriteAllLines(tempFileITN, itnList, encoding: UTF8Encoding.UTF8);                   

                    string destITNFilename = System.IO.Path.Combine(targetFolder.FullName, routeViewModel.FilenameITN);
                    // A file of the same name on the device is never overwritten; the upload goes
                    // to a unique name the device provides instead.
                    if (device.FileExists(destITNFilename))
                    {
                        destITNFilename = device.GetUniqueFilename(destITNFilename);
                    }
                    // The whole temp file is read into memory and uploaded from a MemoryStream.
                    // The temp copy is deleted afterwards.
                    device.UploadFile(new MemoryStream(File.ReadAllBytes(tempFileITN)), destITNFilename);

                    if (File.Exists(tempFileITN))
                    {
                        File.Delete(tempFileITN);
                    }
                }

                // exporting GPX file
                if (routeFormatEnum == RouteExportFileFormatEnum.GPX)
                {
                    string tempFileGPX = System.IO.Path.Combine(PathHelper.GetTempFolder(), routeViewModel.FilenameGPX);
                    tempFileGPX = ExportRouteManager.Current.GetPathnameWithPrefix(tempFileGPX);

                    // The existence of the temp file afterwards is the only success test used
                    // here. If the file is missing, the method returns false, and the finally
                    // block still closes the progress window.
                    await GpxHelper.ExportRouteCoreAsync(routeViewModel, tempFileGPX, isEmbedPOIsIntoRouteEnabled, isAppendPOINameToRoutePointsEnabled);

                    if (File.Exists(tempFileGPX))
                    {
                        string destGPXFilename = System.IO.Path.Combine(targetFolder.FullName, routeViewModel.FilenameGPX);
                        if (device.FileExists(destGPXFilename))
                        {
                            destGPXFilename = device.GetUniqueFilename(destGPXFilename);
                        }
                        device.UploadFile(new MemoryStream(File.ReadAllBytes(tempFileGPX)), destGPXFilename);
                        if (File.Exists(tempFileGPX))
                        {
                            File.Delete(tempFileGPX);
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                // Both format branches fall through to here, so the finished message is shown for
                // ITN and GPX alike before the finally block closes the window.
                ProgressInfoManager.Current.ReportProgress(DorsaTia.Properties.Resources.Text_ExportFinished, instanceName: "ExportToDeviceAsync");
                return true;
            }
            catch (Exception)
            {
                //NOP
            }
            finally
            {
                // Runs on every exit from the try, including the early returns. It waits half a
                // second and then closes the progress window without forcing it.
                Thread.Sleep(500);
                ProgressInfoManager.Current.Close(forceClose: false, instanceName: "ExportToDeviceAsync");
            }
            // Reached only after an exception was caught, because every path through the try
            // returns on its own.
            return false;
        }

        /// <summary>
        /// Reduce the route waypoints to configured parameter, if needed.
        /// </summary>
        /// <param name="routeViewModel"></param>
        [Obsolete]
        public static void ReduceWayPoints(RouteViewModel routeViewModel)
        {
            // AllPoints leaves the route untouched, and MaxViaPoints trims it to
            // RoutingPointsMaximum. Any other format value also leaves the route as it is.
            if (MainViewModel.ExportRouteFormat == ExportRouteFormatEnum.AllPoints)
            {
                return;
            }

            if (MainViewModel.ExportRouteFormat == ExportRouteFormatEnum.MaxViaPoints)
            {
                SetNumberWayPointsToConfiguredMaximum(routeViewModel, DorsaTia.Properties.Settings.Default.RoutingPointsMaximum);
            }
        }

        /// <summary>
        /// Reduce the route waypoints to new parameter, if needed.
        /// </summary>
        /// <param name="routeViewModel"></param>
        public static void ReduceWayPoints(RouteViewModel routeViewModel, int numberOfWayPoints)
        {
            // A count of zero or less means no limit. For example, passing 0 leaves every waypoint
            // in place.
            if (numberOfWayPoints > 0)
            {
                SetNumberWayPointsToConfiguredMaximum(routeViewModel, numberOfWayPoints);
            }
        }

        /// <summary>
        /// Returns the path actually written, which may differ from the requested one, or null. A
        /// name that cannot be made unique shows a message box. An unreadable track is reported
        /// through ReportFailedHydration and shows no message box.
        /// </summary>
        public static string ExportTrack(CurrentTrackViewModel trackViewModel, string filename)
        {
            string result = null;

            try
            {
                // May return a different name so an existing file is not overwritten. An empty
                // result is treated as failure.
                filename = FileHelper.GetUniqueFilename(filename);
                if (string.IsNullOrEmpty(filename))
                {
                    var message = DorsaTia.Properties.Resources.Text_FailedToCreateGpxFile;
                    // Caught by the handler below, so the text appears only in the message box and
                    // null is returned.
                    throw new Exception(string.Format("{0}", message));
                }
                if (!ExportTrackCore(trackViewModel, filename))
                {
                    MainViewModel.Current?.ReportFailedHydration(UnloadableName(trackViewModel));
                    return null;
                }
                result = filename;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message,
                                     DorsaTia.Properties.Resources.Text_Error,
                                     MessageBoxButton.OK,
                                     MessageBoxImage.Error);
            }
            return result;
        }

        /// <summary>
        /// Name eines nicht ladbaren Tracks - fuer den Hinweis im lauten Scheitern. Der erste Teilzug ohne
        /// Spur gibt das meiste her (Dateiname und von Hand erfasster Name), sonst Name, sonst abgeleitet.
        /// </summary>
        private static string UnloadableName(CurrentTrackViewModel trackViewModel)
        {
            // Picks the most telling name for the failure notice. First the name of the first
            // failed child, then the track's own name, then the file name of the failed child's
            // source, or of the track's own source if no child failed, then "?".
            if (trackViewModel == null)
            {
                return "?";
            }

            // A null child is also matched, but FirstOrDefault then returns null, so it counts the
            // same as having no failed child. Example: children [loaded, failed named "Leg2"] give
            // "Leg2"; if that child has no name, the track's Name is used.
            var failed = trackViewModel.TrackViewModels?.FirstOrDefault(t => t == null || t.HasHydrationFailed);
            if (failed != null && !string.IsNullOrEmpty(failed.Name))
            {
                return failed.Name;
            }

            if (!string.IsNullOrEmpty(trackViewModel.Name))
            {
                return trackViewModel.Name;
            }

            var source = failed != null ? failed.GpxSourceFilePath : trackViewModel.GpxSourceFilePath;
            return string.IsNullOrEmpty(source) ? "?" : Path.GetFileName(source);
        }

        /// <summary>
        /// Asks for a folder and writes each track there. Returns how many files were written,
        /// which is 0 when the dialog is cancelled.
        /// </summary>
        public static async Task<int> ExportTracks(Window parent, List<TrackViewModel> tracks)
        {
            string exportFolder;
            int count = 0;

            try
            {
                // A remembered folder that is empty or no longer exists is replaced by the app
                // data folder, so the dialog opens somewhere valid.
                if (string.IsNullOrEmpty(DorsaTia.Properties.Settings.Default.LastExportFolder) || 
                    !Directory.Exists(DorsaTia.Properties.Settings.Default.LastExportFolder))
                {
                    DorsaTia.Properties.Settings.Default.LastExportFolder = PathHelper.GetAppDataFolder();
                }

                // show open file dialog
                CommonOpenFileDialog dlg = new CommonOpenFileDialog();
                dlg.Title = DorsaTia.Properties.Resources.Text_ExportTracksAsGpxFiles;
                dlg.IsFolderPicker = true;
                dlg.InitialDirectory = PathHelper.GetDirectoryOrDefault(DorsaTia.Properties.Settings.Default.LastExportFolder);

                var dialogResult = CommonDialogHelper.ShowDialog(dlg);

                if (dialogResult == CommonFileDialogResult.Ok)
                {
                    exportFolder = dlg.FileName;
                    if (!Directory.Exists(exportFolder))
                    {
                        MessageBoxEx.Show(DorsaTia.Properties.Resources.Text_InvalidFolder,
                                             DorsaTia.Properties.Resources.Text_Error,
                                             MessageBoxButton.OK,
                                             MessageBoxImage.Error);
                    }
                    // The chosen path is stored and saved even when the check above showed the
                    // invalid-folder message.
                    DorsaTia.Properties.Settings.Default.LastExportFolder = exportFolder;
                    DorsaTia.Properties.Settings.Default.Save();

                    // The background task only hands the work to parent's dispatcher, so the loop
                    // and the progress updates run on the UI thread. The await finishes after the
                    // loop ends. The count is captured by the lambda and read after the await.
                    await Task.Factory.StartNew(() =>
                    {
                        parent.Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                ProgressInfoManager.Current.Open(parent as MainWindow, minimum: 0, maximum: tracks.Count, value: 0, text: DorsaTia.Properties.Resources.Text_GpxExportStarted, disableMainWindow: true, instanceName: "ExportTracks");

                                // save all tracks
                                foreach (var track in tracks)
                                {
                                    // Each track gets the next free file name in the folder, so
                                    // existing files are kept. The count rises only for tracks
                                    // actually written, but progress is reported for every track.
                                    var filename = FilenameHelper.NextAvailableFilename(Path.Combine(exportFolder, track.FilenameGPX));
                                    if (ExportTrackCore(track, filename))
                                    {
                                        count++;
                                    }

                                    // progress
                                    ProgressInfoManager.Current.ReportProgress(DorsaTia.Properties.Resources.Text_Exporting + " " + Path.GetFileName(track.FilenameGPX), instanceName: "ExportTracks");
                                    // Cancellation is checked after each track. Returning leaves
                                    // the lambda, the finally block closes the window, and count
                                    // keeps the tracks written so far; for example, cancelling
                                    // during the third of five tracks returns at most 3.
                                    if (ProgressInfoManager.Current.IsCancellationRequested)
                                    {
                                        return;
                                    }
                                }
                            }
                            finally
                            {
                                ProgressInfoManager.Current.Close(forceClose: false, instanceName: "ExportTracks");
                            }
                        });
                    });
                }
            }
            catch (Exception e)
            {
                // Shows exceptions from the dialog and from the export loop, since
                // Dispatcher.Invoke and await pass them on. The count reached before the failure
                // is still returned.
                MessageBoxEx.Show(e.Message,
                                     DorsaTia.Properties.Resources.Text_Error,
                                     MessageBoxButton.OK,
                                     MessageBoxImage.Error);
            }
            return count;
        }

        /// <summary>
        /// Export track to GPX. The filename must be a full path to a non existing directory.
        /// The method fails hard: are the source file and the waypoints unreadable, nothing is written and
        /// <c>false</c> is returned - it never reports success over an empty file.
        /// </summary>
        public static bool ExportTrackCore(TrackViewModel trackViewModel, string filename)
        {
            // The track's data must be reloaded from its source before anything is written. A null
            // model or a failed reload is logged, no file is created, and false is returned.
            if (trackViewModel == null || !trackViewModel.EnsureHydrated())
            {
                System.Diagnostics.Trace.WriteLine("GpxHelper.ExportTrackCore: '" + trackViewModel?.Name + "' wurde NICHT geschrieben - die Quelldatei liess sich nicht nachladen: " + trackViewModel?.GpxSourceFilePath, "Error");
                return false;
            }

            // store GPX, GpxParser will access filename!
            trackViewModel.GpxSourceFilePath = filename;

            // FileMode.Create truncates an existing file. Name, hashtags, colour and description
            // are copied from the view model onto the Track first, so the file holds the current
            // edits.
            using (FileStream fileStream = new FileStream(filename, FileMode.Create))
            {
                GpxWriter gpxWriter = new GpxWriter(fileStream);
                trackViewModel.Track.Name = trackViewModel.Name;
                trackViewModel.Track.HashTags = trackViewModel.HashTags;
                trackViewModel.Track.DisplayColorHex = trackViewModel.GetDisplayColorHex();
                trackViewModel.Track.Description = trackViewModel.Description;
                gpxWriter.WriteTrack(trackViewModel.Track);
                // The writer is disposed before the using block closes the underlying stream.
                gpxWriter.Dispose();
            }

            // The dirty flag is cleared only after the write completes.
            trackViewModel.IsDirty = false;
            return true;
        }

        /// <summary>
        /// Export track to GPX.
        /// The filename must be a full path to a non existing directory.
        /// </summary>
        /// <param name="trackViewModel"></param>
        /// <param name="filename"></param>
        internal static bool ExportTrackCore(CurrentTrackViewModel trackViewModel, string filename)
        {
            // Unlike the TrackViewModel overload, this one neither changes GpxSourceFilePath nor
            // clears a dirty flag.
            if (trackViewModel == null)
            {
                return false;
            }

            // Ein Teilzug, der nicht zu lesen ist, haette eine GPX geschrieben, die den Track an der Stelle
            // abschneidet - falsch und nach Aussen wie richtig. Die GPX-Datei auf der Platte,
            // nicht die Anzeige, muss vollstaendig sein.
            if (trackViewModel.TrackViewModels != null)
            {
                // Every child must reload before the file is opened. One failing or null child
                // stops the export, so no partial file is ever created.
                foreach (var child in trackViewModel.TrackViewModels)
                {
                    if (child == null || !child.EnsureHydrated())
                    {
                        System.Diagnostics.Trace.WriteLine("GpxHelper.ExportTrackCore: '" + trackViewModel.Name + "' wurde NICHT geschrieben - '" + child?.Name + "' liess sich nicht nachladen: " + child?.GpxSourceFilePath, "Error");
                        return false;
                    }
                }
            }

            // IsValid false means the track has no points at all, so no file is created.
            if (!trackViewModel.IsValid)
            {
                // ein Track ohne einen einzigen Punkt - nicht schreiben
                System.Diagnostics.Trace.WriteLine("GpxHelper.ExportTrackCore: '" + trackViewModel.Name + "' wurde NICHT geschrieben - der aktuelle Track hat keinen einzigen Punkt.", "Error");
                return false;
            }

            using (FileStream fileStream = new FileStream(filename, FileMode.Create))
            {
                GpxWriter gpxWriter = new GpxWriter(fileStream);
                trackViewModel.Track.Name = trackViewModel.Name;
                trackViewModel.Track.HashTags = trackViewModel.HashTags;
                // An empty description leaves the Track's existing description in place, whereas
                // the other overload always overwrites it.
                if (!string.IsNullOrEmpty(trackViewModel.Description))
                {
                    trackViewModel.Track.Description = trackViewModel.Description;
                }
                // The colour comes from the first child only. With no children, or an empty list,
                // it is null.
                trackViewModel.Track.DisplayColorHex = trackViewModel.TrackViewModels?.FirstOrDefault()?.GetDisplayColorHex();
                gpxWriter.WriteTrack(trackViewModel.Track);
                gpxWriter.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Export track to GPX. The filename must be a full path to a non existing directory.
        /// </summary>
        /// <param name="trackViewModel"></param>
        /// <param name="filename"></param>
        public static string ExportTrack(TrackViewModel trackViewModel, string filename)
        {
            // Same contract as the CurrentTrackViewModel overload: it returns the written path or
            // null, and a failed core export is reported rather than shown in a message box.
            string result = null;

            try
            {
                filename = FileHelper.GetUniqueFilename(filename);
                if (string.IsNullOrEmpty(filename))
                {
                    throw new Exception(string.Format("{0}", DorsaTia.Properties.Resources.Text_FailedToCreateGpxFile));
                }

                if (!ExportTrackCore(trackViewModel, filename))
                {
                    // die Ursache steht schon im Log, bekannt wird die Datei - unter ihrem lesbaren Namen
                    string name = trackViewModel?.Name;
                    // Falls back from Name to the source file name, then to "?". A null model
                    // gives Path.GetFileName(null), which is null, so the notice reads "?".
                    if (string.IsNullOrEmpty(name))
                    {
                        name = Path.GetFileName(trackViewModel?.GpxSourceFilePath);
                    }
                    MainViewModel.Current?.ReportFailedHydration(string.IsNullOrEmpty(name) ? "?" : name);
                    return null;
                }
                result = filename;
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message,
                                     DorsaTia.Properties.Resources.Text_Error,
                                     MessageBoxButton.OK,
                                     MessageBoxImage.Error);
            }
            return result;
        }

        /// <summary>
        /// Merkt sich die exportierte Datei als Quelldatei der Route. Eine Huelle (nur der Kopf ist geladen)
        /// behaelt ihre bisherige Quelldatei.
        /// </summary>
        internal static void RememberExportTarget(RouteViewModel routeViewModel, string filename)
        {
            // A null route or an empty name changes nothing.
            if (routeViewModel == null || string.IsNullOrEmpty(filename))
            {
                return;
            }

            // A route with only its header loaded keeps its old source path. The refusal is logged
            // and the method returns.
            if (routeViewModel.IsHeaderOnly)
            {
                System.Diagnostics.Trace.WriteLine("GpxHelper.RememberExportTarget: '" + routeViewModel.Name + "' behaelt ihre Quelldatei - eine Huelle darf ihren Rueckweg nicht verlieren: " + routeViewModel.GpxSourceFilePath, "Error");
                return;
            }

            routeViewModel.GpxSourceFilePath = filename;
        }

        /// <summary>
        /// Export route to ITN. The filename must be a full path to a non existing directory.
        /// </summary>
        /// <param name="routeViewModel"></param>
        /// <param name="filename">Zieldatei; die Erweiterung wird durch .itn ersetzt.</param>
        public static string ExportITN(RouteViewModel routeViewModel, string filename, bool isAppendPOINameToRoutePointsEnabled)
        {
            try
            {
                // The extension is replaced, so "route.gpx" becomes "route.itn" in the same
                // directory, and the name is then made unique.
                string directoryName = Path.GetDirectoryName(filename);
                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filename);
                string fileNameWithExtension = Path.Combine(directoryName, fileNameWithoutExtension + ".itn");

                if (routeViewModel == null || !routeViewModel.EnsureHydrated())
                {
                    // die ITN-Erzeugung arbeitet auf den geladenen RoutePoints - steht die Quelldatei nicht
                    // bereit, hiesse das eine ITN OHNE Punkte schreiben.
                    System.Diagnostics.Trace.WriteLine("GpxHelper.ExportITN: '" + routeViewModel?.Name + "' wurde NICHT geschrieben - die Quelldatei liess sich nicht nachladen: " + routeViewModel?.GpxSourceFilePath, "Error");
                    return null;
                }

                // The unique name is chosen before the lines are built, but no file is created
                // when the lines turn out empty.
                string fileName = FileHelper.GetUniqueFilename(fileNameWithExtension);

                List<string> itnList = routeViewModel.GetITNs(isAppendPOINameToRoutePointsEnabled);

                if (itnList == null || itnList.Count == 0)
                {
                    System.Diagnostics.Trace.WriteLine("GpxHelper.ExportITN: '" + routeViewModel.Name + "' ergab keine einzige Zeile - es wird keine Datei angelegt.", "Error");
                    return null;
                }
                // Written as UTF-8 with a byte order mark, the same way as the ITN uploaded to a
                // device.
                File.WriteAllLines(fileName, itnList, encoding: UTF8Encoding.UTF8);
                return fileName;
            }
            catch (Exception ex)
            {
                // Failures here only go to the trace log and return null. No message box is shown,
                // unlike the track and route export wrappers.
                System.Diagnostics.Trace.WriteLine(string.Format("GpxHelper.ExportITN failed: {0}", ex), "Error");
            }
            return null;
        }

        /// <summary>
        /// Fasst den Kopf der Route als Kommentar zusammen: Schluessel=Wert-Paare, getrennt durch <c>|</c>.
        /// </summary>
        internal static string BaueRoutenKommentar(RouteViewModel routeViewModel)
        {
            // The caller must pass a non-null route. Unset Start or End times give empty fields,
            // as in "Start=|End=". Distance is formatted by GpxNumber.ToGpxString, and the unit is
            // the current RoutingUnit setting, not a value stored with the route.
            return "Name=" + routeViewModel.Name
                + "|Start=" + AlsIso8601(routeViewModel.Start)
                + "|End=" + AlsIso8601(routeViewModel.End)
                + "|Duration=" + routeViewModel.Duration.ToString()
                + "|DurationWithTraffic=" + routeViewModel.DurationWithTraffic.ToString()
                + "|Distance=" + DorsaTia.Core.Gpx.GpxNumber.ToGpxString(routeViewModel.Distance)
                + "|DistanceUnit=" + DorsaTia.Properties.Settings.Default.RoutingUnit
                + "|TimeType=" + routeViewModel.TimeType.ToString();
        }

        /// <summary>
        /// Ein nicht gesetzter Zeitpunkt als Leerfeld - nie als "0001-01-01", das ein Lesender als echten
        /// Zeitpunkt nehmen und rechnen wuerde.
        /// </summary>
        private static string AlsIso8601(DateTime? zeitpunkt)
        {
            // Invariant culture keeps digits and separators independent of the user's locale. The
            // format has no time zone or offset part.
            return zeitpunkt == null ? string.Empty : zeitpunkt.Value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Export route to GPX, address text embedded in waypoints. The filename must be a full path to a non
        /// existing directory.
        /// </summary>
        /// <param name="routeViewModel"></param>
        /// <param name="filename"></param>
        /// <returns>Exportierter Routendateipfad.</returns>
        public static async Task<string> ExportRouteAsync(RouteViewModel routeViewModel, string filename, bool isEmbedPOIsIntoRouteEnabled, bool isAppendPOINameToRoutePointsEnabled, ExportRouteFormatEnum? exportRouteOption = null, bool isExportSubPointsEnabled = false)
        {
            // Passes on whatever ExportRouteCoreAsync returns, including a null exportRouteOption.
            // A name that cannot be made unique, or any exception during export, shows a message
            // box and returns null.
            string result = null;
            try
            {
                // The name may change here so an existing file is not overwritten. The caller must
                // use the returned path, not the one it passed in.
                filename = FileHelper.GetUniqueFilename(filename);
                if (string.IsNullOrEmpty(filename))
                {
                    throw new Exception(string.Format("{0}", DorsaTia.Properties.Resources.Text_FailedToCreateGpxFile));
                }
                result = await ExportRouteCoreAsync(routeViewModel, filename, isEmbedPOIsIntoRouteEnabled, isAppendPOINameToRoutePointsEnabled, exportRouteOption, isExportSubPointsEnabled: isExportSubPointsEnabled);
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message,
                                     DorsaTia.Properties.Resources.Text_Error,
                                     MessageBoxButton.OK,
                                     MessageBoxImage.Error);
            }
            return result;
        }
    }
}
