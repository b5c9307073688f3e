/*
 * Maps numeric weather icon codes to image assets. A static table pairs each code with day and
 * night flags and a file name, and each lookup scans that table. The asset URI is a fixed resource
 * path plus the file name. BitmapFor turns a code into a URI, then loads each image only once
 * under a lock and keeps the result in a shared dictionary, including a null after a failed load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using DorsaTia.App.Services;

namespace DorsaTia.App.ViewModels;

/// <summary>
/// Ein Wetter-Symbol (Assets/Weather): Zahlencode und die Variante fuer Tag/Nacht.
/// </summary>
public sealed record WeatherIcon(int IconCode, bool Day, bool Night, string FileName)
{
    /// <summary>Die AvaloniaResource-URI des Symbols.</summary>
    public string Uri => "avares://DorsaTia.App/Assets/Weather/" + FileName;
}

/// <summary>Die bekannten Zahlencodes und Symbole.</summary>
public static class WeatherIcons
{
    /// <summary>
    /// Find returns the first entry with a matching code. Codes 4 and 36 share the file name
    /// "intermittent-clouds.png", so both resolve to the same URI.
    /// </summary>
    public static readonly IReadOnlyList<WeatherIcon> All =
    [
        new(1, true, false, "sunny-i.png"),
        new(2, true, false, "mostly-sunny.png"),
        new(3, true, false, "partly-sunny.png"),
        new(4, true, false, "intermittent-clouds.png"),
        new(5, true, false, "hazy-sunshine.png"),
        new(6, true, false, "mostly-cloudy.png"),
        new(7, true, true, "cloudy-i.png"),
        new(8, true, true, "dreary-overcast.png"),
        new(11, true, true, "fog-i.png"),
        new(12, true, true, "showers-i.png"),
        new(13, true, false, "mostly-cloudy-showers.png"),
        new(14, true, false, "partly-sunny-showers.png"),
        new(15, true, true, "tstorms-i.png"),
        new(16, true, false, "mostly-cloudy-tstorms.png"),
        new(17, true, false, "partly-sunny-tstorms.png"),
        new(18, true, true, "rain-i.png"),
        new(19, true, true, "flurries-i.png"),
        new(20, true, false, "mostly-cloudy-flurries.png"),
        new(21, true, false, "partly-sunny-flurries.png"),
        new(22, true, true, "snow-i.png"),
        new(23, true, false, "mostly-cloudy-snow.png"),
        new(24, true, true, "ice-i.png"),
        new(25, true, true, "sleet-i.png"),
        new(26, true, true, "freezing-rain.png"),
        new(29, true, true, "rain-snow.png"),
        new(30, true, true, "hot-i.png"),
        new(31, true, true, "cold-i.png"),
        new(32, true, true, "windy-i.png"),
        new(33, false, false, "clear-night.png"),
        new(34, false, false, "mostly-clear-night.png"),
        new(35, false, false, "partly-cloudy-night.png"),
        new(36, false, false, "intermittent-clouds.png"),
        new(37, false, false, "hazy-moonlight.png"),
        new(38, false, false, "mostly-cloudy-night.png"),
        new(39, false, false, "partly-cloudy-showers-night.png"),
        new(40, false, false, "mostly-cloudy-showers-night.png"),
        new(41, false, false, "partly-cloudy-tstorms-night.png"),
        new(42, false, false, "mostly-cloudy-tstorms-night.png"),
        new(43, false, false, "mostly-cloudy-flurries-night.png"),
        new(44, false, false, "mostly-cloudy-snow-night.png"),
    ];

    /// <summary>Findet das Symbol zum Zahlencode; <c>null</c> bei unbekanntem Code.</summary>
    public static WeatherIcon? Find(int? iconCode)
        => iconCode is null ? null : All.FirstOrDefault(i => i.IconCode == iconCode.Value);

    /// <summary>Die Asset-URI zum Zahlencode; <c>null</c> bei unbekanntem Code.</summary>
    public static string? UriFor(int? iconCode) => Find(iconCode)?.Uri;

    /// <summary>
    /// Keyed by URI rather than by code, so codes sharing a file (4 and 36) share one bitmap. A
    /// null value marks a URI whose load failed. Entries are never removed.
    /// </summary>
    private static readonly Dictionary<string, Bitmap?> BitmapCache = new();

    /// <summary>Das geladene Symbol zum Zahlencode — lesend, fuer Diagramm-Annotationen.</summary>
    public static Bitmap? BitmapFor(int? iconCode)
    {
        var uri = UriFor(iconCode);
        // A null or unknown code returns here, before the lock is taken, and leaves nothing in the
        // cache.
        if (uri is null) return null;
        // Locking the dictionary itself serializes lookups and loads across threads. Because
        // loading also happens inside the lock, two callers asking for the same URI trigger only
        // one load.
        lock (BitmapCache)
        {
            // TryGetValue also succeeds for a stored null, so a failed URI returns null at once.
            if (BitmapCache.TryGetValue(uri, out var cached)) return cached;
            Bitmap? bitmap = null;
            // Any exception from opening the resource or decoding the image leaves bitmap as null.
            try { bitmap = new Bitmap(AssetLoader.Open(new Uri(uri))); }
            catch (Exception ex)
            {
                DebugLog.Write($"[Wetter] Symbol nicht ladbar {uri}: {ex.Message}");
            }
            // Fehler werden gemerkt (null) — jeder Diagramm-Pass probiert sie nicht neu.
            BitmapCache[uri] = bitmap;
            // Every caller for this URI receives the same cached Bitmap instance.
            return bitmap;
        }
    }
}
