/*
 * Drives a WPF dialog that lets the user pick a connected USB media device and a GPX folder on it,
 * then records that choice as a known-device description. Device state lives in
 * DeviceManager.Current: the view model reads its device list and current device, and changes
 * selection only by writing CurrentDeviceId. Messenger messages drive updates. USB attach, detach
 * and refresh messages update the list, and a tree-selection message, sent by
 * SelectedFolderChangedCommand, builds and stores the description. Changing CurrentDevice
 * re-derives the known or unknown description, which in turn drives the command CanExecute checks
 * and the hint.
 */
using GalaSoft.MvvmLight.Messaging;
using MediaDevices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorsaTia.Commands;
using DorsaTia.CustomControls;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Properties;
using DorsaTia.Views;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// Messenger handlers are registered only while a view is attached (OnViewChanged) and removed
    /// when it closes (OnViewClosed).
    /// </summary>
    public class USBSelectDeviceViewModel : ViewModelBase
    {
        /// <summary>
        /// Starts true, so CancelCommand is enabled until something sets it false.
        /// </summary>
        private bool isDeviceIdle = true;
        /// <summary>
        /// Set to true once a folder selection has produced and stored a known-device description.
        /// </summary>
        private bool isCloseDialogEnabled;

        /// <summary>
        /// Description of the current device when it is not yet known; it is mutually exclusive
        /// with knownDeviceDescription after OnCurrentDeviceChanged runs.
        /// </summary>
        private USBDeviceDescription unknownDeviceDescription;
        private USBDeviceDescription knownDeviceDescription;

        /// <summary>
        /// Supplied by the owning view; CloseCommand and SelectKnowDeviceCommand invoke it without
        /// a null check, so it must be set before those commands run.
        /// </summary>
        public System.Action CloseAction { get; set; }
        public System.Action CancelAction { get; set; }

        /// <summary>
        /// Passed on to USBKnownDevicesViewModel when the known-devices dialog opens.
        /// </summary>
        private MainViewModel MainViewModel { get; }

        public USBSelectDeviceViewModel(MainViewModel mainViewModel) => MainViewModel = mainViewModel;

        /// <summary>
        /// Routes a device-change message by its action; actions other than these three are
        /// ignored.
        /// </summary>
        private void OnUsbDevicesChanged(USBDevicesChangedMessage message)
        {
            switch(message.Action)
            {
            case UsbDevicesAction.Refresh:
                RefreshDeviceList();
                break;
            case UsbDevicesAction.Added:
                OnDevicesAdded(message.AddedDeviceIds);
                break;
            case UsbDevicesAction.Removed:
                OnDevicesRemoved(message.RemovedDeviceIds);
                break;
            }
        }

        /// <summary>
        /// Builds a known-device description from the newly selected tree folder and stores it
        /// through DeviceManager. It returns early with no current device and does nothing unless
        /// the dialog is visible and the device reports IsValid.
        /// </summary>
        private void OnSelectedDeviceFolderChanged(TreeViewItemChangedMessage message)
        {
            if(CurrentDevice == null)
            {
                return;
            }

            try
            {
                if((View != null) && View.IsVisible && (CurrentDevice.IsValid == true))
                {
                    // Connects on demand; the check below re-reads the state, so a failed connect
                    // simply skips the update instead of throwing here.
                    if(CurrentDevice.IsConnected == false)
                    {
                        CurrentDevice.Connect();
                    }

                    if((CurrentDevice != null) && (CurrentDevice.IsConnected == true))
                    {
                        try
                        {
                            CurrentDevice.SelectedFolder = message.Item;
                            // Clearing the unknown description first means the known description
                            // set below is the only one shown.
                            UnknownDeviceDescription = null;

                            // The POI and screenshot folders are searched as siblings of the
                            // chosen GPX folder, i.e. under its parent.
                            var poiDir = CurrentDevice.TryFindDirectory(CurrentDevice.SelectedFolder.Parent, "poi");
                            var screenshotDir = CurrentDevice.TryFindDirectory(CurrentDevice.SelectedFolder.Parent, "screenshot");
                            // Blocks on the async memory-card lookup with .Result so the
                            // description is complete before it is saved.
                            var memoryCardGpxDir = DeviceHelper.TryGetGpxFolderMemoryCard(CurrentDevice).Result;

                            // GpxFolder is the full path of the selected folder; the identity
                            // fields are copied from the current device.
                            KnownDeviceDescription = new USBDeviceDescription
                            {
                                DeviceId = CurrentDevice.DeviceId,
                                Model = CurrentDevice.Model,
                                Manufacturer = CurrentDevice.Manufacturer,
                                SerialNumber = CurrentDevice.SerialNumber,
                                FriendlyName = CurrentDevice.FriendlyName,
                                Description = CurrentDevice.Description,
                                GpxFolder = CurrentDevice.SelectedFolder.FullName,
                                POIFolder = poiDir,
                                ScreenShotFolder = screenshotDir,
                                GpxFolderMemoryCard = memoryCardGpxDir
                            };

                            // Persists the description so that the device counts as known
                            // afterwards.
                            DeviceManager.Current.AddDeviceDescription(KnownDeviceDescription);
                            IsCloseDialogEnabled = true;
                        }
                        catch(Exception ex) { System.Diagnostics.Trace.WriteLine(string.Format("DeviceViewModel failed to attach known device: {0}", ex), "Error"); }
                    }
                }
            }
            catch(Exception ex) { System.Diagnostics.Trace.WriteLine(string.Format("DevicesViewModel.OnTreeViewItemChanged failed: {0}", ex), "Error"); }
            finally
            {
                // Runs whether or not the update succeeded, so every command's CanExecute is
                // re-queried against the new descriptions.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// async void because it is called from the message handler; exceptions are caught and
        /// traced here, since no caller can observe them.
        /// </summary>
        public async void OnDevicesAdded(List<string> addedDeviceIds)
        {
            if((addedDeviceIds == null) || !addedDeviceIds.Any())
            {
                return;
            }

            try
            {
                await AddDevicesAsync(addedDeviceIds);

                // After adding, selection moves to the last device in the list, which may differ
                // from the one AddDevicesAsync selected.
                CurrentDevice = Devices?.LastOrDefault();

                OnPropertyChanged(nameof(Devices));
                OnPropertyChanged(nameof(CurrentDevice));
            }
            catch(Exception ex) { System.Diagnostics.Trace.WriteLine(string.Format("DeviceViewModel.OnDevicesAdded failed: {0}", ex), "Error"); }
        }

        /// <summary>
        /// An empty or null id list is a no-op. With no current device the list is rebuilt from
        /// scratch; otherwise selection moves through RemoveDevices and then to the last remaining
        /// device.
        /// </summary>
        public void OnDevicesRemoved(List<string> removedDeviceIds)
        {
            if((removedDeviceIds == null) || !removedDeviceIds.Any())
            {
                return;
            }

            try
            {
                if(CurrentDevice == null)
                {
                    RefreshDeviceList();
                }
                else
                {
                    RemoveDevices(removedDeviceIds);

                    // Devices is read without a null check here, unlike in OnDevicesAdded.
                    CurrentDevice = Devices.LastOrDefault();
                }

                OnPropertyChanged(nameof(Devices));
                OnPropertyChanged(nameof(CurrentDevice));
            }
            catch(Exception ex) { System.Diagnostics.Trace.WriteLine(string.Format("DeviceViewModel.OnDevicesRemoved failed: {0}", ex), "Error"); }
        }

        /// <summary>
        /// Only the last id in the list is looked up, with the second argument true, and made
        /// current. For ids ["A","B"], only "B" is fetched and selected.
        /// </summary>
        private async Task AddDevicesAsync(List<string> deviceIds)
        {
            var deviceId = deviceIds.LastOrDefault();
            if(deviceId != null)
            {
                CurrentDevice = await DeviceManager.Current.GetDeviceByDeviceIdAsync(deviceId, true);
                // Expands the device's root tree node so its folders are visible right away.
                if(CurrentDevice?.DeviceRoot != null && !CurrentDevice.DeviceRoot.IsExpanded)
                {
                    CurrentDevice.DeviceRoot.IsExpanded = true;
                }

            }
            OnPropertyChanged(nameof(Devices));
            OnPropertyChanged(nameof(CurrentDevice));
        }

        /// <summary>
        /// Selects the first device still held by DeviceManager and expands its root only if it
        /// reports IsValid.
        /// </summary>
        private void RemoveDevices(List<string> deviceIds)
        {
            CurrentDevice = DeviceManager.Current.Devices.FirstOrDefault();

            if((CurrentDevice?.IsValid == true) && (CurrentDevice.DeviceRoot != null) && !CurrentDevice.DeviceRoot.IsExpanded)
            {
                CurrentDevice.DeviceRoot.IsExpanded = true;
            }
            OnPropertyChanged(nameof(Devices));
            OnPropertyChanged(nameof(CurrentDevice));
        }

        /// <summary>
        /// Re-registering after an unregister keeps exactly one handler per message type for this
        /// instance, even if a view is attached more than once.
        /// </summary>
        public override void OnViewChanged(Window view)
        {
            if(view != null)
            {
                Messenger.Default.Unregister<USBDevicesChangedMessage>(this);
                Messenger.Default.Register<USBDevicesChangedMessage>(this, (o) => OnUsbDevicesChanged(o));

                Messenger.Default.Unregister<TreeViewItemChangedMessage>(this);
                Messenger.Default.Register<TreeViewItemChangedMessage>(this, (o) => OnSelectedDeviceFolderChanged(o));

                // Refreshing before reading CurrentDevice ensures the restored selection refers to
                // a device in the fresh list.
                RefreshDeviceList();

                // Assigning the manager's own current device only raises a change if its id
                // differs from CurrentDeviceId.
                CurrentDevice = DeviceManager.Current.CurrentDevice;
            }

            base.OnViewChanged(view);
        }

        /// <summary>
        /// Unregisters both message types so a closed dialog no longer reacts to device or tree
        /// events.
        /// </summary>
        protected override void OnViewClosed(object sender, EventArgs e)
        {
            Messenger.Default.Unregister<USBDevicesChangedMessage>(this);
            Messenger.Default.Unregister<TreeViewItemChangedMessage>(this);

            base.OnViewClosed(sender, e);
        }

        /// <summary>
        /// Hooks every property notification so that a CurrentDevice change re-derives the
        /// descriptions and dependent flags before listeners are told. The nested calls pass other
        /// names, so they do not re-enter this branch.
        /// </summary>
        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if(propertyName == nameof(CurrentDevice))
            {
                OnCurrentDeviceChanged();

                OnPropertyChanged(nameof(HasKnownDeviceDescription));
                OnPropertyChanged(nameof(IsHintVisible));

                // The command predicates depend on the descriptions and the selected folder, so
                // WPF must be told to re-evaluate them.
                CommandManager.InvalidateRequerySuggested();
            }

            base.OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Resets both descriptions, then fills exactly one of them from the current device's
        /// IsKnownDevice flag; with no device both stay null.
        /// </summary>
        private void OnCurrentDeviceChanged()
        {
            KnownDeviceDescription = null;
            UnknownDeviceDescription = null;
            if(CurrentDevice != null)
            {
                if(CurrentDevice.IsKnownDevice)
                {
                    KnownDeviceDescription = CurrentDevice.GetDeviceDescription();
                }
                else
                {
                    UnknownDeviceDescription = CurrentDevice.GetDeviceDescription();
                }
            }
        }

        /// <summary>
        /// Gate for CancelCommand; ExecuteCancelCommand also checks it again before calling
        /// CancelAction.
        /// </summary>
        public bool IsDeviceIdle
        {
            get { return isDeviceIdle; }
            set { SetProperty(ref isDeviceIdle, value); }
        }

        public bool IsCloseDialogEnabled
        {
            get { return isCloseDialogEnabled; }
            set { SetProperty(ref isCloseDialogEnabled, value); }
        }

        /// <summary>
        /// True when devices are listed but neither description is set, e.g. just after a refresh
        /// that left nothing selected.
        /// </summary>
        public bool IsHintVisible
        {
            get { return Devices != null && Devices.Any() && (UnknownDeviceDescription == null) && (KnownDeviceDescription == null); }
        }

        /// <summary>
        /// The setter also notifies KnownDeviceDescription and the derived flags, because bindings
        /// treat the two descriptions as a pair.
        /// </summary>
        public USBDeviceDescription UnknownDeviceDescription
        {
            get { return unknownDeviceDescription; }
            set
            {
                SetProperty(ref unknownDeviceDescription, value);

                OnPropertyChanged(nameof(IsHintVisible));
                OnPropertyChanged(nameof(KnownDeviceDescription));
                OnPropertyChanged(nameof(HasKnownDeviceDescription));
            }
        }

        /// <summary>
        /// Setting this raises the same set of notifications as UnknownDeviceDescription, so the
        /// hint and HasKnownDeviceDescription stay in step.
        /// </summary>
        public USBDeviceDescription KnownDeviceDescription
        {
            get { return knownDeviceDescription; }
            set
            {
                SetProperty(ref knownDeviceDescription, value);

                OnPropertyChanged(nameof(IsHintVisible));
                OnPropertyChanged(nameof(UnknownDeviceDescription));
                OnPropertyChanged(nameof(HasKnownDeviceDescription));
            }

        }
        public bool HasKnownDeviceDescription
        {
            get { return KnownDeviceDescription != null; }
        }

        /// <summary>
        /// The list belongs to DeviceManager.Current; this view model only exposes it and raises
        /// change notices after it alters it.
        /// </summary>
        public USBDevicesViewModel Devices
        {
            get { return DeviceManager.Current.Devices; }
        }

        /// <summary>
        /// The getter and setter go through DeviceManager: the setter writes only the id and raises
        /// a change only when the id differs. Setting null while the id is "X" stores null, fires
        /// the notice and clears both descriptions; setting a device whose id is already current
        /// does nothing.
        /// </summary>
        public USBDeviceViewModel CurrentDevice
        {
            get
            {
                return DeviceManager.Current.CurrentDevice;
            }
            set
            {
                try
                {
                    if(DeviceManager.Current.CurrentDeviceId != value?.DeviceId)
                    {
                        DeviceManager.Current.CurrentDeviceId = value?.DeviceId;

                        OnPropertyChanged(nameof(CurrentDevice));
                    }
                }
                catch(Exception ex) { System.Diagnostics.Trace.WriteLine(string.Format("USBSelectDeviceViewModel.CurrentDevice.Set failed: {0}", ex), "Error"); }
            }
        }

        /// <summary>
        /// Rebuilds the device list while keeping the previous selection if there was one,
        /// otherwise choosing the last listed device.
        /// </summary>
        private void RefreshDeviceList()
        {
            try
            {
                // Saved before clearing, because the next line sets the manager's id to null.
                var currentDeviceId = DeviceManager.Current.CurrentDeviceId;

                // Clearing first raises a change, which resets both descriptions, so no stale
                // description survives the refresh.
                CurrentDevice = null;

                DeviceManager.Current.RefreshConnectedDevices();

                if(Devices.Any())
                {
                    if(currentDeviceId != null)
                    {
                        // Writes the manager directly and bypasses the setter, so no notification
                        // fires here; the explicit notices below do that.
                        DeviceManager.Current.CurrentDeviceId = currentDeviceId;
                    }
                    else
                    {
                        // When nothing was selected before, the last device in the refreshed list
                        // becomes current.
                        DeviceManager.Current.CurrentDeviceId = Devices.LastOrDefault()?.DeviceId;
                    }
                }

                OnPropertyChanged(nameof(Devices));
                // This notification runs OnCurrentDeviceChanged for the restored id, because it
                // was set on the manager without using the setter.
                OnPropertyChanged(nameof(CurrentDevice));
                if(CurrentDevice != null)
                {
                    // Expands the root of the selected device so its folder tree is visible after
                    // a refresh.
                    if(CurrentDevice.DeviceRoot != null)
                    {
                        CurrentDevice.DeviceRoot.IsExpanded = true;
                    }
                }
            }
            catch(Exception ex) { System.Diagnostics.Trace.WriteLine(string.Format("DeviceViewModel.RefreshDeviceList failed: {0}", ex), "Error"); }
        }

        #region Commands

        private ICommand selectedFolderChangedCommand;
        public ICommand SelectedFolderChangedCommand
        {
            get
            {
                // Created once and cached. It can run only when one of the two descriptions
                // exists, i.e. a device is selected.
                return selectedFolderChangedCommand ?? (selectedFolderChangedCommand = new CommandHandler(args => ExecuteSelectedFolderChangedCommand(args), () => (KnownDeviceDescription != null) || (UnknownDeviceDescription != null)));
            }
        }

        /// <summary>
        /// Accepts the TreeView as the command parameter and forwards its selected item as a
        /// message, which OnSelectedDeviceFolderChanged handles.
        /// </summary>
        private void ExecuteSelectedFolderChangedCommand(object args)
        {
            if(args is TreeView treeView)
            {
                var item = (TreeViewItemViewModel) treeView.SelectedItem;
                if(item != null)
                {
                    // Sends only if a device with the item's id is currently enumerated by
                    // MediaDevices, so selections on a detached device are dropped.
                    if(MediaDevice.GetDevices().Any(d => d.DeviceId == item.DeviceId))
                    {
                        Messenger.Default.Send(new TreeViewItemChangedMessage(item));
                    }
                }
            }
        }

        private ICommand closeCommand;
        public ICommand CloseCommand
        {
            get
            {
                // Enabled on the same condition as folder selection: some description, known or
                // unknown, must exist.
                return closeCommand ?? (closeCommand = new CommandHandler(() => ExecuteCloseCommand(), () => (KnownDeviceDescription != null) || (UnknownDeviceDescription != null)));
            }
        }

        private void ExecuteCloseCommand()
        {
            CloseAction();
        }

        private ICommand cancelCommand;
        public ICommand CancelCommand
        {
            get
            {
                // CanExecute follows IsDeviceIdle.
                return cancelCommand ?? (cancelCommand = new CommandHandler(() => ExecuteCancelCommand(), () => IsDeviceIdle));
            }
        }

        private void ExecuteCancelCommand()
        {
            if(IsDeviceIdle)
            {
                CancelAction();
            }
        }

        private ICommand browseKnowDeviceGPXDirectoryCommand;
        public ICommand BrowseKnowDeviceGPXDirectoryCommand
        {
            get
            {
                // Requires a known description that has a non-empty GpxFolder.
                return browseKnowDeviceGPXDirectoryCommand ?? (browseKnowDeviceGPXDirectoryCommand = new CommandHandler(() => ExecuteBrowseKnowDeviceGPXDirectoryCommand(), () => (KnownDeviceDescription != null) && !string.IsNullOrEmpty(KnownDeviceDescription.GpxFolder)));
            }
        }

        private void ExecuteBrowseKnowDeviceGPXDirectoryCommand()
        {
            BrowseKnowDeviceGPXDirectory();
        }

        private ICommand selectKnowDeviceCommand;
        public ICommand SelectKnowDeviceCommand
        {
            get
            {
                // Enabled only for a known device.
                return selectKnowDeviceCommand ?? (selectKnowDeviceCommand = new CommandHandler(() => ExecuteSelectKnowDeviceCommand(), () => KnownDeviceDescription != null));
            }
        }

        private void ExecuteSelectKnowDeviceCommand()
        {
            // Copies the known description into the unknown slot before closing. The setter
            // notifies both descriptions and the flags, so the view sees this before CloseAction
            // runs.
            UnknownDeviceDescription = KnownDeviceDescription;

            CloseAction();
        }

        private ICommand createSubDirectoryCommand;
        public ICommand CreateSubDirectoryCommand
        {
            get
            {
                // The folder commands share one condition: the current device has a selected
                // folder whose IsSelected flag is true.
                return createSubDirectoryCommand ?? (createSubDirectoryCommand = new CommandHandler(() => ExecuteCreateSubDirectoryCommand(), () => ((CurrentDevice?.SelectedFolder != null) && (CurrentDevice?.SelectedFolder.IsSelected == true))));
            }
        }

        private void ExecuteCreateSubDirectoryCommand()
        {
            CreateDirectory();
        }

        private ICommand browseDirectoryCommand;
        public ICommand BrowseDirectoryCommand
        {
            get
            {
                return browseDirectoryCommand ?? (browseDirectoryCommand = new CommandHandler(() => ExecuteBrowseDirectoryCommand(), () => ((CurrentDevice?.SelectedFolder != null) && (CurrentDevice?.SelectedFolder.IsSelected == true))));
            }
        }

        private void ExecuteBrowseDirectoryCommand()
        {
            BrowseSubDirectory();
        }

        private ICommand deleteDirectoryCommand;
        public ICommand DeleteDirectoryCommand
        {
            get
            {
                return deleteDirectoryCommand ?? (deleteDirectoryCommand = new CommandHandler(() => ExecuteDeleteDirectoryCommand(), () => ((CurrentDevice?.SelectedFolder != null) && (CurrentDevice?.SelectedFolder.IsSelected == true))));
            }
        }

        private void ExecuteDeleteDirectoryCommand()
        {
            DeleteDirectory();
        }

        private ICommand refreshDeviceListCommand;
        public ICommand RefreshDeviceListCommand
        {
            get
            {
                // Always enabled.
                return refreshDeviceListCommand ?? (refreshDeviceListCommand = new CommandHandler(() => ExecuteRefreshDeviceListCommand(), () => true));
            }
        }

        private void ExecuteRefreshDeviceListCommand()
        {
            RefreshDeviceList();
        }

        private ICommand manageKnownDevicesCommand;
        public ICommand ManageKnownDevicesCommand
        {
            get
            {
                // Enabled only while DeviceManager reports at least one known device.
                return manageKnownDevicesCommand ?? (manageKnownDevicesCommand = new CommandHandler(() => ExecuteManageKnownDevicesCommand(), () => DeviceManager.Current.HasKnownDevices));
            }
        }

        private void ExecuteManageKnownDevicesCommand()
        {
            ManageKnownDevices();
        }

        #endregion Commands

        /// <summary>
        /// Prompts for a subdirectory name under the selected folder, connects, creates it on the
        /// device and then adds and selects a matching tree node. Connect and create failures each
        /// show a message and stop before the tree changes.
        /// </summary>
        public async void CreateDirectory()
        {
            try
            {
                if((CurrentDevice != null) && (CurrentDevice.SelectedFolder == null))
                {
                    return;
                }

                // ParentDirectory is the selected folder's full path; an empty path skips the
                // dialog entirely.
                var createSubDirectoryView = new CreateSubDirectoryView
                {
                    Owner = View,
                    ParentDirectory = CurrentDevice.SelectedFolder.FullName
                };

                if(!string.IsNullOrEmpty(createSubDirectoryView.ParentDirectory))
                {
                    if(createSubDirectoryView.ShowDialog() == true)
                    {
                        // The device is connected only after the user confirms, so cancelling the
                        // dialog never touches the device.
                        await DeviceManager.Current.ConnectDeviceAsync(CurrentDevice);
                        if(CurrentDevice.IsConnected == false)
                        {
                            MessageBoxEx.Show(View, Resources.Error_FailedToConnectTheUSBDevice, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }

                        // Makes sure the parent path ends with a backslash before combining. For
                        // "\\Internal\\GPX" and "Tracks" the result is "\\Internal\\GPX\\Tracks".
                        if(!createSubDirectoryView.ParentDirectory.EndsWith("\\"))
                        {
                            createSubDirectoryView.ParentDirectory += "\\";
                        }

                        var directory = Path.Combine(createSubDirectoryView.ParentDirectory, createSubDirectoryView.SubDirectory);

                        try
                        {
                            CurrentDevice.CreateDirectory(directory);
                        }
                        catch(Exception ex)
                        {
                            MessageBoxEx.Show(View, Resources.Error_FailedToCreateTheSubdirectory + "\n" + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }

                        // The node is built from the same path and name used for creation, so the
                        // tree matches the device without re-reading it.
                        var itemChild = new TreeViewItemFolderViewModel(CurrentDevice.DeviceId, CurrentDevice.SelectedFolder, directory, createSubDirectoryView.SubDirectory);
                        CurrentDevice.SelectedFolder.Children.Add(itemChild);
                        itemChild.IsSelected = true;

                    }
                }
            }
            catch(Exception ex)
            {
                MessageBoxEx.Show(View, Resources.Error_FailedToCreateTheSubdirectory + "\n" + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                System.Diagnostics.Trace.WriteLine(string.Format("DevicesViewModel.CreateSubDirectory failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Asks for confirmation, connects, deletes the selected folder on the device and then
        /// removes its tree node. Selection and expansion move to the parent folder.
        /// </summary>
        private async void DeleteDirectory()
        {
            try
            {
                if((CurrentDevice != null) && (CurrentDevice.SelectedFolder == null))
                {
                    return;
                }

                // Only an explicit Yes proceeds; any other answer leaves the device and tree
                // unchanged.
                if(MessageBoxEx.Show(View, Resources.Error_AreSureToDeleteTheSelectedDirectory, Resources.Text_Warning, MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes)
                {
                    await DeviceManager.Current.ConnectDeviceAsync(CurrentDevice);
                    if(CurrentDevice.IsConnected == false)
                    {
                        MessageBoxEx.Show(View, Resources.Error_FailedToConnectTheUSBDevice, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    // Captured before deletion so the parent can be updated and reselected once
                    // the child node is removed.
                    var itemParent = CurrentDevice.SelectedFolder.Parent;

                    try
                    {
                        CurrentDevice.DeleteDirectory(CurrentDevice.SelectedFolder.FullName);
                    }
                    catch(Exception ex)
                    {
                        MessageBoxEx.Show(View, Resources.Error_FailedToDeletedTheSelectedDirectory + "\n" + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    // The tree node is removed only after the device delete succeeded; a failed
                    // delete returns early and leaves the node in place.
                    itemParent.Children.Remove(CurrentDevice.SelectedFolder);
                    itemParent.IsSelected = true;
                    itemParent.IsExpanded = true;
                }
            }
            catch(Exception ex)
            {
                MessageBoxEx.Show(View, Resources.Error_FailedToDeletedTheSelectedDirectory + "\n" + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                System.Diagnostics.Trace.WriteLine(string.Format("DevicesViewModel.DeleteDirectory failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Opens a modal file explorer rooted at the selected folder after making sure the device
        /// is connected.
        /// </summary>
        private async void BrowseSubDirectory()
        {
            try
            {
                if((CurrentDevice != null) && (CurrentDevice.SelectedFolder == null))
                {
                    return;
                }

                // Connect failures show a message and stop; other exceptions fall to the outer
                // handler, which reports and traces them.
                await DeviceManager.Current.ConnectDeviceAsync(CurrentDevice);
                if(CurrentDevice.IsConnected == false)
                {
                    MessageBoxEx.Show(View, Resources.Error_FailedToConnectTheUSBDevice, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // The explorer gets the device and the selected folder node; the call blocks until
                // that dialog closes.
                var usbFileExplorerViewModel = new USBFileExplorerViewModel(MainViewModel.Current, CurrentDevice, CurrentDevice.SelectedFolder);
                new USBFileExplorerView
                {
                    Owner = View,
                    DataContext = usbFileExplorerViewModel
                }.ShowDialog();
            }
            catch(Exception ex)
            {
                MessageBoxEx.Show(View, Resources.Error_AccessingTheUSBDevceFailed + "\n" + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                System.Diagnostics.Trace.WriteLine(string.Format("DevicesViewModel.BrowseSubDirectory failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Opens the file explorer at the known description's GpxFolder path string instead of a
        /// tree node.
        /// </summary>
        private async void BrowseKnowDeviceGPXDirectory()
        {
            try
            {
                if((CurrentDevice != null) && (KnownDeviceDescription == null) && !string.IsNullOrEmpty(KnownDeviceDescription.GpxFolder))
                {
                    return;
                }

                await DeviceManager.Current.ConnectDeviceAsync(CurrentDevice);
                if(CurrentDevice.IsConnected == false)
                {
                    MessageBoxEx.Show(View, Resources.Error_FailedToConnectTheUSBDevice, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Uses the stored GpxFolder path, so it opens the saved location even if the tree
                // selection has changed since.
                var usbFileExplorerViewModel = new USBFileExplorerViewModel(MainViewModel.Current, CurrentDevice, KnownDeviceDescription.GpxFolder);
                new USBFileExplorerView
                {
                    Owner = View,
                    DataContext = usbFileExplorerViewModel
                }.ShowDialog();
            }
            catch(Exception ex)
            {
                MessageBoxEx.Show(View, Resources.Error_AccessingTheUSBDevceFailed + "\n" + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                System.Diagnostics.Trace.WriteLine(string.Format("DevicesViewModel.BrowseKnowDeviceGPXDirectory failed: {0}", ex), "Error");
            }
        }

        /// <summary>
        /// Shows the known-devices dialog modally with this dialog as owner; errors are shown and
        /// traced.
        /// </summary>
        private void ManageKnownDevices()
        {
            try
            {
                var devicesViewModel = new USBKnownDevicesViewModel(MainViewModel);

                new USBKnownDevicesView
                {
                    Owner = View,
                    DataContext = devicesViewModel
                }.ShowDialog();
            }
            catch(Exception ex)
            {
                MessageBoxEx.Show(View, Resources.Error_AccessingTheUSBDevceFailed + "\n" + ex.Message, Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
                System.Diagnostics.Trace.WriteLine(string.Format("DevicesViewModel.ManageKnownDevices failed: {0}", ex), "Error");
            }
        }
    }
}
