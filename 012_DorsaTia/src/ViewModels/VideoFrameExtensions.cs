using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DorsaTia.CustomControls;

namespace DorsaTia.ViewModels
{
    /// <summary>
    /// Map and screen capture helpers the track video worker (MainViewModel.RenderAnimatedTrackWorker) uses.
    /// </summary>
    internal static class VideoFrameExtensions
    {
        /// <summary>
        /// After the worker switched the map to its video mode (aerial without labels), the map
        /// is drawn again, so the first captured frame already shows the new mode.
        /// </summary>
        public static void InvalidateRenderModeByText(this CustomMap map)
        {
            if (map != null)
            {
                map.InvalidateVisual();
                map.UpdateLayout();
            }
        }

        /// <summary>
        /// Renders the element at 96 dpi and returns the part of it inside area, frozen so the
        /// video helper may read it on another thread. The area is clipped to the rendered size.
        /// </summary>
        public static BitmapSource TakeScreenshot(this FrameworkElement element, Int32Rect area)
        {
            int renderWidth = Math.Max(1, Math.Max((int)element.ActualWidth, area.X + area.Width));
            int renderHeight = Math.Max(1, Math.Max((int)element.ActualHeight, area.Y + area.Height));

            var rtb = new RenderTargetBitmap(renderWidth, renderHeight, 96, 96, PixelFormats.Pbgra32);
            rtb.Render(element);

            int x = Math.Max(0, Math.Min(area.X, renderWidth - 1));
            int y = Math.Max(0, Math.Min(area.Y, renderHeight - 1));
            int width = Math.Max(1, Math.Min(area.Width, renderWidth - x));
            int height = Math.Max(1, Math.Min(area.Height, renderHeight - y));

            var screenshot = new CroppedBitmap(rtb, new Int32Rect(x, y, width, height));
            screenshot.Freeze();

            return screenshot;
        }
    }
}
