/*
 * Opens a browser window showing the geocaching map centred on the main map's current position and
 * zoom; any failure is shown in an error message box.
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
    public class GeoCachingHelper
    {

        /// <summary>
        /// Display the GeoCachingMap
        /// </summary>
        public static void OpenGeoCaching()
        {
            try
            {
                // The zoom level is truncated to an integer, so 12.7 becomes 12. The window is
                // owned by the main window and has copy-URL, POI creation and route start/end
                // turned off.
                ModalBrowserView2 browserView = new ModalBrowserView2("GeoCachingMap") { Owner = MainViewModel.GetMainWindow(), Title = string.Format("Geo Caching Map"), Url = string.Format("www.geocaching.com/map/default.aspx#?ll={0}&z={1}", MainViewModel.Current.Map.Center.ToFormattedString(), (int)MainViewModel.Current.Map.ZoomLevel), IsCopyUrlAndExitEnabled = false, IsCreatePOIEnabled = false, CanStartOrEndRoute = false };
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
