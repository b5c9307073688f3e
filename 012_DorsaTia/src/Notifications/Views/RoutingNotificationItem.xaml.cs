/*
 * Code-behind for a routing notification control whose close button hides the control and then
 * closes the window it is shown in.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorsaTia.Notifications.Views
{
    /// <summary>
    /// Interaction logic for RoutingNotificationItem.xaml
    /// </summary>
    public partial class RoutingNotificationItem : UserControl
    {
        public RoutingNotificationItem()
        {
            InitializeComponent();
        }
        
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // The window is looked up from this control first, and then the control is collapsed
            // before the window closes.
            var window = Window.GetWindow(this);
            this.Visibility = Visibility.Collapsed;
            window.Close();
        }
    }
}
