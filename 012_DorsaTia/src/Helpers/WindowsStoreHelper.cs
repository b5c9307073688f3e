/*
 * Shows the review request dialog modally, owned by the main window, unless the setting records
 * that a review was already requested.
 */
using System.Windows;

using DorsaTia.ViewModels;
using DorsaTia.Views;
using Settings = DorsaTia.Properties.Settings;

namespace DorsaTia.Helpers
{
    public class WindowsStoreHelper
    {
        public static void RequestReview(MainWindow mainWindow)
        {
            if(!Settings.Default.WindowsStoreReviewRequested)
            {
                var dlg = new RequestReviewDialog();
                dlg.Owner = mainWindow;
                dlg.ShowDialog();
            }
        }
    }
}
