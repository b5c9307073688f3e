using System;
using System.IO;
using System.Linq;
using Avalonia.Platform;
using Mapsui;
using Mapsui.Layers;
using Mapsui.Nts;
using Mapsui.Projections;
using Mapsui.Styles;
using NetTopologySuite.Geometries;
using SkiaSharp;

namespace DorsaTia.App.Services;

/// <summary>
/// Puts Google's Street View pegman on the map at the position Street View
/// is looking from, and takes it off again when Street View closes.
///
/// It is a Mapsui memory layer of its own, found again by its name when it
/// is removed.
///
/// Its bitmap is written once to the platform temp directory and reused
/// after that: the symbol style draws from a file path, not from an
/// in-memory stream.
/// </summary>
public sealed class StreetViewPegmanLayer
{
    public const string LayerName = "StreetViewPegman";

    // The pegman is scaled once to the size it is shown at.
    private const int TargetWidth = 68;
    private const int TargetHeight = 66;

    // The point the figure's feet stand on, as a fraction of the image. The
    // symbol is offset so that this point lies on the given position.
    private const double AnchorX = 0.234;
    private const double AnchorY = 0.948;

    private readonly Map _map;

    public StreetViewPegmanLayer(Map map)
    {
        _map = map;
    }

    public bool IsVisible { get; private set; }

    /// <summary>
    /// Shows the pegman standing at (latitude, longitude).
    /// </summary>
    public void Show(double latitude, double longitude)
    {
        try
        {
            // Show first removes any earlier pegman, so repeated calls leave exactly one layer
            // named LayerName on the map.
            Remove();
            string? svgPath = EnsureBitmap();
            // Without a bitmap nothing is added, and IsVisible keeps the false that Remove just
            // set.
            if (svgPath is null) return;

            // FromLonLat takes longitude first and yields spherical mercator coordinates, the same
            // space the map draws in.
            var (x, y) = SphericalMercator.FromLonLat(longitude, latitude);
            var point = new GeometryFeature(new Point(x, y));
            // With 68x66 and the anchor (0.234, 0.948) the offset is (34 - 15.912, 62.568 - 33) =
            // (18.088, 29.568) pixels, moving the feet onto the point.
            point.Styles.Add(new ImageStyle
            {
                Image = svgPath,
                SymbolScale = 1.0,
                // Keyed on the anchor above — see the note there.
                Offset = new Offset(TargetWidth * 0.5 - TargetWidth * AnchorX,
                                          TargetHeight * AnchorY - 0.5 * TargetHeight)
            });
            _map.Layers.Add(new MemoryLayer
            {
                Name = LayerName,
                Features = new IFeature[] { point },
                Style = null
            });
            IsVisible = true;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"StreetViewPegmanLayer.Show failed: {ex}", "Error");
        }
    }

    public void Remove()
    {
        try
        {
            // The matches are copied with ToList first, so the layer collection is not changed
            // while it is being enumerated.
            foreach (var layer in _map.Layers.Where(l => l.Name == LayerName).ToList())
                _map.Layers.Remove(layer);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"StreetViewPegmanLayer.Remove failed: {ex}", "Error");
        }
        finally
        {
            // IsVisible is false after every Remove, even when removing a layer threw.
            IsVisible = false;
        }
    }

    // Scaled from the bundled PNG and written once, as a PNG, at the finished
    // size; reused after that (remembered per process in a field).
    private static string? _bitmapPath;

    private static string? EnsureBitmap()
    {
        // The file is checked again because the temp directory can be emptied while the process
        // runs; a missing file is then written anew.
        if (_bitmapPath is not null && File.Exists(_bitmapPath)) return _bitmapPath;
        try
        {
            string folder = Path.Combine(Path.GetTempPath(), "DorsaTiaPushpins");
            Directory.CreateDirectory(folder);
            // The size is part of the file name, so changing TargetWidth or TargetHeight writes a
            // new file instead of reusing one at the old size.
            string path = Path.Combine(folder, $"streetview_pegman_{TargetWidth}x{TargetHeight}.png");
            if (!File.Exists(path))
            {
                using var stream = AssetLoader.Open(new Uri("avares://DorsaTia.App/Assets/Streetview.png"));
                using var bitmap = SKBitmap.Decode(stream);
                // On a failed decode or resize, _bitmapPath stays unset, so the next Show tries
                // again.
                if (bitmap is null) return null;
                using var resized = bitmap.Resize(new SKImageInfo(TargetWidth, TargetHeight), SKFilterQuality.High);
                if (resized is null) return null;
                using var data = SKImage.FromBitmap(resized).Encode(SKEncodedImageFormat.Png, 100);
                using var file = File.Create(path);
                data.SaveTo(file);
            }
            _bitmapPath = path;
            return path;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Trace.WriteLine($"StreetViewPegmanLayer.EnsureBitmap failed: {ex}", "Error");
            return null;
        }
    }
}
