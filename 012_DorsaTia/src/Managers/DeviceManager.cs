/*
 * Tracks USB media devices for the application through one shared DeviceManager instance, created
 * on the first read of Current, whose private constructor subscribes to attach and remove messages
 * on the MvvmLight Messenger. Each such message enumerates devices through MediaDevice.GetDevices,
 * compares the result with the previous id map, rebuilds Devices and ConnectedDeviceIds through
 * RefreshConnectedDevices, and broadcasts a USBDevicesChangedMessage listing the added or removed
 * ids. Separately, a list of known device descriptions is read from a JSON file by Open, edited in
 * memory, and written back or deleted by Close; Close writes only while IsOpen is set, so Open
 * must come first. Connect helpers bound each connection attempt to ten seconds, and notification
 * helpers show popup windows about connection status.
 */
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using MediaDevices;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Messages;
using DorsaTia.Models;
using DorsaTia.Notifications.Core.Configuration;
using DorsaTia.Notifications.Model;
using DorsaTia.Notifications.Services;
using DorsaTia.ViewModels;

namespace DorsaTia.Managers
{
    /// <summary>
    /// Singleton DeviceManager class.
    /// </summary>
    public class DeviceManager
    {
        #region private fields
        /// <summary>
        /// Name of the known-device list file; Open and Close both combine it with the folder
        /// returned by PathHelper.GetGpxCache.
        /// </summary>
        private const string KnowDevicesFilename = "KnowDevices.json";
        private USBDevicesViewModel devices;
        private ObservableCollection<USBDeviceDescription> knownDeviceDecriptions;
        /// <summary>
        /// Backing field of Current; set on the first read and never replaced afterwards.
        /// </summary>
        private static DeviceManager current;
        /// <summary>
        /// Device id to friendly name as of the last RefreshConnectedDevices; the attach and remove
        /// handlers compare each new enumeration against it.
        /// </summary>
        private Dictionary<string, string> connectedDeviceIds;
        /// <summary>
        /// Ids that the last attach message found to be new; emptied at the start of each remove
        /// message.
        /// </summary>
        private Dictionary<string, string> addedDeviceIds;
        /// <summary>
        /// Ids that the last remove message found to be gone; emptied at the start of every attach
        /// and remove message.
        /// </summary>
        private Dictionary<string, string> removedDeviceIds;
        private NotificationConfiguration notificationConfiguration5s;
        private NotificationConfiguration notificationConfiguration120s;
        private NotificationDialogService deviceStatusNotification;
        #endregion private fields

        #region public properties
        /// <summary>
        /// True between an Open that read the file without error and the next Close; Close persists
        /// the list only while it is set, and RemoveDeviceDescription does nothing unless it is
        /// set.
        /// </summary>
        public bool IsOpen { get; private set; }
        public USBDevicesViewModel Devices
        {
            get
            {
                // The collection is created lazily, and the change handler is attached once, at
                // creation.
                if (devices == null)
                {
                    devices = new USBDevicesViewModel();
                    devices.CollectionChanged += Devices_CollectionChanged;
                }
                return devices;
            }
        }

        private void Devices_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
        }

        public bool HasDevices { get { return Devices.Any(); } }
        public bool HasKnownDevices { get { return KnownDeviceDescriptions.Any(); } }
        public USBDeviceViewModel CurrentDevice
        {
            get
            {
                // Looks only in Devices; it neither enumerates nor connects, and yields null when
                // there is no id, no device, or no match.
                if (HasDevices && HasCurrentDeviceId)
                {
                    return Devices.FirstOrDefault(d => d.DeviceId == CurrentDeviceId);
                }
                return null;
            }
        }
        /// <summary>
        /// Only code inside this assembly can set it; CurrentDevice, CurrentDeviceDescription and
        /// TryGetCurrentDeviceAsync all match on it.
        /// </summary>
        public string CurrentDeviceId { get; internal set; }
        public bool HasCurrentDeviceId { get { return !string.IsNullOrEmpty(CurrentDeviceId); } }
        public bool HasCurrentDeviceDescription
        {
            get
            {
                // Unlike HasDeviceDescription, this counts any entry with the id, whether or not
                // IsValid holds.
                return HasCurrentDeviceId && KnownDeviceDescriptions.Any(d => d.DeviceId == CurrentDeviceId);
            }
        }
        public USBDeviceDescription CurrentDeviceDescription
        {
            get
            {
                // Any exception during the lookup is logged and the getter returns null.
                try
                {
                    if (HasCurrentDeviceId)
                    {
                        return KnownDeviceDescriptions.FirstOrDefault(d => d.DeviceId == CurrentDeviceId);
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine($"DeviceManager.CurrentDeviceDescription failed: {e}", "Error");
                }
                return null;
            }
        }
        public ObservableCollection<USBDeviceDescription> KnownDeviceDescriptions
        {
            get
            {
                if (knownDeviceDecriptions == null)
                {
                    knownDeviceDecriptions = new ObservableCollection<USBDeviceDescription>();
                }
                return knownDeviceDecriptions;
            }
        }
        public List<USBDeviceDescription> ConnectedDeviceDescriptions
        {
            get
            {
                // MediaDevice.GetDevices is called inside the filter, so devices are enumerated
                // again for every known description; the result is a new list that does not follow
                // later changes.
                return KnownDeviceDescriptions.Where(d => MediaDevice.GetDevices().Any(c => c.DeviceId == d.DeviceId)).ToList();
            }
        }
        #endregion public properties

        #region public static properties
        /// <summary>
        /// The instance is created lazily, and creating it is what registers the message handlers,
        /// so attach and remove messages are handled only after Current has been read once.
        /// </summary>
        public static DeviceManager Current
        {
            get
            {
                if (current == null)
                {
                    current = new DeviceManager();
                }
                return current;
            }
        }
        #endregion public static properties

        #region device id properties
        public Dictionary<string, string> ConnectedDeviceIds
        {
            get
            {
                if (connectedDeviceIds == null)
                {
                    connectedDeviceIds = new Dictionary<string, string>();
                }
                return connectedDeviceIds;
            }
        }
        public Dictionary<string, string> AddedDeviceIds
        {
            get
            {
                if (addedDeviceIds == null)
                {
                    addedDeviceIds = new Dictionary<string, string>();
                }
                return addedDeviceIds;
            }
        }

        public Dictionary<string, string> RemovedDeviceIds
        {
            get
            {
                if (removedDeviceIds == null)
                {
                    removedDeviceIds = new Dictionary<string, string>();
                }
                return removedDeviceIds;
            }
        }
        #endregion device id properties

        #region public methods
        /// <summary>
        /// Gets a connected device by known deviceId 
        /// </summary>
        /// <returns></returns>
        public async Task<USBDeviceViewModel> TryGetCurrentDeviceAsync()
        {
            // A device is returned only when the current id matches an entry already in Devices
            // and that entry ends up connected; an id missing from Devices gives null without any
            // enumeration.
            if (HasCurrentDeviceId)
            {
                var device = Devices.FirstOrDefault(d => d.DeviceId == CurrentDeviceId);
                if (device != null)
                {
                    // A TimeoutException rethrown by ConnectDeviceAsync is not caught here and
                    // reaches the caller.
                    await ConnectDeviceAsync(device).TimeoutAfter(TimeSpan.FromSeconds(10));
                    if (device.IsConnected)
                    {
                        return device;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets a known device by deviceId
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public async Task<USBDeviceViewModel> GetDeviceByDeviceIdAsync(string deviceId, bool connect = true)
        {
            try
            {
                // The tracked view model is preferred; otherwise one is built from a fresh
                // enumeration, and that new view model is not added to Devices.
                var device = Devices.FirstOrDefault(d => d.DeviceId == deviceId);
                if (device == null)
                {
                    var usb = MediaDevice.GetDevices().FirstOrDefault(d => d.DeviceId == deviceId);
                    if (usb != null)
                    {
                        device = new USBDeviceViewModel(usb);
                    }
                }
                // With connect false, or when already connected, the device is returned as it is;
                // after a connect attempt it is returned whether or not the connection succeeded,
                // so callers must check IsConnected.
                if (device != null && !device.IsConnected)
                {
                    if (connect)
                    {
                        // A timeout or connect failure is caught below, logged, and turns the
                        // result into null.
                        await Task.Run(() => { return device.Connect(); }).TimeoutAfter(TimeSpan.FromSeconds(10));
                    }
                }
                return device;
            }
            catch (Exception e)
            {
                Trace.WriteLine($"DeviceManager.GetDeviceByDeviceId failed: {e}", "Error");
            }
            return null;
        }

        public async Task<bool> ConnectDeviceAsync(USBDeviceViewModel device)
        {
            try
            {
                // Null gives false, and an already connected device gives true without a new
                // attempt.
                if (device == null)
                {
                    return false;
                }

                if (device.IsConnected)
                {
                    return true;
                }

                // Errors from Connect are logged as warnings inside the task and swallowed, so
                // only the timeout can leave the wait; success is then read from IsConnected.
                var task = Task.Run(() =>
                {
                    try
                    {
                        device.Connect();
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine($"DeviceManager.ConnectDeviceAsync: device.Connect() failed: {e.Message}", "Warning");
                    }
                });
                try
                {
                    // The inner catch rethrows unchanged and the outer one logs and rethrows
                    // again, so callers must handle TimeoutException, while any other error yields
                    // false.
                    await task.TimeoutAfter(TimeSpan.FromSeconds(10));
                }
                catch (TimeoutException)
                {
                    throw;
                }

                return device != null && device.IsConnected;
            }
            catch (TimeoutException e)
            {
                Trace.WriteLine($"DeviceManager.ConnectAsync: Timeout: {e} ", "Error");
                throw;
            }
            catch (Exception e)
            {
                Trace.WriteLine($"DeviceManager.ConnectAsync failed: {e} ", "Error");
            }
            return false;
        }

        /// <summary>
        /// try to disconnect the device
        /// </summary>
        /// <param name="device"></param>
        public void TryDisconnectDevice(USBDeviceViewModel device)
        {
            try
            {
                // Null or unconnected devices are skipped; Cancel runs before Disconnect.
                if (device == null || !device.IsConnected)
                {
                    return;
                }
                device.Cancel();
                device.Disconnect();
            }
            catch (Exception e)
            {
                Trace.WriteLine($"DeviceManager.TryDisconnect failed: {e} ", "Error");
            }
        }

        /// <summary>
        /// Checks if the connected device is a valid supported USB device
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public async Task<bool> IsSupportedDevice(USBDeviceViewModel device, string supportedDevice)
        {
            // This stage connects when needed; any exception, including a timeout, returns false
            // before comparing, and on that path no disconnect is attempted.
            try
            {
                if (device != null)
                {
                    if (!device.IsConnected)
                    {
                        await ConnectDeviceAsync(device);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine($"MediaDeviceExtensions.IsSupportedDevice failed: {e}", "Error");
                return false;
            }

            try
            {
                if (device != null)
                {
                    if (device.IsConnected)
                    {
                        // Model, Description, Manufacturer and FriendlyName are tried in that
                        // order; each is trimmed and compared with supportedDevice ignoring case,
                        // but supportedDevice itself is not trimmed. Example: Model " ABC "
                        // matches "abc", while a supportedDevice of " abc" matches neither.
                        if (!string.IsNullOrEmpty(device.Model) && device.Model.Trim().Equals(supportedDevice, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return true;
                        }
                        if (!string.IsNullOrEmpty(device.Description) && device.Description.Trim().Equals(supportedDevice, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return true;
                        }
                        if (!string.IsNullOrEmpty(device.Manufacturer) && device.Manufacturer.Trim().Equals(supportedDevice, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return true;
                        }
                        if (!string.IsNullOrEmpty(device.FriendlyName) && device.FriendlyName.Trim().Equals(supportedDevice, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
            }
            finally
            {
                // Runs on every exit from the comparison, including return true, so the device is
                // disconnected even if it was already connected before the call.
                Current.TryDisconnectDevice(device);
            }
            return false;
        }
        #endregion public methods
        #region constructor and destructor
        /// <summary>
        /// Private, so the only instance comes from Current; the handlers are registered with this
        /// instance as recipient.
        /// </summary>
        private DeviceManager()
        {
            Messenger.Default.Register<USBDeviceAttachedToComputerMessage>(this, OnUsbDeviceAttached);
            Messenger.Default.Register<USBDeviceRemovedFromComputerMessage>(this, OnUsbDeviceRemoved);
        }

        private void OnUsbDeviceAttached(USBDeviceAttachedToComputerMessage message)
        {
            try
            {
                // Removals from an earlier message are dropped so they are not mistaken for part
                // of this attach.
                RemovedDeviceIds.Clear();
                // With a previous map, only ids missing from it count as added; with an empty map
                // (first message, or the last enumeration found nothing) every device now present
                // counts as added.
                if (ConnectedDeviceIds.Any())
                {
                    AddedDeviceIds.Clear();
                    // Uses the same filter as RefreshConnectedDevices, non-empty id and friendly
                    // name, so both sides of the comparison hold the same kind of entries.
                    // Example: old map {A}, enumeration {A, B} gives Added {B}; an enumeration of
                    // {B} alone also gives {B}, and A's absence is not reported here.
                    var current = MediaDevice.GetDevices().Where(d => !string.IsNullOrEmpty(d.DeviceId) && !string.IsNullOrEmpty(d.FriendlyName)).ToList();
                    if (current != null && current.Any())
                    {
                        var oldlist = ConnectedDeviceIds.Select(d => d.Key).ToList();
                        if (current != null && current.Any())
                        {
                            foreach (var device in current.ToList())
                            {
                                if (!oldlist.Any(id => id == device.DeviceId))
                                {
                                    AddedDeviceIds.Add(device.DeviceId, device.FriendlyName);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Fills ConnectedDeviceIds from a fresh enumeration, then copies its entries
                    // into AddedDeviceIds, skipping keys already there; AddedDeviceIds is not
                    // emptied in this branch.
                    RefreshConnectedDevices();
                    if (ConnectedDeviceIds.Any())
                    {
                        foreach (var d in ConnectedDeviceIds)
                        {
                            if (!AddedDeviceIds.ContainsKey(d.Key))
                            {
                                AddedDeviceIds.Add(d.Key, d.Value);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine($"DeviceManager.ProcessDeviceAttached failed: {e}", "Error");
            }
            finally
            {
                // Refreshing in finally means ConnectedDeviceIds reflects the latest enumeration
                // even if the comparison failed, so the next message compares against it; a
                // message is sent only when at least one id was added, with a null removed list.
                RefreshConnectedDevices();
                if (AddedDeviceIds.Any())
                {
                    var added = AddedDeviceIds.Select(d => d.Key).ToList();
                    Messenger.Default.Send(new USBDevicesChangedMessage(UsbDevicesAction.Added, added, null));
                }
            }
        }

        private void OnUsbDeviceRemoved(USBDeviceRemovedFromComputerMessage message)
        {
            try
            {
                AddedDeviceIds.Clear();
                RemovedDeviceIds.Clear();
                // Same filter as RefreshConnectedDevices, so ids compare against the same set of
                // entries.
                var current = MediaDevice.GetDevices().Where(d => !string.IsNullOrEmpty(d.DeviceId) && !string.IsNullOrEmpty(d.FriendlyName)).ToList();
                if (current != null && current.Any())
                {
                    var currentid = current.Select(d => d.DeviceId).ToList();
                    var oldlist = ConnectedDeviceIds.Select(d => d.Key).ToList();
                    // Only ids that are keys of ConnectedDeviceIds are recorded; an id that
                    // appears in the enumeration but was not known before gets the default pair
                    // from FirstOrDefault and is skipped, so with old map {A, B} a newly present C
                    // is never reported as removed.
                    var diff = currentid.SymmetricExcept(oldlist);
                    if (diff != null && diff.Any())
                    {
                        foreach (var disconnectedID in diff)
                        {
                            var disconnected = ConnectedDeviceIds.FirstOrDefault(d => d.Key == disconnectedID);
                            if (!disconnected.Equals(default(KeyValuePair<string, string>)))
                            {
                                RemovedDeviceIds.Add(disconnected.Key, disconnected.Value);
                            }
                        }
                    }
                }
                else
                {
                    // An enumeration that finds nothing marks every previously connected id as
                    // removed.
                    if (ConnectedDeviceIds.Any())
                    {
                        RemovedDeviceIds.AddRange(ConnectedDeviceIds);
                    }
                }
                // The refresh is inside the try, so after an exception ConnectedDeviceIds keeps
                // its earlier contents, while the finally still sends whatever was collected.
                RefreshConnectedDevices();
            }
            catch (Exception e)
            {
                Trace.WriteLine($"DeviceManager.ProcessDeviceRemoved failed: {e}", "Error");
            }
            finally
            {
                if (RemovedDeviceIds.Any())
                {
                    var removed = RemovedDeviceIds.Select(d => d.Key).ToList();
                    // Only the removed list is filled; the added list is null.
                    Messenger.Default.Send(new USBDevicesChangedMessage(UsbDevicesAction.Removed, null, removed));
                }
            }
        }

        #endregion constructor and destructor

        #region public methods for known device descriptions
        public void Open()
        {
            try
            {
                // IsOpen is set only after the file has been read, so a failed load does not count
                // as open and a later Close leaves the file untouched.
                if (!IsOpen)
                {
                    // Only non-null entries whose IsValid holds are appended to the in-memory
                    // list; a missing file still opens, and the refresh afterwards brings Devices
                    // and ConnectedDeviceIds up to date.
                    var filename = Path.Combine(PathHelper.GetGpxCache(), KnowDevicesFilename);
                    if (File.Exists(filename))
                    {
                        var known = JsonConvert.DeserializeObject<USBDeviceDescription[]>(File.ReadAllText(filename));
                        if (known != null)
                        {
                            foreach (var knownDevice in known.Where(d => d != null && d.IsValid))
                            {
                                KnownDeviceDescriptions.Add(knownDevice);
                            }
                        }
                    }
                    IsOpen = true;
                    RefreshConnectedDevices();
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine($"DeviceManager.Open failed: {e}", "Error");
            }
        }

        public void RefreshConnectedDevices()
        {
            try
            {
                Devices.CleanUp();
                var devices = MediaDevice.GetDevices();
                // When the scan finds nothing, ConnectedDeviceIds is left empty.
                ConnectedDeviceIds.Clear();
                if (devices != null && devices.Any())
                {
                    // Entries without an id or friendly name are skipped, and a view model is
                    // created only for ids not already in Devices, so existing view models and
                    // their connection state are reused.
                    var filtered = devices.Where(d => !string.IsNullOrEmpty(d.DeviceId) && !string.IsNullOrEmpty(d.FriendlyName)).ToList();
                    foreach (var device in filtered)
                    {
                        if (!Devices.Any(d => d.DeviceId == device.DeviceId))
                        {
                            Devices.Add(new USBDeviceViewModel(device));
                        }
                    }
                    // The map is rebuilt from all of Devices, not only from this enumeration; an
                    // id repeated in Devices makes Dictionary.Add throw, which is logged below and
                    // leaves the map partly filled.
                    ConnectedDeviceIds.Clear();
                    foreach (var d in Devices)
                    {
                        ConnectedDeviceIds.Add(d.DeviceId, d.FriendlyName);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine($"DeviceManager.Refresh failed: {e}", "Error");
            }
        }

        public void Close()
        {
            try
            {
                if (IsOpen)
                {
                    // IsOpen is cleared before writing, so a failed write still leaves the manager
                    // closed; the in-memory list is kept.
                    IsOpen = false;
                    if (KnownDeviceDescriptions.Any())
                    {
                        // The whole list is written as indented JSON after any existing file is
                        // deleted.
                        var text = JsonConvert.SerializeObject(KnownDeviceDescriptions.ToArray(), Newtonsoft.Json.Formatting.Indented);
                        if (!string.IsNullOrEmpty(text))
                        {
                            var fn = Path.Combine(PathHelper.GetGpxCache(), KnowDevicesFilename);
                            if (File.Exists(fn))
                            {
                                File.Delete(fn);
                            }
                            File.WriteAllText(fn, text);
                        }
                    }
                    else
                    {
                        // An empty list is persisted by deleting the file, so the next Open loads
                        // nothing.
                        var fn = Path.Combine(PathHelper.GetGpxCache(), KnowDevicesFilename);
                        if (File.Exists(fn))
                        {
                            File.Delete(fn);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine($"DeviceManager.Close failed: {e}", "Error");
            }
        }

        /// <summary>
        /// adds a device description for a known deviceId
        /// </summary>
        /// <param name="deviceDescription"></param>
        public void AddDeviceDescription(USBDeviceDescription deviceDescription)
        {
            if (!IsOpen)
            {
                // Opening first loads the stored list and sets IsOpen, so the following Close
                // persists this change.
                Open();
            }
            if (deviceDescription == null)
            {
                return;
            }
            // A new entry is added only when it is valid and no valid entry has its id; otherwise
            // the first entry with that id, valid or not, receives the four folder paths and keeps
            // its other properties. Example: a valid entry for X exists and a description for X
            // arrives with another GpxFolder, so the folder is updated and no second entry is
            // added; an invalid description with an unknown id is dropped.
            if (!KnownDeviceDescriptions.Any(d => d.DeviceId == deviceDescription.DeviceId && d.IsValid) && deviceDescription.IsValid)
            {
                KnownDeviceDescriptions.Add(deviceDescription);
            }
            else
            {
                if (KnownDeviceDescriptions.Any(d => d.DeviceId == deviceDescription.DeviceId))
                {
                    var old = KnownDeviceDescriptions.First(d => d.DeviceId == deviceDescription.DeviceId);
                    old.GpxFolder = deviceDescription.GpxFolder;
                    old.ScreenShotFolder = deviceDescription.ScreenShotFolder;
                    old.POIFolder = deviceDescription.POIFolder;
                    old.GpxFolderMemoryCard = deviceDescription.GpxFolderMemoryCard;
                }
            }
        }

        /// <summary>
        /// removes the device description for a known deviceId
        /// </summary>
        /// <param name="deviceDescription"></param>
        public void RemoveDeviceDescription(USBDeviceDescription deviceDescription)
        {
            // Ignored while closed; matching uses the collection's Contains, so it depends on how
            // USBDeviceDescription compares, not on DeviceId.
            if (IsOpen)
            {
                if (KnownDeviceDescriptions.Contains(deviceDescription))
                {
                    KnownDeviceDescriptions.Remove(deviceDescription);
                }
            }
        }

        /// <summary>
        /// returns true if the deviceId is already in the list
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public bool HasDeviceDescription(string deviceId)
        {
            // Only non-null entries whose IsValid holds count; GetKnownDeviceDescription relies on
            // this check before its lookup.
            return KnownDeviceDescriptions.Any(d => d != null && d.IsValid && d.DeviceId == deviceId);
        }

        /// <summary>
        /// returns a list of all deviceIds that are currently connected (registered)
        /// </summary>
        /// <returns></returns>
        public List<string> GetDeviceIDs()
        {
            // A fresh enumeration without the id and friendly-name filter used elsewhere, so the
            // result can differ from the keys of ConnectedDeviceIds.
            return MediaDevice.GetDevices().Select(d => d.DeviceId).ToList();
        }

        /// <summary>
        /// returns a known device description
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public USBDeviceDescription GetKnownDeviceDescription(string deviceId)
        {
            try
            {
                // An empty id, or no valid entry for it, gives null; lookup exceptions are logged
                // and also give null.
                if (!string.IsNullOrEmpty(deviceId) && HasDeviceDescription(deviceId))
                {
                    return KnownDeviceDescriptions.First(d => d.DeviceId == deviceId);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine($"DeviceManager.GetDeviceDescription failed: {e}", "Error");
            }
            return null;
        }
        #endregion public methods for known device descriptions

        #region notifications
        public NotificationConfiguration NotificationConfiguration5s
        {
            get
            {
                if (notificationConfiguration5s == null)
                {
                    // Five-second popup configuration, used by all four Show helpers below.
                    notificationConfiguration5s = new NotificationConfiguration(
                                                        interval: TimeSpan.FromSeconds(5),
                                                        width: 350,
                                                        height: 150,
                                                        templateKey: "notificationTemplateUSB",
                                                        flowDirection: NotificationFlowDirection.RightBottom);
                }
                return notificationConfiguration5s;
            }
        }

        public NotificationConfiguration NotificationConfiguration120s
        {
            get
            {
                if (notificationConfiguration120s == null)
                {
                    // The interval here is 30 seconds; this configuration is the one
                    // ShowNotification uses when no configuration is passed.
                    notificationConfiguration120s = new NotificationConfiguration(
                                                        interval: TimeSpan.FromSeconds(30),
                                                        width: 350,
                                                        height: 150,
                                                        templateKey: "notificationTemplateUSB",
                                                        flowDirection: NotificationFlowDirection.RightBottom);
                }
                return notificationConfiguration120s;
            }
        }

        public NotificationDialogService DeviceStatusNotification
        {
            get
            {
                if (deviceStatusNotification == null)
                {
                    deviceStatusNotification = new NotificationDialogService();
                }
                return deviceStatusNotification;
            }
        }

        public void ShowNotification(USBNotification notification, NotificationConfiguration configuration = null)
        {
            // A null configuration falls back to NotificationConfiguration120s.
            if (configuration != null)
            {
                DeviceStatusNotification.ShowNotificationWindow(notification, configuration);
            }
            else
            {
                DeviceStatusNotification.ShowNotificationWindow(notification, this.NotificationConfiguration120s);
            }
        }

        /// <summary>
        /// Each of these getters builds a new USBNotification from resource strings on every read,
        /// so callers never share an instance.
        /// </summary>
        public static USBNotification NotificationWaitingForConnection { get { return new USBNotification { Title = Properties.Resources.Text_USBDevice, Message = Properties.Resources.Notification_WaitingForDeviceToConnect }; } }
        public static USBNotification NotificationConnected { get { return new USBNotification { Title = Properties.Resources.Text_USBDevice, Message = Properties.Resources.Notification_DeviceConnected }; } }
        public static USBNotification NotificationDisconnected { get { return new USBNotification { Title = Properties.Resources.Text_USBDevice, Message = Properties.Resources.Notification_DeviceDisconnected }; } }
        public static USBNotification NotificationError { get { return new USBNotification { Title = Properties.Resources.Text_USBDevice, Message = Properties.Resources.Notification_FailedToConnectToDevice }; } }
        public void ShowConnectedNotification(USBDeviceDescription deviceDescription)
        {
            try
            {
                // Earlier popups are cleared before the check, so they disappear even when a null
                // description or one without an id means nothing new is shown.
                DeviceStatusNotification.ClearNotifications();
                if (deviceDescription != null && deviceDescription.HasDeviceId)
                {
                    // Details carries the friendly name so the popup says which device connected.
                    var device = new USBNotification
                    {
                        Title = Properties.Resources.Text_USBDevice,
                        Message = Properties.Resources.Notification_DeviceConnected,
                        Details = deviceDescription.FriendlyName
                    };
                    ShowNotification(device, NotificationConfiguration5s);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine($"MediaDeviceExtensions.ShowConnectedNotification failed: {e} ", "Error");
            }
        }

        public void ShowConnectedNotification()
        {
            try
            {
                DeviceStatusNotification.ClearNotifications();
                ShowNotification(NotificationConnected, NotificationConfiguration5s);
            }
            catch (Exception e)
            {
                Trace.WriteLine($"MediaDeviceExtensions.ShowConnectedNotification failed: {e} ", "Error");
            }
        }

        public void ShowDisconnectNotification(USBDeviceDescription deviceDescription)
        {
            try
            {
                DeviceStatusNotification.ClearNotifications();
                // A null description throws when FriendlyName is read, after the clear has already
                // run; the exception is logged and no popup is shown.
                var device = new USBNotification
                {
                    Title = Properties.Resources.Text_USBDevice,
                    Message = Properties.Resources.Notification_DeviceDisconnected,
                    Details = deviceDescription.FriendlyName
                };
                ShowNotification(device, NotificationConfiguration5s);
            }
            catch (Exception e)
            {
                Trace.WriteLine($"MediaDeviceExtensions.ShowDisconnectNotification failed: {e} ", "Error");
            }
        }

        public void ShowDisconnectNotification()
        {
            try
            {
                DeviceStatusNotification.ClearNotifications();
                // Shows the generic disconnected message without device details, using the
                // five-second configuration.
                ShowNotification(NotificationDisconnected, NotificationConfiguration5s);
            }
            catch (Exception e)
            {
                Trace.WriteLine($"MediaDeviceExtensions.ShowDisconnectNotification failed: {e} ", "Error");
            }
        }

        #endregion
    }
}
