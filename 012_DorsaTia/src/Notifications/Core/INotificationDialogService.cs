using DorsaTia.Notifications.Core.Configuration;

namespace DorsaTia.Notifications.Core
{
    /// <summary>
    /// Shows notifications in small windows beside the main window.
    /// </summary>
    public interface INotificationDialogService
    {
        void ShowNotificationWindow(object content);

        void ShowNotificationWindow(object content, NotificationConfiguration configuration);

        void ClearNotifications();
    }
}
