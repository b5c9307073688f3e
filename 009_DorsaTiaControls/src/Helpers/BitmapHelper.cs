/*
 * Converts images between GDI+ Bitmap and WPF BitmapSource. Convert copies locked 32-bit pixel
 * memory straight into a Bgr32 BitmapSource. BitmapFromSource goes the other way by encoding the
 * source as PNG into memory and decoding that. ChangePixelFormat returns a new blank 32bppRgb
 * bitmap sized like its argument.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

// ReSharper disable once CheckNamespace
namespace DorsaTia.Controls.Helpers
{
	public static class BitmapHelper
	{
		public static BitmapSource Convert(Bitmap bitmap)
		{
			// Locking as Format32bppRgb gives 4 bytes per pixel. In memory these are blue, green,
			// red, unused, which is why the WPF side uses Bgr32.
			var bmpData = bitmap.LockBits(
				new Rectangle( 0, 0, bitmap.Width, bitmap.Height ),
				ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb );

			// Buffer size is stride times height. For example, a 10x4 bitmap has a stride of 40,
			// so 160 bytes are read from Scan0.
			var bitmapSource = BitmapSource.Create( bmpData.Width,
				bmpData.Height,
				bitmap.HorizontalResolution,
				bitmap.VerticalResolution,
				PixelFormats.Bgr32,
				null,
				bmpData.Scan0,
				bmpData.Stride * bmpData.Height,
				bmpData.Stride );

			// Unlocking only after Create matters because Scan0 is valid only while the bits are
			// locked.
			bitmap.UnlockBits( bmpData );

			return bitmapSource;
		}

		public static Bitmap BitmapFromSource(BitmapSource bitmapsource)
		{
			Bitmap bitmap;
			using ( var outStream = new MemoryStream() )
			{
				var enc = new PngBitmapEncoder();
				enc.Frames.Add( BitmapFrame.Create( bitmapsource ) );
				enc.Save( outStream );
				// A GDI+ Bitmap built from a stream needs that stream kept open. Copying it into a
				// second Bitmap lets the result outlive the disposed MemoryStream.
				using ( var streamBitmap = new Bitmap( outStream ) )
				{
					bitmap = new Bitmap( streamBitmap );
				}
			}

			return bitmap;
		}

		public static Bitmap ChangePixelFormat(Bitmap orig)
		{
			return new Bitmap( orig.Width, orig.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb );
		}
	}
}
