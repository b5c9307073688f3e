/*
 * Code-behind for a notification control whose close button hides the control and then closes the
 * window that hosts it.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorsaTia.Notifications.Views
{
    /// <summary>
    /// Interaction logic for NotificationItem.xaml
    /// </summary>
    public partial class NotificationItem : UserControl
    {
        public NotificationItem()
        {
            InitializeComponent();
        }
        
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // The window is found from the control before it is collapsed, because the close call
            // needs the hosting window.
            var window = Window.GetWindow(this);
            this.Visibility = Visibility.Collapsed;
            window.Close();
        }
    }
}
