/*
 * Lists the files on a connected media device and lets the user delete them, copy them out to
 * view, or import them. One constructor looks up the device named by the SupportedDevice setting
 * and lists the gpx folder below its memory card. The other two take a device and a folder and
 * list that folder instead, and IsMemoryCardExplorer records which mode was used. Each device
 * action connects through DeviceManager when the device is not connected, shows a wait cursor
 * while it works, and logs failures through Trace rather than rethrowing. The observable Files
 * collection is the shared state: refreshes clear and refill it, and deletions remove entries from
 * it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MediaDevices;
using DorsaTia.CustomControls;
using DorsaTia.Commands;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Models;
using DorsaTia.Properties;

namespace DorsaTia.ViewModels
{
    public class USBFileExplorerViewModel : ViewModelBase
    {
        private ObservableCollection<MediaFileInfo> files;
        private MediaFileInfo selectedFile;
        private ICommand deleteAllFilesCommand;
        private ICommand refreshFileListCommand;
        private ICommand viewFileCommand;
        private ICommand importFileCommand;
        private ICommand deleteFileCommand;

        /// <summary>
        /// Supplies the owner window for message boxes and the Tracks and Routes collections that
        /// imported files are added to.
        /// </summary>
        private MainViewModel MainViewModel { get; }

        /// <summary>
        /// Stays null when the memory-card constructor finds no matching device; every refresh and
        /// command checks for null and then does no device work.
        /// </summary>
        private USBDeviceViewModel Device { get; set; }

        private bool isMemoryCardExplorer = true;

        public USBFileExplorerViewModel(MainViewModel mainViewModel)
        {
            MainViewModel = mainViewModel;
            IsMemoryCardExplorer = true;
            if (MainViewModel.Current.IsDeviceConnected)
            {
                // A device matches when its Description equals the SupportedDevice setting and its
                // Manufacturer equals the fixed literal, or when its FriendlyName alone equals
                // that setting; the first match wins.
                Device = DeviceManager.Current.Devices.FirstOrDefault(d => (d.Description == Settings.Default.SupportedDevice && d.Manufacturer == "Garmin") || d.FriendlyName == Settings.Default.SupportedDevice);
                if (Device == null)
                {
                    MessageBoxEx.Show(MainViewModel.Parent, Resources.Error_FailedToConnectToTheUSBDevice, new object[] { Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error });
                }
            }

            // Runs even when no device was found, in which case it just empties the list. The call
            // is not awaited, because the method is async void, so the constructor returns before
            // the list is filled and any error inside it is only logged.
            RefreshMemoryCardFileList();
        }

        /// <summary>
        /// Folder mode for a folder picked from a tree item; that item's FullName is the device
        /// path that gets listed.
        /// </summary>
        public USBFileExplorerViewModel(MainViewModel mainViewModel, USBDeviceViewModel device, TreeViewItemViewModel selectedFolder)
        {
            MainViewModel = mainViewModel;
            Device = device;
            IsMemoryCardExplorer = false;
            RefreshDeviceFolderFileList(selectedFolder);
        }

        /// <summary>
        /// Folder mode from a plain device path; unlike the tree-item overload, a failure here is
        /// also shown to the user.
        /// </summary>
        public USBFileExplorerViewModel(MainViewModel mainViewModel, USBDeviceViewModel device, string selectedFolder)
        {
            MainViewModel = mainViewModel;
            Device = device;
            IsMemoryCardExplorer = false;
            RefreshDeviceFolderFileList(device, selectedFolder);
        }

        public bool IsMemoryCardExplorer
        {
            get { return isMemoryCardExplorer; }
            set { SetProperty(ref isMemoryCardExplorer, value, "IsMemoryCardExplorer"); }
        }
        /// <summary>
        /// Created on first access and never replaced, so bindings keep holding the same collection
        /// while refreshes clear and refill it.
        /// </summary>
        public ObservableCollection<MediaFileInfo> Files
        {
            get 
            {
                if (files == null)
                {
                    files = new ObservableCollection<MediaFileInfo>();
                }
                return files; 
            }
        }

        public MediaFileInfo SelectedFile
        {
            get { return selectedFile; }
            set { SetProperty(ref selectedFile, value, "SelectedFile"); }
        }

        /// <summary>
        /// Walks three levels down from the device root: a folder named exactly Memory Card, then a
        /// child matching the next fixed name with case ignored, then a child named gpx with case
        /// ignored. If any level is missing, the list is left empty and no error is raised.
        /// </summary>
        private async void RefreshMemoryCardFileList()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                // Cleared before the device check, so a missing or unreachable device leaves an
                // empty list instead of stale entries.
                Files.Clear();
                if (Device != null)
                {
                    // Connection is tried once. If the device still reports not connected
                    // afterwards, the list simply stays empty.
                    if (!Device.IsConnected)
                    {
                        await DeviceManager.Current.ConnectDeviceAsync(Device);
                    }

                    if (Device.IsConnected)
                    {
                        var memoryCard = Device.GetRootDirectory().EnumerateDirectories().FirstOrDefault(d => d.Name.Equals("Memory Card"));
                        if (memoryCard != null)
                        {
                            var garminDevice = memoryCard.EnumerateDirectories().FirstOrDefault(d => d.Name.Equals("garmin", StringComparison.InvariantCultureIgnoreCase));
                            if (garminDevice != null)
                            {
                                var gpxFolder = garminDevice.EnumerateDirectories().FirstOrDefault(d => d.Name.Equals("gpx", StringComparison.InvariantCultureIgnoreCase));
                                if (gpxFolder != null)
                                {
                                    var entries = gpxFolder.EnumerateFiles();
                                    // ToList reads the whole directory listing before any item is
                                    // added to the bound collection.
                                    foreach (var file in entries.ToList())
                                    {
                                        Files.Add(file);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("USBFileExplorerViewModel.RefreshMemoryCardFileList failed: {0}", e), "Error");
            }
            finally
            {
                // Runs on every exit path, exceptions included, so the wait cursor cannot be left
                // showing.
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private async void RefreshDeviceFolderFileList(TreeViewItemViewModel selectedFolder)
        {
            try
            {
                // Returning here still passes through the finally block, which sets the cursor to
                // Arrow even though it was never changed to Wait.
                if (Device == null || selectedFolder == null)
                {
                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;

                Files.Clear();
                if (Device != null)
                {
                    // Connects without the IsConnected check that the other methods make first.
                    await DeviceManager.Current.ConnectDeviceAsync(Device);
                    if (Device.IsConnected)
                    {
                        // A null result for the path leaves the list empty.
                        var folder = Device.GetDirectoryInfo(selectedFolder.FullName);
                        if(folder!=null)
                        {
                            var entries = folder.EnumerateFiles();
                            foreach (var file in entries)
                            {
                                Files.Add(file);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("USBFileExplorerViewModel.RefreshDeviceFolderFileList failed: {0}", e), "Error");
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        private async void RefreshDeviceFolderFileList(USBDeviceViewModel device, string selectedFolder)
        {
            try
            {
                if (device == null || selectedFolder == null)
                {
                    return;
                }

                Mouse.OverrideCursor = Cursors.Wait;

                Files.Clear();
                if (device != null)
                {
                    await DeviceManager.Current.ConnectDeviceAsync(device);
                    if (device.IsConnected)
                    {
                        var folder = device.GetDirectoryInfo(selectedFolder);
                        if (folder != null)
                        {
                            var entries = folder.EnumerateFiles();
                            foreach (var file in entries)
                            {
                                Files.Add(file);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("USBFileExplorerViewModel.RefreshDeviceFolderFileList failed: {0}", e), "Error");
                // Besides logging, shows the error to the user, with the exception message
                // appended after a blank line.
                MessageBoxEx.Show(Resources.Error_ReadFolderStructure + "\n\n" + e.Message, new object[] { Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error });
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }
        /// <summary>
        /// Enabled only while Files has at least one entry.
        /// </summary>
        public ICommand DeleteAllFilesCommand
        {
                get
                {
                    return deleteAllFilesCommand
                       ?? (deleteAllFilesCommand = new CommandHandler(() => ExecuteDeleteAllFilesCommand(), () => { return Files.Any(); }));
                }
        }
        /// <summary>
        /// Asks for confirmation only once the device is connected. Answering No leaves both the
        /// device and the list untouched.
        /// </summary>
        private async void ExecuteDeleteAllFilesCommand()
        {
            try
            {
                if (Device != null)
                {
                    if (!Device.IsConnected)
                    {
                        await DeviceManager.Current.ConnectDeviceAsync(Device);
                    }

                    if (Device.IsConnected)
                    {
                        if (MessageBoxEx.Show(View, Resources.Text_DeleteListedFilesPermanently, new object[] { Resources.Text_Caution, MessageBoxButton.YesNo, MessageBoxImage.Error }) == MessageBoxResult.Yes)
                        {
                            // Set only after the user answers, so the wait cursor does not show
                            // while the question is open.
                            Mouse.OverrideCursor = Cursors.Wait;

                            // Loops over a copy because the Files.Remove call inside the loop
                            // would otherwise change the collection being enumerated, which
                            // throws.
                            var entries = Files.ToList();
                            foreach (var entry in entries)
                            {
                                // A file that is already gone from the device is not deleted but
                                // is still dropped from the list. If a delete throws, the loop
                                // stops and the remaining entries stay listed.
                                if (Device.FileExists(entry.FullName))
                                {
                                    Device.DeleteFile(entry.FullName);
                                }
                                Files.Remove(entry);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("USBFileExplorerViewModel.ExecuteDeleteAllFilesCommand failed: {0}", e), "Error");
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Always reloads the memory-card gpx folder, whichever constructor built this instance.
        /// </summary>
        public ICommand RefreshFileListCommand
        {
            get
            {
                return refreshFileListCommand
                   ?? (refreshFileListCommand = new CommandHandler(() => ExecuteRefreshDeviceListCommand(), () => true));
            }
        }

        private void ExecuteRefreshDeviceListCommand()
        {
            RefreshMemoryCardFileList();
        }

        public ICommand ViewFileCommand
        {
            get
            {
                // The command parameter must be a MediaFileInfo. The cast happens in this lambda,
                // outside the try block of the method it calls.
                return viewFileCommand
                   ?? (viewFileCommand = new CommandHandler((file) => ExecuteViewFileCommand((MediaFileInfo)file), () => true));
            }
        }

        /// <summary>
        /// Copies the device file into the cache folder under the name that
        /// FilenameHelper.NextAvailableFilename returns, overwriting any file at that path, then
        /// starts Notepad.exe with the path of the copy.
        /// </summary>
        private async void ExecuteViewFileCommand(MediaFileInfo file)
        {
            try
            {
                if (Device != null)
                {
                    if (!Device.IsConnected)
                    {
                        await DeviceManager.Current.ConnectDeviceAsync(Device);
                    }

                    if (Device.IsConnected)
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        string destinationPath = Path.Combine(CachedFileHelper.GetCachePath(), FilenameHelper.NextAvailableFilename(file.Name));
                        file.CopyTo(destinationPath, true);

                        Process.Start("Notepad.exe", destinationPath);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("USBFileExplorerViewModel.ExecuteViewFileCommand failed: {0}", e), "Error");
            }
            finally
            {
                // Reset as soon as Process.Start returns, without waiting for the started program
                // to close.
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        public ICommand ImportFileCommand
        {
            get
            {
                return importFileCommand
                   ?? (importFileCommand = new CommandHandler((file) => ExecuteImportFileCommand((MediaFileInfo)file), () => true));
            }
        }

        /// <summary>
        /// Copies the file to the cache the same way viewing does, then parses the copy through
        /// GpxHelper into the main view model's Tracks and Routes collections. The parse is
        /// awaited, so the wait cursor stays until it finishes.
        /// </summary>
        private async void ExecuteImportFileCommand(MediaFileInfo file)
        {
            try
            {
                if (Device != null)
                {
                    if (!Device.IsConnected)
                    {
                        await DeviceManager.Current.ConnectDeviceAsync(Device);
                    }

                    if (Device.IsConnected)
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        string destinationPath = Path.Combine(CachedFileHelper.GetCachePath(), FilenameHelper.NextAvailableFilename(file.Name));
                        file.CopyTo(destinationPath, true);

                        await GpxHelper.ReadGpxFileAsync(destinationPath, MainViewModel.Tracks, MainViewModel.Routes, GpxDataTypeEnum.Undefined, null);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("USBFileExplorerViewModel.ExecuteViewFileCommand failed: {0}", e), "Error");
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }

        public ICommand DeleteFileCommand
        {
            get
            {
                return deleteFileCommand
                   ?? (deleteFileCommand = new CommandHandler((file) => ExecuteDeleteFileCommand((MediaFileInfo)file), () => true));
            }
        }

        /// <summary>
        /// The wait cursor is set before the device check here, unlike the other commands. The
        /// entry is removed from Files whenever Device is non-null, even if the connection attempt
        /// failed and nothing was deleted. An exception from DeleteFile skips the removal.
        /// </summary>
        private async void ExecuteDeleteFileCommand(MediaFileInfo file)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                if (Device != null)
                {
                    if (!Device.IsConnected)
                    {
                        await DeviceManager.Current.ConnectDeviceAsync(Device);
                    }

                    if (Device.IsConnected)
                    {
                        Device.DeleteFile(file.FullName);
                    }
                    Files.Remove(file);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("USBFileExplorerViewModel.ExecuteDeleteFileCommand failed: {0}", e), "Error");
            }
            finally
            {
                Mouse.OverrideCursor = Cursors.Arrow;
            }
        }
    }
}
