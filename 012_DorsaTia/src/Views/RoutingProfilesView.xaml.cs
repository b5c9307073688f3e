/*
 * Once loaded, shrinks a routing-profiles control to fit the screen that holds the main window. If
 * it is small enough, it applies the normal UI zoom instead.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DorsaTia.Extensions;
using DorsaTia.Helpers;
using DorsaTia.ViewModels;

namespace DorsaTia.Views
{
    public partial class RoutingProfilesView : UserControl
    {
        public new RoutingProfilesViewModel DataContext
        {
            get
            {
                return (RoutingProfilesViewModel)base.DataContext;
            }
            set
            {
                base.DataContext = value;
            }
        }

        public RoutingProfilesView()
        {
            InitializeComponent();
        }

        #region Event handlers

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var mainWindow = MainViewModel.GetMainWindow();
                var screen = WpfScreen.GetScreenFrom(mainWindow);
                // Converts device pixels to WPF units. For example, at 144 DPI the scale is 1.5,
                // so a 2880-pixel-wide screen counts as 1920 units.
                var scale = screen.DpiX / 96.0;
                var screenWidth = screen.DeviceBounds.Width / scale;
                var screenHeight = screen.DeviceBounds.Height / scale;

                // Shrinks only when the zoomed control exceeds 75% of the screen in either
                // dimension. Example on a 1920×1080 screen at zoom 1: a 1600×900 control exceeds
                // 1440 wide, giving scaleX = 1920/1800 ≈ 1.07 and scaleY = 1080/1300 ≈ 0.83. The
                // smaller value, 0.83, is applied uniformly.
                if (screenWidth * 0.75 < (ActualWidth * Properties.Settings.Default.UIZoomFactor) ||
                    screenHeight * 0.75 < (ActualHeight * Properties.Settings.Default.UIZoomFactor))
                {
                    var scaleX = screenWidth / ((ActualWidth + 200.0) * Properties.Settings.Default.UIZoomFactor);
                    var scaleY = screenHeight / ((ActualHeight + 400.0) * Properties.Settings.Default.UIZoomFactor);
                    if (scaleX < scaleY)
                    {
                        // This transform replaces the UI zoom factor rather than combining with
                        // it.
                        LayoutTransform = new ScaleTransform(scaleX, scaleX);
                    }
                    else
                    {
                        LayoutTransform = new ScaleTransform(scaleY, scaleY);
                    }
                }
                else
                {
                    this.SetScaleFactor(this, Properties.Settings.Default.UIZoomFactor);
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing main window, is only traced, and the control
                // keeps its unscaled size.
                Trace.WriteLine(string.Format("RoutingProfilesView.OnLoaded failed: {0}", ex), "Error");
            }
        }

        #endregion
    }
}
