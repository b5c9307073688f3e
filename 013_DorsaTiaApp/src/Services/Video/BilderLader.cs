using System;
using System.IO;
using System.Linq;
using Avalonia.Media.Imaging;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;
using SkiaSharp;

namespace DorsaTia.App.Services.Video;

/// <summary>
/// Lader für Cockpit-Vollbilder (jpg/png/bmp/webp) — gedacht für den Hintergrundthread,
/// das Ergebnis (Avalonia-Bitmap) muss auf dem UI-Thread gehalten und entsorgt werden.
/// </summary>
public static class BilderLader
{
    /// <summary>Öffentliche Funktion Drehung; erledigt Drehung innerhalb der App-Oberflächen- und Videoausgabe. (Methode)</summary>
    public static (int Grad, bool Gespiegelt) Drehung(SKEncodedOrigin lage) => lage switch
    {
        SKEncodedOrigin.TopRight => (0, true),
        SKEncodedOrigin.BottomRight => (180, false),
        SKEncodedOrigin.BottomLeft => (180, true),
        SKEncodedOrigin.LeftTop => (90, true),
        SKEncodedOrigin.RightTop => (90, false),
        SKEncodedOrigin.RightBottom => (270, true),
        SKEncodedOrigin.LeftBottom => (270, false),
        _ => (0, false),
    };

    /// <summary>
    /// Datei → SKBitmap. 3 Schritte:
    /// <list type="number">
    ///   <item>
    ///     <description>
    ///       <see cref="SKCodec"/> dekodiert möglichst gleich im Zielmaß; gelingt
    ///       das nicht, wird die Datei vollständig dekodiert.
    ///     </description>
    ///   </item>
    ///   <item>
    ///     <description>
    ///       Ist das Raster noch größer als die Zielkante, wird es in hoher
    ///       Qualität verkleinert.
    ///     </description>
    ///   </item>
    ///   <item>
    ///     <description>
    ///       Die EXIF-Ausrichtung wird per <see cref="SKCanvas"/> angewandt.
    ///     </description>
    ///   </item>
    /// </list>
    /// Liefert <c>null</c> bei unlesbarem Material.
    /// </summary>
    public static SKBitmap LadeSkia(string pfad, int maxKante)
    {
        if (string.IsNullOrWhiteSpace(pfad) || !File.Exists(pfad))
        {
            return null;
        }

        try
        {
            using var codec = SKCodec.Create(pfad);
            if (codec == null)
            {
                return null;
            }

            // Zielgröße vor der Drehung; die Drehung entsteht danach.
            var info = codec.Info;
            // Never enlarge: the factor is capped at 1, so a 4000x3000 photo with maxKante 1000
            // gets 0.25, and an 800x600 one stays at 1.
            var faktor = Math.Min(1f, (float)maxKante / Math.Max(info.Width, info.Height));
            // The codec rounds to a size it can decode directly, which may still be larger than
            // maxKante; the resize step further down catches that.
            var ziel = codec.GetScaledDimensions(faktor);
            var zielInfo = new SKImageInfo(ziel.Width, ziel.Height, SKColorType.Rgba8888, SKAlphaType.Premul);
            SKBitmap eingang = new SKBitmap(zielInfo);
            // Decoding straight into the target raster lets JPEG use its cheap built-in
            // downscaling, so the full-size image is never held in memory.
            var dekodiert = codec.GetPixels(zielInfo, eingang.GetPixels());
            // Bei anderen Ergebnissen als Erfolg oder unvollständiger Eingabe komplett neu dekodieren.
            if (dekodiert is not (SKCodecResult.Success or SKCodecResult.IncompleteInput))
            {
                eingang.Dispose();
                // The fallback decodes at full resolution, which is why the size check below must
                // run on every path.
                eingang = SKBitmap.Decode(pfad);
                if (eingang == null)
                {
                    return null;
                }
            }
            // Skalieren nur, falls der Codec die Größe nicht schon eingeschmolzen hat.
            var typ = Math.Max(eingang.Width, eingang.Height);
            // The long edge is measured before rotation; a 90 or 270 degree turn swaps width and
            // height but keeps the long edge, so the limit still holds afterwards.
            if (typ > maxKante)
            {
                var f2 = (float)maxKante / typ;
                // Each side is clamped to at least 1 pixel so a very thin image cannot yield a
                // zero-sized raster.
                var ziel2 = new SKImageInfo(Math.Max(1, (int)(eingang.Width * f2)), Math.Max(1, (int)(eingang.Height * f2)), SKColorType.Rgba8888, SKAlphaType.Premul);
                var klein = eingang.Resize(ziel2, SKFilterQuality.High);
                eingang.Dispose();
                // Resize can return null; that case is not checked here, so the drawing or
                // disposal further down would throw and end in the catch block.
                eingang = klein!;
            }

            // The orientation is read from the codec, which is still open because the whole method
            // sits inside its using scope.
            var (grad, gespiegelt) = Drehung(codec.EncodedOrigin);
            if (grad == 0 && !gespiegelt)
            {
                // Only in this branch does the scaled raster itself go to the caller; every other
                // path disposes it after copying.
                return eingang;
            }

            var gedreht = Drehe(eingang, grad, gespiegelt);
            // The source is disposed only after Drehe has drawn it into the new raster.
            eingang.Dispose();
            return gedreht;
        }
        catch (Exception ex)
        {
            // Any failure while decoding, resizing or drawing is logged and yields null, so a
            // single bad photo does not stop the video.
            DebugLog.Write($"[Video] Bild nicht lesbar: {pfad}: {ex.Message}");
            return null;
        }
    }

    /// <summary>Ergebnis für Avalonia (für die Oberfläche) — SKBitmap als PNG kodiert,
    /// Avalonia-Bitmap danach; Encode/Decode auf dem Hintergrundthread ist
    /// sauber, die Rotations-Operation selbst ebenfalls (kein UI-Element).</summary>
    public static Bitmap Lade(string pfad, int maxKante)
    {
        using SKBitmap sk = LadeSkia(pfad, maxKante);
        if (sk == null)
        {
            return null;
        }

        try
        {
            using SKData data = sk.Encode(SKEncodedImageFormat.Png, 100);
            using Stream stream = data.AsStream();
            return new Bitmap(stream);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"[Video] Bild nicht umsetzbar: {pfad}: {ex.Message}");
            return null;
        }
    }

    /// <summary>Drehung und Spiegelung per SKCanvas (für LadeSkia) in ein neues Raster.</summary>
    private static SKBitmap Drehe(SKBitmap quelle, int grad, bool spiegeln)
    {
        // For 90 and 270 degrees the output swaps width and height, e.g. 800x600 becomes 600x800.
        var tausch = grad == 90 || grad == 270;
        var neuB = tausch ? quelle.Height : quelle.Width;
        var neuH = tausch ? quelle.Width : quelle.Height;
        var ziel = new SKBitmap(new SKImageInfo(neuB, neuH, SKColorType.Rgba8888, SKAlphaType.Premul));
        using var canvas = new SKCanvas(ziel);
        // The transforms apply to the drawing in reverse order: the image is first centred on the
        // origin, then mirrored, then rotated, then moved to the middle of the new raster.
        canvas.Translate(neuB / 2f, neuH / 2f);
        canvas.RotateDegrees(grad);
        if (spiegeln)
        {
            // Mirroring happens horizontally before rotation, which is what the mirrored EXIF
            // cases in Drehung expect.
            canvas.Scale(-1, 1);
        }

        canvas.Translate(-quelle.Width / 2f, -quelle.Height / 2f);
        canvas.DrawBitmap(quelle, 0, 0);
        return ziel;
    }

    /// <summary>Öffentliche Funktion GpsLage; erledigt GpsLage innerhalb der App-Oberflächen- und Videoausgabe. (Methode)</summary>
    public static DorsaTia.Core.Models.GeoLocation GpsLage(string pfad)
    {
        try
        {
            var directory = ImageMetadataReader.ReadMetadata(pfad).OfType<GpsDirectory>().FirstOrDefault();
            var loc = directory?.GetGeoLocation();
            // A position of exactly 0,0 is treated as missing, because cameras without a GPS fix
            // often store zeros.
            if (loc is null || loc.IsZero)
            {
                return null;
            }

            return new DorsaTia.Core.Models.GeoLocation(loc.Latitude, loc.Longitude);
        }
        catch (Exception ex)
        {
            DebugLog.Write($"[Video] EXIF nicht lesbar: {pfad}: {ex.Message}");
            return null;
        }
    }

    /// <summary>Erlaubte Suffixe für Cockpit-Bilder.</summary>
    public static readonly string[] Muster =
    {
        "*.jpg", "*.jpeg", "*.png", "*.bmp", "*.webp",
    };
}

/// <summary>
/// Ein rechtes Bild mit eigener Ortsdefinition — kommt entweder aus dem GPS-EXIF
/// eines Videobildordners oder aus dem Landschaftsbild eines POI.
/// </summary>
public sealed class VideoRechtsEintrag
{
    /// <summary>Öffentliche Eigenschaft Name; Service-Zustand für die App-Oberflächen- und Videoausgabe. (Eigenschaft)</summary>
    public string Name { get; set; } = string.Empty;
    /// <summary>Öffentliche Eigenschaft Pfad; Service-Zustand für die App-Oberflächen- und Videoausgabe. (Eigenschaft)</summary>
    public string Pfad { get; set; } = string.Empty;
    /// <summary>Öffentliche Eigenschaft Latitude; Service-Zustand für die App-Oberflächen- und Videoausgabe. (Eigenschaft)</summary>
    public double Latitude { get; set; }
    /// <summary>Öffentliche Eigenschaft Longitude; Service-Zustand für die App-Oberflächen- und Videoausgabe. (Eigenschaft)</summary>
    public double Longitude { get; set; }
    /// <summary>Öffentliche Eigenschaft Quelle; Service-Zustand für die App-Oberflächen- und Videoausgabe. (Eigenschaft)</summary>
    public VideoBildQuelle Quelle { get; set; }
    /// <summary>Öffentliche Eigenschaft PoiId; Service-Zustand für die App-Oberflächen- und Videoausgabe. (Eigenschaft)</summary>
    public int? PoiId { get; set; }
    /// <summary>Öffentliche Eigenschaft Heading; Service-Zustand für die App-Oberflächen- und Videoausgabe. (Eigenschaft)</summary>
    public int? Heading { get; set; }
    /// <summary>Öffentliche Eigenschaft TypName; Service-Zustand für die App-Oberflächen- und Videoausgabe. (Eigenschaft)</summary>
    public string TypName { get; set; }
    /// <summary>Öffentliche Eigenschaft KategorieName; Service-Zustand für die App-Oberflächen- und Videoausgabe. (Eigenschaft)</summary>
    public string KategorieName { get; set; }
}

/// <summary>Folgestrecke ohne Anfahrt mit ihrer Länge und Mitte.</summary>
public sealed class VideoSperrStrecke
{
    /// <summary>Öffentliche Eigenschaft LaengeKm; Service-Zustand für die App-Oberflächen- und Videoausgabe. (Eigenschaft)</summary>
    public double LaengeKm { get; set; }
    /// <summary>Öffentliche Eigenschaft MitteLat; Service-Zustand für die App-Oberflächen- und Videoausgabe. (Eigenschaft)</summary>
    public double MitteLat { get; set; }
    /// <summary>Öffentliche Eigenschaft MitteLon; Service-Zustand für die App-Oberflächen- und Videoausgabe. (Eigenschaft)</summary>
    public double MitteLon { get; set; }
}

/// <summary>
/// Ladestand des Bildersatzes — gemeinsam, wie vorher Bilder und Landschaftsbilder
/// je <see cref="TrackGpxViewModel"/> und Liste.
/// </summary>
public sealed class VideoBilderStand
{
    /// <summary>Logischer Zustand StreetViewGesucht; steuert die Oberfläche und den Videoablauf gemeinsam. (Eigenschaft)</summary>
    public bool StreetViewGesucht { get; set; }

    /// <summary>Pfade der linken Bilder.</summary>
    public System.Collections.Generic.List<string> Links { get; set; } = new();

    /// <summary>Rechte Bilder mit ihrer Ortsangabe.</summary>
    public System.Collections.Generic.List<VideoRechtsEintrag> Rechts { get; set; } = new();

    /// <summary>Name der Quelle des Bildersatzes.</summary>
    public string Name { get; set; }

    /// <summary>Breitengrad des Startpunkts.</summary>
    public System.Nullable<double> StartLat { get; set; }

    /// <summary>Längengrad des Startpunkts.</summary>
    public System.Nullable<double> StartLon { get; set; }

    /// <summary>Breitengrad des Zielpunkts.</summary>
    public System.Nullable<double> ZielLat { get; set; }

    /// <summary>Längengrad des Zielpunkts.</summary>
    public System.Nullable<double> ZielLon { get; set; }

    /// <summary>Länge der Strecke in Kilometern.</summary>
    public System.Nullable<double> LaengeKm { get; set; }

    /// <summary>Breitengrad der Streckenmitte.</summary>
    public System.Nullable<double> MitteLat { get; set; }

    /// <summary>Längengrad der Streckenmitte.</summary>
    public System.Nullable<double> MitteLon { get; set; }

    /// <summary>Folgestrecken, deren rechte Bilder in der Reiseansicht verschwinden.</summary>
    public System.Collections.Generic.List<VideoSperrStrecke> Sperren { get; set; }

    /// <summary>Signatur des Quellmaterials; ändert sich sie, ist der Stand veraltet.</summary>
    public string Schluessel { get; set; }
}
