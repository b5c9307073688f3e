/*
 * Implements the notification dialog service by passing each call straight to the static
 * NotifyBox, with or without a NotificationConfiguration. It keeps no state of its own, so all
 * instances behave the same.
 */
using DorsaTia.Notifications.Core;
using DorsaTia.Notifications.Core.Configuration;

namespace DorsaTia.Notifications.Services
{
    public class NotificationDialogService : INotificationDialogService
    {        
        public void ShowNotificationWindow(object content)
        {
            NotifyBox.Show(content);
        }

        public void ShowNotificationWindow(object content, NotificationConfiguration configuration)
        {
            NotifyBox.Show(content, configuration);
        }

        public void ClearNotifications()
        {
            NotifyBox.ClearNotifications();
        }
        
    }
}
