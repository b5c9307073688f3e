using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using Avalonia.Platform;
using SkiaSharp;
using DorsaTia.App.Services;
using DorsaTia.Core.OfflineMaps;
using DorsaTia.Core.OfflineMaps.Labels;

namespace DorsaTia.App.Maps;

/// <summary>
/// Offline-Vektorkarte der Hauptkarte: rendert die PMTiles-Region (mit Weltkarten-Rückfall) ohne
/// die symbol-Layer des Stils; die Beschriftungen zeichnet <see cref="OfflineLabelOverlay"/> aus
/// <see cref="LabelStyleJson"/> über den Kacheln.
/// </summary>
public sealed class PmTilesVectorTileSource : OfflineVectorTileSource
{
    private static readonly object StyleGate = new();
    /// <summary>Gelesene Stil-Assets je Dateiname; nur erfolgreiche Lesevorgänge werden gemerkt.</summary>
    private static readonly Dictionary<string, string> StyleCache = new(StringComparer.OrdinalIgnoreCase);

    /// <param name="catalog">Display-Map-Katalog (aktive Region, Weltkarte).</param>
    /// <param name="cacheDir">Platten-Cache der gerenderten Kacheln.</param>
    /// <param name="styleAsset">Werksstil unter Assets/MapModeDefaults, wenn kein eigener Stil gesetzt ist.</param>
    /// <param name="styleJson">Stil des Benutzers, oder null für den Werksstil.</param>
    /// <param name="invertLabels">Vertauscht Schrift- und Randfarbe der Beschriftungen.</param>
    public PmTilesVectorTileSource(DisplayMapCatalog catalog, string? cacheDir, string styleAsset,
        string? styleJson, bool invertLabels)
        : this(catalog, cacheDir, styleJson ?? GetStyleJson(styleAsset), invertLabels)
    {
    }

    private PmTilesVectorTileSource(DisplayMapCatalog catalog, string? cacheDir, string? fullStyleJson, bool invertLabels)
        : base(catalog, cacheDir, fullStyleJson == null ? null : OfflineLabelStyle.StripSymbolLayers(fullStyleJson))
    {
        LabelStyleJson = fullStyleJson == null ? "" : invertLabels ? InvertLabelColors(fullStyleJson) : fullStyleJson;
    }

    /// <summary>Vollständiger Stil mit den symbol-Layern für die Beschriftungsebene.</summary>
    public string LabelStyleJson { get; }

    /// <summary>
    /// Liest einen Kartenstil aus Assets/MapModeDefaults; null, wenn er fehlt oder nicht lesbar ist.
    /// </summary>
    public static string? GetStyleJson(string assetName)
    {
        if (string.IsNullOrEmpty(assetName)) return null;
        lock (StyleGate)
        {
            if (StyleCache.TryGetValue(assetName, out var cached)) return cached;
            try
            {
                using var stream = AssetLoader.Open(new Uri($"avares://DorsaTia.App/Assets/MapModeDefaults/{assetName}"));
                using var sr = new StreamReader(stream);
                var json = sr.ReadToEnd();
                StyleCache[assetName] = json;
                return json;
            }
            catch (Exception ex)
            {
                DebugLog.Write($"[OfflineVector] Stil '{assetName}' nicht ladbar: {ex.Message}");
                return null;
            }
        }
    }

    /// <summary>
    /// Schneidet aus der Kachel einer um <paramref name="overzoom"/> Stufen niedrigeren Zoomstufe den
    /// Teil der Kind-Kachel (x, y) aus und vergrößert ihn auf die Kantenlänge der Vorfahren-Kachel.
    /// Null, wenn das Bild fehlt oder nicht lesbar ist.
    /// </summary>
    public static byte[]? CropOverzoomTile(byte[]? ancestorPng, int x, int y, int overzoom)
    {
        if (ancestorPng == null || ancestorPng.Length == 0) return null;
        if (overzoom <= 0) return ancestorPng;
        try
        {
            using var source = SKBitmap.Decode(ancestorPng);
            if (source == null) return null;
            int tileSize = source.Width;
            int factor = 1 << Math.Min(overzoom, 30);
            // Beispiel: Overzoom 2, 512 px → 128 px je Kind; Kind (13, 6) liegt bei (1·128, 2·128).
            int size = Math.Max(1, tileSize / factor);
            int left = (x & (factor - 1)) * size;
            int top = (y & (factor - 1)) * size;

            using var image = SKImage.FromBitmap(source);
            using var cropped = new SKBitmap(new SKImageInfo(tileSize, tileSize, source.ColorType, source.AlphaType));
            using (var canvas = new SKCanvas(cropped))
            {
                canvas.Clear(SKColors.Transparent);
                canvas.DrawImage(image,
                    new SKRect(left, top, left + size, top + size),
                    new SKRect(0, 0, tileSize, tileSize),
                    new SKSamplingOptions(SKCubicResampler.Mitchell));
            }
            using var outImage = SKImage.FromBitmap(cropped);
            using var data = outImage.Encode(SKEncodedImageFormat.Png, 100);
            return data?.ToArray();
        }
        catch (Exception ex)
        {
            DebugLog.Write($"[OfflineVector] Overzoom-Ausschnitt fehlgeschlagen: {ex.Message}");
            return null;
        }
    }

    /// <summary>Tauscht in allen symbol-Layern text-color und text-halo-color.</summary>
    private static string InvertLabelColors(string styleJson)
    {
        try
        {
            if (JsonNode.Parse(styleJson) is not JsonObject root || root["layers"] is not JsonArray layers)
                return styleJson;
            foreach (var layer in layers)
            {
                if (layer is not JsonObject obj || (string?)obj["type"] != "symbol") continue;
                if (obj["paint"] is not JsonObject paint) continue;
                var text = paint["text-color"]?.DeepClone();
                var halo = paint["text-halo-color"]?.DeepClone();
                if (text == null || halo == null) continue;
                paint["text-color"] = halo;
                paint["text-halo-color"] = text;
            }
            return root.ToJsonString();
        }
        catch (Exception ex)
        {
            DebugLog.Write($"[OfflineVector] Beschriftungsfarben nicht tauschbar: {ex.Message}");
            return styleJson;
        }
    }
}
