/*
 * Notice of a change to USB devices, described by an action and, depending on the constructor, a
 * single device description or lists of added and removed device IDs.
 */
using System.Collections.Generic;
using DorsaTia.Models;

namespace DorsaTia.Messages
{
    public class USBDevicesChangedMessage
    {
        #region Public Constructors

        public USBDevicesChangedMessage(UsbDevicesAction action)
        {
            Action = action;
        }

        public USBDevicesChangedMessage(UsbDevicesAction action, USBDeviceDescription deviceDescription)
        {
            Action = action;
            DeviceDescription = deviceDescription;
        }

        /// <summary>
        /// Both lists are stored as given and DeviceDescription stays null; with the other
        /// constructors the two lists stay null instead.
        /// </summary>
        public USBDevicesChangedMessage(UsbDevicesAction action,
            List<string> addedDeviceIds, List<string> removedDeviceIds)
        {
            Action = action;
            AddedDeviceIds = addedDeviceIds;
            RemovedDeviceIds = removedDeviceIds;
        }

        #endregion Public Constructors

        #region Public Properties

        public UsbDevicesAction Action { get; }

        public USBDeviceDescription DeviceDescription { get; }

        public List<string> AddedDeviceIds { get; }

        public List<string> RemovedDeviceIds { get; }

        #endregion Public Properties
    }
}
