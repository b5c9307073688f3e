/*
 * Connects a USB media device in response to device-change messages and keeps the window title,
 * the connected flag and the current device description in step with it. It also runs a
 * timer-driven license and tile-token check, and a cross-fade that swaps the map's foreground tile
 * layer. Every device path reads and writes the shared DeviceManager.Current state (the added and
 * removed id lists, the known descriptions and CurrentDeviceId) and mirrors the chosen description
 * into SettingsViewModel.CurrentDeviceDescription. The map refresh sets IsCrossFadeMapLayerFadeOut
 * and starts CrossFadeMapLayerTimer. DoCrossFadeMapLayer then fades the layer out, removes it,
 * adds it back, and fades it in on later ticks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Maps.MapControl.WPF;
using DorsaTia.Contracts;
using DorsaTia.Diagnostics;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.Managers;
using DorsaTia.Messages;
using DorsaTia.Models;

namespace DorsaTia.ViewModels
{
    public partial class MainViewModel : ViewModelBase, IPopupCommandProvider, IPopupProvider
    {
        /// <summary>
        /// OnUsbDevicesChanged
        /// </summary>
        private async void OnUsbDevicesChanged(USBDevicesChangedMessage message)
        {
            // A null message is ignored. Otherwise the action picks one path: Added is awaited,
            // while Removed, Selected and Refresh start async void methods that run on without
            // being awaited, so each of them catches and logs its own exceptions.
            if (message is null)
            {
                return;
            }

            switch (message.Action)
            {
                case UsbDevicesAction.Added:
                    // Only devices that already have a known description are connected here; an
                    // added device that is unknown leaves the state as it was.
                    await this.TryConnectAnyDevice();
                    break;

                case UsbDevicesAction.Removed:
                    DeviceDisconnected();
                    break;

                case UsbDevicesAction.Selected:
                    // The message's description may be null, and DeviceConnect then falls back to
                    // the last connected description.
                    this.DeviceConnect(message.DeviceDescription);
                    break;

                case UsbDevicesAction.Refresh:
                    DeviceRefreshAsync();
                    break;
            }
        }

        /// <summary>
        /// TryConnectAnyDevice()
        /// </summary>
        private async Task TryConnectAnyDevice()
        {
            // connect a newly added device right away
            try
            {
                // The added entries are copied with ToList before the loop, and they are walked in
                // reverse of their stored order, using each entry's Key as a device id. The first
                // id that has a view model and passes TryConnectKnownDevice becomes the connected
                // device, and the method returns at once, so at most one notification is shown.
                if (DeviceManager.Current.AddedDeviceIds.Any())
                {
                    foreach (var deviceId in DeviceManager.Current.AddedDeviceIds.Reverse().ToList().Select(d => d.Key))
                    {
                        var viewModel = DeviceManager.Current.Devices.FirstOrDefault(d => d.DeviceId == deviceId);
                        if (viewModel != null)
                        {
                            if (await this.TryConnectKnownDevice(viewModel) == true)
                            {
                                // TryConnectKnownDevice does not set the connected flag itself, so
                                // it is set here and the change is raised explicitly for the
                                // bindings.
                                IsDeviceConnected = true;
                                this.OnPropertyChanged(nameof(IsDeviceConnected));
                                DeviceManager.Current.ShowConnectedNotification(DeviceManager.Current.CurrentDeviceDescription);
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.DeviceConnected failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// DeviceRefreshAsync
        /// </summary>
        private async void DeviceRefreshAsync()
        {
            try
            {
                // With no current description, a full device search runs. With one, the code only
                // checks whether that device id is still listed by the media device enumeration.
                if (DeviceManager.Current.HasCurrentDeviceDescription == false)
                {
                    await this.TryConnectDevice();

                    // TryConnectDevice sets IsDeviceConnected, and that flag decides which branch
                    // runs here. On failure TryConnectDevice has already reset the title, and
                    // setting it again here gives the same plain text.
                    if (IsDeviceConnected == true)
                    {
                        if (SettingsViewModel.CurrentDeviceDescription != null)
                        {
                            DeviceManager.Current.ShowConnectedNotification(SettingsViewModel.CurrentDeviceDescription);
                        }
                    }
                    else
                    {
                        ApplicationTitle = $"Dorsatia {VersionHelper.GetDisplayText()}";
                        return;
                    }
                }
                else
                {
                    var deviceId = DeviceManager.Current.CurrentDeviceId;
                    // A device that has vanished leaves the title and flag untouched in this
                    // branch; DeviceDisconnected handles that case.
                    var device = MediaDevices.MediaDevice.GetDevices().FirstOrDefault(d => d.DeviceId == deviceId);
                    if (device != null)
                    {
                        var friendlyName = DeviceManager.Current.CurrentDeviceDescription.FriendlyName;
                        ApplicationTitle = $"Dorsatia {VersionHelper.GetDisplayText()} - {friendlyName}";
                        IsDeviceConnected = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.DeviceRefresh failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// DeviceDisconnected()
        /// </summary>
        private async void DeviceDisconnected()
        {
            try
            {
                // One disconnect notification is shown for each removed entry. It uses the stored
                // description when the id is known and the generic form otherwise.
                if (DeviceManager.Current.RemovedDeviceIds.Any())
                {
                    foreach (var deviceDescription in DeviceManager.Current.RemovedDeviceIds.ToList())
                    {
                        var device = DeviceManager.Current.GetKnownDeviceDescription(deviceDescription.Key);
                        if (device != null)
                        {
                            DeviceManager.Current.ShowDisconnectNotification(device);
                        }
                        else
                        {
                            DeviceManager.Current.ShowDisconnectNotification();
                        }

                        // The one-second sleep runs on a pool thread and is awaited, so
                        // notifications are spaced about a second apart without blocking the
                        // calling thread. For example, three removed ids take about three seconds
                        // before the state check below.
                        await Task.Factory.StartNew(() => System.Threading.Thread.Sleep(1000));
                    }
                }

                // The default is true, so when there is no current description the title and the
                // current id are left alone. Only a current device that is no longer enumerated
                // counts as disconnected.
                var isConnected = true;
                if (DeviceManager.Current.HasCurrentDeviceDescription == true)
                {
                    var deviceId = DeviceManager.Current.CurrentDeviceId;
                    var device = MediaDevices.MediaDevice.GetDevices().FirstOrDefault(d => d.DeviceId == deviceId);
                    isConnected = device != null;
                }

                if (isConnected == false)
                {
                    ApplicationTitle = $"Dorsatia {VersionHelper.GetDisplayText()}";
                    // Clearing CurrentDeviceId makes the current device unknown again, so later
                    // refresh paths take the full search.
                    DeviceManager.Current.CurrentDeviceId = null;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.DeviceDisconnected failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// DeviceConnect()
        /// </summary>
        private async void DeviceConnect(USBDeviceDescription deviceDescription)
        {
            try
            {
                if (deviceDescription == null)
                {
                    // With no explicit description, the last connected description is used, but
                    // only when the device list is not empty. If nothing turns up, nothing
                    // changes.
                    if (DeviceManager.Current.Devices.Any())
                    {
                        deviceDescription = DeviceManager.Current.ConnectedDeviceDescriptions.LastOrDefault();
                    }

                    if (deviceDescription == null)
                    {
                        return;
                    }
                }

                // The description is matched to a live view model by DeviceId. If the device is no
                // longer listed, the call ends without connecting.
                var device = DeviceManager.Current.Devices.FirstOrDefault(d => d.DeviceId == deviceDescription.DeviceId);
                if (device != null)
                {
                    if (await DeviceManager.Current.ConnectDeviceAsync(device) == true)
                    {
                        ApplicationTitle = $"{Properties.Resources.Title} {VersionHelper.GetDisplayText()} - {device.FriendlyName.GetTrimmedString()}";

                        // The description is stored only when its id is not registered yet, so
                        // selecting the same device again adds no duplicate.
                        if (DeviceManager.Current.HasDeviceDescription(device.DeviceId) == false)
                        {
                            DeviceManager.Current.AddDeviceDescription(deviceDescription);
                        }

                        // Manager, settings, flag and notification are updated only after
                        // ConnectDeviceAsync reports success. A failed connect changes nothing
                        // apart from what the manager itself does.
                        DeviceManager.Current.CurrentDeviceId = deviceDescription.DeviceId;
                        SettingsViewModel.CurrentDeviceDescription = deviceDescription;
                        this.IsDeviceConnected = true;
                        DeviceManager.Current.ShowConnectedNotification(deviceDescription);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.DeviceConnect failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// TryConnectDevice
        /// </summary>
        private async Task TryConnectDevice()
        {
            try
            {
                var isConnected = false;
                // Devices without a friendly name are skipped in both passes. An empty list falls
                // straight to the final check, which clears the flag and resets the title.
                var devices = DeviceManager.Current.Devices.Where(d => string.IsNullOrEmpty(d.FriendlyName) == false).ToList();
                if (devices != null && devices.Any())
                {
                    try
                    {
                        // prefer a known device
                        foreach (var device in devices.ToList())
                        {
                            // In the first pass the first device whose id appears among the known
                            // descriptions wins, in list order. It is marked connected without a
                            // connect call when its description is already stored.
                            var isKnownDevice = DeviceManager.Current.KnownDeviceDescriptions.Any(d => d.DeviceId == device.DeviceId);
                            if (isKnownDevice == true)
                            {
                                ApplicationTitle = $"{Properties.Resources.Title} {VersionHelper.GetDisplayText()} - {device.FriendlyName.GetTrimmedString()}";
                                var deviceDescription = DeviceManager.Current.GetKnownDeviceDescription(device.DeviceId);
                                // When the known check passes but no description comes back, one
                                // is built. The device is connected, the description is made from
                                // its identity fields and the configured GPX, memory card GPX, POI
                                // and screenshot folders, and then the device is disconnected and
                                // the description is stored.
                                if (deviceDescription == null)
                                {
                                    // The memory card folder lookup is awaited synchronously and
                                    // written into the settings before the description reads it
                                    // back, so the new description picks up this device's value.
                                    Properties.Settings.Default.SupportedDeviceGPXFolderMemoryCard = DeviceHelper.TryGetGpxFolderMemoryCard(device).GetAwaiter().GetResult();
                                    await DeviceManager.Current.ConnectDeviceAsync(device);
                                    if (device.IsConnected == true)
                                    {
                                        deviceDescription = new USBDeviceDescription(device.DeviceId, device.SerialNumber, device.Model, device.Manufacturer, device.Description, device.FriendlyName, Properties.Settings.Default.SupportedDeviceGPXFolder, Properties.Settings.Default.SupportedDeviceGPXFolderMemoryCard, Properties.Settings.Default.SupportedDevicePOIFolder, Properties.Settings.Default.SupportedScreenShotFolder);
                                        DeviceManager.Current.TryDisconnectDevice(device);
                                        DeviceManager.Current.AddDeviceDescription(deviceDescription);
                                        SettingsViewModel.CurrentDeviceDescription = deviceDescription;
                                    }
                                }
                                else
                                {
                                    SettingsViewModel.CurrentDeviceDescription = deviceDescription;
                                }
                                DeviceManager.Current.CurrentDeviceId = device.DeviceId;
                                isConnected = this.IsDeviceConnected = true;
                                break;
                            }
                        }

                        // is the preferred device still disconnected - connect to any
                        if (isConnected == false)
                        {
                            // The second pass lists the devices again, because the first pass may
                            // have connected and disconnected some of them.
                            devices = DeviceManager.Current.Devices.Where(d => string.IsNullOrEmpty(d.FriendlyName) == false).ToList();
                            if (devices != null && devices.Any())
                            {
                                foreach (var device in devices.ToList())
                                {
                                    // A device with a stored description is accepted at once and
                                    // no connect is attempted. The settings description is
                                    // replaced only when it differs, so an equal one raises no
                                    // change.
                                    if (DeviceManager.Current.HasDeviceDescription(device.DeviceId) == true)
                                    {
                                        // any device that allows access to known gpx files
                                        ApplicationTitle = $"{Properties.Resources.Title} {VersionHelper.GetDisplayText()} - {device.Model.GetTrimmedString()}";
                                        if (DeviceManager.Current.HasDeviceDescription(device.DeviceId) == true)
                                        {
                                            var deviceDescription = DeviceManager.Current.GetKnownDeviceDescription(device.DeviceId);
                                            {
                                                if (deviceDescription.Equals(SettingsViewModel.CurrentDeviceDescription) == false)
                                                {
                                                    SettingsViewModel.CurrentDeviceDescription = deviceDescription;
                                                }
                                            }

                                            isConnected = this.IsDeviceConnected = true;
                                            break;
                                        }
                                    }
                                    else
                                    if (await DeviceManager.Current.IsSupportedDevice(device, Properties.Settings.Default.SupportedDevice) == true)
                                    {
                                        try
                                        {
                                            await DeviceManager.Current.ConnectDeviceAsync(device);

                                            if (device.IsConnected == true && !string.IsNullOrEmpty(Properties.Settings.Default.SupportedDeviceGPXFolder) && device.DirectoryExists(Properties.Settings.Default.SupportedDeviceGPXFolder) == true)
                                            {
                                                ApplicationTitle = $"{Properties.Resources.Title} {VersionHelper.GetDisplayText()} - {Properties.Settings.Default.SupportedDevice}";
                                                isConnected = this.IsDeviceConnected = true;

                                                // When the settings already hold a valid description
                                                // and this device id is not registered, that
                                                // settings description is stored and the loop ends
                                                // here, without building a new one from the device.
                                                if (DeviceManager.Current.HasDeviceDescription(device.DeviceId) == false && SettingsViewModel.CurrentDeviceDescription != null && SettingsViewModel.CurrentDeviceDescription.IsValid == true)
                                                {
                                                    DeviceManager.Current.AddDeviceDescription(SettingsViewModel.CurrentDeviceDescription);
                                                    break;
                                                }
                                                // Otherwise the device is connected again and a
                                                // fresh description is built from its fields and the
                                                // configured folders. The device is then
                                                // disconnected and the description is stored, the
                                                // same connect, describe, disconnect order as the
                                                // first pass.
                                                await DeviceManager.Current.ConnectDeviceAsync(device);
                                                if (device.IsConnected == true)
                                                {
                                                    var deviceDescription = new USBDeviceDescription
                                                    {
                                                        DeviceId = device.DeviceId,
                                                        SerialNumber = device.SerialNumber,
                                                        Model = device.Model,
                                                        Manufacturer = device.Manufacturer,
                                                        FriendlyName = device.FriendlyName,
                                                        Description = device.Description,
                                                        GpxFolder = Properties.Settings.Default.SupportedDeviceGPXFolder,
                                                        GpxFolderMemoryCard = Properties.Settings.Default.SupportedDeviceGPXFolderMemoryCard,
                                                        POIFolder = Properties.Settings.Default.SupportedDevicePOIFolder,
                                                        ScreenShotFolder = Properties.Settings.Default.SupportedScreenShotFolder
                                                    };
                                                    DeviceManager.Current.TryDisconnectDevice(device);
                                                    DeviceManager.Current.AddDeviceDescription(deviceDescription);
                                                }
                                                DeviceManager.Current.CurrentDeviceId = device?.DeviceId;
                                                break;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failure on one candidate is logged and that device
                                            // is disconnected. The loop then goes on to the next
                                            // device, so one bad device does not stop the search.
                                            Trace.WriteLine($"MainViewModel.TryConnectDevice - ConnectDevice failed: {ex}", "Error");
                                            DeviceManager.Current.TryDisconnectDevice(device);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine($"MainViewModel.TryConnectDevice failed: {ex}", "Error");
                    }
                }

                // Reached after both passes, or after an inner failure was logged. A run that
                // connected nothing always leaves the flag false and the title at the plain
                // product text.
                if (isConnected == false)
                {
                    this.IsDeviceConnected = false;
                    ApplicationTitle = $"Dorsatia {VersionHelper.GetDisplayText()}";
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.TryConnectDevice failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// TryConnectKnownDevice
        /// </summary>
        private async Task<bool> TryConnectKnownDevice(USBDeviceViewModel device)
        {
            try
            {
                // Returns false for null, for an id with no known description, or on any
                // exception. It returns true only after the current description and
                // CurrentDeviceId have been set.
                if (device is null)
                {
                    return false;
                }

                var isKnownDevice = DeviceManager.Current.KnownDeviceDescriptions.Any(d => d.DeviceId == device.DeviceId);
                if (isKnownDevice == true)
                {
                    ApplicationTitle = $"{Properties.Resources.Title} {VersionHelper.GetDisplayText()} - {device.FriendlyName.GetTrimmedString()}";
                    var deviceDescription = DeviceManager.Current.GetKnownDeviceDescription(device.DeviceId);
                    // Same build-and-store path as the first pass of TryConnectDevice. The device
                    // is connected just long enough to create the description from its fields and
                    // the configured folders, and is then disconnected.
                    if (deviceDescription == null)
                    {
                        Properties.Settings.Default.SupportedDeviceGPXFolderMemoryCard = DeviceHelper.TryGetGpxFolderMemoryCard(device).GetAwaiter().GetResult();
                        await DeviceManager.Current.ConnectDeviceAsync(device);
                        if (device.IsConnected == true)
                        {
                            deviceDescription = new USBDeviceDescription(device.DeviceId, device.SerialNumber, device.Model, device.Manufacturer, device.Description, device.FriendlyName, Properties.Settings.Default.SupportedDeviceGPXFolder, Properties.Settings.Default.SupportedDeviceGPXFolderMemoryCard, Properties.Settings.Default.SupportedDevicePOIFolder, Properties.Settings.Default.SupportedScreenShotFolder);
                            DeviceManager.Current.TryDisconnectDevice(device);
                            DeviceManager.Current.AddDeviceDescription(deviceDescription);
                            SettingsViewModel.CurrentDeviceDescription = deviceDescription;
                        }
                    }
                    else
                    {
                        SettingsViewModel.CurrentDeviceDescription = deviceDescription;
                    }
                    // The id is recorded as current even when the connect inside the build path
                    // did not succeed, because true is returned as long as the id is known.
                    DeviceManager.Current.CurrentDeviceId = device.DeviceId;
                    return true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.TryConnectKnownDevice failed: {ex}", "Error");
            }
            return false;
        }

        /// <summary>
        /// TryConnectUnKnownDevice
        /// </summary>
        private async Task<bool> TryConnectUnKnownDevice(USBDeviceViewModel device)
        {
            try
            {
                // The body matches TryConnectKnownDevice step for step. Null, an unknown id or an
                // exception give false, and true means the known description was applied and
                // CurrentDeviceId set.
                if (device is null)
                {
                    return false;
                }

                var isKnownDevice = DeviceManager.Current.KnownDeviceDescriptions.Any(d => d.DeviceId == device.DeviceId);
                if (isKnownDevice == true)
                {
                    ApplicationTitle = $"{Properties.Resources.Title} {VersionHelper.GetDisplayText()} - {device.FriendlyName.GetTrimmedString()}";
                    var deviceDescription = DeviceManager.Current.GetKnownDeviceDescription(device.DeviceId);
                    if (deviceDescription == null)
                    {
                        Properties.Settings.Default.SupportedDeviceGPXFolderMemoryCard = DeviceHelper.TryGetGpxFolderMemoryCard(device).GetAwaiter().GetResult();
                        await DeviceManager.Current.ConnectDeviceAsync(device);
                        if (device.IsConnected == true)
                        {
                            deviceDescription = new USBDeviceDescription(device.DeviceId, device.SerialNumber, device.Model, device.Manufacturer, device.Description, device.FriendlyName, Properties.Settings.Default.SupportedDeviceGPXFolder, Properties.Settings.Default.SupportedDeviceGPXFolderMemoryCard, Properties.Settings.Default.SupportedDevicePOIFolder, Properties.Settings.Default.SupportedScreenShotFolder);
                            DeviceManager.Current.TryDisconnectDevice(device);
                            DeviceManager.Current.AddDeviceDescription(deviceDescription);
                            SettingsViewModel.CurrentDeviceDescription = deviceDescription;
                        }
                    }
                    else
                    {
                        SettingsViewModel.CurrentDeviceDescription = deviceDescription;
                    }
                    DeviceManager.Current.CurrentDeviceId = device.DeviceId;
                    return true;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.TryConnectKnownDevice failed: {ex}", "Error");
            }
            return false;
        }

        #region Private Properties

        /// <summary>
        /// Set while the background license check is running, so a timer tick that arrives during
        /// the awaited check skips starting a second one.
        /// </summary>
        private bool IsFreeEditionCheckActive { get; set; }

        #endregion Private Properties

        #region Private Methods

        /// <summary>
        /// Check license and the servers to keep control over who accesses
        /// </summary>
        private async void DoBackgroundWork(object sender, EventArgs e)
        {
            try
            {
                // The timer is stopped on entry and started again in finally, so ticks do not
                // overlap while the awaited license and token calls run. The early return for a
                // valid license also restarts it.
                this.BackgroundWorkTimer.Stop();
                if (DorsaTia.Properties.Settings.Default.IsTracingEnabled == true)
                {
                    // Trace output is flushed on a pool thread and any flush error is swallowed,
                    // so tracing never breaks the tick.
                    Task.Run(() => { try { Trace.Flush(); } catch { } });
                }

                // The tile service token is requested once per tick while it is missing, with no
                // retries, so a failed fetch is simply tried again on a later tick.
                if (LicenseManager.Current.TileServiceAuthToken == null)
                {
                    await LicenseManager.Current.GetTileServiceAuthTokenAsync(retry: false);
                }

                // With a valid license, only the free-edition binding is refreshed. The rest of
                // the tick is skipped.
                if (LicenseManager.Current.HasValidLicense == true)
                {
                    this.OnPropertyChanged(nameof(IsFreeEditionProperty));
                    return;
                }

                // The online check runs only in the free edition, when no check is in progress,
                // when attempts remain and when user name, email, password and license key are all
                // filled in. Each run uses up one attempt; for example, a count of 3 allows three
                // checks, after which later ticks skip this block.
                if (IsFreeEdition && !this.IsFreeEditionCheckActive && FreeEditionCheckCount > 0 && string.IsNullOrEmpty(Properties.Settings.Default.UserName) == false && string.IsNullOrEmpty(Properties.Settings.Default.Email) == false && string.IsNullOrEmpty(Properties.Settings.Default.Password) == false && string.IsNullOrEmpty(Properties.Settings.Default.CurrentLicenseKey) == false && LicenseManager.Current.HasValidLicense == false)
                {
                    this.IsFreeEditionCheckActive = true;
                    FreeEditionCheckCount--;

                    var licenseWatch = System.Diagnostics.Stopwatch.StartNew();
                    // The license open is limited by TimeoutAfter to 30 seconds, and the elapsed
                    // time and result are recorded for the startup timing log.
                    await LicenseManager.Current.Open().TimeoutAfter(TimeSpan.FromSeconds(30));
                    licenseWatch.Stop();
                    StartupTiming.Mark($"Lizenzpruefung im Hintergrund: {licenseWatch.ElapsedMilliseconds} ms, " +
                        $"Ergebnis: {(LicenseManager.Current.HasValidLicense ? "gueltig" : "UNGUELTIG")}");
                    this.OnPropertyChanged(nameof(IsFreeEditionProperty));
                    this.IsFreeEditionCheckActive = false;
                }

                if (IsFreeEdition == false)
                {
                    if (LicenseManager.Current.TileServiceAuthToken == null)
                    {
                        await LicenseManager.Current.GetTileServiceAuthTokenAsync(retry: false);
                    }

                    // The exchange turns UpdateMapModesInterlock from 0 to 1 and runs the map mode
                    // update only for the caller that saw 0. While the field stays 1, later ticks
                    // skip the update.
                    if (Interlocked.CompareExchange(ref UpdateMapModesInterlock, 1, 0) == 0)
                    {
                        StartupTiming.Mark("Kartenmodi werden aktualisiert (Lizenz gueltig)");
                        this.MapModesViewModel.UpdateMapViewModels();
                    }

                    this.OnPropertyChanged(nameof(IsFreeEditionProperty));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.DoBackgroundWork failed: {ex}", "Error");
            }
            finally
            {
                this.BackgroundWorkTimer.Start();
            }
        }

        /// <summary>
        /// Refresh map after downloads are complete to switch the tile layout that a newer version is available, this creates a overhead for the scheduler to regenerate the map
        /// the refresh is using a transitional cross fading.
        /// </summary>
        private void DoRefreshMapAfterDownloadsCompleted(object sender, EventArgs e)
        {
            try
            {
                // A pending refresh starts one cross-fade and clears the flag, so the next tick of
                // this handler finds nothing to do. Without a pending refresh, the refresh timer
                // is just stopped.
                if (this.IsRefreshMapRequired == true)
                {
                    // The cross-fade timer is stopped before it is possibly restarted, so a fade
                    // already running starts over from the fade-out direction rather than running
                    // twice.
                    this.CrossFadeMapLayerTimer.Stop();
                    this.IsRefreshMapRequired = false;
                    if (this.RefreshMapTimer.IsEnabled == true)
                    {
                        this.RefreshMapTimer.Stop();
                    }
                    var foregroundLayers = this.Map.Children.OfType<MapTileLayer>().ToList();
                    if (foregroundLayers != null && foregroundLayers.Any())
                    {
                        // The fade starts only when a tile layer on the map also implements
                        // IForegroundTileLayer. Maps with plain tile layers only are left as they
                        // are.
                        if (foregroundLayers.OfType<IForegroundTileLayer>().FirstOrDefault() as MapTileLayer != null)
                        {
                            // fade the foreground layers
                            this.IsCrossFadeMapLayerFadeOut = true;
                            this.CrossFadeMapLayerTimer.Start();
                        }
                    }
                }
                else
                {
                    RefreshMapTimer.Stop();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.DoRefreshMapAfterDownloadsCompleted failed: {ex}", "Error");
            }
        }
        #endregion

        #region Private Tile Layer Cross Fade Methods
        /// <summary>
        /// Holds the foreground layer removed at the end of a fade-out until the next tick adds it
        /// back. Each tick that finds a layer on the map clears it first.
        /// </summary>
        private MapTileLayer CurrentForegroundLayer { get; set; }
        /// <summary>
        /// Refresh map after downloads are complete to switch the tile layout that a newer version is available, this creates a overhead for the scheduler to regenerate the map
        /// the refresh is using a transitional cross fading.
        /// </summary>
        private void DoCrossFadeMapLayer(object sender, EventArgs e)
        {
            try
            {
                // Each tick acts on the first foreground layer on the map. The same timer drives
                // fade-out, removal, re-adding and fade-in in turn, chosen by
                // IsCrossFadeMapLayerFadeOut and by whether a layer is found.
                var tileLayer = this.Map.Children.OfType<IForegroundTileLayer>().Cast<MapTileLayer>().FirstOrDefault();
                if (tileLayer != null)
                {
                    this.CurrentForegroundLayer = null;
                    if (this.IsCrossFadeMapLayerFadeOut == true)
                    {
                        var opacity = tileLayer.Opacity - 0.1;
                        // Opacity moves in steps of 0.1 and is rounded to one decimal, so repeated
                        // subtraction lands exactly on 0.0 and addition on 1.0 instead of leaving
                        // tiny binary remainders that would miss the comparisons. Starting from
                        // 1.0, ten ticks reach 0.0.
                        tileLayer.Opacity = Math.Round(opacity, 1);
                        if (tileLayer.Opacity <= 0.0)
                        {
                            tileLayer.Opacity = 0.0;
                            // At zero opacity the layer is taken off the map and kept in
                            // CurrentForegroundLayer. The next tick then finds no foreground layer
                            // and takes the re-add branch.
                            this.Map.Children.Remove(tileLayer);
                            this.CurrentForegroundLayer = tileLayer;
                        }
                    }
                    else
                    {
                        var opacity = tileLayer.Opacity + 0.1;
                        tileLayer.Opacity = Math.Round(opacity, 1);
                    }

                    // Fade-in ends at full opacity. The timer stops, the map is re-laid out, and
                    // the mode is set back to fade-out for the next refresh. As a worked example,
                    // a full cycle from 1.0 takes 10 ticks out, 1 tick to re-add and 10 ticks in.
                    if (tileLayer.Opacity >= 1.0)
                    {
                        tileLayer.Opacity = 1.0;
                        this.CrossFadeMapLayerTimer.Stop();
                        this.Map.InvalidateArrange();
                        this.IsCrossFadeMapLayerFadeOut = true;
                    }
                }
                else
                {
                    if (this.CurrentForegroundLayer != null)
                    {
                        // The removed layer is added back at zero opacity, the other map elements
                        // are refreshed, and the fade-in direction is set for the following ticks.
                        this.Map.Children.Add(this.CurrentForegroundLayer);
                    }
                    this.RefreshMapElements(false);
                    this.IsCrossFadeMapLayerFadeOut = false;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.DoCrossFadeMapLayer failed: {ex}", "Error");
            }
        }

        /// <summary>
        /// RefreshMapTileLayer
        /// </summary>
        public void RefreshMapTileLayer()
        {
            try
            {
                // Clearing the pending flag and stopping the refresh timer keeps the
                // download-completed handler from starting a second fade on top of this one. The
                // cross-fade is then restarted in fade-out mode at once.
                this.IsRefreshMapRequired = false;
                this.RefreshMapTimer.Stop();
                this.CrossFadeMapLayerTimer.Stop();
                this.IsCrossFadeMapLayerFadeOut = true;
                this.CrossFadeMapLayerTimer.Start();
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"MainViewModel.RefreshMapTileLayer failed: {ex}", "Error");
            }
        }
        #endregion
    }
}
