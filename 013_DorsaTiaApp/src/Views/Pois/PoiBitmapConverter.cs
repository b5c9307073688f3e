using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using DorsaTia.App.Services;

namespace DorsaTia.App.Views.Pois;

/// <summary>
/// Laedt Bilder aus Dateien oder App-Ressourcen. Die Miniaturen werden verkleinert
/// dekodiert, das Vollbild liest die Datei in voller Groesse und wird nicht
/// zwischengespeichert. Eine defekte Datei ergibt null statt einer Ausnahme.
/// </summary>
public sealed class PoiBitmapConverter : IValueConverter
{
    /// <summary>
    /// Shared by every instance and never cleared. It holds only bitmaps that loaded, so a missing
    /// file is tried again on the next conversion.
    /// </summary>
    private static readonly Dictionary<string, Bitmap?> Cache
        = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Zu dekodierende Breite oder 0 fuer die volle Aufloesung.</summary>
    public int DecodeWidth { get; init; }

    /// <summary>Ob das Bild in voller Aufloesung zwischengespeichert wird.</summary>
    public bool Zwischenspeichern { get; init; } = true;

    public static readonly PoiBitmapConverter Instance = new();
    public static readonly PoiBitmapConverter Thumbnail = new() { DecodeWidth = 320 };
    public static readonly PoiBitmapConverter Vollbild = new() { DecodeWidth = 0, Zwischenspeichern = false };

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Non-string or blank values yield null without touching the cache.
        if (value is not string path || string.IsNullOrWhiteSpace(path)) return null;
        try
        {
            // A positive width or disabled caching skips the cache. For example, Thumbnail with
            // 320 and Vollbild with caching off always decode afresh.
            if (DecodeWidth <= 0 && Zwischenspeichern) {
              // The lock also covers the load, so two bindings for the same path decode it only
              // once, while other paths wait meanwhile.
              lock (Cache) {
                if (Cache.TryGetValue(path, out var zwischenspeicher)) return zwischenspeicher;
                var geladen = Load(path, 0);
                if (geladen != null) Cache[path] = geladen;
                return geladen;
              }
            }

            return Load(path, DecodeWidth);
        }
        catch (Exception ex) { DebugLog.Write($"PoiBitmapConverter({path}) failed: {ex.Message}"); return null; }
    }

    private static Bitmap? Load(string pfad, int breite)
    {
        if (pfad.StartsWith("avares://", StringComparison.OrdinalIgnoreCase))
        {
            using var asset = AssetLoader.Open(new Uri(pfad));
            // A positive width decodes straight to that width, for example 320 for Thumbnail.
            // Otherwise the image is read at its original size.
            return breite > 0
                ? Bitmap.DecodeToWidth(asset, breite, BitmapInterpolationMode.HighQuality)
                : new Bitmap(asset);
        }

        // A missing file returns null rather than throwing.
        if (!File.Exists(pfad)) return null;
        using var datei = File.OpenRead(pfad);
        return breite > 0
                ? Bitmap.DecodeToWidth(datei, breite, BitmapInterpolationMode.HighQuality)
                : new Bitmap(datei);
        }

    /// <summary>
    /// The converter works in one direction only; binding an image back to a path is not supported.
    /// </summary>
    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
