using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DorsaTia.Controls.Helpers
{
	internal static class ImageHelper
	{
		/// <summary>
		/// Draws the source scaled into a width x height bitmap, leaving margin pixels free on
		/// every side, and returns it as one frame for a bitmap encoder.
		/// </summary>
		public static BitmapFrame CreateResizedBitmapFrame(ImageSource source, int width, int height, int margin)
		{
			var rect = new Rect( margin, margin, width - margin * 2, height - margin * 2 );

			var group = new DrawingGroup();
			RenderOptions.SetBitmapScalingMode( group, BitmapScalingMode.HighQuality );
			group.Children.Add( new ImageDrawing( source, rect ) );

			var drawingVisual = new DrawingVisual();
			using ( var drawingContext = drawingVisual.RenderOpen() )
			{
				drawingContext.DrawDrawing( group );
			}

			var resizedImage = new RenderTargetBitmap( width, height, 96, 96, PixelFormats.Default );
			resizedImage.Render( drawingVisual );

			return BitmapFrame.Create( resizedImage );
		}
	}
}
