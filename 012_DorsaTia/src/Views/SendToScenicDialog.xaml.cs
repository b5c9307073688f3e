using System;
using System.Diagnostics;
using System.Windows;
using DorsaTia.Extensions;

namespace DorsaTia.Views
{
    /// <summary>
    /// Shows the hand-off page CloudManager.ShareWithScenic writes to the cache (the route's SAS
    /// link filled into the asset template), from which the route is opened in the Scenic app.
    /// </summary>
    public partial class SendToScenicDialog : Window
    {
        public SendToScenicDialog()
        {
            InitializeComponent();

            this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);
        }

        /// <summary>
        /// Opens the page at url (a file URI of the hand-off page) over owner and returns when the
        /// user closes the dialog.
        /// </summary>
        public static bool? ShowDialog(Window owner, string url)
        {
            var dialog = new SendToScenicDialog { Owner = owner };
            try
            {
                dialog.browser.Source = new Uri(url);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"SendToScenicDialog.ShowDialog failed: {ex}", "Error");
            }

            return dialog.ShowDialog();
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
