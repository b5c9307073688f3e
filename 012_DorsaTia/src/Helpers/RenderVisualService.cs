using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DorsaTia.Helpers
{
    /// <summary>
    /// Renders a visual into a PNG file at 96 dpi; the image is as large as the drawn content,
    /// measured from the origin.
    /// </summary>
    public static class RenderVisualService
    {
        public static void RenderToPNGFile(Visual visual, string filename)
        {
            Rect bounds = VisualTreeHelper.GetDescendantBounds(visual);
            if (visual is DrawingVisual drawingVisual)
            {
                bounds.Union(drawingVisual.ContentBounds);
            }

            int width = (int)Math.Ceiling(Math.Max(1, bounds.Right));
            int height = (int)Math.Ceiling(Math.Max(1, bounds.Bottom));

            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = File.Create(filename))
            {
                encoder.Save(stream);
            }
        }
    }
}
