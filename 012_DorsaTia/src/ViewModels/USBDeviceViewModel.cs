/*
 * Wraps one portable media device from the MediaDevices library for the UI. It connects with
 * retries and a cancellable progress dialog, exposes the device's identity with fallbacks, and
 * forwards file and folder calls. After a COM failure, Connect may dispose the underlying device
 * and replace Device with a newly found one of the same id, so callers should read Device again
 * instead of holding on to it. Directory searches are cached per object in two collections, one of
 * misses and one of hits. Most device calls trace and swallow exceptions and return null, false or
 * nothing; GetDirectoryInfo rethrows.
 */
namespace DorsaTia.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Threading;

    using DorsaTia.Extensions;
    using DorsaTia.Managers;
    using DorsaTia.Models;

    /// <summary>
    /// Represents a USB device view model.
    /// </summary>
    /// <seealso cref="ViewModelBase" />
    /// <seealso cref="IDisposable" />
    public class USBDeviceViewModel : ViewModelBase, IDisposable
    {
        #region Fields

        private bool disposedValue; // To detect redundant calls

        /// <summary>
        /// Device root item.
        /// </summary>
        private TreeViewItemDeviceViewModel deviceRoot;

        /// <summary>
        /// The selected folder.
        /// </summary>
        private TreeViewItemViewModel selectedFolder;

        /// <summary>
        /// Lookup keys whose search found nothing; a later lookup with the same key returns null
        /// without searching again. The list is created on first use through BlackList.
        /// </summary>
        private List<string> blackList;
        /// <summary>
        /// Maps lookup keys to the path their search found. This class only ever adds entries, so
        /// both caches keep their answers for the object's lifetime even if folders on the device
        /// change.
        /// </summary>
        private Dictionary<string, string> whiteList;

        #endregion

        /// <summary>
        /// Disposes the tree root, then disconnects and disposes the device and clears Device. Any
        /// exception is swallowed, and disposedValue is set afterwards regardless, so a second call
        /// does nothing even if the first stopped part way. With disposing false, nothing is
        /// released and only the flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    try
                    {
                        // Free any other managed objects here.
                        if (this.deviceRoot != null)
                        {
                            ((System.IDisposable)this.deviceRoot).Dispose();
                        }

                        if (this.Device != null)
                        {
                            if (this.Device?.IsConnected ?? false)
                            {
                                this.Device.Disconnect();
                            }

                            this.Device.Dispose();
                            this.Device = null;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                this.disposedValue = true;
            }
        }

        /// <summary>
        /// Errors from disposal are swallowed here as well, so Dispose never throws to its caller.
        /// </summary>
        public void Dispose()
        {
            try
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// False when there is no device, including after Dispose has cleared it.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return this.Device?.IsConnected ?? false;
            }
        }

        /// <summary>
        /// Gets the device identifier.
        /// </summary>
        public string DeviceId { get; }

        /// <summary>
        /// Gets the device.
        /// </summary>
        public MediaDevices.MediaDevice Device { get; private set; }

        public USBDeviceViewModel(MediaDevices.MediaDevice device)
        {
            this.Device = device;
            // Null when the device or its id is null. Leading and trailing whitespace is removed,
            // and the id lookups in this class compare against this trimmed value.
            this.DeviceId = this.Device?.DeviceId?.Trim();
        }

        public bool IsValid
        {
            get
            {
                if (this.Device != null)
                {
                    // The device is valid when it has a non-empty friendly name, or otherwise a
                    // non-empty description. The name is tested untrimmed, so a name made only of
                    // spaces counts as valid, while FriendlyName falls back to the description for
                    // it.
                    if (string.IsNullOrEmpty(this.Device?.FriendlyName))
                    {
                        return !string.IsNullOrEmpty(this.Device?.Description);
                    }
                    else
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public override string ToString()
        {
            return this.FriendlyName;
        }

        #region -- Device Methods --

        /// <summary>
        /// Returns true at once if the device is already connected. Otherwise it waits half a
        /// second and then makes up to 30 attempts, each failed attempt followed by a one-second
        /// wait. A device that never connects therefore blocks the caller for roughly 30 seconds,
        /// longer when device recreation runs. It returns false when the retries run out or the
        /// user cancels the progress dialog.
        /// </summary>
        public bool Connect()
        {
            // Set by the queued UI callback when cancellation is requested; both the loop
            // condition and the check after each attempt read it.
            var abort = false;

            if (this.Device?.IsConnected ?? false)
            {
                return true;
            }

            var connected = false;

            try
            {
                int retries = 30;

                // Task.Run(...).Wait() blocks the calling thread for the full delay, just as
                // sleeping on it directly would.
                Task.Run(() => Thread.Sleep(500)).Wait();
                // Post-decrement: the test sees 30 down to 1, so the body runs 30 times with
                // retries at 29 down to 0 inside it.
                while (retries-- > 0 && !abort)
                {
                    try
                    {
                        // When Device is null, this call and the check below do nothing, and the
                        // pass only waits.
                        this.Device?.Connect();

                        // If the device is connected, break the loop
                        if (this.Device != null && this.Device.IsConnected)
                        {
                            // connected is set only here; the COM recovery path returns true
                            // directly instead.
                            connected = true;
                            break;
                        }

                        // If the device is not connected, sleep for a second, and try reconnect
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Do not open progress if only a few seconds left
                            if (MainViewModel.GetMainWindow() != null && retries < 28)
                            {
                                // The callback reads retries when it runs, not when it was queued.
                                // If it runs promptly, the dialog opens on the third failed
                                // attempt, with retries at 27 and starting position 30 - 27 = 3 of
                                // 30. Cancellation is only noticed once the dialog is open.
                                if (!ProgressInfoManager.Current.IsOpen)
                                {
                                    ProgressInfoManager.Current.Open(MainViewModel.GetMainWindow(), 0, 30, 30 - retries, Properties.Resources.Progress_WaitingForUSBDevice, null, "Connect");
                                }

                                ProgressInfoManager.Current.IncrementProgress("Connect");
                                if (ProgressInfoManager.Current.IsCancellationRequested)
                                {
                                    abort = true;
                                }
                            }
                        }));

                        // The callback runs on the UI thread. Called there, this loop blocks it, so
                        // the callback and pending input are let run here and abort set by it is
                        // seen on this pass; called from a worker thread, it is seen on a later pass.
                        if (System.Windows.Application.Current.Dispatcher.CheckAccess())
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
                        }

                        if (abort)
                        {
                            // Returning here still runs the finally block below, which closes the
                            // dialog.
                            return false;
                        }
                    }
                    catch (COMException ex)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("USBDeviceViewModel.Connect failed: {0}", ex), "Warning");

                        // Possibly 0x80070070 There's not enough space on the disk... even though there is...
                        if (this.Device != null)
                        {
                            // Replaces Device with a newly found device of the same id, or with
                            // null when none is found. After null, the remaining passes only wait
                            // and Connect ends with false. A found but unconnected device is
                            // retried by the next passes.
                            this.Device = this.TryRecreateDevice(this.Device);

                            // If reconnect success, then break the connect loop
                            if (this.Device != null)
                            {
                                if (this.Device.IsConnected)
                                {
                                    // Leaves through the finally block, so the dialog is closed on
                                    // this path too.
                                    return true;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("USBDeviceViewModel.Connect failed: {0}", ex), "Warning");
                    }

                    // Reached after every failed attempt, including those that threw; a successful
                    // attempt leaves earlier through break or return.
                    Task.Run(() => Thread.Sleep(1000)).Wait();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("USBDeviceViewModel.Connect failed: {0}", ex), "Warning");
            }
            finally
            {
                // Queued with BeginInvoke, and skipped when there is no Application, so closing
                // does not wait on the UI thread. It is queued even when the dialog was never
                // opened.
                System.Windows.Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ProgressInfoManager.Current.Close(false, "Connect");
                }));
            }

            return connected;
        }

        /// <summary>
        /// Disconnects and disposes the given device, ignoring errors from each step, and waits
        /// three seconds. It then looks among the attached devices for one with this view model's
        /// id and connects it. It returns that device, which may still be unconnected if Connect
        /// threw, or null when no attached device matches. The old device is disposed either way.
        /// </summary>
        private MediaDevices.MediaDevice TryRecreateDevice(MediaDevices.MediaDevice device)
        {
            try
            {
                // At least try to disconnect USB nicely...
                try
                {
                    device?.Disconnect();
                }
                catch
                {
                }

                // At last dispose the device...
                try
                {
                    device?.Dispose();
                }
                catch
                {
                }

                // And clear it...
                try
                {
                    device = null;
                }
                catch
                {
                }

                // And wait a seconds for a sec before trying...
                Task.Run(() =>
                {
                    Thread.Sleep(3000);
                }).Wait();

                // Matching is by exact string equality against the trimmed DeviceId.
                device = MediaDevices.MediaDevice.GetDevices().FirstOrDefault(d => d.DeviceId == this.DeviceId);

                // Then try connecting again...
                if (device != null)
                {
                    device.Connect();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("USBDeviceViewModel.TryRecreateDevice failed: {0}", ex), "Warning");
            }

            return device;
        }

        /// <summary>
        /// Pending operations are cancelled before disconnecting; nothing is done when there is no
        /// device or it is not connected.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if (this.Device?.IsConnected ?? false)
                {
                    this.Device.Cancel();
                    this.Device.Disconnect();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("USBDeviceViewModel.Disconnect failed: {0}", ex), "Warning");
            }
        }

        public void Cancel()
        {
            try
            {
                // With no device this throws, and the error is traced instead of being raised to
                // the caller.
                this.Device.Cancel();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("USBDeviceViewModel.Cancel failed: {0}", ex), "Warning");
            }
        }

        /// <summary>
        /// Built and selected from the current Device on first read. Later reads return the same
        /// node even if Connect has since replaced Device, and even after Dispose. Property change
        /// notification on this view model is suspended while the node is built and selected, and
        /// it is restored in finally even if construction throws.
        /// </summary>
        public TreeViewItemDeviceViewModel DeviceRoot
        {
            get
            {
                if (this.deviceRoot == null)
                {
                    try
                    {
                        this.IsPropertyChangedSuspended = true;

                        this.deviceRoot = new TreeViewItemDeviceViewModel(this.Device);
                        this.deviceRoot.IsSelected = true;
                    }
                    finally
                    {
                        this.IsPropertyChangedSuspended = false;
                    }
                }

                return this.deviceRoot;
            }
        }

        public TreeViewItemViewModel SelectedFolder
        {
            get
            {
                return this.selectedFolder;
            }

            set
            {
                this.SetProperty(ref this.selectedFolder, value);
            }
        }

        public bool HasChildren
        {
            get
            {
                // Reading this builds the device tree root if it does not exist yet.
                return this.DeviceRoot != null && this.DeviceRoot.HasChildren;
            }
        }

        public string FriendlyName
        {
            get
            {
                try
                {
                    // Example: a friendly name of "  " trims to empty, so the trimmed description
                    // is returned instead. Null is returned when reading the device throws.
                    var friendlyName = this.Device?.FriendlyName?.Trim();
                    return !string.IsNullOrEmpty(friendlyName) ? friendlyName : this.Device?.Description?.Trim();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("USBDeviceViewModel.FriendlyName.Get failed: {0}", ex), "Error");
                }

                return null;
            }
        }

        public string Description
        {
            get
            {
                try
                {
                    // The raw friendly name is compared exactly against one fixed value. For that
                    // device, fixed text replaces the reported description, and the Manufacturer
                    // and Model getters below do the same.
                    if (this.Device?.FriendlyName == "zūmo XT")
                    {
                        return "zūmo XT";
                    }

                    return this.Device?.Description?.Trim();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("USBDeviceViewModel.Description.Get failed: {0}", ex), "Error");
                }

                return null;
            }
        }

        public string Manufacturer
        {
            get
            {
                try
                {
                    if (this.Device?.FriendlyName == "zūmo XT")
                    {
                        return "Garmin";
                    }

                    return this.Device?.Manufacturer?.Trim();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("USBDeviceViewModel.Manufacturer.Get failed: {0}", ex), "Error");
                }

                return null;
            }
        }

        public string Model
        {
            get
            {
                try
                {
                    if (this.Device?.FriendlyName == "zūmo XT")
                    {
                        return "zūmo XT";
                    }

                    return this.Device?.Model?.Trim();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("USBDeviceViewModel.Model.Get failed: {0}", ex), "Error");
                }

                return null;
            }
        }

        public string SerialNumber
        {
            get
            {
                try
                {
                    // Unlike the other identity properties, this value is returned untrimmed.
                    return this.Device?.SerialNumber;
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("USBDeviceViewModel.SerialNumber.Get failed: {0}", ex), "Error");
                }

                return null;
            }
        }

        public bool IsKnownDevice
        {
            get
            {
                // Has no try block, so an exception from the device manager reaches the caller.
                return DeviceManager.Current.KnownDeviceDescriptions.Any(d => d.DeviceId == this.DeviceId);
            }
        }

        /// <summary>
        /// Known ids return the stored description. For other ids, a new description is built from
        /// the live values without model or serial number, and it is not added to the known list
        /// here. Returns null when anything throws.
        /// </summary>
        public USBDeviceDescription GetDeviceDescription()
        {
            try
            {
                if (this.IsKnownDevice)
                {
                    return DeviceManager.Current.KnownDeviceDescriptions.FirstOrDefault(d => d.DeviceId == this.DeviceId);
                }
                else
                {
                    return new USBDeviceDescription()
                    {
                        DeviceId = this.DeviceId,
                        FriendlyName = this.FriendlyName,
                        Description = this.Description,
                        Manufacturer = this.Manufacturer
                    };
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("USBDeviceViewModel.GetDeviceDescription failed: {0}", ex), "Error");
            }

            return null;
        }

        public MediaDevices.MediaDirectoryInfo GetDirectoryInfo(string path)
        {
            try
            {
                return this.Device.GetDirectoryInfo(path);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("USBDeviceViewModel.GetDirectoryInfo failed: {0}", ex), "Warning");
                // The exception is traced and then rethrown, so unlike the neighbouring wrappers,
                // callers receive it.
                throw ex;
            }
        }

        public List<string> BlackList
        {
            get
            {
                if (this.blackList == null)
                {
                    this.blackList = new List<string>();
                }

                return this.blackList;
            }
        }

        public Dictionary<string, string> WhiteList
        {
            get
            {
                if (this.whiteList == null)
                {
                    this.whiteList = new Dictionary<string, string>();
                }

                return this.whiteList;
            }
        }

        /// <summary>
        /// Returns the cached answer for this exact string if there is one. Otherwise it searches
        /// the device three levels deep and caches the outcome, whether a miss or a hit. Keys are
        /// compared with case-sensitive ordinal equality, and these caches are shared with the
        /// two-argument overload. When the search throws, null is returned and nothing is cached,
        /// so the next call searches again.
        /// </summary>
        public string TryFindDirectory(string directory)
        {
            try
            {
                if (this.BlackList.Any(d => d == directory))
                {
                    return null;
                }
                else if (this.WhiteList.Any(d => d.Key == directory))
                {
                    return this.WhiteList.First(d => d.Key == directory).Value;
                }
                else
                {
                    var result = DorsaTia.Extensions.MediaDeviceExtensions.TryFindDirectory(this.Device, directory, 3);
                    if (result == null)
                    {
                        this.BlackList.Add(directory);
                    }
                    else
                    {
                        // The key cannot already be present, because a cached key returns above;
                        // Dictionary.Add would throw on a duplicate.
                        this.WhiteList.Add(directory, result);
                    }

                    return result;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("USBDeviceViewModel.TryFindDirectory failed: {0}", ex), "Error");
            }

            return null;
        }

        /// <summary>
        /// Looks the directory up directly under the parent, else searches for its name from the
        /// root. The cache is keyed on the combined path, so a result for one parent, or for a
        /// root-level lookup, does not answer for another.
        /// </summary>
        public string TryFindDirectory(TreeViewItemViewModel parent, string directory)
        {
            try
            {
                // Example: parent path \A\ and directory B give the key \A\B. If directory is
                // itself rooted, Path.Combine returns it unchanged.
                string dirWithBackslash = Path.Combine(parent.FullNameWithBackSlash, directory);
                if (this.BlackList.Any(d => d == dirWithBackslash))
                {
                    return null;
                }
                else if (this.WhiteList.Any(d => d.Key == dirWithBackslash))
                {
                    return this.WhiteList.First(d => d.Key == dirWithBackslash).Value;
                }
                else
                {
                    // The device search matches bare names, so it is given the name and only
                    // runs when the directory is not directly under the parent.
                    var result = this.DirectoryExists(dirWithBackslash)
                        ? dirWithBackslash
                        : DorsaTia.Extensions.MediaDeviceExtensions.TryFindDirectory(this.Device, directory, 3);
                    if (result == null)
                    {
                        this.BlackList.Add(dirWithBackslash);
                    }
                    else
                    {
                        this.WhiteList.Add(dirWithBackslash, result);
                    }

                    return result;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("USBDeviceViewModel.TryFindDirectory failed: {0}", ex), "Error");
            }

            return null;
        }

        /// <summary>
        /// An uncached search at a depth the caller chooses; returns null on error.
        /// </summary>
        public string TryFindDirectory(string directory, int depth)
        {
            try
            {
                return DorsaTia.Extensions.MediaDeviceExtensions.TryFindDirectory(this.Device, directory, depth);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("USBDeviceViewModel.TryFindDirectory failed: {0}", ex), "Error");
            }

            return null;
        }

        public string TryFindFile(string file)
        {
            try
            {
                return DorsaTia.Extensions.MediaDeviceExtensions.TryFindFile(this.Device, file);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("USBDeviceViewModel.TryFindFile failed: {0}", ex), "Error");
            }

            return null;
        }

        /// <summary>
        /// Returns false both when the directory is absent and when the check fails, so the result
        /// cannot tell the two apart.
        /// </summary>
        public bool DirectoryExists(string directory)
        {
            try
            {
                return this.Device.DirectoryExists(directory);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("USBDeviceViewModel.DirectoryExists failed: {0}", ex), "Error");
            }

            return false;
        }

        public bool FileExists(string file)
        {
            try
            {
                // Like DirectoryExists, this returns false both for a missing file and for a
                // failed check.
                return this.Device.FileExists(file);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("USBDeviceViewModel.FileExists failed: {0}", ex), "Error");
            }

            return false;
        }

        /// <summary>
        /// Returns true only when the upload call returns without throwing.
        /// </summary>
        public bool UploadFile(Stream stream, string path)
        {
            try
            {
                this.Device.UploadFile(stream, path);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("USBDeviceViewModel.UploadFile failed: {0}", ex), "Error");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null on error.
        /// </summary>
        public string GetUniqueFilename(string filePath)
        {
            try
            {
                return DorsaTia.Extensions.MediaDeviceExtensions.GetUniqueFilename(this.Device, filePath);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("USBDeviceViewModel.GetUniqueFilename failed: {0}", ex), "Error");
            }

            return null;
        }

        public void DeleteFile(string fullName)
        {
            try
            {
                // Failures are only traced, so the caller cannot tell whether the file was
                // deleted; CreateDirectory below behaves the same way.
                this.Device.DeleteFile(fullName);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("USBDeviceViewModel.DeleteFile failed: {0}", ex), "Error");
            }
        }

        public void DeleteDirectory(string fullName)
        {
            try
            {
                // The second argument is false, so the library is asked not to delete recursively;
                // any failure is only traced.
                this.Device.DeleteDirectory(fullName, false);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("USBDeviceViewModel.DeleteDirectory failed: {0}", ex), "Error");
            }
        }

        public void CreateDirectory(string path)
        {
            try
            {
                this.Device.CreateDirectory(path);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("USBDeviceViewModel.CreateDirectory failed: {0}", ex), "Error");
            }
        }

        public void DownloadFile(string source, string target)
        {
            try
            {
                // The method is called through the library's extension class directly, not in
                // extension-method form.
                MediaDevices.MediaDeviceExtentions.DownloadFile(this.Device, source, target);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("USBDeviceViewModel.DownloadFile failed: {0}", ex), "Error");
            }
        }

        public MediaDevices.MediaDirectoryInfo GetRootDirectory()
        {
            try
            {
                // Returns null when the call throws.
                return this.Device.GetRootDirectory();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("USBDeviceViewModel.GetRootDirectory failed: {0}", ex), "Error");
            }

            return null;
        }

        /// <summary>
        /// Returns null, not an empty sequence, when the call throws, so callers must check for
        /// null; the overload below does the same.
        /// </summary>
        public IEnumerable<string> EnumerateFiles(string path)
        {
            try
            {
                return this.Device.EnumerateFiles(path);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("USBDeviceViewModel.EnumerateFiles failed: {0}", ex), "Error");
            }

            return null;
        }

        public IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            try
            {
                return this.Device.EnumerateFiles(path, searchPattern, searchOption);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("USBDeviceViewModel.EnumerateFiles failed: {0}", ex), "Error");
            }

            return null;
        }

        #endregion -- Device Methods --
    }
}
