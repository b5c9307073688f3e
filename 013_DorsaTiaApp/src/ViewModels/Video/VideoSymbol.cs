/*
 * Pairs an optional bitmap with a text for binding; only this class can set the bitmap.
 */
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DorsaTia.App.ViewModels.Video
{
	public partial class VideoSymbol : ObservableObject
	{
		[ObservableProperty]
		public partial Bitmap? Bild { get; private set; }

		[ObservableProperty]
		private string? _text;
	}
}
