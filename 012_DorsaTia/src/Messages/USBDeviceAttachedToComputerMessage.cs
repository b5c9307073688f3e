/*
 * Empty signal that a USB device was attached to the computer; it carries no data.
 */
namespace DorsaTia.Messages
{
    public class USBDeviceAttachedToComputerMessage
    {
        #region Public Constructors

        public USBDeviceAttachedToComputerMessage()
        {
        }

        #endregion Public Constructors
    }
}
