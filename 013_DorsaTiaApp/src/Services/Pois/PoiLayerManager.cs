using Avalonia.Threading;
using BruTile;
using Mapsui;
using Mapsui.Extensions;
using Mapsui.Layers;
using Mapsui.Nts;
using Mapsui.Projections;
using Mapsui.Styles;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using DorsaTia.App.Helpers;
using DorsaTia.App.ViewModels;
using DorsaTia.App.ViewModels.Pois;
using DorsaTia.Core.Resources;
using SystemPath = System.IO.Path;

using Color = Mapsui.Styles.Color;
using Font = Mapsui.Styles.Font;
using Offset = Mapsui.Styles.Offset;
using Point = NetTopologySuite.Geometries.Point;
namespace DorsaTia.App.Services.Pois;

/// <summary>
/// Paints the loaded POIs onto the map as pushpins. Every point is a GeometryFeature
/// holding its background disc, its icon and optionally its name label in its own
/// Styles collection. Repaints are debounced on the UI thread.
/// </summary>
public sealed class PoiLayerManager : IDisposable
{
    /// <summary>Name of the map layer this manager owns.</summary>
    public const string LayerName = "Pois";

    /// <summary>
    /// The icon cache lives under the temp path and is shared by every manager instance.
    /// </summary>
    private static readonly string CacheDir =
        Path.Combine(System.IO.Path.GetTempPath(), "DorsaTiaPushpins");

    // Pixel size of each icon file, so the symbol scale can fit it to the pin size.
    private static readonly Dictionary<string, (int W, int H)> IconSizes =
        new(StringComparer.OrdinalIgnoreCase);

    // Standard and small pin size in logical pixels.
    public const double StandardSizePx = 30d;
    /// <summary>
    /// The background disc is scaled against 64, so (size + 6) / 64 makes it 6 px wider than the
    /// pin. For example, 36/64 at 30 px.
    /// </summary>
    public const double SmallSizePx = 16d;

    private readonly Map _map;
    private readonly MainWindowViewModel _vm;
    private readonly DispatcherTimer _debounce;

    private bool _disposed;

    /// <summary>Name label next to each pushpin.</summary>
    public bool ShowNames { get; set; }

    // Where each pushpin ended up, so a click on the map can be hit-tested against
    // the pins the user actually sees.
    private readonly List<(PoiItemViewModel Item, double WorldX, double WorldY, double HitRadius)> _displayed = new();

    // Subscribed items, kept so Dispose can release them.
    private readonly HashSet<PoiItemViewModel> _subscribed = new();

    public PoiLayerManager(Map map, MainWindowViewModel vm)
    {
        _map = map;
        _vm = vm;

        // Bursts of changes within 60 ms collapse into one repaint, because each request restarts
        // the timer.
        _debounce = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(60) };
        _debounce.Tick += (_, _) =>
        {
            // The timer is stopped first so one burst gives exactly one Render.
            _debounce.Stop();
            Render();
        };

        _vm.PoiLayerRefreshRequested += RequestRender;
        _vm.PoisOnMap.CollectionChanged += OnPoisChanged;
        foreach (var item in _vm.PoisOnMap)
        {
            Subscribe(item);
        }

        // Paint the initial state directly.
        Render();
    }

    private void OnPoisChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // A Reset carries no OldItems, so every handler is dropped and the whole current list is
        // subscribed again.
        if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
        {
            foreach (var item in _subscribed.ToList())
            {
                Unsubscribe(item);
            }
            foreach (var item in _vm.PoisOnMap)
            {
                Subscribe(item);
            }
        }
        else
        {
            if (e.OldItems != null)
            {
                foreach (PoiItemViewModel item in e.OldItems)
                {
                    Unsubscribe(item);
                }
            }
            if (e.NewItems != null)
            {
                foreach (PoiItemViewModel item in e.NewItems)
                {
                    Subscribe(item);
                }
            }
        }

        RequestRender();
    }

    private void Subscribe(PoiItemViewModel item)
    {
        // The set keeps any item from being subscribed twice, so no duplicate PropertyChanged
        // handlers pile up.
        if (_subscribed.Add(item))
        {
            item.PropertyChanged += OnItemChanged;
        }
    }

    private void Unsubscribe(PoiItemViewModel item)
    {
        if (_subscribed.Remove(item))
        {
            item.PropertyChanged -= OnItemChanged;
        }
    }

    private void OnItemChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only properties that change the drawn pin cause a repaint; other changes are ignored.
        if (e.PropertyName == nameof(PoiItemViewModel.IsVisible)
            || e.PropertyName == nameof(PoiItemViewModel.IsSelected)
            || e.PropertyName == nameof(PoiItemViewModel.IconPath)
            || e.PropertyName == nameof(PoiItemViewModel.Name)
            || e.PropertyName == nameof(PoiItemViewModel.Latitude)
            || e.PropertyName == nameof(PoiItemViewModel.Longitude))
        {
            RequestRender();
        }
    }

    /// <summary>
    /// Asks for a repaint, at most once per debounce window. Safe to call from any thread.
    /// </summary>
    public void RequestRender()
    {
        if (_disposed)
        {
            return;
        }
        // Calls from other threads are posted to the UI thread, because the DispatcherTimer may
        // only be used there.
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post(RequestRender);
            return;
        }
        _debounce.Stop();
        _debounce.Start();
    }

    public void Render()
    {
        if (_disposed)
        {
            return;
        }
        try
        {
            // Hit-test data is rebuilt together with the features, so clicks always match the last
            // painted state.
            _displayed.Clear();
            var features = new List<IFeature>();
            if (_vm.ArePoisVisibleOnMap)
            {
                var size = _vm.UseSmallPoiIcons ? SmallSizePx : StandardSizePx;
                foreach (var item in _vm.PoisOnMap)
                {
                    if (!item.IsVisible || !item.HasLocation)
                    {
                        continue;
                    }
                    // POI coordinates are WGS84 lon/lat and the map works in spherical Mercator
                    // metres.
                    var (worldX, worldY) = SphericalMercator.FromLonLat(item.Longitude, item.Latitude);
                    var file = ResolveIconFile(item.IconPath);
                    var (iconW, iconH) = IconPixelSize(file);

                    // Fit the largest side of the icon to the pin size.
                    var scale = size / Math.Max(iconW, iconH);

                    var feature = new GeometryFeature(new Point(worldX, worldY));
                    // Background disc first, then the icon on top of it; a selected POI
                    // gets its own background.
                    feature.Styles.Add(new ImageStyle
                    {
                        Image = item.IsSelected
                            ? PushpinRenderer.GetPoiHintergrundGewaehlt()
                            : PushpinRenderer.GetPoiHintergrund(),
                        SymbolScale = (size + 6) / 64.0,
                        Offset = new Offset(0, 0),
                        Opacity = item.IsPreviewItem ? 0.75f : 1f,
                    });
                    feature.Styles.Add(new ImageStyle
                    {
                        Image = "file://" + file.Replace('\\', '/'),
                        SymbolScale = scale,
                        Offset = new Offset(0, 0),
                        Opacity = item.IsPreviewItem ? 0.75f : 1f,
                    });
                    if (ShowNames && !string.IsNullOrWhiteSpace(item.Name))
                    {
                        feature.Styles.Add(new LabelStyle
                        {
                            Text = Gekappt(item.Name, 32),
                            ForeColor = Color.White,
                            BackColor = new Brush(new Color(32, 32, 32, 200)),
                            Halo = new Pen(new Color(0, 0, 0, 160), 1),
                            Font = new Font { Size = 11 },
                            Offset = new Offset(size / 2d + 5d, 0d),
                            VerticalAlignment = LabelStyle.VerticalAlignmentEnum.Center,
                            HorizontalAlignment = LabelStyle.HorizontalAlignmentEnum.Left,
                        });
                    }
                    features.Add(feature);

                    // The hit radius is 4 px larger than the pin radius. For example, 19 px at
                    // standard size, 12 px at small size.
                    _displayed.Add((item, worldX, worldY, size / 2d + 4d));
                }
            }

            // The layer is replaced as a whole on each render rather than updated in place.
            RemoveLayer();
            // When nothing is visible no layer is added at all, so the map holds no empty POI
            // layer.
            if (features.Count > 0)
            {
                _map.Layers.Add(new MemoryLayer
                {
                    Name = LayerName,
                    Features = features,
                    Style = null,
                });
            }
            _map.Refresh(ChangeType.Continuous);
        }
        catch (Exception e)
        {
            DebugLog.Write($"PoiLayerManager.Render failed: {e}");
        }
    }

    /// <summary>Cuts a name down so pins in a dense cluster do not overpaint each other.</summary>
    internal static string Gekappt(string name, int hoechstens)
    {
        if (string.IsNullOrEmpty(name))
        {
            return string.Empty;
        }
        // The cut is made at the length, spaces before the ellipsis are trimmed, and the result
        // can be up to length + 1 characters.
        return name.Length > hoechstens ? name[..hoechstens].TrimEnd() + "…" : name;
    }

    /// <summary>Returns the POI whose pushpin is under the given screen pixel, or null.</summary>
    public PoiItemViewModel? HitTest(double screenX, double screenY)
    {
        if (_displayed.Count == 0)
        {
            return null;
        }
        var viewport = _map.Navigator.Viewport;
        PoiItemViewModel? hit = null;
        var best = double.MaxValue;
        foreach (var d in _displayed)
        {
            // Pins are stored in world units and projected with the current viewport, so hits stay
            // correct after a pan or zoom.
            var pos = viewport.WorldToScreen(d.WorldX, d.WorldY);
            var dx = screenX - pos.X;
            var dy = screenY - pos.Y;
            var distance = Math.Sqrt(dx * dx + dy * dy);
            // Where pins overlap, the one whose centre is nearest the click wins.
            if (distance <= d.HitRadius && distance < best)
            {
                best = distance;
                hit = d.Item;
            }
        }
        return hit;
    }

    /// <summary>Removes the POI layer from the map if it is there.</summary>
    private void RemoveLayer()
    {
        foreach (var layer in _map.Layers.Where(l => l.Name == LayerName).ToList())
        {
            _map.Layers.Remove(layer);
        }
    }

    /// <summary>
    /// A usable file path for the item's icon: the configured file itself, or a cached copy
    /// of the asset (the default icon when none is set).
    /// </summary>
    public static string ResolveIconFile(string? iconPath)
    {
        if (!string.IsNullOrEmpty(iconPath)
            && !iconPath.StartsWith("avares://", StringComparison.OrdinalIgnoreCase)
            && File.Exists(iconPath))
        {
            return iconPath;
        }

        Directory.CreateDirectory(CacheDir);
        // The cached copy is named by the asset's file name only, so two assets with the same file
        // name share one cache file.
        var name = string.IsNullOrEmpty(iconPath) ? "POI.png" : SystemPath.GetFileName(Uri.UnescapeDataString(iconPath));
        var target = SystemPath.Combine(CacheDir, "poi-" + name);
        // The asset is copied once; later calls reuse the cached file.
        if (!File.Exists(target))
        {
            try
            {
                using var src = Avalonia.Platform.AssetLoader.Open(new Uri(string.IsNullOrEmpty(iconPath) ? PoiIcons.DefaultAssetUri : iconPath));
                using var dst = File.Create(target);
                src.CopyTo(dst);
            }
            catch (Exception e)
            {
                DebugLog.Write("PoiLayerManager.ResolveIconFile(" + iconPath + ") failed: " + e.Message);
            }
        }
        // The target is returned even when the copy failed, so the caller may get a path that does
        // not exist.
        return target;
    }

    /// <summary>
    /// The pixel size of the icon file itself, read with SkiaSharp. Cached per file;
    /// 32 px when it cannot be read.
    /// </summary>
    private static (int W, int H) IconPixelSize(string file)
    {
        // The lock guards the shared dictionary, because this static cache is not thread-safe by
        // itself.
        lock (IconSizes)
        {
            if (IconSizes.TryGetValue(file, out var cached))
            {
                return cached;
            }
            try
            {
                using var stream = File.OpenRead(file);
                using var codec = SkiaSharp.SKCodec.Create(stream);
                var info = codec?.Info ?? new SkiaSharp.SKImageInfo(32, 32);
                // Sizes are clamped to at least 1, so the division in the scale can never be by
                // zero.
                cached = (Math.Max(1, info.Width), Math.Max(1, info.Height));
            }
            catch
            {
                cached = (32, 32);
            }
            IconSizes[file] = cached;
            return cached;
        }
    }

    /// <summary>
    /// Repeat calls do nothing. The first call unhooks every event and removes the layer from the
    /// map.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }
        _disposed = true;
        _debounce.Stop();
        _vm.PoiLayerRefreshRequested -= RequestRender;
        _vm.PoisOnMap.CollectionChanged -= OnPoisChanged;
        foreach (var item in _subscribed.ToList())
        {
            Unsubscribe(item);
        }
        RemoveLayer();
    }
}
