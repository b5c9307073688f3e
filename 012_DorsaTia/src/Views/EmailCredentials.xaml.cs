/*
 * Dialog for the sender and receiver email addresses. On load it fills both text boxes from the
 * saved settings. OK writes them back, saves the settings and closes with a true result, while
 * Cancel closes with false and saves nothing.
 */
using System.Windows;
using DorsaTia.Properties;

namespace DorsaTia.Views
{
    /// <summary>
    /// Interaction logic for EmailCredentials.xaml
    /// </summary>
    public partial class EmailCredentials
    {
        /// <summary>
        /// These read the text boxes directly, so they still return whatever was typed after the
        /// dialog closes, including after Cancel.
        /// </summary>
        public string FromEmailAddress => txtFromEmailAddress.Text;
        public string ToEmailAddress => txtToEmailAddress.Text;

        public EmailCredentials()
        {
            this.InitializeComponent();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            Settings.Default.SenderEmailAddress = txtFromEmailAddress.Text;
            Settings.Default.ReceiverEmailAddress = txtToEmailAddress.Text;
            Settings.Default.Save();

            DialogResult = true;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            txtFromEmailAddress.Text = Settings.Default.SenderEmailAddress;
            txtToEmailAddress.Text = Settings.Default.ReceiverEmailAddress;
        }
    }
}
