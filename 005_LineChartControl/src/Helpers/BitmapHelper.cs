/*
 * Moves images between GDI+ System.Drawing bitmaps and WPF BitmapSource objects. Convert copies
 * locked pixel memory directly, while BitmapFromSource goes through an in-memory PNG encoding.
 * ChangePixelFormat only allocates a fresh 32bpp RGB bitmap of the same size.
 */
using System.Windows.Media.Imaging;

namespace LineChartControl.Helpers
{
    public static class BitmapHelper
    {
        /// <summary>
        /// Locks the pixels as 32bpp RGB, so any source format is converted before being
        /// labelled as Bgr32.
        /// </summary>
        public static BitmapSource Convert(System.Drawing.Bitmap bitmap)
        {
            // Scan0 is valid only while the bits are locked, so BitmapSource.Create must read the
            // buffer, stride times height bytes, before UnlockBits. The DPI comes from the source
            // bitmap, and the caller keeps ownership of it because it is not disposed here.
            System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb);

            BitmapSource bitmapSource = BitmapSource.Create(
                bitmapData.Width, bitmapData.Height, bitmap.HorizontalResolution, bitmap.VerticalResolution,
                System.Windows.Media.PixelFormats.Bgr32, null, bitmapData.Scan0, bitmapData.Stride * bitmapData.Height, bitmapData.Stride);

            bitmap.UnlockBits(bitmapData);
            return bitmapSource;
        }

        public static System.Drawing.Bitmap BitmapFromSource(BitmapSource bitmapsource)
        {
            System.Drawing.Bitmap bitmap;
            using (System.IO.MemoryStream outStream = new System.IO.MemoryStream())
            {
                BitmapEncoder enc = new PngBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapsource));
                enc.Save(outStream);
                // GDI+ needs the stream to stay open for as long as a bitmap loaded from it is in
                // use, so the pixels are copied into a standalone bitmap before the stream is
                // disposed.
                using (System.Drawing.Bitmap streamBitmap = new System.Drawing.Bitmap(outStream))
                {
                    bitmap = new System.Drawing.Bitmap(streamBitmap);
                }
            }
            return bitmap;
        }

        public static System.Drawing.Bitmap ChangePixelFormat(System.Drawing.Bitmap orig)
        {
            // Creates a blank bitmap with orig's dimensions; orig's pixels are not copied into it.
            return new System.Drawing.Bitmap(orig.Width, orig.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
        }
    }
}
