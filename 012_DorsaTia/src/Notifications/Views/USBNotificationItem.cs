/*
 * Code-behind for a USB notification control; its close button collapses the control and then
 * closes the window that hosts it.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorsaTia.Notifications.Views
{
    /// <summary>
    /// Interaction logic for USBNotificationItem.xaml
    /// </summary>
    public partial class USBNotificationItem : UserControl
    {
        public USBNotificationItem()
        {
            InitializeComponent();
        }
        
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // The hosting window is found from this control before the control is collapsed and
            // the window is closed.
            var window = Window.GetWindow(this);
            this.Visibility = Visibility.Collapsed;
            window.Close();
        }
    }
}
