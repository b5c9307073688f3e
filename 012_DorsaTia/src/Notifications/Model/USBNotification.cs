namespace DorsaTia.Notifications.Model
{
    /// <summary>
    /// A notice about a USB device (connected, disconnected, waiting, error), shown with the
    /// notificationTemplateUSB template.
    /// </summary>
    public class USBNotification
    {
        public string Title { get; set; }

        public string Message { get; set; }

        /// <summary>The device's friendly name, where known.</summary>
        public string Details { get; set; }
    }
}
