using System.Runtime.InteropServices;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Registers a window for USB device arrival and removal (WM_DEVICECHANGE with the
    /// DBT_DEVICEARRIVAL / DBT_DEVICEREMOVECOMPLETE events of the USB device interface class).
    /// </summary>
    public static class UsbNotification
    {
        public const int DbtDevicearrival = 0x8000;
        public const int DbtDeviceremovecomplete = 0x8004;
        public const int WmDevicechange = 0x0219;

        /// <summary>
        /// DBT_DEVTYP_DEVICEINTERFACE filters by interface class, here the USB device class GUID.
        /// </summary>
        private const int DbtDevtypDeviceinterface = 5;
        private static readonly Guid GuidDevinterfaceUSBDevice = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");
        private static IntPtr notificationHandle;

        public static void RegisterUsbDeviceNotification(IntPtr windowHandle)
        {
            var dbi = new DevBroadcastDeviceinterface
            {
                DeviceType = DbtDevtypDeviceinterface,
                Reserved = 0,
                ClassGuid = GuidDevinterfaceUSBDevice,
                Name = 0
            };
            // Size is taken from the marshalled layout, which is what the API reads as the filter
            // size.
            dbi.Size = Marshal.SizeOf(dbi);
            IntPtr buffer = Marshal.AllocHGlobal(dbi.Size);
            try
            {
                Marshal.StructureToPtr(dbi, buffer, true);
                // Flags 0 sends events to the window as WM_DEVICECHANGE. Only one handle is kept,
                // so a second registration replaces the stored one.
                notificationHandle = RegisterDeviceNotification(windowHandle, buffer, 0);
            }
            finally
            {
                // The filter is needed only during the call, so it is freed straight away.
                Marshal.FreeHGlobal(buffer);
            }
        }

        public static void UnregisterUsbDeviceNotification()
        {
            // Once the handle is cleared, further calls do nothing.
            if (notificationHandle != IntPtr.Zero)
            {
                UnregisterDeviceNotification(notificationHandle);
                notificationHandle = IntPtr.Zero;
            }
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr recipient, IntPtr notificationFilter, int flags);

        [DllImport("user32.dll")]
        private static extern bool UnregisterDeviceNotification(IntPtr handle);

        [StructLayout(LayoutKind.Sequential)]
        private struct DevBroadcastDeviceinterface
        {
            internal int Size;
            internal int DeviceType;
            internal int Reserved;
            internal Guid ClassGuid;
            /// <summary>
            /// These two bytes of the name field are unused in a filter but count towards Size.
            /// </summary>
            internal short Name;
        }
    }
}
