using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using Mapsui;
using Mapsui.Extensions;
using Mapsui.Layers;
using Mapsui.Nts;
using Mapsui.Projections;
using Mapsui.Styles;
using NetTopologySuite.Geometries;
using DorsaTia.Core.Maps;

namespace DorsaTia.App.Services;

/// <summary>
/// Die Mapsui-Anbindung der Oberflaechenkacheln (ISurfaceTileKarte): legt zwei Memory-Layer ueber die Karte - die farbigen Rechtecke der Kacheln und darueber die Dateinamen - und liest den sichtbaren Kartenausschnitt als (minLat, minLon, maxLat, maxLon).
///
/// _rechtecke und _beschriftungen sind die Featurelisten der beiden Ebenen; DataHasChanged() liest sie neu und zeichnet. Die Ebenen werden beim Sicherstellen nach ganz oben gehoben.
///
/// Die Geometrien werden per Mapsui.Projections.SphericalMercator.FromLonLat vom geografischen Rechteck auf die Karte projiziert.
/// </summary>
public sealed class SurfaceTileLayerManager : ISurfaceTileKarte
{
    // Halbtransparentes Gruen fuer die Rechtecke: der Hintergrund scheint durch.
    private static readonly Color RahmenFarbe = new(0x00, 0x80, 0x00, 0x80);   // gruen, Rand
    private static readonly Color FuellFarbe = new(0x90, 0xEE, 0x90, 0x80);    // hellgruen, Fuellung
    private static readonly Color SchriftFarbe = new(0x00, 0x80, 0x00, 0xFF);  // gruen, deckend

    public const string TileLayerName = "SurfaceTiles";
    public const string LabelLayerName = "SurfaceTileLabels";

    private readonly Map _map;
    private MemoryLayer? _kachelEbene;
    private MemoryLayer? _beschriftungsEbene;
    private readonly List<IFeature> _rechtecke = [];
    private readonly List<IFeature> _beschriftungen = [];

    public SurfaceTileLayerManager(Map map)
    {
        _map = map ?? throw new ArgumentNullException(nameof(map));
    }

    /// <summary>Liest den sichtbaren Kartenausschnitt als (minLat, minLon, maxLat, maxLon) in WGS84 aus dem aktuellen Viewport; null, solange der Viewport keine Flaeche hat.</summary>
    public (double minLat, double minLon, double maxLat, double maxLon)? SichtbarerAusschnitt()
    {
        var viewport = _map.Navigator.Viewport;
        // Before the map control has been laid out the viewport has no size, and no extent can be
        // read.
        if (viewport.Width <= 0 || viewport.Height <= 0)
            return null;

        // Der Viewport liegt in SphericalMercator; ToExtent liefert den Ausschnitt als MRect in Mercator.
        var extent = viewport.ToExtent();
        if (extent is null || extent.Width <= 0 || extent.Height <= 0)
            return null;

        // Mercator -> WGS84: die Ecken einzeln durch Mapsui.Projections.SphericalMercator.ToLonLat.
        var (minLon, minLat) = SphericalMercator.ToLonLat(extent.MinX, extent.MinY);
        var (maxLon, maxLat) = SphericalMercator.ToLonLat(extent.MaxX, extent.MaxY);

        // Breite auf +-85 Grad, Laenge auf +-180 Grad klammern.
        minLat = Math.Clamp(minLat, -85, 85);
        maxLat = Math.Clamp(maxLat, -85, 85);
        minLon = Math.Clamp(minLon, -180, 180);
        maxLon = Math.Clamp(maxLon, -180, 180);

        // After clamping both edges can coincide, for example a view lying wholly north of 85
        // degrees gives minLat = maxLat = 85; that counts as no area.
        if (!(maxLat > minLat && maxLon > minLon))
            return null;

        return (minLat, minLon, maxLat, maxLon);
    }

    /// <summary>Legt die Ebenen an (falls sie noch nicht da sind) und hebt sie nach ganz oben. Laeuft auf dem UI-Thread.</summary>
    public Task EbenenSicherstellenAsync()
    {
        return AufDemFadenAsync(() =>
        {
            if (_kachelEbene is null)
            {
                // The layers are built over _rechtecke and _beschriftungen, so later Add and Clear
                // on these lists reach the map only after DataHasChanged.
                _kachelEbene = new MemoryLayer(TileLayerName)
                {
                    Features = _rechtecke,
                    Style = null,
                };
            }

            if (_beschriftungsEbene is null)
            {
                _beschriftungsEbene = new MemoryLayer(LabelLayerName)
                {
                    Features = _beschriftungen,
                    Style = null,
                };
            }

            // The tile layer is lifted first and the label layer after it, so the labels end up
            // drawn above the rectangles.
            NachVornHolen(_kachelEbene);
            NachVornHolen(_beschriftungsEbene);
        });
    }

    /// <summary>Leert die Listen und zeichnet neu: DataHasChanged() liest die Featurelisten neu.</summary>
    public void NurKachelnEntfernen()
    {
        // Unlike AllesEntfernenAsync this keeps both layers in the map, so drawing can go on
        // without creating them again.
        _rechtecke.Clear();
        _beschriftungen.Clear();

        _kachelEbene?.DataHasChanged();
        _beschriftungsEbene?.DataHasChanged();
    }

    /// <summary>Haengt je Kachel das Rechteck und den Dateinamen an der Nordwestecke an; ist der Block schon abgebrochen, wird nichts gezeichnet.</summary>
    public Task BlockZeichnenAsync(IReadOnlyList<SurfaceTile> kacheln, CancellationToken abbruch)
    {
        return AufDemFadenAsync(() =>
        {
            // The token is checked once, before any feature is added; a block that has started is
            // always added completely.
            if (abbruch.IsCancellationRequested)
                return;

            foreach (var kachel in kacheln)
            {
                _rechtecke.Add(Rechteck(kachel.Box));
                _beschriftungen.Add(Beschriftung(kachel.Dateiname, kachel.Box));
            }

            // DataHasChanged() liest die Listen neu und zeichnet.
            _kachelEbene?.DataHasChanged();
            _beschriftungsEbene?.DataHasChanged();
        });
    }

    /// <summary>Leert die Listen und nimmt die Ebenen aus der Karte; sie werden beim naechsten Sicherstellen neu angelegt.</summary>
    public Task AllesEntfernenAsync()
    {
        return AufDemFadenAsync(() =>
        {
            _rechtecke.Clear();
            _beschriftungen.Clear();

            foreach (var layer in _map.Layers.Where(l => l.Name == TileLayerName || l.Name == LabelLayerName).ToList())
                _map.Layers.Remove(layer);

            // Clearing the fields makes the next EbenenSicherstellenAsync create fresh layers
            // instead of reusing removed ones.
            _kachelEbene = null;
            _beschriftungsEbene = null;
        });
    }

    // Das Rechteck ist der Kachelrand: gruener Rand, hellgruene Fuellung.
    private static GeometryFeature Rechteck(SurfaceBBox box)
    {
        // The ring runs northwest, northeast, southeast, southwest and back to northwest; a
        // LinearRing must end on its first coordinate.
        var ecken = new[]
        {
            (box.MaxLat, box.MinLon),
            (box.MaxLat, box.MaxLon),
            (box.MinLat, box.MaxLon),
            (box.MinLat, box.MinLon),
            (box.MaxLat, box.MinLon),
        };

        // The corners are (lat, lon) pairs, so Item2 is passed first because FromLonLat expects
        // longitude first.
        var ring = new LinearRing(ecken
            .Select(e => SphericalMercator.FromLonLat(e.Item2, e.Item1))
            .Select(p => new Coordinate(p.x, p.y))
            .ToArray());
        var polygon = new Polygon(ring);
        var feature = new GeometryFeature(polygon);
        feature.Styles.Add(new VectorStyle
        {
            Fill = new Mapsui.Styles.Brush(FuellFarbe),
            Outline = new Pen(RahmenFarbe, 2),
            Line = new Pen(RahmenFarbe, 2),
        });
        return feature;
    }

    // Der Dateiname wird an die Nordwestecke des Rechtecks geschrieben: Position MinLon/MaxLat.
    private static GeometryFeature Beschriftung(string dateiname, SurfaceBBox box)
    {
        var (x, y) = SphericalMercator.FromLonLat(box.MinLon, box.MaxLat);
        var feature = new GeometryFeature(new Point(x, y));
        feature.Styles.Add(new LabelStyle
        {
            Text = dateiname,
            Font = new Font { Size = 12, Bold = true },
            ForeColor = SchriftFarbe,
            BackColor = new Mapsui.Styles.Brush(Color.Transparent),
            Halo = null,
            HorizontalAlignment = LabelStyle.HorizontalAlignmentEnum.Left,
            VerticalAlignment = LabelStyle.VerticalAlignmentEnum.Bottom,
            Offset = new Offset(0, 0),
            CollisionDetection = false,
        });
        return feature;
    }

    /// <summary>Hebt eine Ebene nach ganz oben, indem sie neu angehaengt wird.</summary>
    private void NachVornHolen(Mapsui.Layers.ILayer ebene)
    {
        // Removing and adding again moves the layer to the end of the collection, which is drawn
        // last and thus on top.
        if (_map.Layers.Contains(ebene))
            _map.Layers.Remove(ebene);
        _map.Layers.Add(ebene);
    }

    // Fuehrt die Arbeit auf dem UI-Thread aus.
    private static Task AufDemFadenAsync(Action arbeit) =>
        Dispatcher.UIThread.InvokeAsync(arbeit, DispatcherPriority.Background).GetTask();
}
