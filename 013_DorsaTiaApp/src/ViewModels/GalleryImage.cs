using Avalonia.Media.Imaging;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Decoded image for the route details gallery, together with its file name.
/// </summary>
public record GalleryImage(string Filename, Bitmap Image);
