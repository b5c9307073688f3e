/*
 * Precomputes 36 copies of an image rotated in 10-degree steps, saved side by side as
 * "<name>-<angle><ext>", and later loads the copy matching a requested angle. Rotation converts
 * the WPF image to a GDI+ Bitmap, draws it rotated about its center, and converts it back with
 * ToBitmapImage.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Media.Imaging;
using DorsaTia.Extensions;
using Image = System.Drawing.Image;
using PixelFormat = System.Windows.Media.PixelFormat;
using Point = System.Windows.Point;

namespace DorsaTia.Helpers;

internal class RotateBitmapHelper
{
    public static BitmapImage GetRotatedBitmapImage(string directoryName, string filename, double angle)
    {
        // Truncates toward zero to a multiple of 10; for example, 47.9 gives 40 and the file
        // "icon-40.png". An angle of -15 gives -10 and 360 gives 360, and CreateRotatedBitmaps
        // writes neither file, so those calls return null.
        var angle10Steps = $"{(int)(angle / 10) * 10}";
        var rotatedFilename = Path.GetFileNameWithoutExtension(filename) + "-" + angle10Steps + Path.GetExtension(filename);
        var rotatedFullPath = Path.Combine(directoryName, rotatedFilename);

        if (File.Exists(rotatedFullPath))
        {
            using (var stream = new FileStream(rotatedFullPath, FileMode.Open))
            {
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad decodes the image during EndInit, so the file can be released afterward.
                // Freezing lets the image be used across threads.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                if (image.CanFreeze)
                {
                    image.Freeze();
                }

                stream.Close();
                return image;
            }
        }

        return null;
    }

    public static void CreateRotatedBitmaps(string directoryName, string filename, BitmapImage bitmapImage)
    {
        // Writes angles 0 through 350, deleting and rewriting any existing file.
        for (var rotation = 0; rotation < 360; rotation += 10)
        {
            var rotatedBitmapImage = RotateBitmapImage(bitmapImage, rotation);
            if (rotatedBitmapImage.CanFreeze)
            {
                rotatedBitmapImage.Freeze();
            }

            var rotatedFilename = $"{Path.GetFileNameWithoutExtension(filename)}-{rotation}{Path.GetExtension(filename)}";
            var rotatedFullPath= Path.Combine(directoryName, rotatedFilename);
            if (File.Exists(rotatedFullPath))
            {
                File.Delete(rotatedFullPath);
            }
            BitmapHelper.SaveBitmapSourceToFile(rotatedFullPath, rotatedBitmapImage);
        }
    }

    public static BitmapImage RotateBitmapImage(BitmapImage bitmapImage, float angle)
    {
        using (var source = BitmapImageToBitmap(bitmapImage))
        {
            using var rotated = RotateBitmap(source, angle);
            return rotated.ToBitmapImage();
        }
    }

    public static Bitmap RotateBitmap(Bitmap bm, float angle)
    {
        // The canvas keeps the original size, so corners rotated outside it are clipped. Areas
        // left uncovered are filled with the color of the top-left pixel.
        var rotated = new Bitmap(bm.Width, bm.Height);

        Matrix m = new Matrix();
        m.RotateAt(angle, new PointF(bm.Width / 2.0f, bm.Height / 2.0f));
        using (Graphics g = Graphics.FromImage(rotated))
        {
            g.InterpolationMode = InterpolationMode.High;

            g.Clear(bm.GetPixel(0, 0));
            g.Transform = m;

            g.DrawImage(bm, 0, 0);
        }

        return rotated;
    }

    public static Bitmap BitmapImageToBitmap(BitmapImage bitmapImage)
    {
        using (MemoryStream outStream = new MemoryStream())
        {
            BitmapEncoder enc = new PngBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(bitmapImage));
            enc.Save(outStream);
            // Wrapping in a second Bitmap copies the decoded image, so it no longer depends on the
            // memory stream that GDI+ otherwise needs open for the bitmap's lifetime.
            return new Bitmap(new Bitmap(outStream));
        }
    }
}
