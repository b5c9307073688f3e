/*
 * Code-behind for a success notification control; its close button collapses the control and then
 * closes the window that contains it.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorsaTia.Notifications.Views
{
    /// <summary>
    /// Interaction logic for NotificationSuccess.xaml
    /// </summary>
    public partial class NotificationSuccess : UserControl
    {
        public NotificationSuccess()
        {
            InitializeComponent();
        }
        
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // The window is found before collapsing, so the same handler works in whichever window
            // hosts the control.
            var window = Window.GetWindow(this);
            this.Visibility = Visibility.Collapsed;
            window.Close();
        }
    }
}
