using System;
using System.IO;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using DorsaTia.App.Services;

namespace DorsaTia.App.Helpers;

/// <summary>
/// Nimmt den sichtbaren Inhalt eines eingebetteten Browsers als PNG in eine Temp-Datei auf.
/// Der Aufrufer übernimmt die Datei und löscht sie.
/// </summary>
public static class WebViewSchnappschuss
{
    /// <summary>
    /// Liefert den Pfad der PNG-Datei oder null, wenn kein Bild aufgenommen werden konnte
    /// (kein Browser verfügbar, Fenster nicht sichtbar, Steuerelement ohne Größe).
    /// </summary>
    public static Task<string?> AufnehmenAsync(NativeWebView browser, Window fenster)
    {
        if (browser == null || fenster == null) return Task.FromResult<string?>(null);
        if (!WebViewAvailability.IsAvailable || !fenster.IsVisible) return Task.FromResult<string?>(null);
        var groesse = browser.Bounds.Size;
        if (groesse.Width < 1 || groesse.Height < 1) return Task.FromResult<string?>(null);
        try
        {
            var skalierung = fenster.RenderScaling;
            var pixel = new PixelSize(
                Math.Max(1, (int)Math.Round(groesse.Width * skalierung)),
                Math.Max(1, (int)Math.Round(groesse.Height * skalierung)));
            using var bild = new RenderTargetBitmap(pixel, new Vector(96 * skalierung, 96 * skalierung));
            bild.Render(browser);
            var datei = Path.Combine(Path.GetTempPath(), "DorsaTia-Schnappschuss-" + Guid.NewGuid().ToString("N") + ".png");
            bild.Save(datei);
            return Task.FromResult<string?>(datei);
        }
        catch (Exception ex)
        {
            DebugLog.Write("[Schnappschuss] fehlgeschlagen: " + ex.Message);
            return Task.FromResult<string?>(null);
        }
    }
}
