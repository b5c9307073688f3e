/*
 * Empty signal that a USB device was removed from the computer; it carries no data.
 */
namespace DorsaTia.Messages
{
    public class USBDeviceRemovedFromComputerMessage
    {
        #region Public Constructors

        public USBDeviceRemovedFromComputerMessage()
        {
        }

        #endregion Public Constructors
    }
}
