using System.IO;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Threading;

namespace DorsaTia.App.Support;

/// <summary>
/// Bildschirmfoto eines Fensters als PNG für die Support-Anfrage und das Vorschaubild daraus.
/// </summary>
public static class WindowScreenshot
{
    /// <summary>
    /// Rendert das Fenster in seiner aktuellen Größe (Pixel nach Skalierung) und gibt das PNG zurück;
    /// ein Fenster ohne Fläche gibt null.
    /// </summary>
    public static async Task<byte[]?> CapturePngAsync(Window window)
    {
        // Lets pending layout and render work finish so the image shows the current state.
        await Dispatcher.UIThread.InvokeAsync(() => { }, DispatcherPriority.Render);

        var scale = window.RenderScaling;
        var size = new PixelSize((int)(window.Bounds.Width * scale), (int)(window.Bounds.Height * scale));
        if (size.Width <= 0 || size.Height <= 0) return null;

        using var bild = new RenderTargetBitmap(size, new Vector(96 * scale, 96 * scale));
        bild.Render(window);
        using var stream = new MemoryStream();
        bild.Save(stream);
        return stream.ToArray();
    }

    /// <summary>PNG-Bytes als Bitmap für die Anzeige.</summary>
    public static Bitmap ToBitmap(byte[] png)
    {
        using var stream = new MemoryStream(png);
        return new Bitmap(stream);
    }
}
