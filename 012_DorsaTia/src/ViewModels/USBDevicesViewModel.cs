/*
 * Holds the device view models bound to the UI and releases device handles as entries go away.
 * CleanUp compares the entries against the devices currently attached, then disposes and removes
 * each entry whose id is gone. Afterwards it raises a change for "Items" so bound controls
 * refresh. Clearing the collection disposes its entries before the base class empties it.
 */
namespace DorsaTia.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Threading;

    using MediaDevices;

    public class USBDevicesViewModel : ObservableCollection<USBDeviceViewModel>
    {
        #region -- Methods --

        public void CleanUp()
        {
            try
            {
                var devices = MediaDevice.GetDevices().Select(d => d.DeviceId).ToList();
                // Iterates a copy, because removing from Items while enumerating it directly would
                // throw.
                foreach (var item in this.Items.ToList())
                {
                    // An exact string match against the ids the library reports right now.
                    if (!devices.Contains(item.DeviceId))
                    {
                        item.Dispose();
                        // Removing through the collection raises its change notification.
                        this.Remove(item);
                    }
                }

                // Set dummy property to trigger bindings updating devices combo box
                this.OnPropertyChanged(new PropertyChangedEventArgs("Items"));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("USBDevicesViewModel.Open CleanUp: {0}", ex), "Error");
            }
        }

        protected override void ClearItems()
        {
            // Ids are collected first so that DisposeDevices can look each item up; disposal
            // finishes before the base class empties the list.
            this.DisposeDevices(this.Items.Select(x => x.DeviceId).ToList());
            base.ClearItems();
        }

        /// <summary>
        /// Disposes the devices.
        /// </summary>
        /// <param name="deviceIds">The device ids.</param>
        private void DisposeDevices(List<string> deviceIds)
        {
            if (deviceIds != null && deviceIds.Any())
            {
                foreach (var deviceId in deviceIds)
                {
                    var deviceViewModel = this.Items.FirstOrDefault(d => d.DeviceId == deviceId);
                    if (deviceViewModel != null)
                    {
                        // Each exception is swallowed, so one failing device does not stop the
                        // others from being disposed.
                        try
                        {
                            deviceViewModel.Dispose();
                            deviceViewModel = null;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        #endregion -- Methods --
    }
}
