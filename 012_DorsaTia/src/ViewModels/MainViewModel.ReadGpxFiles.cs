/*
 * Brings GPX tracks, routes and GPI point files from a USB device or from local paths into the
 * main view model's Tracks, Routes and point lists. The USB paths pick and connect a device, check
 * the configured folder, copy each matching file into the cache directory with a blocking,
 * retrying download, and then pass the local copies to the readers. The GPX path can also copy PNG
 * screenshots before it disconnects. Each USB import closes its progress dialog in a finally
 * block, so early returns and exceptions close it too. Embedded waypoints reported by message are
 * collected in a lazily created list.
 */
using GalaSoft.MvvmLight.Messaging;
using DorsaTia.Core.Gpx;
using Microsoft.Maps.MapControl.WPF;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using DorsaTia.Contracts;
using DorsaTia.CustomControls;
using DorsaTia.DataModel;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// This is the main ViewModel
    /// </summary>
    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {
        /// <summary>
        /// Chooses the device in a fixed order. It first takes a device whose Description equals
        /// the SupportedDevice setting. If none matches and the setting is the one manufacturer
        /// value tested below, it takes the first device from that manufacturer. Otherwise it falls
        /// back to DeviceManager's current device, and it stops quietly if there is still none.
        /// </summary>
        private async Task TryImportGpxViaUsbAsync()
        {
            try
            {
                USBDeviceViewModel device = DeviceManager.Current.Devices.FirstOrDefault(d => d.Description == Settings.Default.SupportedDevice);
                if (device == null)
                {
                    // This fallback runs only when the setting equals this exact string; any other
                    // value goes straight to the current-device lookup.
                    if (Settings.Default.SupportedDevice == "Garmin")
                    {
                        device = DeviceManager.Current.Devices.FirstOrDefault(d => d.Manufacturer=="Garmin");
                    }
                    if (device == null)
                    {
                        var device1 = await DeviceManager.Current.TryGetCurrentDeviceAsync();
                        device = device1;
                    }

                    if (device == null)
                    {
                        return;
                    }
                }


                // Start connection
                await DeviceManager.Current.ConnectDeviceAsync(device);
                // The result of ConnectDeviceAsync is not used; only IsConnected decides whether
                // to go on.
                if (!device.IsConnected)
                {
                    return;
                }


                // The progress dialog is not open yet at this point, but the finally block still
                // calls Close on this return path.
                if (string.IsNullOrEmpty(Settings.Default.SupportedDeviceGPXFolder))
                {
                    MessageBoxEx.Show("No GPX import path configured. Please check the application settings.", Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                var localFiles = new List<string>();
                // Errors from the directory check are traced and rethrown, so they leave the
                // method once the finally block has closed the progress dialog.
                try
                {
                    if (!device.DirectoryExists(Settings.Default.SupportedDeviceGPXFolder))
                    {
                        MessageBoxEx.Show($"The directory '{Settings.Default.SupportedDeviceGPXFolder}' does not exist on the device '{device.Model}'", Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                }
                catch (COMException ex)
                {
                    Trace.WriteLine($"An COMException was raisedin TryImportGpxViaUsbAsync: {ex}", "Error");
                    throw;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"An USB communication error occured in TryImportGpxViaUsbAsync {ex}", "Error");
                    throw;
                }

                // The search is recursive, so files in subfolders are included. The list is
                // materialized so its Count can be the progress maximum.
                var gpxFiles = device.GetDirectoryInfo(Settings.Default.SupportedDeviceGPXFolder).EnumerateFiles("*.gpx", SearchOption.AllDirectories).ToList();
                ProgressInfoManager.Current.Open(Parent, 0, gpxFiles.Count, 0, Properties.Resources.Progress_ImportStarted, true, nameof(TryImportGpxViaUsbAsync));
                foreach (var file in gpxFiles)
                {
                    // Only the file name is kept, so every download lands directly in the cache
                    // folder. A stale copy with that name is deleted first so the download writes
                    // a fresh file.
                    var localFile = Path.Combine(CachedFileHelper.GetCachePath(), Path.GetFileName(file.Name));
                    if (File.Exists(localFile))
                    {
                        File.Delete(localFile);
                    }
                    ProgressInfoManager.Current.ReportProgress($"{Properties.Resources.Progress_DownloadingFile} {Path.GetFileName(localFile)}", nameof(TryImportGpxViaUsbAsync));
                    // The download runs on a pool task, and Wait blocks this thread until the task
                    // ends, so files are fetched one at a time. There are at most five attempts:
                    // after each failure retry drops by one, and the loop ends when it reaches 0
                    // after the fifth failure.
                    Task.Run(async () =>
                    {
                        int retry = 5;
                        for (;;)
                        {
                            try
                            {
                                if (!device.IsConnected)
                                {
                                    await DeviceManager.Current.ConnectDeviceAsync(device);
                                }

                                if (device.IsConnected)
                                {
                                    device.DownloadFile(file.FullName, localFile);
                                }

                                // The loop also ends here when the device is still disconnected;
                                // in that case this attempt does not download and does not use up
                                // a retry.
                                break;
                            }
                            catch (MediaDevices.NotConnectedException ex)
                            {
                                Trace.WriteLine($"MainViewModel.TryImportGpxViaUsbAsync not connected: {ex}", "Warning");
                                await DeviceManager.Current.ConnectDeviceAsync(device);
                                // A lost connection waits 100 ms before the next attempt. Any
                                // other error waits 2000 ms and reconnects only if the device
                                // reports it is disconnected.
                                Thread.Sleep(100);
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine($"MainViewModel.TryImportGpxViaUsbAsync failed: {ex}", "Warning");
                                Thread.Sleep(2000);
                                if (!device.IsConnected)
                                {
                                    await DeviceManager.Current.ConnectDeviceAsync(device);
                                }
                            }
                            if (--retry <= 0)
                            {
                                break;
                            }
                        }
                    }).Wait();
                    // The path is added whatever the outcome of the retry loop, so the reader
                    // receives every enumerated file name.
                    localFiles.Add(localFile);
                }
                // The stored SelectedImportPeriod integer is cast to the enum, which limits how
                // many of the newest tracks are merged.
                await ReadGpxFilesSplittedAndAddToUIAsync(localFiles, (ImportPeriodEnum)Settings.Default.SelectedImportPeriod);
                if (Settings.Default.IsImportUSBScreenshotsEnabled)
                {
                    // The screenshots are fetched completely before the disconnect below.
                    await DownLoadScreenshots(device);
                }
                // The disconnect comes after the screenshot step because DownLoadScreenshots uses
                // the same connection.
                DeviceManager.Current.TryDisconnectDevice( device);
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(TryImportGpxViaUsbAsync));
            }
        }

        /// <summary>
        /// Works like the GPX import but for .gpi files. The device match trims Description and has
        /// no fallback device. A missing folder setting is only traced, with no message box. The
        /// device is disconnected before reading because the readers work on the cached copies.
        /// </summary>
        private async Task TryImportPOIsViaUsbAsync()
        {
            try
            {
                USBDeviceViewModel device = DeviceManager.Current.Devices.FirstOrDefault(d => d.Description.Trim() == Settings.Default.SupportedDevice);
                if (device == null)
                {
                    return;
                }

                // Start connection
                await DeviceManager.Current.ConnectDeviceAsync(device);
                if (!device.IsConnected)
                {
                    return;
                }

                if (string.IsNullOrEmpty(Settings.Default.SupportedDevicePOIFolder))
                {
                    Trace.WriteLine("No POI import path configured. Please check the application settings.", "Warning");
                    return;
                }

                var localFiles = new List<string>();

                if (!device.DirectoryExists(Settings.Default.SupportedDevicePOIFolder))
                {
                    MessageBoxEx.Show($"The directory '{Settings.Default.SupportedDevicePOIFolder}' does not exist on the device '{device.Model}'", Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                var gpxFiles = device.GetDirectoryInfo(Settings.Default.SupportedDevicePOIFolder).EnumerateFiles("*.gpi", SearchOption.AllDirectories).ToList();
                ProgressInfoManager.Current.Open(Parent, 0, gpxFiles.Count, 0, Properties.Resources.Progress_ImportStarted, true, nameof(TryImportPOIsViaUsbAsync));
                foreach (var file in gpxFiles)
                {
                    var localFile = Path.Combine(CachedFileHelper.GetCachePath(), Path.GetFileName(file.Name));
                    if (File.Exists(localFile))
                    {
                        File.Delete(localFile);
                    }
                    ProgressInfoManager.Current.ReportProgress($"{Properties.Resources.Progress_DownloadingFile} {Path.GetFileName(localFile)}", nameof(TryImportPOIsViaUsbAsync));
                    Task.Run(async () =>
                    {
                        int retry = 5;
                        for (; ; )
                        {
                            try
                            {
                                if (!device.IsConnected)
                                {
                                    await DeviceManager.Current.ConnectDeviceAsync(device);
                                }

                                if (device.IsConnected)
                                {
                                    device.DownloadFile(file.FullName, localFile);
                                }

                                break;
                            }
                            catch (MediaDevices.NotConnectedException)
                            {
                                // These sleeps surround the reconnect. Failures in this loop are
                                // not traced.
                                Thread.Sleep(100);
                                await DeviceManager.Current.ConnectDeviceAsync(device);
                                Thread.Sleep(100);
                            }
                            catch (Exception)
                            {
                                Thread.Sleep(2000);
                                if (!device.IsConnected)
                                {
                                    await DeviceManager.Current.ConnectDeviceAsync(device);
                                }
                            }
                            if (--retry <= 0)
                            {
                                break;
                            }
                        }
                    }).Wait();
                    localFiles.Add(localFile);
                }
                DeviceManager.Current.TryDisconnectDevice(device);
                await ReadGPIFilesAndAddToUIAsync(localFiles);
            }
            finally
            {
                ProgressInfoManager.Current.Close(false, nameof(TryImportPOIsViaUsbAsync));
            }
        }

        /// <summary>
        /// Reads the files into fresh collections, using the USB type switches from the settings.
        /// It then merges into Tracks and Routes only the items that do not match an existing entry
        /// through EqualsTrack or EqualsRoute, so repeated imports add no duplicates.
        /// </summary>
        private async Task ReadGpxFilesSplittedAndAddToUIAsync(List<string> localFiles, ImportPeriodEnum? importPeriod = null)
        {
            var downloadedTracks = new ObservableCollection<TrackViewModel>();
            var downloadedRoutes = new ObservableCollection<RouteViewModel>();

            await GpxHelper.ReadGpxFilesSplittedAsync(localFiles.ToArray(), downloadedTracks, downloadedRoutes, GpxDataTypeEnum.Undefined, Settings.Default.IsImportUSBTracksEnabled, Settings.Default.IsImportUSBRoutesEnabled, Settings.Default.IsImportUSBPOIsEnabled);

            if (Settings.Default.IsImportUSBTracksEnabled)
            {
                // The enum's numeric value is used as a count. For example, a value of 5 keeps the
                // five tracks with the latest Date. A null or All value merges every downloaded
                // track.
                if (importPeriod != null && importPeriod != ImportPeriodEnum.All)
                {
                    foreach (var track in downloadedTracks.OrderByDescending(t => t.Date).Take((int)importPeriod))
                    {
                        if (!this.Tracks.Any(t => t.EqualsTrack(track)))
                        {
                            await AddTrackToTracks(track);
                        }
                    }
                }
                else
                {
                    foreach (var track in downloadedTracks)
                    {
                        if (!this.Tracks.Any(t => t.EqualsTrack(track)))
                        {
                            await AddTrackToTracks(track);
                        }
                    }
                }
                // The list is re-sorted once after the merge, using the current sort field and
                // direction.
                UpdateTrackSorting(SelectedTrackSorting, IsTrackSortOrderAscending);
            }

            if (Settings.Default.IsImportUSBRoutesEnabled)
            {
                foreach (var route in downloadedRoutes)
                {
                    if (!this.Routes.Any(r => r.EqualsRoute(route)))
                    {
                        AddRouteToRoutes(route);
                    }
                }
                // Routes are not filtered by period; every new route is merged before this
                // re-sort.
                UpdateRouteSorting(SelectedRouteSorting, IsRouteSortOrderAscending);
            }
        }

        /// <summary>
        /// Returns at once for a null or empty list. The import procedure is chosen once for all
        /// files. Each file is parsed on a pool thread, and ConfigureAwait(true) resumes on the
        /// caller's context for progress reports and messages. Any exception is traced and stops
        /// the files that remain.
        /// </summary>
        private async Task ReadGPIFilesAndAddToUIAsync(List<string> filenamesGPI)
        {
            try
            {
                if (filenamesGPI == null || filenamesGPI.Count == 0)
                {
                    return;
                }

                POIImportProcedureEnum verfahren = POIImportProcedure.GetUsableProcedure();
                Trace.WriteLine($"ReadGPIFilesAndAddToUI: {filenamesGPI.Count} Datei(en), Verfahren: {verfahren}", "Info");

                foreach (var filenameGPI in filenamesGPI)
                {
                    ProgressInfoManager.Current.ReportProgress($"{Properties.Resources.Progress_ImportOf} {Path.GetFileName(filenameGPI)}", nameof(ReadGPIFilesAndAddToUIAsync));
                    var pois = await Task.Run(() => ReadPOIsFromGPIFileCore(filenameGPI, verfahren))
                                         .ConfigureAwait(true);

                    // A null result means the file could not be read, and that file is skipped.
                    if (pois == null) continue;

                    // POIs in DB speichern (Duplikate vermeiden); DB-/UI-Aufnahme via Message.
                    foreach (var poi in pois)
                    {
                        // Points without a location are skipped because the duplicate check and
                        // storage need coordinates.
                        if (poi?.Location == null) continue;        // ohne Ort nicht speicherbar
                        // A point counts as a duplicate only when Name matches and both
                        // coordinates are exactly equal to a stored point's coordinates.
                        bool existiert = DB.POIs.Any(p => p.Name == poi.Name && p.Latitude == poi.Location.Latitude && p.Longitude == poi.Location.Longitude);
                        if (!existiert)
                        {
                            // The point is not added here. The message's receiver stores it in the
                            // database and adds it to the list.
                            Messenger.Default.Send(new AddPOIToPOIsMessage(poi, AddPOIAction.AddToDatabaseAndPOIList));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ReadGPIFilesAndAddToUI failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Liest die POIs einer GPI-Datei je nach gewaehltem Verfahren. Bei GPSBabel wird die
        /// Datei zuerst in eine .gpx im Cache-Verzeichnis umgewandelt und diese gelesen.
        /// Liefert null bei einem Fehler.
        /// </summary>
        private static List<PoiViewModel> ReadPOIsFromGPIFileCore(string filenameGPI, POIImportProcedureEnum verfahren)
        {
            try
            {
                // The conversion writes a .gpx named after the input into the cache folder, and
                // the reader then parses that file. If no output file exists afterwards, the
                // method returns null.
                if (verfahren == POIImportProcedureEnum.GPSBabel)
                {
                    string gpxfile = Path.Combine(CachedFileHelper.GetCachePath(), Path.GetFileNameWithoutExtension(filenameGPI) + ".gpx");
                    POIHelper.TryConvertGPIToGPX(filenameGPI, gpxfile);
                    if (!File.Exists(gpxfile))
                    {
                        Trace.WriteLine($"ReadPOIsFromGPIFileCore: GPSBabel lieferte fuer '{filenameGPI}' keine GPX-Datei. Ist GPSBabel eingerichtet, und ist die Datei unverschleiert?", "Warning");
                        return null;
                    }
                    return GpxHelper.ReadPOIsFromGpxFile(gpxfile);
                }
                return POIHelper.ReadPOIsFromGPIFile(filenameGPI);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"ReadPOIsFromGPIFileCore failed for '{filenameGPI}': {ex}", "Error");
                return null;
            }
        }

        /// <summary>
        /// Runs only when a screenshot folder is configured, and it reconnects first, stopping if
        /// that fails. Each PNG found recursively is copied into the target folder unless a file
        /// with that name is already there, so repeated imports skip known screenshots. A failed
        /// copy is traced and the loop goes on; an error in enumeration or setup ends the method.
        /// </summary>
        private async Task DownLoadScreenshots(USBDeviceViewModel device)
        {
            try
            {
                if (!string.IsNullOrEmpty(Settings.Default.SupportedScreenShotFolder))
                {
                    if (!await DeviceManager.Current.ConnectDeviceAsync(device))
                    {
                        return;
                    }
                    foreach (var screenshot in device.EnumerateFiles(Settings.Default.SupportedScreenShotFolder, "*.png", SearchOption.AllDirectories).ToList())
                    {
                        // The progress report is sent to the Parent window's dispatcher, because
                        // this method may be running on a thread other than the UI thread.
                        Parent.Dispatcher.Invoke(() =>
                       {
                           ProgressInfoManager.Current.ReportProgress($"{Properties.Resources.Progress_ImportOf} {Path.GetFileName(screenshot)}", nameof(DownLoadScreenshots));
                       });
                        string picturesFolder = KnownFolders.GetPath(KnownFolder.Pictures);
                        // Everything below is skipped when the Pictures known folder cannot be
                        // resolved or does not exist.
                        if (!string.IsNullOrEmpty(picturesFolder) && Directory.Exists(picturesFolder))
                        {
                            if (!Directory.Exists(Settings.Default.ScreenshotImportTargetFolder))
                            {
                                // A configured target that does not exist is replaced by a fixed
                                // subfolder under Pictures, and the new value is saved at once.
                                Settings.Default.ScreenshotImportTargetFolder =  Path.Combine(picturesFolder, "Dorsatia\\Screenshots");
                                Settings.Default.Save();
                            }
                            if (!Directory.Exists(Settings.Default.ScreenshotImportTargetFolder))
                            {
                                Directory.CreateDirectory(Settings.Default.ScreenshotImportTargetFolder);
                            }

                            // The copy runs on a pool task, and Wait blocks until it finishes, so
                            // screenshots are copied one after another.
                            Task.Run(() =>
                            {
                                try
                                {
                                    string dest = Path.Combine(Settings.Default.ScreenshotImportTargetFolder, Path.GetFileName(screenshot));
                                    if (!File.Exists(dest))
                                    {
                                        device.DownloadFile(screenshot, dest);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Trace.WriteLine($"device.DownloadFile failed: {screenshot} {ex}", "Error");
                                }
                            }).Wait();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"DownLoadScreenshots failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// Initializes the map, reads the files with the lists cleared first, and then selects the
        /// first track and builds CurrentTrackViewModel from all loaded tracks. Any exception is
        /// shown to the user in a message box, not rethrown.
        /// </summary>
        private async Task ReadGpxFilesAsync(string[] filenames, GpxDataTypeEnum gpxDataTypeEnum)
        {
            try
            {
                await InitMap(true);

                await ReadGpxFilesCoreAsync(filenames, gpxDataTypeEnum);

                if (Tracks?.Count > 0)
                {
                    var t = Tracks.First();
                    t.IsSelected = true;
                    CurrentTrack = new CurrentTrackViewModel(Tracks.ToList());
                }
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// The whole read runs through the UI dispatcher because it changes the bound Tracks and
        /// Routes collections. clearTrackList defaults to true, which replaces the current content.
        /// </summary>
        private async Task ReadGpxFilesCoreAsync(string[] filenames,GpxDataTypeEnum gpxDataTypeEnum, bool clearTrackList = true)
        {
            if (filenames == null  || filenames.Length == 0)
            {
                return;
            }

            // The work is posted to the dispatcher from a task; the outer await finishes when
            // the async lambda's own awaits have finished.
            await Task.Factory.StartNew(new Func<Task>(async () =>
            {
                await Parent.Dispatcher.InvokeAsync(async () =>
                {
                    try
                    {
                        IsSharingActive = false;

                        if (clearTrackList)
                        {
                            Tracks.Clear();
                            Routes.Clear();
                        }

                        // Only names ending in .gpx, in any letter case, are counted for the
                        // progress maximum.
                        int count = filenames.Where(f => f.EndsWith(".gpx", StringComparison.InvariantCultureIgnoreCase)).Count();
                        ProgressInfoManager.Current.Open(Parent, 0, count, 0, Properties.Resources.Progress_ReadingGPXFile, true, nameof(ReadGpxFilesCoreAsync));

                        // GetCreators returns pairs keyed by file name, with the file's creator
                        // string as the value. The creator decides which reader each file goes
                        // through.
                        var creators = GpxHelper.GetCreators(filenames);
                        var bmwFileNames = from c in creators where c.Value.StartsWith(BMW_Navigator) || c.Value.StartsWith(BMW_Connected) select c;



                        // Files whose creator starts with either navigator constant go through the
                        // split reader with tracks, routes and points all enabled.
                        await GpxHelper.ReadGpxFilesSplittedAsync(bmwFileNames.Select(c => c.Key).ToArray(), Tracks, Routes, gpxDataTypeEnum , true, true , true);
                        var otherFileNames = from c in creators where !c.Value.StartsWith(BMW_Navigator) && !c.Value.StartsWith(BMW_Connected) select c;

                        // All other files go through the plain reader.
                        await GpxHelper.ReadGpxFilesAsync(otherFileNames.Select(c => c.Key).ToArray(), Tracks, Routes, gpxDataTypeEnum, null);

                        // A first track is selected only when no earlier track selection was
                        // saved.
                        if (string.IsNullOrEmpty(Settings.Default.LastSelectedGpxTracks))
                        {
                            var track = Tracks.FirstOrDefault();
                            if (track != null )
                            {
                                track.IsSelected = true;
                            }
                        }
                    }
                    finally
                    {
                        ProgressInfoManager.Current.Close(false, nameof(ReadGpxFilesCoreAsync));
                    }
                }).Task.Unwrap();
            })).Unwrap();
        }

        /// <summary>
        /// async void, so callers cannot await completion or catch its exceptions.
        /// </summary>
        private async void ReadAdditionalTrack(string filename)
        {
            await ReadAdditionalGpxFilesCoreAsync(new string[] { filename }, GpxDataTypeEnum.Track);
        }

        /// <summary>
        /// Same as ReadAdditionalTrack, but the single file is read as a route.
        /// </summary>
        private async void ReadAdditionalRoute(string filename)
        {
            await ReadAdditionalGpxFilesCoreAsync(new string[] { filename }, GpxDataTypeEnum.Route);
        }

        /// <summary>
        /// List of transient embedded waypoints found during import, paired with the WaypointGUID of the point.
        /// </summary>
        public List<Tuple<string, GpxWayPoint>> TransientWayPointList
        {
            get
            {
                // The list is created on the first access, so callers never receive null.
                if (transientWayPointList == null)
                {
                    transientWayPointList = new List<Tuple<string, GpxWayPoint>>();
                }
                return transientWayPointList;
            }
        }

        /// <summary>
        /// Each message appends one GUID and waypoint pair. No duplicate check is made, so the same
        /// GUID sent twice gives two entries.
        /// </summary>
        private void OnEmbeddedWayPointsFound(EmbeddedWayPointsFoundMessage message)
        {
            TransientWayPointList.Add(new Tuple<string, GpxWayPoint>(message.GUID,message.WayPoint));
        }
    }
}
