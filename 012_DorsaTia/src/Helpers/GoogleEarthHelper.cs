/*
 * Opens a Google Earth web view in a browser window owned by the main window, centred on the main
 * map's current position; errors are shown in a message box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DorsaTia.Extensions;
using DorsaTia.ViewModels;
using DorsaTia.Views;
using DorsaTia.CustomControls;

namespace DorsaTia.Helpers
{
    public class GoogleEarthHelper
    {

        /// <summary>
        /// Display the WebBrowserView
        /// </summary>
        public static void OpenGoogleEarth()
        {
            try
            {
                // The centre's formatted string is placed after "@" and followed by a fixed suffix
                // of view parameters; copy-URL, POI creation and route start/end are disabled.
                ModalBrowserView2 browserView = new ModalBrowserView2("GoogleEarthView") { Owner = MainViewModel.GetMainWindow(), Title = string.Format("Google Earth"), Url = "https://earth.google.com/web/@" + MainViewModel.Current.Map.Center.ToFormattedString() + ",360.0a,100000.0d,1y,0h,0t,0r", IsCopyUrlAndExitEnabled = false, IsCreatePOIEnabled = false, CanStartOrEndRoute = false };
                browserView.DataContext = browserView;
                browserView.Show();
            }
            catch (Exception ex)
            {
                DorsaTia.CustomControls.MessageBoxEx.Show(ex.Message, Properties.Resources.Text_Error, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
