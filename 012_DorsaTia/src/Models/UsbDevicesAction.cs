namespace DorsaTia.Models
{
    /// <summary>
    /// What happened to the list of USB devices.
    /// </summary>
    public enum UsbDevicesAction
    {
        Added,
        Removed,
        Refresh,
        Selected
    }
}
