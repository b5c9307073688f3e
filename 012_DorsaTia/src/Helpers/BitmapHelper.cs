/*
 * Converts images between WPF BitmapSource and GDI+ Bitmap and moves them to and from PNG files on
 * disk. Saving first picks a file name that does not collide, then returns the path actually
 * written, or null after showing an error box. Loading from a file logs any error and returns
 * null, so callers must check for null. The two in-memory conversions differ: Convert copies raw
 * pixels as Bgr32, while BitmapFromSource goes through an in-memory PNG.
 */
using System.Windows.Media.Imaging;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using DorsaTia.CustomControls;

namespace DorsaTia.Helpers
{
    public static class BitmapHelper
    {

        public static string SaveBitmapSourceToFile(string filePath, BitmapSource bitmapSource)
        {

            // The requested path may be swapped for a unique one, so callers must use the returned
            // path rather than the one they passed in.
            filePath = FileHelper.GetUniqueFilename(filePath);
            if (filePath == null)
            {
                CustomControls.MessageBoxEx.Show("Failed to export map image.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
            // The encoder always writes PNG data, whatever extension the path has.
            using (var nfs = new System.IO.FileStream(filePath, System.IO.FileMode.Create))
            {
                System.Windows.Media.Imaging.BitmapEncoder encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmapSource));
                encoder.Save(nfs);
            }

            return filePath;
        }

        public static BitmapSource GetBitmapSourceFromFile(string filePath)
        {
            try
            {
                if (!string.IsNullOrEmpty(filePath) && System.IO.File.Exists(filePath))
                {
                    var imageSource = new BitmapImage();
                    imageSource.BeginInit();
                    // OnLoad decodes the whole file during EndInit, so the file is not held open
                    // once the image is returned.
                    imageSource.CacheOption = BitmapCacheOption.OnLoad;
                    imageSource.UriSource = new Uri(filePath);
                    imageSource.EndInit();
                    // A frozen image is read-only and can be used from threads other than the one
                    // that loaded it.
                    imageSource.Freeze();
                    return imageSource;
                }
            }
            catch (Exception ex)
            {
                // A missing path and a failed decode both end in the null below; only the decode
                // failure is logged.
                Trace.WriteLine($"BitmapHelper.GetBitmapSourceFromFile failed: {ex}", "Error");
            }
            return null;
        }

        /// <summary>
        /// The pixel data is locked as 32bpp RGB, so GDI+ converts any source format to the
        /// Bgr32 layout before it is copied.
        /// </summary>
        public static BitmapSource Convert(System.Drawing.Bitmap bitmap)
        {
            var bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height),
            System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb);

            var bitmapSource = BitmapSource.Create(
                bitmapData.Width, bitmapData.Height,
                bitmap.HorizontalResolution, bitmap.VerticalResolution,
                System.Windows.Media.PixelFormats.Bgr32, null,
                bitmapData.Scan0, bitmapData.Stride * bitmapData.Height, bitmapData.Stride);

            // BitmapSource.Create reads the pixels from Scan0 during the call, so the lock only
            // has to last until here.
            bitmap.UnlockBits(bitmapData);

            return bitmapSource;
        }

        /// <summary>
        /// Encodes to PNG in memory and decodes that with GDI+, so any WPF pixel format comes back
        /// in a form GDI+ can read.
        /// </summary>
        public static System.Drawing.Bitmap BitmapFromSource(BitmapSource bitmapsource)
        {
            System.Drawing.Bitmap bitmap;
            using (System.IO.MemoryStream outStream = new System.IO.MemoryStream())
            {
                BitmapEncoder enc = new System.Windows.Media.Imaging.PngBitmapEncoder();
                enc.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bitmapsource));
                enc.Save(outStream);
                using (var streamBitmap = new System.Drawing.Bitmap(outStream))
                {
                    // Copying into a new Bitmap detaches the result from the MemoryStream, which
                    // GDI+ needs to stay open for a stream-backed Bitmap, so the copy outlives
                    // both usings.
                    bitmap = new System.Drawing.Bitmap(streamBitmap);
                    // The copy constructor gives the new bitmap a default resolution, so the DPI
                    // of the decoded image is applied again.
                    bitmap.SetResolution(streamBitmap.HorizontalResolution, streamBitmap.VerticalResolution);
                }
            }
            return bitmap;
        }

        /// <summary>
        /// Only the width and height of orig are used; the result is a new blank 32bpp RGB bitmap
        /// with none of orig's pixels.
        /// </summary>
        public static System.Drawing.Bitmap ChangePixelFormat(System.Drawing.Bitmap orig)
        {
            return new System.Drawing.Bitmap(orig.Width, orig.Height,
                System.Drawing.Imaging.PixelFormat.Format32bppRgb);
        }

    }
}
