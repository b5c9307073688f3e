using DorsaTia.App.Services;
using DorsaTia.Core.OfflineMaps;
using DorsaTia.Core.OfflineMaps.Labels;

namespace DorsaTia.App.Maps;

/// <summary>
/// Eine Mapsui-Ebene für die Beschriftungen der Offline-Karten.
/// <para>Sie wird über den Kachelebenen eingehängt (InsertAboveTileLayers); gezeichnet wird sie vom
/// registrierten Beschriftungs-Renderer.</para></summary>
public sealed class OfflineLabelOverlay : Mapsui.Layers.BaseLayer, IDisposable
{
    public const string LayerName = "OfflineLabels";

    /// <summary>Ein einzelnes Feature, damit die Ebene überhaupt gerendert wird.</summary>
    private static readonly Mapsui.IFeature[] Anchor = [new Mapsui.Layers.PointFeature(0, 0)];

    private readonly DisplayMapCatalog _catalog;
    private readonly string _styleJson;
    private readonly Mapsui.Map _map;
    private readonly object _gate = new();

    private OfflineLabelSource? _source;
    private string? _regionPath;
    private string? _worldPath;
    private DateTime _nextPathCheck = DateTime.MinValue;
    private bool _refreshPending;
    private bool _disposed;

    /// <summary>Schlüssel der zuletzt platzierten Beschriftungen.</summary>
    internal HashSet<string> LastPlacedKeys { get; set; } = new(StringComparer.Ordinal);

    /// <summary>Die zuletzt platzierten Beschriftungen.</summary>
    public IReadOnlyList<PlacedLabel> LastPlacedLabels { get; internal set; } = [];

    public OfflineLabelOverlay(Mapsui.Map map, DisplayMapCatalog catalog, string styleJson)
    {
        _map = map ?? throw new ArgumentNullException(nameof(map));
        _catalog = catalog ?? throw new ArgumentNullException(nameof(catalog));
        // A null style becomes an empty string, so the label source always receives a string.
        _styleJson = styleJson ?? "";
        Name = LayerName;
        Style = new OfflineLabelMapsuiStyle();
    }

    // Die ganze Web-Mercator-Welt.
    public override Mapsui.MRect Extent => new(-20037508.342789244, -20037508.342789244,
                                               20037508.342789244, 20037508.342789244);

    /// <summary>
    /// The same single anchor is returned for every box and resolution, so the renderer is always
    /// called.
    /// </summary>
    public override IEnumerable<Mapsui.IFeature> GetFeatures(Mapsui.MRect box, double resolution) => Anchor;

    /// <summary>
    /// Die aktuelle Beschriftungsquelle. Die Kartenpfade werden höchstens einmal je Sekunde geprüft; ändern sie
    /// sich, wird die alte Quelle freigegeben und eine neue geöffnet.
    /// </summary>
    internal OfflineLabelSource? CurrentSource()
    {
        lock (_gate)
        {
            if (_disposed) return null;

            DateTime now = DateTime.UtcNow;
            // The one-second throttle applies only while a source exists; without one, paths are
            // checked on every call, so a failed open is retried at once.
            if (_source is not null && now < _nextPathCheck) return _source;
            _nextPathCheck = now.AddSeconds(1);

            string? region = null; string? world = null;
            // If reading paths throws, both paths are null, which closes any current source.
            try { region = _catalog.ActivePmtilesPath(); world = _catalog.WorldPmtilesPath(); }
            catch (Exception ex) { DebugLog.Write($"[OfflineLabels] Pfade nicht lesbar: {ex.Message}"); }
            // Ist die Weltkarte zugleich die aktive Karte, wird sie nur einmal gelesen.
            if (world is not null && string.Equals(world, region, StringComparison.OrdinalIgnoreCase)) world = null;

            // Paths are compared ignoring case, matching the world/region check above.
            if (_source is not null &&
                string.Equals(region, _regionPath, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(world, _worldPath, StringComparison.OrdinalIgnoreCase))
                return _source;

            // Pfade geändert: alte Quelle abhängen und freigeben.
            OfflineLabelSource? old = _source;
            _source = null;
            // Unsubscribing before Dispose keeps late loads from the old source from scheduling
            // redraws.
            if (old is not null) { old.TilesLoaded -= OnTilesLoaded; old.Dispose(); }

            _regionPath = region; _worldPath = world;
            // Keys from the old source would not match the new one.
            LastPlacedKeys = new HashSet<string>(StringComparer.Ordinal); // neue Quelle — Platzierung beginnt neu.
            // With no map installed there is no source, and LastPlacedKeys stays empty.
            if (region is null && world is null) return null;
            try
            {
                _source = new OfflineLabelSource(region, world, _styleJson);
                _source.TilesLoaded += OnTilesLoaded;
            }
            catch (Exception ex)
            {
                DebugLog.Write($"[OfflineLabels] Quelle nicht ladbar: {ex.Message}");
                _source = null;
            }
            return _source;
        }
    }

    /// <summary>
    /// Neu geladene Kacheln lösen höchstens ein ausstehendes Neuzeichnen auf dem UI-Thread aus.
    /// </summary>
    private void OnTilesLoaded()
    {
        // While a redraw is pending, further loads are dropped, so a burst of tiles causes one
        // refresh.
        lock (_gate) { if (_refreshPending || _disposed) return; _refreshPending = true; }
        Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            // The flag is cleared before refreshing, so tiles loading during the refresh schedule
            // a new one.
            lock (_gate) _refreshPending = false;
            if (!_disposed) _map.RefreshGraphics();
        }, Avalonia.Threading.DispatcherPriority.Render);
    }

    /// <summary>
    /// Hängt die Ebene hinter so vielen Ebenen ein, wie die Karte Kachelebenen hat.
    /// </summary>
    public static void InsertAboveTileLayers(Mapsui.Map map, OfflineLabelOverlay overlay)
    {
        // The overlay lands directly above the tile layers only when all of them come first in the
        // list.
        int first = map.Layers.Count(static l => l is Mapsui.Tiling.Layers.TileLayer);
        map.Layers.Insert(first, overlay);
    }

    public static void RemoveFrom(Mapsui.Map map)
    {
        // ToList takes a snapshot, so removing layers does not change the collection being
        // enumerated.
        foreach (OfflineLabelOverlay o in map.Layers.OfType<OfflineLabelOverlay>().ToList())
        {
            map.Layers.Remove(o);
            o.Dispose();
        }
    }

    /// <summary>
    /// Registriert den Beschriftungs-Renderer für den Ebenenstil.
    /// </summary>
    public static void RegisterRenderer(Mapsui.Rendering.IMapRenderer? renderer)
    {
        if (renderer is null) return;
        // Registering overwrites any earlier entry, so registering again is harmless.
        Mapsui.Rendering.Skia.MapRenderer.RegisterStyleRenderer(typeof(OfflineLabelMapsuiStyle), OfflineLabelRenderer.Instance);
    }

    public void Dispose()
    {
        lock (_gate)
        {
            // A repeated Dispose returns here, so base.Dispose also runs only once.
            if (_disposed) return;
            _disposed = true;
            if (_source is not null) { _source.TilesLoaded -= OnTilesLoaded; _source.Dispose(); _source = null; }
        }
        // This runs outside the lock so base cleanup never happens while _gate is held.
        base.Dispose();
    }
}

/// <summary>Eigener Stil, damit Mapsui die Ebene an den Beschriftungs-Renderer gibt.</summary>
public sealed class OfflineLabelMapsuiStyle : Mapsui.Styles.BaseStyle;
